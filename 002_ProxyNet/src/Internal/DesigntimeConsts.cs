/*
 * Holds assembly-qualified names of a design-time serializer type, an editor type and a
 * design-time assembly as string constants. Because they are const, their values are copied into
 * any code that uses them at compile time.
 */
namespace Proxy.Net.Internal
{
    using System;

    internal class DesigntimeConsts
    {
        public const string CodeDomSerializer = "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
        public const string DesigntimeAssembly = "Proxy.Net.DesignTime, Version=, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098";
        public const string UITypeEditor = "System.Drawing.Design.UITypeEditor, System.Drawing, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
    }
}
