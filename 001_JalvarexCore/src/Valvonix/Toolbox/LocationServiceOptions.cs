namespace Valvonix.Toolbox
{
	/// <summary>
	/// Options of the LocationService, that filters location updates
	/// </summary>
	public sealed class LocationServiceOptions
	{
		private int movementThreshold;

		private int minimumDistance = 20;
		
		/// <summary>
		/// A location whose horizontal accuracy is strictly greater than this
		/// is considered unreliable and will not be used in update triggered by time
		/// instead
		/// </summary>
		private int maximumWeakHorizontalAccuracy = 200;

		/// <summary>
		/// A location whose vertical accuracy is strictly greater than this
		/// is considered unreliable and will not be used in update triggered by time
		/// instead
		/// </summary>
		private int maximumWeakVerticalAccuracy = 5;

		/// <summary>
		/// Read-only; nothing in this class assigns the backing field, so it keeps its initial
		/// value.
		/// </summary>
		public int MovementThreshold => movementThreshold;

		/// <summary>
		/// A location whose horizontal accuracy is strictly greater than this
		/// is considered unreliable and will not be used in update triggered by time
		/// instead
		/// </summary>
		public int MaximumWeakHorizontalAccuracy => maximumWeakHorizontalAccuracy;

	}
}
