/*
 * Implements IABusAccess over a dictionary of node voltages, so a module's analog-bus measurement
 * returns known values. Every point of a measurement is the node's fixed voltage, the unit is
 * always V, and the limits are constants.
 */
using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.ABus;

namespace Core.Tests.Module
{
    /// <summary>
    /// A caller's analog bus: each node reads a fixed voltage.
    /// </summary>
    public class CallerABus : IABusAccess
    {
        /// <summary>
        /// Keyed by node name. Measuring a name that is not present throws KeyNotFoundException
        /// from the indexer.
        /// </summary>
        private readonly Dictionary<string, double> mNodes;

        public CallerABus(Dictionary<string, double> nodes) { mNodes = nodes; }

        /// <summary>
        /// Comma-separated, in the dictionary's enumeration order.
        /// </summary>
        public string GetNodeNames() { return string.Join(",", mNodes.Keys); }
        /// <summary>
        /// The category is ignored.
        /// </summary>
        public string GetNodeNames(ABusNodeCategory Category) { return GetNodeNames(); }
        public string GetNodeUnits(string Name) { return "V"; }
        public bool EnablePolling { get; set; }

        /// <summary>
        /// ModuleTests measures with a divisor of 800, which is the minimum given here.
        /// </summary>
        public void GetLimits(string Name, out double ClockRate, out int MinClockDivisor, out int MaxClockDivisor, out int MaxSamples, out int MaxAverages)
        {
            ClockRate = 200e6; MinClockDivisor = 800; MaxClockDivisor = 65535; MaxSamples = 2048; MaxAverages = 32768;
        }

        /// <summary>
        /// ClockDivisor, Averages and Ignore have no effect. Points sets the array length, so zero
        /// gives an empty array.
        /// </summary>
        public double[] Measure(string NodeName, int ClockDivisor, int Averages, int Ignore, int Points)
        {
            var values = new double[Points];
            for (int i = 0; i < Points; i++)
                values[i] = mNodes[NodeName];
            return values;
        }
    }
}
