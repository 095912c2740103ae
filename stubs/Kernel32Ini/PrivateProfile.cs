// Replacement (managed) for the kernel32 INI functions GetPrivateProfileString / WritePrivateProfileString,
// for runs off Windows (Mono on Linux), where kernel32 is absent. Same signatures as the P/Invokes; callers
// keep their DllImport and call this class only when UseKernel32 is false. Reads and writes a real INI file (UTF-8).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Kernel32Ini
{
    public static class PrivateProfile
    {
        private static readonly Encoding FileEncoding = new UTF8Encoding(false);

        /// <summary>
        /// true on Windows: callers use their kernel32 P/Invoke; otherwise this class.
        /// </summary>
        public static bool UseKernel32
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// 读取：找不到节或键时返回 def；最多复制 size-1 个字符，返回复制的字符数
        /// </summary>
        public static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            string value = def ?? "";
            if (File.Exists(filePath))
            {
                string current = null;
                foreach (string raw in File.ReadAllLines(filePath, FileEncoding))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (current == null || eq <= 0 || line.StartsWith(";"))
                        continue;
                    // A null section or key never matches here, so the call gives def; kernel32
                    // instead returns all section names for a null section, or all key names of
                    // the section for a null key.
                    if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = line.Substring(eq + 1).Trim();
                        // Only a pair of double quotes is removed here; kernel32 also removes a
                        // pair of single quotes.
                        if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
                            value = value.Substring(1, value.Length - 2);
                        break;
                    }
                }
            }
            if (value.Length > size - 1)
                value = value.Substring(0, Math.Max(size - 1, 0));
            retVal.Clear();
            retVal.Append(value);
            return value.Length;
        }

        /// <summary>
        /// 写入：文件或节不存在时新建；已有的键被替换。成功返回非 0
        /// </summary>
        public static int WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            try
            {
                List<string> lines = File.Exists(filePath) ? new List<string>(File.ReadAllLines(filePath, FileEncoding)) : new List<string>();
                int sectionEnd = -1;
                bool inSection = false;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                        if (inSection)
                            sectionEnd = i + 1;
                        continue;
                    }
                    if (!inSection)
                        continue;
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // A null val is written as "key=" here and at the insert below, and a null
                        // key as "=val". kernel32 instead deletes the key for a null val, or the
                        // whole section for a null key.
                        lines[i] = key + "=" + val;
                        File.WriteAllLines(filePath, lines, FileEncoding);
                        return 1;
                    }
                    if (line.Length > 0)
                        sectionEnd = i + 1;
                }
                if (sectionEnd < 0)
                {
                    lines.Add("[" + section + "]");
                    sectionEnd = lines.Count;
                }
                lines.Insert(sectionEnd, key + "=" + val);
                File.WriteAllLines(filePath, lines, FileEncoding);
                return 1;
            }
            catch (IOException)
            {
                return 0;
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
        }
    }
}
