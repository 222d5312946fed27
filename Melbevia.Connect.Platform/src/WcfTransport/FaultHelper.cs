using System;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using Melbevia.Platform.Logging;

namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// Summary description for FaultHelper.
	/// </summary>
	public static class FaultHelper
	{
		#region fields
		private static ILogger _logger;
		#endregion

		/// <summary>
		/// 
		/// </summary>
		/// <param name="message"></param>
		/// <param name="exception"></param>
		public static void ThrowServiceFault(string message, Exception exception)
		{
			if (exception != null)
			{
				StringBuilder SB = new StringBuilder(message);

				SB.Append(" Exception:");
				SB.Append(exception.Message);

				Exception currentException = exception.InnerException;

				while (currentException != null)
				{
					SB.Append(" InnerException:");
					SB.Append(currentException.Message);

					currentException = currentException.InnerException;
				}
				Log.Error(SB.ToString());

				FaultException fe = CreateFaultException(exception, SB.ToString());

				if (fe != null)
				{
					throw fe;
				}
			}
			else
			{
				Log.Error(message);

				throw new FaultException(message);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="message"></param>
		/// <param name="exception"></param>
		/// <param name="exceptionTypeToThrow"></param>
		public static void ThrowServiceFault(string message, Exception exception, Type exceptionTypeToThrow)
		{
			StringBuilder SB = new StringBuilder(message);

			if (exception != null)
			{
				SB.Append(" Exception:");
				SB.Append(exception.Message);

				Exception currentException = exception.InnerException;

				while (currentException != null)
				{
					SB.Append(" InnerException:");
					SB.Append(currentException.Message);

					currentException = currentException.InnerException;
				}
			}

			string msg = SB.ToString();

			Log.Error(msg);

			Exception exToThrow = null;

			ConstructorInfo ctor = exceptionTypeToThrow.GetConstructor(new Type[]{typeof(string)});

			if (ctor != null)
			{
				exToThrow = ctor.Invoke(new Object[]{msg}) as Exception;

				//Wrap the new exception in a FaultException
				FaultException fe = CreateFaultException(exToThrow, msg);

				if (fe != null)
				{
					throw fe;
				}
			}

			throw new FaultException(msg);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		private static FaultException CreateFaultException(Exception exception, string message)
		{
			FaultException fe = null;

			Type generic = typeof(FaultException<>);

			//get the FaultException<ExType> from the original exception
			Type constructedType = generic.MakeGenericType(new Type[]{exception.GetType()});

			//constructor that takes type of the ExceptionObject and a string
			ConstructorInfo ctorInfo =
				constructedType.GetConstructor(
					new Type[]{exception.GetType(), typeof(string)});

			//create the exception object using the constructor that takes the exceptionObject
			//itself for the first param and then a string
			if (ctorInfo != null)
			{
				fe = ctorInfo.Invoke(new Object[]{exception, message}) as FaultException;
			}

			return fe;
		}

		private static ILogger Log
		{
			get
			{
				if (_logger == null)
					_logger = LoggingFactory.GetLogger();
				return _logger;
			}
		}
	}
}
