using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Melbevia.Connect.Core.Operations;

namespace Melbevia.Connect.Core
{
	/// <summary>
	/// Represents a scheduled operation.  This could be a scheduled
	///		ContactAllDestinations or a package processor.
	/// </summary>
	public class ScheduledOperation
	{
		private int _destinationId = 0;
        private string _destinationName;
		private OperationRequestType _requestType;
        private string _schedule = string.Empty;
        private DateTime _lastCheckedTime = DateTime.MinValue;

        private List<ScheduledOperationScheduleEntry> _schedules = new List<ScheduledOperationScheduleEntry>();

		public ScheduledOperation(
			OperationRequestType requestType,
			int destinationId,
            string destinationName,
			string contactSchedule)
		{
            _requestType = requestType;
            _destinationId = destinationId;
            _destinationName = destinationName;           
            _schedule = contactSchedule;

            ParseSchedule(contactSchedule);
        }

        /// <summary>
        /// Use this constructor when there is no destination Id, for example
        /// with a package processor operation.
        /// </summary>
        public ScheduledOperation(
            OperationRequestType requestType,
            string contactSchedule)
            : this (requestType, 0, String.Empty, contactSchedule)
        {  }
		
		/// <summary>
		/// Destination Id if there is one. 
		/// </summary>
		public int DestinationId
		{
			get {return _destinationId;}
			set {_destinationId = value;}
		}

        public string DestinationName
        {
            get { return _destinationName; }
            set { _destinationName = value; }
        }

        public ReadOnlyCollection<ScheduledOperationScheduleEntry> Schedules
        {
            get { return _schedules.AsReadOnly(); }
        }

		public string Schedule
		{
			get { return _schedule; }
		}

		/// <summary>
		/// The last time the contact schedule was investigated.
		/// </summary>
		public DateTime LastCheckedTime
		{
			get {return _lastCheckedTime;}
			set {_lastCheckedTime = value;}
		}

		/// <summary>
		/// Operation request type. 
		/// </summary>
		public OperationRequestType RequestType
		{
			get {return _requestType;}
		}

 		/// <summary>
		/// Parse the schedule
		/// </summary>
		private void ParseSchedule(string contactSchedule)
		{
            string trimmedSchedule = contactSchedule.Trim();

            // check for multiple schedules.
            string[] schedulesArray = trimmedSchedule.Split(new char[] { '/' });
            foreach (string schedule in schedulesArray)
            {
                ScheduledOperationScheduleEntry contactEntry = new ScheduledOperationScheduleEntry(schedule);
                _schedules.Add(contactEntry);
            }

		}

		public bool IsTimeForContact(DateTime currentTime, TimeSpan preScheduleAdj)
		{
            bool isTimeForContact = false;
            foreach (ScheduledOperationScheduleEntry scheduleEntry in _schedules)
            {
                if (scheduleEntry.IsTimeForContact(currentTime, preScheduleAdj))
                {
                    isTimeForContact = true;
                }
            }

            return isTimeForContact;
        }


	}
}
