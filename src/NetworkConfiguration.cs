using System;
using System.Net.Configuration;
using System.Reflection;
using System.Globalization;

namespace belsaVia
{
    /// <summary>
    /// Sets the internal useUnsafeHeaderParsing flag of System.Net through reflection, so every
    /// later HttpWebRequest in the process is affected.
    /// </summary>
    internal static class NetworkConfiguration
    {
        // Allow unsafe header parsing
        internal static bool SetAllowUnsafeHeaderParsing20()
        {
            //Get the assembly that contains the internal class
            Assembly assembly = Assembly.GetAssembly(typeof(SettingsSection));
            // Each lookup can come back null; if any of them does, nothing is changed and the
            // method returns false.
            if (assembly != null)
            {
                //Use the assembly in order to get the internal type for the internal class
                Type settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsSectionType != null)
                {
                    //Use the internal static property to get an instance of the internal settings class.
                    //If the static instance isn't created allready the property will create it for us.
                    object anInstance = settingsSectionType.InvokeMember("Section",
                                                                         BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { }, CultureInfo.InvariantCulture);
                     
                    if (anInstance != null)
                    {
                        //Locate the private field containing the value we need to change
                        FieldInfo aUseUnsafeHeaderParsing = settingsSectionType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            //Change the useUnsafeHeaderParsing from false to true
                            aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                            // True only after the field has actually been written.
                            return true;
                        }
                    }
                }
            }

            //Something went wrong...
            return false;
        }
    }
}
