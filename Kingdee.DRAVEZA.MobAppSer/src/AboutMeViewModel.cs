/*
 * Supplies the text and visibility values for an about dialog. Everything is built from licence
 * state held by EncryptGUtility and from display templates that GUtility.DisText returns by index.
 * The constructor wires the close command first and then sets the two visibility flags once, so
 * those flags reflect licence state at creation time only. The string properties are recomputed on
 * every read, and the ProSNO getter can also hide the serial-number row as a side effect. Closing
 * runs BeforeClosing and then removes this view model's registration from SimpleIoc.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class AboutMeViewModel : ParentViewModel
    {
        /// <summary>
        /// 打开窗口
        /// </summary>
        public AboutMeViewModel()
        {
            //绑定命令
            BingCommand();

            // The serial-number row shows only for a genuine licence. Both flags already start
            // Collapsed in their field initialisers, so the else branches only restate the
            // default.
            if (EncryptGUtility.IsGenuine())
            {
                ProSNOVisible = Visibility.Visible;
            }
            else
            {
                ProSNOVisible = Visibility.Collapsed;
            }

            // A null or empty shield ID hides its row; any non-empty value shows it.
            if (string.IsNullOrEmpty(EncryptGUtility.ShieldID))
            {
                ShieldIDVisible = Visibility.Collapsed;
            }
            else
            {
                ShieldIDVisible = Visibility.Visible;
            }
        }     

        private Visibility m_ProSNOVisible = Visibility.Collapsed;
        public Visibility ProSNOVisible
        {
            get
            {
                return m_ProSNOVisible;
            }
            set
            {
                if (m_ProSNOVisible == value)
                {
                    return;
                }

                var oldValue = m_ProSNOVisible;
                m_ProSNOVisible = value;
                // The final true also broadcasts a PropertyChangedMessage through the MVVM Light
                // messenger, besides the normal PropertyChanged event. The equality check above
                // keeps repeated assignments from raising either one.
                this.RaisePropertyChanged("ProSNOVisible", oldValue, value, true);
            }
        }

        private Visibility m_ShieldIDVisible = Visibility.Collapsed;
        public Visibility ShieldIDVisible
        {
            get
            {
                return m_ShieldIDVisible;
            }
            set
            {
                if (m_ShieldIDVisible == value)
                {
                    return;
                }

                var oldValue = m_ShieldIDVisible;
                m_ShieldIDVisible = value;
                this.RaisePropertyChanged("ShieldIDVisible", oldValue, value, true);
            }
        }


        /// <summary>
        /// 软件版本号
        /// </summary>
        public static String ProVersion
        {
            get
            {
                // Template 135 receives the product version as argument 0 and the system version
                // as argument 1. BizProductInfo is read here without the null check that ProSNO
                // performs.
                return string.Format(GUtility.DisText(135), EncryptGUtility.BizProductInfo.VersionNo, GUtility.SysVersion);
            }
        }
        /// <summary>
        /// 窗体标题
        /// </summary>
        public static String WindowTitle
        {
            get
            {
                return string.Format(GUtility.DisText(0), EncryptGUtility.BizProductInfo.Name);
            }
        }

        /// <summary>
        /// 数据中心
        /// </summary>
        public static String ProInstanceName
        {
            get
            {
                // In experience mode the instance placeholder is filled with fixed text 137,
                // whatever InstanceName holds. Otherwise a null or empty InstanceName falls back
                // to text 138.
                if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
                {
                    return string.Format(GUtility.DisText(136), GUtility.DisText(137));
                }
                return string.Format(GUtility.DisText(136), string.IsNullOrEmpty(GUtility.InstanceName) ? GUtility.DisText(138) : GUtility.InstanceName);
            }
        }

        /// <summary>
        /// 软件序列号
        /// </summary>
        public String ProSNO
        {
            get
            {
                if (EncryptGUtility.BizProductInfo != null)
                {
                    string downStr = "";
                    // A LeaseContract of exactly 0 appends text 596 after the formatted serial;
                    // any other value appends nothing.
                    if (EncryptGUtility.LeaseContract == 0)
                    {
                        downStr = GUtility.DisText(596);
                    }
                    return string.Format(GUtility.DisText(139), EncryptGUtility.BizProductInfo.SerialNo) + downStr;
                }
                else
                {
                    // Without product info the getter hides the serial row itself, and that setter
                    // broadcasts the change. A binding that only reads ProSNO can therefore change
                    // ProSNOVisible while the view is rendering. The returned text puts
                    // placeholder 140 where the serial would be.
                    ProSNOVisible = Visibility.Collapsed;
                    return string.Format(GUtility.DisText(139), GUtility.DisText(140));
                }
            }
        }

        /// <summary>
        /// 产品ID
        /// </summary>
        public static String ShieldID
        {
            get
            {
                return string.Format(GUtility.DisText(141), EncryptGUtility.ShieldID);
            }
        }

        /// <summary>
        /// 软件型号
        /// </summary>
        public static String ProSoftCode
        {
            get
            {
                // Returned as is, with no DisText template applied, unlike the other labels.
                return GUtility.BizExtend.GetFixedSoftCode();
            }
        }

        /// <summary>
        /// 关闭窗口命令
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BingCommand()
        {
            //窗口关闭
            ClosingCommand = new RelayCommand(() =>
            {
                // BeforeClosing comes from ParentViewModel and runs first; only then is this
                // type's registration removed from the default container.
                this.BeforeClosing();
                SimpleIoc.Default.Unregister<AboutMeViewModel>();
            });
        }
    }
}
