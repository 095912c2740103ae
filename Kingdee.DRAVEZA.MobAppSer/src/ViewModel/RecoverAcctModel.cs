/*
 * Restores an accounting set from a backup file under a new account number and name. LoadedCommand
 * fills AcctPath with the saved restore path. RecoverAcctCommand validates the entered values in a
 * fixed order, checks the database for a duplicate name or number, then calls
 * BizExtend.RecoverAcct and syncs account rights on success. Progress and closing reach the view
 * as ViewModelHelper messages: ACCT_WAITING before the restore, ACCT_COMMON after it on every
 * outcome, then CLOSE_RECOVERACCT. ClosingCommand unregisters from the Messenger and removes the
 * model from the ViewModelLocator.
 */
using System;

using System.IO;
using System.Windows;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using System.Windows.Threading;


using Kingdee.DRAVEZA.MobAppSer.KCloud;

using Kingdee.DRAVEZA.MobAppSer.Views;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// 恢复账套
    /// </summary>
    public class RecoverAcctModel : ViewModelBase
    {
        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        public RecoverAcctModel()
        {
            
            BingRecoverAcctCommand();
        }

        #endregion

        #region 属性
        /// <summary>
        /// The backing fields start as empty strings rather than null, so the Trim calls in
        /// RecoverAcct work before the user types anything.
        /// </summary>
        string m_AcctName = string.Empty;
        string m_AcctPath = string.Empty;
        string m_AcctNum = string.Empty;
        string m_File = string.Empty;
        string m_DataFile = string.Empty;
        string m_LogFile = string.Empty;

        /// <summary>
        /// 账套名
        /// </summary>
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName == value) return;
                var oldValue = m_AcctName;
                m_AcctName = value;
                RaisePropertyChanged<string>("AcctName", oldValue, value, true);
            }

        }
        /// <summary>
        /// 数据库文件路径
        /// </summary>
        public string AcctPath
        {
            get { return m_AcctPath; }
            set
            {
                if (m_AcctPath == value) return;
                var oldValue = m_AcctPath;
                m_AcctPath = value;
                RaisePropertyChanged<string>("AcctPath", oldValue, value, true);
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
                if (m_AcctNum == value) return;
                var oldValue = m_AcctNum;
                m_AcctNum = value;
                RaisePropertyChanged<string>("AcctNum", oldValue, value, true);
            }

        }

        /// <summary>
        /// 账套文件
        /// </summary>
        public string File
        {
            get { return m_File; }
            set
            {
                if (m_File == value) return;
                var oldValue = m_File;
                m_File = value;
                RaisePropertyChanged<string>("File", oldValue, value, true);
            }

        }


        /// <summary>
        /// 数据库文件
        /// </summary>
        public string DataFile
        {
            get { return m_DataFile; }
            set
            {
                if (m_DataFile == value) return;
                var oldValue = m_DataFile;
                m_DataFile = value;
                RaisePropertyChanged<string>("DataFile", oldValue, value, true);
            }

        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string LogFile
        {
            get { return m_LogFile; }
            set
            {
                if (m_LogFile == value) return;
                var oldValue = m_LogFile;
                m_LogFile = value;
                RaisePropertyChanged<string>("LogFile", oldValue, value, true);
            }

        }

        #endregion
      
        #region  窗口初始化调用事件
        /// <summary>
        /// 窗口初始化调用事件
        /// </summary>
        private object Loaded()
        {
            // The save path is looked up by the key "RSPath"; assigning it through the property
            // raises the change notification, so the bound path box shows it.
            AcctPath=AcctGUtility.GetAcctSavePath("RSPath");          
            return null;
        }
        #endregion

        #region  关闭窗口
        private object UnloadForm()
        {
            ViewModelHelper.SendOpMessage("CLOSE_UPGRADEACT");
            return null;
        }
        #endregion

        #region  IsNumberic
        /// <summary>
        /// Returns false for null or empty input and true only when every character is a digit;
        /// char.IsDigit also accepts non-ASCII decimal digits such as full-width ones.
        /// </summary>
        bool IsNumberic(string strValue)
        {
            if (string.IsNullOrEmpty(strValue)) return false;

            foreach (char c in strValue)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }           
            return true;
        }
        #endregion

        #region CheckString
        /// <summary>
        /// Accepts only names whose first character is an ASCII letter (codes 65-90 for A-Z, 97-122
        /// for a-z) and whose later characters are letters, digits (48-57) or underscore (95). For
        /// example, "A01_b" passes, while "1AB" and "A-1" fail. An empty string makes name[0]
        /// throw, so callers must reject empty input first, as RecoverAcct does.
        /// </summary>
        bool CheckString(string name)
        {
            if (!((Convert.ToInt32(name[0]) >= 65 && Convert.ToInt32(name[0]) <= 90) || (Convert.ToInt32(name[0]) >= 97 && Convert.ToInt32(name[0]) <= 122)))
                return false;
            for (int i = 1; i < name.Length; i++)
            {
                if (((Convert.ToInt32(name[i]) < 65 || Convert.ToInt32(name[i]) > 90) && (Convert.ToInt32(name[i]) < 48 || Convert.ToInt32(name[i]) > 57))
                    && (Convert.ToInt32(name[i]) != 95 && (Convert.ToInt32(name[i]) < 97 || Convert.ToInt32(name[i]) > 122)))
                   return false;
            }
            return true;
        }
        #endregion

        #region 命令定义
        /// <summary>
        /// 恢复账套命令
        /// </summary>
        public RelayCommand RecoverAcctCommand { get; private set; }

        public RelayCommand LoadedCommand { get; private set; }

        public RelayCommand ClosingCommand { get; private set; }

        #endregion

        #region 定义命令
        private void BingRecoverAcctCommand()
        {
            // All three commands can always execute; validation happens inside RecoverAcct instead
            // of through a can-execute check.
            this.LoadedCommand = new RelayCommand(() => this.Loaded(), () => true);
            this.RecoverAcctCommand = new RelayCommand(() => this.RecoverAcct(), () => true);
            this.ClosingCommand = new RelayCommand(() => this.Closing(),()=>true);
        }
        #endregion
       
        #region 恢复事件
        private object Closing()
        {
            // Removes every NotificationMessage<Object> registration this model holds on the
            // default Messenger before the locator drops it.
            Messenger.Default.Unregister<NotificationMessage<Object>>(this);
            ViewModelLocator.UnRegisterModel(ModelType.RecoverAcctModel);
            return null;
        }
        private object VchGroupClick(RoutedEventArgs e)
        {
            return null;
        }

        private object TaxTypeClick(RoutedEventArgs e)
        {
            return null;
        }

        private object AcctTypeChanged(SelectionChangedEventArgs e)
        {
            return null;
        }
        /// <summary>
        /// Each failing check shows a message and stops. The order matters because later checks
        /// rely on earlier ones; for example, CheckString needs a non-empty AcctNum.
        /// </summary>
        private object RecoverAcct()
        {
            string sPath = null;
            if (string.IsNullOrEmpty(this.AcctNum.Trim()))
            {
                GUtility.ShowOKMessage("账套号不可为空，请输入内容。");
                return null;
            }
            // Catches a space after the first character. A leading space gives index 0 and passes
            // here, but CheckString rejects it later because a space is not a letter.
            if (AcctNum.IndexOf(" ") > 0)
            {
                GUtility.ShowOKMessage("账套号不能包含空格。");
                return null;
            }
            try
            {
                // int.Parse succeeds only when the first character is a digit, and that case is
                // rejected. For any other character it throws FormatException, which the empty
                // catch swallows so validation continues: "9ab" is rejected, while "ab9" goes on.
                int iaValue = int.Parse(AcctNum.Substring(0, 1));
                GUtility.ShowOKMessage("账套号首字符不可以为数字，请重新输入。");
                return null;
            }
            catch
            { }
            if (string.IsNullOrEmpty(this.AcctName.Trim()))
            {
                GUtility.ShowOKMessage("账套名称不可为空，请输入内容。");
                return null;
            }
            if (GUtility.IsContainSpCH(this.AcctName))
            {
                GUtility.ShowOKMessage("账套名称不允许包含特殊字符\r:*?\'\"<>|/\\{}");
                return false;
            }

            if (!this.CheckString(this.AcctNum))
            {
                GUtility.ShowOKMessage("账套号存在非字母和数字的字符。");
                return null;
            }
            if (string.IsNullOrEmpty(this.AcctPath.Trim()))
            {
                GUtility.ShowOKMessage("数据库文件路径不可为空!");
                return null;
            }
            if (!Directory.Exists(this.AcctPath.Trim()))
            {
                GUtility.ShowOKMessage("数据库文件路径不存在!");
                return null;
            }

            // Trimming through the setters raises change notifications, so the view shows the
            // trimmed values that the queries below use.
            AcctName = AcctName.Trim();
            AcctNum = AcctNum.Trim();
            // Single quotes in the name are doubled to keep the filter string well formed. AcctNum
            // in the next query gets no quote doubling because CheckString has already limited it
            // to letters, digits and underscore.
            if (GUtility.BizExtend.ExistDB("FAcctName='" + AcctName.Replace("'", "''") + "' and FPID='" + GUtility.PID + "'"))
            {
                GUtility.ShowOKMessage("账套名称重复！");
                return null;
            }
            if (GUtility.BizExtend.ExistDB("FAcctNumber='"+AcctNum+"'"))
            {
                GUtility.ShowOKMessage("账套号重复！");
                return null;
            }

            ViewModelHelper.SendOpMessage("ACCT_WAITING");
            try
            {
                // The backup path is File with its last three characters replaced by "bak"; for
                // example, C:\data\acct.zip becomes C:\data\acct.bak. A File shorter than three
                // characters, such as the empty default, makes Substring throw, and the catch
                // below reports that as a failed restore. On failure, sPath is passed to the error
                // message.
                if(GUtility.BizExtend.RecoverAcct(File.Substring(0,File.Length-3)+"bak",GUtility.PID,AcctPath, AcctNum, AcctName, DataFile, LogFile, out sPath))
                {
                    ViewModelHelper.SendOpMessage("ACCT_COMMON");
                    bool isOpen=false;
                    // Account rights are synced only after a successful restore, before the
                    // success is logged and shown.
                    GUtility.BizExtend.AcctRightsSynch(out isOpen);
                    GUtility.WriteOparetionLog("恢复账套成功！");
                    GUtility.ShowOKMessage("恢复账套成功！");
                }
                else
                {
                    ViewModelHelper.SendOpMessage("ACCT_COMMON");
                    GUtility.ShowErrorMessage("恢复账套失败",sPath);
                }
                // CLOSE_RECOVERACCT is sent on both success and failure, after the result message
                // has been shown.
                ViewModelHelper.SendOpMessage("CLOSE_RECOVERACCT");
            }
            catch (Exception ex)
            {
                ViewModelHelper.SendOpMessage("ACCT_COMMON");
                GUtility.ShowErrorMessage("恢复账套失败，请检查要恢复的账套备份。", ex.Message);
                ViewModelHelper.SendOpMessage("CLOSE_RECOVERACCT");
            }

            return null;
        }

        #endregion

    }
}
