/*
 * Supplies the store processor's SQL generator, created once for the processor's current
 * destination.
 */
using MELDADEX.Central.Communication.Generators;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Communication.Store.Managers;
using MELDADEX.Communication.Core.Base.Generators;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Structural.Data;
using System.Runtime.CompilerServices;

namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreBOProcessor : MELDADEXFlashBOProcessor
    {
        private ISqlGenerator sqlGenerator;
        public override ISqlGenerator SqlGenerator
        {
            get
            {
                // Before initialization the getter returns null. The generator is created on the
                // first read after initialization and keeps the CurrentDestination from that
                // moment, even if that destination later changes.
                if (IsInitialized && sqlGenerator == null)
                {
                    sqlGenerator = new MELDEZOClientSqlGenerator(CurrentDestination);
                }
                return sqlGenerator;
            }
        }
    }
}
