/*
 * Converts objects to and from JSON with DataContractJsonSerializer, through either files or
 * in-memory strings. The file methods swallow failures: Serialize only logs, and Deserialize logs
 * and returns default(T). The string methods let exceptions reach the caller, and ExecuteRequest
 * in WebUtilities catches them.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Autodesk.SmartMonkey.Utility
{
    public class JsonUtilities
    {
        public static void Serialize<T>(string fileName, T obj)
        {
            try
            {
                using (MemoryStream s = new MemoryStream())
                {
                    // Uses the runtime type, so a derived object is written with its own members.
                    // A null obj throws here and is only logged.
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                    serializer.WriteObject(s, obj);
                    File.WriteAllBytes(fileName, s.ToArray());
                }
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(JsonUtilities), ex.Message, null);
            }

        }

        public static T Deserialize<T>(string fileName)
        {
            T obj = default(T);
            try
            {

                using(Stream s = File.Open(fileName, FileMode.Open))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                    // A missing file or malformed JSON is logged with just the exception message,
                    // and default(T) is returned, which is null for reference types.
                    obj = (T)serializer.ReadObject(s);
                }
                
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(JsonUtilities), ex.Message, null);
            }
            return obj;

        }

        public static string ObjToJson<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            string serializerResult = string.Empty;

            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                // The serializer writes UTF-8, so the bytes are decoded as UTF-8.
                serializerResult = Encoding.UTF8.GetString(ms.ToArray());
            }

            return serializerResult;
        }


        public static T JsonToObj<T>(string json)
        {
            T obj;
            // The string is encoded as UTF-16 through Encoding.Unicode. DataContractJsonSerializer
            // detects UTF-16 input, so this still reads what ObjToJson produced.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                obj = (T)serializer.ReadObject(ms);
            }
            return obj;
        }
    }
}
