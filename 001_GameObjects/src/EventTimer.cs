/*
 * Runs delegates after a delay, counting each one down by the seconds passed to Animate. AddEvent
 * only queues into NewEvents, and queued events join the active list at the start of the next
 * Animate, so an event added from inside a callback is not counted down in the pass that added it.
 * Holder objects are pooled in RecycledEvents, and Animate swaps Events and Keepers instead of
 * building a new list.
 */
using Utilities;

namespace GameObjects
{
    public class EventTimer
    {
        private const int InitialSize = 10;
        #region TimeEvent
        private class TimeEvent
        {
            public EventTimerElapsedDelegateF Event;
            public float Time;
        }
        #endregion
        /// <summary>
        /// Active events; after each Animate it holds only those with time left.
        /// </summary>
        private ExtendableArray<TimeEvent> Events;
        private ExtendableArray<TimeEvent> NewEvents;
        private ExtendableArray<TimeEvent> RecycledEvents;
        private ExtendableArray<TimeEvent> Keepers;

        public EventTimer()
        {
            Events = new ExtendableArray<TimeEvent>(InitialSize);
            NewEvents = new ExtendableArray<TimeEvent>(InitialSize);
            Keepers = new ExtendableArray<TimeEvent>(InitialSize);
            RecycledEvents = new ExtendableArray<TimeEvent>(InitialSize);
            for (int c = 0; c < InitialSize; c++) { RecycledEvents.Add(new TimeEvent()); }
        }

        public void Clear()
        {
            // Animate(0) first fires every event, queued ones included, whose time is already zero
            // or below, before the rest are dropped.
            Animate(0);
            // Unfired events go back to the pool; events that callbacks queued during that pass
            // are discarded along with NewEvents.
            for (int c = 0; c < Events.Count; c++) { RecycledEvents.Add(Events[c]); }
            Events.ClearAndNull(null);
            NewEvents.ClearAndNull(null);
            Keepers.ClearAndNull(null);

            // Clears the delegates held in the pool so that pooled holders no longer reference
            // callbacks.
            for (int c = 0; c < RecycledEvents.Count; c++) { RecycledEvents[c].Event = null; }
        }

        public void AddEvent(EventTimerElapsedDelegateF Event, float Time)
        {
            TimeEvent TE;
            // Reuses a pooled holder when one exists; the constructor pre-fills ten.
            if (RecycledEvents.Count == 0) { TE = new TimeEvent(); } else { TE = RecycledEvents.RemoveFromTail(); }
            TE.Event = Event;
            TE.Time = Time;
            NewEvents.Add(TE);
        }

        public void Animate(float SecondsElapsed)
        {
            for (int c = 0; c < NewEvents.Count; c++) { Events.Add(NewEvents[c]); }
            NewEvents.Clear();
            Keepers.Clear();

            for (int c = 0; c < Events.Count; c++)
            {
                // Example: Time 0.5 with two passes of 0.3 drops to 0.2 and then to -0.1, so the
                // event fires on the second pass.
                Events[c].Time -= SecondsElapsed;
                if (Events[c].Time <= 0)
                {   //Execute Event
                    Events[c].Event();
                    // A fired holder goes back to the pool, so each event runs once.
                    RecycledEvents.Add(Events[c]);
                }
                else
                {   //Keep event for the next pass
                    Keepers.Add(Events[c]);
                }
            }
            //Swap
            ExtendableArray<TimeEvent> Temp = Events;
            Events = Keepers;
            Keepers = Temp;
        }

        #region DelegateDefinition
        public delegate void EventTimerElapsedDelegateF();
        #endregion
    }
}
