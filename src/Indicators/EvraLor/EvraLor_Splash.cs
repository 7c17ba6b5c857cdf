/*
 * Draws circles ("splashes") on a price chart for trades whose combined volume passes user-set
 * limits. The records come from two sources: text downloaded from a remote server, and runs of
 * trades built locally from the chart's live market data. A 250 ms timer calls IndicatorBuild,
 * which starts SetData and Send_Query at most every 15 seconds; GetData and ProcessSplashLine then
 * parse the reply into the Splash array and the per-day HighLow ranges. OnMarketData feeds local
 * records into the same array, and OnRender shifts, filters and draws them, with Receive_Object
 * locked around parsing, local inserts and the render pass. A WPF panel on the chart dispatcher
 * lets the user change mode, days, alerts and filter bounds, and it stores its screen rectangle in
 * a hidden text drawing.
 */
#region Using declarations
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using NinjaTrader;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript.AddOns;
using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	/// <summary>
	/// Overlay indicator computed on each tick. Its fields are changed from four places: the market
	/// data callback, a System.Timers.Timer whose work is routed through TriggerCustomEvent, the
	/// render pass and the chart dispatcher.
	/// </summary>
	public class EvraLorSplash : Indicator
	{
		
		#region Variables
		/// <summary>
		/// Seconds between server queries. IndicatorBuild moves myUpdateTime this far ahead each
		/// time it starts a query.
		/// </summary>
		private int UpdateFreq = 15;
		/// <summary>
		/// Earliest time at which the next query may start. DefaultValues sets it to now, so any
		/// reset fetches again on the next timer tick.
		/// </summary>
		private DateTime myUpdateTime = DateTime.MinValue;
		private DateTime last_loaded = DateTime.MinValue;
		/// <summary>
		/// Set while Send_Query waits for the HTTP reply. While it is set, SetData returns at once
		/// unless CancelPreviousRequests is true.
		/// </summary>
		private bool query_in_progress = false;
		/// <summary>
		/// Both tables are keyed by a splash time formatted as dd.MM.yyyy HH:mm:ss. AlertTrigger
		/// counts alert sounds, starting at 1. PlayAlert holds the time of the last sound. Alert
		/// uses the pair to cap and space the sounds for each splash.
		/// </summary>
		private Hashtable AlertTrigger = new Hashtable();
		private Hashtable PlayAlert = new Hashtable();
		/// <summary>
		/// Both fields come from the header line of the last server reply. OnMarketData ignores
		/// local trades unless the chart's instrument name and its MM-yy expiry match them.
		/// </summary>
		private int last_counted_bar = 0;
		private string EvraLor_Instrument = "";
		private string EvraLor_Instrument_Expiration = "";
		/// <summary>
		/// Offset read once from the first bracketed number in a reply header. GMT_SET stops later
		/// replies from changing it.
		/// </summary>
		private int GMT = 0;
		private bool GMT_SET = false;
		
		//SOCKET WORK
		
		private object Receive_Object = new object();
		/// <summary>
		/// Raw reply text handed from Send_Query to GetData under Receive_Object. GetData empties
		/// it after parsing, so a reply is parsed only once.
		/// </summary>
		private string Received_Data = "";
		private bool ready_to_fetch = false;
		/// <summary>
		/// Suffix for the tag of this panel's hidden coordinates text. Configure replaces it with a
		/// value built from the client id helper.
		/// </summary>
		private string evralor_client = "CDPW0000";
		private int history_length = 0;
		
		//AUTHORIZATION STATUS
		private bool got_access_denied = true;
		/// <summary>
		/// Extra panel width in pixels: 0 normally, 100 once an alert has sounded, 133 when the
		/// authorization status is -1. The panel, the border, the advanced section and both arrow
		/// margins all add it.
		/// </summary>
		private int alert_panel_width = 0;
		private const string PoweredByEvraLorCom = "    ";
		
		private RegionHighlightX CustomLines;
		/// <summary>
		/// One HttpClient serves every query. Send_Query cancels its pending requests before each
		/// new call, and Terminated disposes it.
		/// </summary>
		private HttpClient Client = new HttpClient();
		/// <summary>
		/// Hidden text drawing whose content is "left;top;width;height" of this panel. BuildGUI in
		/// another panel reads these rectangles to avoid overlapping them.
		/// </summary>
		private Text PanelCoords;
		
		//GUI CODE
		const string IndicatorName = "#Splash";
		/// <summary>
		/// Size of the collapsed panel's border in pixels. The canvas is set one or two pixels
		/// smaller than this.
		/// </summary>
		const int panel_width = 329;
		const int panel_height = 26;
		/// <summary>
		/// Prefix shared by every panel's coordinates tag. BuildGUI recognises other panels by this
		/// prefix together with a tag different from its own.
		/// </summary>
		const string coordstag="Coordinates_";
		System.Windows.Controls.Canvas GUI_Panel = null;
		System.Windows.Controls.Border GUI_Border = null;
		
		System.Windows.Controls.Grid GUI_Grid = null;
		
		System.Windows.Controls.Canvas Expiration_Canvas = null;
		System.Windows.Controls.Grid Expiration_Grid = null;
		System.Windows.Controls.Image Expiration_Icon = null;
		
		System.Windows.Controls.Canvas Refresh_Canvas = null;
		System.Windows.Controls.Grid Refresh_Grid = null;
		System.Windows.Controls.Image Refresh_Icon = null;
		System.Windows.Controls.Label Access_Denied_Label = null;
		
		System.Windows.Controls.Label GUI_Indicator_Name = null;
		
		System.Windows.Controls.Canvas Alert_Canvas = null;
		System.Windows.Controls.Grid Alert_Grid = null;
		System.Windows.Controls.Image Alert_Icon = null;
		
		System.Windows.Controls.Canvas Period_Canvas = null;
		System.Windows.Controls.Grid Period_Grid = null;
		System.Windows.Controls.ComboBox Period_List = null;
		System.Windows.Controls.ComboBox Period_Amount = null;
		
		System.Windows.Controls.Canvas ArrowDown_Canvas = null;
		System.Windows.Controls.Grid ArrowDown_Grid = null;
		System.Windows.Controls.Image ArrowDown_Icon = null;
		
		System.Windows.Controls.Canvas ArrowUp_Canvas = null;
		System.Windows.Controls.Grid ArrowUp_Grid = null;
		System.Windows.Controls.Image ArrowUp_Icon = null;
		System.Windows.Controls.Label Close_In_Time = null;
		
		/// <summary>
		/// The up arrow sets GUIClosing to start a five-second countdown. While it is set, each
		/// timer tick calls UpdateArrowUpIcon, which removes the panel once GUICloseTime has
		/// passed.
		/// </summary>
		bool GUIClosing = false;
		DateTime GUICloseTime = DateTime.MinValue;
		
		//IS GUI IN MOVE
		System.Windows.Point GUI_Clicked_Coords = new System.Windows.Point();
		/// <summary>
		/// True from a left press on the panel until a mouse move sees the button released.
		/// GUI_Clicked_Coords holds the last mouse point relative to the chart panel, so each move
		/// shifts the panel by the difference from that point.
		/// </summary>
		bool GUI_IsMoving = false;

		//SOCKET Input

		private Dictionary<DateTime, highlow> HighLow = new Dictionary<DateTime, highlow>();
		/// <summary>
		/// Server price range for one day, keyed in HighLow by the day's start time; EndTime is 24
		/// hours later. OnRender fills the two diff fields with the gap between this range and the
		/// chart's own bars, once in pixels and once in price.
		/// </summary>
		private class highlow
		{
			public decimal high;
			public decimal low;
			public DateTime EndTime;
			public float profile_chart_y_diff;
			public decimal profile_chart_diff;
		}
		/// <summary>
		/// One splash record. volume is signed: positive on the ask side, negative on the bid side.
		/// visible and x1..y2 hold the circle's box from the last render and are used for tooltip
		/// hit tests. confirmed_by_evralor is true for server lines and false for local ones.
		/// </summary>
		private struct spl 
		{
		    public int id;
			public DateTime time;
			public double price_diff;
			public double price;
			public int ticks;
			public int volume;
		    public int x1, y1, x2, y2; public bool visible;
			public bool confirmed_by_evralor;
		};
		/// <summary>
		/// Grows by one element per new record in ProcessSplashLine. It is null before the first
		/// record and after DefaultValues.
		/// </summary>
		private spl[] Splash = null;
		private EvraLor_Splash_AggregateTicks TickMode = EvraLor_Splash_AggregateTicks.Aggregate_by_Price;
		/// <summary>
		/// A record is drawn only when |ticks| lies within
		/// AggregateTicks_Minimum..AggregateTicks_Maximum and |volume| lies within
		/// CustomMinStrike..CustomMaxStrike. AggregateTicks_Maximum follows MaxTicks unless the
		/// user lowers it.
		/// </summary>
		private int AggregateTicks_Minimum = 1;
		/// <summary>
		/// MaxStrike and MaxTicks are the largest volume and tick count seen, floored at the user
		/// minimums. OnRender also scales circle radii against MaxStrike.
		/// </summary>
		private int MaxStrike;
		/// <summary>
		/// Lowest volume the volume slider accepts; DataLoaded raises it to _LowestVolumeSize.
		/// Send_Query sends it in the lastloaded parameter.
		/// </summary>
		private int LowLevelStrike = 20;
		private int AggregateTicks_Maximum = 0;
		private int MinTicks = 1;
		private int MaxTicks;
		/// <summary>
		/// Number of days requested from the server. Zero or a negative value stops SetData from
		/// querying.
		/// </summary>
		private int Days = 5;
		private string NinjaTrader_GMT = "AUTO";
		private EvraLor_Authorizer Authorizer=null;
		private Brush Ask_Tick_Color = Brushes.SeaGreen;
		private Brush Bid_Tick_Color = Brushes.Sienna;
		private System.Timers.Timer myTimer;
		private string ObjectMaxVolume = "AUTO";
		
		private string lastticktime = "";
		private string prevticktime = "";
		private string master_tick_time = "";
		private double last_ask=0;
		private double last_bid=0;
		/// <summary>
		/// 1 if the most recent quote update was an ask, 2 if it was a bid. It decides the side of
		/// trades that land between the quotes.
		/// </summary>
		private int type_askbid=0;		
		private long DailyVolume = 0;
		private double last_price = 0;
		private double prev_price = 0;
		private long lastvolume = 0;
		/// <summary>
		/// Side of the current trade: 1 for ask, 2 for bid. It keeps its previous value when no
		/// classification rule matches.
		/// </summary>
		private int tick_type = 0;
		private int prev_tick_type = 0;
		/// <summary>
		/// Running aggregate: aggregate_volume and ticknumber add up while trades keep joining. The
		/// master_* fields hold the time, price and id of the trade that opened the aggregate.
		/// </summary>
		private long aggregate_volume = 0;
		private long master_tick_id = 0;
		private double master_price = 0;
		private int ticknumber = 0;
		private long tick_id = 0;
		private DateTime prevtime = DateTime.MinValue;
		private ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
		private Brush SplashAskFill = (Brush)new SolidColorBrush(Color.FromRgb(144, 255, 31));
		private Brush SplashBidFill = (Brush)new SolidColorBrush(Color.FromRgb(255, 170, 100));
		private Brush SplashStroke = (Brush)new SolidColorBrush(Color.FromRgb(34, 34, 34));
		private Brush SplashHighStroke = (Brush)new SolidColorBrush(Color.FromRgb(31, 144, 255));
		private Brush FontAskColor = (Brush)new SolidColorBrush(Color.FromRgb(34, 34, 34));
		private Brush FontBidColor = (Brush)new SolidColorBrush(Color.FromRgb(34, 34, 34));
		/// <summary>
		/// OnMarketData discards the first aggregate completed after each reset instead of storing
		/// it.
		/// </summary>
		private bool skip_first_record = true;
		/// <summary>
		/// Tooltip text built by the mouse-move handler: entries are separated by '#' and lines by
		/// newline. OnRender draws the box only when the text is not empty.
		/// </summary>
		private string ToolTip = "";

		System.Windows.Controls.Border GUI_AdvancedBorder;
		
		System.Windows.Controls.Slider GUI_SplashSizeSlider = null;
		System.Windows.Controls.Label GUI_SplashSizeSlider_Title = null;
		System.Windows.Controls.Label GUI_SplashSizeSlider_MinValue = null;
		System.Windows.Controls.Label GUI_SplashSizeSlider_MaxValue = null;
		System.Windows.Controls.TextBox GUI_SplashSizeSlider_TextBox = null;
		
		System.Windows.Controls.Slider GUI_SplashMinStrikeSlider = null;
		System.Windows.Controls.Label GUI_SplashStrikeSlider_Title = null;
		System.Windows.Controls.Label GUI_SplashMinStrikeSlider_MinValue = null;
		System.Windows.Controls.TextBox GUI_SplashMinStrikeSlider_TextBox = null;
		System.Windows.Controls.Slider GUI_SplashMaxStrikeSlider = null;
		System.Windows.Controls.Label GUI_SplashMaxStrikeSlider_MaxValue = null;
		System.Windows.Controls.TextBox GUI_SplashMaxStrikeSlider_TextBox = null;
		
		System.Windows.Controls.Slider GUI_SplashMinTicksSlider = null;
		System.Windows.Controls.Label GUI_SplashTicksSlider_Title = null;
		System.Windows.Controls.Label GUI_SplashMinTicksSlider_MinValue = null;
		System.Windows.Controls.TextBox GUI_SplashMinTicksSlider_TextBox = null;
		System.Windows.Controls.Slider GUI_SplashMaxTicksSlider = null;
		System.Windows.Controls.Label GUI_SplashMaxTicksSlider_MaxValue = null;
		System.Windows.Controls.TextBox GUI_SplashMaxTicksSlider_TextBox = null;

		System.Windows.Controls.Image GUI_SplashAlertBell_Image;

		#endregion
		
		/// <summary>
		/// SetDefaults fills property defaults. Configure clears drawings, the panel and cached
		/// state. DataLoaded starts the timer, clamps settings and builds the panel. Terminated
		/// stops the timer, detaches handlers and releases the client, the panel and the data.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description									= @"Splash by EvraLor.com";
				Name										= "EvraLor #Splash";
				Calculate									= Calculate.OnEachTick;
				IsOverlay									= true;
				BarsRequiredToPlot							= 0;
				DisplayInDataBox							= true;
				DrawOnPricePanel							= true;
				DrawHorizontalGridLines						= true;
				DrawVerticalGridLines						= true;
				PaintPriceMarkers							= true;
				IsAutoScale									= false;
				ScaleJustification							= NinjaTrader.Gui.Chart.ScaleJustification.Right;
				//Disable this property if your indicator requires custom values that cumulate with each new market data event. 
				//See Help Guide for additional information.
				IsSuspendedWhileInactive					= false;
				
				// Default of two days, which also selects "2" in the panel's days combo box.
				DaysToLoad									= 2;				

				Alert_File = "Alert3";
				Alert_Enabled = false;
				GUI = true;
				AdvancedGUI = false;
				UseLocalFeedData = true;
				BellAnimation = true;
				DaysAgo = 0;
				_LowestVolumeSize = 30;
				_CustomMinStrike = 100;
				_Aggregate_MinTicks = 1;
				Alerts_per_Splash = 2;
				MaxFontSize = 32;
				ObjectOpacity = 25;
				ReverseChart = false;
				FuturesSpotAdjustment = true;
				ModifyBasis = 0;
			} else if (State == State.Configure) {
				// Drawings and the panel from any earlier run are removed before the state is
				// reset.
				RemoveDrawObjects();
				DisposeGUI();
				
				DefaultValues();
				// Tag suffix for the coordinates text, made by joining a fixed prefix with the id
				// returned by the helper.
				evralor_client = "CDPG"+EvraLorTools.Get_EvraLor_Client_ID();
				
				try {
					AlertTrigger.Clear();
					PlayAlert.Clear();
				} catch {}
			} else if (State == State.Terminated) {
				// Leaves Splash as an empty array rather than null, so an OnRender or mouse
				// handler still running sees zero records.
				Array.Resize(ref Splash, 0);
				HighLow.Clear();
				Client.Dispose();
				DisposeGUI();
				// Stops the timer and detaches its handler before dropping the reference, so no
				// further IndicatorBuild calls are queued.
				if (myTimer!=null)
				{
				    myTimer.Enabled = false;
				    myTimer.Elapsed -= new System.Timers.ElapsedEventHandler(TimerEventProcessor);
				    myTimer = null;
				}
				if (ChartControl != null) {
					ChartControl.MouseMove -= new MouseEventHandler(PanelMove_MouseMove);
					ChartControl.SizeChanged -= new SizeChangedEventHandler(Window_SizeChanged);
				}

				PanelCoords = null;
				RemoveDrawObjects();
			} else if (State == State.DataLoaded) {
				// Each 250 ms tick runs IndicatorBuild. That method queries only every UpdateFreq
				// seconds but requests a redraw on every tick, which also animates the bell and
				// the countdown.
				myTimer = new System.Timers.Timer(250);
				myTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerEventProcessor);
				myTimer.Enabled = true;
				Client.Timeout = TimeSpan.FromSeconds(30);

				// Keeps the volume slider's lower bound at or above the smallest volume that local
				// aggregation keeps.
				if (LowLevelStrike < _LowestVolumeSize) {
					LowLevelStrike = _LowestVolumeSize;
				}
				
				// Runs again now that the data is loaded, so TickMode and Days take the final
				// property values and Splash starts empty.
				DefaultValues();
				TickMode = TickAggregate_Mode;
				Days = DaysToLoad;
				// Caps Days by the days of bars on the chart. With DaysAgo large, Max_Days and
				// therefore Days can drop to zero or below, which disables queries.
				MaxSplash_Calculation();
				if (Days > Max_Days) {
					Days = Max_Days;
				}
								
				if (ChartControl != null)
				{
					// The chart's mouse-move handler serves both panel dragging and tooltip hit
					// testing; the size handler keeps the panel inside the chart.
					ChartControl.MouseMove += new MouseEventHandler(PanelMove_MouseMove);
					ChartControl.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
				}
				
				BuildGUI(); //This is your GUI function for your components
			}
		}
		
		private int Max_Days = 5;
		/// <summary>
		/// Days from the first bar to now, plus one, minus DaysAgo, capped at 5. Example: first bar
		/// 3 days back with DaysAgo 0 gives 4; first bar 10 days back gives 11, capped to 5. With
		/// no bars the value stays 5.
		/// </summary>
		private void MaxSplash_Calculation()
		{
			Max_Days = 5;
			
			if (ChartBars.Count>0) {
			    Max_Days = DateTime.Now.Subtract(Time.GetValueAt(0)).Days+1-DaysAgo;
			}
			
			if (Max_Days>5) {
				Max_Days = 5;
			} 
		}

		DateTime Custom_Start_Time = DateTime.MinValue;
		DateTime Custom_End_Time = DateTime.MinValue;
		/// <summary>
		/// Resets everything derived from server or local data so that the next query starts from
		/// scratch. It clears Splash and HighLow, zeroes the maxima and the tick aggregator, and
		/// reloads the minimum filters from properties. Called from Configure, DataLoaded and both
		/// combo box handlers.
		/// </summary>
		private void DefaultValues() {
			myUpdateTime = DateTime.Now;
			query_in_progress = false;
			EvraLor_Instrument = "";
			TickMode = TickAggregate_Mode;
			Days = DaysToLoad;
						
			if (Splash!=null)
			{
				Array.Resize(ref Splash, 0);
				Splash = null;
			}
			HighLow.Clear();
			MaxStrike = 0;
			MaxTicks = 0;
			// With both maxima at zero, GetData's next parse sees them equal to the old maximum,
			// so they follow the new MaxStrike and MaxTicks.
			CustomMaxStrike = 0;
			AggregateTicks_Maximum = 0;

			last_ask=0;
			last_bid=0;
			type_askbid=0;		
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
			
			// The volume floor is the property value raised to LowLevelStrike. Example: property
			// 100 with LowLevelStrike 30 stays 100; property 10 becomes 30.
			CustomMinStrike = _CustomMinStrike;
			if (CustomMinStrike<LowLevelStrike) {
				CustomMinStrike = LowLevelStrike;
			}
			AggregateTicks_Minimum = _Aggregate_MinTicks;
			
			ObjectMaxRadius = _ObjectMaxRadius;
			
			// In raw ticks mode each record is one trade, so the tick minimum is fixed at 1.
			if (TickMode == EvraLor_Splash_AggregateTicks.Raw_Ticks) {
				AggregateTicks_Minimum = 1;
			}
			
			// The authorizer is created once, on the indicator's dispatcher. A failed construction
			// is swallowed and leaves Authorizer null; callers either check for null or catch the
			// exception.
			if (ChartControl != null && Authorizer==null)
			{
			    Dispatcher.InvokeAsync(() => {
			
					try {
						Authorizer = new EvraLor_Authorizer();
					} catch {

					}
					
				});
			}
		}
		/// <summary>
		/// Called on a thread-pool thread by System.Timers.Timer. TriggerCustomEvent runs
		/// IndicatorBuild in the indicator's own event context. Exceptions are swallowed, so one
		/// failed build does not stop later ticks.
		/// </summary>
		private void TimerEventProcessor(Object myObject,EventArgs myEventArgs) {
			TriggerCustomEvent
			(delegate(object state)
				{
					 try {
						IndicatorBuild();					
					} catch {
						
					}
				},
				null
			);
			
			// While the close countdown runs, each tick redraws the countdown label and checks
			// whether time is up.
			if (GUIClosing) {
				UpdateArrowUpIcon();
			}
			
		}
		
		
		/// <summary>
		/// Builds local splash records from the live feed. Ask and Bid updates only store the quote
		/// and which side moved last, and DailyVolume must be positive before trades count. Each
		/// Last trade is given a side, then either joins the open aggregate or closes it and opens
		/// a new one.
		/// </summary>
		protected override void OnMarketData(MarketDataEventArgs e)
		{
			
			// Nothing is aggregated while local data is off or while the last reply was an access
			// alert.
			if (UseLocalFeedData==false || got_access_denied)
			{
				return;
			}
			
			try {
				
				// Local ticks count only when the chart instrument matches the instrument and
				// expiry reported in the last server header. Until a header arrives,
				// EvraLor_Instrument is empty and every tick is ignored.
				if (e.Instrument.MasterInstrument.Name.ToUpper()!=EvraLor_Instrument.ToUpper()) {
					return; 
				}
				
				// Expiry is taken from the chart instrument and formatted like the header's expiry
				// string, for example 09-21.
				if (Instrument.Expiry.ToString("MM-yy")!=EvraLor_Instrument_Expiration) {
					return; 
				}
				
				// Quote and daily volume updates return here, so only Last trades reach the block
				// below.
				if (e.MarketDataType==MarketDataType.Ask) {
					last_ask = e.Price;
					type_askbid = 1;
					return;
				} else if (e.MarketDataType==MarketDataType.Bid) {
					last_bid = e.Price;
					type_askbid = 2;
					return;
				} else if (e.MarketDataType==MarketDataType.DailyVolume) {
					DailyVolume = e.Volume;
					return;
				}
				
			} catch {
				return;
			}
			
			
			try {
				
				// Zero volume, zero price or an unknown daily volume skips the trade entirely,
				// including the bookkeeping of the previous trade.
				if (e.MarketDataType==MarketDataType.Last && DailyVolume>0 && e.Volume>0 && e.Price>0) {
					last_price = e.Price;
					lastvolume = e.Volume;
					
					
					
					// Time is formatted like server record times, so ProcessSplashLine parses
					// local and server lines the same way.
					lastticktime = e.Time.ToString("yyyy.MM.dd HH:mm:ss");
					// The id is daily volume plus trade size. ProcessSplashLine pairs it with the
					// time to find a record it should overwrite.
					tick_id = DailyVolume+lastvolume;
					
					// Rules in priority order: at or above the ask when the ask moved last; at or
					// below the bid when the bid moved last; at or above the ask; at or below the
					// bid; otherwise the side that moved last. Example: ask 100.25, bid 100.00,
					// last 100.25 gives 1 (ask).
					if (last_price>=last_ask && last_price>0 && type_askbid==1) tick_type = 1;
					else if (last_price<=last_bid && last_price>0 && type_askbid==2) tick_type = 2;
					else if (last_price>=last_ask && last_price>0) tick_type = 1;
					else if (last_price<=last_bid && last_price>0) tick_type = 2;
					else if (type_askbid==1 && last_price>0) tick_type = 1;
					else if (type_askbid==2 && last_price>0) tick_type = 2;
				
					
					// Aggregation starts only after both quotes and a side are known.
					if (last_price>0 && last_ask>0 && last_bid>0 && tick_type>0 && type_askbid>0) {
						
						// A trade joins the open aggregate when it comes within 60 seconds of the
						// previous trade and is on the same side. It must also either be at the
						// same price in by-price mode, or come in by-time mode. In raw ticks mode
						// every trade closes the previous aggregate.
						if ( ((e.Time - prevtime).TotalSeconds<60) && prev_tick_type==tick_type && ( (TickMode != EvraLor_Splash_AggregateTicks.Raw_Ticks) && (TickMode == EvraLor_Splash_AggregateTicks.Aggregate_by_Price && prev_price==last_price) || TickMode == EvraLor_Splash_AggregateTicks.Aggregate_by_Time ) ) {
							aggregate_volume += lastvolume;
							ticknumber++;
						} else {
							// A closed aggregate is kept only if it reached _LowestVolumeSize;
							// smaller runs are dropped. The line follows the server format
							// time;price;ticks;signed volume;id, with bid-side volume negated.
							// Example: 3 bid trades of 20 give "...;3;-60;...".
							if (ticknumber>0 && aggregate_volume>=_LowestVolumeSize ) {
								
								string myData = master_tick_time+";"+master_price.ToString()+";"+ticknumber.ToString()+";"+(prev_tick_type == 1 ? aggregate_volume : -1*aggregate_volume).ToString() +";"+master_tick_id.ToString();
								
								if (skip_first_record) {
									skip_first_record = false;
								} else {
									// Taken under Receive_Object because OnRender and GetData read
									// and resize the same Splash array.
									lock (Receive_Object) {
										ProcessSplashLine(myData,false);
									}
								}
							}
							// The current trade opens the next aggregate with a count of 1 and its
							// own volume.
							master_tick_id = tick_id;
							master_tick_time = lastticktime;
							master_price = last_price;
							ticknumber = 1;
							aggregate_volume = lastvolume;
						}
					}
					// The previous trade's price, side and time are updated for every trade, even
					// before quotes are known.
					prevticktime = lastticktime;
					prev_price = last_price;
					prev_tick_type = tick_type;
					prevtime = e.Time;
				}
				
				
			} catch {
			}
		}

		/// <summary>
		/// Starts a fetch when myUpdateTime has passed. myUpdateTime moves forward before the call,
		/// so a failing query is not retried until 15 seconds later. SetData is not awaited: it
		/// returns at its first await, and the reply is handled when the HTTP call completes.
		/// ForceRefresh runs on every call.
		/// </summary>
		protected void IndicatorBuild()
		{
			ready_to_fetch = ((myUpdateTime<=DateTime.Now));
			
			if (ready_to_fetch) {
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				SetData(false);
			}
			
			ForceRefresh();
		}
		
		/// <summary>
		/// Two passes under Receive_Object. First, for each day in HighLow, the method finds the
		/// chart's own extreme bars and measures how far the server range sits from them. Second,
		/// it draws each record that passes the filters, shifted by its day's offset and limited to
		/// the visible time and price range. The tooltip is drawn last.
		/// </summary>
		protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
		{
			if (Bars == null || ChartControl == null
				|| chartScale == null || Splash == null || ChartBars == null) 
			{
				return;
			}
			
			double barwidth = ChartControl.Properties.BarDistance;
			
			float x, y = 0, r, splashY;
			int customdata = Splash.Count();
			if (customdata==0) {
				return;
			}
			
			// Fonts and Direct2D brushes are created on every render and disposed at its end,
			// because they belong to the current RenderTarget.
			NinjaTrader.Gui.Tools.SimpleFont SplashFont = new NinjaTrader.Gui.Tools.SimpleFont{ Family = new FontFamily("Calibri, Arial") };
			SharpDX.DirectWrite.TextFormat TextSplash = SplashFont.ToDirectWriteTextFormat();
			SharpDX.Direct2D1.Brush FontAskRenderBrush = FontAskColor.ToDxBrush(RenderTarget);
			SharpDX.Direct2D1.Brush FontBidRenderBrush = FontBidColor.ToDxBrush(RenderTarget);
			
			
			SharpDX.Direct2D1.Brush myAskRenderBrush = SplashAskFill.ToDxBrush(RenderTarget);
			SharpDX.Direct2D1.Brush myBidRenderBrush = SplashBidFill.ToDxBrush(RenderTarget);
			SharpDX.Direct2D1.Brush myStrokeBrush1 = SplashStroke.ToDxBrush(RenderTarget);
			SharpDX.Direct2D1.Brush myHighBrush = SplashHighStroke.ToDxBrush(RenderTarget);


			FontAskRenderBrush.Opacity = 0.90f;
			FontBidRenderBrush.Opacity = 0.90f;
			// ObjectOpacity works as a transparency percentage: 25 gives brush opacity 0.75, and
			// 100 makes the circles invisible.
			myAskRenderBrush.Opacity = (100-ObjectOpacity)/100f;
			myBidRenderBrush.Opacity = (100-ObjectOpacity)/100f;
			myStrokeBrush1.Opacity = (100-ObjectOpacity)/100f;
			myHighBrush.Opacity = (100-ObjectOpacity)/100f;
			
			
			double minValue = chartScale.MinValue;
			double maxValue = chartScale.MaxValue;
			double currentPrice;
			long tickVolume;
			
			decimal profile_chart_diff = 0;
			
			// Visible time window. The left edge is pushed back one bar period, and the right edge
			// is the earlier of the last painted time and the newest bar.
			DateTime Diff_Start_Time = chartControl.FirstTimePainted.AddMinutes(-1*Period());
			DateTime Diff_End_Time = chartControl.LastTimePainted<Time[0] ? chartControl.LastTimePainted : Time[0];
			
			lock (Receive_Object) {
				//EVRALOR UPDATE MAX VALUE AND MIN VALUE IN THEIR PARAMETERS
				UpdateStrikeSliders();

				try {
					foreach (var daydiff in HighLow) {
						y = 0;
						profile_chart_diff = 0;
						DateTime day = daydiff.Key;
						DateTime day_end = daydiff.Value.EndTime;
						try {
							// fromBar moves past bars stamped at or before the day start, so it
							// lands on the first bar after it. toBar steps back to the last bar at
							// or before day_end.
							int fromBar = ChartBars.GetBarIdxByTime(chartControl, day);
							while (fromBar < ChartBars.Count && day >= ChartBars.GetTimeByBarIdx(chartControl, fromBar)) {
							    fromBar++;
							}
							int toBar = ChartBars.GetBarIdxByTime(chartControl, day_end);
							while (toBar > fromBar && day_end < ChartBars.GetTimeByBarIdx(chartControl, toBar)) {
							    toBar--;
							}
							
							// The scan starts from fromBar's own high and low. The loop stops
							// before the last bar on the chart.
							double spower, spoint;
							spower = Bars.GetHigh(fromBar);
							spoint = Bars.GetLow(fromBar);
							DateTime spbar, spoint_bar;
							spbar = Bars.GetTime(fromBar);
							spoint_bar = Bars.GetTime(fromBar);
							for (;fromBar <= toBar && fromBar<ChartBars.Count-1;fromBar++) {
								if (spower<Bars.GetHigh(fromBar)) { spower = Bars.GetHigh(fromBar); spbar = Bars.GetTime(fromBar); }
								if (spoint>Bars.GetLow(fromBar)) { spoint = Bars.GetLow(fromBar); spoint_bar = Bars.GetTime(fromBar); }
							}
							
							decimal hh = HighLow[daydiff.Key].high;
							decimal ll = HighLow[daydiff.Key].low;
							
							// Prices are inverted for reversed data, so the high becomes 1/low and
							// the low becomes 1/high. Example: low 1.25 and high 1.50 become high
							// 0.80 and low about 0.667.
							if (ReverseChart) {
								decimal tempValue = hh;
								hh = 1 / ll; ll = 1 / tempValue;
							}
							
							// The offset anchors on whichever chart extreme came first: the high
							// by default, the low when the lowest bar precedes the highest one.
							// Example: server high 4305.50 against chart high 4300.00 gives a diff
							// of 5.50, and records draw 5.50 lower.
							y = chartScale.GetYByValue((double)hh) - chartScale.GetYByValue(spower);
							profile_chart_diff = hh-(decimal)spower;
							if (spoint_bar<spbar) {
								y = chartScale.GetYByValue((double)ll) - chartScale.GetYByValue(spoint);
								profile_chart_diff = ll-(decimal)spoint;
							}
							
							// With auto adjustment off, the offset is ModifyBasis ticks, converted
							// to pixels at the high of the second-last bar. Example: TickSize 0.25
							// with ModifyBasis 4 gives a price diff of -1.00, so records draw 1.00
							// higher.
							if (!FuturesSpotAdjustment) {
								y = 0;
								profile_chart_diff = 0;
						
								int bar = ChartBars.Count-2;
							
								profile_chart_diff = ((decimal)-1 * (decimal)TickSize * (decimal)ModifyBasis);
								y = (-1) * (chartScale.GetYByValue(Bars.GetHigh(bar) + (TickSize * (double)ModifyBasis)) - chartScale.GetYByValue(Bars.GetHigh(bar)));
							} else {
								// With auto adjustment on, the measured gap is written back to
								// ModifyBasis, in ticks and negated. Example: diff 5.50 with
								// TickSize 0.25 gives ModifyBasis -22.
								ModifyBasis = -1 * (int)(profile_chart_diff/(decimal)TickSize);
							}
						} catch {
							// Any lookup failure for a day, such as missing bars, leaves that day
							// unshifted.
							y = 0;
							profile_chart_diff = 0;
						}
						
						HighLow[daydiff.Key].profile_chart_y_diff = y;
						HighLow[daydiff.Key].profile_chart_diff = profile_chart_diff;
					}
				
				} catch {
					
				}

				//DRAW OBJECTS
				for (int i=0;i<customdata;i++)
				{
					// Cleared first, so a record filtered out in this frame cannot match a tooltip
					// hit test with last frame's box.
					Splash[i].visible = false;
					
					if (Math.Abs(Splash[i].volume)>=CustomMinStrike && Math.Abs(Splash[i].volume)<=CustomMaxStrike && Math.Abs(Splash[i].ticks)>=AggregateTicks_Minimum && Math.Abs(Splash[i].ticks)<=AggregateTicks_Maximum)
					{
						// A record alerts while its time lies within one bar period before the
						// current bar's time. Once it falls outside that window, its counters are
						// dropped so the tables do not grow.
						if (Alert_Enabled) {
						    string hashkey = Splash[i].time.ToString("dd.MM.yyyy HH:mm:ss");
							if (Splash[i].time < Time[0] && Splash[i].time>=Time[0].AddMinutes(-1*Period()))
							{
								Alert(hashkey);
							} else {
								if (AlertTrigger.Contains(hashkey))
								{
									try {
										PlayAlert.Remove(hashkey);
										AlertTrigger.Remove(hashkey);
									} catch {}
								}
							}
						}

						currentPrice = Splash[i].price;
						tickVolume = Splash[i].volume;
						
						// Uses the offset of the day whose range contains the record. If no day
						// matches, the loop ends on the last entry in HighLow's order and uses
						// that day's offset. With HighLow empty, both values stay zero.
						foreach (var daydiff in HighLow) {
							DateTime day = daydiff.Key;
							DateTime day_end = daydiff.Value.EndTime;
							y = HighLow[daydiff.Key].profile_chart_y_diff;
							profile_chart_diff = HighLow[daydiff.Key].profile_chart_diff;
							if (day < Splash[i].time && Splash[i].time <= day_end) break;
						}
						
						// Time and price checks come after the alert step, so off-screen records
						// still alert.
						if (Splash[i].time < Diff_Start_Time || Splash[i].time > Diff_End_Time) continue;
						
						// The price test uses the shifted price, matching where the circle will
						// actually be drawn.
						if (!ReverseChart && (currentPrice-(double)profile_chart_diff < minValue || currentPrice-(double)profile_chart_diff > maxValue)) continue;
						if (ReverseChart && (1/currentPrice-(double)profile_chart_diff < minValue || 1/currentPrice-(double)profile_chart_diff > maxValue)) continue;
						
						// A radius setting of 0 means auto: twice the bar spacing, capped at 20
						// px. Example: bar distance 7 gives 14.
						double maxRadius = ObjectMaxRadius<1 ? ( barwidth*2 > 20 ? 20 : barwidth*2 ) : ObjectMaxRadius;
						
						//radius scaled by volume relative to the largest volume
						r = (float)(Math.Abs(Splash[i].volume)*maxRadius/(MaxStrike*0.85));

						// A volume at 85% of MaxStrike reaches maxRadius; larger volumes are
						// capped. Example: MaxStrike 1000 and maxRadius 20 with volume 425 give
						// 425*20/850 = 10; volume 900 gives 21.2, capped to 20.
						if (r > maxRadius)
						{
							r = (int)maxRadius;
						}
						
						// Circles are at least 2 px, and at least 4 px in auto radius mode.
						if (r<2) {r = 2;}
						
						if (r<4 && ObjectMaxRadius == 0) {r=4;}

						
						// x comes from the bar found for the record time plus one second, then
						// that bar's time converted to a screen position.
						x = chartControl.GetXByTime(Time.GetValueAt(ChartBars.GetBarIdxByTime(chartControl, Splash[i].time.AddSeconds(1))));
						
						// Subtracts the day's pixel offset. Screen y grows downward, so a positive
						// offset raises the circle.
						splashY = chartScale.GetYByValue(currentPrice) - y;
						
						// Reversed data draws at the inverted price and flips the volume sign, so
						// ask and bid colours swap.
						if (ReverseChart) {
							splashY = chartScale.GetYByValue(1/currentPrice) - y;
							tickVolume = -1 * tickVolume;
						}
												
						// The tooltip uses this stored diff to show the shifted price next to the
						// raw one.
						Splash[i].price_diff = (double)profile_chart_diff;
						
						var anchor = new SharpDX.Vector2(x, splashY);
					    double control_with = ChartControl.Properties.BarDistance;
						int barWidth = (int)ChartControl.GetBarPaintWidth(ChartBars);

						RenderTarget.FillEllipse(new SharpDX.Direct2D1.Ellipse(anchor, r, r), tickVolume>0 ? myAskRenderBrush : myBidRenderBrush);
						RenderTarget.DrawEllipse(new SharpDX.Direct2D1.Ellipse(anchor, r, r), myStrokeBrush1, 1, null);
				
						// Text is drawn only on circles larger than 10 px. The font is 80% of the
						// radius, capped at MaxFontSize, and MaxFontSize 0 disables text. Example:
						// r 20 gives size 16.
						if (MaxFontSize>0 && r>10) {
							SplashFont.Size = r*0.8;
							if (SplashFont.Size > MaxFontSize && MaxFontSize>0) {
								SplashFont.Size = MaxFontSize;
							}
							string drawTextValue = Math.Abs(Splash[i].volume).ToString();
							FormattedText ff = new FormattedText
								(
									drawTextValue.ToString(),
									CultureInfo.CurrentCulture,
									System.Windows.FlowDirection.LeftToRight,
									SplashFont.Typeface,
									SplashFont.Size,
									new SolidColorBrush(Color.FromRgb(0, 0, 0)),// Do not really use this
									VisualTreeHelper.GetDpi(chartControl).PixelsPerDip
								);
							// FormattedText is used only to measure the label; the Direct2D text
							// below does the drawing.
							float width = (float)ff.Width;
							float height = (float)ff.Height*1.2f;
							// The label is drawn only if it fits within 1.7 times the radius.
							// Example: r 20 allows up to 34 px.
							if (width<1.7*r) {
								
								try {
									// The text format is rebuilt because the font size changed for
									// this circle.
									TextSplash.Dispose();
									TextSplash = SplashFont.ToDirectWriteTextFormat();
								} catch {}

								RenderTarget.DrawText
								(
									drawTextValue,
								    TextSplash,
								    new SharpDX.RectangleF(x - width/2 - 0.5f, splashY - height/2 - 0.5f, width*2, height),
									tickVolume>0 ? FontAskRenderBrush : FontBidRenderBrush
								);
							}
						}

						// A blue inner ring marks volumes above 85% of MaxStrike, which are
						// exactly the circles drawn at full radius.
						if (Math.Abs(Splash[i].volume) > MaxStrike*0.85)
						{
							RenderTarget.DrawEllipse(new SharpDX.Direct2D1.Ellipse(anchor, r-2, r-2), myHighBrush, 2, null);
						}

						// The box saved here is what PanelMove_MouseMove tests against the mouse
						// position.
						Splash[i].visible = true;
						Splash[i].x1 = (int)(x-r); Splash[i].x2 = (int)(x+r); Splash[i].y1 = (int)(splashY-r); Splash[i].y2 = (int)(splashY+r);
						
					}
				
				}
			}
			
			// TOOLTIP Render
			if (ToolTip!="" && ChartPanel!=null) {
				// Mouse position relative to the chart panel places the tooltip.
				double tt_x = System.Windows.Input.Mouse.GetPosition(ChartPanel).X;
				double tt_y = System.Windows.Input.Mouse.GetPosition(ChartPanel).Y;
				
				SolidColorBrush TooltipBackground1 = new SolidColorBrush(Color.FromRgb(34, 34, 34));
				SolidColorBrush TooltipBackground2 = new SolidColorBrush(Color.FromRgb(64, 64, 64));
				SolidColorBrush TooltipBackground3 = new SolidColorBrush(Color.FromArgb(224, 255, 255, 224));
				SolidColorBrush TooltipBorder = new SolidColorBrush(Color.FromRgb(64, 64, 64));
				SolidColorBrush TooltipHoverKpi = new SolidColorBrush(Color.FromRgb(176, 196, 222));
				
				SharpDX.Direct2D1.Brush TooltipBackground1_DX = TooltipBackground1.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush TooltipBackground2_DX = TooltipBackground2.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush TooltipBackground3_DX = TooltipBackground3.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush TooltipBorder_DX = TooltipBorder.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush TooltipHoverKpi_DX = TooltipHoverKpi.ToDxBrush(RenderTarget);
				
				// The box starts 16 px right of and below the cursor. Each '#'-separated entry
				// gets a 68 px row under a 20 px title strip.
				float x_Pos = (int)tt_x + 16;
				float y_Pos = (int)tt_y + 16;
				int width = 150;
				int height = 68;
				
				string[] tip_array = ToolTip.Split('#');
				int tip_array_count = tip_array.Count();
				int tip_array_height = tip_array_count*height + 24;

				// The box steps up one row height, and left 60 px, until it fits inside the panel,
				// never going below 1. Example: three rows at y 500 in a 600 px panel step up to
				// 296.
				while (y_Pos + tip_array_height > ChartPanel.H && y_Pos>1) {
					y_Pos-=height;
					if (y_Pos<1) y_Pos=1;
				}
				
				while (x_Pos + 150 > ChartPanel.W && x_Pos>1) {
					x_Pos-=60;
					if (x_Pos<1) x_Pos=1;
				}
				
				RenderTarget.FillRectangle(new SharpDX.RectangleF(x_Pos, y_Pos, width, 20+height*tip_array_count), TooltipBackground3_DX);
				RenderTarget.FillRectangle(new SharpDX.RectangleF(x_Pos, y_Pos, width, 20), TooltipHoverKpi_DX);
				RenderTarget.DrawRectangle(new SharpDX.RectangleF(x_Pos, y_Pos, width, 20), TooltipBorder_DX);
				RenderTarget.DrawRectangle(new SharpDX.RectangleF(x_Pos, y_Pos, width, 20+height*tip_array_count), TooltipBorder_DX);

				SharpDX.DirectWrite.TextFormat TooltipDescription = new SharpDX.DirectWrite.TextFormat(Core.Globals.DirectWriteFactory, "Calibri, Arial", 12);
				RenderTarget.DrawText(" #Splash details", TooltipDescription, new SharpDX.RectangleF(x_Pos + 2, y_Pos + 2, width-4, 24), TooltipBackground1_DX);
											
				SharpDX.Direct2D1.StrokeStyleProperties myStyle = new SharpDX.Direct2D1.StrokeStyleProperties();
				myStyle.DashStyle = SharpDX.Direct2D1.DashStyle.Dash;
				myStyle.DashCap = SharpDX.Direct2D1.CapStyle.Flat;
				myStyle.MiterLimit = 0;
				myStyle.DashOffset = 2;
				SharpDX.Direct2D1.StrokeStyle mySharpDxStyle = new SharpDX.Direct2D1.StrokeStyle(Core.Globals.D2DFactory,myStyle);
				
				
				// Entries are separated by dashed lines drawn at each row boundary except after
				// the last row.
				for (int row=0; row<tip_array_count; row++) {
					
					RenderTarget.DrawText(tip_array[row], TooltipDescription, new SharpDX.RectangleF(x_Pos + 3, y_Pos + 24 + height*row, width-4, height), TooltipBorder_DX);
					if (row<tip_array_count-1) RenderTarget.DrawLine(new SharpDX.Vector2(x_Pos, y_Pos + 20 + height*(row+1)), new SharpDX.Vector2(x_Pos + width-1, y_Pos + 20 + height*(row+1)), TooltipBorder_DX, 1, mySharpDxStyle);
				}
				
				// Tooltip brushes, text format and stroke style are released every frame.
				TooltipBackground1_DX.Dispose();
				TooltipBackground2_DX.Dispose();
				TooltipBackground3_DX.Dispose();
				TooltipBorder_DX.Dispose();
				TooltipHoverKpi_DX.Dispose();
				
				mySharpDxStyle.Dispose();
				TooltipDescription.Dispose();
			}

			// Releases the per-frame brushes and text format created at the top of the method.
			myAskRenderBrush.Dispose();
			myBidRenderBrush.Dispose();
			myStrokeBrush1.Dispose();
			myHighBrush.Dispose();
			FontAskRenderBrush.Dispose();
			FontBidRenderBrush.Dispose();
			TextSplash.Dispose();
		}
		/// <summary>
		/// The per-splash counter starts at 1 and rises after each sound, so Alerts_per_Splash 2
		/// plays at most twice, at least 10 s apart. A sound also widens the panel by 100 px and
		/// shows a message. The bell image is re-created while the count is at most one above the
		/// limit.
		/// </summary>
		private void Alert(string key)
		{
			if (!AlertTrigger.Contains(key))  {
				AlertTrigger[key] = 1;
			}
			if ((int)AlertTrigger[key]<=Alerts_per_Splash)
			{
				DateTime lastAlertPlayed = DateTime.MinValue;
				if (PlayAlert.Contains(key)) {
					lastAlertPlayed = (DateTime)PlayAlert[key];
				}
				// With no previous sound, lastAlertPlayed is MinValue, so the 10-second gap always
				// passes.
				if ((DateTime.Now-lastAlertPlayed).TotalSeconds > 10)
				{
						PlayAlert[key] = DateTime.Now;
						AlertTrigger[key] = (int)AlertTrigger[key] + 1;
						try {
							// The sound file is looked up by name in the platform's sounds folder.
							// A missing file prints a message instead of failing.
							PlaySound(Core.Globals.InstallDir+@"\sounds\"+Alert_File+".wav");
						} catch {
							Print("PlaySound error (File Not Found?)");
						}
					
						if (ChartControl!=null && GUI)
						{
							alert_panel_width = 100;
						    // Panel changes are queued on the chart dispatcher. They hide the
						    // refresh column and move both arrows right by the extra width.
						    ChartControl.Dispatcher.InvokeAsync(() => {
						
								GUI_Indicator_Name.Content = "ALERT IS PLAYING ON "+IndicatorName;
								GUI_Panel.Width = panel_width+alert_panel_width-1-1;
								GUI_Border.Width = panel_width+alert_panel_width;
								
								ArrowUp_Canvas.Margin = new Thickness(panel_width+alert_panel_width-19, 0, 0, 0);
								ArrowDown_Canvas.Margin = new Thickness(panel_width+alert_panel_width-35, 0, 0, 0);
								
								if (GUI_AdvancedBorder!=null) {
									GUI_AdvancedBorder.Width = panel_width+alert_panel_width;
								}
								
								GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);
								
								Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
								Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
								Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
							});
						}
				}
			}
			
			
			// Runs only while the panel is widened for an alert and the advanced section is open.
			// The bell is re-created on each call; with BellAnimation on it picks one of two
			// frames by the current millisecond, so repeated renders alternate frames.
			if (alert_panel_width==100 && GUI_AdvancedBorder!=null && (int)AlertTrigger[key]<=Alerts_per_Splash+1) {
				try {
					if (ChartControl!=null && GUI)
					{
					    ChartControl.Dispatcher.InvokeAsync(() => {
							if (GUI_SplashAlertBell_Image != null) {
								try {
									GUI_Panel.Children.Remove(GUI_SplashAlertBell_Image);
									GUI_SplashAlertBell_Image = null;
								} catch {}
							}
							
							GUI_SplashAlertBell_Image = new System.Windows.Controls.Image();
							
							MemoryStream myPicStream;
							if (DateTime.Now.Millisecond<500 && BellAnimation) {
								myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.Bell50x70_frame1()));
							} else {
								myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.Bell50x70_frame2()));
							}
							
							GUI_SplashAlertBell_Image.Width = 70;
							GUI_SplashAlertBell_Image.Height = 50;
							GUI_SplashAlertBell_Image.ToolTip = "";
							// Left margin 338 places the bell just right of the 329 px panel body,
							// inside the widened area and below the top bar.
							GUI_SplashAlertBell_Image.Margin = new Thickness(338, 26, 0, 0);
							
							BitmapImage myPicImage = new BitmapImage();
							myPicImage.BeginInit();
							myPicImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
							myPicImage.StreamSource = myPicStream;
							myPicImage.EndInit();
							GUI_SplashAlertBell_Image.Source = myPicImage;
							
							GUI_Panel.Children.Add(GUI_SplashAlertBell_Image);					
						});
					}
				} catch {}
			}
		}
		
		/// <summary>
		/// Bar period in minutes: the minute value for minute charts, 1440 for days, 10080 for
		/// weeks, and 60 for any other type. Example: a 5-minute chart gives 5.
		/// </summary>
		protected int Period() {
			int add_minutes = 60;
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute) {add_minutes = Bars.BarsPeriod.Value ;}
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day) {add_minutes = 1440;}
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week) {add_minutes = 10080;}
			return add_minutes;
		}
		/// <summary>
		/// Maps the instrument override to the server's symbol and rejects chart types other than
		/// minute, day and week. It starts Send_Query only when Days is positive. Send_Query is not
		/// awaited, so SetData finishes before the reply arrives.
		/// </summary>
		protected async Task SetData(bool CancelPreviousRequests = false) {
			
			if (query_in_progress && !CancelPreviousRequests) {
				return;
			}
			
			string customerInstrument = "AUTO";
			
			if (NinjaTraderInstrument!=ChartFutures.AUTO) {
				switch (NinjaTraderInstrument) {
					case ChartFutures.AUDUSD__6A: 					customerInstrument = "6A"; 		break;
					case ChartFutures.GBPUSD__6B: 					customerInstrument = "6B"; 		break;
					case ChartFutures.USDCAD__6C: 					customerInstrument = "6C"; 		break;
					case ChartFutures.EURUSD__6E: 					customerInstrument = "6E"; 		break;
					case ChartFutures.USDJPY__6J: 					customerInstrument = "6J"; 		break;
					case ChartFutures.USDCHF__6S: 					customerInstrument = "6S"; 		break;
					case ChartFutures.NZDUSD__6N: 					customerInstrument = "6N"; 		break;
					case ChartFutures.USDMXN__6M:					customerInstrument = "6M"; 		break;

					case ChartFutures.GC__XAUUSD_Gold: 				customerInstrument = "GC"; 		break;
					case ChartFutures.CL__Crude_Oil: 				customerInstrument = "CL"; 		break;
					case ChartFutures.ES__SP500:					customerInstrument = "ES"; 		break;
					case ChartFutures.NQ__Nasdaq100:				customerInstrument = "NQ"; 		break;
					case ChartFutures.MNQ__Micro_Nasdaq:			customerInstrument = "MNQ"; 	break;
					case ChartFutures.YM__Dow_Jones_US30:			customerInstrument = "YM"; 		break;
					case ChartFutures.FDAX__Dax40:					customerInstrument = "FDAX"; 	break;
					case ChartFutures.RTY__Russel_2000:				customerInstrument = "RTY"; 	break;
					case ChartFutures.BRN__Brent_Oil:				customerInstrument = "BRN"; 	break;
					case ChartFutures.NG__Natural__Gas:				customerInstrument = "NG"; 		break;
					case ChartFutures.SI__XAGUSD_Silver:			customerInstrument = "SI"; 		break;
					case ChartFutures.DX__Dollar_Index:				customerInstrument = "DX"; 		break;
					case ChartFutures.FESX__Euro_Stoxx50:			customerInstrument = "FESX";	break;
					case ChartFutures.ZB__US_Bonds:					customerInstrument = "ZB"; 		break;
					case ChartFutures.HG__Copper:					customerInstrument = "HG"; 		break;
					case ChartFutures.ZW__Wheat:					customerInstrument = "ZW"; 		break;
					case ChartFutures.WIN__iBovespa:				customerInstrument = "WIN"; 	break;
					case ChartFutures.WDO__USDBRL:					customerInstrument = "WDO"; 	break;

					case ChartFutures.BTCUSDT__Bitcoin:				customerInstrument = "BTC"; 	break;
					case ChartFutures.ETHUSDT__Etherium:			customerInstrument = "ETH"; 	break;
					case ChartFutures.ADAUSDT__Cardano:				customerInstrument = "ADAUSD";	break;
					case ChartFutures.APEUSDT__ApeCoin:				customerInstrument = "APEUSD";	break;
					case ChartFutures.AVAXUSDT__Avalanche:			customerInstrument = "AVAXUSD";	break;
					case ChartFutures.BNBUSDT__Binance_Coin:		customerInstrument = "BNBUSD";	break;
					case ChartFutures.DOTUSDT__Polkadot:			customerInstrument = "DOTUSD";	break;
					case ChartFutures.FTMUSDT__Fantom:				customerInstrument = "FTMUSD";	break;
					case ChartFutures.GMTUSDT__Green_Metaverse:		customerInstrument = "GMTUSD";	break;
					case ChartFutures.LINKUSDT__ChainLink:			customerInstrument = "LINKUSD";	break;
					case ChartFutures.LITUSDT__Litentry:			customerInstrument = "LITUSD";	break;
					case ChartFutures.LTCUSDT__LiteCoin:			customerInstrument = "LTCUSD";	break;
					case ChartFutures.NEARUSDT__Near_Protocol:		customerInstrument = "NEARUSD";	break;
					case ChartFutures.PEOPLEUSDT_ConstitutionDAO:	customerInstrument = "PEOPLEUSD";	break;
					case ChartFutures.SOLUSDT__Solana:				customerInstrument = "SOLUSD";	break;
					case ChartFutures.TRXUSDT__Tron:				customerInstrument = "TRXUSD";	break;
					case ChartFutures.WAVESUSDT__Waves:				customerInstrument = "WAVESUSD";	break;
					case ChartFutures.XRPUSDT__Ripples:				customerInstrument = "XRPUSD";	break;
					// Any value without a mapping is sent as AUTO, the same as no override.
					default: 										customerInstrument = "AUTO"; 	break;
				}
			}
			
			customerInstrument = customerInstrument.ToUpper();
			// Current time in the application's time zone, to the minute, sent as the user time.
			string ninjatrader_data = Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");
			string ninjatrader_instrument = Instrument.MasterInstrument.Name;

			// Other bar types print a message and never query, so nothing server-side is shown on
			// them.
			if (Bars.BarsPeriod.BarsPeriodType!=BarsPeriodType.Minute && Bars.BarsPeriod.BarsPeriodType!=BarsPeriodType.Day && Bars.BarsPeriod.BarsPeriodType!=BarsPeriodType.Week) {
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType);
				return;
			}
			
			
			if (Days>0) {
				Send_Query(ninjatrader_instrument, Period(), ninjatrader_data, customerInstrument, last_loaded);
			}
		
			
		}

		/// <summary>
		/// Builds the query from the chart symbol, period, user time, override symbol,
		/// LowLevelStrike, mode, Days and DaysAgo, then GETs it with a 30 s timeout. A reply
		/// starting with "alert" triggers an authorization refresh and one retry. Any exception
		/// leaves the data empty. The text is stored under the lock and handed to GetData.
		/// </summary>
		private async Task Send_Query(string symbol, int period, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{
			
			string host = "evralor.com";
			string file_to_open = "/scripts/global_agrtape.php";
			
			string QueryString_URL = "?symbol="+symbol+"&timeframe="+period.ToString()+
			"&usertime="+timecurrent_in_NT+"&lastopen=&instrument="+chartinstrument + "&lastloaded=" +
			LowLevelStrike.ToString() + "&calculatemode=" + ((int)TickMode).ToString() + "&mtgmt=AUTO" + "&premium=5.0" + "&ver=5.2"+ "&days=" + Days.ToString() +
			"&daysago=" + DaysAgo.ToString() + "&company=NinjaTrader%20Indicators";
			
			string _Data = "";
			query_in_progress = true;
			
			string myquery = "https://" + host + file_to_open + QueryString_URL;
			
			try {
				// Cancels any earlier request still in flight on the shared client, so an older
				// reply does not arrive after this one.
				Client.CancelPendingRequests();
				var response = await Client.GetAsync(myquery);
				
				if (response.IsSuccessStatusCode) {
					string content = await response.Content.ReadAsStringAsync();
					_Data = content.ToString();
				
					// A reply shorter than five characters throws here and ends in the catch,
					// which leaves the data empty.
					if (_Data.Substring(0,5).ToLower()=="alert") {
						// Refreshes authorization and repeats the same request once; the second
						// reply replaces the first only on a success status.
						await RefreshAuthorization();
					
						response = await Client.GetAsync(myquery);
					
						if (response.IsSuccessStatusCode) {
							content = await response.Content.ReadAsStringAsync();
							_Data = content.ToString();
						}
					}
					
				}
			} catch {
				_Data = "";
			}
			
			
			lock (Receive_Object) {
				this.Received_Data = _Data;
			}
			// Cleared after the lock, so the next timer-driven SetData can query again even when
			// this reply was empty.
			query_in_progress = false;
			
			GetData();
		}
		
		protected async Task GetData() {
			string Data = "";
			// An empty reply, or one already parsed, leaves every record and bound unchanged.
			if (Received_Data == "" || Received_Data.Length==0) return;

			lock (Receive_Object) {
				
				Data = Received_Data;

				int i;
				
				int old_max_volume = MaxStrike;
				int old_max_ticks = MaxTicks;
				
				try {
					
					// An "alert" reply sets the denied flag, which also stops local aggregation.
					// The first normal reply after a denial clears the flag and refreshes
					// authorization.
					if (Data.Substring(0,5).ToLower()=="alert") {
						got_access_denied = true;
					} else {
						if (got_access_denied==true) {
							got_access_denied = false;
							RefreshAuthorization();
						}
					}
					
					string[] mydataAll = Data.Split('\n');
					int count = mydataAll.Count();
					if (count>0) {
						try {
							// Header tokens are split on single spaces after leading spaces are
							// trimmed. A short header throws in the token checks below and is
							// ignored.
							string[] EvraLorParam = mydataAll[0].TrimStart(' ').Split(' ');
							
							// The offset is the integer between the first '[' and the first ']',
							// and it is read only once. A '[' at position 0 is not accepted.
							if (mydataAll[0].Length>5 && GMT_SET==false) {
								int ss = mydataAll[0].IndexOf('[');
								int ff = mydataAll[0].IndexOf(']');

								if (ss>0 && ff>0) {
									GMT = Convert.ToInt32(mydataAll[0].Substring(ss+1, ff-ss-1));
									GMT_SET = true;
								}
							}
							
							
							//EvraLor_Instrument
							if (EvraLorParam[3]=="Strike") {
								// A change of instrument restarts the maxima from zero before this
								// reply's records are counted.
								if (EvraLor_Instrument!=EvraLorParam[1]) {
									MaxStrike = 0;
									MaxTicks = 0;
								}
								
								// Only headers whose fourth token is "Strike" set the instrument
								// (token 1) and expiry (token 2) that OnMarketData compares
								// against.
								EvraLor_Instrument=EvraLorParam[1];
								EvraLor_Instrument_Expiration=EvraLorParam[2];
							}
							
						} catch {}
					}
					
					// Every line after the header is treated as a record, including day-range
					// lines starting with '#'.
					for (i = 1;i<count && count>1; i++) 
					{
						ProcessSplashLine(mydataAll[i], true);
					}
				} catch {}
			
				Received_Data = "";
				
				// A maximum that still equals the old top follows the new top; any maximum is
				// clamped when above it. Example: old top 500 and custom 500 with new top 800
				// gives 800; custom 300 stays 300.
				if (CustomMaxStrike == old_max_volume || CustomMaxStrike > MaxStrike) {
					CustomMaxStrike = MaxStrike;
				}
				
				if (AggregateTicks_Maximum == old_max_ticks || AggregateTicks_Maximum > MaxTicks) {
					AggregateTicks_Maximum = MaxTicks;
				}

				// Raw ticks always count one trade per record, so the tick range is fixed at 1.
				if (TickMode==EvraLor_Splash_AggregateTicks.Raw_Ticks )
				{
					AggregateTicks_Maximum = 1;
					MaxTicks = 1;
				}
			}
			
			UpdateAuthorizationIcon();
		}
		/// <summary>
		/// Parses one line. A '#' line is a day range (minute time; high; low), stored in HighLow
		/// with a 24-hour end; repeated times overwrite. Other lines need at least five ';' fields,
		/// and a record matching an existing time and id overwrites it. Maxima and minima are
		/// adjusted after each record. An empty line throws at the first-character check and is
		/// ignored.
		/// </summary>
		private void ProcessSplashLine(string line, bool feed) {
			// #2021.06.22 14:11;4116.25000
			// #Splash Max Data High/Low:
			// #2021.07.09 09:01;4172.00;4305.50
			// 2021.06.22 14:50:05;4120.75000;1;75;278924877
			// 2021.06.22 14:50:09;4120.75000;1;49;278925466

			try {
				int i = 0;
				string[] DataArray = line.Split(';');
				if (line[0]=='#') // HighLow Line - #2021.07.09 09:01;4172.00;4305.50
				{
					try {
						// Day lines with fewer than three fields, or with unparsable values, are
						// skipped without changing HighLow.
						if (DataArray.Length<3) {
							return;
						}
						
						string data_time = DataArray[0].Substring(1);
						string data_high = DataArray[1];
						string data_low = DataArray[2];
						
						DateTime dt = DateTime.ParseExact(data_time, "yyyy.MM.dd HH:mm", (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture);
						decimal data_high_dec = ToDecimal(data_high); 
						decimal data_low_dec = ToDecimal(data_low);
						HighLow[dt] = new highlow() { high = data_high_dec, low = data_low_dec, EndTime = dt.AddHours(24) } ;
					} catch {
						
					}
					return;
				}
				
				if (DataArray.Count() >= 5)
				{
					
					int tmp_count=0;
					// Count throws when Splash is null, and the catch leaves tmp_count at 0, so
					// the first record creates the array.
					try {
						tmp_count = Splash.Count();
					} catch {}
					
					// fields: time; price; ticks; signed volume; id
					
					DateTime addtime = DateTime.MinValue;
					double price = 0;
					int ticks = 0; int volume = 0; int EvraLor_ID = 0;
					
					// Parsing stops at the first bad field. A bad time or volume drops the record,
					// while a bad id leaves the id at 0 and the record is kept.
					try {
						addtime = DateTime.ParseExact(DataArray[0], "yyyy.MM.dd HH:mm:ss", (IFormatProvider)CultureInfo.InvariantCulture);
						price = ToDouble(DataArray[1]);
						ticks = Convert.ToInt32(DataArray[2]);
						volume = Convert.ToInt32(DataArray[3]);
						EvraLor_ID = Convert.ToInt32(DataArray[4]);
	
					} catch {
					}
					
					if (addtime==DateTime.MinValue || volume==0) {
						return;
					}
					
					// Linear search for a record with the same time and id; a match is overwritten
					// instead of duplicated.
					for (i=0;i<tmp_count;i++)
					{
						if (addtime == Splash[i].time && EvraLor_ID == Splash[i].id)
						{
							break;
						}
					}
					// i equals tmp_count when no match was found, which means append; Array.Resize
					// on a null array creates it. Example: 3 records and no match give index 3 and
					// an array of 4.
					int save_to_index = i;
					
					//Allocate memory
					if (save_to_index==tmp_count) Array.Resize(ref Splash, tmp_count+1);
					
					Splash[save_to_index].time = addtime;
					Splash[save_to_index].price = price;
					Splash[save_to_index].ticks = ticks;
					Splash[save_to_index].volume = volume;
					Splash[save_to_index].id = EvraLor_ID;
					// A later line with the same time and id overwrites this record, including
					// this flag.
					Splash[save_to_index].confirmed_by_evralor = feed;
					
					// After any record is stored, Days drops to 1, so later queries request one
					// day.
					Days = 1;
					
					// MaxStrike and MaxTicks only grow here; only DefaultValues and a change of
					// header instrument reset them.
					if( MaxStrike < Math.Abs(volume) )
					{
						MaxStrike = Math.Abs(volume);
					}
					
					if( MaxTicks < ticks )
					{
						MaxTicks = ticks;
					}
					
					// Maxima never fall below the user minimums, and the current minimums never
					// exceed the maxima, so each slider range stays non-empty. Example:
					// _CustomMinStrike 100 with largest volume 60 gives MaxStrike 100.
					if (MaxStrike<_CustomMinStrike) {
						MaxStrike = _CustomMinStrike;
					}
	
					if (MaxTicks<_Aggregate_MinTicks) {
						MaxTicks = _Aggregate_MinTicks;
					}
					
					if (AggregateTicks_Minimum > MaxTicks) {
						AggregateTicks_Minimum = MaxTicks;
					}
					
					if (CustomMinStrike>MaxStrike) {
						CustomMinStrike=MaxStrike;
					}
				}
			} catch {}
			
		}
		
		#region mainGUI
		
		//GUI CODE
		private void ChangeAlert(Object sender, System.Windows.RoutedEventArgs rea) {
			
			// Toggles alerts for this session and swaps the bell icon.
			Alert_Enabled = !Alert_Enabled;
			UpdateAlertIcon();
		}
		
		/// <summary>
		/// Queues teardown on the chart dispatcher: removes the advanced section and every control,
		/// detaches handlers, removes the panel from UserControlCollection and closes the
		/// authorizer window. The coordinates drawing is removed at once on the calling thread.
		/// </summary>
		private void DisposeGUI()
		{
			// Without a chart there is no panel, and no coordinates drawing is removed either.
			if (ChartControl==null) return;
		    ChartControl.Dispatcher.InvokeAsync(() => {
				if (GUI_Panel != null	 ) {
					Remove_Advanced_GUI();
					
					if (GUI_Grid!=null) {
						
						if (Expiration_Canvas!=null) {
							
							// Each control is taken out of its parent before its field is nulled,
							// so a later BuildGUI starts from empty fields.
							if (Expiration_Icon!=null) {
								Expiration_Grid.Children.Remove(Expiration_Icon);
								Expiration_Icon = null;
								Expiration_Canvas.Children.Remove(Expiration_Grid);
								Expiration_Grid = null;
							}
							
							if (Access_Denied_Label!=null) {
								try {
									Refresh_Grid.Children.Remove(Access_Denied_Label);
								} catch {}
								Access_Denied_Label.MouseLeftButtonDown -= new MouseButtonEventHandler(PanelMove_MouseDown);
								Access_Denied_Label.MouseMove -= new MouseEventHandler(PanelMove_MouseMove);
								Access_Denied_Label = null;
							}
							
							if (Refresh_Icon!=null) {
								try {
									Refresh_Grid.Children.Remove(Refresh_Icon);
								} catch {}
								Refresh_Icon = null;
							}
							
							Refresh_Canvas.Children.Remove(Refresh_Grid);
							Refresh_Grid = null;
							
							if (Alert_Icon!=null) {
								try {
									Alert_Grid.Children.Remove(Alert_Icon);
								} catch {}
								Alert_Icon = null;
							}
							Alert_Canvas.Children.Remove(Alert_Grid);
							Alert_Grid = null;
							
							if (ArrowDown_Icon!=null) {
								try {
									ArrowDown_Grid.Children.Remove(ArrowDown_Icon);
								} catch {}
								ArrowDown_Icon = null;
							}
							ArrowDown_Canvas.Children.Remove(ArrowDown_Grid);
							ArrowDown_Grid = null;
							
							if (ArrowUp_Icon!=null) {
								try {
									ArrowUp_Grid.Children.Remove(ArrowUp_Icon);
								} catch {}
								ArrowUp_Icon = null;
							}
							ArrowUp_Canvas.Children.Remove(ArrowUp_Grid);
							ArrowUp_Grid = null;

							// Handlers are detached before the canvases are dropped, so a detached
							// control no longer reaches back into the indicator.
							ArrowDown_Canvas.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(OpenAdvancedGUI);
							GUI_Grid.Children.Remove(ArrowDown_Canvas);
							ArrowDown_Canvas = null;
							
							ArrowUp_Canvas.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(InitiateGUIClose);
							GUI_Grid.Children.Remove(ArrowUp_Canvas);
							ArrowUp_Canvas = null;

							if (Close_In_Time!=null) {
								GUI_Panel.Children.Remove(Close_In_Time);
								Close_In_Time = null;
							}
					
							Alert_Canvas.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(ChangeAlert);
							GUI_Grid.Children.Remove(Alert_Canvas);
							Alert_Canvas = null;
							
							Refresh_Canvas.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(RefreshCurrentStatus);
							GUI_Grid.Children.Remove(Refresh_Canvas);
							Refresh_Canvas = null;
							
							Period_List.SelectionChanged -= new SelectionChangedEventHandler(Period_List_SelectionChanged);
							Period_Grid.Children.Remove(Period_List);		
							Period_List = null;
							
							Period_Amount.SelectionChanged -= new SelectionChangedEventHandler(Period_Amount_SelectionChanged);
							Period_Grid.Children.Remove(Period_Amount);		
							Period_Amount = null;

							GUI_Grid.Children.Remove(Period_Grid);		
							Period_Grid = null;
							
							Expiration_Canvas.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(OpenAuthorizator);
							GUI_Grid.Children.Remove(Expiration_Canvas);
							Expiration_Canvas = null;
						}
						
						if (GUI_Indicator_Name!=null) {
							GUI_Indicator_Name.MouseLeftButtonDown -= new MouseButtonEventHandler(PanelMove_MouseDown);
							GUI_Indicator_Name.MouseMove -= new MouseEventHandler(PanelMove_MouseMove);
							GUI_Grid.Children.Remove(GUI_Indicator_Name);
							GUI_Indicator_Name = null;
						}
						GUI_Panel.Children.Remove(GUI_Grid);
						GUI_Grid = null;

					}
					
					if (GUI_Border!=null) {
						GUI_Border.MouseLeftButtonDown -= new MouseButtonEventHandler(PanelMove_MouseDown);
						GUI_Border.MouseMove -= new MouseEventHandler(PanelMove_MouseMove);
						GUI_Panel.Children.Remove(GUI_Border);
						GUI_Border = null;
					}
					
					// Removing the panel from the chart's user controls takes the whole panel off
					// screen.
					UserControlCollection.Remove(GUI_Panel);
					GUI_Panel = null;
				}
				
				try {
					// Authorizer may be null here; the exception is swallowed, and the checks
					// below still clear the field.
					Authorizer.window.Closing -= Authorizer.Window_Closing;
					Authorizer.window.Close();
				} catch {}
				if (Authorizer!=null) {
					Authorizer.window = null;
				}
				Authorizer = null;
				
			});
	
			// Without this tag, other panels would keep avoiding this panel's old rectangle.
			RemoveDrawObject(coordstag+evralor_client);

		}
		
		/// <summary>
		/// Starts a drag by recording the mouse point relative to the chart panel; PanelMove uses
		/// it as the reference for the next move.
		/// </summary>
		void PanelMove_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ButtonState == e.LeftButton)
			{
				var panel = ChartPanel;
				if (panel == null)
					return;

				double x = System.Windows.Input.Mouse.GetPosition(panel).X;
				double y = System.Windows.Input.Mouse.GetPosition(panel).Y;

				GUI_Clicked_Coords.X = x;
				GUI_Clicked_Coords.Y = y;
				
				GUI_IsMoving = true;
			}
		}

		/// <summary>
		/// Clamps the panel inside the chart panel, letting it overhang the bottom edge by one
		/// pixel, and rewrites the coordinates text at the current bar. Example: chart panel 800 px
		/// wide starting at 0, with a 329 px panel at left 600, gives left 471.
		/// </summary>
		private void Panel_Coords_Check() {
			if (GUI_Panel == null) {
				return;
			}
			double left = GUI_Panel.Margin.Left;
			double top = GUI_Panel.Margin.Top;
			
			if (left<ChartPanel.X) {
				left = ChartPanel.X;
			}
			if (left+GUI_Panel.ActualWidth>ChartPanel.X+ChartPanel.W) {
				left = ChartPanel.X+ChartPanel.W-GUI_Panel.ActualWidth;
			}
			if (top<ChartPanel.Y) {
				top = ChartPanel.Y;
			}
			if (top+GUI_Panel.ActualHeight-1>ChartPanel.Y+ChartPanel.H) {
				top = ChartPanel.Y+ChartPanel.H-GUI_Panel.ActualHeight+1;
			}

			GUI_Panel.Margin = new Thickness(left, top, 0, 0);
			
			string GUI_Coords = left.ToString() + ";"+top.ToString()+";"+GUI_Panel.ActualWidth.ToString()+";"+GUI_Panel.ActualHeight.ToString();
			try {
				// Draw.Text with the same tag replaces the previous coordinates text rather than
				// adding another.
				PanelCoords = Draw.Text(this, coordstag+evralor_client, GUI_Coords, 0, Close[0]);
			} catch {}
		}
		
		private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
		    Panel_Coords_Check();
		}
		
		/// <summary>
		/// Moves the panel by the mouse movement since the last event, clamped like
		/// Panel_Coords_Check. Example: margin left 100 with the mouse moving from 50 to 70 gives
		/// 120. The button is checked on each move, so the drag ends on the first move after
		/// release.
		/// </summary>
		private void PanelMove() {
			
			if (GUI_IsMoving==false) {
				return;
			}

			var panel = ChartPanel;
			if (panel == null)
				return;
			
			if (GUI_IsMoving)
			{
				if (Mouse.LeftButton != MouseButtonState.Pressed)
				{
				    GUI_IsMoving = false;
				    return;
				}
				double x = System.Windows.Input.Mouse.GetPosition(panel).X;
				double y = System.Windows.Input.Mouse.GetPosition(panel).Y;

				double left = GUI_Panel.Margin.Left + (x - GUI_Clicked_Coords.X);
				double top = GUI_Panel.Margin.Top + (y - GUI_Clicked_Coords.Y);
				
				if (left<ChartPanel.X) {
					left = ChartPanel.X;
				}
				if (left+GUI_Panel.ActualWidth>ChartPanel.X+ChartPanel.W) {
					left = ChartPanel.X+ChartPanel.W-GUI_Panel.ActualWidth;
				}
				if (top<ChartPanel.Y) {
					top = ChartPanel.Y;
				}
				if (top+GUI_Panel.ActualHeight-1>ChartPanel.Y+ChartPanel.H) {
					top = ChartPanel.Y+ChartPanel.H-GUI_Panel.ActualHeight+1;
				}
				
				GUI_Panel.Margin = new Thickness(left, top, 0, 0);
				
				GUI_Clicked_Coords.X = x;
				GUI_Clicked_Coords.Y = y;
			}
			
		}
		
		/// <summary>
		/// Attached to the chart and to several panel controls. While dragging it moves the panel;
		/// otherwise it rebuilds the tooltip from every visible record whose last-rendered box
		/// contains the mouse, so overlapping circles produce several entries.
		/// </summary>
		private void PanelMove_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
			PanelMove();
			if (GUI_IsMoving==false)
			{
				if (Splash == null)
				{
					return;
				}
				int customdata = Splash.Count();
				if (customdata==0)
				{
					return;
				}
				
				Point Mouse_Coords = e.GetPosition(ChartControl);

				ToolTip = "";
				
				double X;
				long V;
				
				// The number of decimals in TickSize sets the rounding of displayed prices.
				// Example: TickSize 0.25 gives "0.25", so 2 decimals.
				decimal ticksize_dec = decimal.Parse(TickSize.ToString(CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture);
				string ticksize_str = ticksize_dec.ToString();
				string[] ticksplit = ticksize_str.Split('.', ',');
				int floating = (ticksplit[0]!=ticksize_str ? ticksplit[1].Length : 0);
				string floatstring = "F" + floating.ToString();
				
				for (int i=0;i<customdata;i++)
				{
					try {
						if (Splash[i].visible && Mouse_Coords.X>=Splash[i].x1 && Mouse_Coords.X<=Splash[i].x2 && Mouse_Coords.Y>=Splash[i].y1 && Mouse_Coords.Y<=Splash[i].y2 ) 
						{
						    if (ToolTip!="") {ToolTip+="#";}
						    // Reversed data shows the inverted price and flipped side, matching
						    // what OnRender drew.
						    V = (ReverseChart ? -1*Splash[i].volume : Splash[i].volume);
						    X = (ReverseChart ? Math.Round(1/Splash[i].price,floating) : Splash[i].price);
						    // The shown price is the shifted one; the raw server price follows in
						    // brackets whenever a shift was applied.
						    double display_price = Math.Round(X-Splash[i].price_diff,floating);
							ToolTip+="Time: "+Splash[i].time.ToString("dd.MM.yyyy HH:mm:ss")
							+"\n"+"Price: "+(ReverseChart ? "↨ " : "")+display_price.ToString()+(Splash[i].price_diff!=0 ? " (☼ "+X.ToString()+")" : "")
							+"\n"+"Volume: "+Math.Abs(V).ToString()+(V>0 ? " (Ask)" : " (Bid)")
							+"\n"+"Ticks: "+Splash[i].ticks.ToString()
							+(Splash[i].confirmed_by_evralor==false ? " [local feed]" : "")+
							"";
						}
					} catch {}
				}
			}
		}

		/// <summary>
		/// Closed-interval overlap test, so rectangles that only touch at an edge count as
		/// overlapping. Example: (0,0,10,10) and (10,5,4,4) overlap because 10 &lt;= 10.
		/// </summary>
		public bool AreIntersected(int r1X, int r1Y, int r1Width, int r1Height, int r2X, int r2Y, int r2Width, int r2Height)
		{
			return r2X <= r1X + r1Width && r1X <= r2X + r2Width && r2Y <= r1Y + r1Height && r1Y <= r2Y + r2Height;
		}

		/// <summary>
		/// Finds a free spot by reading the coordinates texts of other panels, builds the panel
		/// asynchronously on the dispatcher, then writes its own coordinates text from the computed
		/// position.
		/// </summary>
		private void BuildGUI()
		{
			int GUI_X = 1;
			int GUI_Y = 1;
			
			if (GUI==false) {
				return;
			}
			
			if (ChartControl == null) {
				return;
			}
			
			string panelcoordstag = coordstag+evralor_client;
			int foundcoords = 0;
			
			// Counts coordinate texts from other panels: not user drawn, tag containing the
			// prefix, tag different from this panel's own.
			foreach (DrawingTool thisTool in DrawObjects.ToList())
			{
				if (thisTool is Text && thisTool.IsUserDrawn==false && thisTool.Tag != panelcoordstag && thisTool.Tag.Contains(coordstag) ) {
					foundcoords++;
				}
			}
			
			bool screenspace = false;
			// The candidate starts at (1,1). On any overlap it moves right of that panel, or wraps
			// to x 1 below it when it would leave the chart, and the scan restarts. The outer loop
			// runs at most once per saved rectangle. Example: a panel at 1;1;329;26 moves the
			// candidate to x 332.
			for (int j=0;j<foundcoords;j++)
			{
				screenspace = false;
				for (int i=0;i<foundcoords;i++)
				{
					foreach (DrawingTool thisTool in DrawObjects.ToList())
					{
						if (thisTool is Text && thisTool.IsUserDrawn==false && thisTool.Tag != panelcoordstag && thisTool.Tag.Contains(coordstag) ) {
							
							string GUI_Panel_MyPosition = ((Text)(DrawObjects[thisTool.Tag])).DisplayText;
						
							try {
								string[] GUI_Panel_Position;
								GUI_Panel_Position = GUI_Panel_MyPosition.Split(';');
								if (GUI_Panel_Position.Length>=4) {
									int x_tp = Convert.ToInt32(GUI_Panel_Position[0]);
									int y_tp = Convert.ToInt32(GUI_Panel_Position[1]);
									int x_sz = Convert.ToInt32(GUI_Panel_Position[2]);
									int y_sz = Convert.ToInt32(GUI_Panel_Position[3]);

									if (AreIntersected(GUI_X,GUI_Y,panel_width,panel_height,x_tp,y_tp,x_sz,y_sz))
									{
										GUI_X = x_tp + x_sz + 2;
										
										if (GUI_X + panel_width > ChartPanel.X + ChartPanel.W) {
											GUI_X = 1;
											GUI_Y = y_tp + y_sz + 2;
										}
										
										screenspace = true;
										
										// Keeps the candidate's bottom within one pixel of the
										// chart bottom after wrapping to a new row.
										if (GUI_Y + panel_height-1 > ChartPanel.Y + ChartPanel.H) {
											GUI_Y = ChartPanel.Y + ChartPanel.H - panel_height + 1;
										}
										
										break;
									}
								}
							
							} catch {}
						}
					}
					if (screenspace) {
						break;
					}
				}
				
				if (!screenspace) {
					break;
				}
			}

		    ChartControl.Dispatcher.InvokeAsync(() => {
				// Guards against adding a second panel if this one is already shown.
				if (UserControlCollection.Contains(GUI_Panel) ) {
					return;
				}
				
				GUI_Panel = new System.Windows.Controls.Canvas
				{
					Name = "GUI_Volume_Panel",
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Width = 327,
					Height =  25,
					Margin = new Thickness(GUI_X, GUI_Y, 0, 0)
				};
				
				GUI_Border = new System.Windows.Controls.Border{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Background = new SolidColorBrush(Color.FromRgb(176, 196, 222)),
					BorderBrush = new SolidColorBrush(Color.FromRgb(138, 138, 138)),
					BorderThickness = new Thickness(1, 1, 1, 1),
					Width = panel_width,
					Height = panel_height,
					Margin = new Thickness(0,0,0,0)
				};
				
				GUI_Border.MouseLeftButtonDown += new MouseButtonEventHandler(PanelMove_MouseDown);
				GUI_Border.MouseMove += new MouseEventHandler(PanelMove_MouseMove);
				
				GUI_Grid = new System.Windows.Controls.Grid
				{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top
				};
				System.Windows.Controls.ColumnDefinition ExpirationCol = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition RefreshInfoCol = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition NameCol = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition ListCol = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition AlertCol = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition ArrowDownCol = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition ArrowUpCol = new System.Windows.Controls.ColumnDefinition();

				// Columns: 0 authorization icon, 1 access-denied label and refresh icon (zero
				// width until status -1), 2 name, 3 mode and days combo boxes, 4 alert icon, 5 and
				// 6 arrows.
				ExpirationCol.Width = new GridLength(panel_height-2);//1 Authorized
				RefreshInfoCol.Width = new GridLength(0);//Update link and status
				AlertCol.Width = new GridLength(36);//6 alert
				ArrowDownCol.Width = new GridLength(16);//7 arrow down
				ArrowUpCol.Width = new GridLength(16);//8 arrow up

				GUI_Grid.ColumnDefinitions.Add(ExpirationCol);
				GUI_Grid.ColumnDefinitions.Add(RefreshInfoCol);
				GUI_Grid.ColumnDefinitions.Add(NameCol);
				GUI_Grid.ColumnDefinitions.Add(ListCol);
				GUI_Grid.ColumnDefinitions.Add(AlertCol);
				GUI_Grid.ColumnDefinitions.Add(ArrowDownCol);
				GUI_Grid.ColumnDefinitions.Add(ArrowUpCol);

				
				Expiration_Canvas = new System.Windows.Controls.Canvas();
				Expiration_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
				Expiration_Grid = new System.Windows.Controls.Grid();
				Expiration_Grid.Width = 27;
				Expiration_Grid.Height = 24;
				
				Expiration_Icon = new System.Windows.Controls.Image();
				
				Expiration_Icon.Width = 16;
				Expiration_Icon.Height = 16;
				
				
				// Queues the icon choice; the status is read when the dispatcher runs it.
				UpdateAuthorizationIcon();
				
				
				Grid.SetColumn(Expiration_Icon, 0);
				Expiration_Canvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(OpenAuthorizator);
				Expiration_Grid.Children.Add(Expiration_Icon);
				Expiration_Canvas.Children.Add(Expiration_Grid);
				Grid.SetColumn(Expiration_Canvas, 0);
				GUI_Grid.Children.Add(Expiration_Canvas);
				
				Refresh_Canvas = new System.Windows.Controls.Canvas();
				// Hidden until UpdateAuthorizationIcon sees status -1 and widens column 1 for it.
				Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
				Refresh_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
				Refresh_Canvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(RefreshCurrentStatus);
				
				Refresh_Grid = new System.Windows.Controls.Grid();
				Refresh_Grid.Margin = new Thickness(0,0,0,0);
				System.Windows.Controls.ColumnDefinition infoCol1 = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition infoCol2 = new System.Windows.Controls.ColumnDefinition();
				infoCol1.Width = new GridLength(0);
				infoCol2.Width = new GridLength(0);
				Refresh_Grid.ColumnDefinitions.Add(infoCol1);
				Refresh_Grid.ColumnDefinitions.Add(infoCol2);

				Access_Denied_Label = new System.Windows.Controls.Label{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Content = "◄ ACCESS DENIED ",
					FontSize = 12,
					Foreground = new SolidColorBrush(Color.FromRgb(192, 0, 0)),
					FontFamily = new FontFamily("Calibri, Arial")
				};
				
				// Dragging also works from the access-denied label, the name label and the border.
				Access_Denied_Label.MouseLeftButtonDown += new MouseButtonEventHandler(PanelMove_MouseDown);
				Access_Denied_Label.MouseMove += new MouseEventHandler(PanelMove_MouseMove);
				Grid.SetColumn(Access_Denied_Label, 0);
				
				BitmapImage myPicImage = new BitmapImage();
				myPicImage.BeginInit();
				myPicImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				myPicImage.StreamSource = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRefresh24()));
				myPicImage.EndInit();
				
				Refresh_Icon = new System.Windows.Controls.Image();
				
				Refresh_Icon.Width = 16;
				Refresh_Icon.Height = 16;
				Refresh_Icon.Source = myPicImage;
				Grid.SetColumn(Refresh_Icon, 1);
				Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
				Refresh_Grid.Children.Add(Access_Denied_Label);
				Refresh_Grid.Children.Add(Refresh_Icon);
				Refresh_Canvas.Children.Add(Refresh_Grid);
				Grid.SetColumn(Refresh_Canvas, 1);
				GUI_Grid.Children.Add(Refresh_Canvas);
				
				GUI_Indicator_Name = new System.Windows.Controls.Label
				{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Content = IndicatorName,
					FontSize = 12,
					Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34))
				};
				
				GUI_Indicator_Name.FontFamily = new FontFamily("Calibri, Arial");
				GUI_Indicator_Name.MouseLeftButtonDown += new MouseButtonEventHandler(PanelMove_MouseDown);
				GUI_Indicator_Name.MouseMove += new MouseEventHandler(PanelMove_MouseMove);
				Grid.SetColumn(GUI_Indicator_Name, 2);

				GUI_Grid.Children.Add(GUI_Indicator_Name);

				Period_Grid = new System.Windows.Controls.Grid();
				Period_Grid.Margin = new Thickness(0,0,0,0);
				System.Windows.Controls.ColumnDefinition myCol1 = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition myCol2 = new System.Windows.Controls.ColumnDefinition();
				myCol1.Width = new GridLength(105);
				myCol2.Width = new GridLength(65);
				Period_Grid.ColumnDefinitions.Add(myCol1);
				Period_Grid.ColumnDefinitions.Add(myCol2);

				Period_List = new System.Windows.Controls.ComboBox();

				Period_List.Width = 100;
				Period_List.Height = 19;
				Period_List.Margin = new Thickness(2,1,2,0);
				Period_List.FontFamily = new FontFamily("Arial, Calibri");
				Period_List.FontSize = 11;
				Period_List.Items.Add("Price");
				Period_List.Items.Add("Time");
				Period_List.Items.Add("Raw Ticks");
				// Combo box order matches the enum: Price 0, Time 1, Raw Ticks 2.
				if (TickAggregate_Mode==EvraLor_Splash_AggregateTicks.Aggregate_by_Price) {
					Period_List.SelectedIndex = 0;
				}
				if (TickAggregate_Mode==EvraLor_Splash_AggregateTicks.Aggregate_by_Time) {
					Period_List.SelectedIndex = 1;
				}
				if (TickAggregate_Mode==EvraLor_Splash_AggregateTicks.Raw_Ticks) {
					Period_List.SelectedIndex = 2;
				}
				// Subscribed after the initial selection is set, so building the panel does not
				// fire a data reset.
				Period_List.SelectionChanged += Period_List_SelectionChanged;
				
				Period_Amount = new System.Windows.Controls.ComboBox();
				Period_Amount.Width = 60;
				Period_Amount.Height = 19;
				Period_Amount.Margin = new Thickness(2,1,2,0);
				Period_Amount.FontFamily = new FontFamily("Arial, Calibri");
				Period_Amount.FontSize = 11;
				Period_Amount.Items.Add("1");
				Period_Amount.Items.Add("2");
				Period_Amount.Items.Add("None");
				// Items are "1", "2" and "None" (Days 0). Any other DaysToLoad (3 to 5 by its
				// range) is appended as a fourth item and selected.
				if (DaysToLoad==1) {
					Period_Amount.SelectedIndex = 0;
				} else if (DaysToLoad==2) {
					Period_Amount.SelectedIndex = 1;
				} else if (DaysToLoad==0) {
					Period_Amount.SelectedIndex = 2;
				} else {
					Period_Amount.Items.Add(DaysToLoad.ToString());
					Period_Amount.SelectedIndex = 3;
				}
				
				Grid.SetColumn(Period_List, 0);
				Grid.SetColumn(Period_Amount, 1);
				Grid.SetColumn(Period_Grid, 3);
				
				
				Period_Amount.SelectionChanged += Period_Amount_SelectionChanged;
				
				Period_Grid.Children.Add(Period_List);
				Period_Grid.Children.Add(Period_Amount);

				GUI_Grid.Children.Add(Period_Grid);
				
				Alert_Canvas = new System.Windows.Controls.Canvas();
				Alert_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
				Alert_Grid = new System.Windows.Controls.Grid();
				Alert_Grid.Width = 27;
				Alert_Grid.Height = 24;
				
				Alert_Icon = new System.Windows.Controls.Image();
				
				Alert_Icon.Width = 16;
				Alert_Icon.Height = 16;
				
				UpdateAlertIcon();
				
				Grid.SetColumn(Alert_Icon, 0);
				Grid.SetColumn(Alert_Canvas, 4);

				Alert_Canvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ChangeAlert);
				Alert_Grid.Children.Add(Alert_Icon);
				Alert_Canvas.Children.Add(Alert_Grid);
				GUI_Grid.Children.Add(Alert_Canvas);
				
				ArrowDown_Canvas = new System.Windows.Controls.Canvas();
				ArrowDown_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
				ArrowDown_Grid = new System.Windows.Controls.Grid();
				ArrowDown_Grid.Width = 16;
				ArrowDown_Grid.Height = 25;
				
				ArrowDown_Icon = new System.Windows.Controls.Image();
				
				ArrowDown_Icon.Width = 16;
				ArrowDown_Icon.Height = 16;
				
				// Arrows are placed by left margin from the panel's left edge: 329-35 = 294 and
				// 329-19 = 310. Widening code adds alert_panel_width to both.
				ArrowDown_Canvas.Margin = new Thickness(panel_width-35, 0, 0, 0);
				UpdateArrowDownIcon();
				
				Grid.SetColumn(ArrowDown_Icon, 0);

				
				ArrowDown_Canvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OpenAdvancedGUI);
				ArrowDown_Grid.Children.Add(ArrowDown_Icon);
				ArrowDown_Canvas.Children.Add(ArrowDown_Grid);
				GUI_Grid.Children.Add(ArrowDown_Canvas);
				
				ArrowUp_Canvas = new System.Windows.Controls.Canvas();
				ArrowUp_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
				ArrowUp_Grid = new System.Windows.Controls.Grid();
				ArrowUp_Grid.Width = 16;
				ArrowUp_Grid.Height = 25;
				
				ArrowUp_Icon = new System.Windows.Controls.Image();
				
				ArrowUp_Icon.Width = 16;
				ArrowUp_Icon.Height = 16;

				ArrowUp_Icon.ToolTip = "Hide Panel";
				
				ArrowUp_Canvas.Margin = new Thickness(panel_width-19, 0, 0, 0);
				UpdateArrowUpIcon();
					
				Grid.SetColumn(ArrowUp_Icon, 0);
				ArrowUp_Canvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(InitiateGUIClose);
				ArrowUp_Grid.Children.Add(ArrowUp_Icon);
				ArrowUp_Canvas.Children.Add(ArrowUp_Grid);
				GUI_Grid.Children.Add(ArrowUp_Canvas);
				
				GUI_Panel.Children.Add(GUI_Border);
				GUI_Panel.Children.Add(GUI_Grid);
				UserControlCollection.Add(GUI_Panel);
				
			});
			// Runs on the calling thread while the panel itself is still being built on the
			// dispatcher.
			if (AdvancedGUI) {
				ShowAdvancedGUI();
			}

			// The coordinates come from the computed GUI_X and GUI_Y, because the panel control
			// may not exist yet.
			string GUI_Coords = GUI_X.ToString() + ";"+GUI_Y.ToString()+";"+panel_width.ToString()+";"+panel_height.ToString();
			try {
				// The drawing carries data only and is made invisible right away.
				PanelCoords = Draw.Text(this, coordstag+evralor_client, GUI_Coords, 0, 0);
				PanelCoords.IsVisible = false;
			} catch (Exception ) {}
			
		}
		
		
		/// <summary>
		/// Resets all data, sets Days from the selection (1, 2, 0, or the appended value), rebuilds
		/// the advanced section and caps Days by Max_Days. DefaultValues set myUpdateTime to now,
		/// so the next timer tick queries with the new days.
		/// </summary>
		private void Period_Amount_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			DefaultValues();
			
			int selection = Period_Amount.SelectedIndex;
			if (selection==0) {
				Days = 1;
			}
			if (selection==1) {
				Days = 2;
			}
			if (selection==2) {
				Days = 0;
			}
			if (selection==3) {
				try {
					// A fourth item that is not a number falls back to one day.
					int item = Convert.ToInt32(Period_Amount.Items.GetItemAt(3).ToString());
					Days = item;
				} catch {
					Days = 1;
				}
			}
			Remove_Advanced_GUI();
			ShowAdvancedGUI();
			
			if (Days > Max_Days) {
				Days = Max_Days;
			}
		}
		
		/// <summary>
		/// Resets all data and switches the aggregation mode. Raw ticks fixes the tick minimum at
		/// 1; the other modes restore the property minimum. Days is taken from the DaysToLoad
		/// property and capped by Max_Days.
		/// </summary>
		private void Period_List_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			DefaultValues();
			
			int selection = Period_List.SelectedIndex;
			if (selection==0) {
				TickMode = EvraLor_Splash_AggregateTicks.Aggregate_by_Price;
			}
			if (selection==1) {
				TickMode = EvraLor_Splash_AggregateTicks.Aggregate_by_Time;
			}
			if (selection==2) {
				TickMode = EvraLor_Splash_AggregateTicks.Raw_Ticks;
			}
			if (TickMode==EvraLor_Splash_AggregateTicks.Raw_Ticks) {
				AggregateTicks_Minimum = 1;
			} else {
				AggregateTicks_Minimum = _Aggregate_MinTicks;
			}
			
			Remove_Advanced_GUI();
			ShowAdvancedGUI();
			Days = DaysToLoad;
			
			if (Days > Max_Days) {
				Days = Max_Days;
			}
		}
		
		/// <summary>
		/// With the advanced section open, the up arrow only closes that section. Otherwise it
		/// starts a five-second countdown to remove the panel, or cancels a countdown already
		/// running.
		/// </summary>
		private void InitiateGUIClose(Object sender, System.Windows.RoutedEventArgs rea) {
			if (GUI == false) {
				return;
			}
			
			if (AdvancedGUI) {
				OpenAdvancedGUI(null,null);
			} else {
				if (!GUIClosing) {
					GUIClosing = true;
					GUICloseTime = DateTime.Now.AddSeconds(5);
				} else  {
					GUIClosing = false;
					GUICloseTime = DateTime.MinValue;
				}
			}
			
			UpdateArrowUpIcon();
		}
		
		
		/// <summary>
		/// Creates a slider with title, min and max labels and an input box at offset x,y on
		/// GUI_Panel, handing each control back through ref. The starting value is clamped into
		/// range, and the max label moves 4 px left per digit so longer numbers stay aligned.
		/// </summary>
		public void DrawSlider(ref System.Windows.Controls.Slider GUI_Slider, ref System.Windows.Controls.Label GUI_SliderTitle, ref System.Windows.Controls.Label GUI_Slider_MinValue, ref System.Windows.Controls.Label GUI_Slider_MaxValue, ref System.Windows.Controls.TextBox GUI_Slider_TextBox, int x, int y, int MinSliderValue, int MaxSliderValue, int CurrentValue, string SliderTitle) {
	
			//SizeSlider
			GUI_Slider = new System.Windows.Controls.Slider{
				Margin = new Thickness(x+131,y+10,0,0),
				Width = 148,
				Height = 20,
				MaxHeight = 20,
				Minimum = MinSliderValue,
				Maximum = MaxSliderValue,
				Value = (CurrentValue<MinSliderValue ? MinSliderValue : (CurrentValue>MaxSliderValue ? MaxSliderValue : CurrentValue)),
				SmallChange = 1,
				Foreground = new SolidColorBrush(Color.FromRgb(85, 170, 255)),
				BorderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 255))
			};
			
			GUI_SliderTitle = new System.Windows.Controls.Label{
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Top,
				FontSize = 12,
				Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34)),
				FontFamily = new FontFamily("Calibri, Arial"),
				Content = SliderTitle,
				Margin = new Thickness(x,y+7,0,0)
			};
			
			GUI_Slider_MinValue = new System.Windows.Controls.Label{
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Top,
				FontSize = 9,
				Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34)),
				FontFamily = new FontFamily("Calibri, Arial"),
				Content = MinSliderValue.ToString(),
				Margin = new Thickness(126+x,y-6,0,0)
			};
			
			
			
			GUI_Slider_MaxValue = new System.Windows.Controls.Label{
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Top,
				FontSize = 9,
				Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34)),
				FontFamily = new FontFamily("Arial"),
				Content = MaxSliderValue.ToString(),
				Margin = new Thickness(273+x-MaxSliderValue.ToString().Length*4,y-6,0,0)
			};

			GUI_Slider_TextBox = new System.Windows.Controls.TextBox{
				Margin = new Thickness(87+x,y+9,0,0),
				TextWrapping = System.Windows.TextWrapping.NoWrap,
				Width = 36,
				Height = 21,
				FontSize = 10,
				VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
				Text = CurrentValue.ToString()
			};
			
			GUI_Slider_TextBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(SplashTextBox_PreviewKeyDown);
			
			GUI_Panel.Children.Add(GUI_Slider);
			GUI_Panel.Children.Add(GUI_SliderTitle);
			GUI_Panel.Children.Add(GUI_Slider_MinValue);
			GUI_Panel.Children.Add(GUI_Slider_MaxValue);
			GUI_Panel.Children.Add(GUI_Slider_TextBox);
		}
		
		/// <summary>
		/// Two overlapping sliders share one range, MinSliderValue to MaxCurrentValue, and are
		/// offset by 8 px. MinCurrentValue positions the lower slider and CustomMaxValue the upper.
		/// The max slider is added first, so the min slider sits on top of it.
		/// </summary>
		public void DrawDoubleSlider(ref System.Windows.Controls.Slider GUI_MinSlider, ref System.Windows.Controls.Label GUI_SliderTitle, ref System.Windows.Controls.Label GUI_MinSlider_MinValue, ref System.Windows.Controls.TextBox GUI_MinSlider_TextBox, ref System.Windows.Controls.Slider GUI_MaxSlider, ref System.Windows.Controls.Label GUI_MaxSlider_MaxValue, ref System.Windows.Controls.TextBox GUI_MaxSlider_TextBox, int x, int y, int MinSliderValue, int MinCurrentValue, int CustomMaxValue, int MaxCurrentValue, string SliderTitle) {
	
			//SizeSlider
			GUI_MinSlider = new System.Windows.Controls.Slider{
				Margin = new Thickness(x+131,y+10,0,0),
				Width = 140,
				Height = 20,
				MaxHeight = 20,
				Minimum = MinSliderValue,
				Maximum = MaxCurrentValue,
				Value = MinCurrentValue,
				SmallChange = 1,
				Foreground = new SolidColorBrush(Color.FromRgb(85, 170, 255)),
				BorderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 255))
			};
			
			GUI_MaxSlider = new System.Windows.Controls.Slider{
				Margin = new Thickness(x+139,y+10,0,0),
				Width = 140,
				Height = 20,
				MaxHeight = 20,
				Minimum = MinSliderValue,
				Maximum = MaxCurrentValue,
				Value = CustomMaxValue,
				SmallChange = 1,
				Foreground = new SolidColorBrush(Color.FromRgb(35, 137, 237)),
				BorderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 255))
			};
			
			GUI_SliderTitle = new System.Windows.Controls.Label{
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Top,
				FontSize = 12,
				Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34)),
				FontFamily = new FontFamily("Calibri, Arial"),
				Content = SliderTitle,
				Margin = new Thickness(x,y+7,0,0)
			};
			
			GUI_MinSlider_MinValue = new System.Windows.Controls.Label{
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Top,
				FontSize = 9,
				Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34)),
				FontFamily = new FontFamily("Calibri, Arial"),
				Content = MinSliderValue.ToString(),
				Margin = new Thickness(124+x,y-6,0,0)
			};
			

			GUI_MinSlider_TextBox = new System.Windows.Controls.TextBox{
				Margin = new Thickness(87+x,y+9,0,0),
				TextWrapping = System.Windows.TextWrapping.NoWrap,
				Width = 36,
				Height = 21,
				FontSize = 10,
				VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
				Text = MinCurrentValue.ToString()
			};
			
			GUI_MinSlider_TextBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(SplashTextBox_PreviewKeyDown);
			
			
			GUI_MaxSlider_MaxValue = new System.Windows.Controls.Label{
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Top,
				FontSize = 9,
				Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34)),
				FontFamily = new FontFamily("Arial"),
				Content = MaxCurrentValue.ToString(),
				Margin = new Thickness(258+x,y-6,0,0)
			};

			GUI_MaxSlider_TextBox = new System.Windows.Controls.TextBox{
				Margin = new Thickness(284+x,y+9,0,0),
				TextWrapping = System.Windows.TextWrapping.NoWrap,
				Width = 36,
				Height = 21,
				FontSize = 10,
				VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
				Text = MaxCurrentValue.ToString()
			};

			GUI_MaxSlider_TextBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(SplashTextBox_PreviewKeyDown);

			GUI_Panel.Children.Add(GUI_MaxSlider);
			GUI_Panel.Children.Add(GUI_MinSlider);
			GUI_Panel.Children.Add(GUI_SliderTitle);
			GUI_Panel.Children.Add(GUI_MinSlider_MinValue);
			GUI_Panel.Children.Add(GUI_MinSlider_TextBox);
			GUI_Panel.Children.Add(GUI_MaxSlider_MaxValue);
			GUI_Panel.Children.Add(GUI_MaxSlider_TextBox);
		}
		
		/// <summary>
		/// Opens the section when it is closed. It closes the section only when called with a null
		/// sender, as InitiateGUIClose does, so clicking the down arrow while open just shows it
		/// again.
		/// </summary>
		private void OpenAdvancedGUI(Object sender, System.Windows.RoutedEventArgs rea) {
			if (GUI == false) {
				return;
			}
			
			if (AdvancedGUI==false) {
				AdvancedGUI = true;
			} else if (sender==null) {
				Remove_Advanced_GUI();
				AdvancedGUI = false;
			}

			ShowAdvancedGUI();
		}
		
		/// <summary>
		/// When AdvancedGUI is on and no section exists, adds a 100 px section with three sliders
		/// below the bar. It then keeps the panel's full height inside the chart and rewrites the
		/// coordinates with that height.
		/// </summary>
		private void ShowAdvancedGUI() {
			if (GUI == false) {
				return;
			}
			
			int advanced_height = 0;
			
			if (AdvancedGUI) {
				advanced_height = 100;
				
				if (ChartControl != null && GUI_AdvancedBorder==null)
				{
				    ChartControl.Dispatcher.InvokeAsync(() => {
			
						try {
							GUI_Panel.Height = panel_height+advanced_height-1;
							GUI_AdvancedBorder = new System.Windows.Controls.Border{
								HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
								VerticalAlignment = System.Windows.VerticalAlignment.Top,
								Background = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
								BorderBrush = new SolidColorBrush(Color.FromRgb(138, 138, 138)),
								BorderThickness = new Thickness(1, 1, 1, 1),
								Width = panel_width+alert_panel_width,
								Height = advanced_height+1,
								Margin = new Thickness(0,25,0,0)
							};
		
							GUI_Panel.Children.Add(GUI_AdvancedBorder);
	
							// Radius slider range is 0 to 80, matching the property range; 0 means
							// auto.
							DrawSlider(ref GUI_SplashSizeSlider, ref GUI_SplashSizeSlider_Title, ref GUI_SplashSizeSlider_MinValue, ref GUI_SplashSizeSlider_MaxValue, ref GUI_SplashSizeSlider_TextBox, 4, 30, 0, 80, ObjectMaxRadius, "Max Radius");
						
							GUI_SplashSizeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SplashSizeSlider_ValueChanged);
							GUI_SplashSizeSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(SplashSizeSlider_IsKeyboardFocusedChanged);
	
							// Volume slider range is LowLevelStrike to MaxStrike; tick slider
							// range is MinTicks to MaxTicks.
							DrawDoubleSlider(ref GUI_SplashMinStrikeSlider, ref GUI_SplashStrikeSlider_Title, ref GUI_SplashMinStrikeSlider_MinValue, ref GUI_SplashMinStrikeSlider_TextBox, ref GUI_SplashMaxStrikeSlider, ref GUI_SplashMaxStrikeSlider_MaxValue, ref GUI_SplashMaxStrikeSlider_TextBox, 4, 60, LowLevelStrike, CustomMinStrike, CustomMaxStrike, MaxStrike, "Volume Size");

							DrawDoubleSlider(ref GUI_SplashMinTicksSlider, ref GUI_SplashTicksSlider_Title, ref GUI_SplashMinTicksSlider_MinValue, ref GUI_SplashMinTicksSlider_TextBox, ref GUI_SplashMaxTicksSlider, ref GUI_SplashMaxTicksSlider_MaxValue, ref GUI_SplashMaxTicksSlider_TextBox, 4, 90, MinTicks, AggregateTicks_Minimum, AggregateTicks_Maximum, MaxTicks, "Ticks Count");
	
							GUI_SplashMinStrikeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SplashMinStrikeSlider_ValueChanged);
							GUI_SplashMinStrikeSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(SplashMinStrikeSlider_IsKeyboardFocusedChanged);

							GUI_SplashMaxStrikeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SplashMaxStrikeSlider_ValueChanged);
							GUI_SplashMaxStrikeSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(SplashMaxStrikeSlider_IsKeyboardFocusedChanged);

							GUI_SplashMinTicksSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SplashMinTicksSlider_ValueChanged);
							GUI_SplashMinTicksSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(SplashMinTicksSlider_IsKeyboardFocusedChanged);
							
							GUI_SplashMaxTicksSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SplashMaxTicksSlider_ValueChanged);
							GUI_SplashMaxTicksSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(SplashMaxTicksSlider_IsKeyboardFocusedChanged);							
						} catch (Exception) {}
						
					});
				}
				
			}
			
			try {
				UpdateArrowDownIcon();
				
				double left = GUI_Panel.Margin.Left;
				double top = GUI_Panel.Margin.Top;
				
				// Moves the panel up when the open section would pass the chart bottom. Example:
				// chart height 600 at y 0 with top 550 gives top 600-125+1 = 476.
				if (top+panel_height+advanced_height-1>ChartPanel.Y+ChartPanel.H) {
					top = ChartPanel.Y+ChartPanel.H-(panel_height+advanced_height)+1;
				}

				GUI_Panel.Margin = new Thickness(left, top, 0, 0);
				
				string GUI_Coords = left.ToString() + ";"+top.ToString()+";"+GUI_Panel.ActualWidth.ToString()+";"+(panel_height+advanced_height).ToString();
				try {
					PanelCoords = Draw.Text(this, coordstag+evralor_client, GUI_Coords, 0, Close[0]);
				} catch {}
				
			} catch {}

		}
		
		/// <summary>
		/// Runs synchronously on the dispatcher. Shrinks the panel back to the bar height and
		/// removes every slider control, its handlers and the bell image. A null panel or slider
		/// throws and is swallowed.
		/// </summary>
		private void Remove_Advanced_GUI() {

		    ChartControl.Dispatcher.Invoke(() => {
				
				try
				{
				GUI_Panel.Height = panel_height-1;
					
				if (GUI_AdvancedBorder!=null) {
				GUI_SplashSizeSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(SplashTextBox_PreviewKeyDown);
				GUI_SplashSizeSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(SplashSizeSlider_ValueChanged);
				GUI_SplashSizeSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(SplashSizeSlider_IsKeyboardFocusedChanged);
				
				GUI_SplashMinStrikeSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(SplashTextBox_PreviewKeyDown);
				GUI_SplashMinStrikeSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(SplashMinStrikeSlider_ValueChanged);
				GUI_SplashMinStrikeSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(SplashMinStrikeSlider_IsKeyboardFocusedChanged);
			
				GUI_SplashMaxStrikeSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(SplashTextBox_PreviewKeyDown);
				GUI_SplashMaxStrikeSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(SplashMaxStrikeSlider_ValueChanged);
				GUI_SplashMaxStrikeSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(SplashMaxStrikeSlider_IsKeyboardFocusedChanged);
				
				
				GUI_SplashMinTicksSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(SplashTextBox_PreviewKeyDown);
				GUI_SplashMinTicksSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(SplashMinTicksSlider_ValueChanged);
				GUI_SplashMinTicksSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(SplashMinTicksSlider_IsKeyboardFocusedChanged);

				GUI_SplashMaxTicksSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(SplashTextBox_PreviewKeyDown);
				GUI_SplashMaxTicksSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(SplashMaxTicksSlider_ValueChanged);
				GUI_SplashMaxTicksSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(SplashMaxTicksSlider_IsKeyboardFocusedChanged);
				
				GUI_Panel.Children.Remove(GUI_AdvancedBorder);
				GUI_AdvancedBorder = null;
				
				GUI_Panel.Children.Remove(GUI_SplashSizeSlider);
				GUI_Panel.Children.Remove(GUI_SplashSizeSlider_Title);
				GUI_Panel.Children.Remove(GUI_SplashSizeSlider_MinValue);
				GUI_Panel.Children.Remove(GUI_SplashSizeSlider_MaxValue);
				GUI_Panel.Children.Remove(GUI_SplashSizeSlider_TextBox);
				
				GUI_SplashSizeSlider = null;
				GUI_SplashSizeSlider_Title = null;
				GUI_SplashSizeSlider_MinValue = null;
				GUI_SplashSizeSlider_MaxValue = null;
				GUI_SplashSizeSlider_TextBox = null;
				
				GUI_Panel.Children.Remove(GUI_SplashMinStrikeSlider);
				GUI_Panel.Children.Remove(GUI_SplashStrikeSlider_Title);
				GUI_Panel.Children.Remove(GUI_SplashMinStrikeSlider_MinValue);
				GUI_Panel.Children.Remove(GUI_SplashMinStrikeSlider_TextBox);
				GUI_Panel.Children.Remove(GUI_SplashMaxStrikeSlider);
				GUI_Panel.Children.Remove(GUI_SplashMaxStrikeSlider_MaxValue);
				GUI_Panel.Children.Remove(GUI_SplashMaxStrikeSlider_TextBox);
				
				GUI_SplashMinStrikeSlider = null;
				GUI_SplashStrikeSlider_Title = null;
				GUI_SplashMinStrikeSlider_MinValue = null;
				GUI_SplashMinStrikeSlider_TextBox = null;
				GUI_SplashMaxStrikeSlider = null;
				GUI_SplashMaxStrikeSlider_MaxValue = null;
				GUI_SplashMaxStrikeSlider_TextBox = null;
				
				
				GUI_Panel.Children.Remove(GUI_SplashMinTicksSlider);
				GUI_Panel.Children.Remove(GUI_SplashTicksSlider_Title);
				GUI_Panel.Children.Remove(GUI_SplashMinTicksSlider_MinValue);
				GUI_Panel.Children.Remove(GUI_SplashMinTicksSlider_TextBox);
				GUI_Panel.Children.Remove(GUI_SplashMaxTicksSlider);
				GUI_Panel.Children.Remove(GUI_SplashMaxTicksSlider_MaxValue);
				GUI_Panel.Children.Remove(GUI_SplashMaxTicksSlider_TextBox);
				
				//Remove bell alert
				if (GUI_SplashAlertBell_Image!=null) {
					GUI_Panel.Children.Remove(GUI_SplashAlertBell_Image);
					GUI_SplashAlertBell_Image = null;
				}
				
				GUI_SplashMinTicksSlider = null;
				GUI_SplashTicksSlider_Title = null;
				GUI_SplashMinTicksSlider_MinValue = null;
				GUI_SplashMinTicksSlider_TextBox = null;
				GUI_SplashMaxTicksSlider = null;
				GUI_SplashMaxTicksSlider_MaxValue = null;
				GUI_SplashMaxTicksSlider_TextBox = null;
				
				}
				} catch {}
			});
		}
		
		/// <summary>
		/// The radius follows the slider live; the box shows the rounded value.
		/// </summary>
		private void SplashSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (GUI_SplashSizeSlider_TextBox!=null && GUI_SplashSizeSlider!=null) {
				GUI_SplashSizeSlider_TextBox.Text = Math.Round(GUI_SplashSizeSlider.Value,0).ToString();
				ObjectMaxRadius = (int)GUI_SplashSizeSlider.Value;
			}
		}
		
		/// <summary>
		/// On focus loss the box text is parsed, with non-integers becoming 0, clamped to the
		/// slider range and written back to both the slider and the box.
		/// </summary>
		private void SplashSizeSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (GUI_SplashSizeSlider_TextBox.IsKeyboardFocused==false) {
				double restoreValue = 0;
				string text = GUI_SplashSizeSlider_TextBox.Text;
				
				try {
					restoreValue = Convert.ToInt32(text);
				} catch {}
				
				if (restoreValue<GUI_SplashSizeSlider.Minimum)
				{
					restoreValue = GUI_SplashSizeSlider.Minimum;
				}
				
				if (restoreValue>GUI_SplashSizeSlider.Maximum)
				{
					restoreValue = GUI_SplashSizeSlider.Maximum;
				}
				GUI_SplashSizeSlider.Value = restoreValue;
				
				if (sender is TextBox)
				{
					((TextBox)sender).Text = restoreValue.ToString();
				}
			}
		}

		
		/// <summary>
		/// The value is clamped between LowLevelStrike and CustomMaxStrike, and the clamped value
		/// is written back, so the lower thumb cannot pass the upper one. Example: upper 500 with a
		/// drag to 620 gives 500.
		/// </summary>
		private void SplashMinStrikeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (GUI_SplashMinStrikeSlider_TextBox!=null && GUI_SplashMinStrikeSlider!=null) {
				
				int tmpVal = (int)GUI_SplashMinStrikeSlider.Value;
				
				if (tmpVal>CustomMaxStrike) {
					tmpVal=CustomMaxStrike;
				}
				if (tmpVal<LowLevelStrike) {
					tmpVal=LowLevelStrike;
				}
				
				GUI_SplashMinStrikeSlider_TextBox.Text = Math.Round((decimal)tmpVal,0).ToString();
				CustomMinStrike = tmpVal;
				GUI_SplashMinStrikeSlider.Value = CustomMinStrike;
			}
		}
		
		/// <summary>
		/// Applies typed text on focus loss, clamped between LowLevelStrike and the current upper
		/// bound.
		/// </summary>
		private void SplashMinStrikeSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (GUI_SplashMinStrikeSlider_TextBox.IsKeyboardFocused==false) {
				double restoreValue = 0;
				string text = GUI_SplashMinStrikeSlider_TextBox.Text;
				
				try {
					restoreValue = Convert.ToInt32(text);
				} catch {}
				
				if (restoreValue>CustomMaxStrike)
				{
					restoreValue = CustomMaxStrike;
				}
				
				if (restoreValue<LowLevelStrike)
				{
					restoreValue = LowLevelStrike;
				}
				GUI_SplashMinStrikeSlider.Value = restoreValue;
				
				if (sender is TextBox)
				{
					((TextBox)sender).Text = restoreValue.ToString();
				}
			}
		}
		
		/// <summary>
		/// Called from OnRender. Clamps the custom maxima to the current maxima, updates both
		/// sliders' Maximum and the max labels, and rewrites a box only when it lacks keyboard
		/// focus, so typing in progress is kept.
		/// </summary>
		private void UpdateStrikeSliders()
		{
			if (GUI_SplashMaxStrikeSlider!=null) {
				if (CustomMaxStrike>MaxStrike) {
					CustomMaxStrike = MaxStrike;
				}
				if (GUI_SplashMaxStrikeSlider.Maximum != MaxStrike) {
					GUI_SplashMaxStrikeSlider.Maximum = MaxStrike;
					GUI_SplashMinStrikeSlider.Maximum = MaxStrike;
				}
				GUI_SplashMaxStrikeSlider_MaxValue.Content = MaxStrike.ToString();
				GUI_SplashMaxStrikeSlider.Value = CustomMaxStrike;
				if (Keyboard.FocusedElement != GUI_SplashMaxStrikeSlider_TextBox) {
					GUI_SplashMaxStrikeSlider_TextBox.Text = Math.Round((decimal)CustomMaxStrike,0).ToString();
				}
			}
			if (GUI_SplashMaxTicksSlider!=null) {
				if (AggregateTicks_Maximum>MaxTicks) {
					AggregateTicks_Maximum = MaxTicks;
				}
				if (GUI_SplashMaxTicksSlider.Maximum != MaxTicks) {
					GUI_SplashMaxTicksSlider.Maximum = MaxTicks;
					GUI_SplashMinTicksSlider.Maximum = MaxTicks;
				}
				GUI_SplashMaxTicksSlider_MaxValue.Content = MaxTicks.ToString();
				GUI_SplashMaxTicksSlider.Value = AggregateTicks_Maximum;
				if (Keyboard.FocusedElement != GUI_SplashMaxTicksSlider_TextBox) {
					GUI_SplashMaxTicksSlider_TextBox.Text = Math.Round((decimal)AggregateTicks_Maximum,0).ToString();
				}
			}
		}
		
		/// <summary>
		/// The upper volume bound is clamped between CustomMinStrike and MaxStrike.
		/// </summary>
		private void SplashMaxStrikeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (GUI_SplashMaxStrikeSlider_TextBox!=null && GUI_SplashMaxStrikeSlider!=null) {
				
				int tmpVal = (int)GUI_SplashMaxStrikeSlider.Value;
				
				if (tmpVal>MaxStrike) {
					tmpVal=MaxStrike;
				}
				if (tmpVal<CustomMinStrike) {
					tmpVal=CustomMinStrike;
				}

				GUI_SplashMaxStrikeSlider_TextBox.Text = Math.Round((decimal)tmpVal,0).ToString();
				CustomMaxStrike = tmpVal;
				GUI_SplashMaxStrikeSlider.Value = CustomMaxStrike;
			}
		}
		
		/// <summary>
		/// Applies typed text on focus loss, clamped between the lower bound and MaxStrike.
		/// </summary>
		private void SplashMaxStrikeSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (GUI_SplashMaxStrikeSlider_TextBox.IsKeyboardFocused==false) {
				double restoreValue = 0;
				
				string text = GUI_SplashMaxStrikeSlider_TextBox.Text;
				
				try {
					restoreValue = Convert.ToInt32(text);
				} catch {}
				
				if (restoreValue>MaxStrike)
				{
					restoreValue = MaxStrike;
				}

				if (restoreValue<CustomMinStrike)
				{
					restoreValue = CustomMinStrike;
				}
				GUI_SplashMaxStrikeSlider.Value = restoreValue;
				
				if (sender is TextBox)
				{
					((TextBox)sender).Text = restoreValue.ToString();
				}
			}
		}
		
		/// <summary>
		/// The lower tick bound is clamped between MinTicks and the upper bound.
		/// </summary>
		private void SplashMinTicksSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (GUI_SplashMinTicksSlider_TextBox!=null && GUI_SplashMinTicksSlider!=null) {
				
				int tmpVal = (int)GUI_SplashMinTicksSlider.Value;
				
				if (tmpVal>AggregateTicks_Maximum) {
					tmpVal=AggregateTicks_Maximum;
				}
				if (tmpVal<MinTicks) {
					tmpVal=MinTicks;
				}
				
				GUI_SplashMinTicksSlider_TextBox.Text = Math.Round((decimal)tmpVal,0).ToString();
				AggregateTicks_Minimum = tmpVal;
				GUI_SplashMinTicksSlider.Value = AggregateTicks_Minimum;
			}
		}
		
		/// <summary>
		/// Applies typed text on focus loss, clamped between MinTicks and the upper bound.
		/// </summary>
		private void SplashMinTicksSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (GUI_SplashMinTicksSlider_TextBox.IsKeyboardFocused==false) {
				double restoreValue = 0;
				string text = GUI_SplashMinTicksSlider_TextBox.Text;
				
				try {
					restoreValue = Convert.ToInt32(text);
				} catch {}
				
				if (restoreValue>AggregateTicks_Maximum)
				{
					restoreValue = AggregateTicks_Maximum;
				}
				
				if (restoreValue<MinTicks)
				{
					restoreValue = MinTicks;
				}
				GUI_SplashMinTicksSlider.Value = restoreValue;
				
				if (sender is TextBox)
				{
					((TextBox)sender).Text = restoreValue.ToString();
				}
			}
		}

		/// <summary>
		/// The upper tick bound is clamped between the lower bound and MaxTicks.
		/// </summary>
		private void SplashMaxTicksSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (GUI_SplashMaxTicksSlider_TextBox!=null && GUI_SplashMaxTicksSlider!=null) {
				
				int tmpVal = (int)GUI_SplashMaxTicksSlider.Value;
				
				if (tmpVal>MaxTicks) {
					tmpVal=MaxTicks;
				}
				if (tmpVal<AggregateTicks_Minimum) {
					tmpVal=AggregateTicks_Minimum;
				}
				
				GUI_SplashMaxTicksSlider_TextBox.Text = Math.Round((decimal)tmpVal,0).ToString();
				AggregateTicks_Maximum = tmpVal;
				GUI_SplashMaxTicksSlider.Value = AggregateTicks_Maximum;
			}
		}
		
		/// <summary>
		/// Applies typed text on focus loss, clamped between the lower bound and MaxTicks.
		/// </summary>
		private void SplashMaxTicksSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (GUI_SplashMaxTicksSlider_TextBox.IsKeyboardFocused==false) {
				double restoreValue = 0;
				
				string text = GUI_SplashMaxTicksSlider_TextBox.Text;
				
				try {
					restoreValue = Convert.ToInt32(text);
				} catch {}
				
				if (restoreValue>MaxTicks)
				{
					restoreValue = MaxTicks;
				}

				if (restoreValue<AggregateTicks_Minimum)
				{
					restoreValue = AggregateTicks_Minimum;
				}
				GUI_SplashMaxTicksSlider.Value = restoreValue;
				
				if (sender is TextBox)
				{
					((TextBox)sender).Text = restoreValue.ToString();
				}
				
			}
		}
		
		
		
		/// <summary>
		/// Marks every key handled and edits the text itself so the box only takes digits.
		/// Backspace and Delete remove a character or the selection, Left and Right move the caret,
		/// and Enter or Tab move focus to the chart panel, which fires the box's focus-loss
		/// handler. Letters and shifted keys are dropped.
		/// </summary>
		private void SplashTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			e.Handled = true;
			TextBox setTextBox = (System.Windows.Controls.TextBox)sender;
						
			string oldText = setTextBox.Text;
			
			if (e.Key.ToString()=="Back" && setTextBox.Text.Length>0) {
				if (setTextBox.SelectedText!="") {
					int cursor = setTextBox.SelectionStart;
					setTextBox.Text = setTextBox.Text.Replace(setTextBox.Text.Substring(setTextBox.SelectionStart, setTextBox.SelectionLength), "");
					setTextBox.SelectionStart = cursor;
					return;
				} else {
					int cursor = setTextBox.SelectionStart;
					if (cursor == 0) {
						return;
					}
					if (cursor <= setTextBox.Text.Length) {
						int textLength = setTextBox.Text.Length;
						// Backspace without a selection removes the character left of the caret.
						// Example: "123" with the caret at 2 gives "13" with the caret at 1.
						string leftString = setTextBox.Text.Substring(0, cursor-1);
						string rightString = setTextBox.Text.Substring(cursor, textLength - cursor);
						oldText = leftString + rightString;
						setTextBox.Text = oldText;
						setTextBox.SelectionStart = cursor-1;
					}
					return;
				}
			}
			
			if (e.Key.ToString()=="Back") {return;}
			
			if (e.Key.ToString()=="Delete" && setTextBox.Text.Length>0) {
				if (setTextBox.SelectedText!="") {
					int cursor = setTextBox.SelectionStart;
					setTextBox.Text = setTextBox.Text.Replace(setTextBox.Text.Substring(setTextBox.SelectionStart, setTextBox.SelectionLength), "");
					setTextBox.SelectionStart = cursor;
					return;
				} else {
					int cursor = setTextBox.SelectionStart;
					if (cursor < setTextBox.Text.Length) {
						string leftString = setTextBox.Text.Substring(0, cursor);
						// Delete without a selection removes the character right of the caret.
						// Example: "123" with the caret at 1 gives "13".
						string rightString = setTextBox.Text.Substring(leftString.Length + 1);
						oldText = leftString + rightString;
						setTextBox.Text = oldText;
						setTextBox.SelectionStart = cursor;
					}
					return;
				}
			}
			
			if (e.Key.ToString()=="Delete") {return;}
			if (e.Key.ToString()=="Capital") {return;}
			if (e.Key.ToString()=="Left") {
				if (setTextBox.SelectionStart>0) {
					setTextBox.SelectionStart = setTextBox.SelectionStart - 1;
				}
				
				return;
			}
			if (e.Key.ToString()=="Right") {
				
				if (setTextBox.SelectionStart < setTextBox.Text.Length) {
					setTextBox.SelectionStart = setTextBox.SelectionStart + 1;
				}
				
				return;
			}
			
			if (e.Key == Key.Enter || e.Key == Key.Tab)
			{
				
				// Moving focus away is what applies the typed value, through the focus-loss
				// handler.
				ChartPanel.Focus();
				return;
			}
			
			int cursor_position = 0;
			
			if (setTextBox.Text.Length>0) {
				cursor_position = setTextBox.SelectionStart;
			}
			
			string leftOfCursor = "";
			string rightOfCursor = "";
			// Splits the text at the caret; with the caret at the end, everything goes to the left
			// part.
			if (cursor_position < setTextBox.Text.Length) {
				leftOfCursor = setTextBox.Text.Substring(0, cursor_position);
				rightOfCursor = setTextBox.Text.Substring(leftOfCursor.Length);
			} else if (cursor_position != 0) {
				leftOfCursor = setTextBox.Text.Substring(0, cursor_position);
			}


			string newValue = "";
			// Letter keys and shifted symbols get a value here, but the digit check below drops
			// them, so only digit and numpad keys insert.
			if ((Keyboard.IsKeyToggled(Key.Capital) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && e.Key.ToString().Length==1)
			{
				newValue = e.Key.ToString();
			}
			else if (e.Key.ToString().Length==1) {
				newValue = e.Key.ToString().ToLower();
			}
			else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
			{
				if (e.Key == Key.D0) newValue = ")";
				if (e.Key == Key.D1) newValue = "!";
				if (e.Key == Key.D2) newValue = "@";
				if (e.Key == Key.D3) newValue = "#";
				if (e.Key == Key.D4) newValue = "$";
				if (e.Key == Key.D5) newValue = "%";
				if (e.Key == Key.D6) newValue = "^";
				if (e.Key == Key.D7) newValue = "&";
				if (e.Key == Key.D8) newValue = "*";
				if (e.Key == Key.D9) newValue = "(";
				if (e.Key == Key.Oem1) newValue = ":";
			}else{
				if (e.Key == Key.D0) newValue = "0";
				if (e.Key == Key.D1) newValue = "1";
				if (e.Key == Key.D2) newValue = "2";
				if (e.Key == Key.D3) newValue = "3";
				if (e.Key == Key.D4) newValue = "4";
				if (e.Key == Key.D5) newValue = "5";
				if (e.Key == Key.D6) newValue = "6";
				if (e.Key == Key.D7) newValue = "7";
				if (e.Key == Key.D8) newValue = "8";
				if (e.Key == Key.D9) newValue = "9";
				if (e.Key == Key.NumPad0) newValue = "0";
				if (e.Key == Key.NumPad1) newValue = "1";
				if (e.Key == Key.NumPad2) newValue = "2";
				if (e.Key == Key.NumPad3) newValue = "3";
				if (e.Key == Key.NumPad4) newValue = "4";
				if (e.Key == Key.NumPad5) newValue = "5";
				if (e.Key == Key.NumPad6) newValue = "6";
				if (e.Key == Key.NumPad7) newValue = "7";
				if (e.Key == Key.NumPad8) newValue = "8";
				if (e.Key == Key.NumPad9) newValue = "9";
			}

			if (newValue != "0" && newValue != "1" && newValue != "2" && newValue != "3" && newValue != "4" && newValue != "5" && newValue != "6" && newValue != "7" && newValue != "8" && newValue != "9") {
				newValue = "";
			}
			
			// Inserts at the caret when nothing is selected. Example: "15" with the caret at 1 and
			// key 2 gives "125" with the caret at 2.
			if (setTextBox.SelectionLength==0) {
				oldText = leftOfCursor + newValue + rightOfCursor;
				setTextBox.Text = oldText;
			} else if (newValue != "") {
				setTextBox.Text = setTextBox.Text.Replace(setTextBox.Text.Substring(setTextBox.SelectionStart, setTextBox.SelectionLength), newValue);
			}

			
			//Text cursor position after change
			
			if (newValue!="") {
				setTextBox.SelectionStart = cursor_position+1;
			} else {
				setTextBox.SelectionStart = cursor_position;
			}
		}
		
		/// <summary>
		/// Shows the authorizer window when it exists.
		/// </summary>
		private void OpenAuthorizator(Object sender, System.Windows.RoutedEventArgs rea) {
			if (Authorizer!=null) {
				Authorizer.Show();
			}
		}
		
		/// <summary>
		/// Authorization is re-checked on the dispatcher, and the icon update is queued after it.
		/// </summary>
		private void RefreshCurrentStatus(Object sender, System.Windows.RoutedEventArgs rea) {
			try {
				if (ChartControl != null)
				{
				    ChartControl.Dispatcher.InvokeAsync(() => {
				        Authorizer.Authorisation();
				    });
				}
			} catch (Exception ) {
			}
			UpdateAuthorizationIcon();
		}
		/// <summary>
		/// Queues an authorization check and an icon update. The work runs on the dispatcher after
		/// this method returns, so awaiting it does not wait for the check.
		/// </summary>
		private async Task RefreshAuthorization() {
			if (ChartControl != null)
			{
				ChartControl.Dispatcher.InvokeAsync(() => {
					Authorizer.Authorisation();
				});
			}
			
			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Shows the disabled arrow while the advanced section is open.
		/// </summary>
		private void UpdateArrowDownIcon() {
			if (GUI==false) {
				return;
			}
			
			if (ChartControl!=null) {
				ChartControl.Dispatcher.InvokeAsync(() => {
					
					try {
						
						MemoryStream myPicStream;
						myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDown16()));
						if (AdvancedGUI) {
							myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDownDisabled16()));
						}
						
						ArrowDown_Icon.Width = 16;
						ArrowDown_Icon.Height = 16;
						
						BitmapImage myPicImage = new BitmapImage();
						myPicImage.BeginInit();
						myPicImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
						myPicImage.StreamSource = myPicStream;
						myPicImage.EndInit();
						ArrowDown_Icon.Source = myPicImage;
					} catch {}
				});
			}
		}
		
		/// <summary>
		/// Runs on each timer tick while closing. It replaces the countdown label and hides the
		/// other controls, and once the time is up it tears the panel down and sets GUI to false.
		/// Seconds truncates toward zero, so the label reads 0 until a full second past the close
		/// time.
		/// </summary>
		private void UpdateArrowUpIcon() {
			if (GUI==false) {
				return;
			}
			
			if (ChartControl!=null) {
				ChartControl.Dispatcher.InvokeAsync(() => {
					
					try {
						
						MemoryStream myPicStream;
						myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowUp16()));
	
						ArrowUp_Icon.Width = 16;
						ArrowUp_Icon.Height = 16;
						
						if (Close_In_Time!=null) {
							GUI_Panel.Children.Remove(Close_In_Time);
							Close_In_Time = null;
						}
						
						// The up arrow shows an undo icon during the countdown; clicking it again
						// cancels the countdown.
						if (GUIClosing) {
							myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.Undo16()));
							ArrowUp_Icon.Width = 16;
							ArrowUp_Icon.Height = 16;
							
							ArrowDown_Icon.Visibility = System.Windows.Visibility.Hidden;
							Alert_Icon.Visibility = System.Windows.Visibility.Hidden;
							Period_Amount.Visibility = System.Windows.Visibility.Hidden;
							
							ArrowUp_Icon.ToolTip = "Cancel";
							int to_close = GUICloseTime.Subtract(DateTime.Now).Seconds;

							Close_In_Time = new System.Windows.Controls.Label{
								HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
								VerticalAlignment = System.Windows.VerticalAlignment.Top,
								FontSize = 12,
								Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34)),
								Margin = new Thickness(221 - 1+alert_panel_width,0,0,0)
							};
							
							Close_In_Time.FontFamily = new FontFamily("Calibri, Arial");
							Close_In_Time.Content = "Cancel in "+to_close.ToString()+"...";
							
							Grid.SetColumn(Close_In_Time, 4);
							GUI_Panel.Children.Add(Close_In_Time);
							
							// The countdown is over: state is cleared, the panel removed and GUI
							// turned off, so later icon updates return early.
							if (to_close<0) {
								GUICloseTime = DateTime.MinValue;
								GUIClosing = false;
								
								DisposeGUI();
								
								GUI = false;
							}
						} else {
							if (Close_In_Time!=null) {
								GUI_Panel.Children.Remove(Close_In_Time);
								Close_In_Time = null;
							}
							ArrowUp_Icon.ToolTip = "Hide Panel";
							
							ArrowDown_Icon.Visibility = System.Windows.Visibility.Visible;
							Alert_Icon.Visibility = System.Windows.Visibility.Visible;
							Period_Amount.Visibility = System.Windows.Visibility.Visible;
						}
	
						BitmapImage myPicImage = new BitmapImage();
						myPicImage.BeginInit();
						myPicImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
						myPicImage.StreamSource = myPicStream;
						myPicImage.EndInit();
						ArrowUp_Icon.Source = myPicImage;
					} catch {}
				});
			}
		}
		
		/// <summary>
		/// A larger 24 px icon and an "Alerts On" tooltip when alerts are enabled; 16 px and
		/// "Alerts Off" otherwise.
		/// </summary>
		private void UpdateAlertIcon() {
			if (GUI==false) {
				return;
			}
			
			if (ChartControl!=null) {
				ChartControl.Dispatcher.InvokeAsync(() => {
					
					try {
						
						MemoryStream myPicStream;
						myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconNoAlert24()));
						
						Alert_Icon.Width = 16;
						Alert_Icon.Height = 16;
						Alert_Icon.ToolTip = "Alerts Off";
						if (Alert_Enabled) {
							myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconAlert24()));
							Alert_Icon.Width = 24;
							Alert_Icon.Height = 24;
							Alert_Icon.ToolTip = "Alerts On";
						}
	
						BitmapImage myPicImage = new BitmapImage();
						myPicImage.BeginInit();
						myPicImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
						myPicImage.StreamSource = myPicStream;
						myPicImage.EndInit();
						Alert_Icon.Source = myPicImage;
					} catch {}
				});
			}
		}
		
		/// <summary>
		/// Picks the icon helper by status: -1, 2 and 1 each have their own icon, and any other
		/// value uses the default. Status -1 also widens the panel by 133 px and shows the
		/// access-denied label and the refresh icon. Other statuses restore the normal width and
		/// hide them.
		/// </summary>
		private void UpdateAuthorizationIcon() {
			
			if (GUI==false) {
				return;
			}
			
			if (ChartControl!=null) {
			    ChartControl.Dispatcher.InvokeAsync(() => {
				try
				{
					//Check authoriation status
					int status = 0;
					if (Authorizer!=null) {
						status = Authorizer.GetAuthStatus();
					}
					MemoryStream myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
					
					if (status==-1) {
						myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
					} else if (status==2) {
						 myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
					} else if (status==1) {
						 myPicStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
					}
					
					BitmapImage myPicImage = new BitmapImage();
					myPicImage.BeginInit();
					myPicImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
					myPicImage.StreamSource = myPicStream;
					myPicImage.EndInit();
					
					if (GUI_Panel!=null) {
						Expiration_Icon.Source = myPicImage;
						
						if (status==-1) {
							GUI_Indicator_Name.Content = " | "+IndicatorName;
							alert_panel_width = 133;
							GUI_Panel.Width = panel_width+alert_panel_width-1-1;
							GUI_Border.Width = panel_width+alert_panel_width;
								
							ArrowUp_Canvas.Margin = new Thickness(panel_width+alert_panel_width-19, 0, 0, 0);
							ArrowDown_Canvas.Margin = new Thickness(panel_width+alert_panel_width-35, 0, 0, 0);
							
							if (GUI_AdvancedBorder!=null) {
								GUI_AdvancedBorder.Width = panel_width+alert_panel_width;
								
								if (GUI_SplashAlertBell_Image!=null) {
									GUI_Panel.Children.Remove(GUI_SplashAlertBell_Image);
									GUI_SplashAlertBell_Image = null;
								}
							}
							
							GUI_Grid.ColumnDefinitions[1].Width = new GridLength(76+54);
							Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(76+32);
							Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(22);
							Refresh_Canvas.Visibility = System.Windows.Visibility.Visible;
						} else {
							GUI_Indicator_Name.Content = IndicatorName + PoweredByEvraLorCom;
							GUI_Panel.Width = panel_width-1-1;
							GUI_Border.Width = panel_width;
							if (GUI_AdvancedBorder!=null) {
								GUI_AdvancedBorder.Width = panel_width;
								
								if (GUI_SplashAlertBell_Image!=null) {
									GUI_Panel.Children.Remove(GUI_SplashAlertBell_Image);
									GUI_SplashAlertBell_Image = null;
								}
							}
							
							alert_panel_width = 0;

							GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);
							Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
							Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
							Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
							
							ArrowUp_Canvas.Margin = new Thickness(panel_width+alert_panel_width-19, 0, 0, 0);
							ArrowDown_Canvas.Margin = new Thickness(panel_width+alert_panel_width-35, 0, 0, 0);
						}
					}
				} catch (Exception ) {}
				});
				}
				// Runs even when the panel is hidden, so a status change repaints the chart.
				ForceRefresh();
			}
		#endregion
		
		
		#region Properties
		
		/// <summary>
		/// Marked as a NinjaScript property, so the mode is part of the indicator's parameters. The
		/// panel's mode combo box changes only the runtime TickMode.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name="Aggregate Mode", Order=1, GroupName="1.Parameters")]
		public EvraLor_Splash_AggregateTicks TickAggregate_Mode
		{ get; set; }

		/// <summary>
		/// Only 0 to 5 are accepted; Max_Days caps it further by the bars on the chart.
		/// </summary>
		[Range(0, 5)][Display(Name="Days to Load (up to 5 days)", Order = 2, GroupName = "1.Parameters")]
		public int DaysToLoad
		{ get; set; }
		
		/// <summary>
		/// Sent to the server and subtracted from Max_Days, so a large value can reduce Days to
		/// zero or below.
		/// </summary>
		[Range(0, 1000)][Display(Name="Days Ago (to get far history)", Order = 5, GroupName = "1.Parameters")]
		public int DaysAgo
		{ get; set; }
		
		[Display(Name="Alert File", Order = 4, GroupName = "3.Alert")]
		public string Alert_File
		{ get; set; }
		
		[Display(Name="Alert on Splash", Order=1, GroupName="3.Alert")]
		public bool Alert_Enabled
		{ get; set; }

		/// <summary>
		/// Number of sounds per splash; the counter logic in Alert plays exactly this many.
		/// </summary>
		[Display(Name = "Number of Alerts (for new Splash)", Order = 2, GroupName = "3.Alert")]
		public int Alerts_per_Splash
		{ get; set; }

		[Display(Name = "Bell Animation", Order = 2, GroupName = "3.Alert")]
		public bool BellAnimation
		{ get; set; }

		[Display(Name="Display Indicator GUI", Order=7, GroupName="1.Parameters")]
		public bool GUI
		{ get; set; }
		
		[Display(Name="Display Advanced GUI", Order=8, GroupName="1.Parameters")]
		public bool AdvancedGUI
		{ get; set; }
		
		/// <summary>
		/// Exposes the instrument override backing field; AUTO sends no override.
		/// </summary>
		[Display(Name="Instrument as Data Source", Order=9, GroupName="1.Parameters")]
		public ChartFutures NinjaTraderInstrument_Value
		{
			get { return NinjaTraderInstrument; }
			set { NinjaTraderInstrument = value; }
		}

	
		/// <summary>
		/// Inverts server prices (1/price) and flips sides before drawing and in tooltips.
		/// </summary>
		[Display(Name="Reverse Data (for forex pairs)", Order=10, GroupName="1.Parameters")]
		public bool ReverseChart
		{ get; set; }
		
		/// <summary>
		/// When on, OnRender measures the offset from the chart's extremes and overwrites
		/// ModifyBasis. When off, ModifyBasis is applied as given.
		/// </summary>
		[Display(Name="[Expert] Spot/Merge Auto Adjustment", Order=11, GroupName="1.Parameters")]
		public bool FuturesSpotAdjustment
		{ get; set; }
		
		[Display(Name="[Expert] Manual Spot Shift in points", Order=12, GroupName="1.Parameters")]
		public int ModifyBasis
		{ get; set; }
			
		/// <summary>
		/// Radius cap in pixels; 0 means auto, where the radius is twice the bar spacing up to 20
		/// and at least 4.
		/// </summary>
		[Range(0, 80)][Display(Name="Splash Objects Radius (0 - Auto)", Order = 1, GroupName = "2.Settings")]
		public int _ObjectMaxRadius
		{ get; set; }
		
		/// <summary>
		/// Initial lower volume filter; it also serves as a floor for MaxStrike.
		/// </summary>
		[Range(0, 100000)][Display(Name="Min Volume Size", Order = 2, GroupName = "2.Settings")]
		public int _CustomMinStrike
		{ get; set; }

		/// <summary>
		/// Initial lower tick filter and floor for MaxTicks; raw ticks mode ignores it.
		/// </summary>
		[Range(0, 100000)][Display(Name="Min Ticks Count", Order = 3, GroupName = "2.Settings")]
		public int _Aggregate_MinTicks
		{ get; set; }

		/// <summary>
		/// Local aggregates below this volume are dropped. It also raises LowLevelStrike in
		/// DataLoaded.
		/// </summary>
		[Range(0, 100000)][Display(Name="Lowest Volume Size To Load", Order = 4, GroupName = "2.Settings")]
		public int _LowestVolumeSize
		{ get; set; }

		/// <summary>
		/// When off, OnMarketData returns at once and only server records are shown.
		/// </summary>
		[Range(0, 100000)][Display(Name="Use Native Data Feed", Order = 5, GroupName = "2.Settings")]
		public bool UseLocalFeedData
		{ get; set; }
		
		/// <summary>
		/// Upper bound on label size; 0 disables labels entirely.
		/// </summary>
		[Range(0, 100)][Display(Name="Max Font Size (0 - no draw)", Order = 0, GroupName = "4.Visualization")]
		public int MaxFontSize
		{ get; set; }
		
		[XmlIgnore]
		[Display(Name="Ask Object Color", Order=1, GroupName="4.Visualization")]
		public System.Windows.Media.Brush SplashAskFillColor
		{
			get { return SplashAskFill; }
			set { SplashAskFill = value; }
		}
		/// <summary>
		/// String form of the brush used for saving settings; the brush property itself is excluded
		/// from XML.
		/// </summary>
		[Browsable(false)]
		public string SplashAskFillColorSerializable
		{
			get { return Serialize.BrushToString(SplashAskFill); }
			set { SplashAskFill = Serialize.StringToBrush(value); }
		}
		
		[XmlIgnore]
		[Display(Name="Bid Object Color", Order=2, GroupName="4.Visualization")]
		public System.Windows.Media.Brush SplashBidFillColor
		{
			get { return SplashBidFill; }
			set { SplashBidFill = value; }
		}
		[Browsable(false)]
		public string SplashBidFillColorSerializable
		{
			get { return Serialize.BrushToString(SplashBidFill); }
			set { SplashBidFill = Serialize.StringToBrush(value); }
		}
		
		[XmlIgnore]
		[Display(Name="Object Stroke Color", Order=3, GroupName="4.Visualization")]
		public System.Windows.Media.Brush SplashStrokeColor
		{
			get { return SplashStroke; }
			set { SplashStroke = value; }
		}
		[Browsable(false)]
		public string SplashStrokeColorSerializable
		{
			get { return Serialize.BrushToString(SplashStroke); }
			set { SplashStroke = Serialize.StringToBrush(value); }
		}
		
		[XmlIgnore]
		[Display(Name="High Value Stroke Color", Order=3, GroupName="4.Visualization")]
		public System.Windows.Media.Brush SplashHighStrokeColor
		{
			get { return SplashHighStroke; }
			set { SplashHighStroke = value; }
		}
		[Browsable(false)]
		public string SplashHighStrokeColorSerializable
		{
			get { return Serialize.BrushToString(SplashHighStroke); }
			set { SplashHighStroke = Serialize.StringToBrush(value); }
		}
		
		/// <summary>
		/// Transparency percentage for circles and strokes; labels use a fixed 0.90 opacity.
		/// </summary>
		[Range(0, 100)][Display(Name="Object Opacity", Order = 6, GroupName = "4.Visualization")]
		public int ObjectOpacity
		{ get; set; }

		
		[XmlIgnore]
		[Display(Name="Ask Font Color", Order=10, GroupName="4.Visualization")]
		public System.Windows.Media.Brush FontAskColor_Settings
		{
			get { return FontAskColor; }
			set { FontAskColor = value; }
		}
		[Browsable(false)]
		public string FontAskColorSerializable
		{
			get { return Serialize.BrushToString(FontAskColor); }
			set { FontAskColor = Serialize.StringToBrush(value); }
		}
		
		[XmlIgnore]
		[Display(Name="Bid Font Color", Order=12, GroupName="4.Visualization")]
		public System.Windows.Media.Brush FontBidColor_Settings
		{
			get { return FontBidColor; }
			set { FontBidColor = value; }
		}
		[Browsable(false)]
		public string FontBidColorSerializable
		{
			get { return Serialize.BrushToString(FontBidColor); }
			set { FontBidColor = Serialize.StringToBrush(value); }
		}
		
		/// <summary>
		/// Runtime lower volume bound, reset from _CustomMinStrike by DefaultValues and moved by
		/// the slider.
		/// </summary>
		[Browsable(false)]
		public int CustomMinStrike
		{ get; set; }
		
		/// <summary>
		/// Runtime upper volume bound; GetData and UpdateStrikeSliders keep it at or below
		/// MaxStrike.
		/// </summary>
		[Browsable(false)]
		public int CustomMaxStrike
		{ get; set; }
		
		
		/// <summary>
		/// Runtime radius cap, copied from _ObjectMaxRadius by DefaultValues and changed by the
		/// radius slider.
		/// </summary>
		[Browsable(false)]
		public int ObjectMaxRadius
		{ get; set; }

		#endregion
	}
}

/// <summary>
/// The numeric value of the mode is sent to the server as calculatemode, so the order of the
/// members matters.
/// </summary>
public enum EvraLor_Splash_AggregateTicks
{
	Aggregate_by_Price = 0,
	Aggregate_by_Time = 1,
	Raw_Ticks = 2
}
