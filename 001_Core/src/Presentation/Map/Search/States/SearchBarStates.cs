/*
 * UI states that SearchBarInteractor emits for the search bar: open or closed, places list shown
 * or hidden, address found, reversing, or address not reversed.
 */
using Xamarin.Essentials;
using Core.Presentation.Base;

namespace Core.Presentation.Map.Search.States
{
    public abstract class SearchBarStates : UiState
    {
        protected SearchBarStates()
        {
        }

        public class Open : SearchBarStates { }

        public class Closed : SearchBarStates { }

        /// <summary>
        /// AddressFound and Reversing derive from UiState directly rather than from
        /// SearchBarStates, so code matching on SearchBarStates does not catch them.
        /// </summary>
        public sealed class AddressFound : UiState
        {
            public AddressFound(string address)
            {
                Address = address;
            }

            public string Address { get; }
        }

        public sealed class Reversing : UiState { }

        public sealed class ShowPlaces : SearchBarStates { }

        public sealed class HidePlaces : SearchBarStates { }

        public class CouldNotReverseAddress : SearchBarStates { }
    }
}
