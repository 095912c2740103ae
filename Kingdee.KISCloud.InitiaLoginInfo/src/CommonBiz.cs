/*
 * Collects account IDs (PIDs) from up to three installed server products and records them in a
 * Config.ini file under a given folder. For each product ID in turn (UE, then Pro, then SM), it
 * finds that product's Server.cfg under the Program Files common-files tree and reads the file
 * with BinaryFormatter into a ServiceConfig. It takes the PID and appends ":1" or ":0" depending
 * on whether a matching process is running. The joined list goes to key PIDS in section
 * SysProLoginInfo. Any exception that reaches InitiaLoginInfo makes it return false instead of
 * throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Kingdee.DRAVEZA.UESystemSer.Foundation;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace Kingdee.KISCloud.InitiaLoginInfo
{
    public static class CommonBiz
    {
        /// <summary>
        /// Each product ID serves both as a folder name under kis_plus and as a path segment
        /// searched for in a running executable's full path.
        /// </summary>
        const string ProductID_SM = "S1S052S001";
        const string ProductID_Pro = "S1S052S002";
        const string ProductID_UE = "S1S052S003";
        /// <summary>
        /// Pro and SM share this process name, so IsProOrSMMainexeStart tells them apart by the
        /// folder the executable runs from.
        /// </summary>
        const string ProcessName_ProOrSM = "Kingdee.DRAVEZA.MobAppSer";
        const string ProcessName_UE = "Kingdee.KIS.UESystemSer";

        #region API方法
        //写INI文件
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string lpString, string filePath);
        #endregion
        #region 登录信息初始化
        /// <summary>
        /// currPath is joined by plain concatenation, so it must end with a separator, e.g.
        /// "C:\App\" gives "C:\App\Config.ini". If no product yields a PID, an empty PIDS value is
        /// still written.
        /// </summary>
        public static bool InitiaLoginInfo(string currPath)
        {
            try
            {
                string file = currPath + @"Config.ini";
                string pid = string.Empty;
                StringBuilder psb = new StringBuilder();
                bool hasnext = false;
                //UE版配置信息
                string cfgPath = GetProductSysManPath(ProductID_UE);
                if (!string.IsNullOrEmpty(cfgPath))
                {
                    pid = GetUEPIDFromCfg(cfgPath);
                    if (!string.IsNullOrEmpty(pid))
                    {
                        hasnext = true;
                        psb.Append(pid);
                        psb.Append(IsUEMainexeStart() ? @":1" : @":0");
                    }
                }
                // A comma is added only after a product that produced a PID, e.g. UE "A:1", no
                // Pro, SM "B:0" gives "A:1,B:0".
                if (hasnext)
                {
                    psb.Append(@",");
                }
                // Reset so the comma after Pro depends only on whether Pro itself produced a PID.
                hasnext = false;
                cfgPath = GetProductSysManPath(ProductID_Pro);
                if (!string.IsNullOrEmpty(cfgPath))
                {
                    pid = GetSMPROPIDFromCfg(cfgPath);
                    if (!string.IsNullOrEmpty(pid))
                    {
                        hasnext = true;
                        psb.Append(pid);
                        psb.Append(IsProOrSMMainexeStart(ProductID_Pro) ? @":1" : @":0");
                    }
                }
                if (hasnext)
                {
                    psb.Append(@",");
                }
                // SM comes last and appends no comma; a comma left by UE or Pro when SM yields
                // nothing is removed by the TrimEnd before writing.
                cfgPath = GetProductSysManPath(ProductID_SM);
                if (!string.IsNullOrEmpty(cfgPath))
                {
                    pid = GetSMPROPIDFromCfg(cfgPath);
                    if (!string.IsNullOrEmpty(pid))
                    {
                        psb.Append(pid);
                        psb.Append(IsProOrSMMainexeStart(ProductID_SM) ? @":1" : @":0");
                    }
                }
                //写入INI文件
                IniWriteValue(file, @"SysProLoginInfo", @"PIDS", psb.ToString().TrimEnd(','));
                return true;
            }
            catch
            {
                return false;
            }
        }

        //确定主程序是否启动
        private static bool IsUEMainexeStart()
        {
            // Any running instance with this name counts, regardless of which folder it was
            // started from.
            Process[] processes = System.Diagnostics.Process.GetProcessesByName(ProcessName_UE);
            //UE启动
            if (processes.Length > 0)
            {
                return true;
            }
            return false;
        }

        private static bool IsProOrSMMainexeStart(string productID)
        {
            Process[] processes = System.Diagnostics.Process.GetProcessesByName(ProcessName_ProOrSM);
            for (int i = 0; i < processes.Length; i++)
            {
                //通过进程全路径确定是哪个启动了
                if (processes[i].MainModule.FileName.IndexOf(Path.DirectorySeparatorChar + productID + Path.DirectorySeparatorChar)>0)
                {
                    return true;
                }
            }
            return false;
        }

        //获取指定产品的Server.cfg文件路径
        private static string GetProductSysManPath(string exFolderName)
        {
            //拼接配置文件路径
            string fileFullPath = Path.Combine(@"Common Files\kingdee\KIS\KISServerPlatForm\kis_plus", exFolderName, @"Server.cfg");
            // On a 64-bit OS the ProgramFiles(x86) folder is used, so both cases point at the
            // 32-bit Program Files directory.
            fileFullPath = Path.Combine(Environment.GetEnvironmentVariable(Environment.Is64BitOperatingSystem ? "ProgramFiles(x86)" : "ProgramFiles"), fileFullPath);

            // An empty string tells callers to skip this product.
            if (!File.Exists(fileFullPath))
            {
                return "";
            }
            return fileFullPath;
        }

        //从cfg配置文件获取UE版账套ID
        private static string GetUEPIDFromCfg(string fullName)
        {
            // A file that deserializes to another type throws InvalidCastException here, outside
            // LoadCfgFromBianryFile's catch.
            Kingdee.DRAVEZA.UESystemSer.Foundation.ServiceConfig objObject = (Kingdee.DRAVEZA.UESystemSer.Foundation.ServiceConfig)LoadCfgFromBianryFile(fullName);
            if (objObject == null)
            {
                return "";
            }
            return objObject.PID;
        }

        //从cfg配置文件获取SM版、Pro版账套ID
        private static string GetSMPROPIDFromCfg(string fullName)
        {
            Kingdee.DRAVEZA.MobAppSer.Foundation.ServiceConfig objObject = (Kingdee.DRAVEZA.MobAppSer.Foundation.ServiceConfig)LoadCfgFromBianryFile(fullName);
            if (objObject == null)
            {
                return "";
            }
            return objObject.PID;
        }

        /// <summary>
        /// Turns any read or deserialization exception into null, so an unreadable cfg is treated
        /// like a missing PID.
        /// </summary>
        static object LoadCfgFromBianryFile(string fullName)
        {
            try
            {
                return DeserializeBinary(DeserializeFromFile(fullName));
            }
            catch
            {
                return null;
            }
        }

        #region [这两个方法做在公共方法中]
        /// <summary>
        /// 从二进制数组还原对象
        /// </summary>
        /// <param name="byteArray">字节数据</param>
        /// <returns>object 类型的对象</returns>
        static object DeserializeBinary(byte[] byteArray)
        {
            object obj = null;
            IFormatter formatter;

            // A null or zero-length array returns null without creating a formatter.
            if (byteArray != null && byteArray.Length > 0)
            {
                formatter = new BinaryFormatter();

                using (MemoryStream stream = new MemoryStream())
                {
                    stream.Write(byteArray, 0, byteArray.Length);
                    // The stream must be rewound after writing, or Deserialize would start reading
                    // at the end.
                    stream.Position = 0;
                    obj = formatter.Deserialize(stream);
                }
                return obj;
            }

            return null;
        }

        /// <summary>
        /// 从文件中读取二进制数据
        /// </summary>
        /// <param name="fullName">完整文件路径</param>
        /// <returns></returns>
        static byte[] DeserializeFromFile(string fullName)
        {
            FileInfo fi = new FileInfo(fullName);
            // 先打开指定的文件，如不存在则返回NULL对象
            if (fi.Exists)
            {
                // The buffer is sized from the file length at the time of the check.
                // FileShare.ReadWrite allows the read while another process has the file open for
                // writing.
                byte[] szData = new byte[fi.Length];
                using (FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.Read(szData, 0, szData.Length);
                }
                return szData;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// When UseKernel32 is false the Kernel32Ini helper performs the write; otherwise the
        /// imported kernel32 function does. InitiaLoginInfo ignores the returned value.
        /// </summary>
        static int IniWriteValue(string iniPath, string section, string key, string value)
        {
            if (!Kernel32Ini.PrivateProfile.UseKernel32)
            {
                return Kernel32Ini.PrivateProfile.WritePrivateProfileString(section, key, value, iniPath);
            }
            return WritePrivateProfileString(section, key, value, iniPath);
        }
        #endregion
    }
}
