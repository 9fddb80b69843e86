/*
 * Both methods round-trip the dictionary through JSON text using Newtonsoft.Json's default
 * settings.
 */
using System.Collections.Generic;
using DORTALOR.Api.Model;
using Newtonsoft.Json;

namespace MinionAPI
{
    public class SettingsHelper
    {
        public static string serialize(Dictionary<string, ProductSettings> lookup)
        {
            return JsonConvert.SerializeObject(lookup);
        }

        public static Dictionary<string, ProductSettings> deserialize(string input)
        {
            // JSON text "null" returns null rather than an empty dictionary, and a null input
            // string throws.
            return JsonConvert.DeserializeObject<Dictionary<string, ProductSettings>>(input);
        }
    }
}
