using System;
using Newtonsoft.Json;
using System.Net;

namespace GarroTro
{
    internal partial class DatabaseRefresh
    {
        private string helptopics;

        /// <summary>
        /// What CheckVersion, CheckhelpVersion and CheckmodelVersion read: the server's versions,
        /// help list and model list.
        /// </summary>
        public void LoadVersions()
        {
            currentVersion = _download_serialized_json_data(SupportAddress("eJSONVersionInfo"));
            helptopics_load = _download_serialized_json_data(SupportAddress("eJSONFAQList?i=1&p1=header&p4=1&vid=null&p20=6"));
            modelinfo_load = _download_serialized_json_data(SupportAddress("eJSONModelList"));
        }

        /// <summary>
        /// The support server is setting "SupportServer" (scheme, host and port), or https://support.example when unset.
        /// </summary>
        private static string SupportAddress(string element)
        {
            string server = LorlaRix.Datamanager.GetSystemSetting("SupportServer");
            return (String.IsNullOrEmpty(server) ? "https://support.example" : server) + "/api/getelement/" + element;
        }

        public bool UpdateHelpTopics()
        {
            var helptext = _download_serialized_json_data(SupportAddress("eJSONFAQList?i=1&p1=header&p4=1&vid=null&p20=6"));
            ProcessHelpTopics(helptext);
            // Returns true when processing completes; a failed download or bad data throws instead.
            return true;
        }

        public bool UpdateModelInfo()
        {
            var modeltext = _download_serialized_json_data(SupportAddress("eJSONModelList"));
            ProcessModelInfo(modeltext);
            return true;
        }

        public void ProcessHelpTopics(string str)
        {
            System.Console.WriteLine("Loading help file of length:{0}", str.Length);

            dynamic jsonhelp = JsonConvert.DeserializeObject(str);
            System.Console.WriteLine("Processing help file {0}", jsonhelp.helpversion.ToString());

            // Old topics are removed once the new JSON has been read, so the table holds only topics
            // from this download, and a failed download keeps the old ones.
            LorlaRix.Datamanager.SystemSqlCommand("delete from helptopics;");

            //save version
            LorlaRix.Datamanager.SaveSystemSetting("HelpVer", jsonhelp.helpversion.ToString());

            foreach (var help in jsonhelp.data)
            {
                LorlaRix.Datamanager.SaveSystemHelpTopic(
                    help.topic.ToString(),
                    help.data.ToString()
                );
                System.Console.WriteLine(help.topic + "  ==>  " + help.data);
            }
        }

        public static string Base64Encode(string plainText)
        {
            // Text is encoded as UTF-8 first, so "Hi" gives "SGk=".
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // Throws FormatException when the input is not valid Base64.
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static bool IsBase64String(string s)
        {
            s = s.Trim();
            // Only checks length and alphabet, so decoding can still fail; "SGk=" passes, "SGk"
            // fails on length.
            return s.Length % 4 == 0 &&
                   System.Text.RegularExpressions.Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$",
                       System.Text.RegularExpressions.RegexOptions.None);
        }

        /// <summary>
        /// A download error is passed on to the caller, so a failed download is never taken as data.
        /// </summary>
        private static string _download_serialized_json_data(string url)
        {
            using (var wclient = new WebClient())
            {
                return wclient.DownloadString(url);
            }
        }
    }
}
