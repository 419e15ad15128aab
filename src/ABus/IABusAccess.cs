/*
 * Declares access to ABus nodes: listing node names, optionally by category, reading a node's
 * units and sampling limits, switching polling, and measuring a node into samples.
 */
using System;

namespace Keysight.ModularInstruments.Core.ABus
{
   public interface IABusAccess
   {
      String GetNodeNames();
      String GetNodeNames(ABusNodeCategory Category);
      String GetNodeUnits(String Name);
      bool EnablePolling { get; set; }
      void GetLimits(String Name, out double ClockRate, out int MinClockDivisor, out int MaxClockDivisor, out int MaxSamples, out int MaxAverages);
      double[] Measure(String NodeName, int ClockDivisor, int Averages, int Ignore, int Points);
   }
}
