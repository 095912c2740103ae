/*
 * Backs the account-backup dialog. A "LoadWindow" message fills in the account's number, name and
 * ID and proposes a file name. LoadedCommand reads the last backup folder from the registry.
 * BackupAcctCommand validates the folder and name, asks before overwriting, checks free disk space
 * and runs the backup, then stores the folder for next time. ClosingCommand detaches the view
 * model from the messenger and the locator. Progress and closing are signalled to the views only
 * through ViewModelHelper operation messages.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Microsoft.Win32;
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.Models;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    public class DupAcctModel : ViewModelBase
    {
        private string m_AcctName = string.Empty;
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName != value)
                {
                    string oldValue = m_AcctName;
                    m_AcctName = value;
                    base.RaisePropertyChanged("AcctName", oldValue, value, true);
                }
            }
        }

        private string m_AcctID = string.Empty;

        public string AcctID
        {
            get { return m_AcctID; }
            set
            {
                if (m_AcctID != value)
                {
                    string oldValue = m_AcctID;
                    m_AcctID = value;
                    base.RaisePropertyChanged("AcctID", oldValue, value, true);
                }
            }
        }

        private string m_sSource = string.Empty;

        public string sSource
        {
            get { return m_sSource; }
            set
            {
                if (m_sSource != value)
                {
                    string oldValue = m_sSource;
                    m_sSource = value;
                    base.RaisePropertyChanged("sSource", oldValue, value, true);
                }
            }
        }

        private string m_AcctPath = string.Empty;

        public string AcctPath
        {
            get { return m_AcctPath; }
            set
            {
                if (m_AcctPath != value)
                {
                    string oldValue = m_AcctPath;
                    m_AcctPath = value;
                    base.RaisePropertyChanged("AcctPath", oldValue, value, true);
                }
            }
        }

        private string m_AcctNum = string.Empty;

        public string AcctNum
        {
            get { return m_AcctNum; }
            set
            {
                if (m_AcctNum != value)
                {
                    string oldValue = m_AcctNum;
                    m_AcctNum = value;
                    base.RaisePropertyChanged("AcctNum", oldValue, value, true);
                }
            }
        }

        private string m_FileName = string.Empty;

        public string FileName
        {
            get { return m_FileName; }
            set
            {
                if (m_FileName != value)
                {
                    string oldValue = m_FileName;
                    m_FileName = value;
                    base.RaisePropertyChanged("FileName", oldValue, value, true);
                }
            }
        }

        public DupAcctModel()
        {
            BingDupAcctCommand();
            // The messenger holds this registration until Closing unregisters it, so every
            // NotificationMessage<object> reaches this instance until the window closes.
            Messenger.Default.Register<NotificationMessage<object>>(this, obj => OnNotificationMessage(obj));
        }

        private object OnNotificationMessage(NotificationMessage<object> msg)
        {
            switch (msg.Notification)
            {
                case "LoadWindow":
                    // The message content is expected to be an AcctManInfo that identifies the
                    // account being backed up.
                    AcctManInfo acctInfo = ((GenericMessage<object>)msg).Content as AcctManInfo;
                    this.AcctNum = acctInfo.AcctNumber;
                    this.AcctName = acctInfo.AcctName;
                    this.AcctID = acctInfo.AcctID;
                    // The proposed name is "F", the account name, an underscore and today's date
                    // as eight digits; for an account named Sales it starts "FSales_". The user
                    // may still edit it before backing up.
                    this.FileName = "F" + AcctName + "_" + DateTime.Now.ToString("yyyyMMdd");
                    break;
            }
            return null;
        }

        private object Loaded()
        {
            // The folder is kept under HKLM Software\kingdee\BKPath in a value named after this
            // machine's host name. A successful backup writes it back, so the last used folder is
            // offered again.
            AcctPath = GFunction.GetRegisterKey(Registry.LocalMachine, "Software\\kingdee\\BKPath", Dns.GetHostName());
            return null;
        }
        /// <summary>
        /// 关闭窗口触发事件
        /// </summary>
        /// <returns></returns>
        private object UnloadForm()
        {
            // Tells the owning view to close the window.
            ViewModelHelper.SendOpMessage("CLOSE_USERDETAILD");
            return null;
        }
        /// <summary>
        /// 验证输入值是否合法
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        private bool IsNumberic(string strValue)
        {
            // Null or empty input counts as not numeric.
            if (string.IsNullOrEmpty(strValue))
                return false;

            foreach (char c in strValue)
            {
                // char.IsDigit accepts any Unicode decimal digit, so non-ASCII digits also pass.
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        #region 绑定Command

        /// <summary>
        /// 备份账套
        /// </summary>
        public RelayCommand BackupAcctCommand { get; private set; }
        /// <summary>
        /// 窗口被加载
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }
        /// <summary>
        /// 界面被关闭
        /// </summary>
        public RelayCommand ClosingCommand { get; private set; }
        private void BingDupAcctCommand()
        {
            // Every command's can-execute delegate returns true, so the bound controls are never
            // disabled by these commands.
            LoadedCommand = new RelayCommand(() => Loaded(), () => true);
            BackupAcctCommand = new RelayCommand(() => BackupAcct(), () => true);
            ClosingCommand = new RelayCommand(() => Closing(), () => true);
        }
        #endregion

        private object Closing()
        {
            // After this the instance stops receiving LoadWindow messages. Removing it from the
            // locator lets a new instance be created the next time the dialog opens.
            Messenger.Default.Unregister<NotificationMessage<object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.DupAcctModel);
            return null;
        }

        private bool CheckBackupAcct()
        {
            // The checks run in order and stop at the first failure, after showing its message. An
            // empty folder is reported before a missing one, and the file name is checked last.
            if (string.IsNullOrEmpty(this.AcctPath.Trim()))
            {
                GUtility.ShowOKMessage("路径不可为空。");
                return false;
            }
            if (!Directory.Exists(this.AcctPath))
            {
                GUtility.ShowOKMessage("路径不存在。");
                return false; ;
            }
            // Rejects a name containing any of * \ / ? | : ' < > " { }.
            if (Regex.IsMatch(this.FileName, @"[*\\/?\|:'<>""{}]"))
            {
                GUtility.ShowOKMessage("文件名称不允许包含特殊字符\r\\:*?'\"<>|/{}");
                return false;
            }
            return true;
        }


        private object BackupAcct()
        {
            try
            {
                if (!CheckBackupAcct())
                    return null;
                string destFileName = string.Empty;
                string destXMLFileName = string.Empty;
                // Builds the full paths of the backup file and its XML companion from the folder
                // and file name. The later checks use these paths.
                BizCommonDAL.CreateInstance(GUtility.KISProductID).DealDupAcctNames(AcctPath, this.FileName, out destFileName, out destXMLFileName);
                // The limit applies to the full path, so a long folder leaves less room for the
                // file name.
                if (destFileName.Length > 255)
                {
                    GUtility.ShowOKMessage("文件全名的长度不可超过255，请修改文件名。");
                    return null;
                }
                if (File.Exists(destFileName))
                {                    
                    // The question defaults to not overwriting, and any answer other than Yes
                    // abandons the backup.
                    if (GUtility.ShowQuestionMessage("备份路径下已存在同名的备份文件，是否覆盖？", false) != MessageBoxResult.Yes)
                        return null;
                }
                // The drive is the text before the first colon; "D:\Backup\FSales" gives "D". A
                // path without a colon makes Substring throw, which lands in the catch block.
                string aDriver = destFileName.Substring(0, destFileName.IndexOf(":"));
                DriveInfo theDrive = new DriveInfo(aDriver);
                // 300 * 1024 * 1024 is 314,572,800 bytes, which still fits in an int.
                if (theDrive.AvailableFreeSpace < (300 * 1024 * 1024))
                {
                    GUtility.ShowOKMessage("磁盘空间小于300M，请选择另外的磁盘。");
                    return null;
                }
                // The overwrite happens only after the user answers Yes and the path and disk
                // checks pass; the XML companion is deleted with the backup so the pair stays
                // consistent.
                if (File.Exists(destFileName))
                {
                    File.Delete(destFileName);
                    if (File.Exists(destXMLFileName))
                        File.Delete(destXMLFileName);
                }
                string strErr = "";
                // ACCT_WAITING puts the views into a waiting state. Every exit after it, whether
                // failure, success or exception, sends ACCT_COMMON to restore them.
                ViewModelHelper.SendOpMessage("ACCT_WAITING");
                // BackupDB receives the folder with a trailing backslash, and strErr carries the
                // reason shown when it fails.
                if (!GUtility.BizExtend.BackupDB(this.FileName, AcctPath + "\\", AcctNum, this.m_AcctName, false, out strErr))
                {
                    ViewModelHelper.SendOpMessage("ACCT_COMMON");
                    GUtility.ShowErrorMessage("备份失败", strErr);
                }
                else
                {
                    ViewModelHelper.SendOpMessage("ACCT_COMMON");
                    //显示备份文件的信息
                    string backupInfo = BizCommonDAL.CreateInstance(GUtility.KISProductID).GetDupOkMsg(AcctPath, FileName);
                    GUtility.WriteOparetionLog("备份成功！");
                    GUtility.ShowOKMessage(backupInfo);
                    AcctManInfo acctInfo = new AcctManInfo() { AcctName = this.AcctName, AcctNumber = this.AcctNum, AcctID = this.AcctID };
                    GFunction.WriteRegisterKey(Registry.LocalMachine, "Software\\kingdee\\BKPath", Dns.GetHostName(), AcctPath);
                    // When sSource is "1", the account is passed on with DELETEACCT_AFTERDUP
                    // before the upgrade window is closed. Any other value falls through to the
                    // plain CLOSE_UPGRADEACT below.
                    if (this.sSource == "1")
                    {//升级入口
                        ViewModelHelper.SendOpMessage<object>(acctInfo, "DELETEACCT_AFTERDUP");
                        ViewModelHelper.SendOpMessage("CLOSE_UPGRADEACT");
                        return null;
                    }
                }
                // Reached after a failed backup and after a successful one not started from the
                // upgrade entry, so CLOSE_UPGRADEACT is sent in both cases.
                ViewModelHelper.SendOpMessage("CLOSE_UPGRADEACT");
                return null;
            }
            catch (Exception e)
            {
                // An exception anywhere in the backup also restores the views, shows and logs the
                // error, and closes the upgrade window.
                ViewModelHelper.SendOpMessage("ACCT_COMMON");
                GUtility.ShowErrorMessage("备份失败，请检查备份路径，名称或磁盘空间。", e.Message);
                GUtility.WriteOparetionLog("备份失败," + e.ToString());
                ViewModelHelper.SendOpMessage("CLOSE_UPGRADEACT");
                return null;
            }
        }
    }
}
