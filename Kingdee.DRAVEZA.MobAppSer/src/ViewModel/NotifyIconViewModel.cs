/*
 * Drives the tray icon: three commands show, hide or exit the main window, and a property supplies
 * the tooltip text. Each command getter builds a new DelegateCommand whose action and availability
 * come from lambdas. The commands share state through GUtility flags. IsCheckLogin decides whether
 * a window may be created or shown, NeedShutdown is cleared on hide and on exit, and NeedClose is
 * raised before the main window is closed on exit. Hiding only collapses the window, so a later
 * show reveals the same instance.
 */
using Kingdee.DRAVEZA.MobAppSer;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Windows;
using System.Windows.Input;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// ModelView for NotifyIcon. 
    /// </summary>
    public class NotifyIconViewModel
    {
        /// <summary>
        /// 点击托盘图标，显示主界面
        /// </summary>
        public ICommand ShowWindowCommand
        {
            // Each read returns a new command instance. CanExecute is fixed at true, so whether
            // anything happens is decided inside the action.
            get
            {
                return new DelegateCommand
                {
                    CanExecuteFunc = () => true,
                    CommandAction = () =>
                    {
                        try
                        {
                            // With no main window, one is created only while IsCheckLogin is set,
                            // and a click does nothing otherwise. An existing window is dropped
                            // from Application.MainWindow once the login flag is cleared, and is
                            // otherwise restored.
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
                                if (!GUtility.IsCheckLogin)
                                    Application.Current.MainWindow = null;
                                else
                                {
                                    // Each of the three restores is checked separately, so one
                                    // click brings back a window that was minimized, collapsed or
                                    // taken off the taskbar.
                                    if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                                    if (Application.Current.MainWindow.Visibility != Visibility.Visible)
                                    {
                                        Application.Current.MainWindow.Visibility = Visibility.Visible;
                                        // This flag is read only when a collapsed or hidden window is
                                        // revealed. Only the exact value "1" raises
                                        // SHOW_ACTIVEPWD; a null or empty value skips it.
                                        string activePwd = KISManagerPubDBDAL.GetDictionaryFromDB("NeedActivePwd");
                                        if (!string.IsNullOrEmpty(activePwd) && activePwd == "1")
                                            ViewModelHelper.SendOpMessage("SHOW_ACTIVEPWD");
                                    }

                                    // Puts the window back on the taskbar if it was removed from
                                    // it.
                                    if (!Application.Current.MainWindow.ShowInTaskbar)
                                        Application.Current.MainWindow.ShowInTaskbar = true;
                                }
                            }
                        }
                        catch
                        {
                            // Any exception while showing the window is logged, and the process
                            // then ends with exit code 0.
                            FileOperatorDAL.WriteManageLog("退出：ShowWindowCommand");
                            Environment.Exit(0);
                        }

                    }
                };
            }
        }

        /// <summary>
        /// 点击托盘图标，隐藏主界面
        /// </summary>
        public ICommand HideWindowCommand
        {
            // The command is disabled while no main window exists, which keeps the action from
            // touching a null window. Collapsing keeps the window object alive, so
            // ShowWindowCommand later finds it non-null and only changes its visibility.
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        Application.Current.MainWindow.Visibility = Visibility.Collapsed;
                        GUtility.NeedShutdown = false;
                    },
                    CanExecuteFunc = () => Application.Current.MainWindow != null
                };
            }
        }

        /// <summary>
        /// 提示文本
        /// </summary>
        public String NotifyTipText
        {
            get
            {
                // Uses a fixed label when no product info is loaded. Otherwise the product name
                // gets the same suffix.
                return (GUtility.BizProductInfo == null) ? "KIS专业版-系统管理" : GUtility.BizProductInfo.Name + "-系统管理";
            }
        }


        /// <summary>
        /// 退出程序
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
                            GUtility.WriteServerMgLog("Server-Exit");
                            if (Application.Current.MainWindow != null)
                            {
                                // NeedClose is raised before Close, so the flag is already set
                                // while the window runs its closing logic.
                                GUtility.NeedClose = true;
                                Application.Current.MainWindow.Close();
                            }
                            GUtility.NeedShutdown = false;
                        }
                        finally
                        {
                            // Runs in finally, so ShutDown is called with the MainWindow_Closing
                            // reason even if logging or closing the window throws.
                            GUtility.ShutDown(Application.Current, (int)ExitReason.MainWindow_Closing);
                        }
                    }
                };
            }
        }
    }

    /// <summary>
    /// commandという設定
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }

        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            // Ignores the parameter and runs CommandAction, which must have been set.
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            // A null CanExecuteFunc counts as always executable, as in the exit command, which
            // sets none.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested. WPF therefore re-evaluates
        /// CanExecute at its own requery points, such as input and focus changes, instead of the
        /// command raising the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

    }
}
