/*
 * Serves as the BinaryFormatter binder that BasicFileSystem.DeserializeMe uses when reading a
 * compressed catalog, turning each serialized type name into a type from the running assembly or
 * refusing it. The constructor registers the catalog dictionary, its key/value pair and
 * DirectoryItem by full name. BindToType rewrites older namespace prefixes and assembly
 * references, returns a registered type on an exact name match, and otherwise resolves the name
 * with Type.GetType. A type found that way is accepted only if IsCatalogType approves it;
 * otherwise a SerializationException stops deserialization.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Keysight.ModularInstruments.Core.FileSystem
{
    /// <summary>
    /// Remaps serialized file system types from older namespaces to the current ones.
    /// </summary>
    internal class DirectoryItemBinder : SerializationBinder
    {
        /// <summary>
        /// Lookups ignore case, so a rewritten name that differs from a registered full name only
        /// in letter case still matches.
        /// </summary>
        private readonly Dictionary<string, Type> mKnownTypes = new Dictionary<string, Type>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Registers the types known to the file system catalog.
        /// </summary>
        public DirectoryItemBinder()
        {
            Type knownType = typeof(DirectoryItem);
            mKnownTypes[knownType.FullName] = knownType;
            // A closed generic's FullName embeds the assembly-qualified names of its type
            // arguments, so these keys name the executing assembly; BindToType rewrites argument
            // assemblies to match them.
            knownType = typeof(Dictionary<IDirectoryItem, byte[]>);
            mKnownTypes[knownType.FullName] = knownType;
            knownType = typeof(KeyValuePair<IDirectoryItem, byte[]>);
            mKnownTypes[knownType.FullName] = knownType;
        }

        /// <summary>
        /// Resolves a serialized type name, translating older namespaces first.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            string mappedName = typeName;
            string executingAssembly = Assembly.GetExecutingAssembly().FullName;

            // Order matters: "Agilent.Modular.Core.X" first becomes "Keysight.Modular.Core.X",
            // which the next step turns into "Keysight.ModularInstruments.Core.X".
            if (Regex.IsMatch(mappedName, "Agilent\\.", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                mappedName = Regex.Replace(mappedName, "Agilent\\.", "Keysight.", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            if (Regex.IsMatch(mappedName, "Keysight\\.Modular\\.", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                mappedName = Regex.Replace(mappedName, "Keysight\\.Modular\\.", "Keysight.ModularInstruments.", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            // Replaces a bracketed generic argument whose name is one letter and one digit, in a
            // Core assembly, with IDirectoryItem's full name in the executing assembly.
            if (Regex.IsMatch(mappedName, "(.*)\\[[a-z][0-9], *Keysight\\.ModularInstruments\\.Core[^\\]]+\\](.*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                mappedName = Regex.Replace(mappedName, "(.*)\\[[a-z][0-9], *Keysight\\.ModularInstruments\\.Core[^\\]]+\\](.*)", string.Format("$1[{0}, {1}]$2", typeof(IDirectoryItem).FullName, executingAssembly), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            if (Regex.IsMatch(mappedName, "\\[( *Keysight\\.ModularInstruments\\.Core\\.[^,]+), *[^\\]]+\\]"))
            {
                mappedName = Regex.Replace(mappedName, "\\[( *Keysight\\.ModularInstruments\\.Core\\.[^,]+), *[^\\]]+\\]", string.Format("[$1, {0}]", executingAssembly), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }

            if (mKnownTypes.ContainsKey(mappedName))
            {
                return mKnownTypes[mappedName];
            }

            // The caller's original assembly name is appended to the rewritten type name; a null
            // result is also rejected below.
            Type resolved = Type.GetType(string.Format("{0}, {1}", mappedName, assemblyName));
            if (resolved == null || !IsCatalogType(resolved))
            {
                throw new SerializationException(string.Format("Type not permitted in file system catalog: {0}, {1}", typeName, assemblyName));
            }
            return resolved;
        }

        /// <summary>
        /// Tests whether a type may appear in a serialized file system catalog.
        /// </summary>
        private bool IsCatalogType(Type type)
        {
            // Arrays recurse on their element type, so byte[] passes because byte is primitive.
            if (mKnownTypes.ContainsValue(type) || type.IsPrimitive || type == typeof(string) || type == typeof(DateTime))
            {
                return true;
            }
            if (type.IsArray)
            {
                return IsCatalogType(type.GetElementType());
            }
            // Any type in DirectoryItem's own assembly and namespace is accepted.
            if (type.Assembly == typeof(DirectoryItem).Assembly && type.Namespace == typeof(DirectoryItem).Namespace)
            {
                return true;
            }
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                // Generics must come from the same assembly and namespace as Dictionary<,>, and
                // every type argument must pass recursively.
                if (definition.Assembly != typeof(Dictionary<,>).Assembly || definition.Namespace != typeof(Dictionary<,>).Namespace)
                {
                    return false;
                }
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsCatalogType(argument))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
