// Small working replacement for the maker's registry settings (Bloomberg.Util). There is no
// registry here: each setting is a "name=value" line of a small per-user settings file, and an
// unset one reads as its default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Bloomberg.Util
{
    public enum EmsxSystemSetting
    {
        Beta,
        Prod
    }

    public static class RegistrySettings
    {
        public static readonly Setting<string> EmsxSystemDefaultTeamView = new Setting<string>("EmsxSystemDefaultTeamView", "");
        public static readonly Setting<bool> EmsxSystemEnableTeamView = new Setting<bool>("EmsxSystemEnableTeamView", false);
        public static readonly Setting<bool> EmsxSystemCaseSensitiveFields = new Setting<bool>("EmsxSystemCaseSensitiveFields", false);
        public static readonly Setting<EmsxSystemSetting> EmsxSystem = new Setting<EmsxSystemSetting>("EmsxSystem", EmsxSystemSetting.Beta);
        public static readonly Setting<int> EmsxSystemDefaultDelayInSeconds = new Setting<int>("EmsxSystemDefaultDelayInSeconds", 0);
    }

    public static class ApiRegistrySettings
    {
        public static readonly Setting<bool> IsDisabledForDRQS68442534 = new Setting<bool>("IsDisabledForDRQS68442534", false);
    }

    public class Setting<T>
    {
        readonly string m_name;
        readonly T m_default;

        public Setting(string name, T defaultValue)
        {
            m_name = name;
            m_default = defaultValue;
        }

        public T Value
        {
            get
            {
                string text = SettingsFile.Read(m_name);
                if (text == null)
                {
                    return m_default;
                }
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), text);
                }
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            set
            {
                SettingsFile.Write(m_name, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }

    public static class SettingsFile
    {
        static readonly object sm_lock = new object();

        /// <summary>
        /// The per-user file, in the user's application data folder.
        /// </summary>
        public static string Path { get; set; } = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Talrotro", "EMSX", "settings.txt");

        internal static string Read(string name)
        {
            string value;
            return ReadAll().TryGetValue(name, out value) ? value : null;
        }

        internal static void Write(string name, string value)
        {
            lock (sm_lock)
            {
                Dictionary<string, string> settings = ReadAll();
                settings[name] = value;
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
                File.WriteAllLines(Path, settings.Select(s => s.Key + "=" + s.Value));
            }
        }

        static Dictionary<string, string> ReadAll()
        {
            lock (sm_lock)
            {
                var settings = new Dictionary<string, string>();
                if (File.Exists(Path))
                {
                    foreach (string line in File.ReadAllLines(Path))
                    {
                        int separator = line.IndexOf('=');
                        if (separator > 0)
                        {
                            settings[line.Substring(0, separator)] = line.Substring(separator + 1);
                        }
                    }
                }
                return settings;
            }
        }
    }
}
