/*
 * Adds a connection string to the data factory init argument, which the SQL factory base reads
 * back as ConnectionString.
 */
namespace MELDADEX.Framework.Arguments;

public class MELDADEXSqlFactoryInitArgument : MELDADEXDataFactoryInitArgument
{
	public string ConnectionString { get; set; }
}
