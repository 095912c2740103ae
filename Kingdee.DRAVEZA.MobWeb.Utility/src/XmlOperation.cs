/*
 * Wraps an XML file that is loaded once and then queried by XPath and attribute name, and declares
 * the interop layout of WM_COPYDATA message data and a static connector-name setting.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace Kingdee.DRAVEZA.MobWeb.Utility
{
    /// <summary>
    /// XML文件读取
    /// </summary>
    public class XmlOperation
    {
        private XmlDocument m_xmlDoc;

        /// <summary>
        /// Load throws on a missing or malformed file, so any constructed instance holds a parsed
        /// document.
        /// </summary>
        public XmlOperation(string xmlPath)
        {
            m_xmlDoc = new XmlDocument();
            m_xmlDoc.Load(xmlPath);
        }

        public XmlNode GetXmlNode(string xPath)
        {
            return m_xmlDoc.SelectSingleNode(xPath);
        }

        /// <summary>
        /// Returns "" for a null node, a node without attributes or a missing attribute, so it can
        /// take GetXmlNode's result directly even when nothing matched.
        /// </summary>
        public string GetAttValXmlNode(XmlNode node, string attName)
        {
            if (node == null || node.Attributes == null || node.Attributes[attName] == null)
            {
                return "";
            }
            return node.Attributes[attName].Value;
        }
    }

    /// <summary>
    /// WM_COPYDATA 消息数据
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        /// <summary>
        /// LPStr marshals lpData as a null-terminated ANSI string pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }

    /// <summary>
    /// 常量
    /// </summary>
    public class ConstCls
    {
        /// <summary>
        /// 连接器程序名(登录时设为产品标识)
        /// </summary>
        public static string KCONNECTOR = "";
    }
}
