namespace JalvaLor.Lib
{
    /// <summary>
    /// Kind of installation the library works against; None means not known.
    /// </summary>
    public enum ShoperType
    {
        None = 0,
        HO,
        POS,
        SQLServer,
        Access
    }

    /// <summary>
    /// Database provider; parsed by name from settings.
    /// </summary>
    public enum DBProvider
    {
        MSSQL,
        OLEDB
    }

    /// <summary>
    /// Result of a port check.
    /// </summary>
    public enum PortStatus
    {
        None = 0,
        Available,
        InUse,
        StandardPort,
        InvalidPort
    }

    /// <summary>
    /// State of a windows service.
    /// </summary>
    public enum ServiceStatus
    {
        Stopped,
        Running
    }

    /// <summary>
    /// Commands sent to the integration server for a job; the name goes on the wire.
    /// </summary>
    public enum JobCommand
    {
        UPDATE
    }

    /// <summary>
    /// How much of a job the integration server reports.
    /// </summary>
    public enum JobDetailLevel
    {
        Summary,
        Full
    }
}
