/*
 * View model behind a dialog that imports a temporary license file. The import command opens a
 * file picker limited to .dat files and passes the chosen path to
 * GUtility.BizExtend.ImportTempLicense. On success it reloads the server license, then sends
 * messages to refresh the title and close the dialog; on failure it shows the returned or thrown
 * message. The closing command unregisters this view model from ViewModelLocator.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class ImportTempLicenseModel : ViewModelBase
    {
        public ImportTempLicenseModel()
        {
            // Both commands are created here, so they exist before any view binds to them.
            this.BingCommand();
        }

        private RelayCommand _ImportTempCommand;
        private RelayCommand _ClosingCommand;

        public RelayCommand ImportTempCommand
        {
            get { return _ImportTempCommand; }
            private set { _ImportTempCommand = value; }
        }

        public RelayCommand ClosingCommand
        {
            get { return _ClosingCommand; }
            private set { _ClosingCommand = value; }
        }

        private void BingCommand()
        {
            this.ImportTempCommand = new RelayCommand(() => ImportTempLicense());
            // The can-execute delegate returns true, so closing is always available.
            this.ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }

        string m_sSoftCode = "";
        public string SoftCode{
            // The getter reads the product's soft code directly, not m_sSoftCode; the setter
            // stores the value and raises a broadcast change notification through the messenger.
            get { return EncryptGUtility.BizProductInfo.SoftCode; }
            set {
                string sOldSoftCode = m_sSoftCode;
                m_sSoftCode = value;
                // Passing true as the last argument also broadcasts a PropertyChangedMessage
                // holding the old and new values.
                RaisePropertyChanged("SoftCode", sOldSoftCode, value, true);
            }
        }

        string m_sPassword = "";
        public string Password {
            get { return m_sPassword; }
            set {
                string sOldPassword = m_sPassword;
                m_sPassword = value;
                RaisePropertyChanged("Password", sOldPassword, value, true);
            }
        }
        /// <summary>
        /// Every path returns null; results reach the user only through message boxes and sent
        /// messages.
        /// </summary>
        private object ImportTempLicense() {
            try {
                // This default is replaced by the import's own message when the import runs.
                String sMsg = "未知错误";
                
                OpenFileDialog op = new OpenFileDialog();
                op.Title = "请选择需要的文件";
                op.DefaultExt = ".dat";
                op.Filter = "dat file|*.dat";
                Boolean? b = op.ShowDialog();
                // A cancelled or closed file dialog returns false, and nothing further happens.
                if (b == true && b != null) {
                    if (!String.IsNullOrEmpty(op.FileName)) {
                        // On failure the import's message in sMsg is what gets shown.
                        if (GUtility.BizExtend.ImportTempLicense(op.FileName, out sMsg)) {
                            // The license is reloaded before the title update is sent, so the
                            // refreshed title can reflect the new license.
                            EncryptGUtility.LoadSerLicenseUnTip();
                            ViewModelHelper.SendOpMessage("UPDATE_TITLEVERSION");
                            GUtility.ShowOKMessage("操作成功");
                            ViewModelHelper.SendOpMessage("CLOSE_IMPORTLIC");
                        }
                        else {
                            GUtility.ShowErrorMessage("操作失败", sMsg);
                        }
                    }
                }
                return null;
            } catch (Exception ex) {
                // Exceptions from the dialog, the import or the reload are shown to the user and
                // are not rethrown.
                GUtility.ShowErrorMessage("操作失败", ex.Message);
            }
            return null;
        }


        //取消视图模型注册
        private object Closing() {
            ViewModelLocator.UnRegisterModel(ModelType.ImportTempLicenseModel);
            return null;
        }

        /// <summary>
        /// The code is built from the soft code, the current year and month, and a fixed suffix,
        /// then MD5-hashed, and four characters starting at index 2 are kept. The month has no zero
        /// padding, so March adds "3" rather than "03", and the code changes each calendar month.
        /// </summary>
        private String EncodeSoftCode() {
            String sSoftCode = EncryptGUtility.BizProductInfo.SoftCode;
            sSoftCode += DateTime.Today.Year.ToString() + DateTime.Today.Month.ToString();
            sSoftCode += "SALT_PLACEHOLDER";
            sSoftCode = Kingdee.DRAVEZA.MobWeb.Utility.WebAPICommon.MD5String(sSoftCode);
            sSoftCode = sSoftCode.Substring(2, 4);
            return sSoftCode;
        }
    }
}
