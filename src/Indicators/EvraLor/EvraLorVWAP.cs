using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.NinjaScript.DrawingTools;
using ChartFutures = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures;
using IndicatorBuildPeriods = NinjaTrader.NinjaScript.AddOns.EvraLorTools.IndicatorBuildPeriods;


namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public class EvraLorVWAP : Indicator
	{
		/// <summary>
		/// Label text at the front of the panel; DefaultValues appends the bracketed instrument
		/// name from Get_Full_Instrument_Name.
		/// </summary>
		const string IndicatorName = "#VWAP";
		const string PoweredByEvraLorCom = "    ";
		/// <summary>
		/// Base panel size in pixels; alert_panel_width is added on top when the alert or
		/// access-denied layout is shown, and BuildGUI uses these values as this panel's footprint
		/// when looking for a free spot.
		/// </summary>
		const int panel_width = 325;
		const int panel_height = 26;
		/// <summary>
		/// Seconds between fetches: each time IndicatorBuild triggers SetData it moves myUpdateTime
		/// this far ahead.
		/// </summary>
		private int UpdateFreq = 15;
		/// <summary>
		/// Earliest time of the next fetch; DefaultValues sets it to now so the next timer tick
		/// fetches at once.
		/// </summary>
		private DateTime myUpdateTime = DateTime.MinValue;
		private DateTime last_loaded = DateTime.MinValue;
		/// <summary>
		/// True while Send_Query awaits a response; SetData returns early while it is set unless
		/// the caller asks to cancel earlier requests.
		/// </summary>
		private bool query_in_progress = false;
		/// <summary>
		/// Number of bars, counted back from the newest, that IndicatorBuild walks; set to
		/// ChartBars.Count after a reset so the whole chart is repainted, then lowered to 3 once
		/// the walk reaches the newest bars.
		/// </summary>
		private int last_counted_bar = 0;
		private string NinjaTrader_GMT = "AUTO";
		/// <summary>
		/// Offset read once from the brackets in the first response line; GMT_SET stops GetData
		/// from parsing that line again.
		/// </summary>
		private int GMT = 0;
		private bool GMT_SET = false;
		/// <summary>
		/// Keyed by the bar end time as text; holds how many times the alert for that bar has been
		/// counted, so Alert can cap it at three plays.
		/// </summary>
		private Hashtable AlertTrigger = new Hashtable();
		/// <summary>
		/// Same keys as AlertTrigger, holding the time the sound was last played, for the
		/// ten-second gap in Alert.
		/// </summary>
		private Hashtable PlayAlert = new Hashtable();
		/// <summary>
		/// Instrument code taken from the first response line; empty until then, "N/A" is shown as
		/// No Data and any code containing "Alert" is shown as ACCESS DENIED.
		/// </summary>
		private string EvraLor_Instrument = "";
		private bool ready_to_fetch = false;
		private DateTime LoadMore_Time = DateTime.MinValue;
		private int history_length = 0;
		/// <summary>
		/// Lock shared by the HTTP continuation, GetData and IndicatorBuild so VWAP_Buffer and
		/// Received_Data are never read while being replaced.
		/// </summary>
		private object Receive_Object = new object();
		/// <summary>
		/// Raw response text; GetData empties it after parsing so the same response is not parsed
		/// twice.
		/// </summary>
		private string Received_Data = "";
		/// <summary>
		/// Replaced in State.Configure by a prefix plus the client id; used as the suffix of this
		/// instance's drawing tags for the saved panel position and the custom region.
		/// </summary>
		private string evralor_client = "CDPW0000";
		/// <summary>
		/// Starts true so the first response that does not begin with "alert" triggers one
		/// RefreshAuthorization; set back to true by every "alert" response.
		/// </summary>
		private bool got_access_denied = true;
		private long current_min_volume	= 0;
		private long current_min_delta	= 0;
		private string current_min_time	= "";
		private long prev_min_volume	= 0;
		private long prev_min_delta		= 0;
		private string prev_min_time	= "";
		private long lastknownvolume	= 0;
		private long lastknowndelta		= 0;
		private string lastknowntime	= "";
		private string lastknownminute	= "";
		/// <summary>
		/// One client for all requests; DataLoaded sets a 30 second timeout and State.Terminated
		/// disposes it.
		/// </summary>
		private HttpClient Client = new HttpClient();

		/// <summary>
		/// Prefix of hidden text drawings that hold panel positions as "left;top;width;height";
		/// BuildGUI reads the ones of other instances to avoid overlap.
		/// </summary>
		const string coordstag = "Coordinates_";
		/// <summary>
		/// Bounds of the custom region; DateTime.MinValue means no region, and Send_Query then
		/// sends no custom bounds.
		/// </summary>
		DateTime Custom_Start_Time = DateTime.MinValue;
		DateTime Custom_End_Time = DateTime.MinValue;
		
		protected override void OnStateChange()
		{
			// Runs before any data exists: sets chart behaviour, parameter defaults and the plots.
			if (State == State.SetDefaults)
			{
				Description				= @"VWAP by EvraLor.example";
				Name					= "EvraLor #VWAP";
				Calculate				= Calculate.OnBarClose;
				IsOverlay				= true;
				BarsRequiredToPlot		= 0;
				DisplayInDataBox		= true;
				DrawOnPricePanel		= true;
				DrawHorizontalGridLines = true;
				DrawVerticalGridLines	= true;				
				PaintPriceMarkers		= true;
				IsAutoScale				= false;
				ScaleJustification		= NinjaTrader.Gui.Chart.ScaleJustification.Right;
				IsSuspendedWhileInactive  = false;
				
				numDev1 = 1;
				numDev2 = 2;
				numDev3 = 3;
				numDev4 = 0;
				numDev5 = 0;
				
				Alert_File  = "Alert1";
				Alert_VWAPCross = false;
				Alert_onDeviations = false;
				
				// The order of AddPlot calls fixes Values indexes: 0 is VWAP, then plus/minus
				// pairs for each multiplier, matching VWAP_Dev1 to VWAP_Dev10; the names take the
				// multiplier defaults at this moment.
				AddPlot(new Stroke(Brushes.DodgerBlue, 2), PlotStyle.Line, "VWAP");
				AddPlot(new Stroke(Brushes.Gray, 1), PlotStyle.Line, "Deviation1  x " + numDev1.ToString("F1"));
				AddPlot(new Stroke(Brushes.Gray, 1), PlotStyle.Line, "Deviation1 x " + (-1.0 * numDev1).ToString("F1"));
				AddPlot(new Stroke(Brushes.DarkOrange, 1), PlotStyle.Line, "Deviation2  x " + numDev2.ToString("F1"));
				AddPlot(new Stroke(Brushes.DarkOrange, 1), PlotStyle.Line, "Deviation2 x " + (-1.0 * numDev2).ToString("F1"));
				AddPlot(new Stroke(Brushes.OrangeRed, 1), PlotStyle.Line, "Deviation3  x " + numDev3.ToString("F1"));
				AddPlot(new Stroke(Brushes.OrangeRed, 1), PlotStyle.Line, "Deviation3 x " + (-1.0 * numDev3).ToString("F1"));
				AddPlot(new Stroke(Brushes.Green, 1), PlotStyle.Line, "Deviation4  x " + numDev4.ToString("F1"));
				AddPlot(new Stroke(Brushes.Green, 1), PlotStyle.Line, "Deviation4 x " + (-1.0 * numDev4).ToString("F1"));
				AddPlot(new Stroke(Brushes.Olive, 1), PlotStyle.Line, "Deviation5  x " + numDev5.ToString("F1"));
				AddPlot(new Stroke(Brushes.Olive, 1), PlotStyle.Line, "Deviation5 x " + (-1.0 * numDev5).ToString("F1"));
				
				GUI = true;			
				// Default count of periods; -1 would mean automatic, handled in State.DataLoaded.
				Number_of_VWAPs = 2;				
				NinjaTraderInstrument = ChartFutures.AUTO;
				VWAP_Period = IndicatorBuildPeriods.Daily;
				DaysAgo = 0;
				ReverseChart = false;
				FuturesSpotAdjustment = true;
			}
			else if (State == State.Configure)
			{
				// Clears drawings, panel and fetch state left from an earlier run before
				// State.DataLoaded builds them again.
				RemoveDrawObjects();
				DisposeGUI();
				DefaultValues();
				// Builds the per-client tag suffix from the client id returned by the tools class.
				evralor_client = "CDPW" + EvraLorTools.Get_EvraLor_Client_ID();

			}
			else if (State == State.Terminated)
			{
				// Releases the parsed buffer, the HTTP client, the panel, the timer and the chart
				// event handlers.
				if (VWAP_Buffer != null) 
				{
					// Clears each entry's dictionaries from last to first before the array is
					// emptied and dropped.
					for (int ps = VWAP_Buffer.Count(); ps > 0; ps--)
					{	
						VWAP_Buffer[ps-1].ValueData.Clear();
						VWAP_Buffer[ps-1].DeviationData.Clear();
					}
					Array.Resize(ref VWAP_Buffer, 0);
					VWAP_Buffer = null;
				}
				Client.Dispose();
				DisposeGUI();
				if (myTimer != null) 
				{
					// Disabling and unsubscribing the timer stops further ticks from calling
					// IndicatorBuild on a terminated indicator.
					myTimer.Enabled = false;
					myTimer.Elapsed -= TimerEventProcessor;
					myTimer = null;      
				}

				// Detaches the handlers added in State.DataLoaded so the chart no longer calls
				// into this instance.
				if (ChartControl != null) 
				{
					ChartControl.MouseMove -= PanelMove_MouseMove;
					ChartControl.SizeChanged -= Window_SizeChanged;                    
				}
				
				PanelCoords = null;
				RemoveDrawObjects();
				
			}
			else if (State == State.DataLoaded)
			{
				// The 250 ms timer runs on a thread-pool thread, which is why TimerEventProcessor
				// reaches bar data through TriggerCustomEvent and the panel through the
				// dispatcher.
				myTimer = new System.Timers.Timer(250);
				myTimer.Elapsed += TimerEventProcessor;
				myTimer.Enabled = true;                
				Client.Timeout = TimeSpan.FromSeconds(30);
				// DefaultValues runs again now that ChartBars exists, and last_counted_bar is then
				// set to the full bar count so the first build paints every bar.
				DefaultValues();
				last_counted_bar = ChartBars.Count;
				// A parameter of -1 switches to the automatic count, which MaxVWAP_Calculation
				// then ties to Max_VWAPs.
				if (Number_of_VWAPs == -1) 
				{
					automatic_vwap_number = true;                
				}

				// Computes the upper limit and the requested count; the copy into Amount_of_VWAP
				// is what SetData sends.
				MaxVWAP_Calculation();
				Amount_of_VWAP = Amount_of_VWAPs;
				
                // Subscribe the the ChartPanel.MouseMove and SizeChanged events                
                if (ChartControl != null) 
				{
					ChartControl.MouseMove += PanelMove_MouseMove;
					ChartControl.SizeChanged += Window_SizeChanged;                    
				}

				// Alerts start switched on only when at least one kind of alert is selected.
				Alert_Enabled = Alert_VWAPCross | Alert_onDeviations;
				// The panel is built last, after DefaultValues and the counts it displays are set.
				BuildGUI();
			}
		}
		
		
		/// <summary>
		/// Sets Max_VWAPs from how many periods of the given kind fit into the loaded history, then
		/// clamps Amount_of_VWAPs to it; for Custom_Period and per_Contract only 0 or 1 periods are
		/// kept.
		/// </summary>
		private void MaxVWAP_Calculation() 
		{			
			// Kinds not listed below, and charts with no bars, allow one period.
			Max_VWAPs = 1;
			if (ChartBars.Count > 0) 
			{
				if (
					VWAP_Period == IndicatorBuildPeriods.Daily
					|| VWAP_Period == IndicatorBuildPeriods.Globex
					|| VWAP_Period == IndicatorBuildPeriods.per_Asia
					|| VWAP_Period == IndicatorBuildPeriods.per_CME
					|| VWAP_Period == IndicatorBuildPeriods.per_Europe
					|| VWAP_Period == IndicatorBuildPeriods.per_NYSE
				) {
					// Whole days from the first bar to now plus one, less DaysAgo: first bar 10
					// days back gives 11, or 8 with DaysAgo 3.
					Max_VWAPs = (DateTime.Now - Time.GetValueAt(0)).Days + 1 - DaysAgo;
				}
				if (VWAP_Period == IndicatorBuildPeriods.Weekly) 
				{
					// Whole weeks of history plus two: 20 days gives floor(20/7)=2, so 4;
					// Previous_Weeks below adds one instead, giving 3.
					Max_VWAPs = (int)(Math.Floor((decimal)(DateTime.Now - Time.GetValueAt(0)).Days/7))+2;
				}
				if (VWAP_Period == IndicatorBuildPeriods.Previous_Weeks) 
				{
					Max_VWAPs = (int)(Math.Floor((decimal)(DateTime.Now - Time.GetValueAt(0)).Days/7))+1;
				}
				if (VWAP_Period == IndicatorBuildPeriods.per_Hour) 
				{
					// Hourly periods are fixed at 25.
					Max_VWAPs = 25;
				}
			}
			
			
			// In automatic mode the count always follows the limit just computed.
			if (automatic_vwap_number) 
			{
				Amount_of_VWAPs = Max_VWAPs;
			} 		
			else 
			{
				// -1 marks a count not yet chosen: the first call takes Number_of_VWAPs when it is
				// 0 or more, otherwise 1.
				if (Amount_of_VWAPs == -1) 
				{
					Amount_of_VWAPs = 1;
					if (Number_of_VWAPs >= 0)
						Amount_of_VWAPs = Number_of_VWAPs;
				}
			}
			// e.g. a count of 5 with a limit of 3 becomes 3.
			if (Amount_of_VWAPs > Max_VWAPs)
				Amount_of_VWAPs = Max_VWAPs;
			// Setting SelectedIndex raises SelectionChanged when the index changes, so the "1"
			// item is selected and Period_Amount_SelectionChanged runs with it.
			if (VWAP_Period == IndicatorBuildPeriods.Custom_Period && Amount_of_VWAPs != 0 && Amount_of_VWAPs != 1) 
			{
				Amount_of_VWAPs = 1;
				if (Period_Amount != null) 
				{
					Period_Amount.SelectedIndex = 0;
				}
			}
			if (VWAP_Period == IndicatorBuildPeriods.per_Contract && Amount_of_VWAPs != 0 && Amount_of_VWAPs != 1) 
			{
				Amount_of_VWAPs = 1;
				if (Period_Amount != null) 
				{
					Period_Amount.SelectedIndex = 0;
				}
			}
			

		}		
		
		/// <summary>
		/// Resets fetch state and drops all parsed periods so the next timer tick fetches from
		/// scratch; called on state changes, selection changes and custom region changes.
		/// </summary>
		private void DefaultValues() 
		{
			last_counted_bar = 0;
			// Setting the next fetch time to now makes the next IndicatorBuild call SetData
			// immediately.
			myUpdateTime = DateTime.Now;
			query_in_progress = false;
			EvraLor_Instrument = "";
			if (VWAP_Buffer != null) 
			{
				for (int ps = VWAP_Buffer.Count(); ps > 0; ps--)
				{	
					VWAP_Buffer[ps-1].ValueData.Clear();
					VWAP_Buffer[ps-1].DeviationData.Clear();
				}
				Array.Resize(ref VWAP_Buffer, 0);
				VWAP_Buffer = null;
			}
			
			// While a reload is pending the period combos are hidden and the name shows
			// "Loading..." (the instrument code was just emptied); UpdateAuthorizationIcon shows
			// the combos again after the next parse.
			if (GUI && GUI_Panel != null && Amount_of_VWAP > 0 && Amount_of_VWAPs > 0) 
			{
				Period_Grid.Visibility = Visibility.Hidden;
				GUI_Indicator_Name.Content = IndicatorName + Get_Full_Instrument_Name(true);
			}

            // Initialize Authorizer
            if (ChartControl != null && Authorizer == null)
            {
                // The authorizer is created on the chart dispatcher; if its constructor throws,
                // Authorizer stays null and the null checks elsewhere skip it.
                Dispatcher.InvokeAsync((Action)(() =>
                {
                    try
                    {
                        Authorizer = new EvraLorTools.EvraLor_Authorizer();
                    }
                    catch (Exception e)
                    {
                    }
                }));
            }
		}

        /// <summary>
        /// Called every 250 ms by the timer: syncs the custom region, rebuilds plots and advances
        /// the hide countdown.
        /// </summary>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs) 
		{
			
			// Polling the region each tick is how a dragged region boundary is noticed.
			if (VWAP_Period == IndicatorBuildPeriods.Custom_Period) 
			{
				DrawCustomPeriodRegion();
			}	
			
			// Bar series are touched only inside TriggerCustomEvent; any exception from one build
			// is swallowed so the next tick still runs.
			TriggerCustomEvent(o =>
			{
				try 
				{
					IndicatorBuild();
				}
				catch (Exception ext) 
				{
				}
			}, null);
			// While the hide countdown runs, the arrow icon is redrawn each tick so the seconds
			// label updates and the panel is removed when time is up.
			if (GUIClosing) 
			{
				UpdateArrowUpIcon();
			}
		}
		
		/// <summary>
		/// Turns the instrument code from the response into the panel label; with res false it
		/// returns an empty string, otherwise the label in brackets with spaces around it.
		/// </summary>
		private string Get_Full_Instrument_Name(bool res = true) 
		{
            string ForFinal = "Loading...";

            if (EvraLor_Instrument == "6A")            ForFinal = "#6A AUD/USD";
            if (EvraLor_Instrument == "6B")            ForFinal = "#6B GBP/USD";
            if (EvraLor_Instrument == "6C")            ForFinal = "#6C CAD/USD";
            if (EvraLor_Instrument == "6E")            ForFinal = "#6E EUR/USD";
            if (EvraLor_Instrument == "6J")            ForFinal = "#6J JPY/USD";
            if (EvraLor_Instrument == "6S")            ForFinal = "#6S CHF/USD";
            if (EvraLor_Instrument == "6N")            ForFinal = "#6N NZD/USD";
            if (EvraLor_Instrument == "6M")            ForFinal = "#6M MXN/USD";
            if (EvraLor_Instrument == "FDAX")          ForFinal = "#FDAX Dax40";
            if (EvraLor_Instrument == "BRN")           ForFinal = "#BRN Brent Oil";
            if (EvraLor_Instrument == "CL")            ForFinal = "#CL Crude Oil";
            if (EvraLor_Instrument == "GC")            ForFinal = "#GC Gold (XAU/USD)";
            if (EvraLor_Instrument == "ES")            ForFinal = "#ES S&P500";
            if (EvraLor_Instrument == "NQ")            ForFinal = "#NQ Nasdaq100";
			if (EvraLor_Instrument == "MNQ")           ForFinal = "#MNQ Micro Nasdaq";
            if (EvraLor_Instrument == "YM")            ForFinal = "#YM Dow Jones";
            if (EvraLor_Instrument == "DX")            ForFinal = "#DX Dollar Index";
            if (EvraLor_Instrument == "ZB")            ForFinal = "#ZB US Bonds";
            if (EvraLor_Instrument == "NG")            ForFinal = "#NG Natural Gas";
            if (EvraLor_Instrument == "SI")            ForFinal = "#SI Silver (XAG/USD)";
            if (EvraLor_Instrument == "HG")            ForFinal = "#HG Copper";
            if (EvraLor_Instrument == "ZW")            ForFinal = "#ZW Wheat";
            if (EvraLor_Instrument == "BTC")           ForFinal = "#BTC Bitcoin";
            if (EvraLor_Instrument == "RI")            ForFinal = "#RI RTS Index";
            if (EvraLor_Instrument == "ETH")           ForFinal = "#ETH Etherium";
            if (EvraLor_Instrument == "FESX")          ForFinal = "#FESX EuroStoxx";
            if (EvraLor_Instrument == "NIFTY")         ForFinal = "#NIFTY NSE Index";
            if (EvraLor_Instrument == "BANKNIFTY")     ForFinal = "#BANKNIFTY NSE Index";
            if (EvraLor_Instrument == "RTY")           ForFinal = "#RTY Russel 2000";
            if (EvraLor_Instrument == "WIN")           ForFinal = "#WIN iBovespa Index";
            if (EvraLor_Instrument == "WDO")           ForFinal = "#WDO USD/BRL";

			
			// With reversed data, any known name gets an arrow prefix; four currency codes then
			// get their own inverted-pair wording in place of it, e.g. "6J" gives "↕ #6J as
			// USD/JPY".
			if (ReverseChart && ForFinal != "Loading...")
				ForFinal = "↕ " + ForFinal;
			if (EvraLor_Instrument == "6C" && ReverseChart) ForFinal = "↕ #6C as USD/CAD";
            if (EvraLor_Instrument == "6J" && ReverseChart) ForFinal = "↕ #6J as USD/JPY";
            if (EvraLor_Instrument == "6S" && ReverseChart) ForFinal = "↕ #6S as USD/CHF";
            if (EvraLor_Instrument == "6M" && ReverseChart) ForFinal = "↕ #6M as USD/MXN";
			// These checks run after the mapping and override it: "N/A" becomes No Data, an
			// unknown non-empty code is shown as "#" plus the code, and any code containing
			// "Alert" becomes ACCESS DENIED.
			if (EvraLor_Instrument == "N/A") 			ForFinal = "No Data";
            if (ForFinal == "Loading..." && EvraLor_Instrument != "") ForFinal = "#" + EvraLor_Instrument;
            if (EvraLor_Instrument.Contains("Alert")) ForFinal = "ACCESS DENIED";
            
            if (res)
                return "   [ " + ForFinal + " ] ";
            else
                return "";

        }

        /// <summary>
        /// Starts a fetch when due, aligns each parsed period to the chart's prices, then walks
        /// bars from last_counted_bar-1 down to the newest (bars-ago index 0), writing VWAP and
        /// band values and checking alerts.
        /// </summary>
        protected void IndicatorBuild()
		{
			// SetData's task is not awaited here, so parsed data from this fetch appears on a
			// later tick.
			ready_to_fetch = myUpdateTime <= DateTime.Now;
            if (ready_to_fetch) 
            {
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				SetData();
            }

			// With no parsed periods there is nothing to plot yet.
			if (VWAP_Buffer == null)
				return;
			// This local count shadows the Amount_of_VWAP field that SetData sends; here it counts
			// parsed entries.
			int Amount_of_VWAP = VWAP_Buffer.Count();
			if (Amount_of_VWAP == 0)
			{
				return;
			}

			// GetData can resize VWAP_Buffer, so the count is taken again inside the lock.
			lock (Receive_Object) 
			{
				Amount_of_VWAP = VWAP_Buffer.Count();
				for (int i = 0; i < Amount_of_VWAP; i++) 
				{
					DateTime spot_time_high = DateTime.MinValue;
					DateTime spot_time_low  = DateTime.MinValue;
					// The automatic shift scans every chart bar inside the period for its high and
					// low; the extremes are kept in the entry and reset to 0 by GetData, so only
					// new extremes update the local times on later ticks.
					if (FuturesSpotAdjustment)
					{
						try
						{
						    for (int idx = ChartBars.Count -1; idx >= 0; idx--) {
								if (Time[idx] >= VWAP_Buffer[i].last_Start_time && Time[idx] < VWAP_Buffer[i].last_End_time ) {
									if (VWAP_Buffer[i].highest_spot < High[idx] || VWAP_Buffer[i].highest_spot == 0)
									{
										VWAP_Buffer[i].highest_spot = High[idx];
										spot_time_high = Time[idx];
									}
									if (VWAP_Buffer[i].lowest_spot > Low[idx] || VWAP_Buffer[i].lowest_spot == 0)
									{
										VWAP_Buffer[i].lowest_spot = Low[idx];
										spot_time_low = Time[idx];
									}
								}
							}
						}
						catch
						{
						}
						// Aligns service values to chart prices by the difference between the
						// chart's period high and the header's high: chart 4510.25 against header
						// 4500.00 gives a shift of 10.25.
						VWAP_Buffer[i].forex_shift = VWAP_Buffer[i].highest_spot - VWAP_Buffer[i].maxprice;
						// If in this pass the low was found at an earlier time than the high, the
						// low anchors the shift instead; with neither found both times are
						// MinValue and the high is used.
						if (spot_time_low < spot_time_high)
						{
							VWAP_Buffer[i].forex_shift = VWAP_Buffer[i].lowest_spot - VWAP_Buffer[i].minprice;
						}
						// The computed shift is written back in ticks, e.g. 10.25 / 0.25 = 41;
						// with several periods the last one processed sets ModifyBasis.
						ModifyBasis = (int)((VWAP_Buffer[i].forex_shift) / TickSize);
					}
					else
					{
						// Manual mode converts ticks to price: ModifyBasis 8 with TickSize 0.25
						// gives a shift of 2.0.
						VWAP_Buffer[i].forex_shift = ModifyBasis * TickSize;
                    }

				}
                        

				// Walks from the oldest bar in range to the newest; bar is a bars-ago index, so 0
				// is the newest bar.
				for (int k = last_counted_bar; k > 0; k--) {
					int bar = k-1;
					// Bar start is its timestamp less one bar length from Period(): a 5-minute bar
					// stamped 10:05 spans 10:00 to 10:05.
					DateTime curbarstarttime = Time[bar].AddMinutes(Period() * -1);
					DateTime curbarendtime = Time[bar];

					// Each bar is painted from the first period that covers it; the break at the
					// end of this loop stops at that period.
					for (int i = 0; i < Amount_of_VWAP; i++) 
					{
						int tc = 0;
						try 
						{
							// Periods with no points are skipped; a count that throws is treated
							// as empty.
							tc = VWAP_Buffer[i].ValueData.Count();
						}
						catch (Exception e) 
						{							
						}
						if (tc == 0) 
						{
							continue;						
						}
						// Skip periods that do not overlap this bar's span.
						if (curbarendtime <= VWAP_Buffer[i].last_Start_time)
							continue;
						  
						if (curbarstarttime >= VWAP_Buffer[i].last_End_time)
							continue;
						
						
						double price = -1;
						double deviation = 0;
						int shift = 0;
						
						// The dictionary is sorted by time, so price and deviation end as the last
						// point strictly before the bar end: points at 10:00, 10:05, 10:10 and bar
						// end 10:10 give the 10:05 value and shift 2.
						foreach(var kvp in VWAP_Buffer[i].ValueData) 
						{
							if (kvp.Key >= curbarendtime)
								break;
								
							price = VWAP_Buffer[i].ValueData[kvp.Key];
							deviation = VWAP_Buffer[i].DeviationData[kvp.Key];
							shift += 1;
						
						}
						
						
						// No point before this bar's end: the bar is left unpainted and no later
						// period is tried for it.
						if (price == -1) 
						{
							break;						
						}

						// When every point is before the bar and the bar lies after both the last
						// point and the period end, the bar is left as it is.
						if (shift >= tc) 
						{
							if (curbarstarttime > VWAP_Buffer[i].ValueData.Keys.Last() && curbarendtime > VWAP_Buffer[i].last_End_time)
							    break;							
						}

                        double forex_shift = VWAP_Buffer[i].forex_shift;

                        // The bar that contains the period start is cleared rather than painted,
                        // so the line begins with a gap and is not joined to the previous period.
                        if (curbarstarttime <= VWAP_Buffer[i].last_Start_time) 
                        {
                            VWAP.Reset(bar);
                            VWAP_Dev1.Reset(bar); VWAP_Dev2.Reset(bar);
                            VWAP_Dev3.Reset(bar); VWAP_Dev3.Reset(bar);
                            VWAP_Dev4.Reset(bar); VWAP_Dev5.Reset(bar);
                            VWAP_Dev6.Reset(bar); VWAP_Dev7.Reset(bar);
                            VWAP_Dev8.Reset(bar); VWAP_Dev9.Reset(bar);
                            VWAP_Dev10.Reset(bar);
                        }
                        else
                        {
                            // Each plotted value is service value plus shift; bands add and
                            // subtract deviation times the multiplier: value 4500, deviation 2,
                            // multiplier 1.5 and shift 1 give 4501, 4504 and 4498.
                            VWAP[bar] = price + forex_shift;

                            // A multiplier of 0 leaves that band pair unpainted.
                            if (numDev1 != 0)
                            {
                                VWAP_Dev1[bar] = price + deviation * numDev1 + forex_shift;
                                VWAP_Dev2[bar] = price - deviation * numDev1 + forex_shift;
                            }

                            if (numDev2 != 0)
                            {
                                VWAP_Dev3[bar] = price + deviation * numDev2 + forex_shift;
                                VWAP_Dev4[bar] = price - deviation * numDev2 + forex_shift;
                            }

                            if (numDev3 != 0)
                            {
                                VWAP_Dev5[bar] = price + deviation * numDev3 + forex_shift;
                                VWAP_Dev6[bar] = price - deviation * numDev3 + forex_shift;
                            }

                            if (numDev4 != 0)
                            {
                                VWAP_Dev7[bar] = price + deviation * numDev4 + forex_shift;
                                VWAP_Dev8[bar] = price - deviation * numDev4 + forex_shift;
                            }

                            if (numDev5 != 0)
                            {
                                VWAP_Dev9[bar] = price + deviation * numDev5 + forex_shift;
                                VWAP_Dev10[bar] = price - deviation * numDev5 + forex_shift;
                            }
                        }
						break;
					}
					
					
					// Once the walk reaches the three newest bars, later ticks only revisit bars
					// 2, 1 and 0.
					if (bar < 3) 
					{
						last_counted_bar = 3;					
					}

					if (Alert_Enabled) 
					{
						// The bar end time as text is the alert key, so each bar can alert
						// separately.
						string kCurTime = curbarendtime.ToString();
						// For a custom period, only bars at or before the region's end can alert.
						if (((VWAP_Period == IndicatorBuildPeriods.Custom_Period) && (Time[bar] <= Custom_End_Time)) 
							|| (VWAP_Period != IndicatorBuildPeriods.Custom_Period))
						{
							if (Alert_VWAPCross || Alert_onDeviations) 
							{
								// With last_counted_bar at 3 this passes only for bar 0; during a
								// full repaint it passes for older bars too, but only bar 0 can
								// play a sound.
								if (bar < last_counted_bar - 2) 
								{
									// A line counts as touched when it lies within the bar's
									// low-high range; the chain stops at the first touched line,
									// VWAP first, then bands in order.
									if (Low[bar] <= VWAP[bar] && VWAP[bar] <= High[bar] && Alert_VWAPCross)
									{
										if (bar == 0)
										{											
											Alert(kCurTime);
										}
									}
										
									else if (Low[bar] <= VWAP_Dev1[bar] && VWAP_Dev1[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}

									else if (Low[bar] <= VWAP_Dev2[bar] && VWAP_Dev2[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}

									else if (Low[bar] <= VWAP_Dev3[bar] && VWAP_Dev3[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}

									else if (Low[bar] <= VWAP_Dev4[bar] && VWAP_Dev4[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}

									else if (Low[bar] <= VWAP_Dev5[bar] && VWAP_Dev5[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}
									else if (Low[bar] <= VWAP_Dev6[bar] && VWAP_Dev6[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}
									else if (Low[bar] <= VWAP_Dev7[bar] && VWAP_Dev7[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}
									else if (Low[bar] <= VWAP_Dev8[bar] && VWAP_Dev8[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}
									else if (Low[bar] <= VWAP_Dev9[bar] && VWAP_Dev9[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}
									else if (Low[bar] <= VWAP_Dev10[bar] && VWAP_Dev10[bar] <= High[bar] && Alert_onDeviations)
									{
										if (bar == 0)
										{
											Alert(kCurTime);
										}
									}


									else // Remove Alert Trigger
									{
										if (AlertTrigger.Contains(kCurTime))
										{
											try
											{
												PlayAlert.Remove(kCurTime);
												AlertTrigger.Remove(kCurTime);
											}
											catch (Exception e)
											{ }
										}
									}
								}
							}
						}
					}
				}
			}

			// Asks the chart to repaint with the new plot values.
			ForceRefresh();
		}
		
		
		/// <summary>
		/// Plays the alert sound for a key at most three times and at least ten seconds apart: the
		/// count starts at 1 and plays happen at 1, 2 and 3, after which the count is 4 and the
		/// sound stops.
		/// </summary>
		private void Alert(string key) 
		{
			if (!AlertTrigger.Contains(key)) 
			{
				AlertTrigger[key] = 1;
			}
			
			if ((int)AlertTrigger[key] <= 3) 
			{
				DateTime LastPlay = DateTime.MinValue;
				if (PlayAlert.Contains(key)) 
				{
					LastPlay = (DateTime)PlayAlert[key];
				}
				// With no earlier play LastPlay is MinValue, so the gap is huge and the sound
				// plays.
				if ((DateTime.Now - LastPlay).TotalSeconds <= 10)  
				{
					return;
				}
				PlayAlert[key] = DateTime.Now;
				AlertTrigger[key] = (int)AlertTrigger[key] + 1;

                try 
				{
					// Plays a wav from the platform's sounds folder named by Alert_File, e.g.
					// "Alert1" gives sounds\Alert1.wav under the install directory.
					PlaySound(Core.Globals.InstallDir + @"\sounds\" + Alert_File + ".wav");
				}
				catch (Exception e) 
				{
					Print("PlaySound error (File Not Found?)");
				}
				// Widens the panel by 100 px for the alert text: panel 423, border 425, arrows
				// moved to 406 and 390; UpdateAuthorizationIcon restores the normal layout after
				// the next parse.
				if (ChartControl != null && GUI) 
				{
					ChartControl.Dispatcher.InvokeAsync(new Action(() =>
					{
						GUI_Indicator_Name.Content = "ALERT IS PLAYING ON #VWAP";
						alert_panel_width = 100;
						GUI_Panel.Width = panel_width + alert_panel_width-2;
						GUI_Border.Width = panel_width + alert_panel_width;
						ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width-19, 0, 0, 0);
						ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width-35, 0, 0, 0);
						GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);
						Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
						Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
						Refresh_Canvas.Visibility = Visibility.Hidden;
					}
					));
				}
			}
		}
		
		/// <summary>
		/// Bar length in minutes: Minute bars give their value, Day 1440, Week 10080 and any other
		/// type 60; SetData stops before querying for other types.
		/// </summary>
		protected int Period() 
		{
			int iBarsPeriod = 60;
			
			if(Bars.BarsPeriod.BarsPeriodType.ToString() == "Minute")
			{
				iBarsPeriod = Bars.BarsPeriod.Value;
			}
			
			if(Bars.BarsPeriod.BarsPeriodType.ToString() == "Day")
			{
				iBarsPeriod = 1440;
			}

			if(Bars.BarsPeriod.BarsPeriodType.ToString() == "Week")
			{
				iBarsPeriod = 10080;
			}
			
			return iBarsPeriod;
		}
		
		
		/// <summary>
		/// Collects the query inputs from settings and the chart and starts Send_Query.
		/// </summary>
		protected async System.Threading.Tasks.Task SetData(bool CancelPreviousRequests = false)
		{		
			// Only one request runs at a time unless a selection change forces a new one.
			if (query_in_progress && !CancelPreviousRequests)
				return;
			
			string instrument =  "AUTO";
			// Maps the chosen data source to the code the service expects; AUTO is sent as the
			// text "AUTO".
			if (NinjaTraderInstrument != ChartFutures.AUTO) 
			{
				switch (NinjaTraderInstrument) 
				{
					case ChartFutures.AUDUSD__6A:		instrument =  "6A"; break;
					case ChartFutures.GBPUSD__6B:		instrument =  "6B"; break;
					case ChartFutures.USDCAD__6C:		instrument =  "6C"; break;
					case ChartFutures.EURUSD__6E:		instrument =  "6E"; break;
					case ChartFutures.USDJPY__6J:		instrument =  "6J"; break;
					case ChartFutures.USDCHF__6S: 		instrument =  "6S"; break;
					case ChartFutures.NZDUSD__6N:		instrument =  "6N"; break;
					case ChartFutures.USDMXN__6M:		instrument =  "6M"; break;
					case ChartFutures.GC__XAUUSD_Gold:	instrument =  "GC"; break;
					case ChartFutures.CL__Crude_Oil:	instrument =  "CL"; break;
					case ChartFutures.ES__SP500:		instrument =  "ES"; break;
					case ChartFutures.NQ__Nasdaq100: 	instrument =  "NQ"; break;
					case ChartFutures.MNQ__Micro_Nasdaq:instrument =  "MNQ"; break;
					case ChartFutures.YM__Dow_Jones_US30:instrument =  "YM"; break;
					case ChartFutures.FDAX__Dax40: 		instrument =  "FDAX"; break;
					case ChartFutures.RTY__Russel_2000: instrument =  "RTY"; break;
					case ChartFutures.BRN__Brent_Oil:	instrument =  "BRN"; break;
					case ChartFutures.NG__Natural__Gas:	instrument =  "NG"; break;
					case ChartFutures.SI__XAGUSD_Silver:instrument =  "SI"; break;
					case ChartFutures.DX__Dollar_Index:	instrument =  "DX"; break;
					case ChartFutures.FESX__Euro_Stoxx50: 	instrument =  "FESX"; break;
					case ChartFutures.ZB__US_Bonds:		instrument =  "ZB"; break;
					case ChartFutures.HG__Copper: 		instrument =  "HG"; break;
					case ChartFutures.ZW__Wheat: 		instrument =  "ZW"; break;
					case ChartFutures.WIN__iBovespa: 	instrument =  "WIN"; break;
					case ChartFutures.WDO__USDBRL: 		instrument =  "WDO"; break;
					case ChartFutures.BTCUSDT__Bitcoin: 	instrument =  "BTC"; break;
					case ChartFutures.ETHUSDT__Etherium:	instrument =  "ETH"; break;
					case ChartFutures.ADAUSDT__Cardano:	instrument =  "ADAUSD"; break;
					case ChartFutures.APEUSDT__ApeCoin:	instrument =  "APEUSD"; break;
					case ChartFutures.AVAXUSDT__Avalanche:	instrument =  "AVAXUSD"; break;
					case ChartFutures.BNBUSDT__Binance_Coin:	instrument =  "BNBUSD"; break;
					case ChartFutures.DOTUSDT__Polkadot:	instrument =  "DOTUSD"; break;
					case ChartFutures.FTMUSDT__Fantom:	instrument =  "FTMUSD"; break;
					case ChartFutures.GMTUSDT__Green_Metaverse:	instrument =  "GMTUSD"; break;
					case ChartFutures.LINKUSDT__ChainLink:	instrument =  "LINKUSD"; break;
					case ChartFutures.LITUSDT__Litentry:	instrument =  "LITUSD"; break;
					case ChartFutures.LTCUSDT__LiteCoin:	instrument =  "LTCUSD"; break;
					case ChartFutures.NEARUSDT__Near_Protocol:	instrument =  "NEARUSD"; break;
					case ChartFutures.PEOPLEUSDT_ConstitutionDAO:	instrument =  "PEOPLEUSD"; break;
					case ChartFutures.SOLUSDT__Solana:	instrument =  "SOLUSD"; break;
					case ChartFutures.TRXUSDT__Tron:	instrument =  "TRXUSD"; break;
					case ChartFutures.WAVESUSDT__Waves:	instrument =  "WAVESUSD"; break;
					case ChartFutures.XRPUSDT__Ripples:	instrument =  "XRPUSD"; break;
				}
			}
			
			instrument = instrument.ToUpper();
			
			// Current time converted to the platform's application time zone, e.g. "2024.03.15
			// 09:30" in that format.
			string timecurrent_in_NT = Core.Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");
			
			// The chart's master instrument name is sent as the symbol.
			string symbol = Instrument.MasterInstrument.Name;
			
			if (Bars.BarsPeriod.BarsPeriodType.ToString() != "Minute" && Bars.BarsPeriod.BarsPeriodType.ToString() != "Day" && Bars.BarsPeriod.BarsPeriodType.ToString() != "Week")
			{
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());
				return;
			}
			
			// Sends the count minus one as "lastopen", e.g. 2 periods gives "1"; with a count of 0
			// nothing is requested and the emptied buffer leaves the chart without plots.
			if (Amount_of_VWAP > 0) 
			{			
				Send_Query(symbol, Period(), (Amount_of_VWAP-1).ToString(), timecurrent_in_NT, instrument, last_loaded, (int)VWAP_Period);
            }
			
		}
		
		
		/// <summary>
		/// Builds the query URL, fetches it, retries once after reauthorization if the body starts
		/// with "alert", stores the text under the lock and parses it with GetData on the
		/// continuation thread.
		/// </summary>
		private async System.Threading.Tasks.Task Send_Query(string symbol, int period, string amount, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded, int VwapPeriod) 
		{
			string web = "evralor.example";
			string vwap = "/scripts/global_vwap.php";
			
			int daysago_local = 0;
			if (period == 0)
			{
				return;
			}
			// DaysAgo is sent only for daily and session periods; weekly, previous-weeks, contract
			// and custom periods send 0 for it.
			if (VWAP_Period != IndicatorBuildPeriods.Weekly 
				&& VWAP_Period != IndicatorBuildPeriods.Custom_Period
				&& VWAP_Period != IndicatorBuildPeriods.per_Contract
				&& VWAP_Period != IndicatorBuildPeriods.Previous_Weeks
				&& DaysAgo > 0)
			{
				daysago_local = DaysAgo;	
			}
			
			// Packs two settings into one number: days ago times 1000 plus the moving window in
			// hours (only 1 to 120), e.g. DaysAgo 2 and 4 hours gives "2004".
			string modifydays = (daysago_local*1000 + (FloatInHours > 0 && FloatInHours <= 120 ? FloatInHours : 0)).ToString();
			string modifyparams = "?symbol=" + symbol + "&timeframe=" + period.ToString() + "&usertime=" + timecurrent_in_NT + "&lastopen=" + amount + "&instrument=" + chartinstrument + 
			"&lastloaded="+modifydays+"&mtgmt=AUTO&premium=5.0&ver=5.2&days="+VwapPeriod.ToString()+"&company=NinjaTrader%20Indicators";
			// Custom bounds are sent earliest first, whichever way the region was dragged.
			if (VWAP_Period == IndicatorBuildPeriods.Custom_Period && Custom_Start_Time != DateTime.MinValue)
			{
				if (Custom_Start_Time < Custom_End_Time) 
				{
					modifyparams += "&customstart=" + Custom_Start_Time.ToString("yyyy.MM.dd HH:mm") + "&customend=" + Custom_End_Time.ToString("yyyy.MM.dd HH:mm");
				} 
				else 
				{
					modifyparams += "&customstart=" + Custom_End_Time.ToString("yyyy.MM.dd HH:mm") + "&customend=" + Custom_Start_Time.ToString("yyyy.MM.dd HH:mm");
				}
			}
			
			
			string _Data = "";
			// Set before the await so SetData calls during the request return early.
			query_in_progress = true;
			string myquery = "https://" + web + vwap + modifyparams;
			try
			{
				// Any earlier request still pending on the shared client is cancelled, so its own
				// call ends in the catch block with empty data.
				Client.CancelPendingRequests();
				HttpResponseMessage response = await Client.GetAsync(myquery);
				if (response.IsSuccessStatusCode)
				{
					string content = await response.Content.ReadAsStringAsync();
					_Data = content.ToString();
					
					// A body starting with "alert" in any case triggers one reauthorization and
					// one retry; a body shorter than five characters throws here and is treated as
					// no data by the catch.
					if (_Data.Substring(0,5).ToLower() == "alert") 
					{
						// This task completes once the authorization call is queued on the
						// dispatcher, not after it has run.
						await RefreshAuthorization();
						
						response = await Client.GetAsync(myquery);
						if (response.IsSuccessStatusCode)
						{
							content = await response.Content.ReadAsStringAsync();
							_Data = content.ToString();
						}

					}
				}
			} 
			catch (Exception ec) 
			{
				// Network errors, timeouts and cancellation all give empty data, as does a
				// non-success status, and GetData then returns without changing anything.
				_Data = "";
			}
			lock (Receive_Object) 
			{
				Received_Data = _Data;
			}
			
			// The flag is cleared before parsing so the next due tick can start another request.
			query_in_progress = false;
			GetData();
		}
		
		
		/// <summary>
		/// Parses the stored response into VWAP_Buffer and updates the access-denied state, then
		/// refreshes the authorization icon.
		/// </summary>
		private void GetData() 
		{
			if (Received_Data == "") 
			{
				return;
			}
			string Data = "";
            // The lock is held for the whole parse so IndicatorBuild never sees a period half
            // rebuilt.
            lock (Receive_Object)
            {
				Data = Received_Data;
				try {
					// Tracks access: an "alert" body marks access as denied; the first normal body
					// after that triggers one reauthorization.
					if (Data.Substring(0,5).ToLower() == "alert") 
					{
						got_access_denied = true;
					}
					else 
					{
						if (got_access_denied) 
						{
							got_access_denied = false;
							RefreshAuthorization();
						}
					}
					
					string[] mydata = Data.Split('\n');
					int tcnt = mydata.Count();
					if (tcnt > 0) 
					{
						try 
						{
							// Only read while GMT_SET is false, so the instrument code stops
							// updating once an offset was parsed; e.g. " ES [2] ..." gives code
							// "ES" and offset 2, and a bracket at position 0 is not read.
							if (mydata[0].Length > 5 && !GMT_SET) 
							{
								string first = mydata[0].TrimStart(' ');
								EvraLor_Instrument = first.Split(' ')[0];
								int pos1 = mydata[0].IndexOf('[');
								int pos2 = mydata[0].IndexOf(']');
								if (pos1 > 0 && pos2 > 0) 
								{
									GMT = Convert.ToInt32(mydata[0].Substring(pos1 + 1, pos2 - pos1 -1));
									GMT_SET = true;                                                
								}

							}
						}
						catch (Exception e){
							
						}
					}
					
                    // Decimal places of the tick size, used to round inverted prices: 0.25 gives
                    // 2, 0.00005 gives 5 and 1 gives 0; splitting on both '.' and ',' covers
                    // either culture separator.
                    decimal decVal = decimal.Parse(TickSize.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                    string[] ss = decVal.ToString().Split(new Char[] { '.', ',' });
                    int digits = ss[0] == decVal.ToString() ? 0 : ss[1].Length;

                    int j = 0;
					
					while (j < tcnt && tcnt > 1) 
					{
						j+=1;
						if (j == tcnt)
							break;

						
						string myDataLine = mydata[j];
						try {
							string[] myDataVWAPHeader = myDataLine.Split(';');
							// Lines with fewer than four fields are not headers and are skipped,
							// e.g. a blank line or an "#end" marker.
							if (myDataVWAPHeader.Count() < 4) 
							{
								continue;
							}
							
							double lowestVWAP = EvraLorTools.ToDouble(myDataVWAPHeader[0]);
							double highestVWAP = EvraLorTools.ToDouble(myDataVWAPHeader[1]);
							// Start uses day-first and end year-first; a parse failure throws to
							// the catch below, which abandons this header and moves on to the next
							// line.
							DateTime newvwap_start = DateTime.ParseExact(myDataVWAPHeader[2], "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
							DateTime newvwap_end = DateTime.ParseExact(myDataVWAPHeader[3], "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                            // Reversed data is inverted and the bounds swapped so low stays below
                            // high: low 1.25 and high 1.40 become 0.71429 and 0.8 with five
                            // digits.
                            if (ReverseChart)
                            {
								double low = Math.Round((1/lowestVWAP),digits);
								lowestVWAP = Math.Round((1 / highestVWAP), digits);
								highestVWAP = low;

                            }


							
							int myid = 0;
							int myvwapcount = 0;
							try {
								myvwapcount = VWAP_Buffer.Count();
							}
							catch (Exception e) {
								
							}
							// An entry is reused only when both start and end match exactly;
							// otherwise the array grows by one and new dictionaries are made.
							while (myid < myvwapcount) 
							{
								if (VWAP_Buffer[myid].last_Start_time == newvwap_start && VWAP_Buffer[myid].last_End_time == newvwap_end) 
								{
									break;
								}
								myid++;
							}
							int newid = myid;
							if (newid >= myvwapcount) 
							{
								Array.Resize(ref VWAP_Buffer, newid+1);
								VWAP_Buffer[newid].ValueData = new SortedDictionary<DateTime,double>();
								VWAP_Buffer[newid].DeviationData = new SortedDictionary<DateTime,double>();
							}
							
							// The entry is refilled from scratch: new bounds, emptied points and
							// spot extremes reset to 0 so IndicatorBuild rescans the chart.
							VWAP_Buffer[newid].minprice = lowestVWAP; 
							VWAP_Buffer[newid].maxprice = highestVWAP; 
							VWAP_Buffer[newid].last_Start_time = newvwap_start;
							VWAP_Buffer[newid].last_End_time = newvwap_end;
							VWAP_Buffer[newid].ValueData.Clear();
							VWAP_Buffer[newid].DeviationData.Clear();
							VWAP_Buffer[newid].highest_spot = 0;
							VWAP_Buffer[newid].lowest_spot = 0;


							j+=1;
							for (; j < tcnt; j++) 
							{
								myDataLine = mydata[j];
								// A line shorter than four characters throws here and ends this
								// period's rows through the catch below; "#end" closes the period
								// and sets Amount_of_VWAP to 1, so later requests send lastopen 0
								// until a reset restores the count.
								if (myDataLine.Substring(0,4) == "#end") 
								{
									Amount_of_VWAP = 1;
									break;
								}
								
								string[] myDataRow = myDataLine.Split(';');
								// Rows need at least a time and a value.
								if (myDataRow.Count() < 2) 
								{
									continue;
								}
								int count = VWAP_Buffer[newid].ValueData.Count();

								DateTime startTime;
								DateTime time = DateTime.MinValue;
                                double price = 0;
								
								try 
								{
									// A row that fails to parse keeps time MinValue or price 0 and
									// is skipped by the check below.
									time = DateTime.ParseExact(myDataRow[0], "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                    price = EvraLorTools.ToDouble(myDataRow[1]);

                                    if (ReverseChart)
                                    {
                                        price = Math.Round((1 / price), digits);
                                    }
								}
								catch 
								{
									
								}

								// A value of 0 is treated as missing and not stored.
								if (time != DateTime.MinValue && price != 0) 
								{
                                    VWAP_Buffer[newid].ValueData[time] = price;

                                    double mean = 0;
                                    double rssd = 0;

                                    // The deviation window starts at the period start, or with a
                                    // moving window at time less FloatInHours plus one bar: 14:00,
                                    // 2 hours and 5-minute bars give 12:05, so 24 points.
                                    startTime = newvwap_start;
                                    if (FloatInHours > 0) 
                                    {
                                        startTime = time.AddHours(-1 * FloatInHours).AddMinutes(Period());
                                    }
                                    
                                    var values = VWAP_Buffer[newid].ValueData.Where(kvp => kvp.Key >= startTime);

                                    // Population standard deviation of the stored VWAP values in
                                    // the window: 10, 12, 14 give mean 12, squares summing to 8,
                                    // and sqrt(8/3) ≈ 1.633.
                                    int ccount = values.Count();
									if (ccount > 0) {
										mean = values.Sum(pkg => pkg.Value);                                    
										mean/=ccount;
										foreach(var kvp in values) 
										{
											rssd += (kvp.Value-mean)*(kvp.Value-mean);
										}
										VWAP_Buffer[newid].DeviationData[time] = Math.Sqrt(rssd / ccount);
									}
								}
							}
						} catch (Exception lin) 
						{
							
						}
					}

				} catch (Exception er) {
					
				}
				// Emptied inside the lock so a response is parsed once even when parsing failed.
				Received_Data = "";				
			} // lock
			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Toggles alerts from the panel icon; when nothing was selected both alert kinds are
		/// turned on first, so the first click enables both, and later clicks only flip
		/// Alert_Enabled.
		/// </summary>
		private void ChangeAlert(object sender, RoutedEventArgs rea) 
		{
			if (!Alert_Enabled && !Alert_VWAPCross && !Alert_onDeviations) 
			{
				Alert_VWAPCross = true;
				Alert_onDeviations = true;
			}
			if (Alert_VWAPCross || Alert_onDeviations) 
			{
				Alert_Enabled = !Alert_Enabled;
			}
			UpdateAlertIcon();
		}

		/// <summary>
		/// Removes every panel element on the UI thread, detaches its handlers, closes the
		/// authorization window and deletes this instance's saved position.
		/// </summary>
		private void DisposeGUI()  
		{
			if (ChartControl == null)
				return;
			
			// The teardown is queued, so it runs after this method has returned and after the
			// RemoveDrawObject call at its end.
			ChartControl.Dispatcher.InvokeAsync((Action)(() =>
			{
				if (GUI_Panel != null) 
				{
					if (GUI_Grid != null) 
					{
						// Inner elements are removed only when the authorization canvas exists,
						// since BuildGUI creates them all in one pass.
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
									catch (Exception e) 
									{}
									Access_Denied_Label = null;
								}
                                
								if (Refresh_Icon != null) 
								{
									try 
									{
										Refresh_Grid.Children.Remove(Refresh_Icon);
									}
									catch (Exception e) 
									{}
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
									catch (Exception e) 
									{}
									Alert_Icon = null;
								}
                                
								Alert_Canvas.Children.Remove(Alert_Grid);
								Alert_Grid = null;

								
								if (ArrowDown_Icon != null) 
								{
									try 
									{
										ArrowDown_Grid.Children.Remove(ArrowDown_Icon);
									} 
									catch (Exception e) 
									{}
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
									catch (Exception e) 
									{}
									ArrowUp_Icon = null;
								}

								ArrowUp_Canvas.Children.Remove(ArrowUp_Grid);
								ArrowUp_Grid = null;
							}
							
							// Handlers are detached so removed controls no longer call into this
							// instance.
							Expiration_Canvas.PreviewMouseLeftButtonUp -= OpenAuthorizator;
							Refresh_Canvas.PreviewMouseLeftButtonDown -= RefreshCurrentStatus;
							Alert_Canvas.PreviewMouseLeftButtonDown -= ChangeAlert;
							ArrowUp_Canvas.PreviewMouseLeftButtonDown -= InitiateGUIClose;
							Period_Amount.SelectionChanged -= Period_Amount_SelectionChanged;
							Period_List.SelectionChanged -= Period_List_SelectionChanged;
							
							GUI_Panel.MouseLeftButtonDown -= PanelMove_MouseDown;
							GUI_Panel.MouseMove -= PanelMove_MouseMove;
							
							GUI_Grid.Children.Remove(ArrowDown_Canvas);
							ArrowDown_Canvas = null;

							GUI_Grid.Children.Remove(ArrowUp_Canvas);
							ArrowUp_Canvas = null;
							if (Close_In_Time != null) 
							{
								GUI_Panel.Children.Remove(Close_In_Time);
								Close_In_Time = null;
							}
							
							

							GUI_Grid.Children.Remove(Alert_Canvas);
							Alert_Canvas = null;
                            
							GUI_Grid.Children.Remove(Refresh_Canvas);
							Refresh_Canvas = null;

							Period_Grid.Children.Remove(Period_List);
							Period_List = null;
							
							Period_Grid.Children.Remove(Period_Amount);
							Period_Amount = null;
							
							GUI_Grid.Children.Remove(Period_Grid);
							Period_Grid = null;
							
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
					GUI_Panel = null;
				}

                // A missing authorizer or window throws here and is ignored; its closing handler
                // is detached before Close so Window_Closing does not run.
                try 
				{
					Authorizer.window.Closing -= Authorizer.Window_Closing;
					Authorizer.window.Close();
				} 
				catch (Exception e) 
				{
					
				}
                if (Authorizer != null)
                {
                    Authorizer.window = null;
                }
                Authorizer = null;
            }));
			// Deleting the saved position lets other panels use this spot.
			RemoveDrawObject(coordstag + evralor_client);
		}

		/// <summary>
		/// Starts a drag: stores the mouse position in chart-panel coordinates as the reference for
		/// PanelMove.
		/// </summary>
		private void PanelMove_MouseDown(Object sender, MouseButtonEventArgs e)
		{
			if (e.ButtonState == e.LeftButton)
			{
				ChartPanel p = ChartPanel;
				if (p == null)
					return;

				double myX = Mouse.GetPosition(p).X;
				double myY = Mouse.GetPosition(p).Y;

				GUI_Clicked_Coords.X = myX;
				GUI_Clicked_Coords.Y = myY;
				GUI_IsMoving = true;
			}
		}
		
		/// <summary>
		/// Keeps the panel inside the chart panel and saves its position as hidden text
		/// "left;top;width;height" under this instance's tag, for other panels to read.
		/// </summary>
		private void Panel_Coords_Check() 
		{
			if (GUI_Panel == null)
				return;
			
			
            double panel_left = GUI_Panel.Margin.Left;
            double panel_top = GUI_Panel.Margin.Top;

            // Clamped to the chart panel's edges: with X 0, width 800 and a 323 px panel, a left
            // of 600 becomes 477.
            if (panel_left < ChartPanel.X)
				panel_left = ChartPanel.X;
			if (panel_left + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W)
				panel_left = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth;
			if (panel_top < ChartPanel.Y)
				panel_top = ChartPanel.Y;
			if (panel_top + GUI_Panel.ActualHeight > ChartPanel.Y + ChartPanel.H)
				panel_top = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight;
			
			GUI_Panel.Margin = new Thickness(panel_left, panel_top, 0, 0);
			string saveparams = panel_left.ToString() + ";" + panel_top.ToString() + ";" + GUI_Panel.ActualWidth.ToString() + ";" + GUI_Panel.ActualHeight.ToString();
			try 
			{
				// Drawn at the newest bar and its close, hidden and kept off the chart menus;
				// drawing with the same tag replaces the earlier text.
				PanelCoords = Draw.Text(this, coordstag + evralor_client, saveparams, 0, Close[0]);
				PanelCoords.DisplayOnChartsMenus = false;
				PanelCoords.IsVisible = false;
			} 
			catch (Exception e) 
			{
			}


		} 
		
		/// <summary>
		/// Re-clamps and re-saves the panel after the chart window is resized.
		/// </summary>
		private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) 
        {
			Panel_Coords_Check();
		}
		
		
		/// <summary>
		/// Moves the panel by the mouse movement since the last event while a drag is active,
		/// clamps it, and saves the new position.
		/// </summary>
		private void PanelMove()
		{
			if (!GUI_IsMoving)
				return;
				
				
			ChartPanel p = ChartPanel;
			if (p == null)
				return;
			
			if (GUI_IsMoving)
			{
				// A drag ends as soon as the left button is found released, even if it was
				// released outside the panel.
				if (Mouse.LeftButton != MouseButtonState.Pressed) 
				{
					GUI_IsMoving = false;
					return;
				}

				double myX = Mouse.GetPosition(p).X;
				double myY = Mouse.GetPosition(p).Y;

				// e.g. margin left 100, previous X 50 and current X 60 give 110.
				double new_left = GUI_Panel.Margin.Left + myX - GUI_Clicked_Coords.X;
				double new_top = GUI_Panel.Margin.Top + myY - GUI_Clicked_Coords.Y;

				if (new_left < ChartPanel.X)
					new_left = ChartPanel.X;
				if (new_left + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W)
					new_left = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth;
				if (new_top < ChartPanel.Y)
					new_top = ChartPanel.Y;
				if (new_top + GUI_Panel.ActualHeight > ChartPanel.Y + ChartPanel.H)
					new_top = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight;
				
				GUI_Panel.Margin = new Thickness(new_left , new_top, 0, 0);
				// The reference point follows the mouse so each event adds only its own movement.
				GUI_Clicked_Coords.X = myX;
				GUI_Clicked_Coords.Y = myY;
				Panel_Coords_Check();
			}
		}

		/// <summary>
		/// Attached to both the chart and the panel, so dragging keeps working when the mouse
		/// leaves the panel.
		/// </summary>
		private void PanelMove_MouseMove(Object sender, MouseEventArgs e)
		{
			PanelMove();
		}

		/// <summary>
		/// Rectangles as X, Y, width, height; touching edges count: a 325 px panel at X 1 and one
		/// at X 326 intersect, since 326 &lt;= 1 + 325.
		/// </summary>
		public bool AreIntersected(int r1X, int r1Y, int r1Width, int r1Height, int r2X, int r2Y, int r2Width, int r2Height) 
		{
			return (r2X <= r1X + r1Width) &&
				(r1X <= r2X + r2Width) &&
				(r2Y <= r1Y + r1Height) &&
				(!(r1Y > r2Y + r2Height));
		} 
		
		/// <summary>
		/// Picks a spot that does not overlap panels saved by other instances, builds the panel on
		/// the UI thread and saves its initial position; does nothing when GUI is off or there is
		/// no chart.
		/// </summary>
		private void BuildGUI()
		{
			int GUI_X = 1;
			int GUI_Y = 1;
			
			if (!GUI)
				return;

			if (ChartControl == null)
				return; 
			
			// Find free spot for panel
			string tag_mine = coordstag + evralor_client;
			// Counts position drawings of other instances: text, not user drawn, with the prefix
			// and a different tag.
			int tag_count = 0;
			foreach (DrawingTool dt in DrawObjects.ToList())
			{
				if ((dt is Text) && !dt.IsUserDrawn && dt.Tag != tag_mine && dt.Tag.Contains(coordstag))
				{
					tag_count++;
				}
			}
			bool FoundIntersection = false;
			// Up to one pass per other panel; each pass moves the candidate right of the first
			// overlapping panel, wrapping to the next row past the chart width and clamping to the
			// bottom, and the search stops after a pass with no overlap.
			for (int iteration = 0; iteration < tag_count; iteration++) 
			{
				FoundIntersection = false;
				for (int i = 0; i < tag_count; i++) 
				{
					foreach (DrawingTool dt in DrawObjects.ToList())
					{
						if ((dt is Text) && !dt.IsUserDrawn && dt.Tag != tag_mine && dt.Tag.Contains(coordstag))
						{

							// Positions saved by Panel_Coords_Check may have decimals;
							// Convert.ToInt32 throws on those and that panel is ignored.
							string mypar = ((Text)DrawObjects[dt.Tag]).DisplayText;
							try
							{
								string[] savedInfo = mypar.Split(';');
								if (savedInfo.Length >= 4)
								{
									int x = Convert.ToInt32(savedInfo[0]);
									int y = Convert.ToInt32(savedInfo[1]);
									int w = Convert.ToInt32(savedInfo[2]);
									int h = Convert.ToInt32(savedInfo[3]);
									if (AreIntersected(GUI_X, GUI_Y, panel_width, panel_height, x, y, w, h))
									{     
										// e.g. another panel at 1;1;325;26 moves the candidate to
										// X 328; if 328 + 325 exceeds the chart width it goes to X
										// 1, Y 29.
										GUI_X = x + w + 2;
										if (GUI_X + panel_width > ChartPanel.X + ChartPanel.W)
										{
											GUI_X = 1;
											GUI_Y = y + h + 2;
										}
										FoundIntersection = true;

										if (GUI_Y + panel_height > ChartPanel.Y + ChartPanel.H)
										{
											GUI_Y = (ChartPanel.Y + ChartPanel.H) - panel_height;
										}

										break;
									}                                                  
								}
							}
							catch (Exception u)
							{

							}
						}
					}
					if (FoundIntersection)
						break;
				}
				if (!FoundIntersection)
					break;
			}
			ChartControl.Dispatcher.InvokeAsync((Action)(() =>
			{
				// A panel already shown is not built twice.
				if (UserControlCollection.Contains(GUI_Panel))
					return;
					

				// Canvas is 2 px smaller than the border drawn behind it.
				GUI_Panel = new Canvas
				{
					Name = "GUI_Volume_Panel",
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Width = panel_width-2,
					Height = panel_height-2,
					Margin = new Thickness(GUI_X, GUI_Y, 0, 0)
				};
				
				GUI_Panel.MouseLeftButtonDown += PanelMove_MouseDown;
                GUI_Panel.MouseMove += PanelMove_MouseMove;

				GUI_Border = new Border
				{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Background = new SolidColorBrush(Color.FromRgb(176, 196, 222)),
					BorderBrush = new SolidColorBrush(Color.FromRgb(138, 138, 138)),
					BorderThickness= new Thickness(1),
					Width = panel_width,
					Height = panel_height,
					Margin = new Thickness(0, 0, 0, 0)
				};
				GUI_Grid = new Grid
				{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top
				};
				
				// Seven columns: authorization icon 24, access-denied area 0 until widened, name,
				// period combos, alert 36, then two of 16; columns without a width share the rest.
				ColumnDefinition gfcol1 = new ColumnDefinition();
				ColumnDefinition gfcol2 = new ColumnDefinition();
				ColumnDefinition gfcol3 = new ColumnDefinition();
				ColumnDefinition gfcol4 = new ColumnDefinition();
				ColumnDefinition gfcol5 = new ColumnDefinition();
				ColumnDefinition gfcol6 = new ColumnDefinition();
				ColumnDefinition gfcol7 = new ColumnDefinition();
				

				gfcol1.Width = new GridLength(24);
				gfcol2.Width = new GridLength(0);
				gfcol5.Width = new GridLength(36);
				gfcol6.Width = new GridLength(16);
				gfcol7.Width = new GridLength(16);

                
				GUI_Grid.ColumnDefinitions.Add(gfcol1);
				GUI_Grid.ColumnDefinitions.Add(gfcol2);
				GUI_Grid.ColumnDefinitions.Add(gfcol3);
				GUI_Grid.ColumnDefinitions.Add(gfcol4);
				GUI_Grid.ColumnDefinitions.Add(gfcol5);
				GUI_Grid.ColumnDefinitions.Add(gfcol6);
				GUI_Grid.ColumnDefinitions.Add(gfcol7);

				// Expiration_Canvas
				{
					Expiration_Canvas = new Canvas();
					Expiration_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
					
					Expiration_Grid = new Grid();
					Expiration_Grid.Width = 27;
					Expiration_Grid.Height = 24;
					
					Expiration_Icon = new Image();
					Expiration_Icon.Width = 16;
					Expiration_Icon.Height = 16;
					// Queues its own dispatcher action, which runs after this build finishes, so
					// all elements it touches exist by then.
					UpdateAuthorizationIcon();
					Grid.SetColumn(Expiration_Icon, 0);

					Expiration_Canvas.PreviewMouseLeftButtonUp += OpenAuthorizator;
					
					Expiration_Grid.Children.Add(Expiration_Icon);
					Expiration_Canvas.Children.Add(Expiration_Grid);
					
					Grid.SetColumn(Expiration_Canvas, 0);
					
					GUI_Grid.Children.Add(Expiration_Canvas);
				}
				
				// Refresh Canvas
				{
					Refresh_Canvas = new Canvas();
					// The access-denied label and refresh icon stay hidden until
					// UpdateAuthorizationIcon shows them.
					Refresh_Canvas.Visibility = Visibility.Hidden;
					Refresh_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
					Refresh_Canvas.PreviewMouseLeftButtonDown += RefreshCurrentStatus;
					
					// Refresh Canvas grid
					Refresh_Grid = new Grid();
					Refresh_Grid.Margin = new Thickness(0, 0, 0, 0);
					ColumnDefinition gfcol = new ColumnDefinition();
					ColumnDefinition gfcolr = new ColumnDefinition();
					gfcol.Width = new GridLength(0);
					gfcolr.Width = new GridLength(0);
					Refresh_Grid.ColumnDefinitions.Add(gfcol);
					Refresh_Grid.ColumnDefinitions.Add(gfcolr);


					Access_Denied_Label = new System.Windows.Controls.Label
					{
						HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
						VerticalAlignment = System.Windows.VerticalAlignment.Top,
						Content = "◄ ACCESS DENIED ",
						FontSize = 12,
						Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 0, 0)),
						FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
					};
					Grid.SetColumn(Access_Denied_Label, 0);

					BitmapImage bi3 = new BitmapImage();
					bi3.BeginInit();
					bi3.CacheOption = BitmapCacheOption.OnLoad;
					// Icon bitmap decoded from the base64 text supplied by the tools class.
					bi3.StreamSource = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRefresh24()));
					bi3.EndInit();
					// Image Icon
					Refresh_Icon = new Image { Width = 16, Height = 16 };
					Refresh_Icon.Source = bi3;
					Grid.SetColumn(Refresh_Icon, 1);
					
					Refresh_Canvas.Visibility = Visibility.Hidden;

					
					Refresh_Grid.Children.Add(Access_Denied_Label);
					Refresh_Grid.Children.Add(Refresh_Icon);
					Refresh_Canvas.Children.Add(Refresh_Grid);
					
					Grid.SetColumn(Refresh_Canvas, 1);
					
					GUI_Grid.Children.Add(Refresh_Canvas);
				}
				
				// Indicator Name
				{
					GUI_Indicator_Name = new System.Windows.Controls.Label
					{
						HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
						VerticalAlignment = System.Windows.VerticalAlignment.Top,
						Content = IndicatorName,
						FontSize = 12,
						Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34))
					};
					
					GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
					Grid.SetColumn(GUI_Indicator_Name, 2);
					GUI_Grid.Children.Add(GUI_Indicator_Name);
				}
				
				// Period Grid
				{
					Period_Grid = new Grid();
					Period_Grid.Margin = new Thickness(0, 0, 0, 0);
					ColumnDefinition cgr1 = new ColumnDefinition();
					ColumnDefinition cgr2 = new ColumnDefinition();

					cgr1.Width = new GridLength(105);
					cgr2.Width = new GridLength(65);

					Period_Grid.ColumnDefinitions.Add(cgr1);
					Period_Grid.ColumnDefinitions.Add(cgr2);					
				}
				
				// Period List
				{
					Period_List = new ComboBox();
					Period_List.Width = 100;
					Period_List.Height = 19;
					Period_List.Margin = new Thickness(2, 1, 2, 0);
					Period_List.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
					Period_List.FontSize = 11;
					
					Period_List.Items.Add("Daily");
					Period_List.Items.Add("Weekly");
					Period_List.Items.Add("Prev Weeks");
					Period_List.Items.Add("Asia");
					Period_List.Items.Add("Europe");
					Period_List.Items.Add("NYSE");
					Period_List.Items.Add("CME");
					Period_List.Items.Add("Globex");
					Period_List.Items.Add("Contract");
					Period_List.Items.Add("Hourly");
					Period_List.Items.Add("Custom");
					
					// Index order here must match Period_List_SelectionChanged.
					if (VWAP_Period == IndicatorBuildPeriods.Daily)
					{
						Period_List.SelectedIndex = 0;
					}
					if (VWAP_Period == IndicatorBuildPeriods.Weekly)
					{
						Period_List.SelectedIndex = 1;
					}
					if (VWAP_Period == IndicatorBuildPeriods.Previous_Weeks)
					{
						Period_List.SelectedIndex = 2;
					}
					if (VWAP_Period == IndicatorBuildPeriods.per_Asia)
					{
						Period_List.SelectedIndex = 3;
					}
					if (VWAP_Period == IndicatorBuildPeriods.per_Europe)
					{
						Period_List.SelectedIndex = 4;
					}
					if (VWAP_Period == IndicatorBuildPeriods.per_NYSE)
					{
						Period_List.SelectedIndex = 5;
					}
					if (VWAP_Period == IndicatorBuildPeriods.per_CME)
					{
						Period_List.SelectedIndex = 6;
					}
					if (VWAP_Period == IndicatorBuildPeriods.Globex)
					{
						Period_List.SelectedIndex = 7;
					}
					if (VWAP_Period == IndicatorBuildPeriods.per_Contract)
					{
						Period_List.SelectedIndex = 8;
					}
					if (VWAP_Period == IndicatorBuildPeriods.per_Hour)
					{
						Period_List.SelectedIndex = 9;
					}
					if (VWAP_Period == IndicatorBuildPeriods.Custom_Period)
					{
						Period_List.SelectedIndex = 10;
					}
					// The handler is attached after the initial selection, so building the panel
					// does not trigger a reload.
					Period_List.SelectionChanged += Period_List_SelectionChanged;
				}
				
				// Period Amount
				{
					Period_Amount = new ComboBox();
					Period_Amount.Width = 60;
					Period_Amount.Height = 19;
					Period_Amount.Margin = new Thickness(2, 1, 2, 0);
					Period_Amount.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
					Period_Amount.FontSize = 11;

					// Items "1", "2", "None" and "Auto"; any other count is added as a fifth item,
					// e.g. 5 with a limit of 10 shows "5" at index 4, and a count equal to the
					// limit shows Auto.
					Period_Amount.Items.Add("1");
					Period_Amount.Items.Add("2");
					Period_Amount.Items.Add("None");
					Period_Amount.Items.Add("Auto");
					
					if (Amount_of_VWAPs == 1) 
					{
						Period_Amount.SelectedIndex = 0;
					} 
					else if (Amount_of_VWAPs == 2) 
					{
						Period_Amount.SelectedIndex = 1;
					} 
					else if (Amount_of_VWAPs == 0) 
					{
						Period_Amount.SelectedIndex = 2;
					} 
					else if (Amount_of_VWAPs == Max_VWAPs) 
					{
						Period_Amount.SelectedIndex = 3;
					} 
					else 
					{
						Period_Amount.Items.Add(Amount_of_VWAPs.ToString());
						Period_Amount.SelectedIndex = 4;
					}
					
					Grid.SetColumn(Period_List, 0);
					Grid.SetColumn(Period_Amount, 1);
					Grid.SetColumn(Period_Grid, 3);
					Period_Amount.SelectionChanged += Period_Amount_SelectionChanged;
					
					Period_Grid.Children.Add(Period_List);
					Period_Grid.Children.Add(Period_Amount);
					GUI_Grid.Children.Add(Period_Grid);
				}
				
				// Alert_Canvas
				{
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
				}

				// ArrowDown_Canvas section
				{
					ArrowDown_Canvas = new Canvas();
					ArrowDown_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
					
					ArrowDown_Grid = new Grid();
					ArrowDown_Grid.Width = 16;
					ArrowDown_Grid.Height = 25;
					
					ArrowDown_Icon = new Image();
					ArrowDown_Icon.Width = 16;
					ArrowDown_Icon.Height = 16;
					
					// The arrow canvases stay in column 0 and are placed by margin;
					// UpdateAuthorizationIcon moves them when the panel width changes, to 290 and
					// 306 at normal width.
					ArrowDown_Canvas.Margin = new Thickness(290, 0, 0, 0);
					
					UpdateArrowDownIcon();
					
					Grid.SetColumn(ArrowDown_Icon, 0);

					ArrowDown_Grid.Children.Add(ArrowDown_Icon);
					ArrowDown_Canvas.Children.Add(ArrowDown_Grid);
					GUI_Grid.Children.Add(ArrowDown_Canvas);
				}
				
				// ArrowUp_Canvas section
				{
					ArrowUp_Canvas = new Canvas();
					ArrowUp_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
					
					ArrowUp_Grid = new Grid();
					ArrowUp_Grid.Width = 16;
					ArrowUp_Grid.Height = 25;
					
					ArrowUp_Icon = new Image();
					ArrowUp_Icon.Width = 16;
					ArrowUp_Icon.Height = 16;
					ArrowUp_Icon.ToolTip = "Hide Panel";
					ArrowUp_Canvas.Margin = new Thickness(306, 0, 0, 0);
					
					UpdateArrowUpIcon();
					
					Grid.SetColumn(ArrowUp_Icon, 0);
					
					// Only the up arrow reacts to clicks, starting or cancelling the hide
					// countdown.
					ArrowUp_Canvas.PreviewMouseLeftButtonDown += InitiateGUIClose;


					
					ArrowUp_Grid.Children.Add(ArrowUp_Icon);
					ArrowUp_Canvas.Children.Add(ArrowUp_Grid);
					GUI_Grid.Children.Add(ArrowUp_Canvas);
				}
				
				// Construct menu
				GUI_Panel.Children.Add(GUI_Border);
				GUI_Panel.Children.Add(GUI_Grid);
				// Adding the canvas to the chart's user controls shows it over the chart.
				UserControlCollection.Add(GUI_Panel);
			

			}));
			
			
			
								
			// Saved on the calling thread at once, before the queued build runs, at bar 0 and
			// price 0.
			string saveparams = GUI_X.ToString() + ";" + GUI_Y.ToString() + ";" + panel_width.ToString() + ";" + panel_height.ToString();
			try
			{
				PanelCoords = Draw.Text(this, coordstag + evralor_client, saveparams, 0, 0);
				PanelCoords.IsVisible = false;
				PanelCoords.DisplayOnChartsMenus = false;
			}
			catch (Exception e)
			{
            }
		}
		
		/// <summary>
		/// Clears all eleven plots on every bar inside TriggerCustomEvent so old values vanish
		/// before a reload; exceptions are swallowed.
		/// </summary>
		private void ResetAllPlots() 
        {
			TriggerCustomEvent(o => 
            {
                try {
					for (int bar = ChartBars.Count -1; bar >= 0; bar--) 
					{
						VWAP.Reset(bar);
						VWAP_Dev1.Reset(bar);
						VWAP_Dev2.Reset(bar);
						VWAP_Dev3.Reset(bar);
						VWAP_Dev4.Reset(bar);
						VWAP_Dev5.Reset(bar);
						VWAP_Dev6.Reset(bar);
						VWAP_Dev7.Reset(bar);
						VWAP_Dev8.Reset(bar);
						VWAP_Dev9.Reset(bar);
						VWAP_Dev10.Reset(bar);
					}
				} 
				catch (Exception ex) 
				{
				}
			}, null);
		}
		

		/// <summary>
		/// Applies the count chosen in the panel, then reloads everything with a forced fetch; any
		/// choice other than Auto leaves automatic mode.
		/// </summary>
		private void Period_Amount_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs rea) 
        {
			automatic_vwap_number = false;
			int index = Period_Amount.SelectedIndex;
			if (index == 0) 
			{
				Amount_of_VWAPs = 1;
			}
			if (index == 1) 
			{
				Amount_of_VWAPs = 2;
			}
			if (index == 2) 
			{
				Amount_of_VWAPs = 0;
			}
			if (index == 3) 
			{
				automatic_vwap_number = true;
				Amount_of_VWAPs = Max_VWAPs;
			}
			if (index == 4) 
			{
				try 
				{
					// The fifth item holds a count that fits no fixed choice; if it does not parse
					// the count falls back to 1.
					int InputParam = Convert.ToInt32(Period_Amount.Items.GetItemAt(4).ToString());
					Amount_of_VWAPs = InputParam;
				} 
				catch 
				{
					Amount_of_VWAPs = 1;
				}
			}
			
			if (Amount_of_VWAPs > Max_VWAPs)
				Amount_of_VWAPs = Max_VWAPs;
			
			// Plots are cleared, state reset, the count copied for SetData, the whole chart marked
			// for repaint, and a fetch started that cancels any pending one.
			ResetAllPlots();
			DefaultValues();
			Amount_of_VWAP = Amount_of_VWAPs;
			last_counted_bar = ChartBars.Count;
			SetData(true);
		}
		
		
		/// <summary>
		/// Applies the period chosen in the panel, using the same index order as BuildGUI, then
		/// reloads.
		/// </summary>
		private void Period_List_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs rea) 
        {
			int index = Period_List.SelectedIndex;
			if (index == 0) 
			{
				VWAP_Period = IndicatorBuildPeriods.Daily;
			}
			if (index == 1) 
			{
				VWAP_Period = IndicatorBuildPeriods.Weekly;
			}
			if (index == 2) 
			{
				VWAP_Period = IndicatorBuildPeriods.Previous_Weeks;
			}
			if (index == 3) 
			{
				VWAP_Period = IndicatorBuildPeriods.per_Asia;
			}
			if (index == 4) 
			{
				VWAP_Period = IndicatorBuildPeriods.per_Europe;
			}
			if (index == 5) 
			{
				VWAP_Period = IndicatorBuildPeriods.per_NYSE;
			}
			if (index == 6) 
			{
				VWAP_Period = IndicatorBuildPeriods.per_CME;
			}
			if (index == 7) 
			{
				VWAP_Period = IndicatorBuildPeriods.Globex;
			}
			if (index == 8) 
			{
				VWAP_Period = IndicatorBuildPeriods.per_Contract;
			}
			if (index == 9) 
            {
				VWAP_Period = IndicatorBuildPeriods.per_Hour;
			}
			if (index == 10) 
            {
				VWAP_Period = IndicatorBuildPeriods.Custom_Period;
			}
			// The limit depends on the period, so it is recomputed first; DrawCustomPeriodRegion
			// then creates or removes the custom region before the reset and forced fetch.
			MaxVWAP_Calculation();
			DrawCustomPeriodRegion();
			ResetAllPlots();
			DefaultValues();
			Amount_of_VWAP = Amount_of_VWAPs;
			last_counted_bar = ChartBars.Count;
			SetData(true);
		}
		
		/// <summary>
		/// Deadline of the panel hide countdown, five seconds after the first up-arrow click.
		/// </summary>
		private DateTime GUICloseTime = DateTime.MinValue;
		bool automatic_vwap_number = false;
		/// <summary>
		/// -1 marks a count not yet chosen; MaxVWAP_Calculation replaces it on first use.
		/// </summary>
		int Amount_of_VWAPs = -1;


		/// <summary>
		/// On the UI thread, keeps Custom_Start_Time and Custom_End_Time in sync with a draggable
		/// highlighted region: removes it when the period is no longer custom, follows its anchors
		/// when it exists, and creates a default one otherwise.
		/// </summary>
		private void DrawCustomPeriodRegion() 
		{
			if (ChartControl == null) 
				return;
			
			ChartControl.Dispatcher.InvokeAsync(new Action(() => 
			{
				string cname = "EvraLor_VWAP_CustomPeriod_" + evralor_client;
									
                if (CustomLines != null) 
                {
					// Leaving the custom period removes the region and clears both bounds, so
					// Send_Query sends no custom times.
					if (VWAP_Period != IndicatorBuildPeriods.Custom_Period ) 
                    {
						RemoveDrawObject(cname);
						Custom_Start_Time = DateTime.MinValue;
						Custom_End_Time = DateTime.MinValue;
						CustomLines = null;
						return;
					}
				    
					try 
                    {
						// Reads the anchors of the chart's drawing with the region's name on this
						// panel and copies them into CustomLines.
						if (DrawObjects[CustomLines.Name] != null && DrawObjects[CustomLines.Name] is RegionHighlightX && ((RegionHighlightX)DrawObjects[CustomLines.Name]).ChartPanel.PanelIndex == ChartPanel.PanelIndex) 
						{
							DateTime new_start_time = (DrawObjects[cname] as RegionHighlightX).StartAnchor.Time;
							if (CustomLines.StartAnchor.Time != new_start_time)
							{
								CustomLines.StartAnchor.Time = new_start_time;
							}
							DateTime new_end_time = (DrawObjects[cname] as RegionHighlightX).EndAnchor.Time;
							if (CustomLines.EndAnchor.Time != new_end_time)
							{
								CustomLines.EndAnchor.Time = new_end_time;
							}
						}
						
						
						// Перерисовка если зона была изменена
						if (Custom_Start_Time != CustomLines.StartAnchor.Time || Custom_End_Time != CustomLines.EndAnchor.Time) 
						{
							// New bounds trigger a full reset, a single period and a whole-chart
							// repaint; DefaultValues makes the next tick fetch with the new
							// bounds.
							Custom_Start_Time = CustomLines.StartAnchor.Time;
							Custom_End_Time = CustomLines.EndAnchor.Time;
							MaxVWAP_Calculation();
							ResetAllPlots();
							DefaultValues();
							Amount_of_VWAP = 1;
							last_counted_bar = ChartBars.Count;
						}
					} 
					catch (Exception e) 
					{					
					}
				} 
			 
				
				else if (VWAP_Period == IndicatorBuildPeriods.Custom_Period && CurrentBar == ChartBars.Count - 1) 
                {
					try 
					{
						// Default width is a quarter of the visible bars, at least 24: visible
						// bars 100 to 300 give 50, so the region starts 50 bars before the last
						// visible bar.
						int cell_width = (ChartBars.ToIndex - ChartBars.FromIndex) / 4;
						if (cell_width < 24) 
						{
							cell_width = 24;
						}
						
						int bar2index = ChartBars.ToIndex - cell_width;
						if (bar2index < 1) 
						{
							bar2index = 1;
						}
						
						DateTime time0 = Time.GetValueAt(ChartBars.ToIndex);
						DateTime time2 = Time.GetValueAt(bar2index);
						// The end extends past the last visible bar by a third of that width in
						// bar lengths: 50 / 3 = 16 bars, 80 minutes on a 5-minute chart.
						time0 = time0.AddMinutes(Period() * (cell_width / 3));



                        Custom_Start_Time = time2;
						Custom_End_Time = time0;
						// Drawn unlocked so the user can drag its edges, and kept off the chart
						// menus.
						CustomLines = Draw.RegionHighlightX(this, cname, time2, time0, Brushes.Goldenrod, Brushes.DodgerBlue, 10);
						CustomLines.Name = cname;
						CustomLines.IsLocked = false;
						CustomLines.OutlineStroke = new Stroke(Brushes.Goldenrod, 2);
						CustomLines.DisplayOnChartsMenus = false;
					}
					catch (Exception e) 
					{
					}
				}
			}));
		}
		

		/// <summary>
		/// First click starts a five-second countdown to hide the panel, a second click cancels it;
		/// the timer then redraws the icon each tick through UpdateArrowUpIcon.
		/// </summary>
		private void InitiateGUIClose(Object sender, RoutedEventArgs rea) 
        {
			if (!GUI)
				return;
			if (!GUIClosing)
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

		/// <summary>
		/// Shows the authorization window when one was created.
		/// </summary>
		private void OpenAuthorizator(Object sender, RoutedEventArgs rea) 
        {
            if (Authorizer != null)
                Authorizer.Show();
        }

		/// <summary>
		/// Queues authorization on the UI thread; the icon update is queued after it, so it runs
		/// once the queued call has returned.
		/// </summary>
		private void RefreshCurrentStatus(Object sender, RoutedEventArgs rea)
        {
            try
            {
                if (ChartControl != null)
                {
                    ChartControl.Dispatcher.InvokeAsync((Action)(() =>
                    {
                        Authorizer.Authorisation();
                    }));
                }

            }
            catch (Exception e)
            {
            }
            UpdateAuthorizationIcon();
        }

        /// <summary>
        /// Same queueing as RefreshCurrentStatus, without a try block; with no await inside, the
        /// returned task completes as soon as both actions are queued.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshAuthorization()
        {
            if (ChartControl != null)
            {
                ChartControl.Dispatcher.InvokeAsync((Action)(() =>
                {
                    Authorizer.Authorisation();
                }));
            }
            UpdateAuthorizationIcon();
        }
		
		/// <summary>
		/// Sets the down-arrow image from the tools class; decode errors are ignored.
		/// </summary>
		private void UpdateArrowDownIcon() 
        {
			if (!GUI)
				return;
			
			if (ChartControl != null) 
			{
				ChartControl.Dispatcher.InvokeAsync(new Action(() =>
				{
					try 
					{
						MemoryStream UncomleteIconImage = new MemoryStream(Convert.FromBase64String( EvraLorTools.ArrowDownDisabled16()));
						ArrowDown_Icon.Width = 16;
						ArrowDown_Icon.Height = 16;
						BitmapImage biUncomeleted = new BitmapImage();
						biUncomeleted.BeginInit();
						biUncomeleted.CacheOption = BitmapCacheOption.OnLoad;
						biUncomeleted.StreamSource = UncomleteIconImage;
						biUncomeleted.EndInit();
						ArrowDown_Icon.Source = biUncomeleted;
					} 
					catch 
					{					
					}
				}));
			}
		}
		
		
		/// <summary>
		/// Redraws the up-arrow area: normal state shows the hide icon and controls, countdown
		/// state shows an undo icon, hides other controls, and disposes the panel when time has run
		/// out.
		/// </summary>
		private void UpdateArrowUpIcon()
		{
			if (!GUI)
				return;
			
			if (ChartControl != null) 
			{
				ChartControl.Dispatcher.InvokeAsync(new Action(() =>
				{
					try 
					{
						MemoryStream UncomleteIconImage = new MemoryStream(Convert.FromBase64String( EvraLorTools.ArrowUp16()));
						ArrowUp_Icon.Width = 16;
						ArrowUp_Icon.Height = 16;
						// The countdown label is rebuilt on every call, so the previous one is
						// removed first.
						if (Close_In_Time != null) 
						{
							GUI_Panel.Children.Remove(Close_In_Time);
							Close_In_Time = null;
						}
						if (GUIClosing) 
						{
							UncomleteIconImage = new MemoryStream(Convert.FromBase64String( EvraLorTools.Undo16()));
							ArrowUp_Icon.Width = 16;
							ArrowUp_Icon.Height = 16;
							ArrowDown_Icon.Visibility = Visibility.Hidden;
							Alert_Icon.Visibility = Visibility.Hidden;
							
							Period_Amount.Visibility = Visibility.Hidden;
							ArrowUp_Icon.ToolTip = "Cancel";
							// Uses the TimeSpan seconds component: 3.4 s left shows 3, and it
							// turns negative only one whole second past the deadline, so the label
							// counts 4 down to 0 before the panel is removed.
							int GUICloseTimeout = (GUICloseTime - DateTime.Now).Seconds;
							Close_In_Time = new System.Windows.Controls.Label
							{
								HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
								VerticalAlignment = System.Windows.VerticalAlignment.Top,
								FontSize = 12,
								Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),
		                        Margin = new Thickness(220 + alert_panel_width, 0, 0, 0)
							};
							Close_In_Time.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
							Close_In_Time.Content = "Cancel in " + GUICloseTimeout.ToString() + "...";
							GUI_Panel.Children.Add(Close_In_Time);
							if (GUICloseTimeout < 0) 
							{
								GUICloseTime = DateTime.MinValue;
								GUIClosing = false;
                                DisposeGUI();
                                // With GUI off, icon updates and alert widening stop for the rest
                                // of this run.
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
							Alert_Icon.Visibility = Visibility.Visible;
							Period_Amount.Visibility = Visibility.Visible;
						}
						BitmapImage biUncomeleted = new BitmapImage();
						biUncomeleted.BeginInit();
						biUncomeleted.CacheOption = BitmapCacheOption.OnLoad;
						biUncomeleted.StreamSource = UncomleteIconImage;
						biUncomeleted.EndInit();
						ArrowUp_Icon.Source = biUncomeleted;
					} 
					catch 
					{					
					}
				}));
			}
		}
		
		/// <summary>
		/// Shows a 24 px alert icon with "Alerts On" when enabled, otherwise a 16 px icon with
		/// "Alerts Off".
		/// </summary>
		private void UpdateAlertIcon() 
        {
			if (!GUI)
				return;
			
			if (ChartControl != null) 
			{
				ChartControl.Dispatcher.InvokeAsync(new Action(() =>
				{
					try 
					{
						MemoryStream UncomleteIconImage = new MemoryStream(Convert.FromBase64String( EvraLorTools.IconNoAlert24()));
						Alert_Icon.Width = 16;
						Alert_Icon.Height = 16;
						Alert_Icon.ToolTip = "Alerts Off";
						if (Alert_Enabled) 
						{
							UncomleteIconImage = new MemoryStream(Convert.FromBase64String( EvraLorTools.IconAlert24()));
							Alert_Icon.Width = 24;
							Alert_Icon.Height = 24;
							Alert_Icon.ToolTip = "Alerts On";
						} 
						BitmapImage biUncomeleted = new BitmapImage();
						biUncomeleted.BeginInit();
						biUncomeleted.CacheOption = BitmapCacheOption.OnLoad;
						biUncomeleted.StreamSource = UncomleteIconImage;
						biUncomeleted.EndInit();
						Alert_Icon.Source = biUncomeleted;
					} 
					catch 
					{					
					}
				}));
			}
		}
		
		/// <summary>
		/// Picks the status icon from the authorizer: -1 red with the access-denied layout, 2
		/// orange, 1 green, anything else blue, including no authorizer.
		/// </summary>
		private void UpdateAuthorizationIcon()
        {
			if (!GUI)
				return;
			
			if (ChartControl != null) 
			{
				ChartControl.Dispatcher.InvokeAsync(new Action(() =>
				{
					try 
					{
						int current_auth_status = 0;
						// Finding Authorization
						if (Authorizer != null)
                        {
                            current_auth_status = Authorizer.GetAuthStatus();
                        }
						
                        MemoryStream PendingIconImage = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
						
						if (current_auth_status == -1) 
						{
							PendingIconImage = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
						}
						else if (current_auth_status == 2) 
						{
							PendingIconImage = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
						}
						else if (current_auth_status == 1) 
						{
							PendingIconImage = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
						}
						BitmapImage bi3 = new BitmapImage();
						bi3.BeginInit();
						bi3.CacheOption = BitmapCacheOption.OnLoad;
						bi3.StreamSource = PendingIconImage;
						bi3.EndInit();
						if (GUI_Panel != null) 
						{
							Expiration_Icon.Source = bi3;

							// Access denied widens the panel by 125: panel 448, border 450, column
							// 1 130 px split into a 108 px label and 22 px refresh icon.
							if (current_auth_status == -1) 
							{
								
								GUI_Indicator_Name.Content = " | #VWAP";
								alert_panel_width = 125;
								GUI_Panel.Width = panel_width + alert_panel_width-2;
								GUI_Border.Width = panel_width + alert_panel_width;
								ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width-19, 0, 0, 0);
								ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width-35, 0, 0, 0);
								GUI_Grid.ColumnDefinitions[1].Width = new GridLength(130);
								Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(108);
								Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(22);
								Refresh_Canvas.Visibility = Visibility.Visible;
							}
							else 
							{
								// Otherwise the normal 325 px layout returns and the period combos
								// hidden by DefaultValues are shown again.
								GUI_Indicator_Name.Content =  "#VWAP    ";				
								GUI_Panel.Width = panel_width-2;
								GUI_Border.Width = panel_width;
								alert_panel_width = 0;
								GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);
								Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
								Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
								Refresh_Canvas.Visibility = Visibility.Hidden;
								ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width-19, 0, 0, 0);
								ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width-35, 0, 0, 0);
								Period_Grid.Visibility = Visibility.Visible;
							}
						}
					} 
					catch (Exception e) 
					{
					}
				}));
			}
			// Repaints the chart after the status change.
			ForceRefresh();
		}

        #region Properties

        #region GENERAL

        /// <summary>
        /// Exposes the private period field as a saved indicator parameter; the panel's period list
        /// changes the same field.
        /// </summary>
        [NinjaScriptProperty]
        [Display(ResourceType = typeof(Custom.Resource), Name = "VWAP Build Period", Order = 2, GroupName = "1.Parameters")]
        public IndicatorBuildPeriods VWAP_Period_Value
        {
            get { return VWAP_Period; }
            set { VWAP_Period = value; }
        }        
		
		/// <summary>
		/// When false, BuildGUI and all icon updates do nothing; the hide countdown sets it false
		/// at run time.
		/// </summary>
		[Display(Name = "Display Indicator GUI", Order = 1, GroupName = "1.Parameters")]
        public bool GUI {get; set;}

        /// <summary>
        /// Data source sent to the service; AUTO leaves the choice to the request's "AUTO" value.
        /// </summary>
        [Display(Name = "Instrument as Data Source", Order = 3, GroupName = "1.Parameters")]
        public NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures NinjaTraderInstrument_Value
        {
            get { return NinjaTraderInstrument; }
            set { NinjaTraderInstrument = value; }
        }
        
        /// <summary>
        /// Read only while Amount_of_VWAPs is still -1; -1 itself selects the automatic count in
        /// State.DataLoaded.
        /// </summary>
        [Range(-1, 120)]
        [Display(Name = "Amount (-1 is Auto)", Order = 5, GroupName = "1.Parameters")]
        public int Number_of_VWAPs {get; set;}
        
		/// <summary>
		/// Subtracted from the daily and session limit in MaxVWAP_Calculation and sent in the
		/// packed lastloaded value.
		/// </summary>
		[Range(0, 1000)]
		[Display(Name = "Day Ago (intraday periods)", Order = 6, GroupName = "1.Parameters")]
        public int DaysAgo {get; set;}

        /// <summary>
        /// 0 measures deviation from the period start; 1 to 120 uses a rolling window of that many
        /// hours and is also sent to the service.
        /// </summary>
        [Range(0, 120)]
		[Display(Name = "Moving VWAP (in hours)", Order = 7, GroupName = "1.Parameters")]
        public int FloatInHours {get; set;}

        /// <summary>
        /// Inverts every value as 1/x rounded to tick digits and marks the panel label with an
        /// arrow.
        /// </summary>
        [Display(Name = "Reverse Data (for forex pairs)", Order = 8, GroupName = "1.Parameters")]
        public bool ReverseChart {get; set;}

        /// <summary>
        /// When on, IndicatorBuild derives each period's shift from the chart's extremes and writes
        /// it back to ModifyBasis.
        /// </summary>
        [Display(Name = "[Expert] Spot/Merge Auto Adjustment", Order = 11, GroupName = "1.Parameters")]
        public bool FuturesSpotAdjustment {get; set;}
        
        /// <summary>
        /// Shift in ticks; used directly only when automatic adjustment is off.
        /// </summary>
        [Display(Name = "[Expert] Manual Spot Shift in points", Order = 12, GroupName = "1.Parameters")]
        public int ModifyBasis {get; set;}

        #region deviations

        /// <summary>
        /// Multiplier for the first band pair; 0 leaves the pair unpainted.
        /// </summary>
        [Range(0, 10)]
		[Display(Name = "Deviation 1", Order = 2, GroupName = "3.Deviations")]
		public double numDev1
		{ get; set; }

		[Range(0, 10)]
		[Display(Name = "Deviation 2", Order = 3, GroupName = "3.Deviations")]
		public double numDev2
		{ get; set; }

		[Range(0, 10)]
		[Display(Name = "Deviation 3", Order = 4, GroupName = "3.Deviations")]
		public double numDev3
		{ get; set; }

		[Range(0, 10)]
		[Display(Name = "Deviation 4", Order = 5, GroupName = "3.Deviations")]
        public double numDev4
        { get; set; }

		[Range(0, 10)]
		[Display(Name = "Deviation 5", Order = 6, GroupName = "3.Deviations")]
        public double numDev5
        { get; set; }

        #endregion

        #region Alert

        /// <summary>
        /// Wav file name without extension, looked up in the platform's sounds folder.
        /// </summary>
        [Display(Name = "Alert File", Order = 3, GroupName = "2.Alert")]
        public string Alert_File {get; set;}
        
        
        /// <summary>
        /// Alert when the newest bar's range contains the VWAP line.
        /// </summary>
        [Display(Name = "Alert on VWAP cross", Order = 1, GroupName = "2.Alert")]
        public bool Alert_VWAPCross {get; set;}

        /// <summary>
        /// Alert when the newest bar's range contains any painted band line.
        /// </summary>
        [Display(Name = "Alert on Deviations cross", Order = 2, GroupName = "2.Alert")]
        public bool Alert_onDeviations { get; set; }
        #endregion

        #region Plots

        /// <summary>
        /// Plot series indexes follow the AddPlot order in SetDefaults.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP { get { return Values[0]; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev1 { get { return Values[1]; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev2 { get { return Values[2]; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev3 { get { return Values[3]; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev4 { get { return Values[4]; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev5 { get { return Values[5]; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev6 { get { return Values[6]; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev7 { get { return Values[7]; } }
        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev8 { get { return Values[8]; } }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev9 { get { return Values[9]; } }
        [Browsable(false)]
        [XmlIgnore]
        public Series<double> VWAP_Dev10 { get { return Values[10]; } }
        #endregion

        #endregion

        #endregion

        /////////////////////////////////////////////////////////////////////
        #region Private variables
        private NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures NinjaTraderInstrument = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures.AUTO;
		/// <summary>
		/// Backing field of VWAP_Period_Value; MaxVWAP_Calculation, Send_Query and IndicatorBuild
		/// all branch on it.
		/// </summary>
		private IndicatorBuildPeriods VWAP_Period = IndicatorBuildPeriods.Daily;
		
		// VWAPS Info
		struct inf
		{
			/// <summary>
			/// Time to VWAP value for one period; IndicatorBuild relies on its sorted order.
			/// Because inf is a struct, code writes fields through VWAP_Buffer[i] directly; a copy
			/// in a local would change only the copy.
			/// </summary>
			public SortedDictionary<DateTime, double> ValueData;
			/// <summary>
			/// Same keys as ValueData, holding the standard deviation up to that time.
			/// </summary>
			public SortedDictionary<DateTime, double> DeviationData;
			/// <summary>
			/// Low and high from the period header, used to anchor the automatic shift.
			/// </summary>
			public double minprice;
			public double maxprice;
			/// <summary>
			/// Period bounds; together they identify the entry when a later response repeats the
			/// period.
			/// </summary>
			public DateTime last_Start_time;
			public DateTime last_End_time;
            /// <summary>
            /// Chart extremes inside the period; 0 means not found yet.
            /// </summary>
            public double highest_spot;
            public double lowest_spot;
            /// <summary>
            /// Price offset added to every plotted value of this period.
            /// </summary>
            public double forex_shift;
            
        }
        #endregion
        /////////////////////////////////////////////////////////////////////
		
		// GUI
		private Canvas GUI_Panel;
		private Border GUI_Border;
		private Grid GUI_Grid;
		private Canvas Expiration_Canvas;
		private Grid Expiration_Grid;
		private Image Expiration_Icon;
		private Canvas Refresh_Canvas;
		private Grid Refresh_Grid;
		private Image Refresh_Icon;
		private System.Windows.Controls.Label Access_Denied_Label;
		private System.Windows.Controls.Label GUI_Indicator_Name;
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
		/// Countdown label, rebuilt on each UpdateArrowUpIcon call while the panel is hiding.
		/// </summary>
		private Label Close_In_Time;

		
		/// <summary>
		/// Set by the up-arrow click and polled by the timer to run the countdown.
		/// </summary>
		private bool GUIClosing = false;
		/// <summary>
		/// Last mouse position during a drag, in chart-panel coordinates.
		/// </summary>
		private Point GUI_Clicked_Coords;
		private bool GUI_IsMoving = false; 


        // Drawning variables	
		
		private bool Alert_Enabled;
		/// <summary>
		/// Extra panel width: 0 normally, 100 while an alert plays, 125 when access is denied.
		/// </summary>
		private int alert_panel_width = 0;
		/// <summary>
		/// Period count used for requests; SetData sends it minus one, and GetData lowers it to 1
		/// after the first complete period.
		/// </summary>
		private int Amount_of_VWAP;
		/// <summary>
		/// Upper limit from MaxVWAP_Calculation; also decides when the count combo shows Auto.
		/// </summary>
		private int Max_VWAPs;
		
       
		/// <summary>
		/// Parsed periods; null until the first parse and after each reset, and read or written
		/// only under Receive_Object in the build and parse paths.
		/// </summary>
		private inf[] VWAP_Buffer;
		/// <summary>
		/// The custom region drawing; null when the period is not custom or no region was drawn
		/// yet.
		/// </summary>
		private RegionHighlightX CustomLines;
		
	
		/// <summary>
		/// Hidden text drawing holding this panel's saved position.
		/// </summary>
		private Text PanelCoords;

        /// <summary>
        /// Created on the dispatcher in DefaultValues; stays null when creation fails.
        /// </summary>
        EvraLorTools.EvraLor_Authorizer Authorizer;
		/// <summary>
		/// 250 ms timer started in State.DataLoaded and stopped in State.Terminated.
		/// </summary>
		private System.Timers.Timer myTimer;
    }
}
