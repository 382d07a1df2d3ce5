// Stand-in for the StyleGuard activation (licence) server and its client. There is no such server
// here: every request is refused, so no collection is activated through it.
using System;
using PrivoLix.StyleGuard.Core;

namespace StyleGuard.WebServices
{
    public static class WebServiceWrapper
    {
        public static string GetProvisioningServiceUrl()
        {
            return string.Empty;
        }
    }
}

namespace StyleGuard.WebServices.ProvisioningService
{
    public enum SGErrorCode { NoError, ActivationCodeExpired, ActivationCodeNotFound, CollectionNotActivated, MaximumSeatUsage, Error, Unknown, NoBillingInformation }

    public class SGIdentity
    {
        public string UserID { get; set; }
        public string Password { get; set; }
        public string APIKey { get; set; }
    }

    public class SGActivationCodeStatus
    {
        public string ActivationCodeID { get; set; }
        public string CollectionID { get; set; }
        public int CurrentVersion { get; set; }
    }

    public class SGActivationV2
    {
        public string ActivationCodeID { get; set; }
        public string CollectionID { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string UserDomainName { get; set; }
        public ApplicationType ApplicationType { get; set; }
    }

    public class SGActivationResult
    {
        public SGErrorCode ErrorCode { get; set; }
        public DateTime ExpirationDate { get; set; }
    }

    public class Provisioning
    {
        public SGActivationResult ValidateActivationV2(SGIdentity identity, SGActivationV2 activation)
        {
            return new SGActivationResult { ErrorCode = SGErrorCode.CollectionNotActivated, ExpirationDate = DateTime.MinValue };
        }

        public string[] GetUpdateMessages2(SGIdentity identity, SGActivationCodeStatus[] collections, string version, int applicationType)
        {
            return new string[0];
        }
    }
}
