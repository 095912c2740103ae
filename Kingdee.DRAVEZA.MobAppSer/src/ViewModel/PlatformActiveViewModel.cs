/*
 * Drives a product activation dialog where the user enters a product serial number and a CD key
 * split into four groups. ActiveCommand uses CanActive as its can-execute check, and DoActive
 * starts Actving on a thread-pool thread through a delegate's BeginInvoke. Actving sends a message
 * to show a loading indicator, then ActiveCommon fetches an enterprise token, builds request
 * parameters and calls RegProInstanceLicense; on success it stores the dashed CD key and sends a
 * close message. ActvingBackMethod hides the loading indicator and reports any exception that
 * Actving threw.
 */
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Kingdee.DRAVEZA.MobAppSer.ViewModel
{
    /// <summary>
    ///  产品激活MVVM模式 
    /// </summary>
    public class PlatformActiveViewModel : GalaSoft.MvvmLight.ViewModelBase
    {        
        /// <summary>
        /// These fields default to empty strings, so concatenation and IsNullOrEmpty checks work
        /// before any input is typed.
        /// </summary>
        string m_ProductSN = string.Empty;        
        string m_CDKeyFir = string.Empty;        
        string m_CDKeySec = string.Empty;        
        string m_CDKeyThi = string.Empty;        
        string m_CDKeyFor = string.Empty;
        /// <summary>
        /// 数据对象的构造函数
        /// </summary>
        public PlatformActiveViewModel()
        {
            BingCommand();
        }
        /// <summary>
        /// 产品序列号
        /// </summary>
        public string ProductSN
        {
            get { return m_ProductSN; }
            set
            {
                if (m_ProductSN != value)
                {
                    var temp = m_ProductSN;
                    m_ProductSN = value;

                    // The overload with old and new values and broadcast set to true also sends a
                    // PropertyChangedMessage through the Messenger, on top of the normal
                    // PropertyChanged event.
                    this.RaisePropertyChanged("ProductSN", temp, value, true);
                }
            }
        }
        /// <summary>
        /// CdKey第一组
        /// </summary>
        public string CDKeyFir
        {
            get { return m_CDKeyFir; }
            set
            {
                if (m_CDKeyFir != value)
                {
                    var temp = m_CDKeyFir;
                    m_CDKeyFir = value;

                    this.RaisePropertyChanged("CDKeyFir", temp, value, true);
                }
            }
        }
        /// <summary>
        /// CdKey第二组
        /// </summary>
        public string CDKeySec
        {
            get { return m_CDKeySec; }
            set
            {
                if (m_CDKeySec != value)
                {
                    var temp = m_CDKeySec;
                    m_CDKeySec = value;

                    this.RaisePropertyChanged("CDKeySec", temp, value, true);
                }
            }
        }
        /// <summary>
        /// CdKey第三组
        /// </summary>
        public string CDKeyThi
        {
            get { return m_CDKeyThi; }
            set
            {
                if (m_CDKeyThi != value)
                {
                    var temp = m_CDKeyThi;
                    m_CDKeyThi = value;

                    this.RaisePropertyChanged("CDKeyThi", temp, value, true);
                }
            }
        }
        /// <summary>
        /// CdKey第四组
        /// </summary>
        public string CDKeyFor
        {
            get { return m_CDKeyFor; }
            set
            {
                if (m_CDKeyFor != value)
                {
                    var temp = m_CDKeyFor;
                    m_CDKeyFor = value;

                    this.RaisePropertyChanged("CDKeyFor", temp, value, true);
                }
            }
        }        
        /// <summary>
        /// 激活命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ActiveCommand { get; private set; }
        /// <summary>
        /// 取消模态窗口
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CancelCommand { get; private set; }
        /// <summary>
        /// 关闭
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand { get; private set; }
        /// <summary>
        /// 绑定命令函数
        /// </summary>
        private void BingCommand()
        {
            // CanActive is the can-execute predicate, so the internet check and input validation
            // with their message boxes run through it before DoActive.
            ActiveCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => DoActive(), () => CanActive());
            CancelCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => Cancel(), () => true);
            ClosingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => Closing(), () => true);
        }
        /// <summary>
        /// 窗口关闭函数
        /// </summary>
        /// <returns></returns>
        object Closing()
        {
            //反注册ViewModel
            ViewModelLocator.UnRegisterModel(ModelType.PlatformActiveViewModel);
            return null;
        }
        /// <summary>
        /// 取消窗口操作
        /// </summary>
        /// <returns></returns>
        private object Cancel()
        {
            ViewModelHelper.SendOpMessage("ACTIVEPLATFORM_CANCEL");
            return null;
        }       
         /// <summary>
        /// 获取用于校验的cdkeys字符串
        /// </summary>
        /// <returns></returns>
        private string GetValidCDKeys()
        {
            // Joins the four groups with no separator; for example "ABCD"+"EFGH"+"IJKL"+"MNOP"
            // gives a 16-character string. Only the total length is checked later, so uneven
            // groups such as 5+3+4+4 still pass.
            StringBuilder SB=new StringBuilder();
            SB.Append(CDKeyFir );
            SB.Append(CDKeySec );
            SB.Append(CDKeyThi );
            SB.Append(CDKeyFor );

            return SB.ToString();

        }
       /// <summary>
       /// 获取cdkeys字符串
       /// </summary>
       /// <returns></returns>
        private string GetCDKeys()
        {
            // Builds the dashed form, for example "ABCD-EFGH-IJKL-MNOP", which is sent in the
            // license request and saved to the database on success.
            StringBuilder SB = new StringBuilder();
            SB.Append(CDKeyFir + "-");
            SB.Append(CDKeySec + "-");
            SB.Append(CDKeyThi + "-");
            SB.Append(CDKeyFor);

            return SB.ToString();

        }

        /// <summary>
        /// 激活操作
        /// </summary>
        /// <returns></returns>
        private  object DoActive()
        {

            // Returns as soon as the background call has started; the result of activation arrives
            // later in ActvingBackMethod.
            CallAsyncActving();
            return null;
        }

        /// <summary>
        /// Its signature matches Actving, so Actving can be started asynchronously through
        /// BeginInvoke.
        /// </summary>
        public delegate bool AsyncActving();
        private bool CallAsyncActving()
        {
            AsyncActving asyncActving = new AsyncActving(Actving);
            // The delegate itself is passed as the async state, so the callback can call EndInvoke
            // on the same instance after Actving finishes on a thread-pool thread.
            IAsyncResult asyncResult = asyncActving.BeginInvoke(new AsyncCallback(ActvingBackMethod), asyncActving);
            return true;
        }

        private void ActvingBackMethod(IAsyncResult ar)
        {
            // The hide message is sent before EndInvoke, so the loading indicator is removed even
            // when Actving threw.
            ViewModelHelper.SendOpMessage("HIDE_ACTIVE_LOADING");
            // EndInvoke rethrows any exception raised inside Actving, which is then logged and
            // shown as an activation failure.
            try
            {
                ((AsyncActving)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                FileOperatorDAL.WriteManageLog("激活失败：" + ex.Message);
                GUtility.ShowErrorMessage("激活失败！", ex.Message);
            }
        }
        /// <summary>
        /// 激活操作
        /// </summary>
        /// <returns></returns>
        private bool Actving()
        {
            // Runs on the background thread and shows the loading indicator before the slow
            // network calls start.
            ViewModelHelper.SendOpMessage("SHOW_ACTIVE_LOADING");
            ActiveCommon();
            return true;
        }
        /// <summary>
        /// 激活操作的实现
        /// </summary>
        /// <returns></returns>
        private object ActiveCommon()
        {
            // The initial text of returnMsgold is overwritten by the out parameter of the token
            // call.
            string returnMsg = string.Empty;
            string returnCodek = string.Empty;
            string returnMsgold = "激活失败！";
            string cdKeys = GetCDKeys();
            

            // The token call returns an empty value on failure, with the code in returnCodek, and
            // returns "-1" when the logged-in user's details have changed.
            string getAuthentToken = KCloud.DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(),out returnCodek,out returnMsgold);//获取企业Token

            if (String.IsNullOrEmpty(getAuthentToken))
            {
                // The error code is shown as the message detail.
                GUtility.ShowErrorMessage("激活失败！", returnCodek);
                FileOperatorDAL.WriteManageLog("激活失败，获取企业Token失败：" + returnCodek);
                return null;
            }
            else if (getAuthentToken == "-1")
            {
                //用户名变更
                GUtility.ShowOKMessage("系统管理当前登录用户信息发生了变更，请重新登录后再进行此操作！");
                // Returns false here and null elsewhere; Actving ignores the value either way.
                return false;
            }
#region 接入中心

            // Combines the soft code, the dashed CD key, the serial number and the token into the
            // parameters for the license call.
            Dictionary<string, string> regPramJsonClient = EncryptGUtility.GetKISCloudUrlParam(EncryptGUtility.GetValidSoftCode(false), cdKeys, ProductSN, getAuthentToken);
            
            // On failure, returnMsgold serves as the error title and returnMsg as the detail.
            if (KCloud.DRAVEZACloudPassOPT.RegProInstanceLicense(regPramJsonClient, out returnMsgold, out returnMsg)) 
            {
                //激活成功后，将cdKeys记录到数据库中
                PubDBDAL.SetDictionaryToDB("CDKey", cdKeys);
                // The dashed CD key has already been saved under "CDKey" by this point; the user
                // is told to log in again, and CLOSE_ACTIVEPLATFORM is sent for the listening
                // window.
                GUtility.ShowOKMessage("激活成功，系统管理需要重新登录！");
                FileOperatorDAL.WriteManageLog("激活成功！");
                ViewModelHelper.SendOpMessage("CLOSE_ACTIVEPLATFORM");
            }
            else
            {
                // The server's failure text is both logged and shown.
                FileOperatorDAL.WriteManageLog("激活动作失败：" + returnMsg);
                GUtility.ShowErrorMessage(returnMsgold, returnMsg);
            }
#endregion
            // The return value is discarded by Actving.
            return null;
        }


        /// <summary>
        /// 获取合规化的参数
        /// </summary>
        /// <param name="cdkeys"></param>
        /// <returns></returns>
        Dictionary<string, string> GetRegUrlParam(string cdkeys)
        {
            Random ran = new Random(1000000);
            string Mobile = string.Empty;
            string Phone = string.Empty;
            string Tel = string.Empty;
            string Email = string.Empty;
            // The pattern is not anchored, so a login name that contains a 1, then one character
            // from the class, then nine digits (for example "13812345678") fills Mobile, Phone and
            // Tel.
            if (!string.IsNullOrEmpty(GUtility.LoginName)&&System.Text.RegularExpressions.Regex.IsMatch(GUtility.LoginName,"1[3|5|7|8|][0-9]{9}"))
            {
                Tel=Mobile=Phone=GUtility.LoginName;
            }
            else
            {
                // Otherwise all three phone fields are sent empty.
                var txt = "";
                Tel = txt;
                Phone = txt;
                Mobile = txt;
            }
            // This pattern is anchored, so the whole login name must look like an email address;
            // if it does not, a fixed fallback address is used.
            if (!string.IsNullOrEmpty(GUtility.LoginName) && System.Text.RegularExpressions.Regex.IsMatch(GUtility.LoginName, "^[a-zA-Z0-9_-]+@[a-zA-Z0-9_-]+(\\.[a-zA-Z0-9_-]+)+$"))
            {
                Email = GUtility.LoginName;
            }
            else
            {
                Email = "app_service@mail.example";
            }
            //客户端合规化参数集合
            return new Dictionary<string, string>
            {
                {"ProductID",GUtility.KISProductID}, {"CDKey",cdkeys},{"ProductRegNo",ProductSN},{"LicName",EncryptGUtility.BizProductInfo.VersionNo},
                {"AdditionalInfo",EncryptGUtility.BizProductInfo.SoftCode},//标注为企业管理的激活软件代码
                {"ProductVer",EncryptGUtility.BizProductInfo.VersionNo}, {"LicenseVersion",EncryptGUtility.BizProductInfo.LicenseID}, {"ClientNO",ran.Next(9999999).ToString()}, {"CustName",GUtility.OrgName}, {"Country","*"}, {"Province","*"},{"City","*"},{"County","*"},{"CustAddress","KIS云通行证注册，没有提供地址"},{"CustCalling",GUtility.OrgID},{"ContactMan",GUtility.LoginRealName},{"Gender","KIS云通行证注册，没有提供代理"},{"Mobile",Mobile},{"Phone",Phone},{"Tel",Tel},{"Email",Email}              
            };
        }
        /// <summary>
        /// 获取合规化的参数
        /// </summary>
        /// <param name="cdKeys"></param>
        /// <param name="sno"></param>
        /// <returns></returns>
        Dictionary<string, string> GetLifeUrlParam(string cdKeys, string sno)
        {
            //读取企业标识

            //客户端合规化参数集合
            return new Dictionary<string, string>
            {
                {"Tid",GUtility.OrgID},
                {"ProductID",GUtility.KISProductID}, 
                {"ProductCDKey",cdKeys},
                {"ProductSN",sno}
            };
        }  
        /// <summary>
        /// 是否能激活判断
        /// </summary>
        /// <returns></returns>
        private bool CanActive()
        {
            //需要进行非空判断
            string cdkey;
            // Checks run in a fixed order: internet, empty serial, empty key, key format, serial
            // format. The first failure shows a message and returns false; for example, serial
            // "AB12" is rejected only after a valid key has passed.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage("连接示例云服务器异常，请检查您的网络！");
                return false;
            } 
            else if (string.IsNullOrEmpty(ProductSN))
            {
                GUtility.ShowOKMessage("产品序列号不能为空！");
                return false;
            }
            else
            {
                // The key is checked in its joined form without dashes, so it must be exactly 16
                // ASCII letters or digits.
                cdkey = GetValidCDKeys();
                if (string.IsNullOrEmpty(cdkey))
                {
                    GUtility.ShowOKMessage("CDKey不能为空！");
                    return false;
                }
                else if ((cdkey.Length != 16) || (!System.Text.RegularExpressions.Regex.IsMatch(cdkey, @"^[A-Za-z0-9]+$")))
                {
                    GUtility.ShowOKMessage("请输入正确的CDKey！");
                    return false;
                }
                else if ((ProductSN.Length != 10) || (!System.Text.RegularExpressions.Regex.IsMatch(ProductSN, @"^[A-Za-z0-9]+$")))
                {
                    // The serial must be exactly 10 ASCII letters or digits.
                    GUtility.ShowOKMessage("请输入正确的产品序列号！");
                    return false;
                }
                else
                {
                    return true;
                }
            }
           
        }
    }
}
