/*
 * Runs one purge pass over stored packages. It gets the package, configuration and context
 * providers from ProviderFactory, opens the database connection and reads the local options. It
 * then runs four package purges and one outbound file purge, all through that one context. Each
 * step's result is only logged, so a false result neither stops the later steps nor changes the
 * return value. Any exception is logged with its chain of inner exceptions and rethrown.
 */
using System;
using System.Text;
using Melbevia.Platform.Logging;

namespace Melbevia.Connect.Persistence
{
	public class PurgeManager : IPurgeProcessor
	{

		Melbevia.Platform.Logging.ILogger _logger;

		#region IPurgeProcessor Members

		/// <summary>
		/// Returns true whenever every step completes without throwing, so failure reaches the
		/// caller only as an exception.
		/// </summary>
		public bool PurgeProcessing()
		{
			try
			{
				Log.Info("Starting purge processing");

				IPackagePersistence packagePersistence = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();
				if (packagePersistence == null)
				{
					throw new NullReferenceException("Unable to retrieve IPackagePersistence provider");
				}
				IConfigurationPersistence configPersistence = 
					ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
				if (configPersistence == null)
				{
					throw new NullReferenceException("Unable to retrieve IConfigurationPersistence provider");
				}

				// The context is disposed when this block ends, including when a purge throws.
				using (IPersistenceContext context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
				{
					if (context == null)
					{
						throw new NullReferenceException("Unable to retrieve IPersistenceContext provider");
					}
					// The connection must be open before GetLocalOptions, because the options are
					// read through this same context.
					context.OpenDBConnection();
					LocalConfigurationOptions localOptions = configPersistence.GetLocalOptions(context);
					if (localOptions == null)
					{
						throw new NullReferenceException("Unable to retrieve LocalConfigurationOptions");
					}

					// result is overwritten by each purge and only logged, never returned.
					bool result = false;
					Log.Info("Starting purge of completed inbound packages older than {0} days", localOptions.InboundPurgeDays);
					result = packagePersistence.PurgeInboundPackages(context, localOptions.InboundPurgeDays, false);
					Log.Info("Finished purge of completed inbound packages: Result={0}", result);

					Log.Info("Starting purge of completed outbound packages older than {0} days", localOptions.OutboundPurgeDays);
					result = packagePersistence.PurgeOutboundPackages(context, localOptions.OutboundPurgeDays, false);
					Log.Info("Finished purge of completed outbound packages: Result={0}", result);

					// The true flag goes with the incomplete-package passes, and both incomplete
					// passes share NotCompletedPurgeDays instead of separate inbound and outbound
					// ages.
					Log.Info("Starting purge of incomplete inbound packages older than {0} days", localOptions.NotCompletedPurgeDays);
					result = packagePersistence.PurgeInboundPackages(context, localOptions.NotCompletedPurgeDays, true);
					Log.Info("Finished purge of incomplete inbound packages: Result={0}", result);

					Log.Info("Starting purge of incomplete outbound packages older than {0} days", localOptions.NotCompletedPurgeDays);
					result = packagePersistence.PurgeOutboundPackages(context, localOptions.NotCompletedPurgeDays, true);
					Log.Info("Finished purge of incomplete outbound packages: Result={0}", result);

					Log.Info("Starting purge of outbound files in {0}", localOptions.OutboundPackagePath);
					int filesDeleted = packagePersistence.PurgeOutboundFiles(context, localOptions.OutboundPackagePath);
					Log.Info("Finished purge of outbound files: Files Deleted={0}", filesDeleted);
				}

				Log.Info("Finished purge processing");
			}
			catch (Exception ex)
			{
				LogException("PurgeProcessing", ex);
				throw ex;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// The logger is fetched on first use and then cached in _logger.
		/// </summary>
		private Melbevia.Platform.Logging.ILogger Log
		{
			get
			{
				if (_logger == null)
				{
					_logger = LoggingFactory.GetLogger();
				}
				return _logger;
			}
		}

		/// <summary>
		/// Builds a single line from the outer message and each inner message in order, for example
		/// "PurgeProcessing Exception:A InnerException:B".
		/// </summary>
		private void LogException(string message, Exception exception)
		{
			StringBuilder error = new StringBuilder(message);
			error.Append(" Exception:");
			error.Append(exception.Message);
			for (Exception e = exception.InnerException; e != null; e = e.InnerException)
			{
				error.Append(" InnerException:");
				error.Append(e.Message);
			}
			Log.Error(error.ToString());
		}

	}//end of class

}//end of namespace
