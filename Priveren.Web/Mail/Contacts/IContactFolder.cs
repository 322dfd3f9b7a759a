namespace Priveren.Web.Mail
{
    /// <summary>
    /// A contact folder. AccessLevel: 4 edit and delete, 3 edit, 2 add.
    /// </summary>
    public interface IContactFolder
    {
        int Id { get; }
        string Name { get; }

        /// <summary>0 for a top folder.</summary>
        int Parent { get; }
        bool Shared { get; }
        string Owner { get; }
        int AccessLevel { get; }
    }
}
