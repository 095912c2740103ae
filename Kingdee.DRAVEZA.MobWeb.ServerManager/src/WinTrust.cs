/*
 * Checks whether a file carries a valid embedded Authenticode signature by calling WinVerifyTrust
 * with the generic verify-v2 action. The file path is copied into an unmanaged file-info block,
 * and the trust-data structure points at that block. The result is reduced to a bool. The two
 * nested classes mirror the native structures field by field, so their order and types must not
 * change.
 */
using System;
using System.Runtime.InteropServices;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// 校验文件的 Authenticode 数字签名（wintrust.dll WinVerifyTrust）
    /// </summary>
    public class WinTrust
    {
        /// <summary>
        /// Selects the generic Authenticode verification policy; the LPStruct marshaling passes it
        /// to the native call as a pointer to the GUID.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// Passed as the window handle argument of WinVerifyTrust.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WINTRUST_FILE_INFO
        {
            /// <summary>
            /// Native code reads cbStruct to learn the structure size, so the value is computed
            /// from the marshaled layout rather than written as a constant.
            /// </summary>
            public UInt32 cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WINTRUST_DATA
        {
            public UInt32 cbStruct = (UInt32)Marshal.SizeOf(typeof(WINTRUST_DATA));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public UInt32 dwUIChoice = 2;           // WTD_UI_NONE
            public UInt32 fdwRevocationChecks = 0;  // WTD_REVOKE_NONE
            public UInt32 dwUnionChoice = 1;        // WTD_CHOICE_FILE
            /// <summary>
            /// Holds the unmanaged address of the file-info block, which must stay allocated until
            /// WinVerifyTrust returns.
            /// </summary>
            public IntPtr pFile;
            public UInt32 dwStateAction = 0;        // WTD_STATEACTION_IGNORE
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public UInt32 dwProvFlags = 0x00000010; // WTD_SAFER_FLAG
            public UInt32 dwUIContext = 0;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern Int32 WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WINTRUST_DATA pWVTData);

        /// <summary>
        /// 文件带有有效的嵌入签名时返回 true
        /// </summary>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO();
            fileInfo.pcwszFilePath = fileName;
            // Allocated by hand because WINTRUST_DATA stores only a raw IntPtr to the file info,
            // and the marshaler does not follow it.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WINTRUST_DATA data = new WINTRUST_DATA();
                data.pFile = pFile;
                // A zero status means the signature verified. Any other status, for example one
                // for an unsigned or altered file, yields false.
                return WinVerifyTrust(INVALID_HANDLE_VALUE, WINTRUST_ACTION_GENERIC_VERIFY_V2, data) == 0;
            }
            finally
            {
                // DestroyStructure first frees the unmanaged path string that StructureToPtr
                // created, and then FreeHGlobal releases the block itself. In the reverse order
                // the first call would read freed memory.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
