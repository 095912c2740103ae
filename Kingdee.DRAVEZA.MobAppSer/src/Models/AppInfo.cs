/*
 * Holds the display state of one mobile app for WPF data binding: its name, description, icon
 * file, code, purchase status, and the service flags and operation-button text that the list view
 * shows. It derives from the MvvmLight ObservableObject. Its setters compare the new value with
 * the stored field before assigning, so assigning an unchanged value does nothing. Where a setter
 * calls RaisePropertyChanged, bound controls refresh only on a real change.
 * ListBoxItemStyleSelector reads IsOnlyShow to choose between the pushed-only and locally
 * installed item styles.
 */
using GalaSoft.MvvmLight;

namespace Kingdee.DRAVEZA.MobAppSer.Models
{
    /// <summary>
    /// 移动应用
    /// 
    /// </summary>
    public class AppInfo : ObservableObject
    {
        #region 字段定义

        /// <summary>
        /// 是否展示进度
        /// </summary>
        bool m_IsShowProgressBar;

        /// <summary>
        /// 是否只做展示使用，true：本地没有安装此应用，只是推送而来，false：本地安装的应用。
        /// </summary>
        bool m_IsOnlyShow;

        /// <summary>
        /// 应用名称
        /// </summary>
        string m_AppName;

        /// <summary>
        /// 应用描述
        /// </summary>
        string m_Description;

        /// <summary>
        /// 应用状态
        /// </summary>
        int m_Status;

        /// <summary>
        /// 应用图标
        /// </summary>
        string m_AppImageFileName;

        /// <summary>
        /// 应用程序编码
        /// </summary>
        string m_AppCode;

        /// <summary>
        /// 服务启动状态:true已启动/false没有启动
        /// </summary>
        bool m_IsServiceStarted;

        /// <summary>
        /// 是否免费应用
        /// </summary>
        bool m_IsFree;

        /// <summary>
        /// 服务有更新
        /// </summary>
        bool m_IsServiceUpdate;

        /// <summary>
        /// 服务免费过期剩余天数
        /// </summary>
        string m_AppLeaveDays;

        /// <summary>
        /// 服务使用状态描述
        /// </summary>
        string m_ServiceUseStatusText;

        /// <summary>
        /// 服务处理状态
        /// </summary>
        string m_ServiceProStatus;

        /// <summary>
        /// 服务是否展示操作按钮
        /// </summary>
        bool m_IsShowOpButton;

        /// <summary>
        /// 服务操作按钮名称
        /// </summary>
        string m_OpButtonText;

        /// <summary>
        /// 服务操作按钮风格类名，用以型控制默认按钮颜色。
        /// </summary>
        string m_OpButtonClass;

        /// <summary>
        /// 操作按钮命令实现类名字
        /// </summary>
        string m_OpButtonRouteName;
        
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public AppInfo() : base()
        {
        }
        #endregion

        #region 属性定义
        /// <summary>
        /// 应用展示进度条
        /// </summary>
        public bool IsShowProgressBar
        {
            get
            {
                return m_IsShowProgressBar;
            }
            set
            {
                // The guard skips both the assignment and the notification when the value is
                // unchanged, so setting true and then true again raises PropertyChanged only once.
                if(m_IsShowProgressBar != value)
                {
                    m_IsShowProgressBar = value;
                    // The name passed here is a plain string and must match the property name
                    // exactly; a mismatch would leave bindings on IsShowProgressBar stale without
                    // any compile error.
                    base.RaisePropertyChanged("IsShowProgressBar");
                }
            }
        }

        /// <summary>
        ///     是否只做展示使用，true：本地没有安装此应用，只是推送而来，false：本地安装的应用。
        /// </summary>
        public bool IsOnlyShow
        {
            get
            {
                return m_IsOnlyShow;
            }
            set
            {
                // true marks an app that was only pushed and is not installed locally, and false
                // marks a locally installed app; ListBoxItemStyleSelector reads this value when it
                // picks the item style.
                if(m_IsOnlyShow != value)
                {
                    m_IsOnlyShow = value;
                    base.RaisePropertyChanged("IsOnlyShow");
                }
            }
        }

        /// <summary>
        /// 应用名称
        /// </summary>
        public string AppName
        {
            get
            {
                return m_AppName;
            }
            set
            {
                // String != compares contents, not references, so assigning an equal but separate
                // string instance raises nothing, while null and the empty string count as
                // different values.
                if(m_AppName!=value)
                {
                    m_AppName = value;
                    base.RaisePropertyChanged("AppName");
                }
            }
        }

        /// <summary>
        /// 应用描述
        /// </summary>
        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                if(m_Description != value)
                {
                    m_Description = value;
                    base.RaisePropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// 用户购买服务状态
        /// </summary>
        public int Status
        {
            get
            {
                return m_Status;
            }

            set
            {
                // Status is a plain integer code with no range check here, so any int is stored
                // and announced.
                if(m_Status!=value)
                {
                    m_Status= value;
                    base.RaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// 应用图标
        /// </summary>
        public string AppImageFileName
        {
            get
            {
                return m_AppImageFileName;
            }
            set
            {
                // Only the file name string is stored; nothing here checks that the file exists or
                // loads the image.
                if(m_AppImageFileName!=value)
                {
                    m_AppImageFileName = value;
                    base.RaisePropertyChanged("AppImageFileName");
                }
            }
        }

        /// <summary>
        /// 应用程序编码
        /// </summary>
       public string AppCode
        {
            get
            {
                return m_AppCode;
            }
            set
            {
                // The code is stored as text and compared by value; nothing here enforces
                // uniqueness across AppInfo instances.
                if(m_AppCode!=value)
                {
                    m_AppCode = value;
                    base.RaisePropertyChanged("AppCode");
                }
            }
        }

        /// <summary>
        /// 服务启动状态:true已启动/false没有启动
        /// </summary>
        public bool IsServiceStarted
        {
            get
            {
                return m_IsServiceStarted;
            }
            set
            {
                // A change from false to true, or back, raises exactly one PropertyChanged for
                // IsServiceStarted.
                if(m_IsServiceStarted != value)
                {
                    m_IsServiceStarted = value;
                    base.RaisePropertyChanged("IsServiceStarted");
                }
            }
        }

        /// <summary>
        /// 免费应用
        /// </summary>
        public bool IsFree
        {
            get
            {
                return m_IsFree;
            }
            set
            {
                // IsFree and the remaining days in AppLeaveDays are separate values, and nothing
                // in this class keeps them consistent with each other.
                if(m_IsFree!=value)
                {
                    m_IsFree = value;
                    base.RaisePropertyChanged("IsFree");
                }
            }
        }

        /// <summary>
        /// 服务有更新
        /// </summary>
        public bool IsServiceUpdate
        {
            get
            {
                return m_IsServiceUpdate;
            }
            set
            {
                // The flag is stored as given, and nothing in this class sets or clears it on its
                // own.
                if(m_IsServiceUpdate!=value)
                {
                    m_IsServiceUpdate = value;
                    base.RaisePropertyChanged("IsServiceUpdate");
                }
            }
        }

        /// <summary>
        /// 服务免费过期剩余天数
        /// </summary>
        public string AppLeaveDays
        {
            get
            {
                return m_AppLeaveDays;
            }
            set
            {
                // The remaining free days are kept as text rather than a number, so any string is
                // stored without parsing or validation.
                if(m_AppLeaveDays!=value)
                {
                    m_AppLeaveDays = value;
                    base.RaisePropertyChanged("AppLeaveDays");
                }
            }
         }
              
        /// <summary>
        /// 服务使用状态描述
        /// </summary>
        public string ServiceUseStatusText
        {
            get
            {
                return m_ServiceUseStatusText;
            }
            set
            {
                // A null assignment after a non-null value counts as a change and raises the
                // notification.
                if(m_ServiceUseStatusText!=value)
                {
                    m_ServiceUseStatusText = value;
                    base.RaisePropertyChanged("ServiceUseStatusText");
                }
            }
        }

        /// <summary>
        /// 服务处理状态
        /// </summary>
        public string ServiceProStatus
        {
            get
            {
                return m_ServiceProStatus;
            }
            set
            {
                // The processing state text is stored as given; any string, including null, is
                // accepted.
                if(m_ServiceProStatus!=value)
                {
                    m_ServiceProStatus = value;
                    base.RaisePropertyChanged("ServiceProStatus");
                }
            }
        }

        /// <summary>
        /// 服务是否展示操作按钮
        /// </summary>
        public bool IsShowOpButton
        {
            get
            {
                return m_IsShowOpButton;
            }
            set
            {
                // Controls whether the operation button is shown; the button's caption, style
                // class and route name are held in the properties that follow.
                if(m_IsShowOpButton!=value)
                {
                    m_IsShowOpButton = value;
                    base.RaisePropertyChanged("IsShowOpButton");
                }
            }
        }

        /// <summary>
        /// 服务操作按钮名称
        /// </summary>
        public string OpButtonText
        {
            get
            {
                return m_OpButtonText;
            }
            set
            {
                // The equality guard means assigning the same caption again does not refresh the
                // view.
                if(m_OpButtonText!=value)
                {
                    m_OpButtonText = value;
                    base.RaisePropertyChanged("OpButtonText");
                }
            }
        }

        /// <summary>
        /// 服务操作按钮风格类名，用以型控制默认按钮颜色。
        /// </summary>
        public string OpButtonClass
        {
            get
            {
                return m_OpButtonClass;
            }
            set
            {
                if(m_OpButtonClass!=value)
                {
                    m_OpButtonClass = value;
                }
            }
        }

        /// <summary>
        /// 操作按钮命令实现类名字
        /// </summary>
        public string OpButtonRouteName
        {
            get
            {
                return m_OpButtonRouteName;
            }
            set
            {
                if(m_OpButtonRouteName!=value)
                {
                    m_OpButtonRouteName = value;
                }
            }
        }
        #endregion

    }
}
