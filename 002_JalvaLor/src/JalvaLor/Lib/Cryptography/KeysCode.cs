namespace JalvaLor.Lib.Cryptography
{
    /// <summary>
    /// Names of the keys in the key table that ShoperKeys reads.
    /// </summary>
    public enum KeysCode
    {
    }
}
