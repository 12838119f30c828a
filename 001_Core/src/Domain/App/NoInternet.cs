/*
 * Payload-free Redux action; AppActionCreator.NoInternet builds a new instance on every read.
 */
using Redux;
using IAction = Redux.IAction;

namespace Core.Domain.App
{
    class NoInternet : IAction
    {
        public NoInternet()
        {
        }
    }
}
