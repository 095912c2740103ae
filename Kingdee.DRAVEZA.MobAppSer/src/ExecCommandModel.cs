/*
 * Loads a SQL script from disk into an editable text property, saves that text back to a file, and
 * runs the opened script against one account set. The constructor builds the four relay commands
 * and subscribes to object notifications. A "Load_ExecSQLWindow" notification supplies the account
 * number that ExecSQL sends along with the path of the last file opened. The result text comes
 * back in ExeContent. Closing drops the messenger subscription and this model's container
 * registration.
 */
using System;
using System.IO;
using System.Text;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Forms;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// View model for the SQL script window; the view binds FileContent, ExeContent and the four
    /// commands.
    /// </summary>
    public class ExecCommandModel : ParentViewModel
    {
        /// <summary>
        /// 打开的文件完整路径
        /// </summary>
        string sOpenFile = string.Empty;

        /// <summary>
        /// 账套编号
        /// </summary>
        string m_AcctNum = string.Empty;

        public ExecCommandModel()
        {
            this.BingCommand();

            // This registration is tied to this instance, and Closing removes it again.
            Messenger.Default.Register<NotificationMessage<object>>(this, (obj) =>
            {
                this.OnNotificationMessage(obj);
            });
        }

        /// <summary>
        /// 文件内容
        /// </summary>
        public string FileContent
        {
            get { return m_FileContent; }
            set
            {
                // Equal values return early, so no change notification is raised and bound views
                // are not refreshed needlessly.
                if (m_FileContent == value) { return; }

                string oldValue = m_FileContent;
                m_FileContent = value;
                RaisePropertyChanged("FileContent", oldValue, value, true);
            }
        }
        private string m_FileContent = string.Empty;

        /// <summary>
        /// 执行内容
        /// </summary>
        public string ExeContent
        {
            get { return m_ExeContent; }
            set
            {
                // Same early return as FileContent; only a real change raises the notification.
                if (m_ExeContent == value) { return; }

                string oldValue = m_ExeContent;
                m_ExeContent = value;
                RaisePropertyChanged("ExeContent", oldValue, value, true);
            }
        }
        private string m_ExeContent = string.Empty;

        private void OnNotificationMessage(NotificationMessage<object> msg)
        {
            switch (msg.Notification)
            {
                case "Load_ExecSQLWindow":
                    // Only this notification is acted on; its content is cast to AcctManInfo and
                    // its account number is kept for ExecSQL.
                    AcctManInfo info = msg.Content as AcctManInfo;
                    m_AcctNum = info.AcctNumber;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 执行SQL脚本
        /// </summary>
        public RelayCommand ExecSQLCommand { get; private set; }
        /// <summary>
        /// 保存文件
        /// </summary>
        public RelayCommand SaveFileCommand { get; private set; }

        /// <summary>
        /// 打开文件
        /// </summary>
        public RelayCommand OpenFileCommand { get; private set; }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// 以下部分是私有的实现方法
        /// </summary>
        private void BingCommand()
        {
            //执行SQL脚本
            this.ExecSQLCommand = new RelayCommand(
                () =>
                {
                    this.ExecSQL();
                });

            //保存文件
            this.SaveFileCommand = new RelayCommand(
                () =>
                {
                    this.SaveFile();
                });

            //打开文件
            this.OpenFileCommand = new RelayCommand(
                () =>
                {
                    this.OpenFile();
                });

            //窗口关闭
            this.ClosingCommand = new RelayCommand(
                 () =>
                 {
                     this.Closing();
                 });
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void Closing()
        {
            this.BeforeClosing();
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            SimpleIoc.Default.Unregister<ExecCommandModel>();
        }

        /// <summary>
        /// 打开文档
        /// </summary>
        private void OpenFile()
        {
            try
            {
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    // The filter string comes from display text 200 and FilterIndex 2 preselects
                    // its second filter pair; RestoreDirectory resets the process's current
                    // directory after the dialog closes.
                    ofd.InitialDirectory = "c:\\";
                    ofd.Filter = GUtility.DisText(200);
                    ofd.FilterIndex = 2;
                    ofd.RestoreDirectory = true;

                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        // The path is kept because ExecSQL runs the file on disk by this path, not
                        // the text in FileContent.
                        this.sOpenFile = ofd.FileName;
                        // Encoding.Default is the system's ANSI code page on .NET Framework,
                        // matching what SaveFile writes.
                        using (StreamReader sr = new System.IO.StreamReader(this.sOpenFile, Encoding.Default))
                        {
                            this.FileContent = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any dialog or read error is shown as a message instead of escaping the command.
                GUtility.ShowOKMessage(ex.Message);
            }

        }
        /// <summary>
        /// 保存文件
        /// </summary>
        private void SaveFile()
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.FileName = "";
                saveFileDialog.Filter = GUtility.DisText(200);
                // With DefaultExt set, a name typed without an extension is saved with ".sql"
                // added.
                saveFileDialog.DefaultExt = "sql";
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                    {
                        // Passing false for append overwrites an existing file rather than adding
                        // to it.
                        using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false, Encoding.Default))
                        {
                            writer.Write(this.FileContent);
                            writer.Flush();
                            writer.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 执行sql脚本
        /// </summary>
        private void ExecSQL()
        {
            // With no file opened through OpenFile there is nothing to run, so the user gets a
            // prompt and nothing executes.
            if (string.IsNullOrEmpty(this.sOpenFile))
            {
                GUtility.ShowOKMessage(GUtility.DisText(201));
                return;
            }

            string errMsg = string.Empty;

            // The script path and the account number from the load notification go to the business
            // layer; whatever text comes back in errMsg replaces ExeContent, even when it is
            // empty.
            GUtility.BizExtend.ExecSQL(sOpenFile, m_AcctNum, out errMsg);
            ExeContent = errMsg;

            // The log entry is written after every attempt that got past the file check.
            GUtility.WriteOparetionLog(GUtility.DisText(202));
        }
    }
}
