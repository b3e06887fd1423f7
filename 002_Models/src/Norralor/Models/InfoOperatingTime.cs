using System;
using Cymetra;

namespace Norralor.Models
{
	public class InfoOperatingTime
	{
		public int WeekDay { get; set; }
		public string OpenTime { get; set; }
		public string CloseTime { get; set; }


		/// <summary>
		/// Both times present gives "open-close". Open time alone gets the "Opens " prefix only
		/// when it has exactly one colon and is not vague, so "9:00" becomes "Opens 9:00". Close
		/// time alone is shown as-is, and neither gives an empty string.
		/// </summary>
		public string TimeForDisplay
		{
			get 
			{ 
				string otime = OpenTimeForDisplay;
				string ctime = CloseTimeForDisplay;

				string result = "";

				if(! string.IsNullOrEmpty(otime) 
					&& ! string.IsNullOrEmpty(ctime))
				{
					result = otime + "-" + ctime;
				}
				else if(! string.IsNullOrEmpty(otime))
				{
					string[] check = otime.Split(':');

					// Make sure we have one colon... this
					// will let us know that we can use the string as a time...
					// otherwise without the above check, we would end up
					// printing "Opens has no time specified" on screen.
					if(check.Length == 2)
					{
						bool isVagueTime = false;
						char[] otimearr = otime.ToCharArray();
						for(int i = 0; i < otime.Length; i++){
							// Any character whose code is outside 41–57 and is not 58 marks the
							// time as vague, so it is shown without the prefix.
							if((otimearr[i] < 41 || otimearr[i] > 57)  && otimearr[i] != 58)
								isVagueTime = true;
						}
						if(isVagueTime){
							result = otime;
						}else{
							result = "Opens " + otime;
						}
					}
					else
					{
						result = otime;
					}
				}
				else if(! string.IsNullOrEmpty(ctime))
				{
					result = ctime;
				}

				return result;
			}

		}


		public string OpenTimeForDisplay
		{
			get { return Formatting.FormatTimeForDisplay (OpenTime); }
		}

		public string CloseTimeForDisplay
		{
			get { return Formatting.FormatTimeForDisplay (CloseTime); }
		}

		public string WeekDayName
		{
			get 
			{
				// Only 1 (Sunday) through 7 (Saturday) map to a day. Any other value, including
				// the default 0, reads "Every Day".
				switch(WeekDay)
				{
					case 2 : return DayOfWeek.Monday.ToString();
					case 3 : return DayOfWeek.Tuesday.ToString();
					case 4 : return DayOfWeek.Wednesday.ToString();
					case 5 : return DayOfWeek.Thursday.ToString();
					case 6 : return DayOfWeek.Friday.ToString();
					case 7 : return DayOfWeek.Saturday.ToString();
					case 1 : return DayOfWeek.Sunday.ToString();

					default : return "Every Day";
				}
			}
		}
	}
}
