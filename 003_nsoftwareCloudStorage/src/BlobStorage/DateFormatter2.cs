/*
 * Holds one moment as separate calendar and clock fields plus the local UTC offset, and writes
 * them into a TextBuffer following a pattern of letter runs. The fields come from a DateTime
 * through the constructors, or from Unix milliseconds through SetFromUnixMillis, which zeroes the
 * offset. Format reads the fields, using GetHour12 and GetZoneName for the 12-hour value and the
 * zone abbreviation. A zero-tick DateTime counts as empty: the date fields stay 0, while the
 * offset is still taken from the current time.
 */
using System;


using TimeZone = System.TimeZone;
using DateTime = System.DateTime;

namespace BlobStorage 
{
	sealed class DateFormatter2
	{
        //Default constructor	
        public DateFormatter2() : this (false)
		{
		}

        /// <summary>
        /// False selects the zero-tick EmptyDate, so every date field stays 0.
        /// </summary>
        public DateFormatter2(bool useNow) : this(useNow ? System.DateTime.Now : EmptyDate)
        {
        }

        private int year = 0;
        private int month = 0;
        private int day = 0;
        private int dayOfWeek = 0;
        private int hour = 0;
        private int minute = 0;
        private int second = 0;
        private int millisecond = 0;
        /// <summary>
        /// Updated by SetFrom and GetHour12; drives the A and AM/PM output.
        /// </summary>
        private bool isAm = true;
        /// <summary>
        /// Whole hours and leftover minutes of the local offset, taken from the same TimeSpan; for
        /// -03:30 they are -3 and -30.
        /// </summary>
        private int utcOffset = 0;
        private int utcOffsetMinutes = 0;

        // ---------------------- Private Static Fields
        private static String[] ZoneNames = new String[] { "IDLW", "NT ", "AHST", "YST", "PST", "MST", "CST", "EST", "EDT", "", "AT ", "WAT", "GMT", "CET", "EET", "BT ", "", "", "", "", "CCT", "JST", "GST", "", "IDLE" };

        private static String[] ShortMonthNames = new String[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        private static String[] MonthNames = new String[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        private static String[] TwoLetterDayNames = new String[] { "Su", "Mo", "Tu", "We", "Th", "Fr", "Sa" };

        private static String[] ShortDayNames = new String[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

        private static String[] DayNames = new String[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

        /// <summary>
        /// Tick 0 (1 January 0001) is the marker IsEmpty compares against.
        /// </summary>
        private static System.DateTime EmptyDate = new System.DateTime(0);

        private bool IsEmpty(System.DateTime date)
        {
            return date.Equals(EmptyDate);
        }
        //-- End of private static fields
        //-- Methods
        /// <summary>
        /// Returns the time zone offset in hours for this DateTime object.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public int GetOffsetHours(DateTime date)
        {
            TimeZone zone = TimeZone.CurrentTimeZone;
            // Takes TimeSpan.Hours and drops the minutes, so +05:30 gives 5; an empty date uses
            // the offset in effect now.
            return zone.GetUtcOffset(IsEmpty(date) ? DateTime.Now : date).Hours;
        }

        /// <summary>
		/// This version allows you to specify everything.
		/// </summary>
		/// <param name="date">The DateTime representation to use</param>
		public DateFormatter2(DateTime date)
		{
            this.utcOffset = this.GetOffsetHours(date);
            this.utcOffsetMinutes = TimeZone.CurrentTimeZone.GetUtcOffset(IsEmpty(date) ? DateTime.Now : date).Minutes;
			if (!IsEmpty(date))
			{
				this.SetFrom(date);
			}
		}

		private void SetFrom(DateTime date)
		{
			this.year = date.Year;
			this.month = date.Month;
			this.day = date.Day;
			this.dayOfWeek = (int) date.DayOfWeek;
			this.isAm = date.Hour < 12;
			this.hour = date.Hour;
			this.minute = date.Minute;
			this.second = date.Second;
			this.millisecond = date.Millisecond;
		}

		/// <summary>
		/// Treats the value as milliseconds since 1970-01-01 UTC and keeps the fields in UTC; for
		/// example, 86400000 sets 1970-01-02 00:00:00.000.
		/// </summary>
		public void SetFromUnixMillis(long milliseconds)
		{
			this.utcOffset = 0;
			this.utcOffsetMinutes = 0;
			//convert milliseconds to DateTime
			this.SetFrom((new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).AddMilliseconds(milliseconds));
		}

		/// <summary>
		/// Hours 0 and 12 both give 0 here, which Format's 'h' prints as 12; hour 13 gives 1.
		/// </summary>
		public int GetHour12()
		{
			this.isAm = this.hour < 12;
			return this.hour - (this.isAm ? 0 : 12);
		}

		/// <summary>
		/// Indexes ZoneNames by offset + 12, so -5 gives "EST" and +1 gives "CET"; offsets above
		/// +12 give "". Some entries are empty or end with a space.
		/// </summary>
		public String GetZoneName()
		{
			if (this.utcOffset > 12)
			{
				return "";
			}
			else
			{
				return DateFormatter2.ZoneNames[this.utcOffset + 12];
			}
		}
		//-- End of public methods

		//-- Private methods

		public int Format(TextBuffer output, string pattern)
		{
			int result = 0;
			int hour12 = 0;
			int offset = 0;

            TextBuffer format = new TextBuffer();
			format.k(pattern);

			// Each run of one repeated character is handled as a unit, and its length (count)
			// picks the output form; "yyyy-MM-dd" yields the runs yyyy, -, MM, - and dd.
			for (int index = 0; index < format.e(); index++)
			{
                int count = 1;
				char symbol = format.CharAt(index);
                //Count how many times the same character repeats.
                while (index + 1 < format.e() && format.CharAt(index + 1) == symbol)
				{
					index++;
					count++;
				}
				switch (symbol)
				{
					//Day of week
					case 'D':
					{
						switch (count)
						{
							case 1:
							{
								output.x(DateFormatter2.TwoLetterDayNames[this.dayOfWeek]);
								break;
							}

							case 2:
							{
								output.x(DateFormatter2.ShortDayNames[this.dayOfWeek]);
								break;
							}

							default:
							{
								output.x(DateFormatter2.DayNames[this.dayOfWeek]);
								break;
							}
						}
						break;
					}

					//Year
					case 'Y':
					case 'y':
					{
                        // Runs of 1 to 3 keep the last min(count, 2) digits and longer runs the
                        // last 4. For 2024, "y" gives "4", "yy" and "yyy" give "24", and "yyyy"
                        // gives "2024".
                        switch(count)
                        {
							case 2:
							case 1:
							case 3:
                            {
                                AppendNumberTruncated(output, (this.year), Min(count, 2), '0');
                                break;
                            }
                            default:
                            {   
                                AppendNumberTruncated(output, (this.year), Min(count, 4), '0');
                                break;
                            }
                        }
						break;
					}

					//Month
					case 'M':
					{
						// One or two letters give the number (two letters pad July to "07"), three
						// give the short name, and four or more the full name.
						switch (count)
						{
							case 2:
							case 1:
							{
								AppendNumberTruncated(output, (this.month), Min(count, 2), '0');
								break;
							}

							case 3:
							{
								output.x(DateFormatter2.ShortMonthNames[(this.month) - 1]);
								break;
							}

							default:
							{
								output.x(DateFormatter2.MonthNames[(this.month) - 1]);
								break;
							}
						}
						break;
					}

					//Date within month
					case 'd':
					{
						// Numeric fields are padded to at most two digits but never cut; for the
						// 5th, "d" gives "5" and "dd" gives "05".
						AppendNumber(output, (this.day), Min(count, 2), '0', false);
						break;
					}

					case 'h':
					{
						hour12 = this.GetHour12();
						if (hour12 == 0) AppendNumber(output, 12, Min(count, 2), '0', false); else AppendNumber(output, hour12, Min(count, 2), '0', false);
						break;
					}

					//AM/PM marker
					case 'A':
					case 'a':
						{
							switch (count)
							{
								case 1:
									{
										output.x(this.isAm ? "A" : "P");
										break;
									}

								default:
									{
										output.x(this.isAm ? "AM" : "PM");
										break;
									}
							}
							break;
						}

					case 'H':
                        {
							AppendNumber(output, (this.hour), Min(count, 2), '0', false);
							break;
						}

					case 'm':
                        {
							AppendNumber(output, (this.minute), Min(count, 2), '0', false);
							break;
						}

					case 's':
                        {
							AppendNumber(output, (this.second), Min(count, 2), '0', false);
							break;
						}

					case 'x':
					{
						// Milliseconds always take three digits, whatever the run length.
						AppendNumber(output, (this.millisecond), 3, '0', false);
						break;
					}

					//Time zone indicator for the GMT offset
					case 'G':
					{
						// The sign comes from either hours or minutes, so -00:30 still prints '-'.
						// Two letters give sign and hours, and three or more add the minutes:
						// -05:00 as "GGG" gives "-0500".
						offset = (this.utcOffset);
						if (offset < 0 || this.utcOffsetMinutes < 0)
						{
							output.J('-');
							offset = -offset;
						}
						else
						{
							output.J('+');
						}
						AppendNumber(output, offset, Min(count, 2), '0', false);
						if (count > 2) AppendNumber(output, Math.Abs(this.utcOffsetMinutes), 2, '0', false);
						break;
					}
					case 'Z':
					{
						output.x(this.GetZoneName());
						break;
					}

					//Text
					case '\'':
					{
						// Characters after the quote are copied literally up to the next quote or
						// the end of the pattern; the closing quote itself is not written.
						index++;
						for (; index < format.e(); index++)
						{
							symbol = format.CharAt(index);
							if (symbol != '\'')
							{
								output.J(symbol);
							}
							else
							{
								break;
							}
						}
						break;
					}

					//Write the string of character
					default:
					{
						// Any other character is repeated as often as it occurred, so "::" stays
						// "::".
						while (count-- > 0)
						{
							output.J(symbol);
						}
						break;
					}
				}
			}
			return (result);
		}
		/// <summary>
		/// Returns the smaller of the two numbers.
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <returns></returns>
		private static int Min(int first, int second)
		{
			return first <= second ? first : second;
		}

		/// <summary>
        /// Appends the padded number and truncates it to the given width.
        /// </summary>
        /// <param name="output"></param>
        /// <param name="number"></param>
        /// <param name="width"></param>
        /// <param name="padding"></param>
        /// <returns></returns>
        private int AppendNumberTruncated(TextBuffer output, int number, int width, char padding)
        {
            return AppendNumber(output, number, width, padding, true);
        }

		/// <summary>
		/// Writes '-' for a negative number, pads with the padding character up to width, and with
		/// truncate keeps only the last width digits. 7 at width 2 gives "07"; 2024 at width 2 with
		/// truncate gives "24".
		/// </summary>
		private int AppendNumber(TextBuffer output, int number, int width, char padding, bool truncate)
		{
			TextBuffer digits = new TextBuffer();
			if (number < 0)
			{
				output.x("-");
				number = -number;
			}
			digits.AppendInt(number);
			for (int position = 0; position < width - digits.e(); position++)
			{
				output.J(padding);
			}
			if (truncate && width < digits.e())
			{
				digits.SliceFrom(digits.e() - width);
			}
			return output.x(digits.n());
		}
    }
}
