/*
 * Shared types for the hardware key code: the check-result and vendor enums, the data-area items
 * each manager reads and writes, the IKeyShieldManager contract, and interop declarations for
 * native lock calls. The structs use sequential layout so their fields reach native code in the
 * declared order. The callback delegate uses StdCall so that native code can call into managed
 * code.
 */
using System;
using System.Runtime.InteropServices;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 加密锁检测结果：Success 有效锁；Continue 未决，下次再检测；Break 锁有应答但没有编号
    /// </summary>
    public enum CheckResultType
    {
        Success,
        /// <summary>
        /// FeiTianKeyShieldManager returns this when no key answers, which leaves detection to
        /// another check.
        /// </summary>
        Continue,
        Break
    }

    /// <summary>
    /// 加密锁厂商
    /// </summary>
    public enum KeyShieldType
    {
        FeiTian,
        Sense
    }

    /// <summary>
    /// 加密锁数据区的读写项（位置见 KeyShieldController.GetBufferLenAndOffSet）
    /// </summary>
    public enum ReadWriteType
    {
        LicCreateDate,
        LicOverDate,
        InitiaDate,
        OfflineCount,
        OffLineLastCount,
        /// <summary>
        /// Holds the byte count of the text stored under LicenseInfo, as written by
        /// FeiTianKeyShieldManager.WriteShieldLicValue.
        /// </summary>
        LicenseLen,
        LicenseInfo
    }

    /// <summary>
    /// 加密锁管理器接口（飞天、深思）
    /// </summary>
    public interface IKeyShieldManager
    {
        bool IsKeyShieldLibrayValid(string filePath, out string errMsg);
        CheckResultType IsKeyShieldValid(out string errMsg);
        string GetKeyShieldID();
        string ReadShieldValue(ReadWriteType rwType, out string msg);
        bool WriteShieldValue(ReadWriteType rwType, string shieldValue, out string msg);
        string ReadShieldLicValue(ReadWriteType rwType, out string msg);
        bool WriteShieldLicValue(ReadWriteType rwType, string licValue, out string msg);
    }

    /// <summary>
    /// ss_lock_init 的消息回调
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate uint SS_CALL_BACK(uint message, IntPtr wparam, IntPtr lparam);

    /// <summary>
    /// ss_lock_init 参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ST_INIT_PARAM
    {
        public uint version;
        /// <summary>
        /// This delegate field is marshalled as a function pointer. The managed delegate must stay
        /// referenced for as long as native code may call it, or it can be collected.
        /// </summary>
        public SS_CALL_BACK pfn;
        public uint timeout;
    }

    /// <summary>
    /// ss_lock_led_control 参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ST_LED_CONTROL
    {
        public uint index;
        public uint state;
        public uint interval;
    }
}
