/*
 * Defines the routed UI command for adding a text note, labelled from the resource string AddNote.
 */
using System.Windows.Input;
using Visualizer.Properties;

namespace Visualizer
{
    public static class AnnotationCommands
    {
        public static readonly RoutedUICommand AddTextNote = new RoutedUICommand(
            Resources.AddNote,
            "AddTextNote",
            typeof(AnnotationCommands));
    }
}
