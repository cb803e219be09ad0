/*
 * Turns server failures into app results and user-facing text. An HTTP status, which
 * GetStatusCodeFromHttpRequestException can recover from an HttpRequestException message, is
 * paired with a numeric server code. GetWSCodeFromStatusCode maps that pair to a
 * WSConnectorResult, and GetErrorDescriptionFromError maps it to translated text; the two share
 * most pairs but differ in their fallbacks. GetErrorDescriptionFromException builds text from any
 * exception, and the two Send methods show fixed translated alerts through App.MessageDialog.
 */
using System;
using Zalnevan.Core.Exceptions;
using Zalnevan.Core.Managers;
using System.Net;
using System.Net.Http;
using static Zalnevan.Core.Enums;
using Microsoft.Extensions.Logging;

namespace Zalnevan.Core.Helpers
{
    public static class ErrorManager
    {

        /*
         * ESTA CLASE RECIBE UN EXCEPTION Y DEVUELVE EL STRING CON EL TEXTO QUE SE DEBERIA MOSTRAR AL USUARIO
         */

        public static WSConnectorResult GetWSCodeFromStatusCode(System.Net.HttpStatusCode statusCode, int serverCode)
        {
            // This check runs before the switch, so server code 998 wins over every status: (403,
            // 998) gives ERROR_CODE_INVALID_USER_TYPE, not the 403 fallback.
            if (serverCode == 998) 
            {
                return WSConnectorResult.ERROR_CODE_INVALID_USER_TYPE;
            }
            // For each status, the guarded labels come before its bare label, and the bare label
            // takes every other server code; for example, (400, 7) falls through to
            // CEREDENTIALS_UNATHORIZED.
            switch ((int)statusCode)
            {
                case 400 when serverCode == 1:
                    return WSConnectorResult.CREDENTIALS_ALREADY_REGISTERED;
                case 400 when serverCode == 15:
                    return WSConnectorResult.CREDENTIALS_BAD_PASSWORD;

                case 400:
                    return WSConnectorResult.CEREDENTIALS_UNATHORIZED;
                case 401 when serverCode == 2:
                    return WSConnectorResult.CEREDENTIALS_BIND;
                case 401:
                    return WSConnectorResult.CEREDENTIALS_UNATHORIZED;

                case 403 when serverCode == 500:
                    return WSConnectorResult.CREDENTIALS_NO_CENTER;
                case 403 when serverCode == 501:
                    return WSConnectorResult.CREDENTIALS_NO_PLAN;
                case 403 when serverCode == 504:
                    return WSConnectorResult.CREDENTIALS_NO_ZALNEVAN_ACTIVE;
                case 403 when serverCode == 520:
                    return WSConnectorResult.INVALID_VERSION;
                case 403:
                    return WSConnectorResult.CEREDENTIALS_UNATHORIZED;
                case 408:
                    return WSConnectorResult.NOINTERNET;
                case 500 when serverCode == 1333:
                    return WSConnectorResult.CREDENTIALS_BAD_EMAIL;
                case 500:
                    return WSConnectorResult.CEREDENTIALS_UNATHORIZED;
                // Any status not listed, such as 404, 503 or a success code, gives EXCEPTION.
                default:
                    return WSConnectorResult.EXCEPTION;
            }
        }

        /// <summary>
        /// Text counterpart of GetWSCodeFromStatusCode: known pairs get a translation key, and
        /// other cases return the server message unchanged. It has no 998 or 520 branch, so those
        /// pairs get the bare-label text for their status, and 408 reaches the default and returns
        /// the message.
        /// </summary>
        public static string GetErrorDescriptionFromError(HttpStatusCode statusCode, int serverCode, string message)
        {
            switch ((int)statusCode)
            {
                case 400 when serverCode == 1:
                    return TranslationManager.Translate("sync.alredyRegisteredEmail");
                case 400 when serverCode == 15:
                    return TranslationManager.Translate("validation.ERROR_PASSWORD_TOO_COMMON");

                case 400:
                    return message;
                case 401 when serverCode == 2:
                    return TranslationManager.Translate("signup.ERROR_BIND_USER");
                case 401:
                    return TranslationManager.Translate("login.invalidCredentials");

                case 403 when serverCode == 500:
                    // These translations carry an {{appname}} placeholder, which is filled here
                    // with the app name.
                    return TranslationManager.Translate("login.error.bePartOfCenter").Replace("{{appname}}", "Zalnevan");
                case 403 when serverCode == 501:
                    return TranslationManager.Translate("login.error.noActivePlan").Replace("{{appname}}", "Zalnevan");
                case 403 when serverCode == 504:
                    return TranslationManager.Translate("login.error.withoutGroupsEnabled").Replace("{{appname}}", "Zalnevan");
                case 403:
                    return message;
                case 503:
                    return message;
                    
                // Code 1333 passes the server message through; any other 500 shows the
                // invalid-credentials text instead.
                case 500 when serverCode == 1333:
                    return message;
                case 500:
                    return TranslationManager.Translate("login.invalidCredentials");
                default:
                    return message;
            }
        }

        /// <summary>
        /// Reads the status from the exception text by substring search, testing 400, 401, 403,
        /// 404, 500 and 503 in that order and taking the first hit. A message containing 401
        /// returns Unauthorized, and so does one containing both 401 and 500. A message containing
        /// only 502 returns OK, which is the value used for no match.
        /// </summary>
        public static HttpStatusCode GetStatusCodeFromHttpRequestException(HttpRequestException exception) 
        {
            var message = exception.Message;
            var code = HttpStatusCode.OK;

            if (message.Contains("400")) 
            {
                code = HttpStatusCode.BadRequest;
            } else if (message.Contains("401"))
            {
                code = HttpStatusCode.Unauthorized;
            }
            else if (message.Contains("403"))
            {
                code = HttpStatusCode.Forbidden;
            }
            else if (message.Contains("404"))
            {
                code = HttpStatusCode.NotFound;
            }
            else if (message.Contains("500"))
            {
                code = HttpStatusCode.InternalServerError;
            }
            else if (message.Contains("503"))
            {
                code = HttpStatusCode.ServiceUnavailable;
            }

            return code;
        }

        public static string GetErrorDescriptionFromException(Exception exception)
        {
            // GetBaseException walks InnerException down to the innermost exception; Zalnevan
            // exceptions leave InnerException null, so a wrapped AccountException or
            // ObserverException is found here even inside another exception.
            System.Exception baseEx = exception.GetBaseException();
            //si el exception tiene una excepcion interna devolver la descripcion con la internal 

            if (baseEx is ObserverException || baseEx is AccountException) 
            {
                if(((ZalnevanException)baseEx).InternalException != null)
                {
                    // The text starts with the outer exception's Message, not the base one: an
                    // AccountException with message x and internal message y gives "x: y".
                    return exception.Message + ": " + ((ZalnevanException)baseEx).InternalException.Message;
                }
                else
                {
                    return exception.Message;
                }
                


            } else 
            {
                return exception.Message;
            }
            
            
           
        }


        /// <summary>
        /// Shows the translated server-error text under the alert title; SendNoInternet does the
        /// same with the no-connection text.
        /// </summary>
        public static void SendServerError()
        {
            App.MessageDialog.SendMessage(TranslationManager.Translate("server.error"), TranslationManager.Translate("alert"));
        }

        public static void SendNoInternet()
        {
            App.MessageDialog.SendMessage(TranslationManager.Translate("noInternetConnection"), TranslationManager.Translate("alert"));
        }
   
    } 
}
