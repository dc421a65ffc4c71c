/*
 * Plugin kind marker derived from PluginTypeAttribute, applied to NonVisualPlugin together with
 * Plugin.
 */
namespace Proxy.Net
{
    public class NonVisualPluginAttribute : PluginTypeAttribute
    {
    }
}
