/*
 * Root state of the store, made of one object per feature slice. The public constructor builds the
 * default state, and AppReducer produces later states through With, which copies this instance and
 * swaps only the slices passed in. Unchanged slices are shared by reference between the old and
 * new state.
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
    using Core.Presentation.Map.Search.States;
    using Core.Presentation.Map.VehicleCount.States;
    using Core.Presentation.Map.VehicleView.States;

    public class AppState {
        public SearchState SearchState { get; set; }
        public UserLocationState UserLocationState { get; set; }
        public ProfileState ProfileState { get; set; }
        public ReservationState ReservationState { get; set; }
        public RatingState RatingState { get; set; }
        public CompanyState CompanyState { get; set; }
        public RegisterState RegisterState { get; set; }
        public FAQState FAQState { get; set; }
        public AppUiState AppUiState { get; set; }
        public InitState InitState { get; set; }
        public TabState TabState { get; set; }
        public VehicleCountState VehicleCountState { get; set; }
        public SearchBarState SearchBarState { get; set; }
        /// <summary>
        /// Only these two slices have internal setters; the others can be assigned from any
        /// assembly.
        /// </summary>
        public VehicleDetailsInfoState VehicleDetailsInfoState { get; internal set; }
        public NotificationsState NotificationsState { get; internal set; }

        /// <summary>
        /// Every slice is non-null after construction. ProfileState starts with
        /// LoginFrom.MapRental.
        /// </summary>
        public AppState() {
            this.SearchState = new SearchState();
            this.UserLocationState = new UserLocationState();
            this.ProfileState = new ProfileState(LoginFrom.MapRental);
            this.ReservationState = new ReservationState();
            this.RatingState = new RatingState();
            this.CompanyState = new CompanyState();
            this.RegisterState = new RegisterState();
            this.FAQState = new FAQState();
            this.VehicleCountState = new VehicleCountState();
            this.SearchBarState = new SearchBarState();
            this.AppUiState = new AppUiState();
            this.VehicleDetailsInfoState = new VehicleDetailsInfoState();
            this.InitState = new InitState();
            this.TabState = new TabState();
            this.NotificationsState = new NotificationsState();
        }

        /// <summary>
        /// Used only by With, which passes named arguments, so the parameter order need not follow
        /// the property order.
        /// </summary>
        private AppState(
            SearchState searchState,
            UserLocationState userLocationState,
            ProfileState profileState,
            ReservationState reservationState,
            RatingState ratingState,
            CompanyState companyState,
            RegisterState registerState,
            FAQState faqState,
            VehicleCountState vehicleCountState,
            SearchBarState searchBarState,
            AppUiState appUiState,
            VehicleDetailsInfoState vehicleDetailsInfoState,
            InitState initState,
            TabState tabState,
            NotificationsState notificationsState) {
            this.SearchState = searchState;
            this.UserLocationState = userLocationState;
            this.ProfileState = profileState;
            this.ReservationState = reservationState;
            this.RatingState = ratingState;
            this.CompanyState = companyState;
            this.RegisterState = registerState;
            this.FAQState = faqState;
            this.VehicleCountState = vehicleCountState;
            this.SearchBarState = searchBarState;
            this.AppUiState = appUiState;
            this.VehicleDetailsInfoState = vehicleDetailsInfoState;
            this.InitState = initState;
            this.TabState = tabState;
            this.NotificationsState = notificationsState;
        }

        /// <summary>
        /// Null means keep the current slice, so With can never set a slice to null. Example:
        /// With(TabState: t) returns a state whose TabState is t and whose other fourteen slices
        /// are the same objects as in this one.
        /// </summary>
        public AppState With(
            SearchState SearchState = null,
            UserLocationState UserLocationState = null,
            ProfileState ProfileState = null,
            ReservationState ReservationState = null,
            RatingState RatingState = null,
            CompanyState CompanyState = null,
            RegisterState RegisterState = null,
            FAQState FAQState = null,
            VehicleCountState VehicleCountState = null,
            SearchBarState SearchBarState = null,
            AppUiState AppUiState = null,
            VehicleDetailsInfoState VehicleDetailsInfoState = null,
            InitState InitState = null,
            TabState TabState = null,
            NotificationsState NotificationsState = null) =>

            new AppState(
                searchState: SearchState ?? this.SearchState,
                userLocationState: UserLocationState ?? this.UserLocationState,
                profileState: ProfileState ?? this.ProfileState,
                reservationState: ReservationState ?? this.ReservationState,
                ratingState: RatingState ?? this.RatingState,
                companyState: CompanyState ?? this.CompanyState,
                registerState: RegisterState ?? this.RegisterState,
                faqState: FAQState ?? this.FAQState,
                vehicleCountState: VehicleCountState ?? this.VehicleCountState,
                searchBarState: SearchBarState ?? this.SearchBarState,
                appUiState: AppUiState ?? this.AppUiState,
                vehicleDetailsInfoState: VehicleDetailsInfoState ?? this.VehicleDetailsInfoState,
                initState: InitState ?? this.InitState,
                tabState: TabState ?? this.TabState,
                notificationsState: NotificationsState ?? this.NotificationsState
            );
    }
}
