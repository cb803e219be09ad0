/*
 * Checks the Core's translation rules against the stored language code and the compiled resources.
 * One test switches the stored code and reads translated texts, language positions and the
 * privacy-policy link after each switch. The other reads the resource class by reflection and
 * compares the English and Spanish key sets.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;
using Zalnevan.Core;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.ViewModels;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Tests
{
    /// <summary>The Core's own rules: translation.</summary>
    public class CoreRulesTests
    {
        [Fact]
        public void Translation_StoredLanguage_SpanishFile_OthersFallBackToEnglish()
        {
            TestServer.Start();
            TestApp.Start();
            try
            {
                StoredValuesHelper.SaveLanguageCode("es-es");
                Assert.Equal("Aviso", TranslationManager.Translate("alert"));
                Assert.Equal("es-es", TranslationManager.Translate("language.code"));
                Assert.Equal(1, TranslationManager.GetPositionDefaultLanguage());
                Assert.Contains("/es/", SignupViewModel.PrivacyPolicyURLString());

                // Italian translates to the English text, yet the app still reports Italian as
                // current and gives it its own position, 5 against Spanish's 1.
                StoredValuesHelper.SaveLanguageCode("it-it");
                Assert.Equal("Alert", TranslationManager.Translate("alert"));
                Assert.True(TranslationManager.CurrentLanguageItalian());
                Assert.Equal(5, TranslationManager.GetPositionDefaultLanguage());

                StoredValuesHelper.SaveLanguageCode("en-us");
                Assert.Equal("Your school has no active Zalnevan plan.", WSConnectorResult.CREDENTIALS_NO_PLAN.GetString());
                Assert.Contains("/en/", SignupViewModel.PrivacyPolicyURLString());
            }
            finally
            {
                // Restores English even when an assertion fails, because the stored language is
                // static and outlives this test.
                StoredValuesHelper.SaveLanguageCode("en-us");
            }
        }

        /// <summary>Every string the resources declare is there in English and in the Spanish satellite.</summary>
        [Fact]
        public void Translation_ResourcesHoldEveryDeclaredKey_InBothLanguages()
        {
            var resources = typeof(App).Assembly.GetType("Zalnevan.Core.Localizations.AppResources");
            var manager = (ResourceManager)resources.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var english = manager.GetResourceSet(CultureInfo.InvariantCulture, true, false);
            // With tryParents false, a non-null set here can only come from the "es" satellite
            // itself and not from the neutral English resources.
            var spanish = manager.GetResourceSet(CultureInfo.GetCultureInfo("es"), true, false);
            Assert.NotNull(spanish);

            var declared = resources.GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(string)).ToList();
            // Pins the count of declared string properties, so adding or removing a resource key
            // means updating this number.
            Assert.Equal(226, declared.Count);
            foreach (var property in declared)
            {
                Assert.NotNull(property.GetValue(null));
            }
            // Sorting both key lists makes order irrelevant, and any key present in only one
            // language fails the comparison.
            Assert.Equal(english.Cast<System.Collections.DictionaryEntry>().Select(e => e.Key).OrderBy(k => k),
                spanish.Cast<System.Collections.DictionaryEntry>().Select(e => e.Key).OrderBy(k => k));
        }
    }
}
