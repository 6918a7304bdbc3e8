using System;
using System.Net.Security;
using System.Net;
using Microsoft.Web.Services3.Design;
using JalvaLor.Lib.ShoperWebService;

namespace ShoperSync
{
    /// <summary>
    /// Provides funtionalities to execute programs thorugh web service.
    /// </summary>
    public class WebExtensionHandler
    {
        /// <summary>
        /// Member variable to hold web service instance
        /// </summary>
        IntegrationServiceWse _service = null;

        /// <summary>
        /// Initialize a new instance of Web Extension with given URI.
        /// </summary>
        /// <param name="uri">URI</param>
        /// <param name="userId">User Id</param>
        /// <param name="password">Password</param>
        public WebExtensionHandler(string uri, string userId, string password)
        {
            _service = new IntegrationServiceWse(uri);
            // Replaces the process-wide certificate callback with the same check SyncHandler uses,
            // so creating this handler affects every HTTPS call in the AppDomain.
            ServicePointManager.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback(SyncHandler.ValidateServerCertificate);

            // Built-in credentials are used only when both values are null or empty. If just one
            // is given, it is sent as it is with the other one empty.
            if (string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(password))
            {
                // default user id/password
                userId = "DEFAULT_USER_ID_PLACEHOLDER";
                // The built-in password is the built-in user id with its characters in reverse
                // order.
                char[] charArray = userId.ToCharArray();
                Array.Reverse(charArray);
                password = new string(charArray);
            }
            // set authentication through username assertion
            UsernameClientAssertion token = new UsernameClientAssertion(userId, password, "ExtensionHandler", false);

            //set the policy for web service
            
            Policy policy = new Policy(new PolicyAssertion[] { });
            // The username token is the only assertion, so every call on this service carries
            // these credentials.
            policy.Assertions.Add(token);

            _service.SetPolicy(policy);
        }

        /// <summary>
        /// Execute specified Windows program in server with given parameters
        /// </summary>
        /// <param name="companyCode">Company code to execute</param>
        /// <param name="programId">Executable program Id</param>
        /// <param name="parameter">Parameter to pass to program</param>
        /// <returns>Returns the result from the method in string</returns>
        public string ExecuteExtension(string companyCode, string programId, string parameter)
        {
            // The result string comes straight from the service; a failed call throws instead of
            // returning a value.
            return _service.ExecuteExtension(companyCode, programId, parameter);
        }
    }
}
