/*
 * Tests ErrorLog as a queue read highest priority first, and oldest first within a priority.
 * GetFirstItem and ThrowFirstItem both remove what they return. A filter level drops low-priority
 * errors as they are added. A child log's items join the parent's order.
 */
using Keysight.ModularInstruments.Core.Utility;
using Xunit;

namespace Core.Tests.Utility
{
    public class ErrorLogTests
    {
        [Fact]
        public void HighestPriorityComesFirstAndIsThrown()
        {
            var log = new ErrorLog("Module");
            log.AddError(new WarningException("warning"));
            log.AddError(new InvalidParameterException("error"));

            // With Info as the level, the error comes back ahead of the earlier warning and is
            // removed from the log.
            ErrorLogItem first = log.GetFirstItem(ErrorPriorities.Info);
            Assert.Equal(ErrorPriorities.Error, first.Priority);
            Assert.Equal("error", first.Message);
            Assert.Equal(-2147205118, first.ErrorCode);
            Assert.Equal("Module", first.Source);

            var thrown = Assert.Throws<WarningException>(() => log.ThrowFirstItem(ErrorPriorities.Info));
            Assert.Equal("warning", thrown.Message);
            Assert.True(log.IsEmpty);
        }

        [Fact]
        public void LevelsFilterWhatIsKeptAndWhatIsThrown()
        {
            var log = new ErrorLog("Module") { ErrorFilterLevel = ErrorPriorities.Warning };
            log.AddError(new InformationException("dropped"));
            Assert.True(log.IsEmpty);

            log.AddError(new WarningException("kept"));
            // Asked for at Error level, the warning is neither thrown nor removed, so it is still
            // found at Warning level.
            log.ThrowFirstItem(ErrorPriorities.Error);
            Assert.Null(log.GetFirstItem(ErrorPriorities.Error));
            Assert.Equal("kept", log.GetFirstItem(ErrorPriorities.Warning).Message);
        }

        [Fact]
        public void ChildItemsTakePartInPriorityThenAgeOrder()
        {
            var instrument = new ErrorLog("Instrument");
            var module = new ErrorLog("Module");
            instrument.AddChild(module);

            module.AddInternalError("older");
            instrument.AddError(new InvalidParameterException("newer"));
            instrument.AddError(new WarningException("warning"));
            Assert.False(module.IsEmpty);

            // Both errors share a priority, so the older child item comes first and is removed
            // from the child log.
            Assert.Equal("older", instrument.GetFirstItem(ErrorPriorities.Info).Message);
            Assert.True(module.IsEmpty);
            Assert.Equal("newer", instrument.GetFirstItem(ErrorPriorities.Info).Message);
            Assert.Equal("warning", instrument.GetFirstItem(ErrorPriorities.Info).Message);
            Assert.Null(instrument.GetFirstItem(ErrorPriorities.Info));
        }
    }
}
