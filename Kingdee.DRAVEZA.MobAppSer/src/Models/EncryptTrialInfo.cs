/*
 * Holds the trial lock's status, error code and error text as strings for WPF data binding. Each
 * setter stores the value and raises PropertyChanged under the property's own name only when the
 * new value differs from the stored one, so all three properties refresh bound views.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// 市场专用加密锁/试用版信息
    /// DogStatus 字符串 试用加密锁状态
    /// DogErrorNo 字符串 试用加密锁错误代码
    /// DogErrorInfor 字符串 试用加密锁错误信息
    /// </summary>
    public class EncryptTrialInfo : ObservableObject
    {
        #region 成员变量

        private string m_DogStatus;
        private string m_DogErrorNo;
        private string m_DogErrorInfor;
        #endregion

        #region 属性定义
        /// <summary>
        /// 试用加密锁状态
        /// </summary>
        public string DogStatus
        {
            get
            {
                return m_DogStatus;
            }
            set
            {
                // Equal text causes no notification; a change from null to "" does, since the two
                // compare unequal.
                if (m_DogStatus != value)
                {
                    m_DogStatus = value;
                    RaisePropertyChanged("DogStatus");
                }
            }
        }

        /// <summary>
        /// 试用加密锁错误代码
        /// </summary>
        public string DogErrorNo
        {
            get
            {
                return m_DogErrorNo;
            }
            set
            {
                if (m_DogErrorNo != value)
                {
                    m_DogErrorNo = value;
                    RaisePropertyChanged("DogErrorNo");
                }
            }
        }

        /// <summary>
        /// 试用加密锁错误信息
        /// </summary>
        public string DogErrorInfor
        {
            get
            {
                return m_DogErrorInfor;
            }
            set
            {
                if (m_DogErrorInfor != value)
                {
                    m_DogErrorInfor = value;
                    RaisePropertyChanged("DogErrorInfor");
                }
            }
        }
        #endregion
    }
}
