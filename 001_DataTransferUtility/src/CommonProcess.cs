using System;
using System.IO;

namespace DataTransferUtility
{
    /// <summary>
    /// Writes the form's log files.
    /// </summary>
    public class CommonProcess
    {
        private DataTransfer _form;

        public CommonProcess(DataTransfer form)
        {
            _form = form;
        }

        /// <summary>
        /// Appends the message and a new line to the detail log ("D"), or to the detail and the
        /// exception log ("B"). It never throws, as it is called from catch blocks.
        /// </summary>
        public void WriteLog(string message, string type)
        {
            try
            {
                File.AppendAllText(_form.TempDataPath + _form.strDetLogFileName, message + Environment.NewLine);
                if (type == "B")
                {
                    File.AppendAllText(_form.TempDataPath + _form.strExcLogFileName, message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
