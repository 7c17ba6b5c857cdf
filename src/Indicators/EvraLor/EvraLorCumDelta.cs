/*
 * Builds a cumulative-delta line for a NinjaTrader chart from per-minute volume and delta figures
 * fetched over HTTP. A 250 ms timer drives IndicatorBuild on the indicator thread. Every
 * UpdateFreq seconds it starts a history query (SetData, then Send_Query, then GetData) that fills
 * VolumeData and DeltaData keyed by minute. On every tick it also pulls live current and previous
 * minute figures through EvraLorTools (GetOnline, then ProcessOnlineData). IndicatorBuild then
 * walks the bars from oldest to newest, adding each bar's summed delta to the older bar's total,
 * with Receive_Object guarding the shared data. A small WPF panel on the chart shows the
 * authorization status and the instrument name.
 */
#region Using declarations
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using ChartFutures = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures;
using EvraLor_Authorizer = NinjaTrader.NinjaScript.AddOns.EvraLorTools.EvraLor_Authorizer;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Remoting.Channels;
using System.Threading.Tasks;

#endregion

//This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	/// <summary>
	/// Cumulative-delta indicator whose single plot, exposed as CumDelta, is written from a timer
	/// callback rather than from OnBarUpdate.
	/// </summary>
	public class EvraLorCumDelta : Indicator
	{
		#region Variables
		
		/// <summary>
		/// Shown in the panel label and used in the indicator's Name.
		/// </summary>
		private const string IndicatorName = "#CumDelta";
		private const string PoweredByEvraLorCom = " (powered by Evralor.com)";
		/// <summary>
		/// SetDefaults seeds the user properties and the plot, and Configure resets the state and
		/// builds the client key. DataLoaded starts the timer and the GUI, and Terminated tears
		/// down the timer, the HTTP client and the panel.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description = @"Market Data by EvraLor.com";
    			Name = "EvraLor " + IndicatorName; 
				// Calculate is set to OnEachTick, but the plot values come from the timer path in
				// IndicatorBuild.
				Calculate = Calculate.OnEachTick; 
				IsOverlay = false;
				BarsRequiredToPlot = 0; 
				DisplayInDataBox = true;
				DrawOnPricePanel = true;
				DrawHorizontalGridLines = true;
				DrawVerticalGridLines = true;
				PaintPriceMarkers = true;
				ScaleJustification = NinjaTrader.Gui.Chart.ScaleJustification.Right;
				IsSuspendedWhileInactive = false;	
				
				// Zero means the history length is derived from the first loaded bar in
				// DataLoaded.
				Days_in_History = 0;
				Gui = true;

				ResetSessionData = false;
				ResetTime = new TimeSpan(0,0,0);

				ReverseChart = false;
				
				// Becomes Values[0], which the CumDelta property returns.
				AddPlot(new Stroke(Brushes.DarkGreen, 2), PlotStyle.Line, "CumDelta");
			}
			else if (State == State.Configure)
			{
				DefaultValues();
				// This key tags this indicator in the shared online feed; ProcessOnlineData only
				// reads lines that carry it, and GetData subscribes with it.
				evralor_client = "CDPA" + EvraLorTools.Get_EvraLor_Client_ID();
			}
			else if (State == State.Terminated)
			{
				// Drops the buffered minute data before the HTTP client and the GUI are released.
				VolumeData.Clear();
				DeltaData.Clear();
				
				//Clear HttpClient
				Client.Dispose();
				
				DisposeGUI();
				// Detaches the handler so no further Elapsed callback reaches IndicatorBuild after
				// termination.
				if(myTimer != null)
				{
					myTimer.Enabled = false;
					myTimer.Elapsed -= TimerEventProcessor;
					myTimer = null;
				}	
			}
			else if (State == State.DataLoaded)
			{   
				// Elapsed fires on a thread-pool thread, which is why TimerEventProcessor hands
				// work to TriggerCustomEvent instead of touching series directly.
				myTimer = new System.Timers.Timer(250);
				myTimer.Elapsed += TimerEventProcessor;
        		myTimer.Enabled = true;
				
				// GUI is the runtime copy of the Gui property; the chart hotkeys toggle it without
				// changing the saved setting.
				GUI = Gui;
				
				// Runs a second time here because the data is now loaded and ChartControl may
				// exist, which lets the Authorizer be created.
				DefaultValues();

				BuildGUI();
				
				// Starting at the full bar count makes the first build pass cover every bar on the
				// chart.
				last_counted_bar = ChartBars != null ? ChartBars.Count : 0;
				
				// Example: if the first bar opened 10.7 days ago, .Days truncates this to 10, and
				// adding 2 requests 12 days.
				if(Days_in_History == 0) history_length = (DateTime.Now - Time.GetValueAt(0)).Days + 2;
				else history_length = Days_in_History;
			}
		}
		#endregion
		#region GUI compoment
		
		/// <summary>
		/// F5 and X both show the panel and Z hides it. Other keys stay unhandled so the chart
		/// still receives them.
		/// </summary>
		private void ChartKeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.F5) 
			{	
				Restore_Indicator();
				e.Handled = true;	
			}
			else if(e.Key == Key.X) 
			{	
				Restore_Indicator();
				e.Handled = true;	
			}

			else if(e.Key == Key.Z) 
			{	
				Remove_GUI();	
				e.Handled = true;	
			}
			else {e.Handled = false; return;}
		}
		
		/// <summary>
		/// Only hides the panel; it stays in UserControlCollection so it can be shown again. With
		/// GUI false, UpdateAuthorizationIcon stops redrawing.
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
		/// Convert Instrument Symbol to Full Instrument Name
		/// </summary>
		private string Get_Full_Instrument_Name(bool res = true)
		{
			// The "Loading..." sentinel lets the later steps tell whether any symbol mapping
			// matched.
			string full = "Loading...";
			if(EvraLor_Instrument == "6A") full = "#6A AUD/USD"; 
			if(EvraLor_Instrument == "6B") full = "#6B GBP/USD"; 
			if(EvraLor_Instrument == "6C") full = "#6C CAD/USD"; 
			if(EvraLor_Instrument == "6E") full = "#6E EUR/USD"; 
			if(EvraLor_Instrument == "6J") full = "#6J JPY/USD";
			if(EvraLor_Instrument == "6S") full = "#6S CHF/USD";
			if(EvraLor_Instrument == "6N") full = "#6N NZD/USD";
			if(EvraLor_Instrument == "6M") full = "#6M MXN/USD";

			if(EvraLor_Instrument == "FDAX") full = "#FDAX Dax40"; 
			if(EvraLor_Instrument == "BRN") full = "#BRN Brent Oil"; 
			if(EvraLor_Instrument == "CL") full = "#CL Crude Oil"; 
			if(EvraLor_Instrument == "GC") full = "#GC Gold (XAU/USD)"; 

			if(EvraLor_Instrument == "ES") full = "#ES S&P500"; 
			if(EvraLor_Instrument == "NQ") full = "#NQ Nasdaq100";
			if(EvraLor_Instrument == "MNQ") full = "#MNQ Micro Nasdaq"; 
			if(EvraLor_Instrument == "YM") full = "#YM Dow Jones"; 
			if(EvraLor_Instrument == "DX") full = "#DX Dollar Index"; 
			if(EvraLor_Instrument == "ZB") full = "#ZB US Bonds";
			if(EvraLor_Instrument == "NG") full = "#NG Natural Gas";

			if(EvraLor_Instrument == "SI") full = "#SI Silver (XAG/USD)"; 
			if(EvraLor_Instrument == "HG") full = "#HG Copper"; 
			if(EvraLor_Instrument == "ZW") full = "#ZW Wheat"; 
			if(EvraLor_Instrument == "BTC") full = "#BTC Bitcoin"; 
			if(EvraLor_Instrument == "RI") full = "#RI RTS Index";
			if(EvraLor_Instrument == "ETH") full = "#ETH Etherium";
			if(EvraLor_Instrument == "FESX") full = "#FESX EuroStoxx";
			if(EvraLor_Instrument == "NIFTY") full = "#NIFTY NSE Index";
			if(EvraLor_Instrument == "BANKNIFTY") full = "#BANKNIFTY NSE Index";
			if(EvraLor_Instrument == "RTY") full = "#RTY Russel 2000";
			if(EvraLor_Instrument == "WIN") full = "#WIN iBovespa Index";
			if(EvraLor_Instrument == "WDO") full = "#WDO USD/BRL";

			// The reverse marker is added only to mapped symbols, because an unmatched symbol
			// still holds the sentinel at this point.
			if(ReverseChart && full != "Loading...") full = "↕ " + full;
		
			// For these four pairs the reversed label names the inverted quote. For example, "6J"
			// with ReverseChart becomes "↕ #6J as USD/JPY".
			if((EvraLor_Instrument == "6C") && ReverseChart) full = "↕ #6C as USD/CAD"; 
			if(EvraLor_Instrument == "6J" && ReverseChart) full = "↕ #6J as USD/JPY";
			if(EvraLor_Instrument == "6S" && ReverseChart) full = "↕ #6S as USD/CHF";
			if(EvraLor_Instrument == "6M" && ReverseChart) full = "↕ #6M as USD/MXN";
			
			// These checks run in order and the last match wins. An unmapped non-empty symbol such
			// as "XRPUSD" shows as "#XRPUSD", an empty symbol keeps "Loading...", and anything
			// containing "Alert" overrides everything else.
			if(EvraLor_Instrument == "N/A") full = "No Data";
			if(full == "Loading...") if(EvraLor_Instrument != "") full = "#" + EvraLor_Instrument;
			if(EvraLor_Instrument.Contains("Alert")) full = "ACCESS DENIED";
			
			// With res false the method returns an empty string, whatever the symbol.
			if(res) return "   [ " + full + " ] ";
			return "";
		}
		#endregion
		#region Public methods
		
		/// <summary>
		/// Resets the fetch and live-minute state. It runs in both Configure and DataLoaded, so it
		/// must not depend on loaded bars.
		/// </summary>
		protected void DefaultValues()
		{
			last_counted_bar = 0;
			// Setting the next fetch time to now makes the first IndicatorBuild pass the <= test
			// and query at once.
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
			Client.Timeout = TimeSpan.FromMilliseconds(30000);
			
			// The Authorizer is created once, on the UI dispatcher, and only when a chart exists.
			// If construction throws it stays null, and the callers that read it check for null or
			// catch the failure.
			if(ChartControl != null && Authorizer == null) Dispatcher.InvokeAsync((() => 
			{
				try{Authorizer = new EvraLor_Authorizer();}catch{}
			}));
		}
		
	   private void TimerEventProcessor(Object myObject, EventArgs myEventArgs) 
		{
        	// TriggerCustomEvent runs the callback on the indicator thread with the bar series in
        	// sync, so Time[] and CumDelta[] can be used. A failed build is swallowed, and the
        	// next tick tries again.
        	TriggerCustomEvent(o => 
			{
				try{ IndicatorBuild();}catch{}
            }, null);
		}	
		
		
		/// <summary>
		/// Refreshes the data sources and then recomputes CumDelta for the bars from
		/// last_counted_bar down to the newest bar.
		/// </summary>
		protected void IndicatorBuild()
		{
			// Throttles history queries to one every UpdateFreq seconds. A fetch at 10:00:00 sets
			// the next one for 10:00:15, and the ticks in between only poll the live feed.
			ready_to_fetch = myUpdateTime <= DateTime.Now;
			if(ready_to_fetch)
			{
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				// SetData is started without being awaited. Its reply reaches the dictionaries
				// later through GetData, and query_in_progress stops overlapping requests.
				SetData();
			}
			GetOnline();	
			
			// Nothing is plotted until the first history reply has filled the dictionaries.
			if(VolumeData.Count() == 0) return;
			
			long mvol, mdelta, cm_delta;
			lock(Receive_Object)
			{
				// With barsAgo indexing, j = i - 1 runs from the oldest counted bar to the current
				// bar (j = 0), so CumDelta[j+1] is already set when bar j is computed.
				for(int i = last_counted_bar; i > 0; i--)
				{
					int j = i - 1;
					// Time holds bar close times, so the period is subtracted to get the open. A
					// 5-minute bar closing at 10:05 gives "… 10:00", the same string format the
					// live-minute fields use.
					string tm = Time[j].AddMinutes(Period()*-1).ToString("dd.MM.yyyy HH:mm");
					DateTime opentime = Time[j].AddMinutes(Period()*-1);
					DateTime closetime = Time[j];

            			mvol = 0;
						mdelta = 0;
						// On 1-minute charts the bar open is itself a dictionary key. Larger
						// periods sum every minute in [open, close), so a 5-minute bar closing at
						// 10:05 sums the minutes 10:00 to 10:04.
						if(Period() == 1)
						{
							if(VolumeData.ContainsKey(opentime)) 
							{
								mvol = VolumeData[opentime];
								mdelta = DeltaData[opentime];
							}
						}
						else 
						{
							try
							{												
								mvol = VolumeData.Where(kvp => kvp.Key >= opentime && kvp.Key < closetime).Sum(o => o.Value);		
								mdelta = DeltaData.Where(kvp => kvp.Key >= opentime && kvp.Key < closetime).Sum(o => o.Value);		
							}
							catch{}
						}
						
					// The history covers this bar only if its minutes carry volume. A bar with no
					// volume keeps the previous total, or falls through to the live-minute path at
					// 346 if it is the current bar.
					bool timeframe_available = mvol > 0;
					
					string last_volume_time = VolumeData.LastOrDefault().Key.ToString("dd.MM.yyyy HH:mm");
					
					cm_delta = 0;
            		// Reads the previous bar's running total. If the read throws, the total starts
            		// from zero.
            		try{cm_delta = (long)CumDelta[j+1];}catch{}
						
					
					try
					{
						// Restarts the total when the older bar opened before the reset time on
						// this bar's date and this bar opens at or after it. With a reset time of
						// 17:00, an older bar at 16:55 and this bar at 17:00 set cm_delta to 0.
						if(ResetSessionData)
						{
							if(j < ChartBars.Count - 1)
							{
								DateTime t2 = Time[j+1].AddMinutes(Period()*-1);
								DateTime t1 = Time[j].AddMinutes(Period()*-1);
								DateTime resetinstance = new DateTime(t1.Year, t1.Month, t1.Day, ResetTime.Hours, ResetTime.Minutes, 0);
								if(t2 < resetinstance && t1 >=resetinstance) cm_delta = 0;
							}
						}
							
						// ReverseChart negates each bar's delta before it is added. The current
						// bar is written here only when the history covers it.
						if(timeframe_available || j > 0) CumDelta[j] = cm_delta + mdelta*(ReverseChart ? -1 : 1);

						// Once one of the three newest bars has history, later ticks recompute
						// only those bars. last_loaded, the open of the bar three back, is then
						// sent as lastloaded on the next query.
						if(j < 3 && timeframe_available)
						{
							last_counted_bar = 3;
							last_loaded = Time[3].AddMinutes(Period()*-1);
						}

						// The server's "*" marker line names the bar whose last minute may be
						// partial in the history. Here that minute's delta is swapped for the live
						// figures.
						if(tm == lastknowntime && current_min_time != "")
						{
							try
							{		
								DateTime lkct = DateTime.ParseExact(lastknowntime, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
								DateTime lkcm = DateTime.ParseExact(lastknownminute, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
								DateTime cm = DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
								DateTime pm = DateTime.ParseExact(prev_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);

								// The history's last minute is the live previous minute. Example:
								// a bar sum of 500 that includes a stale 40 for that minute, with
								// a live previous delta of 55, gives 515. If the live current
								// minute (12) opens before the bar close, it is added to give 527.
								if(lkcm == pm)
								{
									mdelta = mdelta - lastknowndelta + prev_min_delta;
									CumDelta[j] = cm_delta + mdelta*(ReverseChart ? -1 : 1);
									if(cm < closetime)
									{
										mdelta = mdelta + current_min_delta;
										CumDelta[j] = cm_delta + mdelta*(ReverseChart ? -1 : 1);
									}
								}
								// The history's last minute is the live current minute, so only
								// that minute's delta is swapped. A parse failure, such as an
								// empty prev_min_time, leaves the value from the history.
								if(lkcm == cm)
								{
									mdelta = mdelta - lastknowndelta + current_min_delta;
									CumDelta[j] = cm_delta + mdelta*(ReverseChart ? -1 : 1);
								}
							}
							catch (Exception)
							{
		
							}
						}
					}
					catch (Exception)
					{

					}
					
					// The current bar has no history yet, so it is built only from the live minute
					// figures on top of the previous bar's total, with the same session reset
					// rule.
					if(j == 0 && !timeframe_available)
					{
						try
						{									
							cm_delta = 0;
							
							try
							{
								cm_delta = (long)CumDelta[j+1];
								
								if(ResetSessionData)
								{
									if(j < ChartBars.Count - 1)
									{
										DateTime t2 = Time[j+1].AddMinutes(Period()*-1);
										DateTime t1 = Time[j].AddMinutes(Period()*-1);
										DateTime resetinstance = new DateTime(t1.Year, t1.Month, t1.Day, ResetTime.Hours, ResetTime.Minutes, 0);
										if(t2 < resetinstance && t1 >=resetinstance) cm_delta = 0;
									}
								}
								
								// The bar opens on the live previous minute. The current minute is
								// added too if it starts before the bar closes, as on multi-minute
								// bars.
								if(tm == prev_min_time)
								{
									mdelta = prev_min_delta;
									CumDelta[j] = cm_delta + mdelta*(ReverseChart ? -1 : 1);
									
									try
									{
										if(DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) < closetime)
										{
											mdelta = mdelta + current_min_delta;
											CumDelta[j] = cm_delta + mdelta*(ReverseChart ? -1 : 1);
										}
									}
									catch{}
								}
								// If neither live minute matches the bar's open, CumDelta[0] keeps
								// whatever value it already held.
								if(tm == current_min_time)
								{
									mdelta = current_min_delta;
									CumDelta[j] = cm_delta + mdelta*(ReverseChart ? -1 : 1);
								}
							}
							catch{}
						}
						catch (Exception)
						{

						}
					}
				}
			}
						
		// Forces a repaint, since the values are written from a custom event rather than from bar
		// updates.
		ForceRefresh();	
		}
		
		private void Alert(string key)
		{
		}
		
		#endregion
		#region Query Data
		
		/// <summary>
		/// Returns minutes per bar: a 15-minute chart gives 15, daily gives 1440 and weekly gives
		/// 10080. Any other bar type gives 0, and Send_Query returns early on 0.
		/// </summary>
		protected int Period()
		{
			int prd = 0;
			if(Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute) prd = Bars.BarsPeriod.Value;
			if(Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day) prd = 1440;
			if(Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week) prd = 1440*7;
			return prd;
		}
		
		protected async Task SetData(bool CancelPreviousRequests = false)
		{			
			//Check if previous request is processed
			if(query_in_progress && !CancelPreviousRequests) return;
			
			//Define parameters
			String instrument = "AUTO";
			// AUTO is sent unchanged. An explicit selection is mapped to the service's short
			// symbol, and a selection with no case also stays AUTO.
			if(NinjaTraderInstrument != ChartFutures.AUTO)
            {
				switch(NinjaTraderInstrument)
				{
					case ChartFutures.AUDUSD__6A: instrument = "6A"; break;
					case ChartFutures.GBPUSD__6B: instrument = "6B"; break;
					case ChartFutures.USDCAD__6C: instrument = "6C"; break;
					case ChartFutures.EURUSD__6E: instrument = "6E"; break;
					case ChartFutures.USDJPY__6J: instrument = "6J"; break;
					case ChartFutures.USDCHF__6S: instrument = "6S"; break;
					case ChartFutures.NZDUSD__6N: instrument = "6N"; break;
					case ChartFutures.USDMXN__6M: instrument = "6M"; break;
					
					case ChartFutures.GC__XAUUSD_Gold: instrument = "GC"; break;
					case ChartFutures.CL__Crude_Oil: instrument = "CL"; break;
					
					case ChartFutures.ES__SP500: instrument = "ES"; break;
					case ChartFutures.NQ__Nasdaq100: instrument = "NQ"; break;
					case ChartFutures.MNQ__Micro_Nasdaq: instrument = "MNQ"; break;
					case ChartFutures.YM__Dow_Jones_US30: instrument = "YM"; break;
					case ChartFutures.FDAX__Dax40: instrument = "FDAX"; break;
					case ChartFutures.RTY__Russel_2000: instrument = "RTY"; break;
					
					case ChartFutures.BRN__Brent_Oil: instrument = "BRN"; break;
					case ChartFutures.NG__Natural__Gas: instrument = "NG"; break;
					case ChartFutures.SI__XAGUSD_Silver: instrument = "SI"; break;
					case ChartFutures.DX__Dollar_Index: instrument = "DX"; break;
					case ChartFutures.FESX__Euro_Stoxx50: instrument = "FESX"; break;
					case ChartFutures.ZB__US_Bonds: instrument = "ZB"; break;
					case ChartFutures.HG__Copper: instrument = "HG"; break;
					case ChartFutures.ZW__Wheat: instrument = "ZW"; break;
					case ChartFutures.WIN__iBovespa: instrument = "WIN"; break;
					case ChartFutures.WDO__USDBRL: instrument = "WDO"; break;
					
					case ChartFutures.BTCUSDT__Bitcoin: instrument = "BTC"; break;
					case ChartFutures.ETHUSDT__Etherium: instrument = "ETH"; break;
					case ChartFutures.ADAUSDT__Cardano: instrument = "ADAUSD"; break;
					case ChartFutures.APEUSDT__ApeCoin: instrument = "APEUSD"; break;
					case ChartFutures.AVAXUSDT__Avalanche: instrument = "AVAXUSD"; break;
					case ChartFutures.BNBUSDT__Binance_Coin: instrument = "BNBUSD"; break;
					case ChartFutures.DOTUSDT__Polkadot: instrument = "DOTUSD"; break;
					case ChartFutures.FTMUSDT__Fantom: instrument = "FTMUSD"; break;
					case ChartFutures.GMTUSDT__Green_Metaverse: instrument = "GMTUSD"; break;
					case ChartFutures.LINKUSDT__ChainLink: instrument = "LINKUSD"; break;
					case ChartFutures.LITUSDT__Litentry: instrument = "LITUSD"; break;
					case ChartFutures.LTCUSDT__LiteCoin: instrument = "LTCUSD"; break;
					case ChartFutures.NEARUSDT__Near_Protocol: instrument = "NEARUSD"; break;
					case ChartFutures.PEOPLEUSDT_ConstitutionDAO: instrument = "PEOPLEUSD"; break;
					case ChartFutures.SOLUSDT__Solana: instrument = "SOLUSD"; break;
					case ChartFutures.TRXUSDT__Tron: instrument = "TRXUSD"; break;
					case ChartFutures.WAVESUSDT__Waves: instrument = "WAVESUSD"; break;
					case ChartFutures.XRPUSDT__Ripples: instrument = "XRPUSD"; break;
				}
			}
			instrument = instrument.ToUpper();	
					
			// Both times are formatted to the minute: this one in NinjaTrader's configured
			// application time zone, and the usertime value below in the local clock.
			string time = NinjaTrader.Core.Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");
			string _EvraLor_Symbol = Instrument.MasterInstrument.Name;

			
			//Check Chart Parameters
			if(Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Minute &&
			   Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Day &&
			   Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Week)
			{
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType);
				return;
			}
			
			//Send_Query
			Send_Query(_EvraLor_Symbol, Period(), DateTime.Now.ToString("yyyy.MM.dd HH:mm"), time, instrument, last_loaded);
			
			return;
		}
		
		
		/// <summary>
		/// Sends one GET with the chart's master instrument, period, both clock times, the chosen
		/// instrument, last_loaded and the history length. The reply text is handed to GetData.
		/// </summary>
		async Task Send_Query(string symbol, int period, string timecurrent, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{	
		   string url = "evralor.com";
		   string action = "/scripts/global_cd.php";
		   
			if(period == 0) return;
			
			// Before any bar has been loaded, last_loaded is DateTime.MinValue and is sent as
			// "0001.01.01 00:00".
			string suffix = "?symbol=" + symbol + "&timeframe=" + period.ToString() + "&usertime=" + timecurrent + "&lastopen=" + timecurrent_in_NT + "&instrument=" + chartinstrument + "&lastloaded=" + lastloaded.ToString("yyyy.MM.dd HH:mm") + "&mtgmt=AUTO&premium=5.0&ver=5.2&days=" + history_length.ToString() + "&company=NinjaTrader%20Indicators";

			string _Data = "";
			// Set before the request and cleared after it, even when the request fails, so the
			// next throttled SetData can run.
			query_in_progress = true;
			string myquery = "https://" + url + action + suffix;

			try
			{
				// Aborts any request still outstanding on the shared client before the new one
				// starts.
				Client.CancelPendingRequests();
				HttpResponseMessage response = await Client.GetAsync(myquery);
				if (response.IsSuccessStatusCode)
				{
					string result = await response.Content.ReadAsStringAsync();
					_Data = result.ToString();
				}
				// A reply starting with "alert" triggers a re-authorization and one retry of the
				// same URL. The retry's reply, even if still an alert, is what GetData sees.
				if(_Data.Substring(0, 5).ToLower() == "alert") 
				{
					await RefreshAuthorization();
					response = await Client.GetAsync(myquery);
					if (response.IsSuccessStatusCode)
					{
						string result = await response.Content.ReadAsStringAsync();
						_Data = result.ToString();
					}
				}	
			}
			catch
			{
				
			}
			// The reply is stored under the same lock IndicatorBuild holds, so it is not swapped
			// mid-build. GetData then runs on this continuation's thread.
			lock(Receive_Object)
			{
				Received_Data = _Data;
			}
			query_in_progress = false;

			GetData();
		}
		
		

		/// <summary>
		/// Updates indicator values using incoming data from the server
		/// </summary>
		private void GetData()
		{
			// Parses the stored reply into the minute dictionaries, the last-known marker and the
			// header symbol and offset, then clears the buffer.
			string _Data = "";
			lock(Receive_Object)
			{
				_Data = Received_Data;

				try
				{
					// got_access_denied starts true, so the first non-alert reply, and the first
					// one after any denial, triggers one re-authorization.
					if(_Data.Substring(0, 5).ToLower() == "alert") 
					{
						got_access_denied = true;
					}
					else if(got_access_denied) 
					{
						got_access_denied = false;
						RefreshAuthorization();
					}
					

					DateTime dt;
					string[] lines = _Data.Split('\n');
					int total = lines.Count();
					for(int n = 1; n < total; n++)
					{
						string details = lines[n];
						try
						{
							string[] values = details.Split(';');
							// Five fields mean a minute record. The first three are time, volume
							// and delta, and a line that fails to parse is skipped.
							if(values.Count() == 5)
							{
								string tm = values[0];
								try{dt = DateTime.ParseExact(tm, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);}
								catch{continue;}
								long vol = Convert.ToInt32(values[1]);
								long del = Convert.ToInt32(values[2]);
			
								// Keeps the fuller of two copies of a minute. If 10:03 is stored
								// with volume 900 and delta 40, a later 850/35 is ignored, so a
								// partial minute cannot shrink stored data.
								if(VolumeData.ContainsKey(dt) && VolumeData[dt] > vol) 
								{
									vol = VolumeData[dt];
									if(DeltaData.ContainsKey(dt)) del = DeltaData[dt];
								}
									VolumeData[dt] = vol;
									DeltaData[dt] = del;
								
							}
							// Six fields with a leading '*' mark the latest minute: the bar open
							// time, the minute time and its volume and delta, which IndicatorBuild
							// uses to swap in live values.
							if(values.Count() == 6 && details[0] == '*')
							{
								lastknowntime = values[0].Substring(1);
								lastknownminute = values[1];
								lastknownvolume = Convert.ToInt64(values[2]);
								lastknowndelta = Convert.ToInt64(values[3]);
							}

						}
						catch{}
			
					}
				
					// The header's first token is the service symbol, and a number in brackets is
					// the hour offset. A header of "ES [2] …" gives "ES" and GMT 2. Both are read
					// only until an offset has been found.
					if(total > 0)
					{
						try
						{
							if(lines[0].Length > 5)
							{	
								if(!GMT_SET)
								{
									string sym_definition = lines[0].TrimStart(' ');
									EvraLor_Instrument = sym_definition.Split(' ')[0];
									int sta = lines[0].IndexOf('[');
									int fin = lines[0].IndexOf(']');
									if(sta > 0 && fin > 0)
									{
										string ss = lines[0].Substring(sta+1, fin-sta-1);
										GMT = Convert.ToInt32(ss);		
										GMT_SET = true;	
									}
								}
							}
						}
						catch{}
					}
				}
				catch {}
				
		
				// Clears the buffer so the same reply is not parsed twice.
				Received_Data = "";
			}		
			UpdateAuthorizationIcon();
			
			//Subscribe Additional Instrument		
			EvraLorTools.Subscribe(evralor_client, EvraLor_Instrument);
		}
			
		/// <summary>
		/// Reads the live feed text for this client synchronously and passes any non-empty text to
		/// the parser.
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
		/// Each line has the form "client:current!previous!third". The current and previous parts
		/// are "seconds;volume;delta", and the third part is not read.
		/// </summary>
		private void ProcessOnlineData(string response)
		{
			if(response.Length == 0) return;

			try
			{
				string[] lines = response.Split('\n');
				int total = lines.Count();
				for(int n = 0; n < total; n++)
				{
					string line = lines[n];
					try
					{
						string[] parts = line.Split(':');
						if(parts.Count() == 2)
						{
							string cid = parts[0];
							string data = parts[1];
							// Only the line for this indicator's key is used, and the loop stops
							// after it.
							if(cid == evralor_client)
							{
								string[] elements = data.Split('!');
								if(elements.Count() == 3)
								{
									string min_data = elements[0];
									string prevmin_data = elements[1];
									
									string curr_t = "";
									long curr_v = 0;
									long curr_d = 0;
									string prev_t = "";
									long prev_v = 0;
									long prev_d = 0;
									
									string[] MIN_VALUES = min_data.Split(';');
									if(MIN_VALUES.Count() == 3)
									{			
										DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
										// The epoch seconds are shifted by the header's hour
										// offset, so GMT 2 adds 7200 seconds. Formatting to
										// "dd.MM.yyyy HH:mm" lets IndicatorBuild compare the
										// result with bar open strings.
										dt = dt.AddSeconds(Convert.ToInt64(MIN_VALUES[0]) + 3600*(long)GMT);
										curr_t = dt.ToString("dd.MM.yyyy HH:mm");
										curr_v = Convert.ToInt64(MIN_VALUES[1]);
										curr_d = Convert.ToInt64(MIN_VALUES[2]);
									}

									string[] PREVMIN_VALUES = prevmin_data.Split(';');
									if(PREVMIN_VALUES.Count() == 3)
									{						
										DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
										dt = dt.AddSeconds(Convert.ToInt64(PREVMIN_VALUES[0]) + 3600*(long)GMT);
										prev_t = dt.ToString("dd.MM.yyyy HH:mm");
										prev_v = Convert.ToInt64(PREVMIN_VALUES[1]);
										prev_d = Convert.ToInt64(PREVMIN_VALUES[2]);
									}
									
								
									// Only the parts that parsed are stored, so a malformed part
									// keeps the previous minute's values.
									lock(Receive_Object)
									{
										if(curr_t != "")
										{
											current_min_time= curr_t;
											current_min_volume = curr_v;
											current_min_delta = curr_d;
										}
										if(prev_t != "")
										{
											prev_min_time= prev_t;
											prev_min_volume = prev_v;
											prev_min_delta = prev_d;
										}
									}
								}
								
								
								
								break;
							}
						}
					}
					catch{}
				}
			}
			catch{}			
		}
		
		
		#endregion
		#region GUI Building
		
		/// <summary>
		/// Undoes BuildGUI on the chart dispatcher, removing each child from its parent before
		/// nulling it and unhooking the mouse and key handlers.
		/// </summary>
		private void DisposeGUI()
		{
			if(ChartControl == null) return;
			ChartControl.Dispatcher.InvokeAsync((() => 
			{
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
									try {Refresh_Grid.Children.Remove(Access_Denied_Label);}catch{}
									Access_Denied_Label = null;
								}
								if(Refresh_Icon != null) 
								{
									try {Refresh_Grid.Children.Remove(Refresh_Icon);}catch{}
									Refresh_Icon = null;
								}
								Refresh_Canvas.Children.Remove(Refresh_Grid);
								Refresh_Grid = null;
								
								if(Alert_Icon != null) 
								{
									try {Alert_Grid.Children.Remove(Alert_Icon);}catch{}
									Alert_Icon = null;
								}
								Alert_Canvas.Children.Remove(Alert_Grid);
								Alert_Grid = null;							
							}
							
							Expiration_Canvas.PreviewMouseUp -=  OpenAuthorizator;
							Refresh_Canvas.PreviewMouseUp -=  RefreshCurrentStatus;
							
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
						
						
						GUI_Panel.Children.Remove(GUI_Grid);	//Remove elemnt from parent
						GUI_Grid = null;
					}
							
					if(GUI_Border != null)
					{
						GUI_Panel.Children.Remove(GUI_Border);	//Remove elemnt from parent
						GUI_Border = null;
					}
					
					// Taking the panel out of UserControlCollection lets a later BuildGUI add a
					// fresh one.
					UserControlCollection.Remove(GUI_Panel);  //Remove elemnt from UI
					ChartControl.KeyDown -= ChartKeyDown;
					GUI_Panel = null;
				}
				
				
				try
				{
					// Detaches the Closing handler before closing, so that handler does not run
					// for this close.
					Authorizer.window.Closing -= Authorizer.Window_Closing;
					Authorizer.window.Close();
				}
				catch{}
				
				
				if(Authorizer != null) Authorizer.window = null;
				Authorizer = null;
			}));
		}
		
		
		/// <summary>
		/// Layout of GUI_Grid: column 0 holds the status icon (24 px), column 1 the denied/refresh
		/// area (0 px until access is denied), column 2 the name label and column 3 the alert
		/// canvas.
		/// </summary>
		private void BuildGUI()
		{
			if(GUI == false) return;
			if(ChartControl == null) return;
			ChartControl.Dispatcher.InvokeAsync((() =>
			{
				// Stops a second panel being added if the build runs while one is already shown.
				if(UserControlCollection.Contains(GUI_Panel)) return;
				
				
				GUI_Panel = new Canvas
				{
					Name = "GUI_Volume_Panel",
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Width = 300,
					Height = 26,
					Margin = new Thickness(1, 0, 0, 0)
				};

				GUI_Border = new Border
				{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Background = new SolidColorBrush(Color.FromRgb(176, 196, 222)),
					BorderBrush = new SolidColorBrush(Color.FromRgb(138, 138, 138)),
					BorderThickness = new Thickness(1),
					Width = 300,
					Height = 26,
					Margin = new Thickness(0, 0, 0, 0)
				};

				
				GUI_Grid = new Grid
				{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left, 
					VerticalAlignment = System.Windows.VerticalAlignment.Top
				};

				ColumnDefinition extrasize0 = new ColumnDefinition();
				ColumnDefinition extrasize1 = new ColumnDefinition();
				ColumnDefinition extrasize22 = new ColumnDefinition();
				ColumnDefinition extrasize2 = new ColumnDefinition();
				extrasize0.Width = new GridLength(24);
				extrasize1.Width = new GridLength(0);
				GUI_Grid.ColumnDefinitions.Add(extrasize0);
				GUI_Grid.ColumnDefinitions.Add(extrasize1);
				GUI_Grid.ColumnDefinitions.Add(extrasize22);
				GUI_Grid.ColumnDefinitions.Add(extrasize2);
				
				Expiration_Canvas = new Canvas();
				Expiration_Canvas.Cursor	= Cursors.Hand ;
				Expiration_Grid = new Grid();
				Expiration_Grid.Width = 27;
				Expiration_Grid.Height = 24;
					
				Expiration_Icon = new System.Windows.Controls.Image();
				Expiration_Icon.Width = 16;
				Expiration_Icon.Height = 16;
				// UpdateAuthorizationIcon queues its own dispatcher call, which runs after this
				// build finishes, so the image it sets already exists.
				UpdateAuthorizationIcon();
				
				Grid.SetColumn(Expiration_Icon, 0);

				Grid.SetColumn(Expiration_Canvas, 0);
				Expiration_Canvas.PreviewMouseUp +=  OpenAuthorizator;

				Expiration_Grid.Children.Add(Expiration_Icon);
				Expiration_Canvas.Children.Add(Expiration_Grid);
				
				Refresh_Canvas = new Canvas();
				// Stays hidden and zero-width until UpdateAuthorizationIcon sees status -1.
				Refresh_Canvas.Visibility = Visibility.Hidden;
				Grid.SetColumn(Refresh_Canvas, 1);
				Refresh_Canvas.Cursor	= Cursors.Hand ;
				Refresh_Canvas.PreviewMouseUp +=  RefreshCurrentStatus;
				
				Refresh_Grid = new Grid();
				Refresh_Grid.Margin = new Thickness(0, 0, 0, 0);
				
				ColumnDefinition refcell0 = new ColumnDefinition();
				ColumnDefinition refcell1 = new ColumnDefinition();
				refcell0.Width = new GridLength(0);
				refcell1.Width = new GridLength(0);
				Refresh_Grid.ColumnDefinitions.Add(refcell0);
				Refresh_Grid.ColumnDefinitions.Add(refcell1);
				
				Access_Denied_Label = new Label
				{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left, 
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Content = "◄ ACCESS DENIED ",
					FontSize = 12,
					Foreground = new SolidColorBrush(Color.FromRgb(192, 0, 0)),
					FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
				};
				
				
				Grid.SetColumn(Access_Denied_Label, 0);
				
				BitmapImage biPriceModeRefresh= new BitmapImage();
				biPriceModeRefresh.BeginInit();
				biPriceModeRefresh.CacheOption = BitmapCacheOption.OnLoad;
				// The bitmap is decoded from base64 text that EvraLorTools supplies. OnLoad
				// caching reads the stream fully during EndInit.
				biPriceModeRefresh.StreamSource = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRefresh24())); 
				biPriceModeRefresh.EndInit();
				
				Refresh_Icon = new System.Windows.Controls.Image();
				Refresh_Icon.Width = 16;
				Refresh_Icon.Height = 16;
				Refresh_Icon.Source = biPriceModeRefresh;
				Grid.SetColumn(Refresh_Icon, 1);

				Refresh_Canvas.Visibility = Visibility.Hidden;
				Refresh_Grid.Children.Add(Access_Denied_Label);				
				Refresh_Grid.Children.Add(Refresh_Icon);

				Refresh_Canvas.Children.Add(Refresh_Grid);
									
				Alert_Canvas = new Canvas();
				Alert_Canvas.Cursor	= Cursors.Hand ;
				Alert_Grid = new Grid();
				Alert_Grid.Width = 27;
				Alert_Grid.Height = 24;
				
				Alert_Icon = new System.Windows.Controls.Image();
				Alert_Icon.Width = 16;
				Alert_Icon.Height = 16;
				UpdateAlertIcon();
				
				Grid.SetColumn(Alert_Icon, 0);
				Grid.SetColumn(Alert_Canvas, 3);
							
				Alert_Grid.Children.Add(Alert_Icon);
				Alert_Canvas.Children.Add(Alert_Grid);
				GUI_Grid.Children.Add(Expiration_Canvas);
				GUI_Grid.Children.Add(Refresh_Canvas);
				GUI_Grid.Children.Add(Alert_Canvas);				
							
				GUI_Indicator_Name = new Label
				{
					HorizontalAlignment = System.Windows.HorizontalAlignment.Left, 
					VerticalAlignment = System.Windows.VerticalAlignment.Top,
					Content = IndicatorName,
					FontSize = 12,
					Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34)),
				};
				GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
			
				Grid.SetColumn(GUI_Indicator_Name, 2);
				GUI_Grid.Children.Add(GUI_Indicator_Name);
							
				GUI_Panel.Children.Add(GUI_Border);
				GUI_Panel.Children.Add(GUI_Grid);
				
				
				UserControlCollection.Add(GUI_Panel);
				// The hotkeys only work while the panel exists, because DisposeGUI removes this
				// handler.
				ChartControl.KeyDown += ChartKeyDown;
				
			}));
			return;
		}
		

		private void OpenAuthorizator(object sender, RoutedEventArgs rea)
		{	
			// Opens the authorizer window when the status icon is clicked.
			if(Authorizer != null) 	Authorizer.Show();
		}
		
		/// <summary>
		/// The refresh icon reruns authorization on the dispatcher and then queues an icon update
		/// behind it.
		/// </summary>
		private void RefreshCurrentStatus(object sender, RoutedEventArgs rea)
		{	
			try
			{
				if(ChartControl != null)	ChartControl.Dispatcher.InvokeAsync((() =>
				{
					Authorizer.Authorisation();
				}));
			}
			catch (Exception e)
			{
			}
			UpdateAuthorizationIcon();
		}
		/// <summary>
		/// Queues Authorisation and then the icon update on the same dispatcher, so the icon is
		/// redrawn after authorization has run.
		/// </summary>
		private async Task RefreshAuthorization()
		{	
			if(ChartControl != null)	ChartControl.Dispatcher.InvokeAsync((() =>
			{
				Authorizer.Authorisation();
			}));
			UpdateAuthorizationIcon();
		}
		
		private void UpdateAlertIcon()
		{	
			if(!GUI) return;
		}
		
		/// <summary>
		/// Maps the Authorizer status to an icon: -1, 2 and 1 each have their own image, and
		/// anything else, including a null Authorizer (0), gets the default. Status -1 also opens
		/// the 130 px denied area, a 108 px label plus a 22 px refresh button.
		/// </summary>
		private void UpdateAuthorizationIcon()
		{	
			if(!GUI) return;
			if(ChartControl != null)	ChartControl.Dispatcher.InvokeAsync((() =>
			{
				try
				{
					int auth_status = 0;
					if(Authorizer != null) auth_status = Authorizer.GetAuthStatus();
					MemoryStream stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
					
					if(auth_status == -1) stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
					else if(auth_status == 2) stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
					else if(auth_status == 1) stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
					
					var SwitchButtonSource= new BitmapImage(); 
					SwitchButtonSource.BeginInit();
					SwitchButtonSource.CacheOption = BitmapCacheOption.OnLoad;
					SwitchButtonSource.StreamSource = stream; 
					SwitchButtonSource.EndInit();
		
					if(GUI_Panel != null)
					{
						Expiration_Icon.Source = SwitchButtonSource;
						if(auth_status == -1)
						{
							GUI_Indicator_Name.Content = " | " + IndicatorName;
							GUI_Grid.ColumnDefinitions[1].Width = new GridLength(130);							
							Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(108);							
							Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(22);							
							Refresh_Canvas.Visibility = Visibility.Visible;
						}
						else
						{
							// Outside the denied state, the label shows the indicator name plus
							// the bracketed instrument from Get_Full_Instrument_Name.
							GUI_Indicator_Name.Content = IndicatorName + Get_Full_Instrument_Name();
							GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);
							Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
							Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
							Refresh_Canvas.Visibility = Visibility.Hidden;
						}
					}
				}
				catch (Exception e)
				{
				}
			}));
			ForceRefresh();	
		}	
		#endregion
		/// <summary>
		/// Fits the y-axis to the visible CumDelta range and adds headroom that shrinks as the
		/// panel grows.
		/// </summary>
		public override void OnCalculateMinMax()	// this function allows correct scaleing in NT8
		{
			double MinY = double.MaxValue;
			double MaxY = double.MinValue;
			double step, height;
			
			try
			{
				for (int idx = ChartBars.FromIndex; idx <= ChartBars.ToIndex; idx++)
				{
					double val = CumDelta.GetValueAt(idx);
					MinY = Math.Min(MinY, val);
					MaxY = Math.Max(MaxY, val);
				}
			}
			catch {}
			
			step = 0;
			height = 0;
			try
			{
				height = ChartPanel.H;
				step = (MaxY - MinY)/height;
			}
			catch{}
						
			if(height > 0)
			{
				// Example: with a 200 px panel, margins = 30 - 10 = 20. A range of -1000 to 1000
				// gives step = 10, so MaxValue = 1000 + 200 = 1200. Panels of 600 px or more get
				// no headroom.
				double margins = 30 - height*0.05;				
				if(margins < 0) margins = 0;
				
				// A zero extreme leaves that bound at its default, which includes an empty range
				// where MinY and MaxY keep their seeds.
				if (MinY != 0) MinValue = MinY;
				if (MaxY != 0) MaxValue = MaxY + margins*step;
			}
		}

		#region Vars

		/// <summary>
		/// Seconds between history queries, used by IndicatorBuild's throttle.
		/// </summary>
		private int UpdateFreq = 15;
		private System.DateTime myUpdateTime = System.DateTime.MinValue;
		
		private DateTime last_loaded = System.DateTime.MinValue;  // this variable should store the maximum datetime of available information and save some requests to the server
		
		private string NinjaTrader_GMT = "AUTO"; 

		/// <summary>
		/// Number of bars the build loop revisits: the full chart at first, then 3 once the newest
		/// bars have history.
		/// </summary>
		private int last_counted_bar = 0;
		
		/// <summary>
		/// Both dictionaries are keyed by minute open time. Sorting keeps the range sums and
		/// LastOrDefault in time order.
		/// </summary>
		SortedDictionary<DateTime, long> VolumeData = new SortedDictionary<DateTime, long>(); //CumDelta
		SortedDictionary<DateTime, long> DeltaData = new SortedDictionary<DateTime, long>();
		
		/// <summary>
		/// Hour offset read once from the reply header and applied to live-feed timestamps.
		/// </summary>
		private int GMT = 0;
		private bool GMT_SET = false;
		
		private Dictionary<string, int> AlertTrigger = new Dictionary<string, int>(); //not implemented in NT8
        private Dictionary<string, DateTime> PlayAlert = new Dictionary<string, DateTime>(); //not implemented in NT8

		private string EvraLor_Instrument = ""; //EvraLor Chart Symbol
		
		private bool ready_to_fetch = false;
		
		private DateTime LoadMore_Time = DateTime.MinValue;  //no implementation
		
		private bool query_in_progress = false;
		
		private int evralor_clientid = 0;
		private int history_length = 0;
			
		/// <summary>
		/// Guards the dictionaries, Received_Data and the live-minute fields, which the HTTP
		/// continuation, the online parser and IndicatorBuild share.
		/// </summary>
		private object Receive_Object = new object();
		private string Received_Data = "";	
		
		/// <summary>
		/// Placeholder until Configure sets the real key from EvraLorTools.
		/// </summary>
		private string evralor_client = "CDPA0000";
		
		/// <summary>
		/// Starts true so that the first good reply triggers a re-authorization in GetData.
		/// </summary>
		private bool got_access_denied = true;
		
		/// <summary>
		/// Live figures for the current and previous minute, written by ProcessOnlineData and read
		/// by IndicatorBuild.
		/// </summary>
		private long current_min_volume = 0;
		private long current_min_delta = 0;
		private long prev_min_volume = 0;
		private long prev_min_delta = 0;
		
		//Alert
		private bool Alert_Enabled = false;
		
		//Form Vars
		private bool GUI = true;
		
		/// <summary>
		/// Minute strings in "dd.MM.yyyy HH:mm" format, compared directly with bar open strings in
		/// IndicatorBuild.
		/// </summary>
		private string current_min_time = "";
		private string prev_min_time = "";
		private string lastknowntime = "";
		private string lastknownminute = "";
		private long lastknownvolume = 0;
		private long lastknowndelta = 0;
		
		private Canvas GUI_Panel;
		private Border GUI_Border;
		private Grid GUI_Grid;
		private Canvas Expiration_Canvas;
		private Grid Expiration_Grid;
		private System.Windows.Controls.Image Expiration_Icon;
		
		private Canvas Refresh_Canvas;
		private Grid Refresh_Grid;
		private System.Windows.Controls.Image Refresh_Icon;
		private Label Access_Denied_Label;		
		
		private Label GUI_Indicator_Name;

		private Canvas Alert_Canvas;
		private Grid Alert_Grid;
		private System.Windows.Controls.Image Alert_Icon;

		/// <summary>
		/// One shared client carries every query. Its timeout is set in DefaultValues, and it is
		/// disposed on termination.
		/// </summary>
		private System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient();
		
		private EvraLor_Authorizer Authorizer;
		
		System.Timers.Timer myTimer;
		
		#endregion
		#region Properties
		
		/// <summary>
		/// Decides whether BuildGUI creates the panel when data loads.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name="Display Indicator GUI", Order=1, GroupName="Parameters")]
		public bool Gui
		{ get; set; }
		
		/// <summary>
		/// From 0 to 365 days, where 0 means the span from the first loaded bar plus two days.
		/// </summary>
		[Range(0, 365)]
		[Display(Name="Days to Load", Order=4, GroupName="Parameters")]
		public int Days_in_History
		{ get; set; }
	
		[Display(Name="Reverse Indicator Data", Order=6, GroupName="Parameters")]
		public bool ReverseChart
		{ get; set; }
				
		/// <summary>
		/// Backing field that SetData reads to pick the requested instrument; AUTO leaves the
		/// choice to the chart symbol.
		/// </summary>
		private ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
		[Display(Name="Instrument as Data Source", Order=5, GroupName="Parameters")]
		public ChartFutures NinjaTraderInstrument_Value
		{ 
			get { return NinjaTraderInstrument; }
        	set { NinjaTraderInstrument = value; }
		}
		
		/// <summary>
		/// When enabled, the total restarts at the first bar opening at or after ResetTime each
		/// day.
		/// </summary>
		[Display(Name="Reset Session Data", Order=1, GroupName="Cum Delta Chart Options")]
		public bool ResetSessionData
		{ get; set; }
		
        /// <summary>
        /// Only the hours and minutes are used; any seconds are ignored.
        /// </summary>
        [Display(Name="Reset Time", Order=2, GroupName="Cum Delta Chart Options")]
		public TimeSpan ResetTime { get; set; }
		
		/// <summary>
		/// Hidden from the property grid and from serialization; this is the plot that
		/// IndicatorBuild writes.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public Series<double> CumDelta
		{
			get { return Values[0]; }
		}

		#endregion

    }
}
