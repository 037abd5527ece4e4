/*
 * Gives plain data types a Clone that makes a shallow copy, so reference-typed members stay shared
 * with the source.
 */
using MELDADEX.Framework.Structural;

namespace MELDADEX.Framework.Structural.BaseClasses
{
    public abstract class MELDADEXPocoComponent : IRMHPocoComponent
    {
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
