namespace Logger.Serilog
{
    /// <summary>
    /// The MongoDB log sink; without a connection string no events go to MongoDB.
    /// </summary>
    public class MongoDBSettings
    {
        public string ConnectionString { get; set; } = string.Empty;
        public string CollectionName { get; set; } = "logs";
    }
}
