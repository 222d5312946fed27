using Melbevia.Platform;

namespace Melbevia.Platform.Security
{
	/// <summary>
	/// A simple interface for an Operator object.
	/// </summary>
	public interface IOperator
	{
		/// <summary>
		/// The Operator's identifier.
		/// </summary>
		long OperatorId { get; }

		/// <summary>
		/// The Operator's name.
		/// </summary>
		string OperatorName { get; }
		
		/// <summary>
		/// The Operator's culture info.
		/// </summary>
		System.Globalization.CultureInfo Culture { get; }

		/// <summary>
		/// Used to identify the Customer owning this Operator.
		/// </summary>
		string CustomerId { get; set; }
		
		/// <summary>
		/// Queries the Operator for any features it may support and returns true if it does,
		/// or false if it does not.
		/// </summary>
		/// <param name="featureId"></param>
		/// <returns></returns>
		bool HasFeature(string featureId);
	}
}
