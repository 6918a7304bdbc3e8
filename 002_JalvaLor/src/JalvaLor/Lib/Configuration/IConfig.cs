namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Settings of one transfer channel, read from and written to a SETTING xml element.
    /// </summary>
    public interface IConfig
    {
        ConfigType Type { get; }

        bool DeSerialize(string xml);

        string Serialize();

        bool Validate();
    }
}
