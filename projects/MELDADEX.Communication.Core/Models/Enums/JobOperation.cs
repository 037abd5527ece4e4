/*
 * Job operation kinds, with None as zero; InsertOrUpdate carries display text through Description.
 */
using System.ComponentModel;

namespace MELDADEX.Communication.Core.Models.Enums
{
    public enum JobOperation
    {
        None,
        Insert,
        [Description("Insert or Update")]
        InsertOrUpdate,
        Update,
        Delete,
        Clean,
        FullDataSync
    }
}
