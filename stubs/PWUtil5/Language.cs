// Small working replacement of the frame application's utility library (PWUtil5): language
// texts from plain files, one a language, in the folder the host's system information names.
namespace PWUtil5
{
    using PWID.Interfaces;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    public class clsLanguage
    {
        private readonly IQuaneVelSystemInformation m_SystemInformation;
        private readonly string m_Name;
        private Dictionary<string, string> m_Texts = new Dictionary<string, string>();

        public clsLanguage(IQuaneVelSystemInformation systemInformation, string name, string helpFile, string helpPath, string subPath, int lcid)
        {
            this.m_SystemInformation = systemInformation;
            this.m_Name = name;
            this.SetLanguageLcid(lcid, false);
        }

        public int SelectedLCID { get; private set; }

        // The file is <name>.<lcid>.lng: "[section]" lines, then "key=value" lines.
        public void SetLanguageLcid(int lcid, bool reload)
        {
            this.SelectedLCID = lcid;
            Dictionary<string, string> texts = new Dictionary<string, string>();
            string file = Path.Combine(this.m_SystemInformation.LanguagePath ?? "", this.m_Name + "." + lcid + ".lng");
            if (File.Exists(file))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (eq > 0)
                    {
                        texts[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            this.m_Texts = texts;
        }

        public string GetString(string section, string key, string defaultText)
        {
            string text;
            return this.m_Texts.TryGetValue(section + "\n" + key, out text) ? text : defaultText;
        }
    }

    public class clsControlLanguageHelper
    {
        private readonly clsLanguage m_Language;
        private readonly string m_Section;
        private readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();

        public clsControlLanguageHelper(clsLanguage language, Control control, object resources)
        {
            this.m_Language = language;
            this.m_Section = control.GetType().Name;
        }

        public string GetString(string key, string defaultText)
        {
            string text;
            if (!this.m_Texts.TryGetValue(key, out text))
            {
                text = this.m_Language.GetString(this.m_Section, key, null);
                this.m_Texts[key] = text;
            }
            return text ?? defaultText;
        }

        // Drops what was read, so the next lookups see the language now selected.
        public void Update()
        {
            this.m_Texts.Clear();
        }
    }
}
