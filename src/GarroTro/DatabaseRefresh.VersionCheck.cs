/*
 * Compares three installed versions against the versions parsed from the JSON text in
 * currentVersion: the running assembly's software version, and the help and model versions read
 * from system settings. For each one it updates the _p window, showing a get button when the
 * server version is newer and an OK mark otherwise. The fields myversion, myhelp and mymodel hold
 * the installed values for the check.
 */
using System;

using System.IO;

using Newtonsoft.Json;
using LorlaRix;

namespace GarroTro
{
    internal partial class DatabaseRefresh
    {







        public void CheckVersion()
        {
            // The help and model versions come from stored settings rather than the assembly, so
            // each stored value must be text that System.Version can parse.
            myversion = null;
            myhelp = Datamanager.GetSystemSetting("HelpVer");
            mymodel = Datamanager.GetSystemSetting("ModelVer");
            try
            {
                myversion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Console.WriteLine("version {0}", myversion);
            }


            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                myversion = "not installed";
            }
            // The JSON is read as a dynamic object and must carry the members swversion,
            // helpversion and modelversion.
            dynamic newversion = JsonConvert.DeserializeObject(currentVersion);

            Console.WriteLine("Current Version " + newversion.swversion + " installed version " + myversion);

            System.Version nv = new System.Version(myversion);
            // CompareTo is positive only when the server version is newer. For example, server
            // 1.2.0 against installed 1.1.9 gives a positive result, which shows the get button,
            // while an equal or older server version shows the OK mark.
            int vresult = new System.Version(newversion.swversion.ToString()).CompareTo(nv);
            Console.WriteLine(" server software version Greater " + vresult);

            // The check button is hidden whatever the outcome, before any result is shown.
            _p. Check4Btn.Visibility = System.Windows.Visibility.Hidden;
            if (vresult > 0)
            {
                _p.swAvailable.Content = newversion.swversion.ToString() + " Is Available";
                _p.swParent.Visibility = System.Windows.Visibility.Visible;
                _p.swGetBtn.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _p.swAvailable.Content = "You Have The Latest Software Version";
                _p.swParent.Visibility = System.Windows.Visibility.Visible;
                _p.swCheckOK.Visibility = System.Windows.Visibility.Visible;
            }


            // The help version follows the same rule as the software version: a stored "2.0"
            // against a server "2.1" gives a positive result and offers the new file.
            System.Version hv = new System.Version(myhelp);
            int hresult = new System.Version(newversion.helpversion.ToString()).CompareTo(hv);
            Console.WriteLine(" server help version Greater " + hresult);
            if (hresult > 0)
            {
                _p.helpAvailable.Content = "A New Help File Is Available";
                _p.helpParent.Visibility = System.Windows.Visibility.Visible;
                _p.helpGetBtn.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _p.helpAvailable.Content = "Your Help File Is Current";
                _p.helpParent.Visibility = System.Windows.Visibility.Visible;
                _p.helpCheckOK.Visibility = System.Windows.Visibility.Visible;
            }

            // Model info uses the same comparison, with its own label, panel and button set.
            System.Version mv = new System.Version(mymodel);
            int mresult = new System.Version(newversion.modelversion.ToString()).CompareTo(mv);
            Console.WriteLine(" server model version Greater " + mresult);
            if (mresult > 0)
            {
                _p.modelAvailable.Content = "New Model Info Is Available";
                _p.modelParent.Visibility = System.Windows.Visibility.Visible;
                _p.modelGetBtn.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _p.modelAvailable.Content = "Your Model Info Is Current";
                _p.modelParent.Visibility = System.Windows.Visibility.Visible;
                _p.modelCheckOK.Visibility = System.Windows.Visibility.Visible;
            }
        }








    }

}
