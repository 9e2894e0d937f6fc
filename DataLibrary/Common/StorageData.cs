/*
 * Wraps Newtonsoft.Json conversion in Task.Run so the work runs on a thread-pool thread and
 * callers await it. The byte variants encode the JSON text as UTF-8, and the string variants pass
 * the text through unchanged.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Text;

namespace DataLibrary.Common
{
    public class StorageData
    {
        public static async Task<T> Deserialize<T>(byte[] json)
        {
            return await Task.Run<T>(() =>
            {
                // A null array throws inside the task, so the awaiting caller receives that
                // exception.
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(json, 0, json.Length));
            });
        }

        public static async Task<byte[]> Serialize(object instance)
        {
            return await Task.Run<byte[]>(() =>
            {
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(instance));
            });
        }

        public static async Task<T> DeserializeFromString<T>(string data)
        {
            return await Task.Run<T>(() =>
            {
                return JsonConvert.DeserializeObject<T>(data);
            });
        }

        public static async Task<string> SerializeToString(object instance)
        {
            return await Task.Run<string>(() =>
            {
                return JsonConvert.SerializeObject(instance);
            });
        }
    }
}
