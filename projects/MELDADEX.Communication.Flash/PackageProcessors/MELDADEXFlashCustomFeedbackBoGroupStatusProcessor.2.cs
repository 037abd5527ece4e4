/*
 * Passes group status feedback to the extensions registered under the package's module name, after
 * the base processor has handled it; a background extension and a command extension of that name
 * each receive the package.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.PackageProcessors;

namespace MELDADEX.Communication.Flash.PackageProcessors
{
  public class MELDADEXFlashCustomFeedbackBoGroupStatusProcessor : MELDADEXFlashPackageFeedbackBoGroupStatusProcessor
  {
    /// <summary>
    /// The cast throws if the service context given at initialization is not the custom context.
    /// </summary>
    public MELDADEXFlashCustomServiceContext CustomServiceContext => (MELDADEXFlashCustomServiceContext)InitArgument.ServiceContext;

    protected override void OnProcessFeedbackBoGroupStatus(RMHDTOFeedbackBoGroupStatusPackage package)
    {
      base.OnProcessFeedbackBoGroupStatus(package);
      if (package.ModuleName == null)
        return;
      if (CustomServiceContext.BackgroundExtensions.ContainsKey(package.ModuleName))
        CustomServiceContext.BackgroundExtensions[package.ModuleName].FeedbackBoGroupStatus(package);
      if (CustomServiceContext.CommandExtensions.ContainsKey(package.ModuleName))
      {
        CustomServiceContext.CommandExtensions[package.ModuleName].FeedbackBoGroupStatus(package);
      }
    }
  }
}
