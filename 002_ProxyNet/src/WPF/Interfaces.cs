/*
 * Lets a WPF plugin be placed directly inside a WPF parent element instead of a native window
 * handle.
 */
namespace Proxy.Net.WPF
{
    using System.Windows;

    public interface Interfaces
    {
        void ShowParented(UIElement aParent);
    }
}
