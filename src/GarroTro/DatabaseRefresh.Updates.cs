/*
 * Compares the server's help and model versions with the versions saved in system settings. The
 * server's versions come from the JSON that LoadVersions downloads. When the server's version is
 * newer, the help or model list that LoadVersions already downloaded is written into the store.
 * ProcessModelInfo saves the new version first and then each model entry.
 */
using System;
using LorlaRix;

namespace GarroTro
{
    internal partial class DatabaseRefresh
    {
        public string myhelp;
        public string modelinfo_load;

        private string currentVersion;
        public string helptopics_load;

        public void CheckhelpVersion()
        {
            dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(currentVersion);

            myhelp = Datamanager.GetSystemSetting("HelpVer");

            // Version parsing throws when the setting is missing or is not in a form like "1.2",
            // so HelpVer must already hold a version string.
            Version installedVersion = new Version(myhelp);

            // Components compare as numbers, so server "1.10" beats installed "1.9"; an equal or
            // older server version leaves the store untouched.
            if (new Version(json.helpversion.ToString()).CompareTo(installedVersion) > 0)
            {
                //needs updating
                ProcessHelpTopics(helptopics_load);
            }
        }

        public void CheckmodelVersion()
        {
            dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(currentVersion);

            myhelp = Datamanager.GetSystemSetting("ModelVer");

            Version installedVersion = new Version(myhelp);

            if (new Version(json.modelversion.ToString()).CompareTo(installedVersion) > 0)
            {
                //needs updating
                ProcessModelInfo(modelinfo_load);
            }
        }

        public void ProcessModelInfo(string str)
        {
            dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(str);

            // Unlike ProcessHelpTopics, this method deletes no existing rows before the entries
            // are saved.
            Datamanager.SaveSystemSetting("ModelVer", json.modelversion.ToString());
            foreach (var dt in json.data)
            {
                Datamanager.SaveSystemModel(dt.model.ToString(), dt.data.ToString(), "");
                Console.WriteLine(dt.model + "  ==>  " + dt.data);
            }
        }
    }
}
