using System.Collections.Generic;

namespace Talrotrolp.Bravelor
{
	/// <summary>
	/// An <c>Identity</c> represents a user whose authorization and entitlements can be checked
	/// for a <c>Service</c>.
	/// </summary>
	public interface Identity : UserHandle
	{
		/// <summary>
		///  Returns <c>true</c> if this identity has successfully been authorized for use. Otherwise returns <c>false</c>.
		/// </summary>
		bool IsAuthorized(Service service);

		/// <summary>
		/// Return <c>true</c> if this identity is entitled to access the specified <paramref name="entitlements"/>
		/// of the specified <paramref name="service"/>.
		/// </summary>
		/// <param name="entitlements">Entitlements array.</param>
		/// <param name="service">Service on which entitlements should be checked.</param>
		/// <returns><c>true</c> if this identity is entitled to access all the given <paramref name="entitlements"/>.
		/// Otherwise return <c>false</c>.</returns>
		bool HasEntitlements(int[] entitlements, Service service);

		/// <summary>
		/// Extended version of <see cref="HasEntitlements(int[], Service)"/>
		/// </summary>
		/// <param name="failedEntitlements">Can be <c>NULL</c>.
		/// Otherwise receives the entitlements that this identity is not entitled to.</param>
		bool HasEntitlements(int[] entitlements, Service service, List<int> failedEntitlements);

		/// <summary>
		/// Same as <see cref="HasEntitlements(int[], Service)"/> but uses <c>entitlements</c>
		/// element to get a list of entitlements.
		/// </summary>
		bool HasEntitlements(Element entitlements, Service service);

		/// <summary>
		/// Same as <see cref="HasEntitlements(int[], Service, List{int})"/>
		/// but uses <c>entitlements</c> element to get a list of entitlements.
		/// </summary>
		bool HasEntitlements(Element entitlements, Service service, List<int> failedEntitlements);

		/// <summary>
		///  Returns seat type of this identity.
		/// </summary>
		SeatType SeatType { get; }
	}
}
