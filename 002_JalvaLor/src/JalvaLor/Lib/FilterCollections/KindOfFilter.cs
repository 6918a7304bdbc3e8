namespace JalvaLor.Lib.FilterCollections
{
    /// <summary>
    /// Filter sets of a report, in the order the web service returns them.
    /// </summary>
    public enum KindOfFilter
    {
        Location = 0,
        Item = 1
    }
}
