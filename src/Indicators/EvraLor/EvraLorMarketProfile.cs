/*
 * Draws volume, delta and ask/bid profiles per price level on a NinjaTrader price chart, one
 * profile per time range, using rows fetched over HTTP and merged with live ticks. A 250 ms timer
 * calls IndicatorBuild, which every UpdateFreq seconds runs SetData and Send_Query; the response
 * text is parked in Received_Data under Receive_Object and parsed by GetData and
 * ProcessProfileLine into MARKETPROFILE (profile key, then price, then MP) and MAXVALUES.
 * OnMarketData sorts each trade into per-minute ask and bid clusters under OnlineObject, and
 * OnRender merges those clusters into the live profile before drawing every visible row. A WPF
 * control panel on the chart dispatcher changes period, amount, type and placement; each change
 * clears the data so the next timer tick fetches again. Each instance saves its panel rectangle in
 * a hidden Text draw object so a new panel can be placed clear of other instances.
 */
#region Using declarations
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	/// <summary>
	/// State is shared by the timer, the market data callback, the render pass and the WPF
	/// dispatcher. Receive_Object guards the fetched text and the profile dictionaries, and
	/// OnlineObject guards the live cluster collections. Where both are held, Receive_Object is
	/// taken first.
	/// </summary>
	public class EvraLorMarketProfile : Indicator
	{
		/// <summary>
		/// Shown as the title label of the GUI panel; UpdateAuthorizationIcon puts " | " in front
		/// of it while the authorization status is -1.
		/// </summary>
		private const string IndicatorName = "#Market Profile";
		private const string PoweredByEvraLorCom = "";
		
		/// <summary>
		/// SetDefaults fills property defaults. Configure clears leftovers from an earlier run.
		/// DataLoaded starts the timer, maps the chosen profile type to cell layouts and builds the
		/// panel. Terminated undoes all of that in reverse.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description = @"Volume Profile by marketdata.example";
				Name = "EvraLor #Market Profile";
				Calculate = NinjaTrader.NinjaScript.Calculate.OnEachTick;
				IsOverlay = true;
				
				BarsRequiredToPlot = 0;
	
				DisplayInDataBox = true;
				DrawOnPricePanel = true;
				DrawHorizontalGridLines = true;
				DrawVerticalGridLines = true;
				PaintPriceMarkers = true;
				IsAutoScale = false;
				ScaleJustification = NinjaTrader.Gui.Chart.ScaleJustification.Right;
				
				// Keeps the indicator running while its chart is inactive, so timer-driven fetches
				// and tick collection carry on in the background.
				IsSuspendedWhileInactive = false;

				// Indicator independent parameters
				GUI = true; // Display GUI panel action
				AdvancedGUI = false; // Display Advanced GUI options
				UseLocalFeedData = true; // Via local or external API for online data feed
				
				//Default Parameters
				DaysAgo = 0;
				// -1 asks for an automatic profile count; DataLoaded turns it into
				// automatic_profile_number before MaxProfiles_Calculation runs.
				Number_of_Profiles = -1;
				// OnRender sets every brush opacity to (100 - value) / 100, so the default of 20
				// gives an opacity of 0.8, and 100 makes the profile invisible.
				VolumeProfileOpacity = 20;
				// Used by ProcessProfileLine: (100 - ValueAreaPercent) percent of a profile's
				// total volume is trimmed from its price extremes to find VAL and VAH.
				ValueAreaPercent = 68;
				// A row whose volume is at least this percentage of its profile's largest row gets
				// the POC colour; with 85 and a largest row of 1000, rows of 850 and up qualify.
				POC_Percent = 85;
				TextOverlay = true;
				SyncronizeCharts = true;
				SyncronizeLastChart = false;
				// Each cell's bar at full scale spans this percentage of the cell's width, leaving
				// the rest for text and extension lines.
				cell1_area = 90;
				cell2_area = 90;
				cell3_area = 90;
				// Counted in ticks: OnRender multiplies it by TickSize. While
				// FuturesSpotAdjustment is on, OnRender overwrites it with the shift it measures.
				ModifyBasis = 0;

				CustomRegionBorder = Brushes.DodgerBlue;
				CustomRegionFill = new SolidColorBrush(Color.FromRgb(240, 185, 50));
				CustomRegionStrokeWidth = 1;
				CustomAreaOpacity = 10;
				
				ReverseChart = false;
				ExtendVALVAHPOC = true;
				FuturesSpotAdjustment = true;

				MaxFontSize = 16;
				VolumeNormalColor = new SolidColorBrush(Color.FromRgb(175, 175, 175));
				VolumeValVahColor = new SolidColorBrush(Color.FromRgb(96, 96, 96));
				VolumePOCColor = new SolidColorBrush(Color.FromRgb(255, 54, 54));
				VolumeLocalPOCColor = new SolidColorBrush(Color.FromRgb(54, 54, 254));
				VolumeTextNormalColor = new SolidColorBrush(Color.FromRgb(0, 0, 0));
				DeltaPositiveColor = new SolidColorBrush(Color.FromRgb(70, 200, 64));
				DeltaNegativeColor = new SolidColorBrush(Color.FromRgb(250, 128, 114));
				AskColor = new SolidColorBrush(Color.FromRgb(80, 200, 120));
				BidColor = new SolidColorBrush(Color.FromRgb(255, 69, 0));
			}
			else if (State == State.Configure)
			{
				// Configure can run more than once over the indicator's life, so draw objects, the
				// GUI panel and all loaded profile data from a previous run are dropped first.
				RemoveDrawObjects();
				DisposeGUI();
				DefaultValues();
				
				// The suffix makes the tags of this instance's custom-period region and saved
				// panel coordinates differ from those of other instances on the same chart.
				evralor_client = "CDPP" + EvraLorTools.Get_EvraLor_Client_ID();

				// Any exception from clearing the two tables is swallowed so Configure always
				// finishes.
				try {
					AlertTrigger.Clear();
					PlayAlert.Clear();
				} catch {}
			}
			else if (State == State.Terminated)
			{
				// Clearing happens under Receive_Object so a GetData or OnRender running at the
				// same moment does not walk the dictionaries while they are emptied.
				lock (Receive_Object) 
				{		
					// Only the inner dictionaries are cleared inside the loop; the outer
					// dictionary is left unchanged until the loop ends, which keeps the
					// enumeration valid.
					foreach(KeyValuePair<string, Dictionary<decimal,MP>> entry in MARKETPROFILE)
					{
						try {
							string key = entry.Key;
							MARKETPROFILE[key].Clear();
						} catch {}
					}
					MARKETPROFILE.Clear();
					MAXVALUES.Clear();
				}

		    	// The shared HttpClient is disposed, so no further queries can be sent from this
		    	// instance.
		    	Client.Dispose();
				DisposeGUI();
				
				// The timer is disabled and its handler detached before the reference is dropped,
				// so no more IndicatorBuild calls are queued after termination.
				if (myTimer != null)
				{
					myTimer.Enabled = false;
					myTimer.Elapsed -= new ElapsedEventHandler(TimerEventProcessor);
			        myTimer = null;					
				}

				// These unsubscriptions match the subscriptions made in DataLoaded; ChartControl
				// is null when no chart hosts the indicator, for example in a strategy.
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
				// Ticks every 250 ms. Each tick maintains the custom region and requests a
				// repaint, while network fetches are throttled separately by myUpdateTime.
				myTimer = new System.Timers.Timer(250);
				myTimer.Elapsed += new ElapsedEventHandler(TimerEventProcessor);
				myTimer.Enabled = true;

		  		// A request still unanswered after 30 seconds fails, ends in Send_Query's catch
		  		// and yields no data for that round.
		  		Client.Timeout = TimeSpan.FromSeconds(30);
				
				// DefaultValues runs again here because it sets CustomTypeEnabled from the custom
				// cell settings, and the type mapping just below depends on that flag.
				DefaultValues();
				
				// Reordering Profile Type enum
				int selected_type = ((int)MarketProfile_Type);
				if (selected_type > 2) { selected_type = selected_type +1; }
				if (selected_type > 3 && CustomTypeEnabled) { selected_type = selected_type + 2; }
				if (MarketProfile_Type == ProfileTypes.Custom_From_Properties && CustomTypeEnabled) { selected_type = 4; }
				selected_profile(selected_type);

				// With -1 the count follows Max_Profiles every time it is recalculated, instead of
				// a fixed number.
				if (Number_of_Profiles == -1) { automatic_profile_number=true; }
				// Amount_of_Profiles holds the user's choice, while Amount_of_Profile is the count
				// sent with queries; ProcessProfileLine later drops the second one to 1.
				MaxProfiles_Calculation();
				Amount_of_Profile = Amount_of_Profiles;

				if (ChartControl != null)
				{
					ChartControl.MouseMove += PanelMove_MouseMove;
					ChartControl.SizeChanged += Window_SizeChanged;
				}

				BuildGUI();
			}
		}

		/// <summary>
		/// Estimates how many profiles the loaded bars can hold, then clamps the requested amount
		/// to that bound. For a daily or session period, with the first bar 10 days old and DaysAgo
		/// 0, the bound is 11. Weekly gives floor(10 / 7) + 2 = 3, Previous_Weeks gives 2, hourly
		/// is fixed at 50, and any other period stays at 1.
		/// </summary>
		private void MaxProfiles_Calculation()
		{
			Max_Profiles = 1;
			// With no bars loaded there is no first bar time to measure from, so the bound stays
			// at 1.
			if (ChartBars.Count > 0)
			{
				DateTime CurrentTime = DateTime.Now;				
				if (MarketProfile_Period == IndicatorBuildPeriods.Daily || MarketProfile_Period == IndicatorBuildPeriods.Globex || 
					MarketProfile_Period == IndicatorBuildPeriods.per_Asia || MarketProfile_Period == IndicatorBuildPeriods.per_CME || 
					MarketProfile_Period == IndicatorBuildPeriods.per_Europe || MarketProfile_Period == IndicatorBuildPeriods.per_NYSE) { Max_Profiles = (CurrentTime - Time.GetValueAt(0)).Days+1 - DaysAgo; }
				if (MarketProfile_Period == IndicatorBuildPeriods.Weekly) { Max_Profiles = (int)Math.Floor((decimal)(CurrentTime - Time.GetValueAt(0)).Days / 7) + 2; }
				if (MarketProfile_Period == IndicatorBuildPeriods.Previous_Weeks) { Max_Profiles = (int)Math.Floor((decimal)(CurrentTime - Time.GetValueAt(0)).Days / 7) + 1; }
				if (MarketProfile_Period == IndicatorBuildPeriods.per_Hour) { Max_Profiles = 50; }
			}
			
			// In automatic mode the amount follows the bound. Otherwise the sentinel -1 is
			// replaced once by Number_of_Profiles, or by 1 if that is negative.
			if (automatic_profile_number) { Amount_of_Profiles = Max_Profiles; } else { if (Amount_of_Profiles == -1) 
						{ Amount_of_Profiles = 1; if (Number_of_Profiles >= 0) { Amount_of_Profiles = Number_of_Profiles; } } 
			}
			// A request larger than the bound is cut down to it; Period_Amount_SelectionChanged
			// applies the same cap.
			if (Amount_of_Profiles > Max_Profiles) { Amount_of_Profiles = Max_Profiles; }
						
			// GUI fixes Profile Period vs Number of Profiles
			if (MarketProfile_Period == IndicatorBuildPeriods.Custom_Period && Amount_of_Profiles != 0 && Amount_of_Profiles != 1) 
			{	
				Amount_of_Profiles = 1; 
				if (Period_Amount != null) { Period_Amount.SelectedIndex=0; }
			}
			if (MarketProfile_Period == IndicatorBuildPeriods.per_Contract && Amount_of_Profiles != 0 && Amount_of_Profiles != 1) 
			{	
				Amount_of_Profiles = 1; 
				if (Period_Amount != null) { Period_Amount.SelectedIndex=0; }
			}
		}

		/// <summary>
		/// Brings the indicator back to a fresh load. It clears all profiles and maxima, zeroes the
		/// tick state, and sets the next fetch time to now so the next timer tick fetches at once.
		/// Every GUI handler that changes what is requested calls it first.
		/// </summary>
		private void DefaultValues()
		{
    		myUpdateTime = DateTime.Now;

			query_in_progress=false;
			// An empty instrument name makes OnMarketData drop every tick until GetData reads the
			// instrument from the next response header.
			EvraLor_Instrument="";

   			// The Authorizer is created on the UI thread and only once. If its constructor throws,
   			// the field stays null.
   			if (ChartControl != null && Authorizer == null) 
   			{
	   			Dispatcher.InvokeAsync((() => { 
		    		try { Authorizer = new EvraLor_Authorizer(); } catch {}
	  			}));
			}

			// The same clearing as in Terminated, with a null check and an outer catch added
			// because this method also runs from GUI event handlers.
			try {
				lock (Receive_Object) 
				{	
					if (MARKETPROFILE != null) {
						foreach(KeyValuePair<string, Dictionary<decimal,MP>> entry in MARKETPROFILE)
						{
							try {
								string key = entry.Key;
								MARKETPROFILE[key].Clear();
							} catch {}
						}					
						MARKETPROFILE.Clear();
						MAXVALUES.Clear();
					}
				}
			} catch {}
			
			// Resetting the global maxima restarts the scale shared by all profiles when
			// SyncronizeCharts is on.
			GlobalMaxValues.volume = 0;
			GlobalMaxValues.delta = 0;
			GlobalMaxValues.ask = 0;
			GlobalMaxValues.bid = 0;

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
			
			// CustomTypeEnabled is only ever set to true here. Once any custom cell type is set,
			// the extra "Custom Type" entry and its index offset stay in use for the life of the
			// instance.
			if (custom_cell_1_type != cell_types.not_used || custom_cell_2_type != cell_types.not_used || custom_cell_3_type != cell_types.not_used) { CustomTypeEnabled = true; }
		}
		
		/// <summary>
		/// Runs on the timer's thread. DrawCustomPeriodRegion posts its work to the chart
		/// dispatcher itself. TriggerCustomEvent runs IndicatorBuild inside NinjaScript's own event
		/// context, and any exception from it is swallowed. While the panel close countdown is
		/// active, the arrow icon is refreshed on every tick so the "Cancel in N" label counts
		/// down.
		/// </summary>
		private void TimerEventProcessor(Object myObject,EventArgs myEventArgs) 
		{
			if (MarketProfile_Period == IndicatorBuildPeriods.Custom_Period) { DrawCustomPeriodRegion(); }
			TriggerCustomEvent(o => { try { IndicatorBuild(); } catch {} }, null);
			if (GUIClosing) { UpdateArrowUpIcon(); }
		}
		
		/// <summary>
		/// Minute stamp of the latest trade, in the same "yyyy.MM.dd HH:mm" form as cluster and
		/// profile times, so a change of value marks a new minute.
		/// </summary>
		private string lastticktime = "";
		private string prevticktime = "";
		private string master_tick_time = "";
		private string myprice = "";
		private decimal last_ask = 0;
		private decimal last_bid = 0;
		/// <summary>
		/// Side of the most recent quote update: 1 after an ask, 2 after a bid, 0 before either
		/// arrives.
		/// </summary>
		private int type_askbid = 0;
		private long DailyVolume = 0;
		/// <summary>
		/// Sorts each trade into buyer-initiated (ask side, tick_type 1) or seller-initiated (bid
		/// side, tick_type 2), then adds its volume to the current minute's per-price cluster.
		/// Ticks are ignored while access is denied or when the master instrument differs from the
		/// one named in the last response header.
		/// </summary>
		protected override void OnMarketData(NinjaTrader.Data.MarketDataEventArgs e)
		{ 
			if (got_access_denied) { return; }
			if (e.Instrument.MasterInstrument.Name.ToUpper() != EvraLor_Instrument.ToUpper()) { return; }
			
			// Quote updates only store the latest price and which side moved last; they add no
			// volume.
			if (e.MarketDataType == MarketDataType.Ask) { last_ask = (decimal)e.Price; type_askbid=1; return; } 
			if (e.MarketDataType == MarketDataType.Bid) { last_bid = (decimal)e.Price; type_askbid=2; return; } 
			if (e.MarketDataType == MarketDataType.DailyVolume) { DailyVolume=e.Volume; return; }

			// Trades are ignored until a DailyVolume event has arrived.
			if (e.MarketDataType == MarketDataType.Last && DailyVolume>0) 
			{
				last_price = (decimal)e.Price;
				lastvolume = e.Volume;
				lastticktime = e.Time.ToString("yyyy.MM.dd HH:mm");
				tick_id = DailyVolume + lastvolume;

				// Sorting order: a trade at or above the ask right after an ask update is side 1,
				// and at or below the bid right after a bid update is side 2. Failing that, the
				// price against the quotes alone decides, and then the side of the last quote.
				// With ask 100.25 and bid 100.00, a trade at 100.25 is side 1, while a trade at
				// 100.10 takes the side of whichever quote moved last. A zero price leaves
				// tick_type unchanged.
				if (last_price >= last_ask && last_price > 0 && type_askbid==1) { tick_type=1; } else 
				if (last_price <= last_bid && last_price > 0 && type_askbid==2) { tick_type=2; } else
				if (last_price >= last_ask && last_price > 0) { tick_type=1; } else
				if (last_price <= last_bid && last_price > 0) { tick_type=2; } else
				if (type_askbid==1 && last_price > 0) { tick_type=1; } else
				if (type_askbid==2 && last_price > 0) { tick_type=2; }
				

				myprice = last_price.ToString().Replace(",",".");

				// Volume is added only when both quotes are known and the trade has a side, so
				// early ticks before the first quotes add nothing.
				if (last_price > 0 && last_ask > 0 && last_bid > 0 && tick_type > 0 && type_askbid > 0)
				{
					lock (OnlineObject) 
					{					
						// On a new minute the cluster collections are emptied, so they always hold
						// the current minute only. OnRender relies on this when it folds them into
						// the live profile.
						if (lastticktime != prevticktime) 
						{ 
							CurrentCluster.Clear(); ClusterAskData.Clear(); ClusterBidData.Clear(); 
						}
						// Records every price traded in the current minute; OnRender gives the
						// live profile an empty row for each of them so the merge loop visits
						// them.
						if (!CurrentCluster.ContainsKey(last_price)) { CurrentCluster.Add(last_price,true); }
						CurrentClusterTime = lastticktime;
						

						// Ask-side volume per price within the minute; the bid branch below does
						// the same for side 2.
						if (tick_type == 1) {
							if (ClusterAskData.ContainsKey(last_price)) { ClusterAskData[last_price] = ClusterAskData[last_price] + lastvolume; }
							else { ClusterAskData[last_price] = lastvolume; }
						}
						if (tick_type == 2) {
							if (ClusterBidData.ContainsKey(last_price)) { ClusterBidData[last_price] = ClusterBidData[last_price] + lastvolume; }
							else { ClusterBidData[last_price] = lastvolume; }
						}

						new_online_data = true;
					}
				}
				
				// The previous-tick values are updated for every trade, including trades that
				// added no volume.
				prevticktime = lastticktime;
				prev_price = last_price;
				prev_tick_type = tick_type;
				prevtime = e.Time;
			}
		}
		
		/// <summary>
		/// Called every 250 ms. SetData runs at most once per UpdateFreq seconds and is started
		/// without being awaited; its query_in_progress check keeps requests from overlapping.
		/// ForceRefresh runs on every call, so live ticks reach the screen four times a second.
		/// </summary>
		protected void IndicatorBuild()
		{
			ready_to_fetch = (myUpdateTime <= DateTime.Now);
			if (ready_to_fetch) {
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				SetData();
			}
			ForceRefresh();
		}
		
		/// <summary>
		/// Recomputed on every render as the highest cell index whose type is in use.
		/// </summary>
		private int cells = 0;
		private bool CustomTypeEnabled = false;
		/// <summary>
		/// The active cell layout, written by selected_profile from the preset list or the custom
		/// cell settings.
		/// </summary>
		private cell_types cell_2_type = cell_types.not_used;
		private cell_types cell_3_type = cell_types.not_used;
		private cell_proportions cell_proportion;	
		
		/// <summary>
		/// Draws every profile that overlaps the loaded bars. For each one it finds a vertical
		/// shift, splits the profile width into up to three cells, merges live clusters into the
		/// live profile, and then draws one bar per cell for each visible price row, with optional
		/// extension lines and value text. Brushes and the text format are created per frame and
		/// disposed at the end.
		/// </summary>
		protected override void OnRender(NinjaTrader.Gui.Chart.ChartControl chartControl, ChartScale chartScale)
		{
			if (Bars == null || ChartControl == null || chartScale == null || ChartBars == null) { return; }
			
			// A single requested profile is always stretched to the last bar, whatever
			// SyncronizeLastChart says.
			bool SyncronizeLastProfile = SyncronizeLastChart;
			if (Number_of_Profiles == 1) { SyncronizeLastProfile = true;}
			if (MARKETPROFILE.Count() == 0) { return; }
			if (ChartBars.Count == 0) { return; }
			
			// Brush formats and definitions
			SharpDX.Direct2D1.Brush VolumeNormalDXColor = VolumeNormalColor.ToDxBrush(RenderTarget);
			VolumeNormalDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.Brush VolumeValVahDXColor = VolumeValVahColor.ToDxBrush(RenderTarget);
			VolumeValVahDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.Brush VolumePOCDXColor = VolumePOCColor.ToDxBrush(RenderTarget);
			VolumePOCDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.Brush VolumeLocalPOCDXColor = VolumeLocalPOCColor.ToDxBrush(RenderTarget);
			VolumeLocalPOCDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.Brush DeltaPositiveDXColor = DeltaPositiveColor.ToDxBrush(RenderTarget);
			DeltaPositiveDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.Brush DeltaNegativeDXColor = DeltaNegativeColor.ToDxBrush(RenderTarget);
			DeltaNegativeDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.Brush AskDXColor = AskColor.ToDxBrush(RenderTarget);
			AskDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.Brush BidDXColor = BidColor.ToDxBrush(RenderTarget);
			BidDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.Brush VolumeTextNormalDXColor = VolumeTextNormalColor.ToDxBrush(RenderTarget);
			VolumeTextNormalDXColor.Opacity = (100-VolumeProfileOpacity)/100f;
			SharpDX.Direct2D1.StrokeStyle LinestrokeStyle = new Stroke(Brushes.Gray, DashStyleHelper.Solid, 2).StrokeStyle;

			// ChartTop holds the lowest visible price and ChartBottom the highest; the row filter
			// below keeps prices between them.
			decimal ChartTop = (decimal)chartScale.MinValue; // visible area
			decimal ChartBottom = (decimal)chartScale.MaxValue; // visible area
			// The double tick size is turned into a decimal through its invariant string, so 0.25
			// stays exactly 0.25 and its digits can be counted from the text below.
			decimal ChartTickSize = decimal.Parse(TickSize.ToString(CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture); // Chart
			string ch_tick = ChartTickSize.ToString();
			
			// ES Spot+Futures must have 4 digits after point, but TickSize=0.25
			string[] ch_numbers = ch_tick.Split(new Char[] { '.', ',' });
			// Counts digits after the separator, splitting on either '.' or ',': "0.25" gives 2,
			// and "1" gives 0 because nothing was split off.
			int ch_digits_count = (ch_numbers[0] != ch_tick ? ch_numbers[1].Length : 0);
			
			string cd_tick = EvraLor_TickSize.ToString();
			string[] cd_numbers = cd_tick.Split(new Char[] { '.', ',' });
			int cd_digits_count = (cd_numbers[0] != cd_tick ? cd_numbers[1].Length : 0);

			// The server's tick size replaces the chart's when it is larger and has the same
			// number of digits, or has 4 or more digits and exactly one fewer than the chart's.
			// For example, chart 0.00005 and server 0.0001 gives 0.0001. Rows then use the
			// server's spacing.
			if (!ReverseChart) {
				if (cd_digits_count == ch_digits_count || (cd_digits_count >= 4 && cd_digits_count == (ch_digits_count-1))) { if (EvraLor_TickSize > ChartTickSize) { ChartTickSize = EvraLor_TickSize; } } 
			}
		   	
			// Pixel height of one tick row is the panel height divided by the number of ticks in
			// view. With 600 px, a 20-point range and a 0.25 tick, that is 80 rows of 7.5 px; bars
			// are 4 px thinner, 3.5 px, and never less than 2 px.
			float pixel_height = (float)(ChartControl.ActualHeight/(double)((ChartBottom-ChartTop)/ChartTickSize));
			float TickHeight = pixel_height-4f;
			float Y = TickHeight;
			if (Y < 2) { Y = 2; }
		   	
			// Text Format and style
			NinjaTrader.Gui.Tools.SimpleFont ChartTahoma = new NinjaTrader.Gui.Tools.SimpleFont();
			ChartTahoma.Family = new FontFamily("Calibri, Arial");
			// The font is 80% of the row height, capped at MaxFontSize. Text is drawn only when
			// rows are taller than 6 px.
			if (Y*0.8>0) { ChartTahoma.Size = Y*0.8; }
			if (ChartTahoma.Size > MaxFontSize) { ChartTahoma.Size = MaxFontSize; }
			SharpDX.DirectWrite.TextFormat ValueTextFormat = ChartTahoma.ToDirectWriteTextFormat();

			// Data analysis
			float GroupWidth, GroupWidth2;
			float StartX = 0, EndX = 0, ProfileWidth = 0;
			float Group1Width = 0, Group2Width = 0, Group3Width = 0;
			float CellGroup1 = 0, CellGroup2 = 0, CellGroup3 = 0;
			float Cell1Left = 0, Cell1Right = 0, Cell2Left = 0, Cell2Right = 0, Cell3Left = 0, Cell3Right = 0;
			string myprofile;
			DateTime timestart, timeend;
			decimal myprice;
			float deltaprofile_x, deltaprofile_y;

			// cells is the highest cell index in use, not the number of used cells: if cell 1 and
			// cell 3 are set and cell 2 is not_used, cells is 3 and the loop skips cell 2.
			cells = 0;
			if (cell_1_type != cell_types.not_used) 	{ cells = 1; }			
			if (cell_2_type != cell_types.not_used)		{ cells = 2; }
			if (cell_3_type != cell_types.not_used)		{ cells = 3; }
			
			// GroupWidth is the share of the profile width given to cell 1 and GroupWidth2 the
			// share given to cell 2; the last cell takes what is left. Two cells with
			// first_cell_bigger split 2/3 and 1/3. Three cells with last_cell_bigger get 1/4, 1/4
			// and about 1/2, less the 1 px gaps.
			GroupWidth = 1f;
			GroupWidth2 = 1f;
			if (cells == 1) { GroupWidth = 1f; }
			if (cells == 2) { GroupWidth = 0.5f;	if (cell_proportion == cell_proportions.first_cell_bigger) { GroupWidth = 2f/3; } if (cell_proportion == cell_proportions.last_cell_bigger) { GroupWidth = 1f/3; } }
			if (cells == 3) { GroupWidth = 1f/3; GroupWidth2 = 1f/3; if (cell_proportion == cell_proportions.first_cell_bigger) { GroupWidth = 0.5f; GroupWidth2 = 0.25f; } 
				if (cell_proportion == cell_proportions.last_cell_bigger) { GroupWidth = 0.25f; GroupWidth2 = 0.25f; }
				if (cell_proportion == cell_proportions.middle_cell_bigger) { GroupWidth = 0.25f; GroupWidth2 = 0.5f; }
			}			   

   			// Holds Receive_Object for the whole drawing loop so GetData cannot replace profile
   			// rows mid-frame; OnlineObject is taken inside it only for short sections.
   			lock (Receive_Object) 
   			{		
				SharpDX.Direct2D1.Brush VolumeBrush = VolumeNormalColor.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush VolumeBrush2 = VolumeNormalColor.ToDxBrush(RenderTarget);

				foreach(KeyValuePair<string, Dictionary<decimal,MP>> entry in MARKETPROFILE)
				{
					// Keys have the form "yyyy.MM.dd HH:mm;yyyy.MM.dd HH:mm", start then end, as
					// built by ProcessProfileLine; a key that fails to parse skips the profile.
					myprofile = entry.Key;
					timestart=DateTime.MinValue;
					timeend=DateTime.MinValue;
					try {
						string[] myprofile_dates = myprofile.Split(new Char[] { ';' });
						timestart = DateTime.ParseExact(myprofile_dates[0],"yyyy.MM.dd HH:mm",CultureInfo.InvariantCulture);
						timeend = DateTime.ParseExact(myprofile_dates[1],"yyyy.MM.dd HH:mm",CultureInfo.InvariantCulture);
					} catch {}
					if (timestart == DateTime.MinValue || timeend == DateTime.MinValue) { continue; }
					// Profiles ending before the first loaded bar or starting after the last one
					// are skipped; an exception while reading bar times also skips the profile.
					try {
						if (timeend < Bars.GetTime(0)) { continue; }
						if (timestart > Bars.GetTime(ChartBars.Count-1)) { continue; }
					} catch { continue; }
					
					
					// A profile whose end lies beyond the last bar is the one still growing, and
					// only such a profile takes live ticks.
					bool live_profile = false;
					if (timeend > Bars.GetTime(ChartBars.Count-1)) 
					{ 
						live_profile = true;
						// When the live minute has moved past the minute last loaded from the
						// server, the loaded-minute snapshot is dropped; from then on the merge
						// below adds the new minute's ticks on top of stored values instead of
						// replacing server values.
						if (LastClusterTime != "" && CurrentClusterTime != "") 
						{ 
							try {
								DateTime cluster_time = DateTime.ParseExact(CurrentClusterTime,"yyyy.MM.dd HH:mm",CultureInfo.InvariantCulture);
								DateTime last_cluster_time = DateTime.ParseExact(LastClusterTime,"yyyy.MM.dd HH:mm",CultureInfo.InvariantCulture);
								
								if (last_cluster_time < cluster_time)
								{
									lock (OnlineObject) 
		   							{
										LastCluster.Clear(); LastClusterAskData.Clear(); LastClusterBidData.Clear(); 
										LastClusterTime = CurrentClusterTime;
									}
								}
							} catch {}
							
							// Gives the live profile an empty row for each price traded this
							// minute, so prices the server has not reported yet still get drawn
							// once the merge fills them.
							lock (OnlineObject) 
							{
								foreach (KeyValuePair<decimal, bool> kvp in CurrentCluster) 
								{
									if (!MARKETPROFILE[myprofile].ContainsKey(kvp.Key)) { MARKETPROFILE[myprofile][kvp.Key] = new MP { volume = 0, delta = 0, ask = 0, bid = 0 }; }
								}
							}
						}
					}
				
					// With syncing on, the live profile's right edge is pinned to the last bar
					// instead of the profile's nominal end time.
					if (SyncronizeLastProfile && live_profile) { timeend = Bars.GetTime(ChartBars.Count-1); }

					StartX = chartControl.GetXByTime(timestart);
					EndX = chartControl.GetXByTime(timeend);
					
					// Side placements use a fixed strip 200 px wide, or 25% of the panel width
					// when that is smaller; a 600 px panel gives 150 px.
					deltaprofile_x = 200;
					deltaprofile_y = 25;
					if (ChartPanel.W*deltaprofile_y/100d < deltaprofile_x) { deltaprofile_x = (float)(ChartPanel.W*deltaprofile_y/100d); }
					
					// Left and right placements ignore the profile's time span and pin the strip
					// to that panel edge.
					if (MarketProfile_Placement == ProfilePlacements.Left_Side_Profile) { StartX = 0; EndX = deltaprofile_x; }
					else if (MarketProfile_Placement == ProfilePlacements.Right_Side_Profile) { EndX = ChartPanel.W-1; StartX = EndX-deltaprofile_x; }
					// Profiles lying wholly outside the panel horizontally are skipped.
					if (EndX<0 || StartX>ChartPanel.W) { continue; }

					long local_volume_max, local_delta_max, local_ask_max, local_bid_max;
					decimal VAH, VAL, MaxSpot, MinSpot;
					// A profile without a MAXVALUES entry reads as all zeros, and the zero maximum
					// volume below keeps it from being drawn.
					try {
						local_volume_max = MAXVALUES[myprofile].volume;
						local_delta_max = MAXVALUES[myprofile].delta;
						local_ask_max = MAXVALUES[myprofile].ask;
						local_bid_max = MAXVALUES[myprofile].bid;
						VAH = MAXVALUES[myprofile].vah;
						VAL = MAXVALUES[myprofile].val;
						MaxSpot = MAXVALUES[myprofile].local_high;
						MinSpot = MAXVALUES[myprofile].lowest_spot; 
					} 
					catch { local_volume_max=0; local_delta_max=0; local_ask_max=0; local_bid_max=0; VAH=0; VAL=0; MaxSpot=0; MinSpot=0; }

					if (local_volume_max != 0)
					{
						// Finding the longest full-range candle between timestart and timeend to adjust the basis
						int FirstBarIndex = -1;
						int LastBarIndex = -1;
						float newprice = 0;
						decimal deltaprice = 0;
						try {
							FirstBarIndex = ChartBars.GetBarIdxByTime(chartControl, timestart);
							for (; FirstBarIndex < ChartBars.Count && timestart >= ChartBars.GetTimeByBarIdx(chartControl, FirstBarIndex); FirstBarIndex++);
							LastBarIndex = ChartBars.GetBarIdxByTime(chartControl, timeend);
							for (; LastBarIndex > FirstBarIndex && timeend < ChartBars.GetTimeByBarIdx(chartControl, LastBarIndex); LastBarIndex--);
							double CurrentBarHigh = Bars.GetHigh(FirstBarIndex);
							double CurrentBarLow  = Bars.GetLow(FirstBarIndex);
							DateTime CurrentBarHighTime = Bars.GetTime(FirstBarIndex);
							DateTime CurrentBarLowTime  = Bars.GetTime(FirstBarIndex);
					
							for (; FirstBarIndex <= LastBarIndex && FirstBarIndex < ChartBars.Count-1; FirstBarIndex++)
							{
								if (CurrentBarHigh < Bars.GetHigh(FirstBarIndex)) { CurrentBarHigh = Bars.GetHigh(FirstBarIndex); CurrentBarHighTime = Bars.GetTime(FirstBarIndex); }
								if (CurrentBarLow  > Bars.GetLow(FirstBarIndex))  {  CurrentBarLow = Bars.GetLow(FirstBarIndex); CurrentBarLowTime = Bars.GetTime(FirstBarIndex); }
							}
							// In reverse mode every price p is shown as 1/p. This swaps the roles
							// of the extremes and of VAH and VAL, and the sides are swapped so ask
							// becomes bid.
							if (ReverseChart) { 
								decimal old_value;
								old_value = MaxSpot;
								MaxSpot = 1/MinSpot; MinSpot = 1/old_value;
								old_value = VAH;
								VAH = 1/VAL; VAL = 1/old_value;
								local_delta_max = Math.Abs(local_delta_max);
								long backup_value = local_ask_max;
								local_ask_max = local_bid_max; local_bid_max = backup_value;
							}
							// The shift aligns the profile's extreme with the chart's. The high is
							// used unless the low came first, in which case the low is used. If
							// the profile's high is 4510.50 and the chart's is 4508.00, deltaprice
							// is 2.5 points and newprice is the same distance in pixels.
							newprice = chartScale.GetYByValue((double)MaxSpot) - chartScale.GetYByValue(CurrentBarHigh);
							deltaprice = MaxSpot-(decimal)CurrentBarHigh;
							if (CurrentBarLowTime < CurrentBarHighTime) { 
								newprice = chartScale.GetYByValue((double)MinSpot) - chartScale.GetYByValue(CurrentBarLow);
								deltaprice = MinSpot-(decimal)CurrentBarLow;				
							}
							// With automatic adjustment off, the shift comes from ModifyBasis
							// alone. With 4 ticks of 0.25, deltaprice is -1.0, and newprice is the
							// pixel height of 1.0 point measured at the second-to-last bar's high.
							if (!FuturesSpotAdjustment) {
								newprice = 0;
								deltaprice = 0;
								int lastIndex = ChartBars.Count-2;
								deltaprice = -1 * (decimal)TickSize * ModifyBasis;
								newprice = -1 * (chartScale.GetYByValue(Bars.GetHigh(lastIndex) + TickSize*ModifyBasis) - chartScale.GetYByValue(Bars.GetHigh(lastIndex)));
							} else { ModifyBasis = -1 * (int)(deltaprice/(decimal)TickSize); }
						} catch { 
							newprice = 0;
							deltaprice = 0;
						}

						// Cells sit side by side with a 1 px gap. A 300 px profile with two equal
						// cells gives cell 1 from StartX to StartX+150 and cell 2 from StartX+151
						// to EndX.
						ProfileWidth = EndX-StartX;
						if (cells != 0) {
							if (cells == 1) { Cell1Left = StartX; Cell1Right = EndX; }
							else if (cells == 2) { 
								Cell1Left = StartX;
								Cell1Right = StartX + ProfileWidth*GroupWidth;
								Cell2Left = Cell1Right+1;
								Cell2Right = EndX;
							}
							else if (cells == 3) { 
								Cell1Left = StartX; 
								Cell1Right = Cell1Left + ProfileWidth*GroupWidth;
								Cell2Left = Cell1Right + 1;
								Cell2Right = Cell2Left + ProfileWidth*GroupWidth2; 
								Cell3Left = Cell2Right + 1; 
								Cell3Right = EndX;
							}
		
							// GroupNWidth is the bar length at full scale, a cellN_area share of
							// the cell. CellGroupN is the full cell width, which extension lines
							// run out to.
							Group1Width = (float)((Cell1Right-Cell1Left) * cell1_area/100d);
							Group2Width = (float)((Cell2Right-Cell2Left) * cell2_area/100d);
							Group3Width = (float)((Cell3Right-Cell3Left) * cell3_area/100d);
							
							CellGroup1 = (float)(Cell1Right-Cell1Left);
							CellGroup2 = (float)(Cell2Right-Cell2Left);
							CellGroup3 = (float)(Cell3Right-Cell3Left);
							
							foreach(KeyValuePair<decimal, MP> kvp in MARKETPROFILE[myprofile])
							{
								myprice = kvp.Key;
							   	// The visibility test uses the shifted price, p - deltaprice, or
							   	// 1/p - deltaprice in reverse mode, so rows are filtered where
							   	// they are drawn, not where their price lies.
							   	if (!ReverseChart && (myprice - deltaprice < ChartTop || myprice - deltaprice > ChartBottom)) { continue; }
							   	else if (ReverseChart && (1/myprice - deltaprice < ChartTop || 1/myprice - deltaprice > ChartBottom)) { continue; }

								long ask = 0;
								long bid = 0; 
								long prev_volume = 0;
								long prev_delta = 0;

								try {
									prev_volume = MARKETPROFILE[myprofile][myprice].volume;
									prev_delta = MARKETPROFILE[myprofile][myprice].delta;
									ask = MARKETPROFILE[myprofile][myprice].ask;
									bid = MARKETPROFILE[myprofile][myprice].bid;
									
									// Online clusters processing ************************************
									if (live_profile && UseLocalFeedData)
									{
										// Merge rule: stored ask minus the part already loaded for
										// this minute plus the locally counted ask for it. For
										// example, the server row has ask 500 including 40 from
										// the current minute and local ticks give 45, so 500 - 40
										// + 45 = 505, and 45 is remembered. A later frame with 47
										// gives 505 - 45 + 47 = 507.
										long new_ask = ask;
										long new_bid = bid;
										long last_loaded_ask = 0;
										long last_loaded_bid = 0;
										long cluster_ask = 0;
										long cluster_bid = 0;
										lock (OnlineObject) 
		   								{
											if (LastClusterAskData.ContainsKey(myprice)) { last_loaded_ask = LastClusterAskData[myprice]; }
											if (LastClusterBidData.ContainsKey(myprice)) { last_loaded_bid = LastClusterBidData[myprice]; }
											if (ClusterAskData.ContainsKey(myprice)) { cluster_ask = ClusterAskData[myprice]; }
											if (ClusterBidData.ContainsKey(myprice)) { cluster_bid = ClusterBidData[myprice]; }
											
											// After OnMarketData clears its clusters at a minute
											// change, the local count can drop below what was
											// already added; taking the larger value stops the row
											// from shrinking until the snapshot is reset above.
											if (cluster_ask < last_loaded_ask) { cluster_ask = last_loaded_ask; }
											if (cluster_bid < last_loaded_bid) { cluster_bid = last_loaded_bid; }

											new_ask = new_ask - last_loaded_ask + cluster_ask;
											new_bid = new_bid - last_loaded_bid + cluster_bid;
											LastClusterAskData[myprice] = cluster_ask;
											LastClusterBidData[myprice] = cluster_bid;
										}
										
										// Volume and delta are rebuilt from the merged ask and bid
										// and written back, so the next frame starts from these
										// values.
										prev_volume = new_ask + new_bid;
										prev_delta = new_ask - new_bid;
										
										MARKETPROFILE[myprofile][myprice].volume = prev_volume;
										MARKETPROFILE[myprofile][myprice].delta = prev_delta;
										MARKETPROFILE[myprofile][myprice].ask = new_ask;
										MARKETPROFILE[myprofile][myprice].bid = new_bid;

										// The maxima grow to cover merged rows, but this frame
										// keeps scaling by the local maxima read before the loop;
										// the new values apply from the next frame.
										if (prev_volume > MAXVALUES[myprofile].volume) { MAXVALUES[myprofile].volume = prev_volume; }
										if (Math.Abs(prev_delta) > MAXVALUES[myprofile].delta) { MAXVALUES[myprofile].delta = Math.Abs(prev_delta); }
										if (new_ask > MAXVALUES[myprofile].ask) { MAXVALUES[myprofile].ask = Math.Abs(new_ask); }
										if (new_bid > MAXVALUES[myprofile].bid) { MAXVALUES[myprofile].bid = Math.Abs(new_bid); }
										
										if (Math.Abs(new_ask) > Math.Abs(GlobalMaxValues.ask)) { GlobalMaxValues.ask = Math.Abs(new_ask); }
										if (Math.Abs(new_bid) > Math.Abs(GlobalMaxValues.bid)) { GlobalMaxValues.bid = Math.Abs(new_bid); }
										if (Math.Abs(prev_volume) > Math.Abs(GlobalMaxValues.volume)) { GlobalMaxValues.volume = Math.Abs(prev_volume); }
										if (Math.Abs(prev_delta) > Math.Abs(GlobalMaxValues.delta)) { GlobalMaxValues.delta = Math.Abs(prev_delta); }
									}
								}
								catch { 
									prev_volume = 0;
									prev_delta = 0;
									
									ask = 0;
									bid = 0;
								}

								// Zero-volume rows are not drawn, including the empty rows added
								// for live prices until ticks fill them.
								if (prev_volume != 0)
								{
									if (ReverseChart) { 
										myprice = 1/myprice;
										prev_delta = -1*prev_delta;
										long temp_value = ask;
										ask = bid;
										bid = temp_value;
									}
									// Screen position of the row, moved by the same pixel shift
									// that aligns the profile with the bars.
									float PriceY = chartScale.GetYByValue((double)myprice)-newprice;
																									
									// Each cell draws the same row in its own way; the defaults
									// below belong to cell 1 and are replaced for cells 2 and 3.
									for (int cell_int=1; cell_int<=cells; cell_int++)
									{
										cell_types cell_type = cell_1_type;
										float CellWidth = Group1Width;
										// End point for extension lines, 2 px inside the cell
										// edge.
										float CellLine = CellGroup1-2;
										float CellLeft = Cell1Left;
										float CellRight = Cell1Right;
										if (cell_int==2) { cell_type = cell_2_type; CellWidth = Group2Width; CellLine = CellGroup2-2; CellLeft = Cell2Left; CellRight = Cell2Right; }
										else if (cell_int==3) { cell_type = cell_3_type; CellWidth = Group3Width; CellLine = CellGroup3-2; CellLeft = Cell3Left; CellRight = Cell3Right; }
										if (cell_type == cell_types.not_used) { continue; }
										VolumeBrush = VolumeNormalDXColor;
										VolumeBrush2 = VolumeNormalDXColor;
										float BarValue = 0;
										float SecondValue = 0;
										float MaxValue = 0;
										float DisplayWidth = CellWidth;
										float DisplayRight = CellLine;
										float BarX = CellLeft;
										int cell_count = 1;
										bool ValVaHi = false;
										string message_text = prev_volume.ToString();
										// BarValue's sign sets direction: a positive value gives a
										// bar growing right from BarX, and a negative value gives
										// a negative width, placing it to the left of BarX. That
										// is why left-growing variants start at CellRight and
										// negate the value. cell_count 2 adds a second bar
										// overlaid from the same BarX.
										switch (cell_type)
										{
											case cell_types.volume:
											case cell_types.volume_left:
											case cell_types.volume_right:
												BarValue = prev_volume;
												MaxValue = local_volume_max;
												cell_count = 1;
												BarX = CellLeft;
												DisplayWidth = CellWidth;
												DisplayRight = CellLine;
												// A plain volume cell that is the last cell of a
												// right-side profile is anchored on the cell's right
												// edge and grows left, toward the chart.
												if (cells == cell_int && MarketProfile_Placement == ProfilePlacements.Right_Side_Profile && cell_types.volume == cell_type ) { BarX = CellRight; BarValue = -1 * BarValue;}
												if (cell_types.volume_left == cell_type) { BarX = CellRight; BarValue = -1 * BarValue;}
												VolumeBrush = VolumeNormalDXColor;
												// Rows outside VAL..VAH get the darker colour, and
												// rows at POC_Percent of the local maximum or above
												// get the POC colour; with a maximum of 1000 and
												// 85%, 850 and up.
												if (myprice < VAL || myprice > VAH) { VolumeBrush = VolumeValVahDXColor; }
												if ((1.0*prev_volume/local_volume_max) >= (1.0*POC_Percent/100)) { VolumeBrush = VolumePOCDXColor; }
												// When synced, bars scale to the largest row of all
												// profiles. A row that qualifies as POC locally but
												// falls below the threshold against the global
												// maximum gets the local-POC colour. Local maximum
												// 1000, global 2000, row 900: 90% locally, 45%
												// globally.
												if (SyncronizeCharts) { MaxValue = GlobalMaxValues.volume; if ((1.0*prev_volume/local_volume_max) >= (1.0*POC_Percent/100) && (1.0*prev_volume/MaxValue) < (1.0*POC_Percent/100)) { VolumeBrush = VolumeLocalPOCDXColor; } }
												message_text = prev_volume.ToString();
												break;
											case cell_types.delta:
											case cell_types.delta_both_left:
											case cell_types.delta_both_right:
											case cell_types.delta_negative_right:
											case cell_types.delta_negative_left:
											case cell_types.delta_positive_left:
											case cell_types.delta_positive_right:
												// Plain delta grows from the middle of the cell,
												// half the width each way. A 100 px cell gives BarX
												// at left+50, and a delta of -300 against a maximum
												// of 600 with a 90% area draws about 22 px to the
												// left.
												BarValue = prev_delta;
												MaxValue = local_delta_max;
												DisplayWidth = CellWidth/2;
												DisplayRight = CellLine/2;
												BarX = CellLeft+DisplayWidth;
												cell_count = 1;
												message_text = prev_delta.ToString();
												if (prev_delta < 0) { VolumeBrush = DeltaNegativeDXColor; } else { VolumeBrush = DeltaPositiveDXColor; }
												// Variants use the full cell width from one edge.
												// The one-sided ones skip the row for this cell when
												// the delta has the other sign or is zero; this
												// continue moves on to the next cell.
												if (cell_types.delta_both_left == cell_type) { BarValue = -1*Math.Abs(prev_delta); DisplayWidth = CellWidth; DisplayRight = CellLine; BarX = CellRight; }
												if (cell_types.delta_both_right == cell_type) { BarValue = Math.Abs(prev_delta); DisplayWidth = CellWidth; DisplayRight = CellLine; BarX = CellLeft; }
												if (cell_types.delta_negative_left == cell_type) { if(prev_delta >= 0) { continue; } DisplayWidth = CellWidth; DisplayRight = CellLine; BarX = CellRight; }
												if (cell_types.delta_negative_right == cell_type) { if(prev_delta >= 0) { continue; } BarValue = -1*prev_delta; DisplayWidth = CellWidth; DisplayRight = CellLine; BarX = CellLeft; }
												if (cell_types.delta_positive_left == cell_type) { if(prev_delta <= 0) { continue; } BarValue = -1*prev_delta; DisplayWidth = CellWidth; DisplayRight = CellLine; BarX = CellRight; }
												if (cell_types.delta_positive_right == cell_type) { if(prev_delta <= 0) { continue; } DisplayWidth = CellWidth; DisplayRight = CellLine; BarX = CellLeft; }
												break;
											// Ask grows left and bid grows right from the cell
											// centre, both scaled by the larger of the two maxima
											// so the sides compare fairly.
											case cell_types.ask_x_bid: // Ask bar x Bid bar
												BarValue = -1*Math.Abs(ask);
												SecondValue = Math.Abs(bid);
												message_text = Math.Abs(ask).ToString() + " x " + Math.Abs(bid).ToString();
												cell_count = 2;
												MaxValue = ((local_ask_max > local_bid_max) ? local_ask_max : local_bid_max);
												DisplayWidth = CellWidth/2;
												DisplayRight = CellLine/2;
												BarX = CellLeft+DisplayWidth;
												VolumeBrush = AskDXColor;
												VolumeBrush2 = BidDXColor;
												break;
											case cell_types.bid_x_ask: // Bid bar x Ask bar
												BarValue = -1*Math.Abs(bid);
												SecondValue = Math.Abs(ask);
												message_text = Math.Abs(bid).ToString() + " x " + Math.Abs(ask).ToString();
												cell_count = 2;
												MaxValue = ((local_ask_max > local_bid_max) ? local_ask_max : local_bid_max);
												DisplayWidth = CellWidth/2;
												DisplayRight = CellLine/2;
												BarX = CellLeft+DisplayWidth;
												VolumeBrush = BidDXColor;
												VolumeBrush2 = AskDXColor;
												break;
											// Single-side bars anchored at the right edge that
											// grow left.
											case cell_types.ask_left:
											case cell_types.bid_left:
												BarValue = -1*(cell_type==cell_types.ask_left ? ask : bid);
												message_text = Math.Abs(BarValue).ToString();
												cell_count = 1;
												MaxValue = ((local_ask_max > local_bid_max) ? local_ask_max : local_bid_max);
												DisplayWidth = CellWidth;
												DisplayRight = CellLine/2;
												BarX = CellRight;
												VolumeBrush = (cell_type==cell_types.ask_left ? AskDXColor : BidDXColor);
												break;
											case cell_types.ask_right:
											case cell_types.bid_right:
												BarValue = (cell_type==cell_types.ask_right ? ask : bid);
												message_text = Math.Abs(BarValue).ToString();
												cell_count = 1;
												MaxValue = ((local_ask_max > local_bid_max) ? local_ask_max : local_bid_max);
												DisplayWidth = CellWidth;
												DisplayRight = CellLine;
												BarX = CellLeft;
												VolumeBrush = (cell_type==cell_types.ask_right ? AskDXColor : BidDXColor);
												break;
											// Shows only the larger side, coloured by which side
											// it is; on a tie, bid wins.
											case cell_types.ask_or_bid_left:
												BarValue = -1*(ask > bid ? ask : bid);
												message_text = Math.Abs(BarValue).ToString();
												cell_count = 1;
												MaxValue = ((local_ask_max > local_bid_max) ? local_ask_max : local_bid_max);
												DisplayWidth = CellWidth;
												DisplayRight = CellLine;
												BarX = CellRight;
												VolumeBrush = (ask > bid ? AskDXColor : BidDXColor);
												break;
											case cell_types.ask_or_bid_right:
												BarValue = (ask > bid ? ask : bid);
												message_text = Math.Abs(BarValue).ToString();
												cell_count = 1;
												MaxValue = ((local_ask_max > local_bid_max) ? local_ask_max : local_bid_max);
												DisplayWidth = CellWidth;
												DisplayRight = CellLine;
												BarX = CellLeft;
												VolumeBrush = (ask > bid ? AskDXColor : BidDXColor);
												break;
											// The volume bar with the larger side overlaid in its
											// colour; the text reads volume, then "A" or "B", then
											// that side's value.
											case cell_types.ask_bid_over_volume_left:
											case cell_types.ask_bid_over_volume_right:
												BarValue = prev_volume;
												SecondValue = (ask > bid ? ask : bid);
												message_text = Math.Abs(prev_volume).ToString() + " " + (ask > bid ? "A " : "B ") + SecondValue.ToString();
												MaxValue = local_volume_max;
												cell_count = 2;
												DisplayWidth = CellWidth;
												DisplayRight = CellLine;
												BarX = CellLeft;
												if (cell_type==cell_types.ask_bid_over_volume_left) { BarValue = -1*BarValue; SecondValue = -1*SecondValue; BarX = CellRight; }
												VolumeBrush = VolumeNormalDXColor;
												if (myprice < VAL || myprice > VAH) { VolumeBrush = VolumeValVahDXColor; }
												if ((1.0*prev_volume/local_volume_max) >= (1.0*POC_Percent/100)) { VolumeBrush = VolumePOCDXColor; }
												VolumeBrush2 = (ask > bid ? AskDXColor : BidDXColor);
												break;
											// The volume bar with the absolute delta overlaid,
											// coloured by delta's sign; the text shows volume and
											// signed delta.
											case cell_types.delta_over_volume_left:
											case cell_types.delta_over_volume_right:
												BarValue = prev_volume;
												SecondValue = Math.Abs(prev_delta);
												message_text = prev_volume.ToString() + "  " + prev_delta.ToString();
												MaxValue = local_volume_max;
												cell_count = 2;
												DisplayWidth = CellWidth;
												DisplayRight = CellLine;
												BarX = CellLeft;
												if (cell_type==cell_types.delta_over_volume_left) { BarValue = -1*BarValue; SecondValue = -1*SecondValue; BarX = CellRight; }
												VolumeBrush = VolumeNormalDXColor;
												if (myprice < VAL || myprice > VAH) { VolumeBrush = VolumeValVahDXColor; }
												if ((1.0*prev_volume/local_volume_max) >= (1.0*POC_Percent/100)) { VolumeBrush = VolumePOCDXColor; }
												if (prev_delta < 0) { VolumeBrush2 = DeltaNegativeDXColor; } else { VolumeBrush2 = DeltaPositiveDXColor; }
												break;
											default:
												continue;
										}
							
										// Flags VAL, VAH and the row equal to the largest volume
										// (the POC) for extension lines.
										if (myprice == VAL || myprice == VAH || prev_volume == local_volume_max) { ValVaHi = true; }
										
										// Length is value × full-scale width ÷ maximum: 400 × 90
										// px ÷ 1000 gives a 36 px bar.
										float bar_length = BarValue * DisplayWidth / MaxValue;
										RenderTarget.FillRectangle(new SharpDX.RectangleF(BarX, PriceY-Y/2-0.5f, bar_length, Y+0.5f), VolumeBrush);
		
										// Extension lines run from the bar end to the cell edge on
										// the bar's side, in the POC colour for the largest row
										// and the normal colour otherwise; the second bar's line
										// is 1 px instead of 2.
										if (ExtendVALVAHPOC && ValVaHi) { RenderTarget.DrawLine(new SharpDX.Vector2(BarX+bar_length, PriceY), new SharpDX.Vector2(BarX+DisplayRight*(BarValue>0 ? 1 : -1), PriceY), (prev_volume==local_volume_max ? VolumePOCDXColor : VolumeNormalDXColor), 2, LinestrokeStyle); }
										
										if (cell_count == 2) {
											bar_length = SecondValue * DisplayWidth / MaxValue;
											RenderTarget.FillRectangle(new SharpDX.RectangleF(BarX, PriceY-Y/2-0.5f, bar_length, Y+0.5f), VolumeBrush2);
											if (ExtendVALVAHPOC && ValVaHi) { RenderTarget.DrawLine(new SharpDX.Vector2(BarX+bar_length, PriceY), new SharpDX.Vector2(BarX+DisplayRight*(SecondValue>0 ? 1 : -1), PriceY), (prev_volume==local_volume_max ? VolumePOCDXColor : VolumeNormalDXColor), 1, LinestrokeStyle); }
										}
										// FormattedText only measures the label, padded by 20%.
										// Labels sit right of BarX for right-growing bars and left
										// of it for left-growing ones; a zero BarValue draws no
										// text.
										if (Y > 6 && TextOverlay && MaxFontSize > 0) {
											FormattedText FormattedTextMaker = new FormattedText(message_text.ToString(), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, ChartTahoma.Typeface, ChartTahoma.Size, new SolidColorBrush(Colors.Black), VisualTreeHelper.GetDpi(chartControl).PixelsPerDip);
											float FormattedTextMakerWidth = (float)FormattedTextMaker.Width * 1.2f;
											float FormattedTextMakerHeight= (float)FormattedTextMaker.Height * 1.2f;
											if (BarValue > 0) { RenderTarget.DrawText(message_text.ToString(), ValueTextFormat, new SharpDX.RectangleF(BarX+2f, PriceY-FormattedTextMakerHeight/2-0.5f, FormattedTextMakerWidth, FormattedTextMakerHeight), VolumeTextNormalDXColor); }
											else if (BarValue < 0) { RenderTarget.DrawText(message_text.ToString(), ValueTextFormat, new SharpDX.RectangleF(BarX-4f-FormattedTextMakerWidth, PriceY-FormattedTextMakerHeight/2-0.5f, FormattedTextMakerWidth, FormattedTextMakerHeight), VolumeTextNormalDXColor); }
										}
									}
								}
							}
						}
					}
				}	

				// Releases the two working brushes made before the loop.
				VolumeBrush.Dispose();
				VolumeBrush2.Dispose();
			}
		
			// Releases the per-frame brushes and text format so a new set can be built next frame.
			VolumeNormalDXColor.Dispose();
			VolumeValVahDXColor.Dispose();
			VolumePOCDXColor.Dispose();
			VolumeLocalPOCDXColor.Dispose();
			VolumeTextNormalDXColor.Dispose();
			DeltaPositiveDXColor.Dispose();
			DeltaNegativeDXColor.Dispose();
			AskDXColor.Dispose();
			BidDXColor.Dispose();
			ValueTextFormat.Dispose();
		}
		
		/// <summary>
		/// Minutes per chart bar, sent as the query's timeframe and used to size the default custom
		/// region. Minute charts give their value, daily 1440, weekly 10080, and anything else 60,
		/// though SetData refuses other bar types before a query is sent.
		/// </summary>
		protected int Period()
		{
			int period_in_minutes = 60;
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute) { period_in_minutes = Bars.BarsPeriod.Value; }
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day) { period_in_minutes = 1440; }
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week) { period_in_minutes = 10080; }
			return period_in_minutes;
		}
		
		/// <summary>
		/// Decides what to request and starts Send_Query without awaiting it. A set ChartFutures
		/// choice replaces AUTO with a fixed instrument code; the chart's own master instrument
		/// name is always sent as the symbol.
		/// </summary>
		protected async System.Threading.Tasks.Task SetData(bool CancelPreviousRequests=false)
		{
			// Only one request runs at a time unless the caller asks to cancel earlier ones.
			if (query_in_progress && !CancelPreviousRequests) { return; }

			string NT_instrument = "AUTO";
			if (NinjaTraderInstrument != ChartFutures.AUTO) 
			{
				switch (NinjaTraderInstrument)
				{
					case  ChartFutures.AUDUSD__6A:		NT_instrument = "6A"; break;
					case  ChartFutures.GBPUSD__6B:		NT_instrument = "6B"; break;
					case  ChartFutures.USDCAD__6C:		NT_instrument = "6C"; break;
					case  ChartFutures.EURUSD__6E:		NT_instrument = "6E"; break;
					case  ChartFutures.USDJPY__6J:		NT_instrument = "6J"; break;
					case  ChartFutures.USDCHF__6S:		NT_instrument = "6S"; break;
					case  ChartFutures.NZDUSD__6N:		NT_instrument = "6N"; break;
					case  ChartFutures.USDMXN__6M:		NT_instrument = "6M"; break;
					case  ChartFutures.GC__XAUUSD_Gold:		NT_instrument = "GC"; break;
					case  ChartFutures.CL__Crude_Oil:			NT_instrument = "CL"; break;
					case  ChartFutures.ES__SP500:		NT_instrument = "ES"; break;
					case  ChartFutures.NQ__Nasdaq100:		NT_instrument = "NQ"; break;
					case  ChartFutures.MNQ__Micro_Nasdaq:		NT_instrument = "MNQ"; break;
					case  ChartFutures.YM__Dow_Jones_US30:		NT_instrument = "YM"; break;
					case  ChartFutures.FDAX__Dax40:		NT_instrument = "FDAX"; break;
					case  ChartFutures.RTY__Russel_2000:		NT_instrument = "RTY"; break;
					case  ChartFutures.BRN__Brent_Oil:		NT_instrument = "BRN"; break;
					case  ChartFutures.NG__Natural__Gas:			NT_instrument = "NG"; break;
					case  ChartFutures.SI__XAGUSD_Silver:			NT_instrument = "SI"; break;
					case  ChartFutures.DX__Dollar_Index:		NT_instrument = "DX"; break;
					case  ChartFutures.FESX__Euro_Stoxx50:		NT_instrument = "FESX"; break;
					case  ChartFutures.ZB__US_Bonds:			NT_instrument = "ZB"; break;
					case  ChartFutures.HG__Copper:			NT_instrument = "HG"; break;
					case  ChartFutures.ZW__Wheat:			NT_instrument = "ZW"; break;
					case  ChartFutures.WIN__iBovespa:			NT_instrument = "WIN"; break;
					case  ChartFutures.WDO__USDBRL:			NT_instrument = "WDO"; break;
					case  ChartFutures.BTCUSDT__Bitcoin:			NT_instrument = "BTC"; break;
					case  ChartFutures.ETHUSDT__Etherium:			NT_instrument = "ETH"; break;
					case  ChartFutures.ADAUSDT__Cardano:			NT_instrument = "ADAUSD"; break;
					case  ChartFutures.APEUSDT__ApeCoin:			NT_instrument = "APEUSD"; break;
					case  ChartFutures.AVAXUSDT__Avalanche:			NT_instrument = "AVAXUSD"; break;
					case  ChartFutures.BNBUSDT__Binance_Coin:			NT_instrument = "BNBUSD"; break;
					case  ChartFutures.DOTUSDT__Polkadot:			NT_instrument = "DOTUSD"; break;
					case  ChartFutures.FTMUSDT__Fantom:			NT_instrument = "FTMUSD"; break;
					case  ChartFutures.GMTUSDT__Green_Metaverse:			NT_instrument = "GMTUSD"; break;
					case  ChartFutures.LINKUSDT__ChainLink:			NT_instrument = "LINKUSD"; break;
					case  ChartFutures.LITUSDT__Litentry:			NT_instrument = "LITUSD"; break;
					case  ChartFutures.LTCUSDT__LiteCoin:			NT_instrument = "LTCUSD"; break;
					case  ChartFutures.NEARUSDT__Near_Protocol:			NT_instrument = "NEARUSD"; break;
					case  ChartFutures.PEOPLEUSDT_ConstitutionDAO:			NT_instrument = "PEOPLEUSD"; break;
					case  ChartFutures.SOLUSDT__Solana:			NT_instrument = "SOLUSD"; break;
					case  ChartFutures.TRXUSDT__Tron:			NT_instrument = "TRXUSD"; break;
					case  ChartFutures.WAVESUSDT__Waves:			NT_instrument = "WAVESUSD"; break;
					case  ChartFutures.XRPUSDT__Ripples:			NT_instrument = "XRPUSD"; break;
					default:	NT_instrument = "AUTO"; break;
				}
			}
			NT_instrument = NT_instrument.ToUpper();
			
			// The user's current time in NinjaTrader's application time zone, in the same text
			// form the server uses for profile times.
			string current_NinjaTrader_Time = NinjaTrader.Core.Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");
			
			string symbol = Instrument.MasterInstrument.Name;
			
			// Profiles are requested only for minute, daily and weekly charts; other bar types
			// print a message on every attempt and send nothing.
			if (Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Minute && 
				Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Day && 
				Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Week)
			{ Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString()); return; }

			// An amount of 0, from "None" in the panel, sends no query; nothing is requested until
			// the amount changes.
			if (Amount_of_Profile > 0) { Send_Query(symbol, Period(), current_NinjaTrader_Time, NT_instrument, last_loaded); }
		}
		
		/// <summary>
		/// Builds the GET query string from the chart and profile settings, fetches the response
		/// and hands the text to GetData. A response starting with "alert" triggers one
		/// authorization refresh and one retry. Any exception gives an empty result.
		/// </summary>
		private async System.Threading.Tasks.Task Send_Query(string symbol, int period, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{
			string VPS = "marketdata.example";
			string file_php = "/mt4/global_profile.php";

			if (Amount_of_Profile == 0) { return; }
			
			// DaysAgo shifts only daily and session-based periods; weekly, previous-weeks,
			// per-contract and custom periods always send 0.
			int daysago = 0;
			if (MarketProfile_Period != IndicatorBuildPeriods.Weekly && MarketProfile_Period != IndicatorBuildPeriods.Custom_Period && 
				MarketProfile_Period != IndicatorBuildPeriods.per_Contract && MarketProfile_Period != IndicatorBuildPeriods.Previous_Weeks && DaysAgo>0) { daysago = DaysAgo; }
			int amount = Amount_of_Profile;
			// Left and right placements draw a single profile, so only one is requested.
			if (MarketProfile_Placement == ProfilePlacements.Left_Side_Profile || MarketProfile_Placement == ProfilePlacements.Right_Side_Profile) { amount = 1; }
			
			// The period is sent as its enum integer value.
			string PeriodInt = (((int)MarketProfile_Period).ToString());
			string FilePath = "?symbol=" + symbol.ToString() + "&timeframe=" + period.ToString() + "&usertime=" + timecurrent_in_NT.ToString() + "&lastopen=&instrument=" + chartinstrument.ToString() + "&lastloaded=&static=" + PeriodInt + "&amount=" + amount.ToString() + "&mtgmt=AUTO&premium=5.0&ver=5.2&daysago=" + daysago.ToString() + "&company=NinjaTrader%20Indicators";
			// For a custom period (enum value 0), the range is sent earliest time first however
			// the region was dragged: a start after the end is sent swapped.
			if ((int)MarketProfile_Period == 0 && Custom_Start_Time != DateTime.MinValue) { if (Custom_Start_Time < Custom_End_Time) { FilePath = FilePath + "&customstart=" + Custom_Start_Time.ToString("yyyy.MM.dd HH:mm") + "&customend=" + Custom_End_Time.ToString("yyyy.MM.dd HH:mm"); } else { FilePath = FilePath + "&customstart=" + Custom_End_Time.ToString("yyyy.MM.dd HH:mm") + "&customend=" + Custom_Start_Time.ToString("yyyy.MM.dd HH:mm"); } }
			string _Data = "";

			// Set before the first await and cleared once the text is stored, which keeps SetData
			// from starting overlapping queries.
			query_in_progress = true;
			string myquery = "https://" + VPS + file_php + FilePath;
    		try {
    			// Cancels any request still pending on the shared client before sending the new
    			// one.
    			Client.CancelPendingRequests();
				HttpResponseMessage response = await Client.GetAsync(myquery); 
				if (response.IsSuccessStatusCode) 
				{
					string _response = await response.Content.ReadAsStringAsync();
					_Data = _response.ToString();

					// An "alert" body marks an authorization problem. A body shorter than five
					// characters makes Substring throw, and the catch then leaves no data.
					if (_Data.Substring(0,5).ToLower()=="alert") { // authorization error
						await RefreshAuthorization();
						response = await Client.GetAsync(myquery);
    					if (response.IsSuccessStatusCode) 
    					{
							_response = await response.Content.ReadAsStringAsync();
							_Data = _response.ToString();
						}
					}
				}
			} catch { _Data = ""; }
			
			// The text is handed over under Receive_Object and parsed at once by GetData.
			lock (Receive_Object) { Received_Data = _Data; }
			query_in_progress = false;
			GetData();
		}
		
		/// <summary>
		/// Parses Received_Data. The first line is a space-separated header with the instrument
		/// name as the second token and the tick size as the fourth, plus a bracketed number read
		/// once into GMT. Each later line goes to ProcessProfileLine. Received_Data is emptied
		/// afterwards.
		/// </summary>
		protected async System.Threading.Tasks.Task GetData() 
		{
			if (Received_Data == "") { return; }
			string _Data = "";
			
			lock (Receive_Object) 
			{
				_Data = Received_Data;
				try {
					// An "alert" response sets got_access_denied, which also stops OnMarketData
					// from collecting ticks. The first normal response after that clears the flag
					// and refreshes authorization.
					if (_Data.Substring(0,5).ToLower()=="alert") { // authorization error
						got_access_denied = true;
					} else if (got_access_denied) 
					{
						got_access_denied = false; // authorization restored
						RefreshAuthorization();
					}
					
					string[] file_rows = _Data.Split(new string[] { "\n" }, StringSplitOptions.None);			
					int linesCount = file_rows.Count();

					if (linesCount > 0) {
						try {
							string[] EvraLor_Settings = file_rows[0].TrimStart(' ').Split(new string[] { " " }, StringSplitOptions.None);
							EvraLor_Instrument = EvraLor_Settings[1];
							EvraLor_TickSize = ToDecimal(EvraLor_Settings[3]);
							// GMT is read from the text between the first '[' and the first ']'
							// and only once, since GMT_SET is never cleared.
							if (file_rows[0].Length > 5 && !GMT_SET)  { int first_bracket = file_rows[0].IndexOf('['); int last_bracket = file_rows[0].IndexOf(']');
								if (first_bracket>0 && last_bracket>0) { GMT = Convert.ToInt32(file_rows[0].Substring(first_bracket+1,last_bracket-first_bracket-1)); GMT_SET = true; }
							}
						} catch {}
					}
					
					// The header is skipped; every following line, including empty ones, goes to
					// ProcessProfileLine, which ignores lines it cannot parse.
					for (int i = 1; i < linesCount && linesCount>1; i++)  { ProcessProfileLine(file_rows[i]); }
				} catch {}
				
				// Emptied under the lock so a repeated call finds nothing to parse.
				Received_Data = "";			
			}

			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Seconds between fetches.
		/// </summary>
		private int UpdateFreq = 15;
		/// <summary>
		/// Time of the next allowed fetch; MinValue lets the first timer tick fetch at once, and
		/// DefaultValues sets it to now for the same reason.
		/// </summary>
		private DateTime myUpdateTime = DateTime.MinValue;
		private DateTime last_loaded = DateTime.MinValue;
		private string NinjaTrader_GMT = "AUTO";
		private Hashtable AlertTrigger = new Hashtable();
		private Hashtable PlayAlert = new Hashtable();
		private string EvraLor_Instrument = "";
		/// <summary>
		/// Guards Received_Data, MARKETPROFILE and MAXVALUES across the network task, the timer and
		/// the render pass.
		/// </summary>
		private object Receive_Object = new object();
		private string Received_Data = "";
		private string evralor_client = "CDPP0000";
		/// <summary>
		/// Starts true, so OnMarketData ignores ticks until a response without "alert" has been
		/// parsed.
		/// </summary>
		private bool got_access_denied = true;
		private DateTime prevtime;
		private bool new_online_data = false;
		/// <summary>
		/// One client shared by all requests of this instance, so CancelPendingRequests in
		/// Send_Query can cancel older requests.
		/// </summary>
		private System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient();
		/// <summary>
		/// Bounds of the custom period, copied from the chart region's anchors; MinValue means no
		/// range is set.
		/// </summary>
		private DateTime Custom_Start_Time = DateTime.MinValue;
		private DateTime Custom_End_Time = DateTime.MinValue;
		private DateTime GUICloseTime = DateTime.MinValue;
		/// <summary>
		/// -1 means not chosen yet; MaxProfiles_Calculation then falls back to Number_of_Profiles
		/// or 1.
		/// </summary>
		private int Amount_of_Profiles = -1;
		/// <summary>
		/// Profile key ("start;end" times) mapped to a price-to-row dictionary; filled by
		/// ProcessProfileLine and updated by OnRender's live merge.
		/// </summary>
		private Dictionary<string, Dictionary<decimal,MP>> MARKETPROFILE = new Dictionary<string, Dictionary<decimal, MP>>();
		/// <summary>
		/// Per-profile maxima, value area and price range; GlobalMaxValues holds the largest values
		/// over all profiles for synced scaling.
		/// </summary>
		private Dictionary<string, MaxValues> MAXVALUES = new Dictionary<string, MaxValues>();
		private MaxValues GlobalMaxValues = new MaxValues();

		private ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
		private IndicatorBuildPeriods MarketProfile_Period = IndicatorBuildPeriods.Daily;

		private bool skip_first_record = true;

		/// <summary>
		/// Guards the cluster collections shared by OnMarketData, ProcessProfileLine and OnRender.
		/// </summary>
		private object OnlineObject = new object();
		/// <summary>
		/// Minute of the last "*" cluster line from the server, whose ask and bid are already
		/// inside the loaded profile rows.
		/// </summary>
		private string LastClusterTime = "";
		/// <summary>
		/// Prices traded in the current minute; the bool values carry nothing, and the dictionary
		/// is used as a sorted set.
		/// </summary>
		private SortedDictionary<decimal, bool> CurrentCluster = new SortedDictionary<decimal, bool>();
		private Dictionary<decimal, long> ClusterAskData = new Dictionary<decimal, long>();
		private Dictionary<decimal, long> ClusterBidData = new Dictionary<decimal,long>();
		private string CurrentClusterTime = "";
		/// <summary>
		/// Per-price ask and bid already included in the loaded profile for LastClusterTime;
		/// OnRender subtracts them before adding local counts.
		/// </summary>
		private SortedDictionary<decimal, bool> LastCluster = new SortedDictionary<decimal, bool>();
		private Dictionary<decimal, long> LastClusterAskData = new Dictionary<decimal, long>();
		private Dictionary<decimal, long> LastClusterBidData = new Dictionary<decimal, long>();

		#region Parameters
		/// <summary>
		/// Each public property wraps a private field, so the GUI handlers and the property grid
		/// change the same value. NinjaScriptProperty makes this value part of the indicator's
		/// parameter set.
		/// </summary>
		[NinjaScriptProperty]
		[Display(Name="Profile Build Period", ResourceType = typeof(Custom.Resource), Order=1, GroupName="1.Parameters")]
		public NinjaTrader.NinjaScript.AddOns.EvraLorTools.IndicatorBuildPeriods MarketProfile_Period_Value
		{ get { return MarketProfile_Period; } set { MarketProfile_Period = value; } }
	
		[Display(Name="Profile Placement", ResourceType = typeof(Custom.Resource), Order=2, GroupName="1.Parameters")]
		public NinjaTrader.NinjaScript.AddOns.EvraLorTools.ProfilePlacements MarketProfile_Placement_Value
		{ get { return MarketProfile_Placement; } set { MarketProfile_Placement = value; } }

		[Display(Name="Profile Type", ResourceType = typeof(Custom.Resource), Order=3, GroupName="1.Parameters")]
		public NinjaTrader.NinjaScript.AddOns.EvraLorTools.ProfileTypes MarketProfile_Type_Value
		{ get { return MarketProfile_Type; } set { MarketProfile_Type = value; } }
	
		/// <summary>
		/// -1 is automatic; see MaxProfiles_Calculation for how the count is capped.
		/// </summary>
		[Range(-1, 120), Display(Name="Amount of Profiles (-1 is Auto)", Order=4, GroupName="1.Parameters")]
		public int Number_of_Profiles { get; set; }

		[Range(0, 1000), Display(Name="Days Ago (to get far history)", Order=5, GroupName="1.Parameters")]
		public int DaysAgo { get; set; }
		
		[Display(Name="Display Indicator GUI", Order=7, GroupName="1.Parameters")]
		public bool GUI { get; set; }
		
		[Display(Name="Display Advanced GUI", Order=8, GroupName="1.Parameters")]
		public bool AdvancedGUI { get; set; }

		[Display(Name="Instrument as Data Source", Order=9, GroupName="1.Parameters")]
		public NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures NinjaTraderInstrument_Value
		{ get { return NinjaTraderInstrument; } set { NinjaTraderInstrument = value; } }

		/// <summary>
		/// Shows every price as its reciprocal and swaps ask with bid.
		/// </summary>
		[Display(Name="Reverse Data (for forex pairs)", Order=10, GroupName="1.Parameters")]
		public bool ReverseChart { get; set; }
		
		/// <summary>
		/// When on, OnRender measures the offset between profile and bars and stores it in
		/// ModifyBasis; when off, ModifyBasis is applied as entered.
		/// </summary>
		[Display(Name="[Expert] Spot/Merge Auto Adjustment", Order=11, GroupName="1.Parameters")]
		public bool FuturesSpotAdjustment { get; set; }

		/// <summary>
		/// Read as ticks by OnRender, which multiplies it by TickSize.
		/// </summary>
		[Display(Name="[Expert] Manual Spot Shift in points", Order=12, GroupName="1.Parameters")]
		public int ModifyBasis { get; set; }
		#endregion Parameters
		
		#region Settings
		[Display(Name="Extend Line VAL/VAH/POC", Order=0, GroupName="2.Settings")]
		public bool ExtendVALVAHPOC { get; set; }

		/// <summary>
		/// Higher values make the profile more transparent; 100 makes it invisible.
		/// </summary>
		[Range(0, 100), Display(Name="Profile Opacity [0-100]", Order=1, GroupName="2.Settings")]
		public int VolumeProfileOpacity { get; set; }
		
		[Range(1, 100), Display(Name="Value Area % [1-100]", Order=2, GroupName="2.Settings")]
		public int ValueAreaPercent { get; set; }

		[Range(1, 100), Display(Name="Mark POC levels % [1-100]", Order=3, GroupName="2.Settings")]
		public int POC_Percent { get; set; }

		[Display(Name="Draw values on profile", Order=4, GroupName="2.Settings")]
		public bool TextOverlay { get; set; }

		/// <summary>
		/// Only caps the size; the row height also limits it, and text is hidden when rows are 6 px
		/// or less.
		/// </summary>
		[Range(8, 100), Display(Name="Max Font Size [min 8]", Order=5, GroupName="2.Settings")]
		public int MaxFontSize { get; set; }

		/// <summary>
		/// Scales all profiles against the largest row of any profile, so their lengths compare
		/// across days.
		/// </summary>
		[Display(Name="Syncronize Profiles to max value", Order=6, GroupName="2.Settings")]
		public bool SyncronizeCharts { get; set; }
		
		[Display(Name="Sync last profile with chart", Order=7, GroupName="2.Settings")]
		public bool SyncronizeLastChart { get; set; }

		/// <summary>
		/// When on, the live profile is merged with ticks from the chart's own data feed.
		/// </summary>
		[Display(Name="Use Native Futures Feed", Order=8, GroupName="2.Settings")]
		public bool UseLocalFeedData { get; set; }
		#endregion Settings

		#region Profile
		/// <summary>
		/// Share of each cell's width a full-scale bar may fill.
		/// </summary>
		[Range(1, 100), Display(Name="1st cell, % of area to draw profile", Order=1, GroupName="3.Profile")]
		public int cell1_area { get; set; }

		[Range(1, 100), Display(Name="2nd cell, % of area to draw profile", Order=2, GroupName="3.Profile")]
		public int cell2_area { get; set; }
		
		[Range(1, 100), Display(Name="3rd cell, % of area to draw profile", Order=3, GroupName="3.Profile")]
		public int cell3_area { get; set; }
		#endregion Profile

		#region Custom Profile
		/// <summary>
		/// Used only through the "Custom Type" entry, which exists once any of the three custom
		/// cells is set.
		/// </summary>
		[Display(Name="1st cell, profile Type", ResourceType = typeof(Custom.Resource), Order=1, GroupName="4.Custom Profile")]
		public NinjaTrader.NinjaScript.AddOns.EvraLorTools.cell_types custom_cell_1_type_value
		{ get { return custom_cell_1_type; } set { custom_cell_1_type = value; } }

		[Display(Name="2nd cell, profile Type", ResourceType = typeof(Custom.Resource), Order=2, GroupName="4.Custom Profile")]
		public NinjaTrader.NinjaScript.AddOns.EvraLorTools.cell_types custom_cell_2_type_value
		{ get { return custom_cell_2_type; } set { custom_cell_2_type = value; } }

		[Display(Name="3rd cell, profile Type", ResourceType = typeof(Custom.Resource), Order=3, GroupName="4.Custom Profile")]
		public NinjaTrader.NinjaScript.AddOns.EvraLorTools.cell_types custom_cell_3_type_value
		{ get { return custom_cell_3_type; } set { custom_cell_3_type = value; } }
		
		[Display(Name="Cells proportions", ResourceType = typeof(Custom.Resource), Order=4, GroupName="4.Custom Profile")]
		public NinjaTrader.NinjaScript.AddOns.EvraLorTools.cell_proportions custom_cell_proportion_value
		{ get { return custom_cell_proportion; } set { custom_cell_proportion = value; } }
		#endregion Custom Profile

		#region Custom Range Visualization
		/// <summary>
		/// WPF brushes are not XML-serialized directly; the hidden string property next to it
		/// stores the brush as text through Serialize so it survives saving and loading.
		/// </summary>
		[Display(Name="Custom Range Borders", Order = 1, GroupName = "5.Custom Range Visualization")]
		[XmlIgnore]
		public Brush CustomRegionBorder_Set
		{
			get { return CustomRegionBorder;}
			set { CustomRegionBorder = value; }
		}
		[Browsable(false)]
		public string CustomRegionBorderSerializable
		{
			get { return Serialize.BrushToString(CustomRegionBorder); }
			set { CustomRegionBorder = Serialize.StringToBrush(value); }
		}
		
		
		[Display(Name="Custom Range Fill", Order = 2, GroupName = "5.Custom Range Visualization")]
		[XmlIgnore]
		public Brush CustomRegionFill_Set
		{
			get { return CustomRegionFill;}
			set { CustomRegionFill = value; }
		}
		[Browsable(false)]
		public string CustomRegionFillSerializable
		{
			get { return Serialize.BrushToString(CustomRegionFill); }
			set { CustomRegionFill = Serialize.StringToBrush(value); }
		}
		
		/// <summary>
		/// Width of the dashed outline drawn around the custom-period region.
		/// </summary>
		[Display(Name="Custom Range Border Width", Order = 3, GroupName = "5.Custom Range Visualization")]
		public float CustomRegionStrokeWidth { get; set; }

		/// <summary>
		/// Fill opacity passed when the custom region is drawn.
		/// </summary>
		[Range(1, 100), Display(Name="Custom Range Fill Opacity", Order=4, GroupName="5.Custom Range Visualization")]
		public int CustomAreaOpacity { get; set; }
		#endregion Custom Range Visualization
		
		#region Profile Colors
		/// <summary>
		/// Each colour follows the same pattern: a visible Brush property and a hidden string twin
		/// used for serialization.
		/// </summary>
		[Display(Name="Volume Profile Normal Color", Order=1, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush VolumeNormalColor_Set
		{ get { return VolumeNormalColor; } set { VolumeNormalColor = value; } }
		[Browsable(false)]
		public string VolumeNormalColorSerializable
		{ get { return Serialize.BrushToString(VolumeNormalColor); } set { VolumeNormalColor = Serialize.StringToBrush(value); } }		
		
		[Display(Name="Volume Profile out VAH/VAL", Order=2, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush VolumeValVahColor_Set
		{ get { return VolumeValVahColor; } set { VolumeValVahColor = value; } }
		[Browsable(false)]
		public string VolumeValVahColorSerializable
		{ get { return Serialize.BrushToString(VolumeValVahColor); } set { VolumeValVahColor = Serialize.StringToBrush(value); } }

		[Display(Name="Volume Profile POC Color", Order=3, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush VolumePOCColor_Set
		{ get { return VolumePOCColor; } set { VolumePOCColor = value; } }
		[Browsable(false)]
		public string VolumePOCColorSerializable
		{ get { return Serialize.BrushToString(VolumePOCColor); } set { VolumePOCColor = Serialize.StringToBrush(value); } }

		[Display(Name="Volume Profile local POC (for syncronized profiles)", Order=4, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush VolumeLocalPOCColor_Set
		{ get { return VolumeLocalPOCColor; } set { VolumeLocalPOCColor = value; } }
		[Browsable(false)]
		public string VolumeLocalPOCColorSerializable
		{ get { return Serialize.BrushToString(VolumeLocalPOCColor); } set { VolumeLocalPOCColor = Serialize.StringToBrush(value); } }

		[Display(Name="Delta Profile Negative", Order=5, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush DeltaNegativeColor_Set
		{ get { return DeltaNegativeColor; } set { DeltaNegativeColor = value; } }
		[Browsable(false)]
		public string DeltaNegativeColorSerializable
		{ get { return Serialize.BrushToString(DeltaNegativeColor); } set { DeltaNegativeColor = Serialize.StringToBrush(value); } }

		[Display(Name="Delta Profile Positive", Order=6, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush DeltaPositiveColor_Set
		{ get { return DeltaPositiveColor; } set { DeltaPositiveColor = value; } }
		[Browsable(false)]
		public string DeltaPositiveColorSerializable
		{ get { return Serialize.BrushToString(DeltaPositiveColor); } set { DeltaPositiveColor = Serialize.StringToBrush(value); } }
		
		[Display(Name="Ask/Bid Profile, ASK Color", Order=7, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush AskColor_Set
		{ get { return AskColor; } set { AskColor = value; } }
		[Browsable(false)]
		public string AskColorSerializable
		{ get { return Serialize.BrushToString(AskColor); } set { AskColor = Serialize.StringToBrush(value); } }

		[Display(Name="Ask/Bid Profile, BID Color", Order=8, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush BidColor_Set
		{ get { return BidColor; } set { BidColor = value; } }
		[Browsable(false)]
		public string BidColorSerializable
		{ get { return Serialize.BrushToString(BidColor); } set { BidColor = Serialize.StringToBrush(value); } }

		[Display(Name="Text Values Font Color", Order=9, GroupName="6.Profile Colors")]
		[XmlIgnore]
		public Brush VolumeTextNormalColor_Set
		{ get { return VolumeTextNormalColor; } set { VolumeTextNormalColor = value; } }
		[Browsable(false)]
		public string VolumeTextNormalColorSerializable
		{ get { return Serialize.BrushToString(VolumeTextNormalColor); } set { VolumeTextNormalColor = Serialize.StringToBrush(value); } }
		#endregion Profile Colors

	   	/// <summary>
	   	/// One price row: total volume, delta as ask minus bid, and the two sides. Rows from
	   	/// history derive ask and bid from volume and delta.
	   	/// </summary>
	   	private class MP {
	   		public long volume;
			public long delta;
			public long ask;
			public long bid;
		}
	   	/// <summary>
	   	/// Per-profile summary: largest absolute volume, delta, ask and bid for scaling, VAH and
	   	/// VAL, running sums, and the highest and lowest prices (local_high, lowest_spot) used for
	   	/// the vertical shift.
	   	/// </summary>
	   	private class MaxValues {
	   		public long volume;
	   		public long delta;
			public long ask;
			public long bid;
			public decimal vah;
			public decimal val;
			public long sum_volume;
			public long sum_delta;
			public long sum_ask;
			public long sum_bid;
			public decimal local_high;
			public decimal lowest_spot;
 			public bool updated;
		}

		#region Profile Parameters
		/// <summary>
		/// Size of the collapsed panel in pixels; also used as this panel's rectangle when testing
		/// overlap with other instances.
		/// </summary>
		private const int panel_width = 329;
		private const int panel_height = 26;
		/// <summary>
		/// Tag prefix of the hidden Text objects that store each panel's "left;top;width;height".
		/// </summary>
		private const string coordstag = "Coordinates_";
		#endregion Profile Parameters

		#region Profile Variables
		private bool query_in_progress=false;
		private int last_counted_bar=0;
		/// <summary>
		/// Tick size named in the last response header; OnRender may draw rows at this spacing.
		/// </summary>
		private decimal EvraLor_TickSize = 0;
		private int GMT = 0;
		private bool GMT_SET = false;
		private bool ready_to_fetch = false;
		private int history_length = 0;
		private int Max_Days = 0;
		/// <summary>
		/// The active cell types; cell 1 shows volume until selected_profile runs.
		/// </summary>
		private cell_types cell_1_type = cell_types.volume;
		/// <summary>
		/// Extra panel width while authorization status is -1: 145 px then, 0 otherwise.
		/// </summary>
		private int alert_panel_width = 0;
		#endregion Profile Variables

		#region User Interface	
		/// <summary>
		/// The chart region whose anchors define the custom period; null when no region is shown.
		/// </summary>
		private NinjaTrader.NinjaScript.DrawingTools.RegionHighlightX CustomLines;
		private NinjaTrader.NinjaScript.DrawingTools.Text PanelCoords;
		private Canvas GUI_Panel = null;
		private Border GUI_Border = null;
		private Border GUI_AdvancedBorder = null;
		private Grid GUI_Grid = null;
		private Canvas Expiration_Canvas = null;
		private Grid Expiration_Grid = null;
		private Image Expiration_Icon = null;
		private Canvas Refresh_Canvas = null;
		private Grid Refresh_Grid = null;
		private Image Refresh_Icon = null;
		private Label Access_Denied_Label = null;
		private Label GUI_Indicator_Name = null;
		private Canvas Period_Canvas = null;
		private Grid Period_Grid = null;
		private ComboBox Period_List = null;
		private ComboBox Period_Amount = null;
		private Label GUI_PredefinedType_Label = null;
		private ComboBox GUI_PredefinedType_ComboBox = null;
		private Label GUI_ProfilePosition_Label = null;
		private ComboBox GUI_ProfilePosition_ComboBox = null;
		private Label GUI_ProfileValues_Label = null;
		private CheckBox GUI_ProfileValues_CheckBox = null;	
		private Canvas ArrowDown_Canvas = null;
		private Grid ArrowDown_Grid = null;
		private Image ArrowDown_Icon = null;
		private Canvas ArrowUp_Canvas = null;
		private Grid ArrowUp_Grid = null;
		private Image ArrowUp_Icon = null;
		private Label Close_In_Time = null;
		/// <summary>
		/// True during the 5-second countdown before the panel hides; pressing the arrow again
		/// cancels it.
		/// </summary>
		private bool GUIClosing = false;
		private bool GUI_IsMoving = false;
		/// <summary>
		/// Last mouse position while dragging, in chart panel coordinates; each move shifts the
		/// panel by the change since then.
		/// </summary>
		private Point GUI_Clicked_Coords;

		/// <summary>
		/// Upper bound from MaxProfiles_Calculation; the "Auto" choice uses it as the amount.
		/// </summary>
		private int Max_Profiles = 0;
		/// <summary>
		/// Number of profiles sent with queries. After the first profile is parsed it drops to 1,
		/// so later refreshes fetch only the newest profile while the rest stay in MARKETPROFILE.
		/// DefaultValues and the handlers restore the full amount when data is cleared.
		/// </summary>
		private int Amount_of_Profile;
		private bool automatic_profile_number = false;
		
		private ProfilePlacements MarketProfile_Placement;
		private ProfileTypes MarketProfile_Type;					
		private cell_types custom_cell_1_type;
		private cell_types custom_cell_2_type;
		private cell_types custom_cell_3_type;
		private cell_proportions custom_cell_proportion;
		
		/// <summary>
		/// Owns the authorization window and reports the status shown by the panel icon; null when
		/// no chart exists or its construction failed.
		/// </summary>
		private EvraLor_Authorizer Authorizer = null;
		#region Color Profile
		private Brush VolumeNormalColor;
		private Brush VolumeValVahColor;
		private Brush VolumePOCColor;
		private Brush VolumeLocalPOCColor;
		private Brush DeltaNegativeColor;
		private Brush DeltaPositiveColor;
		private Brush AskColor;
		private Brush BidColor;
		private Brush VolumeTextNormalColor;
		#endregion Color Profile
		#region Custom Color
		private Brush CustomRegionBorder;
		private Brush CustomRegionFill;
		#endregion Custom Color
		#endregion User Interface

		// Timers
		private System.Timers.Timer myTimer;

		private decimal last_price = 0;
		private decimal prev_price = 0;
		private long lastvolume = 0;
		/// <summary>
		/// 0 until the first trade is sorted, then 1 for ask side or 2 for bid side.
		/// </summary>
		private int tick_type = 0;
		private int prev_tick_type = 0;
		private long aggregate_volume = 0;
		private long master_tick_id = 0;
		private decimal master_price = 0;
		private int ticknumber = 0;
		private long tick_id = 0;
		
		/// <summary>
		/// Queues the authorization call and then the icon update on the chart dispatcher, in that
		/// order. The returned task ends before either has run.
		/// </summary>
		private async System.Threading.Tasks.Task RefreshAuthorization() 
		{
			if (ChartControl != null) 
			{
				ChartControl.Dispatcher.InvokeAsync((() => { 
		    		Authorizer.Authorisation();
	  			}));
			}
			UpdateAuthorizationIcon();
		}

		/// <summary>
		/// Loads the down-arrow image from embedded Base64 text, using the disabled variant while
		/// the advanced panel is open. Runs on the dispatcher, and any failure leaves the icon as
		/// it was.
		/// </summary>
		private void UpdateArrowDownIcon()
		{
			if (!GUI) { return; }
			if (ChartControl != null)  
			{
				ChartControl.Dispatcher.InvokeAsync(new Action(() => 
				{
					try {
						MemoryStream iconStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDown16()));
						if (AdvancedGUI) { iconStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDownDisabled16())); }
						ArrowDown_Icon.Width = 16;
						ArrowDown_Icon.Height = 16;
						ArrowDown_Icon.ToolTip = "Advanced Panel";
						BitmapImage image = new BitmapImage();
						image.BeginInit();
						// OnLoad makes the bitmap read the whole stream during EndInit, so the
						// image does not depend on the stream afterwards.
						image.CacheOption = BitmapCacheOption.OnLoad;
						image.StreamSource = iconStream;
						image.EndInit();

						ArrowDown_Icon.Source = image;
					} catch {}
				}));
			}
		}
		
		/// <summary>
		/// Draws the up-arrow as either "Hide Panel" or, during the close countdown, "Cancel" with
		/// a "Cancel in N..." label rebuilt on each call. TimeSpan.Seconds truncates toward zero,
		/// so -0.3 s still reads 0. The panel is removed once the remainder reaches -1 s, about six
		/// seconds after the click, and GUI is turned off.
		/// </summary>
		private void UpdateArrowUpIcon()
		{
			if (!GUI) { return; }			
			if (ChartControl != null)  
			{
				ChartControl.Dispatcher.InvokeAsync(new Action(() => 
				{
					try {
						MemoryStream iconStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowUp16()));
						ArrowUp_Icon.Width = 16;
						ArrowUp_Icon.Height = 16;

						// The old countdown label is removed first so at most one label is ever on
						// the panel.
						if (Close_In_Time!=null) { GUI_Panel.Children.Remove(Close_In_Time); Close_In_Time = null; }

						if	(GUIClosing) {
							iconStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.Undo16()));
							ArrowUp_Icon.Width = 16;
							ArrowUp_Icon.Height = 16;
							ArrowDown_Icon.Visibility = Visibility.Hidden;
							Period_Amount.Visibility = Visibility.Hidden;
							ArrowUp_Icon.ToolTip = "Cancel";
							int nTime = (GUICloseTime-DateTime.Now).Seconds;	
							Close_In_Time = new Label() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(34,34,34)), Margin = new Thickness(220+alert_panel_width, 0, 0, 0) };
							Close_In_Time.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
							Close_In_Time.Content = "Cancel in " + nTime.ToString() + "...";
							Grid.SetColumn(Close_In_Time, 4);
							GUI_Panel.Children.Add(Close_In_Time);	
							if (nTime<0) {
								GUICloseTime = DateTime.MinValue;
								GUIClosing = false;
								DisposeGUI();
								GUI = false;
							}
						}	else 
							
						{
							// When not closing, the period and advanced controls hidden during the
							// countdown are shown again.
							if (Close_In_Time!=null) { GUI_Panel.Children.Remove(Close_In_Time); Close_In_Time = null; }
							ArrowUp_Icon.ToolTip = "Hide Panel";
							ArrowDown_Icon.Visibility = Visibility.Visible;
							Period_Amount.Visibility = Visibility.Visible;
						}
						
						BitmapImage image = new BitmapImage();
						image.BeginInit();
						image.CacheOption = BitmapCacheOption.OnLoad;
						image.StreamSource = iconStream;
						image.EndInit();

						ArrowUp_Icon.Source = image;
					} catch {}
				}));
			}
		}
		
		/// <summary>
		/// Chooses the panel icon from the authorization status: red for -1, orange for 2, green
		/// for 1, blue otherwise. Status -1 also widens the panel by 145 px to show the
		/// access-denied label and refresh icon; any other status restores the normal width. A
		/// repaint is requested afterwards.
		/// </summary>
		private void UpdateAuthorizationIcon()
		{
			if (!GUI) { return; }
			if (ChartControl != null)  
			{
				ChartControl.Dispatcher.InvokeAsync(new Action(() => 
				{
					try{
						int auth_status = 0;
						if (Authorizer != null) 
						{
							auth_status = Authorizer.GetAuthStatus();
						}
						MemoryStream iconStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
						
						if (auth_status == -1) { iconStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16())); } 						
						
						if (auth_status == 2) { iconStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16())); }

						if (auth_status == 1) { iconStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16())); } 						

						BitmapImage image = new BitmapImage();
						image.BeginInit();
						image.CacheOption = BitmapCacheOption.OnLoad;
						image.StreamSource = iconStream;
						image.EndInit();
			
						if (GUI_Panel !=null)
						{
							Expiration_Icon.Source = image;

							// Widened layout: the panel becomes 329 + 145 - 2 = 472 px and the
							// border 474 px, and both arrow icons move right by the same amount.
							if (auth_status == -1)  
							{
								GUI_Indicator_Name.Content = " | " + IndicatorName;
								alert_panel_width = 145;
								GUI_Panel.Width = panel_width + alert_panel_width - 2;
								GUI_Border.Width = panel_width + alert_panel_width;
								ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 19, 0, 0, 0);
								ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 35, 0, 0, 0);
								if (GUI_AdvancedBorder != null) { GUI_AdvancedBorder.Width = panel_width + alert_panel_width; }
								GUI_Grid.ColumnDefinitions[1].Width = new GridLength(130);
								Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(108);
								Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(22);
								Refresh_Canvas.Visibility = Visibility.Visible;
							}
							else 
							{
								GUI_Indicator_Name.Content = IndicatorName;
								GUI_Panel.Width = panel_width - 2;
								GUI_Border.Width = panel_width;
								if (GUI_AdvancedBorder != null) { GUI_AdvancedBorder.Width = panel_width; }
								alert_panel_width = 0;
								GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);
								Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
								Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
								Refresh_Canvas.Visibility = Visibility.Hidden;
								ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 19, 0, 0, 0);
								ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 35, 0, 0, 0);
							}
						}
					} catch {}
				}));
			}
			ForceRefresh();
		}

		/// <summary>
		/// Handles one response line of either kind. A line starting with '*' is a cluster for one
		/// minute in the form "*#time#price:ask:bid;...". Any other line is a profile in the form
		/// "start;end#price;volume;delta#...". Profile lines replace that profile's rows and
		/// summary and compute its value area; any exception drops the rest of the line.
		/// </summary>
		private void ProcessProfileLine(string line)
		{
			decimal myprice = 0; 
			long ask = 0;
			long bid = 0;
			long new_ask = 0;
			long new_bid = 0;
			SortedDictionary<decimal, long> ClusterLines = new SortedDictionary<decimal, long>();
			try {
				string[] profile_line = line.Split(new Char[] { '#' });
				int profile_line_Count = profile_line.Count();
				// An empty line makes line[0] throw, and the outer catch ignores it.
				if (line[0]=='*') // Custom cluster
				{
					try {
						string[] mycluster = line.Split(new Char[] { '#' });
						if (mycluster.Count()==3)
						{
							string saveclustertime = mycluster[1];
							DateTime clustertime = DateTime.ParseExact(saveclustertime,"yyyy.MM.dd HH:mm",CultureInfo.InvariantCulture);
							// The first cluster seen sets the reference minute.
							if (LastClusterTime == "") { LastClusterTime = saveclustertime; }
							DateTime myclustertime = DateTime.ParseExact(LastClusterTime,"yyyy.MM.dd HH:mm",CultureInfo.InvariantCulture);
							
							// A newer minute replaces the stored snapshot completely, and an older
							// minute is ignored, so the snapshot always holds the latest minute
							// only.
							if (clustertime > myclustertime) { 
								LastClusterTime = saveclustertime; 
								LastCluster.Clear(); 
								LastClusterAskData.Clear(); 
								LastClusterBidData.Clear();
								myclustertime = clustertime;
							}
							if (clustertime < myclustertime) { return; }
						
							string[] lineitem = mycluster[2].Split(new Char[] { ';' });
							for (int s = 0, slen = lineitem.Count(); s<slen; s++)
							{
								// Items without exactly three ':' fields are skipped; a field that
								// fails to convert throws, and the catch below drops the remaining
								// items of this line.
								string[] clusteritem = lineitem[s].Split(new Char[] { ':' });
								if (clusteritem.Count()==3) {
									myprice = ToDecimal(clusteritem[0]);
									ask = Convert.ToInt32(clusteritem[1]);
									bid = Convert.ToInt32(clusteritem[2]);
									if (!LastCluster.ContainsKey(myprice)) { LastCluster.Add(myprice,true); }
									// When a price repeats, the larger ask and the larger bid are
									// kept.
									if (LastClusterAskData.ContainsKey(myprice)) { if (LastClusterAskData[myprice] < ask) { LastClusterAskData[myprice] = ask ; } } else { LastClusterAskData[myprice] = ask ; }
									if (LastClusterBidData.ContainsKey(myprice)) { if (LastClusterBidData[myprice] < bid) { LastClusterBidData[myprice] = bid ; } } else { LastClusterBidData[myprice] = bid ; }
								}
							}
						}
					} catch {}
				} else {
					if (profile_line_Count>=1) // Profile history
					{
						string[] profileheader = profile_line[0].Split(new Char[] { ';' });
						DateTime starttime=DateTime.MinValue;
						DateTime endtime=DateTime.MinValue;
						try {
						  	starttime = DateTime.ParseExact(profileheader[0],"yyyy.MM.dd HH:mm",CultureInfo.InvariantCulture);
						  	endtime = DateTime.ParseExact(profileheader[1],"yyyy.MM.dd HH:mm",CultureInfo.InvariantCulture);
						} catch {}
						// A line whose header times fail to parse is ignored.
						if (starttime == DateTime.MinValue || endtime == DateTime.MinValue) { return; }
						
						string profileaddname = "";
						try {
    						// The key is rebuilt from the parsed times so it matches the form
    						// OnRender parses back.
    						profileaddname = starttime.ToString("yyyy.MM.dd HH:mm") + ";" + endtime.ToString("yyyy.MM.dd HH:mm");
							if (!MARKETPROFILE.ContainsKey(profileaddname)) { MARKETPROFILE[profileaddname] = new Dictionary<decimal, MP>(); }
						} catch(Exception) { }
						
						// A fresh summary is built for each profile line and replaces the old one
						// once all rows are read.
						MaxValues mymax1 = new MaxValues ();
						mymax1.volume=0;
						mymax1.delta=0;
						mymax1.ask=0;
						mymax1.bid=0;
						mymax1.vah=0;
						mymax1.val=0;
						mymax1.sum_volume=0;
						mymax1.sum_delta=0;
						mymax1.sum_ask=0;
						mymax1.sum_bid=0;
						mymax1.local_high=0;
						mymax1.lowest_spot=0;
						mymax1.updated = true;
						MaxValues mymax = mymax1;

						for(int i = 1; i < profile_line_Count; i++) 
						{
							string[] profilevalues = profile_line[i].Split(new Char[] { ';' });
							if (profilevalues.Count()==3) {
						
								myprice = 0; 
								new_ask = 0;
								new_bid = 0;
								long HistoryVolume = 0;
								long HistoryDelta = 0;
								try {
									myprice = ToDecimal(profilevalues[0]);
									HistoryVolume = Convert.ToInt32(profilevalues[1]);
									HistoryDelta = Convert.ToInt32(profilevalues[2]);
									// A stored row with more volume than the server reports keeps
									// its own volume and delta, so live merges are not undone by
									// an older server value. For example, a stored 520 is kept
									// against a reported 510.
									if (MARKETPROFILE[profileaddname].ContainsKey(myprice)) { if (MARKETPROFILE[profileaddname][myprice].volume > HistoryVolume) { HistoryVolume = MARKETPROFILE[profileaddname][myprice].volume; HistoryDelta = MARKETPROFILE[profileaddname][myprice].delta; } }
									else { MARKETPROFILE[profileaddname][myprice] = new MP { ask = 0, bid = 0, delta = 0, volume = 0 }; }
									// Ask and bid are rebuilt from volume and delta: ask = (V + D)
									// / 2 in integer division and bid = V - ask. V 100 with D 20
									// gives 60 and 40; V 101 with D 20 gives 60 and 41.
									new_ask = (int)(HistoryVolume+HistoryDelta)/2; 
									new_bid = HistoryVolume - new_ask;
								} catch {}

								// A price left at 0 means parsing failed, and the row is not
								// counted.
								if (myprice != 0) {
									if (Math.Abs(new_ask) > Math.Abs(mymax.ask)) { mymax.ask = Math.Abs(new_ask); }
									if (Math.Abs(new_bid) > Math.Abs(mymax.bid)) { mymax.bid = Math.Abs(new_bid); }

									if (Math.Abs(HistoryVolume) > Math.Abs(mymax.volume)) { mymax.volume = Math.Abs(HistoryVolume); }
									if (Math.Abs(HistoryDelta) > Math.Abs(mymax.delta)) { mymax.delta = Math.Abs(HistoryDelta); }
									if (mymax.local_high < myprice) { mymax.local_high = myprice; }
									// lowest_spot starts at 0, which counts as not set, so the
									// first valid price always takes it.
									if (mymax.lowest_spot > myprice || mymax.lowest_spot == 0) { mymax.lowest_spot = myprice; }
																	
									if (Math.Abs(new_ask) > Math.Abs(GlobalMaxValues.ask)) { GlobalMaxValues.ask = Math.Abs(new_ask); }
									if (Math.Abs(new_bid) > Math.Abs(GlobalMaxValues.bid)) { GlobalMaxValues.bid = Math.Abs(new_bid); }
									if (Math.Abs(HistoryVolume) > Math.Abs(GlobalMaxValues.volume)) { GlobalMaxValues.volume = Math.Abs(HistoryVolume); }
									if (Math.Abs(HistoryDelta) > Math.Abs(GlobalMaxValues.delta)) { GlobalMaxValues.delta = Math.Abs(HistoryDelta); }

									mymax.sum_volume += HistoryVolume;
									mymax.sum_delta += HistoryDelta;
									mymax.sum_ask = mymax.sum_ask + new_ask;
									mymax.sum_bid = mymax.sum_bid + new_bid;
									
									// Prices sorted ascending with their volumes, used for the
									// value-area walk below.
									ClusterLines[myprice] = HistoryVolume;
									
									MARKETPROFILE[profileaddname][myprice].volume = HistoryVolume;
									MARKETPROFILE[profileaddname][myprice].delta = HistoryDelta;
									MARKETPROFILE[profileaddname][myprice].bid = new_bid;
									MARKETPROFILE[profileaddname][myprice].ask = new_ask;
								}
							}
						}
						// Trims the excluded volume from the price extremes, each step taking a
						// row from whichever side has given up less so far. Volumes 10, 20, 40,
						// 20, 10 at prices 1 to 5 with 68% exclude 32: take 10 from price 5, 10
						// from price 1, then 20 from price 4, for 40. The walk stops with VAL 2
						// and VAH 3. With no rows, First throws, and VAH and VAL stay 0.
						try {
							// Statistic calculation
							long excluded_volume = (long)Math.Round((100.0-ValueAreaPercent)*mymax.sum_volume/100.0);
							long updater=0;
							long summingvolume=0;
							decimal valuelocationlo = ClusterLines.Keys.First();
							decimal valuelocationhi = ClusterLines.Keys.Last();
					
							decimal[] rows = ClusterLines.Keys.ToArray();
							int rowcount = rows.Count();
							int lowrow=0;
							int highrow=rowcount-1;
							while ( (updater+summingvolume) < excluded_volume  &&  (valuelocationhi > valuelocationlo) ) 
							{
								if (updater <= summingvolume)
								{
									updater = updater + MARKETPROFILE[profileaddname][valuelocationhi].volume;
									--highrow;
									valuelocationhi = rows[highrow];
								}
								else
								{
									summingvolume = summingvolume + MARKETPROFILE[profileaddname][valuelocationlo].volume;
									++lowrow;
									valuelocationlo = rows[lowrow];
								}
							}
							mymax.vah = valuelocationhi;
							mymax.val = valuelocationlo;
						} catch {}

						// Replaces the profile's summary, even when a newly reported row count is
						// smaller than before.
						MAXVALUES[profileaddname] = mymax;

						ClusterLines.Clear();
						// Once any profile has arrived, later queries ask for just the newest one.
						Amount_of_Profile = 1;
					}
				}
			} 
			catch {}
		}
		
		/// <summary>
		/// Runs on the chart dispatcher and keeps the custom-period region in sync with the
		/// settings. An existing region is removed when the period is not custom or the amount is
		/// 0. Otherwise its anchors are read back from the chart, and any change clears the data so
		/// the next tick fetches the new range. With no region, a custom period creates a default
		/// one.
		/// </summary>
		private void DrawCustomPeriodRegion()
		{
			if (ChartControl != null) { ChartControl.Dispatcher.InvokeAsync((() => {
				string RegionName = "EvraLor_MP_CustomPeriod_" + evralor_client;
				try {
					if (CustomLines != null) {
						if ((int)MarketProfile_Period != 0 || Amount_of_Profile == 0) {
							RemoveDrawObject(RegionName);
							Custom_Start_Time = DateTime.MinValue;
							Custom_End_Time = DateTime.MinValue;
							CustomLines = null;
						} else {
							DateTime myStartTime;
							DateTime myEndTime;
					
							// The chart's copy of the drawing holds anchors the user may have
							// dragged; they are copied into CustomLines only when it is on this
							// indicator's panel.
							if (DrawObjects[CustomLines.Name] != null && DrawObjects[CustomLines.Name] is NinjaTrader.NinjaScript.DrawingTools.RegionHighlightX)
							{
								if (DrawObjects[CustomLines.Name].ChartPanel.PanelIndex == ChartPanel.PanelIndex)
								{
									myStartTime = ((NinjaTrader.NinjaScript.DrawingTools.RegionHighlightX)DrawObjects[RegionName]).StartAnchor.Time;
									if (CustomLines.StartAnchor.Time != myStartTime) { CustomLines.StartAnchor.Time = myStartTime; }
					
									myEndTime = ((NinjaTrader.NinjaScript.DrawingTools.RegionHighlightX)DrawObjects[RegionName]).EndAnchor.Time;
									if (CustomLines.EndAnchor.Time != myEndTime) { CustomLines.EndAnchor.Time = myEndTime; }
								}
					
								CustomLines.IsLocked = false;
							} 
							// A moved edge resets all data so the next timer tick fetches the new
							// range, limited to one profile.
							if (Custom_Start_Time != CustomLines.StartAnchor.Time || Custom_End_Time != CustomLines.EndAnchor.Time) 
							{
								Custom_Start_Time = CustomLines.StartAnchor.Time;
								Custom_End_Time = CustomLines.EndAnchor.Time;
								MaxProfiles_Calculation();
								DefaultValues();
								Amount_of_Profiles = 1;
							}
						}
						// An existing region is never recreated here, even when it was just
						// removed.
						return;
					}
				} catch {}
				// Covers 3/8 of the visible bars, at least 24, and reaches past the last visible
				// bar by a third of that count in bars. With 160 visible 5-minute bars that is 60
				// bars back and 100 minutes forward. The variable named myStartTime holds the
				// right edge and myEndTime the left.
				if (((int)MarketProfile_Period == 0) && CurrentBar == ChartBars.Count-1) {
					try {
						int range18pixels = (ChartBars.ToIndex - ChartBars.FromIndex) * 3 / 8;
						if (range18pixels < 24) { range18pixels = 24; } 
						int NewStartIndex = ChartBars.ToIndex - range18pixels;
						if (NewStartIndex < 1) { NewStartIndex = 1; }

						DateTime myStartTime = Time.GetValueAt(ChartBars.ToIndex);
						DateTime myEndTime = Time.GetValueAt(NewStartIndex);
						myStartTime = myStartTime.AddMinutes(Period() * (range18pixels/3));				
										
						Custom_Start_Time = myEndTime;
						Custom_End_Time = myStartTime;
						
						CustomLines = NinjaTrader.NinjaScript.DrawingTools.Draw.RegionHighlightX(this, RegionName, myEndTime , myStartTime, CustomRegionBorder, CustomRegionFill, CustomAreaOpacity);
						CustomLines.Name = RegionName;
						CustomLines.IsLocked = false;
						CustomLines.OutlineStroke = new Stroke(CustomRegionBorder, DashStyleHelper.Dash, CustomRegionStrokeWidth);
						CustomLines.DisplayOnChartsMenus = false;
					} 
					catch (Exception) { }
				}})); }
		}

		/// <summary>
		/// Removes the panel on the dispatcher in roughly the reverse of BuildGUI, unhooking each
		/// handler before dropping the element, and closes the authorization window. The saved
		/// coordinates object is removed at once, outside the dispatcher, so other instances stop
		/// avoiding this panel's spot.
		/// </summary>
		private void DisposeGUI()
		{
			if (ChartControl != null)  
			{
				ChartControl.Dispatcher.InvokeAsync(new Action(() => 
				{
					if (GUI_Panel !=null)
					{
						// Remove_Advanced_GUI uses Dispatcher.Invoke; called from the dispatcher
						// thread, it runs inline.
						Remove_Advanced_GUI();
					
						if (GUI_Grid!=null) 
						{
							if (Expiration_Canvas!=null) 
							{
								if (Expiration_Icon!=null) {
									Expiration_Grid.Children.Remove(Expiration_Icon);
									Expiration_Icon = null;
									Expiration_Canvas.Children.Remove(Expiration_Grid); 
									Expiration_Grid = null;
								}		
							
								if (Access_Denied_Label != null) {
									try {
										Refresh_Grid.Children.Remove(Access_Denied_Label);
									} catch {}
									Access_Denied_Label.MouseLeftButtonDown -= PanelMove_MouseDown;
									Access_Denied_Label.MouseMove -= PanelMove_MouseMove;
									Access_Denied_Label = null;
								}
								
								if (Refresh_Icon !=null) {
									try {
										Refresh_Grid.Children.Remove(Refresh_Icon);
									} catch {}
									Refresh_Icon = null;
								}
								Refresh_Canvas.Children.Remove(Refresh_Grid);
								Refresh_Grid = null;
							
								if (ArrowDown_Icon!=null) { 
									try {
										ArrowDown_Grid.Children.Remove(ArrowDown_Icon);
									} catch {}
									ArrowDown_Icon = null;
								}
								ArrowDown_Canvas.Children.Remove(ArrowDown_Grid);
								ArrowDown_Grid = null;
															
								if (ArrowUp_Icon != null) { 
									try {
										ArrowUp_Grid.Children.Remove(ArrowUp_Icon);
									} catch {}
									ArrowUp_Icon = null;
								}
								ArrowUp_Canvas.Children.Remove(ArrowUp_Grid);
								ArrowUp_Grid = null;
								
								ArrowDown_Canvas.PreviewMouseLeftButtonDown -= OpenAdvancedGUI;
								GUI_Grid.Children.Remove(ArrowDown_Canvas);
								ArrowDown_Canvas = null;
								
								ArrowUp_Canvas.PreviewMouseLeftButtonDown -= InitiateGUIClose;
								GUI_Grid.Children.Remove(ArrowUp_Canvas);
								ArrowUp_Canvas = null;

								if (Close_In_Time != null) { GUI_Panel.Children.Remove(Close_In_Time); Close_In_Time = null; }
							
								Refresh_Canvas.PreviewMouseLeftButtonDown -= RefreshCurrentStatus;
								GUI_Grid.Children.Remove(Refresh_Canvas);
								Refresh_Canvas = null;

								Period_List.SelectionChanged -= Period_List_SelectionChanged;
								Period_Grid.Children.Remove(Period_List);
								Period_List=null;

								Period_Amount.SelectionChanged -= Period_Amount_SelectionChanged;
								Period_Grid.Children.Remove(Period_Amount);
								Period_Amount = null;
								GUI_Grid.Children.Remove(Period_Grid);
								Period_Grid=null;
								
								Expiration_Canvas.PreviewMouseLeftButtonUp -= OpenAuthorizator;
								GUI_Grid.Children.Remove(Expiration_Canvas);
								Expiration_Canvas = null;
							}

							if (GUI_Indicator_Name != null)
							{
								GUI_Indicator_Name.MouseLeftButtonDown -= PanelMove_MouseDown;
								GUI_Indicator_Name.MouseMove -= PanelMove_MouseMove;
								GUI_Grid.Children.Remove(GUI_Indicator_Name);
								GUI_Indicator_Name=null;
							}
							GUI_Panel.Children.Remove(GUI_Grid);
							GUI_Grid=null;
						}
									
						if (GUI_Border != null) 
						{
							GUI_Border.MouseLeftButtonDown -= PanelMove_MouseDown;
							GUI_Border.MouseMove -= PanelMove_MouseMove;
							GUI_Panel.Children.Remove(GUI_Border);
							GUI_Border = null;
						}
						UserControlCollection.Remove(GUI_Panel);
						GUI_Panel = null;
					}
					try {
						Authorizer.window.Closing -= Authorizer.Window_Closing;
						Authorizer.window.Close();
					} catch {}
					if (Authorizer != null) { Authorizer.window = null;}
					Authorizer = null;
				}));
			}
			RemoveDrawObject(coordstag + evralor_client);
		}

		/// <summary>
		/// Starts a drag by recording the pointer position in chart panel coordinates; PanelMove
		/// moves the panel from there.
		/// </summary>
		private void PanelMove_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ButtonState == e.LeftButton)
			{
				ChartPanel gpanel = ChartPanel;
			    if (gpanel == null) { return; }
				double X_click = System.Windows.Input.Mouse.GetPosition(gpanel).X;
   				double Y_click = System.Windows.Input.Mouse.GetPosition(gpanel).Y;
				GUI_Clicked_Coords.X = X_click;
				GUI_Clicked_Coords.Y = Y_click;
				
				GUI_IsMoving = true;
			}
		}
		
		/// <summary>
		/// Pulls the panel back inside the chart panel after a resize and saves the corrected
		/// rectangle in the hidden Text object at the current bar.
		/// </summary>
		private void Panel_Coords_Check()
		{
			if (GUI_Panel == null) { return; }
			
			double left = GUI_Panel.Margin.Left;
			double top = GUI_Panel.Margin.Top;
			if (left < ChartPanel.X) { left = ChartPanel.X; }
			if (left + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W) { left =	ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth; }
			if (top < ChartPanel.Y) { top = ChartPanel.Y; }
			if (top + GUI_Panel.ActualHeight-1 > ChartPanel.Y + ChartPanel.H) { top = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight+1; }

			GUI_Panel.Margin = new Thickness(left, top, 0, 0);
			string mycoord = left.ToString() + ";" + top.ToString() + ";" + GUI_Panel.ActualWidth.ToString() + ";" + GUI_Panel.ActualHeight.ToString();

			try {
				PanelCoords = NinjaTrader.NinjaScript.DrawingTools.Draw.Text(this, coordstag + evralor_client, mycoord, 0, Close[0]);
			} catch {}				
		}
		
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Panel_Coords_Check();
		}

		/// <summary>
		/// Moves the panel by the pointer's change since the last event, clamped to the chart
		/// panel. The drag ends on the first move event after the left button is released.
		/// </summary>
		private void PanelMove()
		{
			if (!GUI_IsMoving) { return; }
			ChartPanel gpanel = ChartPanel;
		    if (gpanel == null) { return; }
			if (GUI_IsMoving)
			{
				if (!(System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)) {
					GUI_IsMoving = false;
					return;
				}
				double X_click = System.Windows.Input.Mouse.GetPosition(gpanel).X;
   				double Y_click = System.Windows.Input.Mouse.GetPosition(gpanel).Y;
				double left = GUI_Panel.Margin.Left + X_click - GUI_Clicked_Coords.X;
				double top = GUI_Panel.Margin.Top + Y_click - GUI_Clicked_Coords.Y;
				
				if (left < ChartPanel.X) { left = ChartPanel.X; }
				if (left + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W) { left = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth; }
				if (top < ChartPanel.Y) { top = ChartPanel.Y; }
				if (top + GUI_Panel.ActualHeight-1 > ChartPanel.Y + ChartPanel.H) { top = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight+1; }

				GUI_Panel.Margin = new Thickness(left, top, 0, 0);
				GUI_Clicked_Coords.X = X_click;
				GUI_Clicked_Coords.Y = Y_click;
			}
		}
		
		private void PanelMove_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			PanelMove();
		}		

		/// <summary>
		/// Edges count as touching, so rectangles that share only a border intersect: a panel from
		/// x 1 to 330 intersects one starting at x 330.
		/// </summary>
		public bool AreIntersected(
		        int r1X, int r1Y,
		        int r1Width, int r1Height,
		        int r2X, int r2Y,
		        int r2Width, int r2Height)
    	{
		    return
		        r2X <= r1X + r1Width
		        && r1X <= r2X + r2Width
		        && r2Y <= r1Y + r1Height
		        && r1Y <= r2Y + r2Height;
		}
		
		/// <summary>
		/// Picks a free spot for the panel by testing its rectangle against the rectangles saved by
		/// other instances. Each pass moves it just right of the first panel it hits, 2 px apart,
		/// or wraps to x 1 below that panel when there is no room. Passes stop once a spot hits
		/// nothing. The controls are then built on the dispatcher and this panel's rectangle is
		/// saved hidden.
		/// </summary>
		private void BuildGUI()
		{
			int GUI_X = 1;
			int GUI_Y = 1;
			
			if (!GUI) { return; }	
			if (ChartControl == null) { return; }
			
			string current_symbol = coordstag + evralor_client;
			int SavedProfileCounter = 0;
			foreach (NinjaTrader.NinjaScript.DrawingTools.DrawingTool dt in DrawObjects.ToList()) 
			{
				// Counts Text objects saved by other instances; the count bounds how many passes
				// and retries the search below makes.
				if (dt is NinjaTrader.NinjaScript.DrawingTools.Text && dt.IsUserDrawn == false && dt.Tag != current_symbol && (dt.Tag.Contains(coordstag))) 
				{
					SavedProfileCounter++;
				}
			}
			
			bool intersects = false;
			
			for (int i=0; i<SavedProfileCounter; i++)
			{
				intersects = false;
				for (int i2=0; i2<SavedProfileCounter; i2++)
				{			
					foreach (NinjaTrader.NinjaScript.DrawingTools.DrawingTool dt in DrawObjects.ToList()) 
					{
						if (dt is NinjaTrader.NinjaScript.DrawingTools.Text && dt.IsUserDrawn == false && dt.Tag != current_symbol && (dt.Tag.Contains(coordstag))) 
						{
							try {
								string[] coord_array = ((NinjaTrader.NinjaScript.DrawingTools.Text)DrawObjects[dt.Tag]).DisplayText.Split(new Char[] { ';' });
								if (coord_array.Length >= 4)
								{
									int SavedX = Convert.ToInt32(coord_array[0]);
									int SavedY = Convert.ToInt32(coord_array[1]);
									int SavedW = Convert.ToInt32(coord_array[2]);
									int SavedH = Convert.ToInt32(coord_array[3]);
									if (AreIntersected(GUI_X, GUI_Y, panel_width, panel_height, SavedX, SavedY, SavedW, SavedH))
									{
										// For example, another panel saved at 1;1;329;26 moves
										// this one to x 332; if 332 + 329 exceeds the chart
										// panel's right edge, it goes to x 1, y 29 instead.
										GUI_X = SavedX + SavedW + 2;
										if (GUI_X + panel_width > ChartPanel.X + ChartPanel.W) 
										{
											GUI_X = 1;
											GUI_Y = SavedY + SavedH + 2;
										}
										intersects = true;
										
										// The new position is never allowed to fall below the
										// bottom of the chart panel.
										if (GUI_Y + panel_height - 1 > ChartPanel.Y + ChartPanel.H) { GUI_Y = ChartPanel.Y + ChartPanel.H - panel_height+1; }
										break;
									}
								}
							} catch {}
						}
					}
					if (intersects) { break; }
				}
				// A pass with no intersection means the current spot is free.
				if (!intersects) { break; }
			}

			try {
				ChartControl.Dispatcher.InvokeAsync(new Action(() =>
	  			{
					// Prevents a second copy of the panel when BuildGUI runs again while the panel
					// exists.
					if (UserControlCollection.Contains(GUI_Panel)) { return; }
										
					GUI_Panel = new Canvas() { Name = "GUI_Volume_Panel", HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Width = panel_width - 2, Height = panel_height - 1, Margin = new Thickness(GUI_X, GUI_Y, 0, 0)};

					GUI_Border = new Border() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Background = new SolidColorBrush(Color.FromRgb(176, 196, 222)), BorderBrush = new SolidColorBrush(Color.FromRgb(138, 138, 138)), BorderThickness = new Thickness(1), Width = panel_width, Height = panel_height, Margin = new Thickness(0, 0, 0, 0) };
					GUI_Border.MouseLeftButtonDown += PanelMove_MouseDown;
					GUI_Border.MouseMove += PanelMove_MouseMove;
					
					GUI_Grid = new Grid() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
					ColumnDefinition columnDef_1 = new ColumnDefinition();
					ColumnDefinition columnDef_intersector = new ColumnDefinition();
					ColumnDefinition columnDef_2 = new ColumnDefinition();
					ColumnDefinition columnDef_3 = new ColumnDefinition();
					ColumnDefinition columnDef_4 = new ColumnDefinition();
					ColumnDefinition columnDef_5 = new ColumnDefinition();
					ColumnDefinition columnDef_6 = new ColumnDefinition();
					// Column 0 holds the authorization icon, column 1 the access-denied area (0 px
					// wide until status -1 widens it to 130 px), column 2 the name and column 3
					// the period selectors. The arrow canvases are placed by margin, not by
					// column.
					columnDef_1.Width = new GridLength(24);
					columnDef_intersector.Width = new GridLength(0);
					columnDef_4.Width = new GridLength(4);
					columnDef_5.Width = new GridLength(16);
					columnDef_6.Width = new GridLength(16);
					GUI_Grid.ColumnDefinitions.Add(columnDef_1);
					GUI_Grid.ColumnDefinitions.Add(columnDef_intersector);
					GUI_Grid.ColumnDefinitions.Add(columnDef_2);
					GUI_Grid.ColumnDefinitions.Add(columnDef_3);
					GUI_Grid.ColumnDefinitions.Add(columnDef_4);
					GUI_Grid.ColumnDefinitions.Add(columnDef_5);
					GUI_Grid.ColumnDefinitions.Add(columnDef_6);

					Expiration_Canvas = new Canvas();
					Expiration_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
					
					Expiration_Grid = new Grid();
					Expiration_Grid.Width = 27;
					Expiration_Grid.Height = panel_height - 2;
					Expiration_Icon = new Image();
					Expiration_Icon.Width = 16;
					Expiration_Icon.Height = 16;
					// Called inside this dispatcher action; its own InvokeAsync runs after this
					// action finishes, when every panel element has been assigned.
					UpdateAuthorizationIcon();
					Grid.SetColumn(Expiration_Icon, 0);
					Expiration_Canvas.PreviewMouseLeftButtonUp += OpenAuthorizator;
					Expiration_Grid.Children.Add(Expiration_Icon);
					Expiration_Canvas.Children.Add(Expiration_Grid);
					Grid.SetColumn(Expiration_Canvas, 0);
					GUI_Grid.Children.Add(Expiration_Canvas);

					Refresh_Canvas = new Canvas();
					Refresh_Canvas.Visibility = Visibility.Hidden;					
					Refresh_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
					Refresh_Canvas.PreviewMouseLeftButtonDown += RefreshCurrentStatus;

					Refresh_Grid = new Grid();
					Refresh_Grid.Margin = new Thickness(0, 0, 0, 0);
					ColumnDefinition columnRef_1 = new ColumnDefinition();
					ColumnDefinition columnRef_2 = new ColumnDefinition();
					columnRef_1.Width = new GridLength(0);
					columnRef_2.Width = new GridLength(0);
					Refresh_Grid.ColumnDefinitions.Add(columnRef_1);
					Refresh_Grid.ColumnDefinitions.Add(columnRef_2);

					Access_Denied_Label = new Label() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Content = "◄ ACCESS DENIED ", FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(192, 0, 0))  };
					Access_Denied_Label.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
					Access_Denied_Label.MouseLeftButtonDown += PanelMove_MouseDown;
					Access_Denied_Label.MouseMove += PanelMove_MouseMove;
					Grid.SetColumn(Access_Denied_Label, 0);
					BitmapImage image2 = new BitmapImage();
					image2.BeginInit();
					image2.CacheOption = BitmapCacheOption.OnLoad;
					image2.StreamSource = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRefresh24()));
					image2.EndInit();
					Refresh_Icon = new Image();
					Refresh_Icon.Width = 16;
					Refresh_Icon.Height = 16;
					Refresh_Icon.Source = image2;
					Grid.SetColumn(Refresh_Icon, 1);

					Refresh_Canvas.Visibility = Visibility.Hidden;
					Refresh_Grid.Children.Add(Access_Denied_Label);
					Refresh_Grid.Children.Add(Refresh_Icon);
					Refresh_Canvas.Children.Add(Refresh_Grid);
					Grid.SetColumn(Refresh_Canvas, 1);
					GUI_Grid.Children.Add(Refresh_Canvas);

					GUI_Indicator_Name = new Label() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Content = IndicatorName, FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(34, 34, 34))  };
					GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
					GUI_Indicator_Name.MouseLeftButtonDown += PanelMove_MouseDown;
					GUI_Indicator_Name.MouseMove += PanelMove_MouseMove;
					Grid.SetColumn(GUI_Indicator_Name, 2);
					GUI_Grid.Children.Add(GUI_Indicator_Name);

					Period_Grid = new Grid();
					Period_Grid.Margin = new Thickness(0, 0, 0, 0);
					ColumnDefinition columnRef_4 = new ColumnDefinition();
					ColumnDefinition columnRef_5 = new ColumnDefinition();
					columnRef_4.Width = new GridLength(105);
					columnRef_5.Width = new GridLength(65);
					Period_Grid.ColumnDefinitions.Add(columnRef_4);
					Period_Grid.ColumnDefinitions.Add(columnRef_5);
					
					Period_List = new ComboBox();
					Period_List.Width = 100;
					Period_List.Height = panel_height - 7;
					Period_List.Margin = new Thickness(2, 1, 2, 0);
					Period_List.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
					Period_List.FontSize = 11;
					
					// Indices 5 and 11 are separators, so Period_List_SelectionChanged has no
					// period for them; the custom period is at index 12.
					Period_List.Items.Add("Daily");
					Period_List.Items.Add("Weekly");
					Period_List.Items.Add("Prev Weeks");
					Period_List.Items.Add("Globex");
					Period_List.Items.Add("Contract");
					Period_List.Items.Add(new Separator());
					Period_List.Items.Add("Asia");
					Period_List.Items.Add("Europe");
					Period_List.Items.Add("NYSE");
					Period_List.Items.Add("CME");
					Period_List.Items.Add("Hourly");
					Period_List.Items.Add(new Separator());
					Period_List.Items.Add("Custom");
					if (MarketProfile_Period == IndicatorBuildPeriods.Daily) { Period_List.SelectedIndex=0; }
					if (MarketProfile_Period == IndicatorBuildPeriods.Weekly) { Period_List.SelectedIndex=1; }
					if (MarketProfile_Period == IndicatorBuildPeriods.Previous_Weeks) { Period_List.SelectedIndex=2; }
					
					if (MarketProfile_Period == IndicatorBuildPeriods.per_Asia) { Period_List.SelectedIndex=6; }
					if (MarketProfile_Period == IndicatorBuildPeriods.per_Europe) { Period_List.SelectedIndex=7; }
					if (MarketProfile_Period == IndicatorBuildPeriods.per_NYSE) { Period_List.SelectedIndex=8; }
					if (MarketProfile_Period == IndicatorBuildPeriods.per_CME) { Period_List.SelectedIndex=9; }
					
					if (MarketProfile_Period == IndicatorBuildPeriods.Globex) { Period_List.SelectedIndex=3; }
					if (MarketProfile_Period == IndicatorBuildPeriods.per_Contract) { Period_List.SelectedIndex=4; }					
					if (MarketProfile_Period == IndicatorBuildPeriods.per_Hour) { Period_List.SelectedIndex=10; }
					if ((int)MarketProfile_Period == 0) { Period_List.SelectedIndex=12; }
					Period_List.SelectionChanged += Period_List_SelectionChanged;
					
					Period_Amount = new ComboBox();
					Period_Amount.Width = 60;
					Period_Amount.Height = panel_height - 7;
					Period_Amount.Margin = new Thickness(2, 1, 2, 0);
					Period_Amount.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
					Period_Amount.FontSize = 11;					
					// Index 2 ("None") means 0 profiles and index 3 ("Auto") means automatic; any
					// other amount is added as a fifth item and selected.
					Period_Amount.Items.Add("1");
					Period_Amount.Items.Add("2");
					Period_Amount.Items.Add("None");
					Period_Amount.Items.Add("Auto");
					if (Amount_of_Profiles == 1) { Period_Amount.SelectedIndex=0; }
					else if (Amount_of_Profiles == 2) { Period_Amount.SelectedIndex=1; }
					else if (Amount_of_Profiles == 0) { Period_Amount.SelectedIndex=2; }
					else if (Amount_of_Profiles == -1 || Amount_of_Profiles == Max_Profiles) { Period_Amount.SelectedIndex=3; }
					else {
						Period_Amount.Items.Add(Amount_of_Profiles.ToString());
						Period_Amount.SelectedIndex=4;
					}

					Grid.SetColumn(Period_List, 0);
					Grid.SetColumn(Period_Amount, 1);
					Grid.SetColumn(Period_Grid, 3);
					Period_Amount.SelectionChanged += Period_Amount_SelectionChanged;
					Period_Grid.Children.Add(Period_List);
					Period_Grid.Children.Add(Period_Amount);
					GUI_Grid.Children.Add(Period_Grid);
					
					ArrowDown_Canvas = new Canvas();
					ArrowDown_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
					ArrowDown_Grid = new Grid();
					ArrowDown_Grid.Width = 16;
					ArrowDown_Grid.Height = 25;
					ArrowDown_Icon = new Image();
					ArrowDown_Icon.Width = 16;
					ArrowDown_Icon.Height = 16;
					
					ArrowDown_Canvas.Margin = new Thickness(panel_width-35, 0, 0, 0);
					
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

					ArrowUp_Canvas.Margin = new Thickness(panel_width-19, 0, 0, 0);
					
					UpdateArrowUpIcon();
					Grid.SetColumn(ArrowUp_Icon, 0);
					ArrowUp_Canvas.PreviewMouseLeftButtonDown += InitiateGUIClose;
					ArrowUp_Grid.Children.Add(ArrowUp_Icon);
					ArrowUp_Canvas.Children.Add(ArrowUp_Grid);
					GUI_Grid.Children.Add(ArrowUp_Canvas);

					GUI_Panel.Children.Add(GUI_Border);
					GUI_Panel.Children.Add( GUI_Grid);
					UserControlCollection.Add(GUI_Panel);	
	  			}));
			} catch (Exception) {}		

			// Rebuilds the advanced section when it was open in the saved settings.
			if (AdvancedGUI) { ShowAdvancedGUI(); }
			
	  		// Saves this panel's rectangle at bar 0, price 0, hidden, so later instances can avoid
	  		// it.
	  		string mycoord = GUI_X.ToString() + ";" + GUI_Y.ToString() + ";" + panel_width.ToString() + ";" + panel_height.ToString();
			try {
				PanelCoords = NinjaTrader.NinjaScript.DrawingTools.Draw.Text(this, coordstag + evralor_client, mycoord, 0, 0);
				PanelCoords.IsVisible = false;
			} catch (Exception) {}		
		}

		/// <summary>
		/// Maps the chosen item to a profile amount, capped at Max_Profiles. It then clears all
		/// data so the next tick fetches that many profiles, and redraws the advanced section. An
		/// unreadable fifth item falls back to 1.
		/// </summary>
		private void Period_Amount_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			int selectedItem = Period_Amount.SelectedIndex;
			
			automatic_profile_number = false;
			if (selectedItem==0) { Amount_of_Profiles = 1; }
			if (selectedItem==1) { Amount_of_Profiles = 2; }
			if (selectedItem==2) { Amount_of_Profiles = 0; }
			if (selectedItem==3) { automatic_profile_number = true; Amount_of_Profiles = Max_Profiles;	}
			if (selectedItem==4) { 
				try {
					int comboValue = Convert.ToInt32(Period_Amount.Items.GetItemAt(4).ToString());
					Amount_of_Profiles = comboValue; 
				} 
				catch { Amount_of_Profiles = 1; }
			}
			if (Amount_of_Profiles > Max_Profiles) { Amount_of_Profiles = Max_Profiles; }
			DefaultValues();
			Amount_of_Profile = Amount_of_Profiles;
			
			Remove_Advanced_GUI();
			ShowAdvancedGUI();
		}
		
		/// <summary>
		/// Sets the period from the list index and clears all data first. Selecting a separator
		/// leaves the period unchanged but still clears and refetches. The custom region is then
		/// shown or removed to match.
		/// </summary>
		private void Period_List_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			DefaultValues();

			int selectedItem = Period_List.SelectedIndex;
			
			if (selectedItem==0) { MarketProfile_Period = IndicatorBuildPeriods.Daily; }
			if (selectedItem==1) { MarketProfile_Period = IndicatorBuildPeriods.Weekly; }
			if (selectedItem==2) { MarketProfile_Period = IndicatorBuildPeriods.Previous_Weeks; }
			if (selectedItem==3) { MarketProfile_Period = IndicatorBuildPeriods.Globex; }
			if (selectedItem==4) { MarketProfile_Period = IndicatorBuildPeriods.per_Contract; }
			
			if (selectedItem==6) { MarketProfile_Period = IndicatorBuildPeriods.per_Asia; }
			if (selectedItem==7) { MarketProfile_Period = IndicatorBuildPeriods.per_Europe; }
			if (selectedItem==8) { MarketProfile_Period = IndicatorBuildPeriods.per_NYSE; }
			if (selectedItem==9) { MarketProfile_Period = IndicatorBuildPeriods.per_CME; }
			if (selectedItem==10) { MarketProfile_Period = IndicatorBuildPeriods.per_Hour; }
			if (selectedItem==12) { MarketProfile_Period = IndicatorBuildPeriods.Custom_Period; }
			
			Amount_of_Profile = Amount_of_Profiles;
			
			DrawCustomPeriodRegion();
			Remove_Advanced_GUI();
			ShowAdvancedGUI();
		}
		
		/// <summary>
		/// While the advanced section is open, the first click only closes it. Otherwise each click
		/// starts or cancels the 5-second countdown that hides the panel.
		/// </summary>
		private void InitiateGUIClose(object sender, RoutedEventArgs rea)
		{
			if (!GUI) { return; }
			if (AdvancedGUI) { OpenAdvancedGUI(null, null); }
			else if (!GUIClosing) {
				GUIClosing = true;
				GUICloseTime = DateTime.Now.AddSeconds(5);
			} else {
				GUIClosing= false;
				GUICloseTime = DateTime.MinValue;
			}
			UpdateArrowUpIcon();
		}
		
		/// <summary>
		/// A click opens the advanced section. Closing happens only through InitiateGUIClose, which
		/// passes a null sender; a click while the section is open only re-runs ShowAdvancedGUI,
		/// which finds the border already built.
		/// </summary>
		private void OpenAdvancedGUI(object sender, RoutedEventArgs rea)
		{
			if (!GUI) { return; }
			if (!AdvancedGUI) { AdvancedGUI= true; } else // Opening Panel
			if (sender == null) { Remove_Advanced_GUI(); AdvancedGUI= false; } // Closing panel
			ShowAdvancedGUI();
		}
		
		/// <summary>
		/// Builds the 100 px advanced section once on the dispatcher and preselects the current
		/// type and placement. It then moves the panel up if its full height would pass the chart
		/// bottom and saves the new rectangle.
		/// </summary>
		private void ShowAdvancedGUI()
		{
			if (!GUI) { return; }		

			int advanced_height = 0;
			if (AdvancedGUI) { 
				advanced_height = 100;
				if (ChartControl != null && GUI_AdvancedBorder == null)  {
					ChartControl.Dispatcher.InvokeAsync(new Action(() => 
					{
						try {
							GUI_Panel.Height = panel_height+advanced_height - 1;

							GUI_AdvancedBorder = new Border() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Background = new SolidColorBrush(Color.FromRgb(255, 255, 255)), BorderBrush = new SolidColorBrush(Color.FromRgb(138, 138, 138)), BorderThickness = new Thickness(1), Width = panel_width+alert_panel_width, Height = advanced_height+1, Margin = new Thickness(0, 25, 0, 0) };
							GUI_Panel.Children.Add(GUI_AdvancedBorder);

							GUI_PredefinedType_Label = new Label() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(34,34,34)), Content = "Type of profile", Margin = new Thickness(4, 39, 0, 0) };
							GUI_PredefinedType_Label.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
							GUI_Panel.Children.Add(GUI_PredefinedType_Label);

							GUI_PredefinedType_ComboBox = new ComboBox();
							GUI_PredefinedType_ComboBox.Width = 166;
							GUI_PredefinedType_ComboBox.Height = 19;
							GUI_PredefinedType_ComboBox.Margin = new Thickness(120, 41, 2, 0);
							GUI_PredefinedType_ComboBox.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
							GUI_PredefinedType_ComboBox.FontSize = 11;					

							GUI_PredefinedType_ComboBox.Items.Add("Volume");
							GUI_PredefinedType_ComboBox.Items.Add("Delta");
							GUI_PredefinedType_ComboBox.Items.Add("Bid x Ask");
							GUI_PredefinedType_ComboBox.Items.Add(new Separator());
							if (CustomTypeEnabled) {
								GUI_PredefinedType_ComboBox.Items.Add("Custom Type");
								GUI_PredefinedType_ComboBox.Items.Add(new Separator());
							}
							GUI_PredefinedType_ComboBox.Items.Add("Volume ►");
							GUI_PredefinedType_ComboBox.Items.Add("Delta ►");
							GUI_PredefinedType_ComboBox.Items.Add("Delta - ◄ | ► +");
							GUI_PredefinedType_ComboBox.Items.Add("Volume ► | Delta ►");
							GUI_PredefinedType_ComboBox.Items.Add("Volume ► | Delta ◄");
							GUI_PredefinedType_ComboBox.Items.Add("Volume ► → Delta");
							GUI_PredefinedType_ComboBox.Items.Add("Delta ◄ | ► Volume");
							GUI_PredefinedType_ComboBox.Items.Add("Ask ◄ | ► Bid");
							GUI_PredefinedType_ComboBox.Items.Add("Bid ◄ | ► Ask");
							GUI_PredefinedType_ComboBox.Items.Add("Bid / Ask ►");
							GUI_PredefinedType_ComboBox.Items.Add("Bid / Ask ◄ | ► Volume");
							GUI_PredefinedType_ComboBox.Items.Add("Volume ► → Bid / Ask");
							GUI_PredefinedType_ComboBox.Items.Add("Bid / Ask ◄ | ► Delta");
							GUI_PredefinedType_ComboBox.Items.Add("Bid ◄ | ► Ask | Volume ►");
							GUI_PredefinedType_ComboBox.Items.Add("Volume ◄");
							GUI_PredefinedType_ComboBox.Items.Add("Delta ◄");

							// Converts the stored profile type to its list index, skipping the
							// separator, and the custom entry and its separator when custom cells
							// are set. The layout is applied again from that index.
							int selectedItem = ((int)MarketProfile_Type);
							if (selectedItem > 2) { selectedItem = selectedItem+1; }
							if (MarketProfile_Type == ProfileTypes.Custom_From_Properties && CustomTypeEnabled) { selectedItem = 4; }
							if (selectedItem > 4 && CustomTypeEnabled) { selectedItem = selectedItem + 2; }
							GUI_PredefinedType_ComboBox.SelectedIndex = selectedItem;
							selected_profile(selectedItem);
							
							GUI_PredefinedType_ComboBox.SelectionChanged += PredefinedType_SelectionChanged;
							GUI_Panel.Children.Add(GUI_PredefinedType_ComboBox);

							GUI_ProfilePosition_Label = new Label() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(34,34,34)), Content = "Profile Placement", Margin = new Thickness(4, 68, 0, 0) };
							GUI_ProfilePosition_Label.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
							GUI_Panel.Children.Add(GUI_ProfilePosition_Label);
							
							GUI_ProfilePosition_ComboBox = new ComboBox();
							GUI_ProfilePosition_ComboBox.Width = 166;
							GUI_ProfilePosition_ComboBox.Height = 19;
							GUI_ProfilePosition_ComboBox.Margin = new Thickness(120, 71, 2, 0);
							GUI_ProfilePosition_ComboBox.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
							GUI_ProfilePosition_ComboBox.FontSize = 11;					

							GUI_ProfilePosition_ComboBox.Items.Add("Multiple Profiles on Chart");
							GUI_ProfilePosition_ComboBox.Items.Add("One on Left Side");
							GUI_ProfilePosition_ComboBox.Items.Add("One on Right Side");

							if (MarketProfile_Placement == ProfilePlacements.Profile_on_Chart) { GUI_ProfilePosition_ComboBox.SelectedIndex = 0; }
							if (ProfilePlacements.Left_Side_Profile == MarketProfile_Placement) { GUI_ProfilePosition_ComboBox.SelectedIndex = 1; }
							if (ProfilePlacements.Right_Side_Profile == MarketProfile_Placement) { GUI_ProfilePosition_ComboBox.SelectedIndex = 2; }
	
							GUI_ProfilePosition_ComboBox.SelectionChanged += ProfilePosition_SelectionChanged;
							GUI_Panel.Children.Add(GUI_ProfilePosition_ComboBox);

							GUI_ProfileValues_Label = new Label() { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, FontSize = 12, Foreground = new SolidColorBrush(Color.FromRgb(34,34,34)), Content = "Draw Values", Margin = new Thickness(4, 95, 0, 0) };
							GUI_ProfileValues_Label.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
							GUI_Panel.Children.Add(GUI_ProfileValues_Label);
							
							GUI_ProfileValues_CheckBox = new CheckBox() { Margin = new Thickness(120, 97, 0, 0), IsChecked = TextOverlay };
							GUI_ProfileValues_CheckBox.Checked += new RoutedEventHandler(GUI_ProfileValues_CheckBox_Click);
							GUI_ProfileValues_CheckBox.Unchecked += new RoutedEventHandler(GUI_ProfileValues_CheckBox_Click);
							GUI_Panel.Children.Add(GUI_ProfileValues_CheckBox);
						} catch(Exception) { }
					}));
				}
			}
			// The full-height bottom check uses 26 + 100 px while the section is open and 26 px
			// otherwise.
			try {
				UpdateArrowDownIcon();
				double left = GUI_Panel.Margin.Left;
				double top = GUI_Panel.Margin.Top;
				
				if (top + panel_height + advanced_height - 1 > ChartPanel.Y + ChartPanel.H) { top = ChartPanel.Y + ChartPanel.H - (panel_height+advanced_height) +1; }
				GUI_Panel.Margin = new Thickness(left, top, 0, 0);
				string mycoord = left.ToString() + ";" + top.ToString() + ";" + GUI_Panel.ActualWidth.ToString() + ";" + (panel_height+advanced_height).ToString();
		
				try {
					PanelCoords = NinjaTrader.NinjaScript.DrawingTools.Draw.Text(this, coordstag + evralor_client, mycoord, 0, Close[0]);
				} catch {}		
			} catch {}						
		}
		
		/// <summary>
		/// Runs synchronously on the dispatcher: collapses the panel to one row and removes each
		/// advanced control after unhooking its handler. A null border means there is nothing to
		/// remove.
		/// </summary>
		private void Remove_Advanced_GUI()
		{
			ChartControl.Dispatcher.Invoke(new Action(() => 
  			{
				try {
					if (GUI) { GUI_Panel.Height = panel_height - 1; }
					if (GUI_AdvancedBorder != null) 
					{
						GUI_Panel.Children.Remove(GUI_AdvancedBorder);
						GUI_AdvancedBorder = null;
					
						GUI_Panel.Children.Remove(GUI_PredefinedType_Label);
						GUI_PredefinedType_Label = null;

						GUI_PredefinedType_ComboBox.SelectionChanged -= PredefinedType_SelectionChanged;
						GUI_Panel.Children.Remove(GUI_PredefinedType_ComboBox);
						GUI_PredefinedType_ComboBox = null;
						
						GUI_ProfilePosition_ComboBox.SelectionChanged -= ProfilePosition_SelectionChanged;
						GUI_Panel.Children.Remove(GUI_ProfilePosition_ComboBox);
						GUI_ProfilePosition_ComboBox = null;
						
						GUI_Panel.Children.Remove(GUI_ProfilePosition_Label);
						GUI_ProfilePosition_Label = null;

						GUI_Panel.Children.Remove(GUI_ProfileValues_Label);
						GUI_ProfileValues_Label = null;
						
						GUI_ProfileValues_CheckBox.Checked -= new RoutedEventHandler(GUI_ProfileValues_CheckBox_Click);
						GUI_ProfileValues_CheckBox.Unchecked -= new RoutedEventHandler(GUI_ProfileValues_CheckBox_Click);
						GUI_Panel.Children.Remove(GUI_ProfileValues_CheckBox);
						GUI_ProfileValues_CheckBox=null;
					}
				} catch {}
			}));
		}

		/// <summary>
		/// Takes effect on the next render, which checks TextOverlay for every label.
		/// </summary>
		protected void GUI_ProfileValues_CheckBox_Click(object sender,RoutedEventArgs e)
		{
			TextOverlay = GUI_ProfileValues_CheckBox.IsChecked.Value;
		}
				
		/// <summary>
		/// Changes where profiles are drawn and clears all data, because side placements request
		/// one profile and chart placement requests the full amount.
		/// </summary>
		private void ProfilePosition_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			int selectedItem = GUI_ProfilePosition_ComboBox.SelectedIndex;
			
			if (selectedItem==0) { MarketProfile_Placement = ProfilePlacements.Profile_on_Chart; }
			if (selectedItem==1) { MarketProfile_Placement = ProfilePlacements.Left_Side_Profile; }
			if (selectedItem==2) { MarketProfile_Placement = ProfilePlacements.Right_Side_Profile; }
			
			DefaultValues();
			Amount_of_Profile = Amount_of_Profiles;
			Remove_Advanced_GUI();
			ShowAdvancedGUI();
		}
		
		/// <summary>
		/// Applies the chosen list entry's layout at once. It then turns the list index back into a
		/// profile type by removing separator offsets, and repaints. Without custom cells, index 5,
		/// "Delta ►", becomes type 4.
		/// </summary>
		private void PredefinedType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			int selected_item = GUI_PredefinedType_ComboBox.SelectedIndex;
			selected_profile(selected_item);

			// Reordering Profile Type enum
			if (selected_item > 2) { selected_item = selected_item-1; }
			if (selected_item > 5 && CustomTypeEnabled) { selected_item = selected_item - 2; }
			if (selected_item == 4 && CustomTypeEnabled) { selected_item = -1; }
			MarketProfile_Type = (ProfileTypes)selected_item;
			ForceRefresh();
		}
		
		/// <summary>
		/// Turns a type-list index into up to three cell types and a width proportion. When custom
		/// cells exist, the preset indices after the first three move down by 2 to make room for
		/// "Custom Type" and its separator. Index 13 without custom cells and index 15 with them
		/// both give the ask_or_bid_right layout.
		/// </summary>
		private void selected_profile(int sel_item)
		{	
			int offset = 0;
			if (CustomTypeEnabled) { offset = 2; }
			if (sel_item == 0) {
				cell_1_type = cell_types.volume;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 1) {
				cell_1_type = cell_types.delta;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 2) {
				cell_1_type = cell_types.bid_x_ask;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			// Index 4 means the custom cells only when they exist; otherwise 4 + 0 selects the
			// volume_right preset below.
			if (sel_item == 4 && CustomTypeEnabled) {
				cell_1_type = custom_cell_1_type;
				cell_2_type = custom_cell_2_type;
				cell_3_type = custom_cell_3_type;
				cell_proportion = custom_cell_proportion;
			}
			if (sel_item == 4+ offset) {
				cell_1_type = cell_types.volume_right;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 5+ offset) {
				cell_1_type = cell_types.delta_both_right;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 6+ offset) {
				cell_1_type = cell_types.delta_negative_left;
				cell_2_type = cell_types.delta_positive_right;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 7+ offset) {
				cell_1_type = cell_types.volume_right;
				cell_2_type = cell_types.delta_both_right;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 8+ offset) {
				cell_1_type = cell_types.volume_right;
				cell_2_type = cell_types.delta_both_left;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 9+ offset) {
				cell_1_type = cell_types.delta_over_volume_right;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 10+ offset) {
				cell_1_type = cell_types.delta_both_left;
				cell_2_type = cell_types.volume_right;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.last_cell_bigger;
			}

			if (sel_item == 11+ offset) {
				cell_1_type = cell_types.ask_left;
				cell_2_type = cell_types.bid_right;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 12+ offset) {
				cell_1_type = cell_types.bid_left;
				cell_2_type = cell_types.ask_right;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 13+ offset) {
				cell_1_type = cell_types.ask_or_bid_right;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 14+ offset) {
				cell_1_type = cell_types.ask_or_bid_left;
				cell_2_type = cell_types.volume_right;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.last_cell_bigger;
			}
			if (sel_item == 15+ offset) {
				cell_1_type = cell_types.ask_bid_over_volume_right;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 16+ offset) {
				cell_1_type = cell_types.ask_or_bid_left;
				cell_2_type = cell_types.delta_both_right;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 17+ offset) {
				cell_1_type = cell_types.bid_left;
				cell_2_type = cell_types.ask_right;
				cell_3_type = cell_types.volume_right;
				cell_proportion = cell_proportions.last_cell_bigger;
			}
			if (sel_item == 18+ offset) {
				cell_1_type = cell_types.volume_left;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
			if (sel_item == 19+ offset) {
				cell_1_type = cell_types.delta_both_left;
				cell_2_type = cell_types.not_used;
				cell_3_type = cell_types.not_used;
				cell_proportion = cell_proportions.equal;
			}
		}
		
		/// <summary>
		/// Shows the authorization window when one exists; clicking the panel icon calls this.
		/// </summary>
		private void OpenAuthorizator(object sender, RoutedEventArgs rea)
		{
			if (Authorizer != null) { Authorizer.Show(); }
		}

		/// <summary>
		/// Queues a new authorization attempt on the dispatcher and then refreshes the icon; errors
		/// while queuing are ignored.
		/// </summary>
		private void RefreshCurrentStatus(object sender, RoutedEventArgs rea)
		{
			try {
				if (ChartControl != null) {
					ChartControl.Dispatcher.InvokeAsync(new Action(() => 
		  			{
			    		Authorizer.Authorisation();
		  			}));
				}
			} catch (Exception) {}		
			UpdateAuthorizationIcon();
		}
	}
}
