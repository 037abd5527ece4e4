/*
 * Forwards group status feedback on delivered items to the extensions that own them. After the
 * base processing, the package's ModuleName is looked up first among the background extensions and
 * then among the command extensions, and each match receives the package.
 */
using MELDADEX.Communication.Flash.Models.DTOPackages;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashCustomFeedbackBoGroupStatusProcessor : MELDADEXFlashPackageFeedbackBoGroupStatusProcessor
{
    public Components.MELDADEXFlashCustomServiceContext CustomServiceContext => (Components.MELDADEXFlashCustomServiceContext)InitArgument.ServiceContext;

    protected override void OnProcessFeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package)
    {
        base.OnProcessFeedbackBoGroupStatus(package);

        if (package.ModuleName == null)
        {
            return;
        }

        // ModuleName must equal an extension's Name, because LoadMef keys both dictionaries by
        // Name; a package with no match is only handled by the base processor.
        if (CustomServiceContext.BackgroundExtensions.ContainsKey(package.ModuleName))
        {
            CustomServiceContext.BackgroundExtensions[package.ModuleName].FeedbackBoGroupStatus(package);
        }

        if (CustomServiceContext.CommandExtensions.ContainsKey(package.ModuleName))
        {
            CustomServiceContext.CommandExtensions[package.ModuleName].FeedbackBoGroupStatus(package);
        }
    }
}
