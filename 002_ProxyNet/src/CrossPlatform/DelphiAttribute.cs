/*
 * Carries a unit file name for an assembly or interface. The interfaces in this document set it to
 * a .pas unit name.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Interface, Inherited=false, AllowMultiple=false)]
    public class DelphiAttribute : Attribute
    {
        private string p_Unit;

        public string Unit
        {
            get { return this.p_Unit; }
            set { this.p_Unit = value; }
        }
    }
}
