/*
 * One row of price text: quantity prefix, title and a preformatted cost string.
 */
namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails
{
    public class PriceElement
    {
        public string Value { get; set; }
        public string Title { get; set; }
        public string Cost { get; set; }
    }
}
