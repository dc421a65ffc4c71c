/*
 * Marker attribute with no data; its presence alone carries the information.
 */
namespace Proxy.Net
{
    using System;

    public class ModuleControllerAttribute : Attribute
    {
    }
}
