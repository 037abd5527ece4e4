using System;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Extensions;

namespace MELDADEX.Framework.Helpers;

public static class SqlValueHelper
{
	/// <summary>
	/// Gets the sql db type.
	/// </summary>
	/// <param name="type">The type.</param>
	/// <returns></returns>
	public static SqlDbType GetSqlDbType( this Type type )
	{
		// The checks compare exact types, so nullable forms such as int? and enum types fall
		// through to NVarChar.
		if ( type == typeof(byte) )
			return SqlDbType.TinyInt;

		if ( type == typeof(short) )
			return SqlDbType.SmallInt;

		if ( type == typeof(int) )
			return SqlDbType.Int;

		if ( type == typeof(long) )
			return SqlDbType.BigInt;

		// Byte arrays map to Image. GetStringValue, by contrast, writes byte arrays out as a
		// timestamp number.
		if ( type == typeof(byte[]) )
			return SqlDbType.Image;

		if ( type == typeof(bool) )
			return SqlDbType.Bit;

		if ( type == typeof(DateTime) )
			return SqlDbType.DateTime2;

		if ( type == typeof(DateTimeOffset) )
			return SqlDbType.DateTimeOffset;

		// decimal maps to Money, so stored values take Money's range and four fractional digits.
		if ( type == typeof(decimal) )
			return SqlDbType.Money;

		if ( type == typeof(float) )
			return SqlDbType.Real;

		// SQL Float is the 8-byte type, so double maps to Float and float to Real.
		if ( type == typeof(double) )
			return SqlDbType.Float;

		if ( type == typeof(TimeSpan) )
			return SqlDbType.Time;

		if ( type == typeof( Guid ) )
			return SqlDbType.UniqueIdentifier;

		//default it as string
		return SqlDbType.NVarChar;
	}

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <param name="dbType">Type of the database.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public static object GetValue( SqlDbType dbType, string value )
    {
        // Only null becomes DBNull. An empty string still goes through the switch and is parsed by
        // the column type.
        if ( value == null )
            return DBNull.Value;

        switch ( dbType )
        {
            case SqlDbType.UniqueIdentifier:
                // A blank value gives Guid.Empty instead of throwing in the Guid constructor.
                if ( string.IsNullOrWhiteSpace( value ) )
                    return Guid.Empty;

                return new Guid( value );

            case SqlDbType.Timestamp:
                // The text is parsed as an unsigned 64-bit number and reversed to
                // most-significant-byte first. For example, "1" gives 00 00 00 00 00 00 00 01 on a
                // little-endian machine, which mirrors TimeStampToULong.
                var timestampBytes = BitConverter.GetBytes( (ulong)Convert.ChangeType( value, TypeCode.UInt64 ) );
                Array.Reverse( timestampBytes );
                return new SqlBinary( timestampBytes );

            case SqlDbType.Xml:
                return new SqlXml( new MemoryStream( Encoding.UTF8.GetBytes( value ) ) );

            case SqlDbType.Float:
            case SqlDbType.Real:
	            // Real is parsed the same way as Float and comes back as a double, not a float.
	            return Convert.ToDouble( ToDouble( value ), SQLCultureInfo );

            case SqlDbType.Decimal:
            case SqlDbType.Money:
            case SqlDbType.SmallMoney:
                return Convert.ToDecimal( ToDecimal( value ), SQLCultureInfo );
			
            // These parse with the en-US culture. Out-of-range text throws, for example "40000"
            // for SmallInt.
            case SqlDbType.SmallInt:
                return Convert.ToInt16( value, SQLCultureInfo );

            case SqlDbType.Int:
                return Convert.ToInt32( value, SQLCultureInfo );

            case SqlDbType.BigInt:
                return Convert.ToInt64( value, SQLCultureInfo );

            case SqlDbType.Bit:
                // True only for "1" or "true" in any case with surrounding spaces: " TRUE " gives
                // true, while "yes" or "0" gives false.
                return value == "1" || value.ToLower().Trim() == "true";

            case SqlDbType.NChar:
                // NChar is returned unchanged because the default branch would convert to Char via
                // GetTypeCode, which fails on any string longer than one character.
                return value;

            default:
                // Types whose code is String, such as DateTime2, Date or NVarChar, come back as
                // the same text. TinyInt becomes a byte and DateTime is parsed with the en-US
                // culture.
                return Convert.ChangeType( value, GetTypeCode( dbType ), SQLCultureInfo );
        }
    }

	/// <summary>
	/// Gets the type.
	/// </summary>
	/// <param name="dbType">Type of the database.</param>
	/// <returns></returns>
	public static Type GetType( SqlDbType dbType )
	{
		// This is not an exact inverse of GetSqlDbType: Time maps to DateTime here, while TimeSpan
		// maps to Time there.
		switch ( dbType )
		{
			case SqlDbType.BigInt:
				return typeof(Int64);

			case SqlDbType.Binary:
			case SqlDbType.Image:
			case SqlDbType.Timestamp:
			case SqlDbType.VarBinary:
				return typeof(Byte[]);

			case SqlDbType.Bit:
				return typeof(Boolean);

			case SqlDbType.Char:
			case SqlDbType.NChar:
			case SqlDbType.NText:
			case SqlDbType.NVarChar:
			case SqlDbType.Text:
			case SqlDbType.VarChar:
			case SqlDbType.Xml:
				return typeof(String);

			case SqlDbType.DateTime:
			case SqlDbType.SmallDateTime:
			case SqlDbType.Date:
			case SqlDbType.Time:
			case SqlDbType.DateTime2:
				return typeof(DateTime);

			case SqlDbType.Decimal:
			case SqlDbType.Money:
			case SqlDbType.SmallMoney:
				return typeof(Decimal);

			case SqlDbType.Float:
				return typeof(Double);

			case SqlDbType.Int:
				return typeof(Int32);

			case SqlDbType.Real:
				return typeof(Single);

			case SqlDbType.UniqueIdentifier:
				return typeof(Guid);

			case SqlDbType.SmallInt:
				return typeof(Int16);

			case SqlDbType.TinyInt:
				return typeof(Byte);

			case SqlDbType.Variant:
			case SqlDbType.Udt:
				return typeof(Object);

			case SqlDbType.Structured:
				return typeof(DataTable);

			case SqlDbType.DateTimeOffset:
				return typeof(DateTimeOffset);

			default:
				return typeof(String);
		}
	}

	/// <summary>
	/// Gets the type code.
	/// </summary>
	/// <param name="dbType">Type of the database.</param>
	/// <returns></returns>
	public static TypeCode GetTypeCode( SqlDbType dbType )
	{
		// GetValue's default branch relies on this. Any type without an entry here comes back as
		// String, so ChangeType leaves its text unconverted.
		switch ( dbType )
		{
			case SqlDbType.Bit:
				return TypeCode.Boolean;

			case SqlDbType.NChar:
				return TypeCode.Char;

			case SqlDbType.TinyInt:
				return TypeCode.Byte;

			case SqlDbType.SmallInt:
				return TypeCode.Int16;

			case SqlDbType.Int:
				return TypeCode.Int32;

			case SqlDbType.BigInt:
				return TypeCode.Int64;

			case SqlDbType.Real:
				return TypeCode.Single;

			case SqlDbType.Float:
				return TypeCode.Double;

			case SqlDbType.Decimal:
				return TypeCode.Decimal;

			case SqlDbType.DateTime:
				return TypeCode.DateTime;

			case SqlDbType.NVarChar:
				return TypeCode.String;

			case SqlDbType.Variant:
				return TypeCode.Object;

			default:
				return TypeCode.String;
		}
	}


	/// <summary>
	/// Gets the value from SQL data.
	/// </summary>
	/// <param name="dataValue">The data value.</param>
	/// <returns></returns>
	public static string GetStringValue( object dataValue )
	{
		// Both null and DBNull give null, so callers can treat a database null and a missing value
		// alike.
		if ( dataValue == null )
			return null;

		var dataType = dataValue.GetType();

		if ( dataType == typeof(DBNull) )
		{
			return null;
		}

		if ( dataType == typeof(decimal) )
		{
			return ((decimal)dataValue).ToSQLString();
		}

		if ( dataType == typeof(double) )
		{
			return ((double)dataValue).ToSQLString();
		}

		// A float is widened to double and then formatted with the double pattern.
		if ( dataType == typeof(float) )
		{
			return Convert.ToDouble( dataValue, SQLCultureInfo ).ToSQLString();
		}

		if ( dataType == typeof(DateTime) )
		{
			DateTime? value = dataValue as DateTime?;

			if ( value == null )
				return null;

			// MinValue and MaxValue are treated as no value and give null rather than a date
			// string.
			if ( value.Value == DateTime.MinValue || value.Value == DateTime.MaxValue )
				return null;

			return value.Value.ToSQLString();
		}

		// Enums are written as their integer value, so a member with value 3 gives "3".
		if ( dataType.BaseType == typeof( Enum ) )
		{
			return Convert.ToInt32( dataValue, SQLCultureInfo ).ToString();
		}

		// A byte array is read as a big-endian timestamp and written as a decimal number, for
		// example {1, 0} gives "256".
		if ( dataType == typeof(byte[]) )
		{
			return TimeStampToULong( dataValue ).ToString();
		}

		if ( dataType == typeof(string) )
		{
			if ( dataValue == null )
				return "NULL";

			return dataValue.ToString();
		}

		// Any other type uses its own ToString, so bool gives "True" or "False" and Guid gives its
		// hyphenated form.
		return dataValue.ToString();
	}

	/// <summary>
	/// Qualifies the string value for query.
	/// </summary>
	/// <param name="dataValue">The data value.</param>
	/// <returns></returns>
	public static string QualifyStringValueForQuery( string dataValue )
	{
		// Null becomes the bare SQL keyword NULL, not a quoted string.
		if ( dataValue == null )
			return "NULL";

		// Existing doubled quotes are collapsed first, so input that is already escaped is not
		// doubled twice: both "O'Brien" and "O''Brien" give "O''Brien".
		return dataValue.Replace( "''", "'" ).Replace( "'", "''" );
	}

	/// <summary>
	/// Sqls the decimal format.
	/// </summary>
	private static NumberFormatInfo SQLDecimalFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };

	/// <summary>
	/// Sqls the culture information.
	/// </summary>
	private static CultureInfo SQLCultureInfo = new CultureInfo( "en-US" ) { NumberFormat = SQLDecimalFormatInfo };

	/// <summary>
	/// Sqls the date time format information.
	/// </summary>
	private static string SQLDateTimeFormatInfo = "yyyy-MM-dd HH:mm:ss";

	/// <summary>
	/// To the SQL string.
	/// </summary>
	/// <param name="source">The source.</param>
	/// <returns></returns>
	public static string ToSQLString( this double source ) {
		// Writes up to 24 fractional digits with no trailing zeros and no group separators, so
		// 2.50 gives "2.5" and 3.0 gives "3".
		return string.Format( SQLCultureInfo, "{0:0.########################}", source );
	}

	/// <summary>
	/// To the SQL string.
	/// </summary>
	/// <param name="source">The source.</param>
	/// <returns></returns>
	public static string ToSQLString( this decimal source ) {
		// Rounds to at most 10 fractional digits, so 1.23456789012 gives "1.2345678901".
		return string.Format( SQLCultureInfo, "{0:0.##########}", source );
	}

	/// <summary>
	/// To the SQL string.
	/// </summary>
	/// <param name="source">The source.</param>
	/// <returns></returns>
	public static string ToSQLString( this DateTime source ) {
		// Fractional seconds and any time-zone information are dropped. The invariant culture
		// keeps the ':' separators and digits fixed.
		return source.ToString( SQLDateTimeFormatInfo, CultureInfo.InvariantCulture );
	}

	/// <summary>
	/// To the decimal.
	/// </summary>
	/// <param name="incomingValue">The incoming value.</param>
	/// <returns></returns>
	public static decimal ToDecimal( this string incomingValue )
	{
		// Works with either '.' or ',' as the decimal mark: all separators are stripped, and the
		// digits are divided by 10 to the number of places after the last separator. For example,
		// "1.234,56" has 2 places and gives 123456 / 100 = 1234.56. A single separator is always
		// taken as the decimal mark, so "1,234" gives 1.234.
		var decimalPlaces = GetDecimalPlacesFromString( incomingValue );

		if ( decimalPlaces > 0 )
		{
			double decimalPlacesBase = Math.Pow( 10, decimalPlaces );

			// Unparseable digits give 0 instead of an exception.
			if ( !decimal.TryParse( incomingValue.Replace( ",", "" ).Replace( ".", "" ), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var decimalValue ) )
				return 0;

			return decimalValue / ( decimal ) decimalPlacesBase;
		}

		// With no decimal places found, the text is parsed with the current culture and can throw
		// on bad input.
		return decimal.Parse( incomingValue );
	}

	/// <summary>
	/// To the double.
	/// </summary>
	/// <param name="incomingValue">The incoming value.</param>
	/// <returns></returns>
	public static double ToDouble( this string incomingValue )
	{
		// Uses the same separator rule as ToDecimal: "1,234.5" has 1 place and gives 12345 / 10 =
		// 1234.5. The division is done in double, so the last digit can carry binary rounding.
		var decimalPlaces = GetDecimalPlacesFromString( incomingValue );

		if ( decimalPlaces > 0 )
		{
			double decimalPlacesBase = Math.Pow( 10, decimalPlaces );

			if ( !double.TryParse( incomingValue.Replace( ",", "" ).Replace( ".", "" ), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var doubleValue ) )
				return 0;

			return doubleValue / decimalPlacesBase;
		}

		return double.Parse( incomingValue );
	}

	/// <summary>
	/// Gets the operator.
	/// </summary>
	/// <param name="dbOperator">The database operator.</param>
	/// <returns></returns>
	public static string GetOperator(SqlDbOperator dbOperator)
    {
        // Returns the operator's XmlEnum text, for example ">=" for GreaterOrEqual.
        var attribute = dbOperator.GetAttribute<SqlDbOperator, XmlEnumAttribute>();
        if (attribute != null)
            return attribute.Name;

        // Falls back to "=" when no XmlEnum attribute is found.
        return "=";
	}

    /// <summary>
    /// Gets the default value based on the column type.
    /// </summary>
    /// <param name="dbType">Type of the database.</param>
    /// <returns></returns>
    public static string GetDefaultValue(SqlDbType dbType, string defaultValue)
	{
        // Only a blank default is replaced, and the replacement is written as SQL expression text:
        // "''" for text types and a CAST for GUIDs. DateTime gives null and any other type an
        // empty string.
        if(string.IsNullOrWhiteSpace(defaultValue))
        {
            switch (dbType)
            {
                case SqlDbType.Int:
                case SqlDbType.BigInt:
                    return "0";

                case SqlDbType.UniqueIdentifier:
                    return "CAST(0x0 AS UNIQUEIDENTIFIER)";

                case SqlDbType.DateTime:
                    return null;

                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                    return "''";

                default:
                    return string.Empty;
            }
        }

        return defaultValue;
	}

	/// <summary>
	/// Gets the default value based on the column type.
	/// </summary>
	/// <param name="dbType">Type of the database.</param>
	/// <returns></returns>
	public static string GetStringDefaultValue( SqlDbType dbType, string defaultValue )
	{
		// Uses the same rules as GetDefaultValue but returns plain values instead of SQL
		// expressions: an empty string instead of "''" and the empty-GUID text instead of a CAST.
		if ( string.IsNullOrWhiteSpace( defaultValue ) )
		{
			switch ( dbType )
			{
				case SqlDbType.Int:
				case SqlDbType.BigInt:
					return "0";

				case SqlDbType.UniqueIdentifier:
					return "00000000-0000-0000-0000-000000000000";

				case SqlDbType.DateTime:
					return null;

				case SqlDbType.NChar:
				case SqlDbType.NText:
				case SqlDbType.NVarChar:
					return string.Empty;

				default:
					return string.Empty;
			}
		}

		return defaultValue;
	}

	/// <summary>
	/// Gets the decimal places from string.
	/// </summary>
	/// <param name="stringValue">The string value.</param>
	/// <returns></returns>
	private static int GetDecimalPlacesFromString( string stringValue )
	{
		string[] mathString = new string[ 0 ];

		// When both ',' and '.' appear, the split is on whichever comes last, so "1.234,56" splits
		// on ','.
		if ( stringValue.Contains( "," ) && stringValue.Contains( "." ) )
			mathString = stringValue.Split( stringValue.LastIndexOf( ',' ) > stringValue.LastIndexOf( '.' ) ? ',' : '.' );
		else if ( stringValue.Contains( "," ) )
			mathString = stringValue.Split( ',' );
		else if ( stringValue.Contains( "." ) )
			mathString = stringValue.Split( '.' );
		else if ( stringValue.Contains( " " ) )
			mathString = stringValue.Split( ' ' );

		// Exactly two parts are required. "1.234.567" splits into three, gives 0 places and leaves
		// the caller to parse the whole string.
		if ( mathString != null && mathString.Length == 2 )
			return mathString[ 1 ].Length;

		return 0;
	}

	/// <summary>
	/// To the ulong.
	/// </summary>
	/// <param name="timeStamp">The time stamp.</param>
	/// <returns></returns>
	private static ulong TimeStampToULong( object timeStamp )
	{
		if ( timeStamp != null && timeStamp is byte[] )
		{
			// The array is cloned so that the reversal below does not change the caller's array.
			byte[] valueBytes = (byte[])( (byte[])timeStamp ).Clone();

			if ( valueBytes.Length == 0 )
				return 0;

			// The bytes are taken as most significant first. Short arrays are padded at the high
			// end, so {1, 0} gives 256. For arrays longer than 8, only the last 8 original bytes
			// are read.
			Array.Reverse( valueBytes );

			if ( valueBytes.Length < 8 )
				Array.Resize( ref valueBytes, 8 );

			return BitConverter.ToUInt64( valueBytes, 0 );
		}

		return 0;
	}
}
