/*
 * Pairs a name with a Xamarin.Essentials Location; the constructor sets both, and both stay
 * settable.
 */
using Xamarin.Essentials;

namespace Core.Data.DTO
{
    public class Place
    {
        public Place(string name, Location location)
        {
            Name = name;
            Location = location;
        }

        public string Name { get; set; }

        public Location Location { get; set; }
    }
}
