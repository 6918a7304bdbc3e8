#region Using directives

using System;
using System.Net;
using System.Net.Mail;
using JalvaLor.Lib.Configuration;

#endregion 

namespace JalvaLor.Lib.Uploaders
{
    /// <summary>
    /// SMTP Uploader class. This class is used to upload a file via SMTP.
    /// </summary>
    public class SmtpUploader
    {
        private SmtpConfig _settings;
        /// <summary>
        /// Gets or sets the settings of type SmtpSettings to upload file.
        /// </summary>
        public SmtpConfig Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Sends mail to the given to-address.
        /// </summary>
        /// <param name="fileNames">Files to send.</param>
        /// <returns>Upload status as Boolean.</returns>
        public bool SendMail(string[] fileNames)
        {
            //** Checks settings not being NULL

            if (_settings == null)
            {
                throw new ConfigException("SMTP settings not provided.");
            }

            _settings.Validate();

            //** Instantiates SMTP Client

            SmtpClient smtpClient = new SmtpClient(
                _settings.Server, _settings.PortNumber);

            //** Instantiates mail message object

            MailMessage message = new MailMessage();
            // The address is used as the display name as well.
            MailAddress from = new MailAddress(_settings.FromAddress,
                _settings.FromAddress);

            message.From = from;
            // The To, Cc and Bcc lists may be separated by ';' or ','; the collection's Add takes ','.
            message.To.Add(_settings.ToAddress.Replace(';', ','));

            if (!String.IsNullOrEmpty(_settings.CcAddress))
            {
                message.CC.Add(_settings.CcAddress.Replace(';', ','));
            }

            if (!String.IsNullOrEmpty(_settings.BccAddress))
            {
                message.Bcc.Add(_settings.BccAddress.Replace(';', ','));
            }

            message.Subject = _settings.Subject;
            message.Body = _settings.Message;
            message.IsBodyHtml = _settings.IsBodyHtml;

            if (fileNames != null)
            {
                foreach (string fileName in fileNames)
                {
                    Attachment attachment = new Attachment(fileName);
                    message.Attachments.Add(attachment);
                }
            }

            //** Instantiates credential object

            if (!String.IsNullOrEmpty(_settings.UserName) &&
                !String.IsNullOrEmpty(_settings.Password))
            {
                smtpClient.Credentials = new NetworkCredential(
                    _settings.UserName, _settings.Password);
            }

            smtpClient.EnableSsl = _settings.IsSecureMode;

            try
            {
                // Idle pooled connections close after 2 milliseconds, so the connection does not
                // remain open after the send. Mono has no ServicePoint here and throws; the default applies.
                try { smtpClient.ServicePoint.MaxIdleTime = 2; } catch (NotImplementedException) { }
                smtpClient.Send(message);
            }
            catch (InvalidOperationException invalidOpExp)
            {
                throw new LibException(invalidOpExp.Message, invalidOpExp);
            }
            finally
            {
                // Each attachment is disposed to close its file; Mono's MailMessage.Dispose leaves
                // them open.
                foreach (Attachment attachment in message.Attachments)
                {
                    attachment.Dispose();
                }
                message.Dispose();
                smtpClient.Dispose();
            }

            return true;
        }
    }
}
