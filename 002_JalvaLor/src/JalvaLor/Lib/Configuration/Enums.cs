namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Transfer channel of a configuration; parsed by name from xml.
    /// </summary>
    public enum ConfigType
    {
        None = 0,
        Database,
        File,
        Ftp,
        Unc,
        Smtp,
        Http,
        Sis,
        Online,
        Sms,
        MessageBox,
        BalloonTip,
        DirectCopy
    }

    /// <summary>
    /// Kind of job; the name is the job's xml element.
    /// </summary>
    public enum JobType
    {
        UPLOAD,
        DOWNLOAD
    }

    public enum JobStatus
    {
        NEW,
        INPROCESS,
        WAIT,
        COMPLETED,
        FAILED,
        DELETED
    }

    public enum JobPriority
    {
        NORMAL
    }

    public enum TaskStatus
    {
        NEW,
        COMPLETED,
        FAILED
    }

    public enum TaskDataType
    {
        FILE
    }

    public enum FileFormat
    {
        XML,
        CSV
    }

    public enum Alignment
    {
        Left,
        Right
    }
}
