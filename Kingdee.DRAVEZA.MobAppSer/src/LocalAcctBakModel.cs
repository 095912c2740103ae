/*
 * Drives a local account-backup window. A "Load_LocalAcctBakWindow" message supplies the account
 * and proposes a file name, and the loaded command reads the saved backup folder and the
 * database-check preference. The backup command first checks folder, name, path length, overwrite
 * and disk space on the calling thread. It then shows a loading indicator and runs the check,
 * shrink and backup through a delegate's BeginInvoke. The completion callback hides the indicator
 * and closes the window whatever the outcome. After a successful backup the folder is remembered
 * in the registry, and a BKSource of "1" requests deletion of the account.
 */
using System;
using System.IO;
using System.Windows;
using System.Management;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class LocalAcctBakModel : ParentViewModel
    {
        public LocalAcctBakModel()
        {
            //绑定窗体和命令事件
            BingDupAcctCommand();
            // Object notifications stay registered until Closing unregisters them.
            Messenger.Default.Register<NotificationMessage<object>>(this, obj => OnNotificationMessage(obj));
        }
        #region  属性

        private bool m_CheckDB;
        private string m_AcctName = string.Empty;
        private string m_AcctID = string.Empty;

        /// <summary>
        /// 备份来源 0表示应用服务器上备份，1表示本地备份
        /// </summary>
        private string m_BKSource = string.Empty;
        private string m_AcctPath = string.Empty;
        private string m_AcctNum = string.Empty;
        private string m_FileName = string.Empty;

        /// <summary>
        /// 账套名称
        /// </summary>
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName == value)
                {
                    return;
                }
                var oldValue = m_AcctName;
                m_AcctName = value;
                this.RaisePropertyChanged("AcctName", oldValue, value, true);
            }
        }

        /// <summary>
        /// 账套ID
        /// </summary>
        public string AcctID
        {
            get { return m_AcctID; }
            set
            {
                if (m_AcctID == value)
                {
                    return;
                }
                var oldValue = m_AcctID;
                m_AcctID = value;
                this.RaisePropertyChanged("AcctID", oldValue, value, true);
            }
        }

        /// <summary>
        /// 备份来源 0表示应用服务器上备份，1表示本地备份
        /// </summary>
        public string BKSource
        {
            get { return m_BKSource; }
            set
            {
                if (m_BKSource == value)
                {
                    return;
                }
                var oldValue = m_BKSource;
                m_BKSource = value;
                this.RaisePropertyChanged("BKSource", oldValue, value, true);
            }
        }

        /// <summary>
        /// 账套路径
        /// </summary>
        public string AcctPath
        {
            get { return m_AcctPath; }
            set
            {
                if (m_AcctPath == value)
                {
                    return;
                }
                var oldValue = m_AcctPath;
                m_AcctPath = value;
                this.RaisePropertyChanged("AcctPath", oldValue, value, true);
            }
        }
        /// <summary>
        /// 账套号
        /// </summary>
        public string AcctNum
        {
            get { return m_AcctNum; }
            set
            {
                if (m_AcctNum == value)
                {
                    return;
                }
                var oldValue = m_AcctNum;
                m_AcctNum = value;
                this.RaisePropertyChanged("AcctNum", oldValue, value, true);
            }
        }

        /// <summary>
        /// 账套名
        /// </summary>
        public string FileName
        {
            get { return m_FileName; }
            set
            {
                if (m_FileName == value)
                {
                    return;
                }
                var oldValue = m_FileName;
                m_FileName = value;
                this.RaisePropertyChanged("FileName", oldValue, value, true);
            }
        }

        /// <summary>
        /// 检查数据库
        /// </summary>
        public bool CheckDB
        {
            get { return m_CheckDB; }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment raises
                // and broadcasts the change.
                var oldValue = m_CheckDB;
                m_CheckDB = value;
                this.RaisePropertyChanged("CheckDB", oldValue, value, true);
            }
        }

        private void OnNotificationMessage(NotificationMessage<object> msg)
        {
            switch (msg.Notification)
            {
                case "Load_LocalAcctBakWindow":
                    {
                        // The content must be an AcctManInfo. Anything else leaves info null, and
                        // the next line throws.
                        AcctManInfo info = ((GenericMessage<object>)msg).Content as AcctManInfo;
                        AcctNum = info.AcctNumber;
                        AcctName = info.AcctName;
                        AcctID = info.AcctID;
                        // The proposed name is "F", the account name, an underscore and today's
                        // date as yyyyMMdd; account "Sales" gives the form "FSales_yyyyMMdd".
                        FileName = "F" + AcctName + "_" + (DateTime.Now).ToString("yyyyMMdd");
                        break;
                    }

                default:
                    break;
            }
        }

        #endregion 属性

        #region  方法

        /// <summary>
        /// 加载
        /// </summary>
        private void Loaded()
        {
            AcctPath = AcctGUtility.GetAcctSavePath("BKPath");
            // The stored flag defaults to "0"; any other stored value turns the check on.
            CheckDB = (GUtility.BizExtend.GetAdSystemProfile("AcctBackup", "CheckDB", "0", true) != "0");
        }

        /// <summary>
        /// 判断字符串是否只包含阿拉伯数字
        /// </summary>
        /// <param name="strValue">需要判断的字符串</param>
        /// <returns>True：只包含阿拉伯数字   False：含有非阿拉伯数字</returns>
        private bool IsNumberic(string strValue)
        {
            // Null or empty input gives false. Otherwise the result is true only if char.IsDigit
            // accepts every character, and that includes non-ASCII decimal digits.
            if (string.IsNullOrEmpty(strValue))
            {
                return false;
            }

            foreach (char chr in strValue)
            {
                if (!Char.IsDigit(chr))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion 方法

        #region 事件绑定

        /// <summary>
        /// 账套备份
        /// </summary>
        public RelayCommand BackupAcctCommand { get; private set; }

        /// <summary>
        /// 加载窗体
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }

        /// <summary>
        /// 绑定命令
        /// </summary>
        private void BingDupAcctCommand()
        {
            //窗体加载完毕
            LoadedCommand = new RelayCommand(() =>
            {
                this.Loaded();
            });
            //账套备份
            BackupAcctCommand = new RelayCommand(() =>
            {
                BackupAcct();
            });

            //窗体关闭操作
            ClosingCommand = new RelayCommand(() => { Closing(); });
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        private void Closing()
        {
            // BeforeClosing runs first. After that the object messages are dropped and the type's
            // registration is removed from the default container.
            this.BeforeClosing();
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            SimpleIoc.Default.Unregister<LocalAcctBakModel>();
        }
        #endregion 事件绑定

        #region 账套备份及回滚

        /// <summary>   备份--检查账套路径及文件名
        /// 
        /// </summary>
        /// <returns></returns>
        private bool CheckBackupAcct()
        {
            // A path made only of whitespace counts as empty.
            if (string.IsNullOrEmpty(AcctPath.Trim()))
            {
                GUtility.ShowOKMessage(GUtility.DisText(154));
                return false;
            }

            // The folder must already exist; nothing is created here.
            if (!Directory.Exists(this.AcctPath))
            {
                GUtility.ShowOKMessage(GUtility.DisText(155));
                return false;
            }

            // Rejects any name containing * \ / ? | : ' < > " { }; the message appends the same
            // set of characters.
            if (Regex.IsMatch(this.FileName, @"[*\\/?\|:'<>""{}]"))
            {
                GUtility.ShowOKMessage(GUtility.DisText(184) + "\r\\:*?'\"<>|/{}");
                return false;
            }

            return true;
        }

        /// <summary>  备份--检查数据库
        /// 
        /// </summary>
        /// <returns></returns>
        private bool CheckDBForAcct()
        {
            try
            {
                // The checkbox state is saved to the profile before the check runs, so it persists
                // even if the user cancels afterwards.
                string checkDB = this.CheckDB ? "1" : "0";
                GUtility.BizExtend.SaveAdSystemProfile("AcctBackup", "CheckDB", checkDB, "", true);
                string message;
                if (this.CheckDB)
                {
                    // A failed check is logged and the user decides. Answering No returns false,
                    // which stops BackupAcctCommon before it shrinks the database.
                    if (!GUtility.BizExtend.DbccCheckdb(this.AcctNum, out message))
                    {
                        GUtility.WriteOparetionLog(GUtility.DisText(605) + message);
                        if (GUtility.ShowQuestionMessage(GUtility.DisText(604), false) == MessageBoxResult.No)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while saving or checking is only logged. Execution then falls
                // through to true, so the backup still proceeds.
                GUtility.WriteOparetionLog(GUtility.DisText(605) + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 调用异步
        /// </summary>
        private void CallAsyncBackupAcct()
        {
            // BeginInvoke runs BackupAcctCommon off the calling thread and calls BackupAcctBack
            // when it returns, including after an early return or a caught error.
            AsyncDealCommonVoid action = new AsyncDealCommonVoid(BackupAcctCommon);
            action.BeginInvoke(BackupAcctBack, action);
        }

        /// <summary>
        /// 备份完成
        /// </summary>
        /// <param name="ar"></param>
        private void BackupAcctBack(IAsyncResult ar)
        {
            // Both messages go out unconditionally, so the window closes after success,
            // cancellation or failure alike.
            GUtility.SendOpMessage("Hide_LocalAcctBak_Loading");
            GUtility.SendOpMessage("Close_LocalAcctBak");
        }

        /// <summary>
        /// 备份账套前置条件
        /// </summary>
        /// <returns></returns>
        private bool BeforeBackup()
        {
            if (!this.CheckBackupAcct())
            {
                return false;
            }

            // Both paths come back through the out arguments; clientFile is the companion file
            // that is deleted together with serverFile below.
            string serverFile, clientFile = string.Empty;
            BizCommonDAL.CreateInstance(GUtility.KISProductID).DealDupAcctNames(
                this.AcctPath, this.FileName, out serverFile, out clientFile);

            //检测文件名长度
            if (serverFile.Length > 255)
            {
                // Server paths longer than 255 characters are refused before any file is touched.
                GUtility.ShowOKMessage(GUtility.DisText(194));  //文件路径超长，请修改文件名
                return false;
            }

            //重名的备份路径
            if (File.Exists(serverFile))
            {
                // The overwrite question comes before the space check, but the old files are
                // removed only after every check has passed. Refusing, or running short of space,
                // leaves them in place.
                if (GUtility.ShowQuestionMessage(GUtility.DisText(195), false) != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            //检测当前硬盘空间
            string partition = serverFile.Substring(0, serverFile.IndexOf(":"));
            // The drive name is the text before the first colon, so serverFile must be a
            // drive-letter path such as C:\...; without a colon, Substring receives -1 and throws.
            DriveInfo info = new DriveInfo(partition);
            // The threshold is 300 × 1024 × 1024 = 314,572,800 bytes; the L suffix keeps the
            // product in long arithmetic.
            if (info.AvailableFreeSpace < (300L * 1024 * 1024))//300M
            {
                GUtility.ShowOKMessage(GUtility.DisText(196));
                return false;
            }

            //存在重名，则先删除原有的备份
            if (File.Exists(serverFile))
            {
                // The client file is deleted only when the server file existed.
                File.Delete(serverFile);
                if (File.Exists(clientFile))
                {
                    File.Delete(clientFile);
                }
            }

            return true;
        }

        /// <summary>
        /// 备份账套
        /// </summary>
        private void BackupAcct()
        {
            // Any failed precondition stops here, before the loading indicator appears.
            if (!this.BeforeBackup())
            {
                return;
            }

            // The indicator is shown before the worker starts, and BackupAcctBack hides it again.
            GUtility.SendOpMessage("Show_LocalAcctBak_Loading");
            this.CallAsyncBackupAcct();
        }

        /// <summary>
        /// 备份账套-公用
        /// </summary>
        private void BackupAcctCommon()
        {
            try
            {
                // A cancelled database check returns before the shrink, yet the completion
                // callback still closes the window.
                if (!this.CheckDBForAcct())
                {
                    return;
                }
                string message = string.Empty;
                // The shrink result and message are ignored; the backup runs either way.
                GUtility.BizExtend.ShrinkDB(this.m_AcctNum, out message);//压缩数据库
                string result = null;
                // AcctPath gets a trailing backslash here, and the file name is passed separately.
                if (!GUtility.BizExtend.BackupDB(FileName, AcctPath + "\\", AcctNum, m_AcctName, false, out result))
                {
                    GUtility.ShowErrorMessage(GUtility.DisText(197), result); //备份账套出错
                    return;
                }
                string bakMsg = BizCommonDAL.CreateInstance(GUtility.KISProductID).GetDupOkMsg(
                    AcctPath, this.FileName);

                GUtility.WriteSerLog(GUtility.DisText(198));
                // The success text comes from GetDupOkMsg and is built from the same folder and
                // file name.
                GUtility.ShowOKMessage(bakMsg);

                AcctManInfo accountInfo = new AcctManInfo()
                {
                    AcctName = this.AcctName,
                    AcctNumber = this.AcctNum,
                    AcctID = this.AcctID
                };

                // Only after a successful backup is the folder saved in a LocalMachine key, under
                // a value named after this host.
                Kingdee.DRAVEZA.MobAppSer.Foundation.GFunction.WriteRegisterKey(Microsoft.Win32.Registry.LocalMachine, "Software\\kingdee\\BKPath", System.Net.Dns.GetHostName(), this.AcctPath);
                if (this.BKSource == "1")
                {
                    // With BKSource "1" the account details are sent so the account can be deleted
                    // after the local backup. Any other value ends the backup here.
                    GUtility.SendOpMessage(accountInfo, "DeleteAcct_AfterLocalBak");//删除账套
                }
            }
            catch (Exception ex)
            {
                // Any exception shows an error and logs the full exception text, not just its
                // message.
                GUtility.ShowErrorMessage(GUtility.DisText(199), ex.Message);
                GUtility.WriteSerLog(GUtility.DisText(197) + ex.ToString());
            }
        }
        #endregion 账套备份及回滚
    }
}
