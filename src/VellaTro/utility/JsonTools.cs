/*
 * Converts between objects, JSON text and JObjects with two serializers: Newtonsoft.Json for
 * output that skips nulls and for reading single fields from a JObject, and
 * DataContractJsonSerializer for contract-based round trips through a UTF-8 memory stream. The
 * helpers are independent statics and share no state.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
namespace VellaTro.utility {
    /// <summary>
    /// Json数据转化工具
    /// </summary>
    public class JsonTools {
        /// <summary>
        /// Presence is checked by key alone, so a key that exists is always converted to T and
        /// never replaced by defVal.
        /// </summary>
        static public T Get<T>(JObject instJo,string key,T defVal) {
            if (instJo.ContainsKey(key))
                return instJo[key].Value<T>();
            return defVal;
        }

        /// <summary>
        /// When the key is missing, dstVar keeps whatever the caller put in it, so that prior value
        /// serves as the default.
        /// </summary>
        static public bool TryGet<T>(JObject instJo,string key,ref T dstVar) {
            if (instJo.ContainsKey(key)) {
                dstVar = instJo[key].Value<T>();
                return true;
            }
            return false;
        }

        #region Newtonsoft.

        /// <summary>
        /// Properties whose value is null are left out of the output; isFormat only adds
        /// indentation.
        /// </summary>
        static public string Obj2Json(object obj, bool isFormat= false) {
            JsonSerializerSettings settings = new JsonSerializerSettings() {
                NullValueHandling = NullValueHandling.Ignore 
            };
            if(isFormat) {
                settings.Formatting = Formatting.Indented;
            }
            return JsonConvert.SerializeObject(obj, settings);
        }

        static public T JsonToObject<T>(string s) {
            return JsonConvert.DeserializeObject<T>(s);
        }

        static public JObject String2Json(string s) {
            // The cast throws InvalidCastException when the text is a JSON array or scalar rather
            // than an object.
            return (JObject)JsonConvert.DeserializeObject(s);
        }

        #endregion

        #region DataContractJsonSerializer.
        public static T JsonDeserialize<T>(string json) {
            // T needs a parameterless constructor because an instance is created only so its
            // runtime type can be passed to the serializer.
            T obj = Activator.CreateInstance<T>();
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json))) {
                return  (T)new DataContractJsonSerializer(obj.GetType()).ReadObject(ms);
            }
        }

        /// <summary>
        /// 得到某对象的JSON字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string JsonSerializer<T>(T t) {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream()) {
                ser.WriteObject(ms, t);
                // The stream bytes are decoded as UTF-8 so the text matches what ReadObject in
                // JsonDeserialize expects.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
        #endregion

    }
}
