namespace Core.Domain.Reservation
{
	/// <summary>
	/// Stages of the share map flow; the view shown depends on the current value.
	/// </summary>
	public enum ShareReservationStage
	{
		//no search action has taken place
		InitSearchState,
		//search results are returned normally
		NormalState,
		//vehicle details dialog is shown
		VehicleDetailsState,
		//station details dialog is showing
		StationDetailsState,
		/// <summary>
		/// Station details opened while a trip is running, kept apart from StationDetailsState.
		/// </summary>
		StationDetailsStateOnTrip,
		OnTrip, //in this state, user has reserved a vehicle + KEY and no credentials.
		NeedsVerification,
        NeedsUnlocking, //in this state, user has a reservation and the vehicle is ready to unlock
        NeedsLocking, //in this state, user has a reservation and the vehicle is ready to lock
        Payment //payment failed after the vehicle was unlocked
	}
}
