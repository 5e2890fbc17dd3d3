/*
 * Serializes any object to indented JSON and writes it to a file next to a given spreadsheet,
 * under a name built from a prefix and the spreadsheet's name.
 */
using System.IO;
using Newtonsoft.Json;

namespace TELTAFEN.Helpers.Savers
{
    internal static class JSONSaver
    {
        public static void SaveJSON(object collection, FileInfo info, string prefix = "")
        {
            string jsonString = JsonConvert.SerializeObject(collection, Formatting.Indented);
            // For data.xlsx with prefix rooms, this gives rooms_data.json in the same folder, and
            // the empty default prefix gives _data.json; every occurrence of xlsx in the name is
            // replaced.
            string path = $"{info.Directory.FullName}\\{prefix}_{info.Name.Replace("xlsx", "json")}";
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.WriteLine(jsonString);
            }
        }
    }
}
