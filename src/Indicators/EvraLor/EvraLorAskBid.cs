/*
 * Plots per-bar ask and bid volume as a zero-based two-colour histogram below the price chart,
 * built from minute volume and delta rows fetched over HTTP plus a live current/previous-minute
 * feed read through the add-on tools. A 250 ms timer drives the work: it syncs the draggable alert
 * lines, then runs IndicatorBuild in the NinjaScript context. IndicatorBuild starts a server query
 * at most every 15 seconds (Send_Query, then GetData), polls the live stream (GetOnline, then
 * ProcessOnlineData), and rewrites plot values for recent bars. The minute caches and live-minute
 * fields are shared between those paths under Receive_Object. A small WPF panel shows
 * authorization state, instrument name and an alert toggle.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using SharpDX.Direct2D1;
using ChartFutures = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures;
using Direction = NinjaTrader.NinjaScript.AddOns.EvraLorTools.Direction;
using EvraLor_Authorizer = NinjaTrader.NinjaScript.AddOns.EvraLorTools.EvraLor_Authorizer;
using NinjaTrader.NinjaScript.DrawingTools;
using System.Windows.Media.Imaging;

// This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
 	/// <summary>
 	/// Ask volume lands in plot 0 and bid volume in plot 1; OnRender and OnCalculateMinMax replace
 	/// the default plot drawing and scaling.
 	/// </summary>
 	public class EvraLorAskBid : Indicator
	{
		#region Parameters
		[NinjaScriptProperty]
		[Display(Name="Display Indicator GUI", Order=1, GroupName="Parameters")]
		public bool Gui
		{ get; set; }
		
		/// <summary>
		/// Seconds between server queries; IndicatorBuild pushes myUpdateTime this far ahead each
		/// time it calls SetData.
		/// </summary>
		private int UpdateFreq = 15;
		/// <summary>
		/// Earliest time the next server query may start; DefaultValues sets it to now, so the
		/// first timer tick queries at once.
		/// </summary>
		private DateTime myUpdateTime = DateTime.MinValue;
		/// <summary>
		/// Open time of the bar three bars back once the histogram has filled up to the latest
		/// bars; sent as lastloaded so the server can limit what it returns.
		/// </summary>
		private DateTime last_loaded = DateTime.MinValue;

		private const string IndicatorName = "#AskBid"; // Displayed on indicators GUI
		private const string PoweredByEvraLorCom = " (powered by datafeed.example)";
		
		private string NinjaTrader_GMT = "AUTO";
		
		[Range(0, 365)]
		[Display(Name="Days to Load", Order=5, GroupName="Parameters")]
		public int Days_in_History
		{ get; set; }

		
        /// <summary>
        /// Minute-keyed caches of total volume and net delta, filled by GetData; the sorted keys
        /// let IndicatorBuild sum a range for bars longer than a minute.
        /// </summary>
        private SortedDictionary<DateTime, long> VolumeData = new SortedDictionary<DateTime, long>();
        private SortedDictionary<DateTime, long> DeltaData = new SortedDictionary<DateTime, long>();
		/// <summary>
		/// Per-bar alert bookkeeping keyed by the bar's "dd.MM.yyyy HH:mm" open time: how many
		/// times the sound has played, and when it last played.
		/// </summary>
		private Dictionary<string, int> AlertTrigger = new Dictionary<string, int>();
		private Dictionary<string, DateTime> PlayAlert = new Dictionary<string, DateTime>();
		/// <summary>
		/// Instrument code reported by the server's header line; empty until the first response,
		/// which also keeps Online_Subscribe from subscribing.
		/// </summary>
		private string EvraLor_Instrument = "";
		private DateTime LoadMore_Time = DateTime.MinValue;
		/// <summary>
		/// Lock for Received_Data and for the live minute fields written by ProcessOnlineData and
		/// read by IndicatorBuild.
		/// </summary>
		private object Receive_Object = new object();
		private string Received_Data = "";
		private string Online_Server = "203.0.113.45";
		/// <summary>
		/// Set while a query is in flight so that SetData, called every 15 seconds without
		/// awaiting, does not start overlapping requests.
		/// </summary>
		private bool query_in_progress = false;
		/// <summary>
		/// Number of bars, counting back from the newest, that IndicatorBuild recomputes. It is set
		/// to the full bar count at load or when alert settings change, then drops to 3 once data
		/// reaches the newest bars.
		/// </summary>
		private int last_counted_bar = 0;
		private string evralor_client = "CDPA0000";
		/// <summary>
		/// Starts true so that the first response without an access-denied marker triggers one
		/// authorization refresh in GetData.
		/// </summary>
		private bool got_access_denied = true;
		[Display(Name="Alert File", Order=3, GroupName="Parameters")]
		public string Alert_File
		{ get; set; }
		
		[Range(0, 1000000)]
		[Display(Name="Alert on Ask/Bid Size", Order=4, GroupName="Parameters")]
		public int AlertSize
		{ get; set; }

		
		[Display(Name="Instrument as Data Source", Order=5, GroupName="Parameters")]
        public ChartFutures NinjaTraderInstrument_Value 
		{
	        get { return NinjaTraderInstrument; }
            set { NinjaTraderInstrument = value; }
        }
		
		[Display(Name="Reverse Indicator Data", Order=6, GroupName="Parameters")]
		public bool ReverseChart { get; set; }
		
		/// <summary>
		/// Runtime copy of the Gui property; the hotkeys toggle it, and the icon updates skip their
		/// work while it is false.
		/// </summary>
		private bool GUI = true;
		/// <summary>
		/// Live feed values for the forming minute and the one before it, as open-time strings in
		/// "dd.MM.yyyy HH:mm", volume and delta; written by ProcessOnlineData under the lock.
		/// </summary>
		private string current_min_time = "";
		private long current_min_volume = 0;
		private long current_min_delta = 0;

		private string prev_min_time = "";
		private long prev_min_volume = 0;
		private long prev_min_delta = 0;
		/// <summary>
		/// From the server's '*' row: the open time of the last bar it summed, the last minute
		/// included in that sum, and that minute's volume and delta. IndicatorBuild swaps that
		/// minute's counts for the live ones.
		/// </summary>
		private string lastknowntime = "";
		private string lastknownminute = "";
		private long lastknownvolume = 0;
		private long lastknowndelta = 0;
		
		private int ChartInstrument = 0;
		
		/// <summary>
		/// Alert thresholds in plot units, normally one positive and one negative. They track the
		/// prices of the two dashed horizontal lines, which the user can drag.
		/// </summary>
		private int Alert_Size1 = 0;
		private int Alert_Size2 = 0;
		private HorizontalLine Alert_Line1;
		private HorizontalLine Alert_Line2;
		private bool Alert_Enabled = false;

		/// <summary>
		/// Hour offset parsed once from the bracketed value in the server header; added to the live
		/// feed's epoch seconds so its minute strings match the chart's bar times.
		/// </summary>
		private int GMT = 0;
		private bool GMT_SET = false;
		
		private bool ready_to_fetch = false;
		private HttpClient Client = new HttpClient();
		
		private int Online_Port = 0;
		private int evralor_clientid = 0;
		/// <summary>
		/// Days of history requested from the server, fixed at DataLoaded.
		/// </summary>
		private int history_length = 0;
        
		/// <summary>
		/// Along with ChartInstrument, these fields are not read anywhere in this class.
		/// </summary>
		private long current_min_bar_time = 0;
		private long current_min_bar_timer = 0;
		private long current_min_bar_current = 0;
		
		/// <summary>
		/// AUTO sends "AUTO" as the instrument code, leaving the server to choose the instrument
		/// from the chart symbol.
		/// </summary>
		private ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
		private Direction Ask_Layer_Direction = Direction.Up;
		private Direction Bid_Layer_Direction = Direction.Down;
		
		private EvraLor_Authorizer Authorizer;
		private System.Timers.Timer myTimer;
		
		#endregion
		
		#region Other Properties and GUI variables
		
        /// <summary>
        /// WPF elements of the header panel. BuildGUI creates them on the chart dispatcher, and
        /// DisposeGUI removes them in reverse order and clears them to null.
        /// </summary>
        System.Windows.Controls.Canvas 	GUI_Panel = null;
        System.Windows.Controls.Canvas 	Expiration_Canvas = null;
        System.Windows.Controls.Grid 	Expiration_Grid = null;
        System.Windows.Controls.Image 	Expiration_Icon = null;
		System.Windows.Controls.Canvas  Refresh_Canvas = null;
        System.Windows.Controls.Grid 	Refresh_Grid = null;
        System.Windows.Controls.Image 	Refresh_Icon = null;
        System.Windows.Controls.Label 	Access_Denied_Label = null;
        System.Windows.Controls.Border  GUI_Border = null;
        System.Windows.Controls.Grid    GUI_Grid = null;
        System.Windows.Controls.Label   GUI_Indicator_Name = null;
		System.Windows.Controls.Canvas 	Alert_Canvas = null;
        System.Windows.Controls.Grid 	Alert_Grid = null;
        System.Windows.Controls.Image 	Alert_Icon = null;

		/// <summary>
		/// Default bid and ask colours match the two AddPlot brushes; OnRender reads these fields,
		/// not the plot brushes.
		/// </summary>
		System.Windows.Media.Brush barColorDown = System.Windows.Media.Brushes.Salmon;
		System.Windows.Media.Brush barColorUp = System.Windows.Media.Brushes.YellowGreen;
		System.Windows.Media.Brush shadowColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22));
		System.Windows.Media.Pen shadowPen;
		/// <summary>
		/// Width of the outline drawn around each histogram bar; OnRender drops it to 0 when bars
		/// are too narrow.
		/// </summary>
		int shadowWidth = 1;
		
		#endregion

		
		[Display(ResourceType = typeof(Custom.Resource), Name = "Ask Direction", Order=1, GroupName = "Histogram Direction")]
		public Direction Ask_Layer_Direction_Value 
		{
			get { return Ask_Layer_Direction; }
            set { Ask_Layer_Direction = value; }
		}
		
		[Display(ResourceType = typeof(Custom.Resource), Name = "Bid Direction", Order=2, GroupName = "Histogram Direction")]
		public Direction Bid_Layer_Direction_value
		{
			get { return Bid_Layer_Direction; }
            set { Bid_Layer_Direction = value; }
		}
		
		[XmlIgnore]
		[Display(Name="Bid Color", Description="Color of Bid Volumes", Order=2, GroupName="Visual")]
		public System.Windows.Media.Brush BarColorDown_Setting
		{
			get { return barColorDown; }
			set { barColorDown = value; }
		}

		/// <summary>
		/// Brush properties are XmlIgnore, so these string forms are the ones saved with the
		/// workspace and restored through Serialize.
		/// </summary>
		[Browsable(false)]
		public string BarColorDownSerializable
		{
			get { return Serialize.BrushToString(barColorDown); }
			set { barColorDown = Serialize.StringToBrush(value); }
		}
		
		[XmlIgnore]
		[Display(Name="Ask Color", Description="Color of Ask Volumes", Order=1, GroupName="Visual")]
		public System.Windows.Media.Brush BarColorUp_Setting
		{
			get { return barColorUp; }
			set { barColorUp = value; }
		}

		[Browsable(false)]
		public string BarColorUpSerializable
		{
			get { return Serialize.BrushToString(barColorUp); }
			set { barColorUp = Serialize.StringToBrush(value); }
		}
		
		[XmlIgnore]
		[Display(Name="Border Color", Description="Wick/tail color", Order=3, GroupName="Visual")]
		public System.Windows.Media.Brush ShadowColor_Setting
		{
			get { return shadowColor; }
			set { shadowColor = value; }
		}

		[Browsable(false)]
		public string ShadowColorSerializable
		{
			get { return Serialize.BrushToString(shadowColor); }
			set { shadowColor = Serialize.StringToBrush(value); }
		}
		
		[Display(Name="Border Width (0..2)", Description="Shadow width (0..2)", Order=4, GroupName="Visual")]
		[Range(0, 2)]
		public int ShadowWidth
		{ get { return shadowWidth; } set { shadowWidth = value; } }
		
		/// <summary>
		/// Exposes plot 0 so other scripts can read the computed ask values.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public Series<double> Ask_
		{
			get { return Values[0]; }
		}
		
		[Browsable(false)]
		[XmlIgnore]
		public Series<double> Bid_
		{
			get { return Values[1]; }
		}
		
		/// <summary>
		/// Configure and DataLoaded both reset state through DefaultValues; only DataLoaded starts
		/// the timer and builds the panel, because it needs the loaded bars. Terminated undoes
		/// both.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == NinjaTrader.NinjaScript.State.SetDefaults)
			{
				Description									= "Market Data by datafeed.example";
				Name										= "EvraLor #AskBid";
				Calculate									= Calculate.OnEachTick;
				IsOverlay									= false;
				BarsRequiredToPlot							= 0;
				DisplayInDataBox							= true;
				DrawOnPricePanel							= true;
				DrawHorizontalGridLines						= true;
				DrawVerticalGridLines						= true;
				PaintPriceMarkers							= true;
				ScaleJustification							= NinjaTrader.Gui.Chart.ScaleJustification.Right;
				IsSuspendedWhileInactive					= false;

				Days_in_History = 0;
				
				Alert_File = "Alert2";
				AlertSize = 0;

				this.Gui = true;
				
				ReverseChart = false;
				
				AddPlot(System.Windows.Media.Brushes.YellowGreen, "Ask_");
				AddPlot(System.Windows.Media.Brushes.Salmon,	  "Bid_");
			}
			else if (State == NinjaTrader.NinjaScript.State.Configure)
			{
				// Resets the caches and feed fields before the client id is built; that id is used
				// for draw-object tags and for filtering the live stream.
				DefaultValues();
				
				evralor_client = "CDPA" + NinjaTrader.NinjaScript.AddOns.EvraLorTools.Get_EvraLor_Client_ID();
				
			}
			else if (State == NinjaTrader.NinjaScript.State.Terminated)
			{
				// Errors are swallowed because the alert lines may never have been drawn.
				try
				{
					RemoveDrawObject("EvraLor_AlertAB1_" + evralor_client);
					RemoveDrawObject("EvraLor_AlertAB2_" + evralor_client);
				}
				catch { }
				
				VolumeData.Clear();
				DeltaData.Clear();
				// The timer is stopped last; a tick already running may still reach the cleared
				// caches and the disposed client, and its errors are caught inside IndicatorBuild.
				Client.Dispose();
				DisposeGUI();
			
				if (myTimer != null)
				{
					myTimer.Enabled = false;
					myTimer.Elapsed -= new System.Timers.ElapsedEventHandler(TimerEventProcessor);
					myTimer = null;
				}
			}
			else if (State == NinjaTrader.NinjaScript.State.DataLoaded)
			{
				// Elapsed fires on a thread-pool thread every 250 ms, so TimerEventProcessor hands
				// the plot work to TriggerCustomEvent rather than touching series directly.
				myTimer = new System.Timers.Timer(250);
				myTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerEventProcessor);
				myTimer.Enabled = true;

				GUI = this.Gui;
				
				DefaultValues();
				
				BuildGUI();
				
				// The first pass covers every loaded bar, newest first.
				last_counted_bar = ChartBars != null ? ChartBars.Count : 0;
				
				// With 0 days, the request covers the whole chart: days since the first bar plus
				// 2. For example, a first bar 10.5 days back gives 10 + 2 = 12 days.
				if (Days_in_History == 0)
					history_length = (DateTime.Now - Time.GetValueAt(0)).Days + 2;
				else
					history_length = Days_in_History;
				
				// A non-zero AlertSize arms alerts with a symmetric pair; for example, -500
				// becomes thresholds 500 and -500.
				if (AlertSize != 0)
				{
					Alert_Enabled = true;
					Alert_Size1 = Math.Abs(AlertSize);
					Alert_Size2 = Math.Abs(AlertSize)*-1;
				}
			}
		}
		
		/// <summary>
		/// Clears cached and live data so the next query rebuilds from scratch. It is called in
		/// both Configure and DataLoaded. It also creates the authorizer once on the UI dispatcher
		/// when a chart exists.
		/// </summary>
		protected void DefaultValues()
		{
			last_counted_bar = 0;
			
			myUpdateTime = DateTime.Now;
			VolumeData.Clear();
			DeltaData.Clear();
			query_in_progress = false;
			EvraLor_Instrument = "";
			current_min_time = "";
			current_min_volume = 0;
			current_min_delta = 0;
			prev_min_time = "";
			prev_min_volume = 0;
			prev_min_delta = 0;
			lastknowntime = "";
			lastknownminute = "";
			lastknownvolume = 0;
			lastknowndelta = 0;
			
			// Caps a hung request at 30 seconds; query_in_progress stays set until Send_Query
			// finishes or fails.
			Client.Timeout = TimeSpan.FromSeconds(30);
			
			try
			{
				RemoveDrawObject("EvraLor_AlertAB1_" + evralor_client);
				RemoveDrawObject("EvraLor_AlertAB2_" + evralor_client);
			}
			catch { }
			
			// The authorizer is built through the dispatcher, so it may still be null on the first
			// timer ticks; the callers that use it check for null.
			if (ChartControl != null && Authorizer == null)
			{
				Dispatcher.InvokeAsync((() =>
				{
					try
					{
						Authorizer = new EvraLor_Authorizer();
					}
					catch { }
		        }));
			}
		}
		
		/// <summary>
		/// Each tick pulls any drag of the alert lines into the thresholds, rebuilds plot values in
		/// the NinjaScript context, and asks the chart to repaint.
		/// </summary>
		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			if (Alert_Enabled)
			{
				// The lines are drawn lazily on the first tick after alerts are enabled.
				if (Alert_Line1 == null || Alert_Line2 == null)
					DrawAlertLine();
				
				// Reads the user-visible draw object by tag and copies its price only when it
				// lives on this indicator's panel, so a same-named line elsewhere is ignored.
				if (DrawObjects[Alert_Line1.Name] != null && DrawObjects[Alert_Line1.Name] is HorizontalLine && (DrawObjects[Alert_Line1.Name] as HorizontalLine).ChartPanel.PanelIndex == ChartPanel.PanelIndex)
				{
					double cprice1 = (DrawObjects["EvraLor_AlertAB1_" + evralor_client] as HorizontalLine).StartAnchor.Price;
					if (Alert_Line1.StartAnchor.Price != cprice1)
						Alert_Line1.StartAnchor.Price = cprice1;
				}
				
				if (DrawObjects[Alert_Line2.Name] != null && DrawObjects[Alert_Line2.Name] is HorizontalLine && (DrawObjects[Alert_Line2.Name] as HorizontalLine).ChartPanel.PanelIndex == ChartPanel.PanelIndex)
				{
					double cprice2 = (DrawObjects["EvraLor_AlertAB2_" + evralor_client] as HorizontalLine).StartAnchor.Price;
					if (Alert_Line2.StartAnchor.Price != cprice2)
						Alert_Line2.StartAnchor.Price = cprice2;
				}
				
				// Thresholds are compared as truncated integers; any change resets
				// last_counted_bar to every bar so each bar is checked again against the new
				// levels.
				if (Alert_Size1 != (int)Alert_Line1.StartAnchor.Price || Alert_Size2 != (int)Alert_Line2.StartAnchor.Price)
				{
					Alert_Size1 = (int)Alert_Line1.StartAnchor.Price;
					Alert_Size2 = (int)Alert_Line2.StartAnchor.Price;
					last_counted_bar = ChartBars.Count;
				}
			}
			
			// Any exception from the build is swallowed so one bad tick does not stop the timer.
			TriggerCustomEvent(o => {
				try { IndicatorBuild(); } catch { }
			}, null);
			
			ForceRefresh();
		}
		
    	/// <summary>
    	/// F5 and X show the panel again and Z hides it; only those keys are marked handled, so
    	/// other keys still reach the chart.
    	/// </summary>
    	private void CDChartKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    	{
    		if (e.Key == System.Windows.Input.Key.F5)
    			Restore_Indicator();
    		else if (e.Key == System.Windows.Input.Key.X)
    			Restore_Indicator();
    		else if (e.Key == System.Windows.Input.Key.Z)
    			Remove_GUI();
    		else
    		{
    			e.Handled = false;
    			return;
    		}
    		
    		e.Handled = true;
    	}
    	
    	private void Remove_GUI()
    	{
    		GUI_Panel.Visibility = System.Windows.Visibility.Hidden;
    		GUI = false;
    	}
    	
    	private void Restore_Indicator()
    	{
    		GUI_Panel.Visibility = System.Windows.Visibility.Visible;
    		GUI = true;
    	}
    	
    	/// <summary>
    	/// Maps the server-reported code to a display label. Reversed charts get a "↕" prefix, and
    	/// four currency pairs also get an inverted-pair label. "N/A" shows "No Data", an unknown
    	/// non-empty code shows "#code", and any code containing "Alert" shows "ACCESS DENIED".
    	/// With res false it returns an empty string.
    	/// </summary>
    	private string Get_Full_Instrument_Name(bool res = true)
    	{
    		string CD = "Loading...";
    			
			if (EvraLor_Instrument == "6A")		CD = "#6A AUD/USD";
			if (EvraLor_Instrument == "6B")		CD = "#6B GBP/USD";
			if (EvraLor_Instrument == "6C")		CD = "#6C CAD/USD";
			if (EvraLor_Instrument == "6E")		CD = "#6E EUR/USD";
			if (EvraLor_Instrument == "6J")		CD = "#6J JPY/USD";
			if (EvraLor_Instrument == "6S")		CD = "#6S CHF/USD";
			if (EvraLor_Instrument == "6N")		CD = "#6N NZD/USD";
			if (EvraLor_Instrument == "6M")		CD = "#6M MXN/USD";
						
			if (EvraLor_Instrument == "FDAX")		CD = "#FDAX Dax40";
			if (EvraLor_Instrument == "BRN")		CD = "#BRN Brent Oil";
			if (EvraLor_Instrument == "CL")		CD = "#CL Crude Oil";
			if (EvraLor_Instrument == "GC")		CD = "#GC Gold (XAU/USD)";
			if (EvraLor_Instrument == "ES")		CD = "#ES S&P500";
			if (EvraLor_Instrument == "NQ")		CD = "#NQ Nasdaq100";
			if (EvraLor_Instrument == "MNQ")		CD = "#MNQ Micro Nasdaq";
			if (EvraLor_Instrument == "YM")		CD = "#YM Dow Jones";
			if (EvraLor_Instrument == "DX")		CD = "#DX Dollar Index";
			if (EvraLor_Instrument == "ZB")		CD = "#ZB US Bonds";
			if (EvraLor_Instrument == "NG")		CD = "#NG Natural Gas";
			if (EvraLor_Instrument == "SI")		CD = "#SI Silver (XAG/USD)";
			if (EvraLor_Instrument == "HG")		CD = "#HG Copper";
			if (EvraLor_Instrument == "ZW")		CD = "#ZW Wheat";
			if (EvraLor_Instrument == "BTC")		CD = "#BTC Bitcoin";
			if (EvraLor_Instrument == "RI")		CD = "#RI RTS Index";
			if (EvraLor_Instrument == "ETH")		CD = "#ETH Etherium";
			if (EvraLor_Instrument == "FESX")		CD = "#FESX EuroStoxx";
			if (EvraLor_Instrument == "NIFTY")		CD = "#NIFTY NSE Index";
			if (EvraLor_Instrument == "BANKNIFTY")	CD = "#BANKNIFTY NSE Index";
			if (EvraLor_Instrument == "RTY")		CD = "#RTY Russel 2000";
			if (EvraLor_Instrument == "WIN")		CD = "#WIN iBovespa Index";
			if (EvraLor_Instrument == "WDO")		CD = "#WDO USD/BRL";
			
			
			// The four inverted-pair labels below overwrite this prefixed label for their codes.
			if (ReverseChart && CD != "Loading...") CD = "↕ " + CD;
			
			if (EvraLor_Instrument == "6C" && ReverseChart)		CD = "↕ #6C as USD/CAD";
			if (EvraLor_Instrument == "6J" && ReverseChart)		CD = "↕ #6J as USD/JPY";
			if (EvraLor_Instrument == "6S" && ReverseChart)		CD = "↕ #6S as USD/CHF";
			if (EvraLor_Instrument == "6M" && ReverseChart)		CD = "↕ #6M as USD/MXN";
			
			
			if (EvraLor_Instrument == "N/A")		CD = "No Data";
			
			// An empty code keeps "Loading...", which means no response has arrived yet.
			if (CD == "Loading..." && EvraLor_Instrument != "")
				CD = "#" + EvraLor_Instrument;
			
			if (EvraLor_Instrument.Contains("Alert"))
				CD = "ACCESS DENIED";
			
			if (res)
				return "   [ " + CD + " ] ";
			
			else return "";
    	}

		/// <summary>
		/// Loops over bar indexes last_counted_bar-1 down to 0 (0 is the newest bar). It sums
		/// cached minute data into ask and bid values, patches the bar holding the server's last
		/// known minute with live counts, and checks alerts on the newest bar. The lock keeps
		/// GetData and ProcessOnlineData from changing the caches or live fields mid-pass.
		/// </summary>
		protected void IndicatorBuild()
		{
			ready_to_fetch = myUpdateTime <= DateTime.Now;
			
			// SetData is not awaited, so the loop below uses whatever the caches held before this
			// tick's request returns.
			if (ready_to_fetch)
			{
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				SetData();
			}

			// Live data is polled on every tick, unlike the throttled server query.
			GetOnline();

			lock (Receive_Object)
			{
				for (int i = last_counted_bar; i > 0; i--)
				{
					int index = i - 1;
					
					// Bar timestamps mark the close, so the open is the close minus the period;
					// cache keys are minute open times.
					DateTime dayopen = Time[index];
					dayopen = dayopen.AddMinutes(Period() * -1);

					string time = dayopen.ToString("dd.MM.yyyy HH:mm");
					
					DateTime opentime = Time[index].AddMinutes(Period() * -1);
					DateTime closetime = Time[index];
					
					long volume = 0;
					long delta = 0;
					long ask = 0;
					long bid = 0;

					// For a 1-minute chart the bar's open time is one cache key. For longer bars,
					// every minute key in [open, close) is summed; a 5-minute bar closing at 10:05
					// sums keys 10:00 through 10:04.
					if (Period() == 1)
					{
						if (VolumeData.ContainsKey(opentime))
						{
							volume = VolumeData[opentime];
							delta = DeltaData[opentime];
						}
					}
					
					else
					{
						volume = VolumeData.Where(kvp => kvp.Key >= opentime && kvp.Key < closetime).Sum(o=>o.Value);
						delta = DeltaData.Where(kvp => kvp.Key >= opentime && kvp.Key < closetime).Sum(o=>o.Value);
					}
					
					// Collected some data
					bool gotdata = volume > 0;
					
					// Splits total volume and net delta into sides. With volume 100 and delta 20,
					// ask = 60 and bid = 40; with an odd total of 101, integer division gives ask
					// 60 and bid 41. ReverseChart swaps the sides, and each side is multiplied by
					// its Direction's integer value.
					if (gotdata)
					{
						ask = (volume + delta) / 2;
						bid = volume - ask;
						
						Ask_[index] = (ReverseChart ? bid : ask) * (int)Ask_Layer_Direction;
						Bid_[index] = (ReverseChart ? ask : bid) * (int)Bid_Layer_Direction;
						
						// Just to be sure the histogram will be fully loaded up to this point
						if (index < 3)
						{
							last_counted_bar = 3;
							last_loaded = Time[3].AddMinutes(Period() * -1);
						}
						
						// Updating volume after last count
						if (time == lastknowntime && current_min_time != "")
						{
							try
							{
								DateTime parsedtime = DateTime.ParseExact(lastknowntime, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
								DateTime minutetime = DateTime.ParseExact(lastknownminute, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
								DateTime alerttime = DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
								DateTime onTrigger = DateTime.ParseExact(prev_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
								
								// If the server's last minute is the live feed's previous minute,
								// that minute's partial counts are replaced by the feed's final
								// ones. For example, volume 500 - 40 + 55 = 515. The forming
								// minute is added too (515 + 12 = 527) when it opens before this
								// bar closes.
								if (minutetime == onTrigger)
								{
									volume = volume - lastknownvolume + prev_min_volume;
									delta = delta - lastknowndelta + prev_min_delta;

									ask = (volume + delta) / 2;
									bid = volume - ask;

									Ask_[index] = (ReverseChart ? bid : ask) * (int)Ask_Layer_Direction;
									Bid_[index] = (ReverseChart ? ask : bid) * (int)Bid_Layer_Direction;
									
									
									if (alerttime < closetime)
									{
										volume += current_min_volume;
										delta += current_min_delta;

										ask = (volume + delta) / 2;
										bid = volume - ask;
	
										Ask_[index] = (ReverseChart ? bid : ask) * (int)Ask_Layer_Direction;
										Bid_[index] = (ReverseChart ? ask : bid) * (int)Bid_Layer_Direction;
									}	
								}
								
								// If the server's last minute is the forming minute itself, its
								// counts are replaced by the live ones.
								if (minutetime == alerttime)
								{
									volume = volume - lastknownvolume + current_min_volume;
									delta = delta - lastknowndelta + current_min_delta;

									ask = (volume + delta) / 2;
									bid = volume - ask;

									Ask_[index] = (ReverseChart ? bid : ask) * (int)Ask_Layer_Direction;
									Bid_[index] = (ReverseChart ? ask : bid) * (int)Bid_Layer_Direction;
								}
							}
							catch{ }
						}

						// Alerts function
						if (Alert_Enabled)
						{
							if (Alert_Line1 == null || Alert_Line2 == null)
								DrawAlertLine();
							
							Alert_Size1 = (int)Alert_Line1.StartAnchor.Price;
							Alert_Size2 = (int)Alert_Line2.StartAnchor.Price;

							// A side triggers only against a threshold of the same sign that it
							// exceeds in magnitude. With thresholds 500 and -500, an ask of 620 or
							// a bid of -510 fires, and an ask of 300 does not.
							if ((Ask_[index] > 0 && Alert_Size1 > 0 && Ask_[index] > Alert_Size1)
							   	|| (Ask_[index] < 0 && Alert_Size1 < 0 && Ask_[index] < Alert_Size1)
							   	|| (Ask_[index] > 0 && Alert_Size2 > 0 && Ask_[index] > Alert_Size2)
							   	|| (Ask_[index] < 0 && Alert_Size2 < 0 && Ask_[index] < Alert_Size2)
							   	|| (Bid_[index] > 0 && Alert_Size1 > 0 && Bid_[index] > Alert_Size1)
							   	|| (Bid_[index] < 0 && Alert_Size1 < 0 && Bid_[index] < Alert_Size1)
							   	|| (Bid_[index] > 0 && Alert_Size2 > 0 && Bid_[index] > Alert_Size2)
							   	|| (Bid_[index] < 0 && Alert_Size2 < 0 && Bid_[index] < Alert_Size2))
							{
								// Sound plays only for the newest bar; older bars can only clear
								// their counters below.
								if (index == 0)
									Alert(time);
							}
							else if (AlertTrigger.ContainsKey(time))
							{
								try
								{
									PlayAlert.Remove(time);
									AlertTrigger.Remove(time);
								}
								catch{ }
							}
						}
					}
					
					// No data found or just triggered
					if (index == 0 && !gotdata)
					{
						// Updating current minute volume
						try
						{
							// Throws while no live minute has arrived, which skips this whole
							// branch through the catch below.
							DateTime currminute = DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
							
							if (time == prev_min_time)
							{
								volume = prev_min_volume;
								delta = prev_min_delta;
								
								ask = (volume + delta) / 2;
								bid = volume - ask;

								Ask_[index] = (ReverseChart ? bid : ask) * (int)Ask_Layer_Direction;
								Bid_[index] = (ReverseChart ? ask : bid) * (int)Bid_Layer_Direction;
									
								// With the previous minute as this bar's open (a multi-minute
								// bar), the forming minute is added only while it opens before the
								// bar's close.
								if (currminute < closetime)	// only active during current minute
								{
									volume += current_min_volume;
									delta += current_min_delta;

									ask = (volume + delta) / 2;
									bid = volume - ask;
	
									Ask_[index] = (ReverseChart ? bid : ask) * (int)Ask_Layer_Direction;
									Bid_[index] = (ReverseChart ? ask : bid) * (int)Bid_Layer_Direction;
								}
							}
							
							// When the forming minute is itself the bar's open, its counts are
							// used alone and override anything set above.
							if (time == current_min_time)
							{
								volume = current_min_volume;
								delta = current_min_delta;

								ask = (volume + delta) / 2;
								bid = volume - ask;

								Ask_[index] = (ReverseChart ? bid : ask) * (int)Ask_Layer_Direction;
								Bid_[index] = (ReverseChart ? ask : bid) * (int)Bid_Layer_Direction;
							}
							
							// Same alert check as above, applied to values built from the live
							// feed.
							if (Alert_Enabled)
							{
								if (Alert_Line1 == null || Alert_Line2 == null)
									DrawAlertLine();
								
								Alert_Size1 = (int)Alert_Line1.StartAnchor.Price;
								Alert_Size2 = (int)Alert_Line2.StartAnchor.Price;
								
								if ((Ask_[index] > 0 && Alert_Size1 > 0 && Ask_[index] > Alert_Size1)
								   	|| (Ask_[index] < 0 && Alert_Size1 < 0 && Ask_[index] < Alert_Size1)
								   	|| (Ask_[index] > 0 && Alert_Size2 > 0 && Ask_[index] > Alert_Size2)
								   	|| (Ask_[index] < 0 && Alert_Size2 < 0 && Ask_[index] < Alert_Size2)
								   	|| (Bid_[index] > 0 && Alert_Size1 > 0 && Bid_[index] > Alert_Size1)
								   	|| (Bid_[index] < 0 && Alert_Size1 < 0 && Bid_[index] < Alert_Size1)
								   	|| (Bid_[index] > 0 && Alert_Size2 > 0 && Bid_[index] > Alert_Size2)
								   	|| (Bid_[index] < 0 && Alert_Size2 < 0 && Bid_[index] < Alert_Size2))
								{
									if (index == 0)
										Alert(time);
								}
								else if (AlertTrigger.ContainsKey(time))
								{
									try
									{
										PlayAlert.Remove(time);
										AlertTrigger.Remove(time);
									}
									catch{ }
								}
							}

						}							
						catch{ }
						
						
					}	// end (index = 0 && !gotdata)
				}	// end for(...)
			}	// end lock(...)
		}
		
		/// <summary>
		/// Plays the configured sound at most three times per bar key, at least 10 seconds apart.
		/// The counter starts at 1 and rises after each play, so plays happen at counts 1, 2 and 3
		/// and stop at 4.
		/// </summary>
		private void Alert(string key)
		{
			if (!AlertTrigger.ContainsKey(key))
				AlertTrigger[key] = 1;
			
			if (AlertTrigger[key] <= 3)
			{
						DateTime lastplayed = DateTime.MinValue;
						if (PlayAlert.ContainsKey(key))
							lastplayed = PlayAlert[key];
						if ((DateTime.Now - lastplayed).TotalSeconds > 10)
						{
							PlayAlert[key] = DateTime.Now;
							AlertTrigger[key] = AlertTrigger[key] + 1;

							try
							{
								// Looks the file up as a .wav under the platform's install sounds
								// folder.
								PlaySound(NinjaTrader.Core.Globals.InstallDir + @"\sounds\" + Alert_File + ".wav");
							}
							catch { Print("PlaySound error (File Not Found?)"); }


							// Changes the panel label to show a playing alert;
							// UpdateAuthorizationIcon later writes the instrument label back.
							if (ChartControl != null && GUI)
							{
								ChartControl.Dispatcher.InvokeAsync((() =>
								{
									GUI_Indicator_Name.Content = "ALERT IS PLAYING";
								}));
							}
						}
			}
		}
		/// <summary>
		/// Bar length in minutes: the Minute value, 1440 for daily, 10080 for weekly, and 0 for any
		/// other bar type. A 0 stops Send_Query, and the chart-type check in SetData prints a
		/// message instead.
		/// </summary>
		protected int Period()
		{
			int ret = 0;
			
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute)	// Minutes
				ret = Bars.BarsPeriod.Value;
			
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day)	// Days
				ret = 1440;

			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)	// Weeks
				ret = 1440*7;
			
			return ret;
		}

		/// <summary>
		/// Resolves the instrument code and the time strings, then starts Send_Query without
		/// awaiting it. It returns at once while a query is running unless CancelPreviousRequests
		/// is set.
		/// </summary>
		protected async Task SetData(bool CancelPreviousRequests = false)
		{
			if (query_in_progress && !CancelPreviousRequests) return;
			
			string CD = "AUTO";
			// Turns the chosen instrument into the code sent to the server; crypto pairs send a
			// code ending in USD rather than the USDT in their names.
			if (NinjaTraderInstrument != ChartFutures.AUTO)
			{
		  	 	switch (NinjaTraderInstrument)
		  	 	{
		  	 		case ChartFutures.AUDUSD__6A:			CD = "6A";		break;
		  	 		case ChartFutures.GBPUSD__6B:			CD = "6B";		break;
		  	 		case ChartFutures.USDCAD__6C:			CD = "6C";		break;
		  	 		case ChartFutures.EURUSD__6E:			CD = "6E";		break;
		  	 		case ChartFutures.USDJPY__6J:			CD = "6J";		break;
		  	 		case ChartFutures.USDCHF__6S:			CD = "6S";		break;
		  	 		case ChartFutures.NZDUSD__6N:			CD = "6N";		break;
		  	 		case ChartFutures.USDMXN__6M:			CD = "6M";		break;
		  	 		
		  	 		case ChartFutures.GC__XAUUSD_Gold:		CD = "GC";		break;
		  	 		case ChartFutures.CL__Crude_Oil:		CD = "CL";		break;
		  	 		case ChartFutures.ES__SP500:			CD = "ES";		break;
		  	 		case ChartFutures.NQ__Nasdaq100:		CD = "NQ";		break;
		  	 		case ChartFutures.MNQ__Micro_Nasdaq:	CD = "MNQ";		break;
		  	 		case ChartFutures.YM__Dow_Jones_US30:	CD = "YM";		break;
		  	 		case ChartFutures.FDAX__Dax40:			CD = "FDAX";	break;
		  	 		case ChartFutures.RTY__Russel_2000:		CD = "RTY";		break;
		  	 		case ChartFutures.BRN__Brent_Oil:		CD = "BRN";		break;

		  	 		case ChartFutures.NG__Natural__Gas:	    CD = "NG";		break;
		  	 		case ChartFutures.SI__XAGUSD_Silver:    CD = "SI";		break;
		  	 		case ChartFutures.DX__Dollar_Index:	    CD = "DX";		break;
		  	 		case ChartFutures.FESX__Euro_Stoxx50:   CD = "FESX";	break;
		  	 		case ChartFutures.ZB__US_Bonds:		    CD = "ZB";		break;
		  	 		case ChartFutures.HG__Copper:		    CD = "HG";		break;
		  	 		case ChartFutures.ZW__Wheat:		    CD = "ZW";		break;
		  	 		case ChartFutures.WIN__iBovespa:	    CD = "WIN";		break;
		  	 		case ChartFutures.WDO__USDBRL:		    CD = "WDO";		break;
		  	 				
		  	 		case ChartFutures.BTCUSDT__Bitcoin:		    CD = "BTC";		break;
		  	 		case ChartFutures.ETHUSDT__Etherium:	    CD = "ETH";		break;
		  	 		case ChartFutures.ADAUSDT__Cardano:			CD = "ADAUSD";	break;
		  	 		case ChartFutures.APEUSDT__ApeCoin:			CD = "APEUSD";	break;
		  	 		case ChartFutures.AVAXUSDT__Avalanche:		CD = "AVAXUSD";	break;
		  	 		case ChartFutures.BNBUSDT__Binance_Coin:	CD = "BNBUSD";	break;
		  	 		case ChartFutures.DOTUSDT__Polkadot:		CD = "DOTUSD";	break;
		  	 		case ChartFutures.FTMUSDT__Fantom:			CD = "FTMUSD";	break;
		  	 		case ChartFutures.GMTUSDT__Green_Metaverse:	CD = "GMTUSD";	break;
		  	 		case ChartFutures.LINKUSDT__ChainLink:		CD = "LINKUSD";	break;
		  	 		case ChartFutures.LITUSDT__Litentry:		CD = "LITUSD";	break;
		  	 		case ChartFutures.LTCUSDT__LiteCoin:		CD = "LTCUSD";	break;
		  	 		case ChartFutures.NEARUSDT__Near_Protocol:	CD = "NEARUSD";	break;
		  	 		case ChartFutures.PEOPLEUSDT_ConstitutionDAO:	CD = "PEOPLEUSD";	break;
		  	 		case ChartFutures.SOLUSDT__Solana:			CD = "SOLUSD";	break;
		  	 		case ChartFutures.TRXUSDT__Tron:			CD = "TRXUSD";	break;
		  	 		case ChartFutures.WAVESUSDT__Waves:			CD = "WAVESUSD";break;
		  	 		case ChartFutures.XRPUSDT__Ripples:			CD = "XRPUSD";	break;
		  	 	}
			}
				
			CD = CD.ToUpper();


			// Current time converted to the platform's configured time zone; sent as lastopen next
			// to the machine's local time, which is sent as usertime.
			string NT = Core.Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");
		
			string sym = Instrument.MasterInstrument.Name;
			
			if (Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Minute && Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Day && Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Week)
			{
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());
				return;
			}
			
			Send_Query(sym, Period(), DateTime.Now.ToString("yyyy.MM.dd HH:mm"), NT, CD, last_loaded);
		}
		
		/// <summary>
		/// Sends one GET with symbol, timeframe minutes, both clocks, instrument code, last loaded
		/// open and days of history. If the reply starts with "alert", it refreshes authorization
		/// and retries once. It stores the text under the lock, clears query_in_progress and parses
		/// the reply through GetData.
		/// </summary>
		private async Task Send_Query(string symbol, int period, string timecurrent, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{
 			if (period == 0) return;
			
			string domain = "datafeed.example";
			
			var subdirs = "/scripts/global_vd.php";
		   	var query = "?symbol=" + symbol + "&timeframe=" + period + "&usertime=" + timecurrent + "&lastopen=" + timecurrent_in_NT + "&instrument=" + chartinstrument + "&lastloaded=" + lastloaded.ToString("yyyy.MM.dd HH:mm") + "&mtgmt=AUTO&premium=5.0&ver=5.2&days=" + history_length + "&company=NinjaTrader%20Indicators";
		   	
			string _Data = "";
			
			query_in_progress = true;
			
			var myquery = "https://" + domain + subdirs + query;
			
			try
		   	{
				// Drops any request still pending on the shared client before sending.
				Client.CancelPendingRequests();
				
				var responce = await Client.GetAsync(myquery);
				if (responce.IsSuccessStatusCode)
				{
					var _content = await responce.Content.ReadAsStringAsync();
					_Data = _content.ToString();
				}
				
				
				// A reply shorter than five characters throws here; the catch leaves _Data as
				// read, and GetData handles it the same way.
				if (_Data.Substring(0, 5).ToLower() == "alert")
				{
					await RefreshAuthorization();

					responce = await Client.GetAsync(myquery);
					if (responce.IsSuccessStatusCode)
					{
						var _content = await responce.Content.ReadAsStringAsync();
						_Data = _content.ToString();
					}
				}
				
			}
			catch { }

			
			lock (Receive_Object)
			{
				Received_Data = _Data;
			}

			query_in_progress = false;
			GetData();
		}

		/// <summary>
		/// Parses the stored reply. The first line gives the instrument code and, in brackets, the
		/// hour offset: from "ES [3]" it takes code "ES" and GMT 3. Later lines "dd.MM.yyyy
		/// HH:mm;volume;delta" fill the minute caches, and a four-field line starting with '*' sets
		/// the last-known fields. Afterwards it refreshes the icon and subscribes to the live
		/// stream.
		/// </summary>
		private void GetData()
		{
			string evralor_data = "";
			
			lock (Receive_Object)
			{
				evralor_data = Received_Data;

				try
				{
					// Tracks the denied state, and after the first good reply following a denial
					// it refreshes authorization once.
					if (evralor_data.Substring(0, 5).ToLower() == "alert")
						got_access_denied = true;
					else if (got_access_denied)
					{
						got_access_denied = false;
						RefreshAuthorization();
					}
					
					var lines = evralor_data.Split(new char[] {'\n'});
					var lines_count = lines.Count();
				
					for (int i = 1; i < lines_count; i++)
					{
						var str = lines[i];
						try
						{
							var row = str.Split(new char[] {';'});
							
							if (row.Count() == 3)
							{
								var sTime = row[0];

								DateTime time;
								try { time = DateTime.ParseExact(sTime, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);	}
								catch { continue; }
								
								long volume = Convert.ToInt32(row[1]);
								long delta = Convert.ToInt32(row[2]);
								
								// Keeps the larger stored volume with its delta when a newer reply
								// has a smaller count for a minute already cached, so a partial
								// reply cannot shrink a bar.
								if (VolumeData.ContainsKey(time) && VolumeData[time] > volume)
								{
									volume = VolumeData[time];
									
									if (DeltaData.ContainsKey(time))
										delta = DeltaData[time];
								}

								VolumeData[time] = volume;
								DeltaData[time] = delta;
							}
							
							
							if (row.Count() == 4 && str[0] == '*')
							{
								lastknowntime = row[0].Substring(1);
								
								lastknownminute = row[1];
								lastknownvolume = Convert.ToInt64(row[2]);
								lastknowndelta = Convert.ToInt64(row[3]);
							}
						}
						catch{  }
					}
					
					if (lines_count > 0)
					{
						try
						{
							// Header parsing runs only until an offset is found; later headers
							// cannot change the code or the offset.
							if (lines[0].Length > 5 && !GMT_SET)
							{
								var parameters = lines[0].TrimStart(' ');
								EvraLor_Instrument = parameters.Split(' ')[0];

								int pos1 = lines[0].IndexOf('[');
								int pos2 = lines[0].IndexOf(']');
								// The bracket must not be the first character; a header with no
								// brackets keeps GMT at 0 and is parsed again next time.
								if (pos1 > 0 && pos2 > 0)
								{
									GMT = Convert.ToInt32(lines[0].Substring(pos1+1, pos2-pos1-1));
									GMT_SET = true;
								}
							}
						}
						catch { }
					}
				}

				catch { }

				// Clearing the buffer means each reply is parsed only once.
				Received_Data = "";
			}
			
			UpdateAuthorizationIcon();
			Online_Subscribe();
		}

    	/// <summary>
    	/// Registers this client id for the live stream of the server-reported instrument; called
    	/// after every parsed reply, and skipped until that code is known.
    	/// </summary>
    	private async Task Online_Subscribe()
		{
    		if (EvraLor_Instrument == "")
    			return;
    		
    		
			try
			{
				NinjaTrader.NinjaScript.AddOns.EvraLorTools.Subscribe (evralor_client, EvraLor_Instrument);
			}
			
			catch (System.Exception){ }
		}

		/// <summary>
		/// Reads pending live text for this client id from the add-on tools and parses it; an empty
		/// string means nothing new.
		/// </summary>
		private async Task GetOnline()
		{
			string response = "";
			
			try
			{
				response = NinjaTrader.NinjaScript.AddOns.EvraLorTools.GetOnlineData (evralor_client);
				
				if (response != "")
					ProcessOnlineData(response);
			}
			catch {  }
		}
		
		/// <summary>
		/// Takes the first line shaped "clientid:current!previous!third" that matches this client
		/// id, then stops. Each minute part is "epochSeconds;volume;delta". The seconds are shifted
		/// by GMT hours (GMT 2 adds 7200) and formatted to match the cache keys.
		/// </summary>
		private void ProcessOnlineData(string response)
		{
			if (response.Length == 0) return;

			try
			{
				var lines = response.Split(new char[] {'\n'});
				var lines_count = lines.Count();
	
				for (int i = 0; i < lines_count; i++)
				{
				    var str = lines[i];
				    try
				    {
				       var row = str.Split(new char[] {':'});
				       
				       if (row.Count() == 2)
				       {
				         	var StreamID = row[0];
				         	
				         	if (StreamID == evralor_client)
				         	{
					            string TextPrice = row[1];
					            
								var data = TextPrice.Split(new char[] {'!'});
					            
								if (data.Count() == 3)
								{
					            	
									// These locals shadow the fields on purpose, so a half-parsed
									// line never reaches the shared state; only the parts that
									// parsed are copied in under the lock.
									string current_min_time = "";
									long current_min_volume = 0;
									long current_min_delta = 0;
					            	
									var current_min_data = data[0];
									var current_min = current_min_data.Split(new char[] {';'});
									if (current_min.Count() == 3)
									{
										var bartime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
										bartime = bartime.AddSeconds(Convert.ToInt64(current_min[0]) + (3600 * GMT));
										current_min_time = bartime.ToString("dd.MM.yyyy HH:mm");
										
										current_min_volume = Convert.ToInt64(current_min[1]);
										current_min_delta = Convert.ToInt64(current_min[2]);
									}
									
									string prev_min_time = "";
									long prev_min_volume = 0;
									long prev_min_delta = 0;
					            	
									var prev_min_data = data[1];
									var prev_min = prev_min_data.Split(new char[] {';'});
									if (prev_min.Count() == 3)
									{
										var bartime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
										bartime = bartime.AddSeconds(Convert.ToInt64(prev_min[0]) + (3600 * GMT));
										prev_min_time = bartime.ToString("dd.MM.yyyy HH:mm");

										prev_min_volume = Convert.ToInt64(prev_min[1]);
										prev_min_delta = Convert.ToInt64(prev_min[2]);
									}
									

									
									lock (Receive_Object)
									{
										if (current_min_time != "")
										{
											this.current_min_time = current_min_time;
											this.current_min_volume = current_min_volume;
											this.current_min_delta = current_min_delta;
										}
										if (prev_min_time != "")
										{
											this.prev_min_time = prev_min_time;
											this.prev_min_volume = prev_min_volume;
											this.prev_min_delta = prev_min_delta;
										}
									}

					            }
				            break;
				         }
				       }
				    }
				    catch{  }
				}
			}
			catch{  }
		}
		
		/// <summary>
		/// Tears the panel down on the chart dispatcher, children before parents, removing the
		/// click and key handlers so the closed indicator is not kept alive. It then closes the
		/// authorizer window.
		/// </summary>
		private void DisposeGUI()
		{
			if (ChartControl == null)
				return;

			ChartControl.Dispatcher.InvokeAsync((() =>
			{
				if (GUI_Panel != null)
				{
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
				        		
				        		if (Access_Denied_Label != null)
				        		{
					        		try
					        		{
					        			Refresh_Grid.Children.Remove(Access_Denied_Label);
					        		}
					        		catch { }
					        		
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
				        		
				        		if (Alert_Icon != null)
				        		{
					        		try
					        		{
					        			Alert_Grid.Children.Remove(Alert_Icon);
					        		}
					        		catch { }
					        		
					        		Alert_Icon = null;
					        	}
					        	
					        	Alert_Canvas.Children.Remove(Alert_Grid);
					        	Alert_Grid = null;
					        	
				        	}
				        	
							Expiration_Canvas.PreviewMouseUp -= OpenAuthorizator;
							Refresh_Canvas.PreviewMouseUp -= RefreshCurrentStatus;
							Alert_Canvas.PreviewMouseUp -= ChangeAlert;
	
							GUI_Grid.Children.Remove(Alert_Canvas);
							Alert_Canvas = null;

							GUI_Grid.Children.Remove(Refresh_Canvas);
							Refresh_Canvas = null;

							GUI_Grid.Children.Remove(Expiration_Canvas);
							Expiration_Canvas = null;
						}

				        if (GUI_Indicator_Name != null)
				        {
							GUI_Grid.Children.Remove(GUI_Indicator_Name);
							GUI_Indicator_Name = null;
						}

						GUI_Panel.Children.Remove(GUI_Grid);
						GUI_Grid = null;
					}

	        		if (GUI_Border != null)
	        		{
						GUI_Panel.Children.Remove(GUI_Border);
						GUI_Border = null;
					}

					UserControlCollection.Remove(GUI_Panel);
					ChartControl.KeyDown -= CDChartKeyDown;
					GUI_Panel = null;
				}

	        	// The window may not exist, so closing is tried and its errors swallowed.
	        	try
	        	{
	        		Authorizer.window.Closing -= Authorizer.Window_Closing;
					Authorizer.window.Close();
				}
	        	catch { }
	        		
	    		if (Authorizer != null)
	    			Authorizer.window = null;
	    		
	    		Authorizer = null;
	        }));
		}
		/// <summary>
		/// Click handler for the alert icon. It toggles alerts and marks every bar for recheck. On
		/// enabling with no thresholds, it sets them to 68% of the largest visible absolute value:
		/// a largest bar of 1000 gives 680 and -680.
		/// </summary>
		private void ChangeAlert(object sender, System.Windows.RoutedEventArgs rea)
		{
			Alert_Enabled = !Alert_Enabled;
			last_counted_bar = ChartBars.Count;
			
			UpdateAlertIcon();
			
			if (Alert_Enabled)
			{
				if (Alert_Size1 == 0 || Alert_Size2 == 0)
				{
					long vol = 0;
					
					for (int i = ChartBars.FromIndex; i <= ChartBars.ToIndex; i++)
					{
						try
						{
							// GetValueAt can throw for slots without a value, so each read is
							// guarded separately.
							if (Math.Abs(Ask_.GetValueAt(i)) > vol)
								vol = (long)Math.Abs(Ask_.GetValueAt(i));
						}
						catch{}
						
						try
						{
							if (Math.Abs(Bid_.GetValueAt(i)) > vol)
								vol = (long)Math.Abs(Bid_.GetValueAt(i));
						}
						catch{}
					}

					Alert_Size1 = (int)(0.68*vol);
					Alert_Size2 = (int)(0.68*vol)*-1;
				}
				
				if (Alert_Line1 == null || Alert_Line2 == null)
				{
					DrawAlertLine();
				}
					
			}
			else
			{
				// Disabling forgets both lines and removes them from the chart, so the next enable
				// draws them fresh.
				try
				{
					Alert_Line1 = null;
					Alert_Line2 = null;
					
					RemoveDrawObject("EvraLor_AlertAB1_" + evralor_client);
					RemoveDrawObject("EvraLor_AlertAB2_" + evralor_client);
				}
				catch { }
			}
		}
		
		/// <summary>
		/// Draws two unlocked dashed gray lines at the thresholds, tagged with the client id so the
		/// timer can find them, and sets each threshold back from its line's truncated price.
		/// </summary>
		private void DrawAlertLine()
		{
			Alert_Line1 = Draw.HorizontalLine(this, "EvraLor_AlertAB1_" + evralor_client, Alert_Size1, Brushes.Gray, false);
			Alert_Line1.Name = "EvraLor_AlertAB1_" + evralor_client;
			Alert_Line1.IsLocked = false;
			Alert_Line1.IsAutoScale = true;
			
			Alert_Line1.Stroke = new Stroke(Brushes.Gray, DashStyleHelper.Dash, 2, 100);
			Alert_Size1 = (int)Alert_Line1.StartAnchor.Price;
			
			Alert_Line2 = Draw.HorizontalLine(this, "EvraLor_AlertAB2_" + evralor_client, Alert_Size2, Brushes.Gray, false);
			Alert_Line2.Name = "EvraLor_AlertAB2_" + evralor_client;
			Alert_Line2.IsLocked = false;
			Alert_Line2.IsAutoScale = true;
			
			Alert_Line2.Stroke = new Stroke(Brushes.Gray, DashStyleHelper.Dash, 2, 100);
			Alert_Size2 = (int)Alert_Line2.StartAnchor.Price;
		}
		
		////////////////////////////////////////////////////////////////
		// GUI Building
		
		private void BuildGUI()
		{
			// The GUI setting is read only here; later setting changes need the indicator to be
			// reloaded.
			if (!GUI) return;
			
			if (ChartControl == null)
				return;
				
			ChartControl.Dispatcher.InvokeAsync((() =>
			{
		        // Guards against adding a second panel if the panel from an earlier call is still
		        // attached.
		        if (UserControlCollection.Contains(GUI_Panel))
		            return;

		        GUI_Panel = new System.Windows.Controls.Canvas
		        {
		            Name = "GUI_Volume_Panel",
		            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, 
		            VerticalAlignment = System.Windows.VerticalAlignment.Top,
		            Width = 300.0,
		            Height = 26.0,
		            Margin = new System.Windows.Thickness(1, 0, 0, 0)
		        };

		        GUI_Border = new System.Windows.Controls.Border
		        {
		            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, 
		            VerticalAlignment = System.Windows.VerticalAlignment.Top,
		            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xb0, 0xc4, 0xde)),
		            BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x8a, 0x8a, 0x8a)),
		            BorderThickness = new System.Windows.Thickness(1),
		            Width = 300.0,
		            Height = 26.0,
		            Margin = new System.Windows.Thickness(0, 0, 0, 0)
		        };
				
		        // Four columns: 0 holds the authorization icon, 1 holds the access-denied label
		        // and refresh button (0 px wide until denied), 2 holds the name label, and 3 holds
		        // the alert toggle.
		        GUI_Grid = new System.Windows.Controls.Grid(){
       				HorizontalAlignment = System.Windows.HorizontalAlignment.Left, 
					VerticalAlignment = System.Windows.VerticalAlignment.Top
				};
				  
				System.Windows.Controls.ColumnDefinition gridCol1 = new System.Windows.Controls.ColumnDefinition(); 
			    System.Windows.Controls.ColumnDefinition gridCol2 = new System.Windows.Controls.ColumnDefinition(); 
			    System.Windows.Controls.ColumnDefinition gridCol3 = new System.Windows.Controls.ColumnDefinition(); 
			    System.Windows.Controls.ColumnDefinition gridCol4 = new System.Windows.Controls.ColumnDefinition(); 
			    
		        gridCol1.Width = new System.Windows.GridLength(24d);
			    gridCol2.Width = new System.Windows.GridLength(00, System.Windows.GridUnitType.Pixel); 
		        GUI_Grid.ColumnDefinitions.Add(gridCol1);
		        GUI_Grid.ColumnDefinitions.Add(gridCol2);
		        GUI_Grid.ColumnDefinitions.Add(gridCol3);
		        GUI_Grid.ColumnDefinitions.Add(gridCol4);

				Expiration_Canvas = new System.Windows.Controls.Canvas();
				Expiration_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
				Expiration_Grid = new System.Windows.Controls.Grid(); 
      			Expiration_Grid.Width = 27d;
      			Expiration_Grid.Height = 24d;
      			Expiration_Icon = new System.Windows.Controls.Image();
      			Expiration_Icon.Width = 16d;
      			Expiration_Icon.Height = 16d;
		        // Sets the icon at once from the current authorizer status; the actual update runs
		        // in a later dispatcher call.
		        UpdateAuthorizationIcon();
				Grid.SetColumn(Expiration_Icon, 0);
		        Grid.SetColumn(Expiration_Canvas, 0);
		        Expiration_Canvas.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(OpenAuthorizator); 
		        Expiration_Grid.Children.Add(Expiration_Icon);
		        Expiration_Canvas.Children.Add(Expiration_Grid);
		        
		        Refresh_Canvas = new System.Windows.Controls.Canvas();
		        // The refresh button stays hidden until UpdateAuthorizationIcon sees a denied
		        // status and widens its columns.
		        Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
		        Grid.SetColumn(Refresh_Canvas, 1);
		        Refresh_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
 		        Refresh_Canvas.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(RefreshCurrentStatus);
		        
		        Refresh_Grid = new System.Windows.Controls.Grid();
		        Refresh_Grid.Margin = new System.Windows.Thickness(0, 0, 0, 0);
		        
				System.Windows.Controls.ColumnDefinition gridCol5 = new System.Windows.Controls.ColumnDefinition(); 
			    System.Windows.Controls.ColumnDefinition gridCol6 = new System.Windows.Controls.ColumnDefinition();
			    
		        gridCol5.Width = new System.Windows.GridLength(00, System.Windows.GridUnitType.Pixel); 
			    gridCol6.Width = new System.Windows.GridLength(00, System.Windows.GridUnitType.Pixel); 
		        Refresh_Grid.ColumnDefinitions.Add(gridCol5);
		        Refresh_Grid.ColumnDefinitions.Add(gridCol6);

		        Access_Denied_Label = new System.Windows.Controls.Label
		        {
		            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, 
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Content= "◄ ACCESS DENIED ",
		            FontSize = 12.0,
		            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xc0, 0x00, 0x00)), 
		            FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
		        };
		        Grid.SetColumn(Access_Denied_Label, 0);
		        
		        System.Windows.Media.Imaging.BitmapImage RefreshImage = new System.Windows.Media.Imaging.BitmapImage();
		        RefreshImage.BeginInit(); 
		        RefreshImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; 
        		RefreshImage.StreamSource = new System.IO.MemoryStream(Convert.FromBase64String(NinjaTrader.NinjaScript.AddOns.EvraLorTools.IconRefresh24())); 
			    RefreshImage.EndInit();
			    
			    Refresh_Icon = new System.Windows.Controls.Image();
			    Refresh_Icon.Width = 16.0;
			    Refresh_Icon.Height = 16.0;
			    Refresh_Icon.Source = RefreshImage;
		        Grid.SetColumn(Refresh_Icon, 1);

		        Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
		        Refresh_Grid.Children.Add(Access_Denied_Label);
		        Refresh_Grid.Children.Add(Refresh_Icon);
		        Refresh_Canvas.Children.Add(Refresh_Grid);
		        

				Alert_Canvas = new System.Windows.Controls.Canvas();
				Alert_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
				Alert_Grid = new System.Windows.Controls.Grid(); 
      			Alert_Grid.Width = 27d;
      			Alert_Grid.Height = 24d;
      			Alert_Icon = new System.Windows.Controls.Image();
      			Alert_Icon.Width = 16d;
      			Alert_Icon.Height = 16d;
		        UpdateAlertIcon();
		        Grid.SetColumn(Alert_Icon, 0);
		        Grid.SetColumn(Alert_Canvas, 3);
		        Alert_Canvas.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(ChangeAlert); 
		        Alert_Grid.Children.Add(Alert_Icon);
		        Alert_Canvas.Children.Add(Alert_Grid);
		        
		        
		        GUI_Grid.Children.Add(Expiration_Canvas);
		        GUI_Grid.Children.Add(Refresh_Canvas);
		        GUI_Grid.Children.Add(Alert_Canvas);
		        

		        GUI_Indicator_Name = new System.Windows.Controls.Label
		        {
		            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, 
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Content= IndicatorName,
		            FontSize = 12.0,
		            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0x22, 0x22)), 
		        };
		        GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
		        
				Grid.SetColumn(GUI_Indicator_Name, 2);
				
		        GUI_Grid.Children.Add(GUI_Indicator_Name);

		        GUI_Panel.Children.Add(GUI_Border);
		        GUI_Panel.Children.Add(GUI_Grid);

		        UserControlCollection.Add(GUI_Panel);
		        // Key handling is attached to the whole chart, not the panel, so the hide and
		        // restore keys work while the chart has focus.
		        ChartControl.KeyDown += CDChartKeyDown;
		    }));
		}

		/// <summary>
		/// Click handler for the authorization icon; does nothing while the authorizer is still
		/// being created.
		/// </summary>
		private void OpenAuthorizator(object sender, System.Windows.RoutedEventArgs rea)
		{
			if (Authorizer != null)
    			Authorizer.Show();
		}
		
		/// <summary>
		/// Click handler for the refresh button. It runs the authorizer check on the UI thread,
		/// then refreshes the icon, which may still show the old status because both calls are
		/// queued.
		/// </summary>
		private void RefreshCurrentStatus(object sender, System.Windows.RoutedEventArgs rea)
		{
			try
			{
				if (ChartControl != null)
				{
					ChartControl.Dispatcher.InvokeAsync((() =>
					{
						if (Authorizer != null)
							Authorizer.Authorisation();
					}));
				}
			}
			catch (System.Exception){ }
			
			UpdateAuthorizationIcon();
		}

		/// <summary>
		/// Same steps as RefreshCurrentStatus; called from the data path when the server signals a
		/// denial or when access comes back.
		/// </summary>
		private async Task RefreshAuthorization()
		{
			try
			{
				if (ChartControl != null)
				{
					ChartControl.Dispatcher.InvokeAsync((() =>
					{
						if (Authorizer != null)
							Authorizer.Authorisation();
					}));
				}
			}
			catch (System.Exception){ }
			
			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Runs the authorizer check on the caller's thread without going through the dispatcher.
		/// </summary>
		private void ht()
    	{
    		if (Authorizer != null)
    			Authorizer.Authorisation();
    	}

		/// <summary>
		/// Replaces the alert toggle image: 16 px for off and 24 px for on.
		/// </summary>
		private void UpdateAlertIcon()
		{
			if (!GUI) return;
			
			if (ChartControl != null)
			{
				ChartControl.Dispatcher.InvokeAsync((() =>
				{
					try
					{
						MemoryStream stream = new MemoryStream(Convert.FromBase64String(NinjaTrader.NinjaScript.AddOns.EvraLorTools.IconNoAlert24()));
						Alert_Icon.Width = 16.0;
						Alert_Icon.Height = 16.0;
						
						if (Alert_Enabled)
						{
							stream = new MemoryStream(Convert.FromBase64String(NinjaTrader.NinjaScript.AddOns.EvraLorTools.IconAlert24()));
							Alert_Icon.Width = 24.0;
							Alert_Icon.Height = 24.0;
						}
					    
					    var ms = stream;
						System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
						image.BeginInit(); 
						image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
						image.StreamSource = ms; 
						image.EndInit();
						
						Alert_Icon.Source = image;
					}
					catch { }
				}));
			}
		}

		/// <summary>
		/// Picks the status icon: -1 uses IconRed16, 2 IconOrange16, 1 IconGreen16, and anything
		/// else, including no authorizer, IconBlue16. For -1 it also widens column 1 to 130 px (108
		/// label + 22 button) to show the denied label and refresh button; otherwise it collapses
		/// them and shows the instrument label.
		/// </summary>
		private void UpdateAuthorizationIcon()
		{
			if (!GUI) return;

			if (ChartControl != null)
			{
				ChartControl.Dispatcher.InvokeAsync((() =>
				{
					try
					{
						int Authorization = 0;
						if (Authorizer != null)
							Authorization = Authorizer.GetAuthStatus();
						
						MemoryStream stream = new MemoryStream(Convert.FromBase64String(NinjaTrader.NinjaScript.AddOns.EvraLorTools.IconBlue16()));
						
						if (Authorization == -1)
							stream = new MemoryStream(Convert.FromBase64String(NinjaTrader.NinjaScript.AddOns.EvraLorTools.IconRed16()));
						else if (Authorization == 2)
							stream = new MemoryStream(Convert.FromBase64String(NinjaTrader.NinjaScript.AddOns.EvraLorTools.IconOrange16()));
						else if (Authorization == 1)
							stream = new MemoryStream(Convert.FromBase64String(NinjaTrader.NinjaScript.AddOns.EvraLorTools.IconGreen16()));
					    
					    var ms = stream;
						System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
						image.BeginInit(); 
						image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
						image.StreamSource = ms; 
						image.EndInit();
						
						if (GUI_Panel != null)
						{
							Expiration_Icon.Source = image;
							
							if (Authorization == -1)
							{
								GUI_Indicator_Name.Content = " | #AskBid";
								GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(130d);
								Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(108d);
								Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(22d);
								Refresh_Canvas.Visibility = System.Windows.Visibility.Visible;
							}
							else
							{
								GUI_Indicator_Name.Content = IndicatorName + Get_Full_Instrument_Name(true);
								GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
								Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
								Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
								Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
							}
						}
					}
					catch (System.Exception){ }
				}));
			}
			
			// Repaint is requested at once, even though the icon change is queued on the
			// dispatcher.
			ForceRefresh();
		}
		////////////////////////////////////////////////////////////////
		// DATA VISUALISATION
		
		protected override void OnRender(NinjaTrader.Gui.Chart.ChartControl chartControl, NinjaTrader.Gui.Chart.ChartScale chartScale)
		{
			if (Bars == null || ChartControl == null)
				return;

			// For each visible bar, draws two zero-based bars at the same x: first the side with
			// the larger magnitude, then the smaller one over it, so both stay visible. The body
			// runs from y(0) to y(value), with an optional outline.
			double candleWidth = ChartControl.BarWidth-1.4;
			int shadowWidthh = shadowWidth;
			
			// Adjust shadow height
			double wickWidth = Math.Max(3, 2 + candleWidth*2  + 2*shadowWidth);
			// Drops the outline when bars are too narrow. With BarWidth 1, candleWidth is -0.4 and
			// the width is 2 - 0.8 + 2 = 3.2, which is at most 4, so the outline is removed. The
			// width is then recomputed as max(3, 1.2) = 3.
			if (wickWidth <= 4)
				shadowWidthh = 0;
				
			wickWidth = Math.Max(3, 2 + candleWidth*2  + 2*shadowWidthh);

			for (int i = ChartBars.FromIndex; i <= ChartBars.ToIndex; i++)
			{
				// Skips indexes that Displacement would push outside the primary series.
				if (i - Displacement >= 0 && i - Displacement < BarsArray[0].Count && i - Displacement >= BarsRequiredToPlot)
				{
					double open = 0;
					double high = 0;
					double low = 0;
					double close = 0;
					
					SharpDX.Direct2D1.Brush tmpBrush;
					
					// Draw the larger side first
					if (Math.Abs(Convert.ToInt64(Ask_.GetValueAt(i))) < Math.Abs(Convert.ToInt64(Bid_.GetValueAt(i))))
					{
						high = Bid_.GetValueAt(i);
						close = Bid_.GetValueAt(i);
						tmpBrush = barColorDown.ToDxBrush(RenderTarget);
	
					}
					else
					{
						high = Ask_.GetValueAt(i);
						close = Ask_.GetValueAt(i);

						tmpBrush = barColorUp.ToDxBrush(RenderTarget);
					}
	
					int xIndex = chartControl.GetXByBarIndex(ChartBars, i);
	
					int yOpen = chartScale.GetYByValue(open);
					int yHigh = chartScale.GetYByValue(high);
					int yLow = chartScale.GetYByValue(low);
					int yClose = chartScale.GetYByValue(close);
					
					// A Direct2D brush is made and disposed for each bar and each layer, because
					// DX brushes are tied to the current RenderTarget.
					var shadowBrush = (shadowColor as System.Windows.Media.Brush).ToDxBrush(RenderTarget);
					
					SharpDX.Vector2 topShadowPoint = new SharpDX.Vector2(xIndex, yHigh);
					SharpDX.Vector2 bottomShadowPoint = new SharpDX.Vector2(xIndex, yLow);
					
					if (shadowWidthh > 0)
						RenderTarget.DrawLine(topShadowPoint, bottomShadowPoint, shadowBrush, shadowWidthh);
	
					// A zero value gives equal y values, drawn as a flat line instead of an empty
					// rectangle.
					if (yClose == yOpen)			// Doji
						RenderTarget.DrawLine(
							new SharpDX.Vector2(xIndex - (float)wickWidth / 2, yClose), 
							new SharpDX.Vector2(xIndex + (float)wickWidth / 2, yClose),
							shadowBrush,
							shadowWidthh);
					else
					{
						// yOpen - yClose is negative for a positive value (screen y grows
						// downward); the outline below uses Math.Min and Math.Abs to handle both
						// signs.
						RenderTarget.FillRectangle(
							new SharpDX.RectangleF(
								xIndex - (float)wickWidth / 2-0.1f, 
								yClose, 
								(float)wickWidth-0.5f, 
								yOpen - yClose),
							tmpBrush);

						if (shadowWidthh > 0)
						RenderTarget.DrawRectangle(
							new SharpDX.RectangleF(
								xIndex - (float)wickWidth / 2 + (float)shadowWidthh/2-0.1f, 
								Math.Min(yClose, yOpen), 
								(float)wickWidth-shadowWidthh-0.5f, 
								Math.Abs(yClose - yOpen)),
							shadowBrush,
							shadowWidthh);
					}
					
					shadowBrush.Dispose();
					tmpBrush.Dispose();
					


					// Draw the smaller side on top
					open = 0;
					high = 0;
					low = 0;
					close = 0;
					
					// Picks the opposite side from the first pass, with ties going to bid here.
					if (Math.Abs(Convert.ToInt64(Ask_.GetValueAt(i))) >= Math.Abs(Convert.ToInt64(Bid_.GetValueAt(i))))
					{
						high = Bid_.GetValueAt(i);
						close = Bid_.GetValueAt(i);

						tmpBrush = barColorDown.ToDxBrush(RenderTarget);
						
					}
					else
					{
						high = Ask_.GetValueAt(i);
						close = Ask_.GetValueAt(i);

						tmpBrush = barColorUp.ToDxBrush(RenderTarget);
					}
					
					xIndex = chartControl.GetXByBarIndex(ChartBars, i);
	
					yOpen = chartScale.GetYByValue(open);
					yHigh = chartScale.GetYByValue(high);
					yLow = chartScale.GetYByValue(low);
					yClose = chartScale.GetYByValue(close);
					
					shadowBrush = (shadowColor as System.Windows.Media.Brush).ToDxBrush(RenderTarget);
					
					topShadowPoint = new SharpDX.Vector2(xIndex, yHigh);
					bottomShadowPoint = new SharpDX.Vector2(xIndex, yLow);
					
					if (shadowWidthh > 0)
						RenderTarget.DrawLine(topShadowPoint, bottomShadowPoint, shadowBrush, shadowWidthh);
	
					if (yClose == yOpen)			// Doji
						RenderTarget.DrawLine(
							new SharpDX.Vector2(xIndex - (float)wickWidth / 2, yClose), 
							new SharpDX.Vector2(xIndex + (float)wickWidth / 2, yClose),
							shadowBrush,
							shadowWidthh);
					else
					{
						RenderTarget.FillRectangle(
							new SharpDX.RectangleF(
								xIndex - (float)wickWidth / 2-0.1f, 
								yOpen, 
								(float)wickWidth-0.5f, 
								yClose - yOpen),
							tmpBrush);

						if (shadowWidth > 0)
						RenderTarget.DrawRectangle(
							new SharpDX.RectangleF(
								xIndex - (float)wickWidth / 2 + (float)shadowWidthh/2-0.1f, 
								Math.Min(yClose, yOpen), 
								(float)wickWidth - shadowWidth-0.5f, 
								Math.Abs(yClose - yOpen)),
							shadowBrush,
							shadowWidthh);
					}
					
					shadowBrush.Dispose();
					tmpBrush.Dispose();

				}
			}
		}
		
		/// <summary>
		/// Scales the panel to the visible ask and bid values plus a pixel margin. With a 400 px
		/// panel the margin is 30 - 20 = 10 px, and a range 0..2000 is 5 units per px, giving a max
		/// of 2050 and min 0. All-negative data caps at the margin above 0, and mixed signs give a
		/// range symmetric about zero.
		/// </summary>
		public override void OnCalculateMinMax()
		{
			double minValue = double.MaxValue;
			double maxValue = double.MinValue;

			for (int i = ChartBars.FromIndex; i <= ChartBars.ToIndex; i++)
			{
				var high = Math.Max(Ask_.GetValueAt(i), Bid_.GetValueAt(i));
				var low = Math.Min(Ask_.GetValueAt(i), Bid_.GetValueAt(i));

				minValue = Math.Min(minValue, low);
				maxValue = Math.Max(maxValue, high);
			}
			
			double cpPixelPriceRatio = 0;
			double panelHeight = 0;
			// ChartPanel may not be ready; with height 0 the scale is left unchanged.
			try
			{
				panelHeight = ChartPanel.H;
				cpPixelPriceRatio = (maxValue - minValue) / panelHeight;
			}
			catch { }
			
			if (panelHeight > 0)
			{
				double scale = 30 - (panelHeight * 0.05);
				// Panels taller than 600 px get no margin.
				if (scale < 0) scale = 0;
			
				if (minValue >= 0 && maxValue >= 0)
				{
					MaxValue = (maxValue + (scale * cpPixelPriceRatio));
					MinValue = 0;
				}
				else if (minValue < 0 && maxValue < 0)
				{
					MaxValue = 0 + (scale * cpPixelPriceRatio);
					MinValue = minValue;
				}
				else
				{
					MaxValue = Math.Max(Math.Abs(maxValue), Math.Abs(minValue)) + (scale * cpPixelPriceRatio);
					MinValue = MaxValue * -1;
				}
			}
		}
	}
}
#endregion
