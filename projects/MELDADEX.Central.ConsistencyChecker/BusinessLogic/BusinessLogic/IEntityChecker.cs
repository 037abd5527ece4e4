/*
 * Exposes what a checker works with and how it is doing: the store database, the central server,
 * the dates or SyncAll flag, whether it is running, and its report. Run starts the check.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Structural;
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.BusinessLogic
{
    public interface IEntityChecker : IRMHFlashComponent<EntityCheckerInitArgument>
    {
        string CentralRestServerUrl { get; }

        string ConnectionString { get; }

        bool IsRunning { get; }

        DateTime FromDate { get; }

        DateTime ToDate { get; }

        bool SyncAll { get; }

        void Run();

        EntityCheckerReport Report { get; }
    }
}
