/*
 * Plain holder for one company's database login fields; reading ConnectionString joins the server,
 * database, user and password fields into a SQL Server key=value string each time.
 */
namespace JalvaLor.Lib
{
    using System.Text;

    /// <summary>
    /// Holds the common information.
    /// </summary>
    public struct CompanyDetails
    {
        public string Code;

        public string CompanyActive;

        public string CompanyName;

        public string DatabaseName;

        public string Password;

        public string ConnectionString
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();

                // Example: ServerName "srv", DatabaseName "db", UserName "u", Password "p" gives
                // "Data Source=srv;Initial Catalog=db;User ID=u;Password=p"; a null field adds
                // nothing after its key.
                stringBuilder.Append("Data Source=").Append(ServerName);
                stringBuilder.Append(";Initial Catalog=").Append(DatabaseName);
                stringBuilder.Append(";User ID=").Append(UserName);
                stringBuilder.Append(";Password=").Append(Password);

                return stringBuilder.ToString();
            }
        }

        public string ServerName;

        public string UserName;
    }
}
