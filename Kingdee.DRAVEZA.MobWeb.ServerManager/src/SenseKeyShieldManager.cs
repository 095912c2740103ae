/*
 * Authenticates a hardware lock through the native ss_s4_runtime bindings, then reads and writes
 * license text stored on it, all through one lazily created instance. IsKeyShieldValid runs the
 * handshake in a fixed order: initialise, enumerate, log in, read a 128-byte file status and the
 * device certificate, have the device sign a hash of its serial and that status plus a fresh
 * random nonce, then check the certificate chain against the embedded root and the signature
 * against the device certificate. The login handle is kept in m_SenseHandle and shared by the read
 * and write methods, which stop at once while it is zero, so a successful login must come first.
 * Any caught exception logs out and zeroes the handle, and the serial taken from the certificate
 * is published as the hardware ID only after every check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

using System.Runtime.InteropServices;
using System.Management;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    public class SenseKeyShieldManager : IKeyShieldManager
    {
        /// <summary>
        /// Native runtime file whose embedded signature IsKeyShieldLibrayValid checks by name, so
        /// it is looked up relative to the process's search path rather than a full path.
        /// </summary>
        private  const string SENSE_FILENAME = "ss_s4_runtime.dll";

        /// <summary>
        /// Serial read from the device certificate; IsKeyShieldValid clears it on entry and sets it
        /// only at the very end, so it is empty after any failed check.
        /// </summary>
        private string m_ShieldHardID;

        public string ShieldHardID
        {
            get { return m_ShieldHardID; }
            set { m_ShieldHardID = value; }
        }


        #region 构造函数
        /// <summary>
        /// Private so that instances come only from GetInstance.
        /// </summary>
        private SenseKeyShieldManager()
        { 
        }
        #endregion

        #region 单实例
        //单实例
        private static SenseKeyShieldManager m_SenseMan = null;
        /// <summary>
        /// 获得深思管理器的唯一实例
        /// </summary>
        /// <returns></returns>
        public static SenseKeyShieldManager GetInstance()
        {

            // The first call creates the instance under tempObj; later calls return the cached
            // one.
            if (m_SenseMan == null)
            {
                lock (tempObj)
                {
                    m_SenseMan = new SenseKeyShieldManager();
                }
            }

            return m_SenseMan;
        }
        /// <summary>
        /// Lock object used when the shared instance is created.
        /// </summary>
        public static readonly object tempObj = new Object();
        #endregion

        #region 深思提供
        /// <summary>
        /// Win32 MessageBox, used by CallBackFunc to show runtime notifications.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int MessageBox(int h, string m, string c, int type);
        /// <summary>
        /// Decodes a zero-terminated byte buffer with the system ANSI code page. For a 10-byte
        /// buffer whose first zero byte is at index 3, only bytes 0 to 2 are decoded; with no zero
        /// byte the whole array is used.
        /// </summary>
        private static string GetString(byte[] bs)
        {
            // find 0
            int index = 0;
            for (int i = 0; i < bs.Length; ++i)
            {
                if (0 == bs[i])
                {
                    break;
                }
                index++;
            }



            return System.Text.Encoding.Default.GetString(bs, 0, index);
        }


        /// <summary>
        /// Formats the first bsLen bytes as "0x" hex pairs separated by spaces, so bytes 0x0A and
        /// 0xFF give "0x0A 0xFF " with a trailing space; bsLen must not exceed bs.Length.
        /// </summary>
        private static string HexToString(byte[] bs, int bsLen)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bsLen; ++i)
                sb.Append("0x").Append(bs[i].ToString("X2")).Append(" ");

            return sb.ToString();



        }

        /// <summary>
        /// Parses a hex string two characters per byte, so "0A1B" becomes { 0x0A, 0x1B }.
        /// Odd-length input returns null, and a non-hex pair makes Convert.ToByte throw
        /// FormatException.
        /// </summary>
        private static byte[] StringToHex(string str)
        {
            if (0 != str.Length % 2)
                return null;

            byte[] bs = new byte[str.Length / 2];

            for (int i = 0, j = 0; i < str.Length; i += 2, ++j)
            {
                string tmp = str.Substring(i, 2);
                bs[j] = Convert.ToByte(tmp, 16);
            }

            return bs;
        }


        /// <summary>
        /// Takes the 16 characters that follow "DEVICEID-" in the certificate's subject name.
        /// IsKeyShieldValid turns those 16 hex characters into the 8 key-serial bytes that
        /// GetDataToSignAndVerify requires.
        /// </summary>
        private static string GetKeySNFromCert(byte[] cert)
        {
            string result = string.Empty;
            // The device certificate buffer is fixed at 1024 bytes, so any unfilled tail is passed
            // to the parser along with the certificate.
            X509Certificate2 keyCert = new X509Certificate2(cert);
            string certName = keyCert.SubjectName.Name;
            // Substring throws ArgumentOutOfRangeException if fewer than 16 characters follow the
            // marker; the caller's catch block turns that into a failed check.
            result = certName.Substring(certName.IndexOf("DEVICEID-") + "DEVICEID-".Length, 16);

            return result;
        }


        /// <summary>
        /// Checks three links in order and stops at the first failure: the root certificate against
        /// itself, the device CA against the root, and the device certificate against the device
        /// CA. Returns "OK" on success, otherwise a message naming the failed step or the exception
        /// text, which callers compare to "OK" without regard to case.
        /// </summary>
        private static string VerifyCertChain(byte[] deviceCert, byte[] deviceCACert)
        {
            uint rv = 0;
            string provName = "Microsoft Enhanced Cryptographic Provider v1.0";

            try
            {
                // The root of trust is the certificate compiled into _rootCertData, not anything
                // read from the device.
                X509Certificate2 rootCaCert = new X509Certificate2(_rootCertData);
                X509Certificate2 devCaCert = new X509Certificate2(deviceCACert);
                X509Certificate2 devCert = new X509Certificate2(deviceCert);

                // Passing the root as both subject and issuer checks that it is correctly
                // self-signed.
                rv = PKIAssist.VerifyUserCert(provName, rootCaCert.RawData, (uint)rootCaCert.RawData.Length,
                    rootCaCert.RawData, (uint)rootCaCert.RawData.Length);
                if (PKIAssist.SENSEPKI_ERR_SECCESS != rv)
                    return string.Format("verify root CA cert failed. (0x{0})", rv);

                rv = PKIAssist.VerifyUserCert(provName, devCaCert.RawData, (uint)devCaCert.RawData.Length,
                    rootCaCert.RawData, (uint)rootCaCert.RawData.Length);
                if (PKIAssist.SENSEPKI_ERR_SECCESS != rv)
                    return string.Format("verify device CA cert failed. (0x{0})", rv);

                // Only this message formats the status code with X8; the two before print it in
                // plain decimal.
                rv = PKIAssist.VerifyUserCert(provName, devCert.RawData, (uint)devCert.RawData.Length,
                    devCaCert.RawData, (uint)devCaCert.RawData.Length);
                if (PKIAssist.SENSEPKI_ERR_SECCESS != rv)
                    return string.Format("verify device cert failed. (0x{0})", rv.ToString("X8"));
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return "OK";
        }

        /// <summary>
        /// Builds the two forms of the challenge. The shared core is the first 16 bytes of
        /// SHA-1(keySN || pubData), followed by the 16-byte nonce. dataToSign is that 32-byte core;
        /// dataForVerify puts the ANSI bytes of the flag text in front of it. Any input of the
        /// wrong length (8, 128 or 16 bytes) returns false with both outputs null.
        /// </summary>
        private static bool GetDataToSignAndVerify(byte[] keySN, byte[] pubData, byte[] rand,
            out byte[] dataToSign, out byte[] dataForVerify)
        {
            // Both outputs are nulled first, so a false result never leaves stale buffers in the
            // caller.
            dataToSign = null;
            dataForVerify = null;

            // params check
            if (8 != keySN.Length || 128 != pubData.Length || 16 != rand.Length)
                return false;

            // preparing
            byte[] flag = System.Text.Encoding.Default.GetBytes("SENSELOCK".ToUpper());
            // 8 serial bytes plus 128 status bytes give a 136-byte hash input.
            byte[] temp = new byte[keySN.Length + pubData.Length];
            keySN.CopyTo(temp, 0);
            pubData.CopyTo(temp, keySN.Length);

            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            // SHA-1 yields 20 bytes, and only the first 16 are kept as the challenge core.
            byte[] src = sha1.ComputeHash(temp);
            temp = new byte[16];
            Array.Copy(src, 0, temp, 0, 16);

            // for sign device
            dataToSign = new byte[temp.Length + rand.Length];
            // The device receives hash core then nonce: 16 + 16 = 32 bytes.
            temp.CopyTo(dataToSign, 0);
            rand.CopyTo(dataToSign, temp.Length);

            // for Verify signature
            dataForVerify = new byte[flag.Length + temp.Length + rand.Length];
            // The flag text is 9 ASCII characters, so dataForVerify is 9 + 16 + 16 = 41 bytes, and
            // the signature check passes only if the device's signature covers this flag-prefixed
            // form.
            flag.CopyTo(dataForVerify, 0);
            temp.CopyTo(dataForVerify, flag.Length);
            rand.CopyTo(dataForVerify, flag.Length + temp.Length);

            return true;

        }


        /// <summary>
        /// Checks an RSA PKCS#1 signature with SHA-1 over srcData, using the device certificate's
        /// public key. Returns "OK" on success, otherwise a short message or the exception text.
        /// </summary>
        private static string VerifySign(byte[] deviceCert, byte[] srcData, byte[] sign)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(deviceCert);

                // The cast throws InvalidCastException for a non-RSA key; the catch block returns
                // that text as the failure message.
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
                if (!rsa.VerifyData(srcData, new SHA1CryptoServiceProvider(), sign))
                    return "verify sign by device cert failed.";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return "OK";
        }

        #region 关于证书的代码 --其实是一段
        /// <summary>
        /// 根证书的内容
        /// </summary>
        private static readonly byte[] _rootCertData = new Byte[]{
            0x30, 0x82, 0x03, 0x17, 0x30, 0x82, 0x01, 0xFF, 0xA0, 0x03, 0x02, 0x01, 0x02, 0x02, 0x10, 0x5E,
            0x68, 0xE7, 0x4C, 0x4E, 0x19, 0xCF, 0x9B, 0x49, 0x5D, 0x74, 0x84, 0x03, 0x9A, 0x6F, 0x7C, 0x30,
            0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x05, 0x05, 0x00, 0x30, 0x1E,
            0x31, 0x1C, 0x30, 0x1A, 0x06, 0x03, 0x55, 0x04, 0x03, 0x13, 0x13, 0x53, 0x65, 0x6E, 0x73, 0x65,
            0x53, 0x68, 0x69, 0x65, 0x6C, 0x64, 0x20, 0x52, 0x6F, 0x6F, 0x74, 0x20, 0x43, 0x41, 0x30, 0x1E,
            0x17, 0x0D, 0x31, 0x35, 0x30, 0x36, 0x30, 0x35, 0x30, 0x39, 0x32, 0x35, 0x35, 0x37, 0x5A, 0x17,
            0x0D, 0x32, 0x35, 0x30, 0x36, 0x30, 0x35, 0x30, 0x39, 0x33, 0x35, 0x35, 0x37, 0x5A, 0x30, 0x1E,
            0x31, 0x1C, 0x30, 0x1A, 0x06, 0x03, 0x55, 0x04, 0x03, 0x13, 0x13, 0x53, 0x65, 0x6E, 0x73, 0x65,
            0x53, 0x68, 0x69, 0x65, 0x6C, 0x64, 0x20, 0x52, 0x6F, 0x6F, 0x74, 0x20, 0x43, 0x41, 0x30, 0x82,
            0x01, 0x22, 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05,
            0x00, 0x03, 0x82, 0x01, 0x0F, 0x00, 0x30, 0x82, 0x01, 0x0A, 0x02, 0x82, 0x01, 0x01, 0x00, 0xDE,
            0x97, 0xBA, 0xB2, 0x18, 0xA2, 0xA9, 0xD9, 0x01, 0xCB, 0x2F, 0xEE, 0xF3, 0xA7, 0x46, 0xE1, 0x91,
            0x07, 0x4A, 0x55, 0x52, 0x70, 0x32, 0x07, 0xE0, 0xF5, 0x81, 0xCA, 0x6D, 0xF6, 0xD4, 0xB6, 0x08,
            0x47, 0xA5, 0x82, 0x38, 0x4C, 0x78, 0x28, 0xB0, 0xB4, 0x3F, 0x95, 0x8D, 0xFF, 0x3A, 0x45, 0xA4,
            0xB2, 0xFB, 0x5E, 0x82, 0xD5, 0xDF, 0x1B, 0x9A, 0xC8, 0x74, 0xF9, 0xED, 0x5E, 0x2F, 0xAF, 0xBC,
            0x40, 0x2C, 0xE5, 0x36, 0x21, 0xFA, 0x78, 0x0C, 0x4A, 0x20, 0x49, 0x45, 0x6C, 0x48, 0x1E, 0x79,
            0x63, 0x5C, 0x9F, 0x6D, 0x7A, 0x34, 0x0E, 0x46, 0x94, 0xDC, 0x56, 0xE2, 0xE7, 0x2C, 0x61, 0x6C,
            0x0A, 0x3F, 0x43, 0x38, 0x5A, 0x70, 0x3E, 0x47, 0x3C, 0xD7, 0x65, 0x13, 0x6B, 0x52, 0x94, 0x6E,
            0x89, 0xD7, 0x41, 0xFF, 0x74, 0xD8, 0x6B, 0x17, 0x53, 0x75, 0x39, 0x6C, 0xFF, 0xCE, 0x6B, 0x3F,
            0x54, 0x90, 0xCF, 0x4F, 0x4B, 0x97, 0x3A, 0xA7, 0xD9, 0x0C, 0xFE, 0x6C, 0xBC, 0x67, 0x1F, 0x70,
            0x0E, 0xC4, 0xE8, 0xA6, 0xE2, 0x6B, 0xCD, 0x8A, 0xBE, 0x5A, 0xE3, 0xD3, 0x4C, 0x14, 0x93, 0xE5,
            0x73, 0x5B, 0xEB, 0x40, 0xCC, 0xDE, 0x7E, 0x80, 0x81, 0x9D, 0x94, 0x56, 0x1B, 0x19, 0x23, 0xB6,
            0x09, 0x73, 0x69, 0xD8, 0xBB, 0x5A, 0x2C, 0x16, 0xF9, 0xC4, 0x37, 0xA9, 0xC3, 0x09, 0x5B, 0x89,
            0x92, 0xEC, 0xBA, 0x4E, 0x10, 0x0E, 0xC5, 0x31, 0xBA, 0x5D, 0x78, 0x5F, 0xE8, 0xDA, 0x62, 0x79,
            0xA8, 0x8A, 0xFD, 0x13, 0x31, 0x2C, 0xDE, 0x49, 0x62, 0x33, 0xDE, 0x0D, 0x60, 0xB7, 0x6D, 0x8D,
            0x23, 0xA4, 0x57, 0x68, 0x49, 0x98, 0x34, 0x61, 0x09, 0x00, 0xAB, 0x49, 0x0B, 0x1D, 0xB9, 0x2E,
            0x13, 0x19, 0xD1, 0x6F, 0x3E, 0x7E, 0x2B, 0xDA, 0xDE, 0x6F, 0x61, 0x07, 0x85, 0xD0, 0xAB, 0x02,
            0x03, 0x01, 0x00, 0x01, 0xA3, 0x51, 0x30, 0x4F, 0x30, 0x0B, 0x06, 0x03, 0x55, 0x1D, 0x0F, 0x04,
            0x04, 0x03, 0x02, 0x01, 0x86, 0x30, 0x0F, 0x06, 0x03, 0x55, 0x1D, 0x13, 0x01, 0x01, 0xFF, 0x04,
            0x05, 0x30, 0x03, 0x01, 0x01, 0xFF, 0x30, 0x1D, 0x06, 0x03, 0x55, 0x1D, 0x0E, 0x04, 0x16, 0x04,
            0x14, 0x87, 0xB0, 0x4B, 0x3F, 0xC1, 0x4D, 0xD7, 0x8D, 0x60, 0xB6, 0x35, 0x85, 0xC0, 0xC5, 0x82,
            0x12, 0xC3, 0xE9, 0x24, 0xDE, 0x30, 0x10, 0x06, 0x09, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37,
            0x15, 0x01, 0x04, 0x03, 0x02, 0x01, 0x00, 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7,
            0x0D, 0x01, 0x01, 0x05, 0x05, 0x00, 0x03, 0x82, 0x01, 0x01, 0x00, 0x96, 0x3B, 0x7A, 0x9B, 0xD0,
            0xE7, 0xC4, 0x4F, 0xF4, 0xE1, 0xAE, 0x61, 0x21, 0xCC, 0x23, 0xE9, 0x42, 0x14, 0x89, 0x92, 0xB3,
            0xCE, 0xE2, 0x23, 0x9B, 0x24, 0x58, 0x39, 0x1D, 0x00, 0x09, 0xCE, 0xC6, 0x32, 0xC7, 0x41, 0xF3,
            0x72, 0x91, 0xEF, 0x6F, 0x89, 0xDB, 0x90, 0xC1, 0x5D, 0x45, 0xB1, 0xD4, 0xE7, 0x71, 0xD9, 0xF7,
            0x15, 0x23, 0x17, 0x8E, 0xDD, 0x9B, 0xE1, 0x3A, 0x5A, 0xAC, 0x87, 0xF4, 0x4E, 0xAF, 0xCF, 0x46,
            0xE6, 0x36, 0x20, 0x0B, 0x40, 0x27, 0x3C, 0xCF, 0xD3, 0x27, 0x07, 0x75, 0x94, 0xDB, 0x3C, 0x28,
            0xBF, 0x6F, 0x5C, 0xCF, 0x04, 0xB1, 0x2E, 0xB4, 0x54, 0x13, 0x2A, 0x4E, 0xCF, 0xFA, 0x50, 0x25,
            0xF2, 0xB1, 0x66, 0x6E, 0xEB, 0xB7, 0x98, 0x69, 0x0A, 0x76, 0x61, 0xAD, 0xCC, 0x2F, 0xA9, 0x97,
            0x06, 0x1C, 0x69, 0xAA, 0x76, 0x65, 0x74, 0x24, 0x9B, 0x66, 0xF9, 0x83, 0x3A, 0xC4, 0x65, 0xDE,
            0x0C, 0x73, 0xF7, 0x3D, 0xCA, 0x1E, 0xF6, 0x91, 0x0D, 0x6B, 0xD7, 0x77, 0x5D, 0x59, 0x2B, 0xFB,
            0xFE, 0x89, 0xE4, 0x59, 0x92, 0xDD, 0xBA, 0xAF, 0x46, 0x8B, 0xBE, 0x82, 0xCC, 0xC5, 0x56, 0xFE,
            0x75, 0xAF, 0x14, 0xE6, 0x61, 0x31, 0xC0, 0x2C, 0x83, 0xDF, 0x5A, 0x93, 0x7A, 0x4C, 0xC1, 0x1A,
            0x1C, 0x6C, 0xC6, 0x91, 0xC2, 0xFA, 0x8F, 0x41, 0x7C, 0x0E, 0x2B, 0x76, 0x5D, 0x4C, 0x92, 0x0E,
            0xAC, 0x62, 0xE3, 0xB7, 0x28, 0x4A, 0xBA, 0xAD, 0x93, 0x96, 0xFE, 0xA6, 0x7B, 0x78, 0xBC, 0x92,
            0x64, 0x4E, 0x4C, 0x93, 0xEB, 0x1F, 0xED, 0x73, 0x95, 0x5E, 0xD4, 0xAA, 0x0F, 0xDA, 0x3C, 0x86,
            0x4F, 0xD2, 0xD3, 0x72, 0xBC, 0xFE, 0x63, 0xD2, 0x88, 0x93, 0xF8, 0xA7, 0xBF, 0x44, 0xCA, 0x3E,
            0x0C, 0x63, 0x95, 0x4B, 0xDF, 0xC5, 0x22, 0x11, 0xCF, 0x7D, 0x13
        }; 
        #endregion


        #endregion

        #region 校验深思组件的数字签名
        /// <summary>
        /// 判断深思组件ss_s4_runtime.dll是否合法
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool IsKeyShieldLibrayValid(string filePath,out string errMsg)
        {
            // The result is only true or false, and errMsg stays empty even when the check fails.
            errMsg = string.Empty;
            // WinTrust checks the Authenticode signature embedded in the runtime file named by
            // SENSE_FILENAME.
            if (!WinTrust.VerifyEmbeddedSignature(SENSE_FILENAME))
            {
                Console.WriteLine("校验深思组件{0}失败\n", SENSE_FILENAME);
                return false;
            }
          
            return true;
        }


        #endregion

        /// <summary>
        /// Login handle shared by every read and write method. It is set in IsKeyShieldValid after
        /// login and reset to zero whenever a catch block logs out.
        /// </summary>
        private  IntPtr m_SenseHandle = IntPtr.Zero;

        /// <summary>
        /// Size of the buffers used for device enumeration and for the hardware info query.
        /// </summary>
        static readonly int BIG_BUFFER_SIZE = 2048;

        /// <summary>
        /// Notification callback handed to the runtime at init. It shows the message code and
        /// wparam as 8-digit hex and lparam as an ANSI string in a box of type 4, which in Win32 is
        /// a Yes/No box. It returns 0 whatever the user picks, and exceptions are only written to
        /// the console.
        /// </summary>
        private static uint CallBackFunc(uint message, IntPtr wparam, IntPtr lparam)
        {
            try
            {
                // ToInt32 throws OverflowException on a 64-bit pointer that does not fit in 32
                // bits; the catch below absorbs it.
                int i = wparam.ToInt32();
                string str = Marshal.PtrToStringAnsi(lparam);
                string tips =
                    string.Format("message:0x{0}, wparam:0x{1}, lparam:{2}", message.ToString("X8"), i.ToString("X8"),
                        str);
                MessageBox(0, tips, "Tips", 0x00000004);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return 0;
        }



        #region IKeyShieldManager 成员


        /// <summary>
        /// 判断安全锁是否合法
        /// </summary>
        /// <returns></returns>
        public CheckResultType IsKeyShieldValid(out string errMsg)
        {
            // Every failure path returns Continue with errMsg set; only a full pass reaches
            // Success.
            errMsg = string.Empty;
            uint rv = ss_s4_runtime.S4_SUCCESS;
            // Cleared first so that a failed check never leaves an ID from an earlier success.
            m_ShieldHardID = "";
            uint timeout = 0;

            try
            {
                #region 初始化加密锁
                ST_INIT_PARAM param = new ST_INIT_PARAM();
                param.version = 0;
                // The delegate goes to native code; the runtime may call it back later.
                param.pfn = CallBackFunc;
                param.timeout = timeout;
                rv = ss_s4_runtime.ss_lock_init(ref param);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    errMsg = string.Format("深思安全锁ss_lock_init失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }

                #endregion

                #region 搜索硬件 int SS_LOCK_EnumDev(char *const cpFilterJson, uint8_t *const bufOut, uint32_t const bufOutlen);

                string filterJson = ("{\"DEV-ID\":\"535A4A44\"}");
                // The enumeration result lands in this buffer, but only the return code decides
                // whether the check goes on.
                byte[] buffer = new byte[BIG_BUFFER_SIZE];
                rv = ss_s4_runtime.ss_lock_enum(filterJson, buffer, (uint)BIG_BUFFER_SIZE);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    errMsg = string.Format("深思安全锁ss_lock_enum失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }

                #endregion

                #region 登录加密锁
                IntPtr lockHandle = IntPtr.Zero;
                string lockLoginParam = ("{\"USERPIN\":\"12345678\", \"DEV-ID\":\"535A4A44\", \"BID\":\"KINGDEE!\"}");
                // On success the runtime fills lockHandle, which then becomes the shared
                // m_SenseHandle used by every later step and by the read and write methods.
                rv = ss_s4_runtime.ss_lock_login(lockLoginParam, ref lockHandle);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    errMsg = string.Format("深思安全锁ss_lock_login失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }
                m_SenseHandle = lockHandle;
                #endregion

                #region 查询加密锁状态 int SS_LOCK_GetEFStatus(SS_HANDLE hHandle, char *const cpFileId, uint8_t *const pBuffer02, uint32_t const dwBufferLen02);
                byte[] pBuffer02 = new byte[128];

                string efPath = "1109";
                // The 128 bytes returned here are the pubData that goes into the challenge hash,
                // and 128 is the exact length GetDataToSignAndVerify demands.
                rv = ss_s4_runtime.ss_lock_get_ef_status(m_SenseHandle, efPath, pBuffer02,
                 128);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    errMsg = string.Format("深思安全锁ss_lock_get_ef_status失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }
                #endregion

                #region 获取加密锁设备证书
                uint maxDevCertLen = 1024;
                byte[] devCertBuffer = new byte[maxDevCertLen];
                rv = ss_s4_runtime.ss_lock_get_device_cert(m_SenseHandle, devCertBuffer,
                    maxDevCertLen);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    errMsg = string.Format("深思安全锁ss_lock_get_device_cert失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }
                #endregion

                #region 获取key硬ID
                string keySNStr = GetKeySNFromCert(devCertBuffer);
                // This branch reports the status code of the previous successful call, which is
                // the success code.
                if (string.IsNullOrEmpty(keySNStr))
                {
                    errMsg = string.Format("深思安全锁ss_lock_get_sn失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }

                #endregion

                #region 随机数
                byte[] random = new byte[16];
                // A new 16-byte random nonce on every check, so a signature captured from one
                // check cannot pass as the signature for another.
                new RNGCryptoServiceProvider().GetBytes(random);

                #endregion

                #region 生成待签名的数据

                // 16 hex characters become 8 bytes; an odd-length serial yields null and stops the
                // check here.
                byte[] keySNBytes = StringToHex(keySNStr);
                if (null == keySNBytes)
                {
                    errMsg = string.Format("深思安全锁convert Key SN失败 \n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }


                byte[] dataToSign, dataForVerify;
                bool blr = GetDataToSignAndVerify(keySNBytes, pBuffer02, random,
                    out dataToSign, out dataForVerify);


                // The null tests repeat what blr already shows, because the helper nulls both
                // outputs whenever it returns false.
                if (!blr || dataToSign == null || null == dataForVerify)
                {
                    errMsg = string.Format("深思安全锁GetDataToSignAndVerify失败 \n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }

                #endregion



                #region 设备签名 int SS_FW_ECC_SignDevice(void *hDevice, const uint8_t *const bufIn, uint32_t const bufIn_len, uint8_t *const bufOut, uint32_t *const bufOut_len);
                byte[] signature = new byte[256];
                uint ulSigLen = 256;
                // The device signs the 32-byte dataToSign; on return ulSigLen holds the real
                // signature length, at most 256.
                rv = ss_s4_runtime.ss_rsa_sign_device(m_SenseHandle,
                    dataToSign, (uint)dataToSign.Length,
                    signature, ref ulSigLen);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    errMsg = string.Format("深思安全锁ss_rsa_sign_device失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }
                // clip signatur by actual size
                byte[] signature2 = new byte[ulSigLen];
                // Trims the signature to the length the device reported, because VerifyData needs
                // the exact signature bytes.
                Array.Copy(signature, 0, signature2, 0, ulSigLen);
                #endregion

                #region 读取设备证书的CA证书
                uint maxDevCACertLen = 2048;
                byte[] devCACert = new byte[maxDevCACertLen];
                int iKeyContainer = -1;
                // Reads 2048 bytes from container -1 at offset 0 as the device CA certificate; the
                // whole buffer, including any unfilled tail, is handed to the certificate parser.
                rv = ss_s4_runtime.ss_lock_read_data(m_SenseHandle, iKeyContainer, 0, maxDevCACertLen,
                    devCACert);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    errMsg = string.Format("深思安全锁ss_lock_read_data失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }
                #endregion



                #region 获取深思鼎盛硬件信息
                byte[] pbufInfo = new byte[BIG_BUFFER_SIZE];
                // Only the return code of this info query matters to the check.
                rv = ss_s4_runtime.ss_lock_get_info(m_SenseHandle,
                        pbufInfo, (uint)BIG_BUFFER_SIZE);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    errMsg = string.Format("深思安全锁ss_lock_get_info失败 (0x{0})\n", rv.ToString("X8"));
                    return CheckResultType.Continue;
                }
                #endregion

                #region 验证证书链
                // The chain must verify before the signature, because the signature check trusts
                // the public key in devCertBuffer.
                string chkResult = VerifyCertChain(devCertBuffer, devCACert);

                if (!chkResult.ToUpper().Equals("OK"))
                {
                    errMsg = string.Format("深思安全锁VerifyCertChain失败 {0}\n", chkResult);
                    return CheckResultType.Continue;
                }
                #endregion

                #region 验证签名


                // Checks the signature against the flag-prefixed form, not the 32 bytes the device
                // was given.
                chkResult = VerifySign(devCertBuffer, dataForVerify, signature2);

                if (!chkResult.ToUpper().Equals("OK"))
                {
                    errMsg = string.Format("深思安全锁VerifySign失败 {0}\n", chkResult);
                    return CheckResultType.Continue;
                }


                #endregion

                // Reached only after every step succeeds, so a non-empty ID means the whole
                // handshake passed.
                m_ShieldHardID = keySNStr;
            }
            catch (Exception ex)
            {
                // Any exception ends the session: the handle is logged out and zeroed, so the read
                // and write methods stop until the next successful login.
                ss_s4_runtime.ss_lock_logout(m_SenseHandle);
                m_SenseHandle = IntPtr.Zero;
                errMsg = ex.Message;
                return CheckResultType.Continue;
            }

            return CheckResultType.Success;
        }


        /// <summary>
        /// 读取加密锁的id
        /// </summary>
        /// <returns></returns>
        public string GetKeyShieldID()
        {
            // Empty until IsKeyShieldValid succeeds.
            return m_ShieldHardID;

        }

        /// <summary>
        /// 读取加密锁的数据
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public string ReadShieldValue(ReadWriteType rwType, out string msg)
        {

            msg = string.Empty;

            // Requires a handle from a successful IsKeyShieldValid login, or one not yet cleared
            // by a logout.
            if (m_SenseHandle == IntPtr.Zero)
            {
                msg = "深思安全锁写入License失败：没有句柄";
                return "";
            }

            try
            {
                uint rv = ss_s4_runtime.S4_SUCCESS;
                int bufLen;
                int offSet;

                // KeyShieldController maps the slot type to its byte length and offset inside
                // container 0x110A.
                KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
                byte[] licData;
                int keyContainer = 0x0000110A;

                #region 从加密锁读数据

                // The buffer is exactly the slot length, so the returned string covers the whole
                // slot, including any unused bytes.
                licData = new byte[bufLen];
                rv = ss_s4_runtime.ss_lock_read_data(m_SenseHandle, keyContainer, (uint)offSet, (uint)bufLen,
                    licData);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    msg = string.Format("深思安全锁ss_lock_read_data失败 (0x{0})\n", rv.ToString("X8"));
                    return "";
                }
                #endregion

                // Decodes every byte of the slot with the ANSI code page, so zero bytes in unused
                // space become '\0' characters in the result.
                return System.Text.Encoding.Default.GetString(licData);

            }
            catch (Exception ex)
            {
                // Logs out and zeroes the shared handle, so a read failure by exception also ends
                // the session for the other methods.
                ss_s4_runtime.ss_lock_logout(m_SenseHandle);
                m_SenseHandle = IntPtr.Zero;
                msg = ex.Message;
                return "";
            }
        }


        /// <summary>
        /// 把数据写入到锁里面
        /// </summary>
        /// <param name="shieldValue"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool WriteShieldValue(ReadWriteType rwType, string shieldValue, out string msg)
        {
            msg = string.Empty;

            // Needs the same live handle as the read path.
            if (m_SenseHandle == IntPtr.Zero)
            {
                msg = "深思安全锁写入License失败：没有句柄";
                return false;
            }
            
            try
            {
                uint rv = ss_s4_runtime.S4_SUCCESS;
                int bufLen;
                int offSet;
                // Only the offset is used here; the write size comes from the encoded value
                // itself, not from the slot length.
                KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
                // The ANSI code page must match the one ReadShieldValue decodes with, or the text
                // will not read back the same.
                byte[]  licData = System.Text.Encoding.Default.GetBytes(shieldValue);
                int keyContainer = 0x0000110A;

                #region 写数据到加密锁
                // Writes into container 0x110A at the slot's offset, the same place
                // ReadShieldValue reads.
                rv = ss_s4_runtime.ss_lock_write_data(m_SenseHandle, keyContainer, (uint)offSet, (uint)licData.Length, licData);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    msg = string.Format("深思安全锁ss_lock_write_data失败 (0x{0})\n", rv.ToString("X8"));
                    return false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                // An exception logs out and zeroes the shared handle, just as in the other
                // methods.
                ss_s4_runtime.ss_lock_logout(m_SenseHandle);
                m_SenseHandle = IntPtr.Zero;
                
                return false;
            }

           
            return true;
        }

        public string ReadShieldLicValue(ReadWriteType rwType, out string msg)
        {
            // Reads the full license from container 0x110B, sized by the length that
            // WriteShieldLicValue stored in the LicenseLen slot.
            string result = string.Empty;
            msg = string.Empty;
            if (m_SenseHandle == IntPtr.Zero)
            {
                msg = "深思安全锁写入License失败：没有句柄";
                return "";
            }
            try
            {
                #region 获取license的字符串长度
                // Gets the recorded byte length as text, for example "3" after a 3-byte license
                // was written.
                var lenStr = ReadShieldValue(ReadWriteType.LicenseLen, out msg);
                int length = 0;
                // If the text does not parse, length stays 0 and the method reports that no
                // license was found.
                int.TryParse(lenStr, out length);

                if (length <= 0)
                {
                    msg = "深思安全锁里没有发现License信息";
                    return "";
                }
                #endregion

                #region 读取license信息字符串
                uint rv = ss_s4_runtime.S4_SUCCESS;
                int bufLen = 0;
                int offSet = 0;
                KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);

                // The buffer matches the recorded length exactly, so the read covers exactly the
                // bytes that were written.
                byte[] licData = new byte[length];
                int keyContainer = 0x0000110B;


                // The license always starts at offset 0 of container 0x110B, the same place
                // WriteShieldLicValue writes it.
                rv = ss_s4_runtime.ss_lock_read_data(m_SenseHandle, keyContainer, 0, (uint)length,
                    licData);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    msg = string.Format("深思安全锁读取License失败 (0x{0})\n", rv.ToString("X8"));
                    return "";
                }

                // Decodes with the ANSI code page, matching the encoding used when the license was
                // written.
                return System.Text.Encoding.Default.GetString(licData);
                #endregion
            }
            catch (Exception ex)
            {
                // Logs out and clears the shared handle after any exception, including one thrown
                // while reading the length.
                ss_s4_runtime.ss_lock_logout(m_SenseHandle);
                m_SenseHandle = IntPtr.Zero;
                msg = ex.Message;
                return "";
            }
        }

        public bool WriteShieldLicValue(ReadWriteType rwType, string licValue, out string msg)
        {
            // Writes the license text first, then records its byte length so that
            // ReadShieldLicValue can size its read.
            msg = string.Empty;

            if (m_SenseHandle == IntPtr.Zero)
            {
                msg = "深思安全锁写入License失败：没有句柄";
                return false;
            }

            try
            {
                int bufLen = 0;
                int offSet = 0;            

                KeyShieldController.GetBufferLenAndOffSet(rwType, out bufLen, out offSet);
                // This is the byte count of licValue in the ANSI code page, and it is what both the
                // write size and the recorded length use.
                int length = System.Text.Encoding.Default.GetByteCount(licValue);


                uint rv = ss_s4_runtime.S4_SUCCESS;

                // Encoded with the same ANSI code page as the length above, so licData.Length
                // equals length.
                byte[] licData = System.Text.Encoding.Default.GetBytes(licValue);
                int keyContainer = 0x0000110B;

                #region 写数据到加密锁
                // Writes the whole license from offset 0 of container 0x110B.
                rv = ss_s4_runtime.ss_lock_write_data(m_SenseHandle, keyContainer, 0, (uint)length, licData);
                if (ss_s4_runtime.S4_SUCCESS != rv)
                {
                    msg = string.Format("深思安全锁ss_lock_write_data失败 (0x{0})\n", rv.ToString("X8"));
                    return false;
                }
                //记录License string的长度
                WriteShieldValue(ReadWriteType.LicenseLen, length.ToString(), out msg);
                #endregion
            }
            catch (Exception ex)
            {
                // A failure by exception logs out and zeroes the handle, as the other methods do.
                ss_s4_runtime.ss_lock_logout(m_SenseHandle);
                m_SenseHandle = IntPtr.Zero;
                msg = ex.Message;
                return false;
            }


            return true;
        }
        #endregion
    }
}
