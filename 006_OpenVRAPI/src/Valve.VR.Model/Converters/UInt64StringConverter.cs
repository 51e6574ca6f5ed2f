/*
 * Newtonsoft.Json converter for ulong and ulong? properties. It reads a JSON string or a number
 * and always writes the value back as a decimal string in the invariant culture.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Valve.VR.Model.Converters
{
    /// <summary>
    /// SteamVR writes 64-bit ids as strings: reads a string or a number, writes a string.
    /// </summary>
    public class UInt64StringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
            => objectType == typeof(ulong) || objectType == typeof(ulong?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives 0 for a plain ulong and null for ulong?.
            if (reader.TokenType == JsonToken.Null)
                return objectType == typeof(ulong) ? 0UL : null;
            // A string such as "12345" is parsed and an integer token is converted; a negative or
            // non-numeric value throws.
            return Convert.ToUInt64(reader.Value, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(((ulong)value).ToString(CultureInfo.InvariantCulture));
        }
    }
}
