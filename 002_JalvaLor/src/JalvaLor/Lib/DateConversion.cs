/*
 * Turns loosely typed date text into a "dd-MMM-yyyy" date inside an XML-like RESPONSE string.
 * Input arrives as "reference#input#shift". The input is split into tokens, and mixed digit and
 * letter tokens are broken apart. Missing day, month or year parts are taken from the reference
 * date before GetDateValue parses a candidate. The date is then moved by the shift code and
 * rejected if it is after the reference date or before 1900.
 */
using System;
using System.Collections.Generic;

namespace JalvaLor.Lib
{
    public class DateConversion
    {
        /// <summary>
        /// Written by every GetDate call and formatted into the IsValid element as "True" or
        /// "False".
        /// </summary>
        bool IsValidDate;
        /// <summary>
        /// Passes pInputParam unchanged to GetDate(string), so it uses the same
        /// "reference#input#shift" form.
        /// </summary>
        public string TDLCollection(string pInputParam, string pInputXml)
        {
            return GetDate(pInputParam);        
        }

        /// <summary>
        /// Resolves a month number or a name prefix to the full English month name, or returns ""
        /// when nothing matches. Numbers 1 to 12 map by position, so "3" gives "March", while "0"
        /// and "13" give "". Text returns the first name in calendar order that starts with it,
        /// ignoring case, so "ju" gives "June" and "ma" gives "March".
        /// </summary>
        public string GetMonthName(string month)
        {
            if (month == "")
                return "";

            short convertedValue;
            if (!Int16.TryParse(month, out convertedValue))
            {
                foreach (string s in months)
                {
                    if (s.StartsWith(month, StringComparison.OrdinalIgnoreCase))
                        return s;
                }
            }
            else
            {
                if (convertedValue < 1 || convertedValue > months.Length)
                    return "";
                else
                    return months[convertedValue - 1];

            }
            return "";
        }

        public string GetDate(string pInput)
        {
            char[] sep = new char[] { '#' };
            // Needs at least three '#'-separated parts: the reference date text, the user input
            // and the shift code, and the shift code must parse as an integer.
            string[] values = pInput.Split(sep);

            if (values[1] != null)
            {
                values[1] = values[1].Trim();
            }
            // Blank input echoes the reference text as Data with IsValid True, and no shift is
            // applied.
            if (string.IsNullOrEmpty(values[1]))
            {
                IsValidDate = true;
                return "<RESPONSE><Data>" + values[0] + "</Data><IsValid>" + IsValidDate + "</IsValid></RESPONSE>";

            }
            return GetDate(values[0], values[1], Convert.ToInt32(values[2]));
        }


        

        public string GetDate(string referenceDateText, string input, int dateShift)
        {
            DateTime AsonDate;
            // Parsed with the thread's current culture; text that culture rejects throws
            // FormatException.
            DateTime referenceDate = DateTime.Parse(referenceDateText);
            string TransDate = "";
            char[] sep = new char[] { ' ', '-', '/', '.' };
            string[] dateinfo;
            DateTime firstOfNextMonth;

            IsValidDate = true;
            // Empty parts are dropped, so "5 - mar" gives the tokens "5" and "mar".
            dateinfo = input.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            //Process 2017zz, AAA1212 and so
            if (dateinfo.Length > 0 && dateinfo.Length < 3)
                dateinfo = SplitAlphaNumeric(dateinfo);

            if (dateinfo.Length <= 3)
            {

                // Three tokens are read as day, month and year, but only when the middle one names
                // a month. Otherwise, as with zero or more than three tokens, TransDate stays
                // empty and the input is marked invalid.
                if (dateinfo.Length == 3)
                {
                    if (GetMonthName(dateinfo[1]) != "")
                    {
                        TransDate = GetDateValue(dateinfo[0], dateinfo[1], dateinfo[2]);
                    }
                }


                else if (dateinfo.Length == 2)
                {

                    // Two tokens are first read as day and month in the reference year ("5 mar").
                    // If that fails, they are read as month and year on the reference day ("mar
                    // 23"), which fails if that day does not exist in the month.
                    TransDate = GetDateValue(dateinfo[0], dateinfo[1], referenceDate.Year.ToString());
                    if (TransDate == "")
                        TransDate = GetDateValue(referenceDate.Day.ToString(), dateinfo[0], dateinfo[1]);
                }
                else if (dateinfo.Length == 1)
                {

                    // One token is first read as a day in the reference month and year. If that
                    // fails it is read as a month name on the reference day, and last as a year on
                    // the reference day and month.
                    TransDate = GetDateValue(dateinfo[0], referenceDate.Month.ToString(), referenceDate.Year.ToString());
                    if (TransDate != "")
                        TransDate = TransDate.ToString();
                    else if (GetMonthName(dateinfo[0]) != "")
                    {
                        TransDate = GetDateValue(referenceDate.Day.ToString(), dateinfo[0], referenceDate.Year.ToString());
                    }
                    else
                    {
                        TransDate = GetDateValue(referenceDate.Day.ToString(), referenceDate.Month.ToString(), dateinfo[0]);
                    }
                }

            }
            if (TransDate != "")
            {
                AsonDate = DateTime.Parse(TransDate);
                // Shift 1 moves to the first of the month, 2 to the reference day, 3 to the
                // reference day of the previous month, 4 to the last of the month. Shifts 2 and 3
                // take the last day of the target month when the reference day does not exist in
                // it, for example the 31st in April.
                if (dateShift == 1)
                {
                    AsonDate = new DateTime(AsonDate.Year, AsonDate.Month, 1);
                    TransDate = AsonDate.ToString("dd-MMM-yyyy");
                }
                else if (dateShift == 2)
                {
                    AsonDate = new DateTime(AsonDate.Year, AsonDate.Month, Math.Min(referenceDate.Day, DateTime.DaysInMonth(AsonDate.Year, AsonDate.Month)));
                    TransDate = AsonDate.ToString("dd-MMM-yyyy");
                }
                else if (dateShift == 3)
                {
                    // Month and year are moved back together, so January becomes December of
                    // the year before.
                    AsonDate = new DateTime((AsonDate.AddMonths(-1)).Year, (AsonDate.AddMonths(-1)).Month, Math.Min(referenceDate.Day, DateTime.DaysInMonth((AsonDate.AddMonths(-1)).Year, (AsonDate.AddMonths(-1)).Month)));
                    TransDate = AsonDate.ToString("dd-MMM-yyyy");
                }
                else if (dateShift == 4)
                {
                    // Month and year are moved forward together, so for December this gives the
                    // first of January of the next year, and the result after subtracting a day is
                    // 31 December.
                    firstOfNextMonth = new DateTime((AsonDate.AddMonths(1)).Year, (AsonDate.AddMonths(1)).Month, 1);
                    AsonDate = firstOfNextMonth.AddDays(-1);
                    TransDate = AsonDate.ToString("dd-MMM-yyyy");
                }
                // Compares against the full reference value, time included. A result after it, or
                // before 1900, is echoed back as the raw input with IsValid False.
                if (AsonDate > referenceDate || AsonDate.Year < 1900)
                {
                    IsValidDate = false;
                    TransDate = input;
                }
            }
            else
            {
                // Input that gives no date is invalid and is echoed back as well.
                IsValidDate = false;
                TransDate = input;
            }

            return "<RESPONSE><Data>" + TransDate + "</Data><IsValid>" + IsValidDate + "</IsValid></RESPONSE>";
        }

        /// <summary>
        /// Keeps tokens that parse as integers and splits every other token into its digit and
        /// letter runs, so ["12jan"] becomes ["12", "jan"].
        /// </summary>
        static string[] SplitAlphaNumeric(string[] dateinfo)
        {
            List<string> dateInfolist = new List<string>();
            foreach (string s in dateinfo)
            {
                if (IsInteger(s))
                    dateInfolist.Add(s);
                else
                    dateInfolist.AddRange(AlphaNumProcess(s.ToCharArray()));
            }

            return dateInfolist.ToArray();
        }

        /// <summary>
        /// Splits one token into at most three parts: leading digits, then the non-digit characters
        /// that follow, then the digits after those. Anything after the trailing digits is dropped,
        /// so "12ab34cd" gives "12", "ab" and "34".
        /// </summary>
        static string[] AlphaNumProcess(char[] charbuffer)
        {
            bool isLetterSeen = false;
            bool isTrailingDigitSeen = false;
            List<char> leadingDigits = new List<char>();
            List<char> alphaBuffer = new List<char>();
            List<char> trailingDigits = new List<char>();
            foreach (char c in charbuffer)
            {
                if (IsInteger(c.ToString()) && !isLetterSeen)
                {
                    leadingDigits.Add(c);
                    continue;
                }
                if (IsAlpha(c) && !isTrailingDigitSeen)
                {
                    isLetterSeen = true;
                    alphaBuffer.Add(c);
                    continue;
                }
                if (IsInteger(c.ToString()))
                {
                    isTrailingDigitSeen = true;
                    trailingDigits.Add(c);
                    continue;
                }
            }

            List<string> stringList = new List<string>();
            if (leadingDigits.Count > 0)
                stringList.Add(new string(leadingDigits.ToArray()));
            if (alphaBuffer.Count > 0)
                stringList.Add(new string(alphaBuffer.ToArray()));
            if (trailingDigits.Count > 0)
                stringList.Add(new string(trailingDigits.ToArray()));
            return stringList.ToArray();

        }

        /// <summary>
        /// int.TryParse also accepts a sign and rejects runs too large for an int. Such a run goes
        /// to AlphaNumProcess and comes back whole.
        /// </summary>
        static bool IsInteger(string data)
        {
            int result;
            if (int.TryParse(data, out result))
                return true;
            return false;
        }

        /// <summary>
        /// Treats every character that is not a digit as a letter, punctuation included.
        /// </summary>
        static bool IsAlpha(char data)
        {
            int result;
            if (int.TryParse(data.ToString(), out result))
                return false;
            return true;
        }

        /// <summary>
        /// Builds "day-MonthName-year" and parses it with the current culture. A failed parse
        /// returns "" so callers can try another reading.
        /// </summary>
        string GetDateValue(string day, string month, string year)
        {
            string dateValue; DateTime transDate;
            dateValue = day + "-" + GetMonthName(month) + "-" + year;
            if (!DateTime.TryParse(dateValue, out transDate))
                return "";
            return transDate.ToString("dd-MMM-yyyy");

        }
        /// <summary>
        /// Calendar order matters: month numbers index it from 1, and prefix lookups return the
        /// earliest match.
        /// </summary>
        private static string[] months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
    }
}
