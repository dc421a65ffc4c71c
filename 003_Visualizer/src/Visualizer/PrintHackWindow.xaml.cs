/*
 * Provides a throwaway window that can supply an Application object even when none exists in the
 * process. GetApp returns the existing Application.Current if there is one. Otherwise it builds an
 * uninitialized Application and stores it in the framework's private static instance field through
 * reflection. ClearApp undoes only what this window created, so calls are expected to come in
 * GetApp-then-ClearApp pairs on the same instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Visualizer
{
    /// <summary>
    /// This is a private window designed to be used and then destroyed, and is used to hack printing.
    /// </summary>
    public partial class PrintHackWindow : Window
    {
        /// <summary>
        /// Private static field on Application, looked up once by name through reflection; GetApp
        /// and ClearApp both write to it.
        /// </summary>
        private static readonly FieldInfo AppInstanceField = typeof(Application).GetField("_appInstance", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Set only when GetApp had to create the Application itself, so that ClearApp never clears
        /// one that already existed.
        /// </summary>
        private bool isApplicationCreated = false;

        public PrintHackWindow()
        {
            InitializeComponent();
        }

        internal Application GetApp()
        {
            if (Application.Current != null)
                return Application.Current;

            // Creates the object without running any constructor, so none of Application's normal
            // startup runs for it.
            var app = (Application)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Application));
            AppInstanceField.SetValue(null, app);
            isApplicationCreated = true;
            return app;
        }

        internal void ClearApp()
        {
            // An Application that existed before GetApp was called belongs to someone else and is
            // left in place.
            if (!isApplicationCreated)
                return;

            AppInstanceField.SetValue(null, null);
            isApplicationCreated = false;
        }
    }
}
