/*
 * Describes one accounting period row that a view can bind to: the period label, its DateTo value
 * and two Visibility flags. The flags start in opposite states (block Visible, text Collapsed), so
 * by default the view shows the block and hides the text. Each setter raises PropertyChanged only
 * when the new value differs from the stored one, and its string literal must match the property
 * name for bindings to refresh.
 */
using System.Windows;
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer.Models {
    /// <summary>
    /// 账套期间对象
    /// </summary>
    public class PeriodDateList : ObservableObject {
        private string m_Period = string.Empty;
        private string m_DateTo = string.Empty;
        /// <summary>
        /// Block starts Visible and text starts Collapsed; a caller changing one normally changes
        /// the other too, or both elements show or both hide.
        /// </summary>
        private Visibility m_DateToBlockVisi = Visibility.Visible;
        private Visibility m_DateToTextVisi = Visibility.Collapsed;

        public PeriodDateList() : base() { }

        /// <summary>
        /// 账套期间
        /// </summary>
        public string Period {
            get { return m_Period; }
            set {
                if (m_Period != value) {
                    m_Period = value;
                    RaisePropertyChanged("Period");
                }
            }
        }
        /// <summary>
        /// 到
        /// </summary>
        public string DateTo {
            get { return m_DateTo; }
            set {
                // Value comparison on strings means writing the same date text again raises no
                // notification.
                if (m_DateTo != value) {
                    m_DateTo = value;
                    RaisePropertyChanged("DateTo");
                }
            }
        }

        /// <summary>
        /// 无文本可见性
        /// </summary>
        public Visibility DateToBlockVisi {
            get { return m_DateToBlockVisi; }
            set {
                if (m_DateToBlockVisi != value) {
                    m_DateToBlockVisi = value;
                    RaisePropertyChanged("DateToBlockVisi");
                }
            }
        }

        /// <summary>
        /// 文本可见性
        /// </summary>
        public Visibility DateToTextVisi {
            get { return m_DateToTextVisi; }
            set {
                if (m_DateToTextVisi != value) {
                    m_DateToTextVisi = value;
                    RaisePropertyChanged("DateToTextVisi");
                }
            }
        }
    }
}
