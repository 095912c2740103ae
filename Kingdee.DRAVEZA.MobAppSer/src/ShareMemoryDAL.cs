/*
 * Exchanges short text values with other processes through named shared-memory mappings in the
 * Global namespace, and launches the private-cloud server executable with numeric commands. Each
 * mapping name is built from SHAREMEMORY_KEY by joining a prefix constant, COMMONVALUE and an
 * optional suffix. Each method opens a fresh FileMapping with that name and a size, then performs
 * one read or one write. Reads decode the mapped bytes as UTF-8 and stop at the first NUL
 * character. Command methods find the executable through a registry path and pass the command
 * number as its argument; SetCloudMode writes its mode flag to shared memory before sending its
 * command.
 */
using System;
using System.Management;
using System.Linq;
using System.Text;


using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;

using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.BizLibrary;


namespace Kingdee.DRAVEZA.MobAppSer
{
    public class ShareMemoryDAL
    {
        /// <summary>
        /// The format gives Global\ followed by prefix, COMMONVALUE and suffix. The Global\
        /// namespace makes the mapping name visible across Windows sessions, not only the current
        /// one.
        /// </summary>
        private const string SHAREMEMORY_KEY = @"Global\{0}{1}{2}";

        private const string COMMONVALUE = "{91D51700-E7D5-4dd8-8C3F-A7A5C9E15EF2}";
        private const string SPECIALKEYLIC = "KISLicense";
        private const string SPECIALKEYUSR = "KISOnlineUsr";
        private const string SPECIALKEYADDR = "KISAddrInfo";
        private const string SPECIALKEYCLOUDID = "KISSrvId";
        private const string SPECIALKEYKISCLDMODE = "KISCldMode";
        /// <summary>
        /// Maps a product ID to its license mapping name by choosing a prefix and appending
        /// GUtility.ZHZMMEMORY_KEY. Any other product ID yields an empty string, which is then
        /// passed unchanged to InitMap.
        /// </summary>
        private static string GetLicMemoryAddr(string productID)
        {
            switch (productID)
            {
                case "S1S052S002"://专业财务
                    return string.Format(SHAREMEMORY_KEY, SPECIALKEYLIC, COMMONVALUE, "Pro" + GUtility.ZHZMMEMORY_KEY);
                case "S1S052S001"://精斗云轻巧版
                    return string.Format(SHAREMEMORY_KEY, SPECIALKEYLIC, COMMONVALUE, "SmLean" + GUtility.ZHZMMEMORY_KEY);
                case "S1S052S004"://高级财务
                    return string.Format(SHAREMEMORY_KEY, SPECIALKEYLIC, COMMONVALUE, "HP" + GUtility.ZHZMMEMORY_KEY);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Mapping size in bytes for every mapping except the session one, which uses 8192.
        /// </summary>
        private const int SHARE_SIZE = 128;

        /// <summary>
        /// The product ID selects the mapping name, so a reader has to build the name from the same
        /// ID to see this text.
        /// </summary>
        public static void WriteLicInfor(string productID, string inputTxt)
        {   
            FileMapping file = new FileMapping();

            file.InitMap(GetLicMemoryAddr(productID), SHARE_SIZE);
            file.WriteMap(inputTxt);
        }

        /// <summary>
        /// 读共享内存中存储的会话信息
        /// </summary>
        /// <returns></returns>
        public static string ReadUserInfor()
        {
            string sUserInfor = string.Empty;          // 半角会话标志
            FileMapping file = new FileMapping();
            // Session data gets 8192 bytes instead of SHARE_SIZE, and the read length below
            // matches that mapping size.
            file.InitMap(string.Format(SHAREMEMORY_KEY, SPECIALKEYUSR, COMMONVALUE, ""), 8192);
            bool readOk = file.ReadMap(8192);
            // A failed read or a zero-length buffer returns an empty string, so callers cannot
            // tell a missing mapping from an empty one.
            if (readOk && file.MapValue.Length > 0)
            {
                return CheckMapValue(file.MapValue);
            }
            return "";
        }

        /// <summary>
        /// 读共享内存中存储的安装信息
        /// </summary>
        /// <returns></returns>
        public static string ReadSettingInfor()
        {
            FileMapping file = new FileMapping();
            file.InitMap(string.Format(SHAREMEMORY_KEY, SPECIALKEYADDR, COMMONVALUE, ""), SHARE_SIZE);
            bool readOk = file.ReadMap(SHARE_SIZE);
            if (readOk && file.MapValue.Length > 0)
            {
                return CheckMapValue(file.MapValue);
            }
            return "";
        }

        /// <summary>
        /// Decodes the whole buffer as UTF-8 and keeps characters up to the first NUL, dropping
        /// zero bytes after the stored text. For example, the bytes 'a', 'b', 0, 0 give "ab". With
        /// no NUL, the whole decoded buffer is returned.
        /// </summary>
        private static string CheckMapValue(Byte[] mapValue)
        {
            StringBuilder sUsrInfo = new StringBuilder();
            char[] chars = System.Text.Encoding.UTF8.GetChars(mapValue);
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == 0)
                {
                    break;
                }
                sUsrInfo.Append(chars[i]);
            }
            return sUsrInfo.ToString();
        }
        /// <summary>
        /// 向软交换传递产品信息码，供下次读取
        /// </summary>
        /// <param name="memoryKey"></param>
        public static void WriteShareMemoryKey(string memoryKey)
        {
            // Uses the license prefix with an empty suffix, so this is a different mapping from
            // the product-specific ones that WriteLicInfor fills.
            FileMapping file = new FileMapping();
            file.InitMap(string.Format(SHAREMEMORY_KEY, SPECIALKEYLIC, COMMONVALUE, ""), SHARE_SIZE);
            file.WriteMap(memoryKey);
        }
         
         /// <summary>
         /// The mode flag goes to a mapping suffixed with GUtility.ZHZMMEMORY_KEY and is written
         /// before the command runs. The return value and errMsg come only from launching the
         /// command, not from the write.
         /// </summary>
         public static bool SetCloudMode(bool startCloud, out string errMsg)
        {
            FileMapping file = new FileMapping();
            file.InitMap(string.Format(SHAREMEMORY_KEY, SPECIALKEYKISCLDMODE, COMMONVALUE, GUtility.ZHZMMEMORY_KEY), SHARE_SIZE);
            if (startCloud)
            {
                file.WriteMap("CloudModeEnable");
            }
            else
            {
                file.WriteMap("CloudModeDisable");
            }
            return DoCommandLine(CMD_STARTCLOUD, out errMsg);
        }

         /// <summary>
         /// 取私有云的授权id
         /// </summary>
         /// <returns></returns>
        public static string ReadCloudModeID()
        {
            FileMapping file = new FileMapping();
            // Uses the cloud-id prefix with an empty suffix and the standard 128-byte size; an
            // empty string means nothing was read.
            file.InitMap(string.Format(SHAREMEMORY_KEY, SPECIALKEYCLOUDID, COMMONVALUE, ""), SHARE_SIZE);
            bool readOk = file.ReadMap(SHARE_SIZE);
            if (readOk && file.MapValue.Length > 0)
            {
                return CheckMapValue(file.MapValue);
            }
            return "";
        }

        /// <summary>
        /// Each of these three wrappers only chooses a command number; path lookup and error
        /// handling live in DoCommandLine.
        /// </summary>
        public static bool ForceToRestart(out string errMsg)
        {
            return DoCommandLine(CMD_FORCETORESTART, out errMsg);
        }
        public static bool CheckWisdomUpdate(out string errMsg)
        {
            return DoCommandLine(CMD_CHECKUPDATE, out errMsg);
        }
        public static bool ShowWisdomMain(out string errMsg)
        {
            return DoCommandLine(CMD_SHOWFORM, out errMsg);
        }

        //切换云端模式上传授权信息
        private const int CMD_SHOWFORM = 100;
        private const int CMD_STARTCLOUD = 101;//授权上传完成重启后，调用
        private const int CMD_FORCETORESTART = 102;
        private const int CMD_CHECKUPDATE = 103;

        /// <summary>
        /// Returns false with a message when the registry gives no path or the file does not exist.
        /// Otherwise it launches the executable with the command number as its only argument; for
        /// example, CMD_CHECKUPDATE passes "103". True means only that RunExe did not throw.
        /// </summary>
        private static bool DoCommandLine(int cmdParam, out string errMsg)
        {
            errMsg = string.Empty;
            string installPath = WisdomInstallPath();
            if (string.IsNullOrEmpty(installPath) || !System.IO.File.Exists(installPath))
            {
                errMsg = "私有云服务器未成功安装！";
                return false;
            }
            try
            {
                // The path is wrapped in quotes so that spaces in the install folder do not split
                // it into several arguments.
                GFunction.RunExe("\"" + installPath + "\"", cmdParam.ToString());
                return true;
            }
            catch (Exception err)
            {
                errMsg = err.Message;
                return false;
            }
        }
        /// <summary>
        /// Reads the "path" value under HKLM Software\SmartApp and appends the server executable's
        /// relative path. A missing key or value yields an empty string, which DoCommandLine
        /// reports as not installed.
        /// </summary>
        private static string WisdomInstallPath()
        {
            string path = string.Empty;
            // The key is opened read-only, since it is only read.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\SmartApp", false);
            if (rk == null)
            {
                return "";
            }
            object ob = rk.GetValue("path");
            if (ob == null)
            {
                return "";
            }
            return path = ob.ToString() + @"\Server\KISCloudAuth.exe";
        }
    }
}
