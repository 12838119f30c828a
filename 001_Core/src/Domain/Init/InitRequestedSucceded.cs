/*
 * Reports successful initialisation and carries the loaded InitData for reducers to place in
 * state.
 */
using Redux;
using Core.Data.DTO;

namespace Core.Domain.Init
{
    public class InitRequestedSucceded : IAction
    {
        public InitRequestedSucceded(InitData initData)
        {
            InitData = initData;
        }

        public InitData InitData { get; set; }
    }
}
