using Redux;

namespace Core.Domain.App
{
    public static class InitReducer
    {
        /// <summary>
        /// Follows the init request: loading, then its data or its error. Other actions return the
        /// same instance.
        /// </summary>
        public static InitState Reduce(InitState previous, IAction action)
        {
            switch (action)
            {
                case Init.InitRequested _:
                    return previous.With(previous.Init.LoadingState());
                case Init.InitRequestedSucceded succeeded:
                    return previous.With(previous.Init.ResultState(succeeded.InitData));
                case Init.InitRequestedFailed failed:
                    return previous.With(previous.Init.ErrorState(failed.Error));
                default:
                    return previous;
            }
        }
    }
}
