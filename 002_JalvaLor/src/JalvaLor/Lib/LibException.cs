/*
 * Declares the library's exception types: LibException for argument checks and wrapped failures,
 * and StandardException, which also carries an integer ErrorCode.
 */
using System;

namespace JalvaLor.Lib
{
    public class LibException : Exception
    {
        public LibException() : base() { }
        public LibException(string message) : base(message) { }
        public LibException(string message, Exception inner) : base(message, inner) { }
    }
    
    public class StandardException : Exception
    {
        /// <summary>
        /// Stays 0 unless a constructor taking an errorCode is used or the property is set.
        /// </summary>
        private int _errorCode;
        public int ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }
        public StandardException() : base() { }
        public StandardException(string message) : base(message) { }
        public StandardException(string message, Exception inner) : base(message, inner) { }
        public StandardException(int errorCode, string message) : base(message) { _errorCode = errorCode; }
        public StandardException(int errorCode, string message, Exception inner) : base(message, inner) { _errorCode = errorCode; }
    }
}
