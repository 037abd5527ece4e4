/*
 * Forwards status feedback for a single item to the owning extensions. The base processor runs
 * first; then the background extension and the command extension whose Name equals the package's
 * ModuleName each receive the package, in that order.
 */
using MELDADEX.Communication.Flash.Models.DTOPackages;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashCustomFeedbackBoStatusProcessor : MELDADEXFlashPackageFeedbackBoStatusProcessor
{
    public Components.MELDADEXFlashCustomServiceContext CustomServiceContext => (Components.MELDADEXFlashCustomServiceContext)InitArgument.ServiceContext;

    protected override void OnProcessFeedbackBoStatus(RMHDTOFeedbackBoStatusPackage package)
    {
        base.OnProcessFeedbackBoStatus(package);

        // Feedback without a module name stops after the base processing, since no extension can
        // be keyed by an empty name.
        if (string.IsNullOrWhiteSpace( package.ModuleName)) return;
        if (CustomServiceContext.BackgroundExtensions.ContainsKey(package.ModuleName))
        {
            CustomServiceContext.BackgroundExtensions[package.ModuleName].FeedbackBoStatus(package);
        }

        if (CustomServiceContext.CommandExtensions.ContainsKey(package.ModuleName))
        {
            CustomServiceContext.CommandExtensions[package.ModuleName].FeedbackBoStatus(package);
        }
    }
}
