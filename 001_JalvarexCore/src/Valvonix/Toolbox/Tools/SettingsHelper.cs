/*
 * Keeps string settings in an in-memory dictionary that is read from and written to a JSON file.
 * Load must be called before any other member, because the dictionary is null until then. A
 * missing file or folder yields empty settings without logging; other read errors are logged and
 * also yield empty settings. Save writes the whole dictionary, or deletes the file when it is
 * empty.
 */
using System;
using Valvonix.Toolbox.Services;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using MvvmCross.Logging;

namespace Valvonix.Toolbox.Tools
{
    public class SettingsHelper
    {
        private readonly string settingsFile;
        private readonly IMvxLog log;

        private Dictionary<string, string> settings;

        public SettingsHelper(string settingsFile, IMvxLog logger)
        {
            this.settingsFile = settingsFile;
            this.log = logger;
        }

        /// <summary>
        /// Puts settings.json in the folder returned by GetLibraryFolder.
        /// </summary>
        public static string DefaultSettingFile(IHardwareInfo hwInfo)
        {
            return Path.Combine(hwInfo.GetLibraryFolder(), "settings.json");
        }

        public bool IsEmpty => settings.Count == 0;
        public string GetValue(string key, string defaultValue = null)
        {
            string value;
            return !settings.TryGetValue(key, out value) ? defaultValue : value;
        }

        public void AddOrUpdateValue(string key, string value)
        {
            // A null value removes the key, so null is never stored.
            if (value == null) { settings.Remove(key); return; }

            settings[key] = value;
        }

        public void DeleteValue(string key)
        {
            settings.Remove(key);
        }
        
        /// <summary>
        /// Returns this for chaining, as in new SettingsHelper(file, log).Load().
        /// </summary>
        public SettingsHelper Load()
        {
            settings = LoadSettings();
            return this;
        }

        public bool Save()
        {
            try
            {
                // When no settings remain, the file is deleted instead of writing "{}".
                if (settings.Count == 0)
                    File.Delete(settingsFile);
                else
                    File.WriteAllText(settingsFile, JsonConvert.SerializeObject(settings));
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false instead of thrown.
                log.Error($"SaveSettings failed: {ex.ToLongString()}");
                return false;
            }

        }
        
        private Dictionary<string, string> LoadSettings()
        {
            try
            {
                // A file containing only "null" deserializes to null and becomes an empty
                // dictionary.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(settingsFile, Encoding.UTF8)) ?? new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                // A missing file or folder just means nothing was saved yet, so it is not logged.
                if (!(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException))
                    log.Error($"LoadSettings failed: {ex.ToLongString()}");
            }
            return new Dictionary<string, string>();
        }
    }
}
