/*
 * Dialog that imports a temporary license from a .dat file, gated by a code derived from the
 * product's soft code and the current month. On load it shows the soft code. Button_Click compares
 * the typed code with EncodeSoftCode, asks for a file, passes it to
 * GUtility.BizExtend.ImportTempLicense, reloads product info and broadcasts a title update. The
 * window closes itself by sending CLOSE_IMPORTLIC, which it receives through its own message
 * registration.
 */
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer;
using Kingdee.DRAVEZA.MobAppSer.SSHService;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// ImportTempLicenseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImportTempLicenseWindow : ChromeWindowEx
    {
        public ImportTempLicenseWindow()
        {
            InitializeComponent();

			// The window itself is the recipient, which is what lets OnClosed unregister it.
			Messenger.Default.Register<NotificationMessage>(this, (msg) => OnNotificationMessage(msg));
		}

        protected override void OnClosed(EventArgs e)
        {
            Messenger.Default.Unregister<NotificationMessage>(this);
            base.OnClosed(e);
        }

        /// <summary>
        /// 处理全局消息
        /// </summary>
        /// <param name="msg"></param>
        private void OnNotificationMessage(NotificationMessage msg)
        {
			string sKey = msg.Notification;
            switch (sKey)
			{
                case "CLOSE_IMPORTLIC":
                    // Reached through the messenger, including the message that Button_Click sends
                    // after a successful import.
                    Close();
                    break;
                default:
                    break;
            }
        }

        private string EncodeSoftCode()
        {
            string sHWCode = EncryptGUtility.BizProductInfo.SoftCode;
            // The year and month are added without zero padding, so month 3 adds "3" and month 12
            // adds "12". The expected code therefore changes whenever the calendar month changes.
            sHWCode += DateTime.Today.Year.ToString() + DateTime.Today.Month.ToString();
            sHWCode += "draveza$2014";
            sHWCode = WebAPICommon.MD5String(sHWCode);
            // Keeps the four characters at indexes 2–5 of the MD5String result.
            sHWCode = sHWCode.Substring(2, 4);
            return sHWCode;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exact, case-sensitive match against the untrimmed input; on a mismatch no file
                // dialog opens.
                if (EncodeSoftCode() != txPassword.Text)
                {
                    GUtility.ShowErrorMessage(GUtility.DisText(203));
                    return;
                }
                // A default message that ImportTempLicense overwrites through its out parameter.
                string sError = GUtility.DisText(204);
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = GUtility.DisText(205);//"选择文件"
                openFileDialog.DefaultExt = ".dat";
                openFileDialog.Filter = "dat file|*.dat";
                // Nothing happens if the dialog is cancelled.
                if (openFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(openFileDialog.FileName))
                {
                    if (GUtility.BizExtend.ImportTempLicense(openFileDialog.FileName, out sError))
                    {
                        // Reloads product info so the newly imported license takes effect.
                        EncryptGUtility.ReLoadProductInfo(true, out sError);
                        GUtility.SendOpMessage("UPDATE_TITLEVERSION");
                        GUtility.ShowSuccessMessage(GUtility.DisText(206));
                        // Closes through the messenger rather than calling Close directly.
                        GUtility.SendOpMessage("CLOSE_IMPORTLIC");
                    }
                    else
                    {
                        GUtility.ShowErrorMessage(GUtility.DisText(207), sError);//"从文件中导入临时授权时发生错误！"
                    }
                }
            }
            catch (Exception ex)
            {
                GUtility.ShowErrorMessage(GUtility.DisText(207), ex.Message);
            }
        }

        private void ChromeWindowEx_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the soft code that the unlock code is derived from.
            txtSoftCode.Text = EncryptGUtility.BizProductInfo.SoftCode;
        }
    }
}
