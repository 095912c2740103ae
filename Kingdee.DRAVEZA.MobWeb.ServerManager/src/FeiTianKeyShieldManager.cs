/*
 * Implements IKeyShieldManager for a hardware key reached through SoftET199. IsKeyShieldValid
 * opens the key and caches its hex hardware ID, which GetKeyShieldID returns. Every read or write
 * opens the key again through a new SoftET199 and gets the item's offset and buffer length from
 * KeyShieldController.GetBufferLenAndOffSet. Licence text is stored as two items: the text under
 * LicenseInfo and its byte count under LicenseLen. ReadShieldLicValue reads the count first and
 * then reads only that many bytes. Text is converted to bytes and back with Encoding.Default in
 * both directions.
 */
using System;
using Kingdee.DRAVEZA.MobAppSer.DealShield;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 飞天加密锁(ET199)管理器，经 GetInstance 取得。数据区按
    /// KeyShieldController.GetBufferLenAndOffSet 的位置读写；License 文本写在 LicenseInfo 位置之后，
    /// 其字节数记在 LicenseLen 位置。
    /// </summary>
    public class FeiTianKeyShieldManager : IKeyShieldManager
    {
        /// <summary>
        /// Empty until IsKeyShieldValid succeeds. Each check clears it first, so after a failed
        /// check GetKeyShieldID returns an empty string.
        /// </summary>
        private string m_ShieldHardID = string.Empty;

        #region 单实例
        private FeiTianKeyShieldManager()
        {
        }
        private static FeiTianKeyShieldManager m_FeiTianMan = null;
        public static readonly object tempObj = new Object();
        /// <summary>
        /// 获得飞天管理器的唯一实例
        /// </summary>
        public static FeiTianKeyShieldManager GetInstance()
        {
            if (m_FeiTianMan == null)
            {
                lock (tempObj)
                {
                    m_FeiTianMan = new FeiTianKeyShieldManager();
                }
            }
            // Every caller gets the same instance, so every caller also shares the hardware ID it
            // caches.
            return m_FeiTianMan;
        }
        #endregion

        #region IKeyShieldManager 成员
        /// <summary>
        /// 飞天锁的驱动由 SoftET199 加载，这里没有单独的组件文件要校验
        /// </summary>
        public bool IsKeyShieldLibrayValid(string filePath, out string errMsg)
        {
            errMsg = string.Empty;
            return true;
        }

        /// <summary>
        /// 打开飞天锁并读取硬件号；没有锁时返回 Continue，由深思锁继续检测
        /// </summary>
        public CheckResultType IsKeyShieldValid(out string errMsg)
        {
            errMsg = string.Empty;
            m_ShieldHardID = "";
            SoftET199 et199 = new SoftET199();
            // When HardwareKeyOpen(false) fails, no key is assumed to be present. The method
            // returns Continue rather than Break, which leaves the detection undecided.
            if (!et199.HardwareKeyOpen(false))
            {
                errMsg = "未检测到飞天安全锁";
                return CheckResultType.Continue;
            }
            m_ShieldHardID = et199.HardwareKeyID_HEX();
            return CheckResultType.Success;
        }

        public string GetKeyShieldID()
        {
            return m_ShieldHardID;
        }

        public string ReadShieldValue(ReadWriteType rwType, out string msg)
        {
            return Read(rwType, 0, "飞天安全锁读取数据失败", out msg);
        }

        public bool WriteShieldValue(ReadWriteType rwType, string shieldValue, out string msg)
        {
            return Write(rwType, shieldValue, "飞天安全锁写入数据失败", out msg);
        }

        public string ReadShieldLicValue(ReadWriteType rwType, out string msg)
        {
            int length = 0;
            // A failed read returns empty text, and TryParse leaves length at 0 for empty or
            // non-numeric text; each of these ends in the "no licence" message. For example, if
            // LicenseLen holds "120", exactly 120 bytes are read from the licence offset.
            int.TryParse(ReadShieldValue(ReadWriteType.LicenseLen, out msg), out length);
            if (length <= 0)
            {
                msg = "飞天安全锁里没有发现License信息";
                return "";
            }
            return Read(rwType, length, "飞天安全锁读取License失败", out msg);
        }

        public bool WriteShieldLicValue(ReadWriteType rwType, string licValue, out string msg)
        {
            if (!Write(rwType, licValue, "飞天安全锁写入License失败", out msg))
            {
                return false;
            }
            //记录License的字节数
            return WriteShieldValue(ReadWriteType.LicenseLen, System.Text.Encoding.Default.GetByteCount(licValue).ToString(), out msg);
        }

        /// <summary>
        /// 读取数据区的一项；length 为 0 时按该项的长度读取
        /// </summary>
        private static string Read(ReadWriteType rwType, int length, string failMsg, out string msg)
        {
            msg = string.Empty;
            int bufLen;
            int offSet;
            KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
            byte[] data;
            SoftET199 et199 = new SoftET199();
            // A length of 0 means the item's full buffer length. ReadShieldLicValue passes a
            // positive length so that only the licence's bytes are read. The || operator
            // short-circuits, so if the open fails, the read is skipped.
            if (!et199.HardwareKeyOpen(false) || !et199.HardwareKeyRead(offSet, length > 0 ? length : bufLen, out data))
            {
                msg = failMsg;
                return "";
            }
            return System.Text.Encoding.Default.GetString(data);
        }

        private static bool Write(ReadWriteType rwType, string value, string failMsg, out string msg)
        {
            msg = string.Empty;
            int bufLen;
            int offSet;
            KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
            SoftET199 et199 = new SoftET199();
            // Writes the encoded bytes of value starting at the item's offset.
            if (!et199.HardwareKeyOpen(false) || !et199.HardwareKeyWrite(offSet, System.Text.Encoding.Default.GetBytes(value)))
            {
                msg = failMsg;
                return false;
            }
            return true;
        }
        #endregion
    }
}
