/*
 * Draws per-bar trade delta in its own NinjaTrader panel. The data is minute volume and delta
 * fetched over HTTP, topped up with live current- and previous-minute figures read through
 * GetOnlineData. A 250 ms timer drives the work: it syncs the draggable alert lines, then runs
 * IndicatorBuild in the data context. Every 15 seconds IndicatorBuild starts Send_Query, whose
 * response is stored under Receive_Object and parsed by GetData into VolumeData and DeltaData
 * keyed by minute. IndicatorBuild then sums those minutes per chart bar, merges the live minutes,
 * writes the two plot series and raises sound alerts. OnRender and OnCalculateMinMax draw the
 * series as bars on a scale symmetric around zero, and a small WPF toolbar shows authorization
 * status and toggles alerts.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;				// concurrent bag
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;									// WebClient Timeout
using System.Net.NetworkInformation;
using System.Net.Http;								// Post Data
using System.Security.Cryptography;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Effects;					// Border Shadow
using System.Xml.Serialization;

using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.NinjaScript.DrawingTools;
using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;
#endregion

//This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	/// <summary>
	/// Work is spread over three contexts: the timer thread, the code that resumes after each HTTP
	/// await in Send_Query, and the chart dispatcher for WPF. Receive_Object is taken by the parse
	/// in GetData, by the live-minute update in ProcessOnlineData and by the bar loop in
	/// IndicatorBuild, so that loop reads stored minutes and live fields between those updates.
	/// </summary>
	public class EvraLorDelta : Indicator
	{
		#region Variables
		/// <summary>
		/// Toolbar label text; UpdateAuthorizationIcon appends the instrument label to it unless
		/// access is denied, in which case a shorter name is shown.
		/// </summary>
		private const string IndicatorName 					= "#Delta";
		private const string PoweredByEvraLorCom 		= " (powered by Evralor.example)";
		
		// Send/Get Data
		private int UpdateFreq 								= 15; 					// send query to server every x seconds
		/// <summary>
		/// Earliest time the next server query may start. IndicatorBuild compares it with
		/// DateTime.Now and pushes it UpdateFreq seconds ahead each time it fires. DefaultValues
		/// sets it to now so the first build queries at once.
		/// </summary>
		private DateTime myUpdateTime 						= DateTime.MinValue; 	// internal :  time when we are ready to send data to server
		/// <summary>
		/// Set by Send_Query before its first await and cleared after the response is stored;
		/// SetData returns early while it is true unless CancelPreviousRequests is passed.
		/// </summary>
		private bool query_in_progress 						= false;				// internal : query in progress
		/// <summary>
		/// Number of bars, counted back from the newest, that the next IndicatorBuild pass
		/// recomputes. DataLoaded and every alert-threshold change set it to ChartBars.Count for a
		/// full pass. Once one of the last three bars receives volume it drops to 3, so later
		/// passes only touch bars 0 to 2. Example: with 5000 bars the first pass walks bars-ago
		/// 4999 down to 0.
		/// </summary>
		private int last_counted_bar						= 0;
		/// <summary>
		/// Open time of the bar three back, recorded once recent data arrives and sent to the
		/// server as lastloaded; until then it stays DateTime.MinValue.
		/// </summary>
		private DateTime last_loaded						= DateTime.MinValue;
		/// <summary>
		/// Sent unchanged as the mtgmt query parameter.
		/// </summary>
		private string NinjaTrader_GMT						= "AUTO";
		/// <summary>
		/// Minute volume from the server, keyed by the parsed row time and kept in key order.
		/// GetData writes this and DeltaData together, so a key present here is also present there,
		/// which the 1-minute lookup in IndicatorBuild relies on.
		/// </summary>
		private SortedDictionary<DateTime, long> VolumeData = new SortedDictionary<DateTime, long>(); // real trades
		/// <summary>
		/// Delta per minute, stored with the sign already flipped when ReverseChart is on.
		/// </summary>
		private SortedDictionary<DateTime, long> DeltaData 	= new SortedDictionary<DateTime, long>(); // delta real trades
		/// <summary>
		/// Positive alert threshold: a bar's DeltaPositive must exceed it. DrawAlertLine and the
		/// timer keep it at 1 or more, and it is re-read from Alert_Line1's price before each
		/// comparison.
		/// </summary>
		private int Alert_Size1								= 0;
		/// <summary>
		/// Negative threshold mirroring Alert_Size1: a bar's DeltaNegative must fall below it, and
		/// it is held at -1 or less.
		/// </summary>
		private int Alert_Size2								= 0;
		/// <summary>
		/// Per bar tag, the number of plays so far plus one; an entry of 4 stops further plays. It
		/// is removed together with PlayAlert once the bar drops back inside both thresholds, which
		/// re-arms the alert.
		/// </summary>
		private Dictionary<string, int> AlertTrigger 		= new Dictionary<string, int>();
		/// <summary>
		/// Per bar tag, the time the sound last played, used to space plays more than 10 seconds
		/// apart.
		/// </summary>
		private Dictionary<string, DateTime> PlayAlert 		= new Dictionary<string, DateTime>();
		private HorizontalLine Alert_Line1;
		private HorizontalLine Alert_Line2;
		/// <summary>
		/// Server offset in whole hours, read from the bracketed number in the response header.
		/// ProcessOnlineData adds 3600 seconds per hour to the live Unix timestamps so they line up
		/// with the row times.
		/// </summary>
		private int GMT;
		/// <summary>
		/// Becomes true at the first header that has a bracketed offset. Headers after that are
		/// ignored, so the instrument code and offset stay fixed from then on.
		/// </summary>
		private bool GMT_SET;
		private bool ready_to_fetch;
		private int evralor_clientid;
		/// <summary>
		/// Days of history requested with each query as the days parameter; fixed in DataLoaded.
		/// </summary>
		private int history_length;
		
		// global acessable data - set by foreground and background threads
		private string EvraLor_Instrument				= "";					// the current tradingsymbol we are using
		private DateTime LoadMore_Time						= DateTime.MinValue;	// time from where we load data
		/// <summary>
		/// Lock shared by the HTTP continuation, GetData, ProcessOnlineData and the IndicatorBuild
		/// bar loop.
		/// </summary>
		private object Receive_Object						= new object();			// lock for receive object
		/// <summary>
		/// Raw text of the last response, handed from Send_Query to GetData and emptied once
		/// parsed; it stays empty when the request fails.
		/// </summary>
		private string Received_Data						= "";					// all the data that was received
		
		// GUI variables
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
		private bool Alert_Enabled							= false;
				
		// Name for Dictionary
		private string evralor_client					= "CDPA0000";
		/// <summary>
		/// Starts true, so the first valid response triggers an authorization refresh in GetData;
		/// every response starting with 'alert' sets it again.
		/// </summary>
		private bool got_access_denied  					= true;
		/// <summary>
		/// Copy of the Gui parameter taken in DataLoaded; when false, BuildGUI and both icon
		/// updaters return without touching WPF.
		/// </summary>
		private bool GUI									= true;
		
		// Online
		private string current_min_time						= "";
		/// <summary>
		/// Live figures for the minute in progress. current_min_time holds its time formatted as
		/// dd.MM.yyyy HH:mm and is empty until ProcessOnlineData reads a valid line.
		/// </summary>
		private long current_min_volume						= 0;
		private long current_min_delta						= 0;
		/// <summary>
		/// Live figures for the minute before it, in the same format.
		/// </summary>
		private string prev_min_time						= "";
		private long prev_min_volume						= 0;
		private long prev_min_delta						    = 0;
		/// <summary>
		/// Values from the server's '*' row: the tag of the bar it last counted, the minute inside
		/// that bar it last saw, and that minute's volume and delta. IndicatorBuild subtracts
		/// lastknowndelta before adding the fresher live value for the same minute.
		/// </summary>
		private string lastknowntime						= "";
		private string lastknownminute						= "";
		private long lastknownvolume						= 0;
		private long lastknowndelta							= 0;
		
		// private
		private HttpClient Client 							= new HttpClient();
		
		// Authorizator
		private EvraLor_Authorizer Authorizer;
		private const string MASTER_HOST 					= "relay.evralor.example";
		private const int MASTER_PORT						= 25500;
		// Callback Timer		
		private System.Timers.Timer myTimer;
		/// <summary>
		/// Fill for bars below zero. The brush properties near the end expose these colors, and
		/// their string twins persist them.
		/// </summary>
		private Brush barColorDown													= Brushes.Red;
		private Brush barColorUp													= Brushes.LimeGreen;
		private Brush shadowColor													= new SolidColorBrush(Color.FromRgb(34, 34, 34));
		/// <summary>
		/// Wick and outline width in pixels (0 to 2); OnRender drops it to 0 when bars are too
		/// narrow.
		/// </summary>
		private int													shadowWidth 	= 1;
		private Pen shadowPen 														= null;
		// Input Variables
		private ChartFutures NinjaTraderInstrument 									= ChartFutures.AUTO;
		
		#endregion
		
		#region OnStateChange()
		/// <summary>
		/// Runs once per state. SetDefaults sets parameter defaults and the two plots. Configure
		/// resets state and builds the client id. DataLoaded starts the timer and GUI. Terminated
		/// removes lines, data, the HTTP client, the GUI and the timer.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description									= "Market Data by EvraLor.example";
				Name										= "EvraLor #Delta";
				Calculate									= Calculate.OnBarClose;
				IsOverlay									= false;
				BarsRequiredToPlot							= 0;
				DisplayInDataBox							= true;
				DrawOnPricePanel							= true;
				DrawHorizontalGridLines						= true;
				DrawVerticalGridLines						= true;
				PaintPriceMarkers							= true;
				ScaleJustification							= NinjaTrader.Gui.Chart.ScaleJustification.Right;
				IsSuspendedWhileInactive					= false;
				
				// Defaults Parameters
				Days_in_History								= 0;
				Alert_File									= "Alert2";
				AlertSize									= 0;							// initial value
				
				Gui											= true;
				ReverseChart								= false;
				// Plot order must stay positive then negative, because the DeltaPositive and
				// DeltaNegative properties read Values[0] and Values[1].
				AddPlot(Brushes.LimeGreen, "DeltaPositive");
				AddPlot(Brushes.Red, "DeltaNegative");
			}
			else if (State == State.Configure)
			{
				// Runs before evralor_client is rebuilt below, so the alert-line tags it removes
				// use the earlier id.
				DefaultValues();
				
				// send server unique value for client - so we not receive other data by chance
				evralor_client 						= "CDPA" + Get_EvraLor_Client_ID(); // max length EvraLor->SendQUERY (client=...)
			}
			else if (State == State.Terminated)
			{
				try {
					// Alert lines are tagged with the client id, so each instance removes only its
					// own; errors from removal are ignored.
					RemoveDrawObject($"EvraLor_Alert1_{evralor_client}");
					RemoveDrawObject($"EvraLor_Alert2_{evralor_client}");
				} catch {}
				VolumeData.Clear();
				DeltaData.Clear();
				Client.Dispose();
				DisposeGUI();
				// Unhooking Elapsed and dropping the reference stops further ticks from reaching
				// TimerEventProcessor.
				if (myTimer != null) {
					myTimer.Enabled 						= false;
					myTimer.Elapsed 						-= TimerEventProcessor;
					myTimer = null;
				}
			}
			else if (State == State.DataLoaded)
			{
				// construct a new timer - sending queries and receiving data
				myTimer 									= new System.Timers.Timer(250); // millisec.
				// Elapsed fires on a thread-pool thread every 250 ms, not on the chart's thread.
				// This is why TimerEventProcessor hands the build to TriggerCustomEvent.
				myTimer.Elapsed 							+= TimerEventProcessor;
				myTimer.Enabled 							= true;

				// GUI must be set before BuildGUI, which returns at once when it is false.
				GUI											= Gui;
				DefaultValues();
				BuildGUI();
				// Full first pass: IndicatorBuild walks every loaded bar until recent data shrinks
				// the window to three.
				last_counted_bar							= ChartBars != null ? ChartBars.Count : 0;
				
				// History Length in Days
				if (Days_in_History == 0) {
					// The default history spans the chart: whole days since the first bar, plus 2.
					// Example: a first bar 30 days and 10 hours ago gives 30 + 2 = 32 days.
					history_length							= (DateTime.Now - Time.GetValueAt(0)).Days + 2;
				} else {
					history_length							= Days_in_History;
				}
		        
				// We will store the Lines to global variables, so we just draw lines, lines will automatic store in variables
				// This is way faster because the line-save part is removed and we only update existing lines.
				if (AlertSize != 0) {
					// A nonzero AlertSize turns alerts on at start with a symmetric pair; 500
					// gives thresholds 500 and -500. The lines themselves are drawn on the first
					// timer tick, because Alert_Line1 is still null.
					Alert_Enabled							= true;
					Alert_Size1								= Math.Abs(AlertSize);
					Alert_Size2								= Math.Abs(AlertSize) * -1;
				}
			}
		}
		#endregion

		#region Images
		/// <summary>
		/// Builds the toolbar label from the instrument code the server reported. The checks run in
		/// order and later ones override earlier ones. A known code gets its label, ReverseChart
		/// prefixes '↕', and four currency futures are relabelled as the inverted pair. 'N/A' shows
		/// No Data, an unknown non-empty code shows as '#' plus the code, and any code containing
		/// 'Alert' shows ACCESS DENIED. An empty code stays 'Loading...'. With res false the result
		/// is always an empty string.
		/// </summary>
		private string Get_Full_Instrument_Name(bool res = true)
		{
			string instrument = "Loading...";
			if (EvraLor_Instrument == "6A") { instrument = "#6A AUD/USD"; }
			if (EvraLor_Instrument == "6B") { instrument = "#6B GBP/USD"; }
			if (EvraLor_Instrument == "6C") { instrument = "#6C CAD/USD"; }
			if (EvraLor_Instrument == "6E") { instrument = "#6E EUR/USD"; }
			if (EvraLor_Instrument == "6J") { instrument = "#6J JPY/USD"; }
			if (EvraLor_Instrument == "6S") { instrument = "#6S CHF/USD"; }
			if (EvraLor_Instrument == "6N") { instrument = "#6N NZD/USD"; }
			if (EvraLor_Instrument == "6M") { instrument = "#6M MXN/USD"; }
			if (EvraLor_Instrument == "FDAX") { instrument = "#FDAX Dax40"; }
			if (EvraLor_Instrument == "BRN") { instrument = "#BRN Brent Oil"; }
			if (EvraLor_Instrument == "CL") { instrument = "#CL Crude Oil"; }
			if (EvraLor_Instrument == "GC") { instrument = "#GC Gold (XAU/USD)"; }
			if (EvraLor_Instrument == "ES") { instrument = "#ES S&P500"; }
			if (EvraLor_Instrument == "NQ") { instrument = "#NQ Nasdaq100"; }
			if (EvraLor_Instrument == "MNQ") { instrument = "#MNQ Micro Nasdaq"; }
			if (EvraLor_Instrument == "YM") { instrument = "#YM Dow Jones"; }
			if (EvraLor_Instrument == "DX") { instrument = "#DX Dollar Index"; }
			if (EvraLor_Instrument == "ZB") { instrument = "#ZB US Bonds"; }
			if (EvraLor_Instrument == "NG") { instrument = "#NG Natural Gas"; }
			if (EvraLor_Instrument == "SI") { instrument = "#SI Silver (XAG/USD)"; }
			if (EvraLor_Instrument == "HG") { instrument = "#HG Copper"; }
			if (EvraLor_Instrument == "ZW") { instrument = "#ZW Wheat"; }
			if (EvraLor_Instrument == "BTC") { instrument = "#BTC Bitcoin"; }
			if (EvraLor_Instrument == "RI") { instrument = "#RI RTS Index"; }
			if (EvraLor_Instrument == "ETH") { instrument = "#ETH Etherium"; }
			if (EvraLor_Instrument == "FESX") { instrument = "#FESX EuroStoxx"; }
			if (EvraLor_Instrument == "NIFTY") { instrument = "#NIFTY NSE Index"; }
			if (EvraLor_Instrument == "BANKNIFTY") { instrument = "#BANKNIFTY NSE Index"; }
			if (EvraLor_Instrument == "RTY") { instrument = "#RTY Russel 2000"; }
			if (EvraLor_Instrument == "WIN") { instrument = "#WIN iBovespa Index"; }
			if (EvraLor_Instrument == "WDO") { instrument = "#WDO USD/BRL"; }
			// Runs before the four overrides below, which replace the whole label instead of
			// prefixing it.
			if (ReverseChart == true && instrument != "Loading...") { instrument = "↕ " + instrument; }
			if (EvraLor_Instrument == "6C" && ReverseChart == true) { instrument = "↕ #6C as USD/CAD"; }
			if (EvraLor_Instrument == "6J" && ReverseChart == true) { instrument = "↕ #6J as USD/JPY"; }
			if (EvraLor_Instrument == "6S" && ReverseChart == true) { instrument = "↕ #6S as USD/CHF"; }
			if (EvraLor_Instrument == "6M" && ReverseChart == true) { instrument = "↕ #6M as USD/MXN"; }
			if (EvraLor_Instrument == "N/A") { instrument = "No Data"; }
			if (instrument == "Loading..." && EvraLor_Instrument != "") {
				// Just Load the Instrument that was on another foregroud until the right instrument has been received
				instrument = "#" + EvraLor_Instrument;
			}
			if (EvraLor_Instrument.Contains("Alert")) { instrument = "ACCESS DENIED"; }
			// With res true, 'ES' becomes '   [ #ES S&P500 ] ', padded so it sits after
			// IndicatorName in the toolbar.
			if (res == true) {
				return "   [ " + instrument + " ] ";
			} else {
				return "";
			}
		}
		#endregion
		
		#region Set Default Variables

		/// <summary>
		/// Resets fetch timing, the stored minute data, the reported instrument and all live-minute
		/// fields, so the next pass starts from an empty store. It also sets a 30-second HTTP
		/// timeout, removes this instance's alert lines and, when a chart exists, creates the
		/// authorizer on the dispatcher if there is none yet. GMT_SET, GMT, the alert dictionaries
		/// and the alert thresholds are left as they are.
		/// </summary>
		protected void DefaultValues()
		{
			last_counted_bar 		= 0;
			
			// Default quote message sending interval
			myUpdateTime 			= DateTime.Now;

			// reset data store - just to keep it tight
			VolumeData.Clear();
			DeltaData.Clear();
			query_in_progress 		= false;

			// global data variables
			EvraLor_Instrument	= "";
			current_min_time 		= "";
			current_min_volume 		= 0;
			current_min_delta 		= 0;
			prev_min_time 			= "";
			prev_min_volume 		= 0;
			prev_min_delta 			= 0;
			lastknowntime 			= "";
			lastknownminute 		= "";
			lastknownvolume 		= 0;
			lastknowndelta 			= 0;
			
			// Timeout for Request
			Client.Timeout 			= TimeSpan.FromSeconds(30);

			// We want no AlertLines
			try {
				RemoveDrawObject($"EvraLor_Alert1_{evralor_client}");
				RemoveDrawObject($"EvraLor_Alert2_{evralor_client}");
			} catch {}

			// open Authorizer Form
			if (ChartControl != null) {
				if (Authorizer == null) {
					// The authorizer is built on the UI thread because it owns a window. An
					// exception leaves Authorizer null, and a later DefaultValues call with a
					// chart tries again.
					this.Dispatcher.InvokeAsync((System.Action)(() =>
					{
						try {
							Authorizer = new EvraLor_Authorizer();
						} catch {}
				    }));
				}
			}
	    }
		#endregion

		// This timer handles events for our Indicator
		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			
			// our line positions changed by mouse GUI?
			if (Alert_Enabled) {
				
				// The Alert Line were not created until this time, so re-add them
				if (Alert_Line1 == null || Alert_Line2 == null) {
					// Lines are drawn lazily here when alerts are on but the lines are missing,
					// for example after AlertSize enabled alerts in DataLoaded.
					DrawAlertLine();
				}
				
				// Adjust line 1?
				if (DrawObjects[Alert_Line1.Name] != null) {
					// Only a horizontal line in this indicator's own panel is synced; the user may
					// have dragged it, so its current price is copied into Alert_Line1.
					if (DrawObjects[Alert_Line1.Name] is HorizontalLine && DrawObjects[Alert_Line1.Name].ChartPanel.PanelIndex == ChartPanel.PanelIndex) {
						HorizontalLine tempLine1 = (HorizontalLine) DrawObjects[$"EvraLor_Alert1_{evralor_client}"];
						double LinePrice1 = tempLine1.StartAnchor.Price;
						if (Alert_Line1.StartAnchor.Price != LinePrice1) {
							Alert_Line1.StartAnchor.Price	= LinePrice1;
						}
						// A positive line dragged below 1 is pushed back. DrawAlertLine redraws at
						// Alert_Size1, which still holds the last accepted threshold (at least 1),
						// and rebinds Alert_Line1.
						if (Alert_Line1.StartAnchor.Price < 1) {
							Alert_Line1.StartAnchor.Price	= 1;               
							DrawAlertLine();
						}
					}
				}
				
				// Adjust line 2?
				if (DrawObjects[Alert_Line2.Name] != null) {
					if (DrawObjects[Alert_Line2.Name] is HorizontalLine && DrawObjects[Alert_Line2.Name].ChartPanel.PanelIndex == ChartPanel.PanelIndex) {
						HorizontalLine tempLine2 = (HorizontalLine) DrawObjects[$"EvraLor_Alert2_{evralor_client}"];
						double LinePrice2 = tempLine2.StartAnchor.Price;
						if (Alert_Line2.StartAnchor.Price != LinePrice2) {
							Alert_Line2.StartAnchor.Price 	= LinePrice2;
						}
						// Mirror rule for the negative line: a line dragged above -1 is redrawn at
						// the last accepted negative threshold.
						if (Alert_Line2.StartAnchor.Price > -1) {
							Alert_Line2.StartAnchor.Price 	= -1;
							DrawAlertLine();
						}
					}
				}
				
				// Adjust Start Size from custom lines, so we count again and update immediately
				if (Alert_Size1 != (int) Alert_Line1.StartAnchor.Price || Alert_Size2 != (int) Alert_Line2.StartAnchor.Price) {
				
					// Casting truncates toward zero, so a line at 812.7 gives 812 and one at
					// -812.7 gives -812. Setting last_counted_bar to the full count makes the next
					// build re-check every bar against the new thresholds.
					Alert_Size1								= (int) Alert_Line1.StartAnchor.Price;
					if (Alert_Size1 < 1) {
						Alert_Size1 = 1;
						Alert_Line1.StartAnchor.Price 		= 1;
					}
					Alert_Size2								= (int) Alert_Line2.StartAnchor.Price;
					if (Alert_Size2 > -1) {
						Alert_Size2 = -1;
						Alert_Line2.StartAnchor.Price 		= -1;
					}
					last_counted_bar						= ChartBars.Count;
				}
			}
						
            // TriggerCustomEvent runs the build in the indicator's data context, so Time[], the
            // plot series and bars-ago indexes refer to the chart's bars. Any exception inside is
            // discarded, so a failing pass is simply tried again on the next tick.
            TriggerCustomEvent(o => 
			{
				try {
					IndicatorBuild();
				} catch {}
            }, null);
			
			// Repaints the chart on every tick, four times a second, whether or not values
			// changed.
			ForceRefresh();
		} // Timer Event
				
		/// <summary>
		/// Each call may start a server query, then pulls live minutes, then, under Receive_Object,
		/// recomputes the last last_counted_bar bars from oldest to newest. For each bar it sums
		/// the minutes inside [open, close) and writes the delta to DeltaPositive or DeltaNegative.
		/// It merges live figures into the bar the server counted last, fills the forming bar from
		/// live data when the server has nothing for it, and checks the alert thresholds.
		/// </summary>
		protected void IndicatorBuild()
		{
			
			// Load Server Data
			ready_to_fetch = (myUpdateTime <= DateTime.Now);
			// SetData is not awaited. Send_Query runs synchronously up to its first await, so
			// query_in_progress is already set when this returns, and the response is parsed after
			// the request completes. GetOnline below has no await, so it finishes before the loop
			// takes the lock.
			if (ready_to_fetch) {
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				SetData();
			}

			// Get Data that is online
			GetOnline();
			
			// Now create indicator
			lock(Receive_Object)
			{
				// Count
				for (int i = last_counted_bar; i > 0; i--)
				{
					
					// Count Backwards
					int bar				= (i - 1);
					
					// Taginfo for Data
					string tagname		= (Time[bar].AddMinutes((Period() * -1))).ToString("dd.MM.yyyy HH:mm");
				
					// Open / Close Time for Bar
					DateTime opentime	= Time[bar].AddMinutes((Period() * -1));
					// Bar open is derived by subtracting Period() minutes, so only time-based bars
					// line up. A 5-minute bar stamped 10:05 opens at 10:00, and tagname is that
					// open time in dd.MM.yyyy HH:mm, the same format as server rows and live
					// minutes.
					DateTime closetime	= Time[bar];
					
					// Get Data
					long volume 		= 0;
					long delta		 	= 0;
					// On 1-minute charts the open time is the only key in range, so a direct
					// lookup replaces the scan. DeltaData is read without a check because GetData
					// stores both keys together.
					if (Period() == 1) {
						// For 1 min-Charts we load the data directly to avoid overhead
						if (VolumeData.ContainsKey(opentime)) {
							volume 		= (long) VolumeData[opentime];
							delta 		= (long) DeltaData[opentime];
						}
					} else {
						// For the others always sum it up
						try {
							// Larger periods sum every stored minute with open ≤ key < close, for
							// example minutes 10:00 to 10:04 for the bar stamped 10:05. Each sum
							// enumerates the whole dictionary, once per bar in the window.
							volume = (
								from kvp in VolumeData
								where kvp.Key >= opentime && kvp.Key < closetime
								select kvp.Value).Sum(o => o);
							delta = (
								from kvp in DeltaData
								where kvp.Key >= opentime && kvp.Key < closetime
								select kvp.Value).Sum(o => o);
						} catch {}
					}
					
					// Now set all the data
					var volumeEqu		= volume > 0;
					// A bar is only written when the server reported volume for it. With zero
					// volume its plots keep what they held, except bar 0, which is filled from
					// live data below.
					if (volumeEqu) {
						// Every write follows one pattern: the positive plot gets max(delta, 0)
						// and the negative plot min(delta, 0). A side is only written when the new
						// value belongs there or when it holds a nonzero value that must be
						// cleared. Example: delta -40 sets DeltaNegative to -40 and touches
						// DeltaPositive only if it was nonzero, setting it to 0.
						if (DeltaPositive[bar] != 0 || delta >= 0) {
							DeltaPositive[bar] 	= delta >= 0 ? delta : 0;
						}
						if (DeltaNegative[bar] != 0 || delta <  0) {
							DeltaNegative[bar] 	= delta >= 0 ? 0 : delta;
						}

						// We have good history, tell UI that we know this data
						if (bar < 3) {
							// Data for one of the last three bars shrinks later passes to bars 0
							// to 2 and moves last_loaded, the lastloaded value sent with each
							// query, to the open of the bar three back.
							last_counted_bar	= 3;
							last_loaded 		= Time[3].AddMinutes(Period() * -1);
						}

						// Compatible with all Charts since Volume is not near candle close
						if (tagname == lastknowntime && current_min_time != "") {
							// This bar contains the server's last counted minute. Its total is
							// corrected with the fresher live minute values. The minute is matched
							// by time rather than by bar close, so this works for any period.
							try {
								DateTime ll = DateTime.ParseExact(lastknowntime, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
								DateTime lm = DateTime.ParseExact(lastknownminute, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
								DateTime cm = DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
								DateTime pm = DateTime.ParseExact(prev_min_time, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
								
								// check if last candle was recurring - add additional stored vol
								if (lm == pm) {
									// The server's last minute is now the live previous minute, so
									// its old delta is swapped for prev_min_delta. The live
									// current minute is added too when it falls before this bar's
									// close. Example on a 5-minute bar 10:00-10:05: a server total
									// of 300 that includes 50 for 10:02, with live 10:02 = 80 and
									// 10:03 = 20, gives 300 - 50 + 80 = 330, then 350.
									delta 				= delta - lastknowndelta + prev_min_delta;
									if (DeltaPositive[bar] != 0 || delta >= 0) {
										DeltaPositive[bar] 	= delta >= 0 ? delta : 0;
									}
									if (DeltaNegative[bar] != 0 || delta <  0) {
										DeltaNegative[bar] 	= delta >= 0 ? 0 : delta;
								}
									if (cm < closetime) {
										delta 				+= current_min_delta;
										if (DeltaPositive[bar] != 0 || delta >= 0) {
											DeltaPositive[bar] 	= delta >= 0 ? delta : 0;
										}
										if (DeltaNegative[bar] != 0 || delta <  0) {
											DeltaNegative[bar] 	= delta >= 0 ? 0 : delta;
										}
									}
								}
								
								// check if last candle is current minute
								if (lm == cm) {
									// The server's last minute is the live current minute, so only
									// that minute is swapped: for example 300 - 50 +
									// current_min_delta.
									delta 					= delta - lastknowndelta + current_min_delta;
									if (DeltaPositive[bar] != 0 || delta >= 0) {
										DeltaPositive[bar] 	= delta >= 0 ? delta : 0;
									}
									if (DeltaNegative[bar] != 0 || delta <  0) {
										DeltaNegative[bar] 	= delta >= 0 ? 0 : delta;
									}
								}		
								
								// Set to zero (auto removing)
								if (DeltaPositive[bar] == 0 && DeltaNegative[bar] != 0) {
									// Reset clears the slot so it no longer counts as a set value.
									// A bar with delta exactly 0 keeps DeltaPositive at 0 and
									// resets DeltaNegative.
									DeltaPositive.Reset(bar);
								}
								if (DeltaNegative[bar] == 0) {
									DeltaNegative.Reset(bar);
								}
								
							} catch {}
						}
						
						// Alert on Changes
						if (Alert_Enabled) {
							
							// Thresholds are re-read from the lines on every bar, so a dragged
							// line takes effect in the same pass.
							if (Alert_Line1 == null || Alert_Line2 == null) {
								DrawAlertLine();
							}
							
							Alert_Size1 				= (int) Alert_Line1.StartAnchor.Price;
							Alert_Size2 				= (int) Alert_Line2.StartAnchor.Price;
							
							// Only the forming bar (bar 0) sounds. An older bar beyond a threshold
							// neither plays nor clears its entries. Any bar back inside both
							// thresholds drops its entries, so it can alert again later.
							if (DeltaPositive[bar] > Alert_Size1 || DeltaNegative[bar] < Alert_Size2) {
								if (bar == 0) {
									Alert(tagname);
								}
							} else {
								if (AlertTrigger.ContainsKey(tagname)) {
									try {
										PlayAlert.Remove(tagname);
										AlertTrigger.Remove(tagname);
									} catch {}
								}
							}
						}
					}
					
					// The forming bar with no server volume yet is built from the live figures
					// only. While current_min_time is empty the parse throws, and the catch skips
					// the whole block, including alerts.
					if (bar == 0) {
						if (!volumeEqu) {
	
							try {
								DateTime cm = DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);

								// Current Minute (Add stored Volume from previous Minute)
								if (tagname == prev_min_time) {
									// This bar opened in the live previous minute. It starts from
									// prev_min_delta and adds current_min_delta when the current
									// minute is before the bar's close. Example: a 5-minute bar
									// opened at 10:00 with live minutes 10:00 = 30 and 10:01 = -10
									// shows 20.
									delta					= prev_min_delta;
									if (DeltaPositive[bar] != 0 || delta >= 0) {
												DeltaPositive[bar] 	= delta >= 0 ? delta : 0;
									}
									if (DeltaNegative[bar] != 0 || delta <  0) {
										DeltaNegative[bar] 	= delta >= 0 ? 0 : delta;
									}

									if (cm < Time[bar]) {
										delta				+= current_min_delta;
										if (DeltaPositive[bar] != 0 || delta >= 0) {
											DeltaPositive[bar] 	= delta >= 0 ? delta : 0;
										}
										if (DeltaNegative[bar] != 0 || delta <  0) {
											DeltaNegative[bar] 	= delta >= 0 ? 0 : delta;
										}
									}
								}
								// Current Minute
								if (tagname == current_min_time) {
									// This bar opened in the live current minute and holds only
									// that minute's delta; on a 1-minute chart this is how the
									// newest bar is filled.
									delta 					= current_min_delta;
									if (DeltaPositive[bar] != 0 || delta >= 0) {
										DeltaPositive[bar] 	= delta >= 0 ? delta : 0;
									}
									if (DeltaNegative[bar] != 0 || delta <  0) {
										DeltaNegative[bar] 	= delta >= 0 ? 0 : delta;
									}
								}
								
								// Alert on Changes
								if (Alert_Enabled) {
					
									if (Alert_Line1 == null || Alert_Line2 == null) {
										DrawAlertLine();
									}
									
									Alert_Size1 				= (int) Alert_Line1.StartAnchor.Price;
									Alert_Size2 				= (int) Alert_Line2.StartAnchor.Price;
									
									if (DeltaPositive[bar] > Alert_Size1 || DeltaNegative[bar] < Alert_Size2) {
										if (bar == 0) {
											Alert(tagname);
										}
									} else {
										if (AlertTrigger.ContainsKey(tagname)) {
											try {
												PlayAlert.Remove(tagname);
												AlertTrigger.Remove(tagname);
											} catch {}
										}
									}
								}

								// Set to zero (auto removing)
								if (DeltaPositive[bar] == 0 && DeltaNegative[bar] != 0) {
									DeltaPositive.Reset(bar);
								}
								if (DeltaNegative[bar] == 0) {
									DeltaNegative.Reset(bar);
								}
								
							} catch {}
						}
					}
				} // EOF BAR LOOP
			} // Lock
		} // EOF Build
		
		// Alert on Change once
		private void Alert(string key)
		{
			// create entry
			if (!AlertTrigger.ContainsKey(key)) {
				// The key is the bar's tag, so each new bar starts its own count. The first
				// sighting stores 1 and each play adds 1, so plays happen at counts 1, 2 and 3 and
				// stop at 4. Because this is called every 250 ms while the bar is over a
				// threshold, the plays land at about 0 s, just after 10 s and just after 20 s.
				AlertTrigger[key] 		= 1;
			}
			
			// play alert at most three times for this candle
			if (AlertTrigger[key] <= 3) {
				DateTime PlayAlertTime	= DateTime.MinValue;
				
				// Gather last time alert played for this candle
				if (PlayAlert.ContainsKey(key)) {
					PlayAlertTime				= PlayAlert[key];
				}
				
				// replay alert every 10 sec.
				if ((DateTime.Now - PlayAlertTime).TotalSeconds > 10) {
					PlayAlert[key] 			= DateTime.Now;
				
					// count runs for this candle
					AlertTrigger[key] 		+= 1;
				
					// Play the Alert
					try {
						// The file is looked up by name in the sounds folder of the install
						// directory, so Alert_File 'Alert2' resolves to sounds\Alert2.wav; a
						// failure only prints a message.
						PlaySound(Globals.InstallDir + @"\sounds\" + $"{Alert_File}" + ".wav");
					} catch {
						Print("PlaySound error (File Not Found?)");
					}
				
					// Display in the GUI "Alert Is Playing"
					if (ChartControl != null && GUI) {
						// The label keeps this text until UpdateAuthorizationIcon rewrites it,
						// which happens after each parsed server response.
						ChartControl.Dispatcher.InvokeAsync((System.Action)(() =>
						{
							GUI_Indicator_Name.Content			= "ALERT IS PLAYING";
				    	}));
					}
				}
			}
		} // EOF Alert

		#region Period
		/// <summary>
		/// Returns the bar length in minutes, used to derive bar open times and sent as the
		/// timeframe. It is the bar value for minute bars, 1440 for daily, 10080 for weekly and 60
		/// for any other type, though SetData refuses to query for other types.
		/// </summary>
		protected int Period()
		{
			int p										= 60;
			if (Bars.BarsPeriod.BarsPeriodType 			== BarsPeriodType.Minute) 	{ p = Bars.BarsPeriod.Value; } 	// Return Minute Frame
			if (Bars.BarsPeriod.BarsPeriodType 			== BarsPeriodType.Day) 		{ p = 1440; } 					// 24*60
			if (Bars.BarsPeriod.BarsPeriodType 			== BarsPeriodType.Week) 	{ p = 10080; }					// 7*24*60
			return p;
		}
		#endregion
		
		#region Data functions
		// Here we are sending a request to the data server to get the volume / delta data
		protected async Task SetData(bool CancelPreviousRequests = false)
		{
			// is already loading data?
			if (query_in_progress && !CancelPreviousRequests) {
				// A query is already running. Only a caller that passes CancelPreviousRequests
				// goes on, and Send_Query then cancels pending requests on the shared client.
				return;
			}

			// Convert from Input
			string NinjaTraderChartInstrument				= "AUTO";
			// A chosen instrument replaces the chart symbol as the data source sent to the server,
			// and AUTO is sent when none is chosen. Each enum value maps to one server code
			// string, so the enum and these strings must be changed together. An enum value with
			// no line here also sends AUTO.
			if (NinjaTraderInstrument != ChartFutures.AUTO) {
				if (NinjaTraderInstrument == ChartFutures.AUDUSD__6A) 					{ NinjaTraderChartInstrument = "6A"; }
				if (NinjaTraderInstrument == ChartFutures.GBPUSD__6B) 					{ NinjaTraderChartInstrument = "6B"; }
				if (NinjaTraderInstrument == ChartFutures.USDCAD__6C) 					{ NinjaTraderChartInstrument = "6C"; }
				if (NinjaTraderInstrument == ChartFutures.EURUSD__6E) 					{ NinjaTraderChartInstrument = "6E"; }
				if (NinjaTraderInstrument == ChartFutures.USDJPY__6J) 					{ NinjaTraderChartInstrument = "6J"; }
				if (NinjaTraderInstrument == ChartFutures.USDCHF__6S) 					{ NinjaTraderChartInstrument = "6S"; }
				if (NinjaTraderInstrument == ChartFutures.NZDUSD__6N) 					{ NinjaTraderChartInstrument = "6N"; }
				if (NinjaTraderInstrument == ChartFutures.USDMXN__6M) 					{ NinjaTraderChartInstrument = "6M"; }
				if (NinjaTraderInstrument == ChartFutures.GC__XAUUSD_Gold) 				{ NinjaTraderChartInstrument = "GC"; }
				if (NinjaTraderInstrument == ChartFutures.CL__Crude_Oil) 				{ NinjaTraderChartInstrument = "CL"; }
				if (NinjaTraderInstrument == ChartFutures.ES__SP500) 					{ NinjaTraderChartInstrument = "ES"; }
				if (NinjaTraderInstrument == ChartFutures.NQ__Nasdaq100) 				{ NinjaTraderChartInstrument = "NQ"; }
				if (NinjaTraderInstrument == ChartFutures.MNQ__Micro_Nasdaq) 			{ NinjaTraderChartInstrument = "MNQ"; }
				if (NinjaTraderInstrument == ChartFutures.YM__Dow_Jones_US30) 			{ NinjaTraderChartInstrument = "YM"; }
				if (NinjaTraderInstrument == ChartFutures.FDAX__Dax40) 					{ NinjaTraderChartInstrument = "FDAX"; }
				if (NinjaTraderInstrument == ChartFutures.RTY__Russel_2000) 			{ NinjaTraderChartInstrument = "RTY"; }
				if (NinjaTraderInstrument == ChartFutures.BRN__Brent_Oil) 				{ NinjaTraderChartInstrument = "BRN"; }
				if (NinjaTraderInstrument == ChartFutures.NG__Natural__Gas) 			{ NinjaTraderChartInstrument = "NG"; }
				if (NinjaTraderInstrument == ChartFutures.SI__XAGUSD_Silver) 			{ NinjaTraderChartInstrument = "SI"; }
				if (NinjaTraderInstrument == ChartFutures.DX__Dollar_Index) 			{ NinjaTraderChartInstrument = "DX"; }
				if (NinjaTraderInstrument == ChartFutures.FESX__Euro_Stoxx50) 			{ NinjaTraderChartInstrument = "FESX"; }
				if (NinjaTraderInstrument == ChartFutures.ZB__US_Bonds) 				{ NinjaTraderChartInstrument = "ZB"; }
				if (NinjaTraderInstrument == ChartFutures.HG__Copper) 					{ NinjaTraderChartInstrument = "HG"; }
				if (NinjaTraderInstrument == ChartFutures.ZW__Wheat) 					{ NinjaTraderChartInstrument = "ZW"; }
				if (NinjaTraderInstrument == ChartFutures.WIN__iBovespa) 				{ NinjaTraderChartInstrument = "WIN"; }
				if (NinjaTraderInstrument == ChartFutures.WDO__USDBRL) 					{ NinjaTraderChartInstrument = "WDO"; }
				if (NinjaTraderInstrument == ChartFutures.BTCUSDT__Bitcoin) 			{ NinjaTraderChartInstrument = "BTC"; }
				if (NinjaTraderInstrument == ChartFutures.ETHUSDT__Etherium) 			{ NinjaTraderChartInstrument = "ETH"; }
				if (NinjaTraderInstrument == ChartFutures.ADAUSDT__Cardano) 			{ NinjaTraderChartInstrument = "ADAUSD"; }
				if (NinjaTraderInstrument == ChartFutures.APEUSDT__ApeCoin) 			{ NinjaTraderChartInstrument = "APEUSD"; }
				if (NinjaTraderInstrument == ChartFutures.AVAXUSDT__Avalanche) 			{ NinjaTraderChartInstrument = "AVAXUSD"; }
				if (NinjaTraderInstrument == ChartFutures.BNBUSDT__Binance_Coin) 		{ NinjaTraderChartInstrument = "BNBUSD"; }
				if (NinjaTraderInstrument == ChartFutures.DOTUSDT__Polkadot) 			{ NinjaTraderChartInstrument = "DOTUSD"; }
  				if (NinjaTraderInstrument == ChartFutures.FTMUSDT__Fantom) 				{ NinjaTraderChartInstrument = "FTMUSD"; }
  				if (NinjaTraderInstrument == ChartFutures.GMTUSDT__Green_Metaverse) 	{ NinjaTraderChartInstrument = "GMTUSD"; }
				if (NinjaTraderInstrument == ChartFutures.LINKUSDT__ChainLink) 			{ NinjaTraderChartInstrument = "LINKUSD"; }
				if (NinjaTraderInstrument == ChartFutures.LITUSDT__Litentry) 			{ NinjaTraderChartInstrument = "LITUSD"; }
    			if (NinjaTraderInstrument == ChartFutures.LTCUSDT__LiteCoin) 			{ NinjaTraderChartInstrument = "LTCUSD"; }
				if (NinjaTraderInstrument == ChartFutures.NEARUSDT__Near_Protocol) 		{ NinjaTraderChartInstrument = "NEARUSD"; }
				if (NinjaTraderInstrument == ChartFutures.PEOPLEUSDT_ConstitutionDAO) 	{ NinjaTraderChartInstrument = "PEOPLEUSD"; }
				if (NinjaTraderInstrument == ChartFutures.SOLUSDT__Solana) 				{ NinjaTraderChartInstrument = "SOLUSD"; }
				if (NinjaTraderInstrument == ChartFutures.TRXUSDT__Tron) 				{ NinjaTraderChartInstrument = "TRXUSD"; }
    			if (NinjaTraderInstrument == ChartFutures.WAVESUSDT__Waves) 			{ NinjaTraderChartInstrument = "WAVESUSD"; }
				if (NinjaTraderInstrument == ChartFutures.XRPUSDT__Ripples) 			{ NinjaTraderChartInstrument = "XRPUSD"; }
			} else {
				// Set to AUTO if we can not convert
				NinjaTraderChartInstrument								= "AUTO";
			}
			NinjaTraderChartInstrument									= NinjaTraderChartInstrument.ToUpper();
			
			// Request syntax:
			// /scripts/global_vd.php?symbol=$symbol&timeframe=$timeframe&usertime=$usertime&lastopen=$lastopen&instrument=$instrument
			string ChartCurrentTime		= Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm"); // Convert to Application Timezone
			// MasterInstrument.Name is the root symbol without the contract expiry.
			string ChartSymbol			= Instrument.MasterInstrument.Name; 	// Data from Base Chart (EURUSD)
			
			// Check Time Period
			if (Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Minute && Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Day && Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Week) {
				// Tick, range and other non-time bars are rejected because bar open times are
				// derived by subtracting Period() minutes.
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());
				return;
			}
			
			// Two clock readings are sent: the machine's local time as usertime and the platform's
			// application time zone as lastopen, together with last_loaded.
			Send_Query(ChartSymbol, Period(), DateTime.Now.ToString("yyyy.MM.dd HH:mm"), ChartCurrentTime, NinjaTraderChartInstrument, last_loaded); // send query to loading server
		} // EOF GetData
		
		
		// Send a Query to the API Server for new Data
		private async Task Send_Query (string symbol, int period, string timecurrent, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{
			// Builds a GET URL from the arguments plus fixed version fields, marks the query busy
			// and fetches the body. If the body starts with 'alert', it refreshes authorization
			// and fetches the same URL once more. The result is empty on any exception or
			// non-success status; it is stored under Receive_Object and parsed at once by GetData.
			string TargetHost	= "evralor.example";
			string TargetFolder	= "/scripts/global_vd.php";

			// Validate
			if (period == 0)
				return;
			
			// Construct Query
			string param				= "?symbol=" + symbol + "&timeframe=" + period.ToString() + "&usertime=" + timecurrent + 
										"&lastopen=" + timecurrent_in_NT + "&instrument=" + chartinstrument + "&lastloaded=" + lastloaded.ToString("yyyy.MM.dd HH:mm") + "&mtgmt=" + NinjaTrader_GMT + 
										"&premium=5.0" + "&ver=5.2" + "&days=" + history_length.ToString() + "&company=NinjaTrader%20Indicators";
			// Stays empty unless a response succeeds. A body shorter than five characters throws
			// in Substring and lands in the catch, so no retry is made for it.
			String _Data				= "";
			
			// Set Query Status to busy
			query_in_progress 			= true;

			// Squeeze the query
			string MyQuery	= @"https://"+ TargetHost + TargetFolder + param;
			try {
				// CancelPendingRequests cancels every outstanding request on this shared
				// HttpClient.
				Client.CancelPendingRequests();
				HttpResponseMessage response 			= await Client.GetAsync(MyQuery);
				if (response.IsSuccessStatusCode) {
					string content 						= await response.Content.ReadAsStringAsync();
					_Data 								= content.ToString();
				}
				// Get Again if alert was received
				if (_Data.Substring(0, 5).ToLower() == "alert") {
					// A body starting with 'alert', in any case, is treated as a refusal:
					// RefreshAuthorization queues a re-check on the UI thread, then the same URL
					// is fetched once more.
					await RefreshAuthorization();
					response 							= await Client.GetAsync(MyQuery);
					if (response.IsSuccessStatusCode) {
						string content 					= await response.Content.ReadAsStringAsync();
						_Data 							= content.ToString();
					}
				}
			} catch(Exception err) {
			}

			// Save Data
			lock(Receive_Object)
			{
				// Replaces the previous text rather than appending; GetData below consumes and
				// empties it straight away.
				Received_Data = _Data;
			}

			// Reset Query status (done)
			query_in_progress 							= false;
			
			// Update Data
			GetData();
		} // EOF Send Query
		
		// Process Received Data from Server
		private void GetData()
		{
			// Parses Received_Data under the lock. Row 0 is a header whose first word is the
			// instrument code and whose bracketed number is the GMT offset; '  ES data [2]' gives
			// ES and 2. Later rows are 'time;volume;delta' minute rows or a four-column row
			// starting with '*' that names the server's last counted bar and minute. Afterwards
			// the icon is refreshed and the live feed is subscribed.
			string raw_data								= "";
			lock(Receive_Object)
			{
				raw_data								= Received_Data;
				try {
						
					// Alert?
					if (raw_data.Substring(0, 5).ToLower() == "alert") {
						// The flag is set on each 'alert' body. The first good body after it
						// clears the flag and queues a single authorization re-check, so the
						// refresh is not repeated on every response.
						got_access_denied				= true;
					} else {
						
						// Received valid data - so we need to refresh authorization status
						if(got_access_denied == true) {
							got_access_denied			= false;
							RefreshAuthorization();
						}
					}
						
					// Analyze data
					string[] data 						= raw_data.Split('\n');
					int raw_count 						= data.Count();
					
					// Loaded Data
					for(int i = 1; i < raw_count; i++)
					{
						string row 						= data[i];
						try {
							string[] cols 				= row.Split(';');
							// Rows whose first column is not a valid dd.MM.yyyy HH:mm time are
							// skipped. Volume and delta go through Convert.ToInt32, so a value
							// outside the Int32 range throws and the row is dropped by the outer
							// catch.
							if (cols.Count() == 3) {
								string tag 				= cols[0];
								DateTime d;
							
								// These are the no-export lines. Skip.
								try {
									d 					= DateTime.ParseExact(tag, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
								} catch {
									continue;
								}
								long volume 			= Convert.ToInt32(cols[1]);
								// Reversal is applied at parse time, so the stored deltas already
								// carry the flipped sign.
								long delta 				= Convert.ToInt32(cols[2]) * (ReverseChart ? -1 : 1);
								
								// If this volume has been already loaded - use this info
								if (VolumeData.ContainsKey(d)) {
									// A minute already stored with larger volume keeps its stored
									// volume and delta, so a partial re-send never shrinks a
									// minute. Example: stored 1200/300 and received 900/250 keeps
									// 1200/300; received 1300/320 replaces both.
									if (VolumeData[d] > volume) {
										volume 			= (long) VolumeData[d];
										if (DeltaData.ContainsKey(d)) {
											delta 		= (long) DeltaData[d];
										}
									}
								}
								
								VolumeData[d] 			= volume;
								DeltaData[d] 			= delta;
							}
							
							// Line * 15.08.2021 06:12;17.08.2021 06:13;5599;511 for Online Sync
							if (cols.Count() == 4 && row[0] == '*') {
								// cols[0] loses its leading '*' so it compares directly with
								// tagname, the bar's open time; cols[1] is the minute inside that
								// bar.
								lastknowntime			= cols[0].Substring(1);
								lastknownminute			= cols[1];
								lastknownvolume 		= Convert.ToInt64(cols[2]);
								lastknowndelta			= Convert.ToInt64(cols[3]) * (ReverseChart ? -1 : 1);
							}
							
							
						} catch {}
					}
					
					// Get GMT
					if (raw_count > 0) {
						try {
							// Runs only while GMT_SET is false. A header without both brackets
							// still updates the instrument code but leaves GMT_SET false, so the
							// next header is parsed again.
							if (data[0].Length > 5) { // Catch errors
								if (GMT_SET == false) {
									string str1			= data[0].TrimStart(' ');
									EvraLor_Instrument
														= str1.Split(' ')[0]; // Chart Instruments
									int pos1			= data[0].IndexOf('[');
									int pos2			= data[0].IndexOf(']');
									if (pos1 > 0 && pos2 > 0) {
										GMT				= Convert.ToInt32(data[0].Substring(pos1+1,pos2-pos1-1));
										GMT_SET			= true;
									}
								}
							}
						} catch {
						}
					}
				} catch {
				}

				// All data was loaded - clear raw data
				Received_Data = "";

			} // EO Lock
			
			// Refresh the authorization status icon
			UpdateAuthorizationIcon();
			
			// Subscribe to Online Data
			Online_Subscribe();
		} // EOF get data
		
		// Subscribe to EvraLor Backgattherer Application
		private async Task Online_Subscribe()
		{
			// Nothing is subscribed until a header has named the instrument. After that, Subscribe
			// is called after every parsed response with the same client id and code.
			if (EvraLor_Instrument == "")
				return;
			
			try {
				Subscribe(evralor_client, EvraLor_Instrument);
			} catch (Exception e) {
			}
		} // EOF Subscribe
		
		// Get some data directly
		private async Task GetOnline()
		{
			// Read Currently stored data async directly from buffer
			string allOnlineData = "";
			// Reads what GetOnlineData returns for this client id; an empty string means nothing
			// to process. Any exception is discarded, leaving the live fields as they were.
			try {
				allOnlineData		= GetOnlineData(evralor_client);
				if (allOnlineData != "") {
					ProcessOnlineData(allOnlineData);
				}
			} catch {
			}
		} // EOF GetOnline
		
		/// <summary>
		/// Finds the line for evralor_client and splits it on '!' into current-minute and
		/// previous-minute segments of 'unixSeconds;volume;delta'. Times are shifted by GMT hours
		/// and formatted like row tags, so IndicatorBuild can compare strings. Only segments that
		/// parse replace the stored fields, under Receive_Object. Processing stops at the first
		/// line with this client id.
		/// </summary>
		private void ProcessOnlineData(string response)
		{
			if (response.Length == 0) { return; }
			
			// Convert to List of Lines - Syntax for whole Data is $CDPA1234567891:$Line!Line
			// CDPA1234567891:1637602800;2786;1065!1635960780;12;-3 = $CLIENTID:$CURRENTMINUTE;$CURRENTMINUTEVOL;$CURRENTMINUTEDELTA!$PREVIOUSMINUTE;$PREVIOUSMINUTEVOL;$PREVIOUSMINUTEDELTA
			try {
				string[] lines			= response.Split('\n');
				for (int i = 0; i < lines.Count(); i++) {
					string line			= lines[i]; // Line for client_id / security
					
					try {
						// Get Client ID
						string[] alines	= line.Split(':');
						if (alines.Count() == 2) {
							string recv_client 	= alines[0];
							string content 		= alines[1];
							
							if (recv_client == evralor_client) { // Got the right client

								// prev. & current minute
								string[] content2	= content.Split('!');
								// Exactly three '!' parts are required, so the line carries a
								// third segment or a trailing '!'; only the first two are read.
								if (content2.Count() == 3) {
									string current 	= content2[0]; // Client + CurrentMinute
									string prev 	= content2[1]; // Client + PrevMinute
									
									
									// Variables
									string cm 		= ""; // Current Minute
									long cmvol 		= 0;
									long cmdelta 	= 0;
									string pm 		= ""; // Previous Minute
									long pmvol 		= 0;
									long pmdelta 	= 0;
	
									string[] cc 	= current.Split(';');
									if (cc.Count() == 3) {
										
										DateTime d 	= new DateTime(1970, 1, 1, 0, 0, 0, 0); // Unix-Timezone base
										// Unix seconds plus GMT hours: with GMT 2 a timestamp
										// moves 7200 seconds later, onto the same clock as the
										// server rows. A non-numeric field throws and the whole
										// line is dropped by the catch.
										d 			= d.AddSeconds(Convert.ToInt64(cc[0]) + 3600 * GMT);
										
										cm 			= d.ToString("dd.MM.yyyy HH:mm");
										cmvol 		= Convert.ToInt64(cc[1]);
										cmdelta 	= Convert.ToInt64(cc[2]) * (ReverseChart ? -1 : 1);

									}
	
									string[] pp 	= prev.Split(';');
									if (pp.Count() == 3) {
	
										DateTime d 	= new DateTime(1970, 1, 1, 0, 0, 0, 0); // Unix-Timezone base
										d 			= d.AddSeconds(Convert.ToInt64(pp[0]) + 3600 * GMT);
	
										pm 			= d.ToString("dd.MM.yyyy HH:mm");
										pmvol 		= Convert.ToInt64(pp[1]);
										pmdelta 	= Convert.ToInt64(pp[2]) * (ReverseChart ? -1 : 1);
									}
									
									// Lock the important data for it
									lock(Receive_Object)
									{
										// Update only if we receive correct data
										if (cm != "") {
											current_min_time 	= cm;
											current_min_volume 	= cmvol;
											current_min_delta 	= cmdelta;
										}
										if (pm != "") {
											prev_min_time 		= pm;
											prev_min_volume 	= pmvol;
											prev_min_delta 		= pmdelta;
										}
									}
								}
								
								// Found the right client_id
								break;
							}
						}
					} catch (Exception e) {}
				}
			} catch {}
		} // EOF ProcessOnlineData
		#endregion
		
		#region GUI
		
		// Removes user buttons on current Chart (multiple entries would constantly appear)
		private void DisposeGUI()
		{
			// Tears down the toolbar on the dispatcher in roughly the reverse order of BuildGUI.
			// Children come out of their grids, the mouse handlers are unhooked and the panel is
			// removed from UserControlCollection. Then the authorizer window is closed with its
			// Closing handler detached first. Inner elements are removed only when their outer
			// elements exist.
			if (ChartControl == null)
				return;
			
			ChartControl.Dispatcher.InvokeAsync((System.Action)(() =>
			{
				if (GUI_Panel != null) {
					if (GUI_Grid != null) {
						
						if(Expiration_Canvas != null) {
							if (Expiration_Icon != null) {
								Expiration_Grid.Children.Remove(Expiration_Icon);
								Expiration_Icon = null;
								Expiration_Canvas.Children.Remove(Expiration_Grid);
								Expiration_Grid = null;
								if (Access_Denied_Label != null) {
									try {
										Refresh_Grid.Children.Remove(Access_Denied_Label);
									} catch {}
									Access_Denied_Label = null;
								}
								if (Refresh_Icon != null) {
									try {
										Refresh_Grid.Children.Remove(Refresh_Icon);
									} catch {}
									Refresh_Icon = null;
								}
								Refresh_Canvas.Children.Remove(Refresh_Grid);
								Refresh_Grid = null;
								if (Alert_Icon != null) {
									try {
								    	Alert_Grid.Children.Remove(Alert_Icon);
									} catch {}
									Alert_Icon	= null;
								}
					    	Alert_Canvas.Children.Remove(Alert_Grid);
					    	Alert_Grid 			= null;
							}
							Expiration_Canvas.PreviewMouseUp 	-= OpenAuthorizator;
							Refresh_Canvas.PreviewMouseUp 		-= RefreshCurrentStatus;
							Alert_Canvas.PreviewMouseUp			-= ChangeAlert;
							GUI_Grid.Children.Remove(Alert_Canvas);
							Alert_Canvas 						= null;
							GUI_Grid.Children.Remove(Refresh_Canvas);
							Refresh_Canvas						= null;
							GUI_Grid.Children.Remove(Expiration_Canvas);
							Expiration_Canvas 					= null;
						}
						if (GUI_Indicator_Name != null) {
							GUI_Grid.Children.Remove(GUI_Indicator_Name);
							GUI_Indicator_Name 					= null;
						}
					GUI_Panel.Children.Remove(GUI_Grid);
					GUI_Grid = null;
					}
					if (GUI_Border != null) {
						GUI_Panel.Children.Remove(GUI_Border);
						GUI_Border = null;
					}
					UserControlCollection.Remove(GUI_Panel);
					GUI_Panel = null;
				}

				// Close Authorizator
				try {
					// Window_Closing is detached before Close, so this Close does not invoke it. A
					// null authorizer or window throws into the catch, and the references are
					// cleared anyway.
					Authorizer.window.Closing 			-= Authorizer.Window_Closing;
					Authorizer.window.Close();
				} catch {}
				if (Authorizer != null) {
					Authorizer.window					= null;
				}
				Authorizer								= null;
	    	}));
		}
		
		// Activates / Deactivates the Horizontal Alert Lines
		private void ChangeAlert(object sender, RoutedEventArgs rea)
		{
			// Switch Alert
			Alert_Enabled		= !Alert_Enabled;
			// Toggling forces a full recompute, so every bar is checked against the new state.
			last_counted_bar	= ChartBars.Count;
			UpdateAlertIcon();
			
			
			// Create new Lines
			if (Alert_Enabled) {
				
				// re-activate the alert
				if (Alert_Size1 == 0 || Alert_Size2 == 0) {
					
					// Find the max. Values
					long maxvalue = 0;
					// Thresholds are zero only when no line has been drawn yet. The default is
					// then 68% of the largest absolute delta among the visible bars, truncated.
					// Example: visible peaks of 1500 and -900 give 1020 and -1020.
					for (int i = ChartBars.FromIndex; i <= ChartBars.ToIndex; i++) {
						try {
							if (DeltaPositive.GetValueAt(i) > maxvalue) {
								maxvalue = (long) DeltaPositive.GetValueAt(i);
							}
						} catch { }

						try {
							if (Math.Abs(DeltaNegative.GetValueAt(i)) > maxvalue) {
								maxvalue = (long) Math.Abs(DeltaNegative.GetValueAt(i));
							}
						} catch { }
					}
					
					Alert_Size1 = (int) (0.68 * maxvalue);
					Alert_Size2 = (int) (0.68 * maxvalue) * -1;
				}
			
				// We will store the Lines to global variables, so we just draw lines, lines will automatic store in variables
				// This is way faster because the line-save part is removed and we only update existing lines.
				if (Alert_Line1 == null || Alert_Line2 == null) {
					// Draws both lines at the current thresholds; DrawAlertLine clamps them to at
					// least 1 and at most -1.
					DrawAlertLine();
				}
			} else  {
				
				// Remove the unneeded Alert Lines
				try {
					// The fields are cleared so the next enable draws fresh lines, and the timer
					// skips the line sync while alerts are off.
					Alert_Line1						= null;
					Alert_Line2						= null;
					RemoveDrawObject($"EvraLor_Alert1_{evralor_client}");
					RemoveDrawObject($"EvraLor_Alert2_{evralor_client}");
				} catch {}
			}
		} // EOF Change Alert
		
		// Create two EMPTY Lines
		private void DrawAlertLine() {
			// Clamps the thresholds away from zero, then draws or updates two gray dash-dot lines
			// whose tags carry the client id. The lines are left unlocked so the user can drag
			// them, and each line's price is read back so the stored threshold matches what is
			// drawn.
			if (Alert_Size1 < 1) { Alert_Size1 = 1; }
			if (Alert_Size2 > -1) { Alert_Size2 = -1; }
			
                Alert_Line1 = Draw.HorizontalLine(this, $"EvraLor_Alert1_{evralor_client}", Alert_Size1, Brushes.Gray, false);
                Alert_Line1.Name = $"EvraLor_Alert1_{evralor_client}";
				Alert_Line1.IsLocked = false;
				Alert_Line1.IsAutoScale = true; // correct rescale
                Alert_Line1.Stroke = new Stroke(Brushes.Gray, DashStyleHelper.DashDot, 2, 100); // Dot, Dash, Dash Dot, Dot Dot Dash
				// Truncating the drawn price keeps Alert_Size1 an integer that the timer compares
				// with the line's price.
				Alert_Size1 = (int) Alert_Line1.StartAnchor.Price; // update to new price
				
                Alert_Line2 = Draw.HorizontalLine(this, $"EvraLor_Alert2_{evralor_client}", Alert_Size2, Brushes.Gray, false);
                Alert_Line2.Name = $"EvraLor_Alert2_{evralor_client}";
				Alert_Line2.IsLocked = false;
				Alert_Line2.IsAutoScale = true; // correct rescale
                Alert_Line2.Stroke = new Stroke(Brushes.Gray, DashStyleHelper.DashDot, 2, 100);
				Alert_Size2 = (int) Alert_Line2.StartAnchor.Price;
		}
		
		// Create User Interface Buttons and add to the indicator
		private void BuildGUI()
		{
			// Creates the User Area
			if (!GUI) {
				// Builds a 300×26 toolbar panel on the dispatcher: a bordered background under a
				// four-column grid. Column 0 holds the authorization icon, which opens the
				// authorizer. Column 1 holds a hidden refresh area with the access-denied label,
				// and column 2 the name label. Column 3 holds the alert toggle. A panel already in
				// UserControlCollection is not added again.
				return;
			}

			if (ChartControl == null)
				return;

			ChartControl.Dispatcher.InvokeAsync((System.Action)(() =>
			{
				if (UserControlCollection.Contains(GUI_Panel))
					return;

				// Create Canvas and Style it
				GUI_Panel									= new Canvas {
																		Name = "GUI_Volume_Panel",
																		HorizontalAlignment = HorizontalAlignment.Left,
																		VerticalAlignment = VerticalAlignment.Top,
																		Width = 300,
																		Height = 26,
																		Margin = new Thickness(1, 0, 0, 0)
																	};
				GUI_Border									= new Border {
																		HorizontalAlignment = HorizontalAlignment.Left,
																		VerticalAlignment = VerticalAlignment.Top,
																		Background = new SolidColorBrush(Color.FromRgb(176, 196, 222)), // METROBACKGROUND
																		BorderBrush = new SolidColorBrush(Color.FromRgb(138, 138, 138)), // METRODARKBORDERS
																		BorderThickness = new Thickness(1),
																		Width = 300,
																		Height = 26,
																		Margin = new Thickness(0, 0, 0, 0)
																	};
				GUI_Grid									= new Grid {
																		HorizontalAlignment = HorizontalAlignment.Left,
																		VerticalAlignment = VerticalAlignment.Top
																	};
				
				ColumnDefinition gc1						= new ColumnDefinition();
				ColumnDefinition gc2						= new ColumnDefinition();
				ColumnDefinition gc3						= new ColumnDefinition();
				ColumnDefinition gc4						= new ColumnDefinition();
				gc1.Width 									= new GridLength(24);
				// Column 1 starts collapsed; UpdateAuthorizationIcon widens it to 130 only when
				// access is denied.
				gc2.Width 									= new GridLength(0);
				GUI_Grid.ColumnDefinitions.Add(gc1);
				GUI_Grid.ColumnDefinitions.Add(gc2);
				GUI_Grid.ColumnDefinitions.Add(gc3);
				GUI_Grid.ColumnDefinitions.Add(gc4);
				
				Expiration_Canvas							= new Canvas {
																		Cursor = Cursors.Hand
																	};
				Expiration_Grid								= new Grid {
																		Width = 27,
																		Height = 24
																	};
				Expiration_Icon								= new Image {
																		Width = 16,
																		Height = 16
																	};
				// Queues its own dispatcher work, which runs after this build finishes and picks
				// the icon color from the current authorization status.
				UpdateAuthorizationIcon(); // take icon
				Grid.SetColumn(Expiration_Icon, 0);
				Grid.SetColumn(Expiration_Canvas, 0);
				Expiration_Canvas.PreviewMouseUp			+= OpenAuthorizator;
				Expiration_Grid.Children.Add(Expiration_Icon);
				Expiration_Canvas.Children.Add(Expiration_Grid);
				
				Refresh_Canvas								= new Canvas();
				Refresh_Canvas.Visibility					= Visibility.Hidden;
				Grid.SetColumn(Refresh_Canvas, 1);
				Refresh_Canvas.Cursor						= Cursors.Hand;
				Refresh_Canvas.PreviewMouseUp				+= RefreshCurrentStatus;
				Refresh_Grid								= new Grid();
				Refresh_Grid.Margin							= new Thickness(0, 0, 0, 0);
				
				ColumnDefinition rc1						= new ColumnDefinition();
				ColumnDefinition rc2						= new ColumnDefinition();
				rc1.Width 									= new GridLength(0);
				rc2.Width 									= new GridLength(0);
				Refresh_Grid.ColumnDefinitions.Add(rc1);
				Refresh_Grid.ColumnDefinitions.Add(rc2);

				Access_Denied_Label							= new Label {
																		HorizontalAlignment = HorizontalAlignment.Left,
																		VerticalAlignment = VerticalAlignment.Top,
																		Content = "◄ ACCESS DENIED ",
																		FontSize = 12,
																		Foreground = new SolidColorBrush(Color.FromRgb(192, 0, 0)),
																		FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
																	};
				Grid.SetColumn(Access_Denied_Label, 0);

				// Fetch the Refresh Icon
				var byteSource   							= Convert.FromBase64String(EvraLorTools.IconRefresh24());
				var bitmap       							= new System.Windows.Media.Imaging.BitmapImage();
				bitmap.BeginInit();
				// OnLoad reads the whole image at EndInit, so the bitmap no longer needs the
				// MemoryStream afterwards.
				bitmap.CacheOption 							= System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmap.StreamSource 						= new MemoryStream(byteSource);
				bitmap.EndInit();
				Refresh_Icon								= new Image {
																		Width = 16,
																		Height = 16,
																		Source = bitmap
																};
				Grid.SetColumn(Refresh_Icon, 1);
				Refresh_Canvas.Visibility					= Visibility.Hidden;
				Refresh_Grid.Children.Add(Access_Denied_Label);
				Refresh_Grid.Children.Add(Refresh_Icon);
				Refresh_Canvas.Children.Add(Refresh_Grid);

				Alert_Canvas								= new Canvas();
				Alert_Canvas.Cursor							= Cursors.Hand;
				Alert_Grid 									= new Grid();
				Alert_Grid.Width							= 27;
				Alert_Grid.Height							= 24;
				Alert_Icon 									= new Image();
				Alert_Icon.Width								= 16;
				Alert_Icon.Height							= 16;
				// Sets the icon image and size from Alert_Enabled, so the toggle reflects an
				// AlertSize that enabled alerts in DataLoaded.
				UpdateAlertIcon();
				Grid.SetColumn(Alert_Icon, 0);
				Grid.SetColumn(Alert_Canvas, 3);
				Alert_Canvas.PreviewMouseUp					+= ChangeAlert;
				Alert_Grid.Children.Add(Alert_Icon);
				Alert_Canvas.Children.Add(Alert_Grid);

				GUI_Grid.Children.Add(Expiration_Canvas);
				GUI_Grid.Children.Add(Refresh_Canvas);
				GUI_Grid.Children.Add(Alert_Canvas);
				
				GUI_Indicator_Name							= new Label {
																		HorizontalAlignment = HorizontalAlignment.Left,
																		VerticalAlignment = VerticalAlignment.Top,
																		Content = IndicatorName,
																		FontSize = 12,
																		Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34))
																	};
				GUI_Indicator_Name.FontFamily 				= new System.Windows.Media.FontFamily("Calibri, Arial");
				Grid.SetColumn(GUI_Indicator_Name, 2);
				GUI_Grid.Children.Add(GUI_Indicator_Name);

		        GUI_Panel.Children.Add(GUI_Border);
				GUI_Panel.Children.Add(GUI_Grid);
				// Adding the panel to UserControlCollection places it over the chart; DisposeGUI
				// removes it again.
				UserControlCollection.Add(GUI_Panel);
			}));
		} // EOF Build GUI	
		
		// FRONT-END: Opens the "EvraLor Volume Authorizator" Window
		private void OpenAuthorizator(object sender, RoutedEventArgs rea)
		{
			// Shows the authorizer only if DefaultValues managed to create it.
			if (Authorizer != null) {
				Authorizer.Show();
			}
		} // EOF OpenAuthorizator

		// FRONT-END: Updates all informations about Authorization Status
		private void RefreshCurrentStatus(object sender, RoutedEventArgs rea)
		{
			// Handler for the refresh area shown on denial. It queues a re-check on the UI thread,
			// then an icon update queued behind it at the same dispatcher priority.
			try {
				if (ChartControl != null) {
					ChartControl.Dispatcher.InvokeAsync((System.Action)(() =>
					{
						Authorizer.Authorisation();
			    	}));
				}
			} catch (Exception e) {
			}
			
			// To modify the icon accordingly we must wait for the Receiving
			UpdateAuthorizationIcon();
		} // EOF RefreshCurrentStatus
		
		// BACK-END: Updates all informations about Authorization Status
		private async Task RefreshAuthorization()
		{
			// Back-end twin of RefreshCurrentStatus, called from Send_Query and GetData. It has no
			// await, so the caller continues as soon as both dispatcher actions are queued.
			if (ChartControl != null) {
				ChartControl.Dispatcher.InvokeAsync((System.Action)(() =>
				{
					Authorizer.Authorisation();
		    	}));
			}
			
			// To modify the icon accordingly we must wait for the Receiving
			UpdateAuthorizationIcon();
		} // EO RefreshAuthorization
		
		// Updates the Alert icon
		private void UpdateAlertIcon()
		{
			// Update Alert icon
			if (!GUI) {
				// Picks the enabled or disabled image on the dispatcher and sizes it 24 or 16
				// pixels; errors inside are swallowed.
				return;
			}
			
			if (ChartControl != null) {
				ChartControl.Dispatcher.InvokeAsync((System.Action)(() =>
				{
					try {
						
						// Switch Bitmapicons from Base64
						var byteSource 				= Convert.FromBase64String(EvraLorTools.IconNoAlert24());
						Alert_Icon.Width 			= 16;
						Alert_Icon.Height 			= 16;
						if (Alert_Enabled) {
							byteSource 				= Convert.FromBase64String(EvraLorTools.IconAlert24());						
							Alert_Icon.Width			= 24;
							Alert_Icon.Height			= 24;
						}
						var bitmap       			= new System.Windows.Media.Imaging.BitmapImage();
						bitmap.BeginInit();
						bitmap.CacheOption 			= System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
						bitmap.StreamSource 		= new MemoryStream(byteSource);
						bitmap.EndInit();
						
						// put the bitmap into the canvas
						Alert_Icon.Source 			= bitmap;
					} catch {
					}
		    	}));
			}
		} // EOF UpdateAlertIcon
		
		// Updates the Status icon: 1 = GREEN = OK, 2 = ORANGE = EXPIRING, -1 = RED = ACCESS DENIED, otherwise BLUE
		private void UpdateAuthorizationIcon()
		{
			// Update Alert icon
			if (!GUI) {
				// Maps the authorizer's status to an icon: -1 red, 2 orange, 1 green, and blue for
				// anything else or no authorizer. On -1 the toolbar shows the refresh area (label
				// 108 + icon 22 = 130 pixels in column 1) and a short name. Otherwise it collapses
				// that column and shows the name with the instrument label. ForceRefresh runs at
				// the end in either case.
				return;
			}
			
			if (ChartControl != null) {
				ChartControl.Dispatcher.InvokeAsync((System.Action)(() =>
				{
					try {
						int auth						= 0;
						if (Authorizer != null) {
							auth						= Authorizer.GetAuthStatus();
						}
						var byteSource 					= Convert.FromBase64String(EvraLorTools.IconBlue16());
						if (auth == -1) { // Access Denied
							byteSource 					= Convert.FromBase64String(EvraLorTools.IconRed16());
						} else if (auth == 2) { // Expiring Soon
							byteSource 					= Convert.FromBase64String(EvraLorTools.IconOrange16());
						} else if (auth == 1) { // Access Granted
							byteSource 					= Convert.FromBase64String(EvraLorTools.IconGreen16());
						}
						
						var bitmap       				= new System.Windows.Media.Imaging.BitmapImage();
						bitmap.BeginInit();
						bitmap.CacheOption 				= System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
						bitmap.StreamSource 			= new MemoryStream(byteSource);
						bitmap.EndInit();
	
						// put the bitmap into the canvas
						if (GUI_Panel != null) {
							Expiration_Icon.Source 		= bitmap;
							// Denied state: the full label would read ACCESS DENIED twice, so the
							// name column shows only the short name beside the refresh area.
							if (auth == -1) {
								GUI_Indicator_Name.Content 					= " | #Delta";
								GUI_Grid.ColumnDefinitions[1].Width 		= new GridLength(130);
								Refresh_Grid.ColumnDefinitions[0].Width 	= new GridLength(108);
								Refresh_Grid.ColumnDefinitions[1].Width 	= new GridLength(22);
								Refresh_Canvas.Visibility					= Visibility.Visible;
							} else {
								GUI_Indicator_Name.Content					= IndicatorName + Get_Full_Instrument_Name(true);
								GUI_Grid.ColumnDefinitions[1].Width 		= new GridLength(0);
								Refresh_Grid.ColumnDefinitions[0].Width 	= new GridLength(0);
								Refresh_Grid.ColumnDefinitions[1].Width 	= new GridLength(0);
								Refresh_Canvas.Visibility					= Visibility.Hidden;
							}
						} // GUI_Panel != 0
					} catch (Exception e) {
					}
		    	}));
			}
				
			// Update Chart always
			ForceRefresh();
		} // EOF UpdateAuthorizationIcon
		#endregion
		
		#region Rendering
		// Rendering the Data at real-time
		protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
		{
			// Draws each visible bar itself, in place of the default plot rendering. A thin line
			// runs from the positive to the negative value, then a box is filled from zero to the
			// bar's value, green above zero and red below, and outlined in the border color. A
			// zero value draws only a short horizontal tick.
			if (Bars == null || ChartControl == null)
				return;
			
			// New Shadow Calculator
			double relWidth				= ChartControl.BarWidth - 1.4;
			int showWicks				= shadowWidth;
			// Wicks are dropped on narrow bars. Example: BarWidth 3 and ShadowWidth 1 give 2 + 3.2
			// + 2 = 7.2, so wicks stay and the body is 7.2 px. BarWidth 1 gives relWidth -0.4 and
			// max(3, 3.2) ≤ 4, so wicks become 0 and the body is max(3, 1.2) = 3 px.
			if (Math.Max(3, 2 + 2 * relWidth + 2 * ShadowWidth) <= 4) {
				showWicks= 0;
			}
			
			double uWidth 				= Math.Max(3, (2 + 2 * relWidth + 2 * showWicks));

			// render from chartbars: last candle to first candle
			for (int idx = ChartBars.FromIndex; idx <= ChartBars.ToIndex; idx++)
			{
				// Skips indexes that Displacement shifts before the first bar or past the end, and
				// those before BarsRequiredToPlot.
				if (idx - Displacement >= 0 && idx - Displacement < BarsArray[0].Count && idx - Displacement >= BarsRequiredToPlot)
				{

					// Indicator Values for this bar
					double Delta0			= 0;
					double Delta1			= 0;
					double DeltaN0			= 0;
					double DeltaN1			= 0;
					
					// DeltaN1 is the value the body is drawn to: the negative plot when it is
					// below zero, otherwise the positive plot. Delta0 stays 0 as the baseline.
					if (DeltaPositive.GetValueAt(idx) >= 0) {
						Delta1				= DeltaPositive.GetValueAt(idx);
						DeltaN1				= DeltaPositive.GetValueAt(idx);
					}
					if (DeltaNegative.GetValueAt(idx) < 0) {
	                    DeltaN0				= DeltaNegative.GetValueAt(idx);
						DeltaN1				= DeltaNegative.GetValueAt(idx);
					}
					
					// Basic Definitions
					int x					= chartControl.GetXByBarIndex(ChartBars, idx);
					int xLeft;
					int xRight;
					if (idx > 0) {
						xLeft				= chartControl.GetXByBarIndex(ChartBars, idx - 1);
						xRight				= chartControl.GetXByBarIndex(ChartBars, idx);
					} else {
						xLeft				= chartControl.GetXByBarIndex(ChartBars, idx);
						xRight				= chartControl.GetXByBarIndex(ChartBars, idx + 1);
					}
					
					float xLeft2			= x;
					float xCntr				= x;

					// Upper Line = Delta Positiv Plot 1
					int y_0					= chartScale.GetYByValue(Delta0);    	// Zero-Point
					// Screen y grows downward, so a negative value gives yn_0 > y_0, which is how
					// the body below picks red.
					int y_1					= chartScale.GetYByValue(Delta1);    	// DeltaPositiv
					int yn_1				= chartScale.GetYByValue(DeltaN0);    	// Delta Negative
					int yn_0				= chartScale.GetYByValue(DeltaN1);    	// Bar value
					
					// Pen
					SharpDX.Direct2D1.Brush penBrush				= shadowColor.ToDxBrush(RenderTarget);
					SharpDX.Vector2 startPnt						= new SharpDX.Vector2(xLeft2, y_1);
					SharpDX.Vector2 endPnt							= new SharpDX.Vector2(xLeft2, yn_1);
					if (showWicks > 0) { // dont show wicks => no pen
						RenderTarget.DrawLine(startPnt, endPnt, penBrush, showWicks); // 1
					}
					// Value equals zero on screen: only the zero tick is drawn, using the wick
					// width as its thickness.
					if (yn_0 == y_0) {
						RenderTarget.DrawLine(new SharpDX.Vector2((float)(xCntr - uWidth / 2f), y_0), new SharpDX.Vector2((float)(xCntr + uWidth / 2f), y_0), penBrush, showWicks);		// Zero-Line
					} else {
						
						// Candle-Display
						if (yn_0 > y_0) { // Candle goes down?
							var barBrushDown 				= barColorDown.ToDxBrush(RenderTarget);
							RenderTarget.FillRectangle(new SharpDX.RectangleF((float)(xCntr - uWidth / 2f) - 0.1f, (float)(y_0), (float)(uWidth) - 0.5f, (float)(yn_0 - y_0)), barBrushDown);
							barBrushDown.Dispose();
						} else {
							var barBrushUp					= barColorUp.ToDxBrush(RenderTarget);
							RenderTarget.FillRectangle(new SharpDX.RectangleF((float)(xCntr - uWidth / 2f) - 0.1f, (float)(yn_0), (float)(uWidth) - 0.5f, (float)(y_0 - yn_0)), barBrushUp);
							barBrushUp.Dispose();
						}
						if (showWicks > 0) {
							RenderTarget.DrawRectangle(new SharpDX.RectangleF((float)(xCntr - uWidth/2 + showWicks/2f)-0.1f, (float)Math.Min(yn_0, y_0), (float)(uWidth - showWicks)-0.5f, (float)(Math.Abs(yn_0 - y_0))), penBrush, showWicks);
						}
					}
					penBrush.Dispose();
				}
			}
		} // EOF rendering
		#endregion

		#region Calculate delta min/max for display
		/// <summary>
		/// Sets a scale symmetric around zero from the largest absolute delta in view, plus a
		/// pixel-based headroom. Example: a panel 400 px high with visible largest 1000 and
		/// smallest 0 gives 2.5 per pixel and 30 - 20 = 10 px of headroom, so MaxValue is 1025 and
		/// MinValue -1025. Panels 600 px or taller get no headroom.
		/// </summary>
		public override void OnCalculateMinMax()
		{
			double min 		= double.MaxValue;
			double max 		= double.MinValue;
			for (int idx = ChartBars.FromIndex; idx <= ChartBars.ToIndex; idx++)
			{
				double dd 		= Math.Max(DeltaPositive.GetValueAt(idx), Math.Abs(DeltaNegative.GetValueAt(idx)));
				min 			= Math.Min(min, dd);
				max 			= Math.Max(max, dd);
			}
			
			// find out how much scaling is needed: is there some indicator above etc...?
            double displayunit 		= 0;
			double ch				= 0;
			try {
				ch					= ChartPanel.H;
				displayunit			= (max - min) / ch; // display unit is max-min divided by available pixels
			} catch {}
			// With no usable panel height, MaxValue and MinValue are not set here.
			if (ch > 0) {

				// add some space - i.e 30pixel
				double pixeladjust 	= (30 - ch * 0.05);

				if (pixeladjust < 0) {
					pixeladjust		= 0;	// ooooops....no space for pixeladjust...your window is toooo tiny
				}

				// MinValue mirrors MaxValue, so zero always sits mid-panel even when all visible
				// deltas share one sign.
				MaxValue 			= max + (pixeladjust * displayunit);
				MinValue 			= MaxValue * -1;

			}
		} // EOF calculate
		#endregion
		
		// General Settings for this Indicator
		#region Properties
		[NinjaScriptProperty]
		[Display(Name="Display Indicator GUI", Order=1, GroupName="Parameters")]
		public bool Gui
		{ get; set; }

		/// <summary>
		/// 0 loads the whole chart span (see DataLoaded); any other value is sent as the days
		/// parameter.
		/// </summary>
		[Range(0, 365), Display(Name="Days to Load", Order=1, GroupName="Parameters")]
		public int Days_in_History
		{ get; set; }

		/// <summary>
		/// File name without extension, resolved in the sounds folder of the install directory.
		/// </summary>
		[Display(Name="Alert File", Order=2, GroupName="Parameters")]
		public string Alert_File
		{ get; set; }

		/// <summary>
		/// 0 leaves alerts off at start; a value N starts them with thresholds N and -N.
		/// </summary>
		[Range(0, 1000000), Display(Name="Alert on Delta Size", Order=3, GroupName="Parameters")]
		public int AlertSize
		{ get; set; }

		/// <summary>
		/// Wraps the private field so the enum is saved with the indicator's settings; AUTO sends
		/// 'AUTO' instead of an instrument code.
		/// </summary>
		[Display(Name="Instrument as Data Source", Order=5, GroupName="Parameters")]
		public ChartFutures NinjaTraderInstrument_Value
		{	get { return NinjaTraderInstrument; }
			set { NinjaTraderInstrument = value; }
		}

		/// <summary>
		/// Flips the sign of every delta at parse time and marks the label with '↕'. Minutes
		/// already stored keep the sign they were parsed with.
		/// </summary>
		[Display(Name="Reverse Indicator Data", Order=6, GroupName="Parameters")]
		public bool ReverseChart
		{ get; set; }

		#region barColorDown
        /// <summary>
        /// Brush is excluded from XML, so it is saved through the string property below.
        /// </summary>
        [XmlIgnore]
        [Display(Name="Delta Negative Color", Description="Color of Delta Negative", Order=2, GroupName="Visual")]
        public Brush BarColorDown
        {
            get { return barColorDown; }
            set { barColorDown = value; }
        }

        /// <summary>
        /// Hidden from the property grid; BrushToString and StringToBrush carry the color through
        /// saved settings.
        /// </summary>
        [Browsable(false)]
        public string BarColorDownSerializable
        {
            get { return Serialize.BrushToString(barColorDown); }
            set { barColorDown = Serialize.StringToBrush(value); }
        }
		#endregion
		
		#region barColorUp
        [XmlIgnore]
        [Display(Name="Delta Positive Color", Description="Color of Delta Positive", Order=1, GroupName="Visual")]
        public Brush BarColorUp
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
		#endregion
		
		#region ShadowColor
		[XmlIgnore]
		[Display(Name="Border Color", Description="Wick/tail color", Order=3, GroupName="Visual")]
		public System.Windows.Media.Brush ShadowColor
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
		#endregion
		
		// Shadow
		[Range(0,2), Display(Name="Border Width (0..2)", Description="Shadow width (0..2)", Order=4, GroupName="Visual")]
		public int ShadowWidth
        {	get { return shadowWidth;}
			// OnRender still sets wicks to 0 on narrow bars, whatever this holds.
			set { shadowWidth = value; }
		}
		
		#region Hidden Properties
		
	    [Browsable(false)]
	    [XmlIgnore]
	    public Series<double> DeltaPositive
	    {
	        // Index must match the first AddPlot call in SetDefaults; holds zero or positive
	        // deltas.
	        get { return Values[0]; }
	    }
		
	    [Browsable(false)]
	    [XmlIgnore]
	    public Series<double> DeltaNegative
	    {
	        // Second plot; holds zero or negative deltas, and is reset where it would be 0.
	        get { return Values[1]; }
	    }
		#endregion
		#endregion
	}

}

#region NinjaScript generated code. Neither change nor remove.

namespace NinjaTrader.NinjaScript.Indicators
{
	public partial class Indicator : NinjaTrader.Gui.NinjaScript.IndicatorRenderBase
	{
		/// <summary>
		/// One cached instance per distinct parameter set and input series.
		/// </summary>
		private EvraLor.EvraLorDelta[] cacheEvraLorDelta;
		public EvraLor.EvraLorDelta EvraLorDelta(bool gui, int days_in_History, string alert_File, int alertSize, ChartFutures ninjaTraderInstrument_Value, bool reverseChart, Brush barColorDown, Brush barColorUp, Brush shadowColor, int shadowWidth)
		{
			return EvraLorDelta(Input, gui, days_in_History, alert_File, alertSize, ninjaTraderInstrument_Value, reverseChart, barColorDown, barColorUp, shadowColor, shadowWidth);
		}

		public EvraLor.EvraLorDelta EvraLorDelta(ISeries<double> input, bool gui, int days_in_History, string alert_File, int alertSize, ChartFutures ninjaTraderInstrument_Value, bool reverseChart, Brush barColorDown, Brush barColorUp, Brush shadowColor, int shadowWidth)
		{
			// Reuse requires every parameter, including the brush objects by reference, and the
			// input series to match; otherwise CacheIndicator creates and registers a new
			// instance.
			if (cacheEvraLorDelta != null)
				for (int idx = 0; idx < cacheEvraLorDelta.Length; idx++)
					if (cacheEvraLorDelta[idx] != null && cacheEvraLorDelta[idx].Gui == gui && cacheEvraLorDelta[idx].Days_in_History == days_in_History && cacheEvraLorDelta[idx].Alert_File == alert_File && cacheEvraLorDelta[idx].AlertSize == alertSize && cacheEvraLorDelta[idx].NinjaTraderInstrument_Value == ninjaTraderInstrument_Value && cacheEvraLorDelta[idx].ReverseChart == reverseChart && cacheEvraLorDelta[idx].BarColorDown == barColorDown && cacheEvraLorDelta[idx].BarColorUp == barColorUp && cacheEvraLorDelta[idx].ShadowColor == shadowColor && cacheEvraLorDelta[idx].ShadowWidth == shadowWidth && cacheEvraLorDelta[idx].EqualsInput(input))
						return cacheEvraLorDelta[idx];
			return CacheIndicator<EvraLor.EvraLorDelta>(new EvraLor.EvraLorDelta(){ Gui = gui, Days_in_History = days_in_History, Alert_File = alert_File, AlertSize = alertSize, NinjaTraderInstrument_Value = ninjaTraderInstrument_Value, ReverseChart = reverseChart, BarColorDown = barColorDown, BarColorUp = barColorUp, ShadowColor = shadowColor, ShadowWidth = shadowWidth }, input, ref cacheEvraLorDelta);
		}
	}
}

namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns
{
	public partial class MarketAnalyzerColumn : MarketAnalyzerColumnBase
	{
		/// <summary>
		/// Forwards to the hosting indicator's cached factory, using this column's Input when no
		/// series is given.
		/// </summary>
		public Indicators.EvraLor.EvraLorDelta EvraLorDelta(bool gui, int days_in_History, string alert_File, int alertSize, ChartFutures ninjaTraderInstrument_Value, bool reverseChart, Brush barColorDown, Brush barColorUp, Brush shadowColor, int shadowWidth)
		{
			return indicator.EvraLorDelta(Input, gui, days_in_History, alert_File, alertSize, ninjaTraderInstrument_Value, reverseChart, barColorDown, barColorUp, shadowColor, shadowWidth);
		}

		public Indicators.EvraLor.EvraLorDelta EvraLorDelta(ISeries<double> input , bool gui, int days_in_History, string alert_File, int alertSize, ChartFutures ninjaTraderInstrument_Value, bool reverseChart, Brush barColorDown, Brush barColorUp, Brush shadowColor, int shadowWidth)
		{
			return indicator.EvraLorDelta(input, gui, days_in_History, alert_File, alertSize, ninjaTraderInstrument_Value, reverseChart, barColorDown, barColorUp, shadowColor, shadowWidth);
		}
	}
}

namespace NinjaTrader.NinjaScript.Strategies
{
	public partial class Strategy : NinjaTrader.Gui.NinjaScript.StrategyRenderBase
	{
		/// <summary>
		/// Same forwarding for strategies, so a strategy shares the indicator cache.
		/// </summary>
		public Indicators.EvraLor.EvraLorDelta EvraLorDelta(bool gui, int days_in_History, string alert_File, int alertSize, ChartFutures ninjaTraderInstrument_Value, bool reverseChart, Brush barColorDown, Brush barColorUp, Brush shadowColor, int shadowWidth)
		{
			return indicator.EvraLorDelta(Input, gui, days_in_History, alert_File, alertSize, ninjaTraderInstrument_Value, reverseChart, barColorDown, barColorUp, shadowColor, shadowWidth);
		}

		public Indicators.EvraLor.EvraLorDelta EvraLorDelta(ISeries<double> input , bool gui, int days_in_History, string alert_File, int alertSize, ChartFutures ninjaTraderInstrument_Value, bool reverseChart, Brush barColorDown, Brush barColorUp, Brush shadowColor, int shadowWidth)
		{
			return indicator.EvraLorDelta(input, gui, days_in_History, alert_File, alertSize, ninjaTraderInstrument_Value, reverseChart, barColorDown, barColorUp, shadowColor, shadowWidth);
		}
	}
}

#endregion
