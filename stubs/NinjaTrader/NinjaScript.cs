// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System;
using System.Collections.Generic;
using NinjaTrader.Cbi;
using NinjaTrader.Data;

namespace NinjaTrader.NinjaScript
{
    public enum State { SetDefaults, Configure, Active, DataLoaded, Historical, Transition, Realtime, Terminated, Finalized }

    public enum Calculate { OnBarClose, OnEachTick, OnPriceChange }

    [AttributeUsage(AttributeTargets.Property)]
    public class NinjaScriptPropertyAttribute : Attribute { }

    public interface ISeries<T>
    {
        T this[int barsAgo] { get; }
        T GetValueAt(int index);
    }

    /// <summary>Values by bars ago; the host keeps them per bar, this stand-in only stores them.</summary>
    public class Series<T> : ISeries<T>
    {
        private readonly Dictionary<int, T> values = new Dictionary<int, T>();

        public Series(NinjaScriptBase owner) { }

        public T this[int barsAgo]
        {
            get { return values.TryGetValue(barsAgo, out T value) ? value : default(T); }
            set { values[barsAgo] = value; }
        }

        /// <summary>
        /// The index is used as a bars-ago key here, so it reads the same value as the indexer; in
        /// NinjaTrader GetValueAt takes an absolute bar number counted from the first bar.
        /// </summary>
        public T GetValueAt(int index) { return this[index]; }

        public void Reset(int barsAgo) { values.Remove(barsAgo); }
    }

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

    /// <summary>What scripts on a chart share: settings, bars, series and events.</summary>
    public abstract class ChartScriptBase : NinjaScriptBase
    {
        public Calculate Calculate { get; set; }
        public bool IsOverlay { get; set; }
        public int BarsRequiredToPlot { get; set; }
        public bool DisplayInDataBox { get; set; }
        public bool DrawOnPricePanel { get; set; }
        public bool DrawHorizontalGridLines { get; set; }
        public bool DrawVerticalGridLines { get; set; }
        public bool PaintPriceMarkers { get; set; }
        public bool IsAutoScale { get; set; }
        public bool IsSuspendedWhileInactive { get; set; }
        public int Displacement { get; set; }
        public NinjaTrader.Gui.Chart.ScaleJustification ScaleJustification { get; set; }
        public virtual string DisplayName { get { return Name; } }

        public Bars Bars { get; set; }
        public Bars[] BarsArray { get; set; }
        public Instrument Instrument { get; set; }
        public double TickSize { get; set; }
        public int CurrentBar { get; set; }
        public Series<DateTime> Time { get; set; }
        public Series<double> High { get; set; }
        public Series<double> Low { get; set; }
        public Series<double> Close { get; set; }
        public Series<double>[] Values { get; set; } = new Series<double>[0];

        /// <summary>
        /// The callback is never run in this stub; the platform invokes it with the given state.
        /// </summary>
        public void TriggerCustomEvent(Action<object> customEvent, object state) { }
        public void PlaySound(string file) { }

        protected virtual void OnMarketData(MarketDataEventArgs marketDataUpdate) { }
    }

    public abstract class MarketAnalyzerColumnBase : ChartScriptBase { }
}
