// Stand-in for the school's web service: its /ws endpoints (one per WSConnector call) and its /web pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Person = Zalnevan.Server.SchoolData.Person;

namespace Zalnevan.Server
{
    public static class SchoolApi
    {
        private const string SchoolBucket = "school-files";
        private static readonly string[] CommonPasswords = { "123456", "12345678", "123456789", "password", "password1", "qwerty", "qwerty123", "abc123", "111111", "iloveyou" };

        /// <summary>The school's web service: /ws/... (one endpoint per WSConnector call) and /web/... pages.</summary>
        public static void MapSchoolApi(this WebApplication app)
        {
            var school = app.Services.GetRequiredService<SchoolData>();
            var store = app.Services.GetRequiredService<DocumentStore>();
            var push = app.Services.GetRequiredService<PushService>();
            var files = app.Services.GetRequiredService<FileStorage>();
            var ws = app.MapGroup("/ws");
            lock (school)
                SeedDocuments(school, store);
            // The school's logo: a blank placeholder image (one white pixel, PNG).
            files.Put(SchoolBucket, school.SchoolThumbnail, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg=="), "image/png");

            void Map(string method, string pattern, Func<HttpContext, JObject, Person, IResult> handler, bool signedIn = true) =>
                ws.MapMethods(pattern, new[] { method }, ctx => Run(ctx, handler, signedIn));
            void Post(string pattern, Func<HttpContext, JObject, Person, IResult> handler, bool signedIn = true) => Map("POST", pattern, handler, signedIn);
            void Get(string pattern, Func<HttpContext, JObject, Person, IResult> handler, bool signedIn = true) => Map("GET", pattern, handler, signedIn);

            async Task Run(HttpContext ctx, Func<HttpContext, JObject, Person, IResult> handler, bool signedIn)
            {
                var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                IResult result;
                lock (school)
                {
                    var header = ctx.Request.Headers.Authorization.ToString();
                    var caller = header.StartsWith("Bearer ") ? school.FindPerson(CustomTokens.Verify(header.Substring(7))) : null;
                    result = signedIn && caller == null ? Error(401, 0, "Not signed in") : handler(ctx, body, caller);
                }
                await result.ExecuteAsync(ctx);
            }

            JObject AccountJson(Person p) => new JObject
            {
                ["guid"] = p.Guid, ["email"] = p.Email, ["name"] = p.Name, ["surname"] = p.Surname, ["type"] = p.Type,
                ["token"] = CustomTokens.Create(p.Guid), ["sandbox"] = p.Sandbox,
                ["partners"] = new JArray(school.Partners), ["schools_thumbnails"] = new JArray(school.SchoolThumbnail)
            };

            // Account
            Post("login", (ctx, b, _) =>
            {
                Person p;
                var idToken = (string)b["idToken"];
                if (!string.IsNullOrEmpty(idToken))
                {
                    var identity = school.Identities.FirstOrDefault(i => i.Provider == idToken[^1..] && i.Token == idToken[..^1]);
                    p = school.FindPerson(identity?.User);
                }
                else
                {
                    p = school.FindByEmail((string)b["email"]);
                    if (p != null && p.Password != (string)b["password"])
                        p = null;
                }
                if (p == null)
                    return Error(401, 0, "Invalid credentials");
                if ((int?)b["type"] != p.Type)
                    return Error(403, 998, "The account is not of this profile type");
                return Ok(AccountJson(p));
            }, false);
            Post("signup", (ctx, b, _) =>
            {
                var email = ((string)b["email"] ?? "").Trim().ToLowerInvariant();
                var password = (string)b["password"] ?? "";
                if (school.FindByEmail(email) != null)
                    return Error(400, 1, "E-mail already registered");
                if (password.Length < 6 || CommonPasswords.Contains(password.ToLowerInvariant()))
                    return Error(400, 15, "Password too common");
                if (!email.Contains('@'))
                    return Error(500, 1333, "Invalid e-mail");
                var p = new Person
                {
                    Guid = Guid.NewGuid().ToString(), Email = email, Password = password, Type = (int?)b["type"] ?? 0,
                    Name = (string)b["name"], Surname = (string)b["surname"]
                };
                school.People.Add(p);
                return Ok(AccountJson(p));
            }, false);
            Post("forgot-password", (ctx, b, _) =>
            {
                var p = school.FindByEmail((string)b["email"]);
                if (p == null)
                    return Error(404, 0, "User not found");
                school.PasswordResets.Add(p.Email);
                return Ok();
            }, false);
            // The school has no active plan for the app: the licence check always refuses.
            Post("license", (ctx, b, _) => Error(403, 501, "No active plan"), false);
            Post("language", (ctx, b, me) =>
            {
                me.Language = (string)b["language"];
                return Ok();
            });
            Map("DELETE", "account", (ctx, b, me) =>
            {
                foreach (var (path, _) in store.List($"members_channels/{me.Guid}/channels"))
                    Leave(me.Guid, path.Split('/').Last());
                school.People.Remove(me);
                school.Identities.RemoveAll(i => i.User == me.Guid);
                foreach (var c in school.Classes)
                {
                    c.Teachers.Remove(me.Guid);
                    c.Students.Remove(me.Guid);
                    c.Families.Remove(me.Guid);
                }
                foreach (var broadcast in school.Broadcasts)
                    broadcast.Subscribers.Remove(me.Guid);
                return Ok();
            });

            // School
            Get("members", (ctx, b, me) => Ok(new JObject { ["members"] = new JArray(school.People.Select(school.MemberJson)) }));
            Post("students", (ctx, b, me) =>
            {
                var guids = (b["students"] ?? new JArray()).Select(s => (string)s["guid"]).ToList();
                var students = school.People.Where(p => p.Type == 2 && guids.Contains(p.Guid)).Select(SchoolData.ShortJson);
                return Ok(new JObject { ["students"] = new JArray(students) });
            });
            Get("contacts", (ctx, b, me) => Ok(new JObject { ["members"] = new JArray(school.ContactsOf(me).Select(school.MemberJson)) }));
            Post("invitations", (ctx, b, me) =>
            {
                var invitation = school.Invitations.FirstOrDefault(i => i.Code == ((string)b["code"])?.ToUpperInvariant());
                if (invitation == null)
                    return Error(400, 0, "Invitation not found");
                if (invitation.Used)
                    return Error(403, 514, "Invitation already used");
                var schoolClass = school.Classes.FirstOrDefault(c => c.Guid == invitation.Target);
                var broadcast = school.Broadcasts.FirstOrDefault(x => x.Guid == invitation.Target);
                var invitee = school.FindPerson(invitation.Invitee);
                var guid = broadcast?.Guid ?? invitee?.Guid;
                var confirmed = (string)b["guid"];
                if (confirmed == null)
                {
                    var fullName = broadcast?.Name ?? $"{invitee?.Name} {invitee?.Surname}";
                    return Ok(new JObject { ["full_name"] = fullName, ["guid"] = guid, ["user_type"] = invitation.UserType });
                }
                if (confirmed != guid)
                    return Error(400, 0, "Invitation not found");
                invitation.Used = true;
                if (broadcast != null)
                {
                    broadcast.Subscribers.Add(me.Guid);
                    JoinBroadcast(broadcast, me);
                    return Ok(new JObject { ["show_base_group_message"] = 0 });
                }
                if (invitation.UserType == 2)
                    schoolClass.Students.Add(me.Guid);
                else
                {
                    schoolClass.Families.Add(me.Guid);
                    if (!me.Children.Contains(invitee.Guid))
                        me.Children.Add(invitee.Guid);
                }
                JoinClass(schoolClass, me, invitation.UserType == 2 ? me.Guid : invitee.Guid);
                return Ok(new JObject { ["show_base_group_message"] = 1 });
            });

            // Channels
            Post("channels", (ctx, b, me) =>
            {
                var channel = (JObject)b["channel"];
                var guid = (string)channel["guid"];
                if (store.List($"channels/{guid}/members").Count > 0)
                    return Error(400, 0, "The channel exists");
                foreach (var member in b["members"] ?? new JArray())
                    JoinChat(channel, (string)member["guid"]);
                return Ok();
            });
            Post("channels/{guid}/members", (ctx, b, me) =>
            {
                var guid = Route(ctx, "guid");
                var mine = store.Get($"members_channels/{me.Guid}/channels/{guid}");
                if (mine == null)
                    return Error(403, 0, "Not a member of the channel");
                foreach (var member in b["members"] ?? new JArray())
                    JoinChat(mine, (string)member["guid"]);
                return Ok();
            });
            Post("channels/{guid}/kick", (ctx, b, me) =>
            {
                var guid = Route(ctx, "guid");
                var mine = store.Get($"members_channels/{me.Guid}/channels/{guid}");
                if (mine == null)
                    return Error(403, 0, "Not a member of the channel");
                var member = (string)b["member"] ?? me.Guid;
                switch ((int?)b["mode"])
                {
                    case 0:
                    case 1:
                        Leave(member, guid);
                        break;
                    case 2:
                        // A teacher deletes a group for everyone; an individual chat is left.
                        var members = (int?)mine["type"] == 2 ? store.List($"channels/{guid}/members").Select(m => m.Path.Split('/').Last()).ToList() : new List<string> { me.Guid };
                        foreach (var m in members)
                            Leave(m, guid);
                        break;
                    case 10:
                    case 11:
                        LeaveWall(member, guid);
                        break;
                    default:
                        return Error(400, 0, "Unknown mode");
                }
                return Ok();
            });
            Post("channels/{guid}/title", (ctx, b, me) => UpdateChannel(Route(ctx, "guid"), me, new JObject { ["title"] = b["title"] }));
            Post("channels/{guid}/icon", (ctx, b, me) => UpdateChannel(Route(ctx, "guid"), me, new JObject { ["defaultPicture"] = b["icon"] }));
            Get("channels/{guid}/group", (ctx, b, me) =>
            {
                var main = school.MainChannel(Route(ctx, "guid"));
                if (store.Get($"channels/{main}/members/{me.Guid}") == null)
                    return Error(404, 0, "No class for the channel");
                return Ok(new JObject { ["guid"] = main });
            });
            Post("channels/{guid}/messages/{message}/answer", (ctx, b, me) =>
            {
                var path = $"channels/{Route(ctx, "guid")}/messages/{Route(ctx, "message")}";
                var message = store.Get(path);
                if (message == null)
                    return Error(404, 0, "No such message");
                var answer = new JObject { ["answered"] = (int?)b["response"], ["confirmation"] = 1 };
                if (message["attachmentsList"] is JArray list && list.Count > 0)
                {
                    ((JObject)list[0]).Merge(answer);
                    store.Update(path, new JObject { ["attachmentsList"] = list });
                }
                else if (message["attachments"] is JObject map && map.Count > 0)
                    store.Update(path, new JObject(answer.Properties().Select(p => new JProperty($"attachments.{map.Properties().First().Name}.{p.Name}", p.Value))));
                else
                    return Error(400, 0, "The message is not an event");
                return Ok();
            });
            Post("channels/{guid}/messages/{message}/submissions", (ctx, b, me) =>
            {
                var path = $"channels/{Route(ctx, "guid")}/messages/{Route(ctx, "message")}";
                if (store.Get(path) == null)
                    return Error(404, 0, "No such message");
                var name = $"{b["name"]}.{b["extension"]}";
                school.Submissions.Add((Route(ctx, "message"), me.Guid, name, Convert.FromBase64String((string)b["data"] ?? "")));
                store.Update(path, new JObject { ["submission_submitted"] = true, ["submission_last_submit"] = Now() });
                return Ok();
            });

            // Files
            // A storage path ("gs://{bucket}/{path}", or a path in the school's bucket) or an S3 file gets its download URL.
            Post("storage-url", (ctx, b, _) =>
            {
                var path = (string)b["path"] ?? "";
                return DownloadUrl(ctx, path.StartsWith("gs://") ? path : SchoolBucket + "/" + path);
            }, false);
            Get("s3/{file}", (ctx, b, me) => DownloadUrl(ctx, "s3/" + Route(ctx, "file")));
            Get("zalnevan-payments/{id}/download", (ctx, b, _) =>
            {
                var payment = school.Payments.FirstOrDefault(p => p.Id == Route(ctx, "id"));
                if (payment == null)
                    return Error(404, 0, "No such payment");
                return Results.Bytes(ReceiptPdf(payment), "application/pdf", $"receipt_{payment.Id}.pdf");
            }, false);

            // Pushes and logs
            Post("push/story", (ctx, b, _) =>
            {
                var name = (string)b["channel_name"];
                foreach (var receiver in (JObject)b["receivers"] ?? new JObject())
                    push.SendToTags(new[] { "user_chat_guid_" + receiver.Key }, name, $"{b["sender_name"]}: {receiver.Value}", new Dictionary<string, string> { ["channel_name"] = name });
                return Ok();
            }, false);
            Post("push/chat", (ctx, b, _) =>
            {
                var name = (string)b["channel_name"];
                var tags = (b["receivers"] ?? new JArray()).Select(r => "user_chat_guid_" + r);
                var data = new Dictionary<string, string> { ["channel"] = (string)b["channel"], ["channel_name"] = name };
                // An individual chat's push is titled with the sender's name, whatever title the sender's app gives it.
                var title = (int?)b["channel_type"] == 1 || string.IsNullOrEmpty(name) ? (string)b["sender_name"] : name;
                push.SendToTags(tags, title, $"{b["sender_name"]}: {b["message"]}", data);
                return Ok();
            }, false);
            Post("logs/info", (ctx, b, me) => { school.Logs.Add(("info", me?.Guid, b)); return Ok(); }, false);
            Post("logs/error", (ctx, b, me) => { school.Logs.Add(("error", me?.Guid, b)); return Ok(); }, false);

            // Web pages
            app.MapGet("/web/access/device", (string appid, string r) =>
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(appid ?? "")).Split(':', 2);
                Person p;
                lock (school)
                    p = school.FindByEmail(credentials[0]);
                if (p == null || (credentials.Length > 1 && credentials[1] != "" && credentials[1] != p.Password))
                    return Results.Content("<html><body><h1>Access denied</h1></body></html>", "text/html", null, 401);
                return Results.Content($"<html><body><h1>{school.SchoolName}</h1><p>{p.Name} {p.Surname}: {r}</p></body></html>", "text/html");
            });

            IResult DownloadUrl(HttpContext ctx, string file)
            {
                if (files.Get(file) == null)
                    return Error(404, 0, "No such file");
                return Ok(new JObject { ["url"] = FileStorage.DownloadUrl($"{ctx.Request.Scheme}://{ctx.Request.Host}/", file) });
            }

            // The member-channel document of each member, and the member document of the chat.
            void JoinChat(JObject channel, string memberGuid)
            {
                var p = school.FindPerson(memberGuid);
                if (p == null)
                    return;
                var guid = (string)channel["guid"];
                Join(p, guid, guid, new JObject
                {
                    ["type"] = channel["type"], ["title"] = channel["title"], ["adminList"] = channel["adminList"],
                    ["defaultPicture"] = channel["defaultPicture"] ?? 0, ["user_type"] = p.Type
                });
            }

            void JoinClass(SchoolData.SchoolClass c, Person p, string student)
            {
                var mine = p.Type == 0 ? c.Story : p.Type == 2 ? c.StudentsChannel : c.FamiliesChannel;
                Join(p, mine, c.Story, new JObject
                {
                    ["type"] = 0, ["title"] = c.Name, ["defaultPicture"] = c.Icon, ["adminList"] = new JArray(c.Teachers),
                    ["user_type"] = p.Type, ["studentGuid"] = student
                });
            }

            void JoinBroadcast(SchoolData.Broadcast broadcast, Person p)
            {
                Join(p, p.Guid == broadcast.Owner ? broadcast.Guid : broadcast.Public, broadcast.Guid, new JObject
                {
                    ["type"] = 3, ["title"] = broadcast.Name, ["defaultPicture"] = broadcast.Icon, ["guidPublic"] = broadcast.Public,
                    ["adminList"] = new JArray(broadcast.Owner), ["user_type"] = p.Type
                });
            }

            void Join(Person p, string memberChannel, string mainChannel, JObject fields)
            {
                fields["guid"] = memberChannel;
                fields["disabled"] = false;
                fields["schoolGuid"] = school.SchoolGuid;
                fields["lastUpdate"] = Now();
                store.Set($"members_channels/{p.Guid}/channels/{memberChannel}", fields);
                var member = SchoolData.ShortJson(p);
                member["joins"] = Now();
                member["last_seen"] = 0;
                store.Set($"channels/{mainChannel}/members/{p.Guid}", member);
            }

            void Leave(string member, string memberChannel)
            {
                store.Delete($"members_channels/{member}/channels/{memberChannel}");
                store.Delete($"channels/{school.MainChannel(memberChannel)}/members/{member}");
            }

            // Leaves the wall of a class or broadcast (whichever of its channels the member has).
            void LeaveWall(string member, string channel)
            {
                foreach (var guid in school.ChannelFamily(channel).Where(g => store.Get($"members_channels/{member}/channels/{g}") != null))
                    Leave(member, guid);
                var main = school.MainChannel(channel);
                foreach (var c in school.Classes.Where(c => c.Story == main))
                {
                    c.Students.Remove(member);
                    c.Families.Remove(member);
                }
                foreach (var broadcast in school.Broadcasts.Where(x => x.Guid == main))
                    broadcast.Subscribers.Remove(member);
            }

            // Writes the fields on every member-channel document of the channel (for a wall: of its story
            // and its students' and families' channels).
            IResult UpdateChannel(string guid, Person me, JObject fields)
            {
                if (store.Get($"members_channels/{me.Guid}/channels/{guid}") == null)
                    return Error(403, 0, "Not a member of the channel");
                var family = school.ChannelFamily(guid);
                foreach (var (memberPath, _) in store.List($"channels/{family[0]}/members"))
                {
                    foreach (var path in family.Select(g => $"members_channels/{memberPath.Split('/').Last()}/channels/{g}"))
                        if (store.Get(path) != null)
                            store.Update(path, fields);
                }
                foreach (var c in school.Classes.Where(c => c.Story == family[0]))
                {
                    c.Name = (string)fields["title"] ?? c.Name;
                    c.Icon = (int?)fields["defaultPicture"] ?? c.Icon;
                }
                return Ok();
            }
        }

        /// <summary>The documents the app observes for the seeded classes and broadcasts, and the seeded messages.</summary>
        private static void SeedDocuments(SchoolData school, DocumentStore store)
        {
            foreach (var c in school.Classes)
            {
                foreach (var guid in new[] { c.StudentsChannel, c.FamiliesChannel })
                    store.Set($"group_channels/{c.Story}/channels/{guid}", new JObject { ["guid"] = guid, ["disabled"] = false });
                foreach (var member in school.MembersOf(c).Select(school.FindPerson))
                {
                    var student = member.Type == 2 ? member.Guid : member.Children.FirstOrDefault(c.Students.Contains);
                    var mine = member.Type == 0 ? c.Story : member.Type == 2 ? c.StudentsChannel : c.FamiliesChannel;
                    var fields = new JObject
                    {
                        ["guid"] = mine, ["type"] = 0, ["title"] = c.Name, ["defaultPicture"] = c.Icon, ["adminList"] = new JArray(c.Teachers),
                        ["user_type"] = member.Type, ["studentGuid"] = student, ["disabled"] = false, ["schoolGuid"] = school.SchoolGuid, ["lastUpdate"] = Now()
                    };
                    store.Set($"members_channels/{member.Guid}/channels/{mine}", fields);
                    var doc = SchoolData.ShortJson(member);
                    doc["joins"] = Now();
                    doc["last_seen"] = 0;
                    store.Set($"channels/{c.Story}/members/{member.Guid}", doc);
                }
            }
            foreach (var broadcast in school.Broadcasts)
            {
                foreach (var member in broadcast.Subscribers.Prepend(broadcast.Owner).Select(school.FindPerson))
                {
                    var mine = member.Guid == broadcast.Owner ? broadcast.Guid : broadcast.Public;
                    store.Set($"members_channels/{member.Guid}/channels/{mine}", new JObject
                    {
                        ["guid"] = mine, ["type"] = 3, ["title"] = broadcast.Name, ["defaultPicture"] = broadcast.Icon, ["guidPublic"] = broadcast.Public,
                        ["adminList"] = new JArray(broadcast.Owner), ["user_type"] = member.Type, ["disabled"] = false, ["schoolGuid"] = school.SchoolGuid, ["lastUpdate"] = Now()
                    });
                    var doc = SchoolData.ShortJson(member);
                    doc["joins"] = Now();
                    doc["last_seen"] = 0;
                    store.Set($"channels/{broadcast.Guid}/members/{member.Guid}", doc);
                }
            }
            foreach (var (path, data) in school.Documents)
                store.Set(path, (JObject)data.DeepClone());
        }

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private static string Route(HttpContext ctx, string name) => (string)ctx.Request.RouteValues[name];


        private static IResult Ok(JObject data = null) => Results.Content((data ?? new JObject()).ToString(Formatting.None), "application/json");

        private static IResult Error(int status, int code, string message) =>
            Results.Content(new JObject { ["code"] = code, ["message"] = message }.ToString(Formatting.None), "application/json", null, status);

        /// <summary>A one-page PDF that names the payment.</summary>
        private static byte[] ReceiptPdf(SchoolData.Payment payment)
        {
            var text = $"BT /F1 14 Tf 50 780 Td (Receipt {payment.Id}: {payment.Concept} {payment.Total}) Tj ET";
            return Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj <</Type/Catalog/Pages 2 0 R>> endobj\n2 0 obj <</Type/Pages/Kids[3 0 R]/Count 1>> endobj\n"
                + "3 0 obj <</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>> endobj\n"
                + $"4 0 obj <</Length {text.Length}>> stream\n{text}\nendstream endobj\n5 0 obj <</Type/Font/Subtype/Type1/BaseFont/Helvetica>> endobj\n"
                + "trailer <</Root 1 0 R>>\n%%EOF\n");
        }
    }
}
