/*
 * Event levels; ExceptionLessEventSubmitter sends the level's name as the event type.
 */
namespace Infrastructure.Core.Logging
{
    public enum VelvotraLogEventLevel
    {
        Info,
        Error
    }
}
