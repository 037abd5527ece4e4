/*
 * A Json.NET converter for store-key strings. On write, each value is compressed unless it is
 * already compressed. On read, compressed values are decompressed and all others are returned
 * unchanged.
 */
using System;
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Helpers;

namespace MELDADEX.Communication.Flash.Extensions;

public class EncryptedStoreKeyJsonConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(string);
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		var connectionString = (string?)reader.Value;

		// Uncompressed stored values are handed back as read, so plain and compressed keys can
		// coexist.
		if (DataStringHelper.IsCompressed(connectionString))
		{
			return DataStringHelper.Decompress(connectionString);
		}

		return connectionString;
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		var entry = (string?)value;

		// This check keeps an already compressed value from being compressed a second time.
		if (!DataStringHelper.IsCompressed(entry))
		{
			var compressed = DataStringHelper.Compress(entry);
			writer.WriteValue(compressed);
			return;
		}

		writer.WriteValue(entry);
	}
}
