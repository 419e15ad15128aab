using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Keeps a module's registers in named groups, each with a dirty bit that its registers set
    /// when they change. A group named "Super.Group" also belongs to the super group "Super".
    /// </summary>
    public class RegManager : IRegManager
    {
        private readonly List<string> mGroupNames = new List<string>();
        private readonly Dictionary<string, IRegister[]> mGroups = new Dictionary<string, IRegister[]>();
        private readonly Dictionary<string, IDirtyBit> mDirtyBits = new Dictionary<string, IDirtyBit>();

        /// <summary>
        /// Adds a group, or replaces the group of that name. Each register of the group gets the
        /// group's dirty bit; null entries are kept and skipped.
        /// </summary>
        public void AddGroup(string groupName, params IRegister[] registers)
        {
            if (!this.mGroups.ContainsKey(groupName))
                this.mGroupNames.Add(groupName);
            this.mGroups[groupName] = registers;

            IDirtyBit dirtyBit = new DirtyBit();
            this.mDirtyBits[groupName] = dirtyBit;
            foreach (IRegister reg in registers)
            {
                if (reg != null)
                    reg.GroupDirtyBit = dirtyBit;
            }
        }

        /// <summary>
        /// Dirty bit of a group, or null if there is no such group.
        /// </summary>
        public IDirtyBit GetGroupDirtyBit(string groupName)
        {
            IDirtyBit dirtyBit;
            return this.mDirtyBits.TryGetValue(groupName, out dirtyBit) ? dirtyBit : null;
        }

        /// <summary>
        /// Registers of a group, or null if there is no such group.
        /// </summary>
        public IRegister[] GetGroup(string group)
        {
            IRegister[] registers;
            return this.mGroups.TryGetValue(group, out registers) ? registers : null;
        }

        /// <summary>
        /// Names of all groups, in the order they were added.
        /// </summary>
        public string[] ListGroups()
        {
            return this.mGroupNames.ToArray();
        }

        /// <summary>
        /// The groups a name stands for, as a List of string: the group itself, or the groups of
        /// a super group; null if the name is neither.
        /// </summary>
        public object ListGroups(string groupName)
        {
            if (this.mGroups.ContainsKey(groupName))
                return new List<string> { groupName };

            List<string> members = this.mGroupNames.FindAll(name => name.StartsWith(groupName + ".", StringComparison.Ordinal));
            return members.Count > 0 ? members : null;
        }

        /// <summary>
        /// Names of all super groups (the part before the first dot of group names that have one).
        /// </summary>
        public string[] ListSuperGroups()
        {
            List<string> superGroups = new List<string>();
            foreach (string name in this.mGroupNames)
            {
                int dot = name.IndexOf('.');
                if (dot > 0 && !superGroups.Contains(name.Substring(0, dot)))
                    superGroups.Add(name.Substring(0, dot));
            }
            return superGroups.ToArray();
        }

        /// <summary>
        /// Finds a register by its name or name base (case ignored) in a group or the groups of a
        /// super group; the group name "*" searches all groups. Null if not found.
        /// </summary>
        public IRegister FindRegister(string groupName, string name)
        {
            IEnumerable<string> groups = groupName == "*"
                ? this.mGroupNames
                : this.ListGroups(groupName) as IEnumerable<string>;
            if (groups == null)
                return null;

            foreach (string group in groups)
            {
                foreach (IRegister reg in this.mGroups[group])
                {
                    if (reg != null && (string.Equals(reg.Name, name, StringComparison.OrdinalIgnoreCase) ||
                                        string.Equals(reg.NameBase, name, StringComparison.OrdinalIgnoreCase)))
                        return reg;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a register by its offset in any group, in the order the groups were added. A
        /// register is preferred to a buffer at the same offset. Null if not found.
        /// </summary>
        public IRegister FindRegister(int address)
        {
            IRegister buffer = null;
            foreach (string group in this.mGroupNames)
            {
                foreach (IRegister reg in this.mGroups[group])
                {
                    if (reg == null || reg.Offset != address)
                        continue;
                    if ((reg.RegType & RegType.Buffer) == 0)
                        return reg;
                    if (buffer == null)
                        buffer = reg;
                }
            }
            return buffer;
        }
    }
}
