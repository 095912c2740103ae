/*
 * Checks a product license file by driving a SoftLock object, and finds the files and keys that
 * check needs. Each check sets up a SoftLock with the ERP product name, a password, hard-drive
 * binding and a license path. It then asks in turn whether the machine is registered, whether a
 * license type is present and how the expiry date compares with today, stopping at the first
 * failure. glCheckSoftwareDog can first compare the file's MD5 with a value held in the database,
 * and it reports its outcome through LicStatus. Both check methods write the shared static
 * ExpireDate, resetting it to -100 on entry. CheckQueryCell sends a random challenge from 400
 * paired entries that InitQueryTables copies once into modMisc arrays.
 */
using System;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
	/// <summary>
	/// Static-only holder for license state and checks; every member is static, so values such as
	/// ExpireDate are shared by all callers in the process.
	/// </summary>
	internal class microdogNew
	{
		public const string LOCKER_PROGID = "kfox.baseutil";

		/// <summary>
		/// The methods below assign this same text to SoftLock.SoftwareName as a literal rather
		/// than through this constant, so editing the constant alone does not change what they
		/// configure.
		/// </summary>
		public const string SOFTWARE_NAME = "kingdee kis erp V14.1";

		/// <summary>
		/// Compared with SoftLock.SoftwareName after a successful or expired check to choose the
		/// Whb statuses instead of the Genuine ones.
		/// </summary>
		public const string SOFTWARE_NAME_WHB = "kingdee kis whb V1.0";

		/// <summary>
		/// CheckQueryCell passes this same value, written as a literal, as the SoftLock password,
		/// while the other checks use SOFTWARE_PWD through EncryptSoftwarePwd.
		/// </summary>
		public const string SOFTWARE_PWD_OLD = "<SOFTWARE_PWD_OLD>";

		/// <summary>
		/// File name that GetLicFilePath appends to each directory it searches.
		/// </summary>
		public const string LIC_FILENAME = "license";

		/// <summary>
		/// File name that GetLicValidityFilePath appends to each directory it searches.
		/// </summary>
		public const string LIC_VALIDITY_FILENAME = "LicenseValidity.dat";

		/// <summary>
		/// Set to -100 at the start of both check methods, so -100 means no date comparison
		/// happened. glCheckSoftwareDog stores whole days left (negative once past), while
		/// glCheckSoftwareDog2 stores a DateTime.Compare result, whose sign alone carries meaning.
		/// </summary>
		public static long ExpireDate;

		private static KFO.Vector m_Vector;

		private static KFO.Dictionary m_SoftDogDict;

		public static modConstants.Enum_ProductType g_ProductType;

		public static string g_DogDateStr;

		public static long g_dogProduct;

		public static microdogNew.Type_DogValue G_DogValue;

		/// <summary>
		/// Returned unchanged by EncryptSoftwarePwd and handed to SoftLock.Password in
		/// glCheckSoftwareDog, glCheckSoftwareDog2 and GetRegKey.
		/// </summary>
		public static string SOFTWARE_PWD
		{
			get
			{
				return "<SOFTWARE_PWD>";
			}
		}

		/// <summary>
		/// Returned unchanged by EncryptSoftwarePwd_WHB.
		/// </summary>
		public static string SOFTWARE_PWD_WHB
		{
			get
			{
				return "<SOFTWARE_PWD_WHB>";
			}
		}

		[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "ShowWindow")]
		public static extern long ShowWindow(long hwnd, long nCmdShow);

		[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "FindWindowA")]
		public static extern long FindWindowA(string lpClassName, string lpWindowName);

		[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetActiveWindow")]
		public static extern long GetActiveWindow();

		[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetWindowTextA")]
		public static extern long GetWindowTextA(long hwnd, string lpString, long cch);

		[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SetForegroundWindow")]
		public static extern long SetForegroundWindow(long hwnd);

		/// <summary>
		/// Returns true both for a valid license and for an expired one; in the expired case ErrMsg
		/// is set and licStatus is an OverTime value, so callers must read licStatus, not just the
		/// result. Example: with bCheckDate true and an expiry two days before today, ExpireDate
		/// becomes -2, licStatus becomes eGenuineOverTime (or eWhbOverTime) and the method returns
		/// true.
		/// </summary>
		public static bool glCheckSoftwareDog(string LicFilePath, bool bCheckMD5, bool bCheckDate, out LicStatus licStatus, out string ErrMsg)
		{
			bool result = false;
			ErrMsg = string.Empty;
			// Defaults are set before the try, so every early return leaves licStatus at eTrial
			// and ExpireDate at -100 unless a later step changed them.
			licStatus = LicStatus.eTrial;
			microdogNew.ExpireDate = -100L;
			bool result2;
			try
			{
				// An empty path or a missing file returns false with ErrMsg still empty, so
				// callers cannot tell this case apart from others by the message.
				if (string.IsNullOrEmpty(LicFilePath) || !System.IO.File.Exists(LicFilePath))
				{
					result2 = result;
				}
				else
				{
					if (bCheckMD5)
					{
						// The file's MD5 is matched against the database entry "MyLResult". An
						// empty entry means nothing was stored, and any other mismatch means the
						// file differs from the recorded one. Both strings are upper-cased, so
						// letter case in the hex text does not matter.
						string fileMD5String = GFunction.GetFileMD5String(LicFilePath);
						string dictionaryFromDB = GBusiFunction.GetDictionaryFromDB("MyLResult");
						if (dictionaryFromDB == "")
						{
							ErrMsg = "Licence文件没有下载成功！";
							result2 = result;
							return result2;
						}
						if (dictionaryFromDB.ToUpper() != fileMD5String.ToUpper())
						{
							ErrMsg = "Licence文件可能被更改过！";
							result2 = result;
							return result2;
						}
					}
					// The lock is bound to the hard-drive ID and not to the CPU ID; the same four
					// settings are repeated in glCheckSoftwareDog2 and GetRegKey, so they must
					// change together.
					SoftLock softLock = new SoftLock();
					softLock.SoftwareName = "kingdee kis erp V14.1";
					softLock.Password = microdogNew.EncryptSoftwarePwd();
					softLock.mb_LockToHardDriveID = true;
					softLock.mb_LockToCpuID = false;
					softLock.LicenceFilename = LicFilePath;
					// If the name stored in the license does not match, the name is rewritten with
					// true, and cell 2 is then read. A read that returns 0 with a value of zero or
					// less leads to a second rewrite with false. A nonzero return code from
					// ReadCell skips that second rewrite.
					if (!softLock.CheckLicSoftwareName())
					{
						softLock.ReWriteSoftwareName(true);
						long num = 0L;
						if (softLock.ReadCell(2L, ref num) == 0)
						{
							if (num <= 0L)
							{
								softLock.ReWriteSoftwareName(false);
							}
						}
					}
					// Registration is checked only after any name rewrite above, so the rewrite
					// can affect whether the file is recognised.
					if (!softLock.RegisteredUser())
					{
						ErrMsg = "License文件无法正常识别。";
						licStatus = LicStatus.eTrial;
						result2 = result;
					}
					else if (string.IsNullOrEmpty(softLock.LicenseType()))
					{
						// A null or empty license type is rejected even though the machine is
						// registered.
						ErrMsg = "加密类型校验异常";
						licStatus = LicStatus.eTrial;
						result2 = result;
					}
					else
					{
						// With bCheckDate false the expiry date is never read, and ExpireDate
						// stays -100 even on success.
						if (bCheckDate)
						{
							// Both dates are formatted as yyyy-MM-dd and parsed back, which drops
							// the time of day before subtracting. Example: an expiry at 09:00
							// three days ahead, checked at 18:00 today, gives 3 days rather than
							// 2.6, and an expiry earlier today gives 0, which still counts as
							// valid. Today comes from GBusiFunction.GetCurrentDate, not the local
							// clock.
							microdogNew.ExpireDate = (long)(DateTime.Parse(softLock.ExpireDate.ToString("yyyy-MM-dd")) - DateTime.Parse(GBusiFunction.GetCurrentDate().ToString("yyyy-MM-dd"))).TotalDays;
							// Only a strictly negative day count counts as expired; zero, meaning
							// the expiry day itself, falls through to success.
							if (microdogNew.ExpireDate < 0L)
							{
								if (softLock.SoftwareName == "kingdee kis whb V1.0")
								{
									licStatus = LicStatus.eWhbOverTime;
								}
								else
								{
									licStatus = LicStatus.eGenuineOverTime;
								}
								ErrMsg = "Licence文件已经过期！";
								// Reported as true so callers go on to act on the OverTime status,
								// unlike glCheckSoftwareDog2, which returns false when expired.
								result2 = true;
								return result2;
							}
						}
						// Any SoftwareName other than the WHB name maps to eGenuine.
						if (softLock.SoftwareName == "kingdee kis whb V1.0")
						{
							licStatus = LicStatus.eWhb;
						}
						else
						{
							licStatus = LicStatus.eGenuine;
						}
						result = true;
						result2 = result;
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any exception from file access, the database lookup, SoftLock or date parsing
				// ends up here. The status is forced back to eTrial and the method returns false,
				// even if a status had already been set.
				ErrMsg = ex.Message;
				licStatus = LicStatus.eTrial;
				result2 = result;
			}
			return result2;
		}

		/// <summary>
		/// Stricter variant. It returns true only when the machine is registered, cell 2 or 3 holds
		/// a positive value, a license type exists and the expiry date is not before today. Every
		/// failure, expiry included, returns false with a message, and there is no LicStatus
		/// output.
		/// </summary>
		public static bool glCheckSoftwareDog2(string LicFilePath, out string ErrMsg, string languageType)
		{
			bool result = false;
			ErrMsg = string.Empty;
			bool flag = false;
			long lValue = 0L;
			microdogNew.ExpireDate = -100L;
			bool result2;
			try
			{
				SoftLock softLock = new SoftLock();
				softLock.SoftwareName = "kingdee kis erp V14.1";
				softLock.Password = microdogNew.EncryptSoftwarePwd();
				softLock.mb_LockToHardDriveID = true;
				softLock.mb_LockToCpuID = false;
				// A null or empty path falls back to GetLicFilePath, which itself returns an empty
				// string when no license file exists in either location.
				if (string.IsNullOrEmpty(LicFilePath))
				{
					softLock.LicenceFilename = microdogNew.GetLicFilePath();
				}
				else
				{
					softLock.LicenceFilename = LicFilePath;
				}
				// Same name-repair sequence as glCheckSoftwareDog, run before the registration
				// test.
				if (!softLock.CheckLicSoftwareName())
				{
					softLock.ReWriteSoftwareName(true);
					long num = 0L;
					if (softLock.ReadCell(2L, ref num) == 0)
					{
						if (num <= 0L)
						{
							softLock.ReWriteSoftwareName(false);
						}
					}
				}
				if (!softLock.RegisteredUser())
				{
					ErrMsg = "加密文件不允许在本机上注册。";
					result2 = result;
				}
				else
				{
					// Cells 2 and 3 are tried in order, and the first successful read with a
					// positive value ends the loop. Example: if cell 2 reads 0 and cell 3 reads 5,
					// the check passes on cell 3; if both read 0 or fail to read, flag stays
					// false.
					for (int i = 2; i <= 3; i++)
					{
						if (softLock.ReadCell(i, ref lValue) == 0 && lValue > 0L)
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						ErrMsg = "加密单元模块校验异常";
						result2 = result;
					}
					else if (string.IsNullOrEmpty(softLock.LicenseType()))
					{
						ErrMsg = "加密类型校验异常";
						result2 = result;
					}
					else
					{
						// Compares the full expiry DateTime with midnight today, so an expiry date
						// of today at any time compares equal or greater and passes; only an
						// expiry before today's midnight is treated as expired.
						microdogNew.ExpireDate = DateTime.Compare(softLock.ExpireDate, DateTime.Now.Date);
						if (microdogNew.ExpireDate < 0L)
						{
							ErrMsg = "Licence文件已经过期！";
							result2 = result;
						}
						else
						{
							result = true;
							result2 = result;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				ErrMsg = ex.Message;
				result2 = result;
			}
			return result2;
		}

		/// <summary>
		/// Lazily loads the challenge tables, picks a random index, asks SoftLock to answer the
		/// challenge at that index and compares the answer with the paired entry. This check uses
		/// SOFTWARE_PWD_OLD rather than SOFTWARE_PWD.
		/// </summary>
		private static bool CheckQueryCell(string LicFilePath)
		{
			bool result = false;
			string empty = string.Empty;
			// The flag is set inside InitQueryTables, so the tables are built at most once per
			// process unless something resets the flag.
			if (!modMisc.g_bQueryTblInitSoft)
			{
				microdogNew.InitQueryTables();
			}
			Random random = new Random();
			double num = random.NextDouble();
			// NextDouble lies in [0, 1) and is scaled by upper minus lower bound, 399 for the
			// 400-entry arrays. Convert.ToInt32 rounds to the nearest integer, ties to even, so
			// the index falls in 0..399. Example: 0.5 gives 199.5, which rounds to 200. Indices 0
			// and 399 each cover only half as wide a slice of the range as the others.
			int num2 = System.Convert.ToInt32(num * (double)(modMisc.g_arrQinSoft.GetUpperBound(0) - modMisc.g_arrQinSoft.GetLowerBound(0))) + modMisc.g_arrQinSoft.GetLowerBound(0);
			string text = modMisc.g_arrQinSoft[num2];
			SoftLock softLock = new SoftLock();
			softLock.SoftwareName = "kingdee kis erp V14.1";
			softLock.Password = "<SOFTWARE_PWD_OLD>";
			// Uses the given path when present, otherwise the default license lookup, which may be
			// empty.
			if (!string.IsNullOrEmpty(LicFilePath))
			{
				softLock.LicenceFilename = LicFilePath;
			}
			else
			{
				softLock.LicenceFilename = microdogNew.GetLicFilePath();
			}
			softLock.mb_LockToHardDriveID = true;
			softLock.mb_LockToCpuID = false;
			// QueryCell writes its answer into the ref variable; if it writes nothing the variable
			// stays empty and the comparison below fails.
			softLock.QueryCell(text, ref empty);
			// The challenge passes only when the answer QueryCell writes matches the paired entry
			// at the same index. The comparison ignores case.
			if (empty.ToLower() == modMisc.g_arrQoutSoft[num2].ToLower())
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Hands back SOFTWARE_PWD as it is, with no further transformation, so any change to that
		/// property reaches every SoftLock set up with this method.
		/// </summary>
		public static string EncryptSoftwarePwd()
		{
			return microdogNew.SOFTWARE_PWD;
		}

		/// <summary>
		/// Hands back SOFTWARE_PWD_WHB as it is.
		/// </summary>
		public static string EncryptSoftwarePwd_WHB()
		{
			return microdogNew.SOFTWARE_PWD_WHB;
		}

		/// <summary>
		/// Fills modMisc.g_arrQinSoft and g_arrQoutSoft with 400 challenge and answer pairs, where
		/// entry i of one array pairs with entry i of the other.
		/// </summary>
		private static void InitQueryTables()
		{
			// The flag is raised before the arrays are filled, which is what stops CheckQueryCell
			// from calling this method again.
			modMisc.g_bQueryTblInitSoft = true;
			// New 400-entry arrays are created only when either array is null; otherwise the
			// existing arrays are overwritten in place.
			if (modMisc.g_arrQinSoft == null || modMisc.g_arrQoutSoft == null)
			{
				modMisc.g_arrQinSoft = new string[400];
				modMisc.g_arrQoutSoft = new string[400];
			}
			// Local arrays are sized 401 and filled from index 1 to 400, leaving index 0 unused,
			// to match the 1-based numbering of the entries below.
			string[] array = new string[401];
			string[] array2 = new string[401];
			// Each array entry is paired with the array2 entry at the same index; the pairs must
			// stay aligned, because CheckQueryCell compares answers by index.
			array[1] = "15AA3EB6";
			array2[1] = "1BC61369";
			array[2] = "11DEAF0A";
			array2[2] = "068658B6";
			array[3] = "359568E6";
			array2[3] = "2C17EBD8";
			array[4] = "19E1FFE8";
			array2[4] = "3A208C6D";
			array[5] = "116170E1";
			array2[5] = "8E6ABABB";
			array[6] = "178531CF";
			array2[6] = "463301E8";
			array[7] = "23C043DE";
			array2[7] = "E8D61FD3";
			array[8] = "2CDC72B0";
			array2[8] = "52A9724B";
			array[9] = "1DB1EBA7";
			array2[9] = "61043A40";
			array[10] = "1D641BC2";
			array2[10] = "D6E75464";
			array[11] = "12238605";
			array2[11] = "31316312";
			array[12] = "33E5473A";
			array2[12] = "CE8DA2E7";
			array[13] = "1E10C830";
			array2[13] = "43176ADC";
			array[14] = "349B90FF";
			array2[14] = "393FF4E1";
			array[15] = "11DF5377";
			array2[15] = "AA388EF3";
			array[16] = "1E79420F";
			array2[16] = "679EC7E5";
			array[17] = "3BF2356E";
			array2[17] = "FA239706";
			array[18] = "1D7EC5BC";
			array2[18] = "2100C68D";
			array[19] = "3651985A";
			array2[19] = "D6BBFA6D";
			array[20] = "39EDB9C2";
			array2[20] = "8CFA934E";
			array[21] = "22EF501F";
			array2[21] = "62ADDD43";
			array[22] = "1879C872";
			array2[22] = "030ECF34";
			array[23] = "1911B096";
			array2[23] = "26B1EE01";
			array[24] = "13B004CC";
			array2[24] = "4AE0DE4B";
			array[25] = "23D50828";
			array2[25] = "994183EF";
			array[26] = "2F9B308C";
			array2[26] = "1DDFB705";
			array[27] = "15DCC035";
			array2[27] = "0F8DF032";
			array[28] = "2920A6CF";
			array2[28] = "A05F9260";
			array[29] = "13D30344";
			array2[29] = "58FEC44D";
			array[30] = "190540C9";
			array2[30] = "C4B246AC";
			array[31] = "15988DA6";
			array2[31] = "DC2253CF";
			array[32] = "174E9501";
			array2[32] = "6EC5FA7F";
			array[33] = "1A1FA85A";
			array2[33] = "58971EEB";
			array[34] = "2A007928";
			array2[34] = "75DE7DDD";
			array[35] = "3CE58339";
			array2[35] = "39DC282E";
			array[36] = "10606A71";
			array2[36] = "EE54915F";
			array[37] = "26F6FEA0";
			array2[37] = "3208F0BF";
			array[38] = "2FA6FBEC";
			array2[38] = "308AA57F";
			array[39] = "2DEB0EE1";
			array2[39] = "5EFDE056";
			array[40] = "1A0B887C";
			array2[40] = "11DBEB97";
			array[41] = "1F4CA49C";
			array2[41] = "C204C8C1";
			array[42] = "2FD08480";
			array2[42] = "51132AC7";
			array[43] = "1698EFA9";
			array2[43] = "2EC37DB9";
			array[44] = "27890114";
			array2[44] = "D5107797";
			array[45] = "3177677B";
			array2[45] = "D5F56A87";
			array[46] = "282BCA65";
			array2[46] = "BDCF52AC";
			array[47] = "191BED56";
			array2[47] = "D5A3B5FF";
			array[48] = "187E1F82";
			array2[48] = "A780CD30";
			array[49] = "18FB5DAC";
			array2[49] = "0CC372CD";
			array[50] = "1A5E53DE";
			array2[50] = "8171714D";
			array[51] = "1EC58354";
			array2[51] = "E72D63FD";
			array[52] = "1FD5685E";
			array2[52] = "BE0E9B33";
			array[53] = "1C835F35";
			array2[53] = "B14D7086";
			array[54] = "22DF8752";
			array2[54] = "327636C2";
			array[55] = "350861EE";
			array2[55] = "EC543D9A";
			array[56] = "1585B19E";
			array2[56] = "B95D3E86";
			array[57] = "14D90530";
			array2[57] = "7832C1E1";
			array[58] = "3170DD5E";
			array2[58] = "76740F34";
			array[59] = "3788D2EC";
			array2[59] = "301FBA66";
			array[60] = "316AF7AE";
			array2[60] = "320BC692";
			array[61] = "2A14533F";
			array2[61] = "F0065DBB";
			array[62] = "15258C3D";
			array2[62] = "FB359BB5";
			array[63] = "30CFFC50";
			array2[63] = "B3F8C166";
			array[64] = "2D1F169F";
			array2[64] = "1675ECFE";
			array[65] = "1F1E7A2D";
			array2[65] = "FE91D6D3";
			array[66] = "34663808";
			array2[66] = "97E0C0F1";
			array[67] = "395442FE";
			array2[67] = "1B328DC0";
			array[68] = "2C08A779";
			array2[68] = "289117AE";
			array[69] = "1A38C3B5";
			array2[69] = "05F943C6";
			array[70] = "1E4116A2";
			array2[70] = "0729B7A3";
			array[71] = "21EC16A4";
			array2[71] = "10BE7429";
			array[72] = "2DE2F625";
			array2[72] = "A876FF3E";
			array[73] = "20D3DD1C";
			array2[73] = "6199C440";
			array[74] = "2F8AC352";
			array2[74] = "3E55FAE1";
			array[75] = "1BBA1B88";
			array2[75] = "3CCD1955";
			array[76] = "1289286C";
			array2[76] = "BCF4E253";
			array[77] = "38E9DBDA";
			array2[77] = "900AE458";
			array[78] = "21A73FA9";
			array2[78] = "E716F56E";
			array[79] = "17FE4FA7";
			array2[79] = "7591F47F";
			array[80] = "339CF45B";
			array2[80] = "BA8CCD46";
			array[81] = "318DF626";
			array2[81] = "F79B08C2";
			array[82] = "15F53723";
			array2[82] = "5B68E835";
			array[83] = "2EC809C1";
			array2[83] = "F7E5075A";
			array[84] = "353EDBD8";
			array2[84] = "1AB8E57A";
			array[85] = "2C1ED77F";
			array2[85] = "09E6CA83";
			array[86] = "1859FB15";
			array2[86] = "3A068085";
			array[87] = "19B125E7";
			array2[87] = "831BE0BB";
			array[88] = "172A2ACD";
			array2[88] = "F9EB14F0";
			array[89] = "3594A196";
			array2[89] = "3CD71BB2";
			array[90] = "35CDAD31";
			array2[90] = "6DE8D440";
			array[91] = "137F2ACC";
			array2[91] = "E82B0432";
			array[92] = "299DC215";
			array2[92] = "5A82D891";
			array[93] = "1FDD3B53";
			array2[93] = "F1437AB2";
			array[94] = "1330120E";
			array2[94] = "CC1AEB2E";
			array[95] = "129E0F9A";
			array2[95] = "3E21A6EA";
			array[96] = "2B299C6F";
			array2[96] = "D0ADB0A2";
			array[97] = "3CFF65E3";
			array2[97] = "3B6A0260";
			array[98] = "13A80EF4";
			array2[98] = "87DE6A3F";
			array[99] = "2967C9B4";
			array2[99] = "DB8BFE6B";
			array[100] = "2FC88EA8";
			array2[100] = "04EE3437";
			array[101] = "2F899D5D";
			array2[101] = "8C9964CF";
			array[102] = "1970EBC4";
			array2[102] = "7A630E64";
			array[103] = "231FC175";
			array2[103] = "39D5B82D";
			array[104] = "37583EB3";
			array2[104] = "6615EE72";
			array[105] = "3BDA1823";
			array2[105] = "FC422825";
			array[106] = "392265EC";
			array2[106] = "6D0CA09E";
			array[107] = "1FEAD115";
			array2[107] = "A34D17D6";
			array[108] = "1EFB7BB5";
			array2[108] = "D121AAF0";
			array[109] = "3468254D";
			array2[109] = "065FAD3E";
			array[110] = "2DF738E6";
			array2[110] = "CDF7A447";
			array[111] = "165749CA";
			array2[111] = "3F264690";
			array[112] = "2D3AC3AB";
			array2[112] = "3E51070B";
			array[113] = "3092B283";
			array2[113] = "C22CB49A";
			array[114] = "296596A8";
			array2[114] = "6F8E6BB9";
			array[115] = "3C12398B";
			array2[115] = "B3E9BB39";
			array[116] = "1CFD445E";
			array2[116] = "E2999F51";
			array[117] = "25D540A1";
			array2[117] = "CF7E76A5";
			array[118] = "3A993635";
			array2[118] = "D577A462";
			array[119] = "21CF5C81";
			array2[119] = "D4D18E5D";
			array[120] = "301A1131";
			array2[120] = "EA82F167";
			array[121] = "12C023DF";
			array2[121] = "618CDE00";
			array[122] = "18601C87";
			array2[122] = "7B8DE9AA";
			array[123] = "2CDFDF8D";
			array2[123] = "3026DA81";
			array[124] = "322CC70C";
			array2[124] = "19DC3359";
			array[125] = "2520C13E";
			array2[125] = "C45F252C";
			array[126] = "1B9CBCF9";
			array2[126] = "8384BE01";
			array[127] = "234C5842";
			array2[127] = "4ED42A29";
			array[128] = "1F9B7290";
			array2[128] = "DBD29C6F";
			array[129] = "22DD5446";
			array2[129] = "2B6FF738";
			array[130] = "3AFFC2D0";
			array2[130] = "A58AC633";
			array[131] = "1D8B2B83";
			array2[131] = "03D28645";
			array[132] = "29EFC627";
			array2[132] = "E31F6B48";
			array[133] = "181FE263";
			array2[133] = "0F286D85";
			array[134] = "2CE14B49";
			array2[134] = "B56E75D0";
			array[135] = "3366FBFA";
			array2[135] = "94B68BC0";
			array[136] = "10D133CC";
			array2[136] = "7CF1D58D";
			array[137] = "29BEB064";
			array2[137] = "5562744A";
			array[138] = "190FFF12";
			array2[138] = "D916E27E";
			array[139] = "324D799A";
			array2[139] = "A76D542D";
			array[140] = "2CB679DC";
			array2[140] = "D957892C";
			array[141] = "28021EED";
			array2[141] = "C2A9E396";
			array[142] = "29D2D042";
			array2[142] = "61530450";
			array[143] = "157E6032";
			array2[143] = "F43FCF6F";
			array[144] = "288CF2D8";
			array2[144] = "1FE110FA";
			array[145] = "1D2E9FE7";
			array2[145] = "9573E858";
			array[146] = "32FD3942";
			array2[146] = "378716D7";
			array[147] = "1D436431";
			array2[147] = "F226F327";
			array[148] = "107EA42C";
			array2[148] = "DD1585A6";
			array[149] = "21983E2B";
			array2[149] = "AF968B0E";
			array[150] = "1C18D52D";
			array2[150] = "034FDACB";
			array[151] = "204AB0AF";
			array2[151] = "393A70DD";
			array[152] = "2143B79D";
			array2[152] = "F3A1535D";
			array[153] = "2BB3599B";
			array2[153] = "B890A53D";
			array[154] = "2E07D336";
			array2[154] = "3E0268CE";
			array[155] = "3C616680";
			array2[155] = "BCA28B65";
			array[156] = "117706AD";
			array2[156] = "ED96BA46";
			array[157] = "153CB0A9";
			array2[157] = "5A64F131";
			array[158] = "2B8F124A";
			array2[158] = "C1E53ADA";
			array[159] = "226CFDC8";
			array2[159] = "881E923C";
			array[160] = "10283059";
			array2[160] = "2E3FF569";
			array[161] = "196DE7BF";
			array2[161] = "60AA3D5C";
			array[162] = "37942BF9";
			array2[162] = "23DEBA7F";
			array[163] = "3899CF3F";
			array2[163] = "420BDE41";
			array[164] = "1D57349F";
			array2[164] = "72DE8AEA";
			array[165] = "1FF2F403";
			array2[165] = "2F0ED7EF";
			array[166] = "181FB5D6";
			array2[166] = "FC33A90A";
			array[167] = "3BA11BBD";
			array2[167] = "6E247B27";
			array[168] = "387AAB51";
			array2[168] = "5D62AB4E";
			array[169] = "346C72B4";
			array2[169] = "216BF953";
			array[170] = "346D1720";
			array2[170] = "8511F015";
			array[171] = "3448CFCF";
			array2[171] = "7F9E1264";
			array[172] = "28ADFA62";
			array2[172] = "2994A148";
			array[173] = "2A1FCF2E";
			array2[173] = "13099E6A";
			array[174] = "31F45634";
			array2[174] = "7AB863C4";
			array[175] = "1A546717";
			array2[175] = "D6E0E745";
			array[176] = "275F240D";
			array2[176] = "A4E10AC4";
			array[177] = "2501B187";
			array2[177] = "E100537F";
			array[178] = "34AA1B26";
			array2[178] = "2E03F438";
			array[179] = "335BE93E";
			array2[179] = "6285FB7E";
			array[180] = "3768D903";
			array2[180] = "D0254D26";
			array[181] = "37B0C338";
			array2[181] = "784AB266";
			array[182] = "215FAA70";
			array2[182] = "473B54A5";
			array[183] = "392A65F7";
			array2[183] = "3CDA7AA1";
			array[184] = "1D41A905";
			array2[184] = "A864A059";
			array[185] = "2DB520B3";
			array2[185] = "FBFDB296";
			array[186] = "362FCA0A";
			array2[186] = "8E1EE395";
			array[187] = "1392D353";
			array2[187] = "C19A338A";
			array[188] = "104FA8C5";
			array2[188] = "B8B634E9";
			array[189] = "1A192871";
			array2[189] = "E692B1F8";
			array[190] = "2A67B461";
			array2[190] = "36529D4E";
			array[191] = "1EDBBD8E";
			array2[191] = "2AAC2F52";
			array[192] = "1D4645DC";
			array2[192] = "9CCD2E22";
			array[193] = "15BA4D78";
			array2[193] = "6C22444D";
			array[194] = "19E1E737";
			array2[194] = "6FC43CDE";
			array[195] = "37E33FB4";
			array2[195] = "469F2BF6";
			array[196] = "2D4FFAD2";
			array2[196] = "B0C41F58";
			array[197] = "2CF86FB5";
			array2[197] = "359CEF0A";
			array[198] = "1F215BD8";
			array2[198] = "4BFE617F";
			array[199] = "1189DDB3";
			array2[199] = "9318F983";
			array[200] = "14F0AB26";
			array2[200] = "A5CF5D73";
			array[201] = "1708A244";
			array2[201] = "467F6278";
			array[202] = "1F4AE46D";
			array2[202] = "717AAA13";
			array[203] = "3C225252";
			array2[203] = "45B1F925";
			array[204] = "22907DC9";
			array2[204] = "A9CA6FE3";
			array[205] = "34D40260";
			array2[205] = "6A58BE21";
			array[206] = "171CC222";
			array2[206] = "D3C9DEFF";
			array[207] = "337067C1";
			array2[207] = "C2BD7651";
			array[208] = "1B8C4616";
			array2[208] = "3350CCC5";
			array[209] = "102DF325";
			array2[209] = "8ED36D02";
			array[210] = "34EDC227";
			array2[210] = "4C38CB37";
			array[211] = "16A3DB09";
			array2[211] = "63CECF44";
			array[212] = "3A64D6A7";
			array2[212] = "279E8391";
			array[213] = "1FEED3B2";
			array2[213] = "033977CE";
			array[214] = "3D914FA6";
			array2[214] = "8A053E12";
			array[215] = "217BF6E6";
			array2[215] = "27FD3C07";
			array[216] = "1664E9BE";
			array2[216] = "280EF65B";
			array[217] = "2F3C5933";
			array2[217] = "67CDB1D1";
			array[218] = "12C823EA";
			array2[218] = "EBE6E187";
			array[219] = "2121B734";
			array2[219] = "3E13AA65";
			array[220] = "1B74AA54";
			array2[220] = "A9EC0FBA";
			array[221] = "38EA8A79";
			array2[221] = "7F191E84";
			array[222] = "3867669F";
			array2[222] = "E12ADB81";
			array[223] = "3D23B767";
			array2[223] = "EAC31B8D";
			array[224] = "2D97409B";
			array2[224] = "C7EDC36E";
			array[225] = "17776079";
			array2[225] = "F21199D3";
			array[226] = "1578CA7C";
			array2[226] = "590AAD99";
			array[227] = "397DF8A9";
			array2[227] = "22D1199A";
			array[228] = "15AB4BFB";
			array2[228] = "F869D3D8";
			array[229] = "1B21BC0E";
			array2[229] = "BC4E64A1";
			array[230] = "388BD0D3";
			array2[230] = "EB6183E9";
			array[231] = "390DABD4";
			array2[231] = "B5632C91";
			array[232] = "225374C1";
			array2[232] = "00729FED";
			array[233] = "38B4B4FC";
			array2[233] = "772C1E8A";
			array[234] = "3C3BCC52";
			array2[234] = "923B9455";
			array[235] = "1C8F936D";
			array2[235] = "DFB694D7";
			array[236] = "2AA4F429";
			array2[236] = "2CE81C64";
			array[237] = "3A7E966E";
			array2[237] = "0561D517";
			array[238] = "1485B873";
			array2[238] = "CEA830BB";
			array[239] = "2D8DDF06";
			array2[239] = "647817D9";
			array[240] = "320889EE";
			array2[240] = "2BBB6666";
			array[241] = "18B337E2";
			array2[241] = "F086D3DA";
			array[242] = "1FEDE97F";
			array2[242] = "81EA0F1B";
			array[243] = "217A6846";
			array2[243] = "5DEBEA67";
			array[244] = "1CD4EBF1";
			array2[244] = "5A7AB9DD";
			array[245] = "2A3BF8C1";
			array2[245] = "49F248A2";
			array[246] = "392832EB";
			array2[246] = "CD370217";
			array[247] = "233909E6";
			array2[247] = "9FD834E7";
			array[248] = "15B81A6C";
			array2[248] = "67A03443";
			array[249] = "1CDC3D5D";
			array2[249] = "A137D310";
			array[250] = "33BEB42D";
			array2[250] = "239B1A39";
			array[251] = "3421485C";
			array2[251] = "A2A55B1E";
			array[252] = "1430DCE9";
			array2[252] = "F86A50F7";
			array[253] = "158CA493";
			array2[253] = "9D2F5741";
			array[254] = "11BE01AD";
			array2[254] = "CEBA4164";
			array[255] = "3488D808";
			array2[255] = "A572988A";
			array[256] = "1EF88B8C";
			array2[256] = "FDBAB68C";
			array[257] = "19880129";
			array2[257] = "6F7FEB98";
			array[258] = "29D9A053";
			array2[258] = "7A1D8B31";
			array[259] = "2853073C";
			array2[259] = "FC0A45A5";
			array[260] = "37925290";
			array2[260] = "F8644E14";
			array[261] = "3A9EE051";
			array2[261] = "B94C61F0";
			array[262] = "3B0D3FE1";
			array2[262] = "04603437";
			array[263] = "2D981BC7";
			array2[263] = "4AABE9B8";
			array[264] = "1176F7A6";
			array2[264] = "808BD7E1";
			array[265] = "2D3F24EE";
			array2[265] = "064E13EE";
			array[266] = "37F509A2";
			array2[266] = "310A6EC5";
			array[267] = "354485F4";
			array2[267] = "A3E8F8E3";
			array[268] = "3D5610FF";
			array2[268] = "A38CE5CD";
			array[269] = "3011A403";
			array2[269] = "21B821B9";
			array[270] = "218173EB";
			array2[270] = "2100EA82";
			array[271] = "29B7EAB4";
			array2[271] = "F543AF8B";
			array[272] = "1114865A";
			array2[272] = "06F410EF";
			array[273] = "3A1A9682";
			array2[273] = "CB617B0A";
			array[274] = "2FA1FB9B";
			array2[274] = "3C522EDF";
			array[275] = "2C734F8F";
			array2[275] = "77257AF0";
			array[276] = "3B7A33B4";
			array2[276] = "3EE69044";
			array[277] = "21A11962";
			array2[277] = "A32BCF8B";
			array[278] = "1FDDFDCE";
			array2[278] = "8F58A65F";
			array[279] = "2905F800";
			array2[279] = "D8E99FA9";
			array[280] = "37C17B0D";
			array2[280] = "83112EF4";
			array[281] = "2583DC26";
			array2[281] = "6BCE03A7";
			array[282] = "2B94A32C";
			array2[282] = "BC337E2E";
			array[283] = "3CC8E725";
			array2[283] = "5FDF588A";
			array[284] = "2DAA2B7C";
			array2[284] = "E78ACE14";
			array[285] = "1DAADB2D";
			array2[285] = "BEB97BFA";
			array[286] = "2E47DB6F";
			array2[286] = "CA9274EE";
			array[287] = "112AF222";
			array2[287] = "45030FBB";
			array[288] = "26DBCE49";
			array2[288] = "49FB9602";
			array[289] = "325F4DBB";
			array2[289] = "24AF09AB";
			array[290] = "1D02CB96";
			array2[290] = "EAD29A6A";
			array[291] = "2D0D24F8";
			array2[291] = "B46AD643";
			array[292] = "39E28DF9";
			array2[292] = "00F61594";
			array[293] = "1CF65BCA";
			array2[293] = "AB3A00B3";
			array[294] = "31BCDE0D";
			array2[294] = "5F0ADED8";
			array[295] = "38910310";
			array2[295] = "A3BB028F";
			array[296] = "38CEAB82";
			array2[296] = "FA9C4056";
			array[297] = "243D376C";
			array2[297] = "A583AE2D";
			array[298] = "3D73836B";
			array2[298] = "BB9FE7A7";
			array[299] = "2CCC00A1";
			array2[299] = "E41C9366";
			array[300] = "1B7BC9D5";
			array2[300] = "5617E813";
			array[301] = "139E49E5";
			array2[301] = "61A1CDB3";
			array[302] = "15BD6F8C";
			array2[302] = "5C29FC4E";
			array[303] = "3CA3FB68";
			array2[303] = "718BEBA8";
			array[304] = "1F58ECB0";
			array2[304] = "179904DB";
			array[305] = "2B6347A2";
			array2[305] = "111921DB";
			array[306] = "35564FE2";
			array2[306] = "8240B508";
			array[307] = "177D3721";
			array2[307] = "B1467A3F";
			array[308] = "1E427D8A";
			array2[308] = "21359E04";
			array[309] = "23A2E07A";
			array2[309] = "19BB8D30";
			array[310] = "3569CB54";
			array2[310] = "7489601F";
			array[311] = "2E6BD7F6";
			array2[311] = "BFDB834C";
			array[312] = "149E8905";
			array2[312] = "901567D6";
			array[313] = "1F7EF960";
			array2[313] = "7875F033";
			array[314] = "3919C6D2";
			array2[314] = "9DBC07AE";
			array[315] = "1A16C37A";
			array2[315] = "DC254A5F";
			array[316] = "27F3BD07";
			array2[316] = "8DD38EC6";
			array[317] = "2C2A3560";
			array2[317] = "50DAD935";
			array[318] = "11860D00";
			array2[318] = "ACA5D24E";
			array[319] = "2A55CC64";
			array2[319] = "14746D5D";
			array[320] = "2ECDEA9D";
			array2[320] = "880FA1F8";
			array[321] = "2C3810E8";
			array2[321] = "61508C10";
			array[322] = "27CF989A";
			array2[322] = "6B96144A";
			array[323] = "354DB59E";
			array2[323] = "A3A24B8E";
			array[324] = "25276969";
			array2[324] = "920A84A2";
			array[325] = "1BE797B3";
			array2[325] = "E063C131";
			array[326] = "2B7D0769";
			array2[326] = "346BE987";
			array[327] = "15557736";
			array2[327] = "EBF1801D";
			array[328] = "21F1A80F";
			array2[328] = "1A8A90E4";
			array[329] = "1207DE57";
			array2[329] = "F0BBF82D";
			array[330] = "297130A7";
			array2[330] = "3E377785";
			array[331] = "299B5DA8";
			array2[331] = "C6FC84C2";
			array[332] = "291CD6A5";
			array2[332] = "26F1473D";
			array[333] = "1EB31A58";
			array2[333] = "F701DF42";
			array[334] = "1022EA40";
			array2[334] = "82E96920";
			array[335] = "1A74CF0A";
			array2[335] = "20D63D7D";
			array[336] = "106F12A7";
			array2[336] = "6D57A638";
			array[337] = "19ED313C";
			array2[337] = "DD0F86F2";
			array[338] = "34B1E947";
			array2[338] = "E89F93A3";
			array[339] = "33D485BB";
			array2[339] = "A9B2A928";
			array[340] = "150E04E0";
			array2[340] = "F9BD12ED";
			array[341] = "376A1D07";
			array2[341] = "D10BEE50";
			array[342] = "2F10035A";
			array2[342] = "6869252C";
			array[343] = "17406032";
			array2[343] = "CBCD6318";
			array[344] = "1D497725";
			array2[344] = "E51EEC7B";
			array[345] = "38FB974A";
			array2[345] = "4249DA7F";
			array[346] = "13F74FF3";
			array2[346] = "4F1B1D77";
			array[347] = "2B034F57";
			array2[347] = "8BA3C3EA";
			array[348] = "1BE493AE";
			array2[348] = "AC97A7FE";
			array[349] = "3D16C13D";
			array2[349] = "8C7C53E7";
			array[350] = "13BC5713";
			array2[350] = "D1838007";
			array[351] = "1E2E0939";
			array2[351] = "511FB093";
			array[352] = "33DEE55F";
			array2[352] = "60B9C99A";
			array[353] = "2099B5ED";
			array2[353] = "71AD8200";
			array[354] = "19A50140";
			array2[354] = "A55F9E2D";
			array[355] = "37F4CE0E";
			array2[355] = "B003F5E2";
			array[356] = "38A031A4";
			array2[356] = "FA5B364C";
			array[357] = "216960D3";
			array2[357] = "21CFBB68";
			array[358] = "148C8382";
			array2[358] = "82671067";
			array[359] = "1B60A884";
			array2[359] = "606757FE";
			array[360] = "384B91DB";
			array2[360] = "AA5A5D0E";
			array[361] = "17901859";
			array2[361] = "4674BCE0";
			array[362] = "14D86622";
			array2[362] = "29446183";
			array[363] = "31FE4859";
			array2[363] = "61876B5A";
			array[364] = "14840C21";
			array2[364] = "56668E70";
			array[365] = "34F46A52";
			array2[365] = "6AEC5428";
			array[366] = "37138FF9";
			array2[366] = "FDAD8AF5";
			array[367] = "3390CFB3";
			array2[367] = "3D4E9C32";
			array[368] = "192071AA";
			array2[368] = "ACD23A1B";
			array[369] = "1C9ABA8F";
			array2[369] = "24069638";
			array[370] = "268DC2CF";
			array2[370] = "8EDD31FC";
			array[371] = "395CBFBE";
			array2[371] = "D3233D76";
			array[372] = "2B67EEAC";
			array2[372] = "F2962F44";
			array[373] = "1DF3CDA4";
			array2[373] = "7BD9E836";
			array[374] = "2FDD1289";
			array2[374] = "5D92EC89";
			array[375] = "2B0E0DA0";
			array2[375] = "DF84B51B";
			array[376] = "143DC96A";
			array2[376] = "FEEAFD82";
			array[377] = "166BCDAB";
			array2[377] = "DD0284B7";
			array[378] = "3028F52A";
			array2[378] = "281FBAD9";
			array[379] = "13DE4874";
			array2[379] = "A176ABF7";
			array[380] = "2F99A74B";
			array2[380] = "D71676F6";
			array[381] = "33D01FA4";
			array2[381] = "23489FB8";
			array[382] = "2A4C1B5F";
			array2[382] = "4476B868";
			array[383] = "3AAE22C1";
			array2[383] = "AB1DA926";
			array[384] = "11BFEA1D";
			array2[384] = "2921AFC1";
			array[385] = "12271B24";
			array2[385] = "C6A38775";
			array[386] = "1C8D7E70";
			array2[386] = "D20BE2A2";
			array[387] = "2A0B9B74";
			array2[387] = "53EE741C";
			array[388] = "1CBFFFEF";
			array2[388] = "4374C855";
			array[389] = "38BD812B";
			array2[389] = "A57E9F6B";
			array[390] = "1A858BE1";
			array2[390] = "F74C1390";
			array[391] = "3506115D";
			array2[391] = "E4AB4D4A";
			array[392] = "1DFD65F8";
			array2[392] = "A4ED5D8A";
			array[393] = "1CB14438";
			array2[393] = "D796D164";
			array[394] = "33F83C7C";
			array2[394] = "E172FCE0";
			array[395] = "1F8AAC0F";
			array2[395] = "1012D2C6";
			array[396] = "2DEE811C";
			array2[396] = "5DB20A4E";
			array[397] = "31EC9246";
			array2[397] = "3DD83E06";
			array[398] = "1A0D0D73";
			array2[398] = "B3399047";
			array[399] = "27F8E59A";
			array2[399] = "FFB1EB1C";
			array[400] = "1F05F996";
			array2[400] = "5EA81739";
			// Shifts every entry down by one, so entry 1 lands at index 0 and entry 400 at index
			// 399, giving the 0-based layout that CheckQueryCell indexes.
			for (int i = 1; i <= 400; i++)
			{
				modMisc.g_arrQinSoft[i - 1] = array[i];
				modMisc.g_arrQoutSoft[i - 1] = array2[i];
			}
		}

		/// <summary>
		/// Returns SoftLock.SoftwareCode from a lock set up like the license checks but with no
		/// license file assigned, so the value depends only on the name, password and binding
		/// settings.
		/// </summary>
		public static string GetRegKey()
		{
			SoftLock softLock = new SoftLock();
			softLock.SoftwareName = "kingdee kis erp V14.1";
			softLock.Password = microdogNew.EncryptSoftwarePwd();
			softLock.mb_LockToHardDriveID = true;
			softLock.mb_LockToCpuID = false;
			return softLock.SoftwareCode;
		}

		/// <summary>
		/// Looks for "license" in the process's current directory, then under
		/// CommonDefinition.LicensePath, and returns an empty string if neither file exists.
		/// </summary>
		public static string GetLicFilePath()
		{
			string text = string.Empty;
			string text2 = "\\";
			string currentDirectory = System.Environment.CurrentDirectory;
			// Adds a backslash only when the directory does not already end with one. Example:
			// D:\Srv becomes D:\Srv\license, while D:\ becomes D:\license.
			if (Microsoft.VisualBasic.Strings.Right(currentDirectory, 1) == text2)
			{
				text = currentDirectory + "license";
			}
			else
			{
				text = currentDirectory + text2 + "license";
			}
			if (!System.IO.File.Exists(text))
			{
				// LicensePath is joined with no separator added, so it has to end with a backslash
				// for the result to point inside that folder.
				text = CommonDefinition.LicensePath + "license";
			}
			if (!System.IO.File.Exists(text))
			{
				text = string.Empty;
			}
			return text;
		}

		/// <summary>
		/// Same search as GetLicFilePath for LicenseValidity.dat, except that no final existence
		/// check follows. When the file is missing from both places, this returns the
		/// LicensePath-based path anyway, never an empty string.
		/// </summary>
		public static string GetLicValidityFilePath()
		{
			string text = string.Empty;
			string text2 = "\\";
			string currentDirectory = System.Environment.CurrentDirectory;
			if (Microsoft.VisualBasic.Strings.Right(currentDirectory, 1) == text2)
			{
				text = currentDirectory + "LicenseValidity.dat";
			}
			else
			{
				text = currentDirectory + text2 + "LicenseValidity.dat";
			}
			if (!System.IO.File.Exists(text))
			{
				// Returned whether or not this file exists, so callers must check existence
				// themselves.
				text = CommonDefinition.LicensePath + "LicenseValidity.dat";
			}
			return text;
		}

		/// <summary>
		/// Mutable value type held in the static G_DogValue field; since it is a struct, assigning
		/// it elsewhere copies every field.
		/// </summary>
		public struct Type_DogValue
		{
			public long nPreLockerID;

			public DateTime dtLastDogCheck;

			public string strProductCompany;

			public string strSoftDogNo;

			public string strRegKey;

			public string strServerDate;

			public long lUserStatus;

			public long lPosLsMaxNum;

			public string Elite4HardWareKeyID;

			public string CusIdentityCode;
		}
	}
}
