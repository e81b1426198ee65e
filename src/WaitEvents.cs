/*
 * Holds two AutoResetEvent slots and waits on both together, reporting which one fired as an
 * EventTypes value, or TIMEOUT.
 */
using System.Threading;

namespace DrabeRia.Libs {
    public class WaitEvents {
        private AutoResetEvent[] waitEvents;

        public WaitEvents() {
            this.waitEvents = new AutoResetEvent[2];
        }

        public void AddEvent(int eventId, AutoResetEvent exitEvent) {
            waitEvents[eventId] = exitEvent;
        }

        /// <summary>
        /// WaitAny needs both slots filled by AddEvent first. The index of the signalled slot is
        /// cast straight to EventTypes, so AddEvent ids share that numbering.
        /// </summary>
        public EventTypes WaitForEvent(int millisecondsTimeout = Timeout.Infinite) {
            int iWaitEvent = WaitHandle.WaitAny(this.waitEvents, millisecondsTimeout);
            if (WaitHandle.WaitTimeout == iWaitEvent)
                return EventTypes.TIMEOUT;
            else
                return (EventTypes)iWaitEvent;
        }

        public void SetEvent(EventTypes eventId) {
            waitEvents[(int)eventId].Set();
        }
        public void ReSetEvent(EventTypes eventId) {
            waitEvents[(int)eventId].Reset();
        }
    }
}
