/*
 * Supplies the tray icon's tooltip and its show, hide and exit commands, each built as a new
 * DelegateCommand on every read of the property. Showing creates the main window when none exists
 * and the login check flag is set, or restores an existing one through DoSetMainWindow. Hiding
 * only collapses the window. Exiting closes it and then always calls GUtility.ShutDown.
 * DelegateCommand wraps an action and an optional enable test, and ties CanExecuteChanged to WPF's
 * CommandManager.
 */
using System;
using GalaSoft.MvvmLight;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public class NotifyIconViewModel
    {
        /// <summary>
        /// 通知区域文本信息
        /// </summary>
        public string NotifyTipText
        {
            get
            {
                // The product name is the single format argument for display text 0.
                return string.Format(GUtility.DisText(0), EncryptGUtility.BizProductInfo.Name);
            }
        }

        /// <summary>
        /// 显示应用程序窗体命令
        /// </summary>
        public ICommand ShowWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () =>
                        {
                            return true;
                        },
                    CommandAction = () =>
                        {
                            // Creates MainWindow and sets IsNotifyToShow when there is no window
                            // and the login flag is set. Restores an existing window when the flag
                            // is set, and only clears the Application.Current.MainWindow reference
                            // when it is not. With no window and no login nothing happens. Any
                            // exception is logged and ends the process with exit code 0.
                            try
                            {
                                if (Application.Current.MainWindow == null)
                                {
                                    if (GUtility.IsCheckLogin)
                                    {
                                        Application.Current.MainWindow = new MainWindow();
                                        GUtility.IsNotifyToShow = true;
                                    }
                                }
                                else
                                {
                                    if (GUtility.IsCheckLogin)
                                    {
                                        DoSetMainWindow();
                                    }
                                    else
                                    {
                                        Application.Current.MainWindow = null;
                                    }
                                }
                            }
                            catch
                            {
                                GUtility.WriteSerLog("Exit：ShowWindowCommand");
                                Environment.Exit(0);
                            }
                        }
                };
            }

        }

        private void DoSetMainWindow()
        { 
            // Each step runs only when needed. A minimized window is restored to normal first,
            // then made visible, then put back in the taskbar.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
            // The activation password prompt appears only when the window becomes visible again
            // from the collapsed or hidden state and the NeedActivePwd setting is exactly "1".
            if (Application.Current.MainWindow.Visibility != Visibility.Visible)
            {
                Application.Current.MainWindow.Visibility = Visibility.Visible;

                var checkHidePwd = Kingdee.DRAVEZA.MobAppSer.BizLibrary.PubDBDAL.GetDictionaryFromDB("NeedActivePwd");
                if (!string.IsNullOrEmpty(checkHidePwd) && checkHidePwd == "1")
                {
                    GUtility.SendOpMessage("SHOW_ACTIVEPWD");
                }
            }
            if (!Application.Current.MainWindow.ShowInTaskbar)
            {
                Application.Current.MainWindow.ShowInTaskbar = true;
            }
        }      

        /// <summary>
        /// 隐藏应用程序窗体命令
        /// </summary>
        public ICommand HideWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => 
                    {
                        //隐藏应用程序窗体
                        Application.Current.MainWindow.Visibility = Visibility.Collapsed;
                        // The window is collapsed, not closed, so ShowWindowCommand can make the
                        // same window visible again. The command is disabled while there is no
                        // main window.
                        GUtility.NeedShutdown = false;
                    },
                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }

        /// <summary>
        /// 退出应用程序命令
        /// </summary>
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>
                        {
                            try
                            {
                                // NeedClose is set before Close is called. The finally block runs
                                // GUtility.ShutDown even if logging or closing throws.
                                GUtility.WriteServerMgLog("Server-Exit");
                                if (Application.Current.MainWindow != null)
                                {
                                    //退出
                                    GUtility.NeedClose = true;
                                    Application.Current.MainWindow.Close();
                                }
                                GUtility.NeedShutdown = false;
                            }
                            finally
                            {
                                GUtility.ShutDown(Application.Current, 13);
                            }
                        }
                };
            }

        }
    }


    /// <summary>
    /// 简单的ICommand实现
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// 执行的操作
        /// </summary>
        public Action CommandAction
        {
            get;
            set;
        }

        /// <summary>
        /// 是否可执行
        /// </summary>
        public Func<bool> CanExecuteFunc
        {
            get;
            set;
        }

        /// <summary>
        /// CommandAction must be set before Execute, because invoking a null delegate throws
        /// NullReferenceException. A null CanExecuteFunc makes CanExecute return true.
        /// </summary>
        public void Execute(object parameter)
        {
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwards subscriptions to CommandManager.RequerySuggested, so WPF re-evaluates
            // CanExecute on its own triggers, such as changes of focus or input.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
