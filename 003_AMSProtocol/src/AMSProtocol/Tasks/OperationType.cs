/*
 * Kinds of operation an OperationResult records; Unknown is its default.
 */
namespace AMSprotocol.Tasks
{
    public enum OperationType
    {
        Book,
        Unbook,
        Other,
        Unknown,
        BOOK_MACHINES,
        UNBOOK_MACHINE
    }
}
