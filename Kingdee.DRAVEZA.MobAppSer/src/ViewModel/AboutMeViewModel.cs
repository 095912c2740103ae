/*
 * Supplies the text and row visibility for an about dialog, reading everything from GUtility's
 * product, version, authorization and lock-number values. The constructor wires the close command
 * and sets the visibility of the serial-number and lock-number rows once. The display strings are
 * recomputed on every read, so they reflect GUtility at the moment the view binds to them. Closing
 * the dialog runs ClosingCommand, which removes this view model from ViewModelLocator.
 */
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using System;
    using System.Windows;
    using Kingdee.DRAVEZA.MobAppSer.KCloud;

    public class AboutMeViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public AboutMeViewModel()
        {
            BingCommand();
            // The serial-number row is shown only for the four authorization types listed here;
            // any other type, including eExperience, leaves it collapsed.
            if (GUtility.SerAuth == ServAuthType.eGenuine
                || GUtility.SerAuth == ServAuthType.eOverTime
                || GUtility.SerAuth == ServAuthType.eWhb
                || GUtility.SerAuth == ServAuthType.eWhbOverTime)
                ProSNOVisible = System.Windows.Visibility.Visible;
            else
                ProSNOVisible = System.Windows.Visibility.Collapsed;

            // A null or empty ShieldID hides the lock-number row, so its label is not shown with
            // nothing after it.
            ShieldIDVisible = string.IsNullOrEmpty(GUtility.ShieldID) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
     

        #region
        /// <summary>
        /// 产品序列号信息栏是否显示
        /// </summary>
        private System.Windows.Visibility m_ProSNOVisible = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility ProSNOVisible
        {
            get { return m_ProSNOVisible; }
            set
            {
                // Only a real change updates the field and notifies; the final true argument also
                // broadcasts a PropertyChangedMessage carrying the old and new values through the
                // MvvmLight messenger.
                if (m_ProSNOVisible != value)
                {
                    var oldValue = m_ProSNOVisible;
                    m_ProSNOVisible = value;
                    RaisePropertyChanged("ProSNOVisible", oldValue, value, true);
                }
            }
        }
        #endregion

        #region
        /// <summary>
        /// 加密锁号信息栏是否显示
        /// </summary>
        private System.Windows.Visibility m_ShieldIDVisible = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility ShieldIDVisible
        {
            get { return m_ShieldIDVisible; }
            set
            {
                if (m_ShieldIDVisible != value)
                {
                    var oldValue = m_ShieldIDVisible;
                    m_ShieldIDVisible = value;
                    RaisePropertyChanged("ShieldIDVisible", oldValue, value, true);
                }
            }
        }
        #endregion
        /// <summary>
        /// 产品版本
        /// </summary>
        public string ProVersion
        {
            get
            {
                // Example: VersionNo "3.0" and Version "2.1" give "产品版本：3.0(系统管理版本：V2.1)".
                return "产品版本：" + GUtility.BizProductInfo.VersionNo + "(系统管理版本：V" + GUtility.Version + ")"; 
            }
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string WindowTitle
        {
            get
            {
                string titleString = "";
                // The single {0} format yields the same text as the concatenation, e.g. a product
                // named A gives "A-系统管理".
                titleString = string.Format("{0}", GUtility.BizProductInfo.Name + "-系统管理");//产品名称+系统管理
                return titleString;
            }
        }

        /// <summary>
        /// 产品实例名称
        /// </summary>
        public string ProInstanceName
        {
            get
            {
                // The experience edition reports the fixed experience label; any other
                // authorization shows InstanceName, falling back to the default-instance text when
                // it is null or empty.
                if (GUtility.SerAuth == ServAuthType.eExperience)
                    return "产品实例：体验版";
                else
                    return "产品实例：" + (string.IsNullOrEmpty(GUtility.InstanceName) ? "默认实例" : GUtility.InstanceName);
            }
        }

        /// <summary>
        /// 产品序列号
        /// </summary>
        public string ProSNO
        {
            get
            {
                if (GUtility.BizProductInfo != null)
                    return "产品序列号：" + GUtility.BizProductInfo.SerialNo;
                else
                {
                    // Reading the serial number while BizProductInfo is null also collapses the
                    // serial-number row through the setter, so the row hides even if the
                    // constructor made it visible.
                    ProSNOVisible = System.Windows.Visibility.Collapsed;
                    return "产品序列号：无效";
                }
            }
        }
        /// <summary>
        /// 安全锁号
        /// </summary>
        public string ShieldID
        {
            get
            {
                return "安全锁号：" + GUtility.ShieldID;
            }
        }
        /// <summary>
        /// 软件代码
        /// </summary>
        public string ProSoftCode
        {
            get
            {
                return GUtility.PlatBizExtend.GetFixedSoftCode();
            }
        }
        /// <summary>
        /// 关闭事件
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        #region Command调用方法
        private void BingCommand()
        {
            ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }

        /// <summary>
        /// Removes this view model from ViewModelLocator; the null it returns is discarded by the
        /// RelayCommand lambda.
        /// </summary>
        private object Closing()
        {
            ViewModelLocator.UnRegisterModel(ModelType.AboutMeViewModel);
            return null;
        }
        #endregion
    }

}
