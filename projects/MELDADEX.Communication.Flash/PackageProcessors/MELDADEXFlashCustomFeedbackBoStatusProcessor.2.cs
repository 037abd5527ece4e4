/*
 * Extends the standard feedback status handling: after base processing, each package is forwarded
 * to the extensions whose name equals its ModuleName. Packages with a blank module name stop after
 * the base step. When a background extension and a command extension share that name, both receive
 * the package.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.PackageProcessors;

namespace MELDADEX.Communication.Flash.PackageProcessors
{
  public class MELDADEXFlashCustomFeedbackBoStatusProcessor : MELDADEXFlashPackageFeedbackBoStatusProcessor
  {
    public MELDADEXFlashCustomServiceContext CustomServiceContext => (MELDADEXFlashCustomServiceContext)InitArgument.ServiceContext;

    protected override void OnProcessFeedbackBoStatus(RMHDTOFeedbackBoStatusPackage package)
    {
      base.OnProcessFeedbackBoStatus(package);
      if (string.IsNullOrWhiteSpace(package.ModuleName))
        return;

      if (CustomServiceContext.BackgroundExtensions.ContainsKey(package.ModuleName))
        CustomServiceContext.BackgroundExtensions[package.ModuleName].FeedbackBoStatus(package);
      if (CustomServiceContext.CommandExtensions.ContainsKey(package.ModuleName))
      {
        CustomServiceContext.CommandExtensions[package.ModuleName].FeedbackBoStatus(package);
      }
    }
  }
}
