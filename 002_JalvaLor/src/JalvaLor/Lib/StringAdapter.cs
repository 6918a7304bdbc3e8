using System;
using System.Text;

namespace JalvaLor.Lib
{
    /// <summary>
    /// A growing text buffer.
    /// </summary>
    public class StringAdapter
    {
        private StringBuilder _buffer = new StringBuilder();

        public void Append(string text)
        {
            _buffer.Append(text);
        }

        /// <summary>
        /// Appends ASCII bytes as text.
        /// </summary>
        public void Append(byte[] data)
        {
            _buffer.Append(Encoding.ASCII.GetString(data));
        }

        public override string ToString()
        {
            return _buffer.ToString();
        }
    }
}
