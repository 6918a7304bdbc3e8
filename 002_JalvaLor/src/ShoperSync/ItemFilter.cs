#region Using directives

using System.Data;

#endregion

namespace ShoperSync
{
    /// <summary>
    /// Item filter with the base behaviour unchanged.
    /// </summary>
    class ItemFilter: BaseFilter
    {
        #region Internal methods

        /// <summary>
        /// Item filter constructor.
        /// </summary>
        /// <param name="dataSet">Given dataset for filtering.</param>
        internal ItemFilter(DataSet dataSet) : base(dataSet) { }

        #endregion
    }
}
