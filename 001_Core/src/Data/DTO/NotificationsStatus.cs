/*
 * Tri-state setting; Enabled is the default 0, not Unknown.
 */
namespace Core.Data.DTO
{
    public enum NotificationsStatus
    {
        Enabled,
        Disabled,
        Unknown
    }
}
