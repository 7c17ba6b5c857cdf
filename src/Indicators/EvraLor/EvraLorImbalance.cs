/*
 * Builds an order-flow imbalance overlay for a NinjaTrader chart from live tick data.
 * OnStateChange sets the defaults, resets state on Configure, and on DataLoaded starts a 250 ms
 * timer, caps the number of days to load and builds the panel. Each timer tick runs IndicatorBuild
 * on the indicator's own thread through TriggerCustomEvent, and IndicatorBuild fetches data at
 * most once every UpdateFreq seconds. OnMarketData sorts each trade to the ask or bid side and
 * sums its volume per price into per-minute maps under OnlineObject. When the minute changes,
 * process_online_data folds those maps into the current period and stores imbalance records keyed
 * by period time.
 */
#region Using declarations
using System;
using System.Net.Http;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript.AddOns;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Animation;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorImbalance : Indicator
    {
        private const string IndicatorName = "#Imbalance";
		private const string PoweredByEvraLorCom = "";
        private const int panel_width = 329;	
        private const int panel_height = 26;	
        private const int alert_default_panel_width = 60;	
        private const string coordstag = "Coordinates_";	
		
		private bool query_in_progress;
		private int last_counted_bar;
		private int GMT;
		private bool GMT_SET;	
		private bool ready_to_fetch;
		private int history_length;
		/// <summary>
		/// Upper bound for Days, set by MaxImbalance_Calculation and applied when data has loaded.
		/// </summary>
		private int Max_Days;		
		private int alert_panel_width;
		
		private DrawingTools.Text PanelCoords;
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
		private Border Alternative_Imbalance_Title_Border;
		private CheckBox Alternative_Imbalance_Title_CheckBox;		
		private Label Alternative_Imbalance_Title_Name;	
		private Border Alternative_Imbalance_Border;
		private Canvas ArrowDown_Canvas;
		private Grid ArrowDown_Grid;
		private Image ArrowDown_Icon;		
		private Canvas ArrowUp_Canvas;
		private Grid ArrowUp_Grid;
		private Image ArrowUp_Icon;	
		private Label Close_In_Time;	
		private bool GUIClosing;
		private Point GUI_Clicked_Coords;
		private bool GUI_IsMoving;	
		
		private imb[] IMBALANCE;
		/// <summary>
		/// Raises Elapsed on a thread-pool thread, so TimerEventProcessor hands its work back
		/// through TriggerCustomEvent.
		/// </summary>
		private Timer myTimer;
		/// <summary>
		/// Highest and lowest price of the current period. They carry over between
		/// process_online_data calls and restart at 0 when a new period begins, with 0 meaning not
		/// yet set.
		/// </summary>
		private double globalClusterHigh;
		private double globalClusterLow;		
		
		private EvraLorTools.EvraLor_Authorizer Authorizer;		
		private string lastticktime;
		private string prevticktime;
		private string master_tick_time;
		private string myprice;	
		/// <summary>
		/// Latest ask and bid quotes. type_askbid records which side quoted last (1 for ask, 2 for
		/// bid) and settles ties when trades are classified.
		/// </summary>
		private double last_ask;
		private double last_bid;
		private int type_askbid;
		private long DailyVolume;
		private double last_price;
		private double prev_price;
		private long lastvolume;
		/// <summary>
		/// 1 marks a trade taken at the ask and 2 a trade at the bid. It keeps its previous value
		/// when no classification rule matches.
		/// </summary>
		private int tick_type;
		private int prev_tick_type;
		private long aggregate_volume;
		private long master_tick_id;
		private double master_price;
		private int ticknumber;
		private long tick_id;
		private DateTime prevtime;

		/// <summary>
		/// Set under OnlineObject whenever a trade is added to the current-minute maps.
		/// process_online_data does nothing while it is false unless forced, and clears it when it
		/// finishes.
		/// </summary>
		private bool new_online_data;		
        private Border GUI_AdvancedBorder;
        private Slider GUI_ImbalanceMajorSlider;
        private Label GUI_ImbalanceMajorSlider_Title;
        private Label GUI_ImbalanceMajorSlider_MinValue;
        private Label GUI_ImbalanceMajorSlider_MaxValue;
		private TextBox GUI_ImbalanceMajorSlider_TextBox;		
        private Slider GUI_ImbalanceRatioSlider;
        private Label GUI_ImbalanceRatioSlider_Title;
        private Label GUI_ImbalanceRatioSlider_MinValue;
        private Label GUI_ImbalanceRatioSlider_MaxValue;
		private TextBox GUI_ImbalanceRatioSlider_TextBox;		
        private Slider GUI_Alternative_ImbalanceMajorSlider;
        private Label GUI_Alternative_ImbalanceMajorSlider_Title;
        private Label GUI_Alternative_ImbalanceMajorSlider_MinValue;
        private Label GUI_Alternative_ImbalanceMajorSlider_MaxValue;
		private TextBox GUI_Alternative_ImbalanceMajorSlider_TextBox;		
        private Slider GUI_Alternative_ImbalanceRatioSlider;
        private Label GUI_Alternative_ImbalanceRatioSlider_Title;
        private Label GUI_Alternative_ImbalanceRatioSlider_MinValue;
        private Label GUI_Alternative_ImbalanceRatioSlider_MaxValue;
		private TextBox GUI_Alternative_ImbalanceRatioSlider_TextBox;		
		private Image GUI_AlertBell_Image;

        /// <summary>
        /// Configure and DataLoaded both call DefaultValues, so a reload starts from empty state.
        /// Terminated undoes the timer and chart event hooks that DataLoaded adds.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {                
                Description									= @"Imbalance by orderflow-vendor.example";
                Name										= "EvraLor #Imbalance";
                Calculate									= Calculate.OnEachTick;
                IsOverlay									= true;
                BarsRequiredToPlot							= 0;
                DisplayInDataBox							= true;
                DrawOnPricePanel							= true;
                DrawHorizontalGridLines						= true;
                DrawVerticalGridLines						= true;
                PaintPriceMarkers							= true;
                IsAutoScale									= false;
				ScaleJustification							= ScaleJustification.Right;
                IsSuspendedWhileInactive					= false;
                DaysToLoad									= 2;
                FuturesSpotAdjustment						= true;
                ModifyBasis									= 0;
                ReverseChart								= false;				
				Alert_File									= "Alert3";
				Alert_Enabled								= false;	
				GUI											= true;	
				AdvancedGUI									= false;				
				UseLocalFeedData							= true;					
				BellAnimation                    			= true;
				ResizeOnAlert                    			= true;
				DaysAgo										= 0;	
				Alerts_per_Imbalance						= 2;	
				CalculateMode								= true;
				ImbalanceMajorValue							= 30;
				ImbalanceMinorValue							= 1;
				ImbalanceRatio								= 4.0;
				Alternative_ImbalanceMajorValue				= 30;
				Alternative_ImbalanceRatio					= 8.0;
				Alternative_ImbalanceMinorValue				= 1;										
                AskBidMode									= true;
                ZeroSideMode								= false;
                Calculate_WholeCandlePrice					= true;
                Calculate_HighestLowestPrice				= false;
                Unfinished_Auctions							= false;
				ToolTipBidAsk								= true;
				
				MinObjectWidth								= 4;
				MaxObjectWidth								= 40;
				ObjectOpacity								= 25;	
				UnfinishedObjectOpacity						= 15;
				MinimumRatio								= 1.5;				
            }
            else if (State == State.Configure)
            {
				// Runs on every reconfigure, so earlier drawings, the panel and collected data are
				// dropped before the new settings take effect.
				RemoveDrawObjects();
				DisposeGUI();
				DefaultValues();
				evralor_client = "CDPJ" + EvraLorTools.Get_EvraLor_Client_ID();	
				// Exceptions from clearing the alert collections are swallowed so configuration
				// can continue.
				try
				{
					AlertTrigger.Clear();
					PlayAlert.Clear();
				}
				catch{}
			}
            else if (State == State.Terminated)
            {
				Array.Resize(ref IMBALANCE, 0);					
				HighLow.Clear();				
				Client.Dispose();
				DisposeGUI();	
				
				// Disabling the timer stops new Elapsed events. Removing the handler drops the
				// timer's reference to this indicator.
				if(myTimer != null)
				{
					myTimer.Enabled = false;
					myTimer.Elapsed -= new ElapsedEventHandler(TimerEventProcessor);
					myTimer = null;		
				}
				
				// ChartControl is null when there is no chart, so chart events are hooked and
				// unhooked only when it exists.
				if(ChartControl != null)
				{
					ChartControl.MouseMove	-= PanelMove_MouseMove;
					ChartControl.SizeChanged -= Window_SizeChanged;			
			    }  
				PanelCoords = null;					
				RemoveDrawObjects();              
            }
			else if (State == State.DataLoaded)
			{
				// The 250 ms interval only sets how often IndicatorBuild is polled. The fetch
				// itself is throttled by myUpdateTime.
				myTimer		   				= new Timer(250);
				myTimer.Elapsed 			+= new ElapsedEventHandler(TimerEventProcessor);
				myTimer.Enabled 			= true;
				Client.Timeout 				= TimeSpan.FromSeconds(30);                
				DefaultValues();
				// Days starts at DaysToLoad and is then capped. For example, DaysToLoad 10, a
				// first bar 3.5 days old and DaysAgo 0 give Max_Days 3 + 1 = 4, so Days becomes 4.
				Days                  		= DaysToLoad;					
				MaxImbalance_Calculation();
				if(Days > Max_Days)
					Days = Max_Days;
				if(ChartControl != null)
				{
					ChartControl.MouseMove 	+= PanelMove_MouseMove;
					ChartControl.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
				}
				BuildGUI();
			}			
        }
		
		/// <summary>
		/// Counts the whole days from the first loaded bar to now, adds one for today, subtracts
		/// DaysAgo and caps the result at 5. With no bars the value stays at 5.
		/// </summary>
		private void MaxImbalance_Calculation()
		{		
			Max_Days = 5;			

			if(ChartBars.Count > 0)
				Max_Days = (DateTime.Now -  Time.GetValueAt(0)).Days + 1 - DaysAgo;

			if(Max_Days > 5)
				Max_Days = 5;			

		}		
		/// <summary>
		/// Resets per-run state. Setting myUpdateTime to now makes the next IndicatorBuild fetch at
		/// once. It also clears the instrument name that OnMarketData matches against, drops stored
		/// imbalances and tick counters, and brings dependent settings into line.
		/// </summary>
		private void DefaultValues()
		{						
			myUpdateTime = DateTime.Now;				
			query_in_progress = false;		
			EvraLor_Instrument = "";			
			Days = DaysToLoad;
			
			if(IMBALANCE != null)
			{
				Array.Resize(ref IMBALANCE, 0);
				IMBALANCE = null;
			}
			
			HighLow.Clear();	
			MaxStrike = 0;
			
			last_ask 			= 0;
			last_bid 			= 0;
			type_askbid			= 0;
			DailyVolume			= 0;
			last_price			= 0;
			prev_price			= 0;
			lastvolume			= 0;
			tick_type			= 0;
			prev_tick_type		= 0;
			aggregate_volume	= 0;
			
			master_tick_id		= 0;
			master_price		= 0;
			ticknumber			= 0;
			tick_id				= 0;
			
			skip_first_record	= true;
			// Ratios are rounded to one decimal place, e.g. 4.26 becomes 4.3.
			ImbalanceRatio		= Math.Round(ImbalanceRatio, 1);
			Alternative_ImbalanceRatio = Math.Round(Alternative_ImbalanceRatio, 1);
			
			// Each major threshold is raised to at least its minor one, e.g. major 0 with minor 1
			// becomes 1. The alternative ratio is likewise kept no lower than the main ratio.
			if(ImbalanceMajorValue < ImbalanceMinorValue)
				ImbalanceMajorValue = ImbalanceMinorValue;			
			
			if(Alternative_ImbalanceMajorValue < Alternative_ImbalanceMinorValue)
				Alternative_ImbalanceMajorValue = Alternative_ImbalanceMinorValue;
			
			if(Alternative_ImbalanceRatio < ImbalanceRatio)
				Alternative_ImbalanceRatio = ImbalanceRatio;				
			
			// Unfinished auctions stay on only when both Calculate_HighestLowestPrice and
			// CalculateMode are on, the same three-way condition that process_online_data tests.
			if(Calculate_HighestLowestPrice == false || CalculateMode == false)
				Unfinished_Auctions = false;			
			
			if(ChartControl != null)
			{	
				// The authorizer is created asynchronously on the chart dispatcher. If its
				// constructor throws, the exception is swallowed and Authorizer stays null, so a
				// later DefaultValues call tries again.
				if(Authorizer == null)
				{
					Dispatcher.InvokeAsync((() =>
					{
						try
						{
							Authorizer= new EvraLorTools.EvraLor_Authorizer();	
						}
						catch{}
					}));		
				}
			}
		}
		
		/// <summary>
		/// Runs on the timer thread. TriggerCustomEvent runs IndicatorBuild in the indicator's
		/// context, and exceptions there are swallowed so one failed build does not stop later
		/// ticks.
		/// </summary>
		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)	
		{		
			TriggerCustomEvent(o => 
			{ 
				try
				{
					IndicatorBuild();	
				}
				catch{}				
            }, null);
			
			if(GUIClosing)
			{
				UpdateArrowUpIcon();	
			} 
		}		
		
		protected override void OnMarketData(MarketDataEventArgs e)
  		{		
			// Nothing is collected when local feed data is turned off or access has been denied.
			if(UseLocalFeedData == false || got_access_denied)
				return;
			
			// Matches the master instrument name without regard to case, so ticks for any other
			// instrument are ignored.
			if (e.Instrument.MasterInstrument.Name.ToUpper() != EvraLor_Instrument.ToUpper())
                return;
		
			// Quote updates only record the price and which side quoted last, then return.
			if (e.MarketDataType == MarketDataType.Ask)
			{										
				last_ask = e.Price;
				type_askbid = 1;
				return;
			}	
			
			if (e.MarketDataType == MarketDataType.Bid)
			{					
				last_bid = e.Price;
				type_askbid = 2;
				return;
			}			
			
			if (e.MarketDataType == MarketDataType.DailyVolume)
			{
				DailyVolume = e.Volume;	
				return;
			}
			
			// Trades are counted only after a daily volume value has arrived.
			if (e.MarketDataType == MarketDataType.Last && DailyVolume > 0)
			{
				last_price = e.Price;
				lastvolume = e.Volume;
				// This minute-resolution string keys the current cluster, and a change in it marks
				// a new minute.
				lastticktime = e.Time.ToString("yyyy.MM.dd HH:mm");
				// Daily volume plus the trade size, e.g. 1000 + 5 = 1005.
				tick_id = DailyVolume + lastvolume;
				
				// A trade at or above the ask counts as a buy (1), and one at or below the bid as
				// a sell (2). The first two rules prefer the side that quoted last when both tests
				// hold: with ask and bid both at 100.25, a trade at 100.25 and the ask updated
				// last, the result is 1. A price inside the spread takes the side that quoted
				// last.
				if(last_price >= last_ask && last_price > 0 && type_askbid == 1)
					tick_type = 1;
				else if(last_price <= last_bid && last_price > 0 && type_askbid == 2)
					tick_type = 2;
				else if(last_price >= last_ask && last_price > 0)
					tick_type = 1;
				else if(last_price <= last_bid && last_price > 0)
					tick_type = 2;
				else if(type_askbid == 1 && last_price > 0)
					tick_type = 1;
				else if(type_askbid == 2 && last_price > 0)
					tick_type = 2;
				
				// ToString follows the current culture, so a decimal comma is replaced with a
				// point.
				myprice = last_price.ToString().Replace(",", ".");			
				
				// Only trades with a known ask, bid and side are added to the clusters.
				if(last_price > 0 && last_ask > 0 && last_bid > 0 && tick_type > 0 && type_askbid > 0)
				{							
					// On the first trade of a new minute, the previous minute is folded into the
					// period before its maps are cleared below. CurrentClusterTime still holds the
					// old minute here because it is updated only after this call.
					if(lastticktime != prevticktime)
						process_online_data(true);
									
					// The lock keeps these maps from changing while process_online_data reads
					// them.
					lock(OnlineObject)
					{
						if(lastticktime != prevticktime)
						{
							CurrentCluster.Clear();		
							ClusterAskData.Clear();								
							ClusterBidData.Clear();						
						}
						
						if(!CurrentCluster.ContainsKey(last_price))
							CurrentCluster.Add(last_price, true);							
						
						CurrentClusterTime = lastticktime;							
						
						// Volume is summed per price on the classified side, e.g. ask trades of 3
						// and 2 at 100.25 give ClusterAskData[100.25] = 5.
						if(tick_type == 1)
						{
							if(ClusterAskData.ContainsKey(last_price))
								ClusterAskData[last_price] = ClusterAskData[last_price] + lastvolume;
							else
								ClusterAskData[last_price] = lastvolume;
						}									
						
						if(tick_type == 2)
						{
							if(ClusterBidData.ContainsKey(last_price))
								ClusterBidData[last_price] = ClusterBidData[last_price] + lastvolume;		
							else
								ClusterBidData[last_price] = lastvolume;
						}													
						
						new_online_data = true;
					}
				}
				
				// These previous values update for every trade, including trades skipped by the
				// check above.
				prevticktime = lastticktime;
				prev_price = last_price;
				prev_tick_type = tick_type;					
				prevtime = e.Time;
			}			
		}
		
        /// <summary>
        /// When the scheduled time has passed, moves it forward by UpdateFreq seconds and calls
        /// SetData(false). The chart is redrawn on every call. With UpdateFreq 10, a call at
        /// 12:00:00 fetches data, and the 250 ms calls until 12:00:10 only redraw.
        /// </summary>
        protected void IndicatorBuild()
        {						
			ready_to_fetch = myUpdateTime <= DateTime.Now;
			
			if(ready_to_fetch)
			{
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq); 
				SetData(false);				
			}
			
			ForceRefresh();
		}		
		
		/// <summary>
		/// The current-minute maps grow throughout the minute. LastCluster holds what has already
		/// been added per price, so only the growth since the last call reaches the period totals,
		/// and the period's imbalance records are then rebuilt and replayed.
		/// </summary>
		private void process_online_data(bool forceupdate = false)
		{			
			if(new_online_data == false && forceupdate == false)
				return;
			
			// Does nothing until all three cluster times have been set.
			if(GlobalClusterTime == "" || LastClusterTime == "" || CurrentClusterTime == "")
				return;
			
			DateTime currenttime = DateTime.ParseExact(CurrentClusterTime, "yyyy.MM.dd HH:mm", CultureInfo.InvariantCulture); 
			DateTime globaltime	= DateTime.ParseExact(GlobalClusterTime, "yyyy.MM.dd HH:mm", CultureInfo.InvariantCulture); 
			DateTime lasttime = DateTime.ParseExact(LastClusterTime, "yyyy.MM.dd HH:mm", CultureInfo.InvariantCulture); 					
			
			DateTime Time;
			bool first;			
			
			lock(OnlineObject)
			{			
				int myimb = 0;
				long prevdelta = 0;		
				bool Last_Entry = true;			
				
				// 1 runs the ask/bid ratio test only, 2 the zero-side test only, and 3 both. With
				// both modes off it stays 0, and neither test produces a record.
				if(AskBidMode && ! ZeroSideMode)
					myimb = 1;
				
				if(! AskBidMode && ZeroSideMode)
					myimb = 2;
				
				if(AskBidMode && ZeroSideMode)
					myimb = 3;			
				
				string strrecord = "";			
				double mycurrent_high = globalClusterHigh;
				double mycurrent_low = globalClusterLow;				
				
				// When one or more whole periods have passed, the period data is emptied and its
				// start moves forward in Period() steps, e.g. period 5, start 10:00, current 10:12
				// gives 10:05, then 10:10. The high and low restart from 0.
				if(globaltime.AddMinutes(Period()) <= currenttime)
				{
					GlobalCluster.Clear();
					GlobalClusterAskData.Clear();
					GlobalClusterBidData.Clear();					
					
					while(globaltime.AddMinutes(Period()) <= currenttime)
					{
						globaltime = globaltime.AddMinutes(Period());
						GlobalClusterTime = globaltime.ToString("yyyy.MM.dd HH:mm");								
					}				
										
					mycurrent_high = 0; 
					mycurrent_low = 0;
				}
				
				// A newer minute clears the snapshot, so deltas for that minute start from zero.
				if(lasttime < currenttime)				
				{
					LastCluster.Clear();							
					LastClusterAskData.Clear();
					LastClusterBidData.Clear();					
					lasttime = currenttime;
					LastClusterTime = CurrentClusterTime;
				}								
				
				foreach(KeyValuePair<double, bool> prices in CurrentCluster.Reverse() )
				{							
					double myprice  = prices.Key;					
					
					if(!GlobalCluster.ContainsKey(myprice))
						GlobalCluster[myprice] = true;												
					
					if(myprice > mycurrent_high || mycurrent_high == 0)
						mycurrent_high = myprice;
					if(myprice < mycurrent_low || mycurrent_low == 0)
						mycurrent_low = myprice;
				}		
				
				// prevdelta holds the ask volume of the level visited just before this one. Unless
				// CalculateMode is on, each level's bid is compared with that neighbouring ask.
				foreach(KeyValuePair<double, bool> prices in GlobalCluster.Reverse())
				{							
					double myprice  = prices.Key;
					long globask = 0;
					long globbid = 0;
					long lastask = 0;
					long lastbid	= 0;
					long currentask	= 0;
					long currentbid	= 0;					
					
					if(myprice > mycurrent_high)
						mycurrent_high = myprice;
					if(myprice < mycurrent_low)
						mycurrent_low = myprice;					
					
					if(GlobalClusterAskData.ContainsKey(myprice))
						globask = GlobalClusterAskData[myprice];
					
					if(GlobalClusterBidData.ContainsKey(myprice))
						globbid = GlobalClusterBidData[myprice];				
					
					if(LastClusterAskData.ContainsKey(myprice))
						lastask = LastClusterAskData[myprice];	
					
					if(LastClusterBidData.ContainsKey(myprice))
						lastbid = LastClusterBidData[myprice];						

					if(ClusterAskData.ContainsKey(myprice))
						currentask  = ClusterAskData[myprice];						
					
					if(ClusterBidData.ContainsKey(myprice))
						currentbid  = ClusterBidData[myprice];

					// The current counts are never allowed to fall below the snapshot, so the
					// delta added below is never negative.
					if(currentask < lastask)
						currentask = lastask;
					if(currentbid < lastbid)
						currentbid = lastbid;
					
					// Adds only the change since the snapshot: a period ask of 50, a snapshot of
					// 20 and a current value of 26 give 50 - 20 + 26 = 56.
					long myask = globask - lastask + currentask;
					long mybid = globbid - lastbid + currentbid;

					LastClusterAskData[myprice] = currentask;					
					LastClusterBidData[myprice] = currentbid;					
					GlobalClusterAskData[myprice] = myask;					
					GlobalClusterBidData[myprice] = mybid;						
					
					// With CalculateMode on, the level's own ask is compared with its bid.
					// Otherwise the first level visited has no neighbour and is skipped.
					if(CalculateMode)
						prevdelta = myask;
					
					if(CalculateMode || !Last_Entry)										
					{						
						(OnlineImbalance[globaltime] as Hashtable)?.Remove(myprice);						
						
						if(myimb == 1 || myimb == 3) //ask bid
						{
							if(prevdelta > 0 && mybid > 0)
							{
								// A record is made when one side is at least MinimumRatio times
								// the other and the smaller side reaches ImbalanceMinorValue, e.g.
								// ask 12 and bid 4 give 12 / 4 = 3, which passes a ratio of 1.5
								// when the minor value is 4 or less.
								if(mybid >= ImbalanceMinorValue && (double)prevdelta / (double)mybid >= MinimumRatio || prevdelta >= ImbalanceMinorValue && (double)mybid / (double)prevdelta >= MinimumRatio)
								{
									// The fields, separated by semicolons, are period time, price,
									// ask-side volume, bid volume, period high and period low.
									strrecord = GlobalClusterTime + ";" + myprice.ToString() + ";" + prevdelta.ToString() + ";" + mybid.ToString() + ";" + mycurrent_high.ToString() + ";" + mycurrent_low.ToString();
									
									if(!OnlineImbalance.ContainsKey(globaltime))
										OnlineImbalance[globaltime] = new Hashtable();
									
									(OnlineImbalance[globaltime] as Hashtable)[myprice] = strrecord;
									
									SortedImbalance[globaltime] = true;
								}
							}
						}
						
						if(myimb == 2 || myimb == 3) //zero ask or bid
						{
							// One side is empty and the other reaches the minor value. The
							// period's high and low prices are excluded here and are left to the
							// unfinished-auction test.
							if(prevdelta == 0 && mybid >= ImbalanceMinorValue || mybid == 0 && prevdelta >= ImbalanceMinorValue)
							{
								if(myprice != mycurrent_high && myprice != mycurrent_low)
								{
									strrecord = GlobalClusterTime + ";" + myprice.ToString() + ";" + prevdelta.ToString() + ";" + mybid.ToString() + ";" + mycurrent_high.ToString() + ";" + mycurrent_low.ToString();
									
									if(!OnlineImbalance.ContainsKey(globaltime))
										OnlineImbalance[globaltime] = new Hashtable();
									
									(OnlineImbalance[globaltime] as Hashtable)[myprice] = strrecord;
									
									SortedImbalance[globaltime] = true;
								}
							}
						}							
						
						if(Unfinished_Auctions && CalculateMode && Calculate_HighestLowestPrice) //unfinished auctions
						{
							// At the period's high or low, the smaller side must reach
							// ImbalanceMinorValue, e.g. ask 3, bid 7 with a minor value of 1
							// qualifies.
							if(prevdelta >= mybid && mybid >= ImbalanceMinorValue || mybid >= prevdelta && prevdelta >= ImbalanceMinorValue)
							{
								if(myprice == mycurrent_high ||  myprice == mycurrent_low)
								{
									strrecord = GlobalClusterTime + ";" + myprice.ToString() + ";" + prevdelta.ToString() + ";" + mybid.ToString() + ";" + mycurrent_high.ToString() + ";" + mycurrent_low.ToString();
									
									if(!OnlineImbalance.ContainsKey(globaltime))
										OnlineImbalance[globaltime] = new Hashtable();
									
									(OnlineImbalance[globaltime] as Hashtable)[myprice] = strrecord;
									
									SortedImbalance[globaltime] = true;
								}
							}	
						}						
					}								
					
					prevdelta = myask;
					Last_Entry = false;
				}						
				globalClusterHigh = mycurrent_high;
				globalClusterLow = mycurrent_low;			
				new_online_data = false;			
			}				
			// Each stored period is replayed through ProcessImbalanceLine, and first is true only
			// for the first record passed overall.
			first = true;				
			foreach(KeyValuePair<DateTime, bool> mytime in SortedImbalance)
			{
				Time = mytime.Key;	
				
				if(OnlineImbalance.ContainsKey(Time))
				{					
					// A copy is walked, so finished levels can leave the table inside the loop.
					foreach(DictionaryEntry  item in new Hashtable(OnlineImbalance[Time] as Hashtable))
					{
						ProcessImbalanceLine(item.Value.ToString(), first, false);
						
						// Records from periods older than the current one are drawn once more and
						// then dropped, while records in the current period stay so they can keep
						// updating.
						if(globaltime > Time)						
							(OnlineImbalance[Time] as Hashtable).Remove(item.Key);						
						
						first = false;
					}
					
					if(globaltime > Time)
					{						
						try
						{
							OnlineImbalance[Time] = null;
							OnlineImbalance.Remove(Time);
						}
						catch(Exception){}
					}	
				}				
			}			
		} 		
    }
    
}
