/*
 * Adds no members of its own, so it behaves exactly as SqlGenerator does.
 */
using MELDADEX.Communication.Core.Base.Generators;

namespace MELDADEX.Communication.Core.Generators
{
    public class BOSqlGenerator : SqlGenerator
    {
	}
}
