/*
 * Backs a WPF period-setup view built on MvvmLight. It offers a list of 50 years counted from a
 * start year and, for the selected year, a list of 12 or 13 periods with their end dates. View
 * commands feed RefreshPeriods, RefreshDate and RefreshPeriods1, and each of these rebuilds
 * PeriodList as a whole. The dates kept for each year build up in the YearPeriod string as one
 * fixed-width entry per year. Switching years, saving and changing the start year all append or
 * cut entries in that string, while Loaded seeds the year fields the other handlers read.
 */
namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using Kingdee.DRAVEZA.MobAppSer.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class PeriodSetModel : ViewModelBase
    {
        /// <summary>
        /// Date a row showed before it entered edit mode; CanChangeDateTo writes it back when the
        /// edited text does not parse as a date.
        /// </summary>
        private string m_lastDateTo = string.Empty;
        private string YearName = string.Empty;
        private string m_StartYear = string.Empty;
        /// <summary>
        /// Year currently selected in the year list, whose dates PeriodList holds; RefreshDate uses
        /// it to choose which later years' saved entries to drop.
        /// </summary>
        private string m_CurrentYear = string.Empty;
        /// <summary>
        /// rdo1 and rdo2 record whether the 12- and 13-period radio buttons may be enabled;
        /// ToYearListSelection copies them back to rdoEable12 and rdoEable13 only when the first
        /// year in the list is selected.
        /// </summary>
        private bool rdo1 = false;
        private bool rdo2 = false;
        private string Period = string.Empty;
        private string DateTo = string.Empty;
        private string Years = string.Empty;
        /// <summary>
        /// The click handlers write this field directly instead of going through PeriodCount's
        /// setter, so those changes raise no notification.
        /// </summary>
        private int m_PeriodCount = 12;
        private List<ListYear> m_YearList = new List<ListYear>();
        private ListYear m_Year = new ListYear();
        private List<PeriodDateList> m_PeriodList = new List<PeriodDateList>();
        private PeriodDateList m_Period = new PeriodDateList();
        private Visibility m_DateToTextVisi = Visibility.Visible;
        private Visibility m_DateToBlockVisi = Visibility.Visible;

        private bool m_rdoEable12 = false;
        private bool m_m_rdoEable13 = false;
        private bool m_NatureEable = true;
        private bool m_IsNature = false;
        /// <summary>
        /// Default period end dates as four-character MMdd groups, one per period; FillInitDate
        /// reads group i at offset (i - 1) * 4, so 12 periods need at least 48 characters.
        /// </summary>
        private string m_InitDates = string.Empty;
        private string m_YearPeriod = string.Empty; //返回结果对应的年初年期间
        private string m_InitYear = string.Empty; //初始年度

        private string m_lastselectyear = string.Empty; //上一次选择年份

        /// <summary>
        /// Like every property below, the setter calls RaisePropertyChanged with broadcast set to
        /// true, so MvvmLight also sends a PropertyChangedMessage through its messenger.
        /// </summary>
        public string StartYear
        {
            get { return m_StartYear; }
            set
            {
                if (m_StartYear != value)
                {
                    var oldValue = m_StartYear;
                    m_StartYear = value;
                    RaisePropertyChanged<string>("StartYear", oldValue, value, true);
                }
            }
        }

        public int PeriodCount
        {
            get { return m_PeriodCount; }
            set
            {
                if (m_PeriodCount != value)
                {
                    var oldValue = m_PeriodCount;
                    m_PeriodCount = value;
                    RaisePropertyChanged<int>("PeriodCount", oldValue, value, true);
                }
            }
        }

        public List<ListYear> YearList
        {
            get { return m_YearList; }
            set
            {
                if (m_YearList != value)
                {
                    var oldValue = m_YearList;
                    m_YearList = value;
                    RaisePropertyChanged<List<ListYear>>("YearList", oldValue, value, true);
                }
            }
        }

        public List<PeriodDateList> PeriodList
        {
            get { return m_PeriodList; }
            set
            {
                if (m_PeriodList != value)
                {
                    var oldValue = m_PeriodList;
                    m_PeriodList = value;
                    RaisePropertyChanged<List<PeriodDateList>>("PeriodList", oldValue, value, true);
                }
            }
        }

        public Visibility DateToTextVisi
        {
            get { return m_DateToTextVisi; }
            set
            {
                if (m_DateToTextVisi != value)
                {
                    var oldValue = m_DateToTextVisi;
                    m_DateToTextVisi = value;
                    RaisePropertyChanged<Visibility>("DateToTextVisi", oldValue, value, true);
                }
            }
        }

        public Visibility DateToBlockVisi
        {
            get { return m_DateToBlockVisi; }
            set
            {
                if (m_DateToBlockVisi != value)
                {
                    var oldValue = m_DateToBlockVisi;
                    m_DateToBlockVisi = value;
                    RaisePropertyChanged<Visibility>("DateToBlockVisi", oldValue, value, true);
                }
            }
        }
        /// <summary>
        /// rdoEable12 and rdoEable13 drive whether the two period-count radio buttons are enabled.
        /// </summary>
        public bool rdoEable12
        {
            get { return m_rdoEable12; }
            set
            {
                if (m_rdoEable12 != value)
                {
                    var oldvalue = m_rdoEable12;
                    m_rdoEable12 = value;
                    RaisePropertyChanged<bool>("rdoEable12", oldvalue, value, true);
                }
            }
        }

        public bool rdoEable13
        {
            get { return m_m_rdoEable13; }
            set
            {
                if (m_m_rdoEable13 != value)
                {
                    var oldvalue = m_m_rdoEable13;
                    m_m_rdoEable13 = value;
                    RaisePropertyChanged<bool>("rdoEable13", oldvalue, value, true);
                }
            }
        }
        /// <summary>
        /// Enables the natural-year check box; once a year has been selected it is true only while
        /// the first year is selected.
        /// </summary>
        public bool NatureEable
        {
            get { return m_NatureEable; }
            set
            {
                if (m_NatureEable != value)
                {
                    var oldvalue = m_NatureEable;
                    m_NatureEable = value;
                    RaisePropertyChanged<bool>("NatureEable", oldvalue, value, true);
                }
            }
        }


        public bool IsNature
        {
            get { return m_IsNature; }
            set
            {
                if (m_IsNature != value)
                {
                    var oldvalue = m_IsNature;
                    m_IsNature = value;
                    RaisePropertyChanged<bool>("IsNature", oldvalue, value, true);
                }
            }
        }

        public string InitDates
        {
            get { return m_InitDates; }
            set
            {
                if (m_InitDates != value)
                {
                    var oldvalue = m_InitDates;
                    m_InitDates = value;
                    RaisePropertyChanged<string>("InitDates", oldvalue, value, true);
                }
            }
        }

        /// <summary>
        /// Each year's entry is "yyyy:" followed, for each period, by a ten-character yyyy-MM-dd
        /// date and a separator, where the last separator is ";". With 12 periods an entry is 5 +
        /// 11 * 12 = 137 characters. The removal code always cuts 5 + 11 * count characters, so it
        /// relies on every entry having the current number of periods.
        /// </summary>
        public string YearPeriod
        {
            get { return m_YearPeriod; }
            set
            {
                if (m_YearPeriod != value)
                {
                    var oldvalue = m_YearPeriod;
                    m_YearPeriod = value;
                    RaisePropertyChanged<string>("YearPeriod", oldvalue, value, true);
                }
            }
        }

        /// <summary>
        /// Commands the view binds to; BingCommand creates all of them in the constructor.
        /// </summary>
        public RelayCommand<RoutedEventArgs> PeriodCountClickedCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand ClosingCommand { get; private set; }
        public RelayCommand<SelectionChangedEventArgs> YearSelectionChangedCommand { get; private set; }
        public RelayCommand<SelectionChangedEventArgs> PeriodSelectionChanged { get; private set; }
        public RelayCommand<RoutedEventArgs> txtYearLostFocusCommand { get; private set; }
        public RelayCommand<MouseButtonEventArgs> ShowDateEditCommand { get; private set; }
        public RelayCommand<PeriodDateList> ChangeDateToCommand { get; private set; }
        public RelayCommand<RoutedEventArgs> ChkNature1ClickedCommand { get; private set; }
        public RelayCommand<RoutedEventArgs> SaveCommand { get; private set; }

        public PeriodSetModel() { BingCommand(); }

        /// <summary>
        /// Every command can always execute except ChangeDateToCommand, which is gated by
        /// CanChangeDateTo.
        /// </summary>
        private void BingCommand()
        {
            this.LoadedCommand = new RelayCommand(() => this.Loaded(), () => true);
            this.ChkNature1ClickedCommand = new RelayCommand<RoutedEventArgs>((RoutedEventArgs arg) => this.ChkNature1Clicked(arg), (RoutedEventArgs arg) => true);
            this.PeriodCountClickedCommand = new RelayCommand<RoutedEventArgs>((RoutedEventArgs arg) => this.PeriodCountClicked(arg), (RoutedEventArgs arg) => true);
            this.YearSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>((SelectionChangedEventArgs arg) => this.ToYearListSelection(arg), (SelectionChangedEventArgs arg) => true);
            this.ClosingCommand = new RelayCommand(() => this.Closing(), () => true);
            this.PeriodSelectionChanged = new RelayCommand<SelectionChangedEventArgs>((SelectionChangedEventArgs arg) => this.ToPeriodSelection(arg), (SelectionChangedEventArgs arg) => true);
            this.txtYearLostFocusCommand = new RelayCommand<RoutedEventArgs>((RoutedEventArgs arg) => this.txtYearLostFocus(arg), (RoutedEventArgs arg) => true);
            this.ShowDateEditCommand = new RelayCommand<MouseButtonEventArgs>((MouseButtonEventArgs arg) => this.ShowDateEdit(arg), (MouseButtonEventArgs arg) => true);
            this.ChangeDateToCommand = new RelayCommand<PeriodDateList>((PeriodDateList arg) => this.ChangeDateTo(arg), (PeriodDateList arg) => this.CanChangeDateTo(arg));
            this.SaveCommand = new RelayCommand<RoutedEventArgs>((RoutedEventArgs arg) => this.Saved(arg), (RoutedEventArgs arg) => true);
        }
        /// <summary>
        /// Runs as the CanExecute of ChangeDateToCommand. TryParse leaves date at DateTime.MinValue
        /// when parsing fails, so the row's text is reset to the value ShowDateEdit stored and the
        /// command is disabled. The reset happens each time the command's state is queried.
        /// </summary>
        private bool CanChangeDateTo(PeriodDateList arg)
        {
            DateTime date = DateTime.MinValue;
            DateTime.TryParse(arg.DateTo, out date);
            if (date == DateTime.MinValue)
            {
                arg.DateTo = m_lastDateTo;
                return false;
            }
            return true;
        }
        //期间数量点击处理
        private object PeriodCountClicked(RoutedEventArgs e)
        {
            // Expects the click to come from the radio buttons named rdo12 or rdo13.
            RadioButton rdo = (RadioButton)e.Source;
            if (rdo == null)
            {
                return null;
            }
            // Only a checked button changes the count. Clearing YearPeriod drops every saved year,
            // because those entries were written with the old period count.
            if (rdo.IsChecked.GetValueOrDefault() && rdo.IsChecked != null)
            {
                switch (rdo.Name)
                {
                    case "rdo12":
                        m_PeriodCount = 12;
                        YearPeriod = "";
                        break;
                    case "rdo13":
                        m_PeriodCount = 13;
                        YearPeriod = "";
                        break;
                    default:
                        m_PeriodCount = 12;
                        break;
                }
            }
            // Runs even for an unchecked button and rebuilds the first-of-month default dates for
            // the start year.
            RefreshPeriods(m_StartYear);
            return null;
        }

        /// <summary>
        /// A checked box forces a natural year of 12 periods with default dates. It also clears
        /// rdo1 and rdo2, so reselecting the start year leaves both radio buttons disabled.
        /// Unchecking allows them again. In both cases the saved years are cleared.
        /// </summary>
        private object ChkNature1Clicked(RoutedEventArgs e)
        {
            CheckBox chk = (CheckBox)e.Source;
            if (chk != null)
            {
                if (chk.IsChecked != null && chk.IsChecked.Value)
                {
                    m_PeriodCount = 12;
                    this.RefreshPeriods(this.StartYear);
                    rdo1 = false;
                    rdo2 = false;
                    IsNature = true;
                }
                else
                {
                    rdo1 = true;
                    rdo2 = true;
                    IsNature = false;
                }
            }
            YearPeriod = ""; //清空过去年初年期间
            return null;
        }
        //自然年度，于自定义年度下修改
        private object txtYearLostFocus(RoutedEventArgs e)
        {
            // Applies a start year typed into the year combo box. A number outside 1970 to 2199
            // puts the previous year back into the box. Non-numeric text makes int.Parse throw,
            // and the catch resets only the m_StartYear field.
            try
            {
                var obj = e.Source as ComboBox;
                if (obj == null)
                {
                    return null;
                }
                var txt = obj as ComboBox;
                if (string.IsNullOrEmpty(txt.Text)) 
                {
                    return null;
                }
                if (int.Parse(txt.Text) < 1970 || int.Parse(txt.Text) > 2199)
                {
                    txt.Text = m_InitYear; //恢复原期
                    return null;
                }
                m_StartYear = txt.Text;
                int Indx = 0;
                // When the start year moves later, saved entries for the years now before it are
                // removed: moving from Y to Y + 2 strips the entries for Y and Y + 1 if present.
                if (!(string.IsNullOrEmpty(this.m_InitYear) || (string.IsNullOrEmpty(YearPeriod))))
                {
                    if (int.Parse(m_StartYear) > int.Parse(m_InitYear))
                    {
                        for (int i = int.Parse(m_InitYear); i < int.Parse(m_StartYear); i++)
                        {
                            Indx = YearPeriod.IndexOf(i.ToString() + ":");
                            if (!(Indx < 0))
                                YearPeriod = YearPeriod.Substring(0, Indx) + YearPeriod.Substring(Indx + 5 + 11 * PeriodList.Count);  //如果已经存在，先删除原期间
                        }
                    }
                }
                this.RefreshYear();

                // The displayed year becomes m_lastselectyear, which is the base RefreshPeriods1
                // shifts dates from when the new start year has no saved entry.
                if (!string.IsNullOrEmpty(this.m_CurrentYear) && this.m_CurrentYear != this.m_lastselectyear)
                    this.m_lastselectyear = this.m_CurrentYear;   //当年度发生修改，需把最近选择归为上一次

                //移除当前年的期间
                RefreshPeriods1(m_StartYear);

                // All three year markers now point to the new start year, which is also index 0 of
                // the rebuilt year list.
                m_InitYear = m_StartYear;
                m_CurrentYear = m_StartYear;
                m_lastselectyear = m_StartYear;
            }
            catch
            {
                this.m_StartYear = this.m_InitYear;
            }
            return null;
        }

        //应用当前期间
        private object Saved(RoutedEventArgs e)
        {
            // Stores the displayed periods under m_lastselectyear. Any existing entry for that
            // year is cut out first, so each year appears once, and then the new entry is appended
            // at the end. With an empty PeriodList the entry ends in ":" instead of ";".
            int Indx = 0;
            if (PeriodList == null)
            {
                return null;
            }
            Indx = YearPeriod.IndexOf(m_lastselectyear + ":");
            if (!(Indx < 0))
                YearPeriod = YearPeriod.Substring(0, Indx) + YearPeriod.Substring(Indx + 5 + 11 * PeriodList.Count);  //如果已经存在，先删除原期间 
            StringBuilder sbYear = new StringBuilder(YearPeriod);
            sbYear.Append(m_lastselectyear); ;
            sbYear.Append(":");
            for (int i = 0; i < PeriodList.Count; i++)
            {
                sbYear.Append(PeriodList[i].DateTo.ToString());
                sbYear.Append(",");
            }
            YearPeriod = sbYear.ToString();
            if (YearPeriod.Substring(YearPeriod.Length - 1) == ",")
            {
                YearPeriod = YearPeriod.Substring(0, YearPeriod.Length - 1) + ";";
            }
            return null;
        }

        //关闭页面
        private object Closing()
        {
            // Unregisters this model type from ViewModelLocator when the view closes.
            ViewModelLocator.UnRegisterModel(ModelType.PeriodSetModel);
            return null;
        }
        //页面初始化
        private object Loaded()
        {
            // Builds the year list and the start year's periods; FillInitDate prefers a saved
            // YearPeriod entry over InitDates. Date text boxes are shown, and the radio enable
            // flags the view supplied are kept in rdo1 and rdo2 for when the start year is
            // reselected.
            this.RefreshYear();
            FillInitDate(PeriodCount, InitDates);
            DateToTextVisi = Visibility.Visible;
            DateToBlockVisi = Visibility.Collapsed;
            this.rdo1 = this.rdoEable12;
            this.rdo2 = this.rdoEable13;
            m_InitYear = m_StartYear;
            m_lastselectyear = m_StartYear;
            return null;
        }
        //自定义年度任意切换
        private object ToYearListSelection(SelectionChangedEventArgs e)
        {
            // Selecting index 0, the start year, restores the radio and natural-year enabling;
            // selecting any later year locks both the period count and the mode.
            ListView lv = e.Source as ListView;
            object item = lv.SelectedItem;
            int Indx = 0;
            if (lv.SelectedIndex == 0)
            {
                this.rdoEable13 = this.rdo2;
                this.rdoEable12 = this.rdo1;
                this.NatureEable = true;
            }
            else
            {
                this.rdoEable13 = false;
                this.rdoEable12 = false;
                this.NatureEable = false;
            }
            if (item != null)
            {
                ListYear Year = item as ListYear;
                //加入上一次选择的。
                m_CurrentYear = Year.YearName;
                // Before switching, the dates on screen are stored under the previously selected
                // year using the same format as Saved, so edits survive the switch. The new year's
                // dates are loaded afterwards.
                if (PeriodList != null)
                {
                    Indx = YearPeriod.IndexOf(m_lastselectyear + ":");
                    if (!(Indx < 0))
                        YearPeriod = YearPeriod.Substring(0, Indx) + YearPeriod.Substring(Indx + 5 + 11 * PeriodList.Count);
                    YearPeriod = YearPeriod + m_lastselectyear + ":";
                    for (int i = 0; i < PeriodList.Count; i++)
                    {
                        YearPeriod = YearPeriod + PeriodList[i].DateTo.ToString() + ",";
                    }
                    if (YearPeriod.Substring(YearPeriod.Length - 1) == ",")
                    {
                        YearPeriod = YearPeriod.Substring(0, YearPeriod.Length - 1) + ";";
                    }
                }
                RefreshPeriods1(Year.YearName);
                // Updated only after RefreshPeriods1, because that method measures its year shift
                // from the old value.
                m_lastselectyear = Year.YearName;
            }
            return null;
        }
        //按照选择的年度显示对应的期间信息
        private void RefreshPeriods1(string sYear)
        {
            // Rebuilds PeriodList for sYear with the same number of rows. A saved entry supplies
            // date i at offset i * 11 after its "yyyy:" prefix. Otherwise each current date is
            // moved by sYear minus m_lastselectyear years, so a 31 March date stays 31 March in
            // the new year, and AddYears turns 29 February into 28 February in a non-leap year.
            // Any failure is swallowed and leaves PeriodList unchanged.
            try
            {
                if (PeriodList == null)
                {
                    return;
                }
                List<PeriodDateList> PeriodList1 = new List<PeriodDateList>(); //返回结果对应的期间集合
                string strYearPeriod = string.Empty;
                string strDateTo = string.Empty;
                int Indx = YearPeriod.IndexOf(sYear + ":"); //匹配年度对应的期间
                if (!(Indx < 0))
                    strYearPeriod = YearPeriod.Substring(Indx + 5, 11 * PeriodCount);  //如果已经存在，将期间提取出来. 年， :, ",", 10期间, 
                for (int i = 0; i < PeriodList.Count; i++)
                {
                    PeriodDateList PeriodListN = new PeriodDateList();
                    PeriodListN.Period = (i + 1).ToString();
                    if (string.IsNullOrEmpty(strYearPeriod))
                    {
                        PeriodListN.DateTo = (System.DateTime.Parse(PeriodList[i].DateTo).AddYears(int.Parse(sYear) - int.Parse(m_lastselectyear))).ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        strDateTo = strYearPeriod.Substring(i * 11, 10);
                        PeriodListN.DateTo = strDateTo;
                    }
                    PeriodList1.Add(PeriodListN);
                }
                PeriodList = PeriodList1;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Any selection change in the period list returns rows to display mode.
        /// </summary>
        private object ToPeriodSelection(SelectionChangedEventArgs e)
        {
            ResumeDefaultDis(m_PeriodList);
            return null;
        }
        //日期修改
        private object ChangeDateTo(PeriodDateList arg)
        {
            // Period numbers start at 1, and the edited row's number is the first period
            // RefreshDate recomputes from the new date.
            RefreshDate(int.Parse(arg.Period), arg.DateTo);
            return null;
        }
        //初始化期间组织
        private void FillInitDate(int ifrom, string sdate)
        {
            // Builds ifrom rows for StartYear. Each row reads four MMdd characters from sdate, so
            // "0131" gives StartYear-01-31. When YearPeriod already holds StartYear, the saved
            // ten-character date at (i - 1) * 11 is used instead. sdate is sliced in both cases,
            // so it must hold 4 * ifrom characters.
            List<PeriodDateList> PeriodList1 = new List<PeriodDateList>(); //返回结果对应的期间集合
            string strDate = string.Empty;
            string strYearPeriod = string.Empty;
            string strDateTo = string.Empty;
            int Indx = YearPeriod.IndexOf(StartYear + ":");
            if (!(Indx < 0))
                strYearPeriod = YearPeriod.Substring(Indx + 5, 11 * PeriodCount);  //如果已经存在，将期间提取出来. 年， :, ",", 10期间, 
            for (int i = 1; i <= ifrom; i++)
            {
                PeriodDateList PeriodListN = new PeriodDateList();
                PeriodListN.Period = i.ToString();
                strDate = sdate.Substring((i - 1) * 4, 4);
                if (string.IsNullOrEmpty(strYearPeriod))
                    PeriodListN.DateTo = this.StartYear + "-" + strDate.Substring(0, 2) + "-" + strDate.Substring(2, 2);
                else
                {
                    strDateTo = strYearPeriod.Substring((i - 1) * 11, 10);
                    PeriodListN.DateTo = strDateTo;
                }
                PeriodList1.Add(PeriodListN);
            }
            this.PeriodList = PeriodList1;
        }

        //(日历变化及期间变化)修改期间，重新进行期间日期加载
        private void RefreshDate(int ifrom, string sdate)
        {
            // Recomputes the periods after the edited one. An empty date returns early, and parse
            // or range errors are swallowed, leaving PeriodList unchanged.
            try
            {
                if (string.IsNullOrEmpty(sdate))
                {
                    return; //进行过滤避免再次修改期间时，报错
                }

                DateTime ldate = DateTime.Parse(sdate);
                DateTime MaxDate = DateTime.Now;
                if (ifrom == 1)
                {
                    // MaxDate is one year after period 1's date, which is the edited date itself
                    // when period 1 changed. The loop below sets it otherwise, so DateTime.Now is
                    // replaced for any ifrom of 1 or more.
                    MaxDate = ldate.AddYears(1);
                }
                List<PeriodDateList> PeriodList1 = new List<PeriodDateList>(); //返回结果对应的期间集合
                // Earlier periods keep their month and day but take the year of the edited date:
                // the first four characters of sdate replace each date's yyyy part.
                string pDate = sdate.Substring(0, 4);
                for (int i = 1; i < ifrom; i++)
                {
                    //再加的期间保持不变
                    PeriodDateList PeriodListN = new PeriodDateList();
                    PeriodListN.Period = i.ToString();
                    PeriodListN.DateTo = pDate + this.PeriodList[i - 1].DateTo.Substring(4, 6);
                    if (i == 1)
                    {
                        DateTime tmDate = DateTime.Parse(PeriodListN.DateTo);
                        MaxDate = tmDate.AddYears(1);
                    }

                    PeriodList1.Add(PeriodListN);
                }
                // Periods from ifrom onward are spaced one month apart starting at the edited
                // date, and AddMonths clamps to month end, so 31 January plus one month is the
                // last day of February. A date reaching MaxDate is pulled back one day. With 13
                // periods and period 1 on 31 January, period 13 falls exactly one year later and
                // becomes 30 January.
                for (int i = ifrom; i <= this.m_PeriodCount; i++)
                {
                    DateTime tDate = ldate.AddMonths((i - ifrom));
                    PeriodDateList PeriodListN = new PeriodDateList();
                    PeriodListN.Period = i.ToString();
                    if (DateTime.Compare(tDate, MaxDate) >= 0)
                    {
                        tDate = tDate.AddDays(-1);
                        PeriodListN.DateTo = tDate.ToString("yyyy-MM-dd");
                    }
                    else
                        PeriodListN.DateTo = tDate.ToString("yyyy-MM-dd");

                    PeriodList1.Add(PeriodListN);
                }
                PeriodList = PeriodList1;
                // New dates make the saved entries of later years stale, so those entries are
                // stripped.
                ClearPeriodDates(m_CurrentYear);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes saved entries for years m_CurrentYear + 1 through m_CurrentYear + 50, cutting 5
        /// + 11 * m_PeriodCount characters each. An empty or non-numeric m_CurrentYear throws
        /// inside the try, and then nothing is removed.
        /// </summary>
        private void ClearPeriodDates(string syear)
        {
            try
            {
                if (string.IsNullOrEmpty(YearPeriod))
                {
                    return;
                }
                int Indx = 0;
                for (int i = int.Parse(m_CurrentYear) + 1; i < int.Parse(m_CurrentYear) + 51; i++)  //删除后期间
                {
                    Indx = YearPeriod.IndexOf(i.ToString() + ":");
                    if (!(Indx < 0))
                        YearPeriod = YearPeriod.Substring(0, Indx) + YearPeriod.Substring(Indx + 5 + 11 * m_PeriodCount);  //如果已经存在，先删除原期间
                }
            }
            catch
            {
            }
        }

        //自然年变化，年度序列也变化
        private void RefreshYear()
        {
            // Replaces the year list with 50 consecutive years starting at m_StartYear, so index 0
            // is the start year; ToYearListSelection relies on this.
            List<ListYear> YearList1 = new List<ListYear>();
            for (int i = int.Parse(m_StartYear); i < int.Parse(m_StartYear) + 50; i++)
            {
                ListYear YearN = new ListYear();
                YearN.YearName = i.ToString();
                YearList1.Add(YearN);
            }
            this.YearList = YearList1;
        }

        //(期间个数变化)修改期间，重新进行期间日期加载
        private void RefreshPeriods(string sYear)
        {
            // Rebuilds default periods for sYear: twelve rows dated the first of each month,
            // zero-padded to yyyy-MM-dd, plus a thirteenth dated 31 December when m_PeriodCount is
            // 13. An empty year leaves PeriodList untouched.
            if (!string.IsNullOrEmpty(sYear))
            {
                List<PeriodDateList> PeriodList1 = new List<PeriodDateList>(); //返回结果对应的期间集合
                PeriodDateList PeriodListN;
                for (int i = 1; i <= 12; i++)
                {
                    PeriodListN = new PeriodDateList();
                    PeriodListN.Period = i.ToString();
                    if (i >= 10)
                        PeriodListN.DateTo = sYear + '-' + i.ToString() + "-01";
                    else
                        PeriodListN.DateTo = sYear + "-0" + i.ToString() + "-01";

                    PeriodList1.Add(PeriodListN);
                }
                if (this.m_PeriodCount == 13)
                {
                    PeriodListN = new PeriodDateList();
                    PeriodListN.Period = "13";
                    PeriodListN.DateTo = sYear + "-12-31";

                    PeriodList1.Add(PeriodListN);
                }
                PeriodList = PeriodList1;
            }
        }


        /// <summary>
        /// Puts the clicked row into edit mode and remembers its date, so CanChangeDateTo can
        /// restore it if the edit does not parse.
        /// </summary>
        private void ShowDateEdit(RoutedEventArgs arg)
        {
            ListView list = arg.Source as ListView;
            if (list != null && list.SelectedItem != null)
            {
                PeriodDateList data = list.SelectedItem as PeriodDateList;
                data.DateToTextVisi = Visibility.Visible;
                data.DateToBlockVisi = Visibility.Collapsed;
                m_lastDateTo = data.DateTo;
            }
        }

        /// <summary>
        /// Switches each row that is not showing its read-only block back to it and hides its text
        /// box.
        /// </summary>
        private void ResumeDefaultDis(List<PeriodDateList> pdInfoList)
        {
            foreach (var info in pdInfoList)
            {
                if (info.DateToBlockVisi != Visibility.Visible)
                {
                    info.DateToBlockVisi = Visibility.Visible;
                    info.DateToTextVisi = Visibility.Collapsed;
                }
            }
        }
    }
}
