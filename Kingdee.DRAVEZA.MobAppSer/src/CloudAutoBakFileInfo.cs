/*
 * Holds one cloud backup file row for a bindable list, plus a parameter bag passed to a thread
 * that starts a cloud backup. CloudAutoBakFileInfo uses the same compare-then-notify setters as
 * the other entities: a setter stores a value and raises PropertyChanged under a literal name only
 * when the value changes. Its string fields start as string.Empty, so bindings see "" rather than
 * null before anything is assigned. ThreadStartCloudAutoParam has no behaviour; an instance
 * carries names in and, through the dictionary it references, results back out.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 云账套备份文件信息实体
    /// </summary>
    public class CloudAutoBakFileInfo : ObservableObject
    {
        /// <summary>
        /// Visibility.Visible is the enum's zero value, so the operation buttons show until
        /// OpBtnsVisi is set to Hidden or Collapsed.
        /// </summary>
        private System.Windows.Visibility m_OpBtnsVisi;
        public bool AllChk
        {
            get { return true; }
            set
            {
                if (m_AllChk == value)
                {
                    return;
                }

                m_AllChk = value;
                RaisePropertyChanged("AllChk");
            }
        }
        private bool m_AllChk;

        public bool FileChk
        {
            get { return m_FileChk; }
            set
            {
                if (m_FileChk == value)
                {
                    return;
                }

                m_FileChk = value;
                RaisePropertyChanged("FileChk");
            }
        }
        /// <summary>
        /// Starts false, so a new row begins unchecked.
        /// </summary>
        private bool m_FileChk;

        /// <summary>
        /// Auto-property with no notification, unlike BakFileName beside it.
        /// </summary>
        public string BakSrcFileName { get; set; }
        public string BakFileName
        {
            get { return m_BakFileName; }
            set
            {
                if (m_BakFileName == value)
                {
                    return;
                }

                m_BakFileName = value;
                RaisePropertyChanged("BakFileName");
            }
        }
        /// <summary>
        /// Starting at string.Empty means a later assignment of null counts as a change and raises
        /// the event.
        /// </summary>
        private string m_BakFileName = string.Empty;
        public string AcctName
        {
            get { return m_AcctName; }
            set
            {
                if (m_AcctName == value)
                {
                    return;
                }

                m_AcctName = value;
                RaisePropertyChanged("AcctName");
            }
        }
        private string m_AcctName = string.Empty;
        public string BackupTime
        {
            get { return m_BackupTime; }
            set
            {
                if (m_BackupTime == value)
                {
                    return;
                }

                m_BackupTime = value;
                RaisePropertyChanged("BackupTime");
            }
        }
        private string m_BackupTime = string.Empty;
        public string FileKey
        {
            get { return m_FileKey; }
            set
            {
                if (m_FileKey == value)
                {
                    return;
                }

                m_FileKey = value;
                RaisePropertyChanged("FileKey");
            }
        }
        private string m_FileKey = string.Empty;
        public System.Windows.Visibility OpBtnsVisi
        {
            get { return m_OpBtnsVisi; }
            set
            {
                if (m_OpBtnsVisi == value)
                {
                    return;
                }
                m_OpBtnsVisi = value;
                RaisePropertyChanged("OpBtnsVisi");
            }
        }
    }

    /// <summary>
    /// 线程启动云备份需要传输的参数
    /// </summary>
    public class ThreadStartCloudAutoParam
    {
        /// <summary>
        /// Sets nothing, so every property, resultDic included, is null until the caller assigns
        /// it.
        /// </summary>
        public ThreadStartCloudAutoParam() { }
        /// <summary>
        /// 服务端账套增量号
        /// </summary>
        public string DBName { get; set; }
        /// <summary>
        /// 账套备份名称
        /// </summary>
        public string AcctName { get; set; }
        /// <summary>
        /// 本地文件名
        /// </summary>
        public string LocalFileName { get; set; }
        /// <summary>
        /// 保存结果的字典只能传回来，不能自己回去
        /// </summary>
        public Dictionary<string, string> resultDic { get; set; }
    }
}
