/*
 * Holds the settings for writing output to a file as independently settable properties, and
 * reports itself to IConfig users as ConfigType.File. Every string and nullable field starts as
 * null and both flags start as false, so a caller can tell an option that was never set from one
 * that was given a value.
 */
using System;

namespace JalvaLor.Lib.Configuration
{
    public class FileConfig : IConfig
    {
        private String _columnLimiter = null;
        private String _fileName = null;
        /// <summary>
        /// Nullable so that "no format chosen" stays distinct from every FileFormat member.
        /// </summary>
        private FileFormat? _format = null;
        private bool _outputInResponse = false;
        private bool _overwrite = false;
        private String _path = null;
        /// <summary>
        /// Padding alignment and padding character are both nullable; null means no padding option
        /// was given.
        /// </summary>
        private Alignment? _paddingAlignment = null;
        private char? _paddingCharacter = null;
        private String _rowLimiter = null;
        private String _XSDFilePath = null;
        private String _XSLTFile = null;

        public String ColumnLimiter
        {
            get { return this._columnLimiter; }
            set { this._columnLimiter = value; }
        }

        public string FileName
        {
            get { return this._fileName; }
            set { this._fileName = value; }
        }

        public FileFormat? Format
        {
            get { return this._format; }
            set { this._format = value; }
        }

        public Boolean OutputInResponse
        {
            get { return this._outputInResponse; }
            set { this._outputInResponse = value; }
        }

        public Boolean Overwrite
        {
            get { return this._overwrite; }
            set { this._overwrite = value; }
        }

        public String Path
        {
            get { return this._path; }
            set { this._path = value; }
        }

        public Alignment? PaddingAlignment
        {
            get { return this._paddingAlignment; }
            set { this._paddingAlignment = value; }
        }

        public char? PaddingCharacter
        {
            get { return this._paddingCharacter; }
            set { this._paddingCharacter = value; }
        }

        public String RowLimiter
        {
            get { return this._rowLimiter; }
            set { this._rowLimiter = value; }
        }

        public String XSDFilePath
        {
            get { return this._XSDFilePath; }
            set { this._XSDFilePath = value; }
        }

        public String XSLTFile
        {
            get { return this._XSLTFile; }
            set { this._XSLTFile = value; }
        }

        #region IConfig Members

        /// <summary>
        /// Constant for this class, so a caller holding only an IConfig can branch on it to know it
        /// has file settings, whatever the properties hold.
        /// </summary>
        public ConfigType Type
        {
            get { return ConfigType.File; }
        }

        public Boolean DeSerialize(string xml)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public String Serialize()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns true without reading any property, so every combination of values passes,
        /// including all nulls.
        /// </summary>
        public Boolean Validate()
        {
            return true;
        }

        #endregion
    }
}
