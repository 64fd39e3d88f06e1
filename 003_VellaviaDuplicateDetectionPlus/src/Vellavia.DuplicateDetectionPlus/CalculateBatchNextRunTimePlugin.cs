/*
 * Computes the next UTC run time for a dedupe job schedule record and writes it back onto that
 * record. Execute loads the schedule named by the context's primary entity id and reads its
 * frequency option value. It then uses the converter helpers to turn the hour, minute and weekday
 * option values into numbers, and builds the next hourly, daily, weekly or monthly slot after the
 * current UTC time. The result is saved in an update that sets only the next run time column, and
 * any exception is rethrown wrapped for the platform.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.DuplicateDetectionPlus
{
    public class CalculateBatchNextRunTimePlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            // Obtain the execution context from the service provider.  
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));

            // Obtain the organization service reference.
            var serviceFactory = (IOrganizationServiceFactory)
                serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // Passing null creates the service under the system user rather than the calling user.
            var service = serviceFactory.CreateOrganizationService(null);

            try
            {
                var dedupeJobSchedule = service.Retrieve("vellavia_dedupejobschedule", context.PrimaryEntityId, new ColumnSet("vellavia_name", "vellavia_frequency", "vellavia_scheduletimedate", "vellavia_scheduletimeday", "vellavia_scheduletimehour", "vellavia_scheduletimeminute"));

                // The schedule's hour and minute are treated as UTC, so every comparison below
                // uses UTC now.
                var timeNow = DateTime.UtcNow;
                // Stays MinValue and is saved as such when the frequency matches none of the four
                // branches.
                var nextRunTime = DateTime.MinValue;

                if (dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_frequency").Value == 888880000) //Hourly
                {
                    var minuteOffset = ConvertMinuteOptionSetToValue(dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_scheduletimeminute").Value);
                    nextRunTime = CalculateHourlyNextRunTime(timeNow, minuteOffset);

                }
                else if (dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_frequency").Value == 888880001) //Daily
                {
                    var hourOffset = ConvertHourOptionSetToValue(dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_scheduletimehour").Value);
                    var minuteOffset = ConvertMinuteOptionSetToValue(dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_scheduletimeminute").Value);

                    // A slot at or before now moves to tomorrow, e.g. now 14:20 with a 14:15
                    // schedule gives 14:15 tomorrow; at 14:15 itself it also moves, because
                    // seconds are dropped.
                    if (timeNow.Hour > hourOffset || (timeNow.Hour == hourOffset && timeNow.Minute >= minuteOffset))
                    {
                        timeNow = timeNow.AddDays(1);
                    }

                    nextRunTime = new DateTime(timeNow.Year, timeNow.Month, timeNow.Day, hourOffset, minuteOffset, 0, DateTimeKind.Utc);
                }
                else if (dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_frequency").Value == 888880002) //Weekly
                {
                    var hourOffset = ConvertHourOptionSetToValue(dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_scheduletimehour").Value);
                    var minuteOffset = ConvertMinuteOptionSetToValue(dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_scheduletimeminute").Value);
                    var dayOffset = ConvertDayOfWeekOptionSetToValue(dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_scheduletimeday").Value);

                    if (timeNow.DayOfWeek == dayOffset)
                    {
                        // On the scheduled weekday, a slot already reached moves a full week
                        // ahead.
                        if (timeNow.Hour > hourOffset || (timeNow.Hour == hourOffset && timeNow.Minute >= minuteOffset))
                        {
                            timeNow = timeNow.AddDays(7);
                        }

                        nextRunTime = new DateTime(timeNow.Year, timeNow.Month, timeNow.Day, hourOffset, minuteOffset, 0, DateTimeKind.Utc);
                    }
                    else
                    {
                        // DayOfWeek counts Sunday as 0 through Saturday as 6, so from Friday (5)
                        // to Monday (1) this is -4, and the else branch adds 7 to give 3 days.
                        var periodLeftUntilNextRunInDays = (int)dayOffset - (int)timeNow.DayOfWeek;

                        // The days differ in this branch, so this is true only when the target
                        // lies later in the same Sunday-based week.
                        if (dayOffset >= timeNow.DayOfWeek)
                        {
                            timeNow = timeNow.AddDays(periodLeftUntilNextRunInDays);
                        }
                        else
                        {
                            timeNow = timeNow.AddDays(7 + periodLeftUntilNextRunInDays);
                        }

                        nextRunTime = new DateTime(timeNow.Year, timeNow.Month, timeNow.Day, hourOffset, minuteOffset, 0, DateTimeKind.Utc);

                    }
                }
                else if (dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_frequency").Value == 888880003) //Monthly
                {
                    var hourOffset = ConvertHourOptionSetToValue(dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_scheduletimehour").Value);
                    var minuteOffset = ConvertMinuteOptionSetToValue(dedupeJobSchedule.GetAttributeValue<OptionSetValue>("vellavia_scheduletimeminute").Value);
                    var dateOffset = dedupeJobSchedule.GetAttributeValue<int>("vellavia_scheduletimedate");
                    // A schedule date past the month's end is clamped, e.g. 31 in April runs on
                    // the 30th.
                    var runDay = Math.Min(dateOffset, DateTime.DaysInMonth(timeNow.Year, timeNow.Month));

                    if (timeNow.Day > runDay || (timeNow.Day == runDay && (timeNow.Hour > hourOffset || (timeNow.Hour == hourOffset && timeNow.Minute >= minuteOffset))))
                    {
                        // The clamp is recomputed for the new month, so a passed 31st in January
                        // gives February 28 or 29.
                        timeNow = timeNow.AddMonths(1);
                        var daysInMonth = DateTime.DaysInMonth(timeNow.Year, timeNow.Month);
                        runDay = Math.Min(dateOffset, daysInMonth);
                    }

                    nextRunTime = new DateTime(timeNow.Year, timeNow.Month, runDay, hourOffset, minuteOffset, 0, DateTimeKind.Utc);
                }

                //save to dedup job schedule
                var entity = new Entity("vellavia_dedupejobschedule", dedupeJobSchedule.Id);
                entity["vellavia_nextruntime"] = nextRunTime;

                service.Update(entity);
            }
            catch (Exception e)
            {
                // Formatting the exception itself puts its type, message and stack trace into the
                // plugin error text.
                throw new InvalidPluginExecutionException(string.Format("Exception: {0}", e));
            }
        }

        /// <summary>
        /// Maps the weekday option values to DayOfWeek; any value not matched here returns Sunday.
        /// </summary>
        private DayOfWeek ConvertDayOfWeekOptionSetToValue(int dayOffset)
        {
            if (dayOffset == 888880000)
            {
                return DayOfWeek.Monday;
            }

            if (dayOffset == 888880001)
            {
                return DayOfWeek.Tuesday;
            }

            if (dayOffset == 888880002)
            {
                return DayOfWeek.Wednesday;
            }

            if (dayOffset == 888880003)
            {
                return DayOfWeek.Thursday;
            }

            if (dayOffset == 888880004)
            {
                return DayOfWeek.Friday;
            }

            if (dayOffset == 888880005)
            {
                return DayOfWeek.Saturday;
            }

            return DayOfWeek.Sunday;
        }

        /// <summary>
        /// Subtracts the base option value, so 888880009 becomes hour 9; a result outside 0 to 23
        /// makes the DateTime constructor throw inside Execute's catch.
        /// </summary>
        private int ConvertHourOptionSetToValue(int hourOffset)
        {
            const int start = 888880000;

            return hourOffset - start;
        }

        /// <summary>
        /// Maps the option values to quarter hours; any value not matched here returns 45.
        /// </summary>
        private int ConvertMinuteOptionSetToValue(int minuteOffset)
        {
            if (minuteOffset == 888880000)
            {
                return 0;
            }

            if (minuteOffset == 888880001)
            {
                return 15;
            }

            if (minuteOffset == 888880002)
            {
                return 30;
            }

            return 45;
        }

        /// <summary>
        /// A minute still ahead stays in this hour, e.g. 10:20 with minute 30 gives 10:30;
        /// otherwise 10:40 gives 11:30, and AddHours carries 23:40 into the next day.
        /// </summary>
        private static DateTime CalculateHourlyNextRunTime(DateTime timeNow, int minuteOffset)
        {
            if (timeNow.Minute < minuteOffset)
            {
                return new DateTime(timeNow.Year, timeNow.Month, timeNow.Day, timeNow.Hour, minuteOffset, 0, DateTimeKind.Utc);
            }

            timeNow = timeNow.AddHours(1);
            return new DateTime(timeNow.Year, timeNow.Month, timeNow.Day, timeNow.Hour, minuteOffset, 0, DateTimeKind.Utc);
        }
    }
}
