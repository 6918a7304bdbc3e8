using System;
using System.Collections.Generic;

namespace JalvaLor.Lib
{
    /// <summary>
    /// Writes xml text forward only: nodes are opened, filled with single value nodes and closed.
    /// </summary>
    public class StringXmlDocument
    {
        private StringAdapter _adapter = new StringAdapter();
        private Stack<string> _openNodes = new Stack<string>();

        /// <summary>
        /// The text written so far; raw xml fragments may be appended to it.
        /// </summary>
        public StringAdapter StringAdapter
        {
            get { return _adapter; }
        }

        public void OpenNode(string name)
        {
            _adapter.Append("<" + name + ">");
            _openNodes.Push(name);
        }

        /// <summary>
        /// Writes an element holding the value's text; null and DBNull give an empty element.
        /// </summary>
        public void CreateSingleNode(string name, object value)
        {
            string text = (value == null || value == DBNull.Value) ? string.Empty : value.ToString();
            _adapter.Append("<" + name + ">" + XmlProcessor.XmlSpecial(text) + "</" + name + ">");
        }

        public void CloseNode()
        {
            _adapter.Append("</" + _openNodes.Pop() + ">");
        }

        public void CloseRemainingNodes()
        {
            while (_openNodes.Count > 0)
            {
                CloseNode();
            }
        }

        public override string ToString()
        {
            return _adapter.ToString();
        }
    }
}
