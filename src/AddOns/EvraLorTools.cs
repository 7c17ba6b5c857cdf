/*
 * NinjaTrader add-on with static helpers shared by indicators: number parsing that accepts either
 * comma or dot as decimal mark, and two parallel line-based TCP feed clients, a ticker feed and a
 * footprint feed. Each client first asks a master host for a "server:port" reply, then opens a
 * connection that is blocking while it connects and nonblocking afterwards, and sends TICKER lines
 * to subscribe. Each fetch drains the bytes already waiting, files complete lines into a Hashtable
 * by their first colon field, and hands back and clears the text filed under the caller's client
 * id. One lock guards the socket read and its carry-over text; a second guards the tables and the
 * sends.
 */
#region Using declarations
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Cursors = System.Windows.Input.Cursors;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
#endregion

namespace NinjaTrader.NinjaScript.AddOns
{
    public partial class EvraLorTools : AddOnBase
    {
        // == FOOTPRINT connection fields ==
        private const string FOOTPRINT_MASTER_HOST = "master.datafeed.example";
        /// <summary>
        /// Footprint discovery uses the same master host as the ticker feed but a different port,
        /// and EVRALOR_FEED_HOST overrides both hosts alike.
        /// </summary>
        private const int FOOTPRINT_MASTER_PORT = 25550;

        /// <summary>
        /// Used by Find_Online_Server when EVRALOR_FEED_HOST is unset; the master only answers with
        /// the address of the actual ticker server.
        /// </summary>
        private const string MASTER_HOST = "master.datafeed.example";
        private const int MASTER_PORT = 25500;
        private bool _disposedValue;
        /// <summary>
        /// Static, so one instance is shared by every user of the class, and Dispose on any
        /// instance disposes it and sets it to null for all of them.
        /// </summary>
        private static HttpClient Client = new HttpClient();
        /// <summary>
        /// Names the add-on at SetDefaults; the Terminated branch does nothing, so socket cleanup
        /// happens only through Dispose.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = @"EvraLor Common Tools For Indicators";
                Name = "EvraLor Library";
            }
            else if (State == State.Terminated)
            {

            }
        }

        /// <summary>
        /// Commas become dots before an invariant-culture parse, so "1,5" and "1.5" both give 1.5;
        /// "1.234,5" becomes "1.234.5" and Convert throws FormatException, and a null s throws at
        /// s.ToString.
        /// </summary>
        public static double ToDouble(string s)
        { 
            return Convert.ToDouble(s.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        }

        public static decimal ToDecimal(string s)
        {
            return Convert.ToDecimal(s.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        }

        // ########### ONLINE BEGIN

        private static object EvraLor_Object = new object(); // We create a synchronized object
        /// <summary>
        /// Guarded by EvraLor_Object. Only Get_EvraLor_Client_ID changes this value.
        /// </summary>
        private static int current_evralor_id = 0;
        /// <summary>
        /// Ticker feed socket; it is null until the first successful Online_Server_Connect, and
        /// callers catch the NullReferenceException from touching it before then.
        /// </summary>
        public static Socket ONLINE;
        private static string Online_Server = "";
        private static int Online_Port = 0;

        public static Socket FOOTPRINT_ONLINE;
        private static string Footprint_Online_Server = "";
        private static int Footprint_Online_Port = 0;

        /// <summary>
        /// SocketResponces maps the text before the first colon of each received line to the lines
        /// gathered since the last fetch; LastFetchTime maps the same key to when it was last
        /// fetched. Both are read and written only under SocketData.
        /// </summary>
        private static Hashtable SocketResponces = new Hashtable();
        private static Hashtable LastFetchTime = new Hashtable();
        private static Hashtable Footprint_SocketResponces = new Hashtable();
        private static Hashtable Footprint_LastFetchTime = new Hashtable();

        /// <summary>
        /// Gives each indicator a key for subscribing and fetching, in the range "0001" to "9000";
        /// the lock keeps two callers from getting the same number at once.
        /// </summary>
        public static string Get_EvraLor_Client_ID()
        {
            string result;
            lock (EvraLor_Object)
            {
                current_evralor_id++;
                // Counts 1, 2, ... 9000, and the call after 9000 wraps to 1, so ids repeat after
                // 9000 calls; D4 pads 7 to "0007".
                if (current_evralor_id > 9000)
                    current_evralor_id = 1;
                result = current_evralor_id.ToString("D4");
            }
            return result;
        }

        /// <summary>
        /// Asks the master for the ticker server and stores the result in Online_Server and
        /// Online_Port; it returns nothing, and on failure only the port changes.
        /// </summary>
        private static void Find_Online_Server()
        {
            byte[] bytes = new byte[1024];
            string response = "";
            try
            {
                // The first address the DNS lookup returns is used. No other addresses are tried.
                // The setting EVRALOR_FEED_HOST, where it is set, names the master instead.
                System.Net.IPAddress ipAddress = System.Net.Dns.GetHostEntry(Environment.GetEnvironmentVariable("EVRALOR_FEED_HOST") ?? MASTER_HOST).AddressList[0];
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, MASTER_PORT);
                // Create a TCP/IP  socket.  
                Socket sender = new Socket(ipAddress.AddressFamily,
                    SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    // The connect, send and receive are blocking calls, so a slow or silent master
                    // stalls the caller, which inside Online_Server_Connect also holds the
                    // type-wide lock.
                    sender.Connect(remoteEP);

                    // Encode the data string into a byte array.  
                    byte[] msg = Encoding.ASCII.GetBytes("INDICATOR_NT##:##" + "\n");

                    // Send the data through the socket.  
                    int bytesSent = sender.Send(msg);

                    // Receive the response from the remote device.  
                    int bytesRec = sender.Receive(bytes);
                    // One Receive of at most 1024 bytes is taken as the whole reply; a reply split
                    // across packets is parsed from its first part only.
                    response = Encoding.ASCII.GetString(bytes, 0, bytesRec);
                    // Release the socket.  
                    sender.Shutdown(SocketShutdown.Both);
                    sender.Close();
                    try
                    {
                        String[] result = null;
                        Int32 _port = 0;
                        result = response.Split(':');
                        // A reply like "server:25901\n" splits into the address text and
                        // "25901\n"; Convert accepts the trailing newline, so the port is 25901. A
                        // reply with no colon throws here and the catch leaves both fields
                        // untouched.
                        _port = (int)Convert.ToInt64(result[1]);
                        if (_port > 0)
                        { // If this port is valid I assume this server is valid
                            Online_Server = result[0];
                            Online_Port = _port;
                        }
                    }
                    catch { }
                }
                catch (ArgumentNullException ane)
                {
                    // The fallback sets only the port, so Online_Server stays empty and the next
                    // Online_Server_Connect runs discovery again.
                    Online_Port = 25901;
                }
                catch (SocketException se)
                {
                    Online_Port = 25901;
                    return;
                }
                catch (Exception ex)
                {
                    Online_Port = 25901;
                    return;
                }
            }
            catch (Exception e)
            {
                Online_Port = 25901;
            }
        }

        /// <summary>
        /// SocketData guards the two tables and every Send; LoadOnlineData guards the Receive and
        /// Online_Partial, so one thread can parse while another reads.
        /// </summary>
        private static object SocketData = new object();
        private static object LoadOnlineData = new object();
        /// <summary>
        /// Text after the last newline of a read, kept so the next read can finish the line.
        /// </summary>
        private static string Online_Partial = "";
        /// <summary>
        /// Sends "TICKER:&lt;instrument&gt;:1:&lt;client&gt;\n", for example "TICKER:ES:1:0007\n";
        /// empty instrument or client sends nothing.
        /// </summary>
        public static async Task Subscribe(string evralor_client, string EvraLor_Instrument)
        {
            if ((EvraLor_Instrument == "") || (evralor_client == ""))
                return;

            try
            {
                // When ONLINE is still null this throws, and the catch below connects instead, so
                // the first subscribe is also what opens the feed.
                if (!ONLINE.Connected)
                {
                    Online_Server_Connect();
                }
            }
            catch
            {
                try
                {
                    Online_Server_Connect();
                }
                catch
                {
                }
            }
            lock (SocketData)
            {
                try
                {
                    // If connecting failed, ONLINE may be null or not connected and this Send
                    // throws; the catch drops the subscription with no retry and no error to the
                    // caller.
                    ONLINE.Send(Encoding.ASCII.GetBytes("TICKER:" + EvraLor_Instrument + ":1:" + evralor_client + "\n"));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns every line received for this client since its last call, each ending in "\n", or
        /// "" when nothing arrived or the client key is unknown.
        /// </summary>
        public static string GetOnlineData(string evralor_client)
        {
            String response = "";
            // Pulls any waiting bytes into the tables first, so a caller polling on each bar sees
            // the newest lines without a separate reader thread.
            GetOnlineStream();
            lock (SocketData)
            {
                try
                {
                    // Reading the text and resetting it to "" under the same lock means a line is
                    // handed out once and no line added by a concurrent read is lost between the
                    // two steps.
                    if (SocketResponces.Contains(evralor_client))
                    {
                        response = (String)SocketResponces[evralor_client];
                        LastFetchTime[evralor_client] = DateTime.Now;
                        SocketResponces[evralor_client] = "";
                    }

                    // Check the last time the od data was fetched, so to disconnect it. Mostly some issue with multiple window - same indicator
                    // where one of them die during a server restart. This cause a reset on Sockerresponces, making the dead indicator unable
                    // to catchup.
                    try
                    {
                        foreach (object key in LastFetchTime.Keys)
                        {
                            DateTime lasttime = (DateTime)LastFetchTime[key];
                            // A key not fetched for over 200 seconds, for example an indicator
                            // whose window closed, is evicted; a key with no fetch yet counts from
                            // when its first line arrived.
                            if (DateTime.Now > lasttime.AddSeconds(200))
                            {
                                try
                                {
                                    LastFetchTime.Remove(key);
                                    SocketResponces.Remove(key);
                                }
                                catch
                                { // We cannot remove when iterating
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    { // prevents multiple access to LastFetchTime and Socketresponse and clean the Hastable
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return response;
        }

        // Moving the lock out can produce errors on multi thread access like Collection was modified: enumeration operation may not execute
        private static async void GetOnlineStream()
        {
            // Each guard returns without blocking: null before the first connect, not connected
            // after a failure, and Available of 0 when nothing is waiting on the nonblocking
            // socket.
            if (ONLINE is null)
                return;
            if (!ONLINE.Connected)
                return;
            if (ONLINE.Available == 0)
                return;

            String dataread = "";
            byte[] bytes = new byte[65535];
            lock (LoadOnlineData)
            {
                try
                {
                    // One read takes at most 65000 bytes. A line cut at the end of one read is
                    // held back and completed by the next read.
                    Int32 bytesread = ONLINE.Receive(bytes, 65000, SocketFlags.None);
                    // Worked case: with Online_Partial "A:1" and a read of ":2\nB:", the text is
                    // "A:1:2\nB:", lastnl is 5, Online_Partial becomes "B:" and only "A:1:2\n" is
                    // parsed. A read with no newline gives lastnl -1, keeps everything as partial
                    // and parses nothing.
                    dataread = Online_Partial + Encoding.ASCII.GetString(bytes, 0, bytesread);
                    int lastnl = dataread.LastIndexOf('\n');
                    Online_Partial = dataread.Substring(lastnl + 1);
                    dataread = dataread.Substring(0, lastnl + 1);
                }
                catch
                {
                }
            }
            if (dataread.Length > 0)
            {
                lock (SocketData)
                {
                    try
                    {
                        // Splitting text that ends in "\n" leaves a last empty element; it has no
                        // second field, throws on _command[1], and is skipped by the inner catch,
                        // as is any line without a colon.
                        String[] allchains = dataread.Split('\n');
                        for (int d = 0; d < allchains.Count(); d++)
                        {
                            try
                            {
                                String _chain = allchains[d];
                                String[] _command = _chain.Split(':');
                                string _instrument = _command[0];
                                string _tic = _command[1];

                                if (!SocketResponces.ContainsKey(_instrument))
                                    SocketResponces[_instrument] = "";

                                // The whole line is appended, key included, so the caller gets
                                // back the same text the server sent, line by line.
                                SocketResponces[_instrument] = (string)SocketResponces[_instrument] + _chain + "\n";

                                // Set only when absent, so arrival never refreshes the eviction
                                // clock; only GetOnlineData does.
                                if (!LastFetchTime.ContainsKey(_instrument))
                                    LastFetchTime[_instrument] = DateTime.Now;
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Synchronized on a static method locks the EvraLorTools type itself, so this method and
        /// Footprint_Online_Server_Connect never run at the same time, even for different feeds.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void Online_Server_Connect()
        {
            // A port of 0 means discovery has not run yet. Every path through Find_Online_Server
            // either leaves the port at 0 or sets it to a nonzero value, such as a discovered port
            // or 25901. Discovery is repeated while no server address is known.
            if (Online_Port == 0 || Online_Server == "")
            {
                Find_Online_Server();
            }

            // Check if it's connected
            try
            {
                // ONLINE null throws into the empty catch, which falls through to open a new
                // socket.
                if (ONLINE.Connected)
                    return;
            }
            catch
            {
            }

            try
            {
                IPAddress ipAddress = IPAddress.Parse(Online_Server);
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, Online_Port);
                ONLINE = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Cleared before connecting so leftover text from an earlier connection is not
                // glued onto the first line of the new one.
                Online_Partial = "";
                ONLINE.Connect(remoteEP);
                // The socket turns nonblocking only after Connect returns, so connecting waits but
                // later Receive calls do not, which is why GetOnlineStream checks Available first.
                ONLINE.Blocking = false;
            }
            catch (SocketException)
            {
                // We fail to connet, we are not here anymore
                return;
            }
            catch (Exception)
            {
                // We fail to connet, we are not here anymore
                return;
            }
        }

        // ########### ONLINE END

        // #################  DISPOSE STAP BEGIN
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern; _disposedValue makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Freeing the Online connectionj 
                    try { ONLINE.Disconnect(true); } catch { } // killing the socket if still open
                    // ONLINE is static, so disposing one instance closes the ticker feed for every
                    // indicator; a later Subscribe finds it null and reconnects.
                    ONLINE?.Dispose();
                    ONLINE = null;

                    Client?.Dispose();
                    Client = null;
                }
                _disposedValue = true;
            }
        }
        // #################  DISPOSE END

        // ─── FOOTPRINT SOCKET ─────────────────────────────────────────────

        private static void Find_Footprint_Online_Server()
        {
            byte[] bytes = new byte[1024];
            string response = "";
            try
            {
                // Same discovery as Find_Online_Server, with the footprint hello line and port
                // 25550; results go only to the Footprint_ fields.
                System.Net.IPAddress ipAddress = System.Net.Dns.GetHostEntry(Environment.GetEnvironmentVariable("EVRALOR_FEED_HOST") ?? FOOTPRINT_MASTER_HOST).AddressList[0];
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, FOOTPRINT_MASTER_PORT);
                Socket sender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    sender.Connect(remoteEP);
                    byte[] msg = Encoding.ASCII.GetBytes("FOOTPRINT_NT8##:##" + "\n");
                    sender.Send(msg);
                    int bytesRec = sender.Receive(bytes);
                    response = Encoding.ASCII.GetString(bytes, 0, bytesRec);
                    sender.Shutdown(SocketShutdown.Both);
                    sender.Close();
                    try
                    {
                        String[] result = null;
                        Int32 _port = 0;
                        result = response.Split(':');
                        // Parses a "server:port" reply the same way as ticker discovery; a
                        // nonpositive or unreadable port leaves the Footprint_ fields unchanged.
                        _port = (int)Convert.ToInt64(result[1]);
                        if (_port > 0)
                        {
                            Footprint_Online_Server = result[0];
                            Footprint_Online_Port = _port;
                        }
                    }
                    catch { }
                }
                catch (ArgumentNullException)
                {
                    // As with the ticker feed, the fallback sets only the port, so an empty
                    // Footprint_Online_Server makes the next connect rediscover.
                    Footprint_Online_Port = 25951;
                }
                catch (SocketException)
                {
                    Footprint_Online_Port = 25951;
                    return;
                }
                catch (Exception)
                {
                    Footprint_Online_Port = 25951;
                    return;
                }
            }
            catch (Exception)
            {
                Footprint_Online_Port = 25951;
            }
        }

        /// <summary>
        /// Footprint version of Subscribe: the same TICKER line, sent over FOOTPRINT_ONLINE under
        /// Footprint_SocketData.
        /// </summary>
        public static async Task Footprint_Subscribe(string evralor_client, string EvraLor_Instrument)
        {
            if ((EvraLor_Instrument == "") || (evralor_client == ""))
                return;
            try
            {
                if (!FOOTPRINT_ONLINE.Connected)
                    Footprint_Online_Server_Connect();
            }
            catch
            {
                try { Footprint_Online_Server_Connect(); } catch { }
            }
            // Footprint_SocketData is declared further down, but as a static field it is already
            // set up before this runs.
            lock (Footprint_SocketData)
            {
                try
                {
                    FOOTPRINT_ONLINE.Send(Encoding.ASCII.GetBytes("TICKER:" + EvraLor_Instrument + ":1:" + evralor_client + "\n"));
                }
                catch { }
            }
        }

        /// <summary>
        /// Shares the type-wide lock with Online_Server_Connect, so a slow footprint discovery also
        /// holds up a ticker reconnect.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void Footprint_Online_Server_Connect()
        {
            // A port of 0 means footprint discovery has not run yet. Discovery is also repeated
            // while no server address is known.
            if (Footprint_Online_Port == 0 || Footprint_Online_Server == "")
                Find_Footprint_Online_Server();

            try
            {
                if (FOOTPRINT_ONLINE.Connected)
                    return;
            }
            catch { }

            try
            {
                IPAddress ipAddress = IPAddress.Parse(Footprint_Online_Server);
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, Footprint_Online_Port);
                FOOTPRINT_ONLINE = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Cleared before connecting so text left from the old footprint connection does
                // not join the new stream.
                Footprint_Partial = "";
                FOOTPRINT_ONLINE.Connect(remoteEP);
                FOOTPRINT_ONLINE.Blocking = false;
            }
            catch (SocketException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Footprint version of GetOnlineData: the same fetch-and-clear and the same 200-second
        /// eviction, but over the Footprint_ tables.
        /// </summary>
        public static string GetFootprintOnlineData(string evralor_client)
        {
            String response = "";
            // Drains the footprint socket first, so this call returns lines that arrived just
            // before it.
            GetFootprintOnlineStream();
            lock (Footprint_SocketData)
            {
                try
                {
                    if (Footprint_SocketResponces.Contains(evralor_client))
                    {
                        response = (String)Footprint_SocketResponces[evralor_client];
                        Footprint_LastFetchTime[evralor_client] = DateTime.Now;
                        Footprint_SocketResponces[evralor_client] = "";
                    }
                    try
                    {
                        foreach (object key in Footprint_LastFetchTime.Keys)
                        {
                            DateTime lasttime = (DateTime)Footprint_LastFetchTime[key];
                            if (DateTime.Now > lasttime.AddSeconds(200))
                            {
                                try
                                {
                                    Footprint_LastFetchTime.Remove(key);
                                    Footprint_SocketResponces.Remove(key);
                                }
                                catch { }
                            }
                        }
                    }
                    catch (Exception) { }
                }
                catch (Exception) { }
            }
            return response;
        }

        /// <summary>
        /// Footprint copies of the ticker locks and carry-over text; the two feeds share no lock
        /// except the type-wide one used by the connect methods.
        /// </summary>
        private static object Footprint_SocketData = new object();
        private static object FootprintLoadOnlineData = new object();
        private static string Footprint_Partial = "";

        /// <summary>
        /// Same read, carry-over and filing steps as GetOnlineStream, on FOOTPRINT_ONLINE and the
        /// Footprint_ fields.
        /// </summary>
        private static async void GetFootprintOnlineStream()
        {
            if (FOOTPRINT_ONLINE is null) return;
            if (!FOOTPRINT_ONLINE.Connected) return;
            if (FOOTPRINT_ONLINE.Available == 0) return;
            String dataread = "";
            byte[] bytes = new byte[65535];
            lock (FootprintLoadOnlineData)
            {
                try
                {
                    // If two callers both see Available above 0, the second Receive may find the
                    // socket empty; the SocketException is swallowed and dataread stays "".
                    Int32 bytesread = FOOTPRINT_ONLINE.Receive(bytes, 65000, SocketFlags.None);
                    dataread = Footprint_Partial + Encoding.ASCII.GetString(bytes, 0, bytesread);
                    int lastnl = dataread.LastIndexOf('\n');
                    Footprint_Partial = dataread.Substring(lastnl + 1);
                    dataread = dataread.Substring(0, lastnl + 1);
                }
                catch { }
            }
            if (dataread.Length > 0)
            {
                lock (Footprint_SocketData)
                {
                    try
                    {
                        String[] allchains = dataread.Split('\n');
                        for (int d = 0; d < allchains.Count(); d++)
                        {
                            try
                            {
                                String _chain = allchains[d];
                                String[] _command = _chain.Split(':');
                                string _instrument = _command[0];
                                string _tic = _command[1];
                                if (!Footprint_SocketResponces.ContainsKey(_instrument))
                                    Footprint_SocketResponces[_instrument] = "";
                                Footprint_SocketResponces[_instrument] = (string)Footprint_SocketResponces[_instrument] + _chain + "\n";
                                if (!Footprint_LastFetchTime.ContainsKey(_instrument))
                                    Footprint_LastFetchTime[_instrument] = DateTime.Now;
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
        }
    }

    /// <summary>
    /// The two parsers above in the extension form some callers use: "1,5".ToDouble().
    /// </summary>
    public static class EvraLorToolsExtensions
    {
        public static double ToDouble(this string s) { return EvraLorTools.ToDouble(s); }
        public static decimal ToDecimal(this string s) { return EvraLorTools.ToDecimal(s); }
    }
}
