/*
 * Builds location filters like the base filter, but always examines the level named Showroom. Once
 * an earlier level in the filter order has produced a filter, Showroom's table is rebuilt from its
 * parents. Its selected codes are then emitted even if every row is selected, so its filter
 * follows changes made above it. GetFilter adds template-name and code-list pairs to the given
 * list and returns whether it added any.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

#endregion

namespace ShoperSync
{
    class LocationFilter : BaseFilter
    {
        #region Internal methods

        /// <summary>
        /// Locations filter constructor.
        /// </summary>
        /// <param name="dataSet">Given dataset for filtering.</param>
        internal LocationFilter(DataSet dataSet) : base(dataSet) { }

        #endregion

        #region Protected methods

        protected internal override bool GetFilter(List<KeyValuePair<string, string>> list)
        {
            DateTime latestModified = DateTime.MinValue;
            List<string> latestList = new List<string>();
            bool changed = false;
            StringBuilder sb = new StringBuilder();
            string key;
            DateTime value;
            DataTable table;
            DataRow[] rows;
            string column;

            HasTableModified(_currentTable);

            foreach (string item in _filterList)
            {
                if (_tablesDic.TryGetValue(item, out table))
                {
                    HasTableModified(table);
                }

                // latestList keeps each level whose time beats all earlier ones, not only the
                // newest: times 10, 5 and 12 add the first and third levels.
                if (_tableModifiedDic.TryGetValue(item, out value) &&
                    value > latestModified)
                {
                    latestModified = value;
                    latestList.Add(item);
                }
            }

            for (int i = 0; i < _tablesDic.Count; i++)
            {
                key = _filterList[i];
                if (latestList.Contains(key) || key == "Showroom")
                {
                    // Reached for Showroom only when it is not among the latest. It is rebuilt
                    // from its parents only if an earlier level already emitted a filter.
                    if (key == "Showroom" && !latestList.Contains(key))
                    {
                        if (changed)
                        {
                            ApplyFilter(key);
                        }
                    }

                    table = _tablesDic[key];
                    rows = table.Select("Status = 1");

                    if (rows.Length == 0)
                    {
                        throw new InvalidOperationException(
                            "No codes were selected for the filter item.");
                    }
                    else if (((key == "Showroom" && changed != false) ||
                        (rows.Length != table.Rows.Count)))
                    {
                        changed = true;
                        column = "Code";

                        // Codes A and B give ('A','B'), because the last comma is swapped for the
                        // closing parenthesis.
                        sb.Append("(");
                        foreach (DataRow dr in rows)
                        {
                            sb.Append("'").Append(dr[column]).Append("',");
                        }
                        sb = sb.Replace(",", ")", sb.Length - 1, 1);

                        list.Add(new KeyValuePair<string, string>(
                            GetTemplateName(key), sb.ToString()));

                        sb.Length = 0;
                    }
                }
            }

            return changed;
        }

        #endregion
    }
}
