/*
 * Data holder for one file within a job: file name, numeric ID, status, data type, progress text,
 * retry count and last update time, all freely settable.
 */
using System;

namespace JalvaLor.Lib.Configuration
{
    public class Task
    {
        protected string _fileName;
        protected Int32 _id;
        protected DateTime _lastUpdateTime;
        protected string _progress;
        protected Int32 _retryCount;
        protected TaskStatus _status;
        protected TaskDataType _type;

        public string FileName
        { get { return _fileName; } set { _fileName = value; } }
        public Int32 ID
        { get { return _id; } set { _id = value; } }
        public DateTime LastUpdateTime
        { get { return _lastUpdateTime; } set { _lastUpdateTime = value; } }
        public string Progress
        { get { return _progress; } set { _progress = value; } }
        public Int32 RetryCount
        { get { return _retryCount; } set { _retryCount = value; } }
        public TaskStatus Status
        { get { return _status; } set { _status = value; } }
        /// <summary>
        /// Type and FileName are the only Task values that Job.Serialize writes to the XML.
        /// </summary>
        public TaskDataType Type
        { get { return _type; } set { _type = value; } }
    }
}
