/*
 * Declares status codes, message constants, LED constants and P/Invoke bindings for the native
 * ss_s4_runtime.dll. Through it, code enumerates locks, logs in to one, reads and writes its data,
 * and fetches its serial number, information and device certificate. Every function is imported by
 * ordinal with the stdcall convention and returns a UInt32 status that callers compare against
 * S4_SUCCESS, which is 0. Calls that act on one lock take the handle written by ss_lock_login, and
 * ss_lock_logout takes that same handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// The constants are static readonly fields, so code that branches on a status has to use if
    /// comparisons rather than case labels.
    /// </summary>
    public class ss_s4_runtime
    {
        public static readonly UInt32 S4_SUCCESS = 0;
        public static readonly UInt32 S4_UNPOWERED = 1;
        public static readonly UInt32 S4_INVALID_PARAMETER = 2;
        public static readonly UInt32 S4_COMM_ERROR = 3;
        public static readonly UInt32 S4_PROTOCOL_ERROR = 4;
        public static readonly UInt32 S4_DEVICE_BUSY = 5;
        public static readonly UInt32 S4_KEY_REMOVED = 6;

        public static readonly UInt32 S4_INSUFFICIENT_BUFFER = 17;
        public static readonly UInt32 S4_NO_LIST = 18;
        public static readonly UInt32 S4_GENERAL_ERROR = 19;
        public static readonly UInt32 S4_UNSUPPORTED = 20;

        public static readonly UInt32 S4_DEVICE_TYPE_MISMATCH = 32;
        public static readonly UInt32 S4_FILE_SIZE_CROSS_7FFF = 33;

        public static readonly UInt32 S4_CURRENT_DF_ISNOT_MF = 513;
        public static readonly UInt32 S4_INVAILABLE_MODULE_DF = 514;
        public static readonly UInt32 S4_FILE_SIZE_TOO_LARGE = 515;
        public static readonly UInt32 S4_DF_SIZE = 516;

        /// <summary>
        /// The status groups use disjoint values, so a returned status belongs to exactly one of
        /// them. S4_ERROR_UNKNOWN is the all-ones UInt32.
        /// </summary>
        public static readonly UInt32 S4_DEVICE_UNSUPPORTED = 0x6A81;
        public static readonly UInt32 S4_FILE_NOT_FOUND = 0x6A82;
        public static readonly UInt32 S4_INSUFFICIENT_SECU_STATE = 0x6982;
        public static readonly UInt32 S4_DIRECTORY_EXIST = 0x6901;
        public static readonly UInt32 S4_FILE_EXIST = 0x6A80;
        public static readonly UInt32 S4_INSUFFICIENT_SPACE = 0x6A84;
        public static readonly UInt32 S4_OFFSET_BEYOND = 0x6B00;
        public static readonly UInt32 S4_PIN_BLOCK = 0x6983;
        public static readonly UInt32 S4_FILE_TYPE_MISMATCH = 0x6981;
        public static readonly UInt32 S4_CRYPTO_KEY_NOT_FOUND = 0x9403;
        public static readonly UInt32 S4_APPLICATION_TEMP_BLOCK = 0x6985;
        public static readonly UInt32 S4_APPLICATION_PERM_BLOCK = 0x9303;

        public static readonly UInt32 S4_DATA_BUFFER_LENGTH_ERROR = 0x6700;

        /// <summary>
        /// Each of these values is a single distinct bit, from 0x00010000 up to 0x00200000.
        /// </summary>
        public static readonly UInt32 S4_CODE_RANGE = 0x00010000;
        public static readonly UInt32 S4_CODE_RESERVED_INST = 0x00020000;
        public static readonly UInt32 S4_CODE_RAM_RANGE = 0x00040000;
        public static readonly UInt32 S4_CODE_BIT_RANGE = 0x00080000;
        public static readonly UInt32 S4_CODE_SFR_RANGE = 0x00100000;
        public static readonly UInt32 S4_CODE_XRAM_RANGE = 0x00200000;

        public static readonly UInt32 S4_ERROR_UNKNOWN = 0xffffffff;

        /// <summary>
        /// Functions are bound to ordinals "#1" onward rather than to exported names, so the DLL's
        /// ordinal table has to match these numbers. The caller allocates buf; it is marshalled in
        /// and out, and buf_len tells the native side its size.
        /// </summary>
        [DllImport("ss_s4_runtime.dll", EntryPoint = "#1", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_enum(string param_json, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buf, UInt32 buf_len);

        [DllImport("ss_s4_runtime.dll", EntryPoint = "#2", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_init(ref ST_INIT_PARAM param);

        /// <summary>
        /// The lock handle comes back through the ref IntPtr and is the first argument of the
        /// per-lock calls below.
        /// </summary>
        [DllImport("ss_s4_runtime.dll", EntryPoint = "#3", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_login(string param_json, ref System.IntPtr handle);

        [DllImport("ss_s4_runtime.dll", EntryPoint = "#4", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_logout(System.IntPtr handle);

        /// <summary>
        /// rand_len gives the input length. result_len is passed by reference, so its value can be
        /// read back after the call.
        /// </summary>
        [DllImport("ss_s4_runtime.dll", EntryPoint = "#5", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_rsa_sign_device(System.IntPtr handle, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] rand, UInt32 rand_len, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] result, ref UInt32 result_len);

        [DllImport("ss_s4_runtime.dll", EntryPoint = "#6", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_get_info(System.IntPtr handle, [In,Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, UInt32 buffer_len);
        
        [DllImport("ss_s4_runtime.dll", EntryPoint = "#7", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_free(System.IntPtr p);

        [DllImport("ss_s4_runtime.dll", EntryPoint = "#8", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_led_control(System.IntPtr handle, ref ST_LED_CONTROL led);

        /// <summary>
        /// Unlike the other length parameters, buf_len here is a signed int.
        /// </summary>
        [DllImport("ss_s4_runtime.dll", EntryPoint = "#9", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_get_ef_status(System.IntPtr handle, string filename, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] buf, int buf_len);

        /// <summary>
        /// SizeConst fixes the serial buffer at 16 bytes, so the array passed must be at least that
        /// long.
        /// </summary>
        [DllImport("ss_s4_runtime.dll", EntryPoint = "#10", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_get_sn(System.IntPtr handle, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] lock_sn);

        /// <summary>
        /// read_len tells the library how many bytes to read from offset within item id, and
        /// through SizeParamIndex it also sizes result, so result must hold at least read_len
        /// bytes.
        /// </summary>
        [DllImport("ss_s4_runtime.dll", EntryPoint = "#11", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_read_data(IntPtr handle, int id, UInt32 offset, UInt32 read_len, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] result);

        [DllImport("ss_s4_runtime.dll", EntryPoint = "#12", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_get_device_cert(System.IntPtr handle, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buf, UInt32 len);

        /// <summary>
        /// The colour and state numbers each restart from 0, so the same number means different
        /// things depending on the group it is used with.
        /// </summary>
        public static readonly UInt32 LED_COLOR_BLUE = 0;
        public static readonly UInt32 LED_COLOR_RED = 1;

        public static readonly UInt32 LED_STATE_CLOSE = 0;
        public static readonly UInt32 LED_STATE_OPEN = 1;
        public static readonly UInt32 LED_STATE_SHRINK = 2;

        public static readonly UInt32 SS_ANTI_INFORMATION = 0x00000101;
        public static readonly UInt32 SS_ANTI_WARNING = 0x00000102;
        public static readonly UInt32 SS_ANTI_EXCEPTION = 0x00000103;
        public static readonly UInt32 SS_ANTI_IDLE = 0x00000104;

        /// <summary>
        /// The values 0x201 to 0x203 are shared: SS_MSG_SERVICE_STOP through
        /// SS_MSG_LOCK_UNAVAILABLE have the same numbers as SS_ANTI_PATCH_INJECT through
        /// SS_ANTI_ATTACH_FOUND. Such a value is read according to which group the caller is
        /// handling.
        /// </summary>
        public static readonly UInt32 SS_MSG_SERVICE_START = 0x00000200;
        public static readonly UInt32 SS_MSG_SERVICE_STOP = 0x00000201;
        public static readonly UInt32 SS_MSG_LOCK_AVAILABLE = 0x00000202;
        public static readonly UInt32 SS_MSG_LOCK_UNAVAILABLE = 0x00000203;

        public static readonly UInt32 SS_ANTI_PATCH_INJECT = 0x00000201;
        public static readonly UInt32 SS_ANTI_MODULE_INVALID = 0x00000202;
        public static readonly UInt32 SS_ANTI_ATTACH_FOUND = 0x00000203;
        public static readonly UInt32 SS_ANTI_THREAD_INVALID = 0x00000204;
        public static readonly UInt32 SS_ANTI_THREAD_ERROR = 0x00000205;
        public static readonly UInt32 SS_ANTI_CRC_ERROR = 0x00000206;
        public static readonly UInt32 SS_ANTI_DEBUGGER_FOUND = 0x00000207;

        /// <summary>
        /// Mirrors ss_lock_read_data: write_len bytes of data are written at offset within item id,
        /// and the array must hold at least write_len bytes.
        /// </summary>
        [DllImport("ss_s4_runtime.dll", EntryPoint = "#14", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ss_lock_write_data(IntPtr handle, int id, UInt32 offset, UInt32 write_len, [In,MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] data);
    }
}
