// Replacement for the vendor's live feed (not the vendor's server): the trades it replays and the
// per-minute figures it computes from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DataFeed
{
    public class Trade
    {
        public DateTime Time;
        public string Instrument;
        public decimal Price;
        public long Volume;
        /// <summary>True when the aggressor bought at the ask, false when it sold at the bid.</summary>
        public bool AtAsk;

        /// <summary>
        /// Reads a trades file: one trade a line, "time,instrument,price,volume,side" with the time
        /// as yyyy-MM-dd HH:mm:ss (UTC), the price with a dot and the side "ask" or "bid". A header
        /// line, blank lines and lines starting with '#' are skipped. The trades come back in time
        /// order.
        /// </summary>
        public static List<Trade> Read(string path)
        {
            var trades = new List<Trade>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line == "" || line.StartsWith("#") || line.StartsWith("time,"))
                    continue;
                string[] f = line.Split(',');
                if (f.Length != 5)
                    throw new FormatException("A trade needs five fields: " + line);
                string side = f[4].Trim().ToLowerInvariant();
                if (side != "ask" && side != "bid")
                    throw new FormatException("The side is ask or bid: " + line);
                trades.Add(new Trade
                {
                    Time = DateTime.ParseExact(f[0].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                    Instrument = f[1].Trim(),
                    Price = decimal.Parse(f[2].Trim(), CultureInfo.InvariantCulture),
                    Volume = long.Parse(f[3].Trim(), CultureInfo.InvariantCulture),
                    AtAsk = side == "ask",
                });
            }
            return trades.OrderBy(t => t.Time).ToList();
        }
    }

    /// <summary>One minute of one instrument's trades.</summary>
    public class Minute
    {
        public DateTime Open;
        public decimal OpenPrice, ClosePrice;
        public long Volume, Delta;
        /// <summary>Ask and bid volume traded at each price.</summary>
        public SortedDictionary<decimal, long[]> Levels = new SortedDictionary<decimal, long[]>();

        /// <summary>The instrument's minutes that hold trades, in time order.</summary>
        public static List<Minute> Of(IEnumerable<Trade> trades, string instrument)
        {
            var minutes = new List<Minute>();
            foreach (Trade trade in trades.Where(t => t.Instrument == instrument))
            {
                DateTime open = trade.Time.AddTicks(-(trade.Time.Ticks % TimeSpan.TicksPerMinute));
                Minute minute = minutes.LastOrDefault();
                if (minute == null || minute.Open != open)
                {
                    minute = new Minute { Open = open, OpenPrice = trade.Price };
                    minutes.Add(minute);
                }
                minute.ClosePrice = trade.Price;
                minute.Volume += trade.Volume;
                minute.Delta += trade.AtAsk ? trade.Volume : -trade.Volume;
                if (!minute.Levels.TryGetValue(trade.Price, out long[] level))
                    minute.Levels[trade.Price] = level = new long[2];
                level[trade.AtAsk ? 0 : 1] += trade.Volume;
            }
            return minutes;
        }
    }
}
