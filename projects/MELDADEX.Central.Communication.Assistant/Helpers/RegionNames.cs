/*
 * Constant region names, so each UI region is referred to by one shared string rather than
 * repeated literals.
 */
namespace MELDADEX.Central.Communication.Assistant.Helpers
{
    public static class RegionNames
    {
        public const string ContainerRegionName = "ContainerRegion";
        public const string MainContentRegionName = "MainContentRegion";
        public const string DialogRegionName = "DialogRegion";
        public const string DashboardTopWidgetRegionName = "DashboardTopWidgetRegion";
        public const string DashboardMiddleWidgetRegionName = "DashboardMiddleWidgetRegion";
        public const string DashboardBottomWidgetRegionName = "DashboardBottomWidgetRegion";
        public const string SettingsRegionName = "SettingsRegion";
    }
}
