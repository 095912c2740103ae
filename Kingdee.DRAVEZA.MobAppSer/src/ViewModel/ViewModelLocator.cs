/*
 * Exposes view models to XAML bindings through the MVVM Light SimpleIoc container. RegisterModel
 * and UnRegisterModel map each ModelType value to one concrete view-model class and add it to or
 * remove it from SimpleIoc.Default. The instance properties resolve these classes through
 * ServiceLocator.Current, which the constructor points at that same container. A view model must
 * be registered before its property is read, and unregistering drops the cached instance so the
 * next registration produces a fresh one. Cleanup broadcasts a CleanupNotification and then resets
 * the default messenger.
 */
#region Using directives

using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;

#endregion Using directives

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // The static RegisterModel and UnRegisterModel use SimpleIoc.Default directly. Every
            // instance property goes through ServiceLocator.Current instead, so those properties
            // rely on this provider having been set by a locator instance.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
        }

        #region 弹出model类
        /// <summary>
        /// 注册model
        /// </summary>
        /// <param name="mType"></param>
        public static void RegisterModel(ModelType mType)
        {
            // A ModelType value without a case here does nothing, since there is no default
            // branch. Each case added here needs a matching case in UnRegisterModel and, for
            // bindings, a property below.
            switch (mType)
            {
                // Register only records the type. SimpleIoc builds the instance lazily on the
                // first GetInstance call, for example when the Main property is first read.
                case ModelType.MainViewModel:
                    SimpleIoc.Default.Register<MainViewModel>();
                    break;
                case ModelType.LoginViewModel:
                    SimpleIoc.Default.Register<LoginViewModel>();
                    break;
                case ModelType.AppShopViewModel://应用商城
                    SimpleIoc.Default.Register<AppShopViewModel>();
                    break;
                case ModelType.AboutMeViewModel:
                    SimpleIoc.Default.Register<AboutMeViewModel>();
                    break;
                case ModelType.KCloudRegisterViewModel:
                    SimpleIoc.Default.Register<KCloudRegisterViewModel>();
                    break;
                case ModelType.SelectLoginOrgViewModel:
                    SimpleIoc.Default.Register<SelectLoginOrgViewModel>();
                    break;
                // CreateUserOrgViewModel removes itself from the container through its Closing
                // command, so this case has to run again each time that form is reopened.
                case ModelType.CreateUserOrgViewModel:
                    SimpleIoc.Default.Register<CreateUserOrgViewModel>();
                    break;
                // OperationLogViewModel also unregisters itself on close. Registering again gives
                // a fresh instance whose list stays empty until its LoadedCommand runs.
                case ModelType.OperationLogViewModel:
                    SimpleIoc.Default.Register<OperationLogViewModel>();
                    break;
                case ModelType.RetrievePWDViewModel:
                    SimpleIoc.Default.Register<RetrievePWDViewModel>();
                    break;
                // NewAcctModel, NewAcctOEMModel and, further down, NewAcctSMModel are registered
                // separately, so each dialog gets its own instance and state.
                case ModelType.NewAcctModel:         //新建账号
                    SimpleIoc.Default.Register<NewAcctModel>();
                    break;
                case ModelType.NewAcctOEMModel:       //新建账号（OEM）
                    SimpleIoc.Default.Register<NewAcctOEMModel>();
                    break;
                case ModelType.RecoverAcctModel:       //恢复账簿
                    SimpleIoc.Default.Register<RecoverAcctModel>();
                    break;
                // AutoBackAcctModel and CDBackAcctModel are separate types with separate entries;
                // registering one does not make the other resolvable.
                case ModelType.AutoBackAcctModel:      //自动备份账簿
                    SimpleIoc.Default.Register<AutoBackAcctModel>();
                    break;
                case ModelType.UnRegisterAcctModel:      //注销账簿
                    SimpleIoc.Default.Register<UnRegisterAcctModel>();
                    break;
                case ModelType.RegisterAcctModel:        //注册账簿
                    SimpleIoc.Default.Register<RegisterAcctModel>();
                    break;
                case ModelType.DupAcctModel:            //复制账簿
                    SimpleIoc.Default.Register<DupAcctModel>();
                    break;
                case ModelType.AcctUserSetModel:           //账簿用户设置
                    SimpleIoc.Default.Register<AcctUserSetModel>();
                    break;
                case ModelType.ExecCommandModel:        //自定义执行命令
                    SimpleIoc.Default.Register<ExecCommandModel>();
                    break;
                case ModelType.ViewAcctDetailModel:     //查看账簿详情
                    SimpleIoc.Default.Register<ViewAcctDetailModel>();
                    break;
                case ModelType.PeriodSetModel:         //会计上下机
                    SimpleIoc.Default.Register<PeriodSetModel>();
                    break;
                case ModelType.UpgradeAcctModel:    //升级账簿
                    SimpleIoc.Default.Register<UpgradeAcctModel>();
                    break;
                case ModelType.PlatformActiveViewModel://启用
                    SimpleIoc.Default.Register<PlatformActiveViewModel>();
                    break;
                case ModelType.OffLinePwdViewModel://离线试用设置
                    SimpleIoc.Default.Register<OffLinePwdViewModel>();
                    break;
                case ModelType.OffLineLoginPwdViewModel://离线试用登陆
                    SimpleIoc.Default.Register<OffLineLoginPwdViewModel>();
                    break;
                case ModelType.UserDetailViewModel: //查看用户详情
                    SimpleIoc.Default.Register<UserDetailViewModel>();
                    break;
                case ModelType.ProductConfirmViewModel: //产品启用确认
                    SimpleIoc.Default.Register<ProductConfirmViewModel>();
                    break;
                // The enum value and class carry the ImportTemp name, while the binding property
                // below is named ImportLicense.
                case ModelType.ImportTempLicenseModel: //导入临时许可
                    SimpleIoc.Default.Register<ImportTempLicenseModel>();
                    break;
                case ModelType.AttestationTipViewModel: //升级弹框确认
                    SimpleIoc.Default.Register<AttestationTipViewModel>();
                    break;
                case ModelType.CDBackAcctModel:      //按时签出备份账簿
                    SimpleIoc.Default.Register<CDBackAcctModel>();
                    break;
                case ModelType.MyCloudModel:      //云账簿
                    SimpleIoc.Default.Register<MyCloudModel>();
                    break;
                case ModelType.KCloudDownLoadModel:      //下载云助手
                    SimpleIoc.Default.Register<KCloudDownLoadModel>();
                    break;
                case ModelType.NewAcctSMModel:         //升级授权
                    SimpleIoc.Default.Register<NewAcctSMModel>();
                    break;
                // ChangeEIDViewModel and CheckEIDViewModel are likewise independent registrations.
                case ModelType.ChangeEIDViewModel:         //登陆换企业ID
                    SimpleIoc.Default.Register<ChangeEIDViewModel>();
                    break;
                case ModelType.CheckEIDViewModel:         //握手检查企业ID
                    SimpleIoc.Default.Register<CheckEIDViewModel>();
                    break;
            }
        }

        /// <summary>
        /// 注销model
        /// </summary>
        /// <param name="mType"></param>
        public static void UnRegisterModel(ModelType mType)
        {
            // Removes the type's registration along with its cached instance. Without the matching
            // case, the old instance would stay in the container and be handed out again with its
            // earlier state.
            switch (mType)
            {
                // Works the same for the main and login view models as for any dialog. Afterwards
                // the Main or Login property cannot resolve until the type is registered again.
                case ModelType.MainViewModel:
                    SimpleIoc.Default.Unregister<MainViewModel>();
                    break;
                case ModelType.LoginViewModel:
                    SimpleIoc.Default.Unregister<LoginViewModel>();
                    break;
                case ModelType.AppShopViewModel://应用商城的view注销
                    SimpleIoc.Default.Unregister<AppShopViewModel>();
                    break;
                case ModelType.AboutMeViewModel:
                    SimpleIoc.Default.Unregister<AboutMeViewModel>();
                    break;
                case ModelType.KCloudRegisterViewModel:
                    SimpleIoc.Default.Unregister<KCloudRegisterViewModel>();
                    break;
                case ModelType.SelectLoginOrgViewModel:
                    SimpleIoc.Default.Unregister<SelectLoginOrgViewModel>();
                    break;
                // Reached from CreateUserOrgViewModel's Closing command.
                case ModelType.CreateUserOrgViewModel:
                    SimpleIoc.Default.Unregister<CreateUserOrgViewModel>();
                    break;
                // Reached from OperationLogViewModel's Closing command.
                case ModelType.OperationLogViewModel:
                    SimpleIoc.Default.Unregister<OperationLogViewModel>();
                    break;
                case ModelType.RetrievePWDViewModel:
                    SimpleIoc.Default.Unregister<RetrievePWDViewModel>();
                    break;
                case ModelType.NewAcctModel:         //新建账号
                    SimpleIoc.Default.Unregister<NewAcctModel>();
                    break;
                case ModelType.NewAcctOEMModel:       //新建账号（OEM）
                    SimpleIoc.Default.Unregister<NewAcctOEMModel>();
                    break;
                case ModelType.RecoverAcctModel:       //恢复账簿
                    SimpleIoc.Default.Unregister<RecoverAcctModel>();
                    break;
                case ModelType.AutoBackAcctModel:      //自动备份账簿
                    SimpleIoc.Default.Unregister<AutoBackAcctModel>();
                    break;
                case ModelType.UnRegisterAcctModel:      //注销账簿
                    SimpleIoc.Default.Unregister<UnRegisterAcctModel>();
                    break;
                case ModelType.RegisterAcctModel:        //注册账簿
                    SimpleIoc.Default.Unregister<RegisterAcctModel>();
                    break;
                case ModelType.DupAcctModel:            //复制账簿
                    SimpleIoc.Default.Unregister<DupAcctModel>();
                    break;
                case ModelType.AcctUserSetModel:           //账簿用户设置
                    SimpleIoc.Default.Unregister<AcctUserSetModel>();
                    break;
                case ModelType.ExecCommandModel:        //自定义执行命令
                    SimpleIoc.Default.Unregister<ExecCommandModel>();
                    break;
                case ModelType.ViewAcctDetailModel:     //查看账簿详情
                    SimpleIoc.Default.Unregister<ViewAcctDetailModel>();
                    break;
                case ModelType.PeriodSetModel:         //会计上下机
                    SimpleIoc.Default.Unregister<PeriodSetModel>();
                    break;
                case ModelType.UpgradeAcctModel:    //升级账簿
                    SimpleIoc.Default.Unregister<UpgradeAcctModel>();
                    break;
                case ModelType.PlatformActiveViewModel://启用
                    SimpleIoc.Default.Unregister<PlatformActiveViewModel>();
                    break;
                case ModelType.OffLinePwdViewModel://离线试用设置
                    SimpleIoc.Default.Unregister<OffLinePwdViewModel>();
                    break;
                case ModelType.OffLineLoginPwdViewModel://离线试用登陆
                    SimpleIoc.Default.Unregister<OffLineLoginPwdViewModel>();
                    break;
                case ModelType.UserDetailViewModel: //查看用户详情
                    SimpleIoc.Default.Unregister<UserDetailViewModel>();
                    break;
                case ModelType.ProductConfirmViewModel: //产品启用确认
                    SimpleIoc.Default.Unregister<ProductConfirmViewModel>();
                    break;
                case ModelType.ImportTempLicenseModel: //导入临时许可
                    SimpleIoc.Default.Unregister<ImportTempLicenseModel>();
                    break;
                case ModelType.AttestationTipViewModel: //升级弹框确认
                    SimpleIoc.Default.Unregister<AttestationTipViewModel>();
                    break;
                case ModelType.CDBackAcctModel:      //按时签出备份账簿
                    SimpleIoc.Default.Unregister<CDBackAcctModel>();
                    break;
                case ModelType.MyCloudModel:        //云账簿
                    SimpleIoc.Default.Unregister<MyCloudModel>();
                    break;
                case ModelType.KCloudDownLoadModel:        //下载云助手
                    SimpleIoc.Default.Unregister<KCloudDownLoadModel>();
                    break;
                case ModelType.NewAcctSMModel:         //升级授权
                    SimpleIoc.Default.Unregister<NewAcctSMModel>();
                    break;
                case ModelType.ChangeEIDViewModel:         //登陆换企业ID
                    SimpleIoc.Default.Unregister<ChangeEIDViewModel>();
                    break;
                case ModelType.CheckEIDViewModel:         //握手检查企业ID
                    SimpleIoc.Default.Unregister<CheckEIDViewModel>();
                    break;
            }
        }

        #endregion
        #region viewmodel 定义

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                // GetInstance without a key returns the single cached default instance, creating
                // it on first use, so repeated reads of Main return the same object until it is
                // unregistered. All locator instances share SimpleIoc.Default, so they also share
                // these instances.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }
        /// <summary>
        /// Gets the Login property.
        /// </summary>
        public LoginViewModel Login
        {
            get
            {
                // As with every property here, the container cannot supply LoginViewModel unless
                // it was registered and not since unregistered, so register it before the login
                // view binds.
                return ServiceLocator.Current.GetInstance<LoginViewModel>();
            }
        }
        /// <summary>
        /// Gets the AppShop property.
        /// </summary>
        public AppShopViewModel AppShop
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AppShopViewModel>();
            }
        }
        /// <summary>
        /// Gets the KCloudRegister property.
        /// </summary>
        public KCloudRegisterViewModel KCloudRegister
        {
            get
            {
                return ServiceLocator.Current.GetInstance<KCloudRegisterViewModel>();
            }
        }

        /// <summary>
        /// Gets the CreateUserOrg property.
        /// </summary>
        public CreateUserOrgViewModel CreateUserOrg
        {
            get
            {
                // After the form's Closing command has run, this read first needs
                // RegisterModel(ModelType.CreateUserOrgViewModel) again.
                return ServiceLocator.Current.GetInstance<CreateUserOrgViewModel>();
            }
        }
        /// <summary>
        /// Gets the SelectLoginOrg property.
        /// </summary>
        public SelectLoginOrgViewModel SelectLoginOrg
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SelectLoginOrgViewModel>();
            }
        }
        
        /// <summary>
        /// Gets the AboutMe property.
        /// </summary>
        public AboutMeViewModel AboutMe
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AboutMeViewModel>();
            }
        }

        /// <summary>
        /// Gets the OperationLog property.
        /// </summary>
        public OperationLogViewModel OperationLog
        {
            get
            {
                // Returns whichever instance the current registration created. A reopened log view
                // therefore gets a new object, not the list from the previous session.
                return ServiceLocator.Current.GetInstance<OperationLogViewModel>();
            }
        }
        /// <summary>
        /// Gets the RetrievePWD property.
        /// </summary>
        public RetrievePWDViewModel RetrievePWD
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RetrievePWDViewModel>();
            }
        }
        /// <summary>
        /// Gets the NewAcctOEM property.
        /// </summary>
        public NewAcctOEMModel NewAcctOEM
        {
            get
            {
                // NewAcctOEM, NewAcct and NewAcctSM each resolve their own class, so they never
                // share an instance.
                return ServiceLocator.Current.GetInstance<NewAcctOEMModel>();
            }
        }
        /// <summary>
        /// Gets the NewAcct property.
        /// </summary>
        public NewAcctModel NewAcct
        {
            get
            {
                return ServiceLocator.Current.GetInstance<NewAcctModel>();
            }
        }
        /// <summary>
        /// Gets the NewAcctSM property.
        /// </summary>
        public NewAcctSMModel NewAcctSM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<NewAcctSMModel>();
            }
        }
        /// <summary>
        /// Gets the RecoverAcct property.
        /// </summary>
        public RecoverAcctModel RecoverAcct
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RecoverAcctModel>();
            }
        }
       
        /// <summary>
        /// Gets the UnRegisterAcct property.
        /// </summary>
        public UnRegisterAcctModel UnRegisterAcct
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UnRegisterAcctModel>();
            }
        }
        /// <summary>
        /// Gets the RegisterAcct property.
        /// </summary>
        public RegisterAcctModel RegisterAcct
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RegisterAcctModel>();
            }
        }
       
        /// <summary>
        /// Gets the DupAcct property.
        /// </summary>
        public DupAcctModel DupAcct
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DupAcctModel>();
            }
        }
        /// <summary>
        /// Gets the AutoBackAcct property.
        /// </summary>
        public AutoBackAcctModel AutoBackAcct
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AutoBackAcctModel>();
            }
        }
       
        /// <summary>
        /// Gets the AcctUserSet property.
        /// </summary>
        public AcctUserSetModel AcctUserSet
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AcctUserSetModel>();
            }
        }

        /// <summary>
        /// Gets the ExecCommand property.
        /// </summary>
        public ExecCommandModel ExecCommand
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ExecCommandModel>();
            }
        }

        /// <summary>
        /// Gets the ViewAcctDetail property.
        /// </summary>
        public ViewAcctDetailModel ViewAcctDetail
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ViewAcctDetailModel>();
            }
        }

        /// <summary>
        /// Gets the PeriodSet property.
        /// </summary>
        public PeriodSetModel PeriodSet
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PeriodSetModel>();
            }
        }
        /// <summary>
        /// Gets the MyCloud property.
        /// </summary>
        public MyCloudModel MyCloud
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MyCloudModel>();
            }
        }
        /// <summary>
        /// Gets the KCloudDownLoad property.
        /// </summary>
        public KCloudDownLoadModel KCloudDownLoad
        {
            get
            {
                return ServiceLocator.Current.GetInstance<KCloudDownLoadModel>();
            }
        }
        /// <summary>
        /// Gets the UpgradeAcct property.
        /// </summary>
        public UpgradeAcctModel UpgradeAcct
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UpgradeAcctModel>();
            }
        }

        /// <summary>
        /// Gets the PlatformActive property.
        /// </summary>
        public PlatformActiveViewModel PlatformActive
        {
            get
            {
                // PlatformActive, OffLinePwd and OffLineLoginPwd each map to their own class. Read
                // them only between the matching RegisterModel and UnRegisterModel calls.
                return ServiceLocator.Current.GetInstance<PlatformActiveViewModel>();
            }
        }

        /// <summary>
        /// Gets the OffLinePwd property.
        /// </summary>
        public OffLinePwdViewModel OffLinePwd
        {
            get
            {
                return ServiceLocator.Current.GetInstance<OffLinePwdViewModel>();
            }
        }

        /// <summary>
        /// Gets the OffLineLoginPwd property.
        /// </summary>
        public OffLineLoginPwdViewModel OffLineLoginPwd
        {
            get
            {
                return ServiceLocator.Current.GetInstance<OffLineLoginPwdViewModel>();
            }
        }
        /// <summary>
        /// Gets the UserDetail property.
        /// </summary>
        public UserDetailViewModel UserDetail
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserDetailViewModel>();
            }
        }

        /// <summary>
        /// Gets the ProductConfirm property.
        /// </summary>
        public ProductConfirmViewModel ProductConfirm
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ProductConfirmViewModel>();
            }
        }

        /// <summary>
        /// Gets the ImportLicense property.
        /// </summary>
        public ImportTempLicenseModel ImportLicense
        {
            get
            {
                // The binding path is ImportLicense, even though the resolved type is
                // ImportTempLicenseModel.
                return ServiceLocator.Current.GetInstance<ImportTempLicenseModel>();
            }
        }

        /// <summary>
        /// Gets the AttestationTip property.
        /// </summary>
        public AttestationTipViewModel AttestationTip
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AttestationTipViewModel>();
            }
        }
        /// <summary>
        /// Gets the CDBackAcct property.
        /// 按时签出备份账簿
        /// </summary>
        public CDBackAcctModel CDBackAcct
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CDBackAcctModel>();
            }
        }
        /// <summary>
        /// Gets the ChangeEID property.
        ///登陆换企业ID
        /// </summary>
        public ChangeEIDViewModel ChangeEID
        {
            get
            {
                // Resolves the enterprise-ID change view model; its registration is independent of
                // CheckEID below.
                return ServiceLocator.Current.GetInstance<ChangeEIDViewModel>();
            }
        }
        /// <summary>
        /// Gets the CheckEID property.
        /// 握手检查企业ID
        /// </summary>
        public CheckEIDViewModel CheckEID
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CheckEIDViewModel>();
            }
        }

        #endregion

        #region 清除viewmodel资源
        /// <summary>
        /// 定义清除强行关闭的方法
        /// </summary>
        public static void Cleanup()
        {
            // Every recipient registered for CleanupNotification on the default messenger receives
            // this before the reset below. Sending after Reset would reach no one.
            Messenger.Default.Send<CleanupNotification>(new CleanupNotification { Message = "Cleanup" });
            // Discards the current default messenger together with every registration on it; the
            // next Messenger.Default access creates an empty one.
            Messenger.Reset();
        }
         #endregion
    }
}
