/*
 * How a region host shows the views ViewManager puts into it.
 */
namespace MELDADEX.Framework.MVVM.Enumerations
{
    public enum RegionKind
    {
        /// <summary>A ContentControl or Decorator: the view replaces the one shown before.</summary>
        Content,

        /// <summary>An ItemsControl, such as a TabControl: views are added as items.</summary>
        Items,

        /// <summary>A Panel: views are added as children.</summary>
        Panel
    }
}
