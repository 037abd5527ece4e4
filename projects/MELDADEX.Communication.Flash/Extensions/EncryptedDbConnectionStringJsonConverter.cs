/*
 * A Json.NET converter for string properties holding database connection strings. On write, a
 * value that parses as a connection string is stored compressed, and anything else is written
 * unchanged. On read, a value that already parses is returned as is, a compressed value is
 * decompressed, and any other value passes through.
 */
using System;
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Helpers;

namespace MELDADEX.Communication.Flash.Extensions;

public class EncryptedDbConnectionStringJsonConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(string);
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		var connectionString = (string?)reader.Value;
		// A plain connection string is returned before the compression check, so uncompressed
		// stored values read the same as compressed ones.
		if (IsConnectionStringValid(connectionString))
		{
			return connectionString;
		}

		if (DataStringHelper.IsCompressed(connectionString))
		{
			return DataStringHelper.Decompress(connectionString);
		}
		return connectionString;
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		var connectionString = (string?)value;
		if (IsConnectionStringValid(connectionString))
		{
			// The null-forgiving operator holds because a valid string is never null or empty.
			var compressed = DataStringHelper.Compress(connectionString!);
			writer.WriteValue(compressed);
			return;
		}
		writer.WriteValue(connectionString);
	}

	/// <summary>
	/// Returns false when DbConnectionStringBuilder throws ArgumentException on malformed key/value
	/// syntax, and also when the parsed result is empty.
	/// </summary>
	public bool IsConnectionStringValid(string? connectionString)
	{
		try
		{
			var conn = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
			return !string.IsNullOrEmpty(conn.ConnectionString);
		}
		catch (ArgumentException)
		{
			return false;
		}
	}
}
