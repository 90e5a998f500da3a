// Stand-in for I2 Localization's I2.Loc.LocalizationManager and ILocalizationParamsManager: terms read from Resources/I2Languages.csv.
//
// I2Languages.csv (UTF-8, comma separated, RFC 4180 quoting: a field holding a comma, quote or line break is
// wrapped in "..." and a quote inside it is doubled ""):
//   line 1:  Key,English,Deutsch,...      first cell any name; then one column per language (its name)
//   line 2:  Code,en,de,...               optional row whose first cell is exactly "Code": the language codes
//   then:    <term>,<text in English>,<text in Deutsch>,...
// Terms are the full I2 names, e.g. "Format/Time Minutes". Texts may hold {0} (string.Format) and {[NAME]}
// (filled by the params managers). Blank lines are skipped. An empty cell falls back to the first language's text.
// The first language is current at start (and after a world reset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    public static class LocalizationManager
    {
        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        private static List<string> _languages, _codes;
        private static Dictionary<string, List<string>> _terms;
        private static int _current;

        static LocalizationManager()
        {
            StandIn.World.Resetting += () =>
            {
                ParamManagers.Clear();
                _terms = null;
            };
        }

        public static string CurrentLanguage
        {
            get { Load(); return _current < _languages.Count ? _languages[_current] : string.Empty; }
            set
            {
                // Only languages the file holds are taken; others are ignored.
                Load();
                int index = _languages.IndexOf(value);
                if (index >= 0) _current = index;
            }
        }

        public static string CurrentLanguageCode
        {
            get { Load(); return _current < _codes.Count ? _codes[_current] : string.Empty; }
        }

        public static bool IsRight2Left
        {
            get { return false; }
        }

        /// <summary>AllowDiscartingRegion: "English (Canada)" also finds "English".</summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            Load();
            if (Language == null) return false;
            if (_languages.Contains(Language)) return true;
            int region = Language.IndexOf(" (", StringComparison.Ordinal);
            return AllowDiscartingRegion && region > 0 && _languages.Contains(Language.Substring(0, region));
        }

        /// <summary>The current language's text with {[NAME]} parameters filled, or null for an unknown term.</summary>
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
        {
            Load();
            List<string> texts;
            if (Term == null || !_terms.TryGetValue(Term, out texts)) return null;
            string text = _current < texts.Count ? texts[_current] : string.Empty;
            if (text.Length == 0 && texts.Count > 0) text = texts[0];
            return Regex.Replace(text, @"\{\[(.+?)\]\}", match =>
            {
                foreach (var manager in ParamManagers)
                {
                    string value = manager.GetParameterValue(match.Groups[1].Value);
                    if (value != null) return value;
                }
                return match.Value;
            });
        }

        /// <summary>Nothing to refresh: the game has no Localize components; texts read terms when shown.</summary>
        public static void LocalizeAll(bool Force = false)
        {
        }

        private static void Load()
        {
            if (_terms != null) return;
            _terms = new Dictionary<string, List<string>>();
            _languages = new List<string>();
            _codes = new List<string>();
            _current = 0;
            string path = Path.Combine(StandIn.World.ResourcesPath, "I2Languages.csv");
            if (!File.Exists(path)) return;

            var rows = ParseCsv(File.ReadAllText(path, Encoding.UTF8));
            for (int r = 0; r < rows.Count; r++)
            {
                var row = rows[r];
                var cells = row.GetRange(1, row.Count - 1);
                if (r == 0) _languages = cells;
                else if (row[0] == "Code") _codes = cells;
                else _terms[row[0]] = cells;
            }
        }

        private static List<List<string>> ParseCsv(string csv)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    if (c != '"') cell.Append(c);
                    else if (i + 1 < csv.Length && csv[i + 1] == '"') cell.Append(csv[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(cell.ToString()); cell.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n') i++;
                    EndRow(rows, row, cell);
                    row = new List<string>();
                }
                else cell.Append(c);
            }
            EndRow(rows, row, cell);
            return rows;
        }

        private static void EndRow(List<List<string>> rows, List<string> row, StringBuilder cell)
        {
            row.Add(cell.ToString());
            cell.Clear();
            if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
        }
    }
}
