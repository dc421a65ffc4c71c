namespace Visualizer.Properties
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static global::System.Globalization.CultureInfo resourceCulture;
        private static global::System.Resources.ResourceManager resourceMan;

        protected internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Visualizer.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        internal static string Ixletor
        {
            get
            {
                return ResourceManager.GetString("Ixletor", resourceCulture);
            }
        }

        internal static string FileNotFoundInDb
        {
            get
            {
                return ResourceManager.GetString("FileNotFoundInDb", resourceCulture);
            }
        }

        internal static string FileAlreadyOpen
        {
            get
            {
                return ResourceManager.GetString("FileAlreadyOpen", resourceCulture);
            }
        }

        internal static string ErrorSerializing
        {
            get
            {
                return ResourceManager.GetString("ErrorSerializing", resourceCulture);
            }
        }

        internal static string Error
        {
            get
            {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        internal static string ChoosingCertificate
        {
            get
            {
                return ResourceManager.GetString("ChoosingCertificate", resourceCulture);
            }
        }

        internal static string ChooseNeededCertificate
        {
            get
            {
                return ResourceManager.GetString("ChooseNeededCertificate", resourceCulture);
            }
        }

        internal static string Zoom
        {
            get
            {
                return ResourceManager.GetString("Zoom", resourceCulture);
            }
        }

        internal static string UserIntervention
        {
            get
            {
                return ResourceManager.GetString("UserIntervention", resourceCulture);
            }
        }

        internal static string UnknownSignQuery
        {
            get
            {
                return ResourceManager.GetString("UnknownSignQuery", resourceCulture);
            }
        }

        internal static string TonerLow
        {
            get
            {
                return ResourceManager.GetString("TonerLow", resourceCulture);
            }
        }

        internal static string SelectText
        {
            get
            {
                return ResourceManager.GetString("SelectText", resourceCulture);
            }
        }

        internal static string SaveData
        {
            get
            {
                return ResourceManager.GetString("SaveData", resourceCulture);
            }
        }

        internal static string Ready
        {
            get
            {
                return ResourceManager.GetString("Ready", resourceCulture);
            }
        }

        internal static string Paused
        {
            get
            {
                return ResourceManager.GetString("Paused", resourceCulture);
            }
        }

        internal static string PaperProblem
        {
            get
            {
                return ResourceManager.GetString("PaperProblem", resourceCulture);
            }
        }

        internal static string PaperOut
        {
            get
            {
                return ResourceManager.GetString("PaperOut", resourceCulture);
            }
        }

        internal static string PaperJam
        {
            get
            {
                return ResourceManager.GetString("PaperJam", resourceCulture);
            }
        }

        internal static string OutputBinFull
        {
            get
            {
                return ResourceManager.GetString("OutputBinFull", resourceCulture);
            }
        }

        internal static string OutOfMemory
        {
            get
            {
                return ResourceManager.GetString("OutOfMemory", resourceCulture);
            }
        }

        internal static string Offline
        {
            get
            {
                return ResourceManager.GetString("Offline", resourceCulture);
            }
        }

        internal static string NotInitialized
        {
            get
            {
                return ResourceManager.GetString("NotInitialized", resourceCulture);
            }
        }

        internal static string NotAvailable
        {
            get
            {
                return ResourceManager.GetString("NotAvailable", resourceCulture);
            }
        }

        internal static string NoToner
        {
            get
            {
                return ResourceManager.GetString("NoToner", resourceCulture);
            }
        }

        internal static string NoMatchingCertificate
        {
            get
            {
                return ResourceManager.GetString("NoMatchingCertificate", resourceCulture);
            }
        }

        internal static string NeedChooseCertificate
        {
            get
            {
                return ResourceManager.GetString("NeedChooseCertificate", resourceCulture);
            }
        }

        internal static string Move
        {
            get
            {
                return ResourceManager.GetString("Move", resourceCulture);
            }
        }

        internal static string Menu
        {
            get
            {
                return ResourceManager.GetString("Menu", resourceCulture);
            }
        }

        internal static string LoadingSignatures
        {
            get
            {
                return ResourceManager.GetString("LoadingSignatures", resourceCulture);
            }
        }

        internal static string InternalDialogError
        {
            get
            {
                return ResourceManager.GetString("InternalDialogError", resourceCulture);
            }
        }

        internal static string Information
        {
            get
            {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }

        internal static string Fullscreen
        {
            get
            {
                return ResourceManager.GetString("Fullscreen", resourceCulture);
            }
        }

        internal static string ErrorSigning
        {
            get
            {
                return ResourceManager.GetString("ErrorSigning", resourceCulture);
            }
        }

        internal static string ErrorSavingFile
        {
            get
            {
                return ResourceManager.GetString("ErrorSavingFile", resourceCulture);
            }
        }

        internal static string ErrorPrinter
        {
            get
            {
                return ResourceManager.GetString("ErrorPrinter", resourceCulture);
            }
        }

        internal static string ErrorInitiatedDialog
        {
            get
            {
                return ResourceManager.GetString("ErrorInitiatedDialog", resourceCulture);
            }
        }

        internal static string ErrorInDialog
        {
            get
            {
                return ResourceManager.GetString("ErrorInDialog", resourceCulture);
            }
        }

        internal static string DoorOpen
        {
            get
            {
                return ResourceManager.GetString("DoorOpen", resourceCulture);
            }
        }

        internal static string ComparingDocuments
        {
            get
            {
                return ResourceManager.GetString("ComparingDocuments", resourceCulture);
            }
        }

        internal static string AddNote
        {
            get
            {
                return ResourceManager.GetString("AddNote", resourceCulture);
            }
        }

        internal static byte[] red_pencil_cursor
        {
            get
            {
                object obj = ResourceManager.GetObject("red_pencil_cursor", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
