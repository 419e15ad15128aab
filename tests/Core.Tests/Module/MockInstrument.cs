/*
 * Builds a multi-module instrument over an API session and a set of modules, with model number
 * M0002A and empty lifecycle overrides. Module lookup, error-queue merging and Close in
 * ModuleTests therefore exercise AbstractMultiModuleInstrument's own behaviour.
 */
using System.Collections.Generic;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Instrument;
using Keysight.ModularInstruments.Core.Utility;

namespace Core.Tests.Module
{
    /// <summary>
    /// A driver's multi-module instrument: everything but its model number comes from the base.
    /// </summary>
    public class MockInstrument : AbstractMultiModuleInstrument
    {
        public MockInstrument(IApiSession apiSession, IEnumerable<IModule> modules)
            : base(true, apiSession, null, modules)
        {
        }

        public override string ModelNumber { get { return "M0002A"; } }
        public override void Initialize() { }
        public override void Reset() { }
        public override void ResetProperties() { }
        public override void PrepareForApply() { }
        public override void Apply() { Apply(false); }
        public override void Validate() { }
        /// <summary>
        /// Self test always reports code 0 with an empty message.
        /// </summary>
        public override void SelfTest(out int code, out string message) { code = 0; message = string.Empty; }
        /// <summary>
        /// Validation is never requested.
        /// </summary>
        public override bool NeedValidate { get { return false; } }
    }
}
