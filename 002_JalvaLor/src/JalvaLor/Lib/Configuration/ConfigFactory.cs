namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Provides a class for creating objects related to configuration.
    /// </summary>
    public static class ConfigFactory
    {
        /// <summary>
        /// Creates a configuration instance for the given configuration type.
        /// </summary>
        /// <param name="configType">Configuration type to create an object.</param>
        /// <returns>Configuration instance of the given type.</returns>
        public static IConfig GetConfiguration(ConfigType configType)
        {
            IConfig settings = null;

            switch (configType)
            {
                case ConfigType.Database:
                    settings = new DBConfig();
                    break;

                case ConfigType.File:
                    settings = new FileConfig();
                    break;

                case ConfigType.Ftp:
                    settings = new FtpConfig();
                    break;

                case ConfigType.Unc:
                    settings = new UncConfig();
                    break;

                case ConfigType.Smtp:
                    settings = new SmtpConfig();
                    break;

                case ConfigType.Http:
                    settings = new HttpConfig();
                    break;

                case ConfigType.Sis:
                    settings = new SisConfig();
                    break;

                case ConfigType.Online:
                    settings = new OnlineConfig();
                    break;

                case ConfigType.Sms:
                    settings = new SmsConfig();
                    break;

                case ConfigType.MessageBox:
                    settings = new MessageBoxConfig();
                    break;

                case ConfigType.BalloonTip:
                    settings = new BalloonTipConfig();
                    break;

                case ConfigType.DirectCopy:
                    settings = new DirectCopyConfig();
                    break;
            }

            return settings;
        }

        /// <summary>
        /// Creates a configuration instance for the given configuration type.
        /// </summary>
        /// <param name="configType">Configuration type to create an object.</param>
        /// <returns>Configuration instance of the given type.</returns>
        public static IConfig GetConfiguration(string configType)
        {
            if (configType == null)
            {
                throw new ConfigException("Cannot be null.", "configType");
            }

            // Only the exact empty string is rejected here. Whitespace reaches Enum.Parse, fails,
            // and gives null.
            if (configType == string.Empty)
            {
                throw new ConfigException("Cannot be empty.", "configType");
            }

            ConfigType tempConfigType = ConfigType.None;

            try
            {
                // Parsing ignores case. Numeric strings parse as well, even ones that match no
                // named value.
                tempConfigType = (ConfigType)System.Enum.Parse(typeof(ConfigType), configType, true);
            }
            catch
            {
                // Trap Exception
            }

            // A name that does not parse becomes None, so the caller gets null and not an
            // exception.
            return GetConfiguration(tempConfigType);
        }
    }
}
