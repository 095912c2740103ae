/*
 * Backs the service activation window. It shows the current organisation's name, IDs and
 * certification status, and collects a ten-character product registration number and a
 * sixteen-character code typed in four parts. The activate command is gated by CanActive. DoActive
 * warns if the organisation is uncertified, then runs ActiveCommon on a background thread through
 * a delegate's BeginInvoke, between PRODUCT_ACTIVE_BEGIN and PRODUCT_ACTIVE_FINISH messages.
 * ActiveCommon fetches a cloud token, sends the hyphen-joined code with the registration number,
 * and on success stores both in the local database. The change-organisation command stops services
 * and posts messages that replace the main window with the login window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.KCloud;


namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ServiceActiveViewModel : ParentViewModel
    {
        private string m_CurrentEPName = string.Empty;//企业名称
        /// <summary>
        /// Certification status code as a string. CurrentEPStatus maps "0" to "3" to labels, and
        /// DoActive warns for "0" and "3".
        /// </summary>
        private string m_OrgStatus = string.Empty; //企业状态 
        private string m_CurrentEPEID = string.Empty;//企业EID
        private string m_CurrentEPTID = string.Empty;//企业ID

        private string m_ProductSN = string.Empty;  //云之家注册号
        private string m_CDKeyFir = string.Empty;   //企业注册码
        private string m_CDKeySec = string.Empty;   //企业注册码
        private string m_CDKeyThi = string.Empty;   //企业注册码
        private string m_CDKeyFor = string.Empty;   //企业注册码
        /// <summary>
        /// Reads the organisation fields from GUtility once, at construction. The status is stored
        /// as the string form of GUtility.OrgStatus so that CurrentEPStatus and DoActive can
        /// compare it with "0" to "3".
        /// </summary>
        public ServiceActiveViewModel()
        {
            BingCommand();

            CurrentEPName = GUtility.OrgName;//企业名称

            OrgStatus = GUtility.OrgStatus.ToString(); //企业是否认证

            CurrentEPEID = GUtility.EID;

            CurrentEPTID = GUtility.OrgID;

        }

        public string CurrentEPName
        {
            get { return this.m_CurrentEPName; }
            set
            {
                // Same pattern as every setter in this class: equal values return early; otherwise
                // the old value is passed with the new one and the broadcast flag to
                // RaisePropertyChanged.
                if (this.m_CurrentEPName == value)
                    return;

                var opValue = this.m_CurrentEPName;

                this.m_CurrentEPName = value;
                this.RaisePropertyChanged("CurrentEPName", opValue, value, true);
            }
        }


        /// <summary>
        /// Read-only label computed from m_OrgStatus on each get. Any code other than "0" to "3",
        /// including an empty string, falls back to the uncertified label.
        /// </summary>
        public string CurrentEPStatus
        {
            get
            {
                string strCurrentEPStatus = "未认证";
                switch (this.m_OrgStatus)
                {
                    case "0":
                        strCurrentEPStatus = "未认证";
                        break;
                    case "1":
                        strCurrentEPStatus = "审核中";
                        break;
                    case "2":
                        strCurrentEPStatus = "已认证";
                        break;
                    case "3":
                        strCurrentEPStatus = "认证失败";
                        break;
                    default:
                        break;
                }
                return strCurrentEPStatus;
            }
        }

        public string OrgStatus
        {
            get { return this.m_OrgStatus; }
            set
            {
                if (this.m_OrgStatus == value)
                    return;

                var opValue = this.m_OrgStatus;

                this.m_OrgStatus = value;
                this.RaisePropertyChanged("OrgStatus", opValue, value, true);
            }

        }

        public string CurrentEPEID
        {
            get { return this.m_CurrentEPEID; }
            set
            {
                if (this.m_CurrentEPEID == value)
                    return;

                string opValue = this.m_CurrentEPEID;

                this.m_CurrentEPEID = value;
                this.RaisePropertyChanged("CurrentEPEID", opValue, value, true);
            }

        }
        public string CurrentEPTID
        {
            get { return this.m_CurrentEPTID; }
            set
            {
                if (this.m_CurrentEPTID == value)
                    return;

                string opValue = this.m_CurrentEPTID;

                this.m_CurrentEPTID = value;
                this.RaisePropertyChanged("CurrentEPTID", opValue, value, true);
            }

        }
        public string ProductSN
        {
            get { return this.m_ProductSN; }
            set
            {
                if (this.m_ProductSN == value)
                    return;

                string opValue = this.m_ProductSN;

                this.m_ProductSN = value;
                this.RaisePropertyChanged("ProductSN", opValue, value, true);
            }

        }
        /// <summary>
        /// The four CDKey parts hold the sixteen-character code typed into separate boxes. They are
        /// joined in two ways: without separators for validation, and with hyphens for sending and
        /// storing.
        /// </summary>
        public string CDKeyFir
        {
            get { return this.m_CDKeyFir; }
            set
            {
                if (this.m_CDKeyFir == value)
                    return;

                string opValue = this.m_CDKeyFir;

                this.m_CDKeyFir = value;
                this.RaisePropertyChanged("CDKeyFir", opValue, value, true);
            }

        }
        public string CDKeySec
        {
            get { return this.m_CDKeySec; }
            set
            {
                if (this.m_CDKeySec == value)
                    return;

                string opValue = this.m_CDKeySec;

                this.m_CDKeySec = value;
                this.RaisePropertyChanged("CDKeySec", opValue, value, true);
            }

        }
        public string CDKeyThi
        {
            get { return this.m_CDKeyThi; }
            set
            {
                if (this.m_CDKeyThi == value)
                    return;

                string opValue = this.m_CDKeyThi;

                this.m_CDKeyThi = value;
                this.RaisePropertyChanged("CDKeyThi", opValue, value, true);
            }

        }
        public string CDKeyFor
        {
            get { return this.m_CDKeyFor; }
            set
            {
                if (this.m_CDKeyFor == value)
                    return;

                string opValue = this.m_CDKeyFor;

                this.m_CDKeyFor = value;
                this.RaisePropertyChanged("CDKeyFor", opValue, value, true);
            }

        }

        public GalaSoft.MvvmLight.Command.RelayCommand ActiveCommand
        {
            get;
            private set;
        }
        public GalaSoft.MvvmLight.Command.RelayCommand CancelCommand
        {
            get;
            private set;
        }

        public GalaSoft.MvvmLight.Command.RelayCommand ClosingCommand
        {
            get;
            private set;
        }

        public GalaSoft.MvvmLight.Command.RelayCommand ChangeEPCommand
        {
            get;
            private set;
        }

        private void BingCommand()
        {
            // Only activation has a can-execute check; changing organisation and cancelling are
            // always enabled.
            ActiveCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => { this.DoActive(); }
                , () => { return CanActive(); });


            ChangeEPCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => { this.CallChangeEP(); });

            CancelCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => { this.Cancel(); });

            ClosingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // Closing runs BeforeClosing and then removes the ServiceActiveViewModel
                // registration from the SimpleIoc container.
                BeforeClosing();
                GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<ServiceActiveViewModel>();
            });
        }

        private void Cancel()
        {
            // Only posts ACTIVEPLATFORM_CANCEL; the entered values are left as they are.
            GUtility.SendOpMessage("ACTIVEPLATFORM_CANCEL");
        }

        private void CallChangeEP()
        {
            // The organisation-list refresh is best effort. Its result and error text are not
            // read, and an exception is only logged, so the shutdown steps below run in every
            // case.
            try
            {
                string errDes = string.Empty;
                var paramDic = new Dictionary<string, string>()
                                        {
                                            {"Uid",GUtility.LoginUID}
                                        };
                DRAVEZACloudPassOPT.RefOrgList(paramDic, out errDes);
            }
            catch (Exception err)
            {
                GUtility.WriteSerLog(GUtility.DisText(266) + err.Message);//"更换当前企业失败："
            }

            // Services are stopped and the product exited before any window message is posted. The
            // activation window closes, the login window opens, and then the main window closes,
            // in that order.
            AppGUtility.StopAllServices();
            GUtility.Exitprod();
            GUtility.WriteServerMgLog("Server-Exp-ToTrial");

            GUtility.SendOpMessage("CLOSE_ACTIVEPLATFORM");
            GUtility.SendOpMessage("OPEN_RELOGIN");
            GUtility.SendOpMessage("CLOSE_MAIN");
        }


        /// <summary>
        /// 拼接激活码（不含连接符）
        /// </summary>
        /// <returns></returns>
        private string GetValidCDKeys()
        {

            // Joins the four parts with nothing between them, for CanActive. Example: "ABCD",
            // "EFGH", "JKLM" and "NPQR" give "ABCDEFGHJKLMNPQR", which is 16 characters.
            StringBuilder strCDKeyAll = new StringBuilder();

            strCDKeyAll.Append(this.CDKeyFir);
            strCDKeyAll.Append(this.CDKeySec);
            strCDKeyAll.Append(this.CDKeyThi);
            strCDKeyAll.Append(this.CDKeyFor);

            return strCDKeyAll.ToString();


        }

        private string GetCDKeys()
        {
            // Joins the parts with hyphens, giving "ABCD-EFGH-JKLM-NPQR" for the example above;
            // this form is sent to the cloud and saved as CDKey. Three hyphens are always added,
            // even when a part is empty.
            var strCDKeyAll = new StringBuilder();
            strCDKeyAll.Append(this.CDKeyFir + "-");
            strCDKeyAll.Append(this.CDKeySec + "-");
            strCDKeyAll.Append(this.CDKeyThi + "-");
            strCDKeyAll.Append(this.CDKeyFor);

            return strCDKeyAll.ToString();

        }

        private void DoActive()
        {
            // The warning for an uncertified or failed certification only informs the user;
            // activation goes ahead either way.
            if (this.m_OrgStatus == "0" || this.m_OrgStatus == "3")
            {
                GUtility.ShowOKMessage("当前企业未认证，开通服务后一个月内未认证将影响您的正常使用，请及时进行企业认证！");
            }

            // PRODUCT_ACTIVE_BEGIN is posted on the calling thread before the background work
            // starts. The matching PRODUCT_ACTIVE_FINISH comes from ActvingBackMethod.
            GUtility.SendOpMessage("PRODUCT_ACTIVE_BEGIN");
            //修改方法改为异步处理

            CallAsyncActving();
        }


        private void CallAsyncActving()
        {
            // BeginInvoke runs Actving on a thread-pool thread and returns at once. The delegate
            // itself is passed as the state object, so the callback can call EndInvoke on it.
            AsyncDealCommonVoid pt = new AsyncDealCommonVoid(Actving);
            pt.BeginInvoke(ActvingBackMethod, pt);
        }

        private void ActvingBackMethod(IAsyncResult ar)
        {
            // Runs on the worker thread after Actving returns or throws. FINISH is posted first,
            // so it goes out whether or not activation failed. EndInvoke then rethrows any
            // exception from Actving, which is logged and shown with message 424.
            GUtility.SendOpMessage("PRODUCT_ACTIVE_FINISH");
            try
            {
                ((AsyncDealCommonVoid)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                GUtility.WriteSerLog(GUtility.DisText(424) + ex.Message);//"激活失败："
                GUtility.ShowErrorMessage(GUtility.DisText(424), ex.Message);//"激活失败。"
            }
        }

        /// <summary>
        /// 激活方法
        /// </summary>
        private void Actving()
        {
            ActiveCommon();
        }
        /// <summary>
        /// 官网版方法
        /// </summary>
        private void ActiveCommon()
        {
            string errDes = string.Empty;
            string errCode = string.Empty;

            // This starting value is always overwritten by the token call's out argument before it
            // is read.
            string isoLanguage = GUtility.DisText(424);

            // The token call returns (log detail, tip) into errCode and isoLanguage; the later
            // activation call returns (tip, log detail) into isoLanguage and errDes, which the
            // failure branch shows as message and detail.
            string cdkeys = GetCDKeys();

           
            //根据UID获取KISCLOUDTOKEN
            string token = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out errCode, out isoLanguage);

            // An empty token means the token call failed; the errCode it returned is shown and
            // logged with message 424.
            if (string.IsNullOrEmpty(token))
            {
                GUtility.ShowErrorMessage(GUtility.DisText(424), errCode);//"激活失败。"
                GUtility.WriteSerLog(GUtility.DisText(424) + errCode); //"激活失败："
                return;
            }

            // A token of "-1" is treated as not logged in: message 244 is shown and nothing is
            // logged.
            if (token == "-1")
            {
                GUtility.ShowOKMessage(GUtility.DisText(244));//"请先登录。"
                return;
            }
            //Set request parameter data.
            var paraMeter = EncryptGUtility.GetKISCloudUrlParam(EncryptGUtility.GetValidSoftCode(false), cdkeys, this.ProductSN, token);


            // Registers the license with the parameters built above from the soft code, the
            // hyphenated code, the registration number and the token.
            bool isSucced = DRAVEZACloudPassOPT.RegProInstanceLicense(paraMeter, out isoLanguage, out errDes);
            if (isSucced)
            {
                // The hyphenated code and registration number are written to the local dictionary
                // table only on success, under the CDKey and PROSNO keys. On failure this method
                // leaves those entries untouched.
                PubDBDAL.SetDictionaryToDB("CDKey", cdkeys);
                PubDBDAL.SetDictionaryToDB("PROSNO", this.ProductSN);
                GUtility.ShowSuccessMessage(GUtility.DisText(425));//"激活成功。"
                GUtility.WriteSerLog(GUtility.DisText(425));//"激活成功。"
                GUtility.SendOpMessage("CLOSE_ACTIVEPLATFORM");
            }
            else
            {
                GUtility.WriteSerLog(GUtility.DisText(424) + errDes);//"激活失败："
                GUtility.ShowErrorMessage(isoLanguage, errDes);
            }
        }
        /// <summary>
        /// Builds a customer registration dictionary from GUtility and EncryptGUtility values, with
        /// fixed placeholders for the address and gender fields. Random is seeded with a constant,
        /// so every call yields the same ClientNO.
        /// </summary>
        private Dictionary<string, string> GetRegUrlParam(string cdkeys)
        {
            Random ran = new Random(1000000);

            string customerPhone = string.Empty;
            string customerTel = string.Empty;
            string customerMob = string.Empty;
            string customerEmail = string.Empty;

            // The mobile pattern has no anchors, so it matches if any part of the login name fits.
            // When it matches, Mobile, Phone and Tel all get the whole login name; otherwise all
            // three are empty.
            if (!string.IsNullOrEmpty(GUtility.LoginName) && Regex.IsMatch(GUtility.LoginName, @"1[3|5|7|8|][0-9]{9}"))
            {
                customerMob = customerTel = customerPhone = GUtility.LoginName;
            }
            else
            {
                customerMob = customerTel = customerPhone = "";
            }

            // The email pattern is anchored, so the whole login name must have the form of an
            // address; otherwise Email gets a fixed fallback value.
            if (!string.IsNullOrEmpty(GUtility.LoginName) && Regex.IsMatch(GUtility.LoginName, @"^[a-zA-Z0-9_-]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$"))
            {
                customerEmail = GUtility.LoginName;
            }
            else
            {
                customerEmail = "service@vendor.example";
            }
            //Set request parameter data.
            var paraMeter = new Dictionary<string, string>(){
                { "ProductID", GUtility.KISProductID } ,
                { "CDKey", cdkeys },
                {"ProductRegNo", this.ProductSN }, //注册码
                {"LicName",EncryptGUtility.BizProductInfo.VersionNo},
                {"AdditionalInfo",EncryptGUtility.BizProductInfo.SoftCode},//商业软件
                {"ProductVer",EncryptGUtility.BizProductInfo.VersionNo},//版本号
                {"LicenseVersion",EncryptGUtility.BizProductInfo.LicenseID},//产品授权版本
                {"ClientNO", ran.Next(9999999).ToString()},
                {"CustName", GUtility.OrgName},
                {"Country", "*"},
                {"Province", "*"},
                {"City", "*"},
                {"County", "*"},
                {"CustAddress", "abc"},
                {"CustCalling", GUtility.OrgID},
                {"ContactMan", GUtility.LoginRealName},
                {"Gender", "abc"},
                {"Mobile", customerMob },
                {"Phone", customerPhone },
                {"Tel",customerTel },
                {"Email", customerEmail },};

            return paraMeter;
        }


        private bool CanActive()
        {
            // Each failed check shows its message whenever the command state is evaluated. The
            // checks run in order and stop at the first failure: connection, empty registration
            // number, empty code, code format, then registration number format.
            if (!GUtility.IsConnectInternet())
            {
                GUtility.ShowOKMessage(GUtility.DisText(491));//"网络未连接。"
                return false;
            }

            if (string.IsNullOrEmpty(this.ProductSN))
            {
                GUtility.ShowOKMessage(GUtility.DisText(426));//"产品注册码不能为空。"
                return false;
            }

            var cdKeys = GetValidCDKeys();
            if (string.IsNullOrEmpty(cdKeys))
            {
                GUtility.ShowOKMessage(GUtility.DisText(427));//"激活码不能为空。"
                return false;
            }

            // The joined code must be exactly 16 ASCII letters or digits. The check applies to the
            // joined string, not to each of the four parts.
            if (cdKeys.Length != 16 || !Regex.IsMatch(cdKeys, "^[A-Za-z0-9]+$"))
            {
                GUtility.ShowOKMessage(GUtility.DisText(428));//"激活码格式不正确。"
                return false;
            }

            // The registration number must be exactly 10 ASCII letters or digits. Example:
            // "AB12CD34EF" passes, while a 9-character value or one containing a hyphen shows
            // message 429.
            if (this.ProductSN.Length != 10 || !Regex.IsMatch(this.ProductSN, "^[A-Za-z0-9]+$"))
            {
                GUtility.ShowOKMessage(GUtility.DisText(429));//"产品注册码格式不正确。"
                return false;
            }
            return true;

        }


    }




}
