namespace ControlService.Models.Apps.Builds
{
    /// <summary>
    /// How a build's manifest rule orders its artifacts: by priority or after a delay.
    /// </summary>
    public enum ManifestRuleType
    {
        Priority,
        AfterDelay
    }
}
