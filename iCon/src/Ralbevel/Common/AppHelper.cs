/*
 * Provides one shared object that reads the executing assembly's company, title and description
 * attributes and an installer version from install.xml beside the program, then opens or creates
 * the key Software\<company>\<title> under HKEY_CURRENT_USER. Folder helpers build paths under the
 * per-user or all-users application data folder from the same company and title, and can create
 * them. Typed registry getters and setters go through two private helpers that work either on that
 * root key or on a named subkey of it. Getters fall back to a default on any failure, while
 * setters let errors reach the caller. The root key stays open for the object's lifetime and is
 * closed by the finalizer.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace Ralbevel.Common
{
    class AppHelper
    {
        /// <summary>
        /// Built once, on first use of the class; the constructor is private, so every caller
        /// shares this object and its open registry key.
        /// </summary>
        public static readonly AppHelper Instance = new AppHelper();

        private string company;
        private string title;
        /// <summary>
        /// Filled from the assembly description attribute; it stays null when that attribute is
        /// absent.
        /// </summary>
        private string productID;

        private string registryPath;
        private string installerVersion;
        /// <summary>
        /// Owned by this object: opened in the constructor and closed only in the finalizer. The
        /// private helpers reuse it and close only the subkeys they open themselves.
        /// </summary>
        private RegistryKey currentUserRegistryKey;

        private AppHelper()
        {
            var companyAttribute = (System.Reflection.AssemblyCompanyAttribute)System.Reflection.AssemblyCompanyAttribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCompanyAttribute));
            // Each attribute is optional; a missing one leaves its field null, and that value then
            // flows into the folder paths and the registry path.
            if (companyAttribute != null) company = companyAttribute.Company;

            var titleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Reflection.AssemblyTitleAttribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            if (titleAttribute != null) title = titleAttribute.Title;

            var descriptionAttribute = (System.Reflection.AssemblyDescriptionAttribute)System.Reflection.AssemblyDescriptionAttribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute));
            if (descriptionAttribute != null) productID = descriptionAttribute.Description;

            string configPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.xml");
            // A missing install.xml leaves installerVersion null.
            if (File.Exists(configPath))
            {
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(configPath);

                    var root = xmlDoc.DocumentElement;
                    if (root != null)
                    {
                        try
                        {
                            // When the Version/@Value node is absent, SelectSingleNode returns
                            // null and .Value throws; the inner catch turns that into a null
                            // version. The outer catch does the same for an unreadable or
                            // malformed file.
                            installerVersion = root.SelectSingleNode("/InstallData/Version/@Value").Value;
                        }
                        catch (Exception)
                        {}
                    }
                }
                catch (Exception)
                {}
            }

            // With company "<company>" and title "<title>" this gives Software\<company>\<title>,
            // a path relative to HKEY_CURRENT_USER.
            registryPath = string.Format("Software\\{0}\\{1}", company, title);
            // Created on the first start, so the Set and Get methods below have a key to use.
            currentUserRegistryKey = Registry.CurrentUser.CreateSubKey(registryPath);
        }

        ~AppHelper()
        {
            // Instance keeps the object reachable, so this runs only when the application domain
            // is torn down.
            if (currentUserRegistryKey != null) currentUserRegistryKey.Close();
        }


        /// <summary>
        /// The Version/@Value of install.xml, or null (Window1 hands it on as sAPPINSTALL_VERSION).
        /// </summary>
        public string InstallerVersion
        {
            get { return installerVersion; }
        }

        /// <summary>
        /// "Software\&lt;company&gt;\&lt;title&gt;" under HKCU (Window1's g_sAppRegKey).
        /// </summary>
        public string RegistryPath
        {
            get { return registryPath; }
        }


        #region Folders

        public string GetUserProgramDataFolder(string subfolder = null, bool create = false)
        {
            return GetFolderPath(Environment.SpecialFolder.ApplicationData, subfolder, create);
        }

        public string GetCommonProgramDataFolder(string subfolder = null, bool create = false)
        {
            return GetFolderPath(Environment.SpecialFolder.CommonApplicationData, subfolder, create);
        }

        /// <summary>
        /// The result is &lt;special folder&gt;\&lt;company&gt;\&lt;title&gt;, plus \subfolder when
        /// one is given. For example, ApplicationData with "Logs" gives
        /// ...\&lt;company&gt;\&lt;title&gt;\Logs. A null or empty subfolder adds nothing. With
        /// create set, CreateDirectory also makes any missing parent folders.
        /// </summary>
        private string GetFolderPath(Environment.SpecialFolder folder, string subfolder = null, bool create = false)
        {
            string appDataFolder = Path.Combine(Environment.GetFolderPath(folder), company);
            appDataFolder = Path.Combine(appDataFolder, title);
            if (!string.IsNullOrEmpty(subfolder))
            {
                appDataFolder = Path.Combine(appDataFolder, subfolder);  
            }
            if (create && !Directory.Exists(appDataFolder)) Directory.CreateDirectory(appDataFolder);
            return appDataFolder;
        }

        #endregion


        #region Registry Access

        private object GetRegistyValue(string section, string key, RegistryValueKind registryValueKind, object defaultValue = null)
        {
            try
            {
                // A null section reads from the root key itself. Any other section is opened
                // through CreateSubKey, so reading a section that does not exist creates it empty.
                var keySection = section == null ? currentUserRegistryKey : currentUserRegistryKey.CreateSubKey(section);
                try
                {
                    // GetValueKind throws for a value that does not exist, and the outer catch
                    // turns that into defaultValue. A value stored with a different kind also
                    // yields defaultValue instead of being converted.
                    if (keySection.GetValueKind(key) == registryValueKind)
                    {
                        return keySection.GetValue(key, defaultValue);
                    }
                }
                finally
                {
                    // Subkeys opened here are closed after each call; the shared root key must
                    // stay open.
                    if (keySection != null && keySection != currentUserRegistryKey) keySection.Close();
                }
            }
            catch (Exception)
            {}
            return defaultValue;
        }

        private void SetRegistyValue(string section, string key, RegistryValueKind registryValueKind, object value)
        {
            // A failure (no root key, access denied) reaches the caller, so a value that was not
            // written is never taken as saved.
            var keySection = section == null ? currentUserRegistryKey : currentUserRegistryKey.CreateSubKey(section);
            try
            {
                // Passing the kind explicitly stores the value with that registry type, whatever
                // was stored under the name before.
                keySection.SetValue(key, value, registryValueKind);
            }
            finally
            {
                if (keySection != null && keySection != currentUserRegistryKey) keySection.Close();
            }
        }


        public string[] GetRegistyMultiString(string section, string key, string[] defaultValue = null)
        {
            return GetRegistyValue(section, key, RegistryValueKind.MultiString, defaultValue) as string[];
        }

        /// <summary>
        /// BinarySearch needs the sorted order, so the entries are sorted first. A missing or
        /// unreadable value counts as not present.
        /// </summary>
        public bool ExistsInRegistyMultiString(string section, string key, string value)
        {
            var entries = GetRegistyMultiString(section, key);
            if (entries == null) return false;
            
            Array.Sort(entries);
            var index = Array.BinarySearch(entries, value);
            if (index >= 0) return true;

            return false;
        }

        /// <summary>
        /// Adds the value only if it is absent; when it is already there, nothing is written. The
        /// entries are sorted for the search, so what is written back is the old entries in sorted
        /// order followed by the new one. For example, {"b","a"} plus "c" is stored as
        /// {"a","b","c"}, and {"b","c"} plus "a" is stored as {"b","c","a"}.
        /// </summary>
        public void AddRegistyMultiString(string section, string key, string value)
        {
            var entries = GetRegistyMultiString(section, key);
            if (entries != null)
            {
                Array.Sort(entries);
                var index = Array.BinarySearch(entries, value);
                if (index >= 0) return;
                Array.Resize(ref entries, entries.Length + 1);
                entries[entries.Length - 1] = value;
            }
            else
            {
                entries = new string[1] { value };
            }

            SetRegistyValue(section, key, RegistryValueKind.MultiString, entries);
        }

        public string GetRegistyString(string section, string key, string defaultValue = null)
        {
            return GetRegistyValue(section, key, RegistryValueKind.String, defaultValue) as string;
        }

        public void SetRegistyString(string section, string key, string value)
        {
            SetRegistyValue(section, key, RegistryValueKind.String, value);
        }

        public int GetRegistyInt(string section, string key, int defaultValue = 0)
        {
            // The default is boxed as an int and a stored DWORD also comes back as an int, so this
            // cast succeeds on every path, including the fallback.
            return (int)GetRegistyValue(section, key, RegistryValueKind.DWord, defaultValue);
        }

        public void SetRegistyInt(string section, string key, int value)
        {
            SetRegistyValue(section, key, RegistryValueKind.DWord, value);
        }

        #endregion
    }
}
