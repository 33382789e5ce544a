/*
 * Keeps per-vendor account settings (API key, login URL and tracking flag) in a small XML file
 * under the user's application data folder, and logs system details. GetFileLocation picks and
 * prepares the path. SaveSetting creates the file through CreateSetting when it is absent, then
 * loads it, sets one element and saves. GetSavedToken reads the file back into an AccountData.
 * Each save loads and writes the whole file, so saving several values means several full rewrites.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.VisualBasic.Devices;


namespace CommonUtility
{
    public class ProcessSetting
    {
        /// <summary>
        /// Read once, when the class is first used, so all vendor folders sit under the same
        /// application data root.
        /// </summary>
        private static string Location = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Any value other than EvraZo maps to the ZenvaNo file. Creates the vendor folder under
        /// application data if absent, so callers can write at once.
        /// </summary>
        private static string GetFileLocation(PluginVender vender)
        {
            string fileName = "";
            string saveFolder = string.Empty;
            if (vender == PluginVender.EvraZo)
            {
                fileName = "EvraZo.xml";
                saveFolder = Path.Combine(Location, "EvraZoSetting");

            }
            else
            {
                fileName = "ZenvaNo.xml";
                saveFolder = Path.Combine(Location, "ZenvaNoSetting");
            }

            if (!Directory.Exists(saveFolder))
                Directory.CreateDirectory(saveFolder);

            return Path.Combine(saveFolder, fileName);
        }

        public static AccountData GetSavedToken(PluginVender vender)
        {
            AppLogger.Info("Getting Token details");
            string path = GetFileLocation(vender);
            // When no file exists yet, the caller gets null APIKey and LoginURL and a false
            // IsTracked.
            AccountData result = new AccountData();
            if (File.Exists(path))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);

                string APIKey = doc.SelectSingleNode("/UserProfile/APIKey").InnerText;
                string Tracked = doc.SelectSingleNode("/UserProfile/IsTracked").InnerText;

                string LoginURL = string.Empty;
                // A file without LoginURL, as from an earlier version, gets an empty one added;
                // its APIKey and IsTracked stay.
                if (doc.SelectSingleNode("/UserProfile/LoginURL") != null)
                    LoginURL = doc.SelectSingleNode("/UserProfile/LoginURL").InnerText;
                else
                {
                    SaveSetting(vender, "LoginURL", LoginURL);
                }
                // Boolean.Parse ignores case, so it accepts both the "false" written by
                // CreateSetting and the "True" or "False" written by bool.ToString in
                // SaveTracking.
                result.IsTracked = Boolean.Parse(Tracked);
                result.APIKey = APIKey;
                result.LoginURL = LoginURL;
                AppLogger.Info("Got Token details");

            }
            return result;
        }

        public static bool SaveToken(string token, string LoginURL, PluginVender vender)
        {
            AppLogger.Info("Saving token details");
            // Two separate saves. Only the APIKey save's status is returned, so a false from the
            // LoginURL save is not reported.
            SaveSetting(vender, "LoginURL", LoginURL);
            return SaveSetting(vender, "APIKey", token);
        }

        public static bool SaveTracking(bool trackingValue, PluginVender vender)
        {
            return SaveSetting(vender, "IsTracked", trackingValue.ToString());
        }

        /// <summary>
        /// The element name is joined into an XPath under UserProfile, so it must be a plain
        /// element name. Every caller here passes a fixed one.
        /// </summary>
        private static bool SaveSetting(PluginVender vender, string ParameterNeedSave, string value)
        {
            bool status = false;
            string path = GetFileLocation(vender);
            if (!File.Exists(path))
            {
                CreateSetting(path);
            }
            XmlDocument doc = new XmlDocument();
            // Load sits outside the try, so an unreadable or missing file throws to the caller
            // instead of returning false.
            doc.Load(path);
            try
            {
                XmlNode node = doc.SelectSingleNode("/UserProfile/" + ParameterNeedSave);
                // A missing element, such as LoginURL in a file from an earlier version, is added.
                if (node == null)
                    node = doc.DocumentElement.AppendChild(doc.CreateElement(ParameterNeedSave));
                node.InnerText = value;
                doc.Save(path);
                status = true;
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Any exception is swallowed. If the file could not be written, SaveSetting's later Load
        /// throws because the file is missing.
        /// </summary>
        private static void CreateSetting(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);

                // Writes a UserProfile root holding empty APIKey and LoginURL elements and
                // IsTracked set to false, the three elements the readers expect.
                using (XmlWriter xmlWriter = XmlWriter.Create(path))
                {
                    xmlWriter.WriteStartDocument();
                    //Start Element
                    xmlWriter.WriteStartElement("UserProfile");

                    xmlWriter.WriteElementString("APIKey", "");
                    xmlWriter.WriteElementString("LoginURL", "");
                    xmlWriter.WriteElementString("IsTracked", "false");
                    //End Element
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public static void GetSystemInfoData()
        {
            StringBuilder logString = new StringBuilder();
            var computerInfo = new ComputerInfo();
            // This is the operating system's bitness. GetApplicationBitness reports the process's,
            // and a 32 bit process on a 64 bit system gives differing values.
            string bitness = Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit"; 
            logString.AppendFormat("Operating System {0} version: {1} Bitness:{2}",
                computerInfo.OSFullName,computerInfo.OSVersion,bitness);
            AppLogger.log.Info(logString);
        }

        public static  string GetApplicationBitness()
        {
            return Environment.Is64BitProcess ? "64 bit" : "32 bit";
        }
    }

    public class AccountData
    {
        public string APIKey { get; set; }
        public bool IsTracked { get; set; }
        public string LoginURL { get; set; }
    }

    /// <summary>
    /// GetFileLocation only tests for EvraZo, so any other value, including an undefined cast
    /// number, uses the ZenvaNo file.
    /// </summary>
    public enum PluginVender
    {
        EvraZo = 0,
        ZenvaNo = 1
    }

}
