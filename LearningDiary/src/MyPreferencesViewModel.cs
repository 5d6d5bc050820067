/*
 * Builds the fixed list of languages the app offers and picks the one whose LanguageName matches
 * the stored setting.
 */
using System.Collections.Generic;
using System.Linq;

namespace LearningDiary
{
    /// <summary>
    /// Languages the app offers, and the one stored in Settings.DefaultLanguage (en-GB when none).
    /// </summary>
    public class MyPreferencesViewModel
    {
        public List<LanguageInfo> Languages { get; private set; }

        public LanguageInfo DefaultLanguage { get; set; }

        public MyPreferencesViewModel()
        {
            Languages = new List<LanguageInfo>
            {
                new LanguageInfo { LanguageCode = LanguageCodes.English, LanguageName = "en-GB", Description = "English" },
                new LanguageInfo { LanguageCode = LanguageCodes.Welsh, LanguageName = "cy-GB", Description = "Cymraeg" }
            };

            string stored = DatabaseManager.GetSettings()?.DefaultLanguage;
            // Null settings, no stored value or an unknown name such as "fr-FR" all fall back to
            // Languages[0], English (en-GB).
            DefaultLanguage = Languages.FirstOrDefault(l => l.LanguageName == stored) ?? Languages[0];
        }
    }
}
