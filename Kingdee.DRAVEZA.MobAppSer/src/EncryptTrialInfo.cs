/*
 * Holds three notifying strings for data binding: a status, an error number and error text. Each
 * setter raises PropertyChanged only when the value actually changes. All three start out null.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class EncryptTrialInfo : ObservableObject
    {
        string m_DogStatus;
        string m_DogErrorNo;
        string m_DogErrorInfor;
        public string DogStatus
        {
            get { return m_DogStatus; }
            set 
            {
                // The != test compares strings by value, so repeating the same status raises no
                // event.
                if (m_DogStatus != value)
                {
                    m_DogStatus = value;
                    RaisePropertyChanged("DogStatus");
                }
            }
        }
        public string DogErrorNo
        {
            get { return m_DogErrorNo; }
            set
            {
                if (m_DogErrorNo != value)
                {
                    m_DogErrorNo = value;
                    RaisePropertyChanged("DogErrorNo");
                }
            }
        }
        public string DogErrorInfor
        {
            get { return m_DogErrorInfor; }
            set
            {
                if (m_DogErrorInfor != value)
                {
                    m_DogErrorInfor = value;
                    RaisePropertyChanged("DogErrorInfor");
                }
            }
        }

    }
}
