/*
 * Handles licence management in the main view model: product list selection, device binding lists,
 * purchase and trial actions, licence import, shield binding, list refreshes, timed licence checks
 * that can stop every cloud auto-backup entry, app logo cleanup and queued app add/update threads.
 * Most actions end in RefreshEncryptInfoList, which runs RefreshEncryptInfoListCommon on a
 * background delegate and whose callback shows a message chosen by an opType string. The shared
 * fields m_SeletedEncryptID and m_SeletedSubLicSNO are set by list selection or cleared by
 * sub-product actions, and they decide which rows RefreshLicEqBindInforList loads.
 * m_triggerChanged mutes selection handling while a refresh runs, and m_importing blocks a second
 * licence import until the import callback clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


using Microsoft.Win32;

using Newtonsoft.Json;

using GalaSoft.MvvmLight.Command;

using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.PubEntity;
using Kingdee.DRAVEZA.MobWeb.Utility;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;
using Kingdee.DRAVEZA.MobAppSer.KCloud;
using Kingdee.DRAVEZA.MobAppSer.SSHService;

namespace Kingdee.DRAVEZA.MobAppSer
{
    public partial class MainViewModel : ParentViewModel
    {
        #region 授权绑定设备
        /// <summary>
        /// Deletes one device binding by its BindID. On success it reloads the binding list for the
        /// current selection, then starts a forced list refresh with opType "2". That refresh
        /// passes triggerChanged false, so selection changes are ignored until its callback shows
        /// the DisText(369) message and sets m_triggerChanged back to true. On failure the DAL
        /// error text is shown and nothing is refreshed.
        /// </summary>
        private void ToMainEqDelete(EncryptBindUserEqInfo arg)
        {
            string errMsg = string.Empty;
            if (PubDBDAL.DeleteBindInforByID(arg.BindID, out errMsg))
            {
                RefreshLicEqBindInforList();
                RefreshEncryptInfoList(false, true, "2");
            }
            else
            {
                MainHelper.ShowMainErrorMessage(GUtility.DisText(346), errMsg);
            }
        }
        #endregion

        #region 产品列表操作
        void RegularSelectionChanged(SelectionChangedEventArgs e)
        {
            // m_triggerChanged is false while a refresh started with triggerChanged false is
            // running, so selection events raised by the list being replaced do nothing.
            if (!m_triggerChanged)
            {
                return;
            }
            var selected = ((ListView)e.Source).SelectedItem as EncryptRegularInfo;
            if (selected == null)
            {
                return;
            }
            // The selected encrypt ID is cleared first, so item types 1, 7 and 8 leave it empty.
            m_SeletedEncryptID = "";
            // Types 1, 7 and 8 switch the view to the login list. Every other type loads device
            // bindings, including the trial rows typed 3, 4, 5 and 11 by GetEncryptTrailInfoList.
            // The header row typed 8 goes to the login list.
            if (selected.ERItemType != "1" && selected.ERItemType != "7" && selected.ERItemType != "8")
            {
                m_SeletedEncryptID = selected.ID;
                // An empty MaxSiteCount keeps the previous m_SeletedMaxCount instead of resetting
                // it.
                if (!String.IsNullOrEmpty(selected.MaxSiteCount))
                {
                    m_SeletedMaxCount = Int32.Parse(selected.MaxSiteCount);
                }
                // The sub licence serial is stored before RefreshLicEqBindInforList because it
                // decides which query that method runs.
                m_SeletedSubLicSNO = selected.SubLicSNO;
                RefreshLicEqBindInforList();
                GUtility.SendOpMessage<string>("", "SHOW_LSTLICEQBINDINFOR");
            }
            else
            {
                GUtility.SendOpMessage<string>("", "SHOW_LSTENCRYPTLOGININFOR");
            }
        }
        #endregion

        #region 授权管理
        /// <summary>
        /// Rebuilds LicEqBindInforList from the DAL for the current selection. A non-empty
        /// m_SeletedSubLicSNO queries by licence serial; otherwise the query uses
        /// m_SeletedEncryptID. Both queries are scoped to GUtility.PID. A null or empty table still
        /// replaces the list, with an empty collection.
        /// </summary>
        private void RefreshLicEqBindInforList()
        {
            DataTable dtLicInfo = null;
            if (String.IsNullOrEmpty(m_SeletedSubLicSNO))
            {
                dtLicInfo = PubDBDAL.GetEncryptUserBindInfoByEncrypID(m_SeletedEncryptID, GUtility.PID);
            }
            else
            {
                dtLicInfo = PubDBDAL.GetEncryptUserBindInfoByLicSNO(m_SeletedSubLicSNO, GUtility.PID);
            }

            // A new collection is built and assigned whole at the end rather than cleared and
            // refilled in place.
            ObservableCollection<EncryptBindUserEqInfo> eqCollection = new ObservableCollection<EncryptBindUserEqInfo>();
            if (dtLicInfo != null && dtLicInfo.Rows.Count > 0)
            {
                EncryptBindUserEqInfo tmpEncr = null;
                for (int i = 0; i < dtLicInfo.Rows.Count; i++)
                {
                    string yzjUserDis = dtLicInfo.Rows[i]["FYZJUserDis"].ToString();
                    tmpEncr = new EncryptBindUserEqInfo();
                    tmpEncr.SubLicSNO = dtLicInfo.Rows[i]["FSubLicSNO"].ToString();
                    // Joins the user with its display name in brackets. For example, FYZJUser "u1"
                    // with an empty FYZJUserDis gives "u1(未知用户)".
                    tmpEncr.YZJUser = dtLicInfo.Rows[i]["FYZJUser"].ToString() + "(" + (String.IsNullOrEmpty(yzjUserDis) ? "未知用户" : yzjUserDis) + ")";
                    tmpEncr.EncryptID = dtLicInfo.Rows[i]["FEncryptID"].ToString();
                    tmpEncr.EqForbidden = dtLicInfo.Rows[i]["FForbidden"].ToString();
                    // The workstation label is SourceName_Equipment when FLocalIP is empty, and
                    // SourceName_IP_Equipment otherwise.
                    if (String.IsNullOrEmpty(dtLicInfo.Rows[i]["FLocalIP"].ToString()))
                    {
                        tmpEncr.WorkStationName = GUtility.GetSourceName(dtLicInfo.Rows[i]["FSource"].ToString())
                                                + "_" + dtLicInfo.Rows[i]["FEquipmentName"].ToString();
                    }
                    else
                    {
                        tmpEncr.WorkStationName = GUtility.GetSourceName(dtLicInfo.Rows[i]["FSource"].ToString())
                                                + "_" + dtLicInfo.Rows[i]["FLocalIP"].ToString() + "_" + dtLicInfo.Rows[i]["FEquipmentName"].ToString();
                    }
                    tmpEncr.EncryptType = dtLicInfo.Rows[i]["FEncryptType"].ToString();
                    // BindID holds the row's FID and is the key ToMainEqDelete passes to
                    // DeleteBindInforByID.
                    tmpEncr.BindID = dtLicInfo.Rows[i]["FID"].ToString();
                    tmpEncr.LicName = dtLicInfo.Rows[i]["FLicName"].ToString();
                    tmpEncr.LastOpDate = dtLicInfo.Rows[i]["FLastOpDate"].ToString();
                    eqCollection.Add(tmpEncr);
                }
            }
            LicEqBindInforList = eqCollection;
        }
        #endregion
        #region 主产品
        /// <summary>
        /// The three main-product actions differ only in the order type and product type codes
        /// passed on: new purchase ("2","2"), renew ("4","1") and add station or user ("3","2").
        /// </summary>
        private void MainNewBuy()
        {
            DealBuyCommon("2", "2");
        }
        private void MainRenewServiceOrRent()
        {
            DealBuyCommon("4", "1");
        }
        private void MainAddStationOrUser()
        {
            DealBuyCommon("3", "2");
        }
        #endregion
        #region 副产品
        private void SubRenew(EncryptRegularInfo erInfo)
        {
            // Clears the list selection and both selected IDs before anything else, so a later
            // binding refresh does not reuse the old selection. This happens even when the serial
            // check below stops the action.
            GUtility.SendOpMessage<string>("", "CLEAR_SELECTED");
            m_SeletedEncryptID = "";
            m_SeletedSubLicSNO = "";
            // A sub product whose SubLicSNO equals this fixed value gets only the DisText(542)
            // message and no order.
            if (erInfo.SubLicSNO == "0000000000")
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(542));
                return;
            }
            // Renews a sub product with codes ("4","3"), passing its ID, serial and the slave
            // product list data built for that ID.
            DealBuyCommon("4", "3", erInfo.ID, erInfo.SubLicSNO, EncryptGUtility.GetSlaveProdListData(erInfo.ID));
        }
        private void SubAdd(EncryptRegularInfo erInfo)
        {
            GUtility.SendOpMessage<string>("", "CLEAR_SELECTED");
            m_SeletedEncryptID = "";
            m_SeletedSubLicSNO = "";
            if (erInfo.SubLicSNO == "0000000000")
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(542));
                return;
            }
            // Adds to a sub product with codes ("3","3") and the same sub-product arguments as
            // renewal.
            DealBuyCommon("3", "3", erInfo.ID, erInfo.SubLicSNO, EncryptGUtility.GetSlaveProdListData(erInfo.ID));
        }
        private void SubBuyEncrypt(EncryptRegularInfo erInfo)
        {
            string errMsg = string.Empty;
            // A sub product can be bought only once IsMainProBought succeeds; otherwise its
            // message is shown and no order is placed.
            if (!EncryptGUtility.IsMainProBought(out errMsg))
            {
                MainHelper.ShowMainOKMessage(errMsg);
                return;
            }
            DealBuyCommon("2", "3", erInfo.ID);
        }
        #endregion

        #region 购买 续费 增加
        /// <summary>
        /// Places a buy, renew or add order through EncryptGUtility.DealBuyProduct and reports the
        /// outcome. Result 1 shows the returned message. Result 0 opens the order number through
        /// GUtility.OpenURL, or shows DisText(347) when no order number came back. Result -1 shows
        /// the returned message with the error detail. Any other result shows nothing. An exception
        /// shows DisText(348) with its message.
        /// </summary>
        private void DealBuyCommon(string orderyType, string proType, string slaveProdID = "", string slaveProdSN = "", string slaveProdListData = "")
        {
            try
            {
                // The lease method code is "2" when LeaseContract is 0 and "1" for any other
                // value.
                string leaseMethod = (EncryptGUtility.LeaseContract == 0 ? "2" : "1");
                var result = 0;
                string orderNo = "";
                string returnMessage = "";
                string errMsg = "";
                result = EncryptGUtility.DealBuyProduct(leaseMethod, orderyType, proType, slaveProdID, slaveProdSN, slaveProdListData, out orderNo, out returnMessage, out errMsg);
                if (result == 1)
                {
                    MainHelper.ShowMainOKMessage(returnMessage);
                }
                else if (result == 0)
                {
                    if (!string.IsNullOrEmpty(orderNo))
                    {
                        //根据订单编号打开我的订单信息
                        GUtility.OpenURL(orderNo);
                    }
                    else
                    {
                        MainHelper.ShowMainErrorMessage(GUtility.DisText(347));
                    }
                }
                else if (result == -1)
                {
                    MainHelper.ShowMainErrorMessage(returnMessage, errMsg);
                }
            }
            catch (Exception error)
            {
                MainHelper.ShowMainErrorMessage(GUtility.DisText(348), error.Message);
            }
        }
        #endregion

        #region 副产品-试用
        //云端产品过掉根据主产品授权控制的判断
        private bool CloudAutoSpecialControl(string encryptid, out string errMsg)
        {
            // Blocks trials of the one encrypt ID tested here in two cases and lets every other ID
            // pass. The first check rejects it while the main product is still in experience or
            // trial mode.
            errMsg = string.Empty;
            //云端备份试用描述-不管主产品的服务年限
            if (encryptid == "2c9223af78119e110178131241f71d34"
                && (EncryptGUtility.SerAuth == ServAuthType.eExperience || EncryptGUtility.SerAuth == ServAuthType.eTrial))
            {
                errMsg = "主产品未购买激活，当前产品不支持试用！";
                return false;
            }
            //云端备份试用描述-主产品激活并且服务过期后不支持试用
            if (encryptid == "2c9223af78119e110178131241f71d34"
                && (EncryptGUtility.BizProductInfo.ServerDate - GUtility.CurrDateTime).Days < 0)
            {
                errMsg = "主产品已过服务期，当前产品不支持试用！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies for a sub-product trial in a fixed order: local precondition check, cloud
        /// commit, local database update, then list refresh with the given opType. A cloud failure
        /// stops before anything local changes. The boolean result is ignored by SubTryout.
        /// </summary>
        private bool SubTryoutCommon(string encryptid, string opType)
        {
            string errMsg = string.Empty;
            //备份试用--设置的前提
            if (!CloudAutoSpecialControl(encryptid, out errMsg))
            {
                MainHelper.ShowMainErrorMessage(errMsg);
                return false;
            }

            string getMsg = string.Empty;
            Dictionary<string, string> paramDic = new Dictionary<string, string> { 
                {"Tid",GUtility.OrgID},
                {"Pid", GUtility.PID},
                { "ProductID", GUtility.KISProductID},
                { "ProdID", encryptid},
                {"ProductSN",EncryptGUtility.BizProductInfo.SerialNo}
            };
            // A null return means the cloud request failed. getMsg carries the user-facing text
            // and errMsg carries the detail.
            Dictionary<string, string> retDic = DRAVEZACloudPassOPT.CommitSubLicTrial(paramDic, out errMsg, out getMsg);
            if (retDic == null)
            {
                //云端未成功不能继续
                MainHelper.ShowMainErrorMessage(getMsg, errMsg);
                return false;
            }
            //云端申请成功更新本地
            Dictionary<string, string> updateDic = new Dictionary<string, string> {
                { "licstartdate",retDic["starttime"]},
                { "licenddate",retDic["endtime"]},
                { "maxusecount",retDic["maxcount"]},
                {"pid", GUtility.PID},
                {"encryptid", encryptid},
                {"trialstatus", "1"},
            };
            if (PubDBDAL.UpdateSubLicTrialData(updateDic, out getMsg))
            {
                // Refreshes without re-enabling selection handling at the start. The forced reload
                // and the opType message then run as RefreshEncryptInfoList describes.
                RefreshEncryptInfoList(false, true, opType);
                return true;
            }
            else
            {
                MainHelper.ShowMainErrorMessage(GUtility.DisText(350), getMsg);
            }
            return false;
        }

        //副产品试用
        private void SubTryout(EncryptRegularInfo erInfo)
        {
            // opType "1" makes the refresh callback show the DisText(368) message.
            SubTryoutCommon(erInfo.ID, "1");
        }
        #endregion

        #region 导入授权
        /// <summary>
        /// Licence import is enabled only while EncryptGUtility reports an offline shield.
        /// </summary>
        private bool CanImport()
        {
            return EncryptGUtility.IsOffLineShield;
        }

        /// <summary>
        /// 检测硬件加密锁连接状态 [离线加密锁]
        /// </summary>
        /// <returns></returns>
        private bool CheckCurrentShield()
        {
            // Reads the connected shield's ID and type. An empty ID means no shield was found, and
            // the DisText(15) error is shown. On success both values are stored on
            // EncryptGUtility, where licence import and shield binding read them later.
            string shieldid = string.Empty;
            string sheildType = string.Empty;
            GUtility.BizExtend.CheckKeyShield(out shieldid, out sheildType);
            if (string.IsNullOrEmpty(shieldid))
            {
                MainHelper.ShowMainErrorMessage(GUtility.DisText(15));
                return false;
            }
            EncryptGUtility.ShieldID = shieldid;
            EncryptGUtility.ShieldType = sheildType;
            return true;
        }

        /// <summary>
        /// 加载授权
        /// </summary>
        private void ImportLicenseFile()
        {
            // m_importing is set only after the shield check passes, so a failed check leaves
            // import available. ImportBackMethod clears the flag whether or not the import
            // succeeded.
            if (m_importing)
            {
                return;
            }
            if (!CheckCurrentShield())
            {
                return;
            }
            m_importing = true;
            CallImportLicense();
        }

        private void CallImportLicense()
        {
            // Runs ImportLicense on a thread-pool thread through the delegate's BeginInvoke. The
            // delegate itself is the async state.
            AsyncDealCommonBool dealRefresh = ImportLicense;
            dealRefresh.BeginInvoke(ImportBackMethod, dealRefresh);
        }

        /// <summary>
        /// Runs on the background thread once ImportLicense ends, whatever its result. It hides the
        /// loading overlay, refreshes the lists with selection handling on and no message, and
        /// releases the import guard.
        /// </summary>
        private void ImportBackMethod(IAsyncResult ar)
        {
            GUtility.SendOpMessage("UPDATE_TITLEVERSION");
            GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
            RefreshEncryptInfoList(true, false);
            m_importing = false;
        }
        private bool ImportLicense()
        {
            // errMsg starts with DisText(204), but ImportLicense overwrites it through its out
            // parameter before it is shown.
            string errMsg = GUtility.DisText(204);
            try
            {
                OpenFileDialog openFileDialog1 = null;
                // The file dialog must be created and shown on the UI thread, so it is marshalled
                // through the dispatcher. The dialog instance is captured in openFileDialog1 so
                // its FileName can be read after Invoke returns.
                bool? result = Application.Current.Dispatcher.Invoke(new Func<bool?>(() =>
                {
                    openFileDialog1 = new OpenFileDialog();
                    openFileDialog1.Title = GUtility.DisText(205);
                    openFileDialog1.DefaultExt = ".dat";
                    openFileDialog1.Filter = "dat file|*.dat";
                    return openFileDialog1.ShowDialog(Application.Current.MainWindow);
                }));

                if (result == true && !string.IsNullOrEmpty(openFileDialog1.FileName))
                {
                    // The loading overlay is shown only once a file has been chosen.
                    // ImportBackMethod hides it in every case.
                    GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");
                    //导入授权，优先使用当前的加密锁（这里不用看结果，因为是界面上的）
                    GUtility.BizExtend.SoftCode = EncryptGUtility.ShieldID;
                    if (GUtility.BizExtend.ImportLicense(openFileDialog1.FileName, out errMsg))
                    {
                        DoAfterImportLicense();
                        return true;
                    }
                    else
                    {
                        // On a failed import it reloads the server licence without a prompt and
                        // deletes the local licence before reporting the error.
                        EncryptGUtility.LoadSerLicenseUnTip();
                        EncryptGUtility.DeleteLocalLicense("ImportLicense");
                        MainHelper.ShowMainErrorMessage(GUtility.DisText(351), errMsg);
                    }
                }
            }
            catch (Exception error)
            {
                // Exceptions are only written to the service log. The method then returns false
                // and the user sees no message.
                GUtility.WriteSerLog(GUtility.DisText(352) + error.Message);
            }
            return false;
        }

        /// <summary>
        /// Writes one log entry: the current time, then the create date, last create date, expire
        /// date and last expire date. That order differs from the parameter order. Each DisText
        /// label is formatted with "\r\n" as its {0} argument.
        /// </summary>
        private void WriteImportDateLog(DateTime createDate, DateTime expireDate, DateTime lastCreateDate, DateTime lastExpireDate)
        {
            GUtility.WriteSerLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                                    + string.Format(GUtility.DisText(353), "\r\n")
                                    + createDate.ToString("yyyy-MM-dd HH:mm:ss")
                                    + string.Format(GUtility.DisText(354), "\r\n")
                                    + lastCreateDate.ToString("yyyy-MM-dd HH:mm:ss")
                                    + string.Format(GUtility.DisText(355), "\r\n")
                                    + expireDate.ToString("yyyy-MM-dd HH:mm:ss")
                                    + string.Format(GUtility.DisText(356), "\r\n")
                                    + lastExpireDate.ToString("yyyy-MM-dd HH:mm:ss")
                                    + string.Format(GUtility.DisText(357), "\r\n")
                );
        }

        private void DoAfterImportLicense()
        {
            string errmsg = string.Empty;
            // Product info is reloaded first so that ExpireDate and CreateDate below come from the
            // licence just imported.
            EncryptGUtility.ReLoadProductInfo(false, out errmsg);

            var min_ExpireDate = EncryptGUtility.BizProductInfo.ExpireDate;
            var create_Date = EncryptGUtility.BizProductInfo.CreateDate;
            // The previous create and trial-expiry dates are read back from the shield only for
            // the log entry.
            var lastCreate_Date = EncryptGUtility.GetDateTimeDictionaryFromShield("LicCreateDate", true);
            var lastExpire_Date = EncryptGUtility.GetDateTimeDictionaryFromShield("TryExpireDate", true);

            //写入导入授权时间日志
            WriteImportDateLog(create_Date, min_ExpireDate, lastCreate_Date, lastExpire_Date);

            //不考虑副授权只考虑主授权,主授权时间过了全部关闭
            if (DateTime.Now > min_ExpireDate || DateTime.Now < create_Date)
            {
                EncryptGUtility.DeleteLocalLicense("DoAfterImportLicense");
                EncryptGUtility.LoadSerLicenseWithTip("");
                MainHelper.ShowMainOKMessage(GUtility.DisText(358));
                return;
            }
            // Only a genuine licence binds the shield. Any other in-window licence is kept and the
            // DisText(362) message is shown.
            if (EncryptGUtility.IsValidGenuine())
            {
                EncryptGUtility.BindShieldId = EncryptGUtility.ShieldID;
                m_mainHelper.SaveOfflineInfor(true);
                // The imported licence file text is written to the shield. A failed write is only
                // logged, and the success message and relogin still follow.
                var tmpLic = FileOperatorDAL.ReadTxtFile(EncryptGUtility.BizProductInfo.LicenseFilePath);
                string strMsg = string.Empty;
                if (!GUtility.BizExtend.WriteShieldLicValue(EncryptGUtility.ShieldType, tmpLic, out strMsg))
                {
                    GUtility.WriteSerLog(GUtility.DisText(360) + strMsg);
                }
                MainHelper.ShowMainSuccessMessage(GUtility.DisText(361));
                OpenReLogin();
                return;
            }
            MainHelper.ShowMainOKMessage(GUtility.DisText(362));
        }
        #endregion

        #region 绑定加密狗
        /// <summary>
        /// Binding needs three checks in this order: no shield already bound, an internet
        /// connection, and a genuine or Whb licence. Each failing check shows its own message and
        /// stops there.
        /// </summary>
        private bool CanBindShield()
        {
            if (!string.IsNullOrEmpty(EncryptGUtility.BindShieldId))
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(363));
                return false;
            }
            if (!GUtility.IsConnectInternet())
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(491));
                return false;
            }
            // 只有正式授权才能绑定
            if (EncryptGUtility.SerAuth != ServAuthType.eGenuine
                && EncryptGUtility.SerAuth != ServAuthType.eWhb)
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(364));
                return false;
            }
            return true;
        }

        private void BindShield()
        {
            // Steps run in order: user confirmation, shield detection, shield initialisation,
            // cloud token, then the cloud bind call. Any failed step ends the method without
            // changing local state.
            if (MainHelper.ShowMainQuestionMessage(GUtility.DisText(365), false) != MessageBoxResult.Yes)
            {
                return;
            }
            if (!CheckCurrentShield())
            {
                return;
            }
            string strMsg = string.Empty;
            if (!GUtility.BizExtend.InitiaKeyShield(EncryptGUtility.ShieldType, out strMsg))
            {
                MainHelper.ShowMainErrorMessage(strMsg);
                return;
            }
            string sErrorMsg = string.Empty;
            // retMsg starts with DisText(366) and is overwritten by GetDRAVEZACloudToken's out
            // parameter.
            string retMsg = GUtility.DisText(366);
            var token = DRAVEZACloudPassOPT.GetDRAVEZACloudToken(GUtility.GetUserTokenParamDic(), out sErrorMsg, out retMsg);
            if (string.IsNullOrEmpty(token))
            {
                MainHelper.ShowMainErrorMessage(retMsg, sErrorMsg);
                GUtility.WriteSerLog(GUtility.DisText(366) + sErrorMsg);
                return;
            }
            //Http模式Token值规定是-1
            if (token == "-1")
            {
                MainHelper.ShowMainOKMessage(GUtility.DisText(244));
                return;
            }
            Dictionary<string, string> dicParams = new Dictionary<string, string> { { "Uid", GUtility.LoginUID },
                                                                                     { "Token", token },
                                                                                     { "Tid", GUtility.OrgID },
                                                                                     { "Pid", GUtility.PID },
                                                                                     { "BindShieldID", EncryptGUtility.ShieldID },
                                                                                     { "ProductSN", EncryptGUtility.BizProductInfo.SerialNo },
                                                                                     { "ProductID", GUtility.KISProductID } };
            // The bind request carries the user, token, tenant, PID, detected shield ID, product
            // serial and product ID.
            if (DRAVEZACloudPassOPT.ProInstanceBindShield(dicParams, out retMsg, out sErrorMsg))
            {
                GUtility.WriteSerLog(GUtility.DisText(367));
                MainHelper.ShowMainSuccessMessage(GUtility.DisText(367));
                // After a successful bind, all services are stopped before the relogin and close
                // messages are sent, so the main window does not stay open with services running.
                AppGUtility.StopAllServices();
                //从主界面跳回登录重写
                GUtility.SendOpMessage("OPEN_RELOGIN");
                GUtility.SendOpMessage("CLOSE_MAIN");
            }
            else
            {
                GUtility.WriteSerLog(GUtility.DisText(366) + sErrorMsg);
                MainHelper.ShowMainErrorMessage(retMsg, sErrorMsg);
            }
        }
        #endregion

        #region 试用生成授权
        private bool CanImportTemp()
        {
            // A temporary licence can be generated only on the encryptMan tab while the licence is
            // in trial mode.
            return (m_curTabItemName == "encryptMan" && EncryptGUtility.SerAuth == ServAuthType.eTrial);
        }
        private void ImportTempLicenseFile()
        {
            // Shows the temporary licence view, starts the inner service, then queues a default
            // refresh. The refresh runs in the background, so it may finish after this method
            // returns.
            GUtility.SendOpMessage("SHOW_IMPORTTEMPLIC");
            CallStartInnerService();
            RefreshEncryptInfoList();
        }
        #endregion

        #region 刷新授权信息列表
        private void LoadEncryptInfoList()
        {
            RefreshEncryptInfoList();
        }

        private void F5RefreshEncryptInfoList()
        {
            // The F5 refresh does nothing unless the encryptMan tab is active.
            if (m_curTabItemName != "encryptMan")
            {
                return;
            }
            RefreshEncryptInfoList();
        }
        private void BtnRefreshEncryptInfoList()
        {
            // The button refresh keeps selection handling on but does not force a reload of the
            // module site list.
            RefreshEncryptInfoList(true, false);
        }
        private void CallRefreshEncrypt(bool triggerChanged, bool forceRefresh, string opType)
        {
            // RefreshEncryptInfoListCommon runs on a thread-pool thread. opType travels as the
            // async state so the callback can pick the message to show.
            AsyncRefreshEncrypt DealRefresh = RefreshEncryptInfoListCommon;
            DealRefresh.BeginInvoke(triggerChanged, forceRefresh, RefreshEncryptInfoListBackMethod, opType);
        }
        private void RefreshEncryptInfoListBackMethod(IAsyncResult ar)
        {
            // Runs after the refresh finishes. It always hides the loading overlay.
            GUtility.SendOpMessage<bool>(false, "SHOW_MAINLOADING");
            ///提示信息
            if (ar.AsyncState != null)
            {
                string showMsg = string.Empty;
                // opType "1" to "4" each map to a DisText message from 368 to 371. "0" and any
                // other value show nothing and leave m_triggerChanged as the refresh set it.
                switch (ar.AsyncState.ToString())
                {
                    case "1":
                        showMsg = GUtility.DisText(368);
                        break;
                    case "2":
                        showMsg = GUtility.DisText(369);
                        break;
                    case "3":
                        showMsg = GUtility.DisText(370);
                        break;
                    case "4":
                        showMsg = GUtility.DisText(371);
                        break;
                }
                if (!String.IsNullOrEmpty(showMsg))
                {
                    GUtility.SendOpMessage<string>(showMsg, "CallBackToShowMainSucMessage");
                    // Re-enables selection handling after a refresh that started with
                    // triggerChanged false, such as the ones after deleting a binding or starting
                    // a trial.
                    m_triggerChanged = true;
                }
            }

        }
        /// <summary>
        /// Entry point for every list refresh. By default selection handling stays on, the site
        /// list is not forced and no message is shown.
        /// </summary>
        private void RefreshEncryptInfoList(bool triggerChanged = true, bool forceRefresh = false, string opType = "0")
        {
            CallRefreshEncrypt(triggerChanged, forceRefresh, opType);
        }

        //刷新授权信息列表
        private void RefreshEncryptInfoListCommon(bool triggerChanged, bool forceRefresh)
        {
            // Set before any list is replaced, so a false value mutes RegularSelectionChanged for
            // the whole refresh.
            m_triggerChanged = triggerChanged;
            GUtility.SendOpMessage<bool>(true, "SHOW_MAINLOADING");
            // An empty product serial means no regular licence. Experience mode gets a one-row
            // placeholder and shows the trial panel; any other state loads local sub-licence
            // trials into the regular list. A non-empty serial loads the module site list, forced
            // when forceRefresh is true.
            if (String.IsNullOrEmpty(EncryptGUtility.BizProductInfo.SerialNo))
            {
                if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
                {
                    GetEncryptExperienceInfoList();
                    ShowmRegular = Visibility.Hidden;
                    ShowTrial = Visibility.Visible;
                }
                else
                {
                    GetEncryptTrailInfoList();
                    ShowmRegular = Visibility.Visible;
                    ShowTrial = Visibility.Hidden;
                }
            }
            else
            {
                GetEncryptRegularInfoList(forceRefresh);
                ShowmRegular = Visibility.Visible;
                ShowTrial = Visibility.Hidden;
            }
            // The logged-in user list is reloaded on every path, after the product list.
            GetEncryptLoginInfoList();
        }


        #endregion

        #region 加密登录列表操作
        private void EncryptForceCancel(EncryptLogonInfo logonInfo)
        {
            // errMsg is reused in three ways: first for the confirmation text, then cleared, then
            // filled by Logout or by an exception. Only a non-empty value after the call is shown
            // as an error.
            string errMsg = string.Empty;
            try
            {
                errMsg = string.Format(GUtility.DisText(372), logonInfo.AcctUserName, logonInfo.ModuleName);
                if (MainHelper.ShowMainQuestionMessage(errMsg, false) != MessageBoxResult.Yes)
                {
                    return;
                }
                errMsg = "";
                // The logout is keyed by the row's workstation, IP and module ID. The list is
                // refreshed only when it succeeds.
                if (GUtility.BizExtend.Logout(logonInfo.WorkStation, logonInfo.IP, logonInfo.ModuleID, out errMsg))
                {
                    RefreshEncryptInfoList();
                }
            }
            catch (Exception error)
            {
                // Exception text is kept in errMsg so that it reaches the same error display as a
                // failed logout.
                errMsg = error.Message + "\r\n" + error.Source;
            }
            if (errMsg != "")
            {
                MainHelper.ShowMainErrorMessage(GUtility.DisText(373), errMsg);
            }
        }
        #endregion

        #region 获取加密列表
        private void GetEncryptRegularInfoList(bool forceRefresh)
        {
            try
            {
                string errMsg = string.Empty;
                // forceRefresh is passed to GetModuleSiteList. The returned JSON is turned
                // straight into the list items.
                string jsonSite = GUtility.BizExtend.GetModuleSiteList(out errMsg, forceRefresh);
                var outSiteList = JsonConvert.DeserializeObject<ObservableCollection<EncryptRegularInfo>>(jsonSite);
                // A null deserialization result becomes an empty list. An exception is only logged
                // and leaves the previous list in place.
                EncryptRegularInfoList = outSiteList == null ? new ObservableCollection<EncryptRegularInfo>() : outSiteList;
            }
            catch (Exception error)
            {
                GUtility.WriteSerLog(GUtility.DisText(374) + error.Message + "\r\n" + error.Source);
            }
        }
        private void GetEncryptExperienceInfoList()
        {
            try
            {
                // Experience mode has no shield data, so the list is a single placeholder row
                // showing the DisText(137) status and empty error fields.
                ObservableCollection<EncryptTrialInfo> eqCollection = new ObservableCollection<EncryptTrialInfo>();
                EncryptTrialInfo tmpEncr = new EncryptTrialInfo();
                tmpEncr.DogStatus = GUtility.DisText(137);
                tmpEncr.DogErrorNo = "";
                tmpEncr.DogErrorInfor = "";
                eqCollection.Add(tmpEncr);
                EncryptTrialInfoList = eqCollection;
            }
            catch (Exception error)
            {
                GUtility.WriteSerLog(GUtility.DisText(375) + error.Message + "\r\n" + error.Source);
            }
        }
        private void GetEncryptTrailInfoList()
        {
            try
            {
                string errMsg = string.Empty;
                DataTable dtSubLicTrial = PubDBDAL.GetSubLicTrialData(GUtility.PID, out errMsg);
                // A null trial table returns early and keeps the previous list.
                if (dtSubLicTrial == null)
                {
                    return;
                }
                // Used-site counts are looked up by encrypt ID. IDs missing from the dictionary
                // leave UsedSiteCount unset.
                Dictionary<string, string> dicSubSiteUsed = PubDBDAL.GetSubLicSiteTrialUsingCount(GUtility.PID);
                ObservableCollection<EncryptRegularInfo> eqCollection = new ObservableCollection<EncryptRegularInfo>();
                // The first row is a synthetic main-product header with ID "123", type "8" and
                // SortID 1. Type 8 makes RegularSelectionChanged show the login list instead of
                // device bindings.
                EncryptRegularInfo addERI = new EncryptRegularInfo();
                addERI.ID = "123";
                addERI.ERItemType = "8";
                addERI.GroupName = EncryptGUtility.GetGroupName();
                addERI.ModuleName = EncryptGUtility.GetGroupName();
                addERI.MaxSiteCount = "";
                addERI.UsedSiteCount = "";
                addERI.SortID = 1;
                eqCollection.Add(addERI);
                EncryptRegularInfo tmpEncr = null;
                for (int i = 0; i < dtSubLicTrial.Rows.Count; i++)
                {
                    tmpEncr = new EncryptRegularInfo();
                    tmpEncr.ID = dtSubLicTrial.Rows[i]["FEncryptID"].ToString();
                    // Trial status 0, 1, 2 and 3 map to item types 3, 4, 5 and 11. Any other
                    // status leaves ERItemType as the constructor set it.
                    switch (dtSubLicTrial.Rows[i]["FTrialStatus"].ToString())
                    {
                        case "0":
                            tmpEncr.ERItemType = "3";
                            break;
                        case "1":
                            tmpEncr.ERItemType = "4";
                            break;
                        case "2":
                            tmpEncr.ERItemType = "5";
                            break;
                        //7是副产品正式版 8是主产品正式版 暂未用到11预留
                        case "3":
                            tmpEncr.ERItemType = "11";
                            break;
                    }
                    tmpEncr.GroupName = dtSubLicTrial.Rows[i]["FLicName"].ToString();
                    tmpEncr.ModuleName = dtSubLicTrial.Rows[i]["FLicName"].ToString();
                    // The maximum use count and the end date are stored Base64-encoded and decoded
                    // here for display.
                    tmpEncr.MaxSiteCount = GFunction.Base64Decrypt(dtSubLicTrial.Rows[i]["FMaxUseCount"].ToString());
                    tmpEncr.ServiceEndDate = GFunction.Base64Decrypt(dtSubLicTrial.Rows[i]["FLicEndDate"].ToString());
                    tmpEncr.SubLicSNO = "";
                    // The one encrypt ID compared here sorts at 14 and every other trial row at
                    // 15, both after the header's 1.
                    tmpEncr.SortID = tmpEncr.ID.ToLower() == "402848125bed1c9b015bf067a5b53a0c" ? 14 : 15;
                    if (dicSubSiteUsed.ContainsKey(tmpEncr.ID))
                    {
                        tmpEncr.UsedSiteCount = dicSubSiteUsed[tmpEncr.ID];
                    }
                    eqCollection.Add(tmpEncr);
                }
                EncryptRegularInfoList = eqCollection;
            }
            catch (Exception error)
            {
                GUtility.WriteSerLog(GUtility.DisText(377) + error.Message + "\r\n" + error.Source);
            }
        }
        private void GetEncryptLoginInfoList()
        {
            try
            {
                string errMsg = "";
                // Parses the logon user JSON into the list. A null result becomes an empty list,
                // and an exception is only logged.
                string jsonSite = GUtility.BizExtend.GetLogonUserList(out errMsg);
                var outSiteList = JsonConvert.DeserializeObject<ObservableCollection<EncryptLogonInfo>>(jsonSite);
                EncryptLoginInfoList = outSiteList == null ? new ObservableCollection<EncryptLogonInfo>() : outSiteList;
            }
            catch (Exception error)
            {
                GUtility.WriteSerLog(GUtility.DisText(378) + error.Message + "\r\n" + error.Source);
            }
        }
        #endregion

        #region 定时检测云端备份授权

        /// <summary>
        /// Checks the licences behind cloud auto-backup and stops every backup entry when one
        /// fails. Nothing is checked unless a valid auto cloud backup exists. The main licence is
        /// checked first; the sub licence is checked only when the main licence passes.
        /// </summary>
        private void DealCloudAutoAuth()
        {
            try
            {
                if (!AcctGUtility.ExistValidAutoCloudBak())
                {
                    return;
                }
                string errMsg = string.Empty;
                string strMsgSubject = string.Empty;
                bool stopStartup = false;
                if (!EncryptGUtility.CheckCloudAutoStatusMainLic(out errMsg))
                {
                    stopStartup = true;
                    strMsgSubject = "主产品授权无效";
                    GUtility.WriteSerLog(string.Format("停止所有云端备份：{0}", errMsg));
                }
                else if (!CheckCloudAutoSubLic(out strMsgSubject))
                {
                    stopStartup = true;
                    GUtility.WriteSerLog(string.Format("停止所有云端备份：{0}", strMsgSubject));
                }
                if (stopStartup)
                {
                    // A failed stop is only logged. On success an SMS-style notice is sent and a
                    // message asks the backup info to reload.
                    if (!GUtility.BizExtend.StopAllCloudAutoBackSet(out errMsg))
                    {
                        GUtility.WriteSerLog(string.Format("定时检测云端备份授权，停止所有云端备份启动项失败：{0}", errMsg));
                    }
                    else
                    {
                        AcctGUtility.CloudAutoBakSendSMSMsg("设置的账套", "云端自动备份已全部停止" + "-" + strMsgSubject + string.Format("，详情请查看系统管理文件日志-{0}。", "Log_APIManager.txt"));
                        GUtility.SendOpMessage<string>(null, "ToLoad_CloudAuto_BakInfo");
                    }
                }
            }
            catch (Exception e)
            {
                GUtility.WriteSerLog(string.Format("定时检测云端备份授权，控制启动项异常：{0}", e.Message));
            }
        }

        private void CheckCloudAutoAuthTimer_Tick(object sender, EventArgs e)
        {
            // Each timer tick runs the full check; DealCloudAutoAuth catches and logs its own
            // exceptions.
            DealCloudAutoAuth();
        }

        /// <summary>
        /// Returns whether the sub licence for the fixed encrypt ID is still valid, with a reason
        /// in errMsg for the false case. Genuine rows take priority, and trial rows are read only
        /// when no genuine row exists.
        /// </summary>
        private bool CheckCloudAutoSubLic(out string errMsg)
        {
            errMsg = string.Empty;
            DateTime dtMaxTriExpireDate = DateTime.MinValue;
            DataTable subLicGenuine = PubDBDAL.GetSpecialSubLicGenuineDataList(GUtility.PID, "2c9223af78119e110178131241f71d34");
            if (subLicGenuine != null && subLicGenuine.Rows.Count > 0)
            {
                string tmpTriExpireDate = string.Empty;
                // Takes the latest decoded end date across all genuine rows. Rows with an empty
                // end date are skipped. If every row is empty, the maximum stays DateTime.MinValue
                // and the check below fails.
                for (int i = 0; i < subLicGenuine.Rows.Count; i++)
                {
                    tmpTriExpireDate = subLicGenuine.Rows[i]["FLicEndDate"].ToString();
                    if (!string.IsNullOrEmpty(tmpTriExpireDate))
                    {
                        tmpTriExpireDate = GFunction.Base64Decrypt(tmpTriExpireDate);
                        if (DateTime.Parse(tmpTriExpireDate) > dtMaxTriExpireDate)
                        {
                            dtMaxTriExpireDate = DateTime.Parse(tmpTriExpireDate);
                        }
                    }
                }
                // errMsg is set before the comparison, so it is filled even when true is returned.
                // Callers use it only on false.
                errMsg = "副产品正式版已过期";
                TimeSpan ts = dtMaxTriExpireDate - GUtility.CurrDateTime;
                // Days truncates toward zero, so the licence counts as valid until a full day
                // after its end date.
                if (ts.Days >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            //A没有正式就找试用
            string strMsg = string.Empty;
            DataTable subLicTrial = PubDBDAL.GetSpecialSubLicTrialDataList(GUtility.PID, "2c9223af78119e110178131241f71d34");
            if (subLicTrial != null && subLicTrial.Rows.Count > 0)
            {
                // Stops at the first row with status 1 or 2. If none matches, strMsg keeps the
                // last row's status. For example, rows with statuses "0" then "3" end with "3" and
                // fall to the data-error case.
                for (int i = 0; i < subLicTrial.Rows.Count; i++)
                {
                    strMsg = subLicTrial.Rows[i]["FTrialStatus"].ToString();
                    if (strMsg == "1" || strMsg == "2")
                    {
                        string tmpLicEndDate = subLicTrial.Rows[i]["FLicEndDate"].ToString();
                        // A matched row with an empty end date leaves the date at
                        // DateTime.MinValue, which the expiry check below then fails.
                        if (string.IsNullOrEmpty(tmpLicEndDate))
                        {
                            break;
                        }
                        dtMaxTriExpireDate = DateTime.Parse(GFunction.Base64Decrypt(tmpLicEndDate));
                        break;
                    }
                }

                switch (strMsg)
                {
                    case "0":
                        errMsg = "副产品未试用";
                        return false;
                    case "1":
                    case "2":
                        //2已过期
                        errMsg = "副产品试用版已过期";
                        TimeSpan ts1 = dtMaxTriExpireDate - GUtility.CurrDateTime;
                        if (ts1.Days >= 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    default:
                        errMsg = "副产品数据异常";
                        return false;
                }
            }
            else
            {
                errMsg = "副产品数据异常";
                return false;
            }
        }
        #endregion

        #region 刷新图片定时器回调

        private void UpdateImageTimer_Tick(object sender, EventArgs e)
        {
            // Experience mode stops the logo timer without touching any file.
            if (EncryptGUtility.SerAuth == ServAuthType.eExperience)
            {
                m_AppUpdateImageTimer.Stop();
                return;
            }

            string destImageFilename = string.Empty;

            // Each app's logos are looked for in a subfolder of AppService named by its AppCode.
            string sDirectory = WebAPICommon.SYS_PATH + "\\AppService\\";
            foreach (AppInfo appInfo in AppInfoList)
            {
                destImageFilename = string.Empty;
                if (IsNeedNewImage(sDirectory, appInfo.AppCode, appInfo.AppImageFileName, out destImageFilename))
                {
                    appInfo.AppImageFileName = destImageFilename;
                }
            }

            // The timer is stopped after one full pass, so logo cleanup runs once per start.
            m_AppUpdateImageTimer.Stop();
        }

        /// <summary>
        /// Keeps only the newest logo*.png in the app's folder by creation time and deletes the
        /// rest. Example: files created at t1, t3 and t2, in that order. t1 is replaced by t3 and
        /// deleted, then t2 is older than t3 and deleted, so t3 remains. True is returned only when
        /// copying the newest file onto tagFileName throws; resultFileName then holds its full
        /// path, so the caller points the app at it.
        /// </summary>
        private bool IsNeedNewImage(string imageDir, string appCode, string tagFileName, out string resultFileName)
        {
            resultFileName = "";
            //当前目录是否存在应用编码的目录
            if (!System.IO.Directory.Exists(imageDir + appCode)) return false;

            //判断是否包含logo.png
            //如果有根据创建时间作对比只保存最新的一张logo
            string path = imageDir + appCode;

            //获取目录下所有文件
            string[] files = System.IO.Directory.GetFiles(path, "logo*.png", SearchOption.TopDirectoryOnly);
            if (files.Length == 0)
            {
                return false;
            }

            //把第一个赋值为当前图片
            System.IO.FileInfo fiCur = new System.IO.FileInfo(files[0]);

            if (files.Length > 1)
            {
                System.IO.FileInfo fiTemp = null;

                for (int i = 1; i < files.Length; i++)
                {
                    fiTemp = new System.IO.FileInfo(files[i]);

                    if (DateTime.Compare(fiCur.CreationTime, fiTemp.CreationTime) < 0)
                    {
                        DeleteImageFile(fiCur);

                        fiCur = fiTemp;
                    }
                    else
                    {
                        DeleteImageFile(fiTemp);
                    }
                }
            }

            //如果当前图片名为 logo.png
            if (fiCur.Name == "logo.png")
            {
                return false;
            }

            try
            {
                //复制
                fiCur.CopyTo(tagFileName, true);

                DeleteImageFile(fiCur);

                return false;
            }
            catch
            {
                resultFileName = fiCur.FullName;
                return true;
            }
        }

        private void DeleteImageFile(System.IO.FileInfo fiTemp)
        {
            try
            {
                // Delete failures are ignored so that a locked file does not stop the cleanup
                // loop.
                fiTemp.Delete();
            }
            catch
            { }
        }

        #endregion

        #region 添加和更新云服务器-系统设置

        /// <summary>
        /// 添加移动应用列表插队监听触发器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // While m_IsAddingApp is set, the tick does nothing and the queue waits for a later
            // tick.
            if (m_IsAddingApp) return;//线程正在运行时返回
            // An empty or null queue stops the timer, so the timer runs only while items are
            // waiting.
            if (m_AppAddList == null || m_AppAddList.Count == 0)//插队列表为空时停止触发器
            {
                m_AppAddTimer.Stop();
                return;
            }
            try
            {
                // Items are taken first in, first out, one per tick. Each item is removed before
                // its thread starts, so it is never started twice.
                AppInfo appInfo = m_AppAddList[0];
                m_AppAddList.RemoveAt(0);
                ParameterizedThreadStart start = new ParameterizedThreadStart(DoAddApp);
                Thread thread = new Thread(start);
                // Each app is added on its own new thread through DoAddApp, with the AppInfo as
                // the thread argument. Any exception here is swallowed.
                thread.Start(appInfo);
            }
            catch
            {
            }
        }
        /// <summary>
        /// 更新移动应用列表插队监听触发器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Works like the add tick: it skips while m_IsUpdatingApp is set and stops the timer
            // when the update queue is empty.
            if (m_IsUpdatingApp) return;//线程正在运行时返回
            if (m_AppUpdateList == null || m_AppUpdateList.Count == 0)//插队列表为空时停止触发器
            {
                m_AppUpdateTimer.Stop();
                return;
            }
            try
            {
                // Takes the oldest queued update and runs DoUpdateApp on a new thread with that
                // AppInfo.
                AppInfo appInfo = m_AppUpdateList[0];
                m_AppUpdateList.RemoveAt(0);
                ParameterizedThreadStart start = new ParameterizedThreadStart(DoUpdateApp);
                Thread thread = new Thread(start);
                thread.Start(appInfo);
            }
            catch
            {
            }
        }
        #endregion
    }
}
