using System;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An exception class representing error where the file type is not correctly recognized by the routine
    /// requested. This may mean an invalid file type was provided as the argument or the file is corrupt.
    /// </summary>
    public class FileTypeNotRecognizedException : COMException
    {
        /// <summary>
        /// The no argument version of the constructor.
        /// </summary>
        public FileTypeNotRecognizedException()
        {
            // All three overloads must set the same code; otherwise a default or message-only
            // instance carries the base default.
            HResult = -2147205109;
        }

        /// <summary>
        /// The constructor accepting an argument for the message.
        /// </summary>
        public FileTypeNotRecognizedException(string msg) : base(msg) 
        {
            HResult = -2147205109;
        }

        /// <summary>
        /// The constructor accepting a message argument and an inner exception.
        /// </summary>
        public FileTypeNotRecognizedException(string msg, Exception inner) : base(msg, inner) 
        {
            HResult = -2147205109;
        }
    }
}
