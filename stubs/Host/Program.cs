// Stand-in for the host application that loads the plug-ins: it creates a plug-in class (through
// its managed wrapper where the class names one), shows a visual plug-in in its window or starts a
// non-visual one, calls the plug-in's own interface with the arguments and prints the answers.
namespace Host
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Proxy.Net.CrossPlatform;

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Host.exe <plug-in assembly> <plug-in class> [arguments]");
                return 2;
            }
            Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
            string[] arguments = args.Skip(2).ToArray();
            var wrapper = (NeedsManagedWrapperAttribute)Attribute.GetCustomAttribute(type, typeof(NeedsManagedWrapperAttribute));
            object plugin;
            if (wrapper != null && wrapper.WrapperType != null)
            {
                plugin = Activator.CreateInstance(wrapper.WrapperType);
                ((IHYCrossPlatformWrapper)plugin).CreateInternalInstance(type);
            }
            else
            {
                plugin = Activator.CreateInstance(type);
            }
            ((IHYCrossPlatformPlugin)plugin).Host = new HostApplication();

            var visualPlugin = plugin as IHYCrossPlatformVisualPlugin;
            if (visualPlugin != null)
            {
                Application.Run(new HostForm(visualPlugin, arguments));
                return 0;
            }
            var nonVisualPlugin = plugin as IHYCrossPlatformNonVisualPlugin;
            if (nonVisualPlugin != null)
                nonVisualPlugin.Start();
            try
            {
                return Commands.Run(plugin, arguments, IntPtr.Zero) ? 0 : 1;
            }
            finally
            {
                if (nonVisualPlugin != null)
                    nonVisualPlugin.Stop();
            }
        }
    }

    public class HostApplication : IHYCrossPlatformHost
    {
    }
}
