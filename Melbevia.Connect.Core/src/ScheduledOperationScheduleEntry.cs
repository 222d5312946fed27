using System;

namespace Melbevia.Connect.Core
{
	/// <summary>
	/// One schedule entry in the form "minute hour day-of-month month day-of-week"
	/// (day-of-week 0-6 from Sunday, 7 is Sunday too). Each field is "*", a number,
	/// a range "a-b" or a comma list of these; an instant is due when every field matches.
	/// </summary>
	public class ScheduledOperationScheduleEntry
	{
		private bool[] _minutes = new bool[60];
		private bool[] _hours = new bool[24];
		private bool[] _daysOfMonth = new bool[32];
		private bool[] _months = new bool[13];
		private bool[] _daysOfWeek = new bool[8];

		public ScheduledOperationScheduleEntry(string schedule)
		{
			string[] fields = schedule.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (fields.Length != 5)
			{
				throw new FormatException(String.Format("Schedule entry '{0}' must have 5 fields: minute hour day-of-month month day-of-week", schedule));
			}

			ParseField(fields[0], _minutes, 0);
			ParseField(fields[1], _hours, 0);
			ParseField(fields[2], _daysOfMonth, 1);
			ParseField(fields[3], _months, 1);
			ParseField(fields[4], _daysOfWeek, 0);
			_daysOfWeek[0] |= _daysOfWeek[7];
		}

		/// <summary>
		/// True when the current time, moved on by the adjustment, falls in a scheduled minute.
		/// </summary>
		public bool IsTimeForContact(DateTime currentTime, TimeSpan preScheduleAdj)
		{
			DateTime time = currentTime + preScheduleAdj;

			return _minutes[time.Minute] && _hours[time.Hour] && _daysOfMonth[time.Day]
				&& _months[time.Month] && _daysOfWeek[(int)time.DayOfWeek];
		}

		private static void ParseField(string field, bool[] values, int lowest)
		{
			foreach (string item in field.Split(','))
			{
				int first = lowest;
				int last = values.Length - 1;

				if (item != "*")
				{
					string[] range = item.Split('-');
					first = Int32.Parse(range[0]);
					last = Int32.Parse(range[range.Length - 1]);

					if (range.Length > 2 || first < lowest || last >= values.Length || first > last)
					{
						throw new FormatException(String.Format("Schedule field '{0}' is out of range", field));
					}
				}

				for (int value = first; value <= last; value++)
				{
					values[value] = true;
				}
			}
		}
	}
}
