/*
 * Verifies a user certificate against a root certificate through CryptoAPI and reports the outcome
 * as a numeric code. VerifyUserCert checks, in order, that a provider context opens, that the root
 * certificate parses, that the user certificate's signature verifies with the root's public key,
 * that the user certificate parses, and that the current time lies within the user certificate's
 * validity period. The first failing step decides the code. Every handle opened along the way is
 * released before returning, whatever the result.
 */
using System;
using Kingdee.DRAVEZA.UESystemSer.DealShield;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    public class PKIAssist
    {
        /* 返回值：
         * 0 ：验证成功
         * 1 ：CryptAcquireContext调用失败
         * 2 ：如何通过CertCreateCertificateContext函数创建CERT_CONTEXT失败
         * 3 ：调用CryptVerifyCertificateSignature函数验证证书链的签名失败
         * 4:  ：调用函数CertVerifyTimeValidity,发现证书链无效
         * 5:  ：调用函数CertVerifyTimeValidity,发现证书链已过期
         * 6:  ：其他错误
         */
        public static readonly UInt32 SENSEPKI_ERR_SECCESS =0;
        /// <summary>
        /// The codes are static readonly rather than const, so callers compare them with == rather
        /// than using them as switch labels.
        /// </summary>
        public static readonly UInt32 SENSEPKI_ERR_CRYPTACQUIRECONTEXT_FAILED = 1;
        public static readonly UInt32 SENSEPKI_ERR_CREATE_CERT_CTX_FAILED = 2;
        public static readonly UInt32 SENSEPKI_ERR_VERIFY_CERT_SIGN_FAILED = 3;
        public static readonly UInt32 SENSEPKI_ERR_CERT_NOT_VALID = 4;
        public static readonly UInt32 SENSEPKI_ERR_CERT_EXPIRED = 5;
        public static readonly UInt32 SENSEPKI_ERR_UNKOWN = 6;
        /// <summary>
        /// 加密卡证书验证
        /// </summary>
        /// <param name="cspName">csp组件名称</param>
        /// <param name="usrCertRawdata">用户证书数据</param>
        /// <param name="usrCertLen">用户证书长度</param>
        /// <param name="rootCertRawdata">ca证书数据</param>
        /// <param name="rootCertLen">ca证书长度</param>
        /// <returns></returns>
        public static UInt32 VerifyUserCert(string cspName, byte[] usrCertRawdata, UInt32 usrCertLen, byte[] rootCertRawdata, UInt32 rootCertLen)
        {
            // The length arguments must not exceed their arrays, because the native calls read
            // that many bytes from each.
            int iResult = 0;
            UInt32 errCode = SENSEPKI_ERR_SECCESS;    // 0：成功    1：调用CryptAcquireContext函数失败    2：调用CertCreateCertificateContext失败
            //设置传入的指针初始化为NULL
            IntPtr rootNodeCertContext = IntPtr.Zero;
            IntPtr usrCertContext = IntPtr.Zero;
            UIntPtr cryptProvider = UIntPtr.Zero;
            // 验证开始
            iResult = Crypt32.CryptAcquireContext(ref cryptProvider, null, cspName, Crypt32.PROV_RSA_FULL, Crypt32.CRYPT_VERIFYCONTEXT);
            // When acquisition fails, cryptProvider stays at zero, and the release step below
            // skips it.
            if (0 == iResult)       // 返回0表示调用失败，非0表示调用成功
            {
                errCode = SENSEPKI_ERR_CRYPTACQUIRECONTEXT_FAILED;
            }
            else
            {
                rootNodeCertContext = Crypt32.CertCreateCertificateContext(Crypt32.X509_ASN_ENCODING, rootCertRawdata, rootCertLen);
                if (rootNodeCertContext == IntPtr.Zero)
                {
                    errCode = SENSEPKI_ERR_CREATE_CERT_CTX_FAILED;
                }
                else
                {
                    // The returned pointer is copied into managed CERT_CONTEXT and CERT_INFO
                    // structures to reach the root's SubjectPublicKeyInfo. The native context
                    // stays allocated until the end, where it is freed.
                    CERT_CONTEXT rootNodeCertCtx = (CERT_CONTEXT)System.Runtime.InteropServices.Marshal.PtrToStructure(rootNodeCertContext, typeof(CERT_CONTEXT));
                    CERT_INFO rootNodeCertInfo = (CERT_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(rootNodeCertCtx.pCertInfo, typeof(CERT_INFO));
                    // The signature is checked on the raw encoded user certificate before any
                    // context exists for it, so a certificate not signed by this root fails with
                    // code 3 without being parsed into a context.
                    iResult = Crypt32.CryptVerifyCertificateSignature((UIntPtr)cryptProvider, Crypt32.X509_ASN_ENCODING, usrCertRawdata, usrCertLen, ref rootNodeCertInfo.SubjectPublicKeyInfo);
                    if (0 == iResult)
                    {
                        errCode = SENSEPKI_ERR_VERIFY_CERT_SIGN_FAILED;
                    }
                    else
                    {
                        usrCertContext = Crypt32.CertCreateCertificateContext(Crypt32.X509_ASN_ENCODING, usrCertRawdata, usrCertLen);
                        if (usrCertContext == IntPtr.Zero)
                        {
                            errCode = SENSEPKI_ERR_CREATE_CERT_CTX_FAILED;
                        }
                        else
                        {
                            CERT_CONTEXT usrCertCtx = (CERT_CONTEXT)System.Runtime.InteropServices.Marshal.PtrToStructure(usrCertContext, typeof(CERT_CONTEXT));
                            CERT_INFO usrCertInfo = (CERT_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(usrCertCtx.pCertInfo, typeof(CERT_INFO));
                            // IntPtr.Zero asks for a check against the current system time. Only
                            // the user certificate's validity period is checked, not the root's.
                            iResult = Crypt32.CertVerifyTimeValidity(IntPtr.Zero, ref usrCertInfo);
                            switch (iResult)
                            {
                                // For example, a user certificate whose NotAfter has already
                                // passed yields 1, and the method returns 5.
                                case -1:
                                    errCode = SENSEPKI_ERR_CERT_NOT_VALID;
                                    break;

                                case 1:
                                    errCode = SENSEPKI_ERR_CERT_EXPIRED;
                                    break;

                                case 0:
                                    errCode = SENSEPKI_ERR_SECCESS;
                                    break;

                                default:
                                    errCode = SENSEPKI_ERR_UNKOWN;
                                    break;
                            }
                        }
                    }
                }
            }
            // 释放加密服务提供者
            if (UIntPtr.Zero != cryptProvider)
            {
                // Cleanup runs on every path, because failures only set errCode and never return
                // early. Each handle is tested against zero because the later steps may not have
                // run.
                Crypt32.CryptReleaseContext((UIntPtr)cryptProvider, 0);
                cryptProvider = UIntPtr.Zero;
            }

            // 释放证书上下文
            if (IntPtr.Zero != rootNodeCertContext)
            {
                // The two certificate contexts are freed independently, so a failure after the
                // root certificate parsed still releases the root context.
                Crypt32.CertFreeCertificateContext(rootNodeCertContext);
                rootNodeCertContext = IntPtr.Zero;
            }
            if (IntPtr.Zero != usrCertContext)
            {
                Crypt32.CertFreeCertificateContext(usrCertContext);
                usrCertContext = IntPtr.Zero;
            }
            return errCode;
        }
    }

}
