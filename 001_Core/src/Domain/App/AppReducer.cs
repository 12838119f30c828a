/*
 * Root reducer: every action goes to every slice reducer, and the results are combined into a new
 * AppState through With. One action can therefore update several slices at once.
 */
namespace Core.Domain.App {
    using Core.Domain.Company;
    using Core.Domain.FAQ;
    using Core.Domain.Location;
    using Core.Domain.Notifications;
    using Core.Domain.Profile;
    using Core.Domain.Profile.Register;
    using Core.Domain.Rating;
    using Core.Domain.Reservation;
    using Core.Domain.Search;
    using Core.Domain.Tabs;
    using Core.Presentation.Map.Search.Reducer;
    using Core.Presentation.Map.Search.States;
    using Core.Presentation.Map.VehicleCount.Reducers;
    using Core.Presentation.Map.VehicleCount.States;
    using Core.Presentation.Map.VehicleView.Reducer;
    using Core.Presentation.Map.VehicleView.States;
    using Redux;

    public static class AppReducer {
        /// <summary>
        /// With keeps the previous slice for any null argument, so a slice reducer that returns
        /// null leaves that slice unchanged. A new AppState object is built for every action, even
        /// when no slice changed.
        /// </summary>
        public static AppState Reduce(AppState previous, IAction action) =>
            previous.With(
                SearchState: SearchReducer.Reduce(previous.SearchState, action),
                UserLocationState: UserLocationReducer.Reduce(previous.UserLocationState, action),
                ProfileState: ProfileReducer.Reduce(previous.ProfileState, action),
                ReservationState: ReservationReducer.Reduce(previous.ReservationState, action),
                RatingState: RatingReducer.Reduce(previous.RatingState, action),
                CompanyState: CompanyReducer.Reduce(previous.CompanyState, action),
                RegisterState: RegisterReducer.Reduce(previous.RegisterState, action),
                FAQState: FAQReducer.Reduce(previous.FAQState, action),
                VehicleCountState: VehicleCountReducer.Reduce(previous.VehicleCountState, action),
                SearchBarState: SearchBarReducer.Reduce(previous.SearchBarState, action),
                AppUiState: AppUiStateReducer.Reduce(previous.AppUiState, action),
                VehicleDetailsInfoState: VehicleDetailsInfoReducer.Reduce(previous.VehicleDetailsInfoState, action),
                InitState: InitReducer.Reduce(previous.InitState, action),
                TabState: TabReducer.Reduce(previous.TabState, action),
                NotificationsState: NotificationsReducer.Reduce(previous.NotificationsState, action));
    }
}
