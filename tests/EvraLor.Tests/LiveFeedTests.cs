using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DataFeed;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

namespace EvraLor.Tests
{
    /// <summary>
    /// Starts the replacement feed on 127.0.0.1 once for the class: the add-on keeps one static
    /// connection a feed, so every test here talks to the same server.
    /// </summary>
    public class FeedFixture : IDisposable
    {
        public readonly FeedServer Server;

        public FeedFixture()
        {
            Environment.SetEnvironmentVariable("EVRALOR_FEED_HOST", "127.0.0.1");
            // A chart that subscribes before the feed is up: the first lookup fails, and the add-on
            // has to look again once the feed answers, or every test here gets nothing.
            EvraLorTools.Subscribe("TSTA0000", "ES").Wait();
            EvraLorTools.Footprint_Subscribe("TSTF0000", "ES").Wait();
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[]
            {
                "time,instrument,price,volume,side",
                "2026-12-14 10:00:01,ES,100.25,3,ask",
                "2026-12-14 10:00:20,ES,100.50,5,ask",
                "2026-12-14 10:00:40,ES,100.25,2,bid",
                "2026-12-14 10:00:59,ES,100.50,1,bid",
                "2026-12-14 10:00:30,NQ,200.00,7,bid",
                "2026-12-14 10:01:05,ES,100.50,4,bid",
                "2026-12-14 10:01:30,ES,100.75,6,ask",
            });
            Server = new FeedServer(Trade.Read(path), "127.0.0.1", TimeSpan.FromMilliseconds(20));
            Server.Start();
            File.Delete(path);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class LiveFeedTests : IClassFixture<FeedFixture>
    {
        // 10:00 and 10:01 UTC on 2026-12-14 in unix seconds.
        private const long Minute0 = 1797242400, Minute1 = 1797242460;

        /// <summary>Polls as an indicator does until the wanted number of lines came back.</summary>
        private static string[] Poll(Func<string> fetch, int wanted)
        {
            string all = "";
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                all += fetch();
                string[] lines = all.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length >= wanted)
                    return lines;
                Thread.Sleep(50);
            }
            return all.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void Online_minutes_carry_the_trades_volume_and_delta()
        {
            EvraLorTools.Subscribe("TSTA0001", "ES").Wait();
            string[] lines = Poll(() => EvraLorTools.GetOnlineData("TSTA0001"), 2);

            // 10:00: ask 3 + 5, bid 2 + 1; 10:01: bid 4, ask 6.
            Assert.Equal(new[]
            {
                "TSTA0001:" + Minute0 + ";11;5!" + (Minute0 - 60) + ";0;0!",
                "TSTA0001:" + Minute1 + ";10;2!" + Minute0 + ";11;5!",
            }, lines);
        }

        [Fact]
        public void Footprint_minutes_carry_ask_and_bid_by_price()
        {
            EvraLorTools.Footprint_Subscribe("TSTF0001", "ES").Wait();
            string[] lines = Poll(() => EvraLorTools.GetFootprintOnlineData("TSTF0001"), 2);

            Assert.Equal(new[]
            {
                "TSTF0001:ES:20261214100000;100.25;100.50|100.25;3;2|100.50;5;1",
                "TSTF0001:ES:20261214100100;100.50;100.75|100.50;0;4|100.75;6;0",
            }, lines);
        }

        [Fact]
        public void A_client_gets_only_its_own_lines()
        {
            EvraLorTools.Subscribe("TSTA0002", "ES").Wait();
            EvraLorTools.Subscribe("TSTA0003", "NQ").Wait();
            string[] es = Poll(() => EvraLorTools.GetOnlineData("TSTA0002"), 2);
            string[] nq = Poll(() => EvraLorTools.GetOnlineData("TSTA0003"), 1);

            Assert.Equal(2, es.Length);
            Assert.All(es, line => Assert.StartsWith("TSTA0002:", line));
            Assert.Equal(new[] { "TSTA0003:" + Minute0 + ";7;-7!" + (Minute0 - 60) + ";0;0!" }, nq);
        }
    }
}
