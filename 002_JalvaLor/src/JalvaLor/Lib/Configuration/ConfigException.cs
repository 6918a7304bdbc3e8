#region Using directives

using System;
using System.Resources;

#endregion

namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Specialized exception when a configuration setting is not valid.
    /// </summary>
    public class ConfigException : ArgumentException
    {
        private string _message;

        /// <summary>
        /// Gets the error message that describes the currect exception.
        /// </summary>
        public override string Message
        {
            // After the parameterless constructor this is null, not a default text.
            get { return _message; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConfigException() { }

        /// <summary>
        /// Initializes a new instance of the <c>ConfigException</c> class
        /// with the specified message that describes the exception. The message
        /// parameter is stored and is retrievable via the <c>Message</c> property
        /// and the inherited <c>ToString</c> method.
        /// </summary>
        /// <param name="message">
        /// Message that describes the exception.</param>
        public ConfigException(String message) : base(message)
        {
            this._message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <c>ConfigException</c> class
        /// with the specified error message and a reference to the inner
        /// exception that was responsible for exception. The exception
        /// property is retrivable via the <c>InnerException</c> property and
        /// the inherited <c>ToString()</c> method.
        /// </summary>
        /// <param name="message">
        /// Message that describes the exception.</param>
        /// <param name="innerException">
        /// An exception that is the cause of the current exception.</param>
        public ConfigException(string message, ArgumentException innerException)
            : base(message, innerException)
        {
            this._message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <c>ConfigException</c> class
        /// with the specified error message and parameter name. The message
        /// and parameter name stored and are retrievable via the <c>Message</c>
        /// and <c>ParamName</c> property and the inherited <c>ToString()</c>
        /// method.
        /// </summary>
        /// <param name="message">
        /// Message that describes the exception.</param>
        /// <param name="configFieldName">
        /// Setting name which caused the exception.</param>
        public ConfigException(string message, string configFieldName)
            : base(message, configFieldName)
        {
            this._message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <c>ConfigException</c> class
        /// with the specified error message, parameter name, and a reference
        /// to the inner exception that was responsible for exception. These
        /// values are stored and are retrievable via the <c>Message</c>,
        /// <c>ParamName</c>, and <c>InnerException</c> property and the
        /// Inherited <c>ToString()</c> method.
        /// </summary>
        /// <param name="message">
        /// Message that describes the exception.</param>
        /// <param name="configFieldName">
        /// Setting name which caused the exception.</param>
        /// <param name="innerException">
        /// An exception that is the cause of the current exception.</param>
        public ConfigException(string message, string configFieldName,
            ArgumentException innerException)
            : base(message, configFieldName, innerException)
        {
            this._message = message;
        }
    }
}
