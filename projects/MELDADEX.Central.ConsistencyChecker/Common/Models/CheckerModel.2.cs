/*
 * Adds a typed list of ids to the shared check parameters.
 */
using System.Collections.Generic;

namespace MELDADEX.Central.Tool.ConsistencyChecker.Common.Models;

public abstract class CheckerModel<T> : CheckerModel
{
    public List<T> IdCollection { get; set; }
}
