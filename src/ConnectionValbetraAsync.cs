/*
 * Wraps the server's HTTP API for the app: each async method builds a query-string URL under
 * Global.server, sends a GET or a JSON POST through one shared ServerClient, and turns a 200 OK
 * reply into RootObject types deserialized with Newtonsoft.Json. The import methods for
 * translations, countries, farm, species and user grants write success entries through
 * Synchronization.SaveApiLog. GetUserGrants chains FirstTime and SetParams, so it asks for every
 * record on the first run and only newer ones afterwards. The synchronization methods post local
 * records under one sync_object name per kind and return the server's records. Most return null on
 * a null or non-OK response, and an empty list or object when an exception is caught.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace SyreLin
{
    /// <summary>
    /// Each instance owns one ServerClient and caches the current user when it is constructed, so
    /// Global.server and Global.globalCurrentUser need to be set before an instance is created. A
    /// null cached user makes the token lines throw, and the catch blocks turn that into their
    /// failure results.
    /// </summary>
    public class ConnectionValbetraAsync
    {

        /// <summary>
        /// Value of the apilist query parameter, written by SetParams: "all" requests a full export
        /// and "afterdatetime" an incremental one.
        /// </summary>
        string apilist;
        /// <summary>
        /// Fourteen digits of year, month, day, hour, minute and second with no separators. Only
        /// the incremental path of SetParams writes it.
        /// </summary>
        string recorddate;
        /// <summary>
        /// Only the incremental path of SetParams sets this. After SetParams(true) on a new
        /// instance it stays null, and the URL then carries it as an empty value.
        /// </summary>
        string recordtype;
        /// <summary>
        /// Date of the last matching ApiLog. FirstTime writes it as a side effect and SetParams
        /// reads it. It keeps DateTime's default value until FirstTime finds a log.
        /// </summary>
        DateTime lastdate;
        /// <summary>
        /// Every request method of this instance shares this client. ServerClient ignores later
        /// BaseAddress assignments, so the assignment at the start of each method only takes effect
        /// on the first call.
        /// </summary>
        ServerClient client = new ServerClient();
        /// <summary>
        /// Copied once when the instance is created, so a later reassignment of
        /// Global.globalCurrentUser is not seen here. Most methods encrypt this user's token rather
        /// than the token of the user they are given.
        /// </summary>
        User globalUser = Global.globalCurrentUser;

        /// <summary>
        /// Returns true when no log matches the process type, name, result and user id. Otherwise
        /// it stores that log's DateAt in lastdate and returns false. SetParams relies on that side
        /// effect, so call this first.
        /// </summary>
        public bool FirstTime(string processType, string processName, bool result, int userId)
        {
            using (DataAccess data = new DataAccess())
            {

                ApiLog lastApilog = data.LastApiLog(processType, processName, result, userId, string.Empty);
                if (lastApilog == null)
                {
                    // With no log nothing has been imported yet, so the caller should ask for the
                    // full list. lastdate is left as it was.
                    return true;
                }
                lastdate = lastApilog.DateAt;
                return false;
           
        }
}

        /// <summary>
        /// Turns FirstTime's answer into query fields: true asks for apilist=all, false asks for
        /// new and updated records after lastdate. For example, a last log at 14:05:09 gives a
        /// recorddate of that day's year, month and day digits followed by 140509.
        /// </summary>
        public void SetParams(bool firstTime)
        {
            if (firstTime)
            {
                this.apilist = "all";
                // Returning here leaves recordtype and recorddate unchanged, so a reused instance
                // still carries the values of an earlier incremental call.
                return;
            }

            this.apilist = "afterdatetime";
            this.recordtype = "newandupdate";
            // HH is the 24-hour clock, so 14:05 becomes 1405 and stays distinct from 02:05, which
            // becomes 0205.
            this.recorddate = lastdate.ToString("yyyyMMddHHmmss");

        }

        /// <summary>
        /// Downloads the translation export for one language, passing it as both the API language
        /// and the requested language. Any failure gives an empty list rather than an exception.
        /// </summary>
        public async Task<List<Translation.RootObject>> GetTranslations(string currentLanguage)
        {

            try
            {
                client.BaseAddress = new Uri(Global.server);
                // The language code is concatenated without URL encoding. string.Format gets no
                // arguments here and returns the built text unchanged.
                string url = string.Format("/apiv2/translations?method=export&apilang=" + currentLanguage + "&language=" + currentLanguage); 

                HttpResponseMessage response = await client.GetAsync(url);
                string json;

                // Status codes are compared by their enum names, so only exactly 200 OK counts as
                // success. Other 2xx codes such as 201 Created take the failure path.
                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                                        
                    json = response.Content.ReadAsStringAsync().Result;
                    Synchronization sync = new Synchronization();
                    // The log is written before the body is parsed, so malformed JSON still leaves
                    // a success log, while the catch returns an empty list.
                    sync.SaveApiLog("import", "Translation", true, string.Empty, 0, 0, string.Empty);

                    return JsonConvert.DeserializeObject<List<Translation.RootObject>>(json);

                }

                // A non-OK reply returns an empty list and writes no log.
                return new List<Translation.RootObject>();

            }
            catch (Exception ex)
            {
                var message = ex.Message;
                {
                    // Network, URI and JSON errors all end here. The caller gets an empty list and
                    // cannot tell it from a reply with no translations.
                    return new List<Translation.RootObject>();
                }
            }

        }

        /// <summary>
        /// Fetches the country export without any token. Unlike the other importers, it reads the
        /// body before checking the status and writes the log only after deserialization succeeds.
        /// </summary>
        public async Task<List<Country.RootObject>> GetCountries()
        {
            try
            {
                client.BaseAddress = new Uri(Global.server);
                string url = string.Format("/apiv3/countries?method=export");

                HttpResponseMessage response = await client.GetAsync(url);
                // The body is read for every status but only parsed when the status is 200 OK.
                string json = response.Content.ReadAsStringAsync().Result;

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    List<Country.RootObject> data = JsonConvert.DeserializeObject<List<Country.RootObject>>(json);
                    Synchronization model = new Synchronization();
                    // Written after parsing, so a JSON error skips the log and goes to the catch.
                    model.SaveApiLog("import", "Country", true, string.Empty, 0, 0, string.Empty);

                    return data;

                }

                return new List<Country.RootObject>();

            }
            catch (Exception ex)
            {
                var message = ex.Message;
                {
                    return new List<Country.RootObject>();
                }

            }


        }

        /// <summary>
        /// Asks the server to pick an advert for a location and screen, optionally within a herd.
        /// Returns the first advert of the reply, or an empty Advert.RootObject on any failure.
        /// </summary>
        public async Task<Advert.RootObject> chose_ad(string location,string screen, int herd_id)

        {
            try
            {
                client.BaseAddress = new Uri(Global.server);
                // choseAd takes the encrypted token as et, while most other endpoints here name it
                // encryption_token.
                string et = Global.Encrypt(globalUser.token);
                string url;

                // A herd_id of 0 means no herd, so the h parameter is left out. Any other value,
                // negative ones included, is appended; for example, herd 7 adds &h=7.
                if (herd_id == 0)
                    url = string.Format("/apiv3/choseAd?et=" + et + "&l=" + location + "&s=" + screen);
                else
                    url = string.Format("/apiv3/choseAd?et=" + et + "&l=" + location + "&s=" + screen + "&h="+herd_id);


                HttpResponseMessage response = await client.GetAsync(url);
                string json = response.Content.ReadAsStringAsync().Result;


                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    List<Advert.RootObject> userRecord = JsonConvert.DeserializeObject<List<Advert.RootObject>>(json);
                    // First throws on an empty list, and a JSON null body gives a null list that
                    // First also rejects. Both cases land in the catch and return an empty advert.
                    return userRecord.First();

                }

                return new Advert.RootObject();

            }
            catch (Exception ex)
            {
                var message = ex.Message;
                {
                    return new Advert.RootObject();
                }

            }


        }

        /// <summary>
        /// Fetches the farm of the given user with that user's own encrypted token, not the cached
        /// one. Returns an empty Farm.RootObject on a non-OK status or any exception.
        /// </summary>
        public async Task<Farm.RootObject> GetFarm(User currentUser)
        {
            try
            {
                client.BaseAddress = new Uri(Global.server);
                string et = Global.Encrypt(currentUser.token);

                string url = string.Format("/apiv3/farms?encryption_token=" + et);


                HttpResponseMessage response = await client.GetAsync(url);


                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    string json = response.Content.ReadAsStringAsync().Result;
                    Farm.RootObject userRecord = JsonConvert.DeserializeObject<Farm.RootObject>(json);

                    // Only permission level 500 or higher writes an import log. At 499 the farm is
                    // still returned but nothing is logged; at 500 a log tagged with the user id
                    // is written.
                    if (currentUser.permission_level >= 500)
                    {
                        Synchronization model = new Synchronization();
                        model.SaveApiLog("import", "Farm", true, string.Empty, 0, currentUser.id, string.Empty);
                    }
                    return userRecord;

                }

                return new Farm.RootObject();

            }
            catch (Exception)
            {
                {
                    return new Farm.RootObject();
                }

            }

        }

        /// <summary>
        /// Downloads the full species list with apilist=all on every call, with no incremental
        /// mode. The user's own token is used, and the log is written before the body is parsed.
        /// </summary>
        public async Task<List<Species.RootObject>> GetSpecies(User currentUser)
        {
            try
            {
                client.BaseAddress = new Uri(Global.server);
                string et = Global.Encrypt(currentUser.token);

                string url = string.Format("/apiv3/species?encryption_token=" + et + "&apilist=all");

                HttpResponseMessage response = await client.GetAsync(url);

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    string json = response.Content.ReadAsStringAsync().Result;
                    Synchronization model = new Synchronization();
                    model.SaveApiLog("import", "Species", true, string.Empty, 0, currentUser.id, string.Empty);

                    List<Species.RootObject> speciesRecords = JsonConvert.DeserializeObject<List<Species.RootObject>>(json);
                    return speciesRecords;

                }

                return new List<Species.RootObject>();

            }
            catch (Exception ex)
            {
                var message = ex.Message;
                {
                    return new List<Species.RootObject>();
                }

            }
        }

        /// <summary>
        /// Downloads user grants: all of them on the first run, or only those new or updated after
        /// the last logged UserGrant import, as FirstTime and SetParams decide.
        /// </summary>
        public async Task<List<UserGrant.RootObject>> GetUserGrants(User currentUser)
        {
            try
            {
                client.BaseAddress = new Uri(Global.server);
                string et = Global.Encrypt(currentUser.token);

                // FirstTime has to run first because it fills lastdate. Together the two calls set
                // the three fields read by the URL on the next line.
                SetParams(FirstTime("import", "UserGrant", true, currentUser.id));
                // On a first run recordtype and recorddate may still be null. Concatenating null
                // strings yields empty values, so the query ends in
                // "&apilist=all&recordtype=&recorddate=".
                string url = string.Format("/apiv3/usergrants?process=export&encryption_token=" + et + "&apilist=" + apilist + "&recordtype=" + recordtype + "&recorddate=" + recorddate);

                HttpResponseMessage response = await client.GetAsync(url);

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    string json = response.Content.ReadAsStringAsync().Result;
                    Synchronization sync = new Synchronization();
                    // The next FirstTime call for this user finds this log, returns false, and
                    // builds an incremental request from its DateAt.
                    sync.SaveApiLog("import", "UserGrant", true, string.Empty, 0, currentUser.id, string.Empty);

                    List<UserGrant.RootObject> userGrants = JsonConvert.DeserializeObject<List<UserGrant.RootObject>>(json);
                    return userGrants;

                }

                return new List<UserGrant.RootObject>();


            }
            catch (Exception ex)
            {
                var message = ex.Message;
                {
                    return new List<UserGrant.RootObject>();
                }

            }


        }

        /// <summary>
        /// Ends the server session of the user cached at construction, whose token is sent. Returns
        /// true only for 200 OK, and false for any other status or exception.
        /// </summary>
        public async Task<Boolean> LogOut(User currentUser)
        {
            try
            {
                client.BaseAddress = new Uri(Global.server);
                string et = Global.Encrypt(globalUser.token);
                string url = string.Format("/apiv3/logout_app?encryption_token=" + et);

                HttpResponseMessage response = await client.GetAsync(url);

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the cached user's token. It returns false only when the server answers 401
        /// Unauthorized, so a caller sees false only for an explicit rejection.
        /// </summary>
        public async Task<Boolean> ValidateToken(User currentUser)
        {
            try
            {
                string message = string.Empty;
                client.BaseAddress = new Uri(Global.server);
                string et = Global.Encrypt(globalUser.token);
                string url = string.Format("/apiv3/validate_token?encryption_token=" + et);

                HttpResponseMessage response = await client.GetAsync(url);
                message = response.Content.ReadAsStringAsync().Result;



                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    return true;
                }
                else if (System.Net.HttpStatusCode.Unauthorized.ToString() == response.StatusCode.ToString())
                {
                    return false;
                }
                else
                {
                    // Every status other than 200 and 401, such as 500, still reports the token as
                    // valid.
                    return true;
                }
               
            }
            catch
            {
                // Exceptions, including a null cached user or a failed connection, also report the
                // token as valid.
                return true;
            }
        }

        /// <summary>
        /// Posts the local herds as a JSON array to the herds sync endpoint and returns the
        /// server's list, with lastSync passed through unchanged as recorddate. A null or non-OK
        /// response gives null, while an exception gives an empty list, so callers can tell the two
        /// apart.
        /// </summary>
        public async Task<List<Herd.RootObject>> synchronizationHerds(User currentUser, List<Herd> herdsRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                // Only an exact empty string skips the grant parameters; for example, email X
                // gives "&user_grant=X&grant_object=Herd". A null email is not equal to
                // string.Empty and produces "&user_grant=&grant_object=Herd".
                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Herd";
                }
                string json;

                // A null list serializes to the JSON literal null, which is still posted.
                string jsonHerdsRecords = JsonConvert.SerializeObject(herdsRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                // The body is sent as UTF-8 with the content type application/json.
                HttpContent homeContent = new StringContent(jsonHerdsRecords, Encoding.UTF8, "application/json");

                // userGrantEmail brings its own leading ampersand, so it can sit between
                // parameters. An empty value adds nothing.
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=herds" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<Herd.RootObject> herdRecord = JsonConvert.DeserializeObject<List<Herd.RootObject>>(json);
                    return herdRecord;
                }

                // Any status other than 200 OK returns null here, not an empty list.
                return null;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                {
                    return new List<Herd.RootObject>();
                }
            }
        }

        /// <summary>
        /// Follows the same post-and-return steps as synchronizationHerds, for animals, and can be
        /// scoped to one herd by its server id.
        /// </summary>
        public async Task<List<Animal.RootObject>> synchronizationAnimals(User currentUser, List<Animal> animalRecords, string user_grant_email, int apilog_user_id, string lastSync, Herd currentHerd)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Animal";
                }

                string grantObject = string.Empty;
                string idApp = string.Empty;

                // A null herd sends no herd parameter; otherwise the herd's id is appended, so id
                // 12 adds &herd=12.
                if (currentHerd != null)
                {
                    grantObject = "&herd=" + currentHerd.id.ToString();
                    idApp = currentHerd.id.ToString();
                    idApp = currentHerd.idApp.ToString();
                }
                string json;

                string jsonAnimalRecords = JsonConvert.SerializeObject(animalRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonAnimalRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=animals" + userGrantEmail + "&recorddate=" + lastSync + grantObject);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<Animal.RootObject> animalRecord = JsonConvert.DeserializeObject<List<Animal.RootObject>>(json);
                    return animalRecord;
                }

                return null;
            }
            catch (Exception)
            {
                return new List<Animal.RootObject>();
            }
        }

        /// <summary>
        /// Syncs one animal by wrapping it in a one-item list, so the body has the same array shape
        /// as the bulk call. Returns the first record of the reply.
        /// </summary>
        public async Task<Animal.RootObject> synchronizationAnimal(User currentUser, Animal currentAnimal, string user_grant_email, int apilog_user_id, string lastSync, string rp_number)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Animal";
                }
                string json;
                List<Animal> animalRecords = new List<Animal>();
                // A null animal posts an empty JSON array rather than null, and rp_number is still
                // sent in the URL.
                if (currentAnimal != null)
                {
                    animalRecords.Add(currentAnimal);
                }
                string jsonAnimalRecords = JsonConvert.SerializeObject(animalRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonAnimalRecords, Encoding.UTF8, "application/json");
                // rp_number is appended as the animal parameter without encoding.
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=animals" + userGrantEmail + "&recorddate=" + lastSync + "&animal=" + rp_number);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<Animal.RootObject> animalRecord = JsonConvert.DeserializeObject<List<Animal.RootObject>>(json);
                    // An empty reply makes First throw, and the catch turns that into an empty
                    // Animal.RootObject instead of null.
                    return animalRecord.First();
                }

                return null;
            }
            catch (Exception)
            {
                return new Animal.RootObject();
            }
        }

        /// <summary>
        /// Posts one animal to the animal_detail endpoint and returns the first detail record.
        /// recorddate here is the current UTC time, not a value from the caller.
        /// </summary>
        public async Task<AnimalDetail.RootObject> synchronizationAnimalDetail(User currentUser, Animal currentAnimal, string user_grant_email, int apilog_user_id, string rp_number)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Animal";
                }
                string json;
                List<Animal> animalRecords = new List<Animal>();
                if (currentAnimal != null)
                {
                    animalRecords.Add(currentAnimal);
                }
                string jsonAnimalRecords = JsonConvert.SerializeObject(animalRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonAnimalRecords, Encoding.UTF8, "application/json");
                // DateTime.UtcNow.ToString() uses the current culture's default format, not the
                // fourteen-digit form SetParams builds. currentAnimal.idApp is read here, so a
                // null animal throws and the catch returns an empty detail object.
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=animal_detail" + userGrantEmail + "&recorddate=" + DateTime.UtcNow.ToString() + "&animal=" + rp_number + "&animalIdApp=" + currentAnimal.idApp);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<AnimalDetail.RootObject> animalDetailRecord = JsonConvert.DeserializeObject<List<AnimalDetail.RootObject>>(json);
                    return animalDetailRecord.First();
                }

                return null;
            }
            catch (Exception)
            {
                return new AnimalDetail.RootObject();
            }
        }

        /// <summary>
        /// Downloads every animal detail of one herd with a GET and no request body. It sends a
        /// fixed recorddate literal in the fourteen-digit form SetParams builds.
        /// </summary>
        public async Task<List<AnimalDetail.RootObject>> synchronizationAnimalDetailsByHerd(User currentUser, string user_grant_email, int apilog_user_id, int herd_idValbetra)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Animal";
                }

                client.BaseAddress = new Uri(Global.server);
                string et = Global.Encrypt(globalUser.token);
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=animal_details_by_herd" + userGrantEmail + "&herd_id=" + herd_idValbetra + "&recorddate=20000101000000");

                HttpResponseMessage response = await client.GetAsync(url);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    string json = response.Content.ReadAsStringAsync().Result;
                    List<AnimalDetail.RootObject> animalDetailRecord = JsonConvert.DeserializeObject<List<AnimalDetail.RootObject>>(json);
                    return animalDetailRecord;
                }

                return null;
            }
            catch
            {
                // This catch returns an empty list, while a non-OK status returns null.
                return new List<AnimalDetail.RootObject>();
            }
        }

        /// <summary>
        /// Fetches the detail of one herd by both its server id and its idApp and returns the first
        /// record. The herd's fields are read while the URL is built, so a null herd ends in the
        /// catch with an empty object.
        /// </summary>
        public async Task<HerdDetail.RootObject> synchronizationHerdDetail(User currentUser, Herd currentHerd, string user_grant_email, int apilog_user_id)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Animal";
                }

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=herd_detail" + userGrantEmail + "&recorddate=" + DateTime.UtcNow.ToString() + "&herd_id=" + currentHerd.id + "&herdIdApp=" + currentHerd.idApp);

                HttpResponseMessage response = await client.GetAsync(url);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    string json = response.Content.ReadAsStringAsync().Result;
                    List<HerdDetail.RootObject> herdDetailRecord = JsonConvert.DeserializeObject<List<HerdDetail.RootObject>>(json);
                    // An empty reply makes First throw, and the catch returns an empty
                    // HerdDetail.RootObject.
                    return herdDetailRecord.First();
                }

                return null;
            }
            catch (Exception)
            {
                return new HerdDetail.RootObject();
            }
        }

        /// <summary>
        /// Fetches herd details for the owner id taken from currentUser, while the token comes from
        /// the cached user. Returns the whole list rather than its first item.
        /// </summary>
        public async Task<List<HerdDetail.RootObject>> synchronizationHerdDetails(User currentUser, Herd currentHerd, string user_grant_email, int apilog_user_id)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Animal";
                }

                client.BaseAddress = new Uri(Global.server);
                string et = Global.Encrypt(globalUser.token);
                // recorddate is the current UTC time in the current culture's default format.
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=herd_details" + userGrantEmail + "&recorddate=" + DateTime.UtcNow.ToString() + "&owner_id=" + currentUser.id);

                HttpResponseMessage response = await client.GetAsync(url);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    string json = response.Content.ReadAsStringAsync().Result;
                    List<HerdDetail.RootObject> herdDetailRecord = JsonConvert.DeserializeObject<List<HerdDetail.RootObject>>(json);
                    return herdDetailRecord;
                }

                return null;
            }
            catch (Exception)
            {
                return new List<HerdDetail.RootObject>();
            }
        }


        /// <summary>
        /// Bulk sync of heat records, with the same result rules as synchronizationHerds: null on a
        /// null or non-OK response, an empty list on an exception.
        /// </summary>
        public async Task<List<Heat.RootObject>> synchronizationHeats(User currentUser, List<Heat> heatRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Heat";
                }
                string json;

                string jsonHeatRecords = JsonConvert.SerializeObject(heatRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonHeatRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=heats" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<Heat.RootObject> heatRecord = JsonConvert.DeserializeObject<List<Heat.RootObject>>(json);

                    return heatRecord;
                }

                return null;
            }
            catch
            {
                return new List<Heat.RootObject>();
            }
        }

        /// <summary>
        /// Bulk sync of animal controls under sync_object animal_controls, with the same null and
        /// empty-list results as the other bulk methods.
        /// </summary>
        public async Task<List<AnimalControl.RootObject>> synchronizationAnimalControls(User currentUser, List<AnimalControl> animalControlRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=AnimalControl";
                }
                string json;

                string jsonAnimalControlRecords = JsonConvert.SerializeObject(animalControlRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonAnimalControlRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=animal_controls" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<AnimalControl.RootObject> animalControlRecord = JsonConvert.DeserializeObject<List<AnimalControl.RootObject>>(json);
                    return animalControlRecord;
                }

                return null;
            }
            catch
            {
                return new List<AnimalControl.RootObject>();
            }
        }

        /// <summary>
        /// Bulk sync of control details, optionally scoped to one animal control.
        /// </summary>
        public async Task<List<ControlDetail.RootObject>> synchronizationControlDetails(User currentUser, List<ControlDetail> controlDetailsRecords, string user_grant_email, int apilog_user_id, string lastSync, AnimalControl currentAnimalControl)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=AnimalControl";
                }

                string animalControl = string.Empty;

                // A null control leaves out the animal_control parameter; id 5 adds
                // &animal_control=5.
                if (currentAnimalControl != null)
                {
                    animalControl = "&animal_control=" + currentAnimalControl.id.ToString();
                }
                string json;

                string jsonControlDetailsRecords = JsonConvert.SerializeObject(controlDetailsRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonControlDetailsRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=control_details" + userGrantEmail + "&recorddate=" + lastSync + animalControl);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<ControlDetail.RootObject> controlDetailRecord = JsonConvert.DeserializeObject<List<ControlDetail.RootObject>>(json);
                    return controlDetailRecord;
                }

                return null;
            }
            catch
            {
                return new List<ControlDetail.RootObject>();
            }
        }

        /// <summary>
        /// Bulk sync of precipitation records under sync_object precipitations.
        /// </summary>
        public async Task<List<Precipitation.RootObject>> synchronizationPrecipitations(User currentUser, List<Precipitation> precipitationsRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Precipitation";
                }
                string json;

                string jsonprecipitationsRecords = JsonConvert.SerializeObject(precipitationsRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonprecipitationsRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=precipitations" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<Precipitation.RootObject> precipitationRecord = JsonConvert.DeserializeObject<List<Precipitation.RootObject>>(json);
                    return precipitationRecord;
                }

                return null;
            }
            catch (Exception)
            {
                return new List<Precipitation.RootObject>();
            }
        }

        /// <summary>
        /// Bulk sync of weighing records under sync_object weighings.
        /// </summary>
        public async Task<List<Weighing.RootObject>> synchronizationWeighing(User currentUser, List<Weighing> weighingRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Weighing";
                }
                string json;

                string jsonweighingRecords = JsonConvert.SerializeObject(weighingRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonweighingRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=weighings" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<Weighing.RootObject> weighingRecord = JsonConvert.DeserializeObject<List<Weighing.RootObject>>(json);
                    return weighingRecord;
                }

                return null;
            }
            catch (Exception)
            {
                return new List<Weighing.RootObject>();
            }
        }

        /// <summary>
        /// Bulk sync of genetic resource records under sync_object genetic_resources.
        /// </summary>
        public async Task<List<GeneticResource.RootObject>> synchronizationGeneticResources(User currentUser, List<GeneticResource> geneticResourcesRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=GeneticResource";
                }
                string json;

                string jsongeneticResourcesRecords = JsonConvert.SerializeObject(geneticResourcesRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsongeneticResourcesRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=genetic_resources" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<GeneticResource.RootObject> geneticResourcesRecord = JsonConvert.DeserializeObject<List<GeneticResource.RootObject>>(json);
                    return geneticResourcesRecord;
                }

                return null;
            }
            catch
            {
                return new List<GeneticResource.RootObject>();
            }
        }

        /// <summary>
        /// Bulk sync of animal events under sync_object animal_events.
        /// </summary>
        public async Task<List<AnimalEvent.RootObject>> synchronizationAnimalEvents(User currentUser, List<AnimalEvent> animalEventsRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=AnimalEvent";
                }
                string json;

                string jsonAnimalEventsRecords = JsonConvert.SerializeObject(animalEventsRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonAnimalEventsRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=animal_events" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<AnimalEvent.RootObject> animalEventsRecord = JsonConvert.DeserializeObject<List<AnimalEvent.RootObject>>(json);
                    return animalEventsRecord;
                }

                return null;
            }
            catch
            {
                return new List<AnimalEvent.RootObject>();
            }
        }

        /// <summary>
        /// Bulk sync of breeding records under sync_object breedings.
        /// </summary>
        public async Task<List<Breeding.RootObject>> synchronizationBreedings(User currentUser, List<Breeding> breedingsRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Breeding";
                }
                string json;

                string jsonBreedingsRecords = JsonConvert.SerializeObject(breedingsRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonBreedingsRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=breedings" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<Breeding.RootObject> breedingRecord = JsonConvert.DeserializeObject<List<Breeding.RootObject>>(json);
                    return breedingRecord;
                }

                return null;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                {
                    return new List<Breeding.RootObject>();
                }
            }
        }

        /// <summary>
        /// Posts breeding log records under sync_object breeding_logs, while a grant email is still
        /// sent with grant_object=Breeding.
        /// </summary>
        public async Task<List<BreedingLog.RootObject>> synchronizationBreedingLogs(User currentUser, List<BreedingLog> breedingsRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Breeding";
                }
                string json;

                string jsonBreedingsRecords = JsonConvert.SerializeObject(breedingsRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonBreedingsRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=breeding_logs" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<BreedingLog.RootObject> breedingRecord = JsonConvert.DeserializeObject<List<BreedingLog.RootObject>>(json);
                    return breedingRecord;
                }

                return null;
            }
            catch
            {
                return new List<BreedingLog.RootObject>();
            }
        }

        /// <summary>
        /// Bulk sync of user grant records under sync_object user_grants. The reply is parsed as
        /// UserGrant.RootObject items.
        /// </summary>
        public async Task<List<UserGrant.RootObject>> synchronizationUserGrants(User currentUser, List<UserGrant> userGrantRecords, string user_grant_email, int apilog_user_id, string lastSync)
        {
            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=UserGrant";
                }
                string json;

                string jsonUserGrantRecords = JsonConvert.SerializeObject(userGrantRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonUserGrantRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=user_grants" + userGrantEmail + "&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<UserGrant.RootObject> breedingRecord = JsonConvert.DeserializeObject<List<UserGrant.RootObject>>(json);
                    return breedingRecord;
                }

                return null;
            }
            catch
            {
                return new List<UserGrant.RootObject>();
            }
        }

        /// <summary>
        /// Logs in with a payload the caller has already encrypted and returns the parsed user. On
        /// a non-OK status or an exception it returns an empty User.RootObject, so callers need to
        /// check the result's fields rather than test it for null.
        /// </summary>
        public async Task<User.RootObject> loginValbetra(string encryption_data)
        {
            try
            {
                client.BaseAddress = new Uri(Global.server);
                // The payload is inserted as the only format argument, with no URL encoding.
                string url = string.Format("/apiv3/login_xamarin?encrypt_data={0}", encryption_data);

                HttpResponseMessage response = await client.GetAsync(url);

                string json;

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;

                    var userRecord = JsonConvert.DeserializeObject<User.RootObject>(json);

                    return userRecord;
                }

                return new User.RootObject();
            }
            catch
            {
                return new User.RootObject();

            }
        }


        /// <summary>
        /// Syncs one control detail as a one-item array and returns the first record of the reply.
        /// currentControlDetail.id is read in the URL, so a null detail throws and the catch
        /// returns an empty ControlDetail.RootObject.
        /// </summary>
        public async Task<ControlDetail.RootObject> synchronizationControlDetail(User currentUser, ControlDetail currentControlDetail, string user_grant_email, int apilog_user_id, string lastSync)

        {
            try
            {

                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Animal";
                }
                string json;
                List<ControlDetail> controlDetailRecords = new List<ControlDetail>();
                if (currentControlDetail != null)
                {
                    controlDetailRecords.Add(currentControlDetail);
                }
                string jsoncontrolDetailRecords = JsonConvert.SerializeObject(controlDetailRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsoncontrolDetailRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=control_details" + userGrantEmail + "&recorddate=" + lastSync + "&control_detail=" + currentControlDetail.id);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<ControlDetail.RootObject> controlDetailRecord = JsonConvert.DeserializeObject<List<ControlDetail.RootObject>>(json);
                    return controlDetailRecord.First();
                }

                return null;
            }
            catch (Exception)
            {
                return new ControlDetail.RootObject();
            }
        }

        /// <summary>
        /// Bulk sync of farms. When no user was cached at construction, it uses currentUser for the
        /// token.
        /// </summary>
        public async Task<List<Farm.RootObject>> synchronizationFarms(User currentUser, List<Farm> farmsRecords, string user_grant_email, int apilog_user_id, string lastSync, ApiLog apiLog)
        {

            try
            {
                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=Farm";
                }

                // The fallback is stored in the field, so later calls on this instance also use
                // currentUser's token.
                if (globalUser == null)
                {
                    globalUser = currentUser;
                }

            string json;

            string jsonFarmsRecords = JsonConvert.SerializeObject(farmsRecords);

            client.BaseAddress = new Uri(Global.server);

            string et = Global.Encrypt(globalUser.token);

            HttpContent homeContent = new StringContent(jsonFarmsRecords, Encoding.UTF8, "application/json");
            string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=farms" + userGrantEmail + "&recorddate=" + lastSync);

            HttpResponseMessage response = await client.PostAsync(url, homeContent);
            if (response == null)
            {
                return null;
            }

            if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
            {
                json = response.Content.ReadAsStringAsync().Result;
                List<Farm.RootObject> farmRecord = JsonConvert.DeserializeObject<List<Farm.RootObject>>(json);
                return farmRecord;
            }

                return null;
        }
            catch(Exception)
            {
                return new List<Farm.RootObject>();
            }
        }

        /// <summary>
        /// Fetches the basic grant list for one granted user id with a GET. Unlike the bulk
        /// methods, it also returns null when an exception is caught.
        /// </summary>
        public async Task<List<UserGrant.RootObject>> synchronizationUserGrantsBasic(User currentUser, int user_grant_id)
        {
            try
            {

                client.BaseAddress = new Uri(Global.server);
                string et = Global.Encrypt(globalUser.token);
                // recorddate is a fixed early date formatted by the current culture, not the
                // fourteen-digit form.
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=user_grants_basic&user_id_grant=" + user_grant_id + "&recorddate=" + new DateTime(2000, 1, 1).ToString());

                HttpResponseMessage response = await client.GetAsync(url);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    string json = response.Content.ReadAsStringAsync().Result;
                    List<UserGrant.RootObject> controlDetailRecord = JsonConvert.DeserializeObject<List<UserGrant.RootObject>>(json);
                    return controlDetailRecord;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Bulk sync of notes. This call sends no grant parameters at all.
        /// </summary>
        public async Task<List<Note.RootObject>> synchronizationNotes(User currentUser, List<Note> notesRecords, string lastSync)
        {
            try
            {

                string json;

                string jsonNoteRecords = JsonConvert.SerializeObject(notesRecords);

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                HttpContent homeContent = new StringContent(jsonNoteRecords, Encoding.UTF8, "application/json");
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=notes&recorddate=" + lastSync);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    json = response.Content.ReadAsStringAsync().Result;
                    List<Note.RootObject> noteRecord = JsonConvert.DeserializeObject<List<Note.RootObject>>(json);

                    return noteRecord;
                }

                return null;
            }
            catch (Exception)
            {
                return new List<Note.RootObject>();
            }
        }

        /// <summary>
        /// Posts one breeding record with an action code to the breeding status endpoint. Success
        /// returns a new, empty Breeding rather than parsed data, and every failure returns null,
        /// so callers can only test for null.
        /// </summary>
        public async Task<Breeding> updateBreedingStatus(User currentUser, string user_grant_email, Breeding currentBreeding, string action)
        {
            try
            {

                string userGrantEmail = string.Empty;

                if (user_grant_email != string.Empty)
                {
                    userGrantEmail = "&user_grant=" + user_grant_email + "&grant_object=UpdateBreeding";
                }

                client.BaseAddress = new Uri(Global.server);

                string et = Global.Encrypt(globalUser.token);

                string jsonBreedingstatusRecords = JsonConvert.SerializeObject(currentBreeding);
                HttpContent homeContent = new StringContent(jsonBreedingstatusRecords, Encoding.UTF8, "application/json");
                // The literal "&" is followed by userGrantEmail, which starts with its own "&"
                // when set. An empty email leaves the URL ending in a single "&".
                string url = string.Format("/apiv3/synchronization?encryption_token=" + et + "&sync_object=UpdateBreedingStaus&ac=" + action + "&recorddate=" + new DateTime(2000, 1, 1).ToString() + "&"+ userGrantEmail);

                HttpResponseMessage response = await client.PostAsync(url, homeContent);
                if (response == null)
                {
                    return null;
                }

                if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                {
                    // The reply body is not read; a fresh Breeding only signals success.
                    Breeding breeding = new Breeding();
                    return breeding;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Refreshes the user's permission level from the server, but only when no PermissionCode
        /// log exists or Global.synchronizationTime returns true for the last log's date. Returns
        /// true when no refresh is needed or the refresh succeeds, and false on a null or non-OK
        /// response or an exception.
        /// </summary>
        public async Task<bool> updateUserPermissionCode(User cururentUser)
        {

            try
            {
                // The same DataAccess instance serves the log lookup and the later UpdateUser
                // call, and it is disposed only after the request has finished.
                using (DataAccess data = new DataAccess())
                {

                    bool needSync = false;
                    ApiLog lastApilog = data.LastApiLog("import", "PermissionCode", true, cururentUser.id, string.Empty);

                    if (lastApilog == null)
                    {
                        needSync = true;
                    }

                    else
                    {
                        if (Global.synchronizationTime(lastApilog.DateAt))
                        {
                            needSync = true;
                        }
                    }

                    if (needSync)
                    {

                        string et = Global.Encrypt(globalUser.token);
                        // getPermissionCode takes the token as et, like choseAd.
                        string url = string.Format("/apiv3/getPermissionCode?et=" + et);

                        client.BaseAddress = new Uri(Global.server);
                        HttpResponseMessage resp = await client.GetAsync(url);
                        HttpResponseMessage response;
                        response = resp;
                        if (response == null)
                        {
                            return false;
                        }

                        if (System.Net.HttpStatusCode.OK.ToString() == response.StatusCode.ToString())
                        {
                            string json = response.Content.ReadAsStringAsync().Result;
                            User.RootObject userRecord = JsonConvert.DeserializeObject<User.RootObject>(json);
                            // The reply's permission level replaces the local one and is saved. A
                            // reply with no user object throws here, and the catch returns false
                            // with nothing saved.
                            int state = userRecord.user.permission_level;
                            cururentUser.permission_level = state;
                            data.UpdateUser(cururentUser);
                            // The first successful refresh creates the log. Later ones move the
                            // existing log's DateAt to the current UTC time, so the next
                            // synchronizationTime check measures from this refresh.
                            if (lastApilog == null)
                            {
                                Synchronization synchronization = new Synchronization();
                                synchronization.SaveApiLog("import", "PermissionCode", true, string.Empty, 0, cururentUser.id, string.Empty);
                            }
                            else
                            {

                                Synchronization synchronization = new Synchronization();
                                lastApilog.DateAt = DateTime.UtcNow;
                                synchronization.UpdateApilog(lastApilog);

                            }
                            return true;
                        }

                        return false;
                    }

                    // A skipped refresh counts as success.
                    return true;
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                return false;
            }
        }

    }

    // One client per connection: it keeps the first server address, as a client may not change it after a request.
    class ServerClient : HttpClient
    {
        /// <summary>
        /// Because it is declared with new, this property hides HttpClient.BaseAddress only for
        /// references typed as ServerClient. The client field has that type, so every assignment in
        /// ConnectionValbetraAsync goes through this setter.
        /// </summary>
        public new Uri BaseAddress
        {
            get { return base.BaseAddress; }
            // Once a non-null address is set, later values are dropped without notice, so a
            // changed Global.server only takes effect on a new instance.
            set { if (base.BaseAddress == null) base.BaseAddress = value; }
        }
    }
}
