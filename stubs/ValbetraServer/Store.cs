// Stand-in for the Valbetra server (the app's Global.server): the accounts, sessions, grants and records it keeps
// in memory, and its reference data read from the files in Data/. Herd and animal alerts are the real server's
// analytics: here the herd and animal detail records carry only what the records it holds say. Times are kept to
// whole seconds (updated_at as stored and sent), as the app's recorddate is: "changed after recorddate" compares seconds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValbetraServer
{
    class Account
    {
        public int Id;
        public string Email;
        public string Password;
        public int CountryId;
        public string FarmProfile;
        public string Language = "en_US";
        public int PermissionLevel = Store.UnpaidLevel;
    }

    class Rec
    {
        public int Id;
        public string Kind;
        public int OwnerId;
        public DateTime CreatedAt;
        public DateTime UpdatedAt;
        public JObject Data = new JObject();
    }

    public class Store
    {
        // Every account is unpaid; the paid tier (>= 500) is only reached through SetPermissionLevel.
        public const int UnpaidLevel = 100;

        // sync_object -> (reply wrapper key, model class of the app)
        internal static readonly Dictionary<string, (string Root, string Model)> Kinds = new Dictionary<string, (string, string)>
        {
            { "herds", ("herd", "Herd") }, { "animals", ("animal", "Animal") }, { "heats", ("heat", "Heat") },
            { "animal_controls", ("animal_control", "AnimalControl") }, { "control_details", ("control_detail", "ControlDetail") },
            { "precipitations", ("precipitation", "Precipitation") }, { "weighings", ("weighing", "Weighing") },
            { "genetic_resources", ("genetic_resource", "GeneticResource") }, { "animal_events", ("animal_event", "AnimalEvent") },
            { "breedings", ("breeding", "Breeding") }, { "breeding_logs", ("breeding_log", "BreedingLog") },
            { "user_grants", ("user_grant", "UserGrant") }, { "farms", ("farm", "Farm") }, { "notes", ("note", "Note") }
        };

        // The features the app checks in the account's own grants.
        static readonly string[] OwnFeatures = { "Herd", "Animal", "AnimalControl", "Breeding", "GeneticResource", "Precipitation", "Weighing", "Heat", "AnimalEvent" };

        // What reset_to_empty removes: the farm's data, not the account's farm, grants or species.
        static readonly string[] DataKinds = { "herds", "animals", "heats", "animal_controls", "control_details", "precipitations", "weighings", "genetic_resources", "animal_events", "breedings", "breeding_logs" };

        readonly object gate = new object();
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, int> sessions = new Dictionary<string, int>();
        readonly List<Rec> records = new List<Rec>();
        int nextAccountId = 1;
        int nextRecordId = 1;

        readonly Dictionary<string, JObject> models;
        readonly JObject translations;
        readonly JArray countries;
        readonly JArray species;

        public Store(string dataFolder)
        {
            models = ((JObject)Load(dataFolder, "models.json")).Properties().ToDictionary(p => p.Name, p => (JObject)p.Value);
            translations = (JObject)Load(dataFolder, "translations.json");
            countries = (JArray)Load(dataFolder, "countries.json");
            species = (JArray)Load(dataFolder, "species.json");
        }

        static JToken Load(string folder, string file)
        {
            using (var reader = new JsonTextReader(new StreamReader(Path.Combine(folder, file), Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
            }
        }

        #region In-process API (tests): what the real server's staff and web front do

        public void SetPermissionLevel(string email, int level)
        {
            lock (gate)
            {
                Required(email).PermissionLevel = level;
            }
        }

        // A share as the web front makes it: the owner grants the recipient one feature of his farm.
        public void Share(string ownerEmail, string recipientEmail, string feature, bool read, bool write, bool delete)
        {
            lock (gate)
            {
                Account owner = Required(ownerEmail);
                Rec grant = records.FirstOrDefault(r => r.Kind == "user_grants" && r.OwnerId == owner.Id
                    && Same((string)r.Data["recipient_email"], recipientEmail) && (string)r.Data["feature"] == feature);
                if (grant == null)
                {
                    grant = NewRecord("user_grants", owner.Id);
                }
                grant.Data = new JObject
                {
                    { "feature", feature }, { "read_permission", read }, { "write_permission", write }, { "delete_permission", delete },
                    { "recipient_email", recipientEmail }
                };
                Stamp(grant, owner, owner);
            }
        }

        Account Required(string email)
        {
            Account account = FindAccount(email);
            if (account == null)
            {
                throw new ArgumentException("no account " + email);
            }
            return account;
        }

        #endregion

        #region Accounts and sessions

        internal Account FindAccount(string email)
        {
            lock (gate)
            {
                return accounts.FirstOrDefault(a => Same(a.Email, email));
            }
        }

        internal Account SignUp(string email, string password, int countryId, string farmProfile)
        {
            lock (gate)
            {
                var account = new Account { Id = nextAccountId++, Email = email.Trim(), Password = password, CountryId = countryId, FarmProfile = farmProfile };
                accounts.Add(account);

                Rec farm = NewRecord("farms", account.Id);
                farm.Data = new JObject
                {
                    { "name", "Farm of " + account.Email.Split('@')[0] }, { "description", string.Empty }, { "address", string.Empty },
                    { "email1", account.Email }, { "country_id", countryId }
                };
                Stamp(farm, account, account);

                foreach (string feature in OwnFeatures)
                {
                    Rec grant = NewRecord("user_grants", account.Id);
                    grant.Data = new JObject
                    {
                        { "feature", feature }, { "read_permission", true }, { "write_permission", true }, { "delete_permission", true },
                        { "recipient_email", account.Email }
                    };
                    Stamp(grant, account, account);
                }

                foreach (JObject item in species)
                {
                    Rec rec = NewRecord("species", account.Id);
                    rec.Data = (JObject)item.DeepClone();
                    Stamp(rec, account, account);
                }
                return account;
            }
        }

        // CRED = Base64(email%password%deviceId%xamarin_app): a new session for a right password, else null.
        internal Account Login(string credential, out string token, out string device)
        {
            token = null;
            device = null;
            string plain;
            try
            {
                plain = Encoding.UTF8.GetString(Convert.FromBase64String(credential ?? string.Empty));
            }
            catch (FormatException)
            {
                return null;
            }
            string[] parts = plain.Split('%');
            if (parts.Length < 4)
            {
                return null;
            }
            string email = parts[0];
            string password = string.Join("%", parts.Skip(1).Take(parts.Length - 3));
            device = parts[parts.Length - 2];
            lock (gate)
            {
                Account account = accounts.FirstOrDefault(a => Same(a.Email, email));
                if (account == null || account.Password != password)
                {
                    return null;
                }
                // user.token is Base64(T); the app decodes it and sends Base64(T) back, i.e. this very string.
                token = Convert.ToBase64String(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N")));
                sessions[token] = account.Id;
                return account;
            }
        }

        internal Account BySession(string token)
        {
            lock (gate)
            {
                int id;
                return token != null && sessions.TryGetValue(token, out id) ? accounts.First(a => a.Id == id) : null;
            }
        }

        internal void Logout(string token)
        {
            lock (gate)
            {
                if (token != null)
                {
                    sessions.Remove(token);
                }
            }
        }

        internal JObject UserJson(Account account, string token, string device)
        {
            lock (gate)
            {
                string profile = account.FarmProfile ?? string.Empty;
                List<string> profiles = FarmProfiles();
                JObject country = countries.Cast<JObject>().FirstOrDefault(c => (int)c["id"] == account.CountryId);
                JObject user = Template("User");
                user["id"] = account.Id;
                user["value"] = string.Empty;
                user["sessionId"] = string.Empty;
                user["api_license"] = Base64(account.PermissionLevel >= 500 ? "premium" : "free");
                user["permission_level"] = account.PermissionLevel;
                user["pass"] = account.Password;
                user["name"] = account.Email.Split('@')[0];
                user["full_name"] = string.Empty;
                user["email_address"] = account.Email;
                user["language"] = account.Language;
                user["tos"] = true;
                user["cattle_profile"] = profile != "agriculture_farm";
                user["dairy_profile"] = profile.StartsWith("dairy") || profile.StartsWith("dual_purpose");
                user["beef_profile"] = profile.StartsWith("beef") || profile.StartsWith("dual_purpose");
                user["genetic_profile"] = profile.EndsWith("_breeding_farm");
                user["agriculture_profile"] = profile == "agriculture_farm";
                user["apikey"] = string.Empty;
                user["timezone"] = country == null ? "UTC" : (string)country["timezone"];
                user["farm_profile_id"] = profiles.IndexOf(profile) + 1;
                user["farm_profile"] = profile;
                user["token"] = token;
                user["device_id"] = device;
                user["country_id"] = account.CountryId;
                user["biography"] = string.Empty;
                user["synchronization_function"] = true;
                return user;
            }
        }

        internal int PermissionLevel(Account account)
        {
            lock (gate)
            {
                return account.PermissionLevel;
            }
        }

        // reset_to_empty: the account keeps its farm, grants and species; its farm's data goes.
        internal void Reset(Account account)
        {
            lock (gate)
            {
                records.RemoveAll(r => r.OwnerId == account.Id && (DataKinds.Contains(r.Kind) || r.Kind == "notes"));
            }
        }

        #endregion

        #region Reference data

        internal JArray Translations()
        {
            var reply = new JArray();
            int id = 1;
            foreach (JProperty key in translations.Properties())
            {
                var texts = (JObject)key.Value;
                JObject row = Template("Translation");
                foreach (JProperty column in row.Properties().ToList())
                {
                    if (column.Value.Type == JTokenType.Null && column.Name != "hash_code" && column.Name != "result")
                    {
                        column.Value = texts[column.Name] ?? texts["en_US"];
                    }
                }
                row["id"] = id++;
                row["hash_code"] = key.Name;
                reply.Add(new JObject { { "translation", row } });
            }
            return reply;
        }

        internal JArray Countries()
        {
            return new JArray(countries.Cast<JObject>().Select(c => new JObject { { "country", Merge(Template("Country"), c) } }));
        }

        List<string> FarmProfiles()
        {
            const string prefix = "activerecord.attributes.user/farm_profiles.";
            return translations.Properties().Where(p => p.Name.StartsWith(prefix)).Select(p => p.Name.Substring(prefix.Length)).ToList();
        }

        #endregion

        #region Records

        internal JObject Farm(Account account)
        {
            lock (gate)
            {
                Rec farm = records.FirstOrDefault(r => r.Kind == "farms" && r.OwnerId == account.Id);
                return farm == null ? null : Output(farm, "Farm");
            }
        }

        internal JArray Species(Account account)
        {
            lock (gate)
            {
                return new JArray(records.Where(r => r.Kind == "species" && r.OwnerId == account.Id)
                    .Select(r => new JObject { { "species", Output(r, "Species") } }));
            }
        }

        // The grants the account gives or receives, changed after `after`.
        internal JArray Grants(Account account, DateTime after)
        {
            lock (gate)
            {
                return new JArray(GrantsOf(account).Where(r => r.UpdatedAt > after).Select(r => new JObject { { "user_grant", Output(r, "UserGrant") } }));
            }
        }

        // The grant of `feature` that `owner` gives `recipient`, or null.
        internal JObject Grant(Account owner, Account recipient, string feature)
        {
            lock (gate)
            {
                Rec grant = records.FirstOrDefault(r => r.Kind == "user_grants" && r.OwnerId == owner.Id
                    && Same((string)r.Data["recipient_email"], recipient.Email) && (string)r.Data["feature"] == feature);
                return grant == null ? null : Output(grant, "UserGrant");
            }
        }

        // One synchronization request: store what the app sent (if it may write), then reply every record of the
        // kind changed after `after` (if it may read) plus those it sent. idApp: the one each sent record came
        // with; otherwise 0 (created after `after`: the app has never had it, insert) or -1 (update by server id).
        internal JArray Sync(Account user, Account owner, string kind, JArray uploads, DateTime after, bool read, bool write, Func<JObject, bool> filter)
        {
            lock (gate)
            {
                var sent = new Dictionary<Rec, int>();
                foreach (JObject item in uploads.OfType<JObject>())
                {
                    int idApp = Int(item["idApp"]);
                    int id = Int(item["id"]);
                    Rec rec = id == 0 ? null : Scope(kind, user, owner).FirstOrDefault(r => r.Id == id);
                    if (!write || (rec != null && !Writable(rec, user, owner)))
                    {
                        if (rec != null)
                        {
                            sent[rec] = idApp;
                        }
                        continue;
                    }
                    if (kind == "notes" && !VisibleFarms(user).Contains(Int(item["farm"])))
                    {
                        continue;
                    }
                    if (rec == null)
                    {
                        rec = NewRecord(kind, owner.Id);
                    }
                    rec.Data = new JObject(item.Properties().Where(p => p.Value is JValue));
                    Stamp(rec, user, owner);
                    sent[rec] = idApp;
                }

                var reply = new JArray();
                string model = Kinds[kind].Model;
                foreach (Rec rec in Scope(kind, user, owner).Where(r => sent.ContainsKey(r) || (read && r.UpdatedAt > after && filter(r.Data))).OrderBy(r => r.Id))
                {
                    JObject output = Output(rec, model);
                    int idApp;
                    output["idApp"] = sent.TryGetValue(rec, out idApp) ? idApp : (rec.CreatedAt > after ? 0 : -1);
                    reply.Add(new JObject { { Kinds[kind].Root, output } });
                }
                return reply;
            }
        }

        // The herd's summary: alerts are the real server's analytics, so only what the held records say is counted.
        internal JArray HerdDetail(Account owner, int herdId, int herdIdApp)
        {
            lock (gate)
            {
                Rec herd = records.FirstOrDefault(r => r.Kind == "herds" && r.OwnerId == owner.Id && r.Id == herdId);
                if (herd == null)
                {
                    return new JArray();
                }
                JObject detail = Template("HerdDetail");
                foreach (JProperty alert in detail.Properties().Where(p => p.Name.StartsWith("Alert_")))
                {
                    alert.Value = "0";
                }
                detail["Id"] = herdId;
                detail["HerdIdApp"] = herdIdApp;
                detail["Alert_to_discard"] = AnimalsOf(owner, herdId).Count(a => (bool?)a.Data["to_discard"] == true).ToString(CultureInfo.InvariantCulture);
                // Animals under medication today: a medication event (linked by animal_id, or rp_number) with date <= today <= end_date.
                detail["Alert_medication"] = AnimalsOf(owner, herdId).Count(a => records.Any(e => e.Kind == "animal_events" && e.OwnerId == owner.Id
                    && (string)e.Data["event_type"] == "medication" && (Int(e.Data["animal_id"]) == a.Id || (string)e.Data["rp_number"] == (string)a.Data["rp_number"])
                    && Day(e.Data["date"]) <= DateTime.Today && DateTime.Today <= Day(e.Data["end_date"]))).ToString(CultureInfo.InvariantCulture);
                return new JArray(new JObject { { "herd", detail } });
            }
        }

        // One detail record per animal of the herd, with the fields the held records give (last weight).
        internal JArray AnimalDetails(Account owner, int herdId)
        {
            lock (gate)
            {
                var reply = new JArray();
                foreach (Rec animal in AnimalsOf(owner, herdId).OrderBy(r => r.Id))
                {
                    JObject detail = Template("AnimalDetail");
                    detail["id"] = animal.Id;
                    detail["owner_id"] = owner.Id;
                    detail["rp_number"] = animal.Data["rp_number"];
                    Rec weighing = records.Where(r => r.Kind == "weighings" && r.OwnerId == owner.Id && Int(r.Data["animal_id"]) == animal.Id)
                        .OrderBy(r => (string)r.Data["dated_at"]).ThenBy(r => r.Id).LastOrDefault();
                    detail["detail_last_weight"] = weighing == null ? string.Empty : ((double?)weighing.Data["weight"] ?? 0).ToString(CultureInfo.InvariantCulture);
                    reply.Add(new JObject { { "animal", detail } });
                }
                return reply;
            }
        }

        // What the web front shows: (farm name, herds, animals).
        internal (string Farm, int Herds, int Animals) Summary(Account account)
        {
            lock (gate)
            {
                Rec farm = records.FirstOrDefault(r => r.Kind == "farms" && r.OwnerId == account.Id);
                return ((string)farm?.Data["name"], records.Count(r => r.Kind == "herds" && r.OwnerId == account.Id),
                    records.Count(r => r.Kind == "animals" && r.OwnerId == account.Id));
            }
        }

        IEnumerable<Rec> AnimalsOf(Account owner, int herdId)
        {
            return records.Where(r => r.Kind == "animals" && r.OwnerId == owner.Id && Int(r.Data["herd_id"]) == herdId);
        }

        // The records of a kind a request works on: the owner's; the grants he gives or receives; the notes of
        // the farms the user sees.
        IEnumerable<Rec> Scope(string kind, Account user, Account owner)
        {
            if (kind == "user_grants")
            {
                return GrantsOf(owner);
            }
            if (kind == "notes")
            {
                List<int> farms = VisibleFarms(user);
                return records.Where(r => r.Kind == "notes" && farms.Contains(Int(r.Data["farm"])));
            }
            return records.Where(r => r.Kind == kind && r.OwnerId == owner.Id);
        }

        bool Writable(Rec rec, Account user, Account owner)
        {
            return rec.Kind == "notes" ? rec.OwnerId == user.Id : rec.OwnerId == owner.Id;
        }

        IEnumerable<Rec> GrantsOf(Account account)
        {
            return records.Where(r => r.Kind == "user_grants" && (r.OwnerId == account.Id || Same((string)r.Data["recipient_email"], account.Email)));
        }

        // The user's farm and the farms of the owners who share something with him.
        List<int> VisibleFarms(Account user)
        {
            List<int> owners = records.Where(r => r.Kind == "user_grants" && Same((string)r.Data["recipient_email"], user.Email) && (bool?)r.Data["read_permission"] == true)
                .Select(r => r.OwnerId).Append(user.Id).ToList();
            return records.Where(r => r.Kind == "farms" && owners.Contains(r.OwnerId)).Select(r => r.Id).ToList();
        }

        Rec NewRecord(string kind, int ownerId)
        {
            var rec = new Rec { Id = nextRecordId++, Kind = kind, OwnerId = ownerId, CreatedAt = Now() };
            records.Add(rec);
            return rec;
        }

        // The server's own fields: id, owner, updated_at (and the note's author and creation time).
        void Stamp(Rec rec, Account user, Account owner)
        {
            rec.UpdatedAt = Now();
            rec.Data["id"] = rec.Id;
            rec.Data["updated_at"] = Iso(rec.UpdatedAt);
            if (rec.Kind == "notes")
            {
                rec.OwnerId = user.Id;
                rec.Data["owner"] = user.Id;
                rec.Data["owner_email"] = user.Email;
                rec.Data["created_at"] = Iso(rec.CreatedAt);
                return;
            }
            rec.Data["owner_id"] = rec.OwnerId;
            if (rec.Kind == "user_grants")
            {
                rec.Data["owner_email"] = owner.Email;
            }
        }

        // The record as the app's model reads it: every field of the model, non-null where its type is.
        JObject Output(Rec rec, string model)
        {
            JObject output = Merge(Template(model), rec.Data);
            if (rec.Kind == "user_grants")
            {
                Account recipient = accounts.FirstOrDefault(a => Same(a.Email, (string)rec.Data["recipient_email"]));
                output["recipient_id"] = recipient == null ? null : (JToken)recipient.Id;
            }
            return output;
        }

        JObject Template(string model)
        {
            return (JObject)models[model].DeepClone();
        }

        // Fields of `data` over the template; a null never replaces a template's non-null default.
        static JObject Merge(JObject template, JObject data)
        {
            foreach (JProperty field in data.Properties())
            {
                JToken current = template[field.Name];
                if (field.Value.Type == JTokenType.Null && current != null && current.Type != JTokenType.Null)
                {
                    continue;
                }
                template[field.Name] = field.Value.DeepClone();
            }
            return template;
        }

        #endregion

        internal static int Int(JToken token)
        {
            int value;
            return token != null && token.Type != JTokenType.Null && int.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static string Iso(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        // This second, UTC: no fraction, as recorddate has none.
        static DateTime Now()
        {
            DateTime now = DateTime.UtcNow;
            return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }

        // The day of a date as the app sent it (an event's date or end_date).
        static DateTime Day(JToken date)
        {
            return DateTime.ParseExact(((string)date).Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
