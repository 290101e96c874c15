/*
 * Deserializes AvailableCombo only. Because CanWrite is false, the serializer writes the type in
 * its normal way and never reaches WriteJson.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty.Converters
{
    /// <summary>
    /// Reads an available combo by filling a new instance from the JSON object.
    /// </summary>
    public sealed class AvailableComboConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(AvailableCombo);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var combo = new AvailableCombo();
            // Populate fills the existing instance without looking up a converter for it.
            // Deserialize on the same type would enter this converter again.
            serializer.Populate(reader, combo);
            return combo;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
