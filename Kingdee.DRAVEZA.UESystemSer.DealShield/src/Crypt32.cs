/*
 * Declares Windows CryptoAPI constants and P/Invoke signatures for checking an encoded
 * certificate. The sequence is: acquire a provider handle, decode the bytes into a certificate
 * context, verify the signature and validity period, then free the context and release the
 * provider. Each acquired handle or created context must go back to its matching release or free
 * call.
 */
using System;
using System.Runtime.InteropServices;

namespace Kingdee.DRAVEZA.UESystemSer.DealShield
{
    /// <summary>
    /// CRYPTOAPI 常量及方法
    /// </summary>
    public class Crypt32
    {
        #region 常量
        //type of provider:
        public static readonly uint PROV_RSA_FULL     = 1;
        public static readonly uint PROV_RSA_SIG      = 2;
        public static readonly uint PROV_DSS          = 3;
        public static readonly uint PROV_FORTEZZA     = 4;
        public static readonly uint PROV_MS_EXCHANGE  = 5;
        public static readonly uint PROV_SSL          = 6;
        public static readonly uint PROV_RSA_SCHANNEL = 12;
        public static readonly uint PROV_DSS_DH       = 13;
        public static readonly uint PROV_EC_ECDSA_SIG = 14;
        public static readonly uint PROV_EC_ECNRA_SIG = 15;
        public static readonly uint PROV_EC_ECDSA_FULL = 16;
        public static readonly uint PROV_EC_ECNRA_FULL = 17;
        public static readonly uint PROV_DH_SCHANNEL  = 18;
        public static readonly uint PROV_SPYRUS_LYNKS = 20;
        public static readonly uint PROV_RNG          = 21;
        public static readonly uint PROV_INTEL_SEC    = 22;
        public static readonly uint PROV_REPLACE_OWF  = 23;
        public static readonly uint PROV_RSA_AES      = 24;
	
        // CryptAcquireContext
        public static readonly uint CRYPT_VERIFYCONTEXT         = 0xF0000000;
        public static readonly uint CRYPT_NEWKEYSET             = 0x00000008;
        public static readonly uint CRYPT_DELETEKEYSET          = 0x00000010;
        public static readonly uint CRYPT_MACHINE_KEYSET        = 0x00000020;
        public static readonly uint CRYPT_SILENT                = 0x00000040;
        public static readonly uint CRYPT_DEFAULT_CONTAINER_OPTIONAL        = 0x00000080;

        // dwMsgAndCertEncodingType values
        public static readonly uint CRYPT_ASN_ENCODING          = 0x00000001;
        public static readonly uint CRYPT_NDR_ENCODING          = 0x00000002;
        /// <summary>
        /// The X509 values equal the CRYPT ones, so either name works for certificate encoding.
        /// </summary>
        public static readonly uint X509_ASN_ENCODING           = 0x00000001;
        public static readonly uint X509_NDR_ENCODING           = 0x00000002;
        public static readonly uint PKCS_7_ASN_ENCODING         = 0x00010000;
        public static readonly uint PKCS_7_NDR_ENCODING         = 0x00020000;
        #endregion 常量	
	
        #region 方法
        /// <summary>
        /// Returns nonzero on success and writes the handle into phProv. With CRYPT_VERIFYCONTEXT,
        /// the container name can be null because no persisted key is used.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int CryptAcquireContext(ref nuint phProv, string szContainer,string szProvider, uint dwProvType,uint dwFlags);

        [DllImport("advapi32.dll")]
        public static extern int CryptReleaseContext(nuint hProv,uint dwFlags);

        /// <summary>
        /// Returns a CERT_CONTEXT pointer, or zero if the bytes cannot be decoded. cbCertEncoded
        /// must equal the array length.
        /// </summary>
        [DllImport("crypt32.dll")]
        public static extern nint CertCreateCertificateContext(uint dwCertEncodingType,[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] pbCertEncoded, uint cbCertEncoded); 
        
        /// <summary>
        /// Certificate and PKCS#7 encodings are often combined, e.g. X509_ASN_ENCODING |
        /// PKCS_7_ASN_ENCODING = 0x00010001. A nonzero result means the signature matches
        /// pPublicKey.
        /// </summary>
        [DllImport("crypt32.dll")]
        public static extern int CryptVerifyCertificateSignature(nuint hCryptProv,uint dwCertEncodingType,[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] pbEncoded, uint cbEncoded,ref CERT_PUBLIC_KEY_INFO pPublicKey); 
        
        [DllImport("crypt32.dll")]
        public static extern int CertVerifyTimeValidity(ref FILETIME pTimeToVerify,ref CERT_INFO pCertInfo); 

        /// <summary>
        /// A zero pTimeToVerify checks against the current system time. The result is negative
        /// before NotBefore, positive after NotAfter and zero within the period.
        /// </summary>
        [DllImport("crypt32.dll")]
        public static extern int CertVerifyTimeValidity(nint pTimeToVerify,ref CERT_INFO pCertInfo); 

        [DllImport("crypt32.dll")]
        public static extern int CertFreeCertificateContext(ref CERT_CONTEXT pCertContext);

        /// <summary>
        /// Frees a pointer returned by CertCreateCertificateContext, once per created context.
        /// </summary>
        [DllImport("crypt32.dll")]
        public static extern int CertFreeCertificateContext(nint pCertContext);
        #endregion 方法
    }
}
