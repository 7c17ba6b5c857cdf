using System;
using System.Diagnostics;
using System.Threading;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;

namespace Start
{
    /// <summary>
    /// The host's part and an indicator's use of the add-on library: the platform creates the
    /// add-on and sets its defaults; an indicator subscribes its instrument on both live
    /// connections and polls them every 250 ms.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string instrument = args.Length > 0 ? args[0] : "ES";

            var tools = new EvraLorTools();
            tools.SetState(State.SetDefaults);
            Console.WriteLine(tools.Name);

            string online_client = "CDPA" + EvraLorTools.Get_EvraLor_Client_ID();
            string footprint_client = "CDPF" + EvraLorTools.Get_EvraLor_Client_ID();
            EvraLorTools.Subscribe(online_client, instrument).Wait();
            EvraLorTools.Footprint_Subscribe(footprint_client, instrument).Wait();

            // Poll until the feed has been quiet for three seconds (or nothing came in ten).
            var quiet = Stopwatch.StartNew();
            bool any = false;
            while (quiet.Elapsed < TimeSpan.FromSeconds(any ? 3 : 10))
            {
                string lines = EvraLorTools.GetOnlineData(online_client) + EvraLorTools.GetFootprintOnlineData(footprint_client);
                if (lines != "")
                {
                    Console.Write(lines);
                    any = true;
                    quiet.Restart();
                }
                Thread.Sleep(250);
            }
            if (!any)
                Console.WriteLine("No live minutes came back: is the feed running and EVRALOR_FEED_HOST set?");
        }
    }
}
