/*
 * Checks the command line, opens the M0001A through MockModuleFactory and prints what Run reads
 * from it: identity, a register written by name and by address, a poke and peek, the self-test and
 * the error query. Main returns 0, 1 or 2 as its summary says, and closes the module whenever one
 * was created.
 */
using System;
using System.IO;
using Keysight.ModularInstruments.Core;
using Keysight.ModularInstruments.Core.Utility;

namespace SimulatedModule
{
    /// <summary>
    /// The driver's part in short: opens the M0001A through the factory and uses it.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: SimulatedModule <resource> <options> [register]\n" +
            "  resource  VISA resource of the module, e.g. \"PXI0::3-0.0::INSTR\"\n" +
            "  options   comma-separated Name=Value pairs, e.g. \"LogLevel=Info, SimulatedSerialNumbers=M0001A|MY00001234\";\n" +
            "            Simulate=true (the default) opens the simulated module, Simulate=false the hardware through VISA\n" +
            "  register  common register to write and read by name (default Trig1Threshold)";

        /// <summary>
        /// Returns 0 on success, 1 when the library reports an error, 2 for a bad command line.
        /// </summary>
        public static int Main(string[] args)
        {
            bool simulated;
            // Short-circuiting means ParseOptions runs only when there are two or three arguments
            // and the resource is not blank. Any earlier failure returns before simulated is read.
            if (args.Length < 2 || args.Length > 3 || string.IsNullOrWhiteSpace(args[0]) || !ParseOptions(args[1], out simulated))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string register = args.Length == 3 ? args[2] : "Trig1Threshold";

            // The self-test log goes to a folder of the example rather than the machine-wide one.
            Support.CommonApplicationDataFolder = Path.Combine(Path.GetTempPath(), "SimulatedModule");

            // Stays null when Create throws, so the finally block closes only a module that was
            // actually opened.
            MockModule module = null;
            try
            {
                // The raw options string goes to the factory, which parses it itself; ParseOptions
                // only checks its form and reads Simulate.
                module = (MockModule)new MockModuleFactory().Create(args[0], simulated, args[1]);
                Run(module, register);
                return 0;
            }
            catch (Exception ex)
            {
                // Every exception, from the factory or from Run, is reduced to its message and
                // exit code 1.
                Console.Error.WriteLine("Error: {0}", ex.Message);
                return 1;
            }
            finally
            {
                if (module != null)
                {
                    module.Close();
                }
            }
        }

        /// <summary>
        /// Identity, register access, peek and poke, self-test and error query.
        /// </summary>
        private static void Run(MockModule module, string register)
        {
            Console.WriteLine("Model number:        {0}", module.ModelNumber);
            Console.WriteLine("Serial number:       {0}", module.SerialNumber);
            Console.WriteLine("Options:             {0}", module.Options);
            Console.WriteLine("Firmware revision:   {0}", module.FirmwareRevision);
            Console.WriteLine("Identification:      {0}", module.IdentificationInformation);

            IModuleService service = module.Service;
            // The same register is written twice. It is first written with 0x1234 by name and read
            // back, then written with 0x5678 at the offset the register manager reports for it, so
            // both access paths are exercised.
            service.WriteRegisterByName("Common", register, 0x1234, false);
            long byName = service.ReadRegisterByName("Common", register);
            int address = module.RegManager.FindRegister("Common", register).Offset;
            service.WriteRegister(address, 0x5678, false);
            Console.WriteLine("Register {0} at 0x{1:X}: by name wrote 0x1234, read 0x{2:X}; by address wrote 0x5678, read 0x{3:X}",
                register, address, byName, service.ReadRegister(address));
            // Offset 0x100 is used directly, without any register map lookup.
            service.Poke32(0x100, 0x0BADF00D);
            Console.WriteLine("Poke32(0x100, 0xBADF00D), Peek32(0x100): 0x{0:X}", service.Peek32(0x100));

            int code;
            string message;
            module.SelfTest(out code, out message);
            // TrimEnd strips trailing whitespace from the self-test message so it fits on one
            // output line.
            Console.WriteLine("Self-test:           {0}, {1}", code, message.TrimEnd());
            module.ErrorQuery(out code, out message);
            Console.WriteLine("Error query:         {0}, {1}", code, message);
        }

        /// <summary>
        /// Checks that the options are Name=Value pairs and reads the Simulate option.
        /// </summary>
        private static bool ParseOptions(string options, out bool simulated)
        {
            // Simulation is the default, so an empty options string or one without Simulate opens
            // the simulated module.
            simulated = true;
            foreach (string option in options.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "a=b=c" splits into three parts and "x" into one; both are rejected. Empty
                // entries such as the gap in "a=1,,b=2" were already dropped by the split above.
                string[] pair = option.Split('=');
                if (pair.Length != 2 || pair[0].Trim().Length == 0 || pair[1].Trim().Length == 0)
                {
                    return false;
                }
                // "simulate=FALSE" sets simulated to false. "Simulate=yes" fails TryParse and
                // rejects the whole command line.
                if (pair[0].Trim().Equals("Simulate", StringComparison.OrdinalIgnoreCase) && !bool.TryParse(pair[1].Trim(), out simulated))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
