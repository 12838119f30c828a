/*
 * Converts NotificationsStatus to and from an int code. Enabled is 1, Disabled is 2, and anything
 * else is 0. Reading back, 0 and any unlisted number become Unknown, so Unknown round-trips
 * through 0.
 */
using Core.Data.DTO;

namespace Core.Extensions
{
    public static class NotificationStatusExtensions
    {
        public static int ToInt(this NotificationsStatus notificationsStatus)
        {
            switch (notificationsStatus)
            {
                case NotificationsStatus.Enabled:
                    return 1;

                case NotificationsStatus.Disabled:
                    return 2;

                default:
                    return 0;
            }
        }

        public static NotificationsStatus ToNotificationStatus(this int status)
        {
            switch (status)
            {
                case 1:
                    return NotificationsStatus.Enabled;
                case 2:
                    return NotificationsStatus.Disabled;

                default:
                    return NotificationsStatus.Unknown;
            }
        }
    }
}
