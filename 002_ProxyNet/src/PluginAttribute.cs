/*
 * Class attribute carrying an optional plugin name and description, set as named arguments. Both
 * stay null when omitted, as they are in the bare [Plugin] usages here.
 */
namespace Proxy.Net
{
    using System;

    [AttributeUsage(AttributeTargets.Class, Inherited=true, AllowMultiple=false)]
    public class PluginAttribute : Attribute
    {
        private string p_Description;
        private string p_Name;

        public string Description
        {
            get { return this.p_Description; }
            set { this.p_Description = value; }
        }

        public string Name
        {
            get { return this.p_Name; }
            set { this.p_Name = value; }
        }
    }
}
