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
            msg = string.Empty;
            int bufLen;
            int offSet;
            KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
            byte[] data;
            SoftET199 et199 = new SoftET199();
            if (!et199.HardwareKeyOpen(false) || !et199.HardwareKeyRead(offSet, bufLen, out data))
            {
                msg = "飞天安全锁读取数据失败";
                return "";
            }
            return System.Text.Encoding.Default.GetString(data);
        }

        public bool WriteShieldValue(ReadWriteType rwType, string shieldValue, out string msg)
        {
            msg = string.Empty;
            int bufLen;
            int offSet;
            KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
            byte[] data = System.Text.Encoding.Default.GetBytes(shieldValue);
            SoftET199 et199 = new SoftET199();
            if (!et199.HardwareKeyOpen(false) || !et199.HardwareKeyWrite(offSet, data))
            {
                msg = "飞天安全锁写入数据失败";
                return false;
            }
            return true;
        }

        public string ReadShieldLicValue(ReadWriteType rwType, out string msg)
        {
            int length = 0;
            int.TryParse(ReadShieldValue(ReadWriteType.LicenseLen, out msg), out length);
            if (length <= 0)
            {
                msg = "飞天安全锁里没有发现License信息";
                return "";
            }
            int bufLen;
            int offSet;
            KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
            byte[] data;
            SoftET199 et199 = new SoftET199();
            if (!et199.HardwareKeyOpen(false) || !et199.HardwareKeyRead(offSet, length, out data))
            {
                msg = "飞天安全锁读取License失败";
                return "";
            }
            return System.Text.Encoding.Default.GetString(data);
        }

        public bool WriteShieldLicValue(ReadWriteType rwType, string licValue, out string msg)
        {
            msg = string.Empty;
            int bufLen;
            int offSet;
            KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
            byte[] data = System.Text.Encoding.Default.GetBytes(licValue);
            SoftET199 et199 = new SoftET199();
            if (!et199.HardwareKeyOpen(false) || !et199.HardwareKeyWrite(offSet, data))
            {
                msg = "飞天安全锁写入License失败";
                return false;
            }
            //记录License的字节数
            return WriteShieldValue(ReadWriteType.LicenseLen, data.Length.ToString(), out msg);
        }
        #endregion
    }
}
