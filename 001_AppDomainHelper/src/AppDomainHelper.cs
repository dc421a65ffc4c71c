/// <summary>
/// Creates a new application domain with the given name, base directory and application name, and
/// reports failure through a return flag plus a stored message instead of an exception. Callers
/// check the bool and then call GetLastError, whose message persists across calls and is not
/// cleared by a later success.
/// </summary>
[System.Runtime.InteropServices.Guid("4112C1C5-6948-4C33-8265-2BD9CD5D1632")]
public interface IPlugin : Proxy.Net.CrossPlatform.IHYCrossPlatformInterface
{
    string GetLastError();

    /// <summary>
    /// The out domain is null whenever the result is false.
    /// </summary>
    bool GetAppDomain(string domainName, string applicationBase, string applicationName, out System._AppDomain appDomain);
}

namespace AppDomainHelper
{
    using System;
    using System.Security.Policy;
    using Proxy.Net;
    using Proxy.Net.CrossPlatform;

    public class Main : NonVisualPlugin, IPlugin, IHYCrossPlatformInterface
    {
        public string GetLastError()
        {
            return this._lastError;
        }

        public bool GetAppDomain(
            string domainName,
            string applicationBase,
            string applicationName,
            out _AppDomain appDomain)
        {
            // Set before the try so the out parameter is assigned on the failure path too.
            appDomain = null;
            try
            {
                var evidence = new Evidence();
                evidence.AddHost(new Zone(System.Security.SecurityZone.MyComputer));
                var appDomainSetup = new AppDomainSetup
                                     {
                                         ApplicationBase = applicationBase,
                                         ApplicationName = applicationName
                                     };
                appDomain = AppDomain.CreateDomain(domainName, evidence, appDomainSetup);
                return true;
            }
            catch (Exception ex)
            {
                this._lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Starts empty, so GetLastError returns empty rather than null before any failure.
        /// </summary>
        private string _lastError = string.Empty;
    }
}
