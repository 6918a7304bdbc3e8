/*
 * Models upload and download jobs and converts them to and from a RULE XML document. The abstract
 * Job holds the shared fields. Each subclass constructor sets _jobType and then calls DeSerialize,
 * which reads from the //RULE/<jobType> element, so the type must be set first. Serialize runs the
 * other way: the override creates _document, opens RULE and the job-type node and writes its own
 * fields, then calls base.Serialize to add the shared fields, the SETTING XML and the TASK
 * elements. JobConstant holds the defaults that Serialize leaves out of the XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using JalvaLor.Lib.Configuration;

namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Defaults that Serialize compares against: a field equal to its constant is not written, and
    /// DeSerialize keeps the current value when no value is read, so a default round-trips as an
    /// omitted element.
    /// </summary>
    public class JobConstant
    {
        public const Int32 MaxRetry = 0;
        public const Int32 TimeToLive = 0;
        public const Int32 ScheduleInterval = 0;
        /// <summary>
        /// The only nonzero default. The Job constructor copies it into _retryInterval, so a new
        /// job omits RETRYINTERVAL until the interval is changed from 1.
        /// </summary>
        public const Int32 RetryInterval = 1;
    }

    //Job Superclass ///////////////////////////////////////////////////////////////////////////////////////////////////////////
    public abstract class Job
    {
        //Fields//////////////////////////////////////////////////////////////////////////////////////////////////////////////
        protected string            _id;

        protected bool              _isParent;
        protected string            _parentId;
        protected bool              _isParentExist;
        protected JobType           _jobType;

        protected DateTime          _creationTime;
        protected DateTime          _lastUpdateTime;

        protected string            _name;
        protected string            _owner;
        protected JobPriority       _priority;
        protected ConfigType        _type;

        protected string            _companyCode;
        protected string            _configProfile;

        /// <summary>
        /// Set true by DeSerialize when the XML has no SETTING element. Serialize then skips the
        /// setting XML even if _setting is assigned.
        /// </summary>
        private bool                _isProfileBased;
        protected string            _progress;
        protected string            _remarks;
        protected Int32             _retryCount;
        protected Int32             _retryInterval;

        /// <summary>
        /// Config object built by ConfigFactory from _type during DeSerialize. Its own Serialize
        /// output is appended inside the job node.
        /// </summary>
        protected IConfig           _setting;
        protected JobStatus         _status;
        /// <summary>
        /// Counters are restored from XML only when the stored value is above zero; otherwise they
        /// keep their current value.
        /// </summary>
        protected Int32             _taskCounter;
        protected Int32             _taskFailCount;
        protected Int32             _taskSuccessCount;
        /// <summary>
        /// Created empty in the constructor, and the Tasks setter refuses null, so TaskCount and
        /// Serialize can read it without a null check.
        /// </summary>
        protected List<Task>        _tasks;

        protected Int32             _maxRetry;
        protected Int32             _timeToLive;

        protected string            _tag;

        /// <summary>
        /// Shared between an override of Serialize and base.Serialize. Base.Serialize relies on the
        /// override having created it and opened the RULE and job-type nodes.
        /// </summary>
        protected StringXmlDocument _document;

        public DateTime CreationTime
        { get { return _creationTime; } }

        public String ID
        { get { return _id; } set { _id = value; } }

        public bool IsParent
        { get { return _isParent; } }

        public bool IsParentExist
        { get { return _isParentExist; } }

        public JobType JobType
        { get { return _jobType; } }

        public DateTime LastUpdateTime
        { get { return _lastUpdateTime; } }

        public String Name
        { get { return _name; } set { _name = value; } }

        public String Owner
        { get { return _owner; } set { _owner = value; } }

        public String ParentId
        { get { return _parentId; } set { _parentId = value; } }

        public JobPriority Priority
        { get { return _priority; } set { _priority = value; } }

        public ConfigType Type
        { get { return _type; } }

        public String CompanyCode
        { get { return _companyCode; } set { _companyCode = value; } }

        public String ConfigProfile
        { get { return _configProfile; } set { _configProfile = value; } }

        public bool IsProfileBased
        { get { return _isProfileBased; } set { _isProfileBased = value; } }

        public String Progress
        { get { return _progress; } }

        public String Remarks
        { get { return _remarks; } }

        public Int32 RetryCount
        { get { return _retryCount; } }

        public Int32 RetryInterval
        { get { return _retryInterval; } set { _retryInterval = value; } }

        public Int32 MaxRetry
        { get { return _maxRetry; } set { _maxRetry = value; } }

        public Int32 TimeToLive
        { get { return _timeToLive; } set { _timeToLive = value; } }     

        public IConfig Setting
        { get { return _setting; } set { _setting = value; } }

        public JobStatus Status
        { get { return _status; } }

        public List<Task> Tasks
        {
            get { return _tasks; }
            set
            {
                // Assigning null is ignored and the old list stays in place.
                if(value!=null)
                {
                    _tasks = value;
                }                
            }
        }

        /// <summary>
        /// Counts the live list, unlike TaskCounter, which is a stored number read from XML.
        /// </summary>
        public Int32 TaskCount
        { get { return _tasks.Count; } }
        public Int32 TaskCounter
        { get { return _taskCounter; } }
        public Int32 TaskFailCount
        { get { return _taskFailCount; } }
        public Int32 TaskSuccessCount
        { get { return _taskSuccessCount; } }
        public String Tag
        { get { return _tag; } set { _tag = value; } }

        //Constructors////////////////////////////////////////////////////////////////////////////////////////////////////////
        protected Job()
        {
            _tasks = new List<Task>();
            _priority = JobPriority.NORMAL;
            _status = JobStatus.NEW;
            // Starts from NORMAL priority, NEW status and a retry interval of 1. DeSerialize
            // overwrites these only when the XML supplies a value.
            _retryInterval = JobConstant.RetryInterval;
        }

        /// <summary>
        /// Fills the shared fields from the XML. Paths are built from _jobType; for example, an
        /// upload job reads //RULE/UPLOAD/JOBID.
        /// </summary>
        protected void DeSerialize(XmlDocument xmlDoc)
        {
            string basePath = "//RULE/" + _jobType;
            string strValue = null;
            // strValue and intValue are reused across reads. intValue is reset to null before each
            // later integer read, so an absent value leaves the field unchanged.
            Nullable<Int32> intValue = null;

            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/JOBID"), ref _id);
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/PARENT"), ref _parentId);
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/OWNER"), ref _owner);
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/NAME"), ref _name);
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/TYPE"), ref strValue);
            // TYPE is required: the case-insensitive Enum.Parse throws if the text is null or not
            // a ConfigType name. PRIORITY and STATUS below instead keep their current values when
            // empty.
            _type = (ConfigType)Enum.Parse(typeof(ConfigType), strValue, true);

            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/PRIORITY"), ref strValue);
            _priority = !String.IsNullOrEmpty(strValue) ? (JobPriority)Enum.Parse(typeof(JobPriority), strValue, true) : _priority;

            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/STATUS"), ref strValue);
            _status = !String.IsNullOrEmpty(strValue) ? (JobStatus)Enum.Parse(typeof(JobStatus), strValue, true) : _status;

            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/COMPANYCODE"), ref _companyCode);
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/CONFIGPROFILE"), ref _configProfile);
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/PROGRESS"), ref _progress);
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/REMARKS"), ref _remarks);
            
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/RETRYINTERVAL"), ref intValue);
            _retryInterval = intValue != null ? (Int32)intValue : _retryInterval;
            
            intValue = null;
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/MAXRETRY"), ref intValue);
            _maxRetry = intValue != null ? (Int32)intValue : _maxRetry;
            
            intValue = null;
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/TIMETOLIVE"), ref intValue);
            _timeToLive = intValue != null ? (Int32)intValue : _timeToLive;
                      
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/CREATIONTIME"), ref strValue);
            // A missing or empty timestamp becomes the current local time, while text that
            // Convert.ToDateTime cannot parse throws.
            _creationTime = !String.IsNullOrEmpty(strValue) ? Convert.ToDateTime(strValue) : DateTime.Now;

            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/LASTUPDATETIME"), ref strValue);
            _lastUpdateTime = !String.IsNullOrEmpty(strValue) ? Convert.ToDateTime(strValue) : DateTime.Now;

            intValue = null;
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/RETRYCOUNT"), ref intValue);
            // Only positive counts replace the current value, so a 0 or a negative number read
            // from XML leaves the field as it was.
            _retryCount = intValue != null && intValue > 0 ? (Int32)intValue : _retryCount;

            intValue = null;
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/TASKCOUNTER"), ref intValue);
            _taskCounter = intValue != null && intValue > 0 ? (Int32)intValue : _taskCounter;
            
            intValue = null;
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/SUCCESSCOUNT"), ref intValue);
            _taskSuccessCount = intValue != null && intValue > 0 ? (Int32)intValue : _taskSuccessCount;
            
            intValue = null;
            XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode(basePath + "/FAILCOUNT"), ref intValue);
            _taskFailCount = intValue != null && intValue > 0 ? (Int32)intValue : _taskFailCount;

            // Searches the whole document for SETTING, not only under the job node. When found,
            // the IConfig for _type (read above) fills itself from the element's outer XML;
            // otherwise the job is marked profile-based.
            XmlNode settingNode = xmlDoc.DocumentElement.SelectSingleNode("//SETTING");
            if(settingNode!=null)
            {
                _setting = ConfigFactory.GetConfiguration(_type);
                _setting.DeSerialize(settingNode.OuterXml);
            }
            else { _isProfileBased = true; }
        }

        /// <summary>
        /// Writes the shared fields into the node the override left open. Optional text fields and
        /// the three JobConstant-backed numbers are written only when set or different from their
        /// defaults; enums, timestamps and counters are always written. The text result is taken
        /// from _document by the override.
        /// </summary>
        public virtual string Serialize()
        {
            if (!string.IsNullOrEmpty(_id)) { _document.CreateSingleNode("JOBID", _id); }
            if (!string.IsNullOrEmpty(_parentId)) { _document.CreateSingleNode("PARENT", _parentId); }

            if (!string.IsNullOrEmpty(_name)) { _document.CreateSingleNode("NAME", _name); }
            if (!string.IsNullOrEmpty(_owner)) { _document.CreateSingleNode("OWNER", _owner); }

            _document.CreateSingleNode("JOBTYPE", _jobType);
            _document.CreateSingleNode("TYPE", _type);
            _document.CreateSingleNode("PRIORITY", _priority);
            _document.CreateSingleNode("STATUS", _status);

            // Progress and remarks go through XmlSpecial before writing, as do task file names
            // below. IDs, names and codes are written as they are.
            _document.CreateSingleNode("PROGRESS", XmlProcessor.XmlSpecial(_progress));
            _document.CreateSingleNode("REMARKS", XmlProcessor.XmlSpecial(_remarks));

            if (!string.IsNullOrEmpty(_companyCode)) { _document.CreateSingleNode("COMPANYCODE", _companyCode); }
            if (!string.IsNullOrEmpty(_configProfile)) { _document.CreateSingleNode("CONFIGPROFILE", _configProfile); }
            
            // For example, a retry interval of 5 writes RETRYINTERVAL 5. The default 1 writes
            // nothing, and DeSerialize then keeps the constructor's 1.
            if (_retryInterval != JobConstant.RetryInterval) { _document.CreateSingleNode("RETRYINTERVAL", _retryInterval); }
            if (_maxRetry != JobConstant.MaxRetry) { _document.CreateSingleNode("MAXRETRY", _maxRetry); }
            if (_timeToLive != JobConstant.TimeToLive) { _document.CreateSingleNode("TIMETOLIVE", _timeToLive); }

            _document.CreateSingleNode("CREATIONTIME", _creationTime);
            _document.CreateSingleNode("LASTUPDATETIME", _lastUpdateTime);
            _document.CreateSingleNode("RETRYCOUNT", _retryCount);
            // TASKCOUNT comes from the live list, while TASKCOUNTER is the stored counter field.
            _document.CreateSingleNode("TASKCOUNT", _tasks.Count);
            _document.CreateSingleNode("TASKCOUNTER", _taskCounter);
            _document.CreateSingleNode("SUCCESSCOUNT", _taskSuccessCount);
            _document.CreateSingleNode("FAILCOUNT", _taskFailCount);

            //Serialize Settings fo the respective Config
            if (!_isProfileBased && _setting != null) { _document.StringAdapter.Append(_setting.Serialize()); }

            // Closes the job-type node after the setting XML, so the TASK elements below sit as
            // its siblings directly under RULE.
            _document.CloseNode();

            //Serialize Tasks
            foreach(Task task in _tasks)
            {
                // Each task is written only with its data type and escaped file name; its other
                // fields are not stored.
                _document.OpenNode("TASK");
                _document.CreateSingleNode("TYPE", task.Type);
                _document.CreateSingleNode("FILENAME", XmlProcessor.XmlSpecial(task.FileName));
                _document.CloseNode();
            }
                                    
            return string.Empty;
        }

    }

    //UploadJob/////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    public class UploadJob : Job
    {
        /// <summary>
        /// Upload destination details. All are optional, and Serialize writes each one only when it
        /// is non-empty.
        /// </summary>
        private string _toAddress;
        private string _ccAddress;
        private string _bccAddress;
        private string _subject;
        private string _message;
        private string _mobileNumber;
        private string _uploadPath;
        public String ToAddress
        { get { return _toAddress; } set { _toAddress = value; } }
        public String CcAddress
        { get { return _ccAddress; } set { _ccAddress = value; } }
        public String BccAddress
        { get { return _bccAddress; } set { _bccAddress = value; } }
        public String Subject
        { get { return _subject; } set { _subject = value; } }
        public String Message
        { get { return _message; } set { _message = value; } }
        public String MobileNumber
        { get { return _mobileNumber; } set { _mobileNumber = value; } }
        public String UploadPath
        { get { return _uploadPath; } set { _uploadPath = value; } }

        /// <summary>
        /// Builds a job in memory. Only the job type and config type are set; everything else keeps
        /// the Job constructor defaults.
        /// </summary>
        public UploadJob(ConfigType type)
        {
            _jobType = JobType.UPLOAD;
            _type = type;
        }
        /// <summary>
        /// Parses a RULE document. If CreateXmlDocument returns null, nothing is read and _jobType
        /// is left unassigned.
        /// </summary>
        public UploadJob(string xml)
        {
            XmlDocument xmlDoc = XmlProcessor.CreateXmlDocument(xml);
            if(xmlDoc!=null)
            {
                _jobType = JobType.UPLOAD;
                // Shared fields are read first, then the upload-specific ones from the same UPLOAD
                // node.
                DeSerialize(xmlDoc);

                string strValue = null;

                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/UPLOAD/TOADDRESS"), ref _toAddress);
                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/UPLOAD/CCADDRESS"), ref _ccAddress);
                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/UPLOAD/BCCADDRESS"), ref _bccAddress);

                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/UPLOAD/SUBJECT"), ref strValue);
                // Subject and message pass through XmlSpecialFree on reading, pairing with the
                // XmlSpecial applied to them in Serialize.
                _subject = XmlProcessor.XmlSpecialFree(strValue);

                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/UPLOAD/MESSAGE"), ref strValue);
                _message = XmlProcessor.XmlSpecialFree(strValue);

                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/UPLOAD/MOBILENUMBER"), ref _mobileNumber);
                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/UPLOAD/UPLOADPATH"), ref _uploadPath);
            }
        }

        /// <summary>
        /// Opens RULE and UPLOAD and writes the upload fields. base.Serialize then adds the shared
        /// fields, settings and tasks, and the remaining open nodes are closed before the full text
        /// is returned.
        /// </summary>
        public override string Serialize()
        {
            _document = new StringXmlDocument();
            _document.OpenNode("RULE");
            _document.OpenNode("UPLOAD");

            if(!string.IsNullOrEmpty(_toAddress)) { _document.CreateSingleNode("TOADDRESS", _toAddress); }
            if (!string.IsNullOrEmpty(_ccAddress)) { _document.CreateSingleNode("CCADDRESS", _ccAddress); }
            if (!string.IsNullOrEmpty(_bccAddress)) { _document.CreateSingleNode("BCCADDRESS", _bccAddress); }
            if (!string.IsNullOrEmpty(_subject)) { _document.CreateSingleNode("SUBJECT", XmlProcessor.XmlSpecial(_subject)); }
            if (!string.IsNullOrEmpty(_message)) { _document.CreateSingleNode("MESSAGE", XmlProcessor.XmlSpecial(_message)); }
            if (!string.IsNullOrEmpty(_mobileNumber)) { _document.CreateSingleNode("MOBILENUMBER", _mobileNumber); }
            if (!string.IsNullOrEmpty(_uploadPath)) { _document.CreateSingleNode("UPLOADPATH", _uploadPath); }

            base.Serialize();
            _document.CloseRemainingNodes();

            return _document.ToString();
        }
    }

    //DownloadJob///////////////////////////////////////////////////////////////////////////////////////////////////////////////
    public class DownloadJob : Job
    {
        private string _downloadPath;
        private string _unzipPath;
        private string _backupPath;
        /// <summary>
        /// Omitted from the XML when equal to JobConstant.ScheduleInterval, which is 0.
        /// </summary>
        private Int32 _scheduleInterval;
        /// <summary>
        /// Always written to the XML, unlike the other download fields.
        /// </summary>
        private bool _sourceDelete;

        public String DownloadPath
        { get { return _downloadPath; } set { _downloadPath = value; } }
        public String UnzipPath
        { get { return _unzipPath; } set { _unzipPath = value; } }
        public String BackupPath
        { get { return _backupPath; } set { _backupPath = value; } }
        public Int32 ScheduleInterval
        { get { return _scheduleInterval; } set { _scheduleInterval = value; } }
        public bool SourceDelete
        { get { return _sourceDelete; } set { _sourceDelete = value; } }

        public DownloadJob(ConfigType type)
        {
            _jobType = JobType.DOWNLOAD;
            _type = type;
        }
        /// <summary>
        /// Follows the same order as UploadJob: shared fields from //RULE/DOWNLOAD first, then the
        /// download-specific ones.
        /// </summary>
        public DownloadJob(string xml)
        {
            XmlDocument xmlDoc = XmlProcessor.CreateXmlDocument(xml);
            if(xmlDoc!=null)
            {
                _jobType = JobType.DOWNLOAD;
                DeSerialize(xmlDoc);
                Nullable<Int32> intValue = null;

                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/DOWNLOAD/SCHEDULEINTERVAL"), ref intValue);
                // A missing interval leaves the field at its current value, which is 0 for a newly
                // constructed object.
                _scheduleInterval = intValue != null ? (Int32)intValue : _scheduleInterval;

                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/DOWNLOAD/SOURCEDELETE"), ref _sourceDelete);
                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/DOWNLOAD/DOWNLOADPATH"), ref _downloadPath);
                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/DOWNLOAD/UNZIPPATH"), ref _unzipPath);
                XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//RULE/DOWNLOAD/BACKUPPATH"), ref _backupPath);
            }
        }

        /// <summary>
        /// Mirrors UploadJob.Serialize with a DOWNLOAD node, and writes SOURCEDELETE even when it
        /// is false.
        /// </summary>
        public override string Serialize()
        {
            _document = new StringXmlDocument();
            _document.OpenNode("RULE");
            _document.OpenNode("DOWNLOAD");

            _document.CreateSingleNode("SOURCEDELETE", _sourceDelete);
            if (_scheduleInterval != JobConstant.ScheduleInterval) { _document.CreateSingleNode("SCHEDULEINTERVAL", _scheduleInterval); }
            if (!string.IsNullOrEmpty(_downloadPath)) { _document.CreateSingleNode("DOWNLOADPATH", _downloadPath); }
            if (!string.IsNullOrEmpty(_unzipPath)) { _document.CreateSingleNode("UNZIPPATH", _unzipPath); }
            if (!string.IsNullOrEmpty(_backupPath)) { _document.CreateSingleNode("BACKUPPATH", _backupPath); }

            base.Serialize();
            _document.CloseRemainingNodes();

            return _document.ToString();
        }
    }
}
