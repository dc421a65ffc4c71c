/*
 * Marks an interface with a boolean cross-platform flag. Applying the attribute with no arguments
 * sets the flag to true; otherwise the flag takes whatever value the caller passes.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;

    [AttributeUsage(AttributeTargets.Interface, Inherited=true, AllowMultiple=false)]
    public class CrossPlatformInterfaceAttribute : Attribute
    {
        private readonly bool p_IsCrossPlatform;

        public CrossPlatformInterfaceAttribute()
        {
            this.p_IsCrossPlatform = true;
        }

        public CrossPlatformInterfaceAttribute(bool aIsCrossPlatform)
        {
            this.p_IsCrossPlatform = aIsCrossPlatform;
        }

        public bool IsCrossPlatform
        {
            get { return this.p_IsCrossPlatform; }
        }
    }
}
