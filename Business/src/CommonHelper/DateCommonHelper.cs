/*
 * Measures the calendar distance between two DateTime values as whole years, then months, then
 * days, plus the leftover time of day, and stores the result in an immutable struct. Both static
 * methods run the same small state machine. It counts whole years from a cursor and moves the
 * cursor forward, then does the same for months, and then for days. The remainder, always under
 * one day, fills the hour to millisecond fields. The two methods differ only when the second date
 * is earlier: CompareDates swaps the dates, while CompareDatesNew returns an all-zero span.
 */
using System;

namespace Business.CommonHelper
{
    public class DateCommonHelper
    {
        public struct DateTimeSpan
        {
            /// <summary>
            /// The arguments are ordered first, so the result is the same whichever date comes
            /// first and no field is ever negative.
            /// </summary>
            public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
            {
                if (date2 < date1)
                {
                    DateTime sub = date1;
                    date1 = date2;
                    date2 = sub;
                }

                DateTime current = date1;
                int years = 0;
                int months = 0;
                int days = 0;

                // The phases run strictly in the order years, months, days. The loop ends only
                // after the Days phase builds the span.
                Phase phase = Phase.Years;
                DateTimeSpan span = new DateTimeSpan();

                while (phase != Phase.Done)
                {
                    switch (phase)
                    {
                        case Phase.Years:
                            // Each test offsets the phase's fixed start by count+1 instead of
                            // stepping one unit at a time, so month-end clamping happens only
                            // once. For example, from 2020-01-31 to 2020-03-01 this gives 0 years.
                            // It then gives 1 month, because 2020-02-29 is not past the end but
                            // 2020-03-31 is, and 1 day, because 2020-03-01 equals the end and is
                            // not greater than it.
                            if (current.AddYears(years + 1) > date2)
                            {
                                phase = Phase.Months;
                                // This moves the cursor to the last whole anniversary that is not
                                // past the end date. When zero years fit, the cursor stays where
                                // it is.
                                current = current.AddYears(years);
                            }
                            else
                            {
                                years++;
                            }
                            break;
                        case Phase.Months:
                            if (current.AddMonths(months + 1) > date2)
                            {
                                phase = Phase.Days;
                                current = current.AddMonths(months);
                            }
                            else
                            {
                                months++;
                            }
                            break;
                        case Phase.Days:
                            if (current.AddDays(days + 1) > date2)
                            {
                                current = current.AddDays(days);
                                // Here the cursor is at most the end date and less than one day
                                // before it, so the TimeSpan's Days part is zero. Only its hours
                                // to milliseconds are kept.
                                var timespan = date2 - current;
                                span = new DateTimeSpan(years, months, days, timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
                                phase = Phase.Done;
                            }
                            else
                            {
                                days++;
                            }
                            break;
                    }
                }

                return span;
            }



            /// <summary>
            /// Uses the same algorithm as CompareDates. When NGAYTIEM is earlier than NGAYSINH, it
            /// returns a span whose fields are all zero instead of swapping the dates. Equal dates
            /// also give all zeros, through the loop.
            /// </summary>
            public static DateTimeSpan CompareDatesNew(DateTime NGAYSINH, DateTime NGAYTIEM)
            {
                DateTimeSpan span = new DateTimeSpan();
                if (NGAYTIEM < NGAYSINH)
                {
                    return span;
                }

                DateTime current = NGAYSINH;
                int years = 0;
                int months = 0;
                int days = 0;

                Phase phase = Phase.Years;
                while (phase != Phase.Done)
                {
                    switch (phase)
                    {
                        case Phase.Years:
                            if (current.AddYears(years + 1) > NGAYTIEM)
                            {
                                phase = Phase.Months;
                                current = current.AddYears(years);
                            }
                            else
                            {
                                years++;
                            }
                            break;
                        case Phase.Months:
                            if (current.AddMonths(months + 1) > NGAYTIEM)
                            {
                                phase = Phase.Days;
                                current = current.AddMonths(months);
                            }
                            else
                            {
                                months++;
                            }
                            break;
                        case Phase.Days:
                            if (current.AddDays(days + 1) > NGAYTIEM)
                            {
                                current = current.AddDays(days);
                                var timespan = NGAYTIEM - current;
                                span = new DateTimeSpan(years, months, days, timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
                                phase = Phase.Done;
                            }
                            else
                            {
                                days++;
                            }
                            break;
                    }
                }

                return span;
            }

            public DateTimeSpan(int years, int months, int days, int hours, int minutes, int seconds, int milliseconds)
            {
                this.years = years;
                this.months = months;
                this.days = days;
                this.hours = hours;
                this.minutes = minutes;
                this.seconds = seconds;
                this.milliseconds = milliseconds;
            }

            /// <summary>
            /// The order of the phases matters: each later unit is counted from the cursor the
            /// earlier phase left behind.
            /// </summary>
            enum Phase { Years, Months, Days, Done }

            /// <summary>
            /// The fields are readonly, so a span cannot change after construction, and a default
            /// span reads as zero in every field.
            /// </summary>
            private readonly int years;
            private readonly int months;
            private readonly int days;
            private readonly int hours;
            private readonly int minutes;
            private readonly int seconds;
            private readonly int milliseconds;

            public int Years { get { return years; } }
            public int Months { get { return months; } }
            public int Days { get { return days; } }
            public int Hours { get { return hours; } }
            public int Minutes { get { return minutes; } }
            public int Seconds { get { return seconds; } }
            public int Milliseconds { get { return milliseconds; } }
        }
    }
}
