/*
 * Lets ToModel serialize Firestore Timestamp values as DateTime JSON so that models can declare
 * DateTime fields; it works in one direction only.
 */
using System;
using Google.Cloud.Firestore;
using Newtonsoft.Json;

namespace RenraLin.Backend.Firebase.Firestore
{
    public class FirestoreTimestampConverter : JsonConverter<Timestamp>
    {
        /// <summary>
        /// ToModel passes this converter only to SerializeObject, so this path is not reached
        /// there.
        /// </summary>
        public override Timestamp ReadJson(JsonReader reader, Type objectType, Timestamp existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
        public override void WriteJson(JsonWriter writer, Timestamp value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToDateTime());
        }
    }
}
