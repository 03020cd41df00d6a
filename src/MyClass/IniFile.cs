using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace seltalor.MyClass
{
    /// <summary>
    /// Plain ini file reader/writer ([section] / key=value lines). Section and key names are
    /// matched case-insensitively; the file is read on every call and rewritten on every write,
    /// so other lines and comments are kept.
    /// </summary>
    public class IniFile
    {
        private readonly string mstrPath;

        public IniFile(string strPath)
        {
            mstrPath = strPath;
        }

        public string ReadString(string strSection, string strKey, string strDefault)
        {
            List<string> lstLines = ReadLines();
            int intIndex = FindKey(lstLines, strSection, strKey, out _);
            if (intIndex < 0) return strDefault;
            string strLine = lstLines[intIndex];
            return strLine.Substring(strLine.IndexOf('=') + 1).Trim();
        }

        public int ReadInt(string strSection, string strKey, int intDefault)
        {
            int intValue;
            return int.TryParse(ReadString(strSection, strKey, null), out intValue) ? intValue : intDefault;
        }

        public void WriteString(string strSection, string strKey, string strValue)
        {
            List<string> lstLines = ReadLines();
            int intSectionEnd;
            int intIndex = FindKey(lstLines, strSection, strKey, out intSectionEnd);
            string strLine = strKey + "=" + (strValue ?? "");
            if (intIndex >= 0)
            {
                lstLines[intIndex] = strLine;
            }
            else if (intSectionEnd >= 0)
            {
                lstLines.Insert(intSectionEnd, strLine);
            }
            else
            {
                lstLines.Add("[" + strSection + "]");
                lstLines.Add(strLine);
            }
            string strDir = Path.GetDirectoryName(mstrPath);
            if (!string.IsNullOrEmpty(strDir) && !Directory.Exists(strDir)) Directory.CreateDirectory(strDir);
            File.WriteAllLines(mstrPath, lstLines, Encoding.UTF8);
        }

        public void WriteInt(string strSection, string strKey, int intValue)
        {
            WriteString(strSection, strKey, intValue.ToString());
        }

        private List<string> ReadLines()
        {
            if (!File.Exists(mstrPath)) return new List<string>();
            return new List<string>(File.ReadAllLines(mstrPath, Encoding.UTF8));
        }

        // Returns the line index of the key in the section, or -1. intSectionEnd is the index where
        // a new key of the section goes (after its last non-empty line), or -1 when the section is absent.
        private static int FindKey(List<string> lstLines, string strSection, string strKey, out int intSectionEnd)
        {
            intSectionEnd = -1;
            bool blnInSection = false;
            for (int i = 0; i < lstLines.Count; i++)
            {
                string strLine = lstLines[i].Trim();
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    blnInSection = string.Equals(strLine.Substring(1, strLine.Length - 2).Trim(), strSection, StringComparison.OrdinalIgnoreCase);
                    if (blnInSection) intSectionEnd = i + 1;
                    continue;
                }
                if (!blnInSection) continue;
                if (strLine.Length > 0) intSectionEnd = i + 1;
                int intPos = strLine.IndexOf('=');
                if (intPos > 0 && !strLine.StartsWith(";")
                    && string.Equals(strLine.Substring(0, intPos).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
