/*
 * Builds a ZalnevanAccount from JSON by loading the whole object, reading each property by its
 * exact name and passing the values to the constructor; writing is left to the serializer's
 * default handling.
 */
using ZalnevanAccount = Zalnevan.Core.Models.ZalnevanAccount;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using static Zalnevan.Core.Enums;

namespace Zalnevan.Core.JSONConverters
{
    public class ZalnevanAccountJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => (objectType == typeof(ZalnevanAccount));

        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            JObject zalnevanAccountObject = JObject.Load(reader);

            var Guid = (string)zalnevanAccountObject["Guid"];
            var Email = (string)zalnevanAccountObject["Email"];
            var Name = (string)zalnevanAccountObject["Name"];
            var Surname = (string)zalnevanAccountObject["Surname"];
            var Password = (string)zalnevanAccountObject["Password"];
            var IdToken = (string)zalnevanAccountObject["IdToken"];
            // Type must hold an integer; any integer becomes a UserProfileType without a range
            // check.
            var Type = (UserProfileType)(int)zalnevanAccountObject["Type"];
            var FirebaseToken = (string)zalnevanAccountObject["FirebaseToken"];

            // Arguments follow the constructor's order, not the order the properties are read in.
            return new ZalnevanAccount(Email, Password, IdToken, Type, Guid, Name, Surname, FirebaseToken);
        }

        /// <summary>
        /// Returning false means the serializer never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) { }
    }
}
