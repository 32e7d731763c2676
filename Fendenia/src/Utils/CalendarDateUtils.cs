/*
 * Parses day and time strings from calendar data into DateTimeOffset values. It also finds week
 * bounds using the current culture and builds a localized text saying when a calendar event starts
 * and ends. ParseDay produces the day that ParseTime combines with a time, keeping the day's
 * offset. GetEventTiming converts the event's stored day, start and end to local time and compares
 * their dates to choose resource texts. On any failure it logs and returns null instead of
 * throwing.
 */
using System;
using System.Text.RegularExpressions;

namespace Fendenia.Utils
{
    public class CalendarDateUtils
    {
        #region Constants
        private const string TAG = "DateUtils";

        /// <summary>
        /// Both formats are applied with the invariant culture. HH is the 24-hour clock, so "14:05"
        /// parses but "2:05 PM" does not.
        /// </summary>
        private const string DAY_FORMAT = "yyyy-MM-dd";
        private const string TIME_FORMAT = "HH:mm";

        #endregion Constants

        /// <summary>
        /// Matches exactly two digits, a colon and two digits. Anything that fails the match gets
        /// one zero prepended in ParseTime.
        /// </summary>
        private const string timePattern = "^\\d{2}:\\d{2}$";

        public static DateTimeOffset ParseDay (string dayStr)
        {
            // AssumeLocal gives a string with no offset the device's local offset. A string that
            // does not match DAY_FORMAT exactly throws FormatException.
            return DateTimeOffset.ParseExact(dayStr, DAY_FORMAT, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AssumeLocal);
        }

        public static DateTimeOffset ParseDay(string dayStr, string formatStr)
        {
            return DateTimeOffset.ParseExact(dayStr, formatStr, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AssumeLocal);
        }

        /// Parsa una Data e una stringa contenente l'ora (o -l'ora o +l'ora) e compone una data con ora
        public static DateTimeOffset ParseTime (DateTimeOffset parsedDay, string timeStr, string defaultTimeSrt)
        {
            // Calcola DateTime
            DateTime day = parsedDay.LocalDateTime; 

            // Ottiene il timeSrt parsabile e un'eventuale variazione di data
            string parsableTimeSrt;
            // A null, empty or whitespace time uses the caller's default, which must then be a
            // valid time string itself.
            if (string.IsNullOrWhiteSpace(timeStr))
            {
                parsableTimeSrt = defaultTimeSrt;
            }
            else
            {
                parsableTimeSrt = timeStr;
            }

            // Only one leading sign is stripped. On day D, "-23:30" gives D minus one day at
            // 23:30, and "+00:15" gives the next day at 00:15.
            if (parsableTimeSrt.StartsWith("-", StringComparison.InvariantCultureIgnoreCase))
            {
                // Se per errore viene specificato "-h:m" allo posso portare 1 giorno indietro
                day = day.Subtract(TimeSpan.FromDays(1));
                parsableTimeSrt = parsableTimeSrt.Substring(1);
            } else if (parsableTimeSrt.StartsWith("+", StringComparison.InvariantCultureIgnoreCase))
            {
                // Se per errore viene specificato "+h:m" allo posso portare 1 giorno avanti
                day = day.Add(TimeSpan.FromDays(1));
                parsableTimeSrt = parsableTimeSrt.Substring(1);
            }

            // Se la stringa dell'ora non è nel formato hh:mm la aggiungo in testa uno 0
            if (!Regex.Match(parsableTimeSrt, timePattern, RegexOptions.IgnoreCase).Success)
            {
                // Repairs single-digit hours only: "7:30" becomes "07:30". "7:3" becomes "07:3",
                // which ParseExact below rejects with FormatException.
                parsableTimeSrt = "0" + parsableTimeSrt;
            }

            DateTime time = DateTime.ParseExact(parsableTimeSrt, TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AssumeLocal);

            // Only hour and minute come from the parsed time, and seconds are zero. The offset is
            // the original day's, even when a sign moved the date.
            return new DateTimeOffset(day.Year, day.Month, day.Day, time.Hour, time.Minute, 0, parsedDay.Offset);
        }

        public static void GetFirstAndLastDayOfWeek(DateTimeOffset dayInWeek, out DateTimeOffset firstWeekDay, out DateTimeOffset lastWeekDay)
        {
            var defaultCulture = System.Globalization.CultureInfo.CurrentCulture;

            firstWeekDay = GetFirstDayOfWeek(dayInWeek, defaultCulture);
            lastWeekDay = firstWeekDay.AddDays(6);
        }

        public static DateTimeOffset GetFirstDayOfWeek(DateTimeOffset dayInWeek)
        {
            var defaultCulture = System.Globalization.CultureInfo.CurrentCulture;
            return GetFirstDayOfWeek(dayInWeek, defaultCulture);
        }

        private static DateTimeOffset GetFirstDayOfWeek(DateTimeOffset dayInWeek, System.Globalization.CultureInfo cultureInfo)
        {
            DayOfWeek firstDay = cultureInfo.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDayInWeek = dayInWeek.Date;
            // Steps back at most six days. A Wednesday, with Monday as the culture's first day,
            // steps back twice.
            while (firstDayInWeek.DayOfWeek != firstDay)
                firstDayInWeek = firstDayInWeek.AddDays(-1);

            // The DateTime from .Date has unspecified kind. The implicit conversion therefore
            // gives it the device's local offset, not the input's.
            return firstDayInWeek;
        }

        public static String GetEventTiming(Models.Db.RlmCalendarEntry calEvent)
        {
            if(calEvent == null)
            {
                return null;
            }

            try
            {
                bool isSpecial = calEvent.bin.isSpecial;

                // A bound is only described when its source string is non-blank. With neither
                // bound defined, the result is an empty string.
                bool startIsDefined = !string.IsNullOrWhiteSpace(calEvent.startStr);
                bool endIsDefined = !string.IsNullOrWhiteSpace(calEvent.endStr);

                string eventTiming = "";

                DateTimeOffset eventDay = calEvent.day.ToLocalTime();
                DateTimeOffset start = calEvent.start.ToLocalTime();
                DateTimeOffset end = calEvent.end.ToLocalTime();

                if(startIsDefined)
                {
                    // il venteo si svolge di giorno eccetto quelli che iniziano il giorno prima ed eventualmente finiscono quello dopo
                    String startTime = start.ToString(TIME_FORMAT);

                    // A start on an earlier date than the event day marks an overnight event.
                    // CalendarioEsposizione_4 is appended after the start time unless the end also
                    // falls before the event day.
                    if(start.Date < eventDay.Date)
                    {
                        if (end.Date < eventDay.Date)
                        {
                            // Special bins use CalendarioEsposizione_6 where other bins use
                            // CalendarioEsposizione_1, here and in the branches below.
                            if (isSpecial)
                            {
                                eventTiming = Resx.AppResources.CalendarioEsposizione_6 + " " + startTime;
                            }
                            else
                            {
                                eventTiming = Resx.AppResources.CalendarioEsposizione_1 + " " + startTime;
                            }
                        }
                        else
                        {
                            if (isSpecial)
                            {
                                eventTiming = Resx.AppResources.CalendarioEsposizione_6 + " " + startTime + " " + Resx.AppResources.CalendarioEsposizione_4;
                            }
                            else
                            {
                                eventTiming = Resx.AppResources.CalendarioEsposizione_1 + " " + startTime + " " + Resx.AppResources.CalendarioEsposizione_4;
                            }
                        }
                    }
                    else
                    {
                        if (isSpecial)
                        {
                            eventTiming = Resx.AppResources.CalendarioEsposizione_6 + " " + startTime;
                        }
                        else
                        {
                            eventTiming = Resx.AppResources.CalendarioEsposizione_1 + " " + startTime;
                        }
                        
                    }
                }

                if(endIsDefined)
                {
                    String endTime = end.ToString(TIME_FORMAT);

                    String finalSuffix;
                    String endSuffix;
                    String dayPrefix;

                    // The connector before the end time depends on whether a start text was
                    // written. With no start text, it is CalendarioEsposizione_7 capitalized for
                    // special bins, or CalendarioEsposizione_2 for others. After a start text, it
                    // is a space plus CalendarioEsposizione_7 or CalendarioEsposizione_3.
                    if (string.IsNullOrWhiteSpace(eventTiming))
                    {
                        if(isSpecial)
                        {
                            String pezzo = Resx.AppResources.CalendarioEsposizione_7;
                            // Remove(1) keeps the first character so it can be upper-cased. An
                            // empty resource throws here, and the method then returns null via the
                            // catch.
                            finalSuffix = pezzo.Remove(1).ToUpper() + pezzo.Substring(1);
                        }
                        else
                        {
                            finalSuffix = Resx.AppResources.CalendarioEsposizione_2;
                        }
                        
                    } else
                    {
                        if (isSpecial)
                        {
                            finalSuffix = " " + Resx.AppResources.CalendarioEsposizione_7;
                        }
                        else
                        {
                            finalSuffix = " " + Resx.AppResources.CalendarioEsposizione_3;
                        }
                    }
                  
                    dayPrefix = "";
                    // The day marker is empty for an end on the event day, CalendarioEsposizione_4
                    // for an earlier date and CalendarioEsposizione_5 for a later one.
                    if (eventDay.Date == end.Date)
                    {
                        endSuffix = endTime;
                    } else if(end.Date < eventDay.Date) {
                        endSuffix = endTime;
                        dayPrefix = Resx.AppResources.CalendarioEsposizione_4;
                    }
                    else
                    {
                        endSuffix = endTime;
                        dayPrefix = Resx.AppResources.CalendarioEsposizione_5;
                    }

                    // With an empty marker the text ends in a trailing space. A non-special event
                    // from 08:00 to 12:00 on its own day gives CalendarioEsposizione_1 08:00
                    // CalendarioEsposizione_3 12:00 followed by a space.
                    eventTiming = eventTiming + finalSuffix + " " + endSuffix + " " + dayPrefix;
                }
              
               return eventTiming;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "GetEventTiming", ex.ToString());
                FirebaseExceptionLogger.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Name of the date's weekday in the app's selected language.
        /// </summary>
        public static string TranslateWeekDay(DateTime date)
        {
            // Falls back to Italian when no language is selected. An unknown culture name makes
            // the CultureInfo constructor throw CultureNotFoundException.
            string lang = Localization.LangUtils.GetSelectedLang() ?? "it";
            return new System.Globalization.CultureInfo(lang).DateTimeFormat.GetDayName(date.DayOfWeek);
        }
    }
}
