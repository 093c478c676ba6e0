using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Threading;

using BRARIBEX.Shell.Registry.Lang.Generic;

namespace BRARIBEX.Shell.Registry
{
    /// <summary>
    /// Exposes the generated resource class as an instance property so XAML bindings can reach the
    /// localized strings.
    /// </summary>
    public class LocalizedStrings
    {
        public LocalizedStrings()
        {
        }

        private static Lang.Generic.BRARIBEX_Shell_Registry localizedresources = new Lang.Generic.BRARIBEX_Shell_Registry();

        public Lang.Generic.BRARIBEX_Shell_Registry Localizedresources
        {
            get { return localizedresources; }
        }

        /// <summary>
        /// Looks up a string for the current thread's UI culture rather than the class's Culture
        /// override. Returns whatever ResourceManager.GetString gives for an unknown key; the empty
        /// string is only reached when neither check below passes.
        /// </summary>
        public static string GetResourceString(string key)
        {

            // the assembly where language resx is stored
            Assembly langAssembly = typeof(Lang.Generic.BRARIBEX_Shell_Registry).Assembly; // This is the current executing assembly
            if (langAssembly != null)
            {
                // query resources under its name
                ResourceManager localizationResources = new ResourceManager("BRARIBEX.Shell.Registry.Lang.Generic.BRARIBEX_Shell_Registry", langAssembly);
                if (localizationResources != null)
                {
                    // get current UI culture
                    CultureInfo currentUICulture = Thread.CurrentThread.CurrentUICulture;
                    // query resources with key and current UI culture
                    return localizationResources.GetString(key, currentUICulture);
                }
            }

            return "";
        }
    }
}
