/*
 * Decodes payloads that arrive as hex text wrapping Base64 text of 128-byte RSA blocks, and
 * returns the recovered plaintext as a string. Decode1024 splits off a four-digit length, turns
 * the hex into characters with HexToStr and then into bytes with DecodeBase64Byte, and hands them
 * to HardwareKeyRSADecrypt, which reloads the embedded public key and runs RSAPublicDecrypt block
 * by block. Big-number arithmetic happens in numbered registers inside _BaseUtilClass (1 for the
 * working block, 2 for the modulus, 3 for the exponent), so LargeInit and LoadPubKey must run
 * before any block is raised to the exponent. The static pubKey and those registers are shared by
 * every call in the process.
 */
using static Kingdee.DRAVEZA.MobWeb.ServerManager.KFOXClass;
using System;
using System.Linq;
using Microsoft.VisualBasic;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
	public class elite4
	{
		/// <summary>
		/// Standard Base64 alphabet followed by '=', so a 1-based InStr lookup yields 1..64 for
		/// data characters, 65 for padding and 0 for anything else; DecodeBase64Byte branches on
		/// exactly those three ranges.
		/// </summary>
		private const string BASE64CHR = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";

		/// <summary>
		/// Filled by InitBase with the 64 single-character strings of BASE64CHR, index 0 holding
		/// "A".
		/// </summary>
		static string[] psBase64Chr = new string[64];

		public struct S4_RSA_PRIVATE_KEY
		{
			byte[] modulus;
			byte[] publicExponent;
			byte[] exponent;
			byte[] prime;
			byte[] primeExponent;
			byte[] coefficient;
		}

		/// <summary>
		/// Both arrays are 128 bytes, most significant byte first: LoadPubKey reads index 0 first
		/// and shifts it left as each later byte is added.
		/// </summary>
		public struct S4_RSA_PUBLIC_KEY
		{
			public byte[] modulus;
			public byte[] exponent;
		}

		/// <summary>
		/// Key and block size in bytes, i.e. 1024 bits; RSAPublicDecrypt and LoadPubKey use the
		/// literal 128 instead of this field, so a change here must be matched there.
		/// </summary>
		static int S4_RSA_MODULUS_LEN = 128;

		public static S4_RSA_PUBLIC_KEY pubKey;

		public static S4_RSA_PRIVATE_KEY priKey;

		/// <summary>
		/// Allocates fresh arrays and sets every byte of the modulus and exponent, replacing
		/// whatever pubKey held before.
		/// </summary>
		public static void LoadRSAPublicKey()
		{
			pubKey = new S4_RSA_PUBLIC_KEY();
			pubKey.modulus = new byte[S4_RSA_MODULUS_LEN];
			pubKey.exponent = new byte[S4_RSA_MODULUS_LEN];

			pubKey.modulus[0] = Convert.ToByte(0xac);
			pubKey.modulus[1] = Convert.ToByte(0x66);
			pubKey.modulus[2] = Convert.ToByte(0xb0);
			pubKey.modulus[3] = Convert.ToByte(0xb2);
			pubKey.modulus[4] = Convert.ToByte(0xa6);
			pubKey.modulus[5] = Convert.ToByte(0x5a);
			pubKey.modulus[6] = Convert.ToByte(0xe6);
			pubKey.modulus[7] = Convert.ToByte(0xc4);
			pubKey.modulus[8] = Convert.ToByte(0x92);
			pubKey.modulus[9] = Convert.ToByte(0xf6);
			pubKey.modulus[10] = Convert.ToByte(0x21);
			pubKey.modulus[11] = Convert.ToByte(0x27);
			pubKey.modulus[12] = Convert.ToByte(0x89);
			pubKey.modulus[13] = Convert.ToByte(0xd3);
			pubKey.modulus[14] = Convert.ToByte(0x3c);
			pubKey.modulus[15] = Convert.ToByte(0x3d);
			pubKey.modulus[16] = Convert.ToByte(0xcc);
			pubKey.modulus[17] = Convert.ToByte(0x4c);
			pubKey.modulus[18] = Convert.ToByte(0xae);
			pubKey.modulus[19] = Convert.ToByte(0xb7);
			pubKey.modulus[20] = Convert.ToByte(0x09);
			pubKey.modulus[21] = Convert.ToByte(0x9e);
			pubKey.modulus[22] = Convert.ToByte(0xc0);
			pubKey.modulus[23] = Convert.ToByte(0x75);
			pubKey.modulus[24] = Convert.ToByte(0x00);
			pubKey.modulus[25] = Convert.ToByte(0xdf);
			pubKey.modulus[26] = Convert.ToByte(0x76);
			pubKey.modulus[27] = Convert.ToByte(0x43);
			pubKey.modulus[28] = Convert.ToByte(0x67);
			pubKey.modulus[29] = Convert.ToByte(0x77);
			pubKey.modulus[30] = Convert.ToByte(0xa8);
			pubKey.modulus[31] = Convert.ToByte(0xca);
			pubKey.modulus[32] = Convert.ToByte(0x01);
			pubKey.modulus[33] = Convert.ToByte(0x66);
			pubKey.modulus[34] = Convert.ToByte(0xca);
			pubKey.modulus[35] = Convert.ToByte(0x57);
			pubKey.modulus[36] = Convert.ToByte(0xa7);
			pubKey.modulus[37] = Convert.ToByte(0x40);
			pubKey.modulus[38] = Convert.ToByte(0xf5);
			pubKey.modulus[39] = Convert.ToByte(0xec);
			pubKey.modulus[40] = Convert.ToByte(0x2c);
			pubKey.modulus[41] = Convert.ToByte(0xda);
			pubKey.modulus[42] = Convert.ToByte(0x76);
			pubKey.modulus[43] = Convert.ToByte(0xdc);
			pubKey.modulus[44] = Convert.ToByte(0x6f);
			pubKey.modulus[45] = Convert.ToByte(0x20);
			pubKey.modulus[46] = Convert.ToByte(0x2c);
			pubKey.modulus[47] = Convert.ToByte(0x22);
			pubKey.modulus[48] = Convert.ToByte(0x6b);
			pubKey.modulus[49] = Convert.ToByte(0xf7);
			pubKey.modulus[50] = Convert.ToByte(0x06);
			pubKey.modulus[51] = Convert.ToByte(0x9b);
			pubKey.modulus[52] = Convert.ToByte(0x99);
			pubKey.modulus[53] = Convert.ToByte(0x14);
			pubKey.modulus[54] = Convert.ToByte(0x30);
			pubKey.modulus[55] = Convert.ToByte(0xa8);
			pubKey.modulus[56] = Convert.ToByte(0x87);
			pubKey.modulus[57] = Convert.ToByte(0xa8);
			pubKey.modulus[58] = Convert.ToByte(0xe3);
			pubKey.modulus[59] = Convert.ToByte(0x20);
			pubKey.modulus[60] = Convert.ToByte(0xa7);
			pubKey.modulus[61] = Convert.ToByte(0xee);
			pubKey.modulus[62] = Convert.ToByte(0x95);
			pubKey.modulus[63] = Convert.ToByte(0x90);
			pubKey.modulus[64] = Convert.ToByte(0x43);
			pubKey.modulus[65] = Convert.ToByte(0x43);
			pubKey.modulus[66] = Convert.ToByte(0xde);
			pubKey.modulus[67] = Convert.ToByte(0x4d);
			pubKey.modulus[68] = Convert.ToByte(0xea);
			pubKey.modulus[69] = Convert.ToByte(0x14);
			pubKey.modulus[70] = Convert.ToByte(0xce);
			pubKey.modulus[71] = Convert.ToByte(0xc8);
			pubKey.modulus[72] = Convert.ToByte(0x84);
			pubKey.modulus[73] = Convert.ToByte(0x20);
			pubKey.modulus[74] = Convert.ToByte(0xa1);
			pubKey.modulus[75] = Convert.ToByte(0xff);
			pubKey.modulus[76] = Convert.ToByte(0xbf);
			pubKey.modulus[77] = Convert.ToByte(0x13);
			pubKey.modulus[78] = Convert.ToByte(0x2b);
			pubKey.modulus[79] = Convert.ToByte(0x40);
			pubKey.modulus[80] = Convert.ToByte(0xe0);
			pubKey.modulus[81] = Convert.ToByte(0x20);
			pubKey.modulus[82] = Convert.ToByte(0x25);
			pubKey.modulus[83] = Convert.ToByte(0x4b);
			pubKey.modulus[84] = Convert.ToByte(0xb0);
			pubKey.modulus[85] = Convert.ToByte(0xb1);
			pubKey.modulus[86] = Convert.ToByte(0x7b);
			pubKey.modulus[87] = Convert.ToByte(0xa8);
			pubKey.modulus[88] = Convert.ToByte(0x1f);
			pubKey.modulus[89] = Convert.ToByte(0xe5);
			pubKey.modulus[90] = Convert.ToByte(0xa4);
			pubKey.modulus[91] = Convert.ToByte(0x8b);
			pubKey.modulus[92] = Convert.ToByte(0x01);
			pubKey.modulus[93] = Convert.ToByte(0x85);
			pubKey.modulus[94] = Convert.ToByte(0xcb);
			pubKey.modulus[95] = Convert.ToByte(0x5f);
			pubKey.modulus[96] = Convert.ToByte(0x4d);
			pubKey.modulus[97] = Convert.ToByte(0xa2);
			pubKey.modulus[98] = Convert.ToByte(0x7e);
			pubKey.modulus[99] = Convert.ToByte(0x47);
			pubKey.modulus[100] = Convert.ToByte(0x03);
			pubKey.modulus[101] = Convert.ToByte(0x7f);
			pubKey.modulus[102] = Convert.ToByte(0xf5);
			pubKey.modulus[103] = Convert.ToByte(0x1f);
			pubKey.modulus[104] = Convert.ToByte(0x8f);
			pubKey.modulus[105] = Convert.ToByte(0x3d);
			pubKey.modulus[106] = Convert.ToByte(0x03);
			pubKey.modulus[107] = Convert.ToByte(0x47);
			pubKey.modulus[108] = Convert.ToByte(0xcd);
			pubKey.modulus[109] = Convert.ToByte(0xfa);
			pubKey.modulus[110] = Convert.ToByte(0x1d);
			pubKey.modulus[111] = Convert.ToByte(0x4d);
			pubKey.modulus[112] = Convert.ToByte(0xce);
			pubKey.modulus[113] = Convert.ToByte(0x30);
			pubKey.modulus[114] = Convert.ToByte(0x18);
			pubKey.modulus[115] = Convert.ToByte(0x62);
			pubKey.modulus[116] = Convert.ToByte(0x87);
			pubKey.modulus[117] = Convert.ToByte(0x7d);
			pubKey.modulus[118] = Convert.ToByte(0x19);
			pubKey.modulus[119] = Convert.ToByte(0x12);
			pubKey.modulus[120] = Convert.ToByte(0x3e);
			pubKey.modulus[121] = Convert.ToByte(0x7f);
			pubKey.modulus[122] = Convert.ToByte(0x7b);
			pubKey.modulus[123] = Convert.ToByte(0x3e);
			pubKey.modulus[124] = Convert.ToByte(0x01);
			pubKey.modulus[125] = Convert.ToByte(0x71);
			pubKey.modulus[126] = Convert.ToByte(0x9b);
			pubKey.modulus[127] = Convert.ToByte(0x99);

			// The exponent is left-padded with zero bytes to the full 128 so LoadPubKey can read
			// it with the same loop as the modulus.
			pubKey.exponent[0] = Convert.ToByte(0x00);
			pubKey.exponent[1] = Convert.ToByte(0x00);
			pubKey.exponent[2] = Convert.ToByte(0x00);
			pubKey.exponent[3] = Convert.ToByte(0x00);
			pubKey.exponent[4] = Convert.ToByte(0x00);
			pubKey.exponent[5] = Convert.ToByte(0x00);
			pubKey.exponent[6] = Convert.ToByte(0x00);
			pubKey.exponent[7] = Convert.ToByte(0x00);
			pubKey.exponent[8] = Convert.ToByte(0x00);
			pubKey.exponent[9] = Convert.ToByte(0x00);
			pubKey.exponent[10] = Convert.ToByte(0x00);
			pubKey.exponent[11] = Convert.ToByte(0x00);
			pubKey.exponent[12] = Convert.ToByte(0x00);
			pubKey.exponent[13] = Convert.ToByte(0x00);
			pubKey.exponent[14] = Convert.ToByte(0x00);
			pubKey.exponent[15] = Convert.ToByte(0x00);
			pubKey.exponent[16] = Convert.ToByte(0x00);
			pubKey.exponent[17] = Convert.ToByte(0x00);
			pubKey.exponent[18] = Convert.ToByte(0x00);
			pubKey.exponent[19] = Convert.ToByte(0x00);
			pubKey.exponent[20] = Convert.ToByte(0x00);
			pubKey.exponent[21] = Convert.ToByte(0x00);
			pubKey.exponent[22] = Convert.ToByte(0x00);
			pubKey.exponent[23] = Convert.ToByte(0x00);
			pubKey.exponent[24] = Convert.ToByte(0x00);
			pubKey.exponent[25] = Convert.ToByte(0x00);
			pubKey.exponent[26] = Convert.ToByte(0x00);
			pubKey.exponent[27] = Convert.ToByte(0x00);
			pubKey.exponent[28] = Convert.ToByte(0x00);
			pubKey.exponent[29] = Convert.ToByte(0x00);
			pubKey.exponent[30] = Convert.ToByte(0x00);
			pubKey.exponent[31] = Convert.ToByte(0x00);
			pubKey.exponent[32] = Convert.ToByte(0x00);
			pubKey.exponent[33] = Convert.ToByte(0x00);
			pubKey.exponent[34] = Convert.ToByte(0x00);
			pubKey.exponent[35] = Convert.ToByte(0x00);
			pubKey.exponent[36] = Convert.ToByte(0x00);
			pubKey.exponent[37] = Convert.ToByte(0x00);
			pubKey.exponent[38] = Convert.ToByte(0x00);
			pubKey.exponent[39] = Convert.ToByte(0x00);
			pubKey.exponent[40] = Convert.ToByte(0x00);
			pubKey.exponent[41] = Convert.ToByte(0x00);
			pubKey.exponent[42] = Convert.ToByte(0x00);
			pubKey.exponent[43] = Convert.ToByte(0x00);
			pubKey.exponent[44] = Convert.ToByte(0x00);
			pubKey.exponent[45] = Convert.ToByte(0x00);
			pubKey.exponent[46] = Convert.ToByte(0x00);
			pubKey.exponent[47] = Convert.ToByte(0x00);
			pubKey.exponent[48] = Convert.ToByte(0x00);
			pubKey.exponent[49] = Convert.ToByte(0x00);
			pubKey.exponent[50] = Convert.ToByte(0x00);
			pubKey.exponent[51] = Convert.ToByte(0x00);
			pubKey.exponent[52] = Convert.ToByte(0x00);
			pubKey.exponent[53] = Convert.ToByte(0x00);
			pubKey.exponent[54] = Convert.ToByte(0x00);
			pubKey.exponent[55] = Convert.ToByte(0x00);
			pubKey.exponent[56] = Convert.ToByte(0x00);
			pubKey.exponent[57] = Convert.ToByte(0x00);
			pubKey.exponent[58] = Convert.ToByte(0x00);
			pubKey.exponent[59] = Convert.ToByte(0x00);
			pubKey.exponent[60] = Convert.ToByte(0x00);
			pubKey.exponent[61] = Convert.ToByte(0x00);
			pubKey.exponent[62] = Convert.ToByte(0x00);
			pubKey.exponent[63] = Convert.ToByte(0x00);
			pubKey.exponent[64] = Convert.ToByte(0x00);
			pubKey.exponent[65] = Convert.ToByte(0x00);
			pubKey.exponent[66] = Convert.ToByte(0x00);
			pubKey.exponent[67] = Convert.ToByte(0x00);
			pubKey.exponent[68] = Convert.ToByte(0x00);
			pubKey.exponent[69] = Convert.ToByte(0x00);
			pubKey.exponent[70] = Convert.ToByte(0x00);
			pubKey.exponent[71] = Convert.ToByte(0x00);
			pubKey.exponent[72] = Convert.ToByte(0x00);
			pubKey.exponent[73] = Convert.ToByte(0x00);
			pubKey.exponent[74] = Convert.ToByte(0x00);
			pubKey.exponent[75] = Convert.ToByte(0x00);
			pubKey.exponent[76] = Convert.ToByte(0x00);
			pubKey.exponent[77] = Convert.ToByte(0x00);
			pubKey.exponent[78] = Convert.ToByte(0x00);
			pubKey.exponent[79] = Convert.ToByte(0x00);
			pubKey.exponent[80] = Convert.ToByte(0x00);
			pubKey.exponent[81] = Convert.ToByte(0x00);
			pubKey.exponent[82] = Convert.ToByte(0x00);
			pubKey.exponent[83] = Convert.ToByte(0x00);
			pubKey.exponent[84] = Convert.ToByte(0x00);
			pubKey.exponent[85] = Convert.ToByte(0x00);
			pubKey.exponent[86] = Convert.ToByte(0x00);
			pubKey.exponent[87] = Convert.ToByte(0x00);
			pubKey.exponent[88] = Convert.ToByte(0x00);
			pubKey.exponent[89] = Convert.ToByte(0x00);
			pubKey.exponent[90] = Convert.ToByte(0x00);
			pubKey.exponent[91] = Convert.ToByte(0x00);
			pubKey.exponent[92] = Convert.ToByte(0x00);
			pubKey.exponent[93] = Convert.ToByte(0x00);
			pubKey.exponent[94] = Convert.ToByte(0x00);
			pubKey.exponent[95] = Convert.ToByte(0x00);
			pubKey.exponent[96] = Convert.ToByte(0x00);
			pubKey.exponent[97] = Convert.ToByte(0x00);
			pubKey.exponent[98] = Convert.ToByte(0x00);
			pubKey.exponent[99] = Convert.ToByte(0x00);
			pubKey.exponent[100] = Convert.ToByte(0x00);
			pubKey.exponent[101] = Convert.ToByte(0x00);
			pubKey.exponent[102] = Convert.ToByte(0x00);
			pubKey.exponent[103] = Convert.ToByte(0x00);
			pubKey.exponent[104] = Convert.ToByte(0x00);
			pubKey.exponent[105] = Convert.ToByte(0x00);
			pubKey.exponent[106] = Convert.ToByte(0x00);
			pubKey.exponent[107] = Convert.ToByte(0x00);
			pubKey.exponent[108] = Convert.ToByte(0x00);
			pubKey.exponent[109] = Convert.ToByte(0x00);
			pubKey.exponent[110] = Convert.ToByte(0x00);
			pubKey.exponent[111] = Convert.ToByte(0x00);
			pubKey.exponent[112] = Convert.ToByte(0x00);
			pubKey.exponent[113] = Convert.ToByte(0x00);
			pubKey.exponent[114] = Convert.ToByte(0x00);
			pubKey.exponent[115] = Convert.ToByte(0x00);
			pubKey.exponent[116] = Convert.ToByte(0x00);
			pubKey.exponent[117] = Convert.ToByte(0x00);
			pubKey.exponent[118] = Convert.ToByte(0x00);
			pubKey.exponent[119] = Convert.ToByte(0x00);
			pubKey.exponent[120] = Convert.ToByte(0x00);
			pubKey.exponent[121] = Convert.ToByte(0x00);
			pubKey.exponent[122] = Convert.ToByte(0x00);
			pubKey.exponent[123] = Convert.ToByte(0x00);
			pubKey.exponent[124] = Convert.ToByte(0x00);
			pubKey.exponent[125] = Convert.ToByte(0x01);
			pubKey.exponent[126] = Convert.ToByte(0x00);
			pubKey.exponent[127] = Convert.ToByte(0x01);
		}

		/// <summary>
		/// Delegates entirely to ClsRSA.Decode; none of this class's state is involved.
		/// </summary>
		public static string Decode32(string pStrMessage)
		{
			return ClsRSA.Decode(pStrMessage) ;
		}

		/// <summary>
		/// Input is hex text followed by exactly four decimal digits giving the ciphertext byte
		/// count, which must be a multiple of 128. Decryption failures yield an empty string rather
		/// than an exception, but non-numeric trailing characters or input shorter than four
		/// characters throw from Convert.ToInt32 or Strings.Left.
		/// </summary>
		public static string Decode1024(string strInput)
		{
			int i;
			byte[] cipcipean = new byte[2047];
			byte[] cipetxt;
			long cipleen;
			string sOut = string.Empty;

			// E.g. a suffix of "0256" gives 256, i.e. two RSA blocks.
			cipleen = Convert.ToInt32(Strings.Right(strInput, 4));
			cipetxt = DecodeBase64Byte(HexToStr(Strings.Left(strInput, strInput.Length - 4)));	//hexstr to str
			// sOut starts empty because HardwareKeyRSADecrypt appends to it rather than
			// overwriting it.
			i = HardwareKeyRSADecrypt(ref cipetxt, cipleen, ref sOut);
			if (i != 0) sOut = string.Empty;
			return sOut;
		}

		/// <summary>
		/// Decodes four characters at a time into up to three bytes, collecting them in an
		/// ArrayList; padding shortens the last group and any character outside BASE64CHR makes the
		/// result null.
		/// </summary>
		public static byte[] DecodeBase64Byte(String str2Decode)
		{
			byte[] bytesOut = null;
			byte[] char8Bit = new byte[4];
			System.Collections.ArrayList bytesOut1 = new System.Collections.ArrayList();
			long nSeekOut = 0, thisStage = 0;

			InitBase();
			// Only CRLF pairs are removed; a lone LF or a space is not in BASE64CHR and ends
			// decoding with null.
			string strTemp = str2Decode.Replace("\r\n", string.Empty);
			for (int nSeek = 1; nSeek <= (strTemp.Length); nSeek +=  4)
			{
				int cCounter = 4;
				for (int nPointer = 0; nPointer <= 3; nPointer++)
				{
					// Strings.Mid is 1-based, which is why nSeek starts at 1.
					int nSeekOut0 = Strings.InStr(1, BASE64CHR, Strings.Mid(strTemp, nSeek + nPointer, 1), CompareMethod.Binary);
					if (nSeekOut0 >= 1 && nSeekOut0 <= 64)
					{
						char8Bit[nPointer] = Convert.ToByte(nSeekOut0-1);
					}
					else if (nSeekOut0 == 65)
					{
						// cCounter becomes the number of data characters before '='; e.g. "QQ=="
						// stops at index 2, so cCounter is 2 and one byte is emitted.
						cCounter = nPointer;
						break;
					}
					else if (nSeekOut0 == 0)
					{
						// bytesOut is still null at this point, so one unknown character discards
						// every byte already collected.
						return bytesOut;
					}
				}
				//Sixbit to eightbit
				char8Bit[0] = Convert.ToByte(char8Bit[0] * 4 + ((char8Bit[1] & 0x30) / 16));
				// Regroups four 6-bit values into three bytes; e.g. "TWFu" gives 19, 22, 5, 46,
				// which become 77, 97, 110.
				char8Bit[1] = Convert.ToByte(((char8Bit[1] & 0x0f) * 16 + ((char8Bit[2] & 0x3c) / 4)));
				char8Bit[2] = Convert.ToByte(((char8Bit[2] & 0x03) * 64 + char8Bit[3]));

				//assign output by the number from 1 to 3
				thisStage = nSeekOut;
				// Emits cCounter - 1 bytes: three for a full group, two for one '=' and one for
				// two. E.g. thisStage 0 and cCounter 4 give nSeekOut 2, copying indices 0..2; the
				// +1 below makes the next group start at 3.
				nSeekOut = nSeekOut + (cCounter - 1) - 1;			 
				for (long nPointer = thisStage; nPointer <= nSeekOut; nPointer++)
				{
					bytesOut1.Add(char8Bit[nPointer-thisStage]);
				} 
				nSeekOut = nSeekOut + 1;
			}

			// Copies the boxed bytes out of the ArrayList into a plain array of exactly the
			// decoded length.
			bytesOut = new byte[bytesOut1.Count];
			for (int i = 0; i < bytesOut1.Count; i++)
			{
				bytesOut[i] = Convert.ToByte(bytesOut1[i]);
			}
			return bytesOut;
		}

		/// <summary>
		/// Rebuilt on every DecodeBase64Byte call; the result is the same each time.
		/// </summary>
		private static void InitBase()
		{
			 for (int i = 0; i <= 63; i++) 
			 {
			 	psBase64Chr[i] = Strings.Mid(BASE64CHR, i + 1, 1);
			 }
		}
		/// <summary>
		/// Turns hex text into a string, one character per hex value, read left to right in pairs.
		/// </summary>
		public static string HexToStr(String HexStr)
		{
			string str1;
			string str2 = string.Empty;
			for (int i = 1; i<= HexStr.Length; i+= 2)
			{
				str1 = Strings.Mid(HexStr,  i, 2);
				// Pairs that sort after "80" take the next pair as well, forming a four-digit
				// value; "80" and lower pairs stay single. E.g. "41" gives 0x41, while "B0A1"
				// gives the single value 0xB0A1.
				if (str1.CompareTo("80") > 0)
				{
					// Advancing i here, plus the loop's own step of 2, skips both consumed pairs.
					i = i + 2;
					str1 = str1 + Strings.Mid(HexStr,  i, 2);
				}
				str1 = "0x" + str1;
				int intdecnum = Convert.ToInt32(str1, 16);
				str2 = str2 + Strings.Chr(intdecnum);
			}	
			return str2;
		}


		/// <summary>
		/// Returns 0 and appends the plaintext to sOut on success, or -1 with sOut untouched when
		/// RSAPublicDecrypt reports any nonzero code.
		/// </summary>
		public static int HardwareKeyRSADecrypt(ref byte[] cipherBuf, long cipherLen, ref string sOut)
		{
			byte[] plainBuf = new byte[1872];
			long plainLen = 0;
			int n = netRSA.ui;
			// Initialises the big-number registers with netRSA.ui before any key or block is
			// loaded; this return value is overwritten by the decrypt result and never checked.
			int nRetVal = _BaseUtilClass.LargeInit(n);
			// Reloads the key on each call, so pubKey holds the embedded values even if another
			// caller replaced the shared field.
			LoadRSAPublicKey () ;
			nRetVal =RSAPublicDecrypt (ref cipherBuf , cipherLen, ref plainBuf, ref plainLen, ref pubKey );
			if (nRetVal != 0) 
				return -1;
			else{
				// Each plaintext byte becomes one character via Strings.Chr, appended after
				// whatever sOut already held.
				for (int i = 0; i <= (plainLen - 1); i++)
				{
					sOut = sOut + Strings.Chr((int)plainBuf[i]);
				}
				return 0 ;
			}
		}

		/// <summary>
		/// Return codes: 0 on success, -1 when cipherLen is not a multiple of 128, -2 for a block
		/// without the 00 01 header, -3 for a block with no zero separator. plainLen is set only on
		/// success.
		/// </summary>
		public static int RSAPublicDecrypt(ref  byte[] cipherText,
long cipherLen, ref byte[] plainText, ref long plainLen, ref S4_RSA_PUBLIC_KEY pubKey)
		{
			int  ret = 0;
			byte[] bTmpBuf = new byte[128];
			// These are register numbers inside _BaseUtilClass, not values: 1 holds the working
			// block, 2 the modulus, 3 the exponent.
			int eM_rM = 1;
			int rN = 2;
			int N_pubE = 3;
			int i;

			// E.g. 256 gives two blocks; 200 is rejected before any register is touched.
			if ((cipherLen % 128) != 0) return -1;
			LoadPubKey (rN, N_pubE, ref pubKey);
			long cipherBlocks = cipherLen / 128;
			int cPos = 0, pPos = 0;
			for (int cb = 1; cb <= (cipherBlocks); cb++)
			{
				// Clears register 1, then builds the block big-endian: each earlier byte is
				// shifted up 8 bits before the next is added, so bytes AB CD give 0xABCD.
				_BaseUtilClass.Letf(eM_rM, 0);
				for (i = 1; i <= 128; i++)
				{
					if (i > 1) _BaseUtilClass.Lsft (eM_rM,  8);
					byte Ltext = cipherText[cPos] ;
					_BaseUtilClass.Inc (eM_rM, Ltext);
					cPos++;
				}
				RSAPublicBlock(eM_rM, rN, N_pubE);
				for (i = 1; i <= 128; i++)
				{
					// Takes the low byte and shifts right, filling bTmpBuf from index 127 downward
					// so it is big-endian again, leading zero bytes included.
					bTmpBuf[128 - i] = Convert.ToByte( _BaseUtilClass.Gete(eM_rM, 0) & 0xff);
					_BaseUtilClass.Rsft (eM_rM, 8);
				}

				// Expects the PKCS #1 v1.5 block type 1 layout: 00 01, padding, a 00 separator,
				// then data.
				if (bTmpBuf[0] != 0 || bTmpBuf[1] != 1) return -2;
				for (i = 2; i <= 127; i++)
				{
					if (bTmpBuf[i] == 0) break;
				}

				if (i > 127) return -3;
				// Skips the separator. E.g. a block 00 01 FF ... FF 00 41 42 whose zero sits at
				// index 125 copies indices 126..127, adding two bytes.
				i = i + 1;

				for (; i <= 127; i++)
				{
					// pPos runs across blocks, so the payloads of all blocks are concatenated in
					// order.
					plainText[pPos] = bTmpBuf[i];
					pPos = pPos + 1;
				}
			}
			plainLen = pPos;
			ret = 0;
			return ret;
		}

		/// <summary>
		/// N and e are register numbers; the modulus goes into N and the exponent into e, each read
		/// from index 0 to 127, shifting left 8 bits before every byte after the first.
		/// </summary>
		static void LoadPubKey(int N, int e, ref S4_RSA_PUBLIC_KEY pubKey)
		{
			int L ;
			int pM_pubkey = 1;
			int rN = 2;
			
			_BaseUtilClass.Letf (N,0);
			for (int i = 0; i < 128; i++)
			{
				if (i > 0) _BaseUtilClass.Lsft (N, 8);
				L = pubKey.modulus[i];
				_BaseUtilClass.Inc (N , L);
			}

			 
			for (int i = 0; i < 128; i++)
			{
				if (i > 0) _BaseUtilClass.Lsft (e, 8);
				L = pubKey.exponent[i];
				_BaseUtilClass.Inc (e, L);
			}
 
		}

		/// <summary>
		/// ModExp
		/// </summary>
		public static long Crypt(long pLngMessage, int pLngKey)
		{
			// Computes pLngMessage^pLngKey mod ClsRSA.Modulus: it starts from the message for an
			// odd key or 1 for an even one, then multiplies by the squared message pLngKey / 2
			// times. E.g. message 3, key 5, modulus 7: start 3; 9 % 7 = 2; 2 * 3 % 7 = 6; 2 * 6 %
			// 7 = 5, which equals 243 % 7.
			long lngRet = (pLngKey % 2) == 0 ? 1 : pLngMessage;
			long lngTmp;

			for (int intN = 0; intN < (pLngKey / 2); intN++)
			{
				// Results are exact only while pLngMessage squared and lngTmp * lngRet fit in a
				// long.
				lngTmp = pLngMessage * pLngMessage % ClsRSA.Modulus ;
				lngRet = lngTmp * lngRet % ClsRSA.Modulus ;
			}
			return lngRet;
		}

		/// <summary>
		/// Leaves the result in register m; N and e are register numbers and are only read.
		/// </summary>
		private static void RSAPublicBlock(int m, int N, int e)
		{
			 _BaseUtilClass.Modpwr(m, e, N);			// m := m^e % N
		}
	}
}
