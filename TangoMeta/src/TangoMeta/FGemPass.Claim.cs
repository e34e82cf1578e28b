using System;
using System.Linq;

namespace TangoMeta
{
	/// <summary>The gem pass's days: PassType days from StartTime, one claim a day, each day's window a UTC day long from the start time.</summary>
	public partial class FGemPass
	{
		/// <summary>Per day of the pass, whether it was claimed.</summary>
		public bool[] DayPeriods { get { return Enumerable.Range(0, Math.Max(0, PassType)).Select(ClaimedDays.Contains).ToArray(); } }

		/// <summary>
		/// True when today's day can be claimed. day is today's index (-1 with no pass or once it has run out, and
		/// then period is -1 too); period is the seconds until today's window closes.
		/// </summary>
		public bool DetermineClaimStatus(DateTime utcNow, out int period, out int day)
		{
			day = DBID == 0 ? -1 : (int)Math.Floor((utcNow - StartTime).TotalDays);
			if (day < 0 || day >= PassType)
			{
				day = -1;
				period = -1;
				return false;
			}
			period = (int)Math.Ceiling((StartTime.AddDays(day + 1) - utcNow).TotalSeconds);
			return !ClaimedDays.Contains(day);
		}
	}
}
