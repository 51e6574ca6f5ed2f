namespace ControlService.Models
{
    /// <summary>
    /// A playground as the cloud sends it (Playground) or as this location overrides it (LocalPlaygroundSettings).
    /// </summary>
    public interface IPlayground
    {
    }
}
