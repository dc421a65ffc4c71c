/*
 * Marks a plugin class as needing a wrapper type, given either in the constructor or through the
 * property. The WPF VisualPlugin in this document uses it to name VisualPluginWrapper.
 */
namespace Proxy.Net.CrossPlatform
{
    using System;

    [AttributeUsage(AttributeTargets.Class, Inherited=true, AllowMultiple=false)]
    public class NeedsManagedWrapperAttribute : Attribute
    {
        private Type p_WrapperType;

        /// <summary>
        /// Leaves WrapperType null until the property is assigned.
        /// </summary>
        public NeedsManagedWrapperAttribute()
        {
        }

        public NeedsManagedWrapperAttribute(Type aWrapperType)
        {
            this.p_WrapperType = aWrapperType;
        }

        public Type WrapperType
        {
            get { return this.p_WrapperType; }
            set { this.p_WrapperType = value; }
        }
    }
}
