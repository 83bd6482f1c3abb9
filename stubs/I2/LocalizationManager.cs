// Stand-in for I2 Localization's LocalizationManager (I2.Loc), written from its callers. It reads
// the project's data file Resources/I2Languages.json: {"Languages": [...], "Terms": {term:
// [translation per language]}}. The chosen language is kept in PlayerPrefs.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private const string LanguageKey = "I2Language";

        private static LanguageData _data;
        private static string _currentLanguage;

        static LocalizationManager()
        {
            Engine.OnReset(() => _currentLanguage = null);
        }

        // Defaults to the first language of the data file.
        public static string CurrentLanguage
        {
            get
            {
                if (_currentLanguage == null)
                {
                    _currentLanguage = PlayerPrefs.GetString(LanguageKey, Data.Languages[0]);
                }
                return _currentLanguage;
            }
            set
            {
                _currentLanguage = value;
                PlayerPrefs.SetString(LanguageKey, value);
            }
        }

        public static List<string> GetAllLanguages()
        {
            return new List<string>(Data.Languages);
        }

        // The term in the current language; the term itself when it has none.
        public static string GetTermTranslation(string term)
        {
            int index = Data.Languages.IndexOf(CurrentLanguage);
            List<string> translations;
            if (index >= 0 && Data.Terms.TryGetValue(term, out translations) && index < translations.Count && !string.IsNullOrEmpty(translations[index]))
            {
                return translations[index];
            }
            return term;
        }

        private static LanguageData Data
        {
            get
            {
                if (_data == null)
                {
                    _data = JsonSerializer.Deserialize<LanguageData>(Resources.Load<TextAsset>("I2Languages").text);
                }
                return _data;
            }
        }

        private class LanguageData
        {
            public List<string> Languages { get; set; }
            public Dictionary<string, List<string>> Terms { get; set; }
        }
    }
}
