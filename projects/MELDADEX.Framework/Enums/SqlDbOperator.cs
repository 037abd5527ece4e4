/*
 * Lists SQL comparison, arithmetic, compound-assignment and keyword operators, and tags each
 * member with its SQL text for XML and data-contract serialization. SqlValueHelper.GetOperator
 * reads the XmlEnum text to turn a member into the operator written into a query.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELDADEX.Framework.Enums;

/// <summary>
/// StringEnumConverter writes these as strings rather than numbers and honors EnumMember values, so
/// Equal goes to JSON as "=" and not as 0.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum SqlDbOperator
{
	/// <summary>
	/// The XmlEnum and EnumMember values must stay identical: GetOperator reads the XmlEnum name,
	/// while JSON and data-contract output use EnumMember.
	/// </summary>
	[XmlEnum( "=" )]
    [EnumMember(Value = "=")]
    Equal,

	[XmlEnum( ">" )]
	[EnumMember( Value = ">" )]
	Greater,

	[XmlEnum( "<" )]
	[EnumMember( Value = "<" )]
	Less,

	[XmlEnum( ">=" )]
	[EnumMember( Value = ">=" )]
	GreaterOrEqual,

	[XmlEnum( "<=" )]
	[EnumMember( Value = "<=" )]
	LessOrEqual,

	[XmlEnum( "<>" )]
	[EnumMember( Value = "<>" )]
	NotEqual,

	[XmlEnum( "+" )]
	[EnumMember( Value = "+" )]
	Add,

	[XmlEnum( "-" )]
	[EnumMember( Value = "-" )]
	Subtract,

	[XmlEnum( "*" )]
	[EnumMember( Value = "*" )]
	Multiply,

	[XmlEnum( "/" )]
	[EnumMember( Value = "/" )]
	Divide,

	[XmlEnum( "%" )]
	[EnumMember( Value = "%" )]
	Modulo,

	/// <summary>
	/// The text is taken as it stands; GetOperator returns it unchanged.
	/// </summary>
	[XmlEnum( "=-" )]
	[EnumMember( Value = "=-" )]
	Negative,

	[XmlEnum( "+=" )]
	[EnumMember( Value = "+=" )]
	AddEquals,

	[XmlEnum( "-=" )]
	[EnumMember( Value = "-=" )]
	SubtractEquals,

	[XmlEnum( "*=" )]
	[EnumMember( Value = "*=" )]
	MultiplyEquals,

	[XmlEnum( "/=" )]
	[EnumMember( Value = "/=" )]
	DivideEquals,

	[XmlEnum( "%=" )]
	[EnumMember( Value = "%=" )]
	ModuloEquals,

	[XmlEnum( "&=" )]
	[EnumMember( Value = "&=" )]
	BitwiseAndEquals,

	[XmlEnum( "^-=" )]
	[EnumMember( Value = "^-=" )]
	BitwiseExclusiveEquals,

	[XmlEnum( "|*=" )]
	[EnumMember( Value = "|*=" )]
	BitwiseOrEquals,

	/// <summary>
	/// From here on the text is a SQL keyword rather than a symbol; for example, GetOperator turns
	/// Between into "BETWEEN".
	/// </summary>
	[XmlEnum( "ALL" )]
	[EnumMember( Value = "ALL" )]
	All,

	[XmlEnum( "AND" )]
	[EnumMember( Value = "AND" )]
	And,

	[XmlEnum( "ANY" )]
	[EnumMember( Value = "ANY" )]
	Any,

	[XmlEnum( "BETWEEN" )]
	[EnumMember( Value = "BETWEEN" )]
	Between,

	[XmlEnum( "EXISTS" )]
	[EnumMember( Value = "EXISTS" )]
	Exists,

	[XmlEnum( "IN" )]
	[EnumMember( Value = "IN" )]
	In,

	[XmlEnum( "LIKE" )]
	[EnumMember( Value = "LIKE" )]
	Like,

	[XmlEnum( "NOT" )]
	[EnumMember( Value = "NOT" )]
	Not,

	[XmlEnum( "OR" )]
	[EnumMember( Value = "OR" )]
	Or,

	[XmlEnum( "SOME" )]
	[EnumMember( Value = "SOME" )]
	Some
}
