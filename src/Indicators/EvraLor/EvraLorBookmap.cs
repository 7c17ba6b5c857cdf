/*
 * Draws an order-book heatmap on a NinjaTrader price chart from pages fetched over HTTP, and adds
 * a small draggable WPF control panel to the chart. Once the indicator goes realtime, a 250 ms
 * timer drives IndicatorBuild. Every UpdateFreq seconds that method runs SetData, then Send_Query,
 * GetData and ProcessBookmapLine, which fill BOOKMAP (page time, then price, then ask/bid size)
 * and HighLow (the server's high, low and end time for each segment). OnRender reads both
 * dictionaries under the same Receive_Object lock the parser holds, drawing one cell per price
 * level per bar and, if enabled, a size profile of the newest page. The thresholds BookmapMinor,
 * BookmapMajor and BookmapMark are shared by the parser, the renderer and the panel sliders, and
 * are kept between their lower bounds and MaxStrike; every panel change is posted to the chart
 * dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Core;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.NinjaScript.DrawingTools;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor 
{
    /// <summary>
    /// Each chart keeps only one working instance: when the indicator enters the realtime state,
    /// any later copy of this class on the same chart removes itself before it starts a timer or
    /// builds a panel.
    /// </summary>
    public class EvraLorBookmap : Indicator
    {
        private const string IndicatorName = "#Bookmap";
        private const string PoweredByEvraLorCom = "   ";
        /// <summary>
        /// Seconds between two downloads. IndicatorBuild pushes myUpdateTime this far ahead each
        /// time it starts a fetch.
        /// </summary>
        private int UpdateFreq = 24;
        /// <summary>
        /// Earliest time the next download may start. DefaultValues sets it to now, so the next
        /// timer tick fetches at once after a reset.
        /// </summary>
        private DateTime myUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Newest page timestamp parsed so far; it is sent as the lastloaded query value. Resetting
        /// it to MinValue makes the next request carry that minimum instead of a page time.
        /// </summary>
        private DateTime last_loaded = DateTime.MinValue;
        /// <summary>
        /// Passed unchanged to the server as the mtgmt query value.
        /// </summary>
        private string NinjaTrader_GMT = "AUTO";
        /// <summary>
        /// Set while a request is outstanding, so that SetData skips overlapping downloads unless
        /// the caller passes CancelPreviousRequests.
        /// </summary>
        private bool query_in_progress = false;
        private Hashtable AlertTrigger = new Hashtable();
        private Hashtable PlayAlert = new Hashtable();
        /// <summary>
        /// Filled with the first token of the response's header line.
        /// </summary>
        private string EvraLor_Instrument = "";
        /// <summary>
        /// Lock shared by the parser, OnRender, DefaultValues and termination; it guards BOOKMAP,
        /// HighLow and Received_Data so a frame never iterates a dictionary while a response is
        /// being merged or cleared.
        /// </summary>
        private object Receive_Object = new object();
        /// <summary>
        /// Raw response handed from Send_Query to GetData; GetData empties it in a finally block so
        /// the same text is never parsed twice.
        /// </summary>
        private string Received_Data = "";
        private int last_counted_bar = 0;
        /// <summary>
        /// Client id with a fixed prefix. It makes this instance's coordinate draw-object tag
        /// unique on the chart.
        /// </summary>
        private string evralor_client = "CDPO0000";
        /// <summary>
        /// Offset read once from the first "[n]" found in a header line; GMT_SET stops later
        /// responses from overwriting it.
        /// </summary>
        private int GMT = 0;
        private bool GMT_SET = false;
        /// <summary>
        /// Starts true, so the first response that does not begin with "alert" flips it and
        /// triggers RefreshAuthorization. While it is true, the slider handlers leave the panel
        /// title alone.
        /// </summary>
        private bool got_access_denied = true;
        /// <summary>
        /// One HttpClient reused for every request. Its timeout is set when the indicator goes
        /// realtime, and it is disposed on termination.
        /// </summary>
        private HttpClient Client = new HttpClient();
        private DateTime Custom_Start_Time = DateTime.MinValue;
        private DateTime Custom_End_Time = DateTime.MinValue;
        private bool ready_to_fetch = false;
        private int history_length;
        /// <summary>
        /// Deadline of the hide-panel countdown; InitiateGUIClose sets it five seconds ahead.
        /// </summary>
        private DateTime GUICloseTime = DateTime.MinValue;
        /// <summary>
        /// Nominal panel footprint in pixels. BuildGUI uses it for overlap checks and for the
        /// published coordinates; ShowAdvancedGUI and UpdateAuthorizationIcon derive border widths
        /// and arrow positions from it.
        /// </summary>
        private const int panel_width = 329;
        private const int panel_height = 26;
        private const int alert_default_panel_width = 60;
        /// <summary>
        /// Extra panel width: 15 while the authorization status is -1, otherwise 0. It widens the
        /// border and shifts the arrow buttons and the countdown label.
        /// </summary>
        private int alert_panel_width = 0;
        /// <summary>
        /// Hidden text draw object whose DisplayText is "x;y;width;height". Other instances on the
        /// chart read these texts in BuildGUI to avoid placing their panels on top of this one.
        /// </summary>
        private NinjaTrader.NinjaScript.DrawingTools.Text PanelCoords;
        private const string coordstag = "Coordinates_";
        private System.Windows.Controls.Canvas GUI_Panel = null;
        private System.Windows.Controls.Border GUI_Border = null;
        private System.Windows.Controls.Grid GUI_Grid = null;
        private System.Windows.Controls.Canvas Expiration_Canvas = null;
        private System.Windows.Controls.Grid Expiration_Grid = null;
        private System.Windows.Controls.Image Expiration_Icon = null;
        private System.Windows.Controls.Canvas Refresh_Canvas = null;
        private System.Windows.Controls.Grid Refresh_Grid = null;
        private System.Windows.Controls.Image Refresh_Icon = null;
        private System.Windows.Controls.Label Access_Denied_Label = null;
        private System.Windows.Controls.Label GUI_Indicator_Name;
        private System.Windows.Controls.Canvas Period_Canvas = null;
        private System.Windows.Controls.Grid Period_Grid = null;
        private System.Windows.Controls.ComboBox Period_List;
        private System.Windows.Controls.ComboBox Period_Amount;
        private System.Windows.Controls.Canvas ArrowDown_Canvas = null;
        private System.Windows.Controls.Grid ArrowDown_Grid = null;
        private System.Windows.Controls.Image ArrowDown_Icon = null;

        private System.Windows.Controls.Canvas ArrowUp_Canvas = null;
        private System.Windows.Controls.Grid ArrowUp_Grid = null;
        private System.Windows.Controls.Image ArrowUp_Icon = null;
        private System.Windows.Controls.Label Close_In_Time = null;

        /// <summary>
        /// True while the five-second hide countdown runs. The timer then calls UpdateArrowUpIcon
        /// on every tick to refresh the label.
        /// </summary>
        private bool GUIClosing = false;
        /// <summary>
        /// Drag state: set by a left press on the panel, cleared in PanelMove once the button is
        /// up. GUI_Clicked_Coords holds the last pointer position relative to ChartPanel.
        /// </summary>
        private bool GUI_IsMoving = false;
        private System.Windows.Point GUI_Clicked_Coords = new System.Windows.Point(0, 0);
        /// <summary>
        /// Page time, then price level, then ask/bid size. ProcessBookmapLine replaces a whole page
        /// at once, and OnRender picks for each bar the newest page inside that bar's time window.
        /// </summary>
        private Dictionary<DateTime, Dictionary<decimal, heatmap>> BOOKMAP = new Dictionary<DateTime, Dictionary<decimal, heatmap>>();
        /// <summary>
        /// Keyed by segment start time. GetData stores the server's high, low and end time;
        /// OnRender adds the price and pixel offsets it computes between the server's extremes and
        /// the chart bars.
        /// </summary>
        private Dictionary<DateTime, highlow> HighLow = new Dictionary<DateTime, highlow>();
        /// <summary>
        /// Stroke brushes for the outlines drawn around levels above BookmapMark. They persist
        /// through the serializable string properties further down.
        /// </summary>
        private Brush BookmapBidStroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(192, 31, 144, 255));
        private Brush BookmapAskStroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(192, 31, 144, 255));
        /// <summary>
        /// Number of days requested from the server; when it is 0 or less, SetData sends no query.
        /// ProcessBookmapLine sets it to 1 after a page is parsed, so later queries ask for one
        /// day.
        /// </summary>
        private int Days = 1;
        private int BookmapCurrentPercent = 0;
        private bool new_data_loaded = false;
        private NinjaTrader.NinjaScript.AddOns.EvraLorTools.EvraLor_Authorizer Authorizer;
        private EvraLorTools.ChartFutures NinjaTraderInstrument = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.AUTO;
        private bool skip_first_record = true;
        private object OnlineObject = new object();
        /// <summary>
        /// Timestamp of the first page line in the latest response.
        /// </summary>
        private DateTime latest_time_in_book = DateTime.MinValue;
        private DateTime time_of_page = DateTime.MinValue;
        private string ToolTip = "";

        /// <summary>
        /// Gradient arrays of 100 entries, indexed by value_percent in OnRender. The DX copies are
        /// built on the first frame from RenderTarget and kept until termination.
        /// </summary>
        private System.Windows.Media.Brush[] AskGradient;
        private System.Windows.Media.Brush[] BidGradient;
        private SharpDX.Direct2D1.Brush[] BookmapAskFilldx;
        private SharpDX.Direct2D1.Brush[] BookmapBidFilldx;

        /// <summary>
        /// Created in the Realtime state and fires every 250 ms; it is disabled and unhooked on
        /// termination.
        /// </summary>
        private System.Timers.Timer myTimer;
        string lastticktime;
        string prevticktime;
        string master_tick_time;
        string myprice;

        /// <summary>
        /// Per-tick state that DefaultValues sets back to zero on every reset.
        /// </summary>
        double last_ask = 0;
        double last_bid = 0;
        int type_askbid = 0;
        long DailyVolume = 0;
        double last_price = 0;
        double prev_price = 0; // "price _1"
        long lastvolume = 0;
        int tick_type = 0;
        int prev_tick_type = 0;
        long aggregate_volume = 0;
        long master_tick_id = 0;
        double master_price = 0;
        int ticknumber = 0;
        long tick_id = 0;
        DateTime prevtime;
        bool new_online_data = false;
        private Modes Optimization_by_Size;
        /// <summary>
        /// Largest absolute size in the first page line of the latest response. It is the 100%
        /// reference for profile bar widths in OnRender.
        /// </summary>
        long highest_value_in_last_page;

        /// <summary>
        /// Advanced-panel controls. DrawSlider creates them through ref parameters, and
        /// Remove_Advanced_GUI detaches their handlers and sets them back to null.
        /// </summary>
        private System.Windows.Controls.Border GUI_AdvancedBorder;
        private System.Windows.Controls.Slider GUI_BookmapMinorSlider;
        private System.Windows.Controls.Label GUI_BookmapMinorSlider_Title;
        private System.Windows.Controls.Label GUI_BookmapMinorSlider_MinValue;
        private System.Windows.Controls.Label GUI_BookmapMinorSlider_MaxValue;
        private System.Windows.Controls.TextBox GUI_BookmapMinorSlider_TextBox;
        private System.Windows.Controls.Slider GUI_BookmapMajorSlider;
        private System.Windows.Controls.Label GUI_BookmapMajorSlider_Title;
        private System.Windows.Controls.Label GUI_BookmapMajorSlider_MinValue;
        private System.Windows.Controls.Label GUI_BookmapMajorSlider_MaxValue;
        private System.Windows.Controls.TextBox GUI_BookmapMajorSlider_TextBox;
        private System.Windows.Controls.Slider GUI_BookmapMarkSlider;
        private System.Windows.Controls.Label GUI_BookmapMarkSlider_Title;
        private System.Windows.Controls.Label GUI_BookmapMarkSlider_MinValue;
        private System.Windows.Controls.Label GUI_BookmapMarkSlider_MaxValue;
        private System.Windows.Controls.TextBox GUI_BookmapMarkSlider_TextBox;

        /// <summary>
        /// Lifecycle hook: SetDefaults fills the property defaults, Configure clears leftovers of
        /// an earlier run, Realtime starts the timer and builds the panel, and Terminated releases
        /// data, the panel, the timer, the HTTP client and the DX brushes.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = @"Bookmap by EvraLor.com";
                Name = "EvraLor #Bookmap";
                // Render-only indicator: OnBarUpdate is not overridden, so data and redraws come
                // from the timer, not from ticks.
                Calculate = Calculate.OnEachTick;
                IsOverlay = true;
                BarsRequiredToPlot = 0;
                DisplayInDataBox = true;
                DrawOnPricePanel = true;
                DrawHorizontalGridLines = true;
                DrawVerticalGridLines = true;
                PaintPriceMarkers = true;
                IsAutoScale = false;
                ScaleJustification = NinjaTrader.Gui.Chart.ScaleJustification.Right;
                // Keeps the instance working while the chart is inactive, so the timer-driven
                // downloads continue in the background.
                IsSuspendedWhileInactive = false;
                // Default values
                DaysToLoad = 1;
                ReverseChart = false;
                GUI = true;
                AdvancedGUI = true;
                DaysAgo = 0;

                // Lower bounds of the three threshold sliders. DefaultValues later copies
                // BookmapMinorValue into the other two lower bounds.
                BookmapMinor = 50;
                BookmapMinorValue = 50;
                BookmapMajor = 50;
                BookmapMajorValue = 50;
                BookmapMarkValue = 50;

                // Starting thresholds. GetData swaps them in when all three thresholds still equal
                // their lower bounds, which is the state DefaultValues leaves them in.
                BookmapMinorManualValue = 50;
                BookmapMajorManualValue = 150;
                BookmapMarkManualValue = 200;

                // Opacity of the gradient steps in OnRender goes from 100 minus BookmapLowOpacity
                // percent upward and is capped at 100 minus BookmapHighOpacity percent.
                BookmapLowOpacity = 75;
                BookmapHighOpacity = 25;

                BookmapProfileMaxWidth = 250;
                BookmapProfile = true;
                BookmapProfileRight = false;

                FuturesSpotAdjustment = true;
                MaxFontSize = 16;

                // Parameters of the sine gradients built by GenerateColors: MaxAngle scales the
                // angle and each channel has its own frequency and phase.
                AskMaxAngle = 0.75;
                AskRedFrequecny = 0.1;
                AskRedPhase = 0.3;

                AskGreenFrequecny = 0.5;
                AskGreenPhase = 0.5;

                AskBlueFrequecny = 0.3;
                AskBluePhase = 0.1;

                BidMaxAngle = 0.75;
                BidRedFrequecny = 0.0;
                BidRedPhase = 1.0;

                BidGreenFrequecny = 1.0;
                BidGreenPhase = 0.0;

                BidBlueFrequecny = 0.0;
                BidBluePhase = 0.0;
            }
            else if (State == State.Configure)
            {
                // Configure can run more than once per instance, so draw objects, the panel and
                // all data are cleared before the client id and tag are rebuilt.
                RemoveDrawObjects();
                DisposeGUI();
                DefaultValues();
                // Prefix plus the id from the tools helper; the result is used only to build the
                // coordinate tag.
                evralor_client = "CDPO" + EvraLorTools.Get_EvraLor_Client_ID();
                try
                {
                    AlertTrigger.Clear();
                    PlayAlert.Clear();
                }
                catch { }
            }
            else if (State == State.Terminated)
            {
                // Clearing happens under the lock so a render or parse still running on another
                // thread never sees a dictionary change mid-iteration.
                lock (Receive_Object)
                {
                    foreach(var x in BOOKMAP)
                    {
                        try
                        {
                            var tmp = x.Key;
                            BOOKMAP[tmp].Clear();
                        }
                        catch { }
                    }
                    BOOKMAP.Clear();
                    HighLow.Clear();
                }
                
                DisposeGUI();
                

                // Unhooking the handler and disabling the timer stop further IndicatorBuild calls
                // once the indicator is terminated.
                if (myTimer != null)
                {
                    myTimer.Enabled = false;
                    myTimer.Elapsed -= TimerEventProcessor;
                    myTimer = null;
                }
                if (ChartControl != null)
                {
                    ChartControl.MouseMove -= PanelMove_MouseMove;
                    ChartControl.SizeChanged -= Window_SizeChanged;
                }
                // The shared HttpClient is disposed here, after the timer that starts requests has
                // been stopped.
                Client.Dispose();
                PanelCoords = null;
                RemoveDrawObjects();

                // The DX brushes belong to the render target; dropping the array means a new
                // instance starts its first frame by building fresh brushes.
                if(BookmapAskFilldx != null)
                {
                    try
                    {
                        Array.Resize(ref BookmapAskFilldx, 0);
                        Array.Resize(ref BookmapBidFilldx, 0);
                        BookmapAskFilldx = null;
                        BookmapBidFilldx = null;
                    }
                    catch { }
                }
               

            }
            
            else if (State == State.Realtime)
            {
                // this_index is the first indicator of this class on the chart and ix is this
                // instance. If they differ, an earlier copy exists: with indicators [X1, Y, X2]
                // and this == X2, this_index is 0 and ix is 2, so X2 removes itself and
                // terminates.
                int this_index = -1;
                int ix = -1;
                for (int i = 0; ChartControl != null && i < ChartControl.Indicators.Count; i++)
                {
                    if (this.GetType() == ChartControl.Indicators[i].GetType() && this_index == -1)
                        this_index = i;
                    if (this == ChartControl.Indicators[i])
                        ix = i;
                }
                if (this_index != ix)
                {
                    Print("#BookMap Indicator already loaded");
                    ChartControl.Indicators.RemoveAt(ix);
                    SetState(State.Terminated);
                    return;
                }
                // Every elapsed event runs IndicatorBuild through TriggerCustomEvent and advances
                // the hide countdown, four times per second.
                myTimer = new System.Timers.Timer(250); // 250ms = 4 times per second
                myTimer.Elapsed += TimerEventProcessor;
                myTimer.Enabled = true;
                Client.Timeout = TimeSpan.FromSeconds(30);

                // Reset again on entering realtime, so historical processing leaves no partial
                // data, and the first timer tick fetches at once.
                DefaultValues();

                // Days starts as DaysToLoad and is capped at Max_Days, which
                // MaxBookmap_Calculation has just computed.
                Days = DaysToLoad;
                MaxBookmap_Calculation();
                if (Days > Max_Days)
                    Days = Max_Days;
                if (ChartControl != null)
                {
                    // Mouse moves over the whole chart continue a drag that started on the panel;
                    // size changes keep the panel inside the chart panel.
                    ChartControl.MouseMove += PanelMove_MouseMove;
                    ChartControl.SizeChanged += Window_SizeChanged;
                }
                BuildGUI();
            }
        }
        int Max_Days;
        /// <summary>
        /// Days that can be requested: whole days from the first loaded bar to now, plus one, minus
        /// DaysAgo, capped at 2; it stays 2 when no bars are loaded. A first bar 5 days back with
        /// DaysAgo 4 gives 5 + 1 - 4 = 2; a large DaysAgo gives zero or less, and the Days clamp
        /// then stops all queries.
        /// </summary>
        void MaxBookmap_Calculation()
        {
            Max_Days = 2;
            if (ChartBars.Count > 0)
                Max_Days = (DateTime.Now - Time.GetValueAt(0)).Days + 1 - DaysAgo;
            if (Max_Days > 2)
                Max_Days = 2;

        }

        /// <summary>
        /// Puts download and threshold state back to its start. Configure, the Realtime transition
        /// and the days selector call it, and it also creates the authorization window once a chart
        /// exists.
        /// </summary>
        private void DefaultValues()
        {
            // Setting the next fetch time to now makes the very next timer tick start a download.
            myUpdateTime = DateTime.Now;
            query_in_progress = false;
            EvraLor_Instrument = "";
            Days = DaysToLoad;
            last_loaded = DateTime.MinValue;
            try
            {
                // Clearing takes the data lock so it never overlaps a parse or a frame; the outer
                // try swallows any failure while clearing.
                lock (Receive_Object)
                {
                    if(BOOKMAP != null)
                    {
                        foreach (var x in BOOKMAP)
                        {
                            try
                            {
                                var tmp = x.Key;
                                BOOKMAP[tmp].Clear();
                            }
                            catch { }
                        }
                        BOOKMAP.Clear();
                        HighLow.Clear();
                    }
                    
                }
            }
            catch { }
            // Slider maximum until the first response sets the real value in GetData.
            MaxStrike = 100;
            last_ask = 0;
            last_bid = 0;
            type_askbid = 0;
            DailyVolume = 0;
            last_price = 0;
            prev_price = 0; // "price _1"
            lastvolume = 0;
            tick_type = 0;
            prev_tick_type = 0;
            aggregate_volume = 0;
            master_tick_id = 0;
            master_price = 0;
            ticknumber = 0;
            tick_id = 0;
            skip_first_record = true;
            // The Major and Mark lower bounds follow the Minor lower bound, and all three
            // thresholds start at their lower bounds; GetData detects this equality to load the
            // manual starting values.
            BookmapMajorValue = BookmapMinorValue;
            BookmapMarkValue = BookmapMinorValue;
            BookmapMinor = BookmapMinorValue;
            BookmapMajor = BookmapMajorValue;
            BookmapMark = BookmapMarkValue;

            // The authorizer window is a WPF object, so it is created on the dispatcher thread,
            // and only once per instance while Authorizer is null.
            if(ChartControl != null && Authorizer == null)
                Dispatcher.InvokeAsync((() => { try { Authorizer = new EvraLorTools.EvraLor_Authorizer(); } catch { return; } }));
        }
        /// <summary>
        /// Runs on a timer thread. TriggerCustomEvent hands IndicatorBuild to NinjaScript so it can
        /// read bar data; exceptions inside are swallowed so the timer keeps running.
        /// </summary>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            TriggerCustomEvent(o =>
            {
                try
                {
                    IndicatorBuild();
                }
                catch { }
            }, null);
            // The countdown label is refreshed on every tick while the hide countdown runs;
            // UpdateArrowUpIcon posts its own work to the dispatcher.
            if (GUIClosing)
                UpdateArrowUpIcon();
        }

        /// <summary>
        /// Starts a download at most once every UpdateFreq seconds. SetData is not awaited, so the
        /// method returns while the request runs, and ForceRefresh asks for a redraw on every tick.
        /// </summary>
        protected void IndicatorBuild()
        {
            ready_to_fetch = myUpdateTime <= DateTime.Now;
            if (ready_to_fetch)
            {
                myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
                SetData();
            }
            ForceRefresh();
        }
        /// <summary>
        /// Builds `number` opaque brushes. i runs from number down to 1 and incr = MaxAngle /
        /// number, so index 0 uses angle MaxAngle and the last index uses incr. Each channel is
        /// (sin(freq * angle + phase) + 1) / 2 scaled to 0..255. With the bid defaults, red is
        /// constant (sin 1 gives 234), blue is 127, and green goes from 214 at index 0 to 128 at
        /// index 99. When number is 0, the loop never runs and the array is empty.
        /// </summary>
        public Brush[] GenerateColors(int number, double MaxAngle, double FreqRed, double PhaseRed, double FreqGreen, double PhaseGreen, double FreqBlue, double PhaseBlue)
        {
            var colors = new List<Brush>(number);
            double incr = MaxAngle/number;
            for (int i = number; i > 0; i--)
            {
                var red = (Math.Sin(FreqRed * i * incr + PhaseRed) + 1) * 0.5;
                var green = (Math.Sin(FreqGreen * i * incr + PhaseGreen) + 1) * 0.5;
                var blue = (Math.Sin(FreqBlue * i * incr + PhaseBlue) + 1) * 0.5;
                colors.Add(new SolidColorBrush(System.Windows.Media.Color.FromArgb(
                            (byte)255, (byte)(red * 255), (byte)(green * 255), (byte)(blue * 255))));
            }
            return colors.ToArray();
        }

        /// <summary>
        /// Draws the heatmap for every visible bar. For each bar it takes the newest page inside
        /// the bar's time window, shifts the page's prices by the offsets of the enclosing HighLow
        /// segment, and fills one cell per level; the newest page can also be drawn as a horizontal
        /// size profile.
        /// </summary>
        protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
            if (Bars == null || ChartControl == null || chartScale == null || BOOKMAP.Count()==0 || ChartBars == null) return;
            // The 100 DX brushes per side are created on the first frame with data. Opacity rises
            // 0.5% per step: with BookmapLowOpacity 75 and BookmapHighOpacity 25, step i gets (25
            // + 0.5 i)%, so 25% at 0 and 74.5% at 99. With BookmapHighOpacity 50, steps from 50
            // upward are capped at 50%.
            if (BookmapAskFilldx == null)
            {
                BookmapAskFilldx = new SharpDX.Direct2D1.Brush[100];
                BookmapBidFilldx = new SharpDX.Direct2D1.Brush[100];

                AskGradient = GenerateColors(100, AskMaxAngle, AskRedFrequecny, AskRedPhase, AskGreenFrequecny, AskGreenPhase, AskBlueFrequecny, AskBluePhase);
                BidGradient = GenerateColors(100, BidMaxAngle, BidRedFrequecny, BidRedPhase, BidGreenFrequecny, BidGreenPhase, BidBlueFrequecny, BidBluePhase);

                for (int i = 0; i < 100; i++)
                {
                    BookmapBidFilldx[i] = BidGradient[i].ToDxBrush(RenderTarget);
                    BookmapBidFilldx[i].Opacity = ((float)(100 - BookmapLowOpacity + i * 0.5) > 100 - BookmapHighOpacity) ? ((float)(100 - BookmapHighOpacity) / 100) : ((float)(100 - BookmapLowOpacity + i * 0.5) / 100);
                    BookmapAskFilldx[i] = AskGradient[i].ToDxBrush(RenderTarget);
                    BookmapAskFilldx[i].Opacity = ((float)(100 - BookmapLowOpacity + i * 0.5) > 100 - BookmapHighOpacity) ? ((float)(100 - BookmapHighOpacity) / 100) : ((float)(100 - BookmapLowOpacity + i * 0.5) / 100);
                }
            }

			// Pixel distance between bars; cells are this wide, with a 2 px minimum.
			float tickWidth = chartControl.Properties.BarDistance;

			if ( BOOKMAP.Count() == 0 )	return;
			UpdateStrikeSliders();
			
			float xPos = tickWidth;
			
			// `top` holds the lowest visible price and `bottom` the highest, in decimal so they
			// compare exactly with the decimal price keys of BOOKMAP.
			decimal top = (decimal)chartScale.MinValue;
			decimal bottom = (decimal)chartScale.MaxValue;
			// TickSize goes through an invariant-culture string so the decimal tick has no binary
			// fraction error.
			decimal tickSize = decimal.Parse(TickSize.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
			string sTickSize = tickSize.ToString();
			string[] sTickSizes = sTickSize.Split(new char[] {'.', ','});
			if (sTickSizes[0] != sTickSize)
			{
				int precision = sTickSizes[1].Length;
			}

			// Pixels per tick: chart height divided by the number of ticks in the visible range. A
			// 400 px chart showing 20 points with tick 0.25 gives 80 ticks and 5 px cells.
			double asq = (ChartControl.ActualHeight / (double)((bottom - top) / tickSize));
			double w = tickWidth;
			double h = asq;
			// Cells are at least 2 px in each direction so they stay visible when zoomed far out.
			if(w < 2) w = 2;
			if(h < 2) h = 2;

            // Per-frame DX resources; they are disposed at the end of this method.
            SharpDX.Direct2D1.Brush AskBrushdx = BookmapAskStroke.ToDxBrush(RenderTarget);
            SharpDX.Direct2D1.Brush BidBrushdx = BookmapBidStroke.ToDxBrush(RenderTarget);

            // Profile text is 80% of the cell height and capped at MaxFontSize: a 5 px cell gives
            // size 4, a 30 px cell gives 24 capped to 16 by default.
            SimpleFont txtfont = new SimpleFont() 
            {                
                Family = new FontFamily("Calibri, Arial"),
                Size = h * 0.8
            };
            if (txtfont.Size > MaxFontSize)
                txtfont.Size = MaxFontSize;

            SharpDX.DirectWrite.TextFormat BookmapProfileText = txtfont.ToDirectWriteTextFormat();

            SharpDX.Direct2D1.Brush BookmapProfiletxtColor = new SolidColorBrush(System.Windows.Media.Colors.Black).ToDxBrush(RenderTarget);
            
            // The last time used is the earlier of the last painted time and the newest bar time,
            // so bar indices never run past loaded data.
            DateTime first = chartControl.FirstTimePainted;
            DateTime last = chartControl.LastTimePainted < Time[0] ? chartControl.LastTimePainted : Time[0];
            int startIdx = ChartBars.GetBarIdxByTime(chartControl, first);
            int endIdx = ChartBars.GetBarIdxByTime(chartControl, last);

            int barsToPaint = (int)Math.Round((bottom - top) / tickSize);

            long ask=0, bid=0;
            float Ypt;
            decimal value;
            float profile_chart_y_diff = 0;
            decimal profile_chart_diff = 0;
            // Held for the whole frame so the download thread cannot replace or clear pages while
            // they are drawn.
            lock (Receive_Object)
            {
                try
                {
                    // For each segment, finds its chart bars, takes their real high and low, and
                    // records how far the server's extremes lie from them in price and in pixels.
                    // The heatmap is then drawn shifted by this offset.
                    foreach (var key in HighLow)
                    {
                        DateTime StartTime = key.Key;
                        DateTime EndTime = key.Value.EndTime;
                        try {
                            // search for start_bar
                            int start_bar = ChartBars.GetBarIdxByTime(chartControl, StartTime);
                            // Moves start_bar past every bar stamped at or before the segment
                            // start, so the scan begins with the first bar stamped after it.
                            while ((start_bar < ChartBars.Count ) && (StartTime >= ChartBars.GetTimeByBarIdx(chartControl, start_bar)))
                            {
                                start_bar++;
                            }
                            // search for end_bar
                            int end_bar = ChartBars.GetBarIdxByTime(chartControl, EndTime);
                            // Moves end_bar back until its time is at or before the segment end,
                            // never below start_bar.
                            while( (end_bar > start_bar) && ( EndTime < ChartBars.GetTimeByBarIdx(chartControl, end_bar)))
                            {
                                end_bar--;
                            }

                            // get high and low
                            double HighValue = Bars.GetHigh(start_bar);
                            double LowValue = Bars.GetLow(start_bar);
                            DateTime HighValueTime = Bars.GetTime(start_bar);
                            DateTime LowValueTime = Bars.GetTime(start_bar);
                            // Scans start_bar through end_bar for the highest high and lowest low
                            // and keeps when each occurred; the scan stops before the chart's last
                            // bar.
                            while ((start_bar <= end_bar) && (start_bar < ChartBars.Count - 1))
                            {
                                if (HighValue < Bars.GetHigh(start_bar))
                                {
                                    HighValue = Bars.GetHigh(start_bar);
                                    HighValueTime = Bars.GetTime(start_bar);
                                }
                                if (LowValue > Bars.GetLow(start_bar))
                                {
                                    LowValue = Bars.GetLow(start_bar);
                                    LowValueTime = Bars.GetTime(start_bar);
                                }
                                start_bar++;
                            }

                            // Set boundaries of profile highest high and lowest low and Y position diff
                            decimal high = HighLow[key.Key].high;
                            decimal low = HighLow[key.Key].low;
                            // In reversed mode prices are shown as reciprocals, which flips their
                            // order, so the server high becomes 1/low and the low 1/high: low 1.25
                            // and high 1.30 give high 0.8 and low about 0.769.
                            if(ReverseChart)
                            {
                                var tmp = high;
                                high = 1 / low;
                                low = 1 / tmp;
                            }

                            // The offset is anchored at whichever chart extreme came later: the
                            // high by default, the low when the low happened first. A server high
                            // of 4510.25 against a chart high of 4500.00 gives a price offset of
                            // 10.25, so a level at 4510.25 is drawn at 4500.00.
                            HighLow[key.Key].profile_chart_y_diff = (float)chartScale.GetYByValue((double)high) - (float)chartScale.GetYByValue(HighValue);
                            HighLow[key.Key].profile_chart_diff = high - (decimal)HighValue;
                            if (LowValueTime < HighValueTime)
                            {
                                HighLow[key.Key].profile_chart_y_diff = (float)chartScale.GetYByValue((double)low) - (float)chartScale.GetYByValue(LowValue);
                                HighLow[key.Key].profile_chart_diff = low - (decimal)LowValue;
                            }
                            // With the adjustment off, or when the bar lookup throws (as in the
                            // catch below), the offsets are zero and prices are drawn as received.
                            if(FuturesSpotAdjustment == false)
                            {
                                HighLow[key.Key].profile_chart_y_diff = 0;
                                HighLow[key.Key].profile_chart_diff = 0;
                            }
                            
                        }
                        catch
                        {
                            HighLow[key.Key].profile_chart_y_diff = 0;
                            HighLow[key.Key].profile_chart_diff = 0;
                        }
                        
                    }
                    // Look to latest bookmap
                    var maxkey = BOOKMAP.Keys.Max();
                    // Bar index that owns the profile; -1 until claimed. Bars are visited newest
                    // first, so the rightmost visible bar that shows the newest page claims it and
                    // all other bars skip the profile.
                    int startIdx_old = -1;
                    for (int idx = endIdx; idx >= startIdx; idx--)
                    {
                        // A bar's window runs from Period() minutes before its time up to its
                        // time, inclusive. For a 5-minute bar stamped 10:05 it is 10:00 to 10:05,
                        // and the newest page in it is used, say 10:04. An empty window makes Max
                        // throw; key then stays MinValue and the bar is skipped.
                        DateTime currentTime = ChartBars.GetTimeByBarIdx(chartControl, idx);
                        DateTime startTime = currentTime.AddMinutes(-1 * Period());
                        DateTime key = DateTime.MinValue;
                        try
                        {
                           key = BOOKMAP.Keys.Where(o => o >= startTime && o <= currentTime).Max();
                        }
                        catch {
                           
                        }

                        if (key == DateTime.MinValue || !BOOKMAP.ContainsKey(key))
                            continue;

                        // Takes the offsets of the segment that contains the window start. If none
                        // contains it, the values of the last segment visited stay in effect.
                        foreach(var x in HighLow)
                        {
                            DateTime StartTime = x.Key;
                            DateTime EndTime = x.Value.EndTime;
                            profile_chart_y_diff = HighLow[x.Key].profile_chart_y_diff;
                            profile_chart_diff = HighLow[x.Key].profile_chart_diff;
                            if (StartTime <= startTime && startTime< EndTime)
                                break;
                        }

                        xPos = chartControl.GetXByTime(currentTime);

                        // Each price level of the chosen page. Levels whose shifted price falls
                        // outside the visible range are skipped; in reversed mode the reciprocal
                        // of the level is tested instead.
                        foreach (var key2 in BOOKMAP[key])
                        {
                            value = (decimal)key2.Key;
                            if( !ReverseChart )
                            {
                                if ((value - profile_chart_diff) < top || (value - profile_chart_diff) > bottom)
                                    continue;
                            }
                            else
                            {
                                if ((1/value - profile_chart_diff) < top || (1/value - profile_chart_diff) > bottom)
                                    continue;
                            }

                            ask = BOOKMAP[key][value].ask;
                            bid = BOOKMAP[key][value].bid;

                            // One side of a level is always zero after parsing, so total is the
                            // size of the level; levels with no size are skipped.
                            long total = ask + bid;
                            if(total == 0)
                                continue;

                            // A level passes when its size reaches BookmapMinor, or when the page
                            // is the newest one, a profile is on, and this bar owns or can claim
                            // the profile, so small levels still appear in the profile.
                            if ((total >= BookmapMinor) || (key == maxkey && (BookmapProfile || BookmapProfileRight) && (startIdx_old == idx || startIdx_old == -1)))
                            {
                                // In reversed mode the price becomes its reciprocal and the sides
                                // swap: ask 30, bid 0 turns into bid 30, ask 0.
                                if (ReverseChart)
                                {
                                    value = 1 / value;
                                    bid = ask;
                                    ask = total - bid;
                                }

                                // The pixel offset of the segment moves the cell from the server
                                // price onto the chart price.
                                Ypt = (float)chartScale.GetYByValue((double)value) - (float)profile_chart_y_diff;

                                // Gradient index is the size as a percent of BookmapMajor, clamped
                                // to 0..99. With Major 150, size 75 gives 50 and size 150 gives
                                // 100, stored as 99; any size above Major also gets 99.
                                var value_percent = (int)Math.Round(100.0 * (double)total / BookmapMajor, 0);
                                if (value_percent < 0)
                                    value_percent = 0;
                                if (value_percent > 99)
                                    value_percent = 99;
                                if (total > BookmapMajor) value_percent = 99;

                                // The cell itself needs the full BookmapMinor size; the half-pixel
                                // padding closes gaps between neighbouring cells.
                                if(total >= BookmapMinor)
                                {
                                    SharpDX.RectangleF rect = new SharpDX.RectangleF((float)(xPos - (w / 2) - 0.5), (float)(Ypt - (h / 2) - 0.5), (float)(w + 0.5), (float)(h + 0.5));
                                    RenderTarget.FillRectangle(rect, ask>0 ? BookmapAskFilldx[value_percent] : BookmapBidFilldx[value_percent]);
                                    // Levels above BookmapMark get 2 px lines along the top and
                                    // bottom edges of the cell.
                                    if (total > BookmapMark)
                                    {
                                        RenderTarget.DrawLine(new SharpDX.Vector2((float)(xPos - (w / 2) - 1), (float)(Ypt - (h / 2))), new SharpDX.Vector2((float)(xPos - (w / 2) - 1) + (float)(w + 2.5), (float)(Ypt - (h / 2))), ask > 0 ? AskBrushdx : BidBrushdx, 2);
                                        RenderTarget.DrawLine(new SharpDX.Vector2((float)(xPos - (w / 2) - 1), (float)(Ypt + (h / 2) - 1)), new SharpDX.Vector2((float)(xPos - (w / 2) - 1) + (float)(w + 2.5), (float)(Ypt + (h / 2) - 1)), bid > 0 ? AskBrushdx : BidBrushdx, 2);
                                    }
                                }

                                if(key == maxkey)
                                {
                                    if (BookmapProfile || BookmapProfileRight)
                                    {
                                        if (startIdx_old == idx || startIdx_old == -1)
                                        {
                                            startIdx_old = idx;
                                            // Bar length is the size relative to the biggest level
                                            // of the first page line, scaled to
                                            // BookmapProfileMaxWidth, plus 4 px: size 500 against
                                            // 1000 with width 250 gives 129 px.
                                            float x2Pos = (float)((double)total * (double)BookmapProfileMaxWidth / (double)highest_value_in_last_page) + 4;

                                            float text_width = 1;
                                            float text_height = 1;

                                            // Text is measured only when cells are taller than 6
                                            // px and MaxFontSize is not 0; the 1.2 factor adds
                                            // padding around the measured box.
                                            if (h > 6 && MaxFontSize > 0)
                                            {
                                                FormattedText text = new FormattedText(total.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, txtfont.Typeface, txtfont.Size, new SolidColorBrush(System.Windows.Media.Colors.Black), VisualTreeHelper.GetDpi(chartControl).PixelsPerDip);
                                                text_width = (float)text.Width * 1.2f;
                                                text_height = (float)text.Height * 1.2f; 
                                            }
                                            // The profile starts three bar widths right of the
                                            // bar, is skipped when that start lies past the panel
                                            // edge, and is cut to the remaining width when it
                                            // would run past the edge.
                                            if (BookmapProfile)
                                            {
                                                float btm = xPos + (tickWidth * 3);
                                                if ((btm - 4) < ChartPanel.W)
                                                {
                                                    if ((xPos + x2Pos) > ChartPanel.W)
                                                        x2Pos = (ChartPanel.W - btm - 4);
                                                    RenderTarget.FillRectangle(new SharpDX.RectangleF((float)btm, (float)(Ypt - (h / 2) - 0.5), x2Pos, (float)(h + 0.5)), ask > 0 ? BookmapAskFilldx[value_percent] : BookmapBidFilldx[value_percent]);
                                                    if (h > 6 && MaxFontSize > 0)
                                                        RenderTarget.DrawText(total.ToString(), BookmapProfileText, new SharpDX.RectangleF((float)(btm+3), (float)(Ypt - (text_height/2) - 0.5), ChartPanel.W - btm - 4, (float)text_height), BookmapProfiletxtColor);
                                                    if (total > BookmapMark)
                                                        RenderTarget.DrawRectangle(new SharpDX.RectangleF((float)btm, (float)(Ypt - (h / 2) - 0.5), x2Pos, (float)(h - 1)), ask > 0 ? AskBrushdx : BidBrushdx);
                                                }
                                            }

                                            // This profile is anchored 1 px inside the panel's
                                            // right edge and grows to the left, with the size text
                                            // right-aligned against the edge.
                                            if (BookmapProfileRight)
                                            {
                                                float etp = ChartPanel.W - 1;
                                                if ((xPos - x2Pos) > ChartPanel.W)
                                                    x2Pos = (ChartPanel.W - etp - 4);
                                                RenderTarget.FillRectangle(new SharpDX.RectangleF((float)(etp - x2Pos), (float)(Ypt - (h / 2) - 0.5), x2Pos, (float)(h + 0.5)), ask > 0 ? BookmapAskFilldx[value_percent] : BookmapBidFilldx[value_percent]);
                                                if (h > 6 && MaxFontSize > 0)
                                                    RenderTarget.DrawText(total.ToString(), BookmapProfileText, new SharpDX.RectangleF((float)(etp - 3 - text_width), (float)(Ypt - (text_height / 2) - 0.5), text_width + 1, (float)text_height), BookmapProfiletxtColor);
                                                if (total > BookmapMark)
                                                    RenderTarget.DrawRectangle(new SharpDX.RectangleF((float)(etp - x2Pos), (float)(Ypt - (h / 2) - 0.5), x2Pos, (float)(h - 1)), ask > 0 ? AskBrushdx : BidBrushdx);
                                            }
                                        }
                                    }   
                                }  
                            }
                        }
                    }
                } catch (Exception e) {
                    // Render errors go to the NinjaScript output window, so one bad frame does not
                    // stop later frames.
                    this.Print(e.ToString());
                }
            }

            // Only the per-frame resources are disposed; the gradient brushes stay for later
            // frames.
            BookmapProfiletxtColor.Dispose();

            AskBrushdx.Dispose();
            BidBrushdx.Dispose();

            BookmapProfileText.Dispose();
        }
        /// <summary>
        /// Minutes covered by one bar: the bar value for minute charts, 1440 for daily, 10080 for
        /// weekly, otherwise 60. The same value sizes the render window and the query timeframe.
        /// </summary>
        protected int Period()
        {
            int ret = 60;
            if (Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Minute)
                ret = Bars.BarsPeriod.Value;
            if (Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Day)
                ret = 60 * 24;
            if (Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Week)
                ret = 60*24*7;
            return ret;
        }
        /// <summary>
        /// Prepares and starts a download: maps the chosen instrument to a symbol code, removes the
        /// indicator when that code is unsupported, checks the chart period, and then starts
        /// Send_Query without waiting, or, when Days is 0 or less, only refreshes the authorization
        /// icon.
        /// </summary>
        protected async Task SetData(bool CancelPreviousRequests = false)
        {
            if (query_in_progress && CancelPreviousRequests == false)
                return;
            // "AUTO" keeps the chart's own instrument; any other choice is sent as the instrument
            // query value.
            var symbol_as_futures = "AUTO";
            if (NinjaTraderInstrument != NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.AUTO)
            {
                switch (NinjaTraderInstrument)
                {
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.AUDUSD__6A: symbol_as_futures = "6A"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.GBPUSD__6B: symbol_as_futures = "6B"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.USDCAD__6C: symbol_as_futures = "6C"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.EURUSD__6E: symbol_as_futures = "6E"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.USDJPY__6J: symbol_as_futures = "6J"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.USDCHF__6S: symbol_as_futures = "6S"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.NZDUSD__6N: symbol_as_futures = "6N"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.USDMXN__6M: symbol_as_futures = "6M"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.GC__XAUUSD_Gold: symbol_as_futures = "GC"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.CL__Crude_Oil: symbol_as_futures = "CL"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.ES__SP500: symbol_as_futures = "ES"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.NQ__Nasdaq100: symbol_as_futures = "NQ"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.MNQ__Micro_Nasdaq: symbol_as_futures = "MNQ"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.YM__Dow_Jones_US30: symbol_as_futures = "YM"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.FDAX__Dax40: symbol_as_futures = "FDAX"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.RTY__Russel_2000: symbol_as_futures = "RTY"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.BRN__Brent_Oil: symbol_as_futures = "BRN"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.NG__Natural__Gas: symbol_as_futures = "NG"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.SI__XAGUSD_Silver: symbol_as_futures = "SI"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.DX__Dollar_Index: symbol_as_futures = "DX"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.FESX__Euro_Stoxx50: symbol_as_futures = "FESX"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.ZB__US_Bonds: symbol_as_futures = "ZB"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.HG__Copper: symbol_as_futures = "HG"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.ZW__Wheat: symbol_as_futures = "ZW"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.WIN__iBovespa: symbol_as_futures = "WIN"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.WDO__USDBRL: symbol_as_futures = "WDO"; break;
                    // Crypto 
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.BTCUSDT__Bitcoin: symbol_as_futures = "BTC"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.ETHUSDT__Etherium: symbol_as_futures = "ETH"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.ADAUSDT__Cardano: symbol_as_futures = "ADAUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.APEUSDT__ApeCoin: symbol_as_futures = "APEUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.AVAXUSDT__Avalanche: symbol_as_futures = "AVAXUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.BNBUSDT__Binance_Coin: symbol_as_futures = "BNBUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.DOTUSDT__Polkadot: symbol_as_futures = "DOTUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.FTMUSDT__Fantom: symbol_as_futures = "FTMUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.GMTUSDT__Green_Metaverse: symbol_as_futures = "GMTUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.LINKUSDT__ChainLink: symbol_as_futures = "LINKUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.LITUSDT__Litentry: symbol_as_futures = "LITUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.LTCUSDT__LiteCoin: symbol_as_futures = "LTCUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.NEARUSDT__Near_Protocol: symbol_as_futures = "NEARUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.PEOPLEUSDT_ConstitutionDAO: symbol_as_futures = "PEOPLEUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.SOLUSDT__Solana: symbol_as_futures = "SOLUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.TRXUSDT__Tron: symbol_as_futures = "TRXUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.WAVESUSDT__Waves: symbol_as_futures = "WAVESUSD"; break;
                    case NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.XRPUSDT__Ripples: symbol_as_futures = "XRPUSD"; break;
                    default: symbol_as_futures = "AUTO"; break;
                }
            }
            symbol_as_futures = symbol_as_futures.ToUpper();
            // Only this short list passes. Codes mapped above but missing here, such as 6C or the
            // crypto symbols, reach the message box and unload the indicator.
            if (symbol_as_futures != "6A" && symbol_as_futures != "6B" && symbol_as_futures != "6E" && symbol_as_futures != "6J" && symbol_as_futures != "RTY" && symbol_as_futures != "ES"
                && symbol_as_futures != "YM" && symbol_as_futures != "NQ" && symbol_as_futures != "GC" && symbol_as_futures != "CL" && symbol_as_futures != "AUTO")
            {
                string MsgBox_Text_Instrument_Not_Supported = "Instrument " + symbol_as_futures + " is not supported. \n\nBookmap works only on 6A, 6B, 6E, 6J, GC, CL, ES, NQ, YM,  RTY.";
                System.Windows.MessageBox.Show(MsgBox_Text_Instrument_Not_Supported, "Instrument not supported");
                // Same lookup as in the Realtime state, but here only this instance's index
                // matters: it is removed from the chart and terminated.
                int this_index = -1;
                int ix = -1;
                for (int i = 0; ChartControl != null && i < ChartControl.Indicators.Count; i++)
                {
                    if (this.GetType() == ChartControl.Indicators[i].GetType() && this_index == -1)
                        this_index = i;
                    if (this == ChartControl.Indicators[i])
                        ix = i;
                }
                if (ix > -1)
                {
                    Print("#BookMap Indicator  finished, instrument " + symbol_as_futures + " is not supported");
                    ChartControl.Indicators.RemoveAt(ix);
                    SetState(State.Terminated);
                }
                return;
            }
            

            // Local time in application time, formatted the same way the parser expects page
            // times.
            var current_time_for_NT8 = (Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm"));
            var symbol_for_query = Instrument.MasterInstrument.Name;
            var expiration_for_query = Instrument.Expiry.ToString("MM-yy");
            // Period() has answers only for minute, day and week bars; other chart types are
            // reported and get no query.
            if (Bars.BarsPeriod.BarsPeriodType != NinjaTrader.Data.BarsPeriodType.Minute && Bars.BarsPeriod.BarsPeriodType != NinjaTrader.Data.BarsPeriodType.Day && Bars.BarsPeriod.BarsPeriodType != NinjaTrader.Data.BarsPeriodType.Week)
            {
                Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());
                return;
            }
            if (Days > 0)
                Send_Query(symbol_for_query, expiration_for_query, (Period()), current_time_for_NT8, symbol_as_futures, last_loaded);
            else
            {
                UpdateAuthorizationIcon();
            }
        }
        /// <summary>
        /// Builds the GET query from the symbol, expiry, timeframe, times and Days, downloads the
        /// response, retries once after refreshing authorization when the body begins with "alert",
        /// and passes the text to GetData through Received_Data.
        /// </summary>
        private async Task Send_Query(string symbol, string expiration, int period, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
        {

            string EvraLor_Site = "evralor.com";
            string EvraLor_MT4_Bridge = "/scripts/global_bookmap.php";
            string currentTime = DateTime.Now.ToString();
            string _Data = "";

            // The flag is set before the request so the next timer tick skips SetData while this
            // download is pending.
            query_in_progress = true;
           if(period ==0)
                return;
            var vars = "?symbol=" + symbol + "&expiration=" + expiration + "&timeframe=" + period.ToString() + "&usertime=" + timecurrent_in_NT + "&instrument=" + chartinstrument + "&lastloaded=" + (lastloaded).ToString("yyyy.MM.dd HH:mm") +
                "&mtgmt=" + NinjaTrader_GMT + "&days=" + Days + "&daysago=" + DaysAgo + "&company=NinjaTrader%20User";
            var wc_query_string = "https://" + EvraLor_Site + EvraLor_MT4_Bridge + vars;
            try
            {
                // Any earlier request still pending on the shared client is cancelled before the
                // new one is sent.
                Client.CancelPendingRequests();
                HttpResponseMessage response = await Client.GetAsync(wc_query_string);
                if (response.IsSuccessStatusCode)
                {
                    string responseBodyAsText = await response.Content.ReadAsStringAsync();
                    _Data = responseBodyAsText.ToString();
                    // A response shorter than five characters throws here; the catch turns it into
                    // an empty string, and GetData then returns without parsing.
                    if(_Data.Substring(0, 5).ToLower() == "alert")
                    {
                        await RefreshAuthorization();
                        response = await Client.GetAsync(wc_query_string);
                        if (response.IsSuccessStatusCode)
                        {
                            responseBodyAsText = await response.Content.ReadAsStringAsync();
                            _Data = responseBodyAsText.ToString();
                        }
                    }
                }
            }
            catch
            {
                _Data = "";
            }
            // The hand-off takes the data lock so GetData or a frame never sees half-written
            // state.
            lock (Receive_Object)
            {
                Received_Data = _Data;
            }
            query_in_progress = false;
            // Parsing starts without waiting; GetData takes the lock itself.
            GetData();
        }

        protected async Task GetData()
        {
            if (Received_Data == "")
                return;
            string _Data = "";
            lock (Receive_Object)
            {
                _Data = Received_Data;
                try
                {
                    // Check if access was denied 
                    if (_Data.Substring(0, 5).ToLower() == "alert")
                        got_access_denied = true;
                    else if (got_access_denied == true)
                    {
                        got_access_denied = false;
                        RefreshAuthorization();
                    }
                    string[] s_array = _Data.Split(new char[] { '\n' });
                    int cnt_lines = s_array.Count();
                    string[] arrItems = null;


                    if (cnt_lines > 0)
                    {
                        try
                        {
                            string text = s_array[0].TrimStart(' ');

                            // The bracket must not be at position 0. A header ending in "[3]" sets
                            // GMT to 3, once per instance.
                            if (s_array[0].Length > 5 && GMT_SET == false)
                            {
                                int x1 = s_array[0].IndexOf('[');
                                int x2 = s_array[0].IndexOf(']');
                                if (x1 > 0 && x2 > 0)
                                {
                                    GMT = System.Convert.ToInt32(s_array[0].Substring(x1 + 1, x2 - x1 - 1));
                                    GMT_SET = true;
                                }
                            }

                            // Header tokens are separated by single spaces; tokens 1 to 4 form the
                            // start and end times and tokens 5 and 6 the high and low.
                            arrItems = text.Split(' ');
                            EvraLor_Instrument = arrItems[0];
                            try
                            {
                                string start_time = arrItems[1] + " " + arrItems[2];
                                string end_time = arrItems[3] + " " + arrItems[4];
                                string high_value = arrItems[5];
                                string low_value = arrItems[6];
                                DateTime st = DateTime.ParseExact(start_time, "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                DateTime et = DateTime.ParseExact(end_time, "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                decimal low = EvraLorTools.ToDecimal(low_value);
                                decimal high = EvraLorTools.ToDecimal(high_value);
                                HighLow[st] = new highlow() { high = high, low = low, EndTime = et };
                            }
                            catch (Exception e)
                            {

                            }
                        }
                        catch { }

                    }
                    

                    int i = 1;
                    while (i < cnt_lines && cnt_lines > 1)
                    {
                        if (i >= cnt_lines) break;
                        // After "#end" the next line is read as a segment header. The following
                        // iteration also hands that header to ProcessBookmapLine, which finds no
                        // '#', returns 0 and so skips it.
                        if(s_array[i] == "#end")
                        {
                            i++;
                            if(i < cnt_lines)
                            {
                                try
                                {
                                    // A header shorter than two characters is not parsed; continue
                                    // jumps straight to the next iteration, where the page branch
                                    // discards it.
                                    if (s_array[i].Length < 2)
                                        continue;
                                    if (i > 1)
                                        arrItems = s_array[i].TrimStart(' ').Split(' ');

                                    string start_time = arrItems[1] + " " + arrItems[2];
                                    string end_time = arrItems[3] + " " + arrItems[4];
                                    string high_value = arrItems[5];
                                    string low_value = arrItems[6];
                                    DateTime st = DateTime.ParseExact(start_time, "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                    DateTime et = DateTime.ParseExact(end_time, "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                    decimal low = EvraLorTools.ToDecimal(low_value);
                                    decimal high = EvraLorTools.ToDecimal(high_value);
                                    HighLow[st] = new highlow() { high = high, low = low, EndTime = et };
                                    
                                }
                                catch (Exception e)
                                {

                                }
                            }

                            
                        }
                        else
                        {
                            // Only the first page line of the response sets the profile width
                            // reference and latest_time_in_book.
                            long bookmap_ask = ProcessBookmapLine(s_array[i], true);
                            if (i == 1)
                            {
                                highest_value_in_last_page = bookmap_ask;
                                latest_time_in_book = time_of_page;
                            }

                            i++;
                        }
                    }
                    int ccc = 0;
                    try
                    {
                        ccc = BOOKMAP.Count();
                    }
                    catch { }
                    // MaxStrike is rebuilt from scratch as the largest ask or bid size over every
                    // stored level of every page.
                    if(ccc > 0)
                        MaxStrike = 0;

                    long ask_last = 0, bid_last;
                    foreach (var key in BOOKMAP)
                    {
                        try
                        {
                            var bookkey = key.Key;
                            foreach (var x in key.Value)
                            {
                                if (x.Value.enabled)
                                {
                                    ask_last = x.Value.ask;
                                    bid_last = x.Value.bid;
                                    if (MaxStrike < ask_last)
                                        MaxStrike = ask_last;
                                    if (MaxStrike < bid_last)
                                        MaxStrike = bid_last;
                                }
                            }
                        }
                        catch
                        { }
                    }

                    // With no sizes stored, MaxStrike falls back to twice the manual Major value,
                    // so 300 with the default of 150.
                    if (MaxStrike == 0)
                        MaxStrike = BookmapMajorManualValue * 2;

                    // All three thresholds equal to their lower bounds means they were just reset
                    // by DefaultValues, so the manual starting values are loaded: by default 50,
                    // 150 and 200.
                    if(BookmapMinor == BookmapMinorValue && BookmapMajor== BookmapMajorValue && BookmapMark == BookmapMarkValue )
                    {
                        BookmapMinor = BookmapMinorManualValue;
                        BookmapMajor = BookmapMajorManualValue;
                        BookmapMark = BookmapMarkManualValue;
                    }


                    // Each threshold is clamped to MaxStrike and then to its lower bound, so the
                    // lower bound wins: Minor 50 with MaxStrike 40 becomes 40, then 50 again.
                    if (BookmapMinor > MaxStrike)
                        BookmapMinor = MaxStrike;
                    if (BookmapMinor < BookmapMinorValue)
                        BookmapMinor = BookmapMinorValue;
                    if (BookmapMajor > MaxStrike)
                        BookmapMajor = MaxStrike;
                    if (BookmapMajor < BookmapMajorValue)
                        BookmapMajor = BookmapMajorValue;
                    if (BookmapMark > MaxStrike)
                        BookmapMark = MaxStrike;
                    if (BookmapMark < BookmapMarkValue)
                        BookmapMark = BookmapMarkValue;
                }
                catch { }
                finally {
                    // Runs even after a parse error, so a bad response is dropped rather than
                    // parsed again on the next call.
                    Received_Data = "";
                }
            }
            // Called outside the lock; it posts its work to the dispatcher and requests a redraw.
            UpdateAuthorizationIcon();
        }

        /// <summary>
        /// Parses a page line "time#price;size#price;size...". Positive sizes become ask, negative
        /// sizes bid. It replaces any stored page with the same time and returns the largest
        /// absolute size: "...#4500.25;120#4500.00;-80" stores ask 120 and bid 80 and returns 120.
        /// Lines without '#' or with a bad time return 0.
        /// </summary>
        private long ProcessBookmapLine(string line, bool evralor_confirmed = true)
        {
            int i;
            string[] arrItems = null;
            long Bookmap_Ask = 0;

            try
            {
                arrItems = line.Split(new char[] { '#' });
                DateTime date_Received = DateTime.MinValue;
                decimal price_Received = 0;
                long value_Received = 0;

                if (arrItems.Count() >= 2)
                {
                    try
                    {
                        date_Received = DateTime.ParseExact(arrItems[0], "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        
                    }
                    catch
                    {
                        return 0;
                    }
                    if (date_Received == DateTime.MinValue)
                        return 0;

                    // last_loaded only moves forward, so pages that arrive out of order do not
                    // move it back.
                    time_of_page = date_Received;
                    if (last_loaded < date_Received)
                        last_loaded = date_Received;


                    try
                    {
                        // A page with an existing time is emptied and refilled, so resending a
                        // page replaces it instead of adding to it.
                        if (BOOKMAP.ContainsKey(date_Received))
                            BOOKMAP[date_Received].Clear();
                        else
                            BOOKMAP[date_Received] = new Dictionary<decimal, heatmap>();
                    }catch { }

                    int cnt_items = arrItems.Count();
                    heatmap value = new heatmap();
                    Bookmap_Ask = 0;
                    for (i = 1; i < cnt_items; i++)
                    {

                        price_Received = 0;
                        value_Received = 0;

                        try
                        {
                            var ladder_data = arrItems[i].Split(';');
                            price_Received = EvraLorTools.ToDecimal(ladder_data[0]);
                            // A size that is not an integer or does not fit in int makes Convert
                            // throw; that item is skipped and the rest of the line is kept.
                            value_Received = Convert.ToInt32(ladder_data[1]);
                            if (Bookmap_Ask < Math.Abs(value_Received))
                                Bookmap_Ask = Math.Abs(value_Received);
                        }
                        catch
                        {
                            continue;
                        }
                        value.ask = (value_Received > 0) ? value_Received : 0;
                        value.bid = (value_Received < 0) ? Math.Abs(value_Received) : 0;
                        value.enabled = true;
                        try
                        {
                            // heatmap is a struct, so this stores a copy, and reusing `value` on
                            // the next item does not change stored levels. A repeated price in one
                            // line keeps the last value.
                            BOOKMAP[date_Received][price_Received] = value;
                        }
                        catch { }
                    }

                    // After any page with a valid time, later queries ask for one day only.
                    Days = 1;
                }
            }
            catch { }
            return Bookmap_Ask;
        }

        /// <summary>
        /// Takes the panel apart on the dispatcher: detaches every handler, removes every child,
        /// removes the panel from the chart, and closes the authorizer window. The coordinate draw
        /// object is removed at once, before the posted work runs.
        /// </summary>
        private void DisposeGUI()
        {
            if (ChartControl == null)
                return;
            ChartControl.Dispatcher.InvokeAsync((() =>
            {
                if (GUI_Panel != null)
                {
                    // Already on the dispatcher thread here, so the synchronous Invoke inside
                    // Remove_Advanced_GUI runs at once.
                    Remove_Advanced_GUI();
                    
                    if (GUI_Grid != null)
                    {
                        if (Expiration_Canvas != null)
                        {
                            if (Expiration_Icon != null)
                            {
                                Expiration_Grid.Children.Remove(Expiration_Icon);
                                Expiration_Icon = null;
                                Expiration_Canvas.Children.Remove(Expiration_Grid);
                                Expiration_Grid = null;
                            }
                            if (Access_Denied_Label != null)
                            {
                                try
                                {
                                    Refresh_Grid.Children.Remove(Access_Denied_Label);
                                }
                                catch { }
                                Access_Denied_Label.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(PanelMove_MouseDown);
                                Access_Denied_Label.MouseMove -= new System.Windows.Input.MouseEventHandler(PanelMove_MouseMove);
                                Access_Denied_Label = null;
                            }
                            if (Refresh_Icon != null)
                            {
                                try
                                {
                                    Refresh_Grid.Children.Remove(Refresh_Icon);
                                }
                                catch { }
                                Refresh_Icon = null;
                            }

                            Refresh_Canvas.Children.Remove(Refresh_Grid);
                            Refresh_Grid = null;

                            if (ArrowDown_Icon != null)
                            {
                                try
                                {
                                    ArrowDown_Grid.Children.Remove(ArrowDown_Icon);
                                }
                                catch { }
                                ArrowDown_Icon = null;
                            }

                            ArrowDown_Canvas.Children.Remove(ArrowDown_Grid);
                            ArrowDown_Grid = null;

                            if (ArrowUp_Icon != null)
                            {
                                try
                                {
                                    ArrowUp_Grid.Children.Remove(ArrowUp_Icon);
                                }
                                catch { }
                                ArrowUp_Icon = null;
                            }

                            ArrowUp_Canvas.Children.Remove(ArrowUp_Grid);
                            ArrowUp_Grid = null;

                            if (ArrowDown_Canvas != null)
                            {
                                try
                                {
                                    ArrowDown_Canvas.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OpenAdvancedGUI);
                                    GUI_Grid.Children.Remove(ArrowDown_Canvas);
                                }
                                catch { }
                                ArrowDown_Canvas = null;
                            }
                            if (ArrowUp_Canvas != null)
                            {
                                try
                                {
                                    ArrowUp_Canvas.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(InitiateGUIClose);
                                    GUI_Grid.Children.Remove(ArrowUp_Canvas);
                                }
                                catch { }
                                ArrowUp_Canvas = null;
                            }

                            if (Close_In_Time != null)
                            {
                                try
                                {
                                    GUI_Panel.Children.Remove(Close_In_Time);
                                }
                                catch { }
                                Close_In_Time = null;
                            }

                            if (Refresh_Canvas != null)
                            {
                                try
                                {
                                    Refresh_Canvas.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(RefreshCurrentStatus);
                                    GUI_Grid.Children.Remove(Refresh_Canvas);
                                }
                                catch { }
                                Refresh_Canvas = null;
                            }
                            if (Period_Amount != null)
                            {
                                try
                                {
                                    Period_Amount.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(Period_Amount_SelectionChanged);
                                    Period_Grid.Children.Remove(Period_Amount);
                                }
                                catch { }
                                Period_Amount = null;
                            }

                            try
                            {
                                Expiration_Canvas.PreviewMouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(OpenAuthorizator);

                                GUI_Grid.Children.Remove(Expiration_Canvas);
                            }
                            catch { }
                            Expiration_Canvas = null;
                        }

                        if (GUI_Indicator_Name != null)
                        {
                            try
                            {
                                GUI_Indicator_Name.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(PanelMove_MouseDown);
                                GUI_Indicator_Name.MouseMove -= new System.Windows.Input.MouseEventHandler(PanelMove_MouseMove);
                                GUI_Grid.Children.Remove(GUI_Indicator_Name);
                            }
                            catch { }
                            GUI_Indicator_Name = null;
                        }
                        try
                        {
                            GUI_Panel.Children.Remove(GUI_Grid);
                        }
                        catch { }
                        GUI_Grid = null;

                    }

                    if (GUI_Border != null)
                    {
                        try
                        {
                            GUI_Border.MouseLeftButtonDown -= PanelMove_MouseDown;
                            GUI_Border.MouseMove -= PanelMove_MouseMove;
                            GUI_Panel.Children.Remove(GUI_Border);
                        }
                        catch { }
                        GUI_Border = null;
                    }
                    
                    UserControlCollection.Remove(GUI_Panel);
                    GUI_Panel = null;
                }
                try
                {
                    // The closing handler is detached before Close so it does not run for this
                    // close; any failure, for example with no window, is swallowed.
                    Authorizer.window.Closing -= new System.ComponentModel.CancelEventHandler(Authorizer.Window_Closing);
                    Authorizer.window.Close();
                }catch { }
                if(Authorizer != null)
                    Authorizer.window = null;
                Authorizer = null;
            }));
            RemoveDrawObject(coordstag + evralor_client);
        }

        /// <summary>
        /// Starts a drag when the left button goes down on the panel, its title or the
        /// access-denied label, recording the pointer position relative to ChartPanel.
        /// </summary>
        private void PanelMove_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(e.ButtonState == e.LeftButton)
            {
                var wPanel = ChartPanel;
                if (wPanel == null)
                    return;
                double Clicked_X = System.Windows.Input.Mouse.GetPosition(wPanel).X;
                double Clicked_Y = System.Windows.Input.Mouse.GetPosition(wPanel).Y;
                GUI_Clicked_Coords.X = Clicked_X;
                GUI_Clicked_Coords.Y = Clicked_Y;
                GUI_IsMoving = true;
            }
        }
        /// <summary>
        /// Pushes the panel back inside ChartPanel and rewrites the coordinate text with its real
        /// position and size, so other instances see where it lies.
        /// </summary>
        private void Panel_Coords_Check()
        {
            if (GUI_Panel == null)
                return;
            double Current_X = GUI_Panel.Margin.Left;
            double Current_Y = GUI_Panel.Margin.Top;

            // Check X Border
            if (Current_X < ChartPanel.X) Current_X = (int)ChartPanel.X;
            // If the right edge would pass the chart's right edge, the panel is moved left so it
            // ends exactly there.
            if ((Current_X + GUI_Panel.ActualWidth) > ChartPanel.X + ChartPanel.W) Current_X = (int)ChartPanel.X + (int)ChartPanel.W - GUI_Panel.ActualWidth;

            // Check Y Border
            if (Current_Y < ChartPanel.Y) Current_Y = (int)ChartPanel.Y;
            if ((Current_Y + GUI_Panel.ActualHeight - 1) > ChartPanel.Y + ChartPanel.H) Current_Y = (int)ChartPanel.Y + (int)ChartPanel.H - GUI_Panel.ActualHeight + 1;

            GUI_Panel.Margin = new System.Windows.Thickness(Current_X, Current_Y, 0, 0);
            string Panel_Coordinates = Current_X.ToString() + ";" + Current_Y.ToString() + ";" + GUI_Panel.ActualWidth.ToString() + ";" + GUI_Panel.ActualHeight.ToString();
            try
            {
                // The text is redrawn at the current bar and close with the same tag, so it
                // replaces the previous coordinate text.
                PanelCoords = Draw.Text(this, coordstag + evralor_client, Panel_Coordinates, 0, Close[0]);
            }
            catch
            {

            }
        }

        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Panel_Coords_Check();
        }
        /// <summary>
        /// Moves the panel by the pointer movement since the last event: margin 100 and pointer
        /// going from 10 to 25 give margin 115. With no mouse-up handler, the drag ends on the
        /// first move after the button is released.
        /// </summary>
        private void PanelMove()
        {
            if (GUI_IsMoving == false)
                return;
            var wPanel = ChartPanel;
            if (wPanel == null)
                return;
            if (GUI_IsMoving == true)
            {
                if (System.Windows.Input.Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                {
                    GUI_IsMoving = false;
                    return;
                }
                double Clicked_X = System.Windows.Input.Mouse.GetPosition(wPanel).X;
                double Clicked_Y = System.Windows.Input.Mouse.GetPosition(wPanel).Y;
                double Current_X = GUI_Panel.Margin.Left + Clicked_X - GUI_Clicked_Coords.X;
                double Current_Y = GUI_Panel.Margin.Top + Clicked_Y - GUI_Clicked_Coords.Y;

                // Check X Border
                if (Current_X < ChartPanel.X) Current_X = (int)ChartPanel.X;
                if ((Current_X + GUI_Panel.ActualWidth) > ChartPanel.X + ChartPanel.W) Current_X = (int)ChartPanel.X + (int)ChartPanel.W - GUI_Panel.ActualWidth;

                // Check Y Border
                if (Current_Y < ChartPanel.Y) Current_Y = (int)ChartPanel.Y;
                if ((Current_Y + GUI_Panel.ActualHeight - 1) > ChartPanel.Y + ChartPanel.H) Current_Y = (int)ChartPanel.Y + (int)ChartPanel.H - GUI_Panel.ActualHeight + 1;

                GUI_Panel.Margin = new System.Windows.Thickness(Current_X, Current_Y, 0, 0);
                GUI_Clicked_Coords.X = Clicked_X;
                GUI_Clicked_Coords.Y = Clicked_Y;

            }
        }
        private void PanelMove_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PanelMove();
        }

        /// <summary>
        /// Rectangle overlap test with inclusive edges: panels that only touch count as
        /// overlapping. (1, 1, 329, 26) against a panel at x 330 overlaps, because 330 &lt;= 1 +
        /// 329.
        /// </summary>
        public bool AreIntersected(int r1X, int r1Y, int r1Width, int r1Height, int r2X, int r2Y, int r2Width, int r2Height)
        {
            return r2X <= (r1X + r1Width) && r1X <= r2X + r2Width &&
                  r2Y <= r1Y + r1Height && !(r1Y > (r2Y + r2Height));
        }
        /// <summary>
        /// Chooses a free spot for a new panel, then builds it on the dispatcher. Each pass looks
        /// for another instance's coordinate text that overlaps the current spot; on the first
        /// overlap the spot moves right of that panel, or to a new row when there is no room, and
        /// the passes repeat until one finds no overlap or count passes have run.
        /// </summary>
        private void BuildGUI()
        {
            int GUI_X = 1;
            int GUI_Y = 1;
            if (GUI == false)
                return;
            if (ChartControl == null)
                return;
            string tag = coordstag + evralor_client;

            // Check intersections with other panels
            int count_coordinates = 0;
            // Counts coordinate texts from other instances; this bounds the number of passes
            // below.
            foreach (var value in DrawObjects.ToList())
            {
                if (value is NinjaTrader.NinjaScript.DrawingTools.Text)
                    if (!((NinjaTrader.NinjaScript.DrawingTools.Text)value).IsUserDrawn)
                        if (value.Tag != tag)
                            if (value.Tag.Contains(coordstag))
                                count_coordinates++;
            }

            bool intersection = false;
            for (int counter = 0; counter < count_coordinates; counter++)
            {
                intersection = false;
                for (int counter2 = 0; counter2 < count_coordinates; counter2++)
                {
                    foreach (var value in DrawObjects.ToList()) // .ToList() is bugfix to List has been changed
                    {
                        if (value is NinjaTrader.NinjaScript.DrawingTools.Text)
                            if (!((NinjaTrader.NinjaScript.DrawingTools.Text)value).IsUserDrawn)
                                if (value.Tag != tag)
                                    if (value.Tag.Contains(coordstag))
                                    {
                                        try
                                        {
                                            string Other_Coordinates = ((NinjaTrader.NinjaScript.DrawingTools.Text)DrawObjects[value.Tag]).DisplayText;
                                            var fields = Other_Coordinates.Split(';');
                                            if (fields.Length >= 4)
                                            {

                                                int def_X = Convert.ToInt32(fields[0]);
                                                int def_Y = Convert.ToInt32(fields[1]);
                                                int def_PanelWidth = Convert.ToInt32(fields[2]);
                                                int def_PanelHeight = Convert.ToInt32(fields[3]);
                                                if (AreIntersected(GUI_X, GUI_Y, panel_width, panel_height, def_X, def_Y, def_PanelWidth, def_PanelHeight))
                                                {
                                                    // Places the panel 2 px right of the one it hit: a
                                                    // panel at (1, 1, 329, 26) moves it to x 332. If it
                                                    // would pass the chart's right edge it goes to x 1
                                                    // on the next row, at y 1 + 26 + 2 = 29.
                                                    GUI_X = def_X + def_PanelWidth + 2;
                                                    if (GUI_X + panel_width > ChartPanel.X + ChartPanel.W)
                                                    {
                                                        GUI_X = 1;
                                                        GUI_Y = def_Y + def_PanelHeight + 2;
                                                    }
                                                    intersection = true;

                                                    // Check Y Border
                                                    if (GUI_Y + panel_height - 1 > ChartPanel.Y + ChartPanel.H) GUI_Y = (int)ChartPanel.Y + (int)ChartPanel.H - (int)panel_height + 1;
                                                    break;
                                                }
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                    }
                    if (intersection)
                        break;
                }
                if (!intersection) break;
            }

            ChartControl.Dispatcher.InvokeAsync((() =>
            {
                // The panel is built only if it is not already on the chart.
                if (UserControlCollection.Contains(GUI_Panel))
                    return;
                // Main panel
                GUI_Panel = new System.Windows.Controls.Canvas
                {
                    Name = "GUI_Volume_Panel",
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Width = 327,
                    Height = 25,
                    Margin = new System.Windows.Thickness(GUI_X, GUI_Y, 0, 0)
                };
                GUI_Border = new System.Windows.Controls.Border()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 196, 222)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138)),
                    BorderThickness = new System.Windows.Thickness(1.0),
                    Width = 329,
                    Height = 26,
                    Margin = new System.Windows.Thickness(0, 0, 0, 0)
                };
                GUI_Border.MouseLeftButtonDown += PanelMove_MouseDown;
                GUI_Border.MouseMove += PanelMove_MouseMove;
                GUI_Grid = new System.Windows.Controls.Grid
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                };
                System.Windows.Controls.ColumnDefinition exp_column = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition refresh_column = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition name_column = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition btn1_column = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition btn2_column = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition btn3_column = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition btn4_column = new System.Windows.Controls.ColumnDefinition();

                exp_column.Width = new System.Windows.GridLength(24);
                // The refresh column starts with width 0; UpdateAuthorizationIcon widens it to 130
                // px while access is denied.
                refresh_column.Width = new System.Windows.GridLength(0);
                btn2_column.Width = new System.Windows.GridLength(36);
                btn3_column.Width = new System.Windows.GridLength(16);
                btn4_column.Width = new System.Windows.GridLength(16);

                GUI_Grid.ColumnDefinitions.Add(exp_column);
                GUI_Grid.ColumnDefinitions.Add(refresh_column);
                GUI_Grid.ColumnDefinitions.Add(name_column);
                GUI_Grid.ColumnDefinitions.Add(btn1_column);
                GUI_Grid.ColumnDefinitions.Add(btn2_column);
                GUI_Grid.ColumnDefinitions.Add(btn3_column);
                GUI_Grid.ColumnDefinitions.Add(btn4_column);
                Expiration_Canvas = new System.Windows.Controls.Canvas
                {
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                Expiration_Grid = new System.Windows.Controls.Grid()
                {
                    Width = 27,
                    Height = 24,
                };
                Expiration_Icon = new System.Windows.Controls.Image
                {
                    Width = 16,
                    Height = 16,
                };
                UpdateAuthorizationIcon();
                System.Windows.Controls.Grid.SetColumn(Expiration_Icon, 0);
                // Clicking the status icon opens the authorizer window if one exists.
                Expiration_Canvas.PreviewMouseLeftButtonUp += OpenAuthorizator;
                Expiration_Grid.Children.Add(Expiration_Icon);
                Expiration_Canvas.Children.Add(Expiration_Grid);
                System.Windows.Controls.Grid.SetColumn(Expiration_Canvas, 0);
                GUI_Grid.Children.Add(Expiration_Canvas);


                // Hidden until the status is -1; a click asks the authorizer to run Authorisation
                // again.
                Refresh_Canvas = new System.Windows.Controls.Canvas
                {
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Visibility = Visibility.Hidden
                };
                Refresh_Canvas.PreviewMouseLeftButtonDown += RefreshCurrentStatus;
                Refresh_Grid = new System.Windows.Controls.Grid()
                {
                    Margin = new Thickness(0, 0, 0, 0)
                };
                System.Windows.Controls.ColumnDefinition Label_column = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition Icon_column = new System.Windows.Controls.ColumnDefinition();
                Label_column.Width = new System.Windows.GridLength(0);
                Icon_column.Width = new System.Windows.GridLength(0);
                Refresh_Grid.ColumnDefinitions.Add(Label_column);
                Refresh_Grid.ColumnDefinitions.Add(Icon_column);



                Access_Denied_Label = new System.Windows.Controls.Label() {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = "◄ ACCESS DENIED ",
                    FontSize = 12,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 0, 0)),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };
                Access_Denied_Label.MouseLeftButtonDown += PanelMove_MouseDown;
                Access_Denied_Label.MouseMove += PanelMove_MouseMove;
                System.Windows.Controls.Grid.SetColumn(Access_Denied_Label, 0);

                System.Windows.Media.Imaging.BitmapImage dynamChartBitmap3 = new System.Windows.Media.Imaging.BitmapImage();
                dynamChartBitmap3.BeginInit();
                dynamChartBitmap3.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                // The refresh icon is decoded from a base64 image string returned by the tools
                // helper.
                dynamChartBitmap3.StreamSource = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconRefresh24()));
                dynamChartBitmap3.EndInit();
                Refresh_Icon = new System.Windows.Controls.Image
                {
                    Width = 16,
                    Height = 16,
                    Source = dynamChartBitmap3,
                };
                System.Windows.Controls.Grid.SetColumn(Refresh_Icon, 1);

                Refresh_Canvas.Visibility = Visibility.Hidden;
                Refresh_Grid.Children.Add(Access_Denied_Label);
                Refresh_Grid.Children.Add(Refresh_Icon);
                Refresh_Canvas.Children.Add(Refresh_Grid);
                System.Windows.Controls.Grid.SetColumn(Refresh_Canvas, 1);
                GUI_Grid.Children.Add(Refresh_Canvas);



                GUI_Indicator_Name = new System.Windows.Controls.Label()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = "#Bookmap",
                    FontSize = 12,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34))
                };
                GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
                GUI_Indicator_Name.MouseLeftButtonDown += PanelMove_MouseDown;
                GUI_Indicator_Name.MouseMove += PanelMove_MouseMove;
                System.Windows.Controls.Grid.SetColumn(GUI_Indicator_Name, 2);
                GUI_Grid.Children.Add(GUI_Indicator_Name);


                Period_Amount = new System.Windows.Controls.ComboBox
                {
                    Width = 60,
                    Height = 19,
                    Margin = new System.Windows.Thickness(2, 1, 2, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 11,
                };

                // Indices 0, 1 and 2 mean 1 day, 2 days and no download; any other DaysToLoad is
                // added as a fourth entry so the current value can be shown.
                Period_Amount.Items.Add("1");
                Period_Amount.Items.Add("2");
                Period_Amount.Items.Add("None");
                if (DaysToLoad == 1)
                    Period_Amount.SelectedIndex = 0;
                else if (DaysToLoad == 2)
                    Period_Amount.SelectedIndex = 1;
                else if (DaysToLoad == 0)
                    Period_Amount.SelectedIndex = 2;
                else
                {
                    Period_Amount.Items.Add((DaysToLoad).ToString());
                    Period_Amount.SelectedIndex = 3;
                }
                System.Windows.Controls.Grid.SetColumn(Period_Amount, 3);
                Period_Amount.SelectionChanged += Period_Amount_SelectionChanged;
                GUI_Grid.Children.Add(Period_Amount);

                ArrowDown_Canvas = new System.Windows.Controls.Canvas
                {
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                ArrowDown_Grid = new System.Windows.Controls.Grid()
                {
                    Width = 16,
                    Height = 25,
                };
                ArrowDown_Icon = new System.Windows.Controls.Image
                {
                    Width = 16,
                    Height = 16,
                };
                // 294 and 310 equal panel_width - 35 and panel_width - 19, the same arrow
                // positions UpdateAuthorizationIcon uses when the status is not -1.
                ArrowDown_Canvas.Margin = new System.Windows.Thickness(294, 0, 0, 0);
                UpdateArrowDownIcon();
                System.Windows.Controls.Grid.SetColumn(ArrowDown_Icon, 0);
                ArrowDown_Canvas.PreviewMouseLeftButtonDown += OpenAdvancedGUI;
                ArrowDown_Grid.Children.Add(ArrowDown_Icon);
                ArrowDown_Canvas.Children.Add(ArrowDown_Grid);
                GUI_Grid.Children.Add(ArrowDown_Canvas);


                ArrowUp_Canvas = new System.Windows.Controls.Canvas
                {
                    Cursor = System.Windows.Input.Cursors.Hand,
                };
                ArrowUp_Grid = new System.Windows.Controls.Grid()
                {
                    Width = 16,
                    Height = 25,
                };
                ArrowUp_Icon = new System.Windows.Controls.Image
                {
                    Width = 16,
                    Height = 16,
                    ToolTip = "Hide Panel"
                };
                ArrowUp_Canvas.Margin = new System.Windows.Thickness(310, 0, 0, 0);
                UpdateArrowUpIcon();
                System.Windows.Controls.Grid.SetColumn(ArrowUp_Icon, 0);
                ArrowUp_Canvas.PreviewMouseLeftButtonDown += InitiateGUIClose;
                ArrowUp_Grid.Children.Add(ArrowUp_Icon);
                ArrowUp_Canvas.Children.Add(ArrowUp_Grid);
                GUI_Grid.Children.Add(ArrowUp_Canvas);

                GUI_Panel.Children.Add(GUI_Border);
                GUI_Panel.Children.Add(GUI_Grid);
                UserControlCollection.Add(GUI_Panel);
            }));
            // Opening the advanced area also rewrites the coordinate text with the taller height.
            if (AdvancedGUI == true)
                ShowAdvancedGUI();
            // Update Coordinates box
            string Panel_Coordinates = GUI_X.ToString() + ";" + GUI_Y.ToString() + ";" + panel_width.ToString() + ";" + panel_height.ToString();
            try
            {
                PanelCoords = Draw.Text(this, coordstag + evralor_client, Panel_Coordinates, 0, 0);
                PanelCoords.IsVisible = false;
            }
            catch (Exception er)
            {
            }
        }
        /// <summary>
        /// Changing the days selector wipes all data and thresholds through DefaultValues (also
        /// restarting downloads at once), sets Days from the selected entry, and rebuilds the
        /// sliders so they show the reset thresholds. Days is capped at Max_Days last, after
        /// DefaultValues has set it to DaysToLoad.
        /// </summary>
        private void Period_Amount_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DefaultValues();
            var selected_days = Period_Amount.SelectedIndex;
            if (selected_days == 0)
                Days = 1;
            if (selected_days == 1)
                Days = 2;
            if (selected_days == 2)
                Days = 0;
            if (selected_days == 3)
            {
                try
                {
                    // The fourth entry holds the DaysToLoad text added in BuildGUI; if it cannot
                    // be parsed, 1 day is used.
                    int amount = System.Convert.ToInt32(Period_Amount.Items.GetItemAt(3).ToString());
                    Days = amount;
                }
                catch
                {
                    Days = 1;
                }
            }
            // Remove runs synchronously, so the advanced border is already null when
            // ShowAdvancedGUI checks for it and builds new sliders.
            Remove_Advanced_GUI();
            ShowAdvancedGUI();
            if (Days > Max_Days)
                Days = Max_Days;
        }

        /// <summary>
        /// With the advanced area open, a click on the up arrow only closes that area. Otherwise
        /// the first click starts a five-second countdown to hide the panel and a second click
        /// cancels it.
        /// </summary>
        private void InitiateGUIClose(object sender, System.Windows.RoutedEventArgs rea)
        {
            if (GUI == false)
                return;
            if(AdvancedGUI == true)
            {
                OpenAdvancedGUI(null, null);
            }
            else if (GUIClosing == false)
            {
                GUIClosing = true;
                GUICloseTime = DateTime.Now.AddSeconds(5);
            }
            else
            {
                GUIClosing = false;
                GUICloseTime = DateTime.MinValue;
            }
            UpdateArrowUpIcon();
        }

        // Draws the slider and labels on the panel

        public void DrawSlider(ref System.Windows.Controls.Slider GUI_Slider, ref System.Windows.Controls.Label GUI_SliderTitle, ref System.Windows.Controls.Label GUI_Slider_MinValue, ref System.Windows.Controls.Label GUI_Slider_MaxValue, ref System.Windows.Controls.TextBox GUI_Slider_TextBox, int x, int y, long MinSliderValue, long MaxSliderValue, long CurrentValue, string SliderTitle)
        {
            // Integer overload: step 0 gives the other overload a step of 1 and labels formatted
            // without decimals.
            DrawSlider(ref GUI_Slider, ref GUI_SliderTitle, ref GUI_Slider_MinValue, ref GUI_Slider_MaxValue, ref GUI_Slider_TextBox, x, y, (double)MinSliderValue, (double)MaxSliderValue, (double)CurrentValue, SliderTitle, 0);
        }
        /// <summary>
        /// Builds a slider with a title, min and max labels and a value box at offsets from (x, y),
        /// and adds all five controls to GUI_Panel, so it has to run on the dispatcher thread. The
        /// start value is clamped to the range, and the max label moves left 4 px per character:
        /// "1500" sits at x + 257.
        /// </summary>
        public void DrawSlider(ref System.Windows.Controls.Slider GUI_Slider, ref System.Windows.Controls.Label GUI_SliderTitle, ref System.Windows.Controls.Label GUI_Slider_MinValue, ref System.Windows.Controls.Label GUI_Slider_MaxValue, ref System.Windows.Controls.TextBox GUI_Slider_TextBox, int x, int y, double MinSliderValue, double MaxSliderValue, double CurrentValue, string SliderTitle, double step = 1)
        {
            // Slider
            GUI_Slider = new System.Windows.Controls.Slider()
            {
                Margin = new System.Windows.Thickness(x + 131, y + 10, 0, 0),
                Width = 148,
                Height = 20,
                MaxHeight = 20,
                Minimum = MinSliderValue,
                Maximum = MaxSliderValue,
                Value = (CurrentValue < MinSliderValue) ? MinSliderValue : ((CurrentValue > MaxSliderValue) ? MaxSliderValue : CurrentValue),
                SmallChange = (step == 0) ? 1 : step,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255))
            };
            GUI_SliderTitle = new System.Windows.Controls.Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                FontSize = 12,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),
                FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                Content = SliderTitle,
                Margin = new System.Windows.Thickness(x + 0, y + 7, 0, 0)
            };

            GUI_Slider_MinValue = new System.Windows.Controls.Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                FontSize = 9,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),
                FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                Content = MinSliderValue.ToString((step == 0) ? "0" : "0.0"),
                Margin = new System.Windows.Thickness(x + 126, y - 6, 0, 0)
            };
            GUI_Slider_MaxValue = new System.Windows.Controls.Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                FontSize = 9,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),
                FontFamily = new System.Windows.Media.FontFamily("Arial"),
                Content = MaxSliderValue.ToString((step == 0) ? "0" : "0.0"),
                Margin = new System.Windows.Thickness(x + 273 - MaxSliderValue.ToString((step == 0) ? "0" : "0.0").Length * 4, y - 6, 0, 0)
            };

            // Value textbox
            GUI_Slider_TextBox = new System.Windows.Controls.TextBox()
            {
                Margin = new System.Windows.Thickness(x + 87, y + 9, 0, 0),
                TextWrapping = System.Windows.TextWrapping.NoWrap,
                Width = 36,
                Height = 21,
                FontSize = 10,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Text = CurrentValue.ToString((step == 0) ? "0" : "0.0"),
                Background = System.Windows.Media.Brushes.White,
                Foreground = System.Windows.Media.Brushes.Black
            };

            // Every key in the value box goes through TextBox_PreviewKeyDown, which lets only
            // digits through.
            GUI_Slider_TextBox.PreviewKeyDown += TextBox_PreviewKeyDown;

            // Display

            GUI_Panel.Children.Add(GUI_Slider);
            GUI_Panel.Children.Add(GUI_SliderTitle);
            GUI_Panel.Children.Add(GUI_Slider_MinValue);
            GUI_Panel.Children.Add(GUI_Slider_MaxValue);
            GUI_Panel.Children.Add(GUI_Slider_TextBox);
        }

        /// <summary>
        /// A null sender (from InitiateGUIClose) closes the advanced area. A click while it is
        /// closed opens it; a click while it is open just reruns ShowAdvancedGUI, which builds
        /// nothing new because the border already exists.
        /// </summary>
        private void OpenAdvancedGUI(object sender, System.Windows.RoutedEventArgs rea)
        {
            if (GUI == false)
                return;
            if(AdvancedGUI == false)
            {
                AdvancedGUI = true;
            }
            else if(sender == null)
            {
                Remove_Advanced_GUI();
                AdvancedGUI = false;
            }
            ShowAdvancedGUI();
        }

        /// <summary>
        /// Adds the 100 px advanced area with three sliders when AdvancedGUI is on and the area
        /// does not exist yet, then keeps the panel's bottom inside the chart panel and republishes
        /// the coordinates with the full height (26 px, or 126 px with the area open).
        /// </summary>
        private void ShowAdvancedGUI()
        {
            if (GUI == false)
                return;
            int advanced_height = 0;
            if (AdvancedGUI == true)
            {
                advanced_height = 100;
                if (ChartControl != null && GUI_AdvancedBorder == null)
                {
                    ChartControl.Dispatcher.InvokeAsync((() =>
                    {
                    try
                        {
                            // The canvas grows to 125 px and the white border starts at y 25,
                            // directly under the 26 px header border.
                            GUI_Panel.Height = panel_height + advanced_height - 1;
                            GUI_AdvancedBorder = new System.Windows.Controls.Border()
                            {
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)),
                                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138)),
                                BorderThickness = new System.Windows.Thickness(1.0),
                                Width = panel_width + alert_panel_width,
                                Height = advanced_height + 1,
                                Margin = new System.Windows.Thickness(0, 25, 0, 0)
                            };
                            GUI_Panel.Children.Add(GUI_AdvancedBorder);


                            DrawSlider(ref this.GUI_BookmapMinorSlider, ref this.GUI_BookmapMinorSlider_Title, ref this.GUI_BookmapMinorSlider_MinValue, ref this.GUI_BookmapMinorSlider_MaxValue, ref this.GUI_BookmapMinorSlider_TextBox, 4, 30, BookmapMinorValue, MaxStrike, BookmapMinor, "No Show Size");
                            DrawSlider(ref GUI_BookmapMajorSlider, ref GUI_BookmapMajorSlider_Title, ref GUI_BookmapMajorSlider_MinValue, ref GUI_BookmapMajorSlider_MaxValue, ref GUI_BookmapMajorSlider_TextBox, 4, 60, BookmapMajorValue, MaxStrike, BookmapMajor, "High Volumes");
                            DrawSlider(ref GUI_BookmapMarkSlider, ref GUI_BookmapMarkSlider_Title, ref GUI_BookmapMarkSlider_MinValue, ref GUI_BookmapMarkSlider_MaxValue, ref GUI_BookmapMarkSlider_TextBox, 4, 90, BookmapMarkValue, MaxStrike, BookmapMark, "Mark Size");

                            GUI_BookmapMinorSlider.ValueChanged += BookmapMinorSizeSlider_ValueChanged;
                            GUI_BookmapMinorSlider_TextBox.IsKeyboardFocusedChanged += BookmapMinorSlider_IsKeyboardFocusedChanged;

                            GUI_BookmapMajorSlider.ValueChanged += MajorSlider_ValueChanged;
                            GUI_BookmapMajorSlider_TextBox.IsKeyboardFocusedChanged += MajorSlider_IsKeyboardFocusedChanged;

                            GUI_BookmapMarkSlider.ValueChanged += MarkSlider_ValueChanged;
                            GUI_BookmapMarkSlider_TextBox.IsKeyboardFocusedChanged += MarkSlider_IsKeyboardFocusedChanged;
                            // When Major is below Minor, every drawn cell already exceeds Major
                            // and gets the last gradient step, so the Major slider is shown in red
                            // as a warning.
                            if (BookmapMajor < BookmapMinor)
                            {
                                GUI_BookmapMajorSlider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
                                GUI_BookmapMajorSlider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                                GUI_BookmapMajorSlider_TextBox.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                                GUI_BookmapMajorSlider_Title.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                            }
                        }
                        catch (Exception err)
                        {
                        }
                    }));
                }
            }
            try
            {
                UpdateArrowDownIcon();
                // Update Coordinates box
                double Current_X = GUI_Panel.Margin.Left;
                double Current_Y = GUI_Panel.Margin.Top;
                // Moves the panel up when its full height would end below the chart panel.
                if ((Current_Y + panel_height + advanced_height - 1) > ChartPanel.Y + ChartPanel.H) Current_Y = (int)ChartPanel.Y + (int)ChartPanel.H - (int)(panel_height + advanced_height) + 1;
                GUI_Panel.Margin = new System.Windows.Thickness(Current_X, Current_Y, 0, 0);
                string Panel_Coordinates = Current_X.ToString() + ";" + Current_Y.ToString() + ";" + GUI_Panel.ActualWidth.ToString() + ";" + (panel_height + advanced_height).ToString();
                try
                {
                    PanelCoords = Draw.Text(this, coordstag + evralor_client, Panel_Coordinates, 0, Close[0]);
                }
                catch { }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes the sliders and the advanced border and shrinks the panel back to 25 px. Invoke
        /// is synchronous, so when the call returns the fields are null and ShowAdvancedGUI can
        /// rebuild at once.
        /// </summary>
        private void Remove_Advanced_GUI()
        {
            ChartControl.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    GUI_Panel.Height = 25;
                    if (GUI_AdvancedBorder != null)
                    {
                        try
                        {
                            GUI_BookmapMinorSlider_TextBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
                            GUI_BookmapMajorSlider_TextBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
                            GUI_BookmapMarkSlider_TextBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
                            GUI_BookmapMinorSlider.ValueChanged -= BookmapMinorSizeSlider_ValueChanged;
                            GUI_BookmapMinorSlider_TextBox.IsKeyboardFocusedChanged -= BookmapMinorSlider_IsKeyboardFocusedChanged;

                            GUI_BookmapMajorSlider.ValueChanged -= MajorSlider_ValueChanged;
                            GUI_BookmapMajorSlider_TextBox.IsKeyboardFocusedChanged -= MajorSlider_IsKeyboardFocusedChanged;

                            GUI_BookmapMarkSlider.ValueChanged -= MarkSlider_ValueChanged;
                            GUI_BookmapMarkSlider_TextBox.IsKeyboardFocusedChanged -= MarkSlider_IsKeyboardFocusedChanged;

                            GUI_Panel.Children.Remove(GUI_AdvancedBorder);
                            GUI_Panel.Children.Remove(GUI_BookmapMinorSlider);
                            GUI_Panel.Children.Remove(GUI_BookmapMinorSlider_Title);
                            GUI_Panel.Children.Remove(GUI_BookmapMinorSlider_MinValue);
                            GUI_Panel.Children.Remove(GUI_BookmapMinorSlider_MaxValue);
                            GUI_Panel.Children.Remove(GUI_BookmapMinorSlider_TextBox);

                            GUI_Panel.Children.Remove(GUI_BookmapMajorSlider);
                            GUI_Panel.Children.Remove(GUI_BookmapMajorSlider_Title);
                            GUI_Panel.Children.Remove(GUI_BookmapMajorSlider_MinValue);
                            GUI_Panel.Children.Remove(GUI_BookmapMajorSlider_MaxValue);
                            GUI_Panel.Children.Remove(GUI_BookmapMajorSlider_TextBox);


                            GUI_Panel.Children.Remove(GUI_BookmapMarkSlider);
                            GUI_Panel.Children.Remove(GUI_BookmapMarkSlider_Title);
                            GUI_Panel.Children.Remove(GUI_BookmapMarkSlider_MinValue);
                            GUI_Panel.Children.Remove(GUI_BookmapMarkSlider_MaxValue);
                            GUI_Panel.Children.Remove(GUI_BookmapMarkSlider_TextBox);

                        }
                        catch { }
                        GUI_BookmapMarkSlider = null;
                        GUI_BookmapMarkSlider_Title = null;
                        GUI_BookmapMarkSlider_MinValue = null;
                        GUI_BookmapMarkSlider_MaxValue = null;
                        GUI_BookmapMarkSlider_TextBox = null;
                        GUI_BookmapMajorSlider = null;
                        GUI_BookmapMajorSlider_Title = null;
                        GUI_BookmapMajorSlider_MinValue = null;
                        GUI_BookmapMajorSlider_MaxValue = null;
                        GUI_BookmapMajorSlider_TextBox = null;
                        GUI_BookmapMinorSlider = null;
                        GUI_BookmapMinorSlider_Title = null;
                        GUI_BookmapMinorSlider_MinValue = null;
                        GUI_BookmapMinorSlider_MaxValue = null;
                        GUI_BookmapMinorSlider_TextBox = null;
                        GUI_AdvancedBorder = null;
                    }
                }
                catch { }
            }));
        }



        /// <summary>
        /// Drag handler for the Minor slider: the value is cut to a whole number and written back.
        /// Writing a changed value raises this event again, which then sees a whole number and
        /// stops: 73.6 first shows "74", then BookmapMinor becomes 73 and the box shows "73".
        /// </summary>
        private void BookmapMinorSizeSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (GUI_BookmapMinorSlider_TextBox != null && GUI_BookmapMinorSlider != null)
            {
                GUI_BookmapMinorSlider_TextBox.Text = Math.Round(GUI_BookmapMinorSlider.Value, 0).ToString();
                BookmapMinor = (long)GUI_BookmapMinorSlider.Value;
                GUI_BookmapMinorSlider.Value = BookmapMinor;
                if (!got_access_denied)
                    GUI_Indicator_Name.Content = "#Bookmap  [ " + BookmapMinor.ToString() + " - " + BookmapMajor.ToString() + " - " + BookmapMark.ToString() + " ] ";
            }
        }

        /// <summary>
        /// Runs when the box loses focus: the text is parsed as an integer and clamped to the
        /// slider range. Text that does not parse, such as "abc" or "12.5", becomes 0 and so the
        /// minimum; too large a number becomes the maximum.
        /// </summary>
        private void BookmapMinorSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (GUI_BookmapMinorSlider_TextBox.IsKeyboardFocused == false)
            {
                double newValue = 0;
                string textValue = GUI_BookmapMinorSlider_TextBox.Text;
                try
                {
                    newValue = Convert.ToInt32(textValue);
                }
                catch { }
                if (newValue < GUI_BookmapMinorSlider.Minimum)
                    newValue = GUI_BookmapMinorSlider.Minimum;
                if (newValue > GUI_BookmapMinorSlider.Maximum)
                    newValue = GUI_BookmapMinorSlider.Maximum;
                GUI_BookmapMinorSlider.Value = newValue;
                if (sender is System.Windows.Controls.TextBox)
                    ((System.Windows.Controls.TextBox)sender).Text = newValue.ToString();
            }
        }
        /// <summary>
        /// Same write-back as the Minor handler, plus red or normal styling depending on whether
        /// Major is below Minor.
        /// </summary>
        private void MajorSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (GUI_BookmapMajorSlider_TextBox != null && GUI_BookmapMajorSlider != null)
                {
                    double value = GUI_BookmapMajorSlider.Value;
                    GUI_BookmapMajorSlider_TextBox.Text = Math.Round(value, 0).ToString();
                    BookmapMajor = (long)value;
                    GUI_BookmapMajorSlider.Value = BookmapMajor;
                    if (BookmapMajor < BookmapMinor)
                    {
                        GUI_BookmapMajorSlider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
                        GUI_BookmapMajorSlider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_BookmapMajorSlider_TextBox.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_BookmapMajorSlider_Title.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    }
                    else
                    {
                        GUI_BookmapMajorSlider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
                        GUI_BookmapMajorSlider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255));
                        GUI_BookmapMajorSlider_TextBox.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                        GUI_BookmapMajorSlider_Title.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                    }
                    if (!got_access_denied)
                        GUI_Indicator_Name.Content = "#Bookmap  [ " + BookmapMinor.ToString() + " - " + BookmapMajor.ToString() + " - " + BookmapMark.ToString() + " ] ";
                }
            }
            catch (Exception exx) { }
        }

        /// <summary>
        /// Same commit logic as the Minor box, for the Major slider.
        /// </summary>
        private void MajorSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (GUI_BookmapMajorSlider_TextBox.IsKeyboardFocused == false)
            {
                double newValue = 0;
                string textValue = GUI_BookmapMajorSlider_TextBox.Text;
                try
                {
                    newValue = Convert.ToInt32(textValue);
                }
                catch { }
                if (newValue < GUI_BookmapMajorSlider.Minimum)
                    newValue = GUI_BookmapMajorSlider.Minimum;
                if (newValue > GUI_BookmapMajorSlider.Maximum)
                    newValue = GUI_BookmapMajorSlider.Maximum;
                GUI_BookmapMajorSlider.Value = newValue;
                if (sender is System.Windows.Controls.TextBox)
                    ((System.Windows.Controls.TextBox)sender).Text = newValue.ToString();
            }
        }
        /// <summary>
        /// Mark sets the size above which levels get outline lines, in both the cells and the
        /// profiles.
        /// </summary>
        private void MarkSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (GUI_BookmapMarkSlider_TextBox != null && GUI_BookmapMarkSlider != null)
                {
                    double value = GUI_BookmapMarkSlider.Value;
                    GUI_BookmapMarkSlider_TextBox.Text = Math.Round(value, 0).ToString();
                    BookmapMark = (long)value;
                    GUI_BookmapMarkSlider.Value = BookmapMark;
                    if (!got_access_denied)
                        GUI_Indicator_Name.Content = "#Bookmap  [ " + BookmapMinor.ToString() + " - " + BookmapMajor.ToString() + " - " + BookmapMark.ToString() + " ] ";
                }
            }
            catch (Exception exx) { }
        }

        /// <summary>
        /// Same commit logic as the Minor box, for the Mark slider.
        /// </summary>
        private void MarkSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (GUI_BookmapMarkSlider_TextBox.IsKeyboardFocused == false)
            {
                double newValue = 0;
                string textValue = GUI_BookmapMarkSlider_TextBox.Text;
                try
                {
                    newValue = Convert.ToInt32(textValue);
                }
                catch { }
                if (newValue < GUI_BookmapMarkSlider.Minimum)
                    newValue = GUI_BookmapMarkSlider.Minimum;
                if (newValue > GUI_BookmapMarkSlider.Maximum)
                    newValue = GUI_BookmapMarkSlider.Maximum;
                GUI_BookmapMarkSlider.Value = newValue;
                if (sender is System.Windows.Controls.TextBox)
                    ((System.Windows.Controls.TextBox)sender).Text = newValue.ToString();
            }
        }
        /// <summary>
        /// Called on every frame: keeps each slider's maximum at MaxStrike and clamps its
        /// threshold. Only Minor is also raised to its lower bound here. A box is not overwritten
        /// while it has keyboard focus, so typing is never replaced mid-edit.
        /// </summary>
        private void UpdateStrikeSliders()
        {
            if (GUI_BookmapMinorSlider != null)
            {
                if (GUI_BookmapMinorSlider.Maximum != MaxStrike)
                    GUI_BookmapMinorSlider.Maximum = MaxStrike;
                if (BookmapMinor < BookmapMinorValue) BookmapMinor = BookmapMinorValue;
                if (BookmapMinor > MaxStrike) BookmapMinor = MaxStrike;
                GUI_BookmapMinorSlider_MinValue.Content = BookmapMinorValue.ToString();
                GUI_BookmapMinorSlider_MaxValue.Content = MaxStrike.ToString();
                GUI_BookmapMinorSlider.Value = BookmapMinor;
                if (System.Windows.Input.Keyboard.FocusedElement != GUI_BookmapMinorSlider_TextBox)
                    GUI_BookmapMinorSlider_TextBox.Text = Math.Round((decimal)BookmapMinor, 0).ToString();
            }
            if (GUI_BookmapMajorSlider != null)
            {
                if (GUI_BookmapMajorSlider.Maximum != MaxStrike)
                    GUI_BookmapMajorSlider.Maximum = MaxStrike;
                if (BookmapMajor > MaxStrike) BookmapMajor = MaxStrike;
                GUI_BookmapMajorSlider_MinValue.Content = BookmapMajorValue.ToString();
                GUI_BookmapMajorSlider_MaxValue.Content = MaxStrike.ToString();
                GUI_BookmapMajorSlider.Value = BookmapMajor;
                if (System.Windows.Input.Keyboard.FocusedElement != GUI_BookmapMajorSlider_TextBox)
                    GUI_BookmapMajorSlider_TextBox.Text = Math.Round((decimal)BookmapMajor, 0).ToString();
                if (BookmapMajor < BookmapMinor)
                {
                    GUI_BookmapMajorSlider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
                    GUI_BookmapMajorSlider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    GUI_BookmapMajorSlider_TextBox.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    GUI_BookmapMajorSlider_Title.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                }
                else
                {
                    GUI_BookmapMajorSlider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
                    GUI_BookmapMajorSlider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255));
                    GUI_BookmapMajorSlider_TextBox.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                    GUI_BookmapMajorSlider_Title.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                }
            }
            if (GUI_BookmapMarkSlider != null)
            {
                if (GUI_BookmapMarkSlider.Maximum != MaxStrike)
                    GUI_BookmapMarkSlider.Maximum = MaxStrike;
                if (BookmapMark > MaxStrike) BookmapMark = MaxStrike;
                GUI_BookmapMarkSlider_MinValue.Content = BookmapMarkValue.ToString();
                GUI_BookmapMarkSlider_MaxValue.Content = MaxStrike.ToString();
                GUI_BookmapMarkSlider.Value = BookmapMark;
                if (System.Windows.Input.Keyboard.FocusedElement != GUI_BookmapMarkSlider_TextBox)
                    GUI_BookmapMarkSlider_TextBox.Text = Math.Round((decimal)BookmapMark, 0).ToString();
            }
        }
        /// <summary>
        /// Replaces the text box's own key handling: every key is marked handled, and only digits
        /// from the main row or the keypad are inserted at the caret. Typing 2 in "15" with the
        /// caret at 1 gives "125" with the caret at 2. Backspace, Delete and the arrow keys are
        /// done by hand, and Return or Tab move focus to the chart, which commits the value through
        /// the focus handler.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
            var txt = (System.Windows.Controls.TextBox)sender;
            string insert = txt.Text;
            if (e.Key.ToString() == "Back")
            {
                if (txt.Text.Length <= 0)
                    return;
                if (txt.SelectedText != "")
                {
                    var tmp2 = txt.SelectionStart;
                    txt.Text = txt.Text.Replace(txt.Text.Substring(txt.SelectionStart, txt.SelectionLength), "");
                    txt.SelectionStart = tmp2;
                    return;
                }
                // Removes the character left of the caret: "125" with the caret at 2 becomes "15"
                // with the caret at 1. At position 0 nothing happens.
                int start = txt.SelectionStart;
                if (start == 0)
                    return;
                if (start <= txt.Text.Length)
                {
                    int end = txt.Text.Length;
                    string leftside = txt.Text.Substring(0, start - 1);
                    string rightside = txt.Text.Substring(start, end - start);
                    insert = leftside + rightside;
                    txt.Text = insert;
                    txt.SelectionStart = start - 1;
                }
                return;
            }
            if (e.Key.ToString() == "Back")
                return;
            if ((e.Key.ToString() == "Delete") && (txt.Text.Length > 0))
            {
                if (txt.SelectedText != "")
                {
                    var tmp2 = txt.SelectionStart;
                    txt.Text = txt.Text.Replace(txt.Text.Substring(txt.SelectionStart, txt.SelectionLength), "");
                    txt.SelectionStart = tmp2;
                    return;
                }
                // Removes the character right of the caret; at the end of the text nothing
                // happens.
                int start = txt.SelectionStart;
                if (start < txt.Text.Length)
                {
                    string leftSide = txt.Text.Substring(0, start);
                    string rightSide = txt.Text.Substring(leftSide.Length + 1);
                    insert = leftSide + rightSide;
                    txt.Text = insert;
                    txt.SelectionStart = start;
                }
                return;
            }
            if (e.Key.ToString() == "Delete")
                return;
            if (e.Key.ToString() == "Capital")
                return;
            if (e.Key.ToString() == "Left")
            {
                if (txt.SelectionStart > 0)
                    txt.SelectionStart = txt.SelectionStart - 1;
                return;
            }
            if (e.Key.ToString() == "Right")
            {
                if (txt.SelectionStart < txt.Text.Length)
                    txt.SelectionStart = txt.SelectionStart + 1;
                return;
            }
            // Moving focus away makes the box lose keyboard focus, which runs the matching
            // IsKeyboardFocusedChanged handler.
            if ((e.Key == System.Windows.Input.Key.Return) || (e.Key == System.Windows.Input.Key.Tab))
            {
                ChartPanel.Focus();
                return;
            }
            int pos = 0;
            if (txt.Text.Length > 0)
                pos = txt.SelectionStart;
            string LeftPiece = "";
            string RightPiece = "";
            if (pos < txt.Text.Length)
            {
                LeftPiece = txt.Text.Substring(0, pos);
                RightPiece = txt.Text.Substring(LeftPiece.Length);
            }
            else if (pos != 0)
                LeftPiece = txt.Text.Substring(0, pos);
            string aChar = "";
            if ((System.Windows.Input.Keyboard.IsKeyToggled(System.Windows.Input.Key.Capital) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)) && e.Key.ToString().Length == 1)
            {
                aChar = e.Key.ToString();
            }
            else
            {
                if (e.Key.ToString().Length == 1)
                    aChar = e.Key.ToString().ToLower();
                else
                {
                    if (e.Key == System.Windows.Input.Key.D0) aChar = "0";
                    if (e.Key == System.Windows.Input.Key.D1) aChar = "1";
                    if (e.Key == System.Windows.Input.Key.D2) aChar = "2";
                    if (e.Key == System.Windows.Input.Key.D3) aChar = "3";
                    if (e.Key == System.Windows.Input.Key.D4) aChar = "4";
                    if (e.Key == System.Windows.Input.Key.D5) aChar = "5";
                    if (e.Key == System.Windows.Input.Key.D6) aChar = "6";
                    if (e.Key == System.Windows.Input.Key.D7) aChar = "7";
                    if (e.Key == System.Windows.Input.Key.D8) aChar = "8";
                    if (e.Key == System.Windows.Input.Key.D9) aChar = "9";
                    if (e.Key == System.Windows.Input.Key.NumPad0) aChar = "0";
                    if (e.Key == System.Windows.Input.Key.NumPad1) aChar = "1";
                    if (e.Key == System.Windows.Input.Key.NumPad2) aChar = "2";
                    if (e.Key == System.Windows.Input.Key.NumPad3) aChar = "3";
                    if (e.Key == System.Windows.Input.Key.NumPad4) aChar = "4";
                    if (e.Key == System.Windows.Input.Key.NumPad5) aChar = "5";
                    if (e.Key == System.Windows.Input.Key.NumPad6) aChar = "6";
                    if (e.Key == System.Windows.Input.Key.NumPad7) aChar = "7";
                    if (e.Key == System.Windows.Input.Key.NumPad8) aChar = "8";
                    if (e.Key == System.Windows.Input.Key.NumPad9) aChar = "9";
                }
            }
            // Any key that did not turn into a digit leaves the text unchanged, but the caret is
            // still set back to pos below.
            if (aChar != "0" && aChar != "1" && aChar != "2" && aChar != "3" && aChar != "4" && aChar != "5" && aChar != "6" && aChar != "7" && aChar != "8" && aChar != "9" && aChar != ".")
                aChar = "";
            if (txt.SelectionLength == 0)
            {
                insert = LeftPiece + aChar + RightPiece;
                txt.Text = insert;
            }
            else if (aChar != "")
                txt.Text = txt.Text.Replace(txt.Text.Substring(txt.SelectionStart, txt.SelectionLength), aChar);
            if (aChar != "")
                txt.SelectionStart = pos + 1;
            else
                txt.SelectionStart = pos;
        }
        private void OpenAuthorizator(object sender, System.Windows.RoutedEventArgs rea)
        {
            if (Authorizer != null)
                Authorizer.Show();
        }

        /// <summary>
        /// Asks the authorizer to run Authorisation on the dispatcher, then queues an icon update;
        /// that update is posted after the Authorisation call, so it runs after it.
        /// </summary>
        private void RefreshCurrentStatus(object sender, System.Windows.RoutedEventArgs rea)
        {
            try
            {
                if (ChartControl != null)
                    ChartControl.Dispatcher.InvokeAsync(() =>
                    {
                        Authorizer.Authorisation();
                    });
            }
            catch { }
            UpdateAuthorizationIcon();
        }

        /// <summary>
        /// Declared async but awaits nothing: it queues Authorisation and then the icon update, in
        /// that order, on the dispatcher.
        /// </summary>
        private async Task RefreshAuthorization()
        {
            if (ChartControl != null)
                ChartControl.Dispatcher.InvokeAsync(() =>
                {
                    Authorizer.Authorisation();
                });
            UpdateAuthorizationIcon();
        }

        /// <summary>
        /// Shows the disabled down-arrow image while the advanced area is open and the normal one
        /// otherwise.
        /// </summary>
        private void UpdateArrowDownIcon()
        {
            if (GUI == false)
                return;

            if (ChartControl != null)
                ChartControl.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        System.IO.MemoryStream ArrowDown_ms = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDown16()));
                        if (AdvancedGUI == true)
                            ArrowDown_ms = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDownDisabled16()));
                        ArrowDown_Icon.Width = 16;
                        ArrowDown_Icon.Height = 16;
                        System.Windows.Media.Imaging.BitmapImage ArrowDown_Bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        ArrowDown_Bitmap.BeginInit();
                        ArrowDown_Bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        ArrowDown_Bitmap.StreamSource = ArrowDown_ms;
                        ArrowDown_Bitmap.EndInit();
                        ArrowDown_Icon.Source = ArrowDown_Bitmap;
                    }
                    catch { }
                });
        }
        /// <summary>
        /// Redraws the up-arrow button for the current mode. While the countdown runs it shows an
        /// undo image, hides the days selector and the down arrow, and rebuilds the "Cancel in
        /// n..." label on every timer tick. TimeSpan.Seconds truncates toward zero, so it shows 4
        /// down to 0 and reaches -1 about six seconds after the click; the panel is then disposed
        /// and GUI set to false.
        /// </summary>
        private void UpdateArrowUpIcon()
        {
            if (GUI == false)
                return;

            if (ChartControl != null)
                ChartControl.Dispatcher.InvokeAsync(() =>
                {
                    
                    try
                    {
                        System.IO.MemoryStream ArrowUp_ms = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowUp16()));
                        
                        ArrowUp_Icon.Width = 16;
                        ArrowUp_Icon.Height = 16;
                        if (Close_In_Time != null)
                        {
                            GUI_Panel.Children.Remove(Close_In_Time);
                            Close_In_Time = null;
                        }

                        if (GUIClosing == true)
                        {
                            ArrowUp_ms = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.Undo16()));
                            ArrowUp_Icon.Width = 16;
                            ArrowUp_Icon.Height = 16;
                            ArrowDown_Icon.Visibility = Visibility.Hidden;
                            Period_Amount.Visibility = Visibility.Hidden;
                            ArrowUp_Icon.ToolTip = "Cancel";
                            int seconds = (GUICloseTime - DateTime.Now).Seconds;
                            Close_In_Time = new System.Windows.Controls.Label()
                            {
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                FontSize = 12,
                                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),
                                Margin = new System.Windows.Thickness(220 + alert_panel_width, 0, 0, 0)
                            };
                            Close_In_Time.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
                            Close_In_Time.Content = "Cancel in " + seconds.ToString() + "...";
                            System.Windows.Controls.Grid.SetColumn(Close_In_Time, 4);
                            GUI_Panel.Children.Add(Close_In_Time);
                            // Once GUI is false, later calls to the update methods return early,
                            // so the timer stops touching the disposed panel.
                            if (seconds < 0)
                            {
                                GUICloseTime = DateTime.MinValue;
                                GUIClosing = false;
                                DisposeGUI();
                                GUI = false;
                            }
                        }
                        else
                        {
                            if (Close_In_Time != null)
                            {
                                GUI_Panel.Children.Remove(Close_In_Time);
                                Close_In_Time = null;
                            }
                            ArrowUp_Icon.ToolTip = "Hide Panel";
                            ArrowDown_Icon.Visibility = Visibility.Visible;
                            Period_Amount.Visibility = Visibility.Visible;
                        }

                        System.Windows.Media.Imaging.BitmapImage ArrowUp_Bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        ArrowUp_Bitmap.BeginInit();
                        ArrowUp_Bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        ArrowUp_Bitmap.StreamSource = ArrowUp_ms;
                        ArrowUp_Bitmap.EndInit();
                        ArrowUp_Icon.Source = ArrowUp_Bitmap;
                        
                    }
                    catch { }
                });
        }

        /// <summary>
        /// Sets the status icon from the authorizer's status code: -1 red, 2 orange, 1 green, any
        /// other value or no authorizer blue. Status -1 also widens the panel by 15 px and shows
        /// the access-denied label and refresh button; any other status restores the widths and
        /// shows the three thresholds in the title.
        /// </summary>
        private void UpdateAuthorizationIcon()
        {
            if (GUI == false)
                return;

            if (ChartControl != null)
                ChartControl.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        int Examine_Expiration_Result = 0;
                        if (Authorizer != null)
                            Examine_Expiration_Result = Authorizer.GetAuthStatus();

                        System.IO.MemoryStream Expiration_ms = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
                        if (Examine_Expiration_Result == -1) Expiration_ms = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
                        else if (Examine_Expiration_Result == 2) Expiration_ms = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
                        else if (Examine_Expiration_Result == 1) Expiration_ms = new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
                        System.Windows.Media.Imaging.BitmapImage Expiration_Bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        Expiration_Bitmap.BeginInit();
                        Expiration_Bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        Expiration_Bitmap.StreamSource = Expiration_ms;
                        Expiration_Bitmap.EndInit();
                        if (GUI_Panel != null)
                        {
                            Expiration_Icon.Source = Expiration_Bitmap;
                            if (Examine_Expiration_Result == -1)
                            {
                                GUI_Indicator_Name.Content = " | #Bookmap";
                                alert_panel_width = 15;
                                GUI_Panel.Width = 327 + alert_panel_width;
                                GUI_Border.Width = panel_width + alert_panel_width;
                                // Arrow positions follow the panel width: 329 + 15 - 19 = 325 for
                                // the up arrow and 309 for the down arrow, against 310 and 294
                                // without the extra width.
                                ArrowUp_Canvas.Margin = new System.Windows.Thickness(panel_width + alert_panel_width - 19, 0, 0, 0);
                                ArrowDown_Canvas.Margin = new System.Windows.Thickness(panel_width + alert_panel_width - 35, 0, 0, 0);
                                if (GUI_AdvancedBorder != null)
                                    GUI_AdvancedBorder.Width = panel_width + alert_panel_width;

                                // The 130 px refresh column holds the 108 px label and the 22 px
                                // icon.
                                GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(130);
                                Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(108);
                                Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(22);
                                Refresh_Canvas.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                GUI_Indicator_Name.Content = "#Bookmap  [ " + BookmapMinor.ToString() + " - " + BookmapMajor.ToString() + " - " + BookmapMark.ToString() + " ] ";
                                GUI_Panel.Width = 327;
                                GUI_Border.Width = panel_width;
                                if (GUI_AdvancedBorder != null)
                                    GUI_AdvancedBorder.Width = panel_width;
                                alert_panel_width = 0;
                                GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
                                Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(0);
                                Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
                                Refresh_Canvas.Visibility = Visibility.Hidden;
                                ArrowUp_Canvas.Margin = new System.Windows.Thickness(panel_width + alert_panel_width - 19, 0, 0, 0);
                                ArrowDown_Canvas.Margin = new System.Windows.Thickness(panel_width + alert_panel_width - 35, 0, 0, 0);
                            }
                        }
                    }
                    catch (Exception exx)
                    {
                    }
                });
            // Requested at once, even though the posted icon work may run later.
            ForceRefresh();
        }

        #region Properties

        /// <summary>
        /// Limited to 0..2, matching the cap that MaxBookmap_Calculation puts on Days; 0 means no
        /// download.
        /// </summary>
        [NinjaTrader.NinjaScript.NinjaScriptPropertyAttribute]
        [System.ComponentModel.DataAnnotations.Range(0, 2)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Days to Load (up to 2 days)", Order = 2, GroupName = "1.Parameters")]
        public int DaysToLoad
        { get; set; }

        /// <summary>
        /// Sent to the server as daysago and subtracted when MaxBookmap_Calculation computes how
        /// many days can be loaded.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0, 1000)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Days Ago (to get far history)", Order = 5, GroupName = "1.Parameters")]
        public int DaysAgo
        { get; set; }

        /// <summary>
        /// When false, BuildGUI and every icon update return early, so no panel is shown.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Display Indicator GUI", Order = 7, GroupName = "1.Parameters")]
        public bool GUI
        { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Display Advanced GUI", Order = 8, GroupName = "1.Parameters")]
        public bool AdvancedGUI
        { get; set; }

        /// <summary>
        /// Wraps NinjaTraderInstrument; SetData maps the chosen value to the symbol code it sends.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Instrument as Data Source", Order = 9, GroupName = "1.Parameters")]
        public NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures NinjaTraderInstrument_Value
        {
            get { return NinjaTraderInstrument; }
            set { NinjaTraderInstrument = value; }
        }

        /// <summary>
        /// When on, prices are drawn as reciprocals and ask and bid swap sides in OnRender.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Reverse Data (for forex pairs)", Order = 10, GroupName = "1.Parameters")]
        public bool ReverseChart
        { get; set; }
        /// <summary>
        /// When off, OnRender sets every segment's offsets to zero, so levels are drawn at the
        /// prices the server sent.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Spot/Merge Auto Adjustment", Order = 11, GroupName = "1.Parameters")]
        public bool FuturesSpotAdjustment
        { get; set; }


        /// <summary>
        /// Starting Minor threshold, loaded by GetData after a reset and clamped to the range from
        /// BookmapMinorValue to MaxStrike.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, 1000000)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Minor value", Order = 1, GroupName = "2.Bookmap Settings")]
        public long BookmapMinorManualValue
        { get; set; }


        /// <summary>
        /// Starting Major threshold; twice this value is also the MaxStrike fallback when no sizes
        /// are stored.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, 1000000)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Major value", Order = 2, GroupName = "2.Bookmap Settings")]
        public long BookmapMajorManualValue
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(1, 1000000)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Mark value", Order = 3, GroupName = "2.Bookmap Settings")]
        public long BookmapMarkManualValue
        { get; set; }


        /// <summary>
        /// Sets the opacity of the lowest gradient step in OnRender: 100 minus this value, in
        /// percent.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, 100)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Low Values Transparency (%)", Order = 4, GroupName = "2.Bookmap Settings")]
        public long BookmapLowOpacity
        { get; set; }


        /// <summary>
        /// Caps the opacity of the gradient at 100 minus this value, in percent.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, 100)]
        [System.ComponentModel.DataAnnotations.Display(Name = "High Values Transparency (%)", Order = 5, GroupName = "2.Bookmap Settings")]
        public long BookmapHighOpacity
        { get; set; }


        /// <summary>
        /// Lower bound for all three sliders: DefaultValues copies it into the Major and Mark lower
        /// bounds.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, 100000)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Lowest Minor Value (>0)", Description = "Setting small lowest values on min zoom would extremely reduce chart performance  ", Order = 6, GroupName = "2.Bookmap Settings")]
        public long BookmapMinorValue
        { get; set; }


        /// <summary>
        /// Profile bar length, in pixels, for the largest level of the first page line; smaller
        /// levels get proportionally shorter bars plus 4 px.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, 1000)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Max Width For Profile (px)", Order = 8, GroupName = "2.Bookmap Settings")]
        public long BookmapProfileMaxWidth
        { get; set; }


        /// <summary>
        /// Also the switch for profile labels: 0 disables the size text.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0, 100)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Max Font Size (0 to off)", Order = 9, GroupName = "2.Bookmap Settings")]
        public int MaxFontSize
        { get; set; }


        [System.ComponentModel.DataAnnotations.Display(Name = "Last Profile on Chart", Order = 10, GroupName = "2.Bookmap Settings")]
        public bool BookmapProfile
        { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Last Profile on Right", Order = 11, GroupName = "2.Bookmap Settings")]
        public bool BookmapProfileRight
        { get; set; }

        /// <summary>
        /// Brushes are not stored as XML directly; the hidden string property below converts the
        /// brush to and from text for saving.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Color to Mark Ask Data", Description = "Color to Mark Ask Data", Order = 12, GroupName = "2.Bookmap Settings")]
        public Brush BookmapColorAskStroke { get { return BookmapAskStroke; } set { BookmapAskStroke = value; } }

        [Browsable(false)]
        public string BookmapColorAskStrokSerializable { get { return Serialize.BrushToString(BookmapAskStroke); } set { BookmapAskStroke = Serialize.StringToBrush(value); } }

        [XmlIgnore]
        [System.ComponentModel.DataAnnotations.Display(Name = "Color to Mark Bid Data", Description = "Color to Mark Bid Data", Order = 13, GroupName = "2.Bookmap Settings")]
        public Brush BookmapColorBidStroke { get { return BookmapBidStroke; } set { BookmapBidStroke = value; } }
        [Browsable(false)]
        public string BookmapColorBidStrokSerializable { get { return Serialize.BrushToString(BookmapBidStroke); } set { BookmapBidStroke = Serialize.StringToBrush(value); } }


        /// <summary>
        /// Upper end of the gradient angle; GenerateColors divides it by the number of colors.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Angle (ASK color, 0.0 .. 1.0)", Order = 1, GroupName = "3.Color Gradient as Fx(sin)")]
        public double AskMaxAngle
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Red Frequency (-1.0 .. 1.0)", Order = 2, GroupName = "3.Color Gradient as Fx(sin)")]
        public double AskRedFrequecny
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Red Phase (-1.0 .. 1.0)", Order = 3, GroupName = "3.Color Gradient as Fx(sin)")]
        public double AskRedPhase
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Green Frequency (-1.0 .. 1.0)", Order = 4, GroupName = "3.Color Gradient as Fx(sin)")]
        public double AskGreenFrequecny
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Green Phase (-1.0 .. 1.0)", Order = 5, GroupName = "3.Color Gradient as Fx(sin)")]
        public double AskGreenPhase
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Blue Frequency (-1.0 .. 1.0)", Order = 6, GroupName = "3.Color Gradient as Fx(sin)")]
        public double AskBlueFrequecny
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Blue Phase (-1.0 .. 1.0)", Order = 7, GroupName = "3.Color Gradient as Fx(sin)")]
        public double AskBluePhase
        { get; set; }


        /// <summary>
        /// Bid gradient settings; they work like the ask ones above.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(0, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Angle (BID color, 0.0 .. 1.0)", Order = 11, GroupName = "3.Color Gradient as Fx(sin)")]
        public double BidMaxAngle
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Red Frequency (-1.0 .. 1.0)", Order = 12, GroupName = "3.Color Gradient as Fx(sin)")]
        public double BidRedFrequecny
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Red Phase (-1.0 .. 1.0)", Order = 13, GroupName = "3.Color Gradient as Fx(sin)")]
        public double BidRedPhase
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Green Frequency (-1.0 .. 1.0)", Order = 14, GroupName = "3.Color Gradient as Fx(sin)")]
        public double BidGreenFrequecny
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Green Phase (-1.0 .. 1.0)", Order = 15, GroupName = "3.Color Gradient as Fx(sin)")]
        public double BidGreenPhase
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Blue Frequency (-1.0 .. 1.0)", Order = 16, GroupName = "3.Color Gradient as Fx(sin)")]
        public double BidBlueFrequecny
        { get; set; }


        [System.ComponentModel.DataAnnotations.Range(-1, 1)]
        [System.ComponentModel.DataAnnotations.Display(Name = "Blue Phase (-1.0 .. 1.0)", Order = 17, GroupName = "3.Color Gradient as Fx(sin)")]
        public double BidBluePhase
        { get; set; }
        
        /// <summary>
        /// Runtime state kept out of the property grid: MaxStrike is the slider maximum, and the
        /// three thresholds with their lower bounds are shared by parser, renderer and sliders.
        /// </summary>
        [Browsable(false)]
        public long MaxStrike { get; set; }
        [Browsable(false)]
        public long BookmapMinor { get; set; }
        [Browsable(false)]
        public long BookmapMajorValue { get; set; }
        [Browsable(false)]
        public long BookmapMajor { get; set; }
        [Browsable(false)]
        public long BookmapMarkValue { get; set; }
        [Browsable(false)]
        public long BookmapMark { get; set; }
        #endregion
        public enum Modes { Size = 0, Time = 1 };

        /// <summary>
        /// One price level of a page. ProcessBookmapLine sets exactly one of ask and bid from the
        /// sign of the size and marks the level enabled, and only enabled levels count toward
        /// MaxStrike.
        /// </summary>
        private struct heatmap
        {
            public long ask;
            public long bid;
            public bool enabled;
            public int x1;
            public int y1;
            public int x2;
            public int y2;
        };
        /// <summary>
        /// A class, so the offsets OnRender writes through HighLow[key] stay in the stored object
        /// and are read back for every bar in the same frame.
        /// </summary>
        private class highlow
        {
            public decimal high;
            public decimal low;
            public DateTime EndTime;
            public float profile_chart_y_diff;
            public decimal profile_chart_diff;
        }
    }
}
