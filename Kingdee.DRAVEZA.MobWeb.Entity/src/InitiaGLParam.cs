/*
 * Bundles the settings an application receives at start-up into one [Serializable] object so it
 * can be copied into another application domain. Copying is by value, so the receiving domain gets
 * its own instance.
 */
using System;
using System.Collections.Generic;

namespace Kingdee.DRAVEZA.MobWeb.Entity
{
    /// <summary>
    /// 应用初始化全局参数(跨应用程序域传递)
    /// </summary>
    [Serializable]
    public class InitiaGLParam
    {
        public string AppCode { get; set; }          //应用编码
        public string AppName { get; set; }          //应用名称
        public string AppPath { get; set; }          //应用目录
        public string SysPath { get; set; }          //系统目录
        public string ProductID { get; set; }        //产品标识
        public string PID { get; set; }
        public string SerEID { get; set; }           //服务企业号
        public string SerEName { get; set; }         //服务企业名称
        public string NetID { get; set; }
        public string SerPort { get; set; }          //服务端口
        public bool IsDebug { get; set; }            //调试模式
        public string PlatAuth { get; set; }         //平台授权状态
        public string SerAuth { get; set; }          //服务授权
        public string SerSoftCode { get; set; }
        public string SerVersion { get; set; }
        public string PlatVersion { get; set; }
        public string SerProSNO { get; set; }        //产品序列号
        public string KCloudKey { get; set; }
        public string OrgID { get; set; }
        public string AppServerIP { get; set; }
        /// <summary>
        /// The dictionary is copied along with the rest, so changes made on the receiving side do
        /// not flow back.
        /// </summary>
        public Dictionary<string, string> DicInfo { get; set; }
        /// <summary>
        /// To cross a domain boundary, this object must be serializable or a MarshalByRefObject.
        /// Only a MarshalByRefObject lets calls reach the original domain.
        /// </summary>
        public object CallBackObj { get; set; }      //回调对象
    }

    /// <summary>
    /// 获取系统服务信息委托
    /// </summary>
    public delegate Dictionary<string, string> GetSysSerInfoHanlder();
}
