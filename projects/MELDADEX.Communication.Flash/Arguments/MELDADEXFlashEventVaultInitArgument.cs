/*
 * Vault init argument that adds an event limit in days, which is 7 unless set.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashEventVaultInitArgument : MELDADEXVaultInitArgument
{
    public int EventLimitDays { get; set; } = 7;
}
