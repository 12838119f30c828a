/*
 * Redux action carrying a picked place; the reducer stores it and closes the places list.
 */
using Core.Data.DTO;
using Redux;

namespace Core.Presentation.Map.Search.Actions
{
    internal class PickPlace : IAction
    {
        public PickPlace(Place place)
        {
            Place = place;
        }

        public Place Place { get; }
    }

}
