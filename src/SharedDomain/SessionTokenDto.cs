namespace Infrastructure.Core.SharedDomain
{
    /// <summary>
    /// A session token row; fields that a query does not select keep their defaults.
    /// </summary>
    public class SessionTokenDto
    {
        public long Id { get; set; }
        public int UserId { get; set; }
        public int UserDefaultLanguageId { get; set; }
        public string UserDefaultCulture { get; set; }
        public short VelvotraId { get; set; }
        public string UserLogin { get; set; }
        public string MachineName { get; set; }
    }
}
