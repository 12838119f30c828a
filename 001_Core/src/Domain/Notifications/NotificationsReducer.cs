/*
 * Folds notification and token actions into a new NotificationsState through With and never
 * mutates the previous one; unknown actions return the same instance.
 */
using Redux;

namespace Core.Domain.Notifications
{
    public static class NotificationsReducer
    {
        public static NotificationsState Reduce(NotificationsState previous, IAction action)
        {
            switch (action)
            {
                case EnableNotifications _:
                    return previous.With(NotificationsStatus: Data.DTO.NotificationsStatus.Enabled);
                case DisableNotifications _:
                    return previous.With(NotificationsStatus: Data.DTO.NotificationsStatus.Disabled);
                // Update and delete share HasTokenUpdated. Its result reads true after a
                // successful update and false after a successful delete, and the last call to
                // finish wins.
                case UpdateTokenRequested _:
                    return previous.With(HasTokenUpdated: previous.HasTokenUpdated.LoadingState());
                case UpdateTokenRequestSucceeded _:
                    return previous.With(HasTokenUpdated: previous.HasTokenUpdated.ResultState(true));
                // A failure of either call stores the action's Error through ErrorState, for
                // update and delete alike.
                case UpdateTokenRequestFailed error:
                    return previous.With(HasTokenUpdated: previous.HasTokenUpdated.ErrorState(error.Error));
                case DeleteTokenRequested _:
                    return previous.With(HasTokenUpdated: previous.HasTokenUpdated.LoadingState());
                case DeleteTokenRequestSucceeded _:
                    return previous.With(HasTokenUpdated: previous.HasTokenUpdated.ResultState(false));
                case DeleteTokenRequestFailed error:
                    return previous.With(HasTokenUpdated: previous.HasTokenUpdated.ErrorState(error.Error));
                default:
                    return previous;
            }
        }
    }
}
