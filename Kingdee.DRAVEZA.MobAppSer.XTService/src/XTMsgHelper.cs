/*
 * Builds a push message for one publisher account and posts it as a form to the configured server.
 * The short overload loads server settings from a binary config file and hands its account,
 * password and address to the full overload. That overload wraps the body and openids in a
 * message, serializes it, encodes the credentials and posts. Success needs both a delivered post
 * and a reply whose result reads true. On failure err holds a message, except when the post itself
 * fails, where it stays empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Newtonsoft.Json;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobAppSer.XTService
{
    public class XTMsgHelper
    {
        /// <summary>
        /// 发送云之家消息（消息体和收件人openid）
        /// </summary>
        public static bool SendXTMsg(XTMsgBody msgBody, List<string> recvOpenIDs, string pubacc, out string err)
        {
            // Yields null when the file cannot be read as a ServiceConfig; that case is reported
            // as not being logged into an enterprise account.
            ServiceConfig cfgSvr = GFunction.LoadCfgFromBianryFile("Server.cfg") as ServiceConfig;
            if (cfgSvr == null)
            {
                err = "未登录企业号，不能发送消息";
                FileOperatorDAL.WriteManageLog(string.Format("发送云之家消息错误：{0} {1}", err, DateTime.Now));
                return false;
            }
            return SendXTMsg(msgBody, recvOpenIDs, cfgSvr.CloudCfg.CloudUserName, cfgSvr.CloudCfg.CloudPwd, cfgSvr.CloudServerAddr, pubacc, out err);
        }
        /// <summary>
        /// 发送云之家消息（传入云帐号和云密码）
        /// </summary>
        public static bool SendXTMsg(XTMsgBody msgBody, List<string> recvOpenIDs, string eid, string eidPwd, string serURL, string pubacc, out string err)
        {
            err = "";
            try
            {
                // A null eid or password throws here and lands in the outer catch, which returns
                // false with the exception message.
                if (eid.Length == 0 || eidPwd.Length == 0)
                {
                    err = "未登录企业号，不能发送消息";
                    FileOperatorDAL.WriteManageLog(string.Format("发送云之家消息错误：{0} {1}", err, DateTime.Now));
                    return false;
                }
                XTTo xTTo = new XTTo();
                xTTo.no = eid;
                xTTo.user = recvOpenIDs;
                XTMsg xtMsg = new XTMsg();
                xtMsg.pub = pubacc;
                xtMsg.list = new List<XTMsgBody>();
                xtMsg.list.Add(msgBody);
                xtMsg.to = new List<XTTo>();
                xtMsg.to.Add(xTTo);
                string _User = "", _Pwd = "";
                // The u and p fields get only the values produced by this call, not eidPwd itself,
                // though eid still appears in the JSON as the group number.
                GFunction.EncryptUserAndPwd(eid, eidPwd, out _User, out _Pwd);
                string strJsonMsgBody = JsonConvert.SerializeObject(xtMsg);
                // The JSON is URL-encoded as UTF-8 so it stays one form field; an & inside a title
                // would otherwise split the form.
                string strPostData = string.Format(XTConst.XT_SENDMSG_PARA
                    , HttpUtility.UrlEncode(strJsonMsgBody, System.Text.Encoding.UTF8), HttpUtility.UrlEncode(_User), HttpUtility.UrlEncode(_Pwd));

                string strResult = "";
                bool bRet = GFunction.PostData(string.Format(XTConst.XT_SENDMSG_URL, serURL), strPostData, System.Text.Encoding.UTF8, out strResult);
                if (bRet)
                {
                    XTMsgResult xtMsgResult = null;
                    try
                    {
                        // A reply that is not valid JSON for XTMsgResult is swallowed, leaving
                        // null so the else branch logs it.
                        xtMsgResult = JsonConvert.DeserializeObject(strResult, typeof(XTMsgResult)) as XTMsgResult;
                    }
                    catch { }
                    if (xtMsgResult != null)
                    {
                        // Case is ignored, so True or TRUE count as success; a reply without
                        // result throws here and is caught below.
                        bRet = xtMsgResult.result.ToLower() == "true";
                        if (!bRet)
                        {
                            err = xtMsgResult.errormsg;
                        }
                    }
                    else
                    {
                        bRet = false;
                        err = strResult;
                        FileOperatorDAL.WriteManageLog("消息发送返回结果异常:" + strResult);
                    }
                }
                else
                {
                    // Post failed: bRet stays false and err stays empty, while the address, JSON
                    // body and any reply are logged.
                    FileOperatorDAL.WriteManageLog(string.Format(@"地址：{0}
云之家消息发送内容：{1}
结果：{2}
", string.Format(XTConst.XT_SENDMSG_URL, serURL), strJsonMsgBody, strResult));
                }
                return bRet;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                FileOperatorDAL.WriteManageLog("消息发送返回结果异常:" + ex.StackTrace + "\r\n" + ex.Message);
                return false;
            }
        }
    }
}
