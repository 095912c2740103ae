/*
 * Login window base class that exposes a bindable loading-icon visibility and a caption-button
 * margin computed from WindowState. On activation it only records itself as GUtility.MsgBoxOwner.
 * It has no owner dimming, no SetItemEnable flag and no OnClosing override.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.ComponentModel;


namespace Kingdee.DRAVEZA.MobAppSer
{
    public class LoginChromeWindowEx : Window, INotifyPropertyChanged
    {
        // <summary>
        /// "加载中" 图标的可见性 
        /// </summary>
        private Visibility m_LoadingVisi = Visibility.Collapsed;
        /// <summary>
        /// 构造函数
        /// </summary>
        public  LoginChromeWindowEx()
        {
            this.LoadingVisi = Visibility.Collapsed;
        }

        protected override void OnActivated(EventArgs e)  
        {  
            // Each activation makes this window the MsgBoxOwner, replacing whichever window set it
            // last.
            GUtility.MsgBoxOwner = this;
        }  

        #region INotifyPropertyChanged 成员

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // The margin is computed from WindowState and has no setter, so a state change must
            // announce it for bindings to refresh.
            OnPropertyChanged("CaptionButtonMargin");
        }

        public System.Windows.Visibility LoadingVisi
        {
            get
            {
                return this.m_LoadingVisi;
            }
            set
            {
                this.m_LoadingVisi = value;
                OnPropertyChanged("LoadingVisi");
            }
        }

        //最大化的时候调整按钮的位置
        public Thickness CaptionButtonMargin
        {
            get
            {
                // Maximized yields a margin of 6 on the left and top; any other state yields zero.
                if (this.WindowState == System.Windows.WindowState.Maximized)
                {
                    return new Thickness(6, 6, 0, 0);
                }
                else
                {
                    return new Thickness(0, 0, 0, 0);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            // The notice is skipped when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
