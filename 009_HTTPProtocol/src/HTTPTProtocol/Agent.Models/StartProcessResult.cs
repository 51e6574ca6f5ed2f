namespace Agent.Models
{
    public enum StartProcessError
    {
        None,
        FileNotFound,
        Timeout,
        Other = 1000
    }
}
