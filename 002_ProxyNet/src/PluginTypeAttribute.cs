/*
 * Abstract base for plugin kind markers; the protected constructor means only subclasses can be
 * created.
 */
namespace Proxy.Net
{
    public abstract class PluginTypeAttribute : PluginAttribute
    {
        protected PluginTypeAttribute()
        {
        }
    }
}
