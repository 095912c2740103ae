/*
 * Backs a WPF screen that edits fiscal period end dates for a range of years and keeps them in
 * memory as one encoded string. Commands created in the constructor route view events to private
 * handlers. Loading builds a 50-year list from StartYear and the first year's periods from
 * InitDates. Selecting a year stores the shown PeriodList into YearPeriod under the year shown
 * before it and then loads the new year, and editing a date recomputes the later periods.
 * YearPeriod holds one segment per year: 'yyyy:', then each period's 10-character date followed by
 * a comma, with the last comma replaced by ';'. A segment therefore spans 5 + 11 × period count
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

using Newtonsoft.Json.Linq;

using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using GalaSoft.MvvmLight.Messaging;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class PeriodSetModel : ParentViewModel
    {
        /// <summary>
        /// Saved flags for the 12- and 13-period choices (rdo1 for rdoEable12, rdo2 for
        /// rdoEable13). ToYearListSelection copies them back only when the first year in the list
        /// is selected.
        /// </summary>
        private bool rdo1 = false;
        private bool rdo2 = false;

        /// <summary>
        /// Date a row held when ShowDateEdit opened it for editing. CanChangeDateTo writes it back
        /// when the typed text does not parse.
        /// </summary>
        private string m_lastDateTo = string.Empty;

        #region 构造函数等
        public PeriodSetModel()
        {
            this.BingCommand();
        }

        #endregion 

        #region 属性
        /// <summary>
        /// 起始年份
        /// </summary>
        public string StartYear
        {
            get
            {
                return this.m_StartYear;
            }
            set
            {
                // Equal values return early, so no notification is raised. Otherwise the change is
                // raised with broadcast true, which in MVVM Light also sends a
                // PropertyChangedMessage through the messenger. The other properties follow the
                // same pattern.
                if (this.m_StartYear == value)
                {
                    return;
                }
                string oldValue = this.m_StartYear;
                this.m_StartYear = value;
                this.RaisePropertyChanged<string>(() => this.StartYear, oldValue, value, true);
            }
        }

        /// <summary>
        /// 期间数
        /// </summary>
        public int PeriodCount
        {
            get
            {
                return this.m_PeriodCount;
            }
            set
            {
                if (this.m_PeriodCount == value)
                {
                    return;
                }
                int oldValue = this.m_PeriodCount;
                this.m_PeriodCount = value;
                this.RaisePropertyChanged<int>(() => this.PeriodCount, oldValue, value, true);
            }
        }

        /// <summary>
        /// 年份列表
        /// </summary>
        public List<ListYear> YearList
        {
            get
            {
                return this.m_YearList;
            }
            set
            {
                if (this.m_YearList == value)
                {
                    return;
                }
                List<ListYear> oldValue = this.m_YearList;
                this.m_YearList = value;
                this.RaisePropertyChanged<List<ListYear>>(() => this.YearList, oldValue, value, true);
            }
        }

        /// <summary>
        /// 财务期间信息列表
        /// </summary>
        public List<PeriodDateList> PeriodList
        {
            get
            {
                return this.m_PeriodList;
            }
            set
            {
                // Compares list references, so edits inside the current list raise nothing. The
                // methods below build a new list and assign it to refresh the view.
                if (this.m_PeriodList == value)
                {
                    return;
                }
                List<PeriodDateList> oldValue = this.m_PeriodList;
                this.m_PeriodList = value;
                this.RaisePropertyChanged<List<PeriodDateList>>(() => this.PeriodList, oldValue, value, true);
            }
        }

        public Visibility DateToTextVisi
        {
            get
            {
                return this.m_DateToTextVisi;
            }
            set
            {
                if (this.m_DateToTextVisi == value)
                {
                    return;
                }
                Visibility oldValue = this.m_DateToTextVisi;
                this.m_DateToTextVisi = value;
                this.RaisePropertyChanged<Visibility>(() => this.DateToTextVisi, oldValue, value, true);
            }
        }

        public Visibility DateToBlockVisi
        {
            get
            {
                return this.m_DateToBlockVisi;
            }
            set
            {
                if (this.m_DateToBlockVisi == value)
                {
                    return;
                }
                Visibility oldValue = this.m_DateToBlockVisi;
                this.m_DateToBlockVisi = value;
                this.RaisePropertyChanged<Visibility>(() => this.DateToBlockVisi, oldValue, value, true);
            }
        }

        /// <summary>
        /// 12个会计期
        /// </summary>
        public bool rdoEable12
        {
            get
            {
                return this.m_rdoEable12;
            }
            set
            {
                if (this.m_rdoEable12 == value)
                {
                    return;
                }
                bool oldValue = this.m_rdoEable12;
                this.m_rdoEable12 = value;
                this.RaisePropertyChanged<bool>(() => this.rdoEable12, oldValue, value, true);
            }
        }

        /// <summary>
        /// 13个会计期
        /// </summary>
        public bool rdoEable13
        {
            get
            {
                return this.m_m_rdoEable13;
            }
            set
            {
                if (this.m_m_rdoEable13 == value)
                {
                    return;
                }
                bool oldValue = this.m_m_rdoEable13;
                this.m_m_rdoEable13 = value;
                this.RaisePropertyChanged<bool>(() => this.rdoEable13, oldValue, value, true);
            }
        }

        /// <summary>
        /// 自然年度
        /// </summary>
        public bool NatureEable
        {
            get
            {
                return this.m_NatureEable;
            }
            set
            {
                if (this.m_NatureEable == value)
                {
                    return;
                }
                bool oldValue = this.m_NatureEable;
                this.m_NatureEable = value;
                this.RaisePropertyChanged<bool>(() => this.NatureEable, oldValue, value, true);
            }
        }

        /// <summary>
        /// 是否自然年度
        /// </summary>
        public bool IsNature
        {
            get
            {
                return this.m_IsNature;
            }
            set
            {
                if (this.m_IsNature == value)
                {
                    return;
                }
                bool oldValue = this.m_IsNature;
                this.m_IsNature = value;
                this.RaisePropertyChanged<bool>(() => this.IsNature, oldValue, value, true);
            }
        }

        /// <summary>
        /// 初始化会计期间日期
        /// </summary>
        public string InitDates
        {
            get
            {
                return this.m_InitDates;
            }
            set
            {
                if (this.m_InitDates == value)
                {
                    return;
                }
                string oldValue = this.m_InitDates;
                this.m_InitDates = value;
                this.RaisePropertyChanged<string>(() => this.InitDates, oldValue, value, true);
            }
        }
        /// <summary>
        /// 会计期间字符串
        /// </summary>
        public string YearPeriod
        {
            get
            {
                return this.m_YearPeriod;

            }
            set
            {
                // Example segment for 12 periods: '2015:2015-01-01,...,2015-12-01;' is 5 + 132 =
                // 137 characters, which is the span the removal code elsewhere cuts.
                if (this.m_YearPeriod == value)
                {
                    return;
                }
                string oldValue = this.m_YearPeriod;
                this.m_YearPeriod = value;
                this.RaisePropertyChanged<string>(() => this.YearPeriod, oldValue, value, true);

            }
        }
        #endregion 属性

        #region 公共字段

        private string m_InitDates = string.Empty;
        private string m_YearPeriod = string.Empty;

        private string YearName = string.Empty;

        /// <summary>
        /// Last accepted start year. Invalid year input is reverted to it, and when the start year
        /// grows, segments from it up to the new start are dropped.
        /// </summary>
        private string m_InitYear = string.Empty;
        private string m_StartYear = string.Empty;
        /// <summary>
        /// Year most recently picked in the year list. ClearPeriodDates removes the saved segments
        /// for the 50 years after it.
        /// </summary>
        private string m_CurrentYear = string.Empty;
        /// <summary>
        /// Year whose dates PeriodList currently shows. It is the key under which those dates are
        /// written into YearPeriod, so it must change only after a swap completes.
        /// </summary>
        private string m_lastselectyear = string.Empty;

        private string Period = string.Empty;

        private string DateTo = string.Empty;

        private string Years = string.Empty;

        /// <summary>
        /// Periods per year, 12 or 13. Handlers write this field directly, which skips the
        /// PeriodCount notification.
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
        #endregion

        #region RelayCommand

        public RelayCommand<RoutedEventArgs> PeriodCountClickedCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand ClosingCommand { get; private set; }
        public RelayCommand<SelectionChangedEventArgs> YearSelectionChangedCommand { get; private set; }
        public RelayCommand<SelectionChangedEventArgs> PeriodSelectionChanged { get; private set; }
        public RelayCommand<RoutedEventArgs> txtYearLostFocusCommand { get; private set; }
        public RelayCommand<MouseButtonEventArgs> ShowDateEditCommand { get; private set; }
        public RelayCommand<PeriodDateList> ChangeDateToCommand { get; private set; }
        public RelayCommand<RoutedEventArgs> ChkNature1ClickedCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }


        #endregion
        /// <summary>
        /// Creates every command. The constructor calls it so the properties are set before the
        /// view binds to them.
        /// </summary>
        private void BingCommand()
        {
            this.LoadedCommand = new RelayCommand(() =>
            {
                Loaded();
            });
            this.ChkNature1ClickedCommand = new RelayCommand<RoutedEventArgs>((RoutedEventArgs arg) =>
            {
                ChkNature1Clicked(arg);
            });
            this.PeriodCountClickedCommand = new RelayCommand<RoutedEventArgs>((RoutedEventArgs arg) =>
            {
                PeriodCountClicked(arg);
            });
            this.YearSelectionChangedCommand = new RelayCommand<SelectionChangedEventArgs>((SelectionChangedEventArgs arg) =>
            {
                ToYearListSelection(arg);
            });
            this.ClosingCommand = new RelayCommand(() =>
            {
                Closing();
            });
            this.PeriodSelectionChanged = new RelayCommand<SelectionChangedEventArgs>((SelectionChangedEventArgs arg) =>
            {
                ToPeriodSelection(arg);
            });
            this.txtYearLostFocusCommand = new RelayCommand<RoutedEventArgs>((RoutedEventArgs arg) =>
            {
                txtYearLostFocus(arg);
            });
            this.ShowDateEditCommand = new RelayCommand<MouseButtonEventArgs>((MouseButtonEventArgs arg) =>
            {
                ShowDateEdit(arg);
            });
            // The can-execute check also resets an unparsable DateTo to the value saved when
            // editing started, so evaluating it can change the row.
            this.ChangeDateToCommand = new RelayCommand<PeriodDateList>((PeriodDateList arg) =>
            {
                ChangeDateTo(arg);
            }, (PeriodDateList arg) =>
            {
                return CanChangeDateTo(arg);
            });
            this.SaveCommand = new RelayCommand(() =>
            {
                Saved();
            });
        }

        /// <summary>
        /// A failed TryParse leaves datenew at DateTime.MinValue, which is what marks the text as
        /// invalid. The literal date 0001-01-01 is therefore rejected as well.
        /// </summary>
        private bool CanChangeDateTo(PeriodDateList arg)
        {
            DateTime datenew = DateTime.MinValue;
            DateTime.TryParse(arg.DateTo, out datenew);
            if (datenew == DateTime.MinValue)
            {
                arg.DateTo = m_lastDateTo;
                return false;
            }
            return true;
        }



        /// <summary>
        /// The clicked radio button's Name picks 12 or 13 periods. Either choice discards every
        /// stored year segment, since segment length depends on the count. Periods are regenerated
        /// from the start year even when the button ends up unchecked.
        /// </summary>
        private void PeriodCountClicked(RoutedEventArgs e)
        {
            RadioButton rdo = (RadioButton)e.Source;
            if (rdo == null)
            {
                return;
            }
            if (rdo.IsChecked == true)
            {
                switch (rdo.Name)
                {
                    case "rdo12":
                        m_PeriodCount = 12;
                        this.YearPeriod = "";
                        break;
                    case "rdo13":
                        m_PeriodCount = 13;
                        this.YearPeriod = "";
                        break;
                    default:
                        m_PeriodCount = 12;
                        break;
                }
            }
            this.RefreshPeriods(m_StartYear);
        }

        /// <summary>
        /// Checking the box forces 12 periods, regenerates them and records both period-count
        /// choices as off for the start year. Unchecking records them as on. IsNature mirrors the
        /// box, and the stored segments are cleared either way.
        /// </summary>
        private void ChkNature1Clicked(RoutedEventArgs e)
        {
            CheckBox chk = (CheckBox)e.Source;
            if (chk != null)
            {
                if (chk.IsChecked == true)
                {
                    m_PeriodCount = 12;
                    this.RefreshPeriods(this.StartYear);
                    rdo1 = false;
                    rdo2 = false;
                    this.IsNature = true;
                }
                else
                {
                    rdo1 = true;
                    rdo2 = true;
                    this.IsNature = false;
                }
            }
            this.YearPeriod = "";

        }
        /// <summary>
        /// Accepts a typed start year from 1970 to 2199 and rebuilds the year list and periods
        /// around it. Any parse failure lands in the catch, which resets only the m_StartYear field
        /// to m_InitYear without raising StartYear.
        /// </summary>
        private void txtYearLostFocus(RoutedEventArgs e)
        {
            try
            {
                object sc = e.Source as ComboBox;
                if (sc == null)
                {
                    return;
                }
                ComboBox s = sc as ComboBox;
                if (String.IsNullOrEmpty(s.Text))
                {
                    return;
                }
                // Out-of-range input puts the last accepted year back into the box. Non-numeric
                // text throws and is handled by the catch.
                if (int.Parse(s.Text) < 1970 || int.Parse(s.Text) > 2199)//年度
                {
                    s.Text = m_InitYear;
                    return;
                }
                m_StartYear = s.Text;
                int ipos = 0;
                // 移除起始年度之前的期间设置
                if (!string.IsNullOrEmpty(m_InitYear) && !string.IsNullOrEmpty(this.YearPeriod) && (int.Parse(m_StartYear) > int.Parse(m_InitYear)))
                {
                    //表示年度增大了
                    for (int i = int.Parse(m_InitYear); i < int.Parse(m_StartYear); i++)
                    {
                        // Each earlier year's segment is cut using the current list length. With
                        // 12 periods a '2015:' match removes 5 + 11 × 12 = 137 characters, so
                        // moving the start from 2015 to 2017 drops the 2015 and 2016 segments.
                        ipos = this.YearPeriod.IndexOf(i.ToString() + ":");
                        if (ipos >= 0)
                        {
                            this.YearPeriod = this.YearPeriod.Substring(0, ipos) + this.YearPeriod.Substring(ipos + 5 + 11 * PeriodList.Count);
                        }
                    }
                }
                RefreshYear();
                if (!string.IsNullOrEmpty(m_CurrentYear))
                {
                    //还原当前选择的年度
                    if (m_CurrentYear != m_lastselectyear)
                    {
                        // Setting this before RefreshPeriods1 makes the year shift be measured
                        // from the year picked in the list.
                        m_lastselectyear = m_CurrentYear;
                    }
                }
                // With no stored segment for the new start year, RefreshPeriods1 shifts the shown
                // dates by the gap between the new start year and m_lastselectyear.
                this.RefreshPeriods1(m_StartYear);

                // All three year markers now point at the new start year, which is index 0 of the
                // rebuilt list.
                m_InitYear = m_StartYear;

                m_CurrentYear = m_StartYear;

                m_lastselectyear = m_StartYear;
            }
            catch
            {
                m_StartYear = m_InitYear;
            }
        }

        /// <summary>
        /// Writes the shown periods into YearPeriod under m_lastselectyear, replacing any earlier
        /// segment for that year. Dates that parse are rewritten as yyyy-MM-dd and others are kept
        /// as typed. The final comma becomes ';', so 12 periods for 2015 append
        /// '2015:2015-01-01,...,2015-12-01;'.
        /// </summary>
        private void Saved()
        {
            int ipos = 0;
            if (this.PeriodList == null)
            {
                return;
            }

            // The cut assumes the old segment has as many periods as the current list.
            ipos = this.YearPeriod.IndexOf(m_lastselectyear + ":");
            if (ipos >= 0)
            {
                this.YearPeriod = this.YearPeriod.Substring(0, ipos) + this.YearPeriod.Substring(ipos + 5 + 11 * PeriodList.Count);
            }

            StringBuilder sb = new StringBuilder(this.YearPeriod);
            sb.Append(m_lastselectyear);
            sb.Append(":");
            DateTime dt;
            for (int i = 0; i < PeriodList.Count; i++)
            {
                sb.Append(DateTime.TryParse(PeriodList[i].DateTo, out dt) ? dt.ToString("yyyy-MM-dd") : PeriodList[i].DateTo);
                sb.Append(",");
            }
            this.YearPeriod = sb.ToString();
            // 判断最后一位是否为“,”
            if (this.YearPeriod.Substring(this.YearPeriod.Length - 1) == ",")
            {
                this.YearPeriod = this.YearPeriod.Substring(0, this.YearPeriod.Length - 1) + ";";
            }
        }

        /// <summary>
        /// Runs the base class cleanup, then removes this type's registration from the default
        /// SimpleIoc container.
        /// </summary>
        private void Closing()
        {
            this.BeforeClosing();
            SimpleIoc.Default.Unregister<PeriodSetModel>();
        }

        private void Loaded()
        {
            // StartYear must be set beforehand, because RefreshYear parses it. FillInitDate then
            // reads InitDates at 4 characters per period.
            this.RefreshYear();
            this.FillInitDate(this.PeriodCount, this.InitDates);

            this.DateToTextVisi = Visibility.Visible;
            this.DateToBlockVisi = Visibility.Collapsed;

            // Snapshots the flags as set before loading, so reselecting the first year can restore
            // them.
            rdo1 = rdoEable12;
            rdo2 = rdoEable13;
            m_InitYear = m_StartYear;
            m_lastselectyear = m_StartYear;
        }
        /// <summary>
        /// 添加可选年份
        /// </summary>
        void RefreshYear()
        {            
            // Lists StartYear and the 49 years after it, e.g. 2015 through 2064. int.Parse throws
            // on an empty or non-numeric StartYear.
            List<ListYear> yearlist = new List<ListYear>();
            ListYear year;            
            for (int i = int.Parse(m_StartYear); i < int.Parse(m_StartYear) + 50; i++)
            {
                year = new ListYear();
                year.YearName = i.ToString();
                yearlist.Add(year);
            }
            YearList = yearlist;
        }       

        void RefreshPeriods(string sYear)
        {
            // Builds default end dates for sYear. Periods 1 to 12 end on the first of months 1 to
            // 12, zero-padded below 10, e.g. '2015-01-01' and '2015-10-01'. In 13-period mode a
            // 13th period ending '2015-12-31' is added. An empty year leaves PeriodList unchanged.
            if (string.IsNullOrEmpty(sYear))
            {
                return;
            }
            List<PeriodDateList> periodlist = new List<PeriodDateList>();
            PeriodDateList period;
            for (int i = 1; i <= 12; i++)
            {
                period = new PeriodDateList();
                period.Period = i.ToString();
                if (i >= 10)
                {
                    period.DateTo = sYear + "-" + i.ToString() + "-01";
                }
                else
                {
                    period.DateTo = sYear + "-0" + i.ToString() + "-01";
                }
                periodlist.Add(period);
            }
            if (m_PeriodCount == 13)
            {
                period = new PeriodDateList();
                period.Period = "13";
                //最后一个，12月
                period.DateTo = sYear + "-12-31";
                periodlist.Add(period);
            }
            PeriodList = periodlist;
        }

        void RefreshPeriods1(string sYear)
        {
            // Loads sYear's periods while keeping the current list length. If YearPeriod holds a
            // segment for sYear, each date is read from its 11-character slot. Otherwise each
            // current date moves by sYear minus m_lastselectyear years, e.g. '2015-03-31' becomes
            // '2017-03-31' going from 2015 to 2017. Any exception is swallowed, and PeriodList
            // stays as it was.
            try
            {
                if (this.PeriodList == null)
                {
                    return;
                }
                List<PeriodDateList> periodlist = new List<PeriodDateList>();
                string sPeriods = string.Empty, sDate = string.Empty;
                int ipos = this.YearPeriod.IndexOf(sYear + ":");
                if (ipos >= 0)
                {
                    // ipos + 4 + 1 skips 'yyyy:'. The length 11 × count includes the separator
                    // after the last date, so a complete segment fits even at the end of the
                    // string.
                    sPeriods = this.YearPeriod.Substring(ipos + 4 + 1, 11 * m_PeriodCount);
                }
                PeriodDateList period;
                for (int i = 0; i < PeriodList.Count; i++)
                {
                    period = new PeriodDateList();
                    period.Period = (i + 1).ToString();
                    if (string.IsNullOrEmpty(sPeriods))
                    {
                        // DateTime.AddYears maps February 29 to February 28 when the target year
                        // is not a leap year.
                        period.DateTo = DateTime.Parse(this.PeriodList[i].DateTo).AddYears((int.Parse(sYear) - int.Parse(m_lastselectyear))).ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        sDate = sPeriods.Substring(i * 11, 10);
                        period.DateTo = sDate;
                    }

                    periodlist.Add(period);
                }
                PeriodList = periodlist;

            }
            catch
            {
            }
        }

        private void ToYearListSelection(SelectionChangedEventArgs e)
        {

            // Only the first year in the list, the start year, gets the period-count and nature
            // flags back. Any later year turns all three off, so those settings can be edited on
            // the start year alone.
            ListView lv = e.Source as ListView;
            object item = lv.SelectedItem;
            int ipos = 0;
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

            if (item == null)
            {
                return;
            }
            ListYear mo = item as ListYear;

            m_CurrentYear = mo.YearName;

            // Stores the dates shown for the previous year before switching: its old segment is
            // cut and a fresh one appended. DateTo text is used as it stands, without the
            // reformatting Saved does.
            if (this.PeriodList != null)
            {
                //保存原来的年度期间设置
                ipos = this.YearPeriod.IndexOf(m_lastselectyear + ":");
                if (ipos >= 0)
                {
                    this.YearPeriod = this.YearPeriod.Substring(0, ipos) + this.YearPeriod.Substring(ipos + 5 + 11 * PeriodList.Count);
                }

                this.YearPeriod = this.YearPeriod + m_lastselectyear + ":";//2015;12个期间

                for (int i = 0; i < PeriodList.Count; i++)
                {
                    this.YearPeriod = this.YearPeriod + PeriodList[i].DateTo.ToString() + ",";
                }
                // 判断最后一位是否为“,”
                if (this.YearPeriod.Substring(this.YearPeriod.Length - 1) == ",")
                {
                    this.YearPeriod = this.YearPeriod.Substring(0, this.YearPeriod.Length - 1) + ";";
                }
            }
            // Order matters here. RefreshPeriods1 still needs the old m_lastselectyear to compute
            // the year shift, so that field is updated only afterwards.
            this.RefreshPeriods1(mo.YearName);
            //更新上一次选中的年度
            m_lastselectyear = mo.YearName;
        }

        private void ToPeriodSelection(SelectionChangedEventArgs e)
        {
            // Any change of selected period puts every row back into read-only display.
            this.ResumeDefaultDis(m_PeriodList);
        }

        private void ChangeDateTo(PeriodDateList arg)
        {
            // Period holds the 1-based period number, which RefreshDate uses to find the edited
            // row.
            RefreshDate(int.Parse(arg.Period), arg.DateTo);
        }

        #region FillInitDate(int ifrom, string sdate)

        //初始化会计期间
        void FillInitDate(int ifrom, string sdate)
        {
            // Builds the start year's periods. sdate carries 4 characters per period, month then
            // day, so '0131' becomes StartYear + '-01-31'. A stored segment for StartYear
            // overrides these with the saved dates. sdate needs at least 4 × ifrom characters or
            // Substring throws, and nothing here catches it.
            List<PeriodDateList> periodlist = new List<PeriodDateList>();
            string sDate = string.Empty;
            string sPeriods = string.Empty;
            string sPeriod = string.Empty;
            int ipos = this.YearPeriod.IndexOf(this.StartYear + ":");
            if (ipos >= 0)
            {
                sPeriods = this.YearPeriod.Substring(ipos + 5, 11 * m_PeriodCount);
            }

            PeriodDateList period;
            for (int i = 1; i <= ifrom; i++)
            {
                period = new PeriodDateList();
                period.Period = i.ToString();
                sDate = sdate.Substring((i - 1) * 4, 4);

                if (string.IsNullOrEmpty(sPeriods))
                {
                    period.DateTo = this.StartYear + "-" + sDate.Substring(0, 2) + "-" + sDate.Substring(2, 2);
                }
                else
                {
                    sPeriod = sPeriods.Substring((i - 1) * 11, 10);
                    period.DateTo = sPeriod;
                }
                periodlist.Add(period);
            }
            PeriodList = periodlist;
        }
        #endregion

        void RefreshDate(int ifrom, string sdate)
        {
            // Recomputes the periods after the edited one from its new date. Period i ends i −
            // ifrom months after it, and any date reaching one year past period 1's end is pulled
            // back one day.
            try
            {
                if (string.IsNullOrEmpty(sdate))
                {
                    return;
                }
                DateTime dtFrom = DateTime.Parse(sdate);
                DateTime dtPre = DateTime.Now;
                // The one-year boundary comes from the edited date when period 1 itself is edited,
                // and otherwise from period 1's current date.
                if (ifrom == 1)
                {
                    dtPre = dtFrom.AddYears(1);
                }
                else
                {
                    dtPre = DateTime.Parse(this.PeriodList[0].DateTo).AddYears(1);
                }
                DateTime dtTo;

                List<PeriodDateList> periodlist = new List<PeriodDateList>();
                PeriodDateList period;
                string sMonthFrom = sdate.Substring(0, 4);

                // The new list shares the row objects of the old one. The edited row's DateTo is
                // therefore updated in place, while later rows are replaced with new objects.
                periodlist.AddRange(this.PeriodList);

                periodlist[ifrom - 1].DateTo = dtFrom.ToString("yyyy-MM-dd");

                for (int i = ifrom + 1; i <= m_PeriodCount; i++)
                {
                    // AddMonths clamps to the month's last day, so 2015-01-31 plus one month gives
                    // 2015-02-28.
                    dtTo = dtFrom.AddMonths(i - ifrom);
                    period = new PeriodDateList();
                    period.Period = i.ToString();
                    // Example: period 1 set to 2015-01-01 gives a boundary of 2016-01-01. Period
                    // 12 is 2015-12-01. In 13-period mode period 13 would be 2016-01-01, which
                    // reaches the boundary and becomes 2015-12-31.
                    if (DateTime.Compare(dtTo, dtPre) >= 0)
                    {
                        dtTo = dtTo.AddDays(-1);
                        period.DateTo = dtTo.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        period.DateTo = dtTo.ToString("yyyy-MM-dd");
                    }
                    periodlist[i - 1] = period;
                }
                PeriodList = periodlist;
                // Later years' stored dates were derived from the old values, so their segments
                // are dropped. Selecting such a year afterwards derives its dates by shifting.
                ClearPeriodDates(m_CurrentYear);
            }
            catch
            {
            }
        }
        #region ClearPeriodDates(string syear)

        void ClearPeriodDates(string syear)
        {
            // Removes the segments of the 50 years after m_CurrentYear, each cut as 5 + 11 ×
            // m_PeriodCount characters. An empty m_CurrentYear makes int.Parse throw, and the
            // catch ends the method with nothing removed.
            try
            {
                if (string.IsNullOrEmpty(this.YearPeriod))
                {
                    return;
                }

                int ipos = 0;
                for (int i = int.Parse(m_CurrentYear) + 1; i < int.Parse(m_CurrentYear) + 51; i++)
                {
                    ipos = this.YearPeriod.IndexOf(i.ToString() + ":");
                    if (ipos >= 0)
                    {
                        this.YearPeriod = this.YearPeriod.Substring(0, ipos) + this.YearPeriod.Substring(ipos + 5 + 11 * m_PeriodCount);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        private void ShowDateEdit(RoutedEventArgs arg)
        {
            // Switches the selected row to its editable text view and remembers its date so
            // CanChangeDateTo can roll back bad input.
            ListView lv = arg.Source as ListView;
            if (lv != null && lv.SelectedItem != null)
            {
                PeriodDateList pdInfo = lv.SelectedItem as PeriodDateList;
                pdInfo.DateToTextVisi = Visibility.Visible;
                pdInfo.DateToBlockVisi = Visibility.Collapsed;
                //保存原来的期间
                m_lastDateTo = pdInfo.DateTo;
            }
        }

        /// <summary>
        /// 恢复日期默认情况
        /// </summary>
        /// <param name="pdInfoList"></param>
        private void ResumeDefaultDis(List<PeriodDateList> pdInfoList)
        {
            // Rows already showing the read-only block are skipped. All others switch back from
            // the text box.
            foreach (var item in pdInfoList)
            {
                if (item.DateToBlockVisi !=  Visibility.Visible)
                {
                    item.DateToBlockVisi = Visibility.Visible;
                    item.DateToTextVisi = Visibility.Collapsed;
                }
            }
        }
    }
}
