// Stand-in for the outside library LoginDataHost (LoginDataHost.IniFile), written from what the
// program calls. A plain managed INI reader and writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LoginDataHost
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers. Section and key names match
    /// without regard to case, names and values are trimmed, and lines starting with ';' or '#'
    /// are comments. The file is read on every call, so changes made elsewhere are seen.
    /// </summary>
    public class IniFile
    {
        // Instances for the same file are used from several threads.
        private static readonly object sync = new object();
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>The value, or "" when the file, section or key is missing.</summary>
        public string IniReadvalue(string section, string key)
        {
            return IniReadvalue(section, key, "");
        }

        /// <summary>The value, or the default's text when the file, section or key is missing.</summary>
        public string IniReadvalue(string section, string key, object defaultValue)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key);
            if (index < 0)
                return Convert.ToString(defaultValue);
            string line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        /// <summary>Sets the value, adding the section and key as needed; creates the file.</summary>
        public void IniWritevalue(string section, string key, string value)
        {
            lock (sync)
            {
                List<string> lines = ReadLines();
                string entry = key + "=" + value;
                int index = FindKey(lines, section, key);
                if (index >= 0)
                {
                    lines[index] = entry;
                }
                else
                {
                    int start = FindSection(lines, section);
                    if (start < 0)
                    {
                        lines.Add("[" + section + "]");
                        lines.Add(entry);
                    }
                    else
                    {
                        // After the section's last non-blank line.
                        int last = start;
                        for (int i = start + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
                            if (lines[i].Trim().Length != 0)
                                last = i;
                        lines.Insert(last + 1, entry);
                    }
                }
                File.WriteAllLines(path, lines, new UTF8Encoding(false));
            }
        }

        private List<string> ReadLines()
        {
            lock (sync)
            {
                if (!File.Exists(path))
                    return new List<string>();
                return new List<string>(File.ReadAllLines(path, Encoding.UTF8));
            }
        }

        private static bool IsSectionHeader(string line)
        {
            string t = line.Trim();
            return t.StartsWith("[") && t.EndsWith("]");
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (IsSectionHeader(t) && string.Equals(t.Substring(1, t.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            int start = FindSection(lines, section);
            if (start < 0)
                return -1;
            for (int i = start + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
            {
                string t = lines[i].Trim();
                int eq = t.IndexOf('=');
                if (eq > 0 && !t.StartsWith(";") && !t.StartsWith("#")
                    && string.Equals(t.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
