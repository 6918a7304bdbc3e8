#region Using directives

using System.Data;

#endregion

namespace ShoperSync
{
    /// <summary>
    /// Calendar filter with the base behaviour unchanged.
    /// </summary>
    class CalendarFilter : BaseFilter
    {
        #region Internal methods

        /// <summary>
        /// Calendar filter constructor.
        /// </summary>
        /// <param name="dataSet">Given dataset for filtering.</param>
        internal CalendarFilter(DataSet dataSet) : base(dataSet) { }

        #endregion
    }
}
