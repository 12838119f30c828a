/*
 * Sets up the Autofac registrations shared by the app. Platform code adds its own services to a
 * new ContainerBuilder first, optionally followed by the API layer. The shared code then adds a
 * single Redux store, the action creators, the presenters and the payments interactor. The builder
 * is returned unbuilt, so the caller builds it, and the static Container stays null until
 * something assigns it.
 */
using Autofac;
using Core.Domain.App;
using Core.Presentation.Environments;
using Core.Presentation.FAQ;
using Core.Presentation.MiniPresenters;
using Core.Presentation.Profile;
using Core.Presentation.Profile.Payment;
using Core.Presentation.Register;
using Core.Presentation.Reservation;
using Core.Presentation.Settings;
using Core.Presentation.Verification;
using Redux;
using Core.Presentation.Login;
using Core.Presentation.Rating;
using Core.Presentation.Profile.History;
using Core.Domain.Search.Models;
using Core.Domain.Lock;
using Core.Domain.Lock.Damages;
using Core.Presentation.LockUnlock;
using Core.Domain.Reservation;
using Core.Domain.Search.EquipmentTypes;
using Core.Domain.Search.VehicleTypes;
using Core.Domain.Rating;
using Core.Domain.Location;
using Core.Domain.Search;
using Core.Domain.LivePrice;
using Core.Domain.Profile.Cards;
using Core.Presentation.Profile.Security;
using Core.Domain.Profile.Security;
using Core.Domain.Geofences;
using Core.Domain.Profile;
using Core.Domain.Profile.ReservationHistory;
using Core.Presentation.Profile.Billing;
using Core.Presentation.Profile.Driver;
using Core.Domain.Verification;
using Core.Presentation.Damages;
using Core.Presentation.Filter;
using Core.Presentation.Map;
using Core.Presentation.ProfileTabsPresenter;
using Core.Presentation.Base;
using Core.Presentation.Splash;
using Core.Presentation.Directions;
using Core.Presentation.LivePrice;
using Core.Domain.Stations;
using Core.Presentation.MapRental;
using Core.Presentation.TabsPresenter;
using Core.Presentation.RentalReservationDetails;
using Core.Presentation.PaymentPresenter;
using Core.Domain.Search.VehicleGroups;
using Core.Domain.Notifications;

namespace Core.Data.Di
{
    /// <summary>
    /// Lets each platform add its own services to the shared builder; API registration is a
    /// separate method so the registerApi flag can skip it.
    /// </summary>
    public interface IPlatformRegistration
    {
        string BaseUrl { get; set; }

        void RegisterDependencies(ContainerBuilder builder);
        void RegisterApi(ContainerBuilder builder);
    }

    public static class Ioc
    {
        /// <summary>
        /// This class never sets Container, so it is null until assigned from outside.
        /// </summary>
        public static IContainer Container { get; set; }

        /// <summary>
        /// Order matters: in Autofac the last registration for a service is the default, so the
        /// store, action creators and presenters added here after the platform calls replace any
        /// platform registration of the same service.
        /// </summary>
        public static ContainerBuilder RegisterCommonDependencies(IPlatformRegistration platformRegistrations, bool registerApi)
        {
            var builder = new ContainerBuilder();
            platformRegistrations.RegisterDependencies(builder);

            // When registerApi is false, RegisterApi is not called at all.
            if (registerApi)
                platformRegistrations.RegisterApi(builder);
            // SingleInstance makes every resolve of IStore<AppState> return the same store, so all
            // consumers share one state. The lambda runs on first resolve, not here, so BuildStore
            // does not run until the container is built and the store is asked for.
            builder.Register(store => BuildStore()).As<IStore<AppState>>().SingleInstance();
            // Action creators, presenters and the interactor are registered by concrete type with
            // Autofac's default lifetime, so each resolve creates a new instance.
            RegisterActionCreators(builder);
            RegisterPresenters(builder);
            RegisterInteractors(builder);
            return builder;
        }

        private static void RegisterActionCreators(ContainerBuilder builder)
        {
            // RegisterType without As<> exposes a type only as itself; resolving it through an
            // interface fails unless some other registration maps it.
            builder.RegisterType<AppActionCreator>();
            builder.RegisterType<DamagesActionCreator>();
            // Named in full because only Core.Presentation.FAQ is imported, not Core.Domain.FAQ.
            builder.RegisterType<Core.Domain.FAQ.FAQActionCreator>();
            builder.RegisterType<VerificationActionCreator>();
            builder.RegisterType<ModelsActionCreator>();
            builder.RegisterType<VehicleTypesActionCreator>();
            builder.RegisterType<EquipmentActionCreator>();
            builder.RegisterType<SearchActionCreator>();
            builder.RegisterType<ReservationActionCreator>();
            builder.RegisterType<LockUnlockActionCreator>();
            builder.RegisterType<LivePriceActionCreator>();
            builder.RegisterType<CardsActionCreator>();
            builder.RegisterType<ProfileActionCreator>();
            builder.RegisterType<RatingActionCreator>();
            builder.RegisterType<SecurityActionCreator>();
            builder.RegisterType<TransactionsActionCreator>();
            builder.RegisterType<GeofencesActionCreator>();
            builder.RegisterType<ReservationHistoryActionCreator>();
            builder.RegisterType<UserLocationActionCreator>();
            builder.RegisterType<SationsShareActionCreator>();
            builder.RegisterType<StationsRentalActionCreator>();
            builder.RegisterType<VehicleGroupsActionCreator>();
            builder.RegisterType<FCMTokenActionCreator>();
        }

        private static void RegisterPresenters(ContainerBuilder builder)
        {
            builder.RegisterType<DriverPresenter>();
            builder.RegisterType<TransactionHistoryPresenter>();
            builder.RegisterType<ReservationHistoryPresenter>();

            builder.RegisterType<SecurityPresenter>();
            builder.RegisterType<BillingPresenter>();

            builder.RegisterType<LoginPresenter>();
            builder.RegisterType<ProfilePresenter>();
            builder.RegisterType<ReservationPresenter>();
            builder.RegisterType<DirectionsPresenter>();
            builder.RegisterType<VerificationPresenter>();
            builder.RegisterType<LockUnlockPresenter>();
            builder.RegisterType<LivePricePresenter>();
            builder.RegisterType<FilterPresenter>();
            builder.RegisterType<RatingPresenter>();
            builder.RegisterType<RegisterPresenter>();
            builder.RegisterType<PaymentPresenter>();
            builder.RegisterType<DamagesPresenter>();
            builder.RegisterType<FAQPresenter>();
            builder.RegisterType<CardPayPresenter>();
            builder.RegisterType<MapComponentPresenter>();
            builder.RegisterType<ProfileTabsPresenter>();
            // Covers only the closed type BasePresenter<IView>; any other type argument needs its
            // own registration.
            builder.RegisterType<BasePresenter<IView>>();
            builder.RegisterType<SplashPresenter>();
            builder.RegisterType<MapRentalPresenter>();
            builder.RegisterType<TabsPresenter>();
            builder.RegisterType<RentalReservationDetailsPresenter>();
            builder.RegisterType<PaymentsPresenter>();
            builder.RegisterType<CompaniesPresenter>();
            builder.RegisterType<SettingsPresenter>();
        }

        private static void RegisterInteractors(ContainerBuilder builder)
        {
            // PaymentsInteractor is the only interactor registered.
            builder.RegisterType<PaymentsInteractor>();
        }

        /// <summary>
        /// Each dispatch passes through the three middlewares before AppReducer.Reduce computes the
        /// next state. The order of the list fixes how they nest, so reordering them can change
        /// what each one sees.
        /// </summary>
        private static Redux.Store<AppState> BuildStore()
        {
            // The store starts from a default-constructed AppState, and no saved state is loaded
            // here.
            var initState = new AppState();
            return new Redux.Store<AppState>(AppReducer.Reduce, initState,
            Core.Domain.Middlewares.LoggingMiddleware.CreateMiddleware(),
            Core.Domain.Middlewares.AuthMiddleware.CreateMiddleware(),
            Core.Domain.Middlewares.ExpiredReservationMiddleware.CreateMiddleware());
        }
    }
}
