// Stand-in for the Valbetra server (the app's Global.server): every route the app calls, as the app's code calls
// them (ConnectionValbetraAsync, Synchronization, Login, SignUp, UserShow, MenuWeb, VersionsWeb, FirstTime).
// Herd and animal alerts are the real server's analytics: here herd_detail and animal_details_by_herd return the
// detail records it holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValbetraServer
{
    static class Routes
    {
        public static void Map(WebApplication app, Store store)
        {
            // FirstTime and Login: the texts, every language column of each key (apilang/language are not needed).
            app.MapGet("/apiv2/translations", () => Json(store.Translations()));
            app.MapGet("/apiv2/countries", () => Json(store.Countries()));
            app.MapGet("/apiv3/countries", () => Json(store.Countries()));

            // SignUp: 200 = taken, 400 = bad format, 404 = free.
            app.MapPost("/apiv2/authentication_user", async (HttpRequest request) =>
            {
                JObject user = await SignUpBody(request);
                string email = (string)user?["email_address"];
                if (!ValidEmail(email))
                {
                    return Status(400, "invalid email address");
                }
                return store.FindAccount(email) != null ? Status(200, "email already exists") : Status(404, "email free");
            });

            app.MapPost("/users/do_signup", async (HttpRequest request) =>
            {
                JObject user = await SignUpBody(request);
                string email = (string)user?["email_address"];
                string password = (string)user?["password"];
                if (!ValidEmail(email) || string.IsNullOrEmpty(password))
                {
                    return Status(400, "email and password required");
                }
                if (store.FindAccount(email) != null)
                {
                    return Status(409, "email already exists");
                }
                Account account = store.SignUp(email, password, Store.Int(user["country_id"]), (string)user["farm_profile"]);
                account.Language = (string)user["language"] ?? account.Language;
                return Json(new JObject { { "user", new JObject { { "id", account.Id }, { "email_address", account.Email } } } });
            });

            app.MapGet("/apiv3/login_app", (HttpRequest request) => Login(store, Token(Query(request), "encryption_token")));
            app.MapGet("/apiv3/login_xamarin", (HttpRequest request) => Login(store, Token(Query(request), "encrypt_data")));

            app.MapGet("/apiv3/logout_app", (HttpRequest request) =>
            {
                store.Logout(Token(Query(request), "encryption_token"));
                return Status(200, "logged out");
            });

            app.MapGet("/apiv3/validate_token", (HttpRequest request) =>
                store.BySession(Token(Query(request), "encryption_token")) == null ? Status(401, "unknown token") : Status(200, "valid"));

            app.MapGet("/apiv3/farms", (HttpRequest request) => Authorized(store, request, "encryption_token", user =>
            {
                JObject farm = store.Farm(user);
                return farm == null ? Status(404, "no farm") : Json(new JObject { { "farm", farm } });
            }));

            app.MapGet("/apiv3/species", (HttpRequest request) => Authorized(store, request, "encryption_token", user => Json(store.Species(user))));

            // apilist=all: every grant; otherwise those changed after recorddate.
            app.MapGet("/apiv3/usergrants", (HttpRequest request) => Authorized(store, request, "encryption_token", user =>
            {
                Dictionary<string, string> query = Query(request);
                DateTime after = Param(query, "apilist") == "all" ? DateTime.MinValue : Date(Param(query, "recorddate"));
                return Json(store.Grants(user, after));
            }));

            app.MapGet("/apiv3/getPermissionCode", (HttpRequest request) => Authorized(store, request, "et", user =>
                Json(new JObject { { "user", new JObject { { "permission_level", store.PermissionLevel(user) } } } })));

            app.MapGet("/apiv3/reset_to_empty", (HttpRequest request) => Authorized(store, request, "encryption_token", user =>
            {
                store.Reset(user);
                return Status(200, "account emptied");
            }));

            app.MapMethods("/apiv3/synchronization", new[] { "GET", "POST" }, async (HttpRequest request) =>
            {
                Account user = store.BySession(Token(Query(request), "encryption_token"));
                if (user == null)
                {
                    return Status(401, "unknown token");
                }
                JArray uploads = new JArray();
                if (HttpMethods.IsPost(request.Method))
                {
                    uploads = await ReadBody(request) as JArray ?? new JArray();
                }
                return Synchronization(store, user, Query(request), uploads);
            });

            // MenuWeb's web view and VersionsWeb's upgrade page.
            app.MapGet("/apiv3/web_view_front", (HttpRequest request) =>
            {
                Account user = store.BySession(Token(Query(request), "encryption_token"));
                if (user == null)
                {
                    return Page(401, "Valbetra", "<p>Your session has ended. Please log in again.</p>");
                }
                var summary = store.Summary(user);
                bool paid = store.PermissionLevel(user) >= 500;
                return Page(200, "Valbetra",
                    "<p>Welcome, " + Html(user.Email) + "</p>" +
                    "<p>Farm: " + Html(summary.Farm) + "</p>" +
                    "<p>Herds: " + summary.Herds + " &middot; Animals: " + summary.Animals + "</p>" +
                    (paid ? "<p>Plan: Premium</p>" : "<p>Plan: Free &middot; <a href=\"/link/86?screen=front_app\">Upgrade to Premium</a></p>"));
            });

            app.MapGet("/link/{id}", (string id, HttpRequest request) => Page(200, "Valbetra Premium",
                "<p>Upgrade to Valbetra Premium to use the app offline, synchronize your data and write notes to your farms.</p>" +
                "<p>Offer " + Html(id) + " (" + Html(Param(Query(request), "screen")) + ")</p>"));
        }

        static IResult Login(Store store, string credential)
        {
            string token;
            string device;
            Account account = store.Login(credential, out token, out device);
            if (account == null)
            {
                return Status(401, "invalid user or password");
            }
            return Json(new JObject { { "user", store.UserJson(account, token, device) } });
        }

        // /apiv3/synchronization?encryption_token=ET&sync_object=KIND&recorddate=…[&user_grant=EMAIL&grant_object=FEATURE][&…]
        static IResult Synchronization(Store store, Account user, Dictionary<string, string> query, JArray uploads)
        {
            string kind = Param(query, "sync_object");
            Account owner = user;
            bool read = true;
            bool write = true;
            string grantEmail = Token(query, "user_grant");
            if (!string.IsNullOrEmpty(grantEmail))
            {
                owner = store.FindAccount(grantEmail);
                if (owner == null)
                {
                    return Status(404, "unknown user_grant");
                }
                if (owner != user)
                {
                    JObject grant = store.Grant(owner, user, Param(query, "grant_object"));
                    read = grant != null && (bool)grant["read_permission"];
                    write = grant != null && (bool)grant["write_permission"];
                    if (!read && !write)
                    {
                        return Status(403, "not granted");
                    }
                }
            }

            if (kind == "herd_detail" || kind == "animal_details_by_herd")
            {
                if (!read)
                {
                    return Status(403, "not granted");
                }
                int herdId = Store.Int(Param(query, "herd_id"));
                return Json(kind == "herd_detail" ? store.HerdDetail(owner, herdId, Store.Int(Param(query, "herdIdApp"))) : store.AnimalDetails(owner, herdId));
            }
            if (kind == null || !Store.Kinds.ContainsKey(kind))
            {
                return Status(400, "unknown sync_object");
            }

            Func<JObject, bool> filter = record => true;
            string herd = Param(query, "herd");
            string animalControl = Param(query, "animal_control");
            if (kind == "animals" && !string.IsNullOrEmpty(herd))
            {
                filter = record => Store.Int(record["herd_id"]) == Store.Int(herd);
            }
            if (kind == "control_details" && !string.IsNullOrEmpty(animalControl))
            {
                filter = record => Store.Int(record["animal_control_id"]) == Store.Int(animalControl);
            }
            return Json(store.Sync(user, owner, kind, uploads, Date(Param(query, "recorddate")), read, write, filter));
        }

        static IResult Authorized(Store store, HttpRequest request, string tokenName, Func<Account, IResult> action)
        {
            Account user = store.BySession(Token(Query(request), tokenName));
            return user == null ? Status(401, "unknown token") : action(user);
        }

        // The app puts Base64 and e-mails into the URL unescaped: read the raw query string, not the form-decoded one.
        static Dictionary<string, string> Query(HttpRequest request)
        {
            var query = new Dictionary<string, string>(StringComparer.Ordinal);
            string raw = request.QueryString.HasValue ? request.QueryString.Value.TrimStart('?') : string.Empty;
            foreach (string part in raw.Split('&'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int equals = part.IndexOf('=');
                string name = Uri.UnescapeDataString(equals < 0 ? part : part.Substring(0, equals));
                string value = equals < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(equals + 1));
                if (!query.ContainsKey(name))
                {
                    query[name] = value;
                }
            }
            return query;
        }

        static string Param(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : null;
        }

        // Tokens, credentials and e-mails: a '+' may have arrived as a space.
        static string Token(Dictionary<string, string> query, string name)
        {
            return Param(query, name)?.Replace(' ', '+');
        }

        // recorddate: yyyyMMddHHmmss (or yyyyMMddHHmm, or a DateTime.ToString()), in UTC.
        static DateTime Date(string text)
        {
            DateTime date;
            const DateTimeStyles utc = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            if (string.IsNullOrEmpty(text))
            {
                return DateTime.MinValue;
            }
            if (DateTime.TryParseExact(text, new[] { "yyyyMMddHHmmss", "yyyyMMddHHmm" }, CultureInfo.InvariantCulture, utc, out date)
                || DateTime.TryParse(text.Replace('+', ' '), CultureInfo.InvariantCulture, utc, out date))
            {
                return date;
            }
            return DateTime.MinValue;
        }

        static async Task<JToken> ReadBody(HttpRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }
            try
            {
                using (var json = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None })
                {
                    return JToken.ReadFrom(json);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // {"user":{email_address,password,country_id,farm_profile}}
        static async Task<JObject> SignUpBody(HttpRequest request)
        {
            return (await ReadBody(request) as JObject)?["user"] as JObject;
        }

        static bool ValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        static IResult Json(JToken body)
        {
            return Results.Content(body.ToString(Formatting.None), "application/json", Encoding.UTF8);
        }

        static IResult Status(int code, string message)
        {
            return Results.Content(new JObject { { "message", message } }.ToString(Formatting.None), "application/json", Encoding.UTF8, code);
        }

        static IResult Page(int code, string title, string body)
        {
            return Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + Html(title) + "</title></head><body><h1>"
                + Html(title) + "</h1>" + body + "</body></html>", "text/html", Encoding.UTF8, code);
        }

        static string Html(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}
