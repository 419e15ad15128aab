using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Keysight.ModularInstruments.Core.Module;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Builds register arrays from RegDef tables and their bit fields from BitFieldDef tables,
    /// and names registers, bit fields and buffers.
    /// <para>Names: a register or buffer is "Module_Name" (its NameBase is the enum name), a bit
    /// field is "RegisterName:FieldName".</para>
    /// </summary>
    public class RegFactory
    {
        private readonly int mBaseAddress;
        private readonly ICoreModule mModule;
        private readonly ConstructRegDelegate mConstructReg;

        /// <summary>
        /// Creates a factory whose register offsets are relative to address 0.
        /// </summary>
        public RegFactory(ICoreModule module, ConstructRegDelegate constructReg)
            : this(0, module, constructReg)
        {
        }

        /// <summary>
        /// Creates a factory whose register offsets are relative to baseAddress.
        /// </summary>
        /// <param name="baseAddress">added to the offset of every register built</param>
        /// <param name="module">module the registers belong to</param>
        /// <param name="constructReg">builds one register</param>
        public RegFactory(int baseAddress, ICoreModule module, ConstructRegDelegate constructReg)
        {
            this.mBaseAddress = baseAddress;
            this.mModule = module;
            this.mConstructReg = constructReg;
        }

        /// <summary>
        /// Builds the registers of a table. Each register is stored at its definition's id and
        /// named after that value of the names enum; the array is long enough for every value of
        /// the enum and every id, and indexes without a definition stay null.
        /// </summary>
        /// <param name="registerDefinitions">the table</param>
        /// <param name="namesEnum">enum that names the registers by id</param>
        /// <param name="regDriver">driver of the registers</param>
        /// <param name="moduleName">module name, the first part of each register name</param>
        public IRegister[] CreateRegArray(RegDef[] registerDefinitions, Type namesEnum, IRegDriver regDriver, string moduleName)
        {
            int length = 0;
            if (namesEnum != null)
            {
                foreach (object value in Enum.GetValues(namesEnum))
                    length = Math.Max(length, Convert.ToInt32(value) + 1);
            }
            foreach (RegDef def in registerDefinitions)
                length = Math.Max(length, def.Id + 1);

            IRegister[] registers = new IRegister[length];
            foreach (RegDef def in registerDefinitions)
            {
                string name = NameCreator(namesEnum, def.Id, moduleName, string.Empty, false);
                registers[def.Id] = this.mConstructReg(name, def, regDriver, this.mBaseAddress, null);
            }
            return registers;
        }

        /// <summary>
        /// Builds registers from a text file, one register a line: "Name,Offset[,Type]", the
        /// offset decimal or "0x" hex, the type RegType names joined by '|' (RW if left out).
        /// Empty lines and lines starting with '#' are skipped, and so is a register whose
        /// offset the register manager already knows. The registers use the module's driver.
        /// Returns null if the file defines no new register. The stream is closed.
        /// </summary>
        public IRegister[] CreateRegArray(FileStream stream, IRegManager regManager)
        {
            List<IRegister> registers = new List<IRegister>();
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                        continue;

                    string[] parts = line.Split(',');
                    string offsetText = parts[1].Trim();
                    int offset = offsetText.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        ? int.Parse(offsetText.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                        : int.Parse(offsetText, CultureInfo.InvariantCulture);
                    RegType regType = parts.Length > 2
                        ? (RegType)Enum.Parse(typeof(RegType), parts[2].Replace('|', ','))
                        : RegType.RW;

                    if (regManager != null && regManager.FindRegister(this.mBaseAddress + offset) != null)
                        continue;

                    string name = NameCreator(parts[0].Trim(), this.mModule.ModuleName, string.Empty, false);
                    RegDef def = new RegDef(registers.Count, offset, null, regType);
                    registers.Add(this.mConstructReg(name, def, this.mModule.RegDriver, this.mBaseAddress, null));
                }
            }
            return registers.Count > 0 ? registers.ToArray() : null;
        }

        /// <summary>
        /// Builds bit fields from a table: a BitFieldDef goes to the register at its RegId in the
        /// array, a plain BitFieldDefBase to the first register. Each field is stored in its
        /// register's Fields at its field id and named after that value of the register's
        /// bit-field enum.
        /// </summary>
        public void CreateBitFields(BitFieldDefBase[] bitFieldDefinitions, IRegister[] registers, string moduleName)
        {
            this.CreateBitFields(bitFieldDefinitions, registers, moduleName, string.Empty);
        }

        /// <summary>
        /// Builds the bit fields of a table for one register.
        /// </summary>
        public void CreateBitFields(BitFieldDefBase[] bitFieldDefinitions, IRegister register, string moduleName, string suffix)
        {
            this.CreateBitFields(bitFieldDefinitions, new IRegister[] { register }, moduleName, suffix);
        }

        /// <summary>
        /// Builds bit fields from a table, as the three-argument overload; suffix is added to
        /// every field name.
        /// </summary>
        public void CreateBitFields(BitFieldDefBase[] bitFieldDefinitions, IRegister[] registers, string moduleName, string suffix)
        {
            Dictionary<IRegister, IBitField[]> fieldsByReg = new Dictionary<IRegister, IBitField[]>();
            foreach (BitFieldDefBase def in bitFieldDefinitions)
            {
                IRegister reg = registers[def.RegId];
                Type bfType = (reg as RegBase)?.BFType;
                IBitField[] fields;
                if (!fieldsByReg.TryGetValue(reg, out fields))
                    fields = reg.Fields ?? new IBitField[0];

                if (fields.Length <= def.FieldId)
                {
                    int length = def.FieldId + 1;
                    if (bfType != null)
                    {
                        foreach (object value in Enum.GetValues(bfType))
                            length = Math.Max(length, Convert.ToInt32(value) + 1);
                    }
                    Array.Resize(ref fields, length);
                }

                string name = NameCreator(bfType, def.FieldId, reg.Name, suffix, true);
                fields[def.FieldId] = new BitField(name, def.StartBit, def.SizeInBits, reg);
                fieldsByReg[reg] = fields;
            }

            foreach (KeyValuePair<IRegister, IBitField[]> entry in fieldsByReg)
                entry.Key.Fields = entry.Value;
        }

        /// <summary>
        /// Names a register, buffer or bit field after an enum value: "owner_EnumName" plus the
        /// suffix, or "owner:EnumName" plus the suffix for a bit field. A value the enum does not
        /// name (or a null enum) is named by its number; of two names for one value, the first
        /// declared is used.
        /// </summary>
        /// <param name="enumType">enum naming the item</param>
        /// <param name="enumIndex">value of the item</param>
        /// <param name="moduleName">owner: the module name, or the register name for a bit field</param>
        /// <param name="suffix">added to the end of the name</param>
        /// <param name="isBitField">true to name a bit field</param>
        public static string NameCreator(Type enumType, int enumIndex, string moduleName, string suffix, bool isBitField)
        {
            string enumName = null;
            if (enumType != null)
            {
                foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (Convert.ToInt32(field.GetValue(null)) == enumIndex)
                    {
                        enumName = field.Name;
                        break;
                    }
                }
            }
            if (enumName == null)
                enumName = enumIndex.ToString(CultureInfo.InvariantCulture);

            return NameCreator(enumName, moduleName, suffix, isBitField);
        }

        /// <summary>
        /// Names a register, buffer or bit field: "owner_name" plus the suffix, or "owner:name"
        /// plus the suffix for a bit field.
        /// </summary>
        public static string NameCreator(string bufferName, string moduleName, string suffix, bool isBitField)
        {
            return moduleName + (isBitField ? ":" : "_") + bufferName + suffix;
        }
    }
}
