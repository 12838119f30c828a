/*
 * Defines what the directions screen shows: distance with progress, location, timer, Get the car
 * button state and the Cardlink cancel flow.
 */
using Core.Presentation.Base;
namespace Core.Presentation.Directions
{
	public interface IDirectionsView : IView
	{
		void ShowDistance(double distanceInKilometers, int progress);

		void ShowLocation(string location);

		/// <summary>
		/// Origin and destination are passed as one named four-value tuple rather than four
		/// separate parameters.
		/// </summary>
		void ShowLatLon((double origLat, double origLon, double destLat, double destLon) location);

		void NavigateToPinVerification();

		void ShowStopTime(string timer);

		void DisableGetTheCar();

		void EnableGetTheCar();

        void StartCardlinkCancelation();

        void ShowCancelError();
	}
}
