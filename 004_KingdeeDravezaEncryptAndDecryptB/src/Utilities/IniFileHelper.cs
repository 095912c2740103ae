using System.Text;
using System.Runtime.InteropServices;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// APK配置文件处理帮助类
    /// </summary>
    public class IniFileHelper
    {
        //写入INI
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        //读取INI
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #region INI枚举
        /// <summary>
        /// KIS版本
        /// </summary>
        public enum KisVersion
        {
            /// <summary>
            /// 旗舰版
            /// </summary>
            UE,
            /// <summary>
            /// 标准版
            /// </summary>
            Profession
        }
        /// <summary>
        /// INI文件类型
        /// </summary>
        public enum IniFile
        {
            /// <summary>
            /// 数据密钥
            /// </summary>
            DataKey
        }
        #endregion
    }


}
