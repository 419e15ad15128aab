/*
 * Resolves types during deserialization. It rewrites matching namespace prefixes in the type name
 * and the simple assembly name to the ModularInstruments prefix this code lives under. When the
 * rewritten simple name equals this assembly's, it substitutes the executing assembly's full
 * display name. Any PersistedValues type under either prefix maps straight to the local class.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.Text.RegularExpressions;
using Keysight.ModularInstruments.Core.Secure;

namespace Keysight.ModularInstruments.Core.Utility
{
    public class CoreSerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            string newAssemblyName;
            // Only the text before the first comma is kept, so version, culture and key parts are
            // dropped from the comparison.
            string sWillBrandedAssemblyName = assemblyName.Split(',')[0];
            string sHereNamespace = Assembly.GetExecutingAssembly().FullName;
            string sHereAssemblyName = sHereNamespace.Split(',')[0];
            newAssemblyName = assemblyName;
            string newTypeName = typeName;
            // Map legacy namespaces in the type and assembly names to the current ones
            if (Regex.IsMatch(newTypeName, "Agilent\\.Modular\\.", RegexOptions.IgnoreCase))
            {
                newTypeName = Regex.Replace(newTypeName, "Agilent\\.Modular\\.", "Keysight.ModularInstruments.", RegexOptions.IgnoreCase);
            }
            else if (Regex.IsMatch(newTypeName, "Agilent\\.ModularInstruments\\.", RegexOptions.IgnoreCase))
            {
                newTypeName = Regex.Replace(newTypeName, "Agilent\\.ModularInstruments\\.", "Keysight.ModularInstruments.", RegexOptions.IgnoreCase);
            }
            if (Regex.IsMatch(sWillBrandedAssemblyName, "Agilent\\.Modular\\.", RegexOptions.IgnoreCase))
            {
                sWillBrandedAssemblyName = Regex.Replace(sWillBrandedAssemblyName, "Agilent\\.Modular\\.", "Keysight.ModularInstruments.", RegexOptions.IgnoreCase);
            }
            else if (Regex.IsMatch(sWillBrandedAssemblyName, "Agilent\\.ModularInstruments\\.", RegexOptions.IgnoreCase))
            {
                sWillBrandedAssemblyName = Regex.Replace(sWillBrandedAssemblyName, "Agilent\\.ModularInstruments\\.", "Keysight.ModularInstruments.", RegexOptions.IgnoreCase);
            }
            // On a match the stored version and key are replaced by this assembly's own, so a name
            // differing only in those parts still loads from here.
            if (sWillBrandedAssemblyName.Equals(sHereAssemblyName, StringComparison.CurrentCultureIgnoreCase))
            {
                newAssemblyName = sHereNamespace;
            }
            // This runs after the rewrite, so it fires only for names that still carry that
            // prefix, which the two earlier patterns leave unchanged.
            if (Regex.IsMatch(newTypeName, "Agilent\\..*\\.PersistedValues", RegexOptions.IgnoreCase))
            {
                return typeof(PersistedValues);
            }
            if (Regex.IsMatch(newTypeName, "Keysight\\..*\\.PersistedValues", RegexOptions.IgnoreCase))
            {
                return typeof(PersistedValues);
            }
            // This Type.GetType overload returns null rather than throwing when the type cannot be
            // found.
            return Type.GetType(string.Format("{0}, {1}", newTypeName, newAssemblyName));
        }
    }
}
