/*
 * Bundles one session's error log, status events, optional application object and shared lock
 * object, and hands out instance numbers for each module type. The parameterless constructor
 * builds a log named DefaultSession and a new status-event object, and every constructor ends in
 * the three-argument one.
 */
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Utility
{
    public class CoreApiSession : IApiSession
    {
        public CoreApiSession()
            : this(new ErrorLog("DefaultSession"), new Keysight.ModularInstruments.Core.Status.CoreStatusEvents())
        {

        }
        
        public CoreApiSession(IErrorLog errorLog, IStatusEvents statusEvents)
            : this(errorLog, statusEvents, null)
        {            
        }

        public CoreApiSession(IErrorLog errorLog, IStatusEvents statusEvents, object applicationObject)
        {
            SharedResources = new object();
            ErrorLog = errorLog;
            StatusEvents = statusEvents;
            ApplicationObject = applicationObject;
        }

        private readonly Dictionary<int, int> mInstanceIds = new Dictionary<int, int>();

        /// <summary>
        /// Returns 0 the first time a module type is seen, then 1, 2 and so on for later calls with
        /// that type. The lock keeps two threads from getting the same number.
        /// </summary>
        public int GenerateInstanceId(int moduleType)
        {
            int instanceId;
            lock (mInstanceIds)
            {
                instanceId = 0;
                if (mInstanceIds.ContainsKey(moduleType))
                {
                    instanceId = mInstanceIds[moduleType] + 1;
                }
                mInstanceIds[moduleType] = instanceId;
            }
            return instanceId;
        }

        public object SharedResources { get; private set; }
        public IErrorLog ErrorLog { get; private set; }
        public IStatusEvents StatusEvents { get; private set; }
        public object ApplicationObject { get; set; }
    }
}
