/*
 * Detects a hardware key of one of two supported kinds and reads or writes fields stored on it,
 * picking the FeiTianKeyShieldManager or SenseKeyShieldManager singleton by a type code.
 * CheckKeyShield probes the FeiTian kind first and tries the Sense kind only when the first probe
 * reports Continue. It returns the type code "0" or "1", which callers later pass back into the
 * read and write methods. Each read or write turns a case-insensitive key name into a
 * ReadWriteType, and GetBufferLenAndOffSet maps that type to a fixed slot in the key's storage.
 */
using System;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    public class KeyShieldController
    {
        #region 构造函数 -- 
        /// <summary>
        /// The constructor is private, so instances come only through GetInstance.
        /// </summary>
        private KeyShieldController()
        {

        }
        private static KeyShieldController lockCtrller = null;
        public static readonly object tempObj = new object();
        /// <summary>
        /// 单实例接口
        /// </summary>
        public static KeyShieldController GetInstance()
        {
            // The first call creates the shared instance and later calls return it unchanged, so
            // the controller holds no per-caller state.
            if (KeyShieldController.lockCtrller == null)
            {
                lock (KeyShieldController.tempObj)
                {
                    KeyShieldController.lockCtrller = new KeyShieldController();
                }
            }
            return KeyShieldController.lockCtrller;
        }
        #endregion

        /// <summary>
        /// 检测加密锁
        /// </summary>
        /// <param name="filePath">加密锁组件路径</param>
        /// <param name="keyShieldID"></param>
        /// <param name="keyShieldType"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public CheckResultType CheckKeyShield(string filePath, out string keyShieldID, out string keyShieldType, out string errMsg)
        {
            // keyShieldType starts as "0", so a result decided by the FeiTian probe is reported
            // with that code.
            errMsg = string.Empty;
            keyShieldType = KeyShieldController.FEITIANSHIELD;
            string f = string.Empty;

            CheckResultType cresult = CheckKeyShieldCommon(KeyShieldType.FeiTian, filePath, out keyShieldID, out f);
            // Any outcome other than Continue, including Break, ends the search with the first
            // probe's message. Only Continue means this kind was unavailable and the second kind
            // is worth trying.
            if (cresult != CheckResultType.Continue)
            {
                errMsg = f;
            }
            else
            {
                keyShieldType = KeyShieldController.SENSESHIELD;
                string errMsgSence = string.Empty;
                // The second probe overwrites keyShieldID. If it also returns Continue, errMsg
                // stays empty and keyShieldType remains "1".
                cresult = CheckKeyShieldCommon(KeyShieldType.Sense, filePath, out keyShieldID, out errMsgSence);
                if (cresult != CheckResultType.Continue)
                {
                    // Both messages are joined with a line break, so the caller sees why the first
                    // kind was skipped as well as the second kind's failure.
                    errMsg = f + "\r\n" + errMsgSence;
                }
            }
            return cresult;
        }

        /// <summary>
        /// These codes are what CheckKeyShield returns as keyShieldType and what the read and write
        /// methods switch on. Only "0" and "1" select a manager.
        /// </summary>
        private const string FEITIANSHIELD = "0";
        private const string SENSESHIELD = "1";

        /// <summary>
        /// 读取加密锁时钟信息
        /// </summary>
        /// <param name="shieldType">锁类型</param>
        /// <param name="specialKey"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string ReadShieldValue(string shieldType, string specialKey, out string msg)
        {
            IKeyShieldManager KeyShieldMgr = null;
            // specialKey goes through GetReadWriteTypeByKey, so an unrecognised key name reads the
            // LicCreateDate slot.
            switch (shieldType)
            {
                case KeyShieldController.FEITIANSHIELD:
                    KeyShieldMgr = FeiTianKeyShieldManager.GetInstance();
                    break;
                case KeyShieldController.SENSESHIELD:
                    KeyShieldMgr = SenseKeyShieldManager.GetInstance();
                    break;
                default:
                    break;
            }
            // 获取读写器信息
            return KeyShieldMgr.ReadShieldValue(GetReadWriteTypeByKey(specialKey), out msg);
        }

        /// <summary>
        /// 读取加密锁授权信息
        /// </summary>
        /// <param name="shieldType"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string ReadShieldLicValue(string shieldType, out string msg)
        {
            IKeyShieldManager KeyShieldMgr = null;
            switch (shieldType)
            {
                case KeyShieldController.FEITIANSHIELD:
                    KeyShieldMgr = FeiTianKeyShieldManager.GetInstance();
                    break;
                case KeyShieldController.SENSESHIELD:
                    KeyShieldMgr = SenseKeyShieldManager.GetInstance();
                    break;
                default:
                    break;
            }
            // The licence methods always use the "licenseinfo" key, so they address the
            // LicenseInfo slot whatever the caller passes.
            return KeyShieldMgr.ReadShieldLicValue(GetReadWriteTypeByKey("licenseinfo"), out msg);
        }

        /// <summary>
        /// 根据特殊键获取读写类型
        /// </summary>
        /// <param name="shieldType"></param>
        /// <returns></returns>
        private ReadWriteType GetReadWriteTypeByKey(string shieldType)
        {
            // Unknown names fall through to this default, so any unrecognised name reads or writes
            // the licence creation date.
            ReadWriteType readWriteType = ReadWriteType.LicCreateDate;
            // Lowercasing makes the match case-insensitive; for example, "OfflineCount" becomes
            // "offlinecount" and maps to OfflineCount.
            switch (shieldType.ToLower())
            {
                case "initiadate":
                    readWriteType = ReadWriteType.InitiaDate;
                    break;
                case "liccreatedate":
                    readWriteType = ReadWriteType.LicCreateDate;
                    break;
                // The name "tryexpiredate" maps to LicOverDate, the 19-byte field at offset 19.
                case "tryexpiredate":
                    readWriteType = ReadWriteType.LicOverDate;
                    break;
                case "offlinecount":
                    readWriteType = ReadWriteType.OfflineCount;
                    break;
                case "offlinelastcount":
                    readWriteType = ReadWriteType.OffLineLastCount;
                    break;
                case "licenseinfo":
                    readWriteType = ReadWriteType.LicenseInfo;
                    break;
                default:
                    break;
            }
            return readWriteType;
        }

        /// <summary>
        /// 写入加密锁时钟信息
        /// </summary>
        /// <param name="shieldType"></param>
        /// <param name="shieldValue"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool WriteShieldValue(string shieldType, string specialKey, string shieldValue, out string msg)
        {
            IKeyShieldManager KeyShieldMgr = null;
            switch (shieldType)
            {
                case KeyShieldController.FEITIANSHIELD:
                    KeyShieldMgr = FeiTianKeyShieldManager.GetInstance();
                    break;
                case KeyShieldController.SENSESHIELD:
                    KeyShieldMgr = SenseKeyShieldManager.GetInstance();
                    break;
                default:
                    break;
            }
            // 获取读写器信息
            return KeyShieldMgr.WriteShieldValue(GetReadWriteTypeByKey(specialKey), shieldValue, out msg);
        }


        /// <summary>
        /// Stores licence text in the LicenseInfo slot, using the same type-code selection as
        /// WriteShieldValue.
        /// </summary>
        public bool WriteShieldLicValue(string shieldType, string licenseValue, out string msg)
        {
            IKeyShieldManager KeyShieldMgr = null;
            switch (shieldType)
            {
                case KeyShieldController.FEITIANSHIELD:
                    KeyShieldMgr = FeiTianKeyShieldManager.GetInstance();
                    break;
                case KeyShieldController.SENSESHIELD:
                    KeyShieldMgr = SenseKeyShieldManager.GetInstance();
                    break;
                default:
                    break;
            }
            // 获取读写器信息
            return KeyShieldMgr.WriteShieldLicValue(GetReadWriteTypeByKey("licenseinfo"), licenseValue, out msg);
        }

        /// <summary>
        /// Runs one probe for a single kind: it checks that the key library at filePath is usable,
        /// asks the manager whether a key is valid, then reads the key's ID. Continue means "try
        /// another kind or try again later", Break means a key answered but gave no ID, and Success
        /// means an ID was read.
        /// </summary>
        private CheckResultType CheckKeyShieldCommon(KeyShieldType cardType, string filePath, out string keyShieldID, out string errMsg)
        {
            CheckResultType cresult = CheckResultType.Success;
            errMsg = string.Empty;
            keyShieldID = string.Empty;
            try
            {
                IKeyShieldManager KeyShieldMgr = null;
                switch (cardType)
                {
                    case KeyShieldType.FeiTian:
                        KeyShieldMgr = FeiTianKeyShieldManager.GetInstance();
                        break;
                    case KeyShieldType.Sense:
                        KeyShieldMgr = SenseKeyShieldManager.GetInstance();
                        break;
                    default:
                        break;
                }

                // An unusable library is not reported as a failure. Returning Continue lets
                // CheckKeyShield fall back to the other kind.
                if (!KeyShieldMgr.IsKeyShieldLibrayValid(filePath, out errMsg))
                {
                    return CheckResultType.Continue;
                }

                // 获取加密锁是否有效
                cresult = KeyShieldMgr.IsKeyShieldValid(out errMsg);
                // Success and every result other than Continue go on to read the ID, so a Break
                // from IsKeyShieldValid is replaced by the ID outcome below.
                switch (cresult)
                {
                    case CheckResultType.Success:
                        break;
                    case CheckResultType.Continue:
                        return cresult;
                    default:
                        break;
                }

                // 获取加密锁编号
                keyShieldID = KeyShieldMgr.GetKeyShieldID();
                // A null or empty ID gives Break, and errMsg keeps whatever IsKeyShieldValid set.
                cresult = string.IsNullOrEmpty(keyShieldID) ? CheckResultType.Break : CheckResultType.Success;
            }
            catch (Exception ex)
            {
                // 验证过程中，报错注册异常时，为了不影响服务器调用注册管理器，下次继续访问加密锁进行验证，
                // 需要居然检验结果为继续检测
                cresult = CheckResultType.Continue;
                errMsg = ex.Message;
            }
            return cresult;
        }

        /// <summary>
        /// Maps each field to its byte range in the key's storage. The ranges sit back to back:
        /// LicOverDate starts at 0 + 19 = 19, InitiaDate at 19 + 19 = 38, and OfflineCount at 38 +
        /// 10 = 48.
        /// </summary>
        public static void GetBufferLenAndOffSet(ReadWriteType rwType, out int bufferLen, out int offSet)
        {
            bufferLen = 0;
            offSet = 0;

            switch (rwType)
            {
                case ReadWriteType.LicCreateDate:
                    offSet = 0; bufferLen = 19;
                    break;
                case ReadWriteType.LicOverDate:
                    offSet = 19; bufferLen = 19;
                    break;
                case ReadWriteType.InitiaDate:
                    offSet = 38; bufferLen = 10;
                    break;
                case ReadWriteType.OfflineCount:
                    offSet = 48; bufferLen = 3;
                    break;
                case ReadWriteType.OffLineLastCount:
                    offSet = 51; bufferLen = 3;
                    break;
                // LicenseLen occupies bytes 54 to 58, directly before LicenseInfo.
                case ReadWriteType.LicenseLen:
                    offSet = 54; bufferLen = 5;
                    break;
                case ReadWriteType.LicenseInfo:
                    // LicenseInfo starts at 59 and gets length 0 here, so this method gives no
                    // size for it.
                    offSet = 59; bufferLen = 0;
                    break;
                // Any other ReadWriteType keeps offset 0 and length 0.
                default:
                    break;
            }

        }
    }
}
