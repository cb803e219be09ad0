/*
 * Each profile type's display name is looked up in the current language through
 * TranslationManager, which returns the key itself when no resource holds it.
 */
namespace Zalnevan.Core.Helpers
{
    /// <summary>
    /// Display names of the profile types.
    /// </summary>
    public static class PersonalizationTypeHelper
    {
        public static string TeachersTitle()
        {
            return TranslationManager.Translate("userProfile.teacher");
        }

        public static string FamilyTitle()
        {
            return TranslationManager.Translate("userProfile.parent");
        }

        public static string StudentsTitle()
        {
            return TranslationManager.Translate("userProfile.student");
        }
    }
}
