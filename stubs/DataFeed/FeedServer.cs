// Replacement for the vendor's live feed (not the vendor's server). It answers the add-on's master
// lookups and pushes, to each subscribed client, the minutes computed from a trades file, in the
// wire format EvraLorTools reads (ONLINE and FOOTPRINT_ONLINE).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DataFeed
{
    public class FeedServer : IDisposable
    {
        public const int MasterPort = 25500, FootprintMasterPort = 25550;
        public const int OnlinePort = 25901, FootprintPort = 25951;

        private readonly List<Trade> trades;
        private readonly string host;
        private readonly TimeSpan pace;
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private volatile bool stopped;

        /// <param name="host">The master ports listen on every address this name resolves to, as
        /// the add-on connects to the first of them.</param>
        /// <param name="pace">The pause between two pushed minutes.</param>
        public FeedServer(List<Trade> trades, string host, TimeSpan pace)
        {
            this.trades = trades;
            this.host = host;
            this.pace = pace;
        }

        public void Start()
        {
            foreach (IPAddress address in Dns.GetHostEntry(host).AddressList.Distinct())
            {
                Listen(address, MasterPort, c => Discovery(c, OnlinePort));
                Listen(address, FootprintMasterPort, c => Discovery(c, FootprintPort));
            }
            Listen(IPAddress.Loopback, OnlinePort, c => Serve(c, OnlineLines));
            Listen(IPAddress.Loopback, FootprintPort, c => Serve(c, FootprintLines));
        }

        private void Listen(IPAddress address, int port, Action<TcpClient> handle)
        {
            var listener = new TcpListener(address, port);
            listener.Start();
            lock (listeners) listeners.Add(listener);
            Run(() =>
            {
                while (!stopped)
                {
                    TcpClient connection;
                    try { connection = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    lock (connections) connections.Add(connection);
                    Run(() => { try { handle(connection); } catch (Exception) { } });
                }
            });
        }

        private static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        /// <summary>A master lookup: one request line, answered with this machine's data port.</summary>
        private static void Discovery(TcpClient connection, int dataPort)
        {
            using (connection)
            {
                NetworkStream stream = connection.GetStream();
                new StreamReader(stream, Encoding.ASCII).ReadLine();
                byte[] reply = Encoding.ASCII.GetBytes("127.0.0.1:" + dataPort + "\n");
                stream.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>
        /// Reads "TICKER:instrument:1:client" lines and replays that instrument's minutes to that
        /// client. A repeated subscription is ignored.
        /// </summary>
        private void Serve(TcpClient connection, Func<string, string, List<Minute>, IEnumerable<string>> lines)
        {
            NetworkStream stream = connection.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var subscribed = new HashSet<string>();
            string request;
            while (!stopped && (request = reader.ReadLine()) != null)
            {
                string[] f = request.Trim().Split(':');
                if (f.Length != 4 || f[0] != "TICKER" || !subscribed.Add(f[1] + ":" + f[3]))
                    continue;
                string instrument = f[1], client = f[3];
                List<Minute> minutes = Minute.Of(trades, instrument);
                Run(() =>
                {
                    foreach (string line in lines(client, instrument, minutes))
                    {
                        if (stopped)
                            return;
                        byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
                        try
                        {
                            lock (stream) stream.Write(bytes, 0, bytes.Length);
                        }
                        catch (Exception) { return; }
                        Thread.Sleep(pace);
                    }
                });
            }
        }

        /// <summary>
        /// "client:minute;volume;delta!previous minute;volume;delta!" with unix seconds, one line a
        /// minute.
        /// </summary>
        public static IEnumerable<string> OnlineLines(string client, string instrument, List<Minute> minutes)
        {
            for (int i = 0; i < minutes.Count; i++)
            {
                Minute current = minutes[i];
                DateTime previousOpen = current.Open.AddMinutes(-1);
                Minute previous = i > 0 && minutes[i - 1].Open == previousOpen ? minutes[i - 1] : new Minute();
                yield return client + ":" + Unix(current.Open) + ";" + current.Volume + ";" + current.Delta
                    + "!" + Unix(previousOpen) + ";" + previous.Volume + ";" + previous.Delta + "!";
            }
        }

        /// <summary>
        /// "client:INSTRUMENT:yyyyMMddHHmmss;open;close|price;ask;bid|..." one line a minute, with
        /// the ask and bid volume traded at each price in that minute.
        /// </summary>
        public static IEnumerable<string> FootprintLines(string client, string instrument, List<Minute> minutes)
        {
            foreach (Minute minute in minutes)
            {
                var line = new StringBuilder(client + ":" + instrument + ":" + minute.Open.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)
                    + ";" + Text(minute.OpenPrice) + ";" + Text(minute.ClosePrice));
                foreach (var level in minute.Levels)
                    line.Append("|" + Text(level.Key) + ";" + level.Value[0] + ";" + level.Value[1]);
                yield return line.ToString();
            }
        }

        private static long Unix(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private static string Text(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            stopped = true;
            lock (listeners) listeners.ForEach(l => l.Stop());
            lock (connections) connections.ForEach(c => c.Close());
        }
    }
}
