using System;
using System.Globalization;
using System.Linq;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Localizations;
using Zalnevan.Core.Managers;
using Zalnevan.Core.ViewModels;

namespace Zalnevan.Core
{
    /// <summary>
    /// Localized strings by key. The language is the stored one, else the device's; languages
    /// without their own resources fall back to English.
    /// </summary>
    public static class TranslationManager
    {
        public static string Translate(string key)
        {
            return AppResources.ResourceManager.GetString(key, CurrentCulture()) ?? key;
        }

        public static bool CurrentLanguageEnglish()
        {
            return CurrentLanguageIs("en");
        }

        public static bool CurrentLanguageItalian()
        {
            return CurrentLanguageIs("it");
        }

        public static bool CurrentLanguageGerman()
        {
            return CurrentLanguageIs("de");
        }

        public static bool CurrentLanguageFrench()
        {
            return CurrentLanguageIs("fr");
        }

        public static bool CurrentLanguageCatala()
        {
            return CurrentLanguageIs("ca");
        }

        /// <summary>
        /// Position of the current language in the settings language list, or 0 (English) when
        /// it is not listed.
        /// </summary>
        public static int GetPositionDefaultLanguage()
        {
            var item = SettingsViewModel.LoadLanguageItems().FirstOrDefault(x => CurrentLanguageIs(x.languageCode.Substring(0, 2)));
            return item != null ? item.languagePosition : 0;
        }

        /// <summary>
        /// Sends the language to the server for the current account and keeps it once the server
        /// accepts it.
        /// </summary>
        public static void ChangeLanguage(string languageCode, Action success, Action fail)
        {
            AccountManager.SharedInstance().ChangeLanguageUser(languageCode, () =>
            {
                StoredValuesHelper.SaveLanguageCode(languageCode);
                success();
            }, (message) => fail());
        }

        private static bool CurrentLanguageIs(string language)
        {
            return CurrentCulture().TwoLetterISOLanguageName == language;
        }

        private static CultureInfo CurrentCulture()
        {
            var code = StoredValuesHelper.GetLanguageCode();
            if (string.IsNullOrWhiteSpace(code))
            {
                code = App.DeviceInfo?.Locale();
            }
            try
            {
                return string.IsNullOrWhiteSpace(code) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(code.Replace('_', '-'));
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.CurrentUICulture;
            }
        }
    }
}
