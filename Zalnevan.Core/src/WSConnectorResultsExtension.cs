/*
 * Turns a web-service result code into a success test and a translated message for the user.
 * SUCCESS maps to an empty string, each listed failure maps to its own translation key, and any
 * other code falls to the generic server error. Messages that name the app have the {{appname}}
 * placeholder replaced with ConstantsPersonalization.APP_NAME after translation.
 */
using static Zalnevan.Core.Enums;

namespace Zalnevan.Core
{
    /// <summary>
    /// Success test and user-facing message of a web-service result. The messages are those
    /// ErrorManager gives for the status and server code each result comes from.
    /// </summary>
    public static class WSConnectorResultsExtension
    {
        public static bool IsSuccess(this WSConnectorResult result)
        {
            // Only SUCCESS counts as success. NOINTERNET and every error code give false.
            return result == WSConnectorResult.SUCCESS;
        }

        public static string GetString(this WSConnectorResult result)
        {
            switch (result)
            {
                case WSConnectorResult.SUCCESS:
                    // This returns an empty string rather than null, so callers can show or join
                    // it without a null check.
                    return string.Empty;
                case WSConnectorResult.NOINTERNET:
                    return TranslationManager.Translate("noInternetConnection");
                case WSConnectorResult.INVALID_VERSION:
                    return TranslationManager.Translate("login.logout.oldVersion").Replace("{{appname}}", ConstantsPersonalization.APP_NAME);
                case WSConnectorResult.CEREDENTIALS_UNATHORIZED:
                    return TranslationManager.Translate("login.invalidCredentials");
                case WSConnectorResult.CEREDENTIALS_BIND:
                    return TranslationManager.Translate("signup.ERROR_BIND_USER");
                case WSConnectorResult.CREDENTIALS_ALREADY_REGISTERED:
                    return TranslationManager.Translate("sync.alredyRegisteredEmail");
                case WSConnectorResult.CREDENTIALS_BAD_EMAIL:
                    return TranslationManager.Translate("signup.invalidEmail");
                case WSConnectorResult.CREDENTIALS_BAD_PASSWORD:
                    // A bad password always shows the too-common password message.
                    return TranslationManager.Translate("validation.ERROR_PASSWORD_TOO_COMMON");
                case WSConnectorResult.CREDENTIALS_NO_CENTER:
                    return TranslationManager.Translate("login.error.bePartOfCenter").Replace("{{appname}}", ConstantsPersonalization.APP_NAME);
                case WSConnectorResult.CREDENTIALS_NO_PLAN:
                    return TranslationManager.Translate("login.error.noActivePlan").Replace("{{appname}}", ConstantsPersonalization.APP_NAME);
                case WSConnectorResult.CREDENTIALS_NO_ZALNEVAN_ACTIVE:
                    return TranslationManager.Translate("login.error.withoutGroupsEnabled").Replace("{{appname}}", ConstantsPersonalization.APP_NAME);
                case WSConnectorResult.ERROR_CODE_INVALID_USER_TYPE:
                    return TranslationManager.Translate("alert.login.invalidUserType");
                default:
                    // Any result not matched above shows the generic server error message.
                    return TranslationManager.Translate("server.error");
            }
        }
    }
}
