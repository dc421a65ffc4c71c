using System;
using System.Globalization;
using System.Printing;
using System.Windows;
using System.Windows.Data;
using Visualizer.Properties;

namespace PeldaLin
{
    /// <summary>
    /// Maps a PrintQueue to a localized status text for display; one-way only.
    /// </summary>
    class PrintQueueStatusToTextConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a PrintQueue, including null, shows as empty text.
            var stat = value as PrintQueue;
            string status = string.Empty;

            if (stat == null)
                return string.Empty;

            // Each set problem flag adds its text, so a combination of flags shows all of them.
            if (stat.QueueStatus.HasFlag(PrintQueueStatus.PaperProblem))
                status = status + Resources.PaperProblem ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.NoToner))
                status = status +Resources.NoToner ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.DoorOpen))
                status = status +Resources.DoorOpen ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.Error))
                status = status +Resources.ErrorPrinter ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.NotAvailable))
                status = status + Resources.NotAvailable ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.Offline))
                status = status +Resources.Offline ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.OutOfMemory))
                status = status +Resources.OutOfMemory ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.PaperOut))
                status = status +Resources.PaperOut ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.OutputBinFull))
                status = status +Resources.OutputBinFull ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.PaperJam))
                status = status +Resources.PaperJam ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.Paused))
                status = status + Resources.Paused ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.TonerLow))
                status = status +Resources.TonerLow ;

            if (stat.QueueStatus.HasFlag(PrintQueueStatus.UserIntervention))
                status = status + Resources.UserIntervention ;

            // None means no problem flag is set and is shown as ready.
            if (stat.QueueStatus == PrintQueueStatus.None)
                status = status + Resources.Ready;

            return status;
        }

        /// <summary>
        /// One-way conversion; binding back to the source throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
