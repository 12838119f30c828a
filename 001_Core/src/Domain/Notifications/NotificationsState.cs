/*
 * Holds the notification status and the token-call progress; reducers replace the state through
 * With instead of editing it.
 */
using Core.Data.DTO;
using Core.Domain.Async;

namespace Core.Domain.Notifications
{
    public class NotificationsState
    {

        public Async<bool?> HasTokenUpdated;
        public NotificationsStatus NotificationsStatus { get; set; }

        public NotificationsState()
        {
            NotificationsStatus = NotificationsStatus.Unknown;
            HasTokenUpdated = new Async<bool?>();
        }

        private NotificationsState(NotificationsStatus notificationsStatus, Async<bool?> hasTokenUpdated)
        {
            NotificationsStatus = notificationsStatus;
            HasTokenUpdated = hasTokenUpdated;
        }

        /// <summary>
        /// A null argument keeps the current value, so With cannot set HasTokenUpdated to null; for
        /// example, With(NotificationsStatus: Disabled) copies the same HasTokenUpdated instance
        /// into the new state.
        /// </summary>
        public NotificationsState With(NotificationsStatus? NotificationsStatus = null, Async<bool?> HasTokenUpdated = null)
        {
            return new NotificationsState(NotificationsStatus ?? this.NotificationsStatus, HasTokenUpdated ?? this.HasTokenUpdated);
        }

    }
}
