/*
 * Loads and saves the AppFilesCfg settings as XML through WebAPICommon, turning every exception
 * into an error message plus a null or false result instead of letting it escape.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.MobWeb.APIManager.Utility
{
    /// <summary>
    /// 应用服务上传文件配置
    /// </summary>
    public class AppFilesConfigDAL
    {
        /// <summary>
        /// 加载并反序列化（读取文件包里的）的AppFilesConfig配置
        /// </summary>
        /// <param name="filePath">文件夹路径</param>
        /// <param name="fileName">默认AppFilesConfig.xml</param>
        /// <param name="errMsg">错误消息</param>
        /// <returns></returns>
        public static AppFilesCfg LoadAppFilesCfg(string filePath, string fileName, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Appends a trailing backslash so folder and file name join correctly; an empty
                // path throws here and is reported through errMsg.
                if (filePath[filePath.Length - 1] != '\\')
                {
                    filePath = filePath + "\\";
                }
                // A missing file returns null with a message naming AppFilesConfig.xml, whatever
                // fileName was passed.
                if (!WebAPICommon.IsFileExist(filePath + fileName))
                {
                    errMsg = "上传的包缺少配置文件：AppFilesConfig.xml";
                    return null;
                }
                return (AppFilesCfg)WebAPICommon.LoadCfgFromXml(typeof(AppFilesCfg), filePath + "\\", fileName);
            }
            catch (Exception ex)
            {
                errMsg = "加载AppFilesCfg配置文件异常：" + ex.Message;
                return null;
            }
        }
        /// <summary>
        /// 新建或升级应用时，序列化保存一份当前的配置(该文件主要是打包程序时读取文件配置使用)
        /// </summary>
        /// <param name="appFilesCfg">应用配置文件</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="errMsg">错误消息</param>
        /// <returns></returns>
        public static bool SaveAppFilesCfg(AppFilesCfg appFilesCfg, string filePath, string fileName, out string errMsg)
        {
            errMsg = "";
            try
            {
                // Creates the target folder first, so saving into a new application folder does
                // not fail on a missing directory.
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                WebAPICommon.SaveCfgToXml(appFilesCfg, filePath, fileName);
            }
            catch (Exception ex)
            {
                errMsg = "保存AppFilesCfg配置文件异常：" + ex.Message;
                // On failure the exception text goes to errMsg and the caller gets false instead
                // of an exception.
                return false;
            }
            return true;
        }
    }
}
