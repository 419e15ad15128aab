namespace Keysight.ModularInstruments.Core.Register
{
    /// <summary>
    /// Keeps the registers of a module in named groups. A group named "Super.Group" also belongs
    /// to the super group "Super".
    /// </summary>
    public interface IRegManager
    {
        /// <summary>Adds (or replaces) a named group of registers.</summary>
        void AddGroup(string groupName, params IRegister[] registers);

        /// <summary>Returns the registers of a group, or null if there is no such group.</summary>
        IRegister[] GetGroup(string group);

        /// <summary>Names of all groups.</summary>
        string[] ListGroups();

        /// <summary>
        /// The groups a name stands for, as an ICollection of string: the group itself, or every
        /// group of a super group; null if the name is neither.
        /// </summary>
        object ListGroups(string groupName);

        /// <summary>Names of all super groups.</summary>
        string[] ListSuperGroups();

        /// <summary>Finds a register by name (or name base) in a group or super group; null if none.</summary>
        IRegister FindRegister(string groupName, string name);

        /// <summary>Finds a register by offset in any group; null if none.</summary>
        IRegister FindRegister(int address);
    }
}
