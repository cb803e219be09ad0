/*
 * Builds URLs for the current account. GetAccesDevicesUrlForOption turns each page option into the
 * sync host's access/device address, adding a query part from GetAuthorizationPart and a route
 * name. The query part carries the account's email and password, encoded with Base64Encode. The
 * payment and authorization helpers append their own ids to that URL. GetTeacherHelpUrl picks a
 * support page by language and by whether the current account is a teacher.
 */
using Zalnevan.Core.Managers;
namespace Zalnevan.Core.Helpers
{
    public static class UrlHelper
    {
        #region AUTHORIZATIONS
        public static string GetAuthorizationWSUrl(string channelGuid, string messageGuid)
        {
            // Ids are appended as given, with no URL encoding, so they must already be URL-safe.
            return GetAccesDevicesUrlForOption(Constants.OPTION_1003_AUTHORIZATION) + "&guid=" + messageGuid + "&channel=" + channelGuid;
        }
        #endregion

        #region PAYMENTS
        public static string GetPaymentPayWSUrl(string paymentId)
        {
            return GetAccesDevicesUrlForOption(Constants.OPTION_1001_PAY_PAYMENT) + "&id=" + paymentId;
        }

        public static string GetPaymentRefuseWSUrl(string paymentId)
        {
            return GetAccesDevicesUrlForOption(Constants.OPTION_1002_REFUSE_PAYMENT) + "&id=" + paymentId;
        }

        #endregion



        public static string GetWSUrlForOption(int option)
        {
            // Returns an empty string for any option not handled in the switch below.
            return GetAccesDevicesUrlForOption(option);
        }

        public static string GetTeacherHelpUrl()
        {
            // Needs a current account; unlike GetAuthorizationPart, this path does not check for
            // null.
            var isTeacher = AccountManager.SharedInstance().CurrentAccount().IsTeacher();

            // English, Italian and German share the en_US pages, French has its own, and every
            // other language gets the Spanish pages.
            if (TranslationManager.CurrentLanguageEnglish()
                || TranslationManager.CurrentLanguageItalian()
                || TranslationManager.CurrentLanguageGerman())
            {
                if (!isTeacher)
                {
                    return "https://support.example/s/article/communication-as-family-and-or-students?language=en_US";
                }
                return "https://support.example/s/?language=en_US";
            }
            else if (TranslationManager.CurrentLanguageFrench())
            {
                if (!isTeacher)
                {
                    return "https://support.example/s/article/communication-en-tant-que-famille-et-ou-etudiants?language=fr";
                }
                return "https://support.example/s/?language=fr";
            }
            else
            {
                if (!isTeacher)
                {
                    return "https://support.example/s/article/Comunicacion-como-familia-y-o-alumnado?language=es";
                }
                return "https://support.example/s/?language=es";
            }
        }



        private static string GetAccesDevicesUrlForOption(int option)
        {
            var url = "";

            // Example with the marks option: host + "access/device" + "?appid=<encoded>" +
            // "&r=marks".
            url += ConstantsEnvironment.URL_HOST_SYNC_COMMUNICATIONS + "access/device";

            url += GetAuthorizationPart();

            url += "&r=";

            switch (option)
            {
                case Constants.OPTION_7_MENU_MARKS:
                    url += "marks";
                    break;
                case Constants.OPTION_8_MENU_ATTENDANCE:
                    url += "attendance";
                    break;
                case Constants.OPTION_10_MENU_ECSA:
                    url += "payhistory";
                    break;
                case Constants.OPTION_1_MENU_SCHEDULE:
                    url += "schedule";
                    break;
                case Constants.OPTION_1001_PAY_PAYMENT:
                    url += "paypayment";
                    break;
                case Constants.OPTION_1002_REFUSE_PAYMENT:
                    url += "rejectpayment";
                    break;
                case Constants.OPTION_1003_AUTHORIZATION:
                    url += "authorizations";
                    break;
                default:
                    // An unknown option discards the whole prefix, so the payment and
                    // authorization wrappers would return only their own "&id=" or "&guid="
                    // suffix.
                    url = "";
                    break;

            }
            
            return url;
        }

        private static string GetAuthorizationPart()
        {
            var account = AccountManager.SharedInstance().CurrentAccount();
            if (account == null)
            {
                // With no current account this part is empty, so the URL then carries no appid.
                return string.Empty;
            }

            string authorization = "";
            // The credential string is "email:password" before encoding; the leading "?" opens the
            // query string, which is why the route and id parameters start with "&".
            authorization += account.Email + ":" + account.Password;
            var authorizationBase = authorization.Base64Encode();
            return "?appid=" + authorizationBase;
        }
    }
}
