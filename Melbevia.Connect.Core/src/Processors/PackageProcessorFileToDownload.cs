namespace Melbevia.Connect.Core.Processors
{
	using System;
	using System.Diagnostics;
	using System.Text;

	using Melbevia.Connect.Messages;
	using Melbevia.Connect.Persistence;
	using Melbevia.Platform.Logging;

	public class PackageProcessorFileToDownload : IPackageProcessorFileToDownload
	{
		#region Methods

		public PackageProcessorResponse ProcessPackage(PackageProcessorRequest request)
		{
			PackageProcessorResponse response = new PackageProcessorResponse();
			
			// An All is good return status
			response.Status = PackageStatusType.ProcessingComplete;
	
			GetFileResponse getFileResponse = null;
			
			// check request for required things
			if (request == null)
			{
				throw new NullReferenceException("PackageProcessorRequest must not be null");
			}

			if (request.ProtocolProvider == null)
			{
				throw new NullReferenceException("ProtocolProvider must not be null");
			}

			if (request.SessionSettings == null)
			{
				throw new NullReferenceException("SessionSettings must not be null");
			}

			var messageFile = request.SystemMessage as MessageFileToDownload;

			if (messageFile == null)
			{
				throw new NullReferenceException("MessageFileToDownload was not passed to PackageProcessorFileToDownload");
			}

			if (string.IsNullOrEmpty(messageFile.FileName))
			{
				throw new InvalidOperationException(string.Format("No file to download for MessageFileToDownload package {0}", request.Package.PackageId));
			}

			_initialRetryCount = request.InitialRetryCount;
			
			// Set up the initial response
			response.PackageId = request.Package.PackageId;
			
			// Log it
			var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

			if (packageProvider == null)
			{
				throw new NullReferenceException("Unable to retrieve IPackagePersistence provider");
			}

			var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();

			if (context == null)
			{
				throw new NullReferenceException("Unable to retrieve IPersistenceContext provider");
			}
			
			Log.Info("About to download file for package {0} from destination: {1}:{2} - compression: {3}", request.Package.PackageId, request.Destination.DestinationId, request.Destination.DestinationName, messageFile.IsCompressed);

			Stopwatch stopWatch = new Stopwatch();
			
			using (context)
			{
				context.OpenDBConnection();

				// Receive the MessageFileToDownload as a Package into the InboundQueue
				ReceiveNewPackage(packageProvider, context, request.Destination, request, response);

				// Call getmessage
				UpdateDestinationStatus(request, response);

				// call GetFile
				GetFileRequest getFileRequest = new GetFileRequest();

				getFileRequest.PackageId = request.Package.PackageId;
				getFileRequest.FilePath = messageFile.FileRetrievalPath;
				getFileRequest.PartialFileLength = 0;
				getFileRequest.SenderId = request.SessionSettings.SenderId;
				getFileRequest.IsCompressed = messageFile.IsCompressed;
				
				if (request.IsRetryRequest)
				{
					// If it is not our first retry, then set the resume transfer flag. This causes the remote system to send us a new file name and part file size.
					getFileRequest.IsResumeTransfer = request.RetryCount > 1;
				}
				else
				{
					getFileRequest.IsResumeTransfer = false;
				}
				
				try
				{
						stopWatch.Start();
						
						// Down load the file
						getFileResponse = request.ProtocolProvider.GetFile(getFileRequest);

						// After the file has been downloaded and transferred, update the response from the GetFileResponse object which may have different values than are currently set.
						if (getFileResponse.Status == PackageStatusType.LastPartReceived)
						{
							response.Status = PackageStatusType.LastPartReceived;
							response.Message = string.Empty;
						}
						else
						{
							response.Status = getFileResponse.Status;
							response.Message = getFileResponse.Message;
						}
						
						stopWatch.Stop();
						Log.Info("Downloaded file for package {0} from destination: {1}:{2} - compression: {3} - Elapsed time: {4}", request.Package.PackageId, request.Destination.DestinationId, request.Destination.DestinationName, messageFile.IsCompressed, stopWatch.Elapsed);
				}
				catch (Exception exception)
				{
						LogException("ProcessPackage", exception);
						
						response.Message = exception.Message;
						response.Status = PackageStatusType.UnexpectedError;
				}
				finally
				{
					// Update inbound package status
					if (getFileResponse != null)
					{
						UpdatePackageInboundStatus(packageProvider, context, request.Package.PackageId, getFileResponse.FilePath, response.Status, response.Message, getFileResponse);
					}
					else
					{
						UpdatePackageInboundStatus(packageProvider, context, request.Package.PackageId, messageFile.FileRetrievalPath, response.Status, response.Message, getFileResponse);
					}
						
					if (response.Status != PackageStatusType.LastPartReceived)
					{
						response.RetryRequired = true;
					}
				}
			}

			return response;
		}

		/// <summary>
		/// Updates the destination table with the last package's ID, receipt ID and status
		/// Throws InvalidOperationException if GetMessageResponse object is null
		/// Throws InvalidOperationException if the response status is not the expected status update result
		/// </summary>
		/// <param name="request">The Transmission Processor Request</param>
		/// <param name="response">The Transmission Processor Response</param>
		private static void UpdateDestinationStatus(PackageProcessorRequest request, PackageProcessorResponse response)
		{
			GetMessageRequest getMessageRequest = new GetMessageRequest(request.SessionSettings.SenderId);

			getMessageRequest.LastRetrievedMessageId = response.PackageId;
			getMessageRequest.LastRetrievedMessageMessage = response.Message;
			getMessageRequest.LastRetrievedMessageReceiptId = response.ReceiptId;
			getMessageRequest.LastRetrievedMessageStatus = response.Status;
			getMessageRequest.IsStatusUpdateOnly = true;

			GetMessageResponse getMessageResponse = request.ProtocolProvider.GetMessage(getMessageRequest);

			if (getMessageResponse == null)
			{
					throw new InvalidOperationException(string.Format("UpdateDestinationStatus: Error calling GetMessage for {0}. No response object returned.", request.SessionSettings.DestinationAddress));
			}

			if (getMessageResponse.Status != PackageStatusType.StatusUpdateComplete)
			{
				throw new InvalidOperationException(string.Format("UpdateDestinationStatus: Unexpected status of {0} returned from GetMessage for {1}", getMessageResponse.Status, request.SessionSettings.DestinationAddress));
			}
		}
		
		/// <summary>
		/// Receive the MessageFileToDownload as a Package into the InboundQueue
		/// </summary>
		/// <param name="packageProvider">Package Provider object</param>
		/// <param name="context">The persistence context</param>
		/// <param name="destination">The destination</param>
		/// <param name="request">The Package Processor Request</param>
		/// <param name="response">The Package Processor Response</param>
		private void ReceiveNewPackage(IPackagePersistence packageProvider, IPersistenceContext context, PackageDestination destination, PackageProcessorRequest request, PackageProcessorResponse response)
		{
			Guid receiptId = Guid.Empty;
						
			using (var persistenceTransactionScope = context.CreateTransactionScope())
			{
				if (request.Package != null)
				{
					request.Package.SenderId = destination.DestinationName;
					request.Package.Status = PackageStatusType.ProcessingComplete;
					request.Package.RetryCount = _initialRetryCount;

					// The payload is the file name. We must preserve it.
					string messageFileName = request.Package.Payload;

					receiptId = packageProvider.ReceivePackage(context, request.Package);

					// Set the Payload back to what it originally was
					request.Package.Payload = messageFileName;

					// Next time through we want to the retry count to be zero so later if the file download fails transmission can retry.
					request.Package.RetryCount = 0;
				}

				persistenceTransactionScope.Complete();
			}
			
			if (receiptId != Guid.Empty)
			{
				Log.Info("Receiving MessageFileToDownload package {0} from destination: {1}:{2} with receipt {3}", request.Package.PackageId, destination.DestinationId, destination.DestinationName, receiptId);

				// set next package ID and ReceiptId
				response.PackageId = request.Package.PackageId; 
				response.ReceiptId = receiptId;
				response.Status = PackageStatusType.ProcessingComplete;
			}
		}
		
		/// <summary>
		/// Update the package status in the DB using the package ID
		/// </summary>
		/// <param name="packageProvider">Package Provider object</param>
		/// <param name="context">The persistence context</param>
		/// <param name="packageId">The Package ID</param>
		/// <param name="filePath">The name of the file downloaded from the remote system to local filesystem</param>
		/// <param name="newStatus">New status</param>
		/// <param name="message">Status message</param>
		/// <param name="getFileResponse">The GetFileResponse returned with details about compression etc.</param>
		private void UpdatePackageInboundStatus(IPackagePersistence packageProvider, IPersistenceContext context, Guid packageId, string filePath, PackageStatusType newStatus, string message, GetFileResponse getFileResponse)
		{
			try
			{
				using (var persistenceTransactionScope = context.CreateTransactionScope())
				{
					// Look up the package in the database
					var package = packageProvider.GetPackageInbound(context, packageId);

					if (package == null)
					{
						throw new InvalidOperationException(string.Format("Unable to retrieve inbound package Id {0}", packageId));
					}

					if (newStatus == PackageStatusType.LastPartReceived)
					{
						// Clear out retry count. We do this for a couple of reasons:
						//
						// 1. For restarts
						// 2. We do not currently retry downloads since they can be hugely long running.
						//
						package.RetryCount = 0;
					}

					package.PayloadPath = filePath;

					if (getFileResponse != null)
					{
						package.IsCompressed = getFileResponse.IsCompressed;
						package.CompressedPayloadSize = getFileResponse.CompressedPayloadSize;
						package.UncompressedPayloadSize = getFileResponse.UncompressedPayloadSize;
					}
					
					package.Status = newStatus;

					// Update the package
					bool status = packageProvider.UpdatePackageInbound(context, package, message);
					
					if (!status)
					{
						throw new InvalidOperationException(string.Format("Unable to update inbound package Id {0}", packageId));
					}

					persistenceTransactionScope.Complete();
				}
			}
			catch (Exception e)
			{
				LogException("UpdatePackageInboundStatus", e);
				throw;
			}
		}
		
		#endregion Methods

		/// <summary>
		/// Logs exception and exception messages
		/// </summary>
		/// <param name="message">The message to log while logging exception</param>
		/// <param name="exception">The exception to log</param>
		private void LogException(string message, Exception exception)
		{
			StringBuilder stringBuilder = new StringBuilder(message);

			stringBuilder.Append(" Exception:");
			stringBuilder.Append(exception.Message);
			
			for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
			{
				stringBuilder.Append(" InnerException:");
				stringBuilder.Append(innerException.Message);
			}

			Log.Error(stringBuilder.ToString());
		}

		/// <summary>
		/// The logger instance. Initialized using a lazy load pattern.
		/// </summary>
		private ILogger Log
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
	
		private int _initialRetryCount;

		private ILogger _logger;
	}
}
