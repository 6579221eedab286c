// Stand-in for I2 Localization's static LocalizationManager (I2.Loc): terms are read from a plain
// term table, a UTF-8 tab-separated text file: first row "Term" then one language code per column
// (e.g. en, ru), then one row per term. A cell may write a line break as \n and a tab as \t.
// The file is found through TermTablePath (stand-in only; by default I2Terms.tsv beside the
// program) and read on first use. The table knows only codes, so a language's name is its code.
// A missing term (or a language column with an empty cell) gives null, as I2 does.
// The current language starts as the table's first language; changing it raises OnLocalizeEvent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();
        public static event OnLocalizeCallback OnLocalizeEvent;

        static string termTablePath = Path.Combine(AppContext.BaseDirectory, "I2Terms.tsv");
        static List<string> languages;
        static Dictionary<string, string[]> terms;
        static string current;

        // Stand-in only: where the term table is read from. Setting it drops the table read so far.
        public static string TermTablePath
        {
            get { return termTablePath; }
            set { termTablePath = value; languages = null; terms = null; }
        }

        public static string CurrentLanguageCode
        {
            get { Load(); return current; }
            set { SetLanguage(value); }
        }

        public static string CurrentLanguage
        {
            get { Load(); return current; }
            set { SetLanguage(value); }
        }

        public static string GetTermTranslation(string Term)
        {
            Load();
            string[] row;
            int column = languages.IndexOf(current);
            if (Term == null || column < 0 || !terms.TryGetValue(Term, out row) || column >= row.Length || row[column].Length == 0)
                return null;
            return row[column];
        }

        public static string GetLanguageFromCode(string Code)
        {
            Load();
            return languages.Contains(Code) ? Code : null;
        }

        public static bool HasLanguage(string Language)
        {
            Load();
            return Language != null && languages.Contains(Language);
        }

        // A language the table does not have is ignored, as I2 does.
        static void SetLanguage(string language)
        {
            Load();
            if (language == null || !languages.Contains(language) || language == current) return;
            current = language;
            if (OnLocalizeEvent != null) OnLocalizeEvent();
        }

        static void Load()
        {
            if (terms != null) return;
            var langs = new List<string>();
            var table = new Dictionary<string, string[]>();
            string[] lines = File.ReadAllLines(termTablePath, Encoding.UTF8);
            if (lines.Length > 0)
            {
                string[] header = lines[0].Split('\t');
                for (int i = 1; i < header.Length; i++) langs.Add(header[i].Trim());
            }
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split('\t');
                if (cells[0].Length == 0) continue;
                string[] row = new string[cells.Length - 1];
                for (int c = 1; c < cells.Length; c++)
                    row[c - 1] = cells[c].Replace("\\n", "\n").Replace("\\t", "\t");
                table[cells[0]] = row;
            }
            languages = langs;
            terms = table;
            if (current == null || !langs.Contains(current))
                current = langs.Count > 0 ? langs[0] : null;
        }
    }
}
