// Stand-in for the game's SimpleJson2; hands on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace SimpleJson2 {
    public static class SimpleJson2 {
        public static string SerializeObject(object _obj) {
            return JsonConvert.SerializeObject(_obj);
        }

        public static T DeserializeObject<T>(string _json) {
            return JsonConvert.DeserializeObject<T>(_json);
        }
    }
}
