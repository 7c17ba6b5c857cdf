// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System;

namespace NinjaTrader.NinjaScript
{
    public enum State { SetDefaults, Configure, Active, DataLoaded, Historical, Transition, Realtime, Terminated, Finalized }

    public abstract class NinjaScriptBase
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public State State { get; private set; }

        /// <summary>Moves State and calls OnStateChange, as the platform does.</summary>
        public void SetState(State state)
        {
            State = state;
            OnStateChange();
        }

        protected virtual void OnStateChange() { }

        public void Print(object value)
        {
            Console.WriteLine(value);
        }
    }

    public abstract class AddOnBase : NinjaScriptBase { }
}
