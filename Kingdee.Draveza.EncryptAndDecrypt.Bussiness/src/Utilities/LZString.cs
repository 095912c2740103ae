/*
 * Compresses strings with a growing phrase dictionary and unpacks them again, packing
 * variable-width codes into 6-bit Base64 characters. Compress and Decompress must change code
 * width at exactly the same points, or every later code is misread. Codes 0, 1 and 2 are reserved
 * in both: an 8-bit literal, a 16-bit literal and end-of-stream.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Kingdee.Draveza.EncryptAndDecrypt.Bussiness.Utilities
{
    /// <summary>
    /// LZString 压缩（Base64 形式，与 lz-string 的 compressToBase64 / decompressFromBase64 一致）
    /// </summary>
    public class LZString
    {
        private const string KeyStrBase64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";

        public string compressToBase64(string input)
        {
            if (input == null)
                return "";
            string res = Compress(input, 6, a => KeyStrBase64[a]);
            // Pads to a multiple of four characters. Example: a 6-character result (6 % 4 = 2)
            // gets "==".
            switch (res.Length % 4)
            {
                case 1: return res + "===";
                case 2: return res + "==";
                case 3: return res + "=";
                default: return res;
            }
        }

        public string decompressFromBase64(string input)
        {
            if (input == null)
                return "";
            // An empty string gives null here, while a null input gives "".
            if (input == "")
                return null;
            // resetValue 32 is the top bit of a 6-bit value, so each input character yields 6
            // bits.
            return Decompress(input.Length, 32, index => KeyStrBase64.IndexOf(input[index]));
        }

        private static string Compress(string uncompressed, int bitsPerChar, Func<int, char> getCharFromInt)
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            HashSet<string> dictionaryToCreate = new HashSet<string>();
            string w = "";
            // dictSize starts at 3 because codes 0–2 are reserved. With two code bits the first
            // emitted code is 2 bits wide.
            int enlargeIn = 2, dictSize = 3, numBits = 2;
            StringBuilder data = new StringBuilder();
            int dataVal = 0, dataPosition = 0;

            // Takes value's bits lowest first and shifts them into dataVal. Each time 6 bits are
            // collected, it appends one alphabet character.
            Action<int, int> writeBits = (bits, value) =>
            {
                for (int i = 0; i < bits; i++)
                {
                    dataVal = (dataVal << 1) | (value & 1);
                    if (dataPosition == bitsPerChar - 1)
                    {
                        dataPosition = 0;
                        data.Append(getCharFromInt(dataVal));
                        dataVal = 0;
                    }
                    else
                    {
                        dataPosition++;
                    }
                    value >>= 1;
                }
            };
            Action writeW = () =>
            {
                if (dictionaryToCreate.Contains(w))
                {
                    // A character seen for the first time is sent as marker 0 plus 8 bits, or
                    // marker 1 plus 16 bits. The decoder adds it to its dictionary at that point.
                    if (w[0] < 256)
                    {
                        writeBits(numBits, 0);
                        writeBits(8, w[0]);
                    }
                    else
                    {
                        writeBits(numBits, 1);
                        writeBits(16, w[0]);
                    }
                    // This extra decrement matches the decoder's decrement when it adds a literal.
                    // The one below matches its "w + entry[0]" entry.
                    enlargeIn--;
                    if (enlargeIn == 0)
                    {
                        enlargeIn = 1 << numBits;
                        numBits++;
                    }
                    dictionaryToCreate.Remove(w);
                }
                else
                {
                    writeBits(numBits, dictionary[w]);
                }
                enlargeIn--;
                if (enlargeIn == 0)
                {
                    enlargeIn = 1 << numBits;
                    numBits++;
                }
            };

            foreach (char ch in uncompressed)
            {
                string c = ch.ToString();
                if (!dictionary.ContainsKey(c))
                {
                    dictionary[c] = dictSize++;
                    dictionaryToCreate.Add(c);
                }
                string wc = w + c;
                if (dictionary.ContainsKey(wc))
                {
                    w = wc;
                }
                else
                {
                    writeW();
                    dictionary[wc] = dictSize++;
                    w = c;
                }
            }
            // Empty input skips this. Only the 2-bit end marker is written, so decoding returns
            // "".
            if (w != "")
                writeW();

            // 结束标记
            writeBits(numBits, 2);
            // Shifts in zero bits until the partial character is full, so the final bits are
            // emitted. This always appends exactly one more character.
            while (true)
            {
                dataVal = dataVal << 1;
                if (dataPosition == bitsPerChar - 1)
                {
                    data.Append(getCharFromInt(dataVal));
                    break;
                }
                dataPosition++;
            }
            return data.ToString();
        }

        private static string Decompress(int length, int resetValue, Func<int, int> getNextValue)
        {
            List<string> dictionary = new List<string> { "0", "1", "2" };
            // Starts at 3 bits and enlargeIn 4 because of the encoder's first literal. Its two
            // decrements take enlargeIn from 2 to 0, which widens codes from 2 to 3 bits and sets
            // enlargeIn to 1 << 2 = 4.
            int enlargeIn = 4, numBits = 3;
            StringBuilder result = new StringBuilder();
            int val = getNextValue(0), position = resetValue, index = 1;

            Func<int, int> readBits = n =>
            {
                int bits = 0;
                // Reads n bits lowest first. When position runs past bit 0 it moves to the next
                // character; past the end it supplies zeros.
                for (int power = 1; power != (1 << n); power <<= 1)
                {
                    int resb = val & position;
                    position >>= 1;
                    if (position == 0)
                    {
                        position = resetValue;
                        val = index < length ? getNextValue(index) : 0;
                        index++;
                    }
                    bits |= (resb > 0 ? 1 : 0) * power;
                }
                return bits;
            };

            string c;
            switch (readBits(2))
            {
                case 0: c = ((char)readBits(8)).ToString(); break;
                case 1: c = ((char)readBits(16)).ToString(); break;
                // A first code of 2 (end) or 3 gives "".
                default: return "";
            }
            dictionary.Add(c);
            string w = c;
            result.Append(c);
            while (true)
            {
                // Running out of input before the end marker gives "".
                if (index > length)
                    return "";
                int code = readBits(numBits);
                switch (code)
                {
                    case 0:
                        dictionary.Add(((char)readBits(8)).ToString());
                        code = dictionary.Count - 1;
                        enlargeIn--;
                        break;
                    case 1:
                        dictionary.Add(((char)readBits(16)).ToString());
                        code = dictionary.Count - 1;
                        enlargeIn--;
                        break;
                    case 2:
                        return result.ToString();
                }
                if (enlargeIn == 0)
                {
                    enlargeIn = 1 << numBits;
                    numBits++;
                }
                string entry;
                if (code < dictionary.Count)
                    entry = dictionary[code];
                else if (code == dictionary.Count)
                    entry = w + w[0];
                else
                    return null;
                result.Append(entry);
                // Each decoded code adds one phrase, as the encoder did when it emitted the same
                // code.
                dictionary.Add(w + entry[0]);
                enlargeIn--;
                w = entry;
                if (enlargeIn == 0)
                {
                    enlargeIn = 1 << numBits;
                    numBits++;
                }
            }
        }
    }
}
