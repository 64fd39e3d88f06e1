namespace Vellavia.DuplicateDetectionPlus.OLM
{
    /// <summary>What OLMConfigHandler does with a plug-in step of the legacy mapping.</summary>
    public enum StepAction
    {
        Add,
        Remove,
        Enable,
        Disable
    }
}
