/*
 * A company record whose values are all set once by the constructor. EnterpriseForUser builds one
 * from a DTO and flattens it back.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// A company; VelvotraId is its licence id.
    /// </summary>
    public class Enterprise
    {
        public int Id { get; private set; }
        public short VelvotraId { get; private set; }
        public string Name { get; private set; }
        public string PathLogo { get; private set; }
        public bool RealData { get; private set; }

        public Enterprise(int id, short velvotraId, string name, string pathLogo, bool realData)
        {
            Id = id;
            VelvotraId = velvotraId;
            Name = name;
            PathLogo = pathLogo;
            RealData = realData;
        }
    }
}
