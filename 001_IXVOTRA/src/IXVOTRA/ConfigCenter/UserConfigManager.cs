/*
 * Each getter returns one section of the user settings by reading and parsing the whole JSON file
 * again, so every call sees the file's current contents and gets a fresh object.
 */
using IXVOTRA.ConfigCenter.Config;
using System.Text.Json;

namespace IXVOTRA.ConfigCenter
{
    /// <summary>
    /// Reads UserConfig.json from the program's folder at each call; defaults when it is missing.
    /// </summary>
    public static class UserConfigManager
    {
        private static UserConfig Load()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "UserConfig.json");
            if (!File.Exists(path))
                return new UserConfig();
            // Malformed JSON makes Deserialize throw JsonException out to the getter's caller.
            return JsonSerializer.Deserialize<UserConfig>(File.ReadAllText(path));
        }

        public static PersonalizationConfig GetPersonalizationConfig()
        {
            return Load().Personalization;
        }

        public static GPIBConfig GetGPIBConfig()
        {
            return Load().GPIB;
        }

        public static WLANConfig GetWALNConfig()
        {
            return Load().WLAN;
        }

        public static RS232Config GetRS232Config()
        {
            return Load().RS232;
        }
    }
}
