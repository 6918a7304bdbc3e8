namespace ShoperSync
{
    /// <summary>
    /// How a report is dated: no date, one date, or a from-to range.
    /// </summary>
    public enum DateType
    {
        None = 0,
        AsOnDate,
        DateRange
    }

    /// <summary>
    /// Page to move to in a cached report; None leaves the page alone.
    /// </summary>
    public enum PageNavigation
    {
        None = 0,
        Next,
        Previous,
        First,
        Last,
        Custom
    }
}
