/*
 * Signals that initialisation has started; the action carries no data.
 */
using Redux;

namespace Core.Domain.Init
{
    public class InitRequested : IAction
    {
        public InitRequested()
        {
        }
    }
}
