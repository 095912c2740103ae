/*
 * Holds items for data binding. ListYear carries only a year name and has no change events.
 * PeriodDateList holds a period, a closing date and two visibility values that raise
 * PropertyChanged only when they change. The date's block visibility keeps the enum default,
 * Visible, while its text visibility starts Collapsed.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ListYear : ObservableObject
    {
        public string YearName { get; set; }
    }

    public class PeriodDateList : ObservableObject
    {
        /// <summary>
        /// Both strings start empty instead of null, so they can be read before any assignment
        /// without a null check.
        /// </summary>
        string m_Period = string.Empty;
        string m_DateTo = string.Empty;
        System.Windows.Visibility m_DateToBlockVisi;
        System.Windows.Visibility m_DateToTextVisi = System.Windows.Visibility.Collapsed;

        public string Period
        {
            get { return m_Period; }
            set
            {
                if (m_Period != value)
                {
                    m_Period = value;
                    RaisePropertyChanged("Period");
                }
            }
        }
        public string DateTo
        {
            get { return m_DateTo; }
            set
            {
                if (m_DateTo != value)
                {
                    m_DateTo = value;
                    RaisePropertyChanged("DateTo");
                }
            }
        }
        public System.Windows.Visibility DateToBlockVisi
        {
            get { return m_DateToBlockVisi; }
            set
            {
                // Visibility is an enum, so != compares values and repeating the current setting
                // raises no event.
                if (m_DateToBlockVisi != value)
                {
                    m_DateToBlockVisi = value;
                    RaisePropertyChanged("DateToBlockVisi");
                }
            }
        }
        public System.Windows.Visibility DateToTextVisi
        {
            get { return m_DateToTextVisi; }
            set
            {
                if (m_DateToTextVisi != value)
                {
                    m_DateToTextVisi = value;
                    RaisePropertyChanged("DateToTextVisi");
                }
            }
        }
    }
}
