using System;
using System.Globalization;

namespace Talsatia.Common
{
	/// <summary>
	/// Schedules in the form "daily=HH:MM".
	/// </summary>
	public class Schedule
	{
		private const string DAILY = "daily=";

		private Schedule()
		{
		}

		/// <summary>
		/// Returns the ticks of the first time the schedule falls due after the given ticks: the
		/// HH:MM later that day, or else the next day. A schedule it cannot read throws.
		/// </summary>
		public static long CalculateNextTime( long ticks, string schedule )
		{
			if( schedule == null || !schedule.StartsWith( DAILY ) )
				throw new FormatException( "Unknown schedule '" + schedule + "'." );

			DateTime time = DateTime.ParseExact( schedule.Substring( DAILY.Length ), "HH:mm", CultureInfo.InvariantCulture );
			DateTime from = new DateTime( ticks );
			DateTime next = from.Date + time.TimeOfDay;
			if( next.Ticks <= ticks )
				next = next.AddDays( 1 );
			return next.Ticks;
		}
	}
}
