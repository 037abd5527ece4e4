/*
 * Extends the manager init argument with a settable connection string.
 */
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Arguments;

public class MELDADEXSqlDataManagerInitArgument : MELDADEXManagerInitArgument
{
	public string ConnectionString { get; set; }
}
