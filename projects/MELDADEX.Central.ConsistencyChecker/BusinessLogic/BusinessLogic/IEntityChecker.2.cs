/*
 * Contract for a flash component that checks one entity type. It is initialised with
 * EntityCheckerInitArgument, exposes the connection, central URL and date range, starts work
 * through Run, and reports progress through Report.
 */
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Arguments;
using MELDADEX.Central.Tool.ConsistencyChecker.BusinessLogic.Models;
using MELDADEX.Communication.Flash.Components;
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
