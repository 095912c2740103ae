/*
 * Converts strings with a repeating-key XOR cipher and turns character codes into hex digit pairs
 * and back. Decode and Encode each hand the instance and the source string to i.fq and return what
 * gr gives back. CryptString XORs text with a password, and applying it twice with the same
 * password restores the input. StrToHex and HexToStr are paired encodings of character codes as
 * hex text.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using i = loader.i;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    public class ClsXOR
    {
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public string Decode(string ptSource)
        {
            // The instance and the source are packed with the current method for i.fq. Encode has
            // the same shape but passes different numeric arguments.
            object[] array = new object[2]
            {
                this,
                ptSource
            };
            return (string)i.fq(this, MethodBase.GetCurrentMethod(), 58848u, 36, 54804u, 32u, 250737u, 139852u, 38).gr(this, array);
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public string Encode(string ptSource)
        {
            object[] array = new object[2]
            {
                this,
                ptSource
            };
            return (string)i.fq(this, MethodBase.GetCurrentMethod(), 59368u, 36, 59336u, 32u, 250737u, 139852u, 37).gr(this, array);
        }

        private string CryptString(string ptSource, string ptPassword)
        {
            string text = ptSource;
            char[] array = text.ToCharArray();
            long num = 1L;
            long num2 = 0L;
            while (num <= ptSource.Length)
            {
                // The password index starts at 0, so the first step resets it to the password
                // length and then counts down. With password "abc", source positions 1 to 4 use
                // 'c', 'b', 'a', 'c'.
                num2--;
                if (num2 < 1)
                {
                    num2 = ptPassword.Length;
                }
                checked
                {
                    // Each character code is XORed with the current password character's code, and
                    // checked arithmetic applies to the conversions.
                    char c = Strings.ChrW(Strings.Asc(Strings.Mid(ptSource, (int)num, 1)) ^ Strings.Asc(Strings.Mid(ptPassword, (int)num2, 1)));
                    array[(int)num - 1] = c;
                }
                num++;
            }

            text = string.Empty;
            for (int k = 0; k < array.Length; k++)
            {
                text += array[k].ToString();
            }

            return text;
        }

        private string HexToStr(string HexStr)
        {
            string empty = string.Empty;
            string empty2 = string.Empty;
            checked
            {
                for (int i = 1; i <= HexStr.Length; i += 2)
                {
                    empty = Strings.Mid(HexStr, i, 2);
                    // A pair above "80" is joined with the next pair into one four-digit code. For
                    // example, "B0A1" becomes 0xB0A1, while "41" gives 'A'.
                    if (empty.CompareTo("80") > 0)
                    {
                        i += 2;
                        empty += Strings.Mid(HexStr, i, 2);
                    }

                    empty = "0x" + empty;
                    empty2 += Conversions.ToString(Strings.ChrW(Convert.ToInt32(empty, 16)));
                }

                return empty2;
            }
        }

        private string StrToHex(string str)
        {
            string text = string.Empty;
            checked
            {
                for (int i = 1; i <= str.Length; i++)
                {
                    string text2 = Conversion.Hex(Strings.Asc(Strings.Mid(str, i, 1)));
                    // Codes under 16 are padded to two digits, so character 10 becomes "0A" and
                    // HexToStr can read it back as a pair.
                    if (text2.Length == 1)
                    {
                        text2 = "0" + text2;
                    }

                    text += text2;
                }

                return text;
            }
        }
    }

}
