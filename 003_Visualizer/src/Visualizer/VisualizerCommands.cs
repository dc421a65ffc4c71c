/*
 * Defines the routed UI command that switches the visualizer to fullscreen, labelled from the
 * Fullscreen resource string.
 */
using System.Windows.Input;
using Visualizer.Properties;

namespace Visualizer
{
    /// <summary>
    ///     Visualizer commands.
    /// </summary>
    public static class VisualizerCommands
    {
        public static readonly RoutedUICommand Fullscreen = new RoutedUICommand(
            Resources.Fullscreen,
            "Fullscreen",
            typeof(VisualizerCommands));
    }
}
