using Keysight.ModularInstruments.PeerToPeer;

using System.Reflection;
using System.Runtime.InteropServices;

namespace Keysight.ModularInstruments.Core.PeerToPeer
{
    /// <summary>
    /// Simple peer to peer arguments allow read/write registers from peer
    /// </summary>
    [ComVisible( true )]
    [Obfuscation( Exclude = true )]
    public interface ISimplePeerToPeerArgs : IPeerToPeerArgs
    {

        string Memory
        {
            get;
            set;
        }

        long Address
        { 
            get; 
            set;
        }

        /// <summary>
        /// Results is an object array, so each value arrives boxed and callers cast every element.
        /// </summary>
        object[] Results { get; set; }

    }

}
