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

            // Each check compares for exact equality, so a combination of several status flags
            // matches none of them and yields empty text.
            if (stat.QueueStatus == PrintQueueStatus.PaperProblem)
                status = status + Resources.PaperProblem ;

            if (stat.QueueStatus == PrintQueueStatus.NoToner)
                status = status +Resources.NoToner ;

            if (stat.QueueStatus == PrintQueueStatus.DoorOpen)
                status = status +Resources.DoorOpen ;

            if (stat.QueueStatus == PrintQueueStatus.Error)
                status = status +Resources.ErrorPrinter ;

            if (stat.QueueStatus == PrintQueueStatus.NotAvailable)
                status = status + Resources.NotAvailable ;

            if (stat.QueueStatus == PrintQueueStatus.Offline)
                status = status +Resources.Offline ;

            if (stat.QueueStatus == PrintQueueStatus.OutOfMemory)
                status = status +Resources.OutOfMemory ;

            if (stat.QueueStatus == PrintQueueStatus.PaperOut)
                status = status +Resources.PaperOut ;

            if (stat.QueueStatus == PrintQueueStatus.OutputBinFull)
                status = status +Resources.OutputBinFull ;

            if (stat.QueueStatus == PrintQueueStatus.PaperJam)
                status = status +Resources.PaperJam ;

            if (stat.QueueStatus == PrintQueueStatus.Paused)
                status = status + Resources.Paused ;

            if (stat.QueueStatus == PrintQueueStatus.TonerLow)
                status = status +Resources.TonerLow ;

            if (stat.QueueStatus == PrintQueueStatus.UserIntervention)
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
