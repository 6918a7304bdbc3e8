namespace JalvaLor.Lib
{
    /// <summary>
    /// Global class to hold lib specified center infomation.
    /// </summary>
    public class LibConstant
    {
        #region Constructor

        public LibConstant()
        {
        } 
        #endregion

        // ********************************************* //
        /// <summary>
        /// Set the default buffer size for file read and write operations.
        /// </summary>
        public static int DEFAULTBUFFERSIZE = 8 * 1024;

        /// <summary>
        /// Relative paths resolve against the process working directory.
        /// </summary>
        public static string EXECUTABLEPATH = ".";

        /// <summary>
        /// Default persist folder location.
        /// </summary>
        public static string PERSISTFOLDERPATH = @".\Share\SIS\PERSIST";

        /// <summary>
        /// Default temp folder location.
        /// </summary>
        public static string TEMPFOLDERPATH = @".\Share\SIS\TEMP";
        // ********************************************* //
    }
}
