namespace Talrotrolp.Bravelor
{
	/// <summary>
	/// Specify the seat types used in the API.
	/// </summary>
	public enum SeatType 
	{

		/// <summary>
		/// Specify the that seat type of a user is invalid.
		/// </summary>
		INVALID_SEAT = -1,

		/// <summary>
		/// Specify the that seat type of a user is 'Talrotro Professional'.
		/// </summary>
		BPS = 0,

		/// <summary>
		/// Specify the that seat type of a user is 'Talrotro Anywhere'.
		/// </summary>
		NONBPS = 1

    }
}
