/*
 * Builds an account's app list by calling the cloud list endpoints and filling one DataTable
 * shaped by CreateDT. GetAppList calls getTryApp for bought apps (state 2), then for apps on trial
 * (state 3), then moreApp for apps that can still be tried. Each later call runs only if the
 * earlier ones succeeded, and a failure clears the rows. getTryApp also stores each app's purchase
 * records in the static Hashtable, keyed by appId, using GetAppBuyedInfor. ToAutoApplyApp reuses
 * moreApp and TryApp to request a trial for each app listed as available.
 */
using System;
using System.Data;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Newtonsoft.Json.Linq;
using System.Web;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Collections;

namespace Kingdee.DRAVEZA.MobAppSer.MCloud
{
    /// <summary>
    /// 企业号授权对象
    /// </summary>
    public enum EnumAppAuthDtField
    {
        /// <summary>
        /// 应用程序ID
        /// </summary>
        appId,
        /// <summary>
        /// 应用程序名称
        /// </summary>
        appName,
        /// <summary>
        /// 产品许可数
        /// </summary>
        licenceQuantity,
        /// <summary>
        /// 已使用许可数
        /// </summary>
        usedQuantity,
        /// <summary>
        /// 生效时间
        /// </summary>
        effectiveDate,
        /// <summary>
        /// 到期时间
        /// </summary>
        expiredDate,
        /// <summary>
        /// 状态描述
        /// </summary>
        AppStateDesc,
        /// <summary>
        /// 状态：正式授权/已购买
        /// </summary>
       AppState,
       /// <summary>
       /// 购买信息列表
       /// </summary>
       LicenceList
    }
    /// <summary>
    /// 应用状态
    /// </summary>
    public enum EnumAppState
    {
        /// <summary>
        /// 可申请试用
        /// </summary>
        ToTry = 0,
        /// <summary>
        /// 已购买
        /// </summary>
        Buyed = 2,
        /// <summary>
        /// 正在试用
        /// </summary>
        OnTry = 3
    }
   public class MCloudAppOPT
    {
        /// <summary>
        /// Texts written to the AppStateDesc column: bought rows, trial rows and rows for apps that
        /// can still be tried, in that order.
        /// </summary>
        private const string C_APPSTATE_AUTHAPP = "正式购买";
        private const string C_APPSTATE_TRIVALAPP = "正在试用";
        private const string C_APPSTATE_TOTRYAPP = "申请试用";
        /// <summary>
        /// In each template {0} takes GFunction.CloudServerAddr, and the remaining placeholders
        /// take URL-encoded query values.
        /// </summary>
        private const string URL_MCLOUD_TRYAPP = "http://{0}/api/tryApp?mID={1}&appId={2}";
        private const string URL_MCLOUD_GETTRYAPP = "http://{0}/api/custAppList?mID={1}&type={2}";
        private const string URL_MCLOUD_APPLST = "http://{0}/api/moreApp?mID={1}";

        /// <summary>
        /// 购买信息列表
        /// </summary>
        private static Hashtable m_HsAppBuyedInforDt = new Hashtable();
        /// <summary>
        /// 购买信息列表
        /// </summary>
        public static Hashtable HsAppBuyedInforDt
        {
            // The table is static, so it is shared by every caller in the process. getTryApp adds
            // or overwrites one entry per appId it reads, and the setter replaces the whole table.
            get { return m_HsAppBuyedInforDt; }
            set { m_HsAppBuyedInforDt = value; }
        }


        /// <summary>
        /// 产生接收数据的DataTable结构
        /// </summary>
        /// <returns></returns>
        public static DataTable CreateDT()
        {
            // Column names are the EnumAppAuthDtField member names, so getTryApp and moreApp
            // address cells through the same enum's ToString. The column order follows the enum
            // order.
            DataTable dt = new DataTable();
            dt.Columns.Add(EnumAppAuthDtField.appId.ToString(), Type.GetType("System.String"));
            dt.Columns.Add(EnumAppAuthDtField.appName.ToString(), Type.GetType("System.String"));
            dt.Columns.Add(EnumAppAuthDtField.licenceQuantity.ToString(), Type.GetType("System.Int32"));
            dt.Columns.Add(EnumAppAuthDtField.usedQuantity.ToString(), Type.GetType("System.Int32"));
            dt.Columns.Add(EnumAppAuthDtField.effectiveDate.ToString(), Type.GetType("System.String"));
            dt.Columns.Add(EnumAppAuthDtField.expiredDate.ToString(), Type.GetType("System.String"));
            dt.Columns.Add(EnumAppAuthDtField.AppStateDesc.ToString(), Type.GetType("System.String"));
            dt.Columns.Add(EnumAppAuthDtField.AppState.ToString(), Type.GetType("System.Int32"));
            dt.Columns.Add(EnumAppAuthDtField.LicenceList.ToString(), Type.GetType("System.String"));
            return dt;
        }

        /// <summary>
        /// 创建购买信息
        /// </summary>
        /// <returns></returns>
        private static DataTable CreateBuyedInforDT()
        {
            // GetAppBuyedInfor fills these columns by position (0 to 3), so their order has to
            // match the order of its writes.
            DataTable dt = new DataTable();
            dt.Columns.Add("startDate", Type.GetType("System.String"));
            dt.Columns.Add("expireDate", Type.GetType("System.String"));
            dt.Columns.Add("buyedNum", Type.GetType("System.String"));
            dt.Columns.Add("buyedDate", Type.GetType("System.String"));
            return dt;
        }
        /// <summary>
        /// 申请试用或者正式授权应用得接口
        /// </summary>
        /// <param name="mID"></param>
        /// <param name="appId"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool TryApp(string mID, string appId, out string err)
        {
            err = "";
            // mID and appId are URL-encoded, so spaces, ampersands and similar characters cannot
            // break the query string.
            string url = string.Format(URL_MCLOUD_TRYAPP,GFunction.CloudServerAddr, HttpUtility.UrlEncode(mID), HttpUtility.UrlEncode(appId));
            string testStr = GFunction.GetWebString(url, 30);
            // An empty response becomes false with CloudUtl's fixed message, and parse exceptions
            // are caught there, so this method reports failures through err.
            bool bSuccess = CloudUtl.GetCloudResult(testStr, out  err);
            return bSuccess;

        }

        /// <summary>
        /// 获取购买及试用应用程序的列表
        /// </summary>
        /// <returns></returns>
        public static bool GetAppList(string mID, out DataTable appdt, out string err)
        {
            bool bSuccess = false;
            err = "";
            //必须先创建好表结构，才能组织数据
            appdt = CreateDT();
            // With &&, a failed stage skips the later ones, so err keeps the message of the stage
            // that failed rather than being reset by a later call.
            bSuccess = getTryApp(ref appdt, mID, 2, out err);
            bSuccess = bSuccess && getTryApp(ref appdt, mID, 3, out err);
            bSuccess = bSuccess && moreApp(ref appdt, mID, out err);
            if (!bSuccess)
            {
                // Only the rows are cleared, so a caller gets the empty column layout together
                // with false, never a partial list.
                appdt.Rows.Clear();
            }
            return bSuccess;
        }

        /// <summary>
        /// 获取购买及试用应用程序的列表
        /// </summary>
        /// <returns></returns>
        public static bool GetAppList2(string mID, out DataTable appdt, out string err)
        {
            // Same as GetAppList, but without moreApp, so the result holds only bought and trial
            // rows.
            bool bSuccess = false;
            err = "";
            //必须先创建好表结构，才能组织数据
            appdt = CreateDT();
            bSuccess = getTryApp(ref appdt, mID, 2, out err);
            bSuccess = bSuccess && getTryApp(ref appdt, mID, 3, out err);
            if (!bSuccess)
            {
                appdt.Rows.Clear();
            }
            return bSuccess;
        }
        /// <summary>
        /// 按正式授权和正在试用获取列表
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="mID"></param>
        /// <param name="appState"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool getTryApp(ref DataTable dt, string mID, int appState, out string err)
        {
            bool bSuccess = false;
            err = "";
            // appState goes into the type query value as text, for example 2 becomes "2".
            string url = string.Format(URL_MCLOUD_GETTRYAPP,GFunction.CloudServerAddr, HttpUtility.UrlEncode(mID), HttpUtility.UrlEncode(appState.ToString()));
            string testStr = GFunction.GetWebString(url, 30);
            // No try/catch here, so a response that fails to parse throws to the caller instead of
            // returning false.
            MCloudResult result = new MCloudResult(testStr);
            bSuccess = result.Success();
            if (bSuccess)
            {

                JArray json = result.GetDataArray();
                foreach (JObject item in json)
                {
                    DataRow dRow = dt.NewRow();
                    //appId
                    string appId = GFunction.RNull(item[EnumAppAuthDtField.appId.ToString()], "");
                    dRow[EnumAppAuthDtField.appId.ToString()] = GFunction.RNull(item[EnumAppAuthDtField.appId.ToString()], "");
                    //appName
                    dRow[EnumAppAuthDtField.appName.ToString()] = GFunction.RNull(item[EnumAppAuthDtField.appName.ToString()], "");

                    //licenceQuantity
                    dRow[EnumAppAuthDtField.licenceQuantity.ToString()] = int.Parse(GFunction.RNull(item[EnumAppAuthDtField.licenceQuantity.ToString()], "0"));

                    //usedQuantity
                    dRow[EnumAppAuthDtField.usedQuantity.ToString()] = int.Parse(GFunction.RNull(item[EnumAppAuthDtField.usedQuantity.ToString()], "0"));

                    // The state comes from the argument, not from the response, so every row from
                    // one call carries the state that was requested.
                    dRow[EnumAppAuthDtField.AppState.ToString()] = appState;
                    // The raw record list is kept as text, while the parsed purchase table goes to
                    // the Hashtable.
                    dRow[EnumAppAuthDtField.LicenceList.ToString()] = GFunction.RNull(item["record"], "");
                    DateTime maxBuyedDate = Convert.ToDateTime("1900-01-01");
                    // The Hashtable indexer returns null for a key it lacks, so new appIds are
                    // added and known ones are overwritten with the latest records.
                    if (m_HsAppBuyedInforDt[appId] == null)
                    {

                        m_HsAppBuyedInforDt.Add(appId, GetAppBuyedInfor((JArray)item["record"], out maxBuyedDate));
                    }
                    else
                    {
                        m_HsAppBuyedInforDt[appId] = GetAppBuyedInfor((JArray)item["record"], out maxBuyedDate);
                    }

                    //effectiveDate
                    dRow[EnumAppAuthDtField.effectiveDate.ToString()] = GFunction.RNull(item[EnumAppAuthDtField.effectiveDate.ToString()], "");
                    dRow[EnumAppAuthDtField.expiredDate.ToString()] = GFunction.RNull(item[EnumAppAuthDtField.expiredDate.ToString()], "");
                    //AppState
                    if (appState == (int)EnumAppState.Buyed)
                    {
                        // The description is picked from the requested state: 2 gives the bought
                        // text, and any other value (3 in the list methods) gives the trial text.
                        dRow[EnumAppAuthDtField.AppStateDesc.ToString()] = C_APPSTATE_AUTHAPP;
                    }
                    else
                    {
                        dRow[EnumAppAuthDtField.AppStateDesc.ToString()] = C_APPSTATE_TRIVALAPP;
                    }
                    dt.Rows.Add(dRow);
                }
            }
            else
            {
                // The failure text here has no error-code prefix, unlike moreApp.
                err = result.GetError();
            }
            return bSuccess;
        }
        /// <summary>
        /// 获得可申请应用
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="mID"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool moreApp(ref DataTable dt, string mID, out string err)
        {
            bool bSuccess = false;
            err = "";
            string url = string.Format(URL_MCLOUD_APPLST, GFunction.CloudServerAddr, HttpUtility.UrlEncode(mID));
            string testStr = GFunction.GetWebString(url, 30);
            MCloudResult result = new MCloudResult(testStr);
            bSuccess = result.Success();
            if (bSuccess)
            {
                JArray json = result.GetDataArray();
                foreach (JObject item in json)
                {
                    // Rows from this endpoint fill only appId, appName and the state columns; the
                    // quantity and date columns stay DBNull.
                    DataRow dRow = dt.NewRow();
                    //appId
                    dRow[EnumAppAuthDtField.appId.ToString()] = GFunction.RNull(item[EnumAppAuthDtField.appId.ToString()], "");
                    //appName
                    dRow[EnumAppAuthDtField.appName.ToString()] = GFunction.RNull(item[EnumAppAuthDtField.appName.ToString()], "");
                    //AppState
                    dRow[EnumAppAuthDtField.AppState.ToString()] = 0;
                    dRow[EnumAppAuthDtField.AppStateDesc.ToString()] = C_APPSTATE_TOTRYAPP;
                    dt.Rows.Add(dRow);
                }
            }
            else
            {
                // The error is the code followed directly by the text, for example code "5" and
                // error "bad" give "5bad".
                err = result.GetErrorCode() + result.GetError();
            }
            return bSuccess;
        }

        /// <summary>
        /// 获取购买的说明信息
        /// </summary>
        /// <param name="jDatalist"></param>
        /// <returns></returns>
        public static DataTable GetAppBuyedInfor(JArray jDatalist, out DateTime lastExpiredDate)
        {
            // Skips records whose createUser equals a fixed marker string. That string is also the
            // RNull fallback, so records with no createUser are skipped too. lastExpiredDate
            // starts at a fixed early date and rises to the latest non-empty expiredDate among the
            // kept records, whatever their order; a value that cannot be parsed as a date makes
            // Convert.ToDateTime throw.
            DataTable oDt = CreateBuyedInforDT();
            Object r_expireDate = null;
            lastExpiredDate = Convert.ToDateTime("1900-01-01");
            foreach (JObject item in jDatalist)
            {
                string createUser = GFunction.RNull(item["createUser"], "客户自助");
                if (createUser != "客户自助")
                {
                    DataRow dRow = oDt.NewRow();
                    dRow[0] = GFunction.RNull(item["effectiveDate"], "");
                    // The chained assignment stores the same expiry text in the expireDate column
                    // and in r_expireDate for the comparison below.
                    r_expireDate = dRow[1] = GFunction.RNull(item["expiredDate"], "");
                    dRow[2] = GFunction.RNull(item["licenceQuantity"], "");
                    dRow[3] = GFunction.RNull(item["createDate"], "");
                    oDt.Rows.Add(dRow);
                    // An empty expiry is skipped so that Convert.ToDateTime never receives an
                    // empty string.
                    if (r_expireDate != null && r_expireDate.ToString().Length > 0)
                    {
                        if (lastExpiredDate.CompareTo(Convert.ToDateTime(r_expireDate)) < 0)
                        {
                            lastExpiredDate = Convert.ToDateTime(r_expireDate);
                        }

                    }
                }
            }
            return oDt;
        }

        /// <summary>
        /// 自动申请试用APP
        /// </summary>
        /// <param name="mID"></param>
        public static void ToAutoApplyApp(string mID)
        {
            string err = "";
            // Uses its own table, so the rows moreApp adds here hold only apps that can still be
            // tried.
            DataTable appdt = CreateDT();
            try
            {
                if (moreApp(ref appdt, mID, out err))
                {
                    if (appdt != null && appdt.Rows != null)
                    {
                        for (int i = 0; i < appdt.Rows.Count; i++)
                        {
                            // The column is named appId; DataTable column lookup falls back to a
                            // case-insensitive match, so "appID" still finds it.
                            string appId = GFunction.RNull(appdt.Rows[i]["appID"], "");
                            // A failed request is logged and the loop goes on to the next app;
                            // only an exception stops the remaining requests.
                            if (!TryApp(mID, appId, out err))
                            {
                                FileOperatorDAL.WriteManageLog("ToAutoApplyApp出现错误:" + err + System.DateTime.Now.ToString());
                            }
                        }
                    }
                }
                else
                {
                    FileOperatorDAL.WriteManageLog("ToAutoApplyApp出现错误:" + err + System.DateTime.Now.ToString());
                }
            }
            catch (System.Exception err1)
            {
                FileOperatorDAL.WriteManageLog("ToAutoApplyApp出现异常:" + err1.Message + System.DateTime.Now.ToString());
            }


        }
    }
}
