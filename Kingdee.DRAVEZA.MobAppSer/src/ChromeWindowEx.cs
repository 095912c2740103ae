/*
 * Base window that exposes bindable properties through INotifyPropertyChanged: a loading-icon
 * visibility, a menu-enable flag and a caption-button margin computed from WindowState. When
 * activated, it fades its owner window to 0.4 opacity and records itself as GUtility.MsgBoxOwner.
 * Closing restores the owner's opacity. A window state change raises a change notice for the
 * computed margin, so bindings re-read it.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.ComponentModel;
using System.Threading;


namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ChromeWindowEx : Window, INotifyPropertyChanged
    {
        // <summary>
        /// "加载中" 图标的可见性
        /// </summary>
        private Visibility m_LoadingVisi = Visibility.Collapsed;
        /// <summary>
        /// 配置套账界面 菜单项是否可用 , 配置套账完成后 , 允许打开其他菜单项 
        /// </summary>
        private bool m_SetItemEnable;
        /// <summary>
        /// 构造函数
        /// </summary>
        public  ChromeWindowEx()
        {
            // Goes through the property setter rather than the field, so a PropertyChanged notice
            // for LoadingVisi is raised.
            this.LoadingVisi = Visibility.Collapsed;
           
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (this.Owner != null)
            {
                // Only owned windows dim a parent; a window with no Owner changes no other
                // window's opacity.
                this.Owner.Opacity = .4;//拥有一个父窗体的时候，给父窗体增加一个半透明的阴影效果
            }

            // Runs on every activation, so the most recently activated window of this type holds
            // the MsgBoxOwner slot.
            GUtility.MsgBoxOwner = this;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (this.Owner != null)
            {
                // Undoes the 0.4 opacity set in OnActivated, then pauses the calling thread for
                // 100 ms before closing continues.
                this.Owner.Opacity = 1;
                System.Threading.Thread.Sleep(100);
            }
        }

        #region INotifyPropertyChanged 成员



        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // CaptionButtonMargin has no setter and is derived from WindowState, so this notice is
            // the only way bindings learn it changed.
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

        public bool SetItemEnable
        {
            get
            {
                return this.m_SetItemEnable;
            }
            set
            {
                this.m_SetItemEnable = value;
                OnPropertyChanged("SetItemEnable");
            }
        }

        //最大化的时候调整按钮的位置
        public Thickness CaptionButtonMargin
        {
            get
            {
                // Example: when maximized, the buttons shift 6 units left-inset and 6 top; Normal
                // or Minimized gives a zero margin.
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
            // Raises the event only if at least one handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
