/*
 * Shows an error report window for an exception. The details text is built from a resource header
 * and the program, exception and operating-system descriptions from ErrorMessageBuilder. That text
 * goes to a modal ErrorDialog along with the custom message or the exception's own message. If any
 * step throws, the catch builds a second report that describes both the dialog's failure and the
 * original exception.
 */
using System;
using System.Text;
using PeldaLin;
using Visualizer.Properties;

namespace Visualizer
{
    /// <summary>
    /// класс является прокладкой между самим хелпером и диалоговым окном вывода описания ошибок
    /// </summary>
    public static class Dialog
    {
        /// <summary>
        /// блок информации о продукте. отображается в заголовке диалогового окна
        /// </summary>
        private static string ProductName { get; set; }

        /// <summary>
        /// метод открывает диалоговое окно для вывода описания ошибки
        /// </summary>
        /// <param name="exception">исключение</param>
        /// <param name="customMessage"></param>
        public static void ShowMessage(Exception exception, string customMessage = null)
        {
            // Any failure while building or showing the main dialog goes to the catch, so the
            // problem is still reported.
            try
            {
                var builder = new StringBuilder();
                ProductName = System.Windows.Forms.Application.ProductName;

                builder.AppendLine(Resources.Information);
                builder.AppendLine();
                builder.Append(ErrorMessageBuilder.GetProgramInfo(exception, System.Windows.Forms.Application.ProductName,
                                                              System.Windows.Forms.Application.ProductVersion));
                builder.Append(ErrorMessageBuilder.GetExceptionDescription(exception));
                builder.Append(ErrorMessageBuilder.GetOperatingSystemInfo());
                // A null customMessage falls back to exception.Message.
                var dialog = new ErrorDialog
                                 {
                                     Details = builder.ToString(),
                                     Message = customMessage ?? exception.Message,
                                 };

                dialog.Title = Resources.Error + " " + ProductName;

                // ShowDialog is modal, so the method returns only after the user closes the
                // window.
                dialog.ShowDialog();
            }
            catch (Exception exceptionError)
            {
                var builder = new StringBuilder();
                builder.AppendLine(Resources.ErrorInDialog + ":");
                builder.AppendLine(ErrorMessageBuilder.GetExceptionDescription(exceptionError));
                builder.AppendLine(Resources.ErrorInitiatedDialog + ":");
                builder.AppendLine(ErrorMessageBuilder.GetExceptionDescription(exception));
                var dialog = new ErrorDialog
                                 {
                                     Title = Resources.Error,
                                     Message = Resources.InternalDialogError,
                                     Details = builder.ToString()
                                 };

                // The fallback has no handler of its own, so an exception here reaches the caller.
                dialog.ShowDialog();
            }
        }
    }
}
