/*
 * Stamps an assembly with a version string. The string is given once in the constructor, read back
 * through Version and cannot be changed afterwards.
 */
namespace Proxy.Net.Internal
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, Inherited=true, AllowMultiple=false)]
    public class HydraVersionAttribute : Attribute
    {
        private readonly string p_Version;

        public HydraVersionAttribute(string aVersion)
        {
            this.p_Version = aVersion;
        }

        public string Version
        {
            get { return this.p_Version; }
        }
    }
}
