/*
 * Wizard finalization contract: main and temporary config file paths, a silent-run flag, and
 * FinalizeWizard, which asynchronously returns a string for the wizard context.
 */
using System.Threading.Tasks;
using MELDADEX.Central.Communication.Assistant.Models;

namespace MELDADEX.Central.Communication.Assistant.Controllers
{
  public interface IRMHCWizardController
  {
    string MainConfigFile { get; }

    string TempConfigFile { get; set; }

    Task<string> FinalizeWizard(MELDEZOWizardContext wizardContext, bool isRunSilent = false );
    
    bool IsRunSilent { get; set; }
  }
}
