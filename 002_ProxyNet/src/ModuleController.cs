/*
 * Component that implements the module controller interface by storing whatever host reference it
 * is given. It also keeps a list of host parameter strings.
 */
namespace Proxy.Net
{
    using Proxy.Net.CrossPlatform;
    using System.Collections.Specialized;
    using System.ComponentModel;

    public class ModuleController : Component, IHYCrossPlatformModuleController, IHYCrossPlatformInterface
    {
        private IHYCrossPlatformHost p_Host;
        /// <summary>
        /// Created once and readonly, so HostParameters is never null; callers change the list's
        /// contents, not the list itself.
        /// </summary>
        private readonly StringCollection p_HostParameters = new StringCollection();

        public IHYCrossPlatformHost Host
        {
            get
            {
                return this.p_Host;
            }
            set
            {
                this.p_Host = value;
            }
        }

        public StringCollection HostParameters
        {
            get { return this.p_HostParameters; }
        }
    }
}
