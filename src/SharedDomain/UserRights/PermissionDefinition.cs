/*
 * Named permission ids; each permission is identified by its explicit number, not by member order.
 */
namespace Infrastructure.Core.SharedDomain.UserRights
{
    public enum PermissionDefinition
    {
        AccessToMasterPanel = 2157,
        AccessToMechanicPanel = 2066,
        CreateAppointment = 2139,
        AccessToReplacementVehiclePanel = 2122,
        AppointmentFollowUp = 2027
    }
}
