/*
 * Plugin kind marker for user-interface plugins, applied with Plugin to both VisualPlugin classes.
 */
namespace Proxy.Net
{
    public class VisualPluginAttribute : PluginTypeAttribute
    {
    }
}
