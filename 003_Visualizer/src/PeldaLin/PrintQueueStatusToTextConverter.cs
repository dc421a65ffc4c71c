/*
 * Turns a PrintQueue's status flags into one display string for WPF data binding. It appends a
 * localized resource text for each tested problem flag that is set. A null or non-queue value
 * gives an empty string, and a status of exactly None gives the Ready text.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows;
using System.Windows.Data;
using Visualizer.Properties;

namespace PeldaLin
{
    class PrintQueueStatusToTextConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as cast turns any value that is not a PrintQueue into null, which the check
            // below maps to an empty string.
            var queue = value as PrintQueue;
            string status = string.Empty;

            if (queue == null)
                return string.Empty;

            // Each set problem flag adds its text, so a combination of flags shows all of them.
            if (queue.QueueStatus.HasFlag(PrintQueueStatus.PaperProblem))
                status = status + Resources.PaperProblem ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.NoToner))
                status = status +Resources.NoToner ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.DoorOpen))
                status = status +Resources.DoorOpen ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.Error))
                status = status +Resources.ErrorPrinter ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.NotAvailable))
                status = status + Resources.NotAvailable ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.Offline))
                status = status +Resources.Offline ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.OutOfMemory))
                status = status +Resources.OutOfMemory ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.PaperOut))
                status = status +Resources.PaperOut ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.OutputBinFull))
                status = status +Resources.OutputBinFull ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.PaperJam))
                status = status +Resources.PaperJam ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.Paused))
                status = status + Resources.Paused ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.TonerLow))
                status = status +Resources.TonerLow ;

            if (queue.QueueStatus.HasFlag(PrintQueueStatus.UserIntervention))
                status = status + Resources.UserIntervention ;

            // Ready is added only when no flag at all is set; a status holding only flags not
            // tested above, such as Printing or Busy, leaves the result empty.
            if (queue.QueueStatus == PrintQueueStatus.None)
                status = status + Resources.Ready;

            return status;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
