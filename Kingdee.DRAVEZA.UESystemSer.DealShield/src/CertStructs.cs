/*
 * Sequential-layout mirrors of native certificate structures, read by copying raw memory. Field
 * order and types must match the native layout exactly. nint fields keep pointer-sized members
 * correct in both 32-bit and 64-bit processes.
 */
using System.Runtime.InteropServices;

namespace Kingdee.DRAVEZA.UESystemSer.DealShield
{
    // wincrypt.h 中的证书结构（Crypt32 的 CertCreateCertificateContext 等函数使用）

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPTOAPI_BLOB
    {
        public uint cbData;
        /// <summary>
        /// Points to cbData bytes of unmanaged memory owned by the native side.
        /// </summary>
        public nint pbData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_ALGORITHM_IDENTIFIER
    {
        public nint pszObjId;
        public CRYPTOAPI_BLOB Parameters;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_BIT_BLOB
    {
        public uint cbData;
        public nint pbData;
        /// <summary>
        /// Number of unused bits in the last byte of pbData.
        /// </summary>
        public uint cUnusedBits;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_PUBLIC_KEY_INFO
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_INFO
    {
        public uint dwVersion;
        public CRYPTOAPI_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPTOAPI_BLOB Issuer;
        public FILETIME NotBefore;
        public FILETIME NotAfter;
        public CRYPTOAPI_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public CRYPT_BIT_BLOB IssuerUniqueId;
        public CRYPT_BIT_BLOB SubjectUniqueId;
        public uint cExtension;
        /// <summary>
        /// Address of an array of cExtension extension entries.
        /// </summary>
        public nint rgExtension;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_CONTEXT
    {
        public uint dwCertEncodingType;
        public nint pbCertEncoded;
        public uint cbCertEncoded;
        /// <summary>
        /// Address of the decoded CERT_INFO, which can be read with Marshal.PtrToStructure into the
        /// CERT_INFO struct above.
        /// </summary>
        public nint pCertInfo;
        public nint hCertStore;
    }
}
