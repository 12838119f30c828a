/*
 * Redux action carrying a latitude/longitude pair as floats and an integer radius; none of its
 * properties can change after construction.
 */
using Redux;

namespace Core.Domain.Search
{
    public class SetTerms : IAction
    {
        public int Radius { get; }
        public float Latitude { get; }
        public float Longitude { get; }

        public SetTerms(float latitude, float longitude, int radius)
        {
            this.Latitude = latitude;
            this.Radius = radius;
            this.Longitude = longitude;
        }
    }
}
