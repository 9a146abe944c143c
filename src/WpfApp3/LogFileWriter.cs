using System;
using System.IO;
using System.Linq;

namespace WpfApp3
{
    class LogFileWriter
    {
        string DriveLoc = "G:\\TEST\\D-NMC_D-NLC\\log\\";
        string LogFileName = "nmc-nlc-log.txt";

        

        public void WriteToLogFile(RemoteUnit rn, string WO)
        {
            // FileStream is used to create the file stream
            using (FileStream filestream = new FileStream(DriveLoc + LogFileName, FileMode.Append, FileAccess.Write)) // FileMode.Append makes sure your text is appended
            {
                // StreamWriter is used to write string formats to log file
                using (StreamWriter streamWriter = new StreamWriter(filestream))
                {
                    streamWriter.WriteLine("------------------------------------------------------------------------------");
                    streamWriter.WriteLine(DateTime.Now + " WorkOrder: " + WO);
                    streamWriter.WriteLine("ID: " + rn.hostName + " MAC: " + rn.mac + " Ver: " + rn.version);
                }
            }
        }


    }
}
