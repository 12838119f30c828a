using Core.Data.DTO;
using Core.Domain.Async;

namespace Core.Domain.App
{
    /// <summary>
    /// Load status of the app's init data (company, vehicle types and the rest).
    /// </summary>
    public class InitState
    {
        public InitState()
        {
            Init = new Async<InitData>();
        }

        private InitState(Async<InitData> init)
        {
            Init = init;
        }

        public Async<InitData> Init { get; }

        /// <summary>
        /// A null argument keeps the current value.
        /// </summary>
        public InitState With(Async<InitData> Init = null) => new InitState(Init ?? this.Init);
    }
}
