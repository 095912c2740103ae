/*
 * Lists the application's view models and account-operation models as named enum members with
 * implicit values, numbered from zero in declaration order, so MainViewModel is 0 and is also the
 * default value of the type.
 */
using System.Windows;
using Kingdee.DRAVEZA.MobAppSer.ViewModel;
using GalaSoft.MvvmLight;
using Kingdee.DRAVEZA.MobAppSer.Views;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobWeb.APIManager.DataDAL;
using Kingdee.DRAVEZA.MobAppSer.Properties;
using Kingdee.DRAVEZA.MobAppSer.Common;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public enum ModelType
    {
        MainViewModel,
        LoginViewModel,
        AppShopViewModel,
        AboutMeViewModel,
        KCloudRegisterViewModel,
        SelectLoginOrgViewModel,
        CreateUserOrgViewModel,
        OperationLogViewModel,
        RetrievePWDViewModel,
        NewAcctModel,
        NewAcctOEMModel,
        RecoverAcctModel,
        AutoBackAcctModel,
        UnRegisterAcctModel,
        RegisterAcctModel,
        DupAcctModel,
        AcctUserSetModel,
        ExecCommandModel,
        ViewAcctDetailModel,
        PeriodSetModel,
        UpgradeAcctModel,
        PlatformActiveViewModel,
        OffLinePwdViewModel,
        OffLineLoginPwdViewModel,
        UserDetailViewModel,// 平台账套信息详细记录
        ProductConfirmViewModel,//产品确认
        ImportTempLicenseModel,//导入临时证书
        AttestationTipViewModel,//认证提示页面
        CDBackAcctModel, //本地备份-新
        MyCloudModel,
        KCloudDownLoadModel,
        NewAcctSMModel,//扫码
        ChangeEIDViewModel,//修改EID
        /// <summary>
        /// CheckEIDViewModel is the last of 34 members and gets 33; adding a member anywhere but
        /// the end renumbers every later one, which changes the meaning of any integer already
        /// stored or cast.
        /// </summary>
        CheckEIDViewModel//验证EID

    }
}
