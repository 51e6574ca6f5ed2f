namespace ControlService.Models.Apps.Builds
{
    /// <summary>
    /// What an artifact of a build needs on the agent before it runs.
    /// </summary>
    public class ArtifactRequirement
    {
    }
}
