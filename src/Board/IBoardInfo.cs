/*
 * Declares board information access: Clear, Apply and Write, plus properties for notes, serial
 * number, board version, FPGA details, flash ID, temperature limits and a model number backup.
 * Notes, serial number, board version and model number backup each come with a Pending property
 * and a Size property.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Board
{
    /// <summary>
    /// ComVisible exposes this enum to COM clients; BoardSimplePlugIn's constructors take one of
    /// its values and pass it to the base constructor.
    /// </summary>
    [ComVisible(true)]
    [Obfuscation(Exclude=true)]
    public enum BoardVersionFormats 
    { 
        None, 
        ModLevel, 
        ModBits, 
        ModLevelOrEmpty, 
        ModBitsOrEmpty 
    }

    /// <summary>
    /// Exposes methods for getting/setting board info
    /// </summary>
    public interface IBoardInfo
    {
        void Clear();
        void Apply();
        void Write();

        string Notes { get; set; }
        int    NotesSize { get; }
        string PendingNotes { get; set; }

        string SerialNumber { get; set; }
        int    SerialNumberSize { get; }
        string PendingSerialNumber { get; set; }

        BoardVersionFormats BoardVersionFormat { get; set; }
        string BoardVersion { get; set; }
        int    BoardVersionSize { get; }
        string PendingBoardVersion { get; set; }

        string FpgaVersion { get; }
        string MinimumFpgaVersion { get; set; }
        string FpgaBuildDate { get; }
        string FpgaDescription { get; }

        ulong FlashID { get; }

        /// <summary>
        /// Obsolete makes each use raise a compiler warning pointing to
        /// ISecureSettings.SerialNumber.
        /// </summary>
        [System.Obsolete("ModuleSerialNumber is not secure -- please use ISecureSettings.SerialNumber")]
        string ModuleSerialNumber { get; set; }
        int MaximumTemperature { get; set; }
        void ResetMaximumTemperature();
        int DefaultMaximumTemperature { get; set; }

        string ModelNumberBackup { get; set; }
        string PendingModelNumberBackup { get; set; }
        int ModelNumberBackupSize { get; }
    }
}
