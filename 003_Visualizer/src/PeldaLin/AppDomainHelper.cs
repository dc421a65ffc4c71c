/*
 * Creates a new application domain with the given friendly name, host evidence for the MyComputer
 * zone, and the current domain's base directory as its application base.
 */
using System;
using System.Security.Policy;
using System.Windows;

namespace PeldaLin
{
	internal static class AppDomainHelper
	{
		public static AppDomain GetAppDomain(string domainFriendlyName)
		{
			Evidence evidence = new Evidence();
			evidence.AddHost(new Zone(System.Security.SecurityZone.MyComputer));

			AppDomainSetup info = new AppDomainSetup
					{
						ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
					};
			return AppDomain.CreateDomain(
				domainFriendlyName,
				evidence,
				info);
		}
	}
}
