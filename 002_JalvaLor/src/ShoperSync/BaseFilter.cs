#region Using directives

using System;
using System.Data;
using System.Collections.Generic;
using System.Text;

#endregion

namespace ShoperSync
{
    /// <summary>
    /// Base for the location, calendar and item filters. The dataset must hold a "MetaData" table
    /// with Name, Caption, Parent and SISTemplate columns and a "Reference" table with a Status
    /// column plus a &lt;level&gt;Code and &lt;level&gt;Desc column pair for every level.
    /// </summary>
    abstract class BaseFilter
    {
        #region Protected members

        protected string _rootName;
        protected DataTable _refTable;
        protected DataTable _metaDataTable;
        protected List<string> _filterList;
        protected Dictionary<string, string> _captionDic;
        protected Dictionary<string, DataTable> _tablesDic;
        protected Dictionary<string, DateTime> _tableModifiedDic;
        protected DataTable _currentTable;

        /// <summary>
        /// Base filter constructor.
        /// </summary>
        /// <param name="dataSet">Given dataset for filtering.</param>
        protected BaseFilter(DataSet dataSet)
        {
            _filterList = new List<string>();
            _tablesDic = new Dictionary<string, DataTable>();
            _captionDic = new Dictionary<string, string>();
            _tableModifiedDic = new Dictionary<string, DateTime>();

            _metaDataTable = dataSet.Tables["MetaData"];
            _refTable = dataSet.Tables["Reference"];
            _rootName = dataSet.DataSetName;

            foreach (DataRow item in _metaDataTable.Rows)
            {
                // Captions are dictionary keys, so two metadata rows with the same caption make
                // the constructor throw.
                _captionDic.Add(Convert.ToString(item["Caption"]),
                    Convert.ToString(item["Name"]));
            }

            // Tables are built from the metadata rows before the filter list is filled, so every
            // filter name already has a table and a modified time.
            GenerateTables();

            string[] values = new string[_captionDic.Values.Count];
            _captionDic.Values.CopyTo(values, 0);
            // The filter list holds level names in caption-dictionary order, and later index loops
            // assume it lines up with the tables dictionary.
            _filterList.AddRange(values);
        }

        /// <summary>
        /// Virtual method for public method GetFilter.
        /// </summary>
        /// <param name="list">List object to add the constructed filters.</param>
        protected internal virtual bool GetFilter(List<KeyValuePair<string, string>> list)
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

            // Pending edits on the table shown last are committed first, so they count as a
            // modification.
            HasTableModified(_currentTable);

            foreach (string item in _filterList)
            {
                if (_tablesDic.TryGetValue(item, out table))
                {
                    HasTableModified(table);
                }

                // Only levels whose time is later than every level before them in list order are
                // gathered. The first level is always gathered, and a later level with an equal or
                // older time is skipped.
                if (_tableModifiedDic.TryGetValue(item, out value) &&
                    value > latestModified)
                {
                    latestModified = value;
                    latestList.Add(item);
                }
            }

            // Indexes the filter list by the tables count, which assumes both hold the same number
            // of entries.
            for (int i = 0; i < _tablesDic.Count; i++)
            {
                key = _filterList[i];
                if (latestList.Contains(key))
                {
                    table = _tablesDic[key];
                    rows = table.Select("Status = 1");

                    if (rows.Length == 0)
                    {
                        // An empty selection cannot be expressed as a filter, so the caller gets
                        // an exception and no result.
                        throw new InvalidOperationException(
                            "No codes were selected for the filter item.");
                    }
                    else if (rows.Length != table.Rows.Count)
                    {
                        changed = true;
                        column = "Code";

                        sb.Append("(");
                        foreach (DataRow dr in rows)
                        {
                            sb.Append("'").Append(dr[column]).Append("',");
                        }
                        // Turns the trailing comma into the closing parenthesis.
                        sb = sb.Replace(",", ")", sb.Length - 1, 1);

                        list.Add(new KeyValuePair<string, string>(
                            GetTemplateName(key), sb.ToString()));

                        // Clears the builder so the next level starts fresh.
                        sb.Length = 0;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Returns all filter names.
        /// </summary>
        /// <returns>All filter names.</returns>
        protected internal KeyValuePair<string, string[]> GetFilterNames()
        {
            string[] names = new string[_captionDic.Keys.Count];
            _captionDic.Keys.CopyTo(names, 0);
            return new KeyValuePair<string, string[]>(_rootName, names);
        }

        /// <summary>
        /// Gets the converted table for the filter caption.
        /// </summary>
        /// <param name="filterCaption">Specified filter caption.</param>
        /// <returns>Converted table for the filter caption.</returns>
        protected internal DataTable GetTable(string filterCaption)
        {
            string key;
            if (_captionDic.TryGetValue(filterCaption, out key))
            {
                HasTableModified(_currentTable);
                ApplyFilter(key);
                _tablesDic.TryGetValue(key, out _currentTable);
                return _currentTable;
            }

            return null;
        }

        /// <summary>
        /// Resets all filters.
        /// </summary>
        protected internal void Reset()
        {
            // Every level gets the same time, so none ranks as later than another after a reset.
            DateTime dt = DateTime.Now;
            string key;

            for (int i = 0; i < _filterList.Count; i++)
            {
                key = _filterList[i];
                // A null filter rebuilds the level from the whole reference table, with all
                // statuses as stored there.
                _tablesDic[key] = GetTable(key, null);
                _tableModifiedDic[key] = dt;
            }

            _currentTable = null;
        }

        /// <summary>
        /// Sets the given filters.
        /// </summary>
        /// <param name="list">List object to set the constructed filters.</param>
        protected internal bool SetFilter(List<KeyValuePair<string, string>> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                string name = GetFilterName(list[i].Key);

                if (!String.IsNullOrEmpty(name))
                {
                    DataTable table = _tablesDic[name];
                    DataRow[] rows = table.Select("Code IN " + list[i].Value);

                    if (rows.Length > 0)
                    {
                        foreach (DataRow dr in table.Rows)
                        {
                            dr["Status"] = 0;
                        }

                        foreach (DataRow dr in rows)
                        {
                            dr["Status"] = 1;
                        }
                    }

                    if (rows != null && rows.Length > 0)
                    {
                        // Commits at once so HasTableModified does not count this change again.
                        // The time is stamped here instead.
                        table.AcceptChanges();
                        _tableModifiedDic[name] = DateTime.Now;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the filter on the table for the given level.
        /// </summary>
        /// <param name="currentLevel">Table in which to apply the filter.</param>
        protected void ApplyFilter(string currentLevel)
        {
            // The level name is put into the expression without escaping, so a name holding a
            // quote breaks the Select.
            DataRow[] dr = _metaDataTable.Select("Name = '" + currentLevel + "'");

            if (dr.Length > 0)
            {
                // Parent is a comma-separated list of level names, and spaces are removed before
                // splitting.
                string parentLevels = Convert.ToString(dr[0]["Parent"]).Replace(" ", "");

                if (!String.IsNullOrEmpty(parentLevels))
                {
                    string[] parentTables = parentLevels.Split(
                        new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    string filter = ConstructFilter(parentTables, currentLevel);

                    // An empty filter means no parent changed since this level was built, so the
                    // existing table and its selection are kept.
                    if (!String.IsNullOrEmpty(filter))
                    {
                        _tablesDic[currentLevel] = GetTable(currentLevel, filter);
                        _tableModifiedDic[currentLevel] = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a given table was modified.
        /// </summary>
        /// <param name="table">Table to check.</param>
        protected bool HasTableModified(DataTable table)
        {
            if (table != null)
            {
                DataTable dt = table.GetChanges(DataRowState.Modified);
                if (dt != null && dt.Rows.Count > 0)
                {
                    dt.Dispose(); table.AcceptChanges();
                    _tableModifiedDic[table.TableName] = DateTime.Now;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts a sis template level name to an official filter name.
        /// </summary>
        /// <param name="templateName">Template name to convert.</param>
        /// <returns>Converted filter name.</returns>
        protected string GetFilterName(string templateName)
        {
            string returnValue = null;

            // Finds the level whose SISTemplate matches the given name. Returns null if there is
            // none, and takes the first row if there are several.
            DataRow[] rows = _metaDataTable.Select("SISTemplate = '" + templateName + "'");

            if (rows.Length > 0)
            {
                returnValue = Convert.ToString(rows[0]["Name"]);
            }

            return returnValue;
        }

        /// <summary>
        /// Converts an official filter name to a template level name.
        /// </summary>
        /// <param name="filterName">Filter name to convert.</param>
        /// <returns>Converted template level name.</returns>
        protected string GetTemplateName(string filterName)
        {
            string returnValue = null;

            // Finds the SISTemplate for the given level name. Returns null if there is none.
            DataRow[] rows = _metaDataTable.Select("Name = '" + filterName + "'");

            if (rows.Length > 0)
            {
                returnValue = Convert.ToString(rows[0]["SISTemplate"]);
            }

            return returnValue;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Checks if the given tables were modified.
        /// </summary>
        /// <param name="parentTable">Parent table to check.</param>
        /// <param name="currentLevel">Current level to check.</param>
        /// <param name="parentLevel">Parent level to check.</param>
        private bool HasChanged(DataTable parentTable,
            string currentLevel, string parentLevel)
        {
            if (HasTableModified(parentTable)) { return true; }

            DateTime currentTime = DateTime.MaxValue, parentTime;
            // TryGetValue sets currentTime to MinValue when the key is missing, so the MaxValue
            // start does not survive. A missing level then treats any stamped parent as newer.
            _tableModifiedDic.TryGetValue(currentLevel, out currentTime);

            if (_tableModifiedDic.TryGetValue(parentLevel, out parentTime) &&
                parentTime > currentTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Constructs filter criteria string from the parent tables.
        /// </summary>
        /// <param name="parentLevels">Parent tables to construct the filter from.</param>
        /// <returns>Constructed filter criteria string.</returns>
        private string ConstructFilter(string[] parentLevels, string currentLevel)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string level in parentLevels)
            {
                DataTable dt = null;
                if (_tablesDic.TryGetValue(level, out dt) &&
                    HasChanged(dt, currentLevel, level))
                {
                    DataRow[] rows = dt.Select("Status = '1'");
                    sb.Append(level).Append("Code").Append(" IN ('");

                    if (rows.Length > 0)
                    {
                        foreach (DataRow dr in rows)
                        {
                            sb.Append(dr["Code"]).Append("','");
                        }

                        // Drops the trailing "','" left after the last code.
                        sb = sb.Remove(sb.Length - 3, 3);
                    }

                    sb.Append("') AND ");
                }
            }

            if (sb.Length > 4)
            {
                // Cuts the trailing "AND " and leaves one trailing space.
                sb = sb.Remove(sb.Length - 4, 4);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Generates tables for all filters.
        /// </summary>
        private void GenerateTables()
        {
            DateTime current = DateTime.Now;

            string levelName;
            DataTable dt;
            foreach (DataRow item in _metaDataTable.Rows)
            {
                levelName = Convert.ToString(item["Name"]);
                // Only the metadata is read here, and the tables dictionary is still empty. A null
                // filter avoids the old-table lookup below.
                dt = GetTable(levelName, null);
                _tablesDic.Add(levelName, dt);
                _tableModifiedDic.Add(levelName, current);
            }
        }

        /// <summary>
        /// Returns converted table for the given level from 
        /// reference table with the given row filter.
        /// </summary>
        /// <param name="level">Level table to convert.</param>
        /// <param name="rowFilter">Row filter criteria to apply on reference table.</param>
        /// <returns>Converted level table from 
        /// reference table with the given filter.</returns>
        private DataTable GetTable(string level, string rowFilter)
        {
            // Keeps only the distinct (Status, Code, Desc) rows of this level, renamed to Status,
            // Code and Description.
            DataView dv = new DataView(_refTable);

            if (!string.IsNullOrEmpty(rowFilter))
            {
                dv.RowFilter = rowFilter;
            }

            dv.Sort = level + "Code";

            DataTable convertedTable = dv.ToTable(
                true, "Status", level + "Code", level + "Desc");

            convertedTable.TableName = level;
            convertedTable.Columns[1].ColumnName = "Code";
            convertedTable.Columns[2].ColumnName = "Description";

            // If the filter is applied. i.e. rowFilter is not null,
            // then get the maintained codes from the old _tablesDic item
            // and maintain those codes in the new converted table also.
            if (rowFilter != null)
            {
                // Requires an existing table for the level, so this path works only after
                // GenerateTables.
                DataTable oldTable = _tablesDic[level];
                DataRow[] oldRows = oldTable.Select("Status = 1");

                // Carries over the old partial selection only if all of its codes still exist
                // under the new filter. Otherwise, and when nothing was selected, the rows keep
                // their reference statuses.
                if (oldRows.Length > 0 && oldRows.Length != oldTable.Rows.Count)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Code IN (");

                    foreach (DataRow dr in oldRows)
                    {
                        sb.Append("'").Append(dr["Code"]).Append("',");
                    }

                    sb = sb.Replace(',', ')', sb.Length - 1, 1);

                    DataRow[] newRows = convertedTable.Select(sb.ToString());

                    if (newRows.Length > 0 && newRows.Length ==
                        oldRows.Length)
                    {
                        foreach (DataRow dr in convertedTable.Rows)
                        {
                            dr["Status"] = 0;
                        }

                        foreach (DataRow dr in newRows)
                        {
                            dr["Status"] = 1;
                        }
                    }
                }
            }

            // Statuses set here are committed so they do not show as user modifications.
            convertedTable.AcceptChanges();
            return convertedTable;
        }

        #endregion
    }
}
