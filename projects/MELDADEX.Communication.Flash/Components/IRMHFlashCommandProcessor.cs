using System.Threading.Tasks;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a Flash command processor.
/// </summary>
public interface IRMHFlashCommandProcessor : IRMHFlashComponent
{
    string CommandName { get; }

    Task<bool> Process(string parameter);
}
