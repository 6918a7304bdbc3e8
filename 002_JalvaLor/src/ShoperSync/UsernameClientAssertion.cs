/*
 * Adds WS-Security to outgoing client SOAP requests through the Microsoft.Web.Services3 policy
 * framework. The assertion holds a user id, client name and password. CreateClientOutputFilter
 * gives each request a ClientOutputFilter, which attaches a username token, a signature made with
 * it and encryption of the body. The other three filter factories return null, so this assertion
 * adds nothing to responses or to the service side.
 */
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;

namespace ShoperSync
{
    internal class UsernameClientAssertion : SecurityPolicyAssertion
	{
		private string _userId;
		private string _password;
        private string _clientName;

        internal string ClientName
        {
            get { return _clientName; }
        }
		internal string UserId
		{
			get { return _userId; }
		}
		internal string Password
		{
			get { return _password; }
		}

		/// <summary>
		/// With secured set, the password is stored, and later sent, in the form
		/// ShoperType3Algorithm.Encrypt returns rather than as given.
		/// </summary>
		internal UsernameClientAssertion(string userId, string password, string clientName, bool secured)
		{
			_userId = userId;
            _clientName = clientName;
            if (secured)
                _password = JalvaLor.Lib.Cryptography.ShoperType3Algorithm.Encrypt(password);
            else
                _password = password;
		}


		private class ClientOutputFilter : SendSecurityFilter
		{
			private UsernameClientAssertion _parentAssertion; 
			private FilterCreationContext _filterContext; 

			internal ClientOutputFilter(UsernameClientAssertion parentAssertion, FilterCreationContext filterContext)
                : base(parentAssertion.ServiceActor, false, parentAssertion.ClientActor)
			{
				this._parentAssertion = parentAssertion;
				this._filterContext = filterContext;
			}

            public override void SecureMessage(SoapEnvelope envelope, Security security)
			{
                // An empty password adds no token, signature or encryption, leaving the message as
                // it was.
                if (!string.IsNullOrEmpty(_parentAssertion.Password))
                {
                    //Tagging UserName information in the request
                    UsernameToken token = new UsernameToken(_parentAssertion.UserId, _parentAssertion.Password, PasswordOption.SendHashed);
                    token.Id = _parentAssertion.ClientName;
                    security.Tokens.Add(token);

                    //Create a signature based on the Username Token.
                    MessageSignature signature = new MessageSignature(token);
                    security.Elements.Add(signature);

                    //Encrypt the body element of the SOAP message.
                    EncryptedData data = new EncryptedData(token);
                    security.Elements.Add(data);
                }
			}
		}


		public override SoapFilter CreateClientOutputFilter(FilterCreationContext context)
		{
			return new ClientOutputFilter(this,context); 
		}

		public override SoapFilter CreateClientInputFilter(FilterCreationContext context)
		{
			return null; 
		}

		public override SoapFilter CreateServiceInputFilter(FilterCreationContext context)
		{
			return null; 
		}

		public override SoapFilter CreateServiceOutputFilter(FilterCreationContext context)
		{
			return null; 
		}
	}
}
