/*
 * A WPF Window base that also implements INotifyPropertyChanged, so bindings can follow three
 * window-level values: a loading indicator visibility, an item-enabled flag and a caption button
 * margin taken from the window state. Setting LoadingVisi or SetItemEnable stores the value and
 * raises PropertyChanged with that property's name. CaptionButtonMargin has no backing field and
 * is worked out on each read, so OnStateChanged raises its notification when the window is
 * maximized or restored.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Kingdee.DRAVEZA.UESystemSer.BaseWindow
{
    public class ChromeWindowEx : Window, INotifyPropertyChanged
    {
        #region 变量
        Visibility m_LoadingVisi = Visibility.Collapsed;
        bool m_SetItemEnable = false;
        #endregion

        #region 构造函数
        public ChromeWindowEx()
        {
            this.LoadingVisi = Visibility.Collapsed;
        }
        #endregion

        #region 异常状态变化处理
        /// <summary>
        /// 当窗体最大化、还原时，会调用此方法
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Without this notification, bindings to CaptionButtonMargin would keep the old
            // margin, because the value comes from WindowState and is never stored.
            OnPropertyChanged("CaptionButtonMargin");
        }
        #endregion

        #region 属性

        public Visibility LoadingVisi
        {
            get
            {
                return m_LoadingVisi;          
            }
            set
            {
                m_LoadingVisi = value;
                Visibility _visi = this.m_LoadingVisi;
                m_LoadingVisi = value;
                OnPropertyChanged("LoadingVisi");
            }
        }

        public bool SetItemEnable
        {
            get
            {
                return m_SetItemEnable;
            }
            set
            {
                m_SetItemEnable = value;
                Boolean _type = this.m_SetItemEnable;
                m_SetItemEnable = value;
                OnPropertyChanged("SetItemEnable");
            }
        }



        public Thickness CaptionButtonMargin
        {
            get
            {
                // Example: a maximized window gives 6 left and 6 top with zero right and bottom,
                // and Normal or Minimized gives zero on all sides.
                if (this.WindowState == WindowState.Maximized)
                    return new Thickness(6, 6, 0, 0);
                else
                    return new Thickness(0, 0, 0, 0);
            }
        }
        #endregion

        #region 事件
        private void OnPropertyChanged(string info)
        {
            // The null check skips raising the event when no handler has subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
