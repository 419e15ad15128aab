/*
 * Builds the logging pipeline of renderers, layouts, appenders and loggers, and registers each
 * with LogManager under a name or, for renderers, under the type they format. RootLogger wires a
 * fixed default set in code: three renderers, a register layout, a memory appender using that
 * layout, and an Off-level caching logger using that appender. It then fills the short-name type
 * table. CreateLoggers instead reads semicolon-separated lines of Key=Value pairs and dispatches
 * on the first field. It creates the class named by Class, resolved first through that table and
 * then through Type.GetType, so short names work only once RootLogger has been read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

using Keysight.ModularInstruments.Core.Utility.Log.Appenders;
using Keysight.ModularInstruments.Core.Utility.Log.Layouts;
using Keysight.ModularInstruments.Core.Utility.Log.Loggers;
using Keysight.ModularInstruments.Core.Utility.Log.Renderers;
using Keysight.ModularInstruments.Core.Register;

namespace Keysight.ModularInstruments.Core.Utility.Log
{
#pragma warning disable 0618
    ///<summary>
    /// Creates Loggers and appenders as specified in configuration file.
    ///</summary>
    public static class LoggerFactory
    {

        /// <summary>
        /// These are setting keys and line tags. LAYOUT and APPENDER are both a first-field tag and
        /// a key naming the layout or appender to use. LOGGER, CACHING_LOGGER and RENDERER are only
        /// tags here, and LEVEL, NAME, CLASS_NAME and TYPE_OF_NAME are only keys.
        /// </summary>
        internal const string ROOT = "root";
        internal const string CLASS_NAME = "Class";
        internal const string NAME = "Name";
        internal const string TYPE_OF_NAME = "Typeof";
        internal const string LAYOUT = "Layout";
        internal const string LEVEL = "Level";
        internal const string APPENDER = "Appender";
        internal const string RENDERER = "Renderer";
        internal const string LOGGER = "Logger";
        internal const string CACHING_LOGGER = "CachingLogger";

        internal static ILogger RootLogger
        {
            // Each read runs the whole setup again and returns a new CachingLogger; the logger is
            // returned to the caller rather than added to LogManager in this getter.
            get
            {
                {
                    // LogManager.AddRenderer receives as its key the type resolved back from the
                    // full name stored under Typeof; the Name and Class entries only go into the
                    // renderer's own settings.
                    NameValueCollection settings = new NameValueCollection();
                    string name;

                    //Root Level RegRenderer, BufferRenderer, Bitfield Renderer

                    //1. RegRenderer
                    name = "root-render-register";
                    settings.Set(NAME, name);
                    settings.Set(CLASS_NAME, typeof(RegRenderer).FullName);
                    settings.Set(TYPE_OF_NAME, typeof(RegBase).FullName);

                    AbstractRenderer render = new RegRenderer();
                    render.Initialize(settings);
                    LogManager.AddRenderer(Type.GetType(settings.Get(TYPE_OF_NAME)), render);

                    
                    //2. BufferRenderer
                    settings.Clear();
                    // The collection is cleared before reuse so each renderer is initialized with
                    // its own three entries only.
                    name = "root-render-buffer";
                    settings.Set(NAME, name);
                    settings.Set(CLASS_NAME, typeof (BufferRenderer).FullName);
                    settings.Set(TYPE_OF_NAME, typeof(Buffer32).FullName);

                    render = new BufferRenderer();
                    render.Initialize(settings);
                    LogManager.AddRenderer(Type.GetType(settings.Get(TYPE_OF_NAME)), render);

                    //3. BitFieldRenderer
                    settings.Clear();
                    name = "root-render-bitfield";
                    settings.Set(NAME, name);
                    settings.Set(CLASS_NAME, typeof(BfRenderer).FullName);
                    settings.Set(TYPE_OF_NAME, typeof(IBitField).FullName);

                    render = new BfRenderer();
                    render.Initialize(settings);
                    LogManager.AddRenderer(Type.GetType(settings.Get(TYPE_OF_NAME)), render);


                }

    
                // The layout is added under the same name that the memory appender's Layout
                // setting refers to below, so it is registered before that appender.
                NameValueCollection settingsLayout = new NameValueCollection();
                //RegLayout
                settingsLayout.Set(NAME, "root-appender-reglayout");

                AbstractLayout layoutRegLayout = new RegLayout();
                layoutRegLayout.Initialize(settingsLayout);
                LogManager.AddLayout("root-appender-reglayout", layoutRegLayout);

                //root level appender is memoryappender
                NameValueCollection settingsMemAp = new NameValueCollection();
                settingsMemAp.Set(NAME, "root-appender");
                settingsMemAp.Set(LAYOUT, "root-appender-reglayout");


                // The default appender is a MemoryAppender, registered under the name that the
                // root logger's Appender setting uses.
                AbstractAppender root_appender = new MemoryAppender();
                root_appender.Initialize(settingsMemAp);
                LogManager.AddAppender("root-appender", root_appender);


                //root logger with level and appender
                var settingsRoot = new NameValueCollection();
                settingsRoot.Set(NAME, ROOT);
                // Level is stored as the enum's name string, for example "Off", in the same form a
                // Level=... pair on a configuration line would carry.
                settingsRoot.Set(LEVEL, LogLevel.Off.ToString());
                settingsRoot.Set(APPENDER, "root-appender");

                AbstractLogger root = new CachingLogger();
                root.Initialize(settingsRoot);

                // This fills the short-name type table used by GetType; until it runs, Class
                // values in configuration lines resolve only through Type.GetType.
                PopulateDictionary();
                return root;
            }

        }

        ///<summary>
        /// Read line by line and create appender/logger objects
        ///</summary>
        ///<param name="reader"></param>
        public static void CreateLoggers(TextReader reader)
        {
            var nvn = new NameValueCollection();
            string line;
            // Reading stops when ReadLine returns null at end of input. Each line is one
            // definition, for example "Appender;Name=file;Class=FileAppender".
            while ((line = reader.ReadLine()) != null)
            {
                nvn.Clear();
                // Lines whose first non-blank character is # are skipped. A blank line gets past
                // this check but matches no case, because its first field is empty.
                if (line.TrimStart().StartsWith("#")) continue;

                // Fields are split on ';' only, so no value can itself contain a semicolon.
                var parts = line.Split(';');
                // Any exception from a handler, such as the ApplicationException for a missing
                // Name or Class, is caught below. One bad line is therefore skipped and reading
                // goes on with the next.
                try
                {

                    // The first field must equal a tag exactly, including case; any other first
                    // field leaves the line ignored.
                    switch (parts[0])
                    {
                        case LOGGER:
                        case CACHING_LOGGER:
                            HandleLogger(parts);
                            break;

                        case APPENDER:
                            HandleAppender(parts);
                            break;

                        case RENDERER:
                            HandleRenderer(parts);
                            break;

                        case LAYOUT:
                            HandleLayout(parts);
                            break;
                    }


                }
#pragma warning disable 0168
                catch (Exception)
                {
                }
#pragma warning restore 0168

            }

        }

        #region create objects based on name value pairs

        /// <summary>
        /// Logger lines get no Class check: the first field alone picks CachingLogger or Logger.
        /// The logger is registered under its Name property as set by Initialize from the parsed
        /// pairs.
        /// </summary>
        static void HandleLogger( IList<string> args)
        {

            var nvn = ParseNameValuePairs(args);
            AbstractLogger logger;
            if (CACHING_LOGGER.Equals(args[0])) //We want a different class
            {
                logger = new CachingLogger();
            } 
            else
            {
                logger = new Logger();
            }
            logger.Initialize(nvn);
            LogManager.AddLogger(logger.Name, logger);
        }


        /// <summary>
        /// Both Name and Class are required. Class may be a short name from the type table, such as
        /// MemoryAppender, or a name Type.GetType can resolve. The type needs a public
        /// parameterless constructor for Activator.CreateInstance and must derive from
        /// AbstractAppender.
        /// </summary>
        static void HandleAppender(IEnumerable<string> args)
        {
            var nvn = ParseNameValuePairs(args);
            var appenderName = nvn.Get(NAME);
            var appenderClassName = nvn.Get(CLASS_NAME);
            if (string.IsNullOrEmpty(appenderName) || string.IsNullOrEmpty(appenderClassName))
            {
                throw new ApplicationException("Improper Appender definition in configuration");
            }

            AbstractAppender appender;
            try
            {
                // A Class that resolves to null, has no usable constructor or is not an
                // AbstractAppender ends in the ApplicationException below, which replaces the
                // original error.
                appender = (AbstractAppender)Activator.CreateInstance(GetType(appenderClassName));
            }
            catch (Exception)
            {
                throw new ApplicationException(string.Format("Unable to create an instance {0} as an AbstractAppender", appenderClassName));
            }

            // Initialize receives every parsed pair of the line, so appender-specific keys beyond
            // Name and Class reach the appender as well.
            appender.Initialize(nvn);

            LogManager.AddAppender(appenderName, appender);

        }

        /// <summary>
        /// Follows the same steps as HandleAppender but for AbstractLayout; the registered name is
        /// what an appender's Layout setting refers to.
        /// </summary>
        static void HandleLayout(IEnumerable<string> args)
        {
            var nvn = ParseNameValuePairs(args);
            var name = nvn.Get(NAME);
            var className = nvn.Get(CLASS_NAME);
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(className))
            {
                throw new ApplicationException("Improper Layout definition in configuration");
            }

            AbstractLayout layout;
            try
            {
                layout = (AbstractLayout)Activator.CreateInstance(GetType(className));
            }
            catch (Exception)
            {
                throw new ApplicationException(string.Format("Unable to create an instance {0} as an AbstractLayout", className));
            }

            layout.Initialize(nvn);

            LogManager.AddLayout(name, layout);

        }

        /// <summary>
        /// A renderer needs Name, Class and Typeof. Class goes through the type table, while Typeof
        /// is resolved by Type.GetType alone. Typeof must therefore be a full type name that method
        /// can find, assembly-qualified when the type lives outside the calling assembly and
        /// mscorlib.
        /// </summary>
        static void HandleRenderer(IEnumerable<string> args)
        {

            var nvn = ParseNameValuePairs(args);
            var name = nvn.Get(NAME);
            var className = nvn.Get(CLASS_NAME);
            var typeName = nvn.Get(TYPE_OF_NAME);

            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(className) || string.IsNullOrEmpty(typeName))
            {
                throw new ApplicationException("Improper Renderer definition in configuration");
            }


            AbstractRenderer renderer;
            try
            {
                renderer = (AbstractRenderer)Activator.CreateInstance(GetType(className));
            }
            catch (Exception)
            {
                throw new ApplicationException(string.Format("Unable to create an instance {0} as an AbstractRender ", className));

            }

            Type rendererType;
            try
            {
                rendererType = Type.GetType(typeName);
            }
            catch (Exception)
            {
                throw new ApplicationException(string.Format("Unable to typify {0}", typeName));
            }

            renderer.Initialize(nvn);

            // The renderer is registered under the resolved type, as in RootLogger.
            LogManager.AddRenderer(rendererType, renderer);


        }
        #endregion

        #region utility functions

        /// <summary>
        /// Entries without '=' are skipped, which drops the tag in the first field. For "Name=a=b",
        /// Split gives three parts and only "a" is kept as the value. A repeated key is added
        /// again, and NameValueCollection.Get then returns both values joined by a comma.
        /// </summary>
        static NameValueCollection ParseNameValuePairs(IEnumerable<string> args)
        {
            var nval = new NameValueCollection();
            foreach (var arg in args)
            {
                if (!arg.Contains("=")) continue;
                var parts = arg.Split('=');
                nval.Add(parts[0], parts[1]);
            }
            return nval;

        }

        /// <summary>
        /// Names in the table match regardless of case, so "memoryappender" finds MemoryAppender.
        /// Any other name goes to Type.GetType, which returns null when it can't find the type.
        /// </summary>
        static Type GetType(string name)
        {
            if (mTypeOfDictionary.ContainsKey(name))
            {
                return mTypeOfDictionary[name];
            }

            return Type.GetType(name);
        }

        #endregion

        /// <summary>
        /// Maps both the short class name and the full name of each built-in logging type, ignoring
        /// case.
        /// </summary>
        static readonly Dictionary<string, Type> mTypeOfDictionary = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
        static void PopulateDictionary()
        {

            // Dictionary.Add throws on a key already present. When RootLogger is read again, the
            // first Add throws and the catch leaves the table as the earlier call filled it.
            try
            {
                /*Appenders*/
                mTypeOfDictionary.Add("FileAppender", typeof(FileAppender));
                mTypeOfDictionary.Add(typeof(FileAppender).FullName, typeof(FileAppender));

                mTypeOfDictionary.Add("MemoryAppender", typeof(MemoryAppender));
                mTypeOfDictionary.Add(typeof(MemoryAppender).FullName, typeof(MemoryAppender));

                mTypeOfDictionary.Add("SystemDiagnosticsAppender", typeof(SystemDiagnosticsAppender));
                mTypeOfDictionary.Add(typeof(SystemDiagnosticsAppender).FullName, typeof(SystemDiagnosticsAppender));

                mTypeOfDictionary.Add("UdpAppender", typeof(UdpAppender));
                mTypeOfDictionary.Add(typeof(UdpAppender).FullName, typeof(UdpAppender));

                /*Layouts*/
                mTypeOfDictionary.Add("RegLayout", typeof(RegLayout));
                mTypeOfDictionary.Add(typeof(RegLayout).FullName, typeof(RegLayout));

                mTypeOfDictionary.Add("SimpleLayout", typeof(SimpleLayout));
                mTypeOfDictionary.Add(typeof(SimpleLayout).FullName, typeof(SimpleLayout));

                /*Loggers*/
                mTypeOfDictionary.Add(CACHING_LOGGER, typeof(CachingLogger));
                mTypeOfDictionary.Add(typeof(CachingLogger).FullName, typeof(CachingLogger));

                mTypeOfDictionary.Add(LOGGER, typeof(Logger));
                mTypeOfDictionary.Add(typeof(Logger).FullName, typeof(Logger));

                /*Renderers*/
                mTypeOfDictionary.Add("BfRenderer", typeof(BfRenderer));
                mTypeOfDictionary.Add(typeof(BfRenderer).FullName, typeof(BfRenderer));

                mTypeOfDictionary.Add("BufferRenderer", typeof(BufferRenderer));
                mTypeOfDictionary.Add(typeof(BufferRenderer).FullName, typeof(BufferRenderer));

                mTypeOfDictionary.Add("RegRenderer", typeof(RegRenderer));
                mTypeOfDictionary.Add(typeof(RegRenderer).FullName, typeof(RegRenderer));

            }
#pragma warning disable 0168
            catch (Exception ex)
            {

            }
#pragma warning restore 0168 
        }
    }
}
