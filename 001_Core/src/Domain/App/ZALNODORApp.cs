using Autofac;
using Core.Data.Di;
using Core.Data.Network;
using Core.Data.Schedulers;
using Redux;

namespace Core.Domain.App
{
    /// <summary>
    /// Hands the container's store, API and schedulers to the code. Each read resolves from
    /// Ioc.Container, so a rebuilt container is picked up at once.
    /// </summary>
    public static class ZALNODORApp
    {
        public static IStore<AppState> Store => Ioc.Container.Resolve<IStore<AppState>>();

        public static IQuaroLixApi Api => Ioc.Container.Resolve<IQuaroLixApi>();

        public static IPolicy BackgroundPolicy => Ioc.Container.ResolveKeyed<IPolicy>(RxSchedulers.Background);

        public static IPolicy MainThreadPolicy => Ioc.Container.ResolveKeyed<IPolicy>(RxSchedulers.Main);
    }
}
