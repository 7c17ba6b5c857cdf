/*
 * Draws volume markers fetched from a remote HTTPS script onto a NinjaTrader price chart, and
 * hosts a movable WPF panel for their settings. A 250 ms timer moves IndicatorBuild onto the
 * indicator thread, which calls SetData every UpdateFreq seconds; Send_Query stores the response
 * under Receive_Object, and GetData parses it into the INFUSION array and the HighLow ranges.
 * OnRender reads both under the same lock, shifts and draws each marker, records hit boxes and
 * raises alerts. PanelMove_MouseMove turns those hit boxes into tooltip text for the next frame.
 * Panel controls are built and removed on the chart dispatcher, and each panel's position is kept
 * in a hidden text drawing so later panels avoid it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.NinjaScript.DrawingTools;
using ChartFutures = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures;
using EvraLor_Authorizer = NinjaTrader.NinjaScript.AddOns.EvraLorTools.EvraLor_Authorizer;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	/// <summary>
	/// Holds all fetch, parse, render and panel state in one instance; the timer thread, the
	/// dispatcher and the render pass all touch these fields, and Receive_Object is the only lock
	/// among them.
	/// </summary>
	public class EvraLorInfusion : Indicator
	{
		/// <summary>
		/// Shown in the indicator's Name and as the panel header text, with the current min-volume
		/// value added once data arrives.
		/// </summary>
		private const string IndicatorName	= "#Infusion";
		private	const string PoweredByEvraLorCom = "   ";
		/// <summary>
		/// Base panel size in pixels; it is used when building the WPF canvas and when BuildGUI
		/// tests for collisions with the rectangles of other panels.
		/// </summary>
		private	const int panel_width = 329;
		private	const int panel_height = 26;
		/// <summary>
		/// Extra panel width while an alert is showing. The same 60 is also the step for pushing
		/// the tooltip left and the fallback bar length in Period().
		/// </summary>
		private	const int alert_default_panel_width = 60;
		/// <summary>
		/// Seconds between two server requests; IndicatorBuild adds this to the current time after
		/// each request starts.
		/// </summary>
		private int UpdateFreq = 15;
        /// <summary>
        /// Time of the next allowed request. DefaultValues sets it to now, so the next timer tick
        /// after a reset asks for data at once.
        /// </summary>
        private DateTime myUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Prefix of the hidden text objects that store panel rectangles as "X;Y;W;H"; this
        /// instance adds evralor_client to form its own tag.
        /// </summary>
        private const string coordstag = "Coordinates_";
        /// <summary>
        /// Set for the whole request in Send_Query, so that SetData skips new requests until the
        /// current one ends unless it is forced.
        /// </summary>
        private bool query_in_progress = false;
        private DateTime last_loaded = DateTime.MinValue;
        private int last_counted_bar = 0;
        /// <summary>
        /// Parsed once from the bracketed number on the first response line; GMT_SET stops later
        /// responses from changing it.
        /// </summary>
        private int GMT = 0;
		private bool GMT_SET = false;
        /// <summary>
        /// Sent unchanged as the mtgmt query parameter.
        /// </summary>
        private string NinjaTrader_GMT = "AUTO";
        /// <summary>
        /// Alert counters keyed by the marker time string: AlertTrigger counts the plays, and
        /// PlayAlert holds the time of the last play.
        /// </summary>
        private Hashtable AlertTrigger = new Hashtable();
        private Hashtable PlayAlert = new Hashtable();
		private bool ready_to_fetch = false;
		/// <summary>
		/// Second word of a response header line that starts with "Infusion".
		/// </summary>
		private string EvraLor_Instrument = "";
		private int history_length = 0;
		/// <summary>
		/// Upper bound for Days, from 0 to 5, set by MaxInfusion_Calculation from the loaded bar
		/// history and DaysAgo.
		/// </summary>
		private int Max_Days = 0;
		/// <summary>
		/// Guards Received_Data and the parsing in GetData against OnRender, so markers and ranges
		/// are not rewritten in the middle of a frame.
		/// </summary>
		private object Receive_Object = new object();
		private string Received_Data = "";
		/// <summary>
		/// Rebuilt in Configure from "CDPI" and the client id; it makes this instance's coordinate
		/// tag unique.
		/// </summary>
		private string evralor_client = "CDPI0000";
		/// <summary>
		/// Extra panel width: 0 normally, 40 while the authorization status is -1, and 60 after an
		/// alert when ResizeOnAlert and AdvancedGUI are both on.
		/// </summary>
		private int alert_panel_width;
		/// <summary>
		/// Starts true, so the first response that does not start with "alert" runs
		/// RefreshAuthorization once and then clears the flag.
		/// </summary>
		private bool got_access_denied = true;
		/// <summary>
		/// One client is shared by every request; Send_Query cancels its pending requests before
		/// sending, and Terminated disposes it.
		/// </summary>
		private HttpClient Client = new HttpClient();
		private DateTime Custom_Start_Time = DateTime.MinValue;
		private DateTime Custom_End_Time = DateTime.MinValue;
		private NinjaTrader.NinjaScript.DrawingTools.Text PanelCoords;
		private Canvas GUI_Panel;
		private Border GUI_Border;
		private Grid GUI_Grid;
		private Canvas Expiration_Canvas;
		private Grid Expiration_Grid;
		private Image Expiration_Icon;
		private Canvas Refresh_Canvas;
		private Grid Refresh_Grid;
		private Image Refresh_Icon;
		private Label Access_Denied_Label;
		private Label GUI_Indicator_Name;
		private Canvas Alert_Canvas;
		private Grid Alert_Grid;
		private Image Alert_Icon;
		private Canvas Period_Canvas;
		private Grid Period_Grid;
		private ComboBox Period_List;
		private ComboBox Period_Amount;
		private Canvas ArrowDown_Canvas;
		private Grid ArrowDown_Grid;
		private Image ArrowDown_Icon;
		private Canvas ArrowUp_Canvas;
		private Grid ArrowUp_Grid;
		private Image ArrowUp_Icon;
		/// <summary>
		/// Hide-panel countdown: GUIClosing is set by InitiateGUIClose, and GUICloseTime is the
		/// moment the countdown reaches zero.
		/// </summary>
		private bool GUIClosing = false;
		private DateTime GUICloseTime = DateTime.MinValue;
		private Label Close_In_Time;
		/// <summary>
		/// Drag state: the last mouse point relative to ChartPanel and whether the left button is
		/// still held since it was pressed on the panel.
		/// </summary>
		private System.Windows.Point GUI_Clicked_Coords = new System.Windows.Point();
		private bool GUI_IsMoving = false;
		/// <summary>
		/// Marker records, null until the first data row is parsed, then grown one element per new
		/// time and price pair.
		/// </summary>
		private infus[] INFUSION;
        private string GlobalClusterTime = "";
        private string CurrentClusterTime = "";
        private string LastClusterTime = "";
        private SortedDictionary<double, bool> CurrentCluster = new SortedDictionary<double, bool>();
        private Dictionary<double, long> ClusterAskData = new Dictionary<double, long>();
        private Dictionary<double, long> ClusterBidData = new Dictionary<double, long>();
        private SortedDictionary<double, bool> LastCluster = new SortedDictionary<double, bool>();
        private Dictionary<double, long> LastClusterAskData = new Dictionary<double, long>();
        private Dictionary<double, long> LastClusterBidData = new Dictionary<double, long>();
        private SortedDictionary<double, bool> GlobalCluster = new SortedDictionary<double, bool>();
        private Dictionary<double, long> GlobalClusterAskData = new Dictionary<double, long>();
        private Dictionary<double, long> GlobalClusterBidData = new Dictionary<double, long>();
        private SortedDictionary<double, bool> TempCluster = new SortedDictionary<double, bool>();
        private Dictionary<double, long> TempClusterAskData = new Dictionary<double, long>();
        private Dictionary<double, long> TempClusterBidData = new Dictionary<double, long>();
        private double globalClusterHigh = 0;
        private double globalClusterLow = 0;
		/// <summary>
		/// Created lazily on the dispatcher by DefaultValues; it owns the authorization window and
		/// reports the status that picks the header icon.
		/// </summary>
		private EvraLor_Authorizer Authorizer = null;
		/// <summary>
		/// Percent sent in the current request. When InfusionPercent differs from it, the advanced
		/// panel marks the percent slider red and shows the reload button.
		/// </summary>
		private int InfusionCurrentPercent = 0;
		/// <summary>
		/// Price ranges keyed by their start time. OnRender compares each range with the chart's
		/// own bars to get the vertical shift for markers inside it.
		/// </summary>
		private Dictionary<DateTime, highlow> HighLow = new Dictionary<DateTime, highlow>();
		/// <summary>
		/// Default marker colours; the brush properties below can replace them, and OnRender turns
		/// them into Direct2D brushes on each frame.
		/// </summary>
		private System.Windows.Media.Brush InfusionAskColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(128, 207, 15));
		private System.Windows.Media.Brush InfusionBidColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 138, 68));
		private System.Windows.Media.Brush InfusionHighStroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(192, 31, 144, 255));
		private System.Windows.Media.Brush InfusionStroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22));
        /// <summary>
        /// A System.Timers timer fires on a pool thread, so its handler goes through
        /// TriggerCustomEvent before it touches bar data.
        /// </summary>
        private Timer myTimer;
		private string lastticktime, prevticktime, master_tick_time;
		private int Days = 5;
		private ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
		private string myprice;
		private double last_ask = 0, last_bid = 0; private int type_askbid = 0;
		private long DailyVolume = 0;
		private double last_price = 0, prev_price = 0; private long lastvolume = 0;
		private int tick_type = 0, prev_tick_type = 0; private long aggregate_volume = 0; private long master_tick_id = 0; private double master_price = 0;
		/// <summary>
		/// The tick-tracking fields here and above are reset together in DefaultValues.
		/// </summary>
		private int ticknumber = 0; private long tick_id = 0; private DateTime prevtime = DateTime.MinValue; private bool skip_first_record = true;
		private bool new_online_data = false;
        private object OnlineObject = new object();
		/// <summary>
		/// Tooltip text built on mouse move and drawn in OnRender. Entries for overlapping markers
		/// are joined with '#', and an empty string means no tooltip.
		/// </summary>
		private string ToolTip = "";
		/// <summary>
		/// Advanced-panel controls: ShowAdvancedGUI creates them and Remove_Advanced_GUI sets them
		/// back to null, so each is null while that section is closed.
		/// </summary>
		private Border GUI_AdvancedBorder;
		private Slider GUI_InfusionMinorSlider;
		private Label GUI_InfusionMinorSlider_Title;
		private Label GUI_InfusionMinorSlider_MinValue;
		private Label GUI_InfusionMinorSlider_MaxValue;
		private TextBox GUI_InfusionMinorSlider_TextBox;
		private Slider GUI_InfusionPercentSlider;
		private Label GUI_InfusionPercentSlider_Title;
		private Label GUI_InfusionPercentSlider_MinValue;
		private Label GUI_InfusionPercentSlider_MaxValue;
		private TextBox GUI_InfusionPercentSlider_TextBox;
		private Button GUI_InfusionReload_Button;
		private Label GUI_Slider_ActionRequired;
		private	Image GUI_AlertBell_Image;

		/// <summary>
		/// Drives the lifecycle: defaults first, a reset in Configure, timer and panel startup in
		/// Historical, and full teardown in Terminated.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description									= @"Infusion by EvraLor.example";
				Name										= "EvraLor " + IndicatorName;
				// Bars are only processed on close; new data comes from the timer loop, not from
				// bar updates.
				Calculate									= Calculate.OnBarClose;
				IsOverlay				 					= true;
				BarsRequiredToPlot				 			= 0;
				DisplayInDataBox			 				= true;
				DrawOnPricePanel			 				= true;
				DrawHorizontalGridLines						= true;
				DrawVerticalGridLines						= true;
				PaintPriceMarkers							= true;
				// Markers are drawn directly in OnRender, and with autoscale off they do not
				// stretch the price scale.
				IsAutoScale						 			= false;
				ScaleJustification							= NinjaTrader.Gui.Chart.ScaleJustification.Right;
				IsSuspendedWhileInactive					= false;
				// Custom properties
				DaysToLoad									= 2;
				Alert_File									= "Alert3";
				Alert_Enabled								= false;
				GUI											= true;
				AdvancedGUI									= false;
				UseLocalFeedData							= true;
				BellAnimation								= true;
				ResizeOnAlert								= true;
				DaysAgo 									= 0;
				// Alerts_per_Infusion caps how many times Alert plays the sound for one marker
				// time.
				Alerts_per_Infusion							= 2;
				// InfusionValue is the minimum volume a marker needs to be drawn. GetData and
				// UpdateStrikeSliders clamp it between InfusionMinorValue and MaxStrike.
				InfusionValue 								= 1;
				InfusionManualValue 						= 100;
				InfusionMinorValue 							= 1;
				InfusionPercent 							= 4; // default
				SimpleMode 									= false;
				MinObjectWidth								= 4;
				MaxObjectWidth								= 40;
				ObjectOpacity								= 25;
				ReverseChart								= false;
				FuturesSpotAdjustment						= true;
				ModifyBasis									= 0;
			}
			else if (State == State.Configure)
			{
				// Clears drawings, panel controls and marker data left from an earlier run before
				// the client id and alert counters are set up again.
				RemoveDrawObjects();
				DisposeGUI();
				DefaultValues();
                // The id becomes part of the hidden coordinate tag, so it must be set before
                // BuildGUI or DisposeGUI uses that tag.
                evralor_client = "CDPI" + EvraLorTools.Get_EvraLor_Client_ID();
                try
                {
                    // Emptying the counters lets markers that already alerted in an earlier run
                    // alert again.
                    AlertTrigger.Clear();
                    PlayAlert.Clear();
                }
                catch { }
			}
			else if (State == State.Terminated)
			{
				// Releases the data, the HTTP client and the panel before unhooking the timer and
				// chart events, so no late callback keeps state alive.
				Array.Resize(ref INFUSION, 0);
                HighLow.Clear();
				Client.Dispose();
				DisposeGUI();

				// The handler is detached and the timer dropped, so no further ticks reach
				// IndicatorBuild after termination.
				if(myTimer != null)
				{
					myTimer.Enabled = false;
					myTimer.Elapsed -= TimerEventProcessor;
					myTimer = null;
				}
				if(ChartControl != null)
				{
					ChartControl.MouseMove -= PanelMove_MouseMove;
					ChartControl.SizeChanged -= Window_SizeChanged;
				}
				PanelCoords = null;
				RemoveDrawObjects();
			}
			else if (State == State.Historical)
			{
				// Creating the timer here means data fetching starts only once historical bars are
				// available for MaxInfusion_Calculation.
				myTimer = new Timer(250);// Create a timer with a 250ms interval.
				myTimer.Elapsed += TimerEventProcessor;
				myTimer.Enabled = true;
				// A request that runs past 30 seconds fails inside Send_Query, whose catch turns
				// it into empty data.
				Client.Timeout = TimeSpan.FromSeconds(30);

                DefaultValues();
                Days = DaysToLoad;
				// Max_Days depends on the first loaded bar, so it is computed here and not in
				// SetDefaults, where no bars exist yet.
				MaxInfusion_Calculation();
				// A large DaysAgo can make Max_Days zero or negative; Days then follows it, and
				// SetData sends no request.
				if (Days > Max_Days) Days = Max_Days;
				if(ChartControl != null)
				{
					// Mouse moves over the whole chart drive both panel dragging and tooltip
					// hit-testing; size changes keep the panel inside the chart.
					ChartControl.MouseMove += PanelMove_MouseMove;
					ChartControl.SizeChanged += Window_SizeChanged;
				}
				BuildGUI();
			}
		}
		/// <summary>
		/// Limits the days that can be requested to the history actually loaded, with 5 as the
		/// most.
		/// </summary>
		private void MaxInfusion_Calculation()
		{
			Max_Days = 5;
			if (ChartBars.Count > 0)
			Max_Days = (DateTime.Now - Time.GetValueAt(0)).Days + 1 - DaysAgo;
			if (Max_Days > 5) Max_Days = 5;
		}
		/// <summary>
		/// Returns fetch and marker state to a fresh start. The next timer tick requests data
		/// again, and OnRender draws nothing until rows arrive.
		/// </summary>
		private void DefaultValues()
		{
			myUpdateTime = DateTime.Now;
			query_in_progress = false;
			EvraLor_Instrument = "";
			Days = DaysToLoad;
            if (INFUSION != null)
			{
				Array.Resize(ref INFUSION, 0);
				// A null array makes OnRender return early and lets ProcessInfusionLine rebuild
				// the array from its first row.
				INFUSION = null;
			}
            HighLow.Clear();
            // A placeholder maximum used by the log sizing in OnRender before GetData replaces it
            // with the largest received volume.
            MaxStrike = 100;
            last_ask = 0; 
			last_bid = 0; 
			type_askbid = 0;
			DailyVolume = 0;
			last_price = 0; 
			prev_price = 0; 
			lastvolume = 0;
			tick_type = 0; 
			prev_tick_type = 0; 
			aggregate_volume = 0; 
			master_tick_id = 0; 
			master_price = 0;
			ticknumber = 0; 
			tick_id = 0; 
			skip_first_record = true;
			// A reset accepts the percent now set in the panel as the one the next request will
			// send.
			InfusionCurrentPercent = InfusionPercent;
			// The authorizer owns a window, so it is created on the dispatcher, and only when a
			// chart exists and none has been made yet.
			if(ChartControl != null && Authorizer == null)
				Dispatcher.InvokeAsync(() => { try { Authorizer = new EvraLor_Authorizer(); } catch { } });
		}

		/// <summary>
		/// Runs on a pool thread every 250 ms. It moves the build onto the indicator thread and
		/// drives the hide-panel countdown.
		/// </summary>
		private void TimerEventProcessor (Object myObject, EventArgs myEventArgs)
		{
			// TriggerCustomEvent runs IndicatorBuild where bar series access is valid; any
			// exception inside it is dropped so the timer keeps running.
			TriggerCustomEvent(o =>
			{
				try
				{
					IndicatorBuild();
				}
				catch { }
			}, null);

			// While the hide countdown runs, the arrow icon is rebuilt four times a second so the
			// seconds label stays current and the panel closes on time.
			if (GUIClosing == true)
			{
				UpdateArrowUpIcon();
			}
		}

		/// <summary>
		/// Called each timer tick. It starts a request at most once every UpdateFreq seconds and
		/// asks for a repaint every time.
		/// </summary>
		protected void IndicatorBuild()
		{
			ready_to_fetch = (myUpdateTime <= DateTime.Now);
			if(ready_to_fetch)
			{
				// The next time is moved forward before SetData runs, so a slow or failed request
				// does not trigger a retry on every tick.
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				// The returned task is not awaited; parsed data arrives later through Send_Query
				// and GetData, on their own schedule.
				SetData(false);
			}
			// Repaints every 250 ms, so alerts, the bell animation and the tooltip update even
			// when no bar closes.
			ForceRefresh();
        }

		/// <summary>
		/// Draws in two passes under Receive_Object. It first computes a vertical shift for each
		/// HighLow range, then draws each qualifying marker with that shift and records its hit
		/// box. The tooltip is drawn after the lock is released.
		/// </summary>
		protected override void OnRender(NinjaTrader.Gui.Chart.ChartControl chartControl, NinjaTrader.Gui.Chart.ChartScale chartScale)
		{
			// Returns before any Direct2D resource is created, so the early exits need no
			// disposal.
			if (Bars == null || ChartControl == null || chartScale == null || INFUSION == null || ChartBars == null)
				return;

			// Pixel spacing between bars; twice this, capped at MaxObjectWidth, is the widest a
			// marker can be.
			double	BarPaintWidth = (double)ChartControl.Properties.BarDistance;
			float	offsetX, offsetY, width, height;
			int count = INFUSION.Count();
			if (count == 0)
				return;

			SharpDX.DirectWrite.TextFormat myfont = new NinjaTrader.Gui.Tools.SimpleFont { Family = new System.Windows.Media.FontFamily("Calibri, Arial") }.ToDirectWriteTextFormat();
			SharpDX.Direct2D1.Brush brushAsk = InfusionAskColor.ToDxBrush(RenderTarget);
			// ObjectOpacity is transparency, so 25 gives an opacity of 0.75.
			brushAsk.Opacity = (float)(100 - ObjectOpacity) / 100;
			SharpDX.Direct2D1.Brush brushBid = InfusionBidColor.ToDxBrush(RenderTarget);
			brushBid.Opacity = (float)(100 - ObjectOpacity) / 100;
			SharpDX.Direct2D1.Brush brushFont = InfusionStroke.ToDxBrush(RenderTarget);
			SharpDX.Direct2D1.Brush B_brushHighFont = InfusionHighStroke.ToDxBrush(RenderTarget);

			// Moved one bar period earlier, so markers timed within the bar before the first
			// painted bar still pass the time filter.
			DateTime chartFromTime = chartControl.FirstTimePainted.AddMinutes(-1 * Period());
			// Never later than the last loaded bar, so markers stamped after the current bar are
			// not drawn.
			DateTime chartToTime = chartControl.LastTimePainted < Time[0] ? chartControl.LastTimePainted : Time[0];
			double chartMin = chartScale.MinValue;
			double chartMax = chartScale.MaxValue;
			double price;
			float yshift = 0.0F;
			decimal yshift_price = 0.0m;
			long delta;
			// Pixels per tick. For example, a 600 px panel showing 30 points at a 0.25 tick shows
			// 120 ticks, which gives 5 px.
			double chartObjectSize = ((double)ChartControl.ActualHeight / (((chartMax - chartMin) / (double)TickSize) + 0));

			lock(Receive_Object)
			{
				// Keeps the min-volume slider's bounds and value matched to the latest MaxStrike
				// and InfusionMinorValue on every frame.
				UpdateStrikeSliders();

                // Draw Ranges for Local High and Lows
                try
                {
                    // For each range, finds the chart's own high and low between its start and
                    // end, and measures how far the server's range is from them.
                    foreach (KeyValuePair<DateTime, highlow> kvp in HighLow)
                    {
                        DateTime _start_time = kvp.Key;
                        DateTime _end_time = kvp.Value.EndTime;
                        try
                        {
                            // Moves the start index to the first bar whose time is strictly after
                            // the range start.
                            int currentBar = ChartBars.GetBarIdxByTime(chartControl, _start_time);
                            while (currentBar < ChartBars.Count && _start_time >= ChartBars.GetTimeByBarIdx(chartControl, currentBar))
                                currentBar++;
                            // Moves the end index back to the last bar at or before the range end,
                            // but never below the start index.
                            int lastBar = ChartBars.GetBarIdxByTime(chartControl, _end_time);
                            while (lastBar > currentBar && _end_time < ChartBars.GetTimeByBarIdx(chartControl, lastBar))
                                lastBar--;

                            double lowPrice;
                            double highPrice = Bars.GetHigh(currentBar);
                            lowPrice = Bars.GetLow(currentBar);
                            DateTime highTime = Bars.GetTime(currentBar);
                            DateTime lowTime = Bars.GetTime(currentBar);
                            // Scans the range for the chart's highest high and lowest low and the
                            // time of each; the scan always stops before the final bar.
                            while (currentBar <= lastBar && currentBar < ChartBars.Count - 1)
                            {
                                if (highPrice < Bars.GetHigh(currentBar))
                                {
                                    highPrice = Bars.GetHigh(currentBar);
                                    highTime = Bars.GetTime(currentBar);
                                }
                                if (lowPrice > Bars.GetLow(currentBar))
                                {
                                    lowPrice = Bars.GetLow(currentBar);
                                    lowTime = Bars.GetTime(currentBar);
                                }
                                currentBar++;
                            }
    
                            decimal _HIGH = HighLow[kvp.Key].high;
                            decimal _LOW = HighLow[kvp.Key].low;
                            // In reversed mode the server prices are inverted, so 1/low becomes
                            // the high. For example, 1.25 and 1.30 become 0.8 and about 0.769.
                            if (ReverseChart == true)
                            {
                                decimal backup = _HIGH;
                                _HIGH = 1 / _LOW;
                                _LOW = 1 / backup;
                            }
                            // Anchors on the highs by default. A server high of 4510.25 against a
                            // chart high of 4508.75 gives a shift of 1.5, so a marker at 4512.00
                            // is drawn at 4510.50.
                            yshift = chartScale.GetYByValue((double)_HIGH) - chartScale.GetYByValue(highPrice);
                            yshift_price = _HIGH - (decimal)highPrice;
                            // When the chart's low came before its high, the lows become the
                            // anchor instead.
                            if (lowTime < highTime)
                            {
                                yshift = chartScale.GetYByValue((double)_LOW) - chartScale.GetYByValue(lowPrice);
                                yshift_price = _LOW - (decimal)lowPrice;
                            }
                            // Manual mode ignores the ranges. The shift is ModifyBasis ticks in
                            // the opposite direction: 4 ticks of 0.25 gives -1.0, which draws
                            // markers one point higher.
                            if (FuturesSpotAdjustment == false)
                            {
                                yshift = 0;
                                yshift_price = 0;
                                int prevbar = ChartBars.Count - 2;
                                yshift_price = -1m * (decimal)TickSize * (decimal)ModifyBasis;
                                yshift = -1 * (chartScale.GetYByValue(Bars.GetHigh(prevbar) + TickSize * ModifyBasis) - chartScale.GetYByValue(Bars.GetHigh(prevbar)));
                            }
                            else
                            {
                                // Auto mode writes the measured shift back as whole ticks. A 1.5
                                // shift at a 0.25 tick stores -6, because the cast truncates
                                // toward zero.
                                ModifyBasis = -1 * (int)(yshift_price / (decimal)TickSize);
                            }
                        }
                        catch
                        {
                            // Any failure in the bar lookups leaves this range unshifted instead
                            // of skipping it.
                            yshift = 0;
                            yshift_price = 0;
                        }
                        // highlow is a class, so these writes change the stored range in place;
                        // the marker pass reads them back.
                        HighLow[kvp.Key].profile_chart_y_diff = yshift;
                        HighLow[kvp.Key].profile_chart_diff = yshift_price;
                    }
                }
                catch { }

				for (int Index = 0; Index < count; Index++)
				{
					// Cleared on every frame, so tooltip hit-testing only finds markers drawn in
					// the latest frame.
					INFUSION[Index].visible = false;
					// Markers below the min-volume threshold are neither drawn nor alerted.
					if (INFUSION[Index].enabled == true && INFUSION[Index].volume >= InfusionValue)
					{
						if(Alert_Enabled)
						{
							string thisTime = INFUSION[Index].time.ToString("dd.MM.yyyy HH:mm:ss");
							// Alerts on markers inside the last bar's span. On a 5-minute chart
							// with Time[0] at 10:05, that means times from 10:00 up to but not
							// including 10:05.
							if ( (INFUSION[Index].time < Time[0]) && (INFUSION[Index].time >= Time[0].AddMinutes(-1 * Period())) )
							{
								Alert(thisTime);
							}
							else
							{
								// Once a marker leaves that span, its counters are removed, so the
								// same time string can alert again later.
								if (AlertTrigger.Contains(thisTime) == true)
								{
									try
									{
										AlertTrigger.Remove(thisTime);
										PlayAlert.Remove(thisTime);
									}
									catch { }
								}
							}
						}

						price = INFUSION[Index].price;
						delta = INFUSION[Index].delta;

                        // Pick Y-Shift from existing Infusion Ranges
                        foreach (KeyValuePair<DateTime, highlow> kvp in HighLow)
                        {
                            DateTime _start_time = kvp.Key;
                            DateTime _end_time = kvp.Value.EndTime;

                            yshift = HighLow[kvp.Key].profile_chart_y_diff;
                            yshift_price = HighLow[kvp.Key].profile_chart_diff;
                        
                            if ((_start_time < INFUSION[Index].time) && (INFUSION[Index].time <= _end_time ))
                                break;
                        }

                        // The shifted price must fall inside the visible scale; in reversed mode
                        // the check runs on 1/price instead.
                        if (INFUSION[Index].time >= chartFromTime & INFUSION[Index].time <= chartToTime )
							if ( ReverseChart == true || ( (price - (double)yshift_price) >= chartMin & (price - (double)yshift_price) <= chartMax ) )
								if ( ReverseChart == false || ( (1 / price - (double)yshift_price) >= chartMin & (1 / price - (double)yshift_price) <= chartMax ) )
								{
									// Calculate Width x Height
									double		SquareWidth = BarPaintWidth * 2 > MaxObjectWidth ? MaxObjectWidth : BarPaintWidth * 2;
									// Squares are twice the bar spacing wide and twice the tick
									// height tall, each capped at MaxObjectWidth.
									double		SquareHeight = chartObjectSize * 2 > MaxObjectWidth ? MaxObjectWidth : chartObjectSize * 2;
									long		objectvolume = INFUSION[Index].volume;
									// Size grows with log volume. With MaxStrike 1000, ln 850 is
									// about 6.75; volume 100 gives ln 4.61, a ratio of 0.68, so a
									// 20 px square becomes about 13.7 px.
									width = (float)(Math.Log(objectvolume) * SquareWidth / Math.Log(MaxStrike * 0.85) );
									height = (float)(Math.Log(objectvolume) * SquareHeight / Math.Log(MaxStrike * 0.85));
									// Volume 1 gives log 0, so a floor of 4 px and then
									// MinObjectWidth keeps every marker visible.
									if(width < 4)		width = 4f;
									if(height < 4)		height = 4f;
									if(width < MinObjectWidth)		width = MinObjectWidth;
									if(height < MinObjectWidth)		height = MinObjectWidth;

									// The x position is the bar that ChartBars reports for one
									// second after the marker time.
									offsetX = chartControl.GetXByTime(Bars.GetTime(ChartBars.GetBarIdxByTime(chartControl, INFUSION[Index].time.AddSeconds(1))));
									offsetY = chartScale.GetYByValue(price) - yshift;
									// Reversed mode draws at the inverted price and flips the
									// delta sign, which swaps the ask and bid colours.
									if(ReverseChart == true)
									{
										offsetY = chartScale.GetYByValue(1/price) - yshift;
										delta = -1 * delta;
									}

                                    // Stores the applied shift so the tooltip can show the shifted
                                    // and the original price.
                                    INFUSION[Index].price_diff = (double)yshift_price;
									// Each marker is two half-height rectangles. The back one is
									// moved 2 px right and up for positive delta and 2 px left and
									// down otherwise; zero delta uses the bid colour.
									int SignLine = (delta > 0) ? 2 : -2;
									RenderTarget.FillRectangle(new SharpDX.RectangleF(offsetX - (width / 2) + SignLine, offsetY - SignLine, width, height / 2), delta > 0 ? brushAsk : brushBid);
									RenderTarget.DrawRectangle(new SharpDX.RectangleF(offsetX - (width / 2) + SignLine, offsetY - SignLine, width, height / 2), brushFont, 1, null);
									// Volumes above 85% of MaxStrike get a thicker highlight
									// outline; with MaxStrike 1000, that means above 850.
									if (objectvolume > MaxStrike  * 0.85)
										RenderTarget.DrawRectangle(new SharpDX.RectangleF(offsetX - (width / 2) - 1.7F + SignLine, offsetY - 1.7f - SignLine, width + 2.5F, height / 2 + 2.5F), B_brushHighFont, 2, null);

									RenderTarget.FillRectangle(new SharpDX.RectangleF(offsetX - (width / 2), offsetY, width, height / 2), delta > 0 ? brushAsk : brushBid);
									RenderTarget.DrawRectangle(new SharpDX.RectangleF(offsetX - (width / 2), offsetY, width, height / 2), brushFont, 1, null);
									if (objectvolume > MaxStrike  * 0.85)
										RenderTarget.DrawRectangle(new SharpDX.RectangleF(offsetX - (width / 2) - 1.7F, offsetY - 1.7f, width + 2.5F, height / 2 + 2.5F), B_brushHighFont, 2, null);

									INFUSION[Index].visible = true;
									
									// The hit box extends half the size plus 2 px on each side of
									// the anchor point; PanelMove_MouseMove tests the mouse
									// against it.
									INFUSION[Index].x1=(int)(offsetX - width / 2 - 2);
									INFUSION[Index].x2=(int)(offsetX + width / 2 + 2);
									INFUSION[Index].y1=(int)(offsetY - height / 2 - 2);
									INFUSION[Index].y2=(int)(offsetY + height / 2 + 2);
								}
					}
				}
			}
			// Draws the tooltip built by the last mouse move next to the cursor, moving it back
			// inside the panel when it would overflow.
			if (ToolTip != "" && ChartPanel != null)
			{
				System.Windows.Point mousePos = Mouse.GetPosition(ChartPanel);
				double ToolTipX = mousePos.X, ToolTipY = mousePos.Y;
				System.Windows.Media.Brush BrushForeground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22));
				System.Windows.Media.Brush BrushStroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x40, 0x40, 0x40));
				System.Windows.Media.Brush BrushBackground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xE0, 0xFF, 0xFF, 0xE0));
				System.Windows.Media.Brush BrushTitle = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x40, 0x40, 0x40));
				System.Windows.Media.Brush BrushData = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xB0, 0xC4, 0xDE));

				SharpDX.Direct2D1.Brush brushForeground = BrushForeground.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush brushStroke = BrushStroke.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush brushBackground = BrushBackground.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush brushTitle = BrushTitle.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush brushData = BrushData.ToDxBrush(RenderTarget);

				// Starts 16 px right of and below the cursor.
				Int32 CustomToolTipX = (int)ToolTipX + 16;
				Int32 CustomToolTipY = (int)ToolTipY + 16;
				Int32 CustomToolTipWidth = 150;
				// Each entry gets four 17 px text lines, 68 px in all.
				Int32 CustomToolTipLineHeight = 17 * 4;
				string[] CustomToolTipArray = ToolTip.Split('#');
				Int32 CustomToolTipArrayCount = CustomToolTipArray.Count();
				// Height is 68 px per entry plus 24, so two entries need 160 px.
				Int32 CustomToolTipHeight = CustomToolTipArrayCount * CustomToolTipLineHeight + 4 * 6 ;

				// Moves up one entry height at a time until it fits above the bottom or reaches
				// the top, which clamps it at 1.
				while (CustomToolTipY + CustomToolTipHeight > ChartPanel.H && CustomToolTipY > 1)
				{
					CustomToolTipY -= CustomToolTipLineHeight;
					if (CustomToolTipY < 1)
						CustomToolTipY = 1;
				}

				// Moves left in 60 px steps until the 150 px box fits or reaches the left edge.
				while (CustomToolTipX + CustomToolTipWidth > ChartPanel.W && CustomToolTipX > 1)
				{
					CustomToolTipX -= alert_default_panel_width;
					if (CustomToolTipX < 1)
						CustomToolTipX = 1;
				}

				// Tooltip BackColor
				RenderTarget.FillRectangle(new SharpDX.RectangleF(CustomToolTipX, CustomToolTipY, CustomToolTipWidth, 20 + CustomToolTipLineHeight * CustomToolTipArrayCount), brushBackground);
				RenderTarget.FillRectangle(new SharpDX.RectangleF(CustomToolTipX, CustomToolTipY, CustomToolTipWidth, 20), brushData);
				// Tooltip Stroke
				RenderTarget.DrawRectangle(new SharpDX.RectangleF(CustomToolTipX, CustomToolTipY, CustomToolTipWidth, 20), brushStroke);
				RenderTarget.DrawRectangle(new SharpDX.RectangleF(CustomToolTipX, CustomToolTipY, CustomToolTipWidth, 20 + CustomToolTipLineHeight * CustomToolTipArrayCount), brushStroke);

				// Tooltip Labels
				SharpDX.DirectWrite.TextFormat textFormatTitle = new SharpDX.DirectWrite.TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, "Calibri",12);
				RenderTarget.DrawText(" #Infusion details", textFormatTitle, new SharpDX.RectangleF(CustomToolTipX + 2, CustomToolTipY + 2, CustomToolTipWidth - 4, 24), brushForeground);

				SharpDX.Direct2D1.StrokeStyleProperties styleProperties = new SharpDX.Direct2D1.StrokeStyleProperties()
				{
					DashStyle = SharpDX.Direct2D1.DashStyle.Dash,
					DashCap = SharpDX.Direct2D1.CapStyle.Flat,
					MiterLimit = 0,
					DashOffset = 2
				};
				SharpDX.Direct2D1.StrokeStyle strokeStyle = new SharpDX.Direct2D1.StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, styleProperties);
				// Each entry starts 24 px below the top plus 68 px per earlier entry; dashed
				// separators go only between entries.
				for (Int32 k = 0 ; k < CustomToolTipArrayCount ; k++ )
				{
					RenderTarget.DrawText(CustomToolTipArray[k], textFormatTitle, new SharpDX.RectangleF(CustomToolTipX + 3, CustomToolTipY + 24 + CustomToolTipLineHeight * k, CustomToolTipWidth - 4, CustomToolTipLineHeight), brushTitle);
					if (k < CustomToolTipArrayCount - 1 )
						RenderTarget.DrawLine(new SharpDX.Vector2(CustomToolTipX, CustomToolTipY + 20 + CustomToolTipLineHeight * (k + 1)), new SharpDX.Vector2(CustomToolTipX + CustomToolTipWidth - 1, CustomToolTipY + 20 + CustomToolTipLineHeight * (k + 1)), brushStroke, 1, strokeStyle);

				}
				// These Direct2D resources were created for this frame only and are released
				// before returning.
				brushForeground.Dispose();
				brushStroke.Dispose();
				brushBackground.Dispose();
				brushTitle.Dispose();
				brushData.Dispose();
				strokeStyle.Dispose();

			}
			brushAsk.Dispose();
			brushBid.Dispose();
			brushFont.Dispose();
			B_brushHighFont.Dispose();
			myfont.Dispose();
		}

		/// <summary>
		/// Plays the sound for a marker time at most Alerts_per_Infusion times, at least 10 seconds
		/// apart, and widens the panel and shows the bell. Markers with the same time string share
		/// the counters.
		/// </summary>
		private void Alert(string key)
		{
			// A new key starts at 1. With Alerts_per_Infusion at 2, plays happen at counts 1 and
			// 2, and the count then stays at 3.
			if (AlertTrigger.Contains(key) == false) AlertTrigger[key] = 1;
			if ((int)AlertTrigger[key] <= Alerts_per_Infusion)
			{
				Int32 delay_in_sec = 10;

				DateTime dt = DateTime.MinValue;
				if (PlayAlert.Contains(key) == true) dt = (DateTime)PlayAlert[key];
				// A key that has never played has MinValue as its last time, so its first call
				// always plays.
				if ( (System.DateTime.Now - dt).TotalSeconds > delay_in_sec)
				{
					PlayAlert[key] = System.DateTime.Now;
					AlertTrigger[key] = (int)AlertTrigger[key]+1;
					try
					{
						// The file is Alert_File plus ".wav" in the platform's sounds folder; a
						// failure only prints a message.
						PlaySound(NinjaTrader.Core.Globals.InstallDir + @"\sounds\" + Alert_File + ".wav");
					}
					catch
					{
						Print("PlaySound error (File Not Found?)");
					}

					if (ChartControl != null && GUI == true)
					{
						// The panel is widened to 60 only when ResizeOnAlert and AdvancedGUI are
						// both on; otherwise the current extra width is kept.
						if (ResizeOnAlert == true && AdvancedGUI == true) alert_panel_width = alert_default_panel_width;
						// Control changes are queued on the chart dispatcher.
						// UpdateAuthorizationIcon resets the width after each parsed response
						// unless the status is -1, and a later alert widens it again.
						ChartControl.Dispatcher.InvokeAsync(() => 
						{
							try
							{
								GUI_Indicator_Name.Content = @"ALERT ON " + IndicatorName;
								GUI_Panel.Width = (panel_width + alert_panel_width) - 2;
								GUI_Border.Width = panel_width + alert_panel_width;
								ArrowUp_Canvas.Margin = new System.Windows.Thickness((panel_width + alert_panel_width) - 19, 0, 0, 0);
								ArrowDown_Canvas.Margin = new System.Windows.Thickness((panel_width + alert_panel_width) - 35, 0, 0, 0);

								if (GUI_AdvancedBorder != null)
								{
									GUI_AdvancedBorder.Width = panel_width + alert_panel_width;
								}
								// Collapses the access-denied column so the alert header has room.
								GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
								Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(0);
								Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
								Refresh_Canvas.Visibility = System.Windows.Visibility.Collapsed;
							}
							catch
							{
							}
 						});
					}
				}
			}
			// Shows the bell while the panel is at alert width and the advanced section is open,
			// for one more call after the last play.
			if ((alert_panel_width == alert_default_panel_width) && GUI_AdvancedBorder != null && (int)AlertTrigger[key] <= Alerts_per_Infusion + 1)
			{
				try
				{
					if (ChartControl != null && GUI == true)
					{
						ChartControl.Dispatcher.InvokeAsync(() => 
						{
							// Add Bell Image
							if (GUI_AlertBell_Image != null)
							{
								try
								{
									// The earlier bell is removed first, so only one bell image is
									// ever on the panel.
									GUI_Panel.Children.Remove(GUI_AlertBell_Image);
									GUI_AlertBell_Image = null;
								}
								catch { }
							}
							GUI_AlertBell_Image = new System.Windows.Controls.Image();
							MemoryStream thumbMS;
							// The frame depends on the current millisecond, so repeated renders
							// alternate between two images about twice a second when BellAnimation
							// is on.
							if (DateTime.Now.Millisecond < 500 && BellAnimation == true)
							thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.Bell50x70_frame1()));
							else
							thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.Bell50x70_frame2()));
							GUI_AlertBell_Image.Width = 70;
							GUI_AlertBell_Image.Height = 50;
							GUI_AlertBell_Image.ToolTip = @"";
							// Placed 85 px left of the panel's right edge, just below the 26 px
							// header.
							GUI_AlertBell_Image.Margin = new System.Windows.Thickness((panel_width + alert_panel_width) - 85, 26, 0, 0);

							var thumbBI = new System.Windows.Media.Imaging.BitmapImage();
							thumbBI.BeginInit();
							thumbBI.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
							thumbBI.StreamSource = thumbMS;
							thumbBI.EndInit();
							GUI_AlertBell_Image.Source = thumbBI;
							GUI_Panel.Children.Add(GUI_AlertBell_Image);
						});
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Bar length in minutes: the minute value on minute charts, 1440 on day charts, 10080 on
		/// week charts, and 60 for any other type.
		/// </summary>
		protected int Period()
		{
			int res = alert_default_panel_width;
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute)
				res = Bars.BarsPeriod.Value;
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day)
				res = 1440;
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)
				res = 1440 * 7;

			return res;
		}

		/// <summary>
		/// Picks the instrument code and sends a request when none is running. The request itself
		/// is not awaited.
		/// </summary>
		protected async Task SetData(bool CancelPreviousRequests = false) 
		{
			// A forced call, from the reload button, goes out even while another request is
			// running; Send_Query then cancels the older one.
			if (query_in_progress == true && CancelPreviousRequests == false) return;

			// AUTO is sent when no override is chosen, leaving the server to use the chart's
			// symbol.
			string NinjaTraderInstrument_string = "AUTO";
			if (NinjaTraderInstrument != ChartFutures.AUTO)
			{
				switch (NinjaTraderInstrument)
				{
					case ChartFutures.AUDUSD__6A:   { NinjaTraderInstrument_string = "6A"; break; }
					case ChartFutures.GBPUSD__6B:   { NinjaTraderInstrument_string = "6B"; break; }
					case ChartFutures.USDCAD__6C:   { NinjaTraderInstrument_string = "6C"; break; }
					case ChartFutures.EURUSD__6E:   { NinjaTraderInstrument_string = "6E"; break; }
					case ChartFutures.USDJPY__6J:   { NinjaTraderInstrument_string = "6J"; break; }
					case ChartFutures.USDCHF__6S:   { NinjaTraderInstrument_string = "6S"; break; }
					case ChartFutures.NZDUSD__6N:   { NinjaTraderInstrument_string = "6N"; break; }
					case ChartFutures.USDMXN__6M:   { NinjaTraderInstrument_string = "6M"; break; }
					case ChartFutures.GC__XAUUSD_Gold:   { NinjaTraderInstrument_string = "GC"; break; }
					case ChartFutures.CL__Crude_Oil   : { NinjaTraderInstrument_string = "CL"; break; }
					case ChartFutures.ES__SP500   : { NinjaTraderInstrument_string = "ES"; break; }
					case ChartFutures.NQ__Nasdaq100   : { NinjaTraderInstrument_string = "NQ"; break; }
					case ChartFutures.MNQ__Micro_Nasdaq    : { NinjaTraderInstrument_string = "MNQ"; break; }
					case ChartFutures.YM__Dow_Jones_US30 : { NinjaTraderInstrument_string = "YM"; break; }
					case ChartFutures.FDAX__Dax40   : { NinjaTraderInstrument_string = "FDAX"; break; }
					case ChartFutures.RTY__Russel_2000   : { NinjaTraderInstrument_string = "RTY"; break; }
					case ChartFutures.BRN__Brent_Oil   : { NinjaTraderInstrument_string = "BRN"; break; }
					case ChartFutures.NG__Natural__Gas   : { NinjaTraderInstrument_string = "NG"; break; }
					case ChartFutures.SI__XAGUSD_Silver   : { NinjaTraderInstrument_string = "SI"; break; }
					case ChartFutures.DX__Dollar_Index   : { NinjaTraderInstrument_string = "DX"; break; }
					case ChartFutures.FESX__Euro_Stoxx50   : { NinjaTraderInstrument_string = "FESX"; break; }
					case ChartFutures.ZB__US_Bonds   : { NinjaTraderInstrument_string = "ZB"; break; }
					case ChartFutures.HG__Copper   : { NinjaTraderInstrument_string = "HG"; break; }
					case ChartFutures.ZW__Wheat   : { NinjaTraderInstrument_string = "ZW"; break; }
					case ChartFutures.WIN__iBovespa   : { NinjaTraderInstrument_string = "WIN"; break; }
					case ChartFutures.WDO__USDBRL   : { NinjaTraderInstrument_string = "WDO"; break; }
					case ChartFutures.BTCUSDT__Bitcoin   : { NinjaTraderInstrument_string = "BTC"; break; }
					case ChartFutures.ETHUSDT__Etherium   : { NinjaTraderInstrument_string = "ETH"; break; }
					case ChartFutures.ADAUSDT__Cardano   : { NinjaTraderInstrument_string = "ADAUSD"; break; }
					case ChartFutures.APEUSDT__ApeCoin   : { NinjaTraderInstrument_string = "APEUSD"; break; }
					case ChartFutures.AVAXUSDT__Avalanche   : { NinjaTraderInstrument_string = "AVAXUSD"; break; }
					case ChartFutures.BNBUSDT__Binance_Coin   : { NinjaTraderInstrument_string = "BNBUSD"; break; }
					case ChartFutures.DOTUSDT__Polkadot   : { NinjaTraderInstrument_string = "DOTUSD"; break; }
					case ChartFutures.FTMUSDT__Fantom   : { NinjaTraderInstrument_string = "FTMUSD"; break; }
					case ChartFutures.GMTUSDT__Green_Metaverse   : { NinjaTraderInstrument_string = "GMTUSD"; break; }
					case ChartFutures.LINKUSDT__ChainLink   : { NinjaTraderInstrument_string = "LINKUSD"; break; }
					case ChartFutures.LITUSDT__Litentry   : { NinjaTraderInstrument_string = "LITUSD"; break; }
					case ChartFutures.LTCUSDT__LiteCoin   : { NinjaTraderInstrument_string = "LTCUSD"; break; }
					case ChartFutures.NEARUSDT__Near_Protocol   : { NinjaTraderInstrument_string = "NEARUSD"; break; }
					case ChartFutures.PEOPLEUSDT_ConstitutionDAO   : { NinjaTraderInstrument_string = "PEOPLEUSD"; break; }
					case ChartFutures.SOLUSDT__Solana   : { NinjaTraderInstrument_string = "SOLUSD"; break; }
					case ChartFutures.TRXUSDT__Tron   : { NinjaTraderInstrument_string = "TRXUSD"; break; }
					case ChartFutures.WAVESUSDT__Waves   : { NinjaTraderInstrument_string = "WAVESUSD"; break; }
					case ChartFutures.XRPUSDT__Ripples   : { NinjaTraderInstrument_string = "XRPUSD"; break; }
					default: { NinjaTraderInstrument_string = "AUTO"; break; }
				}
			}

			NinjaTraderInstrument_string = NinjaTraderInstrument_string.ToUpper();
			// Current time in the platform's time zone, formatted as "yyyy.MM.dd HH:mm".
			string time_current_in_NT = NinjaTrader.Core.Globals.ToApplicationTime(System.DateTime.Now).ToString("yyyy.MM.dd HH:mm");

			string selected_instrument = Instrument.MasterInstrument.Name;

			// Only minute, day and week charts are supported; any other type prints a message and
			// sends nothing.
			if (Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Minute )
			if (Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Day )
			if (Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Week)
			{
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());
				return;
			}

			// Days at 0, which the "None" choice sets, skips the request and only updates the
			// status icon.
			if (Days > 0)
				// request for Global Cluster Analysis
				Send_Query(	selected_instrument,
									Period(),
									time_current_in_NT,
									NinjaTraderInstrument_string,
									last_loaded );
			else
				UpdateAuthorizationIcon();

		}

		/// <summary>
		/// Sends one GET request with the current settings, retries once after an "alert" reply,
		/// stores the body under the lock and hands it to GetData. Any failure stores an empty
		/// string.
		/// </summary>
		private async Task Send_Query(string symbol, int period, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{
			string host = @"evralor.example";
	        string url = @"/scripts/global_infusion.php";

			if (period == 0) return;

			long InfusionMinor = InfusionMinorValue;
			int dataMode = 0;

			// koef is the percent used for this request, calculate_mode is "1" in expert mode and
			// "0" in simple mode, and minorvalue is the smallest volume from the last parse.
			string query 	= "?symbol=" + symbol + 
			"&timeframe=" + period.ToString() + 
			"&usertime=" + timecurrent_in_NT + 
			"&instrument=" + chartinstrument +
			"&koef=" + InfusionCurrentPercent.ToString() +
			"&calculate_mode=" + (SimpleMode == false ? "1" : "0") +
			"&manualsize=" + InfusionManualValue.ToString() +
			"&data_mode=" + dataMode.ToString() +
			"&minorvalue=" + InfusionMinor.ToString() +
			"&mtgmt=" + NinjaTrader_GMT +
			"&premium=" + "5.0" +
			"&ver=5.2" +
			"&days=" + Days.ToString() + 
			"&daysago=" + DaysAgo.ToString() +
			"&company=" + @"NinjaTrader%20Indicators";

            string _Data = "";
			// Set before sending and cleared after storing, whether the request succeeded or not.
			query_in_progress = true;

			var myquery = "https://" + host + url + query;
            try {
				// Cancels any request still running on the shared client; that older call then
				// ends in its catch, stores an empty string and clears the flag.
				Client.CancelPendingRequests();

                HttpResponseMessage response = await Client.GetAsync(myquery);
                if (response.IsSuccessStatusCode) {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    _Data = responseContent.ToString();

					// A body starting with "alert" triggers an authorization refresh and one
					// repeat of the same request. A body shorter than five characters makes
					// Substring throw, which ends as empty data.
					if(_Data.Substring(0,5).ToLower() == "alert")
					{
						await RefreshAuthorization();
						response = await Client.GetAsync(myquery);
						if (response.IsSuccessStatusCode) {
							var responseContent2 = await response.Content.ReadAsStringAsync();
							_Data = responseContent2.ToString();
						}
					}
				}
			
            } catch {
                _Data = "";
            }
            // Written under the lock, so OnRender never sees a half-replaced buffer.
            lock (Receive_Object)
            {
                Received_Data = _Data;
            }
            query_in_progress = false;
            // Parsing starts at once and is not awaited.
            GetData();
		}

		/// <summary>
		/// Parses the stored response under the lock. The first line is a header that can carry a
		/// bracketed number and an instrument name; each later line goes to ProcessInfusionLine.
		/// Afterwards MaxStrike, InfusionMinorValue and InfusionValue are recomputed and the buffer
		/// is cleared.
		/// </summary>
		protected async Task GetData()
		{
			// An empty buffer, as left by a failed request, changes nothing, and the status icon
			// is not refreshed either.
			if (Received_Data == "") return;

			string myprice = "";

			lock (Receive_Object)
			{
				myprice = Received_Data;

				try
				{

					// Tracks denial: an "alert" body sets the flag, and the next normal body
					// clears it and refreshes authorization once.
					if(myprice.Substring(0,5).ToLower() == "alert")
					{
						got_access_denied = true;
					}
					else if(got_access_denied == true)
					{
						got_access_denied = false;
						RefreshAuthorization();
					}
					long i;
					string[] lines = myprice.Split('\n');
					int counter = lines.Count();
					if (counter > 0)
					{
						try
						{
							string Instrument_String = lines[0].TrimStart(' ');
							// The bracketed number is read only when the header is longer than
							// five characters and the '[' is not its first character; a parse
							// failure is ignored.
							if (lines[0].Length > 5 && GMT_SET == false)
							{
								int startindex = lines[0].IndexOf('[');
								int endindex = lines[0].IndexOf(']');
								if (startindex > 0 && endindex > 0)
								{
									GMT = Convert.ToInt32(lines[0].Substring(startindex + 1, endindex - startindex - 1));
									GMT_SET = true;
								}
							}
							// A header such as "Infusion XYZ ..." sets the instrument name to its
							// second word.
							string[] words = Instrument_String.Split(' ');
							if (words[0] == "Infusion")
							{
								EvraLor_Instrument = words[1];
							}
						}
						catch { }
					}
	
					// Every line after the header is treated as a range row or a marker row; lines
					// that cannot be parsed are dropped there.
					for (i = 1; (i < counter) && (counter > 1); i++)
						{
						ProcessInfusionLine(lines[i]);
						}
	
					// Volume bounds come from every enabled marker. Volumes 120, 450 and 80 give
					// MaxStrike 450 and InfusionMinorValue 80.
					int _count = 0;
					long volume = 0;
					try { _count = INFUSION.Count(); }	catch {}
					if (_count > 0)
					{
						MaxStrike = 0;
						InfusionMinorValue = 0;
					}
					for (int i1 = 0; i1 < _count; i1++)
					{
						if (INFUSION[i1].enabled == true)
						{
							volume = INFUSION[i1].volume;

							if (MaxStrike < volume) MaxStrike = volume;
							if ((InfusionMinorValue > volume) || (InfusionMinorValue == 0)) InfusionMinorValue = volume;
						}
					}
					// If all volumes were zero, MaxStrike falls back to the minimum. With no
					// markers at all, both values are left unchanged.
					if (MaxStrike == 0) MaxStrike = InfusionMinorValue;
					// Keeps the threshold inside the new bounds: with bounds 80 to 450, an
					// InfusionValue of 1 becomes 80.
					if (InfusionValue > MaxStrike) InfusionValue = MaxStrike;
					if (InfusionValue < InfusionMinorValue) InfusionValue = InfusionMinorValue;
				}
				catch { }
					// Cleared so the same payload is never parsed twice.
					Received_Data = "";
				}
			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Handles two row formats split on ';'. A row starting with '#' gives a start time, high
		/// and low for a 24-hour range; any other row gives time, price, volume and delta for a
		/// marker. An empty line throws on line[0] and is ignored.
		/// </summary>
		private void ProcessInfusionLine(string line, bool evralor_confirmed = true)
		{
			try
			{
				// Merge Values
				int i;
				string[] lines = line.Split(';');
				DateTime _time = DateTime.MinValue;
				double _price = 0;
				long _volume = 0,  _delta = 0;
				int count = 0;

                if (line[0] == '#')
                {
                    try
                    {
                        // A range row needs at least three fields; shorter rows are skipped.
                        if (lines.Length < 3)
                            return;
                        string date = lines[0].Substring(1);
                        string _high = lines[1];
                        string _low = lines[2];

                        // Both row formats use the invariant "yyyy.MM.dd HH:mm" time pattern.
                        _time = DateTime.ParseExact(date, "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        decimal HIGH = EvraLorTools.ToDecimal(_high);
                        decimal LOW = EvraLorTools.ToDecimal(_low);

                        // A second row with the same start time replaces the earlier range.
                        HighLow[_time] = new highlow();
                        HighLow[_time].high = HIGH;
                        HighLow[_time].low = LOW;
                        HighLow[_time].EndTime = _time.AddHours(24);
                    }
                    catch { }
                    return;
                }

                // Marker rows need at least four fields; extra fields are ignored.
                if (lines.Count() >= 4)
				{
					// A null array makes Count throw, which leaves count at zero, so the first row
					// creates the array.
					try { count = INFUSION.Count(); } catch {}
					try
					{
						// Parsing stops at the first bad field. A bad time or price drops the row
						// below, while a bad volume or delta keeps it with zero there; volume and
						// delta go through Convert.ToInt32, so values outside the int range count
						// as bad.
						_time = DateTime.ParseExact(lines[0], "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
						_price = EvraLorTools.ToDouble(lines[1]);
						_volume = Convert.ToInt32(lines[2]);
						_delta = Convert.ToInt32(lines[3]);
					}
					catch { }
					if (_time == DateTime.MinValue || _price == 0) return;

					// A marker with the same time and price updates the existing entry; any other
					// marker is appended at the end.
					for (i = 0; i < count; i++)
						if (_time == INFUSION[i].time && _price == INFUSION[i].price) break;

					if(i == count)
					{
						// Array.Resize also creates a one-element array when INFUSION is null.
						Array.Resize(ref INFUSION, count + 1);
					}
					// infus is a struct, so these writes go through the array element and change
					// it in place.
					INFUSION[i].time = _time;
					INFUSION[i].price = _price;
					INFUSION[i].volume = _volume;
					INFUSION[i].delta = _delta;
					INFUSION[i].price_diff = 0;
					INFUSION[i].enabled = true;
					INFUSION[i].confirmed_by_evralor = evralor_confirmed;
					// Once any marker row arrives, later requests ask for one day only.
					Days = 1;
				}
			}
			catch { }
		}
		
		/// <summary>
		/// Toggles alerts from the panel icon and redraws the icon to match.
		/// </summary>
		private void ChangeAlert(object sender, System.Windows.RoutedEventArgs rea)
		{
			Alert_Enabled = Alert_Enabled == true ? false : true;
			UpdateAlertIcon();
		}

		/// <summary>
		/// Removes the panel on the chart dispatcher: it unhooks every handler, takes controls out
		/// of their parents from the inside out, removes the panel from UserControlCollection and
		/// closes the authorization window. The coordinate text is removed at once, before the
		/// queued work runs.
		/// </summary>
		private void DisposeGUI()
		{
			// Without a chart nothing is removed, not even the coordinate text.
			if (ChartControl == null) return;

			ChartControl.Dispatcher.InvokeAsync(() => 
            {
				if (GUI_Panel != null)
				{
					// Remove_Advanced_GUI uses a synchronous Invoke, which runs inline because
					// this code already runs on the dispatcher.
					Remove_Advanced_GUI();
					if(GUI_Grid != null)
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
								try { Refresh_Grid.Children.Remove(Access_Denied_Label); } catch {}
								Access_Denied_Label.MouseLeftButtonDown -= PanelMove_MouseDown;
								Access_Denied_Label.MouseMove -= PanelMove_MouseMove;
								Access_Denied_Label = null;
							}
							if (Refresh_Icon != null)	
							{
								try { Refresh_Grid.Children.Remove(Refresh_Icon); } catch {}
								Refresh_Icon = null;
							}
							Refresh_Canvas.Children.Remove(Refresh_Grid);
							Refresh_Grid = null;
							if (Alert_Icon != null)
							{
								try { Alert_Grid.Children.Remove(Alert_Icon); } catch {}
								Alert_Icon = null;
							}
							Alert_Canvas.Children.Remove(Alert_Grid);
							Alert_Grid = null;
							if (ArrowDown_Icon != null)
							{
								try { ArrowDown_Grid.Children.Remove(ArrowDown_Icon); } catch {}
								ArrowDown_Icon = null;
							}
							ArrowDown_Canvas.Children.Remove(ArrowDown_Grid);
							ArrowDown_Grid = null;
							if(ArrowUp_Icon != null)
							{
								try { ArrowUp_Grid.Children.Remove(ArrowUp_Icon); } catch {}
								ArrowUp_Icon = null;
							}
							ArrowUp_Canvas.Children.Remove(ArrowUp_Grid);
							ArrowUp_Grid = null;

							if (ArrowDown_Canvas != null)
							{
								try
								{
									ArrowDown_Canvas.PreviewMouseLeftButtonDown -= OpenAdvancedGUI;
									GUI_Grid.Children.Remove(ArrowDown_Canvas);
								}
								catch {}
								ArrowDown_Canvas = null;
							}
							if (ArrowUp_Canvas != null)
							{
								try
								{
									ArrowUp_Canvas.PreviewMouseLeftButtonDown -= InitiateGUIClose;
									GUI_Grid.Children.Remove(ArrowUp_Canvas);
								}
								catch {}
								ArrowUp_Canvas = null;
							}
							if (Close_In_Time != null)
							{
								try { GUI_Panel.Children.Remove(Close_In_Time); } catch {}
								Close_In_Time = null;
							}
							if (Alert_Canvas != null)
							{
								try
								{
									Alert_Canvas.PreviewMouseLeftButtonDown -= ChangeAlert;
									GUI_Grid.Children.Remove(Alert_Canvas);
								}
								catch {}
								Alert_Canvas = null;
							}
							if (Refresh_Canvas != null)
							{
								try
								{
									Refresh_Canvas.PreviewMouseLeftButtonDown -= RefreshCurrentStatus;
									GUI_Grid.Children.Remove(Refresh_Canvas);
								}
								catch {}
								Refresh_Canvas = null;
							}
							if (Period_Amount != null)
							{
								try
								{
									Period_Amount.SelectionChanged -= Period_Amount_SelectionChanged;
									Period_Grid.Children.Remove(Period_Amount);
								}
								catch {}
								Period_Amount = null;
							}
							try
							{
								Expiration_Canvas.PreviewMouseLeftButtonUp -= OpenAuthorizator;
								GUI_Grid.Children.Remove(Expiration_Canvas);
							}
							catch {}
							Expiration_Canvas = null;
						}
						if (GUI_Indicator_Name != null)
						{
							try
							{
								GUI_Indicator_Name.MouseLeftButtonDown -= PanelMove_MouseDown;
								GUI_Indicator_Name.MouseMove -= PanelMove_MouseMove;
								GUI_Grid.Children.Remove(GUI_Indicator_Name);
							}
							catch {}
							GUI_Indicator_Name = null;
						}
						try
						{
							GUI_Panel.Children.Remove(GUI_Grid);
						}
						catch {}
						GUI_Grid = null;
					}
					if(GUI_Border != null)
					{
						try
						{
							GUI_Border.MouseLeftButtonDown -= PanelMove_MouseDown;
							GUI_Border.MouseMove -= PanelMove_MouseMove;
							GUI_Panel.Children.Remove(GUI_Border);
						}
						catch {}
						GUI_Border = null;
					}
					UserControlCollection.Remove(GUI_Panel);
					GUI_Panel = null;
				}
				try
				{
					// The closing handler is detached first, so the Close call does not invoke it.
					Authorizer.window.Closing -= Authorizer.Window_Closing;
					Authorizer.window.Close();
				}
				catch {}
				if (Authorizer != null) Authorizer.window = null;
				Authorizer = null;
			});
			RemoveDrawObject(coordstag + evralor_client);
		}

		/// <summary>
		/// Starts a panel drag by recording the mouse position relative to ChartPanel; PanelMove
		/// measures movement from this point.
		/// </summary>
		private void PanelMove_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Only true when the left button is pressed, because the changed button's state must
			// match the left button's state.
			if( e.ButtonState == e.LeftButton )
			{
				NinjaTrader.Gui.Chart.ChartPanel ChartWin = ChartPanel;
				if (ChartWin == null) return;

				double x = System.Windows.Input.Mouse.GetPosition(ChartWin).X;
				double y = System.Windows.Input.Mouse.GetPosition(ChartWin).Y;
				GUI_Clicked_Coords.X = x; GUI_Clicked_Coords.Y = y;
				GUI_IsMoving = true;
			}
		}

		/// <summary>
		/// Pushes the panel back inside the chart panel and rewrites its hidden coordinate text.
		/// With a chart width of 800 and a 327 px panel, a left margin of 600 becomes 473.
		/// </summary>
		private void Panel_Coords_Check()
		{
			if (GUI_Panel == null) return;
			double MoveX = GUI_Panel.Margin.Left, MoveY = GUI_Panel.Margin.Top;
			if (MoveX < ChartPanel.X)			MoveX = ChartPanel.X;
			if (MoveX + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W)	MoveX = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth;
			if (MoveY < ChartPanel.Y)			MoveY = ChartPanel.Y;
			// The -1/+1 allows the panel's last pixel row to sit on the bottom edge.
			if (MoveY + GUI_Panel.ActualHeight - 1 > ChartPanel.Y + ChartPanel.H)	MoveY = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight + 1;

			GUI_Panel.Margin = new System.Windows.Thickness(MoveX, MoveY, 0, 0);
			string txt = MoveX.ToString() + ';' + MoveY.ToString() + ';' + GUI_Panel.ActualWidth.ToString() + ';' + GUI_Panel.ActualHeight.ToString();
			try
			{
				// The text is anchored to the current bar and close, and holds "X;Y;W;H" for other
				// panels to read.
				PanelCoords = Draw.Text(this, coordstag + evralor_client, txt, 0, Close[0]);
			}
			catch { }
		}

		private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			Panel_Coords_Check();
		}

		/// <summary>
		/// Moves the panel by the mouse movement since the last event, clamped to the chart panel.
		/// The drag ends as soon as the left button is no longer held.
		/// </summary>
		private void PanelMove()
		{
			if (GUI_IsMoving == false) return;

			NinjaTrader.Gui.Chart.ChartPanel ChartWin = ChartPanel;

			if (ChartWin == null) return;

			if(GUI_IsMoving == true)
			{
				if(System.Windows.Input.Mouse.LeftButton != MouseButtonState.Pressed)
				{
					GUI_IsMoving = false;
					return;
				}
				double x = System.Windows.Input.Mouse.GetPosition(ChartWin).X;
				double y = System.Windows.Input.Mouse.GetPosition(ChartWin).Y;
				double MoveX = GUI_Panel.Margin.Left + x - GUI_Clicked_Coords.X, MoveY = GUI_Panel.Margin.Top + y - GUI_Clicked_Coords.Y;
				if (MoveX < ChartPanel.X)			MoveX = ChartPanel.X;
				if (MoveX + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W)	MoveX = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth;
				if (MoveY < ChartPanel.Y)			MoveY = ChartPanel.Y;
				if (MoveY + GUI_Panel.ActualHeight - 1 > ChartPanel.Y + ChartPanel.H)	MoveY = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight + 1;
				GUI_Panel.Margin = new System.Windows.Thickness(MoveX, MoveY, 0, 0);
				// The reference point moves with each step, so each event applies only the new
				// movement.
				GUI_Clicked_Coords.X = x; GUI_Clicked_Coords.Y = y;
			}
		}

		/// <summary>
		/// Moves the panel while dragging; otherwise rebuilds the tooltip from the hit boxes
		/// recorded in the last frame.
		/// </summary>
		private void PanelMove_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			PanelMove();
			if (GUI_IsMoving == false)
			{
				if (INFUSION == null ) return;
				Int32 count = INFUSION.Count();
				if (count == 0) return;

				System.Windows.Point Mouse_Coords = e.GetPosition(ChartControl);
				// Cleared on every move, so the tooltip disappears once the mouse leaves all
				// markers.
				ToolTip = "";
				string Volume_Info = "";

				// Counts the tick size's decimals for rounding: 0.25 gives 2, and 1 gives 0.
				// Splitting on both '.' and ',' handles either decimal separator.
				decimal n = decimal.Parse(TickSize.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any , System.Globalization.CultureInfo.InvariantCulture);
				string priceAsString = n.ToString();
				string[] parts = priceAsString.Split(new char[] {'.', ','});
				int decimals = parts[0] != priceAsString ? parts[1].Length : 0;

				for (int i = 0; i < count; i++)
				{
					try
					{
						if (INFUSION[i].visible == true && INFUSION[i].enabled == true)
						if (Mouse_Coords.X >= INFUSION[i].x1 && Mouse_Coords.X <= INFUSION[i].x2)
						if (Mouse_Coords.Y >= INFUSION[i].y1 && Mouse_Coords.Y <= INFUSION[i].y2)
					{
						// Markers under the cursor each add an entry, separated by '#', which
						// OnRender splits into rows.
						if(ToolTip != "") ToolTip += '#';
						long	delta = ReverseChart == false ? INFUSION[i].delta : -1 * INFUSION[i].delta;

						// Reversed mode shows the inverted price rounded to tick precision, and
						// the delta with its sign flipped.
						double price = ReverseChart == false ? INFUSION[i].price : Math.Round(1 / INFUSION[i].price, decimals);
						// Shows the shifted price, with the received price in parentheses when a
						// shift applied. A price of 4512.00 with a shift of 1.5 shows 4510.50 (☼
						// 4512.00).
						double price_diff = Math.Round(price - INFUSION[i].price_diff, decimals);

						Volume_Info = "Volume: " + INFUSION[i].volume.ToString() + (INFUSION[i].confirmed_by_evralor == false ? " [local]" : "") +
							"\n" +
							"Delta: " + delta.ToString() + "\n";

						ToolTip += "Time: " + INFUSION[i].time.ToString("dd.MM.yyyy HH:mm:ss") + "\n" +
						"Price: " +
						(ReverseChart == true ? "↨ " : "") +
						price_diff.ToString() + 
						(INFUSION[i].price_diff != 0 ? " (☼ " + price.ToString() + ")" : "") + "\n" +
						Volume_Info;
						}
					}
					catch
					{
					}
				}
			}
		}
		/// <summary>
		/// Tests two rectangles for overlap with inclusive edges, so panels that only touch count
		/// as overlapping. A panel at x 1 and width 329 touches one at x 330.
		/// </summary>
		public bool AreIntersected(int r1X, int r1Y, int r1Width, int r1Height, int r2X, int r2Y, int r2Width, int r2Height)
		{
			return r2X <= r1X + r1Width && r1X <= r2X + r2Width && r2Y <= r1Y + r1Height && r1Y <= r2Y + r2Height;
		}

		/// <summary>
		/// Finds a free spot for this panel among those recorded by other hidden coordinate texts,
		/// builds the header controls on the dispatcher, and records its own rectangle.
		/// </summary>
		private void BuildGUI()
		{
			// Get Unused Coordinates
			int GUI_X = 1;
			int GUI_Y = 1;

			if (GUI == false ) return;

			if (ChartControl == null) return;
			
			string ThisDrawObjectTag = coordstag + evralor_client;
			int counter = 0;
			// Counts coordinate texts of other panels; this count limits the number of placement
			// passes below.
			foreach (var o in DrawObjects.ToList())
				if (o is NinjaTrader.NinjaScript.DrawingTools.Text)
					if (o.IsUserDrawn == false)
						if (o.Tag != ThisDrawObjectTag)
							if(o.Tag.Contains(coordstag))
								counter++;

			bool intersection = false;
	
			// Each pass scans the other panels and, at the first overlap, moves this panel and
			// starts again. The search stops after a pass with no overlap or after counter passes.
			for (Int32 j = 0; j < counter ; j++)
			{
				intersection = false;
				for (Int32 k = 0; k < counter ; k++)
				{
					foreach (var o in DrawObjects.ToList())
						if (o is NinjaTrader.NinjaScript.DrawingTools.Text)
							if (o.IsUserDrawn == false)
								if (o.Tag != ThisDrawObjectTag)
									if(o.Tag.Contains(coordstag))
					{
						string text = ( (NinjaTrader.NinjaScript.DrawingTools.Text)DrawObjects[o.Tag] ).DisplayText;
						try
						{
							string[] strArray = text.Split(';');
							if (strArray.Length >= 4)
							{
								Int32 X = Convert.ToInt32(strArray[0]);
								Int32 Y = Convert.ToInt32(strArray[1]);
								Int32 W = Convert.ToInt32(strArray[2]);
								Int32 H = Convert.ToInt32(strArray[3]);
								if (AreIntersected(GUI_X, GUI_Y, panel_width, panel_height, X, Y, W, H) == true)
								{
									// The panel moves 2 px to the right of the one it overlaps. If
									// that passes the chart's right edge, it wraps to x 1 just
									// below the overlapped panel; a panel at 1;1;329;26 sends it
									// to x 332, or to 1;29 when there is no room.
									GUI_X = X + W + 2;
									if (GUI_X + panel_width > ChartPanel.X + ChartPanel.W)
									{
										GUI_X = 1;
										GUI_Y = Y + H + 2;
									}
									intersection = true;
									// It is clamped so it never goes below the bottom of the chart
									// panel.
									if(GUI_Y + panel_height - 1 > ChartPanel.Y + ChartPanel.H)
									{
										GUI_Y = ChartPanel.Y + ChartPanel.H - panel_height + 1;
									}
									break;
								}
							}
						}
						catch { }
					}
					if (intersection == true) break;
				}
				if (intersection == false) break;
			}

			ChartControl.Dispatcher.InvokeAsync(() => 
			{
					// Returns when the current panel is already shown, so a second call does not
					// add a duplicate.
					if (UserControlCollection.Contains(GUI_Panel)) return;

					GUI_Panel = new Canvas();
					GUI_Panel.Name = "GUI_Volume_Panel";
					GUI_Panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					GUI_Panel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
					GUI_Panel.Width = panel_width - 2;
					GUI_Panel.Height = panel_height - 1;
					GUI_Panel.Margin = new System.Windows.Thickness(GUI_X, GUI_Y, 0, 0);

					GUI_Border = new Border();
					GUI_Border.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					GUI_Border.VerticalAlignment = System.Windows.VerticalAlignment.Top;
					GUI_Border.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 196, 222));
					GUI_Border.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138));
					GUI_Border.BorderThickness = new System.Windows.Thickness(1);
					GUI_Border.Width = panel_width;
					GUI_Border.Height = panel_height;
					GUI_Border.Margin = new System.Windows.Thickness(0, 0, 0, 0);
					GUI_Border.MouseLeftButtonDown += PanelMove_MouseDown;
					GUI_Border.MouseMove += PanelMove_MouseMove;

					// Add a Grid to host text (7plex)
					GUI_Grid = new Grid();
					GUI_Grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					GUI_Grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;

					ColumnDefinition col1 = new ColumnDefinition();
					ColumnDefinition col2 = new ColumnDefinition();
					ColumnDefinition col3 = new ColumnDefinition();
					ColumnDefinition col4 = new ColumnDefinition();
					ColumnDefinition col5 = new ColumnDefinition();
					ColumnDefinition col6 = new ColumnDefinition();
					ColumnDefinition col7 = new ColumnDefinition();

					// Column 0 holds the status icon; column 1 is the access-denied area, zero
					// wide until needed; columns 2 to 4 hold the name, day selector and alert
					// icon. The arrows are placed by margin.
					col1.Width = new System.Windows.GridLength(24);
					col2.Width = new System.Windows.GridLength(0);
					col5.Width = new System.Windows.GridLength(36);
					col6.Width = new System.Windows.GridLength(16);
					col7.Width = new System.Windows.GridLength(16);

					GUI_Grid.ColumnDefinitions.Add(col1);
					GUI_Grid.ColumnDefinitions.Add(col2);
					GUI_Grid.ColumnDefinitions.Add(col3);
					GUI_Grid.ColumnDefinitions.Add(col4);
					GUI_Grid.ColumnDefinitions.Add(col5);
					GUI_Grid.ColumnDefinitions.Add(col6);
					GUI_Grid.ColumnDefinitions.Add(col7);


					Expiration_Canvas = new Canvas();
					Expiration_Canvas.Cursor = System.Windows.Input.Cursors.Hand;

					Expiration_Grid = new Grid();
					Expiration_Grid.Width = 27;
					Expiration_Grid.Height = 24;

					Expiration_Icon = new Image();
					Expiration_Icon.Width = 16;
					Expiration_Icon.Height = 16;

					// Called on the dispatcher, this queues the icon update behind the rest of
					// this builder, so every control it touches exists by the time it runs.
					UpdateAuthorizationIcon();

					Grid.SetColumn(Expiration_Icon, 0);
					Expiration_Canvas.PreviewMouseLeftButtonUp += OpenAuthorizator;
					Expiration_Grid.Children.Add(Expiration_Icon);
					Expiration_Canvas.Children.Add(Expiration_Grid);

					Grid.SetColumn(Expiration_Canvas, 0);
					GUI_Grid.Children.Add(Expiration_Canvas);

					Refresh_Canvas = new Canvas();
					// Hidden until the authorization status is -1, when UpdateAuthorizationIcon
					// widens column 1 and shows it.
					Refresh_Canvas.Visibility = System.Windows.Visibility.Collapsed;
					Refresh_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
					Refresh_Canvas.PreviewMouseLeftButtonDown += RefreshCurrentStatus;

					Refresh_Grid = new Grid();
					Refresh_Grid.Margin = new System.Windows.Thickness(0, 0, 0, 0);

					ColumnDefinition RefreshCol1 = new ColumnDefinition();
					ColumnDefinition RefreshCol2 = new ColumnDefinition();

					RefreshCol1.Width = new System.Windows.GridLength(0);
					RefreshCol2.Width = new System.Windows.GridLength(0);

					Refresh_Grid.ColumnDefinitions.Add(RefreshCol1);
					Refresh_Grid.ColumnDefinitions.Add(RefreshCol2);

					Access_Denied_Label = new Label();
					Access_Denied_Label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					Access_Denied_Label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
					Access_Denied_Label.Content = "◄ ACCESS DENIED " ;
					Access_Denied_Label.FontSize= 12;
					Access_Denied_Label.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 0, 0));
					Access_Denied_Label.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
					Access_Denied_Label.MouseLeftButtonDown += PanelMove_MouseDown;
					Access_Denied_Label.MouseMove += PanelMove_MouseMove;
					Grid.SetColumn(Access_Denied_Label, 0);

					var thumbBI = new System.Windows.Media.Imaging.BitmapImage();
					thumbBI.BeginInit();
					thumbBI.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
					thumbBI.StreamSource = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRefresh24()));
					thumbBI.EndInit();
					Refresh_Icon = new Image();
					Refresh_Icon.Width = 16;
					Refresh_Icon.Height = 16;
					Refresh_Icon.Source = thumbBI;
					Grid.SetColumn(Refresh_Icon, 1);

					Refresh_Canvas.Visibility = System.Windows.Visibility.Collapsed;
					Refresh_Grid.Children.Add(Access_Denied_Label);
					Refresh_Grid.Children.Add(Refresh_Icon);
					Refresh_Canvas.Children.Add(Refresh_Grid);
					Grid.SetColumn(Refresh_Canvas, 1);
					GUI_Grid.Children.Add(Refresh_Canvas);

					GUI_Indicator_Name = new Label();
					GUI_Indicator_Name.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					GUI_Indicator_Name.VerticalAlignment = System.Windows.VerticalAlignment.Top;
					GUI_Indicator_Name.Content = IndicatorName + "    ";
					GUI_Indicator_Name.FontSize= 12;
					GUI_Indicator_Name.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22));
					GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
					GUI_Indicator_Name.MouseLeftButtonDown += PanelMove_MouseDown;
					GUI_Indicator_Name.MouseMove += PanelMove_MouseMove;
					Grid.SetColumn(GUI_Indicator_Name, 2);
					GUI_Grid.Children.Add(GUI_Indicator_Name);

					Period_Amount = new ComboBox();
					Period_Amount.Width = 60;
					Period_Amount.Height = 19;
					Period_Amount.Margin = new System.Windows.Thickness(2, 1, 2, 0);
					Period_Amount.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
					Period_Amount.FontSize = 11;
					// Items 0 to 2 mean 1 day, 2 days and no loading. DaysToLoad values of 3 to 5
					// are added as a fourth item and selected.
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
						Period_Amount.Items.Add(DaysToLoad.ToString());
						Period_Amount.SelectedIndex = 3;
					}
					Grid.SetColumn(Period_Amount, 3);
					Period_Amount.SelectionChanged += Period_Amount_SelectionChanged;
					GUI_Grid.Children.Add(Period_Amount);


					Alert_Canvas = new Canvas();
					Alert_Canvas.Cursor = System.Windows.Input.Cursors.Hand;

					Alert_Grid = new Grid();
					Alert_Grid.Width = 27;
					Alert_Grid.Height = 24;

					Alert_Icon = new Image();
					Alert_Icon.Width = 16;
					Alert_Icon.Height = 16;

					UpdateAlertIcon();

					Grid.SetColumn(Alert_Icon, 0);
					Grid.SetColumn(Alert_Canvas, 4);
					Alert_Canvas.PreviewMouseLeftButtonDown += ChangeAlert;
					Alert_Grid.Children.Add(Alert_Icon);
					Alert_Canvas.Children.Add(Alert_Grid);
					GUI_Grid.Children.Add(Alert_Canvas);

					ArrowDown_Canvas = new Canvas();
					ArrowDown_Canvas.Cursor = System.Windows.Input.Cursors.Hand;

					ArrowDown_Grid = new Grid();
					ArrowDown_Grid.Width = 16;
					ArrowDown_Grid.Height = 25;

					ArrowDown_Icon = new Image();
					ArrowDown_Icon.Width = 16;
					ArrowDown_Icon.Height = 16;

					// The arrows are placed 35 px and 19 px from the panel's right edge; Alert and
					// UpdateAuthorizationIcon move them when the width changes.
					ArrowDown_Canvas.Margin = new System.Windows.Thickness(panel_width - 35, 0, 0, 0);
					UpdateArrowDownIcon();

					Grid.SetColumn(ArrowDown_Icon, 0);
					ArrowDown_Canvas.PreviewMouseLeftButtonDown += OpenAdvancedGUI;
					ArrowDown_Grid.Children.Add(ArrowDown_Icon);
					ArrowDown_Canvas.Children.Add(ArrowDown_Grid);
					GUI_Grid.Children.Add(ArrowDown_Canvas);

					ArrowUp_Canvas = new Canvas();
					ArrowUp_Canvas.Cursor = System.Windows.Input.Cursors.Hand;

					ArrowUp_Grid = new Grid();
					ArrowUp_Grid.Width = 16;
					ArrowUp_Grid.Height = 25;

					ArrowUp_Icon = new Image();
					ArrowUp_Icon.Width = 16;
					ArrowUp_Icon.Height = 16;
					ArrowUp_Icon.ToolTip = "Hide Panel";

					ArrowUp_Canvas.Margin = new System.Windows.Thickness(panel_width - 19, 0, 0, 0);
					UpdateArrowUpIcon();

					Grid.SetColumn(ArrowUp_Icon, 0);
					ArrowUp_Canvas.PreviewMouseLeftButtonDown += InitiateGUIClose;
					ArrowUp_Grid.Children.Add(ArrowUp_Icon);
					ArrowUp_Canvas.Children.Add(ArrowUp_Grid);
					GUI_Grid.Children.Add(ArrowUp_Canvas);

					GUI_Panel.Children.Add(GUI_Border);
					GUI_Panel.Children.Add(GUI_Grid);
					UserControlCollection.Add(GUI_Panel);
			});
			// The advanced section's dispatcher work is queued after the panel construction above,
			// so GUI_Panel exists when it runs.
			if (AdvancedGUI == true)
				ShowAdvancedGUI();
				// This block runs whether or not the advanced panel is shown, and records the
				// panel's first rectangle.
				try
				{
					// Draw Coordinate Text Tags to store all visible GUIs coordinates
					string txt = GUI_X.ToString() + ';' + GUI_Y.ToString() + ';' + panel_width.ToString() + ';' + panel_height.ToString();
					// Stored at bar 0 and price 0 and kept hidden; only other panels' placement
					// code reads it.
					PanelCoords = Draw.Text(this, coordstag + evralor_client, txt, 0, 0);
					PanelCoords.IsVisible = false;
				}
				catch (Exception)
				{
				}
		}

		/// <summary>
		/// Resets all data, then sets Days from the choice: 1, 2, 0 (no loading) or the added
		/// fourth value, with 1 if that value cannot be parsed. The next timer tick refetches
		/// because DefaultValues reset the fetch time.
		/// </summary>
		private void Period_Amount_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			DefaultValues();
			int selectedIndex = Period_Amount.SelectedIndex;
			if  (selectedIndex == 0)
			{ Days = 1; }
			if  (selectedIndex == 1) 
			{ Days = 2; }
			if  (selectedIndex == 2) 
			{ Days = 0; }
			if  (selectedIndex == 3)
			{
				try
				{
					Int32 _days = Convert.ToInt32(Period_Amount.Items.GetItemAt(3).ToString());
					Days = _days;
				}
				catch
				{
					Days = 1;
				}
			}
			// The advanced section is rebuilt so its sliders start from the reset volume bounds.
			Remove_Advanced_GUI();
			ShowAdvancedGUI();
			// Capped last, because the choice may ask for more days than the loaded history
			// allows.
			if (Days > Max_Days) Days = Max_Days;

		}

		/// <summary>
		/// A click on the up arrow first closes the advanced section if it is open. Otherwise it
		/// starts a five-second hide countdown, or cancels one already running.
		/// </summary>
		private void InitiateGUIClose(object sender, System.Windows.RoutedEventArgs rea)
		{
			if (GUI == false ) return;
			if (AdvancedGUI == true)
			{
				OpenAdvancedGUI(null, null);
			}
			else if (GUIClosing == false)
			{
				GUIClosing = true;
				GUICloseTime = System.DateTime.Now.AddSeconds(5);
			}
			else
			{
				GUIClosing = false;
				GUICloseTime = DateTime.MinValue;
			}
			UpdateArrowUpIcon();
		}

		/// <summary>
		/// The integer overload passes a step of 0, which gives whole-number labels and a
		/// SmallChange of 1.
		/// </summary>
		public void DrawSlider(ref Slider GUI_Slider, ref Label GUI_SliderTitle, ref Label GUI_Slider_MinValue, ref Label GUI_Slider_MaxValue, ref TextBox GUI_Slider_TextBox, int x, int y, long MinSliderValue, long MaxSliderValue, long CurrentValue, string SliderTitle)
		{ DrawSlider(ref GUI_Slider, ref GUI_SliderTitle, ref GUI_Slider_MinValue, ref GUI_Slider_MaxValue, ref GUI_Slider_TextBox, x, y, MinSliderValue, MaxSliderValue, CurrentValue, SliderTitle, 0); }

		/// <summary>
		/// Builds one labelled slider row on GUI_Panel, so it must run on the dispatcher with the
		/// panel present. The title is at x, the text box at x+87 and the slider at x+131; the
		/// range labels sit above the slider.
		/// </summary>
		public void DrawSlider(ref Slider GUI_Slider, ref Label GUI_SliderTitle, ref Label GUI_Slider_MinValue, ref Label GUI_Slider_MaxValue, ref TextBox GUI_Slider_TextBox, int x, int y, double MinSliderValue, double MaxSliderValue, double CurrentValue, string SliderTitle, double step = 1)
		{
			GUI_Slider = new Slider();
			GUI_Slider.Margin = new System.Windows.Thickness(x + 131, y + 10, 0, 0);
			GUI_Slider.Width = 148;
			GUI_Slider.Height = 20;
			GUI_Slider.MaxHeight = 20;
			GUI_Slider.Minimum = MinSliderValue;
			GUI_Slider.Maximum = MaxSliderValue;
			// The starting value is clamped into the slider range, so a value above the maximum
			// starts at the maximum.
			GUI_Slider.Value = (CurrentValue < MinSliderValue ? MinSliderValue : (CurrentValue > MaxSliderValue ? MaxSliderValue : CurrentValue));
			GUI_Slider.SmallChange = step == 0 ? 1 : step;
			GUI_Slider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255));
			GUI_Slider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));

			GUI_SliderTitle = new Label();
			GUI_SliderTitle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			GUI_SliderTitle.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			GUI_SliderTitle.FontSize= 12;
			GUI_SliderTitle.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22));
			GUI_SliderTitle.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
			GUI_SliderTitle.Content = SliderTitle;
			GUI_SliderTitle.Margin = new System.Windows.Thickness(x, y+7, 0, 0);

			GUI_Slider_MinValue = new Label();
			GUI_Slider_MinValue.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			GUI_Slider_MinValue.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			GUI_Slider_MinValue.FontSize= 9;
			GUI_Slider_MinValue.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22));
			GUI_Slider_MinValue.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
			GUI_Slider_MinValue.Content = MinSliderValue.ToString(step == 0 ? "0" : "0.0");
			GUI_Slider_MinValue.Margin = new System.Windows.Thickness(x + 124 + 2, y - 6, 0, 0);

			GUI_Slider_MaxValue = new Label();
			GUI_Slider_MaxValue.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			GUI_Slider_MaxValue.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			GUI_Slider_MaxValue.FontSize= 9;
			GUI_Slider_MaxValue.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22));
			GUI_Slider_MaxValue.FontFamily = new System.Windows.Media.FontFamily("Arial");
			GUI_Slider_MaxValue.Content = MaxSliderValue.ToString(step == 0 ? "0" : "0.0");
			// The max label is right-aligned at about 4 px per character: "1000" sits at
			// x+131+142-16.
			GUI_Slider_MaxValue.Margin = new System.Windows.Thickness(x + 131 + 142 - (MaxSliderValue.ToString(step == 0 ? "0" : "0.0")).Length * 4, y - 6, 0, 0);

			GUI_Slider_TextBox = new TextBox();
			GUI_Slider_TextBox.Margin = new System.Windows.Thickness(x + 87, y + 9, 0, 0);
			GUI_Slider_TextBox.TextWrapping = System.Windows.TextWrapping.NoWrap;
			GUI_Slider_TextBox.Width = 36;
			GUI_Slider_TextBox.Height = 21;
			GUI_Slider_TextBox.FontSize = 10;
			GUI_Slider_TextBox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
			GUI_Slider_TextBox.Text = CurrentValue.ToString(step == 0 ? "0" : "0.0");
			// Every key goes through TextBox_PreviewKeyDown, which only lets digits into the text.
			GUI_Slider_TextBox.PreviewKeyDown += TextBox_PreviewKeyDown;

			GUI_Panel.Children.Add(GUI_Slider);
			GUI_Panel.Children.Add(GUI_SliderTitle);
			GUI_Panel.Children.Add(GUI_Slider_MinValue);
			GUI_Panel.Children.Add(GUI_Slider_MaxValue);
			GUI_Panel.Children.Add(GUI_Slider_TextBox);

		}

		/// <summary>
		/// The down arrow, which has a sender, only opens the section; a call with no sender, from
		/// InitiateGUIClose, closes it. Both then refresh layout through ShowAdvancedGUI.
		/// </summary>
		private void OpenAdvancedGUI(object sender, System.Windows.RoutedEventArgs rea)
		{
			if(GUI == false)
				return;
			if (AdvancedGUI == false)
			{
				AdvancedGUI = true;
			}
			else if (sender == null)
			{
				Remove_Advanced_GUI();
				AdvancedGUI = false;
			}
			ShowAdvancedGUI();
		}		

		/// <summary>
		/// Builds the 100 px settings area when AdvancedGUI is on and it does not yet exist, then
		/// clamps the panel height to the chart and rewrites the hidden coordinates.
		/// </summary>
		private void ShowAdvancedGUI()
		{
			if(GUI == false)
				return;
			int advanced_height = 0;
			if (AdvancedGUI == true)
			{
				advanced_height = 100;
				if (ChartControl != null)
				if (GUI_AdvancedBorder == null)
				{
					ChartControl.Dispatcher.InvokeAsync(() => 
					{
						try
						{
							GUI_Panel.Height = panel_height + advanced_height - 1;
							GUI_AdvancedBorder = new Border();
							GUI_AdvancedBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
							GUI_AdvancedBorder.VerticalAlignment = System.Windows.VerticalAlignment.Top;
							GUI_AdvancedBorder.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
							GUI_AdvancedBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138));
							GUI_AdvancedBorder.BorderThickness = new System.Windows.Thickness(1);
							GUI_AdvancedBorder.Width = panel_width + alert_panel_width;
							GUI_AdvancedBorder.Height = advanced_height + 1;
							GUI_AdvancedBorder.Margin = new System.Windows.Thickness(0, 25, 0, 0);
							GUI_Panel.Children.Add(GUI_AdvancedBorder);	//	Border

							// In simple mode the min-volume slider starts at InfusionManualValue,
							// otherwise at the smallest received volume; it always ends at
							// MaxStrike. The percent slider runs from 1 to 20.
							DrawSlider(ref GUI_InfusionMinorSlider, ref GUI_InfusionMinorSlider_Title, ref GUI_InfusionMinorSlider_MinValue, ref GUI_InfusionMinorSlider_MaxValue, ref GUI_InfusionMinorSlider_TextBox, 4, 30, 
								SimpleMode == true ? InfusionManualValue : InfusionMinorValue, MaxStrike, InfusionValue, "Min Volume");
							DrawSlider(ref GUI_InfusionPercentSlider, ref GUI_InfusionPercentSlider_Title, ref GUI_InfusionPercentSlider_MinValue, ref GUI_InfusionPercentSlider_MaxValue, ref GUI_InfusionPercentSlider_TextBox, 4, 60, 1, 20, InfusionPercent, "Percent");

							GUI_InfusionMinorSlider.ValueChanged += InfusionMinorSizeSlider_ValueChanged;
							GUI_InfusionMinorSlider_TextBox.IsKeyboardFocusedChanged += InfusionMinorSlider_IsKeyboardFocusedChanged;
							GUI_InfusionPercentSlider.ValueChanged += RatioSlider_ValueChanged;
							GUI_InfusionPercentSlider_TextBox.IsKeyboardFocusedChanged += RatioSlider_IsKeyboardFocusedChanged;

							GUI_InfusionReload_Button = new Button();
							GUI_InfusionReload_Button.Content = "Reload Infusion with new value";
							GUI_InfusionReload_Button.Margin = new System.Windows.Thickness(91, 96, 0, 0);
							GUI_InfusionReload_Button.Width = 193;
							GUI_InfusionReload_Button.MaxWidth = 193;
							GUI_InfusionReload_Button.MinHeight = 25;
							GUI_InfusionReload_Button.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240));
							GUI_InfusionReload_Button.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
							GUI_InfusionReload_Button.FontSize = 11;
							GUI_InfusionReload_Button.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
							GUI_InfusionReload_Button.Visibility = System.Windows.Visibility.Collapsed;
							GUI_Slider_ActionRequired = new Label();
							GUI_Slider_ActionRequired.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
							GUI_Slider_ActionRequired.VerticalAlignment = System.Windows.VerticalAlignment.Top;
							GUI_Slider_ActionRequired.FontSize= 11;
							GUI_Slider_ActionRequired.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 34, 34));
							GUI_Slider_ActionRequired.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
							GUI_Slider_ActionRequired.Content = "Action required";
							GUI_Slider_ActionRequired.Margin = new System.Windows.Thickness(4, 97, 0, 0);
							GUI_Slider_ActionRequired.Visibility = System.Windows.Visibility.Collapsed;
							// A percent changed since the last request shows in red, with the
							// reload button visible.
							if (InfusionCurrentPercent != InfusionPercent)
							{
								GUI_InfusionPercentSlider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
								GUI_InfusionPercentSlider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
								GUI_InfusionPercentSlider_TextBox.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
								GUI_InfusionPercentSlider_Title.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
								GUI_Slider_ActionRequired.Visibility = System.Windows.Visibility.Visible;
								GUI_InfusionReload_Button.Visibility = System.Windows.Visibility.Visible;

							}
							GUI_InfusionReload_Button.Click += InfusionNewPercentReload;
							GUI_Panel.Children.Add(GUI_InfusionReload_Button);
							GUI_Panel.Children.Add(GUI_Slider_ActionRequired);
						}
						catch (Exception)
						{
						}
					});
				}
			}
			try
			{
				UpdateArrowDownIcon();
				// Keeps the full panel on screen: with the chart's bottom at 500 and a 126 px
				// panel, any top above 375 becomes 375.
				double MoveX = GUI_Panel.Margin.Left, MoveY = GUI_Panel.Margin.Top;
				if (MoveY + panel_height + advanced_height - 1 > ChartPanel.Y + ChartPanel.H)	MoveY = ChartPanel.Y + ChartPanel.H - (panel_height + advanced_height) + 1;

				GUI_Panel.Margin = new System.Windows.Thickness(MoveX, MoveY, 0, 0);
				string txt = MoveX.ToString() + ';' + MoveY.ToString() + ';' + GUI_Panel.ActualWidth.ToString() + ';' + (panel_height + advanced_height).ToString();
				try
				{
					PanelCoords = Draw.Text(this, coordstag + evralor_client, txt, 0, Close[0]);
				}
				catch { }
			}
			catch { }
		}

		/// <summary>
		/// Removes the advanced controls and their handlers synchronously on the dispatcher and
		/// shrinks the panel back to its header. Nothing changes when the section is not open.
		/// </summary>
		private void Remove_Advanced_GUI()
		{
			ChartControl.Dispatcher.Invoke(() => 
            {
				try
				{
					GUI_Panel.Height = 25;
					if (GUI_AdvancedBorder != null)
					{
						try
						{
							GUI_InfusionMinorSlider_TextBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
							GUI_InfusionPercentSlider_TextBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
							GUI_InfusionMinorSlider.ValueChanged -= InfusionMinorSizeSlider_ValueChanged;
							GUI_InfusionMinorSlider_TextBox.IsKeyboardFocusedChanged -= InfusionMinorSlider_IsKeyboardFocusedChanged;
							GUI_InfusionPercentSlider.ValueChanged -= RatioSlider_ValueChanged;
							GUI_InfusionPercentSlider_TextBox.IsKeyboardFocusedChanged -= RatioSlider_IsKeyboardFocusedChanged;
							GUI_InfusionReload_Button.Click -= InfusionNewPercentReload;

							GUI_Panel.Children.Remove(GUI_AdvancedBorder);
							GUI_Panel.Children.Remove(GUI_InfusionMinorSlider);
							GUI_Panel.Children.Remove(GUI_InfusionMinorSlider_Title);
							GUI_Panel.Children.Remove(GUI_InfusionMinorSlider_MinValue);
							GUI_Panel.Children.Remove(GUI_InfusionMinorSlider_MaxValue);
							GUI_Panel.Children.Remove(GUI_InfusionMinorSlider_TextBox);
							GUI_Panel.Children.Remove(GUI_InfusionPercentSlider);
							GUI_Panel.Children.Remove(GUI_InfusionPercentSlider_Title);
							GUI_Panel.Children.Remove(GUI_InfusionPercentSlider_MinValue);
							GUI_Panel.Children.Remove(GUI_InfusionPercentSlider_MaxValue);
							GUI_Panel.Children.Remove(GUI_InfusionPercentSlider_TextBox);

							GUI_Panel.Children.Remove(GUI_InfusionReload_Button);
							GUI_Panel.Children.Remove(GUI_Slider_ActionRequired);
						}
						catch { }
						GUI_InfusionPercentSlider = null;
						GUI_InfusionPercentSlider_Title = null;
						GUI_InfusionPercentSlider_MinValue = null;
						GUI_InfusionPercentSlider_MaxValue = null;
						GUI_InfusionPercentSlider_TextBox = null;

						GUI_InfusionMinorSlider = null; 
						GUI_InfusionMinorSlider_Title = null;
						GUI_InfusionMinorSlider_MinValue = null;
						GUI_InfusionMinorSlider_MaxValue = null;
						GUI_InfusionMinorSlider_TextBox = null;

						GUI_InfusionReload_Button = null;
						GUI_Slider_ActionRequired = null;	
						GUI_AdvancedBorder = null; 
						if (GUI_AlertBell_Image != null)
						{
							GUI_Panel.Children.Remove(GUI_AlertBell_Image);
							GUI_AlertBell_Image = null;
						}
					}
				}
				catch { }
			});
		}
		
		/// <summary>
		/// Starts a fresh load with the new percent: it clears all markers, resets the threshold to
		/// 1 and forces a request that cancels any request still running.
		/// </summary>
		private void InfusionNewPercentReload(object sender, System.Windows.RoutedEventArgs e)
		{
			DefaultValues();
			InfusionCurrentPercent = InfusionPercent;
			Array.Resize(ref INFUSION, 0);
			INFUSION = null;
			InfusionValue = 1;
			SetData(true);

			// The current percent now equals the slider's value, so this call turns the slider
			// colours back and hides the reload controls.
			RatioSlider_ValueChanged(sender, null);
		}

		/// <summary>
		/// The value is truncated to a whole volume and written back, and the header label shows
		/// it.
		/// </summary>
		private void InfusionMinorSizeSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if ((GUI_InfusionMinorSlider_TextBox != null) && GUI_InfusionMinorSlider != null)
			{
				GUI_InfusionMinorSlider_TextBox.Text = Math.Round(GUI_InfusionMinorSlider.Value, 0).ToString();
				InfusionValue = (long)GUI_InfusionMinorSlider.Value;
				GUI_InfusionMinorSlider.Value = InfusionValue;
				GUI_Indicator_Name.Content = IndicatorName + " [ " + (SimpleMode == false ? "Expert: " + InfusionValue.ToString() : "Simple: " + InfusionValue.ToString()) + " ] ";
			}
		}

		/// <summary>
		/// When the text box loses focus, its text is applied: non-numeric text becomes 0, and the
		/// value is clamped into the slider range before it is set.
		/// </summary>
		private void InfusionMinorSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (!GUI_InfusionMinorSlider_TextBox.IsKeyboardFocused)
			{
				double val = 0;
				string text = GUI_InfusionMinorSlider_TextBox.Text;
				try
				{
					val = Convert.ToInt32(text);
				}
				catch {}
				if (val < GUI_InfusionMinorSlider.Minimum ) val = GUI_InfusionMinorSlider.Minimum;
				if (val > GUI_InfusionMinorSlider.Maximum ) val = GUI_InfusionMinorSlider.Maximum;
				// Setting the slider raises its ValueChanged handler, which updates InfusionValue.
				GUI_InfusionMinorSlider.Value = val;
				if (sender is TextBox )
					((TextBox) sender).Text = val.ToString();
			}
		}

		/// <summary>
		/// Rounds the percent down to a whole number and flags it in red while it differs from the
		/// percent used for the loaded data.
		/// </summary>
		private void RatioSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
            try
            {
                if ((GUI_InfusionPercentSlider_TextBox != null) && GUI_InfusionPercentSlider != null)
                {
                    double val = GUI_InfusionPercentSlider.Value;

                    GUI_InfusionPercentSlider_TextBox.Text = Math.Round(val, 0).ToString();
                    InfusionPercent = (int)val;

                    GUI_InfusionPercentSlider.Value = InfusionPercent;
                    if (InfusionCurrentPercent != InfusionPercent)
                    {
                        GUI_InfusionPercentSlider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
                        GUI_InfusionPercentSlider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_InfusionPercentSlider_TextBox.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_InfusionPercentSlider_Title.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_Slider_ActionRequired.Visibility = System.Windows.Visibility.Visible;
                        GUI_InfusionReload_Button.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        GUI_InfusionPercentSlider.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
                        GUI_InfusionPercentSlider.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255));
                        GUI_InfusionPercentSlider_TextBox.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                        GUI_InfusionPercentSlider_Title.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                        GUI_Slider_ActionRequired.Visibility = System.Windows.Visibility.Collapsed;
                        GUI_InfusionReload_Button.Visibility = System.Windows.Visibility.Collapsed;

                    }
                }
            }
            catch (System.Exception) { }

        }	

		
		/// <summary>
		/// Applies the percent text when the box loses focus; it is rounded and clamped to 1–20,
		/// and unreadable text ends at the minimum.
		/// </summary>
		private void RatioSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (!GUI_InfusionPercentSlider_TextBox.IsKeyboardFocused)
			{
				double val = 0;
				string text = GUI_InfusionPercentSlider_TextBox.Text;
				try
				{
					val = Math.Round(EvraLorTools.ToDouble(text), 0);
				}
				catch {}
				if (val < GUI_InfusionPercentSlider.Minimum ) val = GUI_InfusionPercentSlider.Minimum;
				if (val > GUI_InfusionPercentSlider.Maximum ) val = GUI_InfusionPercentSlider.Maximum;
				GUI_InfusionPercentSlider.Value = val;
				if (sender is TextBox )
					((TextBox) sender).Text = val.ToString();
			}
		}

		/// <summary>
		/// Called on every frame: it follows new volume bounds, clamps InfusionValue into them, and
		/// leaves the text box alone while it has keyboard focus.
		/// </summary>
		private void UpdateStrikeSliders()
		{
			if ((GUI_InfusionMinorSlider) != null)
			{
				if (GUI_InfusionMinorSlider.Maximum != MaxStrike) GUI_InfusionMinorSlider.Maximum = MaxStrike;
				if (GUI_InfusionMinorSlider.Minimum != InfusionMinorValue) GUI_InfusionMinorSlider.Minimum = InfusionMinorValue;
				if (InfusionValue < InfusionMinorValue) InfusionValue = InfusionMinorValue;
				if (InfusionValue > MaxStrike) InfusionValue = MaxStrike;
				GUI_InfusionMinorSlider_MinValue.Content = InfusionMinorValue.ToString();
				GUI_InfusionMinorSlider_MaxValue.Content = MaxStrike.ToString();
				GUI_InfusionMinorSlider.Value = InfusionValue;
				if (Keyboard.FocusedElement != GUI_InfusionMinorSlider_TextBox )
					GUI_InfusionMinorSlider_TextBox.Text = Math.Round((decimal)InfusionValue, 0).ToString();
			}
		}

		/// <summary>
		/// Handles every key itself so only digits enter the box. Backspace, Delete and the arrow
		/// keys are handled by hand, and Enter or Tab moves focus to the chart, which applies the
		/// value.
		/// </summary>
		private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			e.Handled = true;

			TextBox txt = (TextBox)sender;
			string inputString = txt.Text;

			int tmpSelectionStart;
			int length;
			string part1;
			string part2;

			// Without a selection, Backspace removes the character before the caret: "1234" with
			// the caret at 2 becomes "134" with the caret at 1.
			if (e.Key.ToString() == "Back" && txt.Text.Length > 0)
			{
				//if it is selected
				if(txt.SelectedText != "")
				{
					tmpSelectionStart = txt.SelectionStart;
					txt.Text = txt.Text.Remove(txt.SelectionStart, txt.SelectionLength);
					txt.SelectionStart = tmpSelectionStart;
				}
				//if it's not selected
				else
				{
					//get the position of the curser
					tmpSelectionStart = txt.SelectionStart;
					if (tmpSelectionStart == 0) return;
					if (tmpSelectionStart > txt.Text.Length) return;


					length = txt.Text.Length;
					part1 = txt.Text.Substring(0, tmpSelectionStart-1);
					part2 = txt.Text.Substring(tmpSelectionStart, length - (tmpSelectionStart));
					inputString = part1 + part2;
					txt.Text = inputString;
					txt.SelectionStart = tmpSelectionStart-1;
				}
				return;
			}
			if (e.Key.ToString() == "Back") return;
			
			// Without a selection, Delete removes the character after the caret: "1234" with the
			// caret at 2 becomes "124".
			if (e.Key.ToString() == "Delete" && txt.Text.Length > 0)
			{
				//if it is selected
				if(txt.SelectedText != "")
				{
					tmpSelectionStart = txt.SelectionStart;
					txt.Text = txt.Text.Remove(txt.SelectionStart, txt.SelectionLength);
					txt.SelectionStart = tmpSelectionStart;
				}
				//if it's not selected
				else
				{
					//get the position of the curser
					tmpSelectionStart = txt.SelectionStart;
					if (tmpSelectionStart < txt.Text.Length)
					{
						length = txt.Text.Length;
						part1 = txt.Text.Substring(0, tmpSelectionStart);
						part2 = txt.Text.Substring(part1.Length + 1, txt.Text.Length - (part1.Length + 1));
						inputString = part1 + part2;
						txt.Text = inputString;
						txt.SelectionStart = tmpSelectionStart;
					}
				}
				return;
			}
			if (e.Key.ToString() == "Delete") return;
			if (e.Key.ToString() == "Capital") return;

			if (e.Key.ToString() == "Left")
			{
				if (txt.SelectionStart > 0) txt.SelectionStart = txt.SelectionStart - 1;
				return;
			}
			if (e.Key.ToString() == "Right")
			{
				if (txt.SelectionStart < txt.Text.Length) txt.SelectionStart = txt.SelectionStart + 1;
				return;
			}
			
			if (e.Key == Key.Return || e.Key == Key.Tab)	//enter was pressed
			{
				NinjaTrader.Gui.Chart.ChartPanel ChartWin = ChartPanel;

				if (ChartWin == null) return;

				// Moving focus away raises the focus-changed handlers, which parse and clamp the
				// text.
				ChartWin.Focus();
				return;
			}

			// Splits the text at the caret into start and end around the insertion point.
			int CursorPosition = 0;
			if (txt.Text.Length > 0 )
				CursorPosition = txt.SelectionStart;
			string start = "";
			string end = "";
			if (CursorPosition < txt.Text.Length)
			{
				start = txt.Text.Substring(0,CursorPosition);
				end = txt.Text.Substring(start.Length, txt.Text.Length - (start.Length));
			}
			else if (CursorPosition != 0)
			{
				start = txt.Text.Substring(0,CursorPosition);
			}

			string keyString = "";
			if ((Keyboard.IsKeyToggled(Key.Capital) || Keyboard.IsKeyDown(Key.LeftShift)|| Keyboard.IsKeyDown(Key.RightShift)) && e.Key.ToString().Length == 1 )
			{
				keyString = e.Key.ToString();
			}
			else
			{
				if (e.Key.ToString().Length == 1 )
				{
					keyString = e.Key.ToString().ToLower();
				} 
				else
				{
					if(e.Key == Key.D0) keyString = "0";
					if(e.Key == Key.D1) keyString = "1";
					if(e.Key == Key.D2) keyString = "2";
					if(e.Key == Key.D3) keyString = "3";
					if(e.Key == Key.D4) keyString = "4";
					if(e.Key == Key.D5) keyString = "5";
					if(e.Key == Key.D6) keyString = "6";
					if(e.Key == Key.D7) keyString = "7";
					if(e.Key == Key.D8) keyString = "8";
					if(e.Key == Key.D9) keyString = "9";
					if(e.Key == Key.NumPad0) keyString = "0";
					if(e.Key == Key.NumPad1) keyString = "1";
					if(e.Key == Key.NumPad2) keyString = "2";
					if(e.Key == Key.NumPad3) keyString = "3";
					if(e.Key == Key.NumPad4) keyString = "4";
					if(e.Key == Key.NumPad5) keyString = "5";
					if(e.Key == Key.NumPad6) keyString = "6";
					if(e.Key == Key.NumPad7) keyString = "7";
					if(e.Key == Key.NumPad8) keyString = "8";
					if(e.Key == Key.NumPad9) keyString = "9";
				}
			}

			// Anything but a digit or '.' becomes empty, so other keys insert nothing.
			if( keyString != "0" && keyString != "1" && keyString != "2" && keyString != "3"
				&& keyString != "4" && keyString != "5" && keyString != "6" && keyString != "7"
				&& keyString != "8" && keyString != "9" && keyString != ".")
			{
				keyString = "";
			}
			//if no chars selected
			if (txt.SelectionLength == 0)
			{
				inputString = start + keyString + end;
				txt.Text = inputString;
			}
			else if (keyString != "")
			{
				txt.Text = txt.Text.Remove(txt.SelectionStart, txt.SelectionLength).Insert(txt.SelectionStart, keyString);
			}
			// The caret moves past an inserted character: "12" with the caret at 1 and key 5
			// becomes "152" with the caret at 2.
			if(keyString != "")
			{
				txt.SelectionStart = CursorPosition + 1;
			}
			else
			{
				txt.SelectionStart = CursorPosition;
			}
		}

		/// <summary>
		/// Opens the authorization window from the status icon, if the authorizer has been created.
		/// </summary>
		private void OpenAuthorizator(object sender, System.Windows.RoutedEventArgs rea)
		{
			if(Authorizer != null)
			{
				Authorizer.Show();
			}
		}
		/// <summary>
		/// Re-runs authorization on the dispatcher; the icon update runs after it in the queue.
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
			catch (Exception)
			{
			}
			UpdateAuthorizationIcon();
		}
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
		/// Uses the disabled arrow image while the advanced section is open.
		/// </summary>
		private void UpdateArrowDownIcon()
		{
			if (GUI == false ) return;
			if (ChartControl != null)
			ChartControl.Dispatcher.InvokeAsync(() => 
			{
				try
				{
					MemoryStream thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDown16()));
					if (AdvancedGUI == true)
					{
						thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDownDisabled16()));
					}
					ArrowDown_Icon.Width = 16;
					ArrowDown_Icon.Height = 16;

					var thumbBI = new System.Windows.Media.Imaging.BitmapImage();
					thumbBI.BeginInit();
					thumbBI.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
					thumbBI.StreamSource = thumbMS;
					thumbBI.EndInit();
					ArrowDown_Icon.Source = thumbBI;
				}
				catch
				{
				}
			});
		}
		/// <summary>
		/// Rebuilds the countdown label on each call. When the countdown ends, it removes the panel
		/// and sets GUI to false, which stops later icon updates.
		/// </summary>
		private void UpdateArrowUpIcon()
		{
			if (GUI == false ) return;
			if (ChartControl != null)
			ChartControl.Dispatcher.InvokeAsync(() => 
			{
				try
				{
					MemoryStream thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowUp16()));
					ArrowUp_Icon.Width = 16;
					ArrowUp_Icon.Height = 16;

					if (Close_In_Time != null)
					{
						GUI_Panel.Children.Remove(Close_In_Time);
						Close_In_Time = null;
					}
					if (GUIClosing == true)
					{
						thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.Undo16()));
						ArrowUp_Icon.Width = 16;
						ArrowUp_Icon.Height = 16;
						ArrowDown_Icon.Visibility = System.Windows.Visibility.Collapsed;
						Alert_Icon.Visibility = System.Windows.Visibility.Collapsed;
						Period_Amount.Visibility = System.Windows.Visibility.Collapsed;
						ArrowUp_Icon.ToolTip = "Cancel";

						// Seconds truncates toward zero, so the label counts from 4 down to 0 and
						// first goes negative about one second after GUICloseTime, roughly six
						// seconds after the click.
						int timeToClose = (GUICloseTime - DateTime.Now).Seconds;
						Close_In_Time = new Label();
						Close_In_Time.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
						Close_In_Time.VerticalAlignment = System.Windows.VerticalAlignment.Top;
						Close_In_Time.FontSize= 12;
						Close_In_Time.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22));
						Close_In_Time.Margin = new System.Windows.Thickness(220 + alert_panel_width, 0, 0, 0);
						Close_In_Time.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
						Close_In_Time.Content = "Cancel in " + timeToClose.ToString() + "..." ;
						Grid.SetColumn(Close_In_Time, 4);
						GUI_Panel.Children.Add(Close_In_Time);

						if (timeToClose < 0)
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
						ArrowDown_Icon.Visibility = System.Windows.Visibility.Visible;
						Alert_Icon.Visibility = System.Windows.Visibility.Visible;
						Period_Amount.Visibility = System.Windows.Visibility.Visible;
					}

					var thumbBI = new System.Windows.Media.Imaging.BitmapImage();
					thumbBI.BeginInit();
					thumbBI.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
					thumbBI.StreamSource = thumbMS;
					thumbBI.EndInit();
					ArrowUp_Icon.Source = thumbBI;
				}
				catch
				{
				}
			});
		}

		/// <summary>
		/// The alert-on image is 24 px and the alert-off image 16 px, each with a matching tooltip.
		/// </summary>
		private void UpdateAlertIcon()
		{
			if (GUI == false ) return;
			if (ChartControl != null)
			ChartControl.Dispatcher.InvokeAsync(() => 
			{
				try
				{
					MemoryStream thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconNoAlert24()));
					Alert_Icon.Width = 16;
					Alert_Icon.Height = 16;
					Alert_Icon.ToolTip = "Alerts Off";

					if (Alert_Enabled == true)
					{
						thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconAlert24()));
						Alert_Icon.Width = 24;
						Alert_Icon.Height = 24;
						Alert_Icon.ToolTip = "Alerts On";
					}

					var thumbBI = new System.Windows.Media.Imaging.BitmapImage();
					thumbBI.BeginInit();
					thumbBI.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
					thumbBI.StreamSource = thumbMS;
					thumbBI.EndInit();
					Alert_Icon.Source = thumbBI;
				}
				catch
				{
				}
			});
		}

		/// <summary>
		/// Picks the header icon from the authorizer's status: -1 red, 2 orange, 1 green, and blue
		/// otherwise or with no authorizer. Status -1 also opens a 130 px access-denied area and
		/// widens the panel by 40.
		/// </summary>
		private void UpdateAuthorizationIcon()
		{
			if (GUI == false ) return;
			if (ChartControl != null)
			ChartControl.Dispatcher.InvokeAsync(() => 
			{
				try
				{
					int state = 0;
					if (Authorizer != null)
						state = Authorizer.GetAuthStatus();
					var thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));	// other
					if (state == -1)
					{
						thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
					}	
					else if (state == 2)
					{
						thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
					}	
					else if (state == 1)
					{
						thumbMS = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
					}	

					var thumbBI = new System.Windows.Media.Imaging.BitmapImage();
					thumbBI.BeginInit();
					thumbBI.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
					thumbBI.StreamSource = thumbMS;
					thumbBI.EndInit();
					if (GUI_Panel != null)
					{
						// Remove Bell Image
						if (GUI_AlertBell_Image != null)
						{
							GUI_Panel.Children.Remove(GUI_AlertBell_Image);
							GUI_AlertBell_Image = null;
						}
						Expiration_Icon.Source = thumbBI;
						if (state == -1)
						{
							GUI_Indicator_Name.Content = " | " + IndicatorName;
							alert_panel_width = 40;
							// 327 is the normal canvas width, panel_width minus 2, so the canvas
							// stays 2 px narrower than the border.
							GUI_Panel.Width = 327 + alert_panel_width;
							GUI_Border.Width = panel_width + alert_panel_width;
							ArrowUp_Canvas.Margin = new System.Windows.Thickness((panel_width + alert_panel_width) - 19, 0, 0, 0);
							ArrowDown_Canvas.Margin = new System.Windows.Thickness((panel_width + alert_panel_width) - 35, 0, 0, 0);

							if (GUI_AdvancedBorder != null)
							{
								GUI_AdvancedBorder.Width = panel_width + alert_panel_width;
								// Remove Bell Image
								if (GUI_AlertBell_Image != null)
								{
									GUI_Panel.Children.Remove(GUI_AlertBell_Image);
									GUI_AlertBell_Image = null;
								}

							}
							GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(130);
							Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(108);
							Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(22);
							Refresh_Canvas.Visibility = System.Windows.Visibility.Visible;
						}
						else
						{
							// Any other status restores the normal width and sets
							// alert_panel_width to 0, which also undoes an earlier alert widening.
							GUI_Indicator_Name.Content = IndicatorName + " [ " + (SimpleMode == false ? "Expert: " + InfusionValue.ToString() : "Simple: " + InfusionValue.ToString()) + " ] ";
							GUI_Panel.Width = panel_width - 2;
							GUI_Border.Width = panel_width;
							if (GUI_AdvancedBorder != null)
							{
								GUI_AdvancedBorder.Width = panel_width;
								// Remove Bell Image
								if (GUI_AlertBell_Image != null)
								{
									GUI_Panel.Children.Remove(GUI_AlertBell_Image);
									GUI_AlertBell_Image = null;
								}
							}
							alert_panel_width = 0;
							GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
							Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(0);
							Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
							Refresh_Canvas.Visibility = System.Windows.Visibility.Collapsed;
							ArrowUp_Canvas.Margin = new System.Windows.Thickness((panel_width + alert_panel_width) - 19, 0, 0, 0);
							ArrowDown_Canvas.Margin = new System.Windows.Thickness((panel_width + alert_panel_width) - 35, 0, 0, 0);
						}
					}
				}
				catch (Exception)
				{
				}
			});
			ForceRefresh();
		}

    #region Properties
		/// <summary>
		/// Upper limit of days to request. Historical caps it to the loaded history, and the
		/// panel's day selector replaces it while running.
		/// </summary>
		[NinjaScriptProperty]
		[Range(0, 5)]
		[Display(Name="Days to Load (up to 5 days)", Order=2, GroupName="1.Parameters")]
		public int DaysToLoad { get; set; }

		/// <summary>
		/// Moves the request window back: it is sent as daysago and is subtracted when the loadable
		/// days are computed.
		/// </summary>
		[Range(0, 1000)]
		[Display(Name="Days Ago (to get far history)", Order=5, GroupName="1.Parameters")]
		public int DaysAgo { get; set; }

		[Display(Name="Alert on Infusion", Order=6, GroupName="1.Parameters")]
		public bool Alert_Enabled { get; set; }

		[Display(Name="Instrument as Data Source", Order=9, GroupName="1.Parameters")]
		public ChartFutures NinjaTraderInstrument_Value
		{
		  get { return NinjaTraderInstrument; }
		  set { NinjaTraderInstrument = value; }
		}

		/// <summary>
		/// Shows prices inverted as 1/price, with delta signs flipped, for both ranges and markers.
		/// </summary>
		[Display(Name="Reverse Data (for forex pairs)", Order=10, GroupName="1.Parameters")]
		public bool ReverseChart { get; set; }

		/// <summary>
		/// On: the shift comes from each range's high or low. Off: ModifyBasis ticks are applied
		/// instead.
		/// </summary>
		[Display(Name="[Expert] Spot/Merge Auto Adjustment", Order=11, GroupName="1.Parameters")]
		public bool FuturesSpotAdjustment { get; set; }

		/// <summary>
		/// While the auto adjustment is on, each frame overwrites this with the measured shift in
		/// ticks.
		/// </summary>
		[Display(Name="[Expert] Manual Spot Shift in points", Order=12, GroupName="1.Parameters")]
		public int ModifyBasis { get; set; }

		/// <summary>
		/// Needed, together with AdvancedGUI, for the panel to widen and the bell to show on an
		/// alert.
		/// </summary>
		[Display(Name="Bell on Alert", Order=2, GroupName="3.Options")]
		public bool ResizeOnAlert { get; set; }

		[Display(Name="Bell Animation", Order=3, GroupName="3.Options")]
		public bool BellAnimation { get; set; }

		/// <summary>
		/// Maximum sound plays for one marker time; plays are at least 10 seconds apart.
		/// </summary>
		[Display(Name="Number of Alerts (for new Infusion)", Order=7, GroupName="3.Options")]
		public int Alerts_per_Infusion { get; set; }

		[Display(Name="Alert File", Order=8, GroupName="3.Options")]
		public string Alert_File { get; set; }

		[Display(Name="Min Width/Height of Infusion object", Order=10, GroupName="3.Options")]
		public int MinObjectWidth { get; set; }

		[Display(Name="Max Width/Height of Infusion object", Order=11, GroupName="3.Options")]
		public int MaxObjectWidth { get; set; }

		/// <summary>
		/// Transparency in percent: the fill opacity is (100 - value) / 100.
		/// </summary>
		[Range(1, 100)]
		[Display(Name="Transparency of Infusion object [1-100%]", Order=12, GroupName="3.Options")]
		public int ObjectOpacity { get; set; }

		[Display(Name="Display Indicator GUI", Order=7, GroupName="1.Parameters")]
		public bool GUI { get; set; }

		[Display(Name="Display Advanced GUI", Order=8, GroupName="1.Parameters")]
		public bool AdvancedGUI { get; set; }

		[Display(Name="Use Native Data Feed", Order=5, GroupName="3.Options")]
		public bool UseLocalFeedData { get; set; }

		/// <summary>
		/// Sent as koef only after a reload or reset makes it the current percent.
		/// </summary>
		[Range(1, 20)]
		[Display(Name="Percent of Total Volume", Order=1, GroupName="2.Infusion Settings")]
		public int InfusionPercent{ get; set; }

		[Display(Name="Simple Mode (Manual Size)", Order=3, GroupName="2.Infusion Settings")]
		public bool SimpleMode{ get; set; }

		/// <summary>
		/// Sent as manualsize, and in simple mode used as the lower end of the min-volume slider.
		/// </summary>
		[Range(1, 1000000)]
		[Display(Name="Manual Infusion Size", Order=4, GroupName="2.Infusion Settings")]
		public long InfusionManualValue{ get; set; }


		/// <summary>
		/// Brush properties are left out of XML, and each is stored through the hidden string
		/// property after it via Serialize.
		/// </summary>
		[XmlIgnore]
		[Display(Name="Infusion Ask Color", Description="Ask Color for Infusion", Order=10, GroupName="2.Infusion Settings")]
		public System.Windows.Media.Brush InfusionColorAsk
		{ get{ return InfusionAskColor; } set{ InfusionAskColor = value; } }
		
		[Browsable(false)]
		public string InfusionColorAskSerializable
		{	get{ return Serialize.BrushToString(InfusionAskColor); }
			set{ InfusionAskColor = Serialize.StringToBrush(value); } }

		[XmlIgnore]
		[Display(Name="Infusion Bid Color", Description="Bid Color for Infusion", Order=11, GroupName="2.Infusion Settings")]
		public System.Windows.Media.Brush InfusionColorBid
		{ get{ return InfusionBidColor; } set{ InfusionBidColor = value; } }
		
		[Browsable(false)]
		public string InfusionColorBidSerializable
		{	get{ return Serialize.BrushToString(InfusionBidColor); }
			set{ InfusionBidColor = Serialize.StringToBrush(value); } }

		[XmlIgnore]
		[Display(Name="Infusion High Stroke Color", Description="High Stroke for Infusion", Order=12, GroupName="2.Infusion Settings")]
		public System.Windows.Media.Brush InfusionColorHighStroke
		{ get{ return InfusionHighStroke; } set{ InfusionHighStroke = value; } }
		
		[Browsable(false)]
		public string InfusionColorHighStrokSerializable
		{	get{ return Serialize.BrushToString(InfusionHighStroke); }
			set{ InfusionHighStroke = Serialize.StringToBrush(value); } }

		[XmlIgnore]
		[Display(Name="Infusion Normal Stroke Color", Description="Normal Stroke for Infusion", Order=13, GroupName="2.Infusion Settings")]
		public System.Windows.Media.Brush InfusionColorNormalStroke
		{ get{ return InfusionStroke; } set{ InfusionStroke = value; } }
		
		[Browsable(false)]
		public string InfusionColorNormalStrokSerializable
		{	get{ return Serialize.BrushToString(InfusionStroke); }
			set{ InfusionStroke = Serialize.StringToBrush(value); } }

		/// <summary>
		/// Runtime-only volume bounds and threshold: GetData and the slider handlers set them, and
		/// they are not saved with the indicator.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public long MaxStrike { get; set; }

		[XmlIgnore]
		[Browsable(false)]
		public long InfusionMinorValue { get; set; }

		[XmlIgnore]
		[Browsable(false)]
		public long InfusionValue { get; set; }

		#endregion

		/// <summary>
		/// A value type, so code must write fields through INFUSION[i]; changing a copy held in a
		/// local would not update the array.
		/// </summary>
		private struct infus
		{
			public DateTime	time;
			public double	price;
			/// <summary>
			/// The shift applied in the last frame, which the tooltip subtracts to show the
			/// displayed price.
			/// </summary>
			public double	price_diff;
			public long		volume;
			public long		delta;
			public double	barhigh;
			public double	barlow;
			/// <summary>
			/// Visibility and the x1..y2 hit box are rewritten on every frame and read by the
			/// tooltip hit test.
			/// </summary>
			public bool		visible;
			public bool		enabled;
			public bool		confirmed_by_evralor;
			public Int32	x1;
			public Int32	y1;
			public Int32	x2;
			public Int32	y2;
		}
	
		/// <summary>
		/// A reference type, so the shift values written during rendering stay in the dictionary
		/// entry.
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
