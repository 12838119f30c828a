/*
 * Redux actions for the three stages of reverse geocoding. SearchBarReducer maps InProgress to
 * loading, Success to a placemark result and Failed to a places error.
 */
using Xamarin.Essentials;
using Redux;

namespace Core.Presentation.Map.Search.Actions
{
    public abstract class ReverseGeocoding : IAction
    {
        protected ReverseGeocoding()
        {
        }

        public class InProgress : ReverseGeocoding
        {
        }

        public class Success : ReverseGeocoding
        {
            public Success(Placemark placemark)
            {
                Placemark = placemark;
            }
            public Placemark Placemark { get; }
        }

        public class Failed : ReverseGeocoding
        {
        }
    }
}
