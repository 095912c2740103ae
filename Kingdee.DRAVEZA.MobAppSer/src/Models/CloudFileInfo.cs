/*
 * Describes one file row that a view can bind to, with a selection flag and name, size,
 * display-size and ID strings. Each setter raises PropertyChanged only when the value really
 * changes. The string fields start as string.Empty, so a binding reads an empty string rather than
 * null until a caller assigns null.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer.Models {
    /// <summary>
    /// 文件信息
    /// </summary>
    public class CloudFileInfo : ObservableObject {
        /// <summary>
        /// Defaults to false, so new rows are unselected.
        /// </summary>
        private bool m_fileChk;
        /// <summary>
        /// 是否选中记录
        /// </summary>
        public bool fileChk {
            get { return m_fileChk; }
            set {
                if (m_fileChk != value) {
                    m_fileChk = value;
                    RaisePropertyChanged("fileChk");
                }
            }
        }

        private string m_SFileName = string.Empty;
        public string SFileName {
            get { return m_SFileName; }
            set {
                if (m_SFileName != value) {
                    m_SFileName = value;
                    RaisePropertyChanged("SFileName");
                }
            }
        }

        /// <summary>
        /// SFileSize and DisFileSize are independent strings; nothing here derives one from the
        /// other, so whoever fills the object keeps them consistent.
        /// </summary>
        private string m_SFileSize = string.Empty;
        public string SFileSize {
            get { return m_SFileSize; }
            set {
                if (m_SFileSize != value) {
                    m_SFileSize = value;
                    RaisePropertyChanged("SFileSize");
                }
            }
        }

        private string m_DisFileSize = string.Empty;
        public string DisFileSize {
            get { return m_DisFileSize; }
            set {
                if (m_DisFileSize != value) {
                    m_DisFileSize = value;
                    RaisePropertyChanged("DisFileSize");
                }
            }
        }

        /// <summary>
        /// Empty until assigned; nothing in this class checks that the ID is unique.
        /// </summary>
        private string m_File_ID = string.Empty;
        public string File_ID {
            get { return m_File_ID; }
            set {
                if (m_File_ID!= value) {
                    m_File_ID = value;
                    RaisePropertyChanged("File_ID");
                }
            }
        }
    }
}
