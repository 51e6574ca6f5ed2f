namespace Logger.Serilog
{
    /// <summary>
    /// Properties written with every log event of a component.
    /// </summary>
    public class CustomProperties
    {
        public string ComponentType { get; set; }
        public string ComponentVersion { get; set; }
        public int LocationGid { get; set; }
    }
}
