/*
 * Backs a window that loads an SQL script from disk, shows it for editing and saving, and runs it
 * against an account set. The account number arrives in a LoadExecSQLWindow message carrying an
 * AcctManInfo. Opening a file records its path and puts its text in FileContent. Executing passes
 * that path and the account number to the platform service and shows the returned text in
 * ExeContent. Closing unregisters the message handler and removes the model from the locator.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Models;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.IO;
using System.Windows.Forms;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class ExecCommandModel : ViewModelBase
    {
        public ExecCommandModel()
        {
            BingCommand();
            //注册消息接受处理程序
            Messenger.Default.Register<NotificationMessage<object>>(this, obj => OnNotificationMessage(obj));
        }
        /// <summary>
        /// Path of the file last chosen in OpenFile. ExecSQL refuses to run while it is empty, and
        /// SaveFile never changes it.
        /// </summary>
        private string sOpenFile = string.Empty;
        #region 属性
        /// <summary>
        /// Account number from the last LoadExecSQLWindow message; it stays empty until such a
        /// message arrives.
        /// </summary>
        string m_AcctNum = string.Empty;
        string m_FileContent = string.Empty;
        public string FileContent
        {
            get
            {
                return m_FileContent;
            }
            set
            {
                if (m_FileContent == value)
                {
                    return;
                }
                var oldValue = m_FileContent;
                m_FileContent = value;
                RaisePropertyChanged("FileContent", oldValue, value, true);
            }
        }
        string m_ExeContent = string.Empty;
        public string ExeContent
        {
            get
            {
                return m_ExeContent;
            }
            set
            {
                if (m_ExeContent == value)
                {
                    return;
                }
                var oldValue = m_ExeContent;
                m_ExeContent = value;
                RaisePropertyChanged("ExeContent", oldValue, value, true);
            }
        }
        #endregion

        #region 消息响应
        private object OnNotificationMessage(NotificationMessage<object> msg)
        {
            AcctManInfo acctInfo;
            // Other notification texts are ignored. For this one, the content is cast to
            // AcctManInfo and its AcctNumber is stored for ExecSQL.
            if (msg.Notification == "LoadExecSQLWindow")
            {
                acctInfo = msg.Content as AcctManInfo;
                m_AcctNum = acctInfo.AcctNumber;
            }
            return null;
        }
        #endregion

        #region 命令绑定
        public RelayCommand ExecSQLCommand
        {
            get;
            private set;
        }
        public RelayCommand SaveFileCommand
        {
            get;
            private set;
        }
        public RelayCommand OpenFileCommand
        {
            get;
            private set;
        }
        public RelayCommand ClosingCommand
        {
            get;
            private set;
        }
        private void BingCommand()
        {
            ExecSQLCommand = new RelayCommand(() => ExecSQL(), () => true);
            SaveFileCommand = new RelayCommand(() => SaveFile(), () => true);
            OpenFileCommand = new RelayCommand(() => OpenFile(), () => true);
            ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }
        private object Closing()
        {
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.ExecCommandModel);
            return null;
        }
        #endregion

        #region 相应费动作
        private void OpenFile()
        {
            try
            {
                using (OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    fileDialog.InitialDirectory = "c:\\";//注意这里写路径时要用c:\\而不是c:\
                    fileDialog.Filter = "SQL文本 (*.sql)|*.sql";
                    fileDialog.FilterIndex = 2;
                    fileDialog.RestoreDirectory = true;
                    if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The path is stored before the file is read, so it stays set even if the
                        // read below throws.
                        sOpenFile = fileDialog.FileName;                        
                        // The file is read with Encoding.Default, the same encoding SaveFile
                        // writes with, so a script saved here reads back unchanged.
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(sOpenFile, System.Text.Encoding.Default))
                        {
                            FileContent = sr.ReadToEnd();         
                        }                       
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Read or dialog errors are shown as a plain message instead of being propagated.
                GUtility.ShowOKMessage(ex.Message);
            }
        }
        /// <summary>
        /// Writes the current FileContent to the chosen file, replacing its contents because append
        /// is false. The saved path does not become sOpenFile.
        /// </summary>
        private void SaveFile()
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.FileName = "";
                saveFileDialog.Filter = "SQL文本 (*.sql)|*.sql";
                saveFileDialog.DefaultExt = "sql";
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                    {
                        using (StreamWriter sw = new StreamWriter(saveFileDialog.FileName, false, System.Text.Encoding.Default))
                        {
                            sw.Write(FileContent);
                            sw.Flush();
                            sw.Close();
                        }                       
                    }
                }
            }
        }
        /// <summary>
        /// Passes the path in sOpenFile to the service, not the text currently held in FileContent.
        /// </summary>
        private void ExecSQL()
        {
            //根据账套ID获取账套数据库连接并执行
            if (string.IsNullOrEmpty(sOpenFile))
            {
                GUtility.ShowOKMessage("没有可以执行的命令！");
                return;
            }
            string sRet = string.Empty;
            GUtility.PlatBizExtend.ExecSQL(sOpenFile, m_AcctNum, ref sRet);          
            // Whatever text the service put in sRet is shown, and the operation log entry is
            // written after every call that gets past the empty-path check.
            ExeContent = sRet;
            GUtility.WriteOparetionLog("执行Sql命令！");
        }
        #endregion
    }
}
