/*
 * Converts between application models and Firestore data by round-tripping through JSON text with
 * Newtonsoft.Json. Snapshots become models, and models become nested dictionaries, lists and
 * primitive values that the Firestore client can store.
 */
using System;
using System.Linq;
using Google.Cloud.Firestore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenraLin.Backend.Firebase.Firestore
{
    public static class FirestoreExtensions
	{
        public static T ToModel<T>(this DocumentSnapshot snapshot)
        {

            // The converter writes Timestamp fields as DateTime values, so model properties can be
            // declared as DateTime.
            return JsonConvert.DeserializeObject<T>(
                    JsonConvert.SerializeObject(
                        snapshot.ToDictionary(),
                        new FirestoreTimestampConverter())
                   );
        }

        public static object ToFirestore<T>(this T value)
        {
            return ToObject(JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value)));
        }
        static object ToObject(object requestObject)
        {
            switch (requestObject)
            {
                case JObject o:
                    // Recurses into each value, so {"Tags":["x"]} becomes a dictionary whose Tags
                    // entry is a List holding "x".
                    return o
                        .Properties().ToDictionary(j => j.Name, j => ToObject(j.Value));
                case JArray a:
                    return a.Select(ToObject).ToList();
                case JValue v:
                    return v.Value;
                default:
                    throw new Exception($"Unsupported type: {requestObject.GetType()}");

            }
        }
    }
}
