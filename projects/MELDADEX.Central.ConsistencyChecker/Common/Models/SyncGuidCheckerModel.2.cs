/*
 * Check model with Guid ids, adding nothing to the generic base.
 */
using System;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public class SyncGuidCheckerModel : CheckerModel<Guid>
{
}
