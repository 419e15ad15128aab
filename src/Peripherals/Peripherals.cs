using System;
using System.Drawing;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Peripherals
{
    //*****************************************************************************

    #region Core Peripheral Definitions

    #region Abstract Peripheral
    /// <summary>
    /// This is an abstract implementation of the IPeripheralApi interface, which built-in peripherals can sub-class to assist with implementation.
    /// </summary>
    public abstract class AbstractPeripheral : IPeripheralApi
    {
        ///<inheritdoc/>
        public string Name
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public abstract void Initialize(bool IsPowerOn);
        
        /// <inheritdoc/>
        public virtual void Initialize()
        { 
            Initialize(false);
        }

        /// <inheritdoc/>
        public bool IsInitialized
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public virtual bool Test(out string Description)
        {
            Description = "NOP";
            return true;
        }

        ///<inheritdoc/>
        public virtual int Read(int Offset)
        {
            // An offset out of range, a missing register set or a null register reads as 0 rather
            // than throwing.
            if (Offset >= 0 && RegisterSet != null && RegisterSet.Registers != null && Offset < RegisterSet.Registers.Length && RegisterSet.Registers[Offset] != null)
            {
                return RegisterSet.Registers[Offset].Read32();
            }
            return 0;
        }

        ///<inheritdoc/>
        public virtual void Write(int Offset, int Value)
        {
            // Writes that fail the same checks as Read are silently dropped.
            if (Offset >= 0 && RegisterSet != null && RegisterSet.Registers != null && Offset < RegisterSet.Registers.Length && RegisterSet.Registers[Offset] != null)
            {
                RegisterSet.Registers[Offset].Write32(Value);
            }
        }

        /// <summary>
        /// This optional field can be passed in the constructor to allow the built-in peripheral sub-class to use built-in Register read and write implementations.
        /// </summary>
        protected IRegisterSet RegisterSet
        {
            get;
            private set;
        }


        /// <summary>
        /// This constructor does not take any initialization parameters, and set the name of the new peripheral instance to be the same as the class name.
        /// </summary>
        protected AbstractPeripheral() {
            // GetType() returns the runtime subclass, so the default name is the concrete class
            // name.
            Name = GetType().Name;
        }

        
        /// <summary>
        /// This constructor takes just a peripheral name.
        /// </summary>
        /// <param name="name"></param>
        protected AbstractPeripheral(string name)
        {
            Name = name;
        }

        
        /// <summary>
        /// This constructor takes a name and an optional register set object.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="registerSet"></param>
        protected AbstractPeripheral(string name, IRegisterSet registerSet)
        {
            Name = name;
            RegisterSet = registerSet;
        }
    }
    #endregion

    //*****************************************************************************

    #region Core Peripheral Manager
    /// <summary>
    /// Although the <see cref="IPeripheralManager"/> interface is rather trivial, this class provides a simple
    /// default implementation for that manager enabling driver developers to get peripheral manager functionality
    /// without having to incur the cost of design an implementation of their own.
    /// </summary>
    public class CorePeripheralManager : IPeripheralManager
    {
        /// <summary>
        /// This constructor takes a list of initial built-in peripherals and an optional list of non-built-in memory blocks to 
        /// set the basis of the peripheral manager.
        /// </summary>
        /// <param name="peripherals"></param>
        /// <param name="memoryBlocks"></param>
        public CorePeripheralManager(IPeripheralApi[] peripherals, IMemoryBlock[] memoryBlocks)
        {
            Peripherals = peripherals;
            MemoryBlocks = memoryBlocks;
        }

        /// <inheritdoc/>
        public Int32 PeripheralCount
        {
            // A null array counts as zero peripherals.
            get { if (Peripherals != null) { return Peripherals.Length; } return 0; }
        }

        /// <inheritdoc/>
        public String GetPeripheralName(Int32 Index)
        {
            // An invalid index or a null slot returns an empty string, not an exception.
            if (Peripherals != null && Index >= 0 && Index < Peripherals.Length && Peripherals[Index] != null)
            {
                return Peripherals[Index].Name;
            }
            return String.Empty;
        }

        /// <inheritdoc/>
        public IPeripheralApi[] Peripherals
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public Int32 MemoryBlockCount
        {
            get { if (MemoryBlocks != null) { return MemoryBlocks.Length; } return 0; }
        }

        /// <inheritdoc/>
        public String GetMemoryBlockName(Int32 Index)
        {
            if (MemoryBlocks != null && Index >= 0 && Index < MemoryBlocks.Length && MemoryBlocks[Index] != null)
            {
                return MemoryBlocks[Index].Name;
            }
            return String.Empty;
        }

        /// <inheritdoc/>
        public IMemoryBlock[] MemoryBlocks
        {
            get;
            protected set;

        }
    }
    #endregion

    //*****************************************************************************

    #region Simple LED Core Peripheral
    /// <summary>
    /// This class handles the specifics of blink tracking and LED API implantation.  It utilizes
    /// a thread internally to handle the status transitions and provides a dispose method to
    /// provide the cleanup necessary to ensure that we close this thread object.
    /// </summary>
    /// <seealso cref="ILedApi"/>
    public class SimpleLedApi : ILedApi, IDisposable
    {
        /// <summary>
        /// All three colour fields share the red field's lock object, so Apply, Write and the blink
        /// thread serialize on it. The code assumes the three fields share one register resource.
        /// </summary>
        private readonly object mResource;
        private readonly IBitField mRed;
        private readonly IBitField mGreen;
        private readonly IBitField mBlue;
        private ThreadWrapper mBlinkThread;
        private readonly ColorConverter mColorConverter = new ColorConverter();

        /// <summary>
        /// This constructor applies default values to the remaining settings.  The color is 
        /// set to black, the intensity mode is set to continuous, and the cycle time is set to 
        /// 1000 milliseconds.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        public SimpleLedApi(string name, IBitField red, IBitField green, IBitField blue)
        {
            Name = name;
            mRed = red;
            mGreen = green;
            mBlue = blue;
            mResource = red.Resource;

            LedColor = Color.Black;
            IntensityMode = LedIntensityMode.Continuous;
            CycleTimeMilliseconds = 1000;

            // The stopwatch is static and shared. Starting it again is a no-op, so every instance
            // measures from the time the first one was built, which keeps blinking LEDs in phase.
            mReferenceTime.Start();
        }

        /// <inheritdoc/>
        public String Name { get; set; }

        /// <inheritdoc/>
        public virtual string ColorName
        {
            get { return LedColor.Name; }
            set
            {
                object color = mColorConverter.ConvertFromString(value);
                if (color == null)
                {
                    throw new InvalidParameterException(String.Format("Invalid color name, '{0}'", value));
                }
                LedColor = (Color)color;
            }
        }

        /// <inheritdoc/>
        public LedIntensityMode IntensityMode { get; set; }

        /// <inheritdoc/>
        public UInt32 CycleTimeMilliseconds { get; set; }

        /// <inheritdoc/>
        public virtual void Apply()
        {
            // The blink thread is created lazily on the first cyclic Apply and is reused
            // afterwards. Signal wakes it so that a new mode or period takes effect at once.
            lock (mResource)
            {
                Write(LedColor);
                
                if (IntensityMode == LedIntensityMode.Cyclical)
                {
                    if (mBlinkThread == null)
                    {
                        mBlinkThread = new ThreadWrapper(Blink) { Name = String.Format("BlinkFor{0}", Name) };
                        mBlinkThread.Start();
                    }
                    mBlinkThread.Signal();
                }
            }
        }

        /// <summary>
        /// The color the LED displays.  Each color component ranging from 0 to 255 is mapped proportionally onto the 
        /// range of intensity definable by the corresponding bit field.
        /// </summary>
        protected Color LedColor { get; set; }

        /// <summary>
        /// This method is what the target instrument driver uses to map the desired LED colors to register bit fields and into 
        /// persisted states.
        /// </summary>
        /// <param name="value"></param>
        protected virtual void Write(Color value)
        {
            lock (mResource)
            {
                // Size is the field's width in bits. The divisor scales 0-255 onto that width:
                // with a 4-bit field, 256>>4 = 16, so 255/16 = 15. Sizes above 8 make the divisor
                // 0 and the division throw.
                int divisor = 256 >> mRed.Size;
                mRed.Value = value.R / divisor;

                divisor = 256 >> mGreen.Size;
                mGreen.Value = value.G / divisor;

                divisor = 256 >> mBlue.Size;
                mBlue.Value = value.B / divisor;

                //The API for mapping the data to the register set and writing the data to the register interface is consistent
                mBlue.Apply(false);
            }
        }


        //NOTE:  Using the Microsoft Stopwatch class to ensure that all instances
        //of the SimpleLed object are synchronized to the same reference time
        
        private static readonly System.Diagnostics.Stopwatch mReferenceTime = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// This method implements the blinking functionality for the LED.  This object assigns a thread level task that executes this task.  When the object
        /// is exited, the object handles the exception thrown by the thread to exit the method properly.  The thread monitors the blink rate of the 
        /// LED instance and  adjusts the LED blink period as the user modifies the parameters through the blink properties.
        /// </summary>
        protected void Blink() {
            // throw the first task into the wait queue, signal will return up to get the first task execution processed into this method
            int blinkRateMs = -1;
            // The wait timeout starts at -1 and is the milliseconds until the next edge. The loop
            // ends when WaitForSignal returns 0.
            while ((int)mBlinkThread.WaitForSignal(blinkRateMs) != 0) {
                try {
                    //apply the blinking behavior
                    if (IntensityMode == LedIntensityMode.Cyclical) {
                        //variable records idle time (i.e. no intensity) and active time (i.e. full color intensity) of the cycle
                        bool isIdleTime;

                        // The phase within the cycle comes from the shared clock. A
                        // CycleTimeMilliseconds of 0 throws here, and the catch below swallows it.
                        long idleTime = mReferenceTime.ElapsedMilliseconds % CycleTimeMilliseconds;

                        //the amount of time spent in idle is half of the cycle time
                        UInt32 totalIdleTimeMilliseconds = CycleTimeMilliseconds >> 1;

                        //determine idle vs active time with idle starting at 0
                        if (idleTime > totalIdleTimeMilliseconds) {
                            isIdleTime = true;
                            //invert the count to ensure tht we wait as long as possible to finish the cycle
                            blinkRateMs = (int)(CycleTimeMilliseconds - idleTime);
                        } else {
                            isIdleTime = false;
                            //determine the number of ms left to wait to achieve active state idle state
                            blinkRateMs = (int)(totalIdleTimeMilliseconds - idleTime);
                        }


                        //if our blink rate time in milliseconds is within 25 ms, or 10 percent, whichever is smaller, of our cycle period, 
                        //we will try to average the blink time with the circle time, this is our duty cycle correction method.
                        uint edgeDutyCycleCorrectionTime = (uint)Math.Min(25, CycleTimeMilliseconds / 10);
                        if (blinkRateMs < edgeDutyCycleCorrectionTime) {
                            isIdleTime = !isIdleTime;
                            blinkRateMs += (int)totalIdleTimeMilliseconds;
                        }
                        
                        // Despite its name, isIdleTime true shows the colour and false shows
                        // black.
                        Write(isIdleTime ? LedColor : Color.Black);
                    } else {
                        blinkRateMs = -1;
                        //cycle is constant, so we just write the value.  This is used with the constant option, or if an old call to set the color is used to change color
                        //during cyclic behavior, but with the cycle turned off.  In some functional implementations, the color assignment is accomplished by changing the blink cycle, and
                        //turning the cycle off.  This engages the discrete code line by calling write and applying the color change to that state.
                        Write(LedColor);
                    }
                } catch { 
                }

            }//end while dirty
        }

        /// <inheritdoc/>
        public void Dispose() {
            //handle disposal of blink call
            Dispose(true);

            //no finalization is needed once the object has been disposed
            GC.SuppressFinalize(this);
        }//end dispose

        /// <summary>
        /// This is the protected overloaded method.  This handles the exit of the object along with disposal of resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) {
            //check the continous disposing variable
            if (disposing) {
                //if our blink thread isn't null, then we stop blinking and exit the thread
                if (mBlinkThread != null) {
                    // Switching to Continuous first means any blink pass still running writes the
                    // steady colour. Exit then waits up to 5000 ms for the thread.
                    IntensityMode = LedIntensityMode.Continuous;
                    mBlinkThread.Exit(5000);
                    mBlinkThread = null;
                }//end mblinkthread
            }//end disposing
        }//end SimpleLED Dispose


    }//end SimpleLED
    #endregion

    #endregion
}
