// Replacement for the vendor's live feed (not the vendor's server): a console program that serves
// a trades file on the master and data ports the add-on uses, until it is stopped.
using System;
using System.Threading;

namespace DataFeed
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DataFeed <trades file> [milliseconds between minutes, 250]");
                return 2;
            }
            string host = Environment.GetEnvironmentVariable("EVRALOR_FEED_HOST") ?? "127.0.0.1";
            int pace = args.Length > 1 ? int.Parse(args[1]) : 250;
            var server = new FeedServer(Trade.Read(args[0]), host, TimeSpan.FromMilliseconds(pace));
            server.Start();
            Console.WriteLine("feed: masters on " + host + ":" + FeedServer.MasterPort + "/" + FeedServer.FootprintMasterPort
                + ", data on 127.0.0.1:" + FeedServer.OnlinePort + "/" + FeedServer.FootprintPort);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
