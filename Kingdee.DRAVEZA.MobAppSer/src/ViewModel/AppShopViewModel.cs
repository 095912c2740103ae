/*
 * Backs an app market window whose only behaviour is a closing command; when that command runs,
 * Closing removes the AppShopViewModel registration from ViewModelLocator.
 */
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Windows;


namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// 应用市场 
    /// </summary>
    public class AppShopViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// 窗口关闭命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// 数据对象的构造函数
        /// </summary>
        public AppShopViewModel()
        {
            // The command is created in the constructor, so it exists before any binding reads it.
            BingCommand();
        }
        /// <summary>
        /// 绑定命令函数
        /// </summary>
        private void BingCommand()
        {
            //主窗体使用
            ClosingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => Closing(), () => true);
        }

        #region 主窗体使用 窗口关闭时需要做的后续操作

        /// <summary>
        /// 窗口关闭函数
        /// </summary>
        /// <returns></returns>
        object Closing()
        {
            //反注册ViewModel
            ViewModelLocator.UnRegisterModel(ModelType.AppShopViewModel);
            // The return value is ignored, because the RelayCommand lambda discards it.
            return null;
        }
        #endregion
    }
}
