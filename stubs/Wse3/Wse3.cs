// A small working replacement for the parts of Microsoft WSE 3.0 (Microsoft.Web.Services3) that
// this project calls. WSE 3.0 is served by no package registry, so this stand-in lets the web
// service proxy run under Mono: a client protocol with a policy runs each assertion's client
// output filter over the outgoing SOAP envelope and sends it over HTTP with a real WS-Security
// UsernameToken header (user name, password digest, nonce, created, the token's Id).
// MessageSignature and EncryptedData are only recorded in the Security header object: nothing is
// signed and nothing is encrypted, unlike the real WSE, which signs and encrypts the body with keys
// derived from the token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3
{
    /// <summary>A SOAP message as an xml document.</summary>
    public class SoapEnvelope : XmlDocument
    {
        public XmlElement Body
        {
            get { return Child("Body"); }
        }

        /// <summary>The SOAP header, created before the body when missing.</summary>
        public XmlElement Header
        {
            get
            {
                XmlElement header = Child("Header");
                if (header == null)
                {
                    header = CreateElement(DocumentElement.Prefix, "Header", DocumentElement.NamespaceURI);
                    DocumentElement.InsertBefore(header, DocumentElement.FirstChild);
                }
                return header;
            }
        }

        private XmlElement Child(string name)
        {
            foreach (XmlNode node in DocumentElement.ChildNodes)
            {
                if (node.LocalName == name && node.NamespaceURI == DocumentElement.NamespaceURI)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }
    }

    public enum SoapFilterResult
    {
        Continue,
        Complete
    }

    public abstract class SoapFilter
    {
        public abstract SoapFilterResult ProcessMessage(SoapEnvelope envelope);
    }

    /// <summary>A SOAP client protocol whose requests pass through the filters of a policy.</summary>
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private Policy _policy;

        public void SetPolicy(Policy policy)
        {
            _policy = policy;
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            return _policy == null ? request : new FilteredWebRequest(request, _policy);
        }

        private class FilteredWebRequest : WebRequest
        {
            private readonly WebRequest _inner;
            private readonly Policy _policy;
            private readonly MemoryStream _body = new KeptStream();

            internal FilteredWebRequest(WebRequest inner, Policy policy)
            {
                _inner = inner;
                _policy = policy;
            }

            public override string Method { get { return _inner.Method; } set { _inner.Method = value; } }
            public override WebHeaderCollection Headers { get { return _inner.Headers; } set { _inner.Headers = value; } }
            public override string ContentType { get { return _inner.ContentType; } set { _inner.ContentType = value; } }
            public override long ContentLength { get; set; }
            public override int Timeout { get { return _inner.Timeout; } set { _inner.Timeout = value; } }
            public override IWebProxy Proxy { get { return _inner.Proxy; } set { _inner.Proxy = value; } }
            public override ICredentials Credentials { get { return _inner.Credentials; } set { _inner.Credentials = value; } }
            public override bool PreAuthenticate { get { return _inner.PreAuthenticate; } set { _inner.PreAuthenticate = value; } }
            public override Uri RequestUri { get { return _inner.RequestUri; } }

            public override Stream GetRequestStream()
            {
                return _body;
            }

            /// <summary>
            /// Only client output filters run here, and the response comes back untouched, unlike
            /// WSE 3.0, which also passes each response through the client input filter of every
            /// assertion in the policy.
            /// </summary>
            public override WebResponse GetResponse()
            {
                SoapEnvelope envelope = new SoapEnvelope();
                _body.Position = 0;
                envelope.Load(_body);
                FilterCreationContext context = new FilterCreationContext();
                foreach (PolicyAssertion assertion in _policy.Assertions)
                {
                    SoapFilter filter = assertion.CreateClientOutputFilter(context);
                    if (filter != null)
                    {
                        filter.ProcessMessage(envelope);
                    }
                }
                byte[] data = new UTF8Encoding(false).GetBytes(envelope.OuterXml);
                _inner.ContentLength = data.Length;
                using (Stream stream = _inner.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                return _inner.GetResponse();
            }

            public override void Abort()
            {
                _inner.Abort();
            }
        }

        /// <summary>Keeps the written request when the client closes the stream.</summary>
        private class KeptStream : MemoryStream
        {
            public override void Close()
            {
            }
        }
    }
}

namespace Microsoft.Web.Services3.Design
{
    public class FilterCreationContext
    {
    }

    public abstract class PolicyAssertion
    {
        public abstract SoapFilter CreateClientOutputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateClientInputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateServiceInputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateServiceOutputFilter(FilterCreationContext context);
    }

    public abstract class SecurityPolicyAssertion : PolicyAssertion
    {
        public string ServiceActor { get; set; }
        public string ClientActor { get; set; }
    }

    public class Policy
    {
        private readonly List<PolicyAssertion> _assertions = new List<PolicyAssertion>();

        public Policy()
        {
        }

        public Policy(PolicyAssertion[] assertions)
        {
            _assertions.AddRange(assertions);
        }

        public IList<PolicyAssertion> Assertions
        {
            get { return _assertions; }
        }
    }
}

namespace Microsoft.Web.Services3.Security
{
    /// <summary>The wsse:Security header of one message.</summary>
    public class Security
    {
        public const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string WsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        private readonly List<SecurityToken> _tokens = new List<SecurityToken>();
        private readonly List<object> _elements = new List<object>();

        public IList<SecurityToken> Tokens
        {
            get { return _tokens; }
        }

        /// <summary>Signatures and encrypted parts; recorded only.</summary>
        public IList<object> Elements
        {
            get { return _elements; }
        }

        internal XmlElement GetXml(SoapEnvelope envelope)
        {
            XmlElement security = envelope.CreateElement("wsse", "Security", WsseNamespace);
            XmlAttribute mustUnderstand = envelope.CreateAttribute(envelope.DocumentElement.Prefix, "mustUnderstand", envelope.DocumentElement.NamespaceURI);
            mustUnderstand.Value = "1";
            security.Attributes.Append(mustUnderstand);
            foreach (SecurityToken token in _tokens)
            {
                security.AppendChild(token.GetXml(envelope));
            }
            return security;
        }
    }

    public class MessageSignature
    {
        public MessageSignature(SecurityToken token)
        {
            Token = token;
        }

        public SecurityToken Token { get; private set; }
    }

    public class EncryptedData
    {
        public EncryptedData(SecurityToken token)
        {
            Token = token;
        }

        public SecurityToken Token { get; private set; }
    }

    /// <summary>Adds a wsse:Security header, filled by SecureMessage, to outgoing messages.</summary>
    public abstract class SendSecurityFilter : SoapFilter
    {
        /// <summary>
        /// This stub ignores both actors and the isClient flag, so the header it writes carries no
        /// actor, unlike WSE 3.0, which uses the service actor to choose the Security header it
        /// fills.
        /// </summary>
        protected SendSecurityFilter(string serviceActor, bool isClient, string clientActor)
        {
        }

        public abstract void SecureMessage(SoapEnvelope envelope, Security security);

        public override SoapFilterResult ProcessMessage(SoapEnvelope envelope)
        {
            Security security = new Security();
            SecureMessage(envelope, security);
            if (security.Tokens.Count > 0)
            {
                envelope.Header.AppendChild(security.GetXml(envelope));
            }
            return SoapFilterResult.Continue;
        }
    }
}

namespace Microsoft.Web.Services3.Security.Tokens
{
    public enum PasswordOption
    {
        SendNone,
        SendHashed,
        SendPlainText
    }

    public abstract class SecurityToken
    {
        public string Id { get; set; }

        internal abstract XmlElement GetXml(XmlDocument document);
    }

    /// <summary>An OASIS UsernameToken; a hashed password is Base64(SHA1(nonce + created + password)).</summary>
    public class UsernameToken : SecurityToken
    {
        private const string ProfileNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";

        private readonly string _userName;
        private readonly string _password;
        private readonly PasswordOption _option;

        public UsernameToken(string userName, string password, PasswordOption option)
        {
            _userName = userName;
            _password = password;
            _option = option;
            Id = "SecurityToken-" + Guid.NewGuid().ToString();
        }

        internal override XmlElement GetXml(XmlDocument document)
        {
            string wsse = Security.WsseNamespace;
            XmlElement token = document.CreateElement("wsse", "UsernameToken", wsse);
            XmlAttribute id = document.CreateAttribute("wsu", "Id", Security.WsuNamespace);
            id.Value = Id;
            token.Attributes.Append(id);
            Append(token, "wsse", "Username", wsse, _userName);
            byte[] nonce = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(nonce);
            }
            string created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            if (_option == PasswordOption.SendHashed)
            {
                byte[] createdAndPassword = Encoding.UTF8.GetBytes(created + _password);
                byte[] digestInput = new byte[nonce.Length + createdAndPassword.Length];
                nonce.CopyTo(digestInput, 0);
                createdAndPassword.CopyTo(digestInput, nonce.Length);
                using (SHA1 sha1 = SHA1.Create())
                {
                    Append(token, "wsse", "Password", wsse, Convert.ToBase64String(sha1.ComputeHash(digestInput)))
                        .SetAttribute("Type", ProfileNamespace + "#PasswordDigest");
                }
            }
            else if (_option == PasswordOption.SendPlainText)
            {
                Append(token, "wsse", "Password", wsse, _password).SetAttribute("Type", ProfileNamespace + "#PasswordText");
            }
            Append(token, "wsse", "Nonce", wsse, Convert.ToBase64String(nonce));
            Append(token, "wsu", "Created", Security.WsuNamespace, created);
            return token;
        }

        private static XmlElement Append(XmlElement parent, string prefix, string name, string ns, string text)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(prefix, name, ns);
            element.InnerText = text ?? string.Empty;
            parent.AppendChild(element);
            return element;
        }
    }
}
