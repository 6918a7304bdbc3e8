using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using JalvaLor.Lib.Configuration;
using System.Globalization;
using System.Text.RegularExpressions;
using System.IO;

namespace JalvaLor.Lib
{
    /// <summary>
    /// Provides simple functions to process XMLs
    /// </summary>
    public static class XmlProcessor
    {
        /// <summary>
        /// Converts <see cref="System.Data.DataTable"/> to XML.
        /// </summary>
        /// <param name="table"><see cref="System.Data.DataTable"/> to convert.</param>
        /// <returns>Returns XML of <see cref="System.Data.DataTable"/>.</returns>
        /// <exception cref="LibException">If there is any exceptions occurs.</exception>
        public static string ConvertDataTableToXML(DataTable table)
        {
            return XmlProcessor.ConvertDataTableToXML(table, null, null);
        }

        /// <summary>
        /// Convert <see cref="System.Data.DataTable"/> to XML.
        /// </summary>
        /// <param name="table"><see cref="System.Data.DataTable"/> to convert.</param>
        /// <param name="tableNodeName">XML root node name, default is "Table".</param>
        /// <param name="rowNodeName">XML table node name, default is "Row".</param>
        /// <returns>Returns XML  of <see cref="System.Data.DataTable"/>.</returns>
        /// <exception cref="LibException">If there is any exceptions occurs.</exception>
        public static string ConvertDataTableToXML(DataTable table, string tableNodeName, string rowNodeName)
        {
            if (table == null)
            {
                throw new LibException("Parameter: table cannot be null.");
            }
            if (string.IsNullOrEmpty(tableNodeName))
            {
                tableNodeName = "Table";
            }
            if (string.IsNullOrEmpty(rowNodeName))
            {
                rowNodeName = "Row";
            }

            StringXmlDocument xml = new StringXmlDocument();
            // An empty table produces no root node at all, so the result is whatever
            // StringXmlDocument emits when nothing was opened.
            if (table.Rows.Count > 0)
            {
                xml.OpenNode(tableNodeName);
                foreach (DataRow dataRow in table.Rows)
                {
                    xml.OpenNode(rowNodeName);
                    // Columns are written by position, so each child element name follows the
                    // table's column order.
                    for (int x = 0; x < dataRow.ItemArray.Length; x++)
                    {
                        xml.CreateSingleNode(table.Columns[x].ColumnName, dataRow[x]);
                    }
                    xml.CloseNode();
                }
                xml.CloseNode();
            }
            return xml.ToString();
        }

        /// <summary>
        /// Converts xml to <see cref="System.Data.DataTable"/>.
        /// </summary>
        /// <param name="xml">XML to convert.<example><code>&lt;Table&gt;&lt;Row&gt;&lt;COLNAME&gt;101&lt;/COLNAME&gt;&lt;/Row&gt;&lt;/Table&gt;</code></example></param>
        /// <returns>Returns <see cref="System.Data.DataTable"/> form XML.</returns>
        /// <exception cref="LibException">If there is any exceptions occurs.</exception>
        /// <see cref="JalvaLor.Lib.XmlProcessor.ConvertDataTableToXML(DataTable)"/>
        public static DataTable ConvertXMLToDataTable(string xml)
        {
            return XmlProcessor.ConvertXMLToDataTable(xml, null, null);
        }

        /// <summary>
        /// Converts xml to <see cref="System.Data.DataTable"/>.
        /// </summary>
        /// <param name="xml">XML to convert.<example><code>&lt;Table&gt;&lt;Row&gt;&lt;COLNAME&gt;101&lt;/COLNAME&gt;&lt;/Row&gt;&lt;/Table&gt;</code></example></param>
        /// <param name="tableNodeName">XML table node name, default is "Table".</param>
        /// <param name="rowNodeName">XML row node name, default is "Row".</param>
        /// <returns>Returns <see cref="System.Data.DataTable"/> form XML.</returns>
        /// <exception cref="LibException">If there is any exceptions occurs.</exception>
        /// <see cref="JalvaLor.Lib.XmlProcessor.ConvertDataTableToXML(DataTable, string, string)"/>
        public static DataTable ConvertXMLToDataTable(string xml, string tableNodeName, string rowNodeName)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new LibException("Parameter: xml cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(tableNodeName))
            {
                tableNodeName = "Table";
            }
            if (string.IsNullOrEmpty(rowNodeName))
            {
                rowNodeName = "Row";
            }

            // Only the first matching table element is read; additional ones are ignored.
            XmlDocument document = CreateXmlDocument(xml);
            DataTable table = new DataTable(tableNodeName);
            XmlNodeList tableList = document.GetElementsByTagName(tableNodeName);
            // A table element without rows gives an empty table.
            if (tableList != null && tableList.Count > 0 && tableList[0].HasChildNodes)
            {
                XmlNode tableNode = tableList[0];
                // Columns come from the first child of the table element, in its order; an element
                // name that only a later row holds is added as a column when it is met.
                XmlNode firstRow = tableNode.ChildNodes[0];
                foreach (XmlNode colNode in firstRow.ChildNodes)
                {
                    // All columns are typed as string, so a round trip through
                    // ConvertDataTableToXML loses the original column types.
                    DataColumn column = new DataColumn(colNode.Name, typeof(string));
                    table.Columns.Add(column);
                }
                // Every child of the table element becomes a row, including any that do not use
                // rowNodeName.
                foreach (XmlNode rowNode in tableNode.ChildNodes)
                {
                    DataRow row = table.NewRow();
                    foreach (XmlNode colNode in rowNode.ChildNodes)
                    {
                        if (!table.Columns.Contains(colNode.Name))
                        {
                            table.Columns.Add(new DataColumn(colNode.Name, typeof(string)));
                        }
                        row[colNode.Name] = colNode.InnerText;
                    }
                    table.Rows.Add(row);
                }
            }
            return table;
        }

        /// <summary>
        /// Creation of an attribute with value.
        /// </summary>
        /// <param name="xmlDom"><see cref="System.Xml.XmlDocument"/> object</param>
        /// <param name="parent"><see cref="System.Xml.XmlElement"/> that contain the entire XML document.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="attributeValue">Attribute value.</param>
        /// <returns>Returns true if attribute created otherwise false.</returns>
        /// <exception cref="LibException">If there is any exceptions occurs.</exception>
        /// <see cref="JalvaLor.Lib.XmlProcessor.CreateElementWithValue(XmlDocument, XmlElement, string, object)"/>
        public static bool CreateAttributeWithValue(XmlDocument xmlDom, XmlElement parent, string attributeName, string attributeValue)
        {
            if (xmlDom == null)
            {
                throw new LibException("Parameter: xmlDom cannot be null, need some value.");
            }
            if (parent == null)
            {
                throw new LibException("Parameter: parent cannot be null, need some value.");
            }
            if (string.IsNullOrEmpty(attributeName))
            {
                throw new LibException("Parameter: attributeName cannot be null or empty, need some value.");
            }
            // An empty or null value is treated as "nothing to write" and returns false instead of
            // adding an empty attribute.
            if (!string.IsNullOrEmpty(attributeValue))
            {
                //Construction of an attribute with a name & append it to the XML document
                XmlAttribute attribute = xmlDom.CreateAttribute(attributeName);
                attribute.InnerText = attributeValue;
                parent.Attributes.Append(attribute);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creation of an element with value.
        /// </summary>
        /// <param name="xmlDom"><see cref="System.Xml.XmlDocument"/> object.</param>
        /// <param name="parent"><see cref="System.Xml.XmlElement"/> that contain the entire XML document.</param>
        /// <param name="elementName">XML element name.</param>
        /// <param name="value">Element value.</param>
        /// <returns>Returns true if element created otherwise false.</returns>
        /// <exception cref="LibException">If parent node does not allow child nodes under it or two different document objects.</exception>
        /// <see cref="JalvaLor.Lib.XmlProcessor.CreateAttributeWithValue(XmlDocument, XmlElement, string, string)"/>
        public static bool CreateElementWithValue(XmlDocument xmlDom, XmlElement parent, string elementName, object value)
        {
            if (xmlDom == null)
            {
                throw new LibException("Parameter: xmlDom cannot be null, need some value.");
            }
            if (parent == null)
            {
                throw new LibException("Parameter: parent cannot be null, need some value.");
            }
            if (string.IsNullOrEmpty(elementName))
            {
                throw new LibException("Parameter: elementName cannot be null or empty, need some value.");
            }
            if (value != null)
            {
                // Only an empty string is skipped; any other type is written using its ToString
                // result.
                if (value.GetType().FullName.Equals("System.String") && string.IsNullOrEmpty(value.ToString()))
                {
                    return false;
                }

                // Construction of an element with a name & append it to the XML document
                XmlElement child = xmlDom.CreateElement(elementName);
                child.InnerText = value.ToString();
                try
                {
                    parent.AppendChild(child);
                }
                catch (InvalidOperationException ex)
                {
                    throw new LibException("The parent node does not allow child nodes under it or this child node is ancestor of the parent node.", ex);
                }
                catch (ArgumentException ex)
                {
                    throw new LibException("The child node is from different document than the one that created parent node or parent node is read only.", ex);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// This function takes the xml string and gives the <see cref="System.Xml.XmlDocument"/> object.
        /// </summary>
        /// <param name="xmlString">xml string.</param>
        /// <returns>Returns the <see cref="System.Xml.XmlDocument"/> object, which is created using the xmlString.</returns>
        /// <exception cref="LibException">If there is invalid xml is provided.</exception>
        public static XmlDocument CreateXmlDocument(string xmlString)
        {
            XmlDocument xmlDom = null;
            // Null or empty input returns null rather than throwing, so callers must check the
            // result.
            if (!string.IsNullOrEmpty(xmlString))
            {
                xmlDom = new XmlDocument();
                // A null resolver stops the document from fetching external entities or DTDs while
                // loading.
                xmlDom.XmlResolver = null;
                try
                {
                    xmlDom.LoadXml(xmlString);
                }
                catch (XmlException xmlException)
                {
                    throw new LibException("Failed to load XML, invalid xml format.", xmlException);
                }
            }
            return xmlDom;
        }

        /// <summary>
        /// Function will makes xml data to readable and DOM compatible format. So that we can process the XML data.
        /// </summary>
        /// <param name="xml">XML to process.</param>
        /// <param name="removeNoise">To wipe the redundant data in the xml.</param>
        /// <param name="tagsToUppercase">1. if &lt; tag &gt; is not uppercase, The uppercase happen
        /// if &lt;A&gt; is given and closing tag( &lt;/A&gt; ) is not presented then the tag &lt;A&gt; is
        /// converted to &lt;A/&gt; 2. if &lt;A&gt; presented and &lt;/A&gt; is not presented then &lt;A&gt;
        /// is converted to &lt;A/&gt; will be happen here.
        /// 3. if the data contains &lt;A&gt; with open tag but not have
        /// close tag then the contents of the open tag will be lost, to cover that we have returned
        /// &lt;a&gt; with approprate tag &lt;a&gt; .. &lt;/a&gt; with the contents in ... if required.</param>
        /// <param name="format">To transfrom xml data into windows XML Structured notation by using .net DataSet </param>
        /// <returns>Returns xml string.</returns>
        public static string DOMCompatible(string xml, bool removeNoise, bool tagsToUppercase, bool format)
        {
            int indexFrom = 0;
            if (removeNoise)
            {
                // Removes every newline and every pair of spaces, which also alters spacing inside
                // text content; a run of three spaces collapses to one.
                xml = xml.Replace("\n", "");
                xml = xml.Replace("  ", "");
                while (xml.Contains("<!--"))
                {
                    // The comment ends at the first "-->" after its opening marker; an unterminated
                    // comment is left in place.
                    int commentEnd = xml.IndexOf("-->", xml.IndexOf("<!--"));
                    if (commentEnd < 0)
                    {
                        break;
                    }
                    string comment = xml.Substring(xml.IndexOf("<!--"),
                        (commentEnd - xml.IndexOf("<!--") + 3));
                    xml = xml.Replace(comment, "");
                }
            }

            if (tagsToUppercase)
            {
                indexFrom = 0;
                if (xml.Contains("<"))
                {
                    while (indexFrom >= 0)
                    {
                        // The tag text is taken from the next "<" to the first ">" after
                        // indexFrom; this relies on tags never containing ">" inside attribute
                        // values.
                        string tagStr = "<" + xml.Substring(xml.IndexOf("<", indexFrom) + 1, xml.IndexOf(">", indexFrom) 
                            - xml.IndexOf("<", indexFrom) - 1) + ">";
                        if (!tagStr.StartsWith("<![CDATA[", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Replace affects every occurrence of the same tag text in the
                            // document, not only the one at indexFrom.
                            xml = xml.Replace(tagStr, tagStr.ToUpper());
                        }
                        indexFrom = xml.IndexOf("<", indexFrom + 1);
                    }
                }
            }

            indexFrom = 0;
            if (xml.Contains("<") && xml.Contains(">"))
            {
                List<string> insideItems = new List<string>();
                while (indexFrom >= 0)
                {
                    string tagStr = "<" + xml.Substring(xml.IndexOf("<", indexFrom) + 1, xml.IndexOf(">", indexFrom)
                        - xml.IndexOf("<", indexFrom) - 1) + ">";
                    // Only opening tags are examined; for each, the content up to the matching
                    // uppercase-sensitive closing tag is collected.
                    if (!tagStr.StartsWith("</"))
                    {
                        int beginpos = xml.IndexOf(tagStr, indexFrom) + tagStr.Length;
                        int endpos = xml.IndexOf(tagStr.Insert(1, @"/"), indexFrom);
                        if (endpos > -1)
                        {
                            string inside = xml.Substring(beginpos, endpos - beginpos);
                            // Content holding nested elements or a CDATA section is skipped, and
                            // each distinct text is kept once so it is only escaped once.
                            if (!Regex.IsMatch(inside, "<.+>.*</.+>") &&
                                !inside.StartsWith("<![CDATA[", StringComparison.InvariantCultureIgnoreCase) &&
                                !insideItems.Contains(inside))
                            {
                                insideItems.Add(inside);
                            }
                        }
                    }
                    indexFrom = xml.IndexOf("<", indexFrom + 1);
                }
                for (int i = 0; i < insideItems.Count; i++)
                {
                    string inside = insideItems[i];
                    // Unescaping before escaping keeps already-escaped text stable, for example
                    // "&amp;" stays "&amp;" instead of becoming "&amp;amp;".
                    string freedText = XmlProcessor.XmlSpecialFree(inside);
                    string newText = XmlProcessor.XmlSpecial(freedText);
                    if (inside != newText)
                    {
                        // Later collected texts that contain this one are updated too, because the
                        // document-wide Replace below changes those spans.
                        for (int j = i + 1; j < insideItems.Count; j++)
                        {
                            if (insideItems[j].Contains(inside))
                            {
                                insideItems[j] = insideItems[j].Replace(inside, newText);
                            }
                        }
                        xml = xml.Replace(inside, newText);
                    }
                }
            }

            if (format)
            {
                xml = FormatXml(xml);
            }
            return xml;
        }

        /// <summary>
        /// Pretty Print the xml.
        /// </summary>
        /// <param name="unformattedXml">Unformatted xml string.</param>
        /// <returns>Returns pretty print xml.</returns>
        public static string FormatXml(string unformattedXml)
        {
            XmlDocument xmlDoc = CreateXmlDocument(unformattedXml);
            // Empty input has no document and comes back as it is.
            if (xmlDoc == null)
            {
                return unformattedXml;
            }
            StringBuilder sb = new StringBuilder();
            // The StringWriter writes into sb, so sb holds the indented output once the writer is
            // closed.
            StringWriter sw = new StringWriter(sb);
            XmlTextWriter xtw = null;
            try
            {
                xtw = new XmlTextWriter(sw);
                xtw.Formatting = Formatting.Indented;
                xmlDoc.WriteTo(xtw);
            }
            finally
            {
                if (xtw != null)
                {
                    xtw.Close();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Helps to get cdata section from xml node.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetCDataSection(XmlNode node, ref string variable)
        {
            variable = string.Empty;
            if (node != null)
            {
                if (node.HasChildNodes)
                {
                    // With child nodes only the first child's value is returned, which for a CDATA
                    // node is its raw text; an element child yields null.
                    variable = node.FirstChild.Value;
                }
                else
                {
                    variable = node.InnerXml.Trim();
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref string variable)
        {
            // A missing node sets the variable to empty, unlike the typed overloads below, which
            // leave the variable unchanged.
            variable = GetNodeValue(node);
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref DateTime? variable)
        {
            string value = GetNodeValue(node);
            // An empty or missing node leaves the caller's existing value untouched.
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Uses the current culture, unlike the non-nullable int overload that uses the
                    // invariant culture.
                    variable = Convert.ToDateTime(value);
                }
                catch (FormatException ex)
                {
                    throw new LibException("Invalid datetime value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref short? variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    variable = Convert.ToInt16(value);
                }
                catch (FormatException ex)
                {
                    throw new LibException("Invalid short value " + value, ex);
                }
                catch (OverflowException ex)
                {
                    throw new LibException("Overflow occured for value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref char? variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Convert.ToChar requires exactly one character, so longer text throws
                    // FormatException.
                    variable = Convert.ToChar(value);
                }
                catch (FormatException ex)
                {
                    throw new LibException("Invalid char value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref FileFormat? variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Parsing ignores case, and a numeric string is accepted even when it matches
                    // no named member.
                    variable = (FileFormat)Enum.Parse(typeof(FileFormat), value, true);
                }
                catch (ArgumentException ex)
                {
                    throw new LibException("Invalid FileFormat value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref Alignment? variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    variable = (Alignment)Enum.Parse(typeof(Alignment), value, true);
                }
                catch (ArgumentException ex)
                {
                    throw new LibException("Invalid Aligment value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref bool variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Only "true" or "false" in any case, with surrounding whitespace, are
                    // accepted.
                    variable = Convert.ToBoolean(value);
                }
                catch (FormatException ex)
                {
                    throw new LibException("Invalid bool value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref bool? variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    variable = Convert.ToBoolean(value);
                }
                catch (FormatException ex)
                {
                    throw new LibException("Invalid bool value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref DBProvider? variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    variable = (DBProvider)Enum.Parse(typeof(DBProvider), value, true);
                }
                catch (ArgumentException ex)
                {
                    throw new LibException("Invalid DBProvider value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref int variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // The invariant culture makes the result independent of the machine's regional
                    // settings.
                    variable = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
                catch (FormatException ex)
                {
                    throw new LibException("Invalid int value " + value, ex);
                }
                catch (OverflowException ex)
                {
                    throw new LibException("Overflow occured for value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref int? variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    variable = Convert.ToInt32(value);
                }
                catch (FormatException ex)
                {
                    throw new LibException("Invalid int value " + value, ex);
                }
                catch (OverflowException ex)
                {
                    throw new LibException("Overflow occured for value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValue(XmlNode node, ref long? variable)
        {
            string value = GetNodeValue(node);
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    variable = Convert.ToInt64(value);
                }
                catch (FormatException ex)
                {
                    throw new LibException("Invalid long value " + value, ex);
                }
                catch (OverflowException ex)
                {
                    throw new LibException("Overflow occured for value " + value, ex);
                }
            }
        }

        /// <summary>
        /// Helps to get node value for list of nodes.
        /// </summary>
        /// <param name="nodes">Source nodes.</param>
        /// <param name="variable">Node values.</param>
        public static void GetNodeValue(XmlNodeList nodes, ref int[] variable)
        {
            List<int> values = new List<int>();
            variable = null;
            if (nodes != null && nodes.Count > 0)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    int intValue;
                    string value = GetNodeValue(nodes[i]);
                    // Entries that are empty or not valid integers are skipped silently rather
                    // than failing the whole list.
                    if (!string.IsNullOrEmpty(value) && int.TryParse(value, out intValue))
                    {
                        values.Add(intValue);
                    }
                }
            }
            // The result is null, never an empty array, when no value was collected.
            if (values.Count > 0)
            {
                variable = values.ToArray();
            }
        }

        /// <summary>
        /// Helps to get node value for list of nodes.
        /// </summary>
        /// <param name="nodes">Source nodes.</param>
        /// <param name="variable">Node values.</param>
        public static void GetNodeValue(XmlNodeList nodes, ref string[] variable)
        {
            List<string> values = new List<string>();
            variable = null;
            if (nodes != null && nodes.Count > 0)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    string value = GetNodeValue(nodes[i]);
                    if (!string.IsNullOrEmpty(value))
                    {
                        values.Add(value);
                    }
                }
            }
            if (values.Count > 0)
            {
                variable = values.ToArray();
            }
        }

        /// <summary>
        /// Helps to get node values without space.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <param name="variable">Node value.</param>
        public static void GetNodeValueWithOutSpace(XmlNode node, ref string variable)
        {
            variable = GetNodeValue(node);
            if (!string.IsNullOrEmpty(variable) && variable.Contains(" "))
            {
                variable = variable.Replace(" ", "");
            }
        }

        /// <summary>
        /// This function takes some xml document object, xmlDOM, a parent element where the new element will be append and the childs xml string,
        /// which one will be appended into parentElement, and it returns true when everything goes fine else false.
        /// </summary>
        /// <param name="xmlDom">Current <see cref="System.Xml.XmlDocument"/> object.</param>
        /// <param name="parentElement">The node where it will be appended.</param>
        /// <param name="sourceXml">ChildNode of the Xml, who ever will be appended into some child of current structure.</param>
        /// <returns>Returns true if every thing goes fine else false.</returns>
        /// <exception cref="LibException">If parent node does not allow child nodes under it or two different document objects.</exception>
        public static bool ImportNodeFromXml(XmlDocument xmlDom, XmlNode parentElement, string sourceXml)
        {
            if (xmlDom == null)
            {
                throw new LibException("Parameter: xmlDom cannot be null, need some value.");
            }
            if (parentElement == null)
            {
                throw new LibException("Parameter: parentElement cannot be null, need some value.");
            }
            if (!string.IsNullOrEmpty(sourceXml))
            {
                XmlDocument sourceDom = CreateXmlDocument(sourceXml);
                // ImportNode makes a deep copy owned by xmlDom; appending the source node directly
                // would fail because it belongs to another document.
                XmlNode importedNode = xmlDom.ImportNode(sourceDom.DocumentElement, true);
                try
                {
                    parentElement.AppendChild(importedNode);
                }
                catch (InvalidOperationException ex)
                {
                    throw new LibException("The parent node does not allow child nodes under it or this child node is ancestor of the parent node.", ex);
                }
                catch (ArgumentException ex)
                {
                    throw new LibException("The child node is from different document than the one that created parent node or parent node is read only.", ex);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check the validness of xml.
        /// </summary>
        /// <param name="xmlString">XML string.</param>
        /// <returns>Return true if valid otherwise false.</returns>
        public static bool IsValidXml(string xmlString)
        {
            if (!string.IsNullOrEmpty(xmlString))
            {
                XmlDocument xmlDom = new XmlDocument();
                xmlDom.XmlResolver = null;
                try
                {
                    xmlDom.LoadXml(xmlString);
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Convert the value to uppercase. 
        /// </summary>
        /// <param name="data">String in which the uppercase and lowercase or small case is replaced via </param>
        /// <param name="tagName">Tag You need to convert it into able 'Upper' case.</param>
        /// <param name="removeSpaces">To remove the spaces in the string.</param>
        /// <returns>Returns the TAG value in Upper Case without Spaces as per user choice.</returns>
        public static string UpperCaseValues(string data, string tagName, bool removeSpaces)
        {
            int indexFrom = 0;
            string outString = "";
            string openTag = "<" + tagName + ">";
            string closeTag = "</" + tagName + ">";
            if (data.Contains(openTag))
            {
                // The search begins at indexFrom + 1, so a tag that starts at position 0 is never
                // processed.
                while (data.IndexOf(openTag, indexFrom + 1) > 0)
                {
                    outString = data.Substring(data.IndexOf(openTag, indexFrom + 1),
                        ((data.IndexOf(closeTag, indexFrom + 1)) - (data.IndexOf(openTag, indexFrom + 1))) 
                        + (openTag.Length + 1));
                    string strResult = outString.ToUpper();
                    if (removeSpaces && strResult.Contains(" "))
                    {
                        strResult = strResult.Replace(" ", "");
                    }
                    if (!outString.Equals(strResult))
                    {
                        // Replace changes every identical occurrence, not just the current one.
                        data = data.Replace(outString, strResult);
                    }
                    indexFrom = data.IndexOf(closeTag, indexFrom + 1) + 1;
                }

            }
            return data;
        }

        /// <summary>
        /// To change its special characters by valid characters.
        /// </summary>
        /// <param name="value">String to convert.</param>
        /// <returns>Returns converted string.</returns>
        /// <see cref="JalvaLor.Lib.XmlProcessor.XmlSpecialFree"/>
        public static string XmlSpecial(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains("&"))
                {
                    // Text is first unescaped so existing entities are not escaped twice;
                    // "&amp;lt;" becomes "&lt;" and then "&amp;lt;" again.
                    value = XmlSpecialFree(value);
                    // The ampersand must be escaped before the other replacements add new
                    // ampersands.
                    value = value.Replace("&", "&amp;");
                }
                if (value.Contains("<"))
                {
                    value = value.Replace("<", "&lt;");
                }
                if (value.Contains(">"))
                {
                    value = value.Replace(">", "&gt;");
                }
                if (value.Contains("\""))
                {
                    value = value.Replace("\"", "&quot;");
                }
                if (value.Contains("'"))
                {
                    value = value.Replace("'", "&#39;");
                }
            }
            return value;
        }

        /// <summary>
        /// To change its special characters by valid characters.
        /// </summary>
        /// <param name="value">String to convert.</param>
        /// <returns>Returns converted string.</returns>
        /// <see cref="JalvaLor.Lib.XmlProcessor.XmlSpecial"/>
        public static string XmlSpecialFree(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains("&amp;"))
                {
                    value = value.Replace("&amp;", "&");
                }
                if (value.Contains("&lt;"))
                {
                    value = value.Replace("&lt;", "<");
                }
                if (value.Contains("&gt;"))
                {
                    value = value.Replace("&gt;", ">");
                }
                if (value.Contains("&quot;"))
                {
                    value = value.Replace("&quot;", "\"");
                }
                // Both "&apos;" and "&#39;" are unescaped, while XmlSpecial only produces "&#39;".
                if (value.Contains("&apos;"))
                {
                    value = value.Replace("&apos;", "'");
                }
                if (value.Contains("&#39;"))
                {
                    value = value.Replace("&#39;", "'");
                }
            }
            return value;
        }

        /// <summary>
        /// Helps to get node value.
        /// </summary>
        /// <param name="node">Source node.</param>
        /// <returns>Returns node value.</returns>
        private static string GetNodeValue(XmlNode node)
        {
            string returnValue = string.Empty;
            if (node != null)
            {
                // InnerXml is used, so child markup and entity escapes are returned as written
                // rather than as decoded text.
                returnValue = node.InnerXml.Trim();
            }
            return returnValue;
        }

    }
}
