using System;
using System.Collections.Generic;
using System.IO;

using Keysight.ModularInstruments.Core.Events;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Instrument
{
    /// <summary>
    /// Holds the active fixture-loss table, a cache of loaded tables keyed by name, and the last
    /// flatness list computed from the active table.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
	public class FixtureLossTable : IFixtureLoss
	{
		#region Constants

        /// <summary>
        /// Each event must have a name, this is the name of the power change event
        /// </summary>
		public const string POWER_CHANGE = "Power Change";

		#endregion

		#region FrequencyOffsetPair Class
		
		/// <summary>
		/// Internally, each entry of the fixture loss table is stored in a frequency/offset pair.
		/// Tables can have entries at arbitrary frequency points.
		/// </summary>
		private class FrequencyOffsetPair
		{
			/// <summary>
			/// Pairs are immutable once built, so a cached list and the active list can share the
			/// pairs themselves.
			/// </summary>
			internal FrequencyOffsetPair(double f, double p)
			{
				Frequency	= f;
				Offset		= p;
			}

			internal FrequencyOffsetPair(FrequencyOffsetPair pair)
			{
				Frequency	= pair.Frequency;
				Offset		= pair.Offset;
			}

			internal double Frequency	{ get; private set; }
			internal double Offset		{ get; private set; }
		}

		#endregion
		
		#region Private Data Members

		/// <summary>
		/// Map table identification to fixture loss table
		/// </summary>
		private readonly Dictionary<string, IList<FrequencyOffsetPair>> mTableCache = new Dictionary<string, IList<FrequencyOffsetPair>>();

		private bool											mEnabled;
        /// <summary>
        /// A pair of frequency/attenuation points ordered by frequency.
        /// This is the active fixture loss table.
        /// </summary>
		private IList<FrequencyOffsetPair>						mActivePowerTable = new List<FrequencyOffsetPair>(100);

        /// <summary>
        /// We may download power table to many devices, so it is useful to maintain the power table ID (the file name)
        /// </summary>
	    private string											mIdentification = string.Empty;

        /// <summary>
        /// Used in calculating flatness lists for pregenerated waveforms.
        /// This member contains the start frequency of the last flatness list calculated.
        /// </summary>
		private double											mLastListStartFrequency;

        /// <summary>
        /// Used in calculating flatness lists for pregenerated waveforms.
        /// This member contains the frequency step of the last flatness list calculated.
        /// </summary>
		private double											mLastListFrequencyStep;

        /// <summary>
        /// Used in calculating flatness lists for pregenerated waveforms.
        /// This member contains the number of points of the last flatness list calculated.
        /// </summary>
		private int												mLastListNumPoints;

        /// <summary>
        /// Used in calculating flatness lists for pregenerated waveforms.
        /// This member contains the carrier frequency of the last flatness list calculated.
        /// </summary>
		private double											mLastListCarrierFrequency;

        /// <summary>
        /// Validation flag indicating whether the last flatness list is valid.
        /// When true the last list is used, when false a new list is calculated.
        /// </summary>
		private bool											mValidLastList;

        /// <summary>
        /// This member holds the calculated flatness list.
        /// </summary>
		private DspLib.Complex[]								mLastFlatnessList;

		#endregion
		
		#region Public Events

		public delegate void ChangedEventHandler (IModule module, CoreHardwareEventArgs args);
		public event		 ChangedEventHandler ChangedEvent;

		#endregion

		#region Private Methods

		/// <summary>
		/// Event handler to fire if a fixture loss table value changes
		/// </summary>
		/// <param name="args"></param>
		private void OnChangedEvent(IModule module, CoreHardwareEventArgs args)
		{
		    if(ChangedEvent != null)
		    {
                ChangedEvent(module, args);
		    }
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets/Sets the enabled flag for the FixtureLossTable.  To Compensation for module 
        /// attenuation including fixture losses, set the Enabled flag to true.  When enabled the
        /// module will calculate new module attenuation values and use the module fixture loss values 
        /// to compensate for any system settling losses.
		/// </summary>
		public bool Enabled
		{
			get 
			{ 
				return mEnabled;
			}
		
			set
			{
				// The change event fires only on a real transition; setting the same value again
				// raises nothing.
				bool eventTest = (value != mEnabled);
            
				mEnabled = value;
                
				if (eventTest)
                {
                    OnChangedEvent(null, new CoreHardwareEventArgs(CoreHardwareEventTypes.FilterSettingsChanged, POWER_CHANGE));
                }
			}
		}

 
		/// <summary>
		/// Gets/Sets the HasChanged flag for the FixtureLossTable.  This is primarily used
		/// for quickly determing if the fixture loss table has changed between calibrations
		/// done in the driver.
		/// </summary>
		public bool HasChanged { get; set; }

		#region IFixtureLoss Implemention

		/// <summary>
		/// The string identity of the power loss table is settable.  The
		/// get accessor will return the string that was used to uniquely
		/// identify the current table.  If the table was loaded via a call to
		/// the IFixtureLoss.Load() member, this method will return the identification
		/// stored in the loaded file.  
		/// </summary>
		public string TableName
		{
		  get { return mIdentification; }

		  set 
		  {
              IList<FrequencyOffsetPair> table = null;
              // Only names already cached by Load or SetTable can be selected. A null name makes
              // the dictionary lookup throw rather than reach the error below.
              if (mTableCache.TryGetValue(value, out table))
              {
                  // HasChanged is set only when switching to a different name. Re-selecting the
                  // current table leaves it false.
                  HasChanged = (mIdentification != value);
              
                  // The cached list is copied because Load and SetTable clear the active list in
                  // place. Sharing it would wipe the cached entry too.
                  mActivePowerTable = new List<FrequencyOffsetPair>(table);
                  mValidLastList = false;
                  
                  mIdentification = value;
                  
                  if (Enabled)
                  {
                      OnChangedEvent(null, new CoreHardwareEventArgs(CoreHardwareEventTypes.FilterSettingsChanged, POWER_CHANGE));
                  }
              }
              else
              {
                  throw new InvalidParameterException(string.Format("The fixture loss table {0} is not loaded, unable to set as the active table", value));
              }
          }
        }

        /// <summary>
        /// This method will return the interpolated offset balue at the requested frequency using 
        /// the current fixture loss table in place on the target module.  The FixtureLossTable interface 
        /// provides the ability to load a fixture loss table from a table of constants (i.e. maintained in 
        /// a client resource) as well as from disk. Either way, a unique string identifier must be used to
        /// specify the table.  This string identifier can then be used to quickly switch between tables once
        /// loaded.
        /// </summary>
        /// <param name="Frequency">Frequency in Hz at which the offset is being requested</param>
        /// <returns>true if an offset was calculated from the active table, false if the table is
        /// disabled or empty</returns>
		public bool GetOffset(double Frequency, out double Offset)
		{
			// FixtureLossDisabled is true if we don't have a valid power table.  
			if (Enabled == false || mActivePowerTable.Count == 0)
			{
				Offset = 0;
				return false;
			}
			// performance
			//		1.) If the ripple table has 1 row, we're done
			//		2.) If the ripple table has two rows and the frequency is between these rows, then
			//		    we need to do a simple interpolation and we're done
			//		3.) If the ripple table has two rows and the frequency is between these rows, then
			//		    we need to do a binary search to locate the exact row that corresponds to
			//			the frequency.
			//
			//		Perfomance impact of using # rows / binary search
			//				
			//			# Rows		  Perfomance
			//			---------     ----------
			//				2			1 X
			//			  > 2			log2(# rows) X
			//			  > 3			  
			//


			// Because it is probable that the table will have attenuations of 'as the frequency increases, so does the attenuation'
            // ordering, we can take an inital guess at where the point we're looking for is and it might save us a binary search on the
            // first try
			int minIndex = 0;
			// The search below assumes ascending frequency. SetTable sorts its input, but Load
			// keeps the order found in the file.
			int maxIndex = mActivePowerTable.Count - 1;

			// if the frequency is out of bounds (less than our minimum offset) use the minimum offset
			if (Frequency <= mActivePowerTable[minIndex].Frequency)
			{
				// Below the first row there is no extrapolation: the first offset is held.
				Offset = mActivePowerTable[minIndex].Offset;;
				return true;
			}
			// if the frequency is out of bounds (greater than our minimum offset), use the maximum offset
			else if (Frequency >= mActivePowerTable[maxIndex].Frequency)
			{
				// Above the last row the last offset is held.
				Offset = mActivePowerTable[maxIndex].Offset;;
				return true;
			}
            
			// loop until we find a match or enclosing range
			while (minIndex <= maxIndex)
			{
				// Points within 1 Hz of a row count as an exact match and take that row's offset
				// without interpolating.
				int middleOfRange = (minIndex + maxIndex) / 2;
				
				// if our estimate is near in frequency to our index, just return the offset
				if (Math.Abs(Frequency - mActivePowerTable[middleOfRange].Frequency) < 1.0)
				{
					Offset = mActivePowerTable[middleOfRange].Offset;
					return true;
				}
                
                // if out frequency is less than our guess, look in the lower 'half' of our offset
				if (Frequency < mActivePowerTable[middleOfRange].Frequency)
				{
					maxIndex = middleOfRange - 1;
				}
				else // otherwise go looking for it in the upper half
				{
					minIndex = middleOfRange + 1;
				}
			}
            
			// if we haven't hit a solid match yet, we have to interpolate. We should have two values surrounding what we're looking for

			// make sure that we're pointing at the low row (<Frequency).  If not (likely), move down one row.
			int i = Frequency < mActivePowerTable[minIndex].Frequency ? minIndex - 1 : minIndex;

            // if the two frequency points are just too close to compare, just return the first point
			double fdelta = mActivePowerTable[i+1].Frequency - mActivePowerTable[i].Frequency;
			// Rows closer than 1 Hz are not interpolated between, which avoids dividing by a
			// near-zero span. Otherwise the offset is linear. For example, rows (1 GHz, -1 dB) and
			// (2 GHz, -3 dB) give -2 dB at 1.5 GHz.
			if (Math.Abs(fdelta) < 1.0)
			{
				Offset = mActivePowerTable[i].Offset;
			}
            else
            {
                // calculate a simple delta value for the interpolation against frequency and the associated offset
                double deltaPower = (mActivePowerTable[i+1].Offset-mActivePowerTable[i].Offset) / fdelta;
                // the final result is the offset at the first point plus the calculated delta
                Offset = mActivePowerTable[i].Offset + (Frequency - mActivePowerTable[i].Frequency) * deltaPower;
            }
			
			return true;
		}

		/// <summary>
		/// This method will allow the disk loading of fixture loss tables.  Fixture Loss tables contain
		/// measured changes in signal power vs. frequency.
		/// </summary>
		/// <param name="filePath">File Path/name of fixture loss table file</param>
		/// <returns>A string that can be used to identify the loaded table</returns>
		public string Load(string filePath)
		{
            // save off the current identification
		    string savedIdentification	= mIdentification;
            // The copy must be taken before the Clear below, because Clear empties this same list
            // instance.
            IList<FrequencyOffsetPair> savedIdentificationTable = new List<FrequencyOffsetPair>(mActivePowerTable);
            
            // clear everything and try to load the filepath specified
			mActivePowerTable.Clear();  
			// Any cached flatness list came from the old table, so it is invalidated even if the
			// load fails.
			mValidLastList				= false;

			try
			{
                // we use a file stream and binary reader to load up the fixture loss tables
				using(FileStream fs = new FileStream(filePath, FileMode.Open))
				{
					// The length is read once. The loop then stops exactly at the end of the file.
					long fsLength = fs.Length;

					using(BinaryReader br = new BinaryReader(fs))
					{
						// The name is length-prefixed, in the format BinaryWriter.Write(string)
						// produces in Save.
						mIdentification = br.ReadString(); // save the identification string in the fixture loss table
						
                        // continue reading frequency/offset pairs until we hit the end of the file
                        while(fs.Position < fsLength)
						{
							// A file whose tail is not a whole 16-byte pair throws
							// EndOfStreamException here. The catch below then restores the
							// previous name and table.
							double frequency	= br.ReadDouble();
							double tempOffset	= br.ReadDouble();

							mActivePowerTable.Add(new FrequencyOffsetPair(frequency, tempOffset));
						}
					}
				}

                // the table is now in place and active
				CacheTable(mIdentification, new List<FrequencyOffsetPair>(mActivePowerTable));

                // HasChanged is set even when the loaded name matches the current one.
                HasChanged = true; // note that our table has changed
			}
			catch (Exception ex)
			{
                // On any failure the previous name and rows are restored before the wrapped
                // exception is thrown.
                mIdentification = savedIdentification;
                mActivePowerTable = new List<FrequencyOffsetPair>(savedIdentificationTable);
				throw new FixtureLossTableLoadException("Unable to load fixture loss table", ex);
			}

            // if we're enabled, fire the event that tells us to recalc the attenuation
			if (Enabled)
			{
				OnChangedEvent(null, new CoreHardwareEventArgs(CoreHardwareEventTypes.FilterSettingsChanged, POWER_CHANGE));
			}

            // The returned name comes from the file, not from filePath. Use it with TableName to
            // switch back to this table later.
            return mIdentification;
		}

		/// <summary>
		/// Saves the current fixture loss table to disk.  Note that the HasChanged flag will 
		/// still be set after doing a Save().
		/// </summary>
		/// <param name="filePath">Disk file path/name where you wish to save the fixture loss table</param>
		public void Save(string filePath)
		{
			// An empty table is refused, so a saved file always holds at least one pair after the
			// name.
			if (mActivePowerTable.Count == 0)
			{
				throw new FixtureLossTableSaveException("Unable to save fixture loss table, the table is empty.");
			}
			try
			{
                // we use a file stream and binary writer to lsave fixture loss tables in the same
                // spirit as they were loaded in Load()
				using (FileStream fs = new FileStream(filePath, FileMode.Create))
				{
					using (BinaryWriter bw = new BinaryWriter(fs))
					{
						// The layout is the name followed by frequency/offset doubles in table
						// order, which is exactly what Load reads back.
						bw.Write(mIdentification );

                        // write all of the tables frequency/offset pairs into the file
						foreach (FrequencyOffsetPair pair in mActivePowerTable)
						{
							bw.Write(pair.Frequency);
							bw.Write(pair.Offset);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new FixtureLossTableSaveException ("Unable to save fixture loss table", ex);
			}
		}

        /// <summary>
        /// Sets the active fixture loss table from frequency/offset vectors and caches it under the given name.
        /// </summary>
        /// <param name="tableName">Identification string of the table</param>
        /// <param name="frequency">Frequency vector</param>
        /// <param name="offset">Offset vector</param>
        public void SetTable(string tableName, double[] frequency, double[] offset)
        {
            // check to ensure that we have frequency/offset array lengths that are the same
            if (frequency.Length != offset.Length)
            {
                // These checks run before anything is cleared, so a rejected call leaves the
                // active table untouched.
                throw new FixtureLossBadTableException("The frequency and offset vector lengths are not matched.  Unable to set the Fixture Loss table");
            }   
            // check to ensure that the identification string is not null
            if (string.IsNullOrEmpty(tableName))
            {
                throw new FixtureLossBadTableException("The table identification argument cannot be null or empty.");
            }
            // setup a temporary sorted list
            var tempTable = new SortedList<double, double>(frequency.Length);

            // sort the arrays into the sorted list
            for (int i = 0; i < frequency.Length; ++i)
            {
				// SortedList.Add throws ArgumentException on a duplicate frequency. Because this
				// happens before the Clear below, the old table survives.
				tempTable.Add(frequency[i], offset[i]);
            }

            // clear the current table, set our changed and identification flags
            mActivePowerTable.Clear();
            mValidLastList = false;

            // construct the active table to match the sorted list
            foreach(KeyValuePair<double, double> pair in tempTable)
            {
                mActivePowerTable.Add(new FrequencyOffsetPair(pair.Key, pair.Value));
            }
			mIdentification = tableName;

			// if we're enabled, fire the event that tells us to recalc the attenuation
			if (Enabled)
			{
				OnChangedEvent(null, new CoreHardwareEventArgs(CoreHardwareEventTypes.FilterSettingsChanged, POWER_CHANGE));
			}

			// The cache gets its own copy of the list, so later in-place clears of the active list
			// do not reach it.
			var table = new List<FrequencyOffsetPair>(mActivePowerTable.Count);
			foreach(FrequencyOffsetPair pair in mActivePowerTable)
			{
				table.Add(new FrequencyOffsetPair(pair));
			}

			CacheTable(mIdentification, table);

			// HasChanged is set even when the new rows equal the old ones.
			HasChanged = true;
        }

        /// <summary>
        /// Returns the current fixture loss table's name, frequency/offset table in the the output
        /// parameters below.
        /// </summary>
        /// <param name="tableName">Current fixture loss identifier string</param>
        /// <param name="frequency">Current fixture loss table frequency vector</param>
        /// <param name="offset">Current fixuture loss table offset vectors</param>
        public void GetTable(out string tableName, out double[] frequency, out double[] offset)
        {
            // An empty table is an error here rather than returning zero-length arrays.
            if (mActivePowerTable.Count == 0)
            {
                throw new FixtureLossTableException("The current fixture loss table is empty");
            }
            // resize the supplied frequency/offset pair vectors
            frequency = new double[mActivePowerTable.Count];
            offset = new double[mActivePowerTable.Count];
            // set the values in the frequency/offset vectors
            var i = 0;
            foreach (FrequencyOffsetPair pair in mActivePowerTable)
            {
                frequency[i] = pair.Frequency;
                offset[i] = pair.Offset;
                i += 1;
            }
            // add the current identification string
            tableName = mIdentification;
        }

        /// <summary>
        /// Clears the fixture loss table:  Always do this in your driver dispose or whenever the user is done with the fixture loss table
        /// </summary>
        public void Clear()
        {
            // fixture loss table is no longer enabled
            Enabled = false;  // this will also set the flag to stop the current dataflow

            // clear the pair list
            mActivePowerTable.Clear();
            // The flatness list is invalidated because it was derived from the rows just removed.
            mValidLastList = false;

            // invalidate the last flatness list
            mLastFlatnessList = null;

            // reset the identification string
            mIdentification = string.Empty;
            // This second Clear has no further effect; the list was already emptied above.
            mActivePowerTable.Clear();
            
            HasChanged = true; // note that we have changed
        }

        /// <summary>
        /// This also drops every cached table. Afterwards, setting TableName throws until a table
        /// is loaded or set again.
        /// </summary>
        public void ClearAll()
        {
            Clear();
            mTableCache.Clear();

            HasChanged = true;
        }

        /// <summary>
        /// This method is used to calculate an array or list of offsets used to flatten a waveform
        /// over a range of frequencies.  This is typically used to calculate flatness lists that can
        /// be used to set flatness vectors when pregenerating waveforms.
        /// </summary>
        /// <param name="startFrequency">The starting frequency of the range</param>
        /// <param name="frequencyStep">The delta frequency step size</param>
        /// <param name="rfCarrierFreq">RF carrier frequency (or center frequency manipulation)</param>
        /// <param name="nPoints">Size of flatness vector</param>
        /// <param name="flatnessArray">Output reference parameter array used to contain the flatness points sized to the nPoints argument</param>
        public bool GetOffsetList(double startFrequency, double frequencyStep, double rfCarrierFreq, int nPoints, ref object flatnessArray)
        {
            // Compute the end frequency of the desired table.
            // e.g. If one gives you a start frequency of 2.0 GHz, 
            // a step of 1.0 GHz, and 3 points, one expects the 
            // fixture loss points at 2.0, 3.0, and 4.0 GHz.
            double endFrequency = startFrequency + ((nPoints-1) * frequencyStep);

            // FixtureLossDisabled is true if we don't have a valid power table.  
            if (Enabled == false || mActivePowerTable.Count == 0)
                return false;
            
            // The whole span from start to end must lie inside the table's frequency range, or no
            // list is produced.
            int minIndex = 0;
			int maxIndex = mActivePowerTable.Count - 1;

			// Check if the flatness list will be satisfied by this fixture loss table.
			if( startFrequency  < mActivePowerTable[minIndex].Frequency  ||
                endFrequency    < mActivePowerTable[minIndex].Frequency   )
            {
				// Out-of-range lists return false and leave flatnessArray as the caller passed it.
				return false; // The fixture loss table cannot satisfy the requested list
            }
            // Check if the flatness list will be satisfied by this fixture loss table.
            if( startFrequency  > mActivePowerTable[maxIndex].Frequency ||
                endFrequency    > mActivePowerTable[maxIndex].Frequency   )
            {
				return false; // The fixture loss table cannot satisfy the requested list
            }

            // Last list optimization, it is likely that the same flatness list will be asked for more than once,
            // keep track of the last list in mLastFlatnessList, and return a copy of it if the parameters match
        	if (mValidLastList && mLastFlatnessList != null &&
                Math.Abs(mLastListStartFrequency - startFrequency) < 1.0 &&
				Math.Abs(mLastListFrequencyStep - frequencyStep) < 1.0 &&
                Math.Abs(mLastListCarrierFrequency - rfCarrierFreq) < 1.0 &&
                mLastListNumPoints == nPoints)
        	{
                // The stored list is reused when start and step each match within 1 Hz and the
                // point count is equal. The carrier frequency must also match within 1 Hz.
                flatnessArray = mLastFlatnessList;
        		return true;
        	}
            
            // A caller array of the right length is reused. Any non-null value that is not a
            // DspLib.Complex[] makes this cast throw.
            if(flatnessArray == null || ((DspLib.Complex[])flatnessArray).Length != nPoints)
            {
                // Allocate a position offset list, one per step,
                // we'll convert this to a power ratio list below
                flatnessArray = new DspLib.Complex[nPoints];   
            }

            // validate our carrier frequency
            if (rfCarrierFreq < startFrequency || rfCarrierFreq > endFrequency)
            {
                // simply average the frequency span
                rfCarrierFreq = (startFrequency + endFrequency) / 2;
            }
            
            // Because it is probable that the table will have attenuations contained in it 'as the frequency increases, so does the attenuation',
            // we can take an inital guess at where the point we're looking for is and it might save us a binary search on the
            // first try

            // loop until we find a match or enclosing range
            // We're finding the range that the start frequency falls in within
            // the uploaded fixture loss table rows.
            while (minIndex <= maxIndex)		
            {
                // This finds the row at or near startFrequency. The loop below corrects an index
                // that lands one row too high.
                int middleOfRange = (minIndex + maxIndex) / 2;

                // if our estimate is near in frequency to our index, use that index
                if (Math.Abs(startFrequency - mActivePowerTable[middleOfRange].Frequency) < 1.0)
                {
                    minIndex = middleOfRange;
                    break;
                }
                // if out frequency is less than our guess, look in the lower 'half' of our offset
                if (startFrequency < mActivePowerTable[middleOfRange].Frequency)
                {
                    maxIndex = middleOfRange - 1;
                }
                else // otherwise go looking for it in the upper half
                {
                    minIndex = middleOfRange + 1;
                }
            }

            // Find the nPoints spanning carrier offset to base carrier:
            bool offsetCalibrated = false;
            // If no row pair brackets the carrier, normOffset stays 0 and the list is not
            // normalized.
            double normOffset = 0; //initialize the normalize offset value, this is what will be subtracted before flatness vector is applied.

            for (int i = 0; i < nPoints; i++)
            {
                // Init the imaginary part of the flatness my setting it to zero:
                ((DspLib.Complex[])flatnessArray)[i].im = 0.0;
                
                // this is our wanted loop frequency
                double computeFrequency = startFrequency + ((double)i * frequencyStep);

                // if our min index is above the frequency we're looking for:
                // handle this case since the index above wasn't precise
                if (mActivePowerTable[minIndex].Frequency > computeFrequency)
                {
                    // Steps down one row so that minIndex sits at or below the point being
                    // computed.
                    minIndex--;
                }
                // The interpolation span is always two adjacent rows.
                maxIndex = minIndex + 1;

                // interpolate between our two power points and subtract the power corresponding to the carrier frequency
                // Check at each point if the carrier frequency is between min and max index
                if (offsetCalibrated == false)
                {
                    // The carrier is resolved only once, the first time a row pair reaches it, and
                    // then stays fixed.
                    if (Math.Abs(mActivePowerTable[minIndex].Frequency - rfCarrierFreq) < 1.0)
                    {
                        // Special case when minIndex falls on the carrier frequency
                        normOffset = mActivePowerTable[minIndex].Offset;
                        offsetCalibrated = true;
                    }
                    else if (mActivePowerTable[minIndex].Frequency < rfCarrierFreq &&
                                mActivePowerTable[maxIndex].Frequency > rfCarrierFreq)
                    {
                        // Calibration table points on either side of rf carrier frequency
                        double fdeltaC = mActivePowerTable[maxIndex].Frequency - mActivePowerTable[minIndex].Frequency;
                        double foffsetC = rfCarrierFreq - mActivePowerTable[minIndex].Frequency;
                        // the final result is the offset at the first point plus the calculated delta
                        normOffset = (mActivePowerTable[maxIndex].Offset - mActivePowerTable[minIndex].Offset) * foffsetC / fdeltaC + mActivePowerTable[minIndex].Offset;
                        offsetCalibrated = true;
                    }
                }
                double fdelta = mActivePowerTable[maxIndex].Frequency - mActivePowerTable[minIndex].Frequency;
                double foffset = computeFrequency - mActivePowerTable[minIndex].Frequency;
                // Within 1 Hz of the lower row, or across a span under 1 Hz, that row's offset is
                // used directly instead of dividing.
                if (Math.Abs(fdelta) < 1.0 || Math.Abs(foffset) < 1.0)
                {
                    // set the current list to the minimum index of the table.  We're close close enough to it
                    ((DspLib.Complex[])flatnessArray)[i].re = mActivePowerTable[minIndex].Offset;
                }
                else
                {
                    // Store the interpolated flatness offset at this computed index
                    ((DspLib.Complex[]) flatnessArray)[i].re = (mActivePowerTable[maxIndex].Offset - mActivePowerTable[minIndex].Offset) * foffset / fdelta + mActivePowerTable[minIndex].Offset;
                    // Moves the row pair forward so it brackets the next point. No advance is made
                    // after the last point.
                    if (i < nPoints - 1)
                    {
                        computeFrequency = computeFrequency + frequencyStep;  //get the next compute frequency so we can increment the index if needed
                        while (mActivePowerTable[maxIndex].Frequency < computeFrequency)
                        {
                            maxIndex++;
                            // Running past the last row gives false. flatnessArray may then be
                            // partly filled, and the stored list is left unchanged.
                            if (maxIndex >= mActivePowerTable.Count)
                                return false;
                        }
                        // minIndex trails maxIndex by one, so the next point interpolates inside
                        // this bracket.
                        minIndex = maxIndex - 1;
                    }
                }
            }
            // at this point, the flatnessArray holds a list of positional offsets.  We need a list of power ratios
            for (int i = 0; i < nPoints; i++)
            {
                // convert our calculated offset to a power ratio
                ((DspLib.Complex[])flatnessArray)[i].re = Math.Pow(10, (((DspLib.Complex[])flatnessArray)[i].re - normOffset) / 20.0);
            }

            // store the last flatness list
			mLastListStartFrequency	= startFrequency;
			mLastListFrequencyStep	= frequencyStep;
			mLastListNumPoints		= nPoints;
			mLastListCarrierFrequency	= rfCarrierFreq;
            // A clone is stored, so later writes by the caller to flatnessArray do not change the
            // stored list.
            mLastFlatnessList		= ((DspLib.Complex[]) flatnessArray).Clone() as DspLib.Complex[];  
			mValidLastList			= true;

			return true;
        }
        #endregion

		#endregion

		#region Private Methods

		private void CacheTable(string key, IList<FrequencyOffsetPair> table)
		{
			// Caching under an existing name replaces that entry.
			if (mTableCache.ContainsKey(key))
			{
				mTableCache.Remove(key);
			}

			mTableCache.Add(key, table);
		}

		#endregion

	}
}
