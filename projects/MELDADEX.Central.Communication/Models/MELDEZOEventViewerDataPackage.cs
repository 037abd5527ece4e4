/*
 * Holds a list of event text lines, which starts empty rather than null, together with a FromIndex
 * position.
 */
using MELDADEX.Framework.Structural.BaseClasses;
using System.Collections.Generic;

namespace MELDADEX.Central.Communication.Models
{
    public class MELDEZOEventViewerDataPackage : MELDADEXPocoComponent
    {
        public List<string> Events { get; set; } = new List<string>();

        public int FromIndex { get; set; }
    }
}
