using System;
using System.Collections.Generic;
using System.IO;

namespace PokerGame
{
    /// <summary>
    /// The client's text table: Lang/en.txt in the application folder, one "Key=Text" a line,
    /// read on first use. An unknown key gives the key itself.
    /// </summary>
    public static class Dic
    {
        private static Dictionary<string, string> _texts;
        private static string _lang;

        /// <summary>
        /// The language code the user chose (SettingsUser.Lang), null for English. Its table,
        /// Lang/{code}.txt, replaces English when that file exists; setting it drops the loaded table.
        /// </summary>
        public static string LangOverided
        {
            get => _lang;
            set { _lang = value; _texts = null; }
        }

        public static string Get(string key)
        {
            var texts = _texts ??= Load();
            return key != null && texts.TryGetValue(key, out string text) ? text : key;
        }

        private static Dictionary<string, string> Load()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Lang");
            string file = Path.Combine(folder, (_lang ?? "en") + ".txt");
            if (!File.Exists(file))
                file = Path.Combine(folder, "en.txt");

            var texts = new Dictionary<string, string>(StringComparer.Ordinal);
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                        texts[line.Substring(0, i)] = line.Substring(i + 1);
                }
            }
            return texts;
        }
    }
}
