/*
 * Saves the status a destination reports for one of our packages. ProcessPackage checks the
 * request and its MessagePackageStatus, writes that status as the package's outbound status for
 * the sending destination inside a persistence transaction, logs it, and answers
 * ProcessingComplete.
 */
namespace Melbevia.Connect.Core.Processors
{
	using System;

	using Melbevia.Connect.Messages;
	using Melbevia.Connect.Persistence;
	using Melbevia.Platform.Logging;

	/// <summary>
	/// Handles a MessagePackageStatus from a destination: the status the destination reports
	/// for one of our packages becomes that package's outbound status for the destination.
	/// </summary>
	public class PackageProcessorPackageStatus : IPackageProcessorPackageStatus
	{
		#region Methods

		public PackageProcessorResponse ProcessPackage(PackageProcessorRequest request)
		{
			PackageProcessorResponse response = new PackageProcessorResponse();

			if (request == null)
			{
				throw new NullReferenceException("PackageProcessorRequest must not be null");
			}

			var statusMessage = request.SystemMessage as MessagePackageStatus;

			if (statusMessage == null)
			{
				throw new NullReferenceException("MessagePackageStatus was not passed to PackageProcessorPackageStatus");
			}

			// The response carries the request's package id, while the update below uses the
			// package id in the status message.
			response.PackageId = request.Package.PackageId;

			var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

			if (packageProvider == null)
			{
				throw new NullReferenceException("Unable to retrieve IPackagePersistence provider");
			}

			using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
			{
				if (context == null)
				{
					throw new NullReferenceException("Unable to retrieve IPersistenceContext provider");
				}

				// The connection is opened before the transaction scope is created on this
				// context.
				context.OpenDBConnection();

				using (var persistenceTransactionScope = context.CreateTransactionScope())
				{
					packageProvider.UpdatePackageOutboundStatus(context, statusMessage.PackageId, request.Destination.DestinationId, statusMessage.Status, statusMessage.Message);

					// Complete is reached only when the update returns without throwing.
					persistenceTransactionScope.Complete();
				}
			}

			// Logging comes after the context is disposed, so it runs only when the update
			// succeeded.
			Log.Info("Package {0} has status {1} at destination {2}:{3}", statusMessage.PackageId, statusMessage.Status, request.Destination.DestinationId, request.Destination.DestinationName);

			response.Status = PackageStatusType.ProcessingComplete;

			return response;
		}

		#endregion Methods

		/// <summary>
		/// The logger instance. Initialized using a lazy load pattern.
		/// </summary>
		private ILogger Log
		{
			get
			{
				// The logger is fetched on first use and then reused.
				if (_logger == null)
				{
					_logger = LoggingFactory.GetLogger();
				}

				return _logger;
			}
		}

		private ILogger _logger;
	}
}
