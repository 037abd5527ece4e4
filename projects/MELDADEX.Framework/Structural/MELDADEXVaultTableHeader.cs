/*
 * Cloneable record of one vault table's name, its entry count, its stored version and its
 * in-memory version.
 */
using System;
using MELDADEX.Framework.Structural.BaseClasses;

namespace MELDADEX.Framework.Structural
{
    public class MELDADEXVaultTableHeader : MELDADEXPocoComponent
    {
        public string TableName { get; set; }
        public int InMemoryVersion { get; set; }
        public int Version { get; set; }
        public int Count { get; set; }
    }
}
