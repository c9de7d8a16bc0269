/*
 * Keeps a few launcher settings as "key:value" lines in a file under the local application data
 * folder. Each Load method reads one key and returns a fixed default when the key is missing or
 * reading throws. Each Save method rewrites the whole file with one key changed, and any error is
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalvoTia
{
    internal static class LauncherUserPreferences
    {
        private const string ShowEventsKey = "ShowEventsOnGameStart";
        private const string EventsShownOnGameStartKey = "EventsShownOnGameStart";
        private const string LastSeenNewsKey = "LastSeenNews";

        /// <summary>
        /// Every access creates the folder if it is missing, so both reading and writing can assume
        /// it exists.
        /// </summary>
        private static string PreferencesFile
        {
            get
            {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalvoTia");
                Directory.CreateDirectory(directory);
                return Path.Combine(directory, "launcher_preferences.if");
            }
        }

        public static bool LoadShowEventsOnGameStart()
        {
            try
            {
                if (TryReadPreference(ShowEventsKey, out var value))
                    return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
            }

            return true;
        }

        public static void SaveShowEventsOnGameStart(bool enabled)
        {
            try
            {
                SavePreference(ShowEventsKey, enabled ? "1" : "0");
            }
            catch
            {
            }
        }

        public static bool LoadEventsShownOnGameStart()
        {
            try
            {
                if (TryReadPreference(EventsShownOnGameStartKey, out var value))
                    return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
            }

            return false;
        }

        public static void SaveEventsShownOnGameStart()
        {
            try
            {
                SavePreference(EventsShownOnGameStartKey, "1");
            }
            catch
            {
            }
        }

        public static string LoadLastSeenNews()
        {
            try
            {
                if (TryReadPreference(LastSeenNewsKey, out var value))
                    return value;
            }
            catch
            {
            }

            return "";
        }

        public static void SaveLastSeenNews(string? signature)
        {
            try
            {
                SavePreference(LastSeenNewsKey, signature ?? "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keys match without regard to case, and the first matching line wins. The split is on the
        /// first colon only, so "LastSeenNews: a:b" yields "a:b".
        /// </summary>
        private static bool TryReadPreference(string key, out string value)
        {
            value = "";
            if (!File.Exists(PreferencesFile))
                return false;

            foreach (var line in File.ReadAllLines(PreferencesFile))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                var parts = line.Split(':', 2);
                if (parts.Length == 2 &&
                    parts[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    value = parts[1].Trim();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Existing lines are loaded into a case-insensitive map, so for a duplicated key the last
        /// line wins. The file is then rewritten from the map, which drops blank lines and lines
        /// without a colon.
        /// </summary>
        private static void SavePreference(string key, string value)
        {
            var preferences = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(PreferencesFile))
            {
                foreach (var line in File.ReadAllLines(PreferencesFile))
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    var parts = line.Split(':', 2);
                    if (parts.Length == 2)
                        preferences[parts[0].Trim()] = parts[1].Trim();
                }
            }

            preferences[key] = value;
            File.WriteAllLines(PreferencesFile, preferences.Select(pair => pair.Key + ":" + pair.Value));
        }
    }
}
