namespace Agent.Models
{
    public enum StartProcessError
    {
        None,
        FileNotFound,
        Timeout,
        Other = 1000
    }

    /// <summary>
    /// What an agent answers when it starts, stops or restarts a process.
    /// </summary>
    public class StartProcessResult
    {
        /// <summary>
        /// Same names and numbers as StartProcessError, but a separate type, so moving a value
        /// between the two needs a cast.
        /// </summary>
        public enum Errors
        {
            None,
            FileNotFound,
            Timeout,
            Other = 1000
        }

        public Errors Error { get; set; }
        public string ErrorText { get; set; }
        public ProcessDescriptor ProcessDescriptor { get; set; }
    }
}
