using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CLCore.Models;
using Newtonsoft.Json;

namespace CLCore
{
    /// <summary>
    /// Settings, translations and the log, all kept in the program folder.
    /// </summary>
    public static class Core
    {
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoaderConfig.json");
        private static Dictionary<string, string> _texts;

        public static LoaderConfig LoadLoaderConfig()
        {
            if (!File.Exists(ConfigPath))
            {
                return new LoaderConfig();
            }
            return JsonConvert.DeserializeObject<LoaderConfig>(File.ReadAllText(ConfigPath));
        }

        public static void SaveLoaderConfig(LoaderConfig config)
        {
            File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(config, Formatting.Indented));
        }

        /// <summary>
        /// The text for key in the language file of the current UI culture, read once; the
        /// fallback when the file or the key is missing.
        /// </summary>
        public static string TranslateText(string key, string fallback)
        {
            if (_texts == null)
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages",
                    CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + ".json");
                _texts = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }
            return _texts.TryGetValue(key, out var text) ? text : fallback;
        }

        public static class LogWritter
        {
            private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt");

            public static void Write(string text)
            {
                File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
    }
}
