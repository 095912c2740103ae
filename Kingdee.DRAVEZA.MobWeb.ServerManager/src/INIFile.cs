/*
 * Reads and writes key=value pairs grouped under [section] headers in a plain text file, using
 * Encoding.Default. Every call reads the whole file again, and every write rewrites the whole
 * file. Section and key matching ignores case and surrounding spaces. MD5.MD5Hash forwards to
 * GFunction.MD5String.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Kingdee.DRAVEZA.MobWeb.ServerManager
{
    /// <summary>
    /// INI 文件读写（[节] 键=值）
    /// </summary>
    public class INIFile
    {
        public string m_FileName;

        public INIFile(string fileName)
        {
            this.m_FileName = fileName;
        }

        /// <summary>
        /// 读取键值，节或键不存在时返回空串（节名、键名不区分大小写）
        /// </summary>
        public string ReadString(string section, string key)
        {
            if (!File.Exists(this.m_FileName))
            {
                return string.Empty;
            }
            // Lines before the first header belong to a null section, so keys above any header
            // match only when section is null.
            string curSection = null;
            foreach (string line in File.ReadAllLines(this.m_FileName, Encoding.Default))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    curSection = text.Substring(1, text.Length - 2).Trim();
                    continue;
                }
                // The index > 0 test skips lines with no '=' and lines that start with '='. The
                // first matching line wins. For example, " Port = 8080 " under [Net] gives "8080"
                // for ReadString("net", "PORT").
                int index = text.IndexOf('=');
                if (index > 0 && string.Equals(curSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(text.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return text.Substring(index + 1).Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 写入键值，节或键不存在时添加
        /// </summary>
        public void WriteString(string section, string key, string value)
        {
            // If the file does not exist, the method starts from an empty list, and the write
            // below creates the file.
            List<string> lines = File.Exists(this.m_FileName) ? new List<string>(File.ReadAllLines(this.m_FileName, Encoding.Default)) : new List<string>();
            string curSection = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string text = lines[i].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    curSection = text.Substring(1, text.Length - 2).Trim();
                    if (string.Equals(curSection, section, StringComparison.OrdinalIgnoreCase))
                    {
                        // Points just past the header so that a new key can go there. If the
                        // section header appears more than once, a later occurrence moves this
                        // position.
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                if (string.Equals(curSection, section, StringComparison.OrdinalIgnoreCase))
                {
                    int index = text.IndexOf('=');
                    if (index > 0 && string.Equals(text.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // Replaces the whole line using the caller's spelling of the key and no
                        // spaces, and stops at the first match.
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(this.m_FileName, lines.ToArray(), Encoding.Default);
                        return;
                    }
                    // Moves past every other line in the section, blank lines included, so a new
                    // key is added at the end of the section.
                    sectionEnd = i + 1;
                }
            }
            if (sectionEnd < 0)
            {
                // If the section does not exist, its header is added at the end of the file and
                // the key goes after it. For example, on an empty file WriteString("A","k","v")
                // gives the two lines "[A]" and "k=v".
                lines.Add("[" + section + "]");
                sectionEnd = lines.Count;
            }
            lines.Insert(sectionEnd, key + "=" + value);
            File.WriteAllLines(this.m_FileName, lines.ToArray(), Encoding.Default);
        }
    }

    /// <summary>
    /// MD5 摘要（32位大写16进制）
    /// </summary>
    internal class MD5
    {
        public static string MD5Hash(string strParam)
        {
            return GFunction.MD5String(strParam);
        }
    }
}
