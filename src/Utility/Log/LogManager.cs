/*
 * Static registry that ties the logging parts together: renderers keyed by type, and layouts,
 * appenders and loggers keyed by name. Appender and logger Initialize methods resolve their Layout
 * and Appender references through it, so layouts have to be registered before the appenders that
 * use them, and appenders before the loggers. Each Add method replaces any earlier entry with the
 * same name or type. GetLogger returns the root logger for unknown names, and Clear and Flush pass
 * the call on to every registered logger.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Keysight.ModularInstruments.Core.Utility.Log
{
    [Obfuscation(Exclude = true)]
    public static class LogManager
    {
        private static readonly IDictionary<Type, IRenderer> mRenderers = new Dictionary<Type, IRenderer>();
        private static readonly IDictionary<string, ILayout> mLayouts = new Dictionary<string, ILayout>();
        private static readonly IDictionary<string, IAppender> mAppenders = new Dictionary<string, IAppender>();
        /// <summary>
        /// The root logger is present from the start, and AddLogger refuses to replace it, so
        /// RootLogger and the GetLogger fallback always find an entry.
        /// </summary>
        private static readonly IDictionary<string, ILogger> mLoggers = new Dictionary<string, ILogger>() { { "root", LoggerFactory.RootLogger } };

        /// <summary>
        /// Write-only switch: true sets every registered logger to Error and false sets them to
        /// Off, replacing whatever levels they were configured with.
        /// </summary>
        public static bool LoggingEnabled
        {
            set
            {
                foreach (var log in mLoggers.Values)
                {
                    log.LoggingLevel = value ? LogLevel.Error : LogLevel.Off;
                } 
            }
        }

        public static bool TryFindRenderer(Type forType, out IRenderer renderer)
        {
            lock (mRenderers)
            {
                // The first entry whose key type the requested type can be assigned to wins. When
                // several registered types match, the result depends on the dictionary's
                // enumeration order, not on which type is more specific.
                foreach (var kvp in mRenderers)
                {
                    if (kvp.Key.IsAssignableFrom(forType))
                    {
                        renderer = kvp.Value;
                        return true;
                    }
                }
                renderer = null;
                return false;
            }
        }

        public static ILogger GetLogger(Type forType)
        {
            return GetLogger(forType.FullName);
        }

        public static ILogger GetLogger(string name)
        {
            ILogger log;
            if (mLoggers.TryGetValue(name, out log)) return log;
            return mLoggers["root"];
        }

        public static ILogger RootLogger
        {
            get { return mLoggers["root"];}
        }

        internal static void AddLogger(string name, ILogger logger)
        {
            // The check is an exact, case-sensitive comparison with "root".
            if("root".Equals(name)) throw new ApplicationException("Can't replace the root logger.");
            lock (mLoggers)
            {
                // Removing the old entry before adding lets a later registration under the same
                // name replace the earlier one instead of throwing a duplicate-key exception.
                if (mLoggers.ContainsKey(name))
                {
                    mLoggers.Remove(name);
                }
                mLoggers.Add(name, logger);
            }
        }

        internal static void AddRenderer(Type toBeRendered, IRenderer renderer)
        {
            lock (mRenderers)
            {
            if (mRenderers.ContainsKey(toBeRendered))
                {
                    mRenderers.Remove(toBeRendered);
                }
                mRenderers.Add(toBeRendered, renderer);
            }
        }

        internal static void AddLayout(string name, ILayout layout)
        {
            lock (mLayouts)
            {
                if (mLayouts.ContainsKey(name))
                {
                    mLayouts.Remove(name);
                }
                mLayouts.Add(name, layout);
            }
        }
        public static bool TryFindLayout(string key, out ILayout layout)
        {
            lock (mLayouts)
            {
                return mLayouts.TryGetValue(key, out layout);
            }
        }

        internal static void AddAppender(string name, IAppender appender)
        {
            lock (mAppenders)
            {
                if (mAppenders.ContainsKey(name))
                {
                    mAppenders.Remove(name);
                }
                mAppenders.Add(name, appender);
            }
        }
        public static bool TryFindAppender(string key, out IAppender appender)
        {
            lock (mAppenders)
            {
                return mAppenders.TryGetValue(key, out appender);
            }
        }

        public static void Clear()
        {
            lock (mLoggers)
            {
                foreach (var log in mLoggers.Values)
                {
                    log.Clear();
                }
            }
        }

        public static void Flush()
        {
            lock (mLoggers)
            {
                foreach (var log in mLoggers.Values)
                {
                    log.Flush();
                }
            }
        }
    } 
}
