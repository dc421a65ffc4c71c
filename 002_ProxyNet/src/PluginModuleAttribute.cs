/*
 * Attribute with settable Name and Version strings for a plugin module. Both are null unless
 * assigned, and no AttributeUsage restricts where it can be applied.
 */
namespace Proxy.Net
{
    using System;

    public class PluginModuleAttribute : Attribute
    {
        private string p_Name;
        private string p_Version;

        public string Name
        {
            get { return this.p_Name; }
            set { this.p_Name = value; }
        }

        public string Version
        {
            get { return this.p_Version; }
            set { this.p_Version = value; }
        }
    }
}
