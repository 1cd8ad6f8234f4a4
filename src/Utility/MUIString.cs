using System;
using System.Collections.Generic;
using System.IO;

namespace LiveUpdate.Utility
{
    /// <summary>
    /// Localized strings read from an ini file beside the exe. Each section is named by a Windows
    /// UI language id in decimal, such as [1033] for English, and holds "ID=text" lines. An id
    /// missing from the user's language falls back to English, and an id missing there too is
    /// returned as it is.
    /// </summary>
    public class MUIString
    {
        private const string ENGLISH_SECTION = "1033";

        private Dictionary<string, Dictionary<string, string>> m_sections = new Dictionary<string, Dictionary<string, string>>();
        private string m_language;

        public MUIString(string iniFile, int languageCode)
        {
            m_language = languageCode.ToString();

            Dictionary<string, string> section = null;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniFile);
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!m_sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>();
                        m_sections[name] = section;
                    }
                    continue;
                }

                // Lines before the first section, comments and lines without '=' are skipped.
                int separator = line.IndexOf('=');
                if (section == null || line.StartsWith(";") || separator <= 0)
                {
                    continue;
                }
                section[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
        }

        public string GetString(string id)
        {
            Dictionary<string, string> section;
            string text;
            if (m_sections.TryGetValue(m_language, out section) && section.TryGetValue(id, out text))
            {
                return text;
            }
            if (m_sections.TryGetValue(ENGLISH_SECTION, out section) && section.TryGetValue(id, out text))
            {
                return text;
            }
            return id;
        }
    }
}
