/*
 * Holds the server, domain, buffer size and credential settings for a UNC share as an IConfig of
 * type Unc. Validate normalises the user name and decides whether a full credential set is
 * present.
 */
using System;
using JalvaLor.Lib;
using JalvaLor.Lib.Configuration;

namespace JalvaLor.Lib.Configuration
{
    public class UncConfig : IConfig
    {
        private int _bufferSize;
        private string _domain;
        private string _server;
        private bool _isCredentialGiven;
        private string _password;
        private string _userName;

        public int BufferSize { get => _bufferSize; set => _bufferSize = value; }
        public string Domain { get => _domain; set => _domain = value; }
        public string Server { get => _server; set => _server = value; }
        public bool IsCredentialGiven { get => _isCredentialGiven; set => _isCredentialGiven = value; }
        public string Password { get => _password; set => _password = value; }
        public string UserName { get => _userName; set => _userName = value; }
        public ConfigType Type { get { return ConfigType.Unc; } }

        public bool DeSerialize(string xml)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string Serialize()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Validate()
        {
            // Server is the only required value; a missing one raises ConfigException naming the
            // host name.
            if (string.IsNullOrEmpty(Server)) { throw new ConfigException("Cannot be null or empty.", "Host Name"); }

            if (!string.IsNullOrEmpty(UserName))
            {
                // A user name that includes a domain is split at the first separator after forward
                // slashes become backslashes. For example, "DOM/user" gives toIndex 3, local
                // domain "DOM" and user name "user". The split domain is used only when no Domain
                // was set.
                if (_userName.Contains("/") || _userName.Contains(@"\"))
                {
                    _userName = _userName.Replace("/", "\\");

                    int toIndex = _userName.IndexOf("\\");
                    string localDomain = _userName.Substring(0, toIndex);
                    _userName = _userName.Substring(++toIndex, _userName.Length - toIndex);
                    if (string.IsNullOrEmpty(_domain)) { _domain = localDomain; }
                }

                // IsCredentialGiven turns true only when user, password and domain are all
                // non-empty; Validate never sets it back to false.
                if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password) &&
                    !string.IsNullOrEmpty(_domain)) { _isCredentialGiven = true; }
            }

            return true;
        }

    }
}
