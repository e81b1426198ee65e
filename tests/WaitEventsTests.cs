/*
 * Checks WaitEvents with two auto-reset events registered under EXIT and CANCEL. A set event is
 * reported once by WaitForEvent, and the following short wait gives TIMEOUT. An event that is set
 * and then reset is not reported at all.
 */
using System.Threading;
using Xunit;

namespace DrabeRia.Libs.Tests
{
    public class WaitEventsTests
    {
        private readonly WaitEvents events = new WaitEvents();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with both events
        /// unsignalled.
        /// </summary>
        public WaitEventsTests()
        {
            this.events.AddEvent((int)EventTypes.EXIT, new AutoResetEvent(false));
            this.events.AddEvent((int)EventTypes.CANCEL, new AutoResetEvent(false));
        }

        [Theory]
        [InlineData(EventTypes.EXIT)]
        [InlineData(EventTypes.CANCEL)]
        public void WaitGivesTheSetEventOnce(EventTypes set)
        {
            this.events.SetEvent(set);

            Assert.Equal(set, this.events.WaitForEvent(1000));
            // The event was consumed by the first wait, so 50 ms is enough to see TIMEOUT rather
            // than the same event again.
            Assert.Equal(EventTypes.TIMEOUT, this.events.WaitForEvent(50));
        }

        [Fact]
        public void ResetEventIsNotSeen()
        {
            this.events.SetEvent(EventTypes.EXIT);
            this.events.SetEvent(EventTypes.CANCEL);
            // Only CANCEL stays signalled, so the first wait must return CANCEL and the second
            // must time out.
            this.events.ReSetEvent(EventTypes.EXIT);

            Assert.Equal(EventTypes.CANCEL, this.events.WaitForEvent(1000));
            Assert.Equal(EventTypes.TIMEOUT, this.events.WaitForEvent(50));
        }
    }
}
