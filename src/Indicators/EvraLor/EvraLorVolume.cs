/*
 * Shows per-bar traded volume, signed delta and an ask/bid split in a separate NinjaTrader panel,
 * using per-minute figures fetched over HTTPS and live minute figures read through EvraLorTools.
 * When the indicator enters the Historical state it starts a 250 ms timer, and each tick marshals
 * IndicatorBuild onto the data thread. IndicatorBuild queries the server at most every 15 seconds
 * through SetData, Send_Query and GetData, which fill the minute dictionaries, and pulls live
 * current and previous minute totals through GetOnline. It then rebuilds the newest bars from
 * those sources. Receive_Object guards the fields these paths share. A draggable horizontal line
 * sets an alert threshold: volume above it moves to a separate plot and plays a sound, and
 * OnRender draws every bar itself.
 */
#pragma warning disable 1591, 1570
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using System.IO;
using System.Xml.Linq;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Custom;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.Gui.NinjaScript;
using StreamWriter = System.IO.StreamWriter;
using Path = System.IO.Path;
using Wpf = System.Windows.Controls;
using ChartFutures = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures;
using OverlayData = NinjaTrader.NinjaScript.AddOns.EvraLorTools.OverlayData;
using EvraLor_Authorizer = NinjaTrader.NinjaScript.AddOns.EvraLorTools.EvraLor_Authorizer;
using SharpDX;
#endregion
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	/// <summary>
	/// Chart indicator with four plot series, a small WPF toolbar drawn over the panel, and custom
	/// Direct2D rendering of the bars in place of the default plot styles.
	/// </summary>
	public class EvraLorVolume : Indicator
	{
		/// <summary>
		/// Base text of the toolbar label. UpdateAuthorizationIcon appends the bracketed instrument
		/// name to it once authorization is not denied.
		/// </summary>
		private const string IndicatorName = "#Volumes";

		#region Variables

		/// <summary>
		/// Set by Send_Query while an HTTP request is outstanding. SetData returns early while it
		/// is true unless CancelPreviousRequests is passed, so at most one timed query runs at a
		/// time.
		/// </summary>
		private bool query_in_progress = false;
		/// <summary>
		/// Upper bound of the IndicatorBuild loop, which handles bar indexes (bars ago) from
		/// last_counted_bar-1 down to 0. It starts at ChartBars.Count so every bar is built once,
		/// and it drops to 3 once any of the three newest bars has data. Alert changes raise it
		/// back to ChartBars.Count so that every bar is split again.
		/// </summary>
		private int last_counted_bar = 0;
		
		// ****************** Parameters ****************** //
		
		// Configuration parameters
		private int UpdateFreq = 15;		// in seconds
		/// <summary>
		/// Earliest time the next server query may start. DefaultValues sets it to now, so the
		/// first tick fetches at once, and each fetch pushes it UpdateFreq seconds ahead.
		/// </summary>
		private DateTime myUpdateTime = DateTime.MinValue;
		/// <summary>
		/// Open time of the fourth-newest bar, recorded once the newest bars are filled. It is sent
		/// as the lastloaded query argument and stays DateTime.MinValue until that happens.
		/// </summary>
		private DateTime last_loaded = DateTime.MinValue;	// Last loaded value
		
		// Volume parameters
		private string EvraLor_Instrument = "";	// EvraLor Instrument for the script
		
		// Receive data container
		private object Receive_Object = new object();
		/// <summary>
		/// Raw response body passed from Send_Query to GetData. It is written and read only under
		/// Receive_Object and is emptied after each parse, so an empty value means there is nothing
		/// new.
		/// </summary>
		private string Received_Data = "";

		// Current EvraLor Client
		private string evralor_client = "CDPA0000";
		
		// Other
		private bool got_access_denied = true;			// If access is denied
		/// <summary>
		/// Runtime copy of the Gui property. The F5/X/Z keys toggle it, and while it is false the
		/// icon update methods return without touching the toolbar.
		/// </summary>
		private bool GUI = true;						// GUI Displayed ?
		/// <summary>
		/// These four strings all use the "dd.MM.yyyy HH:mm" format, so IndicatorBuild can compare
		/// them directly with a bar's formatted open time and parse them with ParseExact.
		/// </summary>
		private string current_min_time = "";			// Current Minute in NT's GMT/Timezone format
		private string prev_min_time = "";				// Previous Minute in NT's GMT/Timezone format
		/// <summary>
		/// lastknowntime and lastknownminute come from the server's '*' line. They name the bar
		/// whose stored total includes a partial minute, and that minute, so the partial amount can
		/// be swapped for live figures.
		/// </summary>
		private string lastknowntime = "";				// Last known in NT's GMT/Timezone format
		private string lastknownminute = "";			// Last known minute in NT's GMT/Timezone format
		
		// Alert
		private int Alert_Size;
		/// <summary>
		/// Horizontal line in this panel whose price is the alert threshold. It is unlocked, so the
		/// user can drag it, and the timer copies the dragged price back into Alert_Size.
		/// </summary>
		private HorizontalLine Alert_Line;
		private bool Alert_Enabled;
		/// <summary>
		/// Sound play count per bar open-time key. Alert starts a key at 1 and plays while the
		/// count is 3 or less, so a bar sounds at most three times. Keys are removed when that
		/// bar's volume falls back to the threshold or below.
		/// </summary>
		private Dictionary<string, int> AlertTrigger = new Dictionary<string, int>();
		/// <summary>
		/// Time of the last sound per bar key. Alert uses it to keep plays for the same bar at
		/// least 10 seconds apart.
		/// </summary>
		private Dictionary<string, DateTime> PlayAlert = new Dictionary<string, DateTime>();
		
		// Time zone of received data
		private int GMT;
		private bool GMT_SET;
		
		// Loading
		private bool ready_to_fetch;
		/// <summary>
		/// Number of days of history requested, sent as the days argument of every query.
		/// </summary>
		private int history_length;
		
		// Online minute data
		private long current_min_volume;
		private long current_min_delta;
		private long prev_min_volume;
		private long prev_min_delta;
		private long lastknownvolume;
		private long lastknowndelta;
		
		// Loaded data by minute
		private SortedDictionary<DateTime, long> VolumeData = new SortedDictionary<DateTime, long>();
		private SortedDictionary<DateTime, long> DeltaData = new SortedDictionary<DateTime, long>();
		
		// Instrument and overlay selection
		private ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
		/// <summary>
		/// Chooses what OnRender draws over the volume bars. Only Delta and Ask_or_Bid draw an
		/// overlay.
		/// </summary>
		private OverlayData overlayinfo;
		
		// Authorization
		private EvraLor_Authorizer Authorizer;
		
		// Timer
		private System.Timers.Timer myTimer;
		
		// GUI controls
		private Canvas GUI_Panel;
		private Border GUI_Border;
		private Grid GUI_Grid;
		private Canvas Expiration_Canvas;
		private Grid Expiration_Grid;
		private System.Windows.Controls.Image Expiration_Icon;
		private Canvas Refresh_Canvas;
		private Grid Refresh_Grid;
		private System.Windows.Controls.Image Refresh_Icon;
		private System.Windows.Controls.Label Access_Denied_Label;
		private System.Windows.Controls.Label GUI_Indicator_Name;
		private Canvas Alert_Canvas;
		private Grid Alert_Grid;
		private System.Windows.Controls.Image Alert_Icon;
		
		// Colors
		private System.Windows.Media.Brush barColorAlert = Brushes.Brown;
		private System.Windows.Media.Brush barColorNormal = Brushes.DodgerBlue;
		private System.Windows.Media.Brush shadowColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34));
		private int shadowWidth = 1;
		private System.Windows.Media.Brush barColorDeltaP = Brushes.LimeGreen;
		private System.Windows.Media.Brush barColorDeltaN = Brushes.LightPink;
		private System.Windows.Media.Brush barColorAsk = Brushes.YellowGreen;
		private System.Windows.Media.Brush barColorBid = Brushes.Salmon;

		#endregion

	    #region NinjaScript System methods

	    /// <summary>
	    /// One HttpClient is shared by every query. CancelPendingRequests in Send_Query aborts any
	    /// older request still in flight, and the client is disposed when the state reaches
	    /// Terminated.
	    /// </summary>
	    private HttpClient Client = new HttpClient();

		/// <summary>
		/// Handles four states. SetDefaults declares the plots and defaults, Configure builds the
		/// client id, Historical starts the timer, toolbar and history length, and Terminated
		/// removes the alert line, data, HTTP client, GUI and timer.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description									= @"Volumes by EvraLor.example";
				Name										= "EvraLor #Volumes";
				Calculate									= Calculate.OnBarClose;
				IsOverlay									= false;
				BarsRequiredToPlot							= 0;
		        DisplayInDataBox 						    = true;
		        DrawOnPricePanel 							= true;
		        DrawHorizontalGridLines						= true;
		        DrawVerticalGridLines						= true;
		        PaintPriceMarkers							= true;
		        ScaleJustification				            = NinjaTrader.Gui.Chart.ScaleJustification.Right;
		        IsSuspendedWhileInactive					= false;
		        
		        Days_in_History								= 0;
		        Alert_File									= "Alert1";
		        AlertSize									= 0;
		        
		        Gui										    = true;
		        
				// The order of these AddPlot calls fixes the Values indexes used by the series
				// properties: 0 VolumesAlert, 1 Volumes, 2 Delta, 3 AskBid. Reordering them breaks
				// those properties.
				AddPlot(barColorNormal, "Alert Volumes");						// Volume Alert Plot Adding
				AddPlot(barColorNormal, "Volumes");								// Volume Plot Adding
				// The Delta and AskBid plots get transparent strokes so the default plot drawing
				// shows nothing. Their values are still stored and read by OnRender for the
				// overlay.
				AddPlot(new Stroke(Brushes.Transparent,6), PlotStyle.Bar, "not in use");		// Delta plot Adding
				AddPlot(new Stroke(Brushes.Transparent,6), PlotStyle.Bar, "not in use ");					// Ask/Bid plot Adding
			}
			else if (State == State.Configure)
			{
				// Default Set
				DefaultValues();
				
				// Set EvraLor ClientID
				evralor_client = "CDPV" + EvraLorTools.Get_EvraLor_Client_ID();
			}
			else if (State == State.Terminated)
			{
				try
				{
					// Removes this instance's alert line by its client-specific name. Any
					// exception, such as the object not existing, is ignored.
					RemoveDrawObject("EvraLor_Alert_" + evralor_client);
				}
				catch
				{
				}
				
				
				// Reset
				VolumeData.Clear();
				DeltaData.Clear();
				
				// Close Client
				Client.Dispose();

				// Dispose GUI
				DisposeGUI();
				
				// Timer Enabled
				if(myTimer != null)
				{
					// The timer is disabled and its handler detached before the reference is
					// dropped, so no further tick can call into a terminated indicator.
					myTimer.Enabled = false;
                    myTimer.Elapsed -= TimerEventProcessor;		
                    myTimer = null;
				}
				
			}
			else if (State == State.Historical)
			{

        		// System.Timers.Timer raises Elapsed on a thread-pool thread. TimerEventProcessor
        		// therefore goes through TriggerCustomEvent before touching series.
        		myTimer = new System.Timers.Timer();
                myTimer.Elapsed += TimerEventProcessor;
                myTimer.Interval = 250;   		// Timer ticks each 250 ms
                myTimer.Enabled = true;
				
                // Copies the user setting into the runtime flag that the hotkeys later toggle.
                GUI = Gui;		// Remember GUI Status in local variable

                // Clears all loaded and live data again, so a reload starts from an empty state.
                DefaultValues();

                BuildGUI();
                
                // Makes the first IndicatorBuild pass cover every bar of the chart.
                last_counted_bar = ChartBars != null ? ChartBars.Count : 0;
				
                // Set Days to Load			
                if (Days_in_History == 0)
                {
                    // With Days_in_History at 0, the request covers the span from the first bar to
                    // now plus 2 days. For example, a first bar 10 days old gives history_length
                    // 12.
                    history_length = (DateTime.Now - Time.GetValueAt(0)).Days + 2;
                }
                else
                {
                    history_length = Days_in_History;
                }
                
                
                
                // Alert Init for first time
                if (AlertSize > 0)
                {
                    // A non-zero AlertSize property turns the alert on from the start, with that
                    // value as the threshold. DrawAlertLine is then called lazily on the first
                    // tick.
                    Alert_Enabled = true;
                    Alert_Size = AlertSize;
                }
				
			}

		}
        
		
		/// <summary>
		/// F5 and X show the toolbar and Z hides it. Any other key is marked unhandled so the chart
		/// still processes it.
		/// </summary>
		private void ChartKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
		    if (e.Key == System.Windows.Input.Key.F5)
		    {
				Restore_Indicator();
			}
			else if (e.Key == System.Windows.Input.Key.X)
		    {
				Restore_Indicator();
			}
			else if (e.Key == System.Windows.Input.Key.Z)
		    {
				Remove_GUI();
			}
			else
			{
				e.Handled = false;
				return;
			}
			
			e.Handled = true;
		}
		
		/// <summary>
		/// Only hides the panel and leaves it in the chart's control collection, so
		/// Restore_Indicator can show it again without rebuilding it.
		/// </summary>
		private void Remove_GUI()
		{
			GUI_Panel.Visibility = Visibility.Hidden;
			GUI = false;
		}		
		
		private void Restore_Indicator()
		{
			GUI_Panel.Visibility = Visibility.Visible;
			GUI = true;
		}
		
		/// <summary>
		/// Turns the instrument code returned in the response header into label text. A known code
		/// gets a descriptive name, an unknown non-empty code shows as "#code", a code containing
		/// "Alert" shows ACCESS DENIED, and an empty code stays "Loading...". For example, "ES"
		/// returns "   [ #ES S&amp;P500 ] ", and res=false returns an empty string.
		/// </summary>
		private string Get_Full_Instrument_Name(bool res=true)
		{
			string inst_name = "Loading...";
			
			if(EvraLor_Instrument == "6A") 	inst_name = "#6A AUD/USD";
			if(EvraLor_Instrument == "6B") 	inst_name = "#6B GBP/USD";
			if(EvraLor_Instrument == "6C") 	inst_name = "#6C USD/CAD";	    		    		    		    
			if(EvraLor_Instrument == "6E") 	inst_name = "#6E EUR/USD";
			if(EvraLor_Instrument == "6J") 	inst_name = "#6J USD/JPY";
			if(EvraLor_Instrument == "6S") 	inst_name = "#6S USD/CHF";
			if(EvraLor_Instrument == "6N") 	inst_name = "#6N NZD/USD";
			if(EvraLor_Instrument == "6M") 	inst_name = "#6M USD/MXN";	   
			if(EvraLor_Instrument == "FDAX") 	inst_name = "#FDAX Dax40";
			if(EvraLor_Instrument == "BRN") 	inst_name = "#BRN Brent Oil";
			if(EvraLor_Instrument == "CL") 	inst_name = "#CL Crude Oil";
			if(EvraLor_Instrument == "GC") 	inst_name = "#GC Gold (XAU/USD)";			
			if(EvraLor_Instrument == "ES") 	inst_name = "#ES S&P500";
			if(EvraLor_Instrument == "NQ") 	inst_name = "#NQ Nasdaq100";
			if(EvraLor_Instrument == "MNQ") 	inst_name = "#MNQ Micro Nasdaq";			
			if(EvraLor_Instrument == "YM") 	inst_name = "#YM Dow Jones";
			if(EvraLor_Instrument == "DX") 	inst_name = "#DX Dollar Index";
			if(EvraLor_Instrument == "ZB") 	inst_name = "#ZB US Bonds";			
			if(EvraLor_Instrument == "NG") 	inst_name = "#NG Natural Gas";
			if(EvraLor_Instrument == "SI") 	inst_name = "#SI Silver (XAG/USD)";
			if(EvraLor_Instrument == "HG") 	inst_name = "#HG Copper";
			if(EvraLor_Instrument == "ZW") 	inst_name = "#ZW Wheat";
			if(EvraLor_Instrument == "BTC") 	inst_name = "#BTC Bitcoin";
			if(EvraLor_Instrument == "RI") 	inst_name = "#RI RTS Index";
			if(EvraLor_Instrument == "ETH") 	inst_name = "#ETH Etherium";
			if(EvraLor_Instrument == "FESX") 	inst_name = "#FESX EuroStoxx";
			if(EvraLor_Instrument == "NIFTY") 	inst_name = "#NIFTY NSE Index";
			if(EvraLor_Instrument == "BANKNIFTY") 	inst_name = "#BANKNIFTY NSE Index";						
			if(EvraLor_Instrument == "RTY") 	inst_name = "#RTY Russel 2000";
			if(EvraLor_Instrument == "WIN") 	inst_name = "#WIN iBovespa Index";
			if(EvraLor_Instrument == "WDO") 	inst_name = "#WDO USD/BRL";			
			

			// Fallback for codes missing from the list above. It applies only while the text is
			// still the placeholder and a code has been received.
			if(inst_name == "Loading..." && EvraLor_Instrument != "")
			{
				inst_name = "#" + EvraLor_Instrument;
			}
			
			if(EvraLor_Instrument.Contains("Alert"))
			{
				inst_name = "ACCESS DENIED";
			}
			
			
			if(res) return "   [ " + inst_name + " ] ";
			return "";
		}


		/// <summary>
		/// Resets the loading state, the minute data and the live fields to their initial values.
		/// It runs in both Configure and Historical, and it creates the Authorizer once when a
		/// chart exists.
		/// </summary>
		protected void DefaultValues()
		{
			// Reset
			last_counted_bar = 0;
			// Setting the next fetch time to now makes the first timer tick query immediately.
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
			lastknownminute = "" ;
			lastknownvolume = 0;
			lastknowndelta = 0;

			// HttpClient accepts a Timeout change only before its first request, so this must run
			// before the timer's first fetch.
			Client.Timeout = TimeSpan.FromSeconds(30);
			

			
			// Removes any alert line left from an earlier run of this instance. Errors are
			// ignored.
			try
				{
					RemoveDrawObject("EvraLor_Alert_" + evralor_client);
				}
				catch
				{
				}
			
			
			// Create Authorizer
			if(ChartControl != null && Authorizer == null)
			{
				// The Authorizer is created on the chart's UI dispatcher because it owns a window.
				// Creation failures are swallowed, which leaves Authorizer null, and later callers
				// either check for null or catch the exception.
				Dispatcher.InvokeAsync((() =>
				{
					try
					{
						Authorizer = new EvraLor_Authorizer();
					}
					catch
					{
					}
				}));		
			}
			
		}
		
		
		// Time based timer
		private void TimerEventProcessor(Object myObject,EventArgs myEventArgs) 
		{
			// Update Alert Line
			if(Alert_Enabled)
			{
				// Ensure it exists
				if(Alert_Line == null)
				{
					// With the alert enabled the line must exist before its price is read below.
					DrawAlertLine();
				}
				
				// Monitor Drawn Object
				if (	DrawObjects[Alert_Line.Name] != null
							&& 	DrawObjects[Alert_Line.Name] is HorizontalLine
							&&  ((IChartObject)DrawObjects[Alert_Line.Name]).ChartPanel.PanelIndex == ChartPanel.PanelIndex)
				{
					// The drawn object is looked up by the same name DrawAlertLine assigns. When
					// the user has dragged it in this panel, its new price is copied into
					// Alert_Line.
					double newalertprice = ((HorizontalLine)DrawObjects["EvraLor_Alert_" + evralor_client]).StartAnchor.Price;
					
					if(Alert_Line.StartAnchor.Price != newalertprice)
					{
						Alert_Line.StartAnchor.Price = newalertprice;
					}
				}
				
				
				
				// Check if price change
				if((int)Alert_Line.StartAnchor.Price != Alert_Size)
				{
					Alert_Size = (int)(Alert_Line.StartAnchor.Price);
					// A line dragged below zero is clamped back to 0, for both the threshold and
					// the line itself.
					if(Alert_Size < 0)
					{
						Alert_Size = 0;
						Alert_Line.StartAnchor.Price = 0;
					}
					
					// A new threshold changes how every bar splits between the normal and alert
					// plots, so the next build covers the whole chart.
					last_counted_bar = ChartBars.Count;
				}
			}
			
			// TriggerCustomEvent runs IndicatorBuild with the indicator's series in a valid
			// context. Any exception from the build is discarded so the timer keeps ticking.
			TriggerCustomEvent(o => {
						try
						{
						    IndicatorBuild();
						}
						catch
						{
						}
					}, null);
				
				// Repaints after each tick so newly written plot values and line moves appear.
				ForceRefresh();

			
		}
		
		
		/// <summary>
		/// Rebuilds the plot values of bars from live and server minute data. It first starts a
		/// server query if one is due and refreshes the live minute fields, then walks the bars
		/// under Receive_Object. Each bar sums its minutes into Volumes and Delta, derives AskBid,
		/// patches the bar named by the server's '*' line with live figures, and fills the newest
		/// bar from live data when the server has none yet.
		/// </summary>
		protected void IndicatorBuild()
		{
			// Triggering New Data Receiving | Request new value every UpdateFreq seconds
				ready_to_fetch = myUpdateTime <= DateTime.Now;
				// SetData is started without awaiting. Its response is parsed later by GetData at
				// the end of Send_Query, and this method only sees the result on a following tick.
				if(ready_to_fetch)
				{
					myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				
					// Call Request
					SetData();
				}
			
			// Request for Pressure Info
			GetOnline();
			
			// Lock Receiving Object
			lock(Receive_Object)
			{
				
				// Process the full chart, bar by bar
				for(int i=last_counted_bar; i > 0; i--)
				{
					// j is a bars-ago index. Counting i down handles the oldest bar in range first
					// and the newest bar (j = 0) last.
					int j = i - 1;
					
					// Time[j] is the bar's closing timestamp, so subtracting the period gives its
					// open time. For example, a 5-minute bar stamped 10:05 opens at 10:00 and
					// covers the minute keys 10:00 to 10:04.
					DateTime opentime	= Time[j].AddMinutes(Period() * -1);
					
					string opentime_full = opentime.ToString("dd.MM.yyyy HH:mm");
					
					DateTime closetime	= Time[j];

					long bidvol = 0;
					long askvol = 0;
					
					long deltavol = 0;
					long sum = 0;
					
					// For 1-minute bars the minute key equals the bar's open time, so a single
					// lookup is enough. Here bidvol takes the volume and askvol the delta.
					if(Period() == 1)
					{
						if(VolumeData.ContainsKey(opentime))
						{
							bidvol = VolumeData[opentime];
							askvol = DeltaData[opentime];
						}
					}
					else
					{
						// Longer bars sum every stored minute in [open, close). The close minute
						// belongs to the next bar, so a 5-minute bar from 10:00 sums 10:00 to
						// 10:04.
						bidvol = VolumeData.Where(kvp => kvp.Key >= opentime && kvp.Key < closetime).Sum(o => o.Value);
						askvol = DeltaData.Where(kvp => kvp.Key >= opentime && kvp.Key < closetime).Sum(o => o.Value);
					}

					
					// A bar counts as loaded only with positive volume. Bars with no or zero
					// volume keep their earlier plot values, except for the newest bar, which the
					// live fallback further down fills.
					bool Success = (bidvol > 0);

					
					if(Success)
					{
						// Calculated Bar
						deltavol = (bidvol + askvol) / 2;
						sum = bidvol - deltavol;
						
						Volumes[j] = bidvol;
						Delta[j] = askvol;
						AskBid[j] = ( deltavol >= sum ? deltavol : sum);
						
						// Once any of the three newest bars has data, later ticks recompute only j
						// = 2, 1 and 0. last_loaded becomes the open time of the bar just before
						// them.
						if(j < 3)
						{
							last_counted_bar = 3;			// Stop counting, exit from the most current not completed minute
							last_loaded = Time[3].AddMinutes(Period() * -1);
						}
						
						// The server's '*' line names this bar as one whose total includes a
						// partial minute (lastknownminute with lastknownvolume and
						// lastknowndelta). That partial minute is removed and replaced with the
						// matching live figures. If any of the four times is still empty,
						// ParseExact throws and the bar keeps the server totals.
						if(opentime_full == lastknowntime)
						{
							// Parse last known time
							try
							{	
								DateTime temp = DateTime.ParseExact(lastknowntime, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
		
								// Parse last known minute
								DateTime lastreceived = DateTime.ParseExact(lastknownminute, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);	
								
								// Parse Current Minute
								DateTime curminute = DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);	
								
								// Parse Previous Minute
								DateTime prevminute = DateTime.ParseExact(prev_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);	
													
								/*
									Previous Minute Device and adding
								*/
								if(lastreceived == prevminute)
								{
									// Calculated Bar
									bidvol = bidvol - lastknownvolume + prev_min_volume;
									askvol = askvol - lastknowndelta + prev_min_delta;
									
									deltavol = (bidvol + askvol) / 2;
									sum = bidvol - deltavol;
									
									Volumes[j] = bidvol;
									Delta[j] = askvol;
									AskBid[j] = ( deltavol >= sum ? deltavol : sum);
									
									if(curminute < closetime)
									{
										bidvol += current_min_volume;
										askvol += current_min_delta;
									
										// Calculated Bar
										deltavol = (bidvol + askvol) / 2;
										sum = bidvol - deltavol;
										
										Volumes[j] = bidvol;
										Delta[j] = askvol;
										AskBid[j] = ( deltavol >= sum ? deltavol : sum);	
									}
								}
								
								/*
									Current Minute Device and adding
								*/
								if(lastreceived == curminute)
								{
									// Calculated Bar
									bidvol = bidvol - lastknownvolume + current_min_volume;
									askvol = askvol - lastknowndelta + current_min_delta;
									
									deltavol = (bidvol + askvol) / 2;
									sum = bidvol - deltavol;
									
									Volumes[j] = bidvol;
									Delta[j] = askvol;
									AskBid[j] = ( deltavol >= sum ? deltavol : sum);		
								}
								
							}
							catch
							{
							}
						}
						
						// Process Alert is enabled
						if(Alert_Enabled)
						{
							
							// Ensure it exists
							if(Alert_Line == null)
							{
								DrawAlertLine();
							}
							
							
							
							// Monitor Drawn Object
							Alert_Size = (int)(Alert_Line.StartAnchor.Price);
							
							
							// Alert Triggering
							if(Volumes[j] > Alert_Size)
							{
								// Transfer Value to Alert plot
								VolumesAlert[j] = Volumes[j];
								
								// Clear Value on Normal plot for this candle
								Volumes[j] = (Alert_Size > 0 ? Alert_Size : 0);
								
								
								
								// Play Sound on CloseMinute
								if(j == 0)
								{
									Alert(opentime_full);
								}
							}
							else
							{
								// Volume at or below the threshold clears this bar's play count
								// and last play time, so the alert can sound again if the bar
								// rises above it later.
								if(AlertTrigger.ContainsKey(opentime_full))
								{
									try
									{
										PlayAlert.Remove(opentime_full);
										AlertTrigger.Remove(opentime_full);
									}
									catch
									{
									}
								}
							}
							
							
						}
						
						
					}
					
					// Get Full data
					if(j == 0 && !Success)
					{
						try
						{	
							// Parse Current Minute
							DateTime curminute = DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);	
							
							// Content for current minute is in cached and waiting
							if(opentime_full == prev_min_time)
							{
								bidvol = prev_min_volume;
								askvol = prev_min_delta;
								
								// Calculated Bar
								deltavol = (bidvol + askvol) / 2;
								sum = bidvol - deltavol;
								
								Volumes[j] = bidvol;
								Delta[j] = askvol;
								AskBid[j] = ( deltavol >= sum ? deltavol : sum);

								if(curminute < closetime)
								{
									bidvol += current_min_volume;
									askvol += current_min_delta;

									// Calculated Bar
									deltavol = (bidvol + askvol) / 2;
									sum = bidvol - deltavol;
									
									Volumes[j] = bidvol;
									Delta[j] = askvol;
									AskBid[j] = ( deltavol >= sum ? deltavol : sum);
								}
							}
							
							// Show Current  Minute, since some data are provided in CD.Client already
							if(opentime_full == current_min_time)
							{
								bidvol = current_min_volume;
								askvol = current_min_delta;
								
								// Calculated Bar
								deltavol = (bidvol + askvol) / 2;
								sum = bidvol - deltavol;
								
								Volumes[j] = bidvol;
								Delta[j] = askvol;
								AskBid[j] = ( deltavol >= sum ? deltavol : sum);
							}
							
							// Process Alert is enabled
							if(Alert_Enabled)
							{
								
								// Ensure it exists
								if(Alert_Line == null)
								{
									DrawAlertLine();
								}
								
								
								
								// Monitor Drawn Object
								Alert_Size = (int)(Alert_Line.StartAnchor.Price);
								
								
								// Alert Triggering
								if(Volumes[j] > Alert_Size)
								{
									// Transfer Value to Alert plot
									VolumesAlert[j] = Volumes[j];
									
									// Clear Value on Normal plot for this candle
									Volumes[j] = (Alert_Size > 0 ? Alert_Size : 0);
									
									// Play Sound on CloseMinute
									if(j == 0)
									{
										Alert(opentime_full);
									}
								}
								else
								{
									if(AlertTrigger.ContainsKey(opentime_full))
									{
										try
										{
											PlayAlert.Remove(opentime_full);
											AlertTrigger.Remove(opentime_full);
										}
										catch
										{
										}
									}
								}
								
								
							}
						}
						catch
						{
						}
					}
					
				} // for(int i=last_counted_bar; i > 0; i--)
				
				
			} // lock(Receive_Object)
			
		}
		
		
		
		/// <summary>
		/// Plays the alert sound for one bar key, at most three times per key and at least 10
		/// seconds apart, then shows "ALERT IS PLAYING " in the label. The next authorization icon
		/// update rewrites that label.
		/// </summary>
		private void Alert(string key)
		{
			if(!AlertTrigger.ContainsKey(key))
			{
				AlertTrigger[key] = 1;
			}
			
			if(AlertTrigger[key] <= 3)
			{
				DateTime lasttrigger = DateTime.MinValue;
				
				if(PlayAlert.ContainsKey(key))
				{
					lasttrigger = PlayAlert[key];
				}
				
				// A key never played has lasttrigger DateTime.MinValue, so the first call always
				// passes the 10-second check.
				if((DateTime.Now - lasttrigger).TotalSeconds > 10)
				{
					PlayAlert[key] = DateTime.Now;
					
					// Trigger Count
					AlertTrigger[key] = AlertTrigger[key] + 1;
					
					try
					{
						// The file is looked up as <install dir>\sounds\<Alert_File>.wav. Any
						// failure only prints a message.
						PlaySound(NinjaTrader.Core.Globals.InstallDir + @"\sounds\" + Alert_File +  ".wav");
					}
					catch
					{
						this.Print("PlaySound error (File Not Found?)");
					}
					
					// Tray Show message
					if(ChartControl != null && GUI)
					{
						ChartControl.Dispatcher.InvokeAsync((() =>
						{
							GUI_Indicator_Name.Content = "ALERT IS PLAYING ";
						}));	
					}
				}
				
			}
			
		}
		
        /// <summary>
        /// Returns the bar length in minutes: the period value for minute bars, 1440 for daily and
        /// 10080 for weekly. Other types return 60, but SetData sends no query for them. For
        /// example, a 15-minute chart returns 15.
        /// </summary>
        protected int Period()
        {
			int multiplier = 60;	// in minutes for Minute Bars
			
            if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute)	// Minutes Multiplier
            {
                multiplier = Bars.BarsPeriod.Value; // Minute period (1,3,4,5,10, etc...)
            }
			
            if(Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day)		// daily
            {
				multiplier = 1440;
            }
			
			if(Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)		// Weekly
            {
				multiplier = 10080;
            }
			
			return multiplier;
        }
		
		
		/// <summary>
		/// Builds and sends one server query. The selected instrument enum is mapped to the
		/// server's short code, with AUTO and the divider entries staying "AUTO", and charts that
		/// are not minute, daily or weekly are rejected. Send_Query is started without awaiting and
		/// hands its result to GetData itself.
		/// </summary>
		protected async Task SetData(bool CancelPreviousRequests = false)
		{
			if(query_in_progress && !CancelPreviousRequests) return;

			// Set EvraLor Instrument and GMT Options
			string chart_instrument = "AUTO";		// default instrument to be used in EvraLor
			
			if(NinjaTraderInstrument != ChartFutures.AUTO)
			{
				switch(NinjaTraderInstrument)
				{
					case ChartFutures.AUDUSD__6A:
						chart_instrument = "6A";													
						break;
						
					case ChartFutures.GBPUSD__6B:
						chart_instrument = "6B";					
						break;
					
					case ChartFutures.USDCAD__6C:
						chart_instrument = "6C";
						break;
						
					case ChartFutures.EURUSD__6E:
						chart_instrument = "6E";
						break;
						
					case ChartFutures.USDJPY__6J:	
						chart_instrument = "6J";
						break;
						
					case ChartFutures.USDCHF__6S:
						chart_instrument = "6S";
						break;
						
					case ChartFutures.NZDUSD__6N:
						chart_instrument = "6N";
						break;
						
					case ChartFutures.USDMXN__6M:
						chart_instrument = "6M";
						break;
					
					case ChartFutures.GC__XAUUSD_Gold:
						chart_instrument = "GC";
						break;
						
					case ChartFutures.CL__Crude_Oil:
						chart_instrument = "CL";
						break;
						
					case ChartFutures.ES__SP500:
						chart_instrument = "ES";
						break;
						
					case ChartFutures.NQ__Nasdaq100:
						chart_instrument = "NQ";
						break;	
						
					case ChartFutures.MNQ__Micro_Nasdaq:
						chart_instrument = "MNQ";
						break;						
						
					case ChartFutures.YM__Dow_Jones_US30:
						chart_instrument = "YM";
						break;

					case ChartFutures.FDAX__Dax40:
						chart_instrument = "FDAX";
						break;

					case ChartFutures.RTY__Russel_2000:
						chart_instrument = "RTY";
						break;	
						
					case ChartFutures.BRN__Brent_Oil:
						chart_instrument = "BRN";
						break;
						
					case ChartFutures.NG__Natural__Gas:
						chart_instrument = "NG";
						break;
					
					case ChartFutures.SI__XAGUSD_Silver:
						chart_instrument = "SI";
						break;

					case ChartFutures.DX__Dollar_Index:
						chart_instrument = "DX";
						break;

					case ChartFutures.FESX__Euro_Stoxx50:
						chart_instrument = "FESX";
						break;
						
					case ChartFutures.ZB__US_Bonds:
						chart_instrument = "ZB";
						break;

					case ChartFutures.HG__Copper:
						chart_instrument = "HG";
						break;

					case ChartFutures.ZW__Wheat:
						chart_instrument = "ZW";
						break;
						
						
					case ChartFutures.WIN__iBovespa:
						chart_instrument = "WIN";
						break;
						
					case ChartFutures.WDO__USDBRL:
						chart_instrument = "WDO";
						break;
					
					case ChartFutures.BTCUSDT__Bitcoin:
						chart_instrument = "BTC";
						break;
					
					case ChartFutures.ETHUSDT__Etherium:
						chart_instrument = "ETH";
						break;

					case ChartFutures.ADAUSDT__Cardano:
						chart_instrument = "ADAUSD";
						break;

					case ChartFutures.APEUSDT__ApeCoin:
						chart_instrument = "APEUSD";
						break;

					case ChartFutures.AVAXUSDT__Avalanche:
						chart_instrument = "AVAXUSD";
						break;

					case ChartFutures.BNBUSDT__Binance_Coin:
						chart_instrument = "BNBUSD";
						break;

					case ChartFutures.DOTUSDT__Polkadot:
						chart_instrument = "DOTUSD";
						break;

					case ChartFutures.FTMUSDT__Fantom:
						chart_instrument = "FTMUSD";
						break;

					case ChartFutures.GMTUSDT__Green_Metaverse:
						chart_instrument = "GMTUSD";
						break;

					case ChartFutures.LINKUSDT__ChainLink:
						chart_instrument = "LINKUSD";
						break;

					case ChartFutures.LITUSDT__Litentry:
						chart_instrument = "LITUSD";
						break;

					case ChartFutures.LTCUSDT__LiteCoin:
						chart_instrument = "LTCUSD";
						break;

					case ChartFutures.NEARUSDT__Near_Protocol:
						chart_instrument = "NEARUSD";
						break;

					case ChartFutures.PEOPLEUSDT_ConstitutionDAO:
						chart_instrument = "PEOPLEUSD";
						break;

					case ChartFutures.SOLUSDT__Solana:
						chart_instrument = "SOLUSD";
						break;

					case ChartFutures.TRXUSDT__Tron:
						chart_instrument = "TRXUSD";
						break;

					case ChartFutures.WAVESUSDT__Waves:
						chart_instrument = "WAVESUSD";
						break;

					case ChartFutures.XRPUSDT__Ripples:
						chart_instrument = "XRPUSD";
						break;


					// Dividers
					case ChartFutures.___________________:
					case ChartFutures.__________________:
					case ChartFutures._________________:
					case ChartFutures.________________:
						chart_instrument = "AUTO";		// default instrument to be used in EvraLor
						break;
				
				}
			}
			
			// The codes in the switch are already upper case, so this only affects values assigned
			// elsewhere.
			chart_instrument = chart_instrument.ToUpper();
			
    		string opentime_in_NT = NinjaTrader.Core.Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");	// Not important!
			string instrument = Instrument.MasterInstrument.Name;
			
		    // Any other bar type prints a message and sends nothing, so the minute dictionaries
		    // stay empty.
		    if(Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Minute && 	// works on minute, daily and weekly bars
					  Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Day &&
					  Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Week
			)
			{
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());	// Only standard chart are supported by EvraLor Server
				return;
			}
		    
			// Times go out as "yyyy.MM.dd HH:mm", which differs from the "dd.MM.yyyy HH:mm" format
			// the response uses. The chart's master instrument name is sent as the symbol.
			Send_Query(instrument, Period(), DateTime.Now.ToString("yyyy.MM.dd HH:mm"), opentime_in_NT, chart_instrument, last_loaded);
		}
		        
		        
		/// <summary>
		/// Performs the HTTP GET with the chart, period, time and history arguments. A body
		/// starting with "alert" (case-insensitive) triggers an authorization refresh and exactly
		/// one retry. The final body is stored in Received_Data under the lock, query_in_progress
		/// is cleared, and GetData parses it.
		/// </summary>
		private async Task Send_Query(string symbol, int period, string timecurrent, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{
			string dsl_host		= "evralor.example";
			string dsl_path 	= "/scripts/global_vd.php";
			string dsl_arg		= "?symbol=" + symbol + "&timeframe=" + period + "&usertime=" + timecurrent + "&lastopen=" + timecurrent_in_NT + "&instrument=" + chartinstrument + "&lastloaded=" + lastloaded.ToString("yyyy.MM.dd HH:mm") + "&mtgmt=AUTO&premium=5.0&ver=5.2&days=" + history_length + "&company=NinjaTrader%20Indicators";
			string _Data = "";
			
			// Start Query
			query_in_progress = true;
			
			string myquery = "https://" + dsl_host+dsl_path+dsl_arg;
		

			try
			{
				// Cancels any earlier request still pending on the shared client, so an older,
				// slower response cannot arrive after this one.
				Client.CancelPendingRequests();
				var result = await Client.GetAsync(myquery);

				if (result.IsSuccessStatusCode)
				{
					var response = await result.Content.ReadAsStringAsync();

					_Data = response.ToString();
					
					// Request Failed
					if(_Data.Substring(0,5).ToLower() == "alert")
					{
						await RefreshAuthorization();
						
						result = await Client.GetAsync(myquery);
						
						if (result.IsSuccessStatusCode)
						{
							var response2 = await result.Content.ReadAsStringAsync();
		
							_Data = response2.ToString();
						}
						
					}
				}
			}
			catch(Exception)
			{
			}


			/*
				Parse Received data
			*/

			// Store for placing on the chart via Render Loops
			lock(Receive_Object)
			{
				Received_Data = _Data;
			}
			
			// Data is received
			query_in_progress = false;

			// Check for new data
			GetData();
		}
		
		
		/// <summary>
		/// Parses one stored response. Lines after the header are either "time;volume;delta" minute
		/// rows merged into the dictionaries or a "*time;minute;volume;delta" row for the partial
		/// minute. The header gives the instrument code and GMT offset until GMT_SET latches.
		/// Finally it updates the authorization icon and subscribes this client to the instrument
		/// through EvraLorTools.
		/// </summary>
		private void GetData()
		{
			if(Received_Data == "") return;
			
			string recdata = "";
			
			lock(Receive_Object)
			{
				recdata = Received_Data;
			
				// Process Received Data
				try
				{
					// Verify Access is OK
					if(recdata.Substring(0,5).ToLower() == "alert")
					{
						// got_access_denied starts true, so the first good response always calls
						// RefreshAuthorization, and later good responses do so only after another
						// denial.
						got_access_denied = true;
					}
					else if(got_access_denied)
					{
						got_access_denied = false;
						RefreshAuthorization();	
					}
					
					
					// The '*' values are cleared on every response, so a partial minute named in
					// an older response is not patched again.
					lastknowntime = "";
					lastknownminute = "";
					lastknownvolume = 0;
					lastknowndelta = 0;
					
					string[] lines = recdata.Split('\n');
					
					int line_count = lines.Count();

					for(int i=1; i < line_count; i++)
					{
						// Through each line
						string line = lines[i];
							
						try
						{
							
						
							string[] data = line.Split(';');
							
							/*
								Query Data
							*/
							if(data.Count() == 3)
							{
								// Data for the candle (closing time)
								string datakey = data[0];
								
								DateTime keytime;
								try
								{
									keytime = DateTime.ParseExact(datakey, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
								}
								catch
								{
									continue;	// go to the next line
								}
								// Convert.ToInt32 throws for values outside the int range, which
								// drops that line through the catch.
								long volume = Convert.ToInt32(data[1]);
								long delta = Convert.ToInt32(data[2]);

								// Ensure not existing with higher value, in this case don't overwrite
								if(VolumeData.ContainsKey(keytime))
								{
									// don't overwrite with outdated data
									if(VolumeData[keytime] > volume)
									{
										volume = VolumeData[keytime];
										if(DeltaData.ContainsKey(keytime))
										{
											delta = DeltaData[keytime];
										}
									}
								}
								VolumeData[keytime] = volume;
								DeltaData[keytime] = delta;
								
							}
							
							/*
								Query Data
							*/
							if(data.Count() == 4 && line[0] == '*')		// Last known, returned by CD.Client
							{
								// The data[0] field carries the leading '*', which is stripped so
								// the time matches a bar's formatted open time.
								lastknowntime 	= data[0].Substring(1);	// Skip * at the beginning
								lastknownminute = data[1];
								lastknownvolume = Convert.ToInt64(data[2]);
								lastknowndelta 	= Convert.ToInt64(data[3]);
								
							}
							
								

						}
						catch
						{
						}
						
					}
					
					
					/*
						System data comming right before the data
					*/
					if(line_count > 0)
					{
						try
						{
							
							// The header is read only until a GMT offset in "[n]" has been parsed.
							// After that, both EvraLor_Instrument and GMT stay fixed, even though
							// DefaultValues clears EvraLor_Instrument.
							if(lines[0].Length > 5 && !GMT_SET)		// Parse AD.Client/CD.Client GMT and client instrument
							{
								
								// The instrument code is the first space-separated word after
								// leading spaces. The GMT offset is the integer between the first
								// '[' and the first ']'. A '[' at position 0 fails the start > 0
								// test.
								var firsts = lines[0].TrimStart(' ');
								EvraLor_Instrument = firsts.Split(' ')[0];
								
								int start = lines[0].IndexOf("[");
								int end = lines[0].IndexOf("]");
								
								if(start > 0 && end > 0)
								{
									GMT = Convert.ToInt32(lines[0].Substring(start +1, end-start-1));
									GMT_SET = true;
								}
								
							}
							
						}
						catch
						{
							
						}
						
					}
					

				}
				catch
				{
				}
				
				
				// Clearing the buffer makes a repeated GetData call without a new response return
				// at the first check.
				Received_Data = "";
				
			}

			// Update Authorization status
			UpdateAuthorizationIcon();
			
			// Subscribre Instrument for this Client
			EvraLorTools.Subscribe(evralor_client, EvraLor_Instrument);

		}

		
		/// <summary>
		/// Reads whatever live data EvraLorTools currently holds for this client and parses it when
		/// it is non-empty. Exceptions are discarded.
		/// </summary>
		private async Task GetOnline()
		{
			string response = "";
			
			try
			{
				response = EvraLorTools.GetOnlineData(evralor_client);
				
				if(response != "")
				{
					ProcessOnlineData(response);
				}
			}
			catch
			{
			}
			
		}
		
		
		/// <summary>
		/// Each response line is "client:current!previous!third". Only lines whose client equals
		/// evralor_client are used, and only the first two parts are read, each as
		/// "unixSeconds;volume;delta". The timestamps are shifted by GMT hours and formatted as
		/// minute keys matching the bar keys, and the loop stops at the first line for this client.
		/// </summary>
		private void ProcessOnlineData(string response)
		{
			if(response.Length == 0) return;
			
			string[] split = response.Split('\n');	// Split requests in lines
			int rows = split.Count();
			
			try
			{
			
				// Parse each line
				for(int i=0; i < rows; i++)
				{
					string line = split[i];
					
					try
					{
						// A line containing more than one ':' gives more than two parts and is
						// ignored.
						string[] data = line.Split(':');
					
						if(data.Count() == 2)			// data + client
						{
							string client = data[0];
							string response_data = data[1];

							if(client == evralor_client)
							{
								string[] datadata = response_data.Split('!');			// Split elements of data
								
								// Process only complete data
								if(datadata.Count() == 3)
								{
									string curData = datadata[0];
									string prevData = datadata[1];
									
									string prevMin_data_key = "";
									long prevMin_data_volume = 0;
									long prevMin_data_delta = 0;
									
									string curMin_data_key = "";
									long curMin_data_volume = 0;
									long curMin_data_delta = 0;
									
									// Current Minute Data
									string[] CurMinData = curData.Split(';');
									
									if(CurMinData.Count() == 3)
									{
										
										DateTime cdtimestamp = new DateTime(1970, 1, 1, 0, 0, 0, 0);
										
										// Adds GMT hours to the epoch seconds before formatting.
										// For example, GMT 2 adds 7200 seconds, so keys are in the
										// same zone as the server rows.
										cdtimestamp = cdtimestamp.AddSeconds(Convert.ToInt64(CurMinData[0]) + (3600 * GMT));
										curMin_data_key = cdtimestamp.ToString("dd.MM.yyyy HH:mm");
										
										curMin_data_volume = Convert.ToInt64(CurMinData[1]);
										curMin_data_delta = Convert.ToInt64(CurMinData[2]);
									}
									
									
									// Prev Minute Data
									string[] PrevMinData = prevData.Split(';');
									
									if(PrevMinData.Count() == 3)
									{
										DateTime cdtimestamp = new DateTime(1970, 1, 1, 0, 0, 0, 0);
										
										cdtimestamp = cdtimestamp.AddSeconds(Convert.ToInt64(PrevMinData[0]) + (3600 * GMT));
										prevMin_data_key = cdtimestamp.ToString("dd.MM.yyyy HH:mm");
										
										prevMin_data_volume = Convert.ToInt64(PrevMinData[1]);
										prevMin_data_delta = Convert.ToInt64(PrevMinData[2]);
									}
									

									// lock Process to avoid overwriting by multiple receives
									lock(Receive_Object)
									{
										// Each part updates its fields only when it parsed. A
										// missing or malformed part leaves the earlier value in
										// place.
										if(curMin_data_key != "")
										{
											// Current Minute
											current_min_time = curMin_data_key;
											current_min_volume = curMin_data_volume;
											current_min_delta = curMin_data_delta;
										}
											
										
										if(prevMin_data_key != "")	
										{
											// Previous Minute
											prev_min_time = prevMin_data_key;
											prev_min_volume = prevMin_data_volume;
											prev_min_delta = prevMin_data_delta;
										}
									}
								}
								
								// Stops after the first line for this client, even when it lacked
								// three '!' parts.
								break;
							}
						}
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
		
		
		/// <summary>
		/// Tears down the toolbar on the UI thread, removing the innermost controls first. It then
		/// detaches the click and key handlers, removes the panel from the chart, and closes and
		/// drops the Authorizer window.
		/// </summary>
		private void DisposeGUI()
		{
			
			if(ChartControl == null) return;
			
			ChartControl.Dispatcher.InvokeAsync((() =>
			{
				// Dispose GUI
				if(GUI_Panel != null)
				{
					
					if(GUI_Grid != null)
					{
						if(Expiration_Canvas != null)
						{
							if(Expiration_Icon != null)
							{
								Expiration_Grid.Children.Remove(Expiration_Icon);
								Expiration_Icon = null;
								
								Expiration_Canvas.Children.Remove(Expiration_Grid);
								Expiration_Grid = null;
								
								if(Access_Denied_Label != null) 
								{
									try
									{
										Refresh_Grid.Children.Remove(Access_Denied_Label);
									}
									catch
									{
									}
									Access_Denied_Label = null;
								}
								
								if(Refresh_Icon != null) 
								{
									try
									{
										Refresh_Grid.Children.Remove(Refresh_Icon);
									}
									catch
									{
									}
									Refresh_Icon = null;
								}
								
								Refresh_Canvas.Children.Remove(Refresh_Grid);
								Refresh_Grid = null;
								
								
								if(Alert_Icon != null) 
								{
									try
									{
										Alert_Grid.Children.Remove(Alert_Icon);
									}
									catch
									{
									}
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

						if(GUI_Indicator_Name != null)
						{
							GUI_Grid.Children.Remove(GUI_Indicator_Name);
							GUI_Indicator_Name = null;
						}
						
						
						GUI_Panel.Children.Remove(GUI_Grid);
						GUI_Grid = null;
					}
					
					if(GUI_Border != null)
					{
						GUI_Panel.Children.Remove(GUI_Border);
						GUI_Border = null;
					}
					
					UserControlCollection.Remove(GUI_Panel);
					ChartControl.KeyDown -= ChartKeyDown;
					GUI_Panel = null;
				}
				
				
				
				// Set Authorizer to null
				try
				{
					// The Closing handler is detached first so that it does not run for this
					// close. Any failure, such as a null Authorizer, is ignored.
					Authorizer.window.Closing -= Authorizer.Window_Closing;	// Remove handler
					Authorizer.window.Close();
				}
				catch
				{
				}
				
				if(Authorizer != null)
				{
					Authorizer.window = null;
				}
				
				Authorizer = null;
			}));
	
		}
		
		
		/// <summary>
		/// Toolbar click that toggles the alert. Enabling it with no threshold derives one from the
		/// visible bars and draws the line. Disabling it drops the line reference and removes the
		/// drawn object. Either way the next build covers every bar.
		/// </summary>
		private void ChangeAlert(object sender, System.Windows.RoutedEventArgs rea)
		{
			Alert_Enabled = !Alert_Enabled;
			last_counted_bar = ChartBars.Count;
			UpdateAlertIcon();
			
			if(Alert_Enabled)
			{
				if(Alert_Size == 0)
				{
					long avg = 0;
					
					// Display historical maximums
					for (int idx = ChartBars.FromIndex; idx <= ChartBars.ToIndex; idx++)
					{
						try
						{
							if(Volumes.GetValueAt(idx) > avg)
							{
								avg = (long)(Volumes.GetValueAt(idx));		// Max Normal + Max Alert
							}
						}
						catch
						{
						}
						try
						{
							if(VolumesAlert.GetValueAt(idx) > avg)
							{
								avg = (long)(VolumesAlert.GetValueAt(idx));		// Max Normal + Max Alert
							}
						}
						catch
						{
						}
					}
					
					// The default threshold is 68% of the visible maximum, truncated. For example,
					// a maximum of 4000 gives 2720, and no data falls back to 1500.
					Alert_Size = (int)(0.68 * (avg));
					
					if(Alert_Size == 0)
					{
						Alert_Size = 1500;
					} 
				}
				
				// Ensure drawn
				if(Alert_Line == null)
				{
					DrawAlertLine();
				}
				
			}
			else
			{
				try
				{
					Alert_Line = null;
					RemoveDrawObject("EvraLor_Alert_" + evralor_client);
				}
				catch
				{
				}
				
				
			}
		}
		

		/// <summary>
		/// Draws the threshold line at Alert_Size in this panel under the fixed client-specific
		/// name the timer uses. It is left unlocked for dragging, and Alert_Size is read back from
		/// the drawn price.
		/// </summary>
		private void DrawAlertLine()
		{
			Alert_Line = Draw.HorizontalLine(this, "EvraLor_Alert_" + evralor_client, Alert_Size, Brushes.Gray, false);
			
			Alert_Line.Name =  "EvraLor_Alert_" + evralor_client;
			Alert_Line.IsLocked	= false;
			Alert_Line.IsAutoScale = true;
			Alert_Line.Stroke = new Stroke(Brushes.Gray, DashStyleHelper.DashDot, 2f,100);
			
			Alert_Size = (int)(Alert_Line.StartAnchor.Price);
		}
		
		#endregion

	    #region Graphic User Interface

		/// <summary>
		/// Builds the toolbar on the UI thread as a 300x26 canvas. Its grid has four columns: the
		/// authorization icon in a 24 px column, the access-denied text and refresh icon in a 0 px
		/// column that UpdateAuthorizationIcon widens, the name label, and the alert toggle. It
		/// returns early when the GUI is off, when there is no chart, or when the panel is already
		/// installed.
		/// </summary>
		private void BuildGUI()
		{
			if(!GUI) return;		// Do not build GUI if user want to hide it
			
			if(ChartControl == null) return;
			
			ChartControl.Dispatcher.InvokeAsync((() =>
			{
				// A panel that is already installed means BuildGUI has run before. Returning here
				// prevents a second toolbar.
				if(UserControlCollection.Contains(GUI_Panel))
				{
					// Already Displayed, avoid GUI duplicate
					return;
				}
				
				
				// Create Main Panel
				GUI_Panel						= new Canvas();
				GUI_Panel.Name					= "GUI_Volume_Panel";
		        GUI_Panel.HorizontalAlignment 	= HorizontalAlignment.Left;
		        GUI_Panel.VerticalAlignment 	= VerticalAlignment.Top;
		        GUI_Panel.Width 				= 300;
		        GUI_Panel.Height				= 26;
				GUI_Panel.Margin             	= new Thickness(1, 0, 0, 0 );

				// Create Border Panel
				GUI_Border						= new Border();
		        GUI_Border.HorizontalAlignment 	= HorizontalAlignment.Left;
		        GUI_Border.VerticalAlignment 	= VerticalAlignment.Top;
				GUI_Border.Background		    = new SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 196, 222)); //  LightSteelBlue
				GUI_Border.BorderBrush		    = new SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138));
				GUI_Border.BorderThickness      = new Thickness(1);
		        GUI_Border.Width 				= 300;
		        GUI_Border.Height				= 26;
				GUI_Border.Margin             	= new Thickness(0, 0, 0, 0 );

				// Create Grid Panel
				GUI_Grid						= new Grid();
				GUI_Grid.HorizontalAlignment 	= HorizontalAlignment.Left;
		        GUI_Grid.VerticalAlignment 		= VerticalAlignment.Top;
				
				// Create columns which define blocks
				ColumnDefinition col1 			= new ColumnDefinition();
				ColumnDefinition col2			= new ColumnDefinition();
				ColumnDefinition col3			= new ColumnDefinition();
				ColumnDefinition col4			= new ColumnDefinition();
				// Column 1 starts at zero width, so the refresh area takes no space until
				// authorization is denied.
				col1.Width 						= new System.Windows.GridLength(24);	// Active/Deactive + Access Denied
				col2.Width 						= new System.Windows.GridLength(0);	// Refresh
				
				GUI_Grid.ColumnDefinitions.Add(col1);
				GUI_Grid.ColumnDefinitions.Add(col2);
				GUI_Grid.ColumnDefinitions.Add(col3);
				GUI_Grid.ColumnDefinitions.Add(col4);


				// Create Canvas for Expiration Date Icon
				Expiration_Canvas				= new Canvas();		// Canvas for Expiration Date
				Expiration_Canvas.Cursor 		= System.Windows.Input.Cursors.Hand;

				Expiration_Grid					= new Grid();
                Expiration_Grid.Width 			= 27;
                Expiration_Grid.Height 			= 24;

				Expiration_Icon					= new System.Windows.Controls.Image();
                Expiration_Icon.Width 			= 16;		// icon size
                Expiration_Icon.Height 			= 16;

				// Icon Source
				UpdateAuthorizationIcon();
				
				// Assign Icon to the Canvas
				Grid.SetColumn(Expiration_Icon, 0);		// Column 0 - Icon
				Grid.SetColumn(Expiration_Canvas, 0);	// Column first - Canvas for Expiration
				
				// CLICK Server IP/status + GREEN (OK) / RED+X (Expired)
				Expiration_Canvas.PreviewMouseUp += OpenAuthorizator;

				Expiration_Grid.Children.Add(Expiration_Icon);
				Expiration_Canvas.Children.Add(Expiration_Grid);
				
				
				// Refresh
				Refresh_Canvas					= new Canvas();		// Canvas for Refresh
				// Hidden until UpdateAuthorizationIcon sees status -1.
				Refresh_Canvas.Visibility		= Visibility.Hidden;
				
				// Assign Icon to the Canvas
				Grid.SetColumn(Refresh_Canvas, 1);		// Column second - Canvas for Refresh
				
				Refresh_Canvas.Cursor 		= System.Windows.Input.Cursors.Hand;
				Refresh_Canvas.PreviewMouseUp += RefreshCurrentStatus;

				// Refresh Alert Icon
				Refresh_Grid					= new Grid();
				Refresh_Grid.Margin             = new Thickness(0, 0, 0, 0 );
				
				ColumnDefinition colrefresh1 	= new ColumnDefinition();
				ColumnDefinition colrefresh2	= new ColumnDefinition();
				colrefresh1.Width 				= new System.Windows.GridLength(0);
				colrefresh2.Width 				= new System.Windows.GridLength(0);
				
				Refresh_Grid.ColumnDefinitions.Add(colrefresh1);		// Contains  Access Denied
				Refresh_Grid.ColumnDefinitions.Add(colrefresh2);		// Contains  Refresh Icon
				
				Access_Denied_Label						= new System.Windows.Controls.Label();
		        Access_Denied_Label.HorizontalAlignment	= HorizontalAlignment.Left;
		        Access_Denied_Label.VerticalAlignment 	= VerticalAlignment.Top;
				Access_Denied_Label.Content				= "◄ ACCESS DENIED ";
				Access_Denied_Label.FontSize 			= 12;
				Access_Denied_Label.Foreground 			= new SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 0, 0)); //DarkRed;
				Access_Denied_Label.FontFamily			= new System.Windows.Media.FontFamily("Calibri, Arial");

				// Assign to Right Column
				Grid.SetColumn(Access_Denied_Label, 0);
				
				
				// Icon Source
				var Refresh_image							= new BitmapImage();
				Refresh_image.BeginInit();
				// OnLoad makes the image read its stream completely at EndInit, so nothing needs
				// the MemoryStream afterwards.
				Refresh_image.CacheOption					= BitmapCacheOption.OnLoad;
				System.IO.MemoryStream Refresh_ms		= new System.IO.MemoryStream(System.Convert.FromBase64String(EvraLorTools.IconRefresh24()));
				Refresh_image.StreamSource					= Refresh_ms;
				Refresh_image.EndInit();

				Refresh_Icon							= new System.Windows.Controls.Image();
                Refresh_Icon.Width 						= 16;		// icon size
                Refresh_Icon.Height 					= 16;
				Refresh_Icon.Source						= Refresh_image;
				Grid.SetColumn(Refresh_Icon, 1);
				
				Refresh_Canvas.Visibility = Visibility.Hidden;

				// Fill with UI
				Refresh_Grid.Children.Add(Access_Denied_Label);
				Refresh_Grid.Children.Add(Refresh_Icon);
				Refresh_Canvas.Children.Add(Refresh_Grid);

			
				// Create Canvas for Alert
				Alert_Canvas					= new Canvas();		// Canvas for Alert
				Alert_Canvas.Cursor 		= System.Windows.Input.Cursors.Hand;
				
				Alert_Grid						= new Grid();
                Alert_Grid.Width 				= 27;		
                Alert_Grid.Height 				= 24;		

				Alert_Icon						= new System.Windows.Controls.Image();
                Alert_Icon.Width 				= 16;		// icon size
                Alert_Icon.Height 				= 16;

				// Default Off
				UpdateAlertIcon();
				
				// Assign Icon to the Canvas
				Grid.SetColumn(Alert_Icon, 0);		// Column 0 - Icon
				Grid.SetColumn(Alert_Canvas, 3);	// Column last - Canvas for Alert
				
				// CLICK Alert ON/OFF
				Alert_Canvas.PreviewMouseUp += ChangeAlert;
				
				Alert_Grid.Children.Add(Alert_Icon);
				Alert_Canvas.Children.Add(Alert_Grid);
				
				// Indicator label
				GUI_Grid.Children.Add(Expiration_Canvas);
				GUI_Grid.Children.Add(Refresh_Canvas);
				
				GUI_Grid.Children.Add(Alert_Canvas);
				GUI_Indicator_Name				= new System.Windows.Controls.Label();
		        GUI_Indicator_Name.HorizontalAlignment	= HorizontalAlignment.Left;
		        GUI_Indicator_Name.VerticalAlignment 	= VerticalAlignment.Top;
				GUI_Indicator_Name.Content		= IndicatorName;
				GUI_Indicator_Name.FontSize 	= 12;
				GUI_Indicator_Name.Foreground 	= new SolidColorBrush(System.Windows.Media.Color.FromRgb(34,34,34));
				GUI_Indicator_Name.FontFamily	= new System.Windows.Media.FontFamily("Calibri, Arial");
				
				// Assign to Right Column
				Grid.SetColumn(GUI_Indicator_Name, 2);
				

				GUI_Grid.Children.Add(GUI_Indicator_Name);		// Add indicator Name

				// Panels
				GUI_Panel.Children.Add(GUI_Border);			// Add Border Second
				GUI_Panel.Children.Add(GUI_Grid);			// Add GridPanel


				// Install GUI Panel
				UserControlCollection.Add(GUI_Panel);
				// Hotkeys are attached only while the toolbar exists, and DisposeGUI detaches
				// them.
				ChartControl.KeyDown += ChartKeyDown;

			}));			
		}
		
		
				
		
		/// <summary>
		/// Clicking the authorization icon shows the Authorizer window if it was created.
		/// </summary>
		private void OpenAuthorizator(object sender, System.Windows.RoutedEventArgs rea)
		{
			if(Authorizer != null)
			{
				Authorizer.Show();
			}
		}
		
		
		/// <summary>
		/// Both operations are queued on the same dispatcher, so the icon refresh runs after the
		/// Authorisation call returns. A null Authorizer throws inside the queued delegate.
		/// </summary>
		private void RefreshCurrentStatus(object sender, System.Windows.RoutedEventArgs rea)
		{
			
			try
			{
				if(ChartControl != null)
				{
					ChartControl.Dispatcher.InvokeAsync((() =>
					{
						Authorizer.Authorisation();
					}));
				}
			}
			catch(Exception)
			{
			}
			
			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Same sequence as RefreshCurrentStatus, callable from the query and parse paths. It
		/// returns as soon as both operations are queued.
		/// </summary>
		private async Task RefreshAuthorization()
		{
			if(ChartControl != null)
			{
				ChartControl.Dispatcher.InvokeAsync((() =>
				{
					Authorizer.Authorisation();
				}));
			}
			
			UpdateAuthorizationIcon();
		}
		
		
		/// <summary>
		/// Shows the 16 px disabled icon or, when the alert is on, the 24 px enabled icon. The
		/// choice follows Alert_Enabled at the time the dispatcher runs the delegate.
		/// </summary>
		private void UpdateAlertIcon()
		{
			if(!GUI) return;		// Do not update GUI
			
			if(ChartControl != null)
			{
				ChartControl.Dispatcher.InvokeAsync((() =>
				{
					try
					{
						MemoryStream Alert_ms		= new System.IO.MemoryStream(System.Convert.FromBase64String(EvraLorTools.IconNoAlert24()));
						Alert_Icon.Width 			= 16;		// icon size: alert disabled
                		Alert_Icon.Height 			= 16;
						
						if(Alert_Enabled)
						{
							Alert_ms		= new System.IO.MemoryStream(System.Convert.FromBase64String(EvraLorTools.IconAlert24()));
                			Alert_Icon.Width = 24;		// icon size: alert enabled
                			Alert_Icon.Height = 24;
						}
						
						var Alert_image					= new BitmapImage();
						Alert_image.BeginInit();
						Alert_image.CacheOption			= BitmapCacheOption.OnLoad;
						Alert_image.StreamSource		= Alert_ms;
						Alert_image.EndInit();
						Alert_Icon.Source					= Alert_image;
					}
					catch
					{
					}
				}));
			}
		}
		
		
		/// <summary>
		/// Maps the Authorizer status to the icon: -1 red, 2 orange, 1 green, anything else blue,
		/// including 0 when there is no Authorizer. A status of -1 also shows the denied text and
		/// refresh button. Any other status shows the instrument label and collapses the refresh
		/// area.
		/// </summary>
		private void UpdateAuthorizationIcon()
		{
			if(!GUI) return;		// Do not update GUI
			
			if(ChartControl != null)
			{
				ChartControl.Dispatcher.InvokeAsync((() =>
				{
					try
					{
						int my_auth_status = 0;
						if(Authorizer != null)
						{
							my_auth_status = Authorizer.GetAuthStatus();
						}

						MemoryStream Expiration_ms		= new System.IO.MemoryStream(System.Convert.FromBase64String(EvraLorTools.IconBlue16()));
						if(my_auth_status == -1)
							Expiration_ms		= new System.IO.MemoryStream(System.Convert.FromBase64String(EvraLorTools.IconRed16()));
						else if(my_auth_status == 2)
							Expiration_ms		= new System.IO.MemoryStream(System.Convert.FromBase64String(EvraLorTools.IconOrange16()));
						else if(my_auth_status == 1)
							Expiration_ms		= new System.IO.MemoryStream(System.Convert.FromBase64String(EvraLorTools.IconGreen16()));
						
						var Expiration_image			= new BitmapImage();
						Expiration_image.BeginInit();
						Expiration_image.CacheOption	= BitmapCacheOption.OnLoad;
						Expiration_image.StreamSource	= Expiration_ms;
						Expiration_image.EndInit();
						
						// Update GUI
						if(GUI_Panel != null)
						{
							Expiration_Icon.Source	= Expiration_image;
							
							if(my_auth_status == -1)
							{
								// Only display access denied + refresh
								GUI_Indicator_Name.Content		= " | #Volumes";
								// The 130 px column is split into 108 px for the denied text and
								// 22 px for the refresh icon.
								GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(130);
								Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(108);
								Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(22);
								
								Refresh_Canvas.Visibility = Visibility.Visible;
							}
							else
							{
								
								GUI_Indicator_Name.Content		= IndicatorName + Get_Full_Instrument_Name(true);
								GUI_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);
								Refresh_Grid.ColumnDefinitions[0].Width = new System.Windows.GridLength(0);
								Refresh_Grid.ColumnDefinitions[1].Width = new System.Windows.GridLength(0);

								Refresh_Canvas.Visibility = Visibility.Hidden;
							}
						}

					}
					catch(Exception)
					{
					}
				}));
			}
			
			// Need to refresh image
			ForceRefresh();
		}
	    #endregion
		
		#region Chart rendering

		/// <summary>
		/// Sets the panel's vertical range from 0 to the largest visible value of Volumes or
		/// VolumesAlert, plus headroom. The headroom is 30 px minus 5% of the panel height,
		/// converted to value units. For example, a 400 px panel with a maximum of 2000 gives 10 px
		/// at 5 units per pixel, so MaxValue is 2050. Panels of 600 px or more get no headroom.
		/// </summary>
		public override void OnCalculateMinMax()
		{
			// Set own min/max values
			double min	= double.MaxValue;
			double max	= double.MinValue;

			for (int idx = ChartBars.FromIndex; idx <= ChartBars.ToIndex; idx++)
			{
				double val = 0;
				
				try
				{
					// A read that throws counts as 0 for that bar, so it still widens the range
					// down toward zero.
					val = Math.Max(Volumes.GetValueAt(idx), VolumesAlert.GetValueAt(idx));
				}
				catch
				{
				}
				
				min = Math.Min(min, val);
				max = Math.Max(max, val);
			}
		
			double height	= 0;
			double ySize	= 0;
			
			try
			{
				height		= ChartPanel.H;
				ySize		= (max - min) / height;
			}
			catch
			{}
			
			// Without a valid panel height the previous MaxValue and MinValue stay in effect.
			if (height > 0)
			{
				double offsetPx	= 30 - height * (5.0 / 100.0);
			
				if (offsetPx < 0) offsetPx = 0;
			
				MaxValue	= max + (offsetPx * ySize);
				MinValue	= 0;
			}
		}   
		 
		/// <summary>
		/// Draws every visible bar as a rectangle from zero up to its value. The bar uses the alert
		/// color when its alert value exceeds the threshold, and the capped normal part is then
		/// drawn over it in the normal color. An optional narrower Delta or Ask/Bid overlay
		/// follows, colored by sign or by the larger half. Brushes are Direct2D resources, so each
		/// one is disposed before it is recreated and once more after the loop.
		/// </summary>
		protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
		{
			// Make sure their are bars to paint and that the Bars object has been set
			if (Bars == null || ChartControl == null) return;
		
			double barWidth				= ChartControl.BarWidth - 1.4;
			
		
			// Disable shadowWidth when is only 1px, it will cover the whole bar
			int MyshadowWidth = ShadowWidth;
			// Bars narrower than 5 px would be filled by the border, so the border is dropped. For
			// example, a BarWidth of 1 gives 2 - 0.8 + 2 = 3.2, which is 4 or less, so no border
			// is drawn and the width becomes 3.
			if (Math.Max(3, 2+2*barWidth + 2*MyshadowWidth) <= 4)
				MyshadowWidth	= 0;
			
		    // For example, a BarWidth of 3 with border 1 gives 2 + 3.2 + 2 = 7.2 px, and the
		    // overlay is 2 px narrower at 5.2 px.
		    double selectedWidth	= Math.Max(3, 2+2*barWidth + 2*MyshadowWidth);
		    double rect_width		= Math.Max(3, 2+2*barWidth + 2*MyshadowWidth)-2;
			
			
			if(rect_width < 3) rect_width = 3;	// Fix for ultra fast candles
			    
			// Layout				
			SharpDX.Direct2D1.Brush dxShadowColor		= ShadowColor.ToDxBrush(RenderTarget);
			SharpDX.Direct2D1.Brush dxColorNormal		= barColorNormal.ToDxBrush(RenderTarget);
			
			double open;
			double high;
			double low;
			double close;
			
			int x;
			int yOpen;
			int yClose;
		
			int yHigh;
			int yLow;
		
			for (int idx = ChartBars.FromIndex; idx <= ChartBars.ToIndex; idx++)
			{
				
				// Skips chart indexes that have no matching bar in the primary series once
				// Displacement is applied.
				if (idx - Displacement < 0  || idx - Displacement >= BarsArray[0].Count || idx - Displacement < BarsRequiredToPlot)
					continue;
				
				open = 0; high = 0; low = 0; close = 0;
				
				double histval = 0;
				double histval2 = 0;
				
				dxColorNormal.Dispose();
				// When this is true, the full alert value is drawn first in the alert color. The
				// capped normal part drawn afterwards leaves only the part above the threshold in
				// that color.
				if(Math.Abs(Convert.ToInt64(VolumesAlert.GetValueAt(idx))) > Alert_Size && Alert_Enabled)
				{
					histval 	= VolumesAlert.GetValueAt(idx);
					histval2 	= VolumesAlert.GetValueAt(idx);
					dxColorNormal	= barColorAlert.ToDxBrush(RenderTarget);	
				}
				else
				{
					histval 	= Volumes.GetValueAt(idx);
					histval2 	= Volumes.GetValueAt(idx);
					dxColorNormal	= barColorNormal.ToDxBrush(RenderTarget);	
				}
				
				x				= chartControl.GetXByBarIndex(ChartBars, idx);
				yOpen			= chartScale.GetYByValue(open);
				yClose			= chartScale.GetYByValue(histval);
		
				// close is 0, so yHigh is the zero line and each rectangle spans from zero to the
				// value.
				yHigh			= chartScale.GetYByValue(close);
				yLow			= chartScale.GetYByValue(histval2);
				

				// Wick/line
				if (MyshadowWidth > 0)
				{
					RenderTarget.DrawLine(new SharpDX.Vector2((float) x, (float) yClose), new SharpDX.Vector2((float) x, (float) yHigh), dxShadowColor, (float) MyshadowWidth);
				}
				
				RenderTarget.FillRectangle(new SharpDX.RectangleF((float) (x - selectedWidth / 2 - 0.1f), (float) Math.Min(yLow, yOpen), (float) (selectedWidth -0.5), (float) Math.Abs(yLow - yOpen)), dxColorNormal);

				if (MyshadowWidth > 0)
					RenderTarget.DrawRectangle(new SharpDX.RectangleF((float) (x - selectedWidth / 2 + MyshadowWidth / 2f - 0.1f), (float) Math.Min(yLow, yOpen), (float) (selectedWidth - MyshadowWidth -0.5), (float) Math.Abs(yLow - yOpen)), dxShadowColor, MyshadowWidth);
				
				
				// Add Amount Plot
				if(Alert_Enabled)
				{
					open = 0; high = 0; low = 0; close = 0;
	
					histval = Volumes.GetValueAt(idx);
					histval2 = Volumes.GetValueAt(idx);
					dxColorNormal.Dispose();
					dxShadowColor.Dispose();
	

					dxColorNormal	= barColorNormal.ToDxBrush(RenderTarget);
																
					x				= chartControl.GetXByBarIndex(ChartBars, idx);
					yOpen			= chartScale.GetYByValue(open);
					yClose			= chartScale.GetYByValue(histval);
			
					yHigh			= chartScale.GetYByValue(close);
					yLow			= chartScale.GetYByValue(histval2);
					
					dxShadowColor = ShadowColor.ToDxBrush(RenderTarget);

					// Wick/line
					if (MyshadowWidth > 0)
					{
						RenderTarget.DrawLine(new SharpDX.Vector2((float) x, (float) yClose), new SharpDX.Vector2((float) x, (float) yHigh), dxShadowColor, (float) MyshadowWidth);
					}
					
					// No Rect, only line
					if(yHigh == yClose)
					{
						RenderTarget.DrawLine(new SharpDX.Vector2((float) x - (float) selectedWidth / 2, (float) yClose), new SharpDX.Vector2((float) x + (float) selectedWidth / 2, (float) yClose), dxShadowColor, (float) MyshadowWidth);
					}
					else
					{
						RenderTarget.FillRectangle(new SharpDX.RectangleF((float) (x - selectedWidth / 2 - 0.1f), (float) yClose, (float) (selectedWidth - 0.5), (float) (yHigh - yClose)), dxColorNormal);
	
						if (MyshadowWidth > 0)
							RenderTarget.DrawRectangle(new SharpDX.RectangleF((float) (x - selectedWidth / 2 + MyshadowWidth / 2f - 0.1f), (float) Math.Min(yHigh, yClose), (float) (selectedWidth - MyshadowWidth - 0.5), (float) Math.Abs(yHigh - yClose)), dxShadowColor, MyshadowWidth);
					}

				}
				
				// Plot Overlay
				if(overlayinfo == OverlayData.Delta || overlayinfo == OverlayData.Ask_or_Bid)
				{
					dxColorNormal.Dispose();
					dxShadowColor.Dispose();
					open = 0; high = 0; low = 0; close = 0;
					
					// The Delta overlay draws the absolute delta, green for zero or positive and
					// pink for negative.
					if(overlayinfo == OverlayData.Delta)
					{
						histval = Math.Abs(Delta.GetValueAt(idx));
						histval2 = histval;
						
						if(Delta.GetValueAt(idx) >= 0) 
						{
							dxColorNormal	= barColorDeltaP.ToDxBrush(RenderTarget);	
						}
						else
						{
							dxColorNormal	= barColorDeltaN.ToDxBrush(RenderTarget);	
						}
						
					}
					else if(overlayinfo == OverlayData.Ask_or_Bid)
					{
						histval = Math.Abs(AskBid.GetValueAt(idx));
						histval2 = histval;
						
						// Recomputes the two halves from the total volume (the larger of the
						// normal and alert plots, since the alert plot holds the full value) and
						// the delta, then colors by whichever half is larger.
						int plot1 = (int)(Math.Max(Volumes.GetValueAt(idx), VolumesAlert.GetValueAt(idx)));
						int plot2 = (int)(Delta.GetValueAt(idx));
						
						// formula ask/bid 1000 - 250
						//                 Ask + Bid / 2                Ask - Bid
						//1-100                1100 / 2 = 550                100
						//2-200                1200 / 2 = 600                200

						int pastask = (plot1 + plot2) / 2;
						int pastbid = plot1 - pastask;
						
						if(pastask >= pastbid) 
						{
							dxColorNormal	= barColorAsk.ToDxBrush(RenderTarget);	
						}
						else
						{
							dxColorNormal	= barColorBid.ToDxBrush(RenderTarget);	
						}
					}
					
					
					
					x				= chartControl.GetXByBarIndex(ChartBars, idx);
					yOpen			= chartScale.GetYByValue(open);
					yClose			= chartScale.GetYByValue(histval);
			
					yHigh			= chartScale.GetYByValue(close);
					yLow			= chartScale.GetYByValue(histval2);
					
					dxShadowColor = ShadowColor.ToDxBrush(RenderTarget);

					
					// Wick/line
					if (MyshadowWidth > 0)
					{
						RenderTarget.DrawLine(new SharpDX.Vector2((float) x, (float) yClose), new SharpDX.Vector2((float) x, (float) yHigh), dxShadowColor, (float) MyshadowWidth);
					}
					
					// No Rect, only line
					if(yHigh == yClose)
					{
						// Overlays use rect_width, so the volume bar behind stays visible at both
						// sides.
						RenderTarget.DrawLine(new SharpDX.Vector2((float) x - (float) rect_width / 2, (float) yClose), new SharpDX.Vector2((float) x + (float) rect_width / 2, (float) yClose), dxShadowColor, (float) MyshadowWidth);
					}
					else
					{
						RenderTarget.FillRectangle(new SharpDX.RectangleF((float) (x - rect_width / 2 - 0.1f), (float) yClose, (float) (rect_width - 0.5), (float) (yHigh - yClose)), dxColorNormal);
					}
				}
			}

			// Releases the last brushes created in the loop. These are also the originals when no
			// bar was drawn.
			dxColorNormal.Dispose();
			dxShadowColor.Dispose();
		}
	    #endregion
			
		#region Properties

		
		// Display GUI on chart
		[NinjaScriptPropertyAttribute]
		[Display(Name = "Display Indicator GUI",  Order = 1, GroupName = "Parameters")]
		public bool Gui
		{ get; set; }
		
		// Reload history data
		[Range(0, 365)]
		[Display(Name = "Days to Load",  Order = 4, GroupName = "Parameters")]
		public int Days_in_History
		{ get; set; }	
		

		// ALert Sound File
		[Display(Name = "Alert File",  Order = 5, GroupName = "Parameters")]
		public string Alert_File
		{ get; set; }	
		
		
		// ALert on Size
		[Range(0, 1000000)]
		[Display(Name = "Alert on Volume Size",  Order = 6, GroupName = "Parameters")]
		public int AlertSize
		{ get; set; }


		// Instrument data proceed
		[Display(Name = "Instrument as Data Source", Order = 5, GroupName = "Parameters")]
		public ChartFutures NinjaTraderInstrument_Value
		{
			// The backing field feeds SetData's instrument mapping, and AUTO sends "AUTO".
			get { return NinjaTraderInstrument; }
			set { NinjaTraderInstrument = value; }
		}
		
		
		// Apply overlay on Delta or Ask/Bid
		[Display(ResourceType = typeof(Custom.Resource), Name = "Data over Volumes", Order = 1, GroupName = "Overlay")]
		public OverlayData overlayinfo_Value
		{
			get { return overlayinfo; }
			set { overlayinfo = value; }
		}
		
		
		[XmlIgnore]
		[Display(Name="Volumes above Alert Size", Description="Color of Alert Volumes", Order=2, GroupName="Visual")]
		public System.Windows.Media.Brush BarColorAlert
		{
		    get { return barColorAlert; }
		    set { barColorAlert = value; }
		}
		
		/// <summary>
		/// The brush properties are XmlIgnore, so these string twins carry the colors through
		/// workspace serialization.
		/// </summary>
		[Browsable(false)]
		public string BarColorDownSerializable
		  {
		    get { return NinjaTrader.Gui.Serialize.BrushToString(barColorAlert); }
		    set { barColorAlert = NinjaTrader.Gui.Serialize.StringToBrush(value); }
		}
		
		[XmlIgnore]
		[Display(Name="Volumes Color", Description="Color of Volumes", Order=1, GroupName="Visual")]
		public System.Windows.Media.Brush BarColorNormal
		{
		    get { return barColorNormal; }
		    set { barColorNormal = value; }
		}
		
		[Browsable(false)]
		public string BarColorUpSerializable
		{
		    get { return NinjaTrader.Gui.Serialize.BrushToString(barColorNormal); }
		    set { barColorNormal = NinjaTrader.Gui.Serialize.StringToBrush(value); }
		}
		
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
		    get { return NinjaTrader.Gui.Serialize.BrushToString(shadowColor); }
		    set { shadowColor = NinjaTrader.Gui.Serialize.StringToBrush(value); }
		}
		

		[Range(0, 2)]
		[Display(Name="Border Width (0..2)", Description="Shadow width (0..2)", Order=4, GroupName="Visual")]
		public int ShadowWidth
		{
			get { return shadowWidth; }
			// Negative values are clamped to 0. The Range attribute caps the user input at 2.
			set { shadowWidth = Math.Max(0, value); }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public Series<double> Volumes
		{
			// Volumes is Values[1], the second AddPlot. IndicatorBuild writes it and caps it at
			// the threshold when the alert is on.
			get { return Values[1]; }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public Series<double> VolumesAlert
		{
			// Values[0], the first AddPlot. It holds the full volume of bars that exceeded the
			// threshold.
			get { return Values[0]; }
		}

		[Browsable(false)]
		[XmlIgnore()]
		public Series<double> Delta
		{
			// Values[2]. It holds the signed delta summed over the bar's minutes.
			get { return Values[2]; }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public Series<double> AskBid
		{
			// Values[3]. It holds the larger half derived from volume and delta in IndicatorBuild.
			get { return Values[3]; }
		}
	    #endregion

	}

}



#region NinjaScript generated code. Neither change nor remove.

namespace NinjaTrader.NinjaScript.Indicators
{
	public partial class Indicator : NinjaTrader.Gui.NinjaScript.IndicatorRenderBase
	{
		private EvraLor.EvraLorVolume[] cacheEvraLorVolume;
		public EvraLor.EvraLorVolume EvraLorVolume(bool gui)
		{
			return EvraLorVolume(Input, gui);
		}

		public EvraLor.EvraLorVolume EvraLorVolume(ISeries<double> input, bool gui)
		{
			// Returns an existing instance with the same Gui value and input. Otherwise
			// CacheIndicator creates one and adds it to the cache.
			if (cacheEvraLorVolume != null)
				for (int idx = 0; idx < cacheEvraLorVolume.Length; idx++)
					if (cacheEvraLorVolume[idx] != null && cacheEvraLorVolume[idx].Gui == gui && cacheEvraLorVolume[idx].EqualsInput(input))
						return cacheEvraLorVolume[idx];
			return CacheIndicator<EvraLor.EvraLorVolume>(new EvraLor.EvraLorVolume(){ Gui = gui }, input, ref cacheEvraLorVolume);
		}
	}
}

namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns
{
	public partial class MarketAnalyzerColumn : MarketAnalyzerColumnBase
	{
		public Indicators.EvraLor.EvraLorVolume EvraLorVolume(bool gui)
		{
			// Forwards to the hosted indicator's factory, so the Market Analyzer column shares the
			// same cache lookup.
			return indicator.EvraLorVolume(Input, gui);
		}

		public Indicators.EvraLor.EvraLorVolume EvraLorVolume(ISeries<double> input , bool gui)
		{
			return indicator.EvraLorVolume(input, gui);
		}
	}
}

#endregion
