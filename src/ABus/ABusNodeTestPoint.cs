using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.ABus
{
    /// <summary>
    /// Decribes a abus node on the a64xx display to test can measure, and provides
    /// the expected, min and max values for thoes measurements.
    /// </summary>
    public class ABusNodeTestPoint
    {
        /// <summary>
        /// Expects a spec in the format "NodeName, Units, Expected, Min, Max",
        /// "NodeName, Units, Expected, Min, Max, IsInformation" or
        /// "NodeName, Units, Expected, Min, Max, IsInformation, CustomErrorAppendix"
        /// </summary>
        public ABusNodeTestPoint(string configuration)
        {
            // Commas and semicolons both separate fields, so names, units and the appendix cannot
            // contain either one. Fields after the seventh are ignored.
            char[] delimiters = new char[] { ',', ';' };
            var split = configuration.Split(delimiters);
            if (split.Length < 5)
            {
                throw new InvalidParameterException(String.Format("ABusNodeTestPoint configuration must contain at least 5 fields. {0}", configuration));
            }

            ABusNodeName = split[0].Trim();
            Units = split[1].Trim();

            try
            {
                // With the invariant culture, "1.5" parses the same on every machine.
                ExpectedValue = double.Parse(split[2].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);
                Minimum = double.Parse(split[3].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);
                Maximum = double.Parse(split[4].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);
                // bool.Parse accepts only "true" or "false", ignoring case. A bad sixth field is
                // reported with the same "must be numeric" message.
                IsInformation = split.Length >= 6 ? bool.Parse(split[5].Trim()) : false;
            }
            catch (Exception exception)
            {
                throw new InvalidParameterException(String.Format("The expected, min, and max values of configuration ({0}) must be numeric. {1}", configuration, exception.Message));
            }
            // CustomErrorAppendix stays null when the line has fewer than seven fields.
            if (split.Length >= 7)
            {
                CustomErrorAppendix = split[6].Trim();
            }
        }

        /// <summary>
        /// The limits stay at 0, so only x == 0 is within them until Minimum and Maximum are set.
        /// </summary>
        public ABusNodeTestPoint(string node, string units)
        {
            ABusNodeName = node;
            Units = units;
        }

        public String ABusNodeName { get; private set; }

        public String Units { get; private set; }

        public bool IsInformation { get; set; }

        public double ExpectedValue { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public bool IsWithinLimits(double x)
        {
            // Both ends are inclusive. NaN is never within limits, and if Minimum is greater than
            // Maximum, every value fails.
            return (Minimum <= x && x <= Maximum);
        }

        public String CustomErrorAppendix { get; set; }

        /// <summary>
        /// Produces an error message string, descibing which node is out of limits, and
        /// which module produced the offending node.
        /// </summary>
        public String OutOfLimitErrorMessage(String module, int slot, double x)
        {
            // Numbers are printed as "0.0##": 1.23456 prints as 1.235 and 2 prints as 2.0.
            var sb = new StringBuilder("Module ").Append(module)
                .Append(" in slot ").Append(slot)
                .Append(IsInformation ? ":  INFO  The hardware node " : ":  The hardware node ")
                .Append(ABusNodeName)
                .Append(" measured ").Append(String.Format("{0:0.0##}", x)).Append(" ").Append(Units)
                .Append(IsInformation ? " which is out of the recommended limits " : " which is out of the limits ")
                .Append(String.Format("[{0:0.0##},{1:0.0##} {2}]", Minimum, Maximum, Units))
                .AppendLine();

            if (!String.IsNullOrEmpty(CustomErrorAppendix))
                sb.AppendLine(String.Format(CustomErrorAppendix, module, slot));

            return sb.ToString();
        }

        ////////// Initialization
        /// <summary>
        /// Creates a list of ABusNodeTestPoints based on the configuration file passed in.
        /// Expects each node in the config file to be of the form:
        ///           NodeName, Units, Expected, Min, Max
        ///            or
        ///           NodeName, Units, Expected, Min, Max, IsInformation
        ///            or
        ///           NodeName, Units, Expected, Min, Max, IsInformation, ErrorMessageAppendix
        /// Empty lines and lines starting with "//" or "#" are skipped.
        /// </summary>
        public static IEnumerable<ABusNodeTestPoint> CreateTestPoints(System.IO.Stream input)
        {
            try
            {
                var list = new List<ABusNodeTestPoint>();

                // The reader is not disposed, so the input stream stays open for the caller to
                // close.
                StreamReader reader = new StreamReader(input);
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine().Trim();
                    if ((!String.IsNullOrEmpty(line)) && (!line.StartsWith("//")) && (!line.StartsWith("#")))
                    {
                        list.Add(new ABusNodeTestPoint(line));
                    }
                }

                return list;
            }
            catch (Exception exception)
            {
                // One bad line stops the whole list. For a bad line, the inner message includes
                // the offending configuration text.
                throw new InternalApplicationException(String.Format("Error creating ABusTestPoint list. {0}", exception.Message));
            }
        }

    }// end class
}
