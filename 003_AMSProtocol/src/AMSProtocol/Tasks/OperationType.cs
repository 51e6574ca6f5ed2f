namespace AMSprotocol.Tasks
{
    public enum OperationType
    {
        Book,
        Unbook,
        Other,
        Unknown
    }
}
