/*
 * Base view model that tracks whether its window has closed: IsClosed starts false and becomes
 * true once a subclass calls BeforeClosing.
 */
namespace Kingdee.DRAVEZA.MobAppSer
{
    public abstract class ParentViewModel:GalaSoft.MvvmLight.ViewModelBase
    {
         public ParentViewModel()
        {
            IsClosed = false;
        }

        /// <summary>
        /// 窗体是否关闭
        /// </summary>
        public bool IsClosed { get; set; }

        protected void BeforeClosing()
        {
            IsClosed = true;
        }

 
    }
}
