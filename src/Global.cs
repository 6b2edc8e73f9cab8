/*
 * Holds process-wide state and helpers shared by the other classes: the server address, the
 * signed-in user, the device language and small text routines. Animal's label properties read the
 * language of the user set through setCurrentUser, so it must be assigned before they are used.
 * synchronizationTime tells whether more than a minute has passed since a given time. lastSync and
 * statusSync produce padded text about synchronization, and deviceLanguage turns a two-letter code
 * into a locale tag.
 */
using System;
using System.Text;
using Xamarin.Forms;
namespace SyreLin
{
    static class Global
    {
        public static string server = "https://app.herdbook.example"; //Server Production


        /// <summary>
        /// Null until setCurrentUser is called.
        /// </summary>
        public static User globalCurrentUser;

       public static string deviceLang;

        /// <summary>
        /// Compares against DateTime.UtcNow, so last_sync must be in UTC. True only when strictly
        /// more than one minute has passed: 90 seconds gives 1.5 and true, while exactly 60 seconds
        /// gives false.
        /// </summary>
        public static bool synchronizationTime(DateTime last_sync)
        {
            int timeToSync = 1; //1 minute between sync process
            bool result = false;
            TimeSpan ts = DateTime.UtcNow.Subtract(last_sync);
            if (ts.TotalMinutes > timeToSync)
            {
                result = true;
            }

            return result;
        }
        public static void setCurrentUser(User user)
        {
            globalCurrentUser = user;
        }
        /// <summary>
        /// Extension method that only Base64-encodes the UTF-8 bytes, with no key involved; Decrypt
        /// reverses it exactly. Example: "abc" becomes "YWJj".
        /// </summary>
        public static string Encrypt(this string _stringEncrypt)
        {
            string sEncrypted = string.Empty;
            sEncrypted = Convert.ToBase64String(Encoding.UTF8.GetBytes(_stringEncrypt));
            return sEncrypted;
        }
        public static string Decrypt(string _stringDecrypt)
        {
            string sDecrypted = string.Empty;
            // Convert.FromBase64String throws FormatException for text that is not valid Base64,
            // and ArgumentNullException for null.
            byte[] bytesToDecrypt = Convert.FromBase64String(_stringDecrypt);
            sDecrypted = Encoding.UTF8.GetString(bytesToDecrypt, 0, bytesToDecrypt.Length);
            return sDecrypted;
        }

        /// <summary>
        /// The match is case-sensitive, and unlisted codes such as "EN" or "ja" give an empty
        /// string. Example: "es" gives "es_AR", and "pt" gives "pt_BR".
        /// </summary>
        public static string deviceLanguage(string language)
        {
            var result = string.Empty;
            switch(language)
            {
                case "en":
                    result = "en_US";
                    break;
                case "es":
                    result = "es_AR";
                    break;
                case "pt":
                    result = "pt_BR";
                    break;
                case "ar":
                    result = "ar_AA";
                    break;
                case "fr":
                    result = "fr_FR";
                    break;
                case "ru":
                    result = "ru_RU";
                    break;
                case "zh":
                    result = "zh_CN";
                    break;
                case "it":
                    result = "it_IT";
                    break;
                case "hi":
                    result = "hi_HI";
                    break;
                case "de":
                    result = "de_DE";
                    break;
                case "tr":
                    result = "tr_TR";
                    break;
                case "bg":
                    result = "bg_BG";
                    break;
                case "ro":
                    result = "ro_RO";
                    break;
                case "uk":
                    result = "uk_UK";
                    break;
                case "id":
                    result = "id_ID";
                    break;
                case "el":
                    result = "el_EL";
                    break;
                case "fa":
                    result = "fa_FA";
                    break;
                case "af":
                    result = "af_AF";
                    break;
                case "nl":
                    result = "nl_NL";
                    break;
                case "he":
                    result = "he_HE";
                    break;
                case "ms":
                    result = "ms_MY";
                    break;
                case "ur":
                    result = "ur_UR";
                    break;
                case "nb":
                    result = "nb_NB";
                    break;
                case "sw":
                    result = "sw_SW";
                    break;
                case "ml":
                    result = "ml_IN";
                    break;
                case "ta":
                    result = "ta_IN";
                    break;
                case "te":
                    result = "te_IN";
                    break;
                case "kn":
                    result = "kn_IN";
                    break;
                case "mr":
                    result = "mr_IN";
                    break;
                case "ps":
                    result = "ps_PS";
                    break;
                case "hu":
                    result = "hu_HU";
                    break;
                case "gu":
                    result = "gu_IN";
                    break;
                case "pa":
                    result = "pa_IN";
                    break;
                case "bn":
                    result = "bn_BN";
                    break;
                case "ne":
                    result = "ne_NE";
                    break;
                case "as":
                    result = "as_IN";
                    break;
                case "or":
                    result = "or_IN";
                    break;
                case "mn":
                    result = "mn_MN";
                    break;


            }
            return result;
            
        }
        /// <summary>
        /// Builds an "age of last sync" caption from the newest successful "sync"/"General" log of
        /// this user, choosing a bucket from the elapsed hours and taking the unit word from the
        /// translation table in the user's language, with an English fallback.
        /// </summary>
        public static string lastSync(User currentUser)
        {
            string result = string.Empty;
            using (DataAccess data = new DataAccess())
            {
                ApiLog _apiLog = data.LastApiLog("sync", "General", true, currentUser.idApp, string.Empty);
                if (_apiLog != null)
                {
                    var dateSaved = _apiLog.DateAt;
                    var now = DateTime.UtcNow;
                    // DateAt is subtracted from DateTime.UtcNow, so the stored time must be in UTC
                    // for the age to be right.
                    var difTime = DateTime.UtcNow - dateSaved;
                    // Truncated to whole hours: 1 h 59 min gives 1, and 23 h 59 min gives 23.
                    int hours = (int)difTime.TotalHours;

                    string text, textMinute;
                    // Exactly 24 hours falls into the next bucket and shows "24 hours"; " +1 day"
                    // appears only from 25 whole hours on.
                    if (hours>24)
                    {
                        text = data.GetTranslationText(currentUser.language, "app.day");
                        if(text == string.Empty)
                        {
                            text = "day";
                        }
                        result = " +1 " + text + "  ";
                    }
                    if (hours > 1 && hours <= 24)
                    {
                        text = data.GetTranslationText(currentUser.language, "app.hours");
                        if(text == string.Empty)
                        {
                            text = "hours";
                        }
                        result = hours + " " + text + "   ";
                    }
                    if (hours == 1)
                    {
                        text = data.GetTranslationText(currentUser.language, "app.hour");
                        if (text == string.Empty)
                        {
                            text = "hour";
                        }
                        result = hours + " " + text + "  ";
                    }
                    if (hours < 1)
                    {
                        textMinute = data.GetTranslationText(currentUser.language, "app.minutes");
                        if (textMinute == string.Empty)
                        {
                            textMinute = "minutes";
                        }
                        // Below one hour, difTime.Minutes (the minutes component) equals the full
                        // minutes elapsed; 45 min 30 s shows "45 minutes ".
                        result = difTime.Minutes + " " + textMinute + " ";
                    }

                }
                else
                {
                    // With no sync log at all, eight spaces are returned rather than an empty
                    // string.
                    result = "        ";
                }


            }

            return result;
        }
        /// <summary>
        /// Turns a counter from 1 to 7 into that many dots followed by trailing spaces; any other
        /// value, 0 and 8 included, gives an empty string.
        /// </summary>
        public static string statusSync(int nro_dots)
        {
            string result = string.Empty;
            switch(nro_dots)
            {
                case 1:
                    result = ".            ";
                    break;
                case 2:
                    result = "..           ";
                    break;
                case 3:
                    result = "...          ";
                    break;
                case 4:
                    result = "....         ";
                    break;
                case 5:
                    result = ".....        ";
                    break;
                case 6:
                    result = "......       ";
                    break;
                case 7:
                    result = ".......      ";
                    break;
            }
            return result;
        }
        
    }
}
