/*
 * Holds a column's name and its maximum length as two plain settable properties.
 */
using System;
using MELDADEX.Framework.Structural.Data;

namespace MELDADEX.Framework.Models
{
  public class DataMappingColumn
  {
    public String Name { get; set; }
    public Int32 MaximumLength { get; set; }
  }
}
