/*
 * Every public call goes through the private Send, which appends a relative path to the configured
 * host, adds the account's bearer token when there is one, serializes the body to JSON and turns
 * the reply into a WSAnswer: parsed JSON object, HTTP status, server code and text, and a
 * WSConnectorResult. Public methods choose the method and path, then return that result, read
 * named fields out of Data, or write the returned data into the member, student and stored-value
 * caches for the connector's account. The email, password, idToken and type given to a constructor
 * are sent only by LoginUser. All connectors share one static HttpClient.
 */
using Zalnevan.Core.Caches;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Core.Connectors
{
    /// <summary>
    /// Members the user may chat with, as GetUserContacts returns them.
    /// </summary>
    public class WSContactsResult
    {
        /// <summary>
        /// Holds the call's result; Members below is null unless that result is SUCCESS.
        /// </summary>
        public WSConnectorResult Response { get; set; }
        /// <summary>
        /// On success, one Member per entry of the "members" array; empty when the body has no such
        /// array.
        /// </summary>
        public ObservableCollection<Member> Members { get; set; }
    }

    /// <summary>
    /// The school's web service. Bodies go and come as JSON; a failure comes back as the HTTP status
    /// plus the server's code ("code") and text ("message") in the body, mapped by ErrorManager.
    /// Calls made with an account carry its FirebaseToken as the bearer token.
    /// </summary>
    public class WSConnector
    {
        /// <summary>
        /// Shared by every connector so connections are reused; when the 30-second timeout expires
        /// HttpClient throws TaskCanceledException, which Send reports as NOINTERNET with status
        /// RequestTimeout.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Null for connectors built without an account; Send then adds no Authorization header,
        /// and the cache and stored-value writes receive a null account.
        /// </summary>
        private readonly ZalnevanAccount _account;
        private readonly string _email;
        private readonly string _password;
        private readonly string _idToken;
        /// <summary>
        /// Stays Unknown unless a constructor sets it; LoginUser sends it as its integer value.
        /// </summary>
        private readonly UserProfileType _type = UserProfileType.Unknown;

        /// <summary>
        /// One server answer. Answered is false when no answer came (network failure or timeout).
        /// </summary>
        private class WSAnswer
        {
            /// <summary>
            /// Starts as an empty object so callers can read fields with Value&lt;T&gt; even when
            /// no JSON came back; a missing key then gives null for strings and 0 or false for
            /// value types.
            /// </summary>
            public JObject Data = new JObject();
            public WSConnectorResult Result;
            public HttpStatusCode Status;
            /// <summary>
            /// The server's "code" field on a failed status; 0 when the body has none or no answer
            /// came.
            /// </summary>
            public int Code;
            public string Message;
            /// <summary>
            /// Set as soon as any HTTP response arrives, whatever its status; AccountFromAnswer and
            /// CheckLicense use it to tell a refusal from a missing answer.
            /// </summary>
            public bool Answered;
        }

        /// <summary>
        /// Leaves every field null and the type Unknown, so requests carry no Authorization header.
        /// </summary>
        public WSConnector()
        {
        }

        /// <summary>
        /// Sets the login credentials without an account, so _account stays null and no bearer
        /// token is sent.
        /// </summary>
        public WSConnector(string email, string password, UserProfileType type, string idToken)
        {
            _email = email;
            _password = password;
            _type = type;
            _idToken = idToken;
        }

        /// <summary>
        /// A null account is accepted and leaves the connector like the parameterless one.
        /// </summary>
        public WSConnector(ZalnevanAccount account)
        {
            _account = account;
            if (account != null)
            {
                _email = account.Email;
                _password = account.Password;
                _idToken = account.IdToken;
                _type = account.Type;
            }
        }

        #region ACCOUNT

        /// <summary>
        /// A refused login returns an account with no Guid (so a relogin clears the accounts); no
        /// answer or a server failure returns a null account (so a relogin retries).
        /// </summary>
        public async Task<(ZalnevanAccount account, WSConnectorResult result)> LoginUser()
        {
            // The constructor's credentials go in the body; the server's reply is read by
            // AccountFromAnswer below.
            var answer = await Send(HttpMethod.Post, "login", new Dictionary<string, object>
            {
                { "email", _email },
                { "password", _password },
                { "idToken", _idToken },
                { "type", (int)_type }
            });
            // Apart from what FillLogInfo sets on success, the account keeps the constructor's
            // credentials rather than values echoed by the server.
            return (AccountFromAnswer(answer, _email, _password, _idToken, _type), answer.Result);
        }

        public async Task<(ZalnevanAccount, WSConnectorResult)> SignupUser(string name, string surname, string email, string password, UserProfileType type)
        {
            var answer = await Send(HttpMethod.Post, "signup", new Dictionary<string, object>
            {
                { "name", name },
                { "surname", surname },
                { "email", email },
                { "password", password },
                { "type", (int)type }
            });
            // Unlike LoginUser, any non-success gives a null account, so a refused signup and a
            // network failure differ only in the result. The new account has no idToken.
            return (answer.Result == WSConnectorResult.SUCCESS ? AccountFromAnswer(answer, email, password, null, type) : null, answer.Result);
        }

        public async Task<WSConnectorResult> ForgotPassword(string email, UserProfileType type)
        {
            // Only the result is used; whatever the body holds is ignored.
            var answer = await Send(HttpMethod.Post, "forgot-password", new Dictionary<string, object> { { "email", email }, { "type", (int)type } });
            return answer.Result;
        }

        /// <summary>
        /// Keeps the schools whose licence is valid; a refusal leaves none.
        /// </summary>
        public async Task<WSConnectorResult> CheckLicense()
        {
            // Null body: the request has no content and the account is identified only by its
            // bearer token.
            var answer = await Send(HttpMethod.Post, "license", null);
            // Runs on every answer, success or not; when the body lacks a "schools" array the list
            // saved is null. With no answer the stored list is left as it was.
            if (answer.Answered)
            {
                StoredValuesHelper.SaveUserValidLicensesSchools(_account, answer.Data["schools"]?.ToObject<List<string>>());
            }
            return answer.Result;
        }

        public async Task<WSConnectorResult> UserChangeLanguage(string languageCode)
        {
            var answer = await Send(HttpMethod.Post, "language", new Dictionary<string, object> { { "language", languageCode } });
            return answer.Result;
        }

        public async Task<WSConnectorResult> DeleteUserAccount()
        {
            // DELETE with no body; the outcome depends only on the HTTP status.
            var answer = await Send(HttpMethod.Delete, "account", null);
            return answer.Result;
        }

        #endregion

        #region SCHOOL

        public async Task<WSConnectorResult> GetAllSchoolMembers()
        {
            var answer = await Send(HttpMethod.Get, "members", null);
            if (answer.Result == WSConnectorResult.SUCCESS)
            {
                // Replaces the whole member cache with a map keyed by Guid; two members with the
                // same Guid make ToDictionary throw, and Send does not catch that.
                MembersCache.ResetCacheForUser(_account, ReadMembers(answer).ToDictionary(m => m.Guid));
            }
            return answer.Result;
        }

        public async Task<WSConnectorResult> RefreshStudentsCache(List<GuidWrapper> students)
        {
            var answer = await Send(HttpMethod.Post, "students", new Dictionary<string, object> { { "students", students } });
            if (answer.Result == WSConnectorResult.SUCCESS)
            {
                // Merges rather than replaces: the stored students are loaded (an empty map when
                // nothing is stored), returned Guids overwrite their entries, the rest are kept,
                // and the merged map is written back.
                var cache = JsonConvert.DeserializeObject<Dictionary<string, Student>>(StoredValuesHelper.GetStudentCacheForUser(_account) ?? "{}");
                // The cast means every array entry must be a JSON object; a missing "students" key
                // loops over an empty array.
                foreach (JObject item in answer.Data["students"] ?? new JArray())
                {
                    var student = new Student(item.ToObject<Dictionary<string, object>>());
                    cache[student.Guid] = student;
                }
                StudentCache.ResetCacheForUser(_account, cache);
            }
            return answer.Result;
        }

        public async Task<WSContactsResult> GetUserContacts()
        {
            var answer = await Send(HttpMethod.Get, "contacts", null);
            // A failure gives null Members rather than an empty collection, so callers must check
            // Response first.
            var members = answer.Result == WSConnectorResult.SUCCESS ? new ObservableCollection<Member>(ReadMembers(answer)) : null;
            return new WSContactsResult { Response = answer.Result, Members = members };
        }

        /// <summary>
        /// Without confirmedGuid the server names the invitee (onInvitee); with it, the user is
        /// enrolled (onEnrolled). A failure goes to onError with the status, server code and text.
        /// </summary>
        public async Task AcceptUser(string code, Action<string, string, int> onInvitee, Action<int> onEnrolled, Action<HttpStatusCode, int, string> onError, string confirmedGuid)
        {
            // A null confirmedGuid is still sent, as a JSON null under "guid".
            var answer = await Send(HttpMethod.Post, "invitations", new Dictionary<string, object> { { "code", code }, { "guid", confirmedGuid } });
            if (answer.Result != WSConnectorResult.SUCCESS)
            {
                // Code is 0 and Message null when no answer came or the body had no such fields.
                onError(answer.Status, answer.Code, answer.Message);
            }
            else if (confirmedGuid == null)
            {
                // Missing keys give null strings and 0 for user_type instead of throwing.
                onInvitee(answer.Data.Value<string>("full_name"), answer.Data.Value<string>("guid"), answer.Data.Value<int>("user_type"));
            }
            else
            {
                // The value is passed on as sent; 0 when the key is absent.
                onEnrolled(answer.Data.Value<int>("show_base_group_message"));
            }
        }

        #endregion

        #region CHANNELS

        public async Task<WSConnectorResult> CreateChatChannel(Dictionary<string, object> payload)
        {
            // The caller's dictionary is serialized unchanged as the body.
            var answer = await Send(HttpMethod.Post, "channels", payload);
            return answer.Result;
        }

        public async Task<WSConnectorResult> AddUsersToChannel(string channelGuid, List<Member> members)
        {
            // Members are converted by Member.GetDictOfMember before serialization.
            var answer = await Send(HttpMethod.Post, $"channels/{channelGuid}/members", new Dictionary<string, object> { { "members", Member.GetDictOfMember(members) } });
            return answer.Result;
        }

        /// <summary>
        /// A null member means the current user.
        /// </summary>
        public async Task<WSConnectorResult> KickUserWS(Member member, int mode, string channelGuid)
        {
            // For a null member "member" goes as a JSON null; mode is forwarded unchanged.
            var answer = await Send(HttpMethod.Post, $"channels/{channelGuid}/kick", new Dictionary<string, object> { { "member", member?.Guid }, { "mode", mode } });
            return answer.Result;
        }

        public async Task<WSConnectorResult> UpdateChannelTitle(string channelGuid, string title)
        {
            var answer = await Send(HttpMethod.Post, $"channels/{channelGuid}/title", new Dictionary<string, object> { { "title", title } });
            return answer.Result;
        }

        public async Task<WSConnectorResult> ChangeStoryIcon(string channelGuid, bool isBroadcast, int iconIndex)
        {
            var answer = await Send(HttpMethod.Post, $"channels/{channelGuid}/icon", new Dictionary<string, object> { { "broadcast", isBroadcast }, { "icon", iconIndex } });
            return answer.Result;
        }

        public async Task<WSStringResponse> FindGroupChannelGuid(string memberChannelGuid)
        {
            var answer = await Send(HttpMethod.Get, $"channels/{memberChannelGuid}/group", null);
            // Value is read even on failure, so it is null unless the body has a "guid" field.
            return new WSStringResponse(answer.Data.Value<string>("guid"), answer.Result);
        }

        /// <summary>
        /// response: 1 accept, 2 decline.
        /// </summary>
        public async Task<WSConnectorResult> AnwerMessageEvent(string channelGuid, ChatMessage message, int response)
        {
            // message must not be null, because its Guid forms part of the path.
            var answer = await Send(HttpMethod.Post, $"channels/{channelGuid}/messages/{message.Guid}/answer", new Dictionary<string, object> { { "response", response } });
            return answer.Result;
        }

        public async Task<WSConnectorResult> SubmitDocument(string channelGuid, string submissionColumnConfigGuid, string messageGuid, Document doc, int index)
        {
            // The whole file travels inline as Base64 in the JSON body, which grows the payload by
            // a third (3 bytes become 4 characters); a null ByteArray sends an empty string.
            var answer = await Send(HttpMethod.Post, $"channels/{channelGuid}/messages/{messageGuid}/submissions", new Dictionary<string, object>
            {
                { "column", submissionColumnConfigGuid },
                { "index", index },
                { "guid", doc.GUID },
                { "name", doc.Name },
                { "extension", doc.Extension },
                { "content_type", doc.GetContentType() },
                { "data", Convert.ToBase64String(doc.ByteArray ?? new byte[0]) }
            });
            return answer.Result;
        }

        #endregion

        #region FILES

        public async Task<WSStringResponse> ObtainStorageDownloadUrl(string filePath)
        {
            var answer = await Send(HttpMethod.Post, "storage-url", new Dictionary<string, object> { { "path", filePath } });
            // As with the guid lookup, Value is null whenever the body has no "url" field,
            // including on failure.
            return new WSStringResponse(answer.Data.Value<string>("url"), answer.Result);
        }

        public async Task<WSStringResponse> GetAmazonS3TemporaryFileURL(string fileGuid)
        {
            // GET with the file guid as the last path segment; the URL comes back in "url".
            var answer = await Send(HttpMethod.Get, $"s3/{fileGuid}", null);
            return new WSStringResponse(answer.Data.Value<string>("url"), answer.Result);
        }

        #endregion

        #region PUSH AND LOGS

        public async Task SendStoryPushNotification(string channelName, int messageType, int channelType, string senderName, Dictionary<string, string> receiversData)
        {
            // The answer is discarded, so a failed push is neither thrown nor reported to the
            // caller.
            await Send(HttpMethod.Post, "push/story", new Dictionary<string, object>
            {
                { "channel_name", channelName },
                { "message_type", messageType },
                { "channel_type", channelType },
                { "sender_name", senderName },
                { "receivers", receiversData }
            });
        }

        public async Task SendChatMessagePushNotification(string channelKey, string channelName, string message, int messageType, int channelType, string senderName, List<string> receiverGuids)
        {
            // Receivers here are a plain list of Guids, whereas the story push sends a dictionary.
            await Send(HttpMethod.Post, "push/chat", new Dictionary<string, object>
            {
                { "channel", channelKey },
                { "channel_name", channelName },
                { "message", message },
                { "message_type", messageType },
                { "channel_type", channelType },
                { "sender_name", senderName },
                { "receivers", receiverGuids }
            });
        }

        public async Task LogsNotifyInfo(Dictionary<string, object> data)
        {
            // The payload is forwarded unchanged and the result ignored, as with LogsNotifyError
            // below.
            await Send(HttpMethod.Post, "logs/info", data);
        }

        public async Task LogsNotifyError(Dictionary<string, object> data)
        {
            await Send(HttpMethod.Post, "logs/error", data);
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Returns a WSAnswer instead of throwing for HTTP errors, network failures and timeouts;
        /// other exceptions, such as a JSON parse error on a malformed body, reach the caller.
        /// </summary>
        private async Task<WSAnswer> Send(HttpMethod method, string path, object body)
        {
            var answer = new WSAnswer();
            try
            {
                using var request = new HttpRequestMessage(method, ConstantsEnvironment.URL_HOST_SYNC_API_COMMUNICATIIONS + path);
                // The token is read on every send, so a token later set on the same account object
                // is used by the next call.
                if (!string.IsNullOrEmpty(_account?.FirebaseToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _account.FirebaseToken);
                }
                if (body != null)
                {
                    // With a null body no Content is set, so GET and DELETE requests go bodiless.
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                using var response = await Client.SendAsync(request);
                var text = await response.Content.ReadAsStringAsync();
                // Set before the status is checked: a 500 reply still counts as answered.
                answer.Answered = true;
                answer.Status = response.StatusCode;
                // Only a body starting with "{" is parsed; an empty body, a JSON array or an HTML
                // error page leaves Data as the empty object.
                if (text.TrimStart().StartsWith("{"))
                {
                    answer.Data = JObject.Parse(text);
                }
                if (response.IsSuccessStatusCode)
                {
                    answer.Result = WSConnectorResult.SUCCESS;
                }
                else
                {
                    // A missing "code" reads as null through the nullable type and falls back to
                    // 0.
                    answer.Code = answer.Data.Value<int?>("code") ?? 0;
                    answer.Message = answer.Data.Value<string>("message");
                    // Both the HTTP status and the server's code go to ErrorManager to pick the
                    // result.
                    answer.Result = ErrorManager.GetWSCodeFromStatusCode(response.StatusCode, answer.Code);
                }
            }
            catch (HttpRequestException e)
            {
                // No HTTP status exists here, so ErrorManager derives one from the exception, and
                // the result is derived from it with server code 0.
                answer.Status = ErrorManager.GetStatusCodeFromHttpRequestException(e);
                answer.Result = ErrorManager.GetWSCodeFromStatusCode(answer.Status, 0);
            }
            catch (TaskCanceledException)
            {
                // A timeout or cancellation is reported like having no network.
                answer.Status = HttpStatusCode.RequestTimeout;
                answer.Result = WSConnectorResult.NOINTERNET;
            }
            return answer;
        }

        private static ZalnevanAccount AccountFromAnswer(WSAnswer answer, string email, string password, string idToken, UserProfileType type)
        {
            // Example: no answer or a 503 returns null, so a relogin retries; a 401 returns an
            // account built from the credentials but with no Guid, so a relogin clears the
            // accounts.
            if (!answer.Answered || (int)answer.Status >= 500)
            {
                return null;
            }
            // Starts from the caller's credentials; only a successful answer adds the server's
            // data.
            var account = new ZalnevanAccount(email, password, idToken, type);
            if (answer.Result == WSConnectorResult.SUCCESS)
            {
                var data = answer.Data;
                // A missing "type" reads as 0 and is cast to UserProfileType unchecked.
                account.FillLogInfo(data.Value<string>("email"), data.Value<string>("guid"), (UserProfileType)data.Value<int>("type"), data.Value<string>("name"), data.Value<string>("surname"), data.Value<string>("token"));
                // The sandbox flag is only ever saved when true; false does not clear an earlier
                // saved flag here.
                if (data.Value<bool>("sandbox"))
                {
                    StoredValuesHelper.SaveUserIsSandbox(account);
                }
                // Missing "partners" or "schools_thumbnails" keys pass null lists to the
                // stored-value helpers.
                StoredValuesHelper.SavePartnersIds(account, data["partners"]?.ToObject<List<int>>());
                StoredValuesHelper.SaveUserSchoolsThumbnails(account, data["schools_thumbnails"]?.ToObject<List<string>>());
            }
            return account;
        }

        private static List<Member> ReadMembers(WSAnswer answer)
        {
            var members = new List<Member>();
            // Entries must be JSON objects; a missing "members" key gives an empty list.
            foreach (JObject item in answer.Data["members"] ?? new JArray())
            {
                members.Add(new Member(item.ToObject<Dictionary<string, object>>()));
            }
            return members;
        }

        #endregion
    }
}
