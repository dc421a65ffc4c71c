/*
 * Builds plain-text diagnostic sections for an error: the exception chain, the operating system as
 * reported by WMI, and the program's name, version and locations. Each method returns its own
 * section as a string built with a StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;

namespace Visualizer
{
   public static class ErrorMessageBuilder
   {
      /// <summary>
      /// Walks from the exception through each InnerException, outermost first, writing one block
      /// per level. Assembly name and class appear only when TargetSite and its declaring type are
      /// known. The version printed is that of the executing assembly, not of the one that threw.
      /// </summary>
      internal static string GetExceptionDescription(this Exception exception)
      {
         var sb = new StringBuilder();

         sb.AppendLine("Exception stack:");
         for (Exception iteratorException = exception; iteratorException != null; iteratorException = iteratorException.InnerException)
         {
            sb.AppendLine();

            MethodBase methodBase = iteratorException.TargetSite;
            if (methodBase != null)
            {
               Type declaringType = methodBase.DeclaringType;
               if (declaringType != null)
               {
                  sb.AppendLine("Assembly name: " + declaringType.Assembly.FullName);

                  sb.AppendLine("Execution class: " + declaringType);
               }

               sb.AppendLine("Method: " + iteratorException.TargetSite);

               sb.AppendLine("Assembly version: " + Assembly.GetExecutingAssembly().GetName().Version);
            }

            sb.AppendLine("Exception type: " + iteratorException.GetType());
            sb.AppendLine("Message: " + iteratorException.Message + "\r\n");
            sb.AppendLine("Call stack: " + "\r\n" + iteratorException.StackTrace);
            sb.AppendLine();
         }

         return sb.ToString();
      }

      /// <summary>
      /// Queries Win32_OperatingSystem and prints the 20 listed properties for each returned
      /// instance, numbered from 0, using the dictionary value as the label. A property missing
      /// from an instance prints as Undefined.
      /// </summary>
      internal static string GetOperatingSystemInfo()
      {
         var sb = new StringBuilder();
         var propertiesOsList = new Dictionary<string, string>
                                   {
                                      {"Caption", "OS name"},
                                      {"Version", "Verion"},
                                      {"OSArchitecture", "OS architecture"},
                                      {"CSName", "System name"},
                                      {"OSType", "OS Type"},
                                      {"Primary", "Is OS primary"},
                                      {"ServicePackMajorVersion", "Major version of service pack"},
                                      {"ServicePackMinorVersion", "Minor version of service pack"},
                                      {"SystemDevice", "System device(location)"},
                                      {"SystemDrive", "System drive(location)"},
                                      {"WindowsDirectory", "Windows directory"},
                                      {"SystemDirectory", "System directory"},
                                      {"FreeVirtualMemory", "Free virtual memory"},
                                      {"TotalVirtualMemorySize", "Total virtual memory size"},
                                      {"TotalVisibleMemorySize", "Total visible memory size"},
                                      {"CountryCode", "Country code"},
                                      {"RegisteredUser", "Registered user"},
                                      {"LastBootUpTime", "Last boot up time"},
                                      {"NumberOfProcesses", "Number of active processes"},
                                      {"CodeSet", "Default codeset"}
                                   };

         var searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");

         // Each WMI object becomes a name-to-value dictionary, so later lookups are plain
         // dictionary reads.
         List<Dictionary<string, object>> results =
            searcher.Get().Cast<ManagementObject>().Select(
               managementObject => managementObject.Properties.Cast<PropertyData>().
                           ToDictionary(property => property.Name, property => property.Value)).ToList();

         for (int i = 0; i < results.Count; i++)
         {
            sb.AppendLine();
            sb.AppendLine("Operating system №" + i + " :");
            Dictionary<string, object> properties = results[i];

            foreach (var keyValue in propertiesOsList)
            {
               sb.AppendLine(keyValue.Value + ": " + GetOsPropertyValue(properties, keyValue.Key));
            }
         }

         // The first instance whose Primary value is true is taken as the current system. A
         // missing Primary yields the string Undefined, and that string or a null value makes the
         // bool cast throw; the catch turns both into false.
         Dictionary<string, object> dictionaryPrimaryOs =
            results.Find(propertiesOs =>
                         {
                            try
                            {
                               return (bool) GetOsPropertyValue(propertiesOs, "Primary");
                            }
                            catch
                            {
                               return false;
                            }
                         });

         if (dictionaryPrimaryOs != null)
         {
            sb.AppendLine("\r\nCurrent operating system version:\r\n");
            // Caption is read directly by key and cast to string.
            sb.AppendLine((string) dictionaryPrimaryOs["Caption"]);

            sb.AppendLine("User name: " + Environment.UserName);
            sb.AppendLine("Domain name: " + Environment.UserDomainName);
         }
         else
         {
            sb.AppendLine("Current operating system version is not defined");
         }

         sb.AppendLine();
         sb.AppendLine();

         return sb.ToString();
      }

      /// <summary>
      /// Reports product name and version as given, the first command-line argument as the
      /// executable path, and the throwing method's assembly location when TargetSite is set. The
      /// AppendLine after that block ends the location line, or adds a blank line when there is no
      /// TargetSite.
      /// </summary>
      internal static string GetProgramInfo(this Exception exception, string productName, string productVersion)
      {
         var sb = new StringBuilder();
         sb.AppendLine("Product name: " + productName);
         sb.AppendLine("Product version: " + productVersion);

         sb.AppendLine("Executing assembly full path name: " + Environment.GetCommandLineArgs()[0]);

         if (exception.TargetSite != null)
         {
            Type exceptionType = exception.TargetSite.DeclaringType;
            sb.Append("Assembly location: ");
            if (exceptionType != null)
            {
               sb.Append(exceptionType.Assembly.Location);
            }
            else
            {
               sb.Append("Undefined");
            }
         }

         sb.AppendLine();

         sb.AppendLine("Current directory: " + Environment.CurrentDirectory);

         sb.AppendLine();

         return sb.ToString();
      }

      /// <summary>
      /// Returns stringInfo, with prefix in front only when showPrefix is true: (true, "x: ", "1")
      /// gives "x: 1".
      /// </summary>
      private static string AddPrefix(bool showPrefix, string prefix, string stringInfo)
      {
         string result = string.Empty;
         if (showPrefix)
         {
            result = prefix;
         }

         return result + stringInfo;
      }

      /// <summary>
      /// Substitutes the string Undefined for a key absent from the dictionary; a key that is
      /// present with a null value returns null.
      /// </summary>
      private static object GetOsPropertyValue(Dictionary<string, object> propertiesOs, string propertyName)
      {
         object propertyValue;
         if (!propertiesOs.TryGetValue(propertyName, out propertyValue))
         {
            propertyValue = "Undefined";
         }

         return propertyValue;
      }
   }
}
