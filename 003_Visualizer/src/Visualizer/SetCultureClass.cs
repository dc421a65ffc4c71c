/*
 * Plugin exposing only its ISetCulture interface to COM; SetLanguage stores the given name
 * unchecked in GlobalVariables.CultureName.
 */
using Proxy.Net;
using System.Runtime.InteropServices;

namespace Visualizer
{
    [ClassInterface(ClassInterfaceType.None)]
    [Plugin]
    public class SetCultureClass : Proxy.Net.NonVisualPlugin, ISetCulture
    {
        public void SetLanguage(string lang)
        {
            GlobalVariables.CultureName = lang;
        }
    }
}
