/*
 * This part of SoftLock reads the licence file, builds the machine code from WMI serial numbers,
 * and decodes numbered cells. The licence file is an INI file whose section is the current
 * software name. Setting LicenceFilename creates the INIFile that every read and write here goes
 * through, so it has to be assigned first. ReWriteSoftwareName changes which section is read.
 * RegisteredUser first checks CheckLicKey, then uses CheckWHBsum or Checksum depending on the
 * software name.
 */
using System;
using System.Text;
using System.Management;
using Microsoft.VisualBasic;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// SoftLock 的其余部分：License 文件(INI)的读取、机器码、加密单元。
    /// License 文件里以软件名为节名，各项(LiberationKey、Cells、ExpireDate、Checksum…)为键。
    /// </summary>
    public partial class SoftLock
    {
        private string mstr_LicenceFilename = string.Empty;

        /// <summary>机器码是否绑定硬盘号</summary>
        public bool mb_LockToHardDriveID;

        /// <summary>机器码是否绑定CPU号</summary>
        public bool mb_LockToCpuID;

        /// <summary>
        /// License 文件路径
        /// </summary>
        public string LicenceFilename
        {
            get
            {
                return this.mstr_LicenceFilename;
            }
            set
            {
                this.mstr_LicenceFilename = value;
                // Every read and write in this part goes through this INIFile.
                IniFile = new INIFile(value);
            }
        }

        /// <summary>
        /// 机器码：按绑定设置取硬盘号、CPU号，HASH 后取左16位
        /// </summary>
        public string SoftwareCode
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                // With neither flag set, the builder stays empty, so the code is the hash of an
                // empty string and is the same on every machine. With both flags set, the
                // hard-drive serial comes before the CPU ID.
                if (this.mb_LockToHardDriveID)
                {
                    builder.Append(GetWmiValue("SELECT SerialNumber FROM Win32_PhysicalMedia", "SerialNumber"));
                }
                if (this.mb_LockToCpuID)
                {
                    builder.Append(GetWmiValue("SELECT ProcessorId FROM Win32_Processor", "ProcessorId"));
                }
                // Strings.Left keeps at most MI_SOFTWARECODELENGTH characters of the digest, and
                // UCase then makes them upper case.
                return Strings.UCase(Strings.Left(this.HASH(builder.ToString()), MI_SOFTWARECODELENGTH));
            }
        }

        private static string GetWmiValue(string query, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                // Returns the first instance with a non-blank value, trimmed. On machines with
                // several disks or CPUs, whichever instance WMI lists first is used. If none has a
                // value, the result is an empty string.
                foreach (ManagementObject mo in searcher.Get())
                {
                    object value = mo[property];
                    if (value != null && value.ToString().Trim() != "")
                    {
                        return value.ToString().Trim();
                    }
                }
            }
            return string.Empty;
        }

        private string HASH(string strParam)
        {
            return MD5.MD5Hash(strParam);
        }

        /// <summary>
        /// 读 License 设置：appName 为节名，key 为键
        /// </summary>
        private string Get_Setting(string appName, string section, string key)
        {
            // section is ignored and appName is used as the INI section, so a caller passing
            // "DefaultSettings" still reads from the software-name section.
            return IniFile.ReadString(appName, key);
        }

        private string ReadIniValue(string key)
        {
            return IniFile.ReadString(this.mstr_SoftwareName, key);
        }

        private void WriteSocketIP(string socketIP)
        {
            IniFile.WriteString(this.mstr_SoftwareName, "SocketIP", socketIP);
        }

        private long HexToNumber(string hex)
        {
            // Parses base-16 text; for example, "00FF" gives 255. Text that is not hex throws.
            return Convert.ToInt64(hex, 16);
        }

        /// <summary>
        /// License 里记录的软件名与当前软件名一致
        /// </summary>
        public bool CheckLicSoftwareName()
        {
            // UCase on both sides makes the comparison case-insensitive. A missing SoftwareName
            // key reads as empty, so the check fails unless the current name is also empty.
            return Strings.UCase(this.ReadIniValue("SoftwareName")) == Strings.UCase(this.mstr_SoftwareName);
        }

        /// <summary>
        /// 切换软件名及口令：true 微会计版，false 标准版
        /// </summary>
        public void ReWriteSoftwareName(bool bWHB)
        {
            // The password is changed along with the name, so later checks use the matching
            // edition's name and password together.
            if (bWHB)
            {
                this.mstr_SoftwareName = microdogNew.SOFTWARE_NAME_WHB;
                this.mstr_Password = microdogNew.EncryptSoftwarePwd_WHB();
            }
            else
            {
                this.mstr_SoftwareName = microdogNew.SOFTWARE_NAME;
                this.mstr_Password = microdogNew.EncryptSoftwarePwd();
            }
        }

        public void ReWriteSoftwareNameWHB()
        {
            this.ReWriteSoftwareName(true);
        }

        /// <summary>
        /// 读加密单元：Cells 中每个单元为4位16进制，单元号从1开始。成功返回0
        /// </summary>
        public int ReadCell(long cellNo, ref long cellValue)
        {
            string cells = this.Get_Setting(this.mstr_SoftwareName, "DefaultSettings", "Cells");
            // Rejects cell numbers below 1 and cells that would run past the end of the text. For
            // example, 12 characters hold cells 1 to 3; cell 4 needs 16 characters, so it returns
            // -1 and leaves cellValue unchanged.
            if (cellNo < 1 || cells.Length < cellNo * 4)
            {
                return -1;
            }
            // Mid is 1-based, so cell 2 starts at (2-1)*4+1 = 5 and takes 4 characters. For
            // example, "0001002A" gives 0x002A, which is 42.
            cellValue = this.HexToNumber(Strings.Mid(cells, (int)((cellNo - 1) * 4 + 1), 4));
            return 0;
        }

        /// <summary>
        /// License 已注册到本机：注册码与机器码相符，且校验和正确
        /// </summary>
        public bool RegisteredUser()
        {
            string errMsg;
            if (!this.CheckLicKey(out errMsg))
            {
                return false;
            }
            // When the name is SOFTWARE_NAME_WHB, CheckWHBsum decides; for any other name,
            // Checksum decides. The error message is discarded in both cases.
            if (this.mstr_SoftwareName == microdogNew.SOFTWARE_NAME_WHB)
            {
                return this.CheckWHBsum(out errMsg);
            }
            return this.Checksum(out errMsg);
        }

        public string LicenseType()
        {
            return this.ReadIniValue("LicenseType");
        }
    }
}
