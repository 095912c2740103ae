/*
 * Holds one manually backed-up cloud file row for a bindable list: check box state, display name
 * and size, the upload identifier, the file's relative key, its source, and whether its operation
 * buttons show. Each notifying property compares the new value with its field and raises
 * PropertyChanged under a literal name only on a change, so the name string must track the
 * property name. String fields start as string.Empty, and UpTime is a plain auto-property that
 * never notifies.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    /// <summary>
    /// 云备份文件信息实体
    /// </summary>
    public class CloudHandFileInfo : ObservableObject
    {
        /// <summary>
        /// Visibility.Visible is the enum's zero value, so the buttons start visible.
        /// </summary>
        private System.Windows.Visibility m_OpBtnsVisi;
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
        /// Starts false, so new rows begin unchecked.
        /// </summary>
        private bool m_FileChk;

        public string SFileName
        {
            get { return m_SFileName; }
            set
            {
                if (m_SFileName == value)
                {
                    return;
                }

                m_SFileName = value;
                RaisePropertyChanged("SFileName");
            }
        }
        private string m_SFileName = string.Empty;

        /// <summary>
        /// Display text only; nothing here derives it from a numeric size.
        /// </summary>
        public string DisFileSize
        {
            get { return m_DisFileSize; }
            set
            {
                if (m_DisFileSize == value)
                {
                    return;
                }

                m_DisFileSize = value;
                RaisePropertyChanged("DisFileSize");
            }
        }
        private string m_DisFileSize = string.Empty;

        public string File_ID//上传初始化返回的标识
        {
            get { return m_File_ID; }
            set
            {
                if (m_File_ID == value)
                {
                    return;
                }

                m_File_ID = value;
                RaisePropertyChanged("File_ID");
            }
        }
        private string m_File_ID = string.Empty;

        public string FileKey//文件相对路径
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


        /// <summary>
        /// FileSrcDis and FileSrc are independent fields; setting FileSrc does not update this
        /// display text.
        /// </summary>
        public string FileSrcDis
        {
            get { return m_FileSrcDis; }
            set
            {
                if (m_FileSrcDis == value)
                {
                    return;
                }
                m_FileSrcDis = value;
                RaisePropertyChanged("FileSrcDis");
            }
        }
        private string m_FileSrcDis = string.Empty;
        public string FileSrc
        {
            get { return m_FileSrc; }
            set
            {
                if (m_FileSrc == value)
                {
                    return;
                }

                m_FileSrc = value;
                RaisePropertyChanged("FileSrc");
            }
        }
        private string m_FileSrc = string.Empty;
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


        /// <summary>
        /// Changes raise no event, so a bound view shows a new value only when the row is re-read.
        /// </summary>
        public string UpTime { get; set; }
    }
}
