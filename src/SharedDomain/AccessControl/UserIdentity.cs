namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// The user signing in; Name is the Windows account name.
    /// </summary>
    public class UserIdentity
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
