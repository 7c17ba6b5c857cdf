// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System;
using NinjaTrader.Cbi;

namespace NinjaTrader.Data
{
    public enum BarsPeriodType { Tick, Volume, Range, Second, Minute, Day, Week, Month, Year }

    public class BarsPeriod
    {
        public BarsPeriodType BarsPeriodType { get; set; }
        public int Value { get; set; }
    }

    public class Bars
    {
        public BarsPeriod BarsPeriod { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// These are constant here (DateTime.MinValue, 0, 0), while NinjaTrader returns the indexed
        /// bar's time, high and low.
        /// </summary>
        public DateTime GetTime(int index) { return DateTime.MinValue; }
        public double GetHigh(int index) { return 0; }
        public double GetLow(int index) { return 0; }
    }

    public class SessionIterator
    {
        public SessionIterator(Bars bars) { }
        /// <summary>
        /// This stub gives midnight to midnight, while NinjaTrader follows the session's trading
        /// hours.
        /// </summary>
        public DateTime GetTradingDayBeginLocal(DateTime time) { return time.Date; }
        public DateTime GetTradingDayEndLocal(DateTime time) { return time.Date.AddDays(1); }
    }

    public enum MarketDataType { Ask, Bid, Last, DailyHigh, DailyLow, DailyVolume, LastClose, Opening, OpenInterest, Settlement, Unknown }

    public class MarketDataEventArgs : EventArgs
    {
        public Instrument Instrument { get; set; }
        public MarketDataType MarketDataType { get; set; }
        public double Price { get; set; }
        public long Volume { get; set; }
        public DateTime Time { get; set; }
    }
}
