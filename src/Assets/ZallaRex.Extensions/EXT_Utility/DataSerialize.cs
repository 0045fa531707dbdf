/// <summary>
/// ZallaRex.Extensions
/// -> Utility : Data Serialization (Json, with type names)
/// </summary>
using System.IO;
using Newtonsoft.Json;

namespace ZallaRex.Utility
{
    public static class DataSerialize
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public static void SaveData(object Data, string Path)
        {
            File.WriteAllText(Path, JsonConvert.SerializeObject(Data, Settings));
        }

        /// <summary> The saved object, null when there is no file. </summary>
        public static object LoadData(string Path)
        {
            if (!File.Exists(Path)) return null;
            return JsonConvert.DeserializeObject(File.ReadAllText(Path), Settings);
        }
    }
}
