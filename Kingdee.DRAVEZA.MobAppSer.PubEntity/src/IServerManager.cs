namespace Kingdee.DRAVEZA.MobAppSer.PubEntity
{
    // 摘要:
    //     服务器端管理器代理
    public interface IServerManager
    {
        /// <summary>
        /// OrgID, PID, SoftCode and IsOnline all have public setters, so any holder of this
        /// interface can change them.
        /// </summary>
        string OrgID { get; set; }
        string PID { get; set; }
        string SoftCode { get; set; }
        bool IsOnline { get; set; }
        /// <summary>
        /// 注册,检查是否要使用序列号验证
        /// 1、判断硬盘号、服务器IP等是否一致
        /// 2、判断MAC地址是否已经激活
        /// </summary>
        void CheckLic(object callBackMain, bool bForceRefresh = false);
        /// <summary>
        /// 加载用户信息
        /// 1、判断硬盘号、服务器IP等是否一致
        /// 2、判断MAC地址是否已经激活
        /// </summary>
        bool LoadUserInfo(string reqEncodeData, out string retData, out string msg);
        /// <summary>
        /// 加载该产品下的所有用户信息
        /// </summary>
        string LoadUserList(out string msg);
        /// <summary>
        /// 检查用户是否存在
        /// </summary>
        /// <param name = "userNameOrEmailOrPhone">登录名或邮箱或手机号</param>
        /// <param name = "exceptUserID">除了此用户外，检查是否存在userNameOrEmailOrPhone</param>
        bool CheckUserExists(string userNameOrEmailOrPhone, string exceptUserID = "");
        /// <summary>
        /// 保存用户信息（管理员才允许操作）
        /// 1、管理员操作完将退出登录
        /// </summary>
        string SaveUser(string jsonUser, string orgID, out string msg);
        /// <summary>
        /// 修改用户登录密码
        /// </summary>
        bool ChangeUserPwdAllOrg(string emailOrPhone, string pwd);
        /// <summary>
        /// 加载登录过的帐户
        /// </summary>
        string LoadLogonUserList(out string msg);
        /// <summary>
        /// 删除用户信息
        /// </summary>
        bool DeleteUser(string userID, out string msg);
        /// <summary>
        /// kdPassportStatus is passed as a string, not a bool or enum, so implementations and
        /// callers must agree on its values.
        /// </summary>
        bool SetUserKDPassport(string userID, string kdPassport, string kdPassportStatus, out string msg);
        /// <summary>
        /// 退出系统
        /// </summary>
        bool Logout(string reqEncodeData, out string retData, out string msg);
        /// <summary>
        /// 返回固定加密解密软件号
        /// </summary>
        string GetFixedSoftCode();
        /// <summary>
        /// This is a separate member from GetFixedSoftCode and from the SoftCode property; the
        /// contract does not say they return the same value.
        /// </summary>
        string GetDefaultSoftCode();
        /// <summary>
        /// 连接服务器加载申请狗加载序列号
        /// </summary>
        bool LoadDogValue(string reqEncodeData, out string retData, out string msg, object callMainBack, bool forceRefresh = false);
        /// <summary>
        /// 仅仅需要读取加密狗
        /// </summary>
        string ReadShieldValue(string shieldType, string specialKey, out string msg);
        /// <summary>
        /// 获取本机的加密狗
        /// </summary>
        string ReadShieldLicValue(string shieldType, out string msg);
        /// <summary>
        /// 写入本地保存的加密狗
        /// </summary>
        bool WriteShieldValue(string shieldType, string specialKey, string shieldValue, out string msg);
        /// <summary>
        /// 写入本地保存的加密狗
        /// </summary>
        bool WriteShieldLicValue(string shieldType, string licValue, out string msg);
        /// <summary>
        /// The count comes back as an int, with the out msg alongside it; callers should read msg
        /// before trusting the number.
        /// </summary>
        int LoadTotalSite(out string msg);
        /// <summary>
        /// 加载已经购买的客户端
        /// </summary>
        string LoadModuleSiteList(out string msg, object callBackMain, bool bForceRefresh = false);
        /// <summary>
        /// 写入当前帐户管理器及平台信息
        /// </summary>
        bool SetAcctCtlServerPlatInfo(string adminUserName, string encodePwd, string curOrgID, string curPID);
        /// <summary>
        /// Returns nothing, so the out msg is the only way this member reports how the request
        /// went; callers should check msg rather than assume success.
        /// </summary>
        void SetUserToAdmin(string reqEncodeData, out string msg);
        /// <summary>
        /// Unlike LoadModuleSiteList, this takes no callback, no refresh flag and no out msg, so a
        /// caller gets no failure text from it.
        /// </summary>
        string GetBoughtModuleSites();
        
        /// <summary>
        /// 把选择的本地授权文件导入到此机器上，然后进行序列号的比对工作
        /// 此功能是专门为无网络环境下使用而设置的，有网络是在线注册是不会使用的
        /// </summary>
        bool ImportLicense(string licPath, out string msg);
    }
}
