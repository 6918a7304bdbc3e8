/*
 * Holds a message-box title and icon type as an IConfig whose Type is always
 * ConfigType.MessageBox.
 */
using System;

namespace JalvaLor.Lib.Configuration
{
    public class MessageBoxConfig : IConfig
    {
        private string _title;
        private string _iconType;

        public string Title { get => _title; set => _title = value; }
        public string IconType { get => _iconType; set => _iconType = value; }
        public ConfigType Type { get { return ConfigType.MessageBox; } }

        public bool DeSerialize(string xml)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string Serialize()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Accepts any state, since no field is checked.
        /// </summary>
        public bool Validate()
        {
            return true;
        }
    }
}
