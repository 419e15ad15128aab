/*
 * Formats each event as one line holding its level, the time since the first event this layout
 * formatted, the time since the previous event, and then the message or the text produced by a
 * renderer for its tag. The start and previous timestamps and the StringBuilder are kept between
 * calls, so each call changes shared state and calls must not overlap.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.Utility.Log.Layouts
{
    [Obfuscation(Exclude = true)]
    internal class RegLayout : AbstractLayout
    {
        /// <summary>
        /// long.MinValue means no event has been formatted yet; the first event sets both fields to
        /// its own timestamp, so its total time and its delta are both zero.
        /// </summary>
        protected long mTprevious = long.MinValue;
        protected long mTstart = long.MinValue;

        public override void Format(TextWriter writer, LoggingEvent logEvent, char specialFormating)
        {
            // The caller's formatting character is used as the column separator; AbstractAppender
            // supplies a space by default.
            char sep = specialFormating;
            if (logEvent == null)
                throw new ArgumentNullException("logEvent");
            if(mTstart == long.MinValue)
            {
                mTprevious = logEvent.Timestamp;
                mTstart = mTprevious;
            }

            // Argument {1} appears twice, so the separator is written on both sides of the dash.
            // The level's description is right-aligned in 7 characters.
            writer.Write("[{0,7}] {1} - {1}", Description.GetAttribute(logEvent.Level), sep);

            // A string message is used as a composite format string with Tag as its only argument,
            // so any "{0}" inside it is replaced by the tag.
            if (logEvent.Message is string)
            {
                writer.Write(GenerateTimeString(logEvent.Timestamp, sep));
                writer.Write(sep);
                writer.Write(logEvent.Message as string, logEvent.Tag);
            }
            else
            {
                IRenderer renderer;
                // The renderer is chosen by the type of the Tag, not of the Message. A
                // RegisterLoggingEvent also shows the description of its Operation between the
                // time columns and the rendered text.
                if (LogManager.TryFindRenderer(logEvent.Tag.GetType(), out renderer))
                {
                    var rle = logEvent as RegisterLoggingEvent;
                    if (rle != null)
                        writer.Write("{0} {1} {2} {3}", GenerateTimeString(logEvent.Timestamp, sep), sep, Description.GetAttribute(rle.Operation), renderer.Render(logEvent.Message, logEvent.Tag));
                    else
                        writer.Write("{0} {1} {2}", GenerateTimeString(logEvent.Timestamp, sep), sep, renderer.Render(logEvent.Message, logEvent.Tag));
                }
                else
                {
                    writer.Write("{0} {1} {2}", GenerateTimeString(logEvent.Timestamp, sep), sep, logEvent.Message);
                }
            }
            writer.WriteLine();
        }

        private readonly StringBuilder mSout = new StringBuilder();
        /// <summary>
        /// The StringBuilder is reused on every call and cleared first, so the returned string must
        /// be taken before the next call.
        /// </summary>
        private string GenerateTimeString(long timestamp, char delim)
        {
            mSout.Length = 0;
            // Total seconds since the first event, shown right-aligned in 10 characters with six
            // decimals.
            Double time = HiPerfTimer.ElapsedTime(mTstart, timestamp);
            mSout.Append(string.Format("{0,10:##0.000000} s {1}", time, delim));
            // GetElapsedTime also moves mTprevious forward, so this method must run exactly once
            // per event; each branch of Format calls it once.
            Double elapsed = this.GetElapsedTime(timestamp);
            // The delta's unit is chosen by its size. For example, 0.0025 s is not below 0.001 but
            // is below 1, so it prints as "2.5 mS".
            if (elapsed < 0.000001)
            {
                mSout.Append(string.Format("{0,7:####0} nS ",(elapsed * 1000000000)));
            }
            else if (elapsed < 0.001)
            {
                mSout.Append(string.Format("{0,7:##0.0} uS ",(elapsed * 1000000)));
            }
            else if (elapsed < 1)
            {
                mSout.Append(string.Format("{0,7:##0.0} mS ",(elapsed * 1000)));
            }
            else if (elapsed < 10)
            {
                mSout.Append(string.Format("{0,7:0.0##} s  ",(elapsed)));
            }
            else if (elapsed < 100)
            {
                mSout.Append(string.Format("{0,7:#0.00} s  ", (elapsed)));
            }
            else if (elapsed < 1000)
            {
                mSout.Append(string.Format("{0,7:##0.0} s  ", (elapsed)));
            }
            else
            {
                mSout.Append(string.Format("{0,7:####0} s  ", (elapsed)));
            }
            return mSout.ToString();
        }

        /// <summary>
        /// Returns the seconds since the previous event and records this timestamp as the new
        /// previous one.
        /// </summary>
        private Double GetElapsedTime(long timestamp)
        {
            Double time = HiPerfTimer.ElapsedTime(mTprevious, timestamp);
            mTprevious = timestamp;
            return time;
        }
    } 
}
