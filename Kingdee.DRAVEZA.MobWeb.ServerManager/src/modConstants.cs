/*
 * Holds constants shared by the server: generic return codes, license-source flags, login and lock
 * error codes, product types, and the names of configuration categories and properties. clsDES
 * turns strings into Base64 DES ciphertext and back, deriving both its key and its IV from sKey,
 * so Encrypt and Decrypt round-trip only while both read the same sKey.
 */
#region

using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;

#endregion

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    public class modConstants
    {
        #region 公共常数

        public const long RET_OK = 0;
        public const long RET_FAIL = -1;

        // 许可证的来源
        public const long LIC_IN_FILE = 1; // loaded from mini product, 本地许可文件里 
        public const long LIC_IN_CARD = 0; // loaded from full product             

        // 登录错误码
        public const long LOGERR_NODOG = -1;
        /// <summary>
        /// Login errors are negative and skip -3; lock errors below start at -11, keeping the two
        /// groups apart.
        /// </summary>
        public const long LOGERR_NODEMO = -2;
        public const long LOGERR_NOACCT = -4;
        public const long LOGERR_NOUSER = -5;
        public const long LOGERR_NOLOGIN = -6;

        // 本地锁出错
        public const long LOGERR_DOGFP = -11;
        public const long LOGERR_DOGINIT = -12;
        public const long LOGERR_DOGLOWVER = -13;
        public const long LOGERR_DOGFINDFIRSTKEY = -14;
        public const long LOGERR_DOGMAXWORKSTATION = -15;

        // 无客户端接入数
        public const long LIC_NUM_NONE = -12500;

        /// <summary>
        /// The numeric values are fixed: -1 marks no lock and the rest count up from 0, so stored
        /// integers map back to these members only while the values stay unchanged.
        /// </summary>
        public enum Enum_ProductType
        {
            ConstProductType_NoDog = -1,
            ConstProductType_Standard = 0,
            ConstProductType_Teach = 1,
            ConstProductType_NoSale = 2
        } ;

        #region 常量定义

        // 配置项的类别
        public const string PROP_CAT_SYSTEM = "{KICSys}"; // ICServer 系统配置项
        public const string PROP_CAT_LICENSE_INFO = "LicInfo"; // ICServer 许可证相关配置项
        public const string PROP_CAT_ACCOUNT_INFO = "AcctInfo"; // ICServer 账套相关配置项
        public const string PROP_CAT_SVR_PROFILE = "SvrProfile"; // ICServer 服务器自定义配置项
        public const string PROP_CAT_COMPANY_INFO = "CompanyInfo"; // 账套主数据公司相关配置

        // KIC配置项名称
        public const string PROP_DOGADDR_MAPPING = "DogAddrMapping"; // 硬件锁锁地址映射表
        public const string PROP_LASTLOCKER_INDEX = "LastLocker"; // 上一次使用的可用锁的位置
        public const string PROP_LOCALDB_UPGRADED = "DbUpgraded"; // 本地数据库是否已升级
        public const string PROP_ONLINE_USERS = "OnlineUsers"; // 已登录的用户列表
        public const string PROP_DOG_EXISTS = "DogExists"; // 系统是否安装了硬件锁
        public const string PROP_LAST_DOGCHECK_TIME = "LastDogChkTime"; // 上一次检查加密锁的时间
        public const string PROP_CACHED_SUBIDLIST = "RecentSubIDs"; // 最近刷新的产品组合ID列表
        public const string PROP_CACHED_SUBID = "UseSubID"; // 用户使用的产品组合ID
        public const string PROP_LIC_VERIFY_TIME = "LicVerifyTime"; // 许可最近验证时间标志
        public const string PROP_DOG_EXPIRATION_DATE = "DogExpiration"; // 加密锁的过期日期
        public const string PROP_ACCOUNT_LIST = "AccountList"; // 账套列表
        public const string PROP_COMPANY_LIST = "CompanyList"; // 公司列表

        #endregion

        #endregion
    }

    /// <summary>
    /// data encrypt standard
    /// </summary>
    public class clsDES
    {
        /// <summary>
        /// DES needs an 8-byte key and IV; this string's ASCII bytes provide both, so it must stay
        /// exactly eight ASCII characters or the Key setter throws.
        /// </summary>
        public static readonly string sKey = "CHANGEME";

		#region Encrypt

		/// <summary>
		/// Encodes the text as UTF-8, encrypts it with the provider's default CBC mode and PKCS7
		/// padding, and returns Base64; even an empty string yields one padded 8-byte block.
		/// </summary>
		public static string Encrypt(string pToEncrypt)
		{

			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
			{

				// 把字符串放到byte数组中
				byte[] inputByteArray = Encoding.UTF8.GetBytes(pToEncrypt);

				//建立加密对象的密钥和偏移量 
				des.Key = Encoding.ASCII.GetBytes(sKey);         //原文使用ASCIIEncoding.ASCII方法的GetBytes方法               
				// The IV equals the key, so the same plaintext always gives the same ciphertext.
				des.IV = Encoding.ASCII.GetBytes(sKey);
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
				{
					cs.Write(inputByteArray, 0, inputByteArray.Length);
					// FlushFinalBlock writes the padded last block; without it the output would
					// lack its final bytes.
					cs.FlushFinalBlock();
					cs.Close();
				}
				// ToArray still works after the CryptoStream has closed ms, which MemoryStream
				// allows.
				string str = Convert.ToBase64String(ms.ToArray());
				ms.Close();
				return str;
			}
		}

        #endregion

        #region Decrypt

		/// <summary>
		/// Expects Base64 produced by Encrypt with the same sKey; malformed Base64 throws
		/// FormatException, and a wrong key or damaged data normally fails the padding check with
		/// CryptographicException at FlushFinalBlock.
		/// </summary>
		public static string Decrypt(string pToDecrypt)
		{
			byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
			{
				des.Key = Encoding.ASCII.GetBytes(sKey);
				des.IV = Encoding.ASCII.GetBytes(sKey);
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
				{
					cs.Write(inputByteArray, 0, inputByteArray.Length);
					cs.FlushFinalBlock();
					cs.Close();
				}
				// Decoded as UTF-8 to match the encoding used by Encrypt.
				string str = Encoding.UTF8.GetString(ms.ToArray());
				ms.Close();
				return str;
			}
		}

        #endregion


    }
}
