/*
 * Declares Windows CryptoAPI constants and P/Invoke bindings into advapi32.dll and Crypt32.dll,
 * which PKIAssist uses to check one certificate against a root certificate. The expected order is:
 * acquire a provider handle, build certificate contexts from encoded bytes, verify the signature
 * and the validity period, then release the provider and free every context that was created. The
 * functions return Win32 BOOL values as Int32, so zero means failure and any non-zero value means
 * success. CertVerifyTimeValidity is the exception: it returns a comparison result instead.
 */
using System;
using System.Runtime.InteropServices;
using Kingdee.DRAVEZA.UESystemSer.DealShield;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// Every member is static. The constants are static readonly fields rather than const, so they
    /// can be passed as arguments but cannot be case labels in a switch. No CharSet is given on
    /// these imports, so strings such as the provider name are marshalled as ANSI and
    /// CryptAcquireContext binds to its ANSI entry point.
    /// </summary>
    public class Crypt32
    {
        /////////////////////////////////////////////////////////////////////////////
        //验证相关API

        //-----------------------------------------------------------
        // 加密服务提供者类型
        public static readonly UInt32 PROV_RSA_FULL = 1;
        public static readonly UInt32 PROV_RSA_SIG = 2;
        public static readonly UInt32 PROV_DSS = 3;
        public static readonly UInt32 PROV_FORTEZZA = 4;
        public static readonly UInt32 PROV_MS_EXCHANGE = 5;
        public static readonly UInt32 PROV_SSL = 6;
        /// <summary>
        /// The provider type numbers have gaps (nothing between 6 and 12, and 19 is skipped), so
        /// they cannot be treated as a contiguous range or used as array indices.
        /// </summary>
        public static readonly UInt32 PROV_RSA_SCHANNEL = 12;
        public static readonly UInt32 PROV_DSS_DH = 13;
        public static readonly UInt32 PROV_EC_ECDSA_SIG = 14;
        public static readonly UInt32 PROV_EC_ECNRA_SIG = 15;
        public static readonly UInt32 PROV_EC_ECDSA_FULL = 16;
        public static readonly UInt32 PROV_EC_ECNRA_FULL = 17;
        public static readonly UInt32 PROV_DH_SCHANNEL = 18;
        public static readonly UInt32 PROV_SPYRUS_LYNKS = 20;
        public static readonly UInt32 PROV_RNG = 21;
        public static readonly UInt32 PROV_INTEL_SEC = 22;
        public static readonly UInt32 PROV_REPLACE_OWF = 23;
        public static readonly UInt32 PROV_RSA_AES = 24;

        // 创建CSP句柄标志
        public static readonly UInt32 CRYPT_VERIFYCONTEXT = 0xF0000000;
        /// <summary>
        /// These flags are bit masks and can be combined with bitwise OR. CRYPT_VERIFYCONTEXT, the
        /// flag PKIAssist passes, opens a context that needs no persisted key container, which is
        /// enough for public-key signature checks.
        /// </summary>
        public static readonly UInt32 CRYPT_NEWKEYSET = 0x00000008;
        public static readonly UInt32 CRYPT_DELETEKEYSET = 0x00000010;
        public static readonly UInt32 CRYPT_MACHINE_KEYSET = 0x00000020;
        public static readonly UInt32 CRYPT_SILENT = 0x00000040;
        public static readonly UInt32 CRYPT_DEFAULT_CONTAINER_OPTIONAL = 0x00000080;

        // 加密数据编码方式类型
        public static readonly UInt32 CRYPT_ASN_ENCODING = 0x00000001;
        public static readonly UInt32 CRYPT_NDR_ENCODING = 0x00000002;
        /// <summary>
        /// The X509 and CRYPT encoding names share the same values, and the PKCS_7 values sit in
        /// the high word. A certificate encoding and a message encoding can therefore be OR'd into
        /// one argument, for example 0x00010000 | 0x00000001 = 0x00010001.
        /// </summary>
        public static readonly UInt32 X509_ASN_ENCODING = 0x00000001;
        public static readonly UInt32 X509_NDR_ENCODING = 0x00000002;
        public static readonly UInt32 PKCS_7_ASN_ENCODING = 0x00010000;
        public static readonly UInt32 PKCS_7_NDR_ENCODING = 0x00020000;

        /// <summary>
        /// 获取一个CSP的句柄
        /// </summary>
        /// <param name="phProv">[out]新的CSP的句柄</param>
        /// <param name="szContainer">指向主键容器名的指针，这个容器名是以NULL字符结尾的字符串。有一种特殊情况是机器可以使用密钥容器名联系它们的默认容器
        /// 这种情况下，这个参数设置为NULL或包含了返回的CSP句柄可以使用的密钥容器名。
        /// 不是所有的CSP都支持使用密钥容器名，但是，如果密钥容器名被传入CryptAcquireContext的szContainer参数并且不等于NULL或者"",则返回值为FALSE并且
        /// 调用GetLastError函数返回一个NTE_BAD_FLAGS.
        /// 但是，如果CRYPT_VERIFYCONTEXT标志被设置，这个参数一定要是NULL</param>
        /// <param name="szProvider">指向包含CSP名称的以NULL字符结尾的字符串指针</param>
        /// <param name="dwProvType">CSP类型，它必须和指定的szProvider相匹配</param>
        /// <param name="dwFlags">4个可选标志</param>
        /// <returns>FALSE失败，TRUE成功</returns>
        [DllImport("advapi32.dll")]
        public static extern Int32 CryptAcquireContext(
                            ref UIntPtr phProv,
                            String szContainer,
                            String szProvider,
                            UInt32 dwProvType,
                            UInt32 dwFlags);

        // 释放CSP的句柄
        /// <summary>
        /// 释放CSP的句柄
        /// </summary>
        /// <param name="hProv">释放的CSP的句柄，这个句柄是用CryptAcquireContext创建并返回</param>
        /// <param name="dwFlags">标志的这个参数被保留用于将来使用，总是设置为0</param>
        /// <returns>FLASE失败，其他成功</returns>
        [DllImport("advapi32.dll")]
        public static extern Int32 CryptReleaseContext( UIntPtr hProv, UInt32 dwFlags);


        // 由已经存在的编码后的数据创建证书上下文
        /// <summary>
        /// 由已经存在的编码后的数据创建证书上下文
        /// </summary>
        /// <param name="dwCertEncodingType">证书编码方式类型，有2种：CRYPT_ASN_ENCODING或CRYPT_NDR_ENCODING</param>
        /// <param name="pbCertEncoded">证书编码后的数据</param>
        /// <param name="cbCertEncoded">证书长度</param>
        /// <returns>返回新创建的证书上下文</returns>
        [DllImport("Crypt32.dll")]
        public static extern IntPtr CertCreateCertificateContext(
                        UInt32 dwCertEncodingType,
                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2),
                        In]byte[] pbCertEncoded, UInt32 cbCertEncoded
                          );

        // 验证证书的签名
        /// <summary>
        /// 验证证书的签名
        /// </summary>
        /// <param name="hCryptProv">CSP的句柄</param>
        /// <param name="dwCertEncodingType">编码方式，可选类型：CRYPT_ASN_ENCODING或CRYPT_NDR_ENCODING</param>
        /// <param name="pbEncoded">编码后的证书数据</param>
        /// <param name="cbEncoded">编码后的证书长度</param>
        /// <param name="pPublicKey">公钥信息</param>
        /// <returns>FALSE签名不可信任，其他签名可以相信</returns>
        [DllImport("Crypt32.dll")]
        public static extern Int32 CryptVerifyCertificateSignature
                                    (
                                    UIntPtr hCryptProv,                 //CSP句柄
                                    UInt32 dwCertEncodingType,          //编码类型
                                    [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3),//编码数据
                                    In]byte[] pbEncoded,
                                    UInt32 cbEncoded,
                                    ref CERT_PUBLIC_KEY_INFO pPublicKey//公钥信息
                                    );

        //验证证书的有效性
        /// <summary>
        /// 验证证书的有效性
        /// </summary>
        /// <param name="pTimeToVerify">验证时定义时间，如果将此参数设置为NULL，将使用当前时间</param>
        /// <param name="pCertInfo">证书信息</param>
        /// <returns>返回值 *pTimeToVerify较早于证书的NotBefore时间，返回-1，否则为0。TRUE有效</returns>
        /// <returns>返回值 *pTimeToVerify较证书的NotAfter时间更晚，返回1，否则为0。FALSE过期</returns>
        [DllImport("Crypt32.dll")]
        public static extern Int32 CertVerifyTimeValidity(
                                        ref FILETIME pTimeToVerify,
                                        ref CERT_INFO pCertInfo);

        /// <summary>
        /// This overload takes the time as a raw pointer so IntPtr.Zero can be passed, and the API
        /// then compares against the current system time. PKIAssist calls it that way. The ref
        /// FILETIME overload above always supplies an explicit time.
        /// </summary>
        [DllImport("Crypt32.dll")]
        public static extern Int32 CertVerifyTimeValidity(
                                        IntPtr pTimeToVerify,
                                        ref CERT_INFO pCertInfo);

        [DllImport("Crypt32.dll")]
        public static extern Int32 CertFreeCertificateContext(
                                ref CERT_CONTEXT pCertContext
                                );

        /// <summary>
        /// This pointer overload accepts the IntPtr returned by CertCreateCertificateContext
        /// directly and is the one PKIAssist calls. Each created context is freed once, and
        /// PKIAssist then resets its pointer to IntPtr.Zero.
        /// </summary>
        [DllImport("Crypt32.dll")]
        public static extern Int32 CertFreeCertificateContext(
                               IntPtr pCertContext
                               );
    }
}
