/*
 * Stores the console's data in SQLite files inside a folder under the user's local application
 * data. One shared configuration database holds sites, settings, model links, help topics and a
 * library of presets; each site has its own database holding presets, units and settings. Each
 * public method builds a path from that folder and a normalized file name, opens a new connection
 * and runs one statement, or a count followed by an update or an insert. It then closes the
 * connection and forces a garbage collection. ConsoleInitialize creates the configuration tables
 * the configuration methods use, and Initialize creates a site file's tables and appends any
 * columns that older site files lack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using Renci.SshNet;
using Renci.SshNet.Sftp;

//Directory Structure:
// C:\Users\*LOCAL USER NAME*\AppData\Local\RNetConsole
// <SiteName>.sqlite

// configurations
// <DATABASENAME>.sqlite

// Models Table
//     <MODELNAME> , <Link to Site>,<Link to Datasheet Page>


namespace LorlaRix
{
    /// <summary>
    /// Keeps no data in memory between calls apart from the connection field; everything returned
    /// is read from the database files at the time of the call.
    /// </summary>
    public static class Datamanager
    {
        /// <summary>
        /// Starts with a backslash so it can be appended straight onto the local application data
        /// path.
        /// </summary>
        const String foldername = "\\RNetConsole";
        /// <summary>
        /// For example C:\Users\someone\AppData\Local\RNetConsole. CheckFileName makes every file
        /// name start with a backslash, so dir + filename is always a complete path inside this
        /// folder.
        /// </summary>
        static String dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + foldername;
        /// <summary>
        /// Site database used whenever a caller passes a null or empty file name.
        /// </summary>
        const String userfile = "\\default.sqlite";   

        /// <summary>
        /// Shared configuration database, which also holds the preset library used by the Library
        /// methods.
        /// </summary>
        const String configfile = "\\rdlconsoleconfig.sqlite";
        /// <summary>
        /// Most methods assign a new connection here and dispose it at the end of their using
        /// block. GetModelNames, GetModelNamesLibrary and CheckIfColumnExists declare a local
        /// variable of the same name instead and leave this field alone.
        /// </summary>
        static SQLiteConnection m_dbConnection;
 
        /// <summary>
        /// Prepares the configuration database: creates the folder, creates the file and its five
        /// tables if absent, registers the default site and seeds the version settings. Running it
        /// again leaves existing tables and values as they are, since every CREATE uses if not
        /// exists and the later steps only add what is missing.
        /// </summary>
        public static void ConsoleInitialize()
        {
            // The folder must exist before a connection opens, because SQLite creates a missing
            // database file but not a missing folder.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            String Filename = configfile;
            // configfile already starts with a backslash and ends in .sqlite, so this returns it
            // unchanged.
            Filename = CheckFileName(Filename);

            // Opening a file that does not exist creates an empty database, which the statements
            // below then fill with tables.
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // SQLite does not enforce VARCHAR lengths, so the sizes in these definitions do
                // not limit what can be stored. This table holds one row per model with the links
                // that SaveSystemModel writes and GetSystemModel reads.
                String sql = "CREATE TABLE if not exists models (modelname VARCHAR(20), datasheetlink VARCHAR(200), websitelink VARCHAR(200))";
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                command.ExecuteNonQuery();

                // This class writes only sitename here; location and configfilename stay null for
                // rows it inserts.
                sql = "CREATE TABLE if not exists sites (sitename VARCHAR(50), location VARCHAR(30), configfilename VARCHAR(50) )";
                command.CommandText = sql;
                command.ExecuteNonQuery();

                // Name and value pairs such as HelpVer and ModelVer. Site files get a settings
                // table with the same layout in Initialize.
                sql = "CREATE TABLE if not exists settings (name VARCHAR(50), value VARCHAR(30) )";
                command.CommandText = sql;
                command.ExecuteNonQuery();


                // Help text keyed by topic, read by GetSystemHelpTopic and listed by
                // GetSystemHelpTopics.
                sql = "CREATE TABLE if not exists helptopics (topic VARCHAR(50), value VARCHAR(3000) )";
                command.CommandText = sql;
                command.ExecuteNonQuery();


                // Unlike the site version created in Initialize, this library table includes
                // macaddr from the start, so SaveLibraryPreset can write it without a later ALTER.
                sql = "CREATE TABLE if not exists rnetPresets (name VARCHAR(20), unittype VARCHAR(30), presetdata VARCHAR(200), macaddr varchar(16))";
                command = new SQLiteCommand(sql, m_dbConnection);
                command.ExecuteNonQuery();

                // The commands created above are never disposed. Forcing a collection and waiting
                // for finalizers lets them be finalized now, which releases any hold they still
                // have on the file before the next method opens it. The same sequence ends every
                // method here.
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Inserts a Default Site row on the first run; on later runs the site already exists
            // and SaveSiteConfig only rewrites its name with the same spelling.
            SaveSiteConfig("Default Site");

            // The update check compares the server's versions with these, so they start at 0.0.
            foreach (String name in new String[] { "HelpVer", "ModelVer" })
            {
                // GetSystemSetting returns an empty string when no row exists, and that is how a
                // missing setting is detected here.
                if (String.IsNullOrEmpty(GetSystemSetting(name)))
                {
                    SaveSystemSetting(name, "0.0");
                }
            }
        }

        /// <summary>
        /// Adds a site if no site with this name exists, ignoring case. Otherwise it rewrites every
        /// matching row's sitename to the exact spelling given. Example: a stored 'default site'
        /// and a call with 'Default Site' leave the row spelled 'Default Site'.
        /// </summary>
        public static void SaveSiteConfig(String name)
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // count() always returns exactly one row, so the read loop below runs once; the
                // starting value '0' only covers a reader that returns no rows.
                SQLiteCommand command = new SQLiteCommand("select count(sitename) from sites where sitename = @name collate nocase", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader rdr = command.ExecuteReader();
                String val = "0";
                while (rdr.Read())
                {
                    val = rdr[0].ToString();
                }

                // Convert.ToUInt16 throws once a count passes 65535, which would take that many
                // rows with this name.
                if (Convert.ToUInt16(val) > 0)
                {
                    Console.WriteLine("Updating site {0}", name);
                    // Both parameters carry the same value: @name1 finds rows without regard to
                    // case, and @name writes the caller's spelling back into them.
                    command = new SQLiteCommand("update sites set sitename = @name where sitename=@name1  COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@name1", name);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding site {0} ", name);
                    // Only sitename is set, so location and configfilename remain null.
                    command = new SQLiteCommand("insert into sites (sitename) values (@name)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.ExecuteNonQuery();

                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns every site name sorted without regard to case, for example 'alpha', 'Beta',
        /// 'gamma'. An empty table gives an empty list, not null.
        /// </summary>
        public static List<String> GetConfigSiteNames()
        {
            List<String> Names = new List<String>();

            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // collate nocase applies to the ORDER BY, so upper and lower case sort together
                // instead of all upper case first.
                SQLiteCommand command = new SQLiteCommand("select sitename from sites order by sitename collate nocase;", m_dbConnection);
                SQLiteDataReader rdr = command.ExecuteReader();
                String val = "";
                while (rdr.Read())
                {
                    Names.Add(rdr["sitename"].ToString());

                }

                Console.WriteLine("Returning GetConfigSiteNames()=> {0}", val);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return Names;
        }

        /// <summary>
        /// Runs caller-supplied SQL text as given, with no parameters, against the configuration
        /// database. Any SQLite error reaches the caller, and rows a SELECT would return are
        /// discarded.
        /// </summary>
        public static void SystemSqlCommand(String sql)
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);

            // A second pass returns its input unchanged, because the name already starts with a
            // backslash and ends in .sqlite.
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                Console.WriteLine("Updating preset {0}", sql);
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                command.ExecuteNonQuery();
                Console.WriteLine("Command Returning");
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Removes every site row whose name matches without regard to case. Deleting a name that
        /// is not present changes nothing and raises no error.
        /// </summary>
        public static void DeleteSiteConfig(String name)
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                Console.WriteLine("Updating site {0}", name);
                SQLiteCommand command = new SQLiteCommand("delete from sites where sitename = @name  COLLATE NOCASE", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();

                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Same as SystemSqlCommand but against a site file. A null or empty filename selects
        /// default.sqlite, and a bare name such as 'Hall' resolves to \Hall.sqlite in the folder,
        /// which is created empty if it does not exist yet.
        /// </summary>
        public static void SiteSqlCommand(String filename, String sql)
        {
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }

            filename = CheckFileName(filename);

            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                command.ExecuteNonQuery();
                Console.WriteLine("Command Returning");
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Runs a query on a site file and returns the first column as text. No rows gives an empty
        /// string, and so does a NULL value, because DBNull converts to an empty string.
        /// </summary>
        public static String SiteSqlScalar(String filename, String sql)
        {
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }

            filename = CheckFileName(filename);

            filename = CheckFileName(filename);
            String result = "";
            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                SQLiteDataReader rdr = command.ExecuteReader();
                Console.WriteLine("Command Returning");
                // Each row overwrites result, so when several rows come back only the last one is
                // returned.
                while (rdr.Read())
                {
                      result = rdr[0].ToString();
                }

                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return result;
        }

        /// <summary>
        /// Upserts a name and value in the configuration settings table. The count matches the name
        /// exactly, while the update compares names without case. The insert runs only when no
        /// exactly matching row was counted.
        /// </summary>
        public static void SaveSystemSetting(String name, String value)
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select count(name) from settings where name = @name", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader rdr = command.ExecuteReader();
                String val = "0";
                while (rdr.Read())
                {
                    val = rdr[0].ToString();
                }

                // Any count above zero takes the update path; with duplicate rows for the name,
                // all of them receive the new value.
                if (Convert.ToUInt16(val) > 0)
                {
                    Console.WriteLine("Updating setting {0}", name);
                    // COLLATE NOCASE attaches to the comparison it follows, so name is compared
                    // without case here.
                    command = new SQLiteCommand("update settings set value = @data where name=@name  COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@data", value);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} ", name);
                    command = new SQLiteCommand("insert into settings (name, value) values (@name, @data)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@data", value);
                    command.ExecuteNonQuery();

                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns the value stored under an exact name, or an empty string when no row matches.
        /// ConsoleInitialize relies on that empty result to detect missing settings.
        /// </summary>
        public static String GetSystemSetting(String name)
        {
            String Filename = configfile;
            String result = "";
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select value from settings where name=@name;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    // When several rows share the name, the last one read wins.
                    result = rdr["value"].ToString();

                }
                Console.WriteLine("Returning System Setting {0}={1}", name, result);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return result;

        }

        /// <summary>
        /// Upserts a model's two links in the configuration database: matching rows get both links
        /// replaced, otherwise one row is added. The website link is the second argument and the
        /// datasheet link the third, which is the reverse of the column order in the table.
        /// </summary>
        public static void SaveSystemModel(String name, String websiteLink, String datasheetLink)
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select count(modelname) from models where modelname = @name", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader rdr = command.ExecuteReader();
                String val = "0";
                while (rdr.Read())
                {
                    val = rdr[0].ToString();
                }

                // Same count-then-branch pattern as SaveSystemSetting: the count matches the name
                // exactly, and a count of 0 leads to an insert.
                if (Convert.ToUInt16(val) > 0)
                {
                    Console.WriteLine("Updating setting {0}", name);
                    command = new SQLiteCommand("update models set websitelink = @link1, datasheetlink=@link2 where modelname=@name  COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@link1", websiteLink);
                    command.Parameters.AddWithValue("@link2", datasheetLink);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} ", name);
                    command = new SQLiteCommand("insert into models (modelname, websitelink, datasheetlink) values (@name, @link1, @link2)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@link1", websiteLink);
                    command.Parameters.AddWithValue("@link2", datasheetLink);
                    command.ExecuteNonQuery();

                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns only the website link of a model; the datasheet link stored by SaveSystemModel
        /// is not read. An unknown model gives an empty string.
        /// </summary>
        public static String GetSystemModel(String name)
        {
            String Filename = configfile;
            String result = "";
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select websitelink from models where modelname=@name;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    result = rdr["websitelink"].ToString();

                }
                Console.WriteLine("Returning GetSystemModel()=>{0}:{1}", name, result);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return result;

        }

        /// <summary>
        /// Upserts help text for a topic in the configuration database, using the same
        /// count-then-update-or-insert steps as the other Save methods.
        /// </summary>
        public static void SaveSystemHelpTopic(String name, String value)
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select count(topic) from helptopics where topic = @name", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader rdr = command.ExecuteReader();
                String val = "0";
                while (rdr.Read())
                {
                    val = rdr[0].ToString();
                }

                // Every row with this exact topic is updated together, so duplicates end up
                // holding the same text.
                if (Convert.ToUInt16(val) > 0)
                {
                    Console.WriteLine("Updating setting {0}", name);
                    command = new SQLiteCommand("update helptopics set value = @link1 where topic=@name  COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@link1", value);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} ", name);
                    command = new SQLiteCommand("insert into helptopics (topic, value) values (@name, @link1)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@link1", value);
                    command.ExecuteNonQuery();

                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns the help text for an exact topic with all line breaks removed, or an empty
        /// string if the topic is unknown.
        /// </summary>
        public static String GetSystemHelpTopic(String name)
        {
            String Filename = configfile;
            String result = "";
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select value from helptopics where topic=@name;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    result = rdr["value"].ToString();

                }
                Console.WriteLine("Returning GetSystemHelpTopic()=>{0}:{1}", name, result);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // Breaks are dropped, not replaced with spaces, so 'Line one\r\nLine two' comes back
            // as 'Line oneLine two'.
            return result.Replace("\n","").Replace("\r","");

        }


        /// <summary>
        /// Lists topic names in whatever order SQLite returns them, duplicates included, because
        /// the query has no ORDER BY or GROUP BY.
        /// </summary>
        public static List<String> GetSystemHelpTopics()
        {
            List<String> Topics = new List<String>();

            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select topic from helptopics ;", m_dbConnection);
                SQLiteDataReader rdr = command.ExecuteReader();
                String val = "";
                while (rdr.Read())
                {
                    Topics.Add(rdr["topic"].ToString());

                }

                Console.WriteLine("Returning GetSystemHelpTopics()=>{0}", val);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return Topics;
        }


        /// <summary>
        /// Upserts a setting in a site file's settings table. Any exception is written to the
        /// console and swallowed, so a caller gets no sign of failure. One such case is a settings
        /// table that does not exist because Initialize never ran for that file.
        /// </summary>
        public static void SaveSiteSetting(String filename, String name, String value)
        {
            try
            {
                if (String.IsNullOrEmpty(filename))
                {
                    filename = userfile;
                }

                filename = CheckFileName(filename);

                filename = CheckFileName(filename);

                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    m_dbConnection.Open();
                    Console.WriteLine("Updating setting {0} to {1} in {2}", name, value,filename);
                    SQLiteCommand command = new SQLiteCommand("select count(name) from settings where name = @name collate nocase", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    SQLiteDataReader rdr = command.ExecuteReader();
                    // A single Read is enough because count() always returns exactly one row.
                    rdr.Read();
                    if (Convert.ToUInt16(rdr[0].ToString()) > 0)
                    {
                        Console.WriteLine("   Updating setting {0} to {1}", name, value);
                        command = new SQLiteCommand("update settings set value = @data where name=@name  COLLATE NOCASE", m_dbConnection);
                        command.Parameters.AddWithValue("@name", name);
                        command.Parameters.AddWithValue("@data", value);
                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        Console.WriteLine("   Adding setting {0} ", name);
                        command = new SQLiteCommand("insert into settings (name, value) values (@name, @data)", m_dbConnection);
                        command.Parameters.AddWithValue("@name", name);
                        command.Parameters.AddWithValue("@data", value);
                        command.ExecuteNonQuery();

                    }
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SaveSiteSetting()=>" + e.ToString());
            }
        }

        /// <summary>
        /// Reads a site setting by exact name. A missing name, a file without a settings table and
        /// any other exception all yield an empty string.
        /// </summary>
        public static string GetSiteSetting(String filename, String name)
        {
            try
            {
                String result = "";
                if (String.IsNullOrEmpty(filename))
                {
                    filename = userfile;
                }

                filename = CheckFileName(filename);

                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))               
                {
                    m_dbConnection.Open();
                    SQLiteCommand command = new SQLiteCommand("select value from settings where name=@name;", m_dbConnection);
                    command.Parameters.AddWithValue("@name",name);
                    SQLiteDataReader rdr = command.ExecuteReader();
                    while (rdr.Read())
                    {
                        result = rdr["value"].ToString();

                    }
                    Console.WriteLine("Returning {0} setting {1}={2}",filename, name, result);
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                return result;
            }
            catch (Exception e)
            {
              Console.WriteLine("GetSiteSetting()=>" + e.ToString());
              return "";
            }
        }

        /// <summary>
        /// Prepares a site database: creates the folder, creates the file if absent and its three
        /// base tables, then calls doTableMods. doTableMods has to come after the CREATE statements
        /// because it alters these tables and checks their columns.
        /// </summary>
        public static void Initialize(String filename)
        {
           
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }

            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // Created without macaddr; doTableMods appends it, so new and older site files end
                // up with the same columns.
                String sql = "CREATE TABLE if not exists rnetPresets (name VARCHAR(20), unittype VARCHAR(30), presetdata VARCHAR(200))";
                SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                command.ExecuteNonQuery();

                // Base unit columns only; doTableMods appends mac, isezdevice, deviceundo, ipaddr,
                // enableDantePolling and status.
                sql = "CREATE TABLE if not exists units (name VARCHAR(50), mfr VARCHAR(30), model VARCHAR(50), keywords VARCHAR(500), enableRNetPolling INTEGER )";
                command.CommandText = sql;
                command.ExecuteNonQuery();

                sql = "CREATE TABLE if not exists settings (name VARCHAR(50), value VARCHAR(30) )";
                command.CommandText = sql;
                command.ExecuteNonQuery();

                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            doTableMods(filename);
        }

        /// <summary>
        /// Stores preset data in a site file keyed on name and unit type together. Saving 'P1' for
        /// two models gives two rows, while saving 'P1' for the same model again replaces that
        /// row's data and MAC address. Writing macaddr needs the column that doTableMods adds.
        /// </summary>
        public static void SavePreset(String filename, String name, String Model, String mac, String presetData)
        {
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // The count matches both name and unit type exactly.
                SQLiteCommand command = new SQLiteCommand("select count(name) from rnetPresets where name=@name and unittype=@model", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@model", Model);
                SQLiteDataReader rdr = command.ExecuteReader();
                String val = "0";
                while (rdr.Read())
                {
                    val = rdr[0].ToString();
                }

                if (Convert.ToUInt16(val) > 0)
                {
                    Console.WriteLine("Updating preset {0}", name);
                    // COLLATE NOCASE here applies only to the unittype comparison; name is still
                    // matched exactly.
                    command = new SQLiteCommand("update rnetPresets set presetdata = @presetdata, macaddr=@mac where name=@name and unittype=@model COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@model", Model);
                    command.Parameters.AddWithValue("@mac", mac);
                    command.Parameters.AddWithValue("@presetdata", presetData);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} {1} {2}", name, Model, presetData);
                    command = new SQLiteCommand("insert into rnetPresets (name, unittype, macaddr, presetdata) values (@name, @unittype, @mac, @presetdata)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@unittype", Model);
                    command.Parameters.AddWithValue("@mac", mac);
                    command.Parameters.AddWithValue("@presetdata", presetData);
                    command.ExecuteNonQuery();

                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Returns preset data for an exact name and unit type from a site file, the last match if
        /// several exist, or an empty string if none does.
        /// </summary>
        public static string GetPreset(String filename, string Name, String Model)
        {
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }
            String result = "";
            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // Only presetdata is read; the stored MAC address is not returned.
                SQLiteCommand command = new SQLiteCommand("select presetdata from rnetPresets where name=@name and unittype=@unittype", m_dbConnection);
                command.Parameters.AddWithValue("@name", Name);
                command.Parameters.AddWithValue("@unittype", Model);
                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    result = rdr["presetdata"].ToString();

                }
                Console.WriteLine("Returning GetPreset()=> {0}:{1}", Name, result);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return result;

        }

        /// <summary>
        /// Same lookup as GetPreset but against the library table in the configuration file, which
        /// ConsoleInitialize creates.
        /// </summary>
        public static string GetLibraryPreset(string Name, String Model)
        {
            String Filename = configfile;
            String result = "";
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select presetdata from rnetPresets where name=@name and unittype=@unittype", m_dbConnection);
                command.Parameters.AddWithValue("@name", Name);
                command.Parameters.AddWithValue("@unittype", Model);
                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    result = rdr["presetdata"].ToString();

                }
                Console.WriteLine("Returning GetLibraryPreset()=>{0}", result);
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return result;

        }

        /// <summary>
        /// Library counterpart of SavePreset with the same name and unit type key and the same
        /// update-or-insert steps, writing to the configuration file.
        /// </summary>
        public static void SaveLibraryPreset(String name, String Model, String mac, String presetData)
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // Exact match on both fields, as in SavePreset.
                SQLiteCommand command = new SQLiteCommand("select count(name) from rnetPresets where name=@name and unittype=@model", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@model", Model);
                SQLiteDataReader rdr = command.ExecuteReader();
                String val = "0";
                while (rdr.Read())
                {
                    val = rdr[0].ToString();
                }

                if (Convert.ToUInt16(val) > 0)
                {
                    Console.WriteLine("Updating preset {0}", name);
                    command = new SQLiteCommand("update rnetPresets set presetdata = @presetdata, macaddr=@mac where name=@name and unittype=@model COLLATE NOCASE", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@model", Model);
                    command.Parameters.AddWithValue("@mac", mac);
                    command.Parameters.AddWithValue("@presetdata", presetData);
                    command.ExecuteNonQuery();
                }
                else
                {
                    Console.WriteLine("Adding preset {0} {1} {2}", name, Model, presetData);
                    command = new SQLiteCommand("insert into rnetPresets (name, unittype, macaddr, presetdata) values (@name, @unittype, @mac, @presetdata)", m_dbConnection);
                    command.Parameters.AddWithValue("@name", name);
                    command.Parameters.AddWithValue("@unittype", Model);
                    command.Parameters.AddWithValue("@mac", mac);
                    command.Parameters.AddWithValue("@presetdata", presetData);
                    command.ExecuteNonQuery();

                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Deletes unit rows whose mac column equals the given value, ignoring case. The mac column
        /// exists only after doTableMods has run on the file. The log line is written before an
        /// empty filename is replaced, so it shows the value as passed.
        /// </summary>
        public static void DeleteUnit(String filename, String name)
        {
            Console.WriteLine("deleting {0} from {1}", name, filename);

            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }

            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("delete from units where mac=@name collate nocase;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();

            }
        }

        /// <summary>
        /// Deletes every preset in a site file with this exact name whose unit type matches without
        /// regard to case; nothing matching means nothing changes.
        /// </summary>
        public static void DeletePreset(String filename, String name, String model)
        {
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }

            filename = CheckFileName(filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // The collation binds only to the unittype comparison; name is compared exactly.
                SQLiteCommand command = new SQLiteCommand("delete from rnetPresets where name=@name and unittype=@unittype collate nocase;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@unittype", model);
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();

            }
        }

        /// <summary>
        /// Library counterpart of DeletePreset, with the same matching rules, applied to the
        /// configuration file.
        /// </summary>
        public static void DeleteLibraryPreset( String name, String model)
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);

            using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("delete from rnetPresets where name=@name and unittype=@unittype collate nocase;", m_dbConnection);
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@unittype", model);
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();

            }
        }

        public static void Run()
        {
            using (m_dbConnection = new SQLiteConnection("Data Source=MyDatabase.sqlite;Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select * from highscores order by score desc", m_dbConnection);
                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    Console.WriteLine("Name: " + rdr["name"] + "\tScore: " + rdr["score"]);
                }
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Console.ReadKey();
        }

        /// <summary>
        /// Lists each distinct unit type that has at least one preset in a site file. GROUP BY
        /// collapses repeats, and a NULL unit type appears as an empty string.
        /// </summary>
        public static List<String> GetModelNames(String filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }

            filename = CheckFileName(filename);
            List<String> list = new List<string>();

            // This local variable hides the static field of the same name, so the field is not
            // touched here.
            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                // The alias model is what GROUP BY refers to, so rows are grouped by unittype.
                SQLiteCommand command = new SQLiteCommand("select unittype as model from rnetPresets group by model", m_dbConnection);
                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    list.Add(rdr[0].ToString());
                }
                rdr.Close();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return list;
        }

        /// <summary>
        /// Same listing as GetModelNames, taken from the library presets in the configuration file.
        /// </summary>
        public static List<String> GetModelNamesLibrary()
        {
            String Filename = configfile;
            Filename = CheckFileName(Filename);
            List<String> list = new List<string>();

            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + dir + Filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                SQLiteCommand command = new SQLiteCommand("select unittype as model from rnetPresets group by model", m_dbConnection);
                SQLiteDataReader rdr = command.ExecuteReader();
                while (rdr.Read())
                {
                    list.Add(rdr[0].ToString());
                }
                rdr.Close();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            return list;
        }

        /// <summary>
        /// Brings a site file up to the current column set by appending each missing column with
        /// ALTER TABLE ADD COLUMN. Each step first calls CheckIfColumnExists, so running this on a
        /// file that is already current adds nothing. Existing rows get the declared default of a
        /// new column, such as 1 for enableDantePolling; columns without a default are null for
        /// them.
        /// </summary>
        static void doTableMods(String filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }

            filename = CheckFileName(filename);

            Console.WriteLine("start of doTableMods");
            String sql = "";
            // mac is the column DeleteUnit matches against.
            if (CheckIfColumnExists(filename, "units", "mac") == false)
            {
                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    m_dbConnection.Open();
                    SQLiteCommand command = m_dbConnection.CreateCommand();
                    sql = "alter table units add column mac varchar(16);";
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            Console.WriteLine("start of mod 2");
            // SQLite accepts NOT NULL in ADD COLUMN only when a default is given, and existing
            // rows receive that default.
            if (CheckIfColumnExists(filename, "units", "isezdevice") == false)
            {
                m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;");
                m_dbConnection.Open();
                SQLiteCommand command = m_dbConnection.CreateCommand();
                sql = "alter table units add column isezdevice integer not null default 'N';";
                command.CommandText = sql;
                command.ExecuteNonQuery();
                m_dbConnection.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Console.WriteLine("start of mod 3");
            // deviceundo holds up to 200 characters per unit and is null for rows that predate it.
            if (CheckIfColumnExists(filename, "units", "deviceundo") == false)
            {
                Console.WriteLine("adding deviceundo");
                
                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    m_dbConnection.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    sql = "alter table units add column deviceundo varchar(200) ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    command.ExecuteNonQuery();
                    Console.WriteLine("    6-adding deviceundo");
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                Console.WriteLine("start of mod 4");
            }

            // Site tables from Initialize lack macaddr, which SavePreset writes, so this step has
            // to have run on a file before its first SavePreset.
            if (CheckIfColumnExists(filename, "rnetPresets", "macaddr") == false)
            {
                Console.WriteLine("adding deviceundo");

                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    m_dbConnection.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    sql = "alter table rnetPresets add column macaddr varchar(16) ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    command.ExecuteNonQuery();
                    Console.WriteLine("    6-adding deviceundo");
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            // ipaddr is added with the same VARCHAR(16) declaration as mac.
            if (CheckIfColumnExists(filename, "units", "ipaddr") == false)
            {
                Console.WriteLine("adding ipaddr");

                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    m_dbConnection.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    sql = "alter table units add column ipaddr varchar(16) ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    command.ExecuteNonQuery();
                    Console.WriteLine("    6-adding deviceundo");
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            // The default of 1 applies both to existing rows and to later inserts that leave the
            // column out.
            if (CheckIfColumnExists(filename, "units", "enableDantePolling") == false)
            {
                Console.WriteLine("adding ipaddr");

                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    m_dbConnection.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    sql = "alter table units add column enableDantePolling integer default 1 ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    command.ExecuteNonQuery();
                    Console.WriteLine("    6-adding deviceundo");
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }


            // status starts as null on every existing unit row.
            if (CheckIfColumnExists(filename, "units", "status") == false)
            {
                Console.WriteLine("adding status");

                using (m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
                {
                    Console.WriteLine("    1-adding deviceundo");
                    m_dbConnection.Open();
                    Console.WriteLine("    2-adding deviceundo");
                    sql = "alter table units add column status varchar(15) ;";
                    Console.WriteLine("    3-adding deviceundo");
                    SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
                    Console.WriteLine("    4-adding deviceundo");
                    Console.WriteLine("    5-adding deviceundo");
                    command.ExecuteNonQuery();
                    Console.WriteLine("    6-adding deviceundo");
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            Console.WriteLine("end of doTableMods ");
        }

        private static bool CheckIfColumnExists(String filename, string tableName, string columnName)
        {
            if (String.IsNullOrEmpty(filename))
            {
                filename = userfile;
            }

            filename = CheckFileName(filename);

            Console.WriteLine("checking {0} for column {1}", tableName, columnName);
            bool columnExists = false;
            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + dir + filename + ";Version=3;"))
            {
                m_dbConnection.Open();
                using (SQLiteCommand cmd = m_dbConnection.CreateCommand())
                {
                    // The table name is formatted straight into the statement text; every caller
                    // in this class passes a fixed literal.
                    cmd.CommandText = string.Format("PRAGMA table_info({0})", tableName);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // table_info returns one row per column, and the column-name field is
                        // looked up once before the loop.
                        int ordName = reader.GetOrdinal("Name");
                        while (reader.Read())
                        {
                            // String.Equals is an ordinal, case-sensitive comparison, so 'Mac'
                            // would not match 'mac'.
                            if (reader.GetString(ordName).Equals(columnName))
                                columnExists = true;
                        }
                    }
                    m_dbConnection.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

            return columnExists;
        }

        /// <summary>
        /// Adds a leading backslash and a .sqlite extension where missing: 'Hall' becomes
        /// '\Hall.sqlite', '\Hall.sqlite' is returned as is, and 'Hall.SQLITE' becomes
        /// '\Hall.SQLITE' because the extension test ignores case. Applying it twice gives the same
        /// result as once. An empty string makes Substring throw, so callers replace null or empty
        /// names with userfile before calling it.
        /// </summary>
        private static String CheckFileName(String filename)
        {
            if (filename.Substring(0, 1) != "\\")
                filename = @"\" + filename;
            if (!filename.ToLower().EndsWith(".sqlite"))
                filename = filename + ".sqlite";
            return filename;
        }


    }
}
