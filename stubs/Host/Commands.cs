// Stand-in for the host application: calls the plug-in's own interface with the command line's
// arguments and prints what comes back.
namespace Host
{
    using System;
    using System.IO;
    using Proxy.Net.CrossPlatform;
    using Visualizer;

    public static class Commands
    {
        /// <summary>
        /// Answers false when the plug-in reports a failure, or is non-visual and has no interface
        /// that the host knows. File names are given to the plug-ins as full paths.
        /// </summary>
        public static bool Run(object plugin, string[] args, IntPtr windowHandle)
        {
            if (plugin is IPlugin)
                return GetAppDomain((IPlugin)plugin, args);
            if (plugin is ISetCulture)
            {
                ((ISetCulture)plugin).SetLanguage(args[0]);
                Console.WriteLine("Language: " + args[0]);
                return true;
            }
            if (plugin is IXpsFileSignatures)
                return PrintSignatures((IXpsFileSignatures)plugin, Path.GetFullPath(args[0]));
            if (plugin is IXpsFileAnnotations)
                return PrintAnnotations((IXpsFileAnnotations)plugin, Path.GetFullPath(args[0]));
            if (plugin is IXpsTitlePageTextBlockManager)
            {
                var manager = (IXpsTitlePageTextBlockManager)plugin;
                string file = Path.GetFullPath(args[0]);
                if (args.Length > 1)
                    manager.MoveTextBlockToPage(file, args[1]);
                else
                    manager.RemoveTextBlock(file);
                Console.WriteLine((args.Length > 1 ? "Text block moved to the page of " : "Text block removed from ") + file);
                return true;
            }
            if (plugin is IVisualizerControl)
            {
                var control = (IVisualizerControl)plugin;
                var documents = new HostDocuments(args, control, windowHandle);
                control.Initialize(documents, true);
                control.SetLogin(Environment.UserName);
                control.SetFio(Environment.UserName);
                string file = null;
                if (!documents.GetFile(0, ref file))
                {
                    Console.WriteLine(documents.GetLastError());
                    return false;
                }
                control.LoadFile(file, false);
                return true;
            }
            if (plugin is ISimplifiedVisualizer)
            {
                ((ISimplifiedVisualizer)plugin).LoadFile(Path.GetFullPath(args[0]));
                return true;
            }
            // A visual plug-in with no interface of its own is only shown.
            return plugin is IHYCrossPlatformVisualPlugin;
        }

        private static bool GetAppDomain(IPlugin plugin, string[] args)
        {
            _AppDomain domain;
            if (!plugin.GetAppDomain(args[0], args[1], args[2], out domain))
            {
                Console.WriteLine("GetAppDomain failed: " + plugin.GetLastError());
                return false;
            }
            Console.WriteLine("Application domain created: " + domain.FriendlyName + ", base " + domain.BaseDirectory);
            return true;
        }

        private static bool PrintSignatures(IXpsFileSignatures signatures, string fileName)
        {
            signatures.Open(fileName, true);
            try
            {
                Console.WriteLine("Signatures: " + signatures.GetSignatureCount());
                for (int i = 0; i < signatures.GetSignatureCount(); i++)
                {
                    ISignatureDefinition signature = signatures.GetSignature(i);
                    Console.WriteLine("{0}, {1}: {2}", signature.Fio, signature.Role, signature.IsSigned ? "signed " + signature.SignDate : "not signed");
                }
            }
            finally
            {
                signatures.Close();
            }
            return true;
        }

        private static bool PrintAnnotations(IXpsFileAnnotations annotations, string fileName)
        {
            annotations.Open(fileName);
            try
            {
                Console.WriteLine("Annotations: " + annotations.GetAnnotationsCount());
                for (int i = 0; i < annotations.GetAnnotationsCount(); i++)
                {
                    IAnnotation annotation = annotations.GetAnnotation(i);
                    Console.WriteLine("{0} by {1}, {2}", annotation.Id, annotation.Login, annotation.Date);
                }
            }
            finally
            {
                annotations.Close();
            }
            return true;
        }
    }
}
