using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Arguments;

/// <summary>
/// Custom argument for <see cref="MELDADEXFlashServiceWorkflow"/> initialization.
/// </summary>
public class MELDADEXFlashServiceWorkflowInitArgument<TComponent> : MELDADEXFlashComponentInitArgument where TComponent : IRMHComponent
{
    public TComponent Component { get; set; }
}
