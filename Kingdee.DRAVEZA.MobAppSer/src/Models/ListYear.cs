using GalaSoft.MvvmLight;
namespace Kingdee.DRAVEZA.MobAppSer.Models {
    /// <summary>
    /// 年份
    /// </summary>
    public class ListYear : ObservableObject {
        /// <summary>
        /// 年份
        /// </summary>
        public string YearName { get; set; } 
    }
}
