/*
 * Draws a cumulative delta candle chart in its own panel from per-minute volume and delta data
 * fetched over HTTPS, plus live minute updates handed over by EvraLorTools. A 250 ms timer runs
 * IndicatorBuild on the indicator's event thread. Every 15 seconds that pass starts SetData:
 * Send_Query downloads a text table, and GetData merges its minute rows into four sorted
 * dictionaries. On every tick GetOnline writes the current and previous live minute into shared
 * fields. IndicatorBuild folds those minutes into each chart bar, chains each bar's open to the
 * previous close, and writes four plot series that OnRender paints as candles. Receive_Object
 * guards the dictionaries and live-minute fields shared by the download continuation and the timer
 * pass, and a small WPF strip shows authorization state and the resolved instrument.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using System.Net.Http;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Data;
using System.Globalization;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using NinjaTrader.NinjaScript.AddOns;
using ChartFutures = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures;
using EvraLor_Authorizer = NinjaTrader.NinjaScript.AddOns.EvraLorTools.EvraLor_Authorizer;


#endregion

//This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	/// <summary>
	/// No OnBarUpdate is overridden, so every plot value is written from the timer path. The panel
	/// stays empty until the first download has filled the minute dictionaries.
	/// </summary>
	public class EvraLorCumDeltaChart : Indicator
	{
		#region Properties

		/// <summary>
		/// Copied into the GUI field at DataLoaded. When it is false, BuildGUI and
		/// UpdateAuthorizationIcon return at once, so no status strip is created or updated.
		/// </summary>
		[NinjaScriptPropertyAttribute]
		[Display(Name="Display Indicator GUI", Order=1, GroupName="Parameters")]
		public bool Gui
		{ get; set; }

		
		/// <summary>
		/// Sent as the days query parameter. Zero means the value is derived from the loaded chart
		/// at DataLoaded: whole days between now and the oldest bar, plus 2. For example, an oldest
		/// bar 10.5 days back gives 10 + 2 = 12.
		/// </summary>
		[Range(0, 365)]
		[Display(Name="Days to Load", Order=4, GroupName="Parameters")]
		public int Days_in_History
		{ get; set; }

		/// <summary>
		/// Selects the instrument code sent to the server. AUTO sends the literal AUTO, and SetData
		/// maps each listed member to its short code. The chart's own master instrument name is
		/// still sent separately as symbol.
		/// </summary>
		[Display(Name="Instrument as Data Source", Order=5, GroupName="Parameters")]
		public ChartFutures NinjaTraderInstrument_Value
		{
			get
			{
				return this.NinjaTraderInstrument;
			}
			set
			{
				this.NinjaTraderInstrument = value;
			}
		}

		/// <summary>
		/// Negates each bar's delta and swaps which excursion forms the high and the low. On a base
		/// of 100, a bar with delta -10 closes at 110 instead of 90. It also prefixes the strip
		/// label with an arrow.
		/// </summary>
		[Display(Name="Reverse Indicator Data", Order=6, GroupName="Parameters")]
		public bool ReverseChart
		{ get; set; }

		/// <summary>
		/// When true, the running total restarts at zero on the first bar whose open reaches
		/// ResetTime on its own calendar date, provided the previous bar opened before that moment.
		/// </summary>
		[Display(Name="Reset Session Data", Order=1, GroupName="Cum Delta Chart Options")]
		public bool ResetSessionData
		{ get; set; }

		/// <summary>
		/// Only hours and minutes are used; seconds are dropped when the reset moment is built in
		/// IndicatorBuild.
		/// </summary>
		[Display(Name="Reset Time", Order=2, GroupName="Cum Delta Chart Options")]
		public TimeSpan ResetTime
		{ get; set; }

		/// <summary>
		/// When false, every bar starts from zero, so each candle shows only its own delta rather
		/// than a running total.
		/// </summary>
		[Display(Name="CumDelta Cumulative", Order=3, GroupName="Cum Delta Chart Options")]
		public bool Show_Cumulative
		{ get; set; }

		/// <summary>
		/// Brushes cannot go through XML serialization, so the brush is excluded from saved
		/// templates and its string companion below carries the value instead.
		/// </summary>
		[XmlIgnore]
		[Display(Name="BarColorDown", Description="Color of Down bars", Order=2, GroupName="Visual")]
		public System.Windows.Media.Brush BarColorDown
		{
			get { return barColorDown; }
			set { barColorDown = value; }
		}

		/// <summary>
		/// Hidden from the property grid; round-trips barColorDown through NinjaTrader's brush
		/// string format when a workspace or template is saved or loaded.
		/// </summary>
		[Browsable(false)]
		public string BarColorDownSerializable
		{
			get { return Serialize.BrushToString(barColorDown); } 
			set { barColorDown = Serialize.StringToBrush(value); }
		}

		/// <summary>
		/// Persisted through BarColorUpSerializable in the same way as the down color; used to fill
		/// bodies whose close is drawn above the open.
		/// </summary>
		[XmlIgnore]
		[Display(Name="BarColorUp", Description="Color of Up bars", Order=1, GroupName="Visual")]
		public System.Windows.Media.Brush BarColorUp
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
		
	
		/// <summary>
		/// Also persisted through its string companion; OnRender uses it for wicks, flat-bar lines
		/// and body outlines.
		/// </summary>
		[XmlIgnore]
		[Display(Name="ShadowColor", Description="Wick/tail color", Order=3, GroupName="Visual")]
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
		
		/// <summary>
		/// Line width in pixels for wicks and outlines. It also widens the candle body by twice its
		/// value in OnRender, and the outline is inset by half of it.
		/// </summary>
		[Range(0, 2)]
		[Display(Name="ShadowWidth", Description="Shadow (tail/wick) width", Order=4, GroupName="Visual")]
		public int ShadowWidth
		{ get { return shadowWidth; } set { shadowWidth = value; } }
		
		/// <summary>
		/// The four plots hold the cumulative open, high, low and close. Only Close has a visible
		/// brush, because OnRender draws the candles itself from all four.
		/// </summary>
		[Browsable(false), XmlIgnore] public Series<double> CumDeltaBarOpen { get { return Values[0]; } }
		[Browsable(false), XmlIgnore] public Series<double> CumDeltaBarHigh { get { return Values[1]; } }
		[Browsable(false), XmlIgnore] public Series<double> CumDeltaBarLow { get { return Values[2]; } }
		[Browsable(false), XmlIgnore] public Series<double> CumDeltaBarClose { get { return Values[3]; } }
		
		#endregion
		
		/// <summary>
		/// Seconds between downloads. IndicatorBuild pushes myUpdateTime forward by this amount
		/// each time it starts SetData.
		/// </summary>
		int UpdateFreq						= 15;
		private DateTime myUpdateTime		= DateTime.MinValue;
		
		/// <summary>
		/// Open time of the bar three bars back once recent data has arrived. It is sent as
		/// lastloaded on the next request and stays MinValue until then.
		/// </summary>
		private DateTime last_loaded	= DateTime.MinValue;
		
		/// <summary>
		/// Sent unchanged as the mtgmt query parameter.
		/// </summary>
		string NinjaTrader_GMT			= "AUTO";

		System.Windows.Media.Brush barColorDown	= Brushes.Red;
		System.Windows.Media.Brush barColorUp	= Brushes.LimeGreen;
		System.Windows.Media.Brush shadowColor	= Brushes.DimGray;
		int shadowWidth						= 1;
		
		/// <summary>
		/// Minute-level history keyed by each minute's open time. All four dictionaries are written
		/// together in GetData and read together in IndicatorBuild, both under Receive_Object. A
		/// key present in VolumeData is expected to exist in the other three as well.
		/// </summary>
		SortedDictionary<DateTime, Int64> VolumeData	= new SortedDictionary<DateTime, Int64>();
		SortedDictionary<DateTime, Int64> DeltaData		= new SortedDictionary<DateTime, Int64>();
		SortedDictionary<DateTime, Int64> MinDeltaData	= new SortedDictionary<DateTime, Int64>();
		SortedDictionary<DateTime, Int64> MaxDeltaData	= new SortedDictionary<DateTime, Int64>();
		
		Dictionary<String,int> AlertTrigger	= new Dictionary<string, int>();
		Dictionary<String,DateTime> PlayAlert = new Dictionary<string,DateTime>();

		/// <summary>
		/// Instrument code taken from the first token of the response header. It drives the strip
		/// label and the EvraLorTools subscription, and it is empty until a header has been read.
		/// </summary>
		private string EvraLor_Instrument 					= "";
		
		DateTime LoadMore_Time		= DateTime.MinValue;
		
		/// <summary>
		/// Lock shared by the download continuation, which may resume on a thread-pool thread, and
		/// the timer-driven bar pass running through TriggerCustomEvent.
		/// </summary>
		private object Receive_Object	= new object();
		String Received_Data			= "";
		
		/// <summary>
		/// Tag that identifies this indicator's live stream. Configure rebuilds it from the CDPA
		/// prefix plus the id returned by EvraLorTools, and ProcessOnlineData ignores rows
		/// addressed to any other tag.
		/// </summary>
		string evralor_client		= "CDPA0000";
		
		/// <summary>
		/// Starts true so that the first response without an alert prefix counts as a change of
		/// state and triggers one authorization refresh.
		/// </summary>
		bool got_access_denied			= true;
		
		/// <summary>
		/// Runtime copy of the Gui property, taken at DataLoaded and checked by the GUI builders.
		/// </summary>
		bool GUI						= true;
		
		/// <summary>
		/// Live minute labels in dd.MM.yyyy HH:mm form, the same format as the history keys.
		/// ProcessOnlineData writes them, and they stay empty until the first live update arrives.
		/// </summary>
		String current_min_time			= "";
		String prev_min_time			= "";
		/// <summary>
		/// Snapshot from the server's row that starts with a star: the open time of the bar it
		/// refers to, the minute it counted last, and that minute's volume and delta.
		/// IndicatorBuild replaces that stale minute with live figures.
		/// </summary>
		String lastknowntime			= "";
		String lastknownminute			= "";

		/// <summary>
		/// A single client is reused for every request and disposed at Terminated;
		/// CancelPendingRequests on it in Send_Query drops any older request still running.
		/// </summary>
		HttpClient Client				= new HttpClient();
		
		ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;		

		/// <summary>
		/// Number of bars the next pass walks back over. It starts at the full bar count, so the
		/// first pass rebuilds every bar, then drops to 3 once the newest bars have data.
		/// </summary>
		int last_counted_bar;
		/// <summary>
		/// Hour offset parsed from the bracketed value in the response header and added to the live
		/// Unix timestamps; zero until GMT_SET becomes true.
		/// </summary>
		int GMT;
		bool GMT_SET;
		bool ready_to_fetch;
		int evralor_clientid;
		int history_length;
		
		/// <summary>
		/// Volume and delta of the current and previous live minute. Each pair is replaced together
		/// with its time label under Receive_Object.
		/// </summary>
		Int64 current_min_volume;
		Int64 current_min_delta;
		Int64 prev_min_volume;
		Int64 prev_min_delta;
		
		Int64 lastknownvolume;
		Int64 lastknowndelta;
		Int64 lastknownmindelta;
		Int64 lastknownmaxdelta;
		
		bool Alert_Enabled;
		
		/// <summary>
		/// Status strip controls, created in BuildGUI and removed in DisposeGUI, always on the
		/// chart's dispatcher.
		/// </summary>
		System.Windows.Controls.Canvas GUI_Panel;
		System.Windows.Controls.Border GUI_Border;
		System.Windows.Controls.Grid GUI_Grid;
		System.Windows.Controls.Canvas Expiration_Canvas;
		System.Windows.Controls.Grid Expiration_Grid;
		System.Windows.Controls.Image Expiration_Icon;
		System.Windows.Controls.Canvas Refresh_Canvas;
		System.Windows.Controls.Grid Refresh_Grid;
		System.Windows.Controls.Image Refresh_Icon;
		System.Windows.Controls.Label Access_Denied_Label;
		System.Windows.Controls.Label GUI_Indicator_Name;
		System.Windows.Controls.Canvas Alert_Canvas;
		System.Windows.Controls.Grid Alert_Grid;
		System.Windows.Controls.Image Alert_Icon;
		
		System.Windows.Media.Pen shadowPen;
		
		/// <summary>
		/// Created lazily on the dispatcher in DefaultValues. It stays null if its constructor
		/// throws, so each use is either null-checked or wrapped in a try.
		/// </summary>
		EvraLor_Authorizer Authorizer;

		private const string IndicatorName		= "#CumDeltaChart";
		
		private const string PoweredByEvraLorCom = " (powered by datafeed.example)";
		
		/// <summary>
		/// SetDefaults registers the four plots in the order that the Values indexes of the series
		/// properties rely on. Configure and DataLoaded both reset state through DefaultValues.
		/// Terminated stops the timer and releases the client, the dictionaries and the GUI.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State.Equals(NinjaTrader.NinjaScript.State.SetDefaults))
			{
				Description	 		= "Market Data by datafeed.example";
				Name				= "EvraLor " + IndicatorName;
				
				Calculate										= NinjaTrader.NinjaScript.Calculate.OnBarClose;
				IsOverlay										= false;
				BarsRequiredToPlot								= 0;
				DisplayInDataBox								= true;
				DrawOnPricePanel								= true;
				DrawHorizontalGridLines							= true;
				DrawVerticalGridLines							= true;
				PaintPriceMarkers								= true;
				ScaleJustification								= NinjaTrader.Gui.Chart.ScaleJustification.Right;
				//Disable this property if your indicator requires custom values that cumulate with each new market data event. 
				//See Help Guide for additional information.
				IsSuspendedWhileInactive						= false;
				
				Days_in_History									= 0;
				Gui												= true;
				
				ResetSessionData								= false;
				ResetTime										= new TimeSpan(00,00,00);
				Show_Cumulative									= true;
				ReverseChart									= false;
				
				AddPlot(Brushes.Transparent, "CumDeltaBarOpen");
				AddPlot(Brushes.Transparent, "CumDeltaBarHigh");
				AddPlot(Brushes.Transparent, "CumDeltaBarLow");
				AddPlot(Brushes.DimGray, "CumDeltaBarClose");
			}
			else if (State == State.Configure)
			{
				DefaultValues();
				evralor_client	= "CDPA" + EvraLorTools.Get_EvraLor_Client_ID();
				
			}
			else if (State == State.Terminated)
			{
				if (VolumeData != null) VolumeData.Clear();
				if (DeltaData != null) DeltaData.Clear();
				if (MinDeltaData != null) MinDeltaData.Clear();
				if (MaxDeltaData != null) MaxDeltaData.Clear();
				if (Client != null) Client.Dispose();
				DisposeGUI();
				// Disabling the timer stops further ticks, and removing the handler drops the
				// timer's reference to this instance before the field is cleared.
				if (myTimer != null)
				{
					myTimer.Enabled = false;
					myTimer.Elapsed -= new ElapsedEventHandler(TimerEventProcessor);
					myTimer = null;
				}
				
			}
			else if (State == State.DataLoaded)
			{
				// The 250 ms ticks drive both the live-minute merge and the 15-second download
				// schedule.
				myTimer = new System.Timers.Timer(250);
				myTimer.Elapsed += new ElapsedEventHandler(TimerEventProcessor);
    			myTimer.Enabled = true;
				
				GUI = Gui;
				DefaultValues();
				BuildGUI();
				// The first pass walks every chart bar; the count is zero when the indicator has
				// no chart.
				last_counted_bar 									= ChartBars != null ? ChartBars.Count : 0;
				if (Days_in_History == 0) 
				{
					// Time.GetValueAt(0) is the oldest loaded bar, so the request covers the whole
					// loaded range plus two days.
					history_length									= (System.DateTime.Now - Time.GetValueAt(0)).Days + 2;
				}
				else
				{
					history_length									= Days_in_History;	
				}
		    }
		}
		
		/// <summary>
		/// Resets the caches, the live-minute state and the fetch schedule. Setting myUpdateTime to
		/// now makes the next tick start a download immediately.
		/// </summary>
		protected void DefaultValues()
		{
			last_counted_bar 			= 0;
			myUpdateTime 				= DateTime.Now;
			
			VolumeData.Clear();
			DeltaData.Clear();
			MinDeltaData.Clear();
			MaxDeltaData.Clear();
			
			query_in_progress			= false;
			EvraLor_Instrument		= "";
			current_min_time			= "";
			current_min_volume			= 0;
			current_min_delta			= 0;
			prev_min_time				= "";
			prev_min_volume				= 0;
			prev_min_delta				= 0;
			
			lastknowntime				= "";
			lastknownminute				= "";
			lastknownvolume				= 0;
			lastknowndelta				= 0;
			// Applies to each request. A request that times out throws into Send_Query's catch and
			// leaves the received text empty.
			Client.Timeout				= TimeSpan.FromSeconds(30);
			
			// The authorizer owns a window, so it is constructed on the UI dispatcher, and only
			// once per indicator instance.
			if (ChartControl != null && Authorizer == null)
			{
				Dispatcher.InvokeAsync((Action)(() =>
				{
					try
					{
						Authorizer				= new EvraLor_Authorizer();
					}
					catch {}
				}));
			}
		}
		
		private System.Timers.Timer myTimer;
		
		/// <summary>
		/// Runs on a timer thread. TriggerCustomEvent hands IndicatorBuild to the indicator's event
		/// thread with the bar-series indexes synchronized, and any exception is swallowed so the
		/// timer keeps ticking.
		/// </summary>
		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			TriggerCustomEvent(o =>
			{
				try 
				{ 
					IndicatorBuild();
				} 
				catch {}
			}, null);
			ForceRefresh();
		}
		
		/// <summary>
		/// Builds the strip label. The checks run in order, and later matches overwrite earlier
		/// ones: a known code gets its long name, ReverseChart adds an arrow, four currency codes
		/// get a restated reversed pair, and N/A becomes No Data. An unknown non-empty code becomes
		/// #code, and any code containing Alert finally becomes ACCESS DENIED. For example, 6J with
		/// ReverseChart gives ↕ #6J as USD/JPY.
		/// </summary>
		private string Get_Full_Instrument_Name(bool res = true)
		{
			string _inst					= "Loading...";
		
			
			if (EvraLor_Instrument == "6A") _inst				= "#6A AUD/USD";
			if (EvraLor_Instrument == "6B") _inst				= "#6B GBP/USD";
			if (EvraLor_Instrument == "6C") _inst				= "#6C CAD/USD";
			if (EvraLor_Instrument == "6E") _inst				= "#6E EUR/USD";
			if (EvraLor_Instrument == "6J") _inst				= "#6J JPY/USD";
			if (EvraLor_Instrument == "6S") _inst				= "#6S CHF/USD";
			if (EvraLor_Instrument == "6N") _inst				= "#6N NZD/USD";
			if (EvraLor_Instrument == "6M") _inst				= "#6M MXN/USD";
			if (EvraLor_Instrument == "FDAX") _inst			= "#FDAX Dax40";
			
			if (EvraLor_Instrument == "BRN") _inst				= "#BRN Brent Oil";
			if (EvraLor_Instrument == "CL") _inst				= "#CL Crude Oil";
			
			if (EvraLor_Instrument == "GC") _inst				= "#GC Gold (XAU/USD)";
			
			if (EvraLor_Instrument == "ES") _inst				= "#ES S&P500";
			if (EvraLor_Instrument == "NQ") _inst				= "#NQ Nasdaq100";
			if (EvraLor_Instrument == "MNQ") _inst				= "#MNQ Micro Nasdaq";
			if (EvraLor_Instrument == "YM") _inst				= "#YM Dow Jones";
			if (EvraLor_Instrument == "DX") _inst				= "#DX Dollar Index";
			if (EvraLor_Instrument == "ZB") _inst				= "#ZB US Bonds";
			
			if (EvraLor_Instrument == "NG") _inst				= "#NG Natural Gas";
			if (EvraLor_Instrument == "SI") _inst				= "#SI Silver (XAG/USD)";
			if (EvraLor_Instrument == "HG") _inst				= "#HG Copper";
			if (EvraLor_Instrument == "ZW") _inst				= "#ZW Wheat";
			
			if (EvraLor_Instrument == "BTC") _inst				= "#BTC Bitcoin";
			if (EvraLor_Instrument == "RI") _inst				= "#RI RTS Index";
			if (EvraLor_Instrument == "ETH") _inst				= "#ETH Etherium";
			
			if (EvraLor_Instrument == "FESX") _inst			= "#FESX EuroStoxx";
			
			if (EvraLor_Instrument == "NIFTY") _inst			= "#NIFTY NSE Index";
			
			if (EvraLor_Instrument == "BANKNIFTY") _inst		= "#BANKNIFTY NSE Index";
			
			if (EvraLor_Instrument == "RTY") _inst				= "#RTY Russel 2000";
			
			if (EvraLor_Instrument == "WIN") _inst				= "#WIN iBovespa Index";
			if (EvraLor_Instrument == "WDO") _inst				= "#WDO USD/BRL";
			
			if (ReverseChart && _inst != "Loading...") _inst = "↕ " + _inst;
			if (EvraLor_Instrument == "6C" && ReverseChart) _inst				= "↕ #6C as USD/CAD";
			if (EvraLor_Instrument == "6J" && ReverseChart) _inst				= "↕ #6J as USD/JPY";
			if (EvraLor_Instrument == "6S" && ReverseChart) _inst				= "↕ #6S as USD/CHF";
			if (EvraLor_Instrument == "6M" && ReverseChart) _inst				= "↕ #6M as USD/MXN";
			
			if (EvraLor_Instrument == "N/A") _inst		= "No Data";
			
			if (_inst == "Loading..." && EvraLor_Instrument != "") _inst = "#" + EvraLor_Instrument;
			
			if (EvraLor_Instrument.Contains("Alert")) _inst = "ACCESS DENIED";

			// With res false the label is suppressed entirely. Otherwise it is bracketed with
			// padding, for example "   [ #ES S&P500 ] ".
			if (res)
			{
				
				return "   [ " + _inst + " ] ";
			}
			else
			{
				
				return "";
			}
		}
		
		/// <summary>
		/// Builds the four plots from the minute caches. Bars are walked from bar_number =
		/// last_counted_bar - 1 down to 0. Because Time and the plot series are indexed bars-ago,
		/// that order runs oldest to newest, so CumDeltaBarClose[bar_number + 1] is already final
		/// when the next bar reads it as its open.
		/// </summary>
		protected void IndicatorBuild()
		{
			// SetData is started without being awaited; its download finishes later and is merged
			// by GetData under the same lock.
			ready_to_fetch = myUpdateTime <= DateTime.Now;
			if (ready_to_fetch)
			{
				myUpdateTime		= DateTime.Now.AddSeconds((double)UpdateFreq);
				SetData();
			}
			// Live minutes are pulled on every 250 ms tick, independently of the 15-second
			// download cycle.
			GetOnline();
		
		    // Nothing can be drawn until the first download has filled the history.
		    if (VolumeData.Count() == 0) return;
			
			Int64 volume				= 0;
			Int64 delta					= 0;
			Int64 mindelta				= 0;
			Int64 maxdelta				= 0;
			
			// Held for the whole pass so that GetData and ProcessOnlineData cannot change the
			// caches or the live minutes partway through.
			lock (Receive_Object)
			{
			for (int barIndex = last_counted_bar; barIndex > 0; barIndex--)
			{
				int bar_number			= barIndex - 1;
				
				// NinjaTrader stamps bars with their close time, so subtracting the period gives
				// the open. For example, a 5-minute bar stamped 10:05 covers the minutes keyed
				// 10:00 through 10:04.
				DateTime current_time	= Time[bar_number].AddMinutes((double)(-1*Period()));
				string current_dt_time	= current_time.ToString("dd.MM.yyyy HH:mm");
				
				DateTime opentime		= Time[bar_number].AddMinutes((double)(-1*Period()));
				DateTime closetime		= Time[bar_number];
								
				volume					= 0;
				delta					= 0;
				mindelta				= 0;
				maxdelta				= 0;
				
				
				// On 1-minute charts the bar open is exactly one dictionary key. A missing key
				// leaves all four values at zero.
				if (Period() == 1)
				{
					if (VolumeData.ContainsKey(opentime))
					{
						volume			= VolumeData[opentime];
						delta			= DeltaData[opentime];
						mindelta		= MinDeltaData[opentime];
						maxdelta		= MaxDeltaData[opentime];
					}
						
						
				}
				else
				{
					try
					{
						// Volume is the sum of every minute in the half-open window from opentime
						// up to, but not including, closetime.
						volume			= VolumeData.Where(kvp => kvp.Key >= opentime && kvp.Key < closetime).Sum(o => o.Value);
					
						// Intrabar extremes are rebuilt by offsetting each minute's own min and
						// max by the delta accumulated before that minute. For example, minutes
						// (delta 10, min -3, max 12) then (delta -20, min -25, max 5) give min -3
						// then 10 - 25 = -15, max 12 then 10 + 5 = 15, and a bar delta of -10.
						// Both extremes start at zero, so the range always includes the bar's
						// open.
						IEnumerable<KeyValuePair<DateTime, Int64>> prices = DeltaData.Where(kvp => kvp.Key >= opentime && kvp.Key < closetime);
						delta			= 0;
						foreach (KeyValuePair<DateTime, Int64> price in prices)
						{
							if (mindelta > delta + MinDeltaData[price.Key])
							{
								mindelta	= delta + MinDeltaData[price.Key];
							}
							if (maxdelta < delta + MaxDeltaData[price.Key])
							{
								maxdelta	= delta + MaxDeltaData[price.Key];
							}
							delta 		= delta + DeltaData[price.Key];
						}
					}
				catch {}

				}
				
				// Zero volume is treated as no history for this bar, which lets the live-only
				// branch below fill the newest bar.
				bool HasDelta				= (volume > 0);
			
				Int64 last_cum_delta		= 0;
				
				try
				{
					// A bar opens at the previous, older bar's close. On the oldest bar the index
					// is out of range, the catch leaves 0, and the running total starts there.
					last_cum_delta			= (Int64)CumDeltaBarClose[bar_number+1];
				}
				catch {}
				

				
				// reset session data
				try
				{
					// An older bar must exist for the comparison. With ResetTime 17:00, for
					// example: the previous bar opens at 16:55 and this bar at 17:00, so 16:55 <
					// 17:00 <= 17:00 and the open is forced to 0.
					if (ResetSessionData && bar_number < ChartBars.Count - 1)
					{
						DateTime prevbar_opentime		= Time[bar_number+1].AddMinutes((double)(-1*Period()));
						DateTime currentbar_opentime	= Time[bar_number].AddMinutes((double)(-1*Period()));
						DateTime reset_session_time		= new DateTime(currentbar_opentime.Year, currentbar_opentime.Month, currentbar_opentime.Day, ResetTime.Hours, ResetTime.Minutes, 0);
		
						if (((prevbar_opentime < reset_session_time) && (currentbar_opentime >= reset_session_time)))
						{
							last_cum_delta = 0;
						}
					}
					if (!Show_Cumulative)
					{
						last_cum_delta = 0;
					}
					
					// Once one of the three newest bars has volume, later passes revisit only
					// those three bars. last_loaded becomes the open of the bar three back, so the
					// next request can start from there.
					if (bar_number < 3 & HasDelta)
					{
						last_counted_bar 						= 3;				
						last_loaded								= Time[3].AddMinutes((double)(-1*Period()));
					}

					// check online data
					if (current_dt_time == lastknowntime && current_min_time != "")
					{
						try
						{
							DateTime dt_last_open_time			= DateTime.ParseExact(lastknowntime, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
							DateTime dt_last_delta_time			= DateTime.ParseExact(lastknownminute, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
							DateTime dt_current_min_time		= DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
							DateTime dt_prev_min_time			= DateTime.ParseExact(prev_min_time, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);

							// The server's total for this bar already includes lastknowndelta for
							// lastknownminute. If that minute is now the previous live minute, its
							// live final delta replaces it, and the current live minute is added
							// too when it lies before the close. For example, a bar delta of 50
							// with lastknowndelta 8, a live previous minute of 12 and a current
							// minute of 5 inside the bar gives 50 - 8 + 12 + 5 = 59.
							if (dt_last_delta_time == dt_prev_min_time)
							{
								delta						= delta - lastknowndelta + prev_min_delta;
								if (dt_current_min_time < closetime)
								{
									delta					= delta + current_min_delta;
								}
							}
							// If the snapshot minute is still the live current minute, only its
							// figure is swapped for the fresher one.
							if (dt_last_delta_time == dt_current_min_time)
							{
								delta						= delta - lastknowndelta + current_min_delta;
							}
						}
						catch (Exception)
						{
						}
					}
		
				
				} catch (Exception) {
				}
				// The newest bar with no history yet is built from the live minutes alone. It
				// follows the same open, reset and non-cumulative rules as the block above.
				if (bar_number == 0 && !HasDelta)
				{
					try
					{
						last_cum_delta					= 0;
						try
						{
							last_cum_delta					= (Int64)CumDeltaBarClose[bar_number+1];
						}
						catch {}
						
						// reset session data
						if (ResetSessionData && bar_number < ChartBars.Count - 1)
						{
							DateTime prevbar_opentime		= Time[bar_number+1].AddMinutes((double)(-1*Period()));
							DateTime currentbar_opentime	= Time[bar_number].AddMinutes((double)(-1*Period()));
							DateTime reset_session_time		= new DateTime(currentbar_opentime.Year, currentbar_opentime.Month, currentbar_opentime.Day, ResetTime.Hours, ResetTime.Minutes, 0);
			
							if (((prevbar_opentime < reset_session_time) && (currentbar_opentime >= reset_session_time)))
							{
								last_cum_delta = 0;
							}
						}
						if (!Show_Cumulative)
						{
							last_cum_delta = 0;
						}

						
						// Matches when the bar opened at the previous live minute. The current
						// minute is added if it falls before the bar's close stamp.
						if (current_dt_time == prev_min_time)
						{
							delta		= prev_min_delta;
							try
							{
								if (DateTime.ParseExact(current_min_time, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture) < Time[bar_number])			delta		= delta + current_min_delta;
							}
							catch {}
						}
						// When the bar opened at the current live minute, only that minute counts.
						if (current_dt_time == current_min_time)				delta		= current_min_delta;
					

				} catch (Exception) {
				}
				}

				
				try
				{
					// The range is stretched so that the close always lies between the low and the
					// high.
					if (delta > maxdelta)
					{
						maxdelta = delta;
					}
					if (delta < mindelta)
					{
						mindelta = delta;
					}
					
					// ReverseChart negates the delta, so the former minimum becomes the high and
					// the maximum becomes the low. Example with base 100, delta -10, min -15, max
					// 15: normal gives O100 H115 L85 C90; reversed gives O100 H115 L85 C110.
					CumDeltaBarOpen[bar_number]			= last_cum_delta;
					CumDeltaBarHigh[bar_number]			= last_cum_delta + (!ReverseChart ? maxdelta : -1 * mindelta);
					CumDeltaBarLow[bar_number]			= last_cum_delta + (!ReverseChart ? mindelta : -1 * maxdelta);
					CumDeltaBarClose[bar_number]		= last_cum_delta + delta * (!ReverseChart ? 1 : -1);
				}
				catch {}
				
				}
			}
			ForceRefresh();
		}
		
		private void Alert(string key)
		{
		}
		
		/// <summary>
		/// Bar length in minutes, used both for open-time arithmetic and for the timeframe
		/// parameter. Minute bars give their value, daily bars 1440 and weekly bars 10080; any
		/// other type falls back to 60.
		/// </summary>
		protected int Period()
		{
			int period		= 60;
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute)
				period		= Bars.BarsPeriod.Value;
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day)
				period		= 1440;
			if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)
				period		= 10080;
			
			return period;
		}
		
		/// <summary>
		/// Returns early while a request is still running unless CancelPreviousRequests is set.
		/// Otherwise it translates the instrument choice to the server code, rejects bar types
		/// other than minute, day and week, then hands off to Send_Query without awaiting it.
		/// </summary>
		protected async Task SetData(bool CancelPreviousRequests = false)
		{
			if (query_in_progress && !CancelPreviousRequests)
			{
				return;
			}
			
			string chartinstrument				= "AUTO";
			if (NinjaTraderInstrument != ChartFutures.AUTO)
			{
				switch(NinjaTraderInstrument)
				{
					case ChartFutures.AUDUSD__6A:
						chartinstrument = "6A";
						break;
					case ChartFutures.GBPUSD__6B:
						chartinstrument = "6B";
						break;
					case ChartFutures.USDCAD__6C:
						chartinstrument = "6C";
						break;
					case ChartFutures.EURUSD__6E:
						chartinstrument = "6E";
						break;
					case ChartFutures.USDJPY__6J:
						chartinstrument = "6J";
						break;
					case ChartFutures.USDCHF__6S:
						chartinstrument = "6S";
						break;
					case ChartFutures.NZDUSD__6N:
						chartinstrument = "6N";
						break;
					case ChartFutures.USDMXN__6M:
						chartinstrument = "6M";
						break;
					case ChartFutures.GC__XAUUSD_Gold:
						chartinstrument = "GC";
						break;
					case ChartFutures.CL__Crude_Oil:
						chartinstrument = "CL";
						break;
					case ChartFutures.ES__SP500:
						chartinstrument = "ES";
						break;
					case ChartFutures.NQ__Nasdaq100:
						chartinstrument = "NQ";
						break;
					case ChartFutures.MNQ__Micro_Nasdaq:
						chartinstrument = "MNQ";
						break;
					case ChartFutures.YM__Dow_Jones_US30:
						chartinstrument = "YM";
						break;
					case ChartFutures.FDAX__Dax40:
						chartinstrument = "FDAX";
						break;
					case ChartFutures.RTY__Russel_2000:
						chartinstrument = "RTY";
						break;
					case ChartFutures.BRN__Brent_Oil:
						chartinstrument = "BRN";
						break;
					case ChartFutures.NG__Natural__Gas:
						chartinstrument = "NG";
						break;
					case ChartFutures.SI__XAGUSD_Silver:
						chartinstrument = "SI";
						break;
					case ChartFutures.DX__Dollar_Index:
						chartinstrument = "DX";
						break;
					case ChartFutures.FESX__Euro_Stoxx50:
						chartinstrument = "FESX";
						break;
					case ChartFutures.ZB__US_Bonds:
						chartinstrument = "ZB";
						break;
					case ChartFutures.HG__Copper:
						chartinstrument = "HG";
						break;
					case ChartFutures.ZW__Wheat:
						chartinstrument = "ZW";
						break;
					case ChartFutures.WIN__iBovespa:
						chartinstrument = "WIN";
						break;
					case ChartFutures.WDO__USDBRL:
						chartinstrument = "WDO";
						break;
					case ChartFutures.BTCUSDT__Bitcoin:
						chartinstrument = "BTC";
						break;
					case ChartFutures.ETHUSDT__Etherium:
						chartinstrument = "ETH";
						break;
					case ChartFutures.ADAUSDT__Cardano:
						chartinstrument = "ADAUSD";
						break;
					case ChartFutures.APEUSDT__ApeCoin:
						chartinstrument = "APEUSD";
						break;
					
					case ChartFutures.AVAXUSDT__Avalanche:
						chartinstrument = "AVAXUSD";
						break;
					case ChartFutures.BNBUSDT__Binance_Coin:
						chartinstrument = "BNBUSD";
						break;
					case ChartFutures.DOTUSDT__Polkadot:
						chartinstrument = "DOTUSD";
						break;
					case ChartFutures.FTMUSDT__Fantom:
						chartinstrument = "FTMUSD";
						break;
					case ChartFutures.GMTUSDT__Green_Metaverse:
						chartinstrument = "GMTUSD";
						break;
					case ChartFutures.LINKUSDT__ChainLink:
						chartinstrument = "LINKUSD";
						break;
					case ChartFutures.LITUSDT__Litentry:
						chartinstrument = "LITUSD";
						break;
					case ChartFutures.LTCUSDT__LiteCoin:
						chartinstrument = "LTCUSD";
						break;
					case ChartFutures.NEARUSDT__Near_Protocol:
						chartinstrument = "NEARUSD";
						break;
					case ChartFutures.PEOPLEUSDT_ConstitutionDAO:
						chartinstrument = "PEOPLEUSD";
						break;
					case ChartFutures.SOLUSDT__Solana:
						chartinstrument = "SOLUSD";
						break;
					case ChartFutures.TRXUSDT__Tron:
						chartinstrument = "TRXUSD";
						break;
					case ChartFutures.WAVESUSDT__Waves:
						chartinstrument = "WAVESUSD";
						break;
					case ChartFutures.XRPUSDT__Ripples:
						chartinstrument = "XRPUSD";
						break;
					default:
						chartinstrument = "AUTO";
						break;
				}
			}
			
			chartinstrument							= chartinstrument.ToUpper();
			
			// Two clocks are sent: the machine's local time as usertime, and the same moment
			// converted to NinjaTrader's application time zone as lastopen.
			string timecurrent						= NinjaTrader.Core.Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");
			
			// The chart's master instrument name is sent as symbol even when an explicit
			// instrument code is chosen.
			string symbol							= Instrument.MasterInstrument.Name;
			
			// This check comes after the mapping, so Print reports the unsupported bar type each
			// time a fetch falls due.
			if (Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Minute && Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Day && Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Week)
			{
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());
				return;
			}

			Send_Query(symbol, Period(), DateTime.Now.ToString("yyyy.MM.dd HH:mm"), timecurrent, chartinstrument, last_loaded);
		}
		
		bool query_in_progress = false;

		/// <summary>
		/// Builds the GET request, sets query_in_progress for its duration, and publishes whatever
		/// text arrives, or empty text on failure, before parsing it with GetData. A response
		/// starting with alert, in any letter case, triggers one authorization refresh and one
		/// repeat of the same request.
		/// </summary>
		private async Task Send_Query(string symbol, int period, string timecurrent, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{
			string myDomain							= "datafeed.example";
			string myScriptPath						= "/scripts/global_cd.php";
            
			// A zero period sends nothing and returns before query_in_progress is touched.
			if (period == 0)
			{
				return;
			}

			string myQueryString					= "?symbol=" + symbol + 
														"&timeframe=" + Convert.ToString(period) +
														"&usertime=" + timecurrent +
														"&lastopen=" + timecurrent_in_NT +
														"&instrument=" + chartinstrument +
														"&lastloaded=" + lastloaded.ToString("yyyy.MM.dd HH:mm") +
														"&mtgmt=" + NinjaTrader_GMT + 
														"&premium=5.0&ver=5.2" +
														"&days=" + history_length.ToString() +
														"&company=NinjaTrader%20Indicators"
												;
												
			String _Data							= "";
			
			query_in_progress						= true;
			
			string myquery							= "https://" + myDomain + myScriptPath + myQueryString;
			
			try
			{
				// Any earlier request still pending on the shared client is cancelled, so only the
				// newest answer is kept.
				Client.CancelPendingRequests();
				HttpResponseMessage _Result			= await Client.GetAsync(myquery);
				
				if (_Result.IsSuccessStatusCode)
				{
					var _resultData = await _Result.Content.ReadAsStringAsync();
					_Data							= _resultData.ToString();
				}
				// Substring throws on text shorter than five characters; that lands in the catch,
				// and the short text is kept as the result.
				if (_Data.Substring(0,5).ToLower() == "alert")
				{
					await RefreshAuthorization();
					
					_Result							= await Client.GetAsync(myquery);
					
					if (_Result.IsSuccessStatusCode)
					{
						var _resultData = await _Result.Content.ReadAsStringAsync();
						_Data							= _resultData.ToString();
					}
				}
			}
			catch (Exception)
			{
			}
			
			// Published under the lock; GetData reads it back and clears it.
			lock (Receive_Object)	Received_Data = _Data;
			
			query_in_progress = false;
			GetData();
		}
		
		private void GetData()
		{
			string DataToProcess = "";
			lock (Receive_Object)
			{
				DataToProcess = Received_Data;
			
				try
				{
					// An alert prefix marks access as denied; the first normal response after a
					// denial triggers one authorization refresh.
					if (DataToProcess.Substring(0,5).ToLower() == "alert")
					{
						got_access_denied			= true;
					} 
					else
					{
						if (got_access_denied)
						{
							got_access_denied		= false;
							RefreshAuthorization();
						}
					}
					
					
					string[] data = DataToProcess.Split('\n');
					int count = data.Count();
					
					// Starts at 1 to skip the header line.
					for (int i = 1; i < count; i++)
					{
						string row = data[i];
						
						try
						{
							string[] array = row.Split(';');
						
							// Minute rows have the form dd.MM.yyyy HH:mm;volume;delta;min;max. Any
							// parse failure, including a number beyond Int32 range, drops just
							// that row through the catch.
							if (array.Count() == 5) 
							{
								string datetime				= array[0];

								string parsedDateTime		= "";
			
								try
								{
									// Rows whose time does not match the exact format are skipped.
									parsedDateTime 			= DateTime.ParseExact(datetime, "dd.MM.yyyy HH:mm", 
																	CultureInfo.InvariantCulture).ToString("dd.MM.yyyy HH:mm");
								}
								
								catch
								{
									continue;
								}
								
								DateTime dt					= DateTime.ParseExact(parsedDateTime, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
								
								Int64 volume				= Convert.ToInt32(array[1]);
								
								Int64 delta					= Convert.ToInt32(array[2]);
								Int64 mindelta				= Convert.ToInt32(array[3]);
								Int64 maxdelta				= Convert.ToInt32(array[4]);

								// When merging with a stored minute, the row with the larger
								// volume supplies volume, delta and extremes, and ties go to the
								// incoming row. If the incoming row wins, each extreme still
								// widens to the stored one. For example, stored volume 300, delta
								// 15, min -8 against incoming volume 500, delta 20, min -5 keeps
								// 500 and 20 but min -8.
								if (VolumeData.ContainsKey(dt))
								{
									if (VolumeData[dt] > volume)
									{
										volume 				= VolumeData[dt];
										
										if (DeltaData.ContainsKey(dt)) delta = DeltaData[dt];
										if (MinDeltaData.ContainsKey(dt)) mindelta = MinDeltaData[dt];
										if (MaxDeltaData.ContainsKey(dt)) maxdelta = MaxDeltaData[dt];
									}

									if (maxdelta < MaxDeltaData[dt])
									{
										maxdelta			= MaxDeltaData[dt];
									}
									if (mindelta > MinDeltaData[dt])
									{
										mindelta			= MinDeltaData[dt];
									}
									
								}
				
								VolumeData[dt]				= volume;
								
								DeltaData[dt]				= delta;
								MinDeltaData[dt]			= mindelta;
								MaxDeltaData[dt]			= maxdelta;
							}
							
							// Six fields with a leading star: bar open time, last counted minute,
							// then that minute's volume and delta, used by the live patch in
							// IndicatorBuild.
							if (array.Count() == 6 && row[0] == '*')
							{
								lastknowntime		= array[0].Substring(1);
								lastknownminute		= array[1];
								lastknownvolume		= Convert.ToInt64(array[2]);
								lastknowndelta		= Convert.ToInt64(array[3]);
								lastknownmindelta	= Convert.ToInt64(array[2]);
								lastknownmaxdelta	= Convert.ToInt64(array[3]);
								
							}
						}
						catch
						{
						}
					}

					// The header is read only until an offset is found, after which GMT_SET stops
					// later responses from changing the instrument code or the offset. For
					// example, a header whose first token is ES and which contains [2] sets ES and
					// an offset of 2 hours. Without a bracketed value, the code is taken but the
					// next header is read again.
					if (count > 0)
					{
						try
						{
							// process GMT timezone at first line of received data
							if (data[0].Length > 5 && !GMT_SET)
							{
								string[] first_line		= data[0].TrimStart(' ').Split(' ');
				
								EvraLor_Instrument	= first_line[0];
									
								int pos1				= data[0].IndexOf("[");
								int pos2				= data[0].IndexOf("]");
								
								// pos1 must be greater than zero, so a bracket at the very start
								// of the header is not taken as an offset.
								if (pos1 > 0 && pos2 > 0)
								{
									GMT					= Convert.ToInt32(data[0].Substring(pos1 + 1, pos2 - pos1 - 1));
									GMT_SET				= true;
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
				
				// Cleared so that the same text is never merged twice.
				Received_Data = "";
			}
		    
			// process ACCESS DENIED
			UpdateAuthorizationIcon();
			
			// Runs after the lock is released, on every download, with whatever instrument code is
			// current.
			EvraLorTools.Subscribe(evralor_client, EvraLor_Instrument);
		}
		
		
		
		/// <summary>
		/// Polls EvraLorTools for buffered live text for this tag and parses it. Failures are
		/// swallowed, so the bar pass continues with the previous live minutes.
		/// </summary>
		private async Task GetOnline()
		{
			string data					= "";
			
			try
			{
				data					= EvraLorTools.GetOnlineData(evralor_client);
				
				if (data != "")
				{
					ProcessOnlineData(data);
				}
			}
			catch
			{
			}
			
			return;
		}
		
		/// <summary>
		/// Rows have the form tag:payload, and only the first row whose tag matches this client is
		/// used, because the loop breaks after it. The payload splits on ! into three parts. The
		/// first two carry the current and the previous minute as unixseconds;volume;delta.
		/// </summary>
		private void ProcessOnlineData(string response)
		{
			if (response.Length == 0)
				return;

			try
			{
				string[] rows	= response.Split('\n');
				
				for (int r = 0; r < rows.Count(); r++)
				{
					string itemrow	= rows[r];
					
					try
					{
						string[] array	= itemrow.Split(':');
						
						if (array.Count() != 2) continue;
						
						string instrument_evralor_client	= array[0];
						string response_data					= array[1];
						
						if (instrument_evralor_client != evralor_client) continue;
						
						string[] taskdata	= response_data.Split('!');
						
						if (taskdata.Count() == 3)
						{
							string _data1						= taskdata[0];
							string _data2						= taskdata[1];
							
							string _minute						= "";
							Int64 _minvol						= 0;
							Int64 _mindelta						= 0;
							
							string _prev_minute					= "";
							Int64 _prev_minvol					= 0;
							Int64 _prev_mindelta				= 0;
							
							string[] data_1						= _data1.Split(';');
							
							if (data_1.Count() == 3)
							{
								// Unix seconds plus GMT hours give a label in the same format as
								// the history keys. For example, 3600 seconds with GMT 1 gives
								// 01.01.1970 02:00.
								DateTime processed_time		= new DateTime(1970, 1, 1, 0, 0, 0, 0);
								processed_time				= processed_time.AddSeconds(Convert.ToInt64(data_1[0]) + (long)(3600 * GMT));
								_minute						= processed_time.ToString("dd.MM.yyyy HH:mm");
								_minvol						= Convert.ToInt64(data_1[1]);
								_mindelta					= Convert.ToInt64(data_1[2]);
							}
							
							string[] data_2						= _data2.Split(';');
							
							if (data_2.Count() == 3)
							{
								DateTime processed_time		= new DateTime(1970, 1, 1, 0, 0, 0, 0);
								processed_time				= processed_time.AddSeconds(Convert.ToInt64(data_2[0]) + (long)(3600 * GMT));
								_prev_minute				= processed_time.ToString("dd.MM.yyyy HH:mm");
								_prev_minvol				= Convert.ToInt64(data_2[1]);
								_prev_mindelta				= Convert.ToInt64(data_2[2]);
							}

							// Each minute is replaced only when its part parsed, so a malformed
							// part keeps the earlier values.
							lock (Receive_Object)
							{
								if (_minute != "")
								{
									current_min_time		= _minute;
									current_min_volume		= _minvol;
									current_min_delta		= _mindelta;
								}
								if (_prev_minute != "")
								{
									prev_min_time			= _prev_minute;
									prev_min_volume			= _prev_minvol;
									prev_min_delta			= _prev_mindelta;
								}
								
							}

						}
						break;
					}
					catch
					{
					}
				}
			} 
			catch
			{
			}
			
			return;	
		}

		
		/// <summary>
		/// Removes the status strip from the inside out on the chart dispatcher and unhooks the two
		/// click handlers that BuildGUI added. It then closes the authorizer window after detaching
		/// its Closing handler. Nothing runs when the indicator has no chart.
		/// </summary>
		private void DisposeGUI()
		{
			if (ChartControl == null) return;
			
			ChartControl.Dispatcher.InvokeAsync((Action)(() =>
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
								
								Expiration_Icon				= null;
								
								Expiration_Canvas.Children.Remove(Expiration_Grid);
								Expiration_Grid				= null;
			
								if (Access_Denied_Label			!= null)
								{
									try
									{
										Refresh_Grid.Children.Remove(Access_Denied_Label);
									}
									catch {}
									
									Access_Denied_Label			= null;
								}
			
								if (Refresh_Icon				!= null)
								{
									try
									{
										Refresh_Grid.Children.Remove(Refresh_Icon);
									}
									catch {}
									
									Refresh_Icon				= null;
								}
			
								Refresh_Canvas.Children.Remove(Refresh_Grid);
								Refresh_Grid					= null;
								
								if (Alert_Icon				!= null)
								{
									try
									{
										Alert_Grid.Children.Remove(Alert_Icon);
									}
									catch {}
									
									Alert_Icon				= null;
								}
			
								Alert_Canvas.Children.Remove(Alert_Grid);
								Alert_Grid					= null;
							}						
							
							Expiration_Canvas.PreviewMouseUp	-= new System.Windows.Input.MouseButtonEventHandler(OpenAuthorizator);
							Refresh_Canvas.PreviewMouseUp		-= new System.Windows.Input.MouseButtonEventHandler(RefreshCurrentStatus);
							
							GUI_Grid.Children.Remove(Alert_Canvas);
							Alert_Canvas					= null;
							
							GUI_Grid.Children.Remove(Refresh_Canvas);
							Refresh_Canvas					= null;
							
							GUI_Grid.Children.Remove(Expiration_Canvas);
							Expiration_Canvas				= null;
						}
					
						if (GUI_Indicator_Name != null)
						{
							GUI_Grid.Children.Remove(GUI_Indicator_Name);
							GUI_Indicator_Name					= null;
						}
					
						GUI_Panel.Children.Remove(GUI_Grid);
						GUI_Grid				= null;
					}
					
					if (GUI_Border != null)
					{
						GUI_Panel.Children.Remove(GUI_Border);
						GUI_Border				= null;
					}
	
					UserControlCollection.Remove(GUI_Panel);
					GUI_Panel					= null;
				}
				// Wrapped in a try because Authorizer or its window may be null here.
				try
				{
					Authorizer.window.Closing		-= new System.ComponentModel.CancelEventHandler(Authorizer.Window_Closing);
					Authorizer.window.Close();
				}
				catch {}
				if (Authorizer != null) Authorizer.window	= null;
				Authorizer						= null;
				
				
					
			}));
		}

		/// <summary>
		/// Builds a 300 by 26 strip at the top left of the chart on the dispatcher, using a
		/// four-column grid. The columns hold the status icon, a slot for the denied label and
		/// refresh button, the indicator name, and the alert icon. The Contains check prevents a
		/// second strip if the build is queued twice.
		/// </summary>
		private void BuildGUI()
		{
			if (!GUI) return;
			if (ChartControl == null) return;
			
			ChartControl.Dispatcher.InvokeAsync((Action)(() =>
			{
				if (UserControlCollection.Contains(GUI_Panel)) return;
				
				GUI_Panel				= new System.Windows.Controls.Canvas
				{
					Name 				= "GUI_Volume_Panel",
					HorizontalAlignment	= System.Windows.HorizontalAlignment.Left,
					VerticalAlignment	= System.Windows.VerticalAlignment.Top,
					Width				= 300,
					Height				= 26,
					Margin 				= new Thickness(1, 0, 0, 0),
				};
				
				GUI_Border				= new System.Windows.Controls.Border
				{
					HorizontalAlignment	= System.Windows.HorizontalAlignment.Left,
					VerticalAlignment	= System.Windows.VerticalAlignment.Top,
					Background			= new SolidColorBrush(System.Windows.Media.Color.FromRgb(176,196,222)),
					BorderBrush			= new SolidColorBrush(System.Windows.Media.Color.FromRgb(138,138,138)),
					BorderThickness		= new System.Windows.Thickness(1),
					Width				= 300,
					Height				= 26,
					Margin 				= new Thickness(0, 0, 0, 0),
				};
		
	
				GUI_Grid				= new System.Windows.Controls.Grid
				{
					HorizontalAlignment	= System.Windows.HorizontalAlignment.Left,
					VerticalAlignment	= System.Windows.VerticalAlignment.Top
				};
				
				System.Windows.Controls.ColumnDefinition column1 = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition column2 = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition column3 = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition column4 = new System.Windows.Controls.ColumnDefinition();
				
				// Column 1 starts collapsed; UpdateAuthorizationIcon widens it to 130 only when
				// access is denied.
				column1.Width			= new GridLength(0 + 24);
				column2.Width			= new GridLength(0 + 0);
				
				GUI_Grid.ColumnDefinitions.Add(column1);
				GUI_Grid.ColumnDefinitions.Add(column2);
				GUI_Grid.ColumnDefinitions.Add(column3);
				GUI_Grid.ColumnDefinitions.Add(column4);
				
				Expiration_Canvas						= new System.Windows.Controls.Canvas();
				Expiration_Canvas.Cursor				= System.Windows.Input.Cursors.Hand;
				
				Expiration_Grid							= new System.Windows.Controls.Grid();
				Expiration_Grid.Width					= 24 + 3;
				Expiration_Grid.Height					= 24;
				
				Expiration_Icon							= new System.Windows.Controls.Image();
				Expiration_Icon.Width					= 16;
				Expiration_Icon.Height					= 16;
				
				// Called while the strip is still being assembled. Its own dispatcher call is
				// queued behind this block, so it runs once every control here exists.
				UpdateAuthorizationIcon();
				
				System.Windows.Controls.Grid.SetColumn(Expiration_Icon, 0);	
				System.Windows.Controls.Grid.SetColumn(Expiration_Canvas, 0);
				
				Expiration_Canvas.PreviewMouseUp		+= OpenAuthorizator;
				
				Expiration_Grid.Children.Add(Expiration_Icon);
			
				Expiration_Canvas.Children.Add(Expiration_Grid);

				Refresh_Canvas							= new System.Windows.Controls.Canvas();
				// Hidden until a denial status makes the refresh area visible.
				Refresh_Canvas.Visibility				= System.Windows.Visibility.Hidden;
				System.Windows.Controls.Grid.SetColumn(Refresh_Canvas, 1);	
				Refresh_Canvas.Cursor					= System.Windows.Input.Cursors.Hand;
				
				Refresh_Canvas.PreviewMouseUp			+= RefreshCurrentStatus;
				
				Refresh_Grid							= new System.Windows.Controls.Grid();
				Refresh_Grid.Margin						= new Thickness(0,0,0,0);
				
				System.Windows.Controls.ColumnDefinition ColumnR = new System.Windows.Controls.ColumnDefinition();
				System.Windows.Controls.ColumnDefinition ColumnS = new System.Windows.Controls.ColumnDefinition();
				
				ColumnR.Width			= new GridLength(0);
				ColumnS.Width			= new GridLength(0);
				
				Refresh_Grid.ColumnDefinitions.Add(ColumnR);
				Refresh_Grid.ColumnDefinitions.Add(ColumnS);	
				
				Access_Denied_Label		= new System.Windows.Controls.Label
				{
					HorizontalAlignment	= System.Windows.HorizontalAlignment.Left,
					VerticalAlignment	= System.Windows.VerticalAlignment.Top,
					Content				= "◄ ACCESS DENIED ",
					FontSize			= 12,
					Foreground			= new SolidColorBrush(System.Windows.Media.Color.FromRgb(192,0,0)),
					FontFamily			= new System.Windows.Media.FontFamily("Calibri, Arial")
				};
				
				System.Windows.Controls.Grid.SetColumn(Access_Denied_Label, 0);			

				BitmapImage white_refresh_png	= new BitmapImage();
				white_refresh_png.BeginInit();
				white_refresh_png.CacheOption	= BitmapCacheOption.OnLoad;
				
				// The refresh image is read from a Base64 string supplied by EvraLorTools; OnLoad
				// caching reads the whole stream during EndInit.
				white_refresh_png.StreamSource	= new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconRefresh24()));
				white_refresh_png.EndInit();
				
				Refresh_Icon					= new System.Windows.Controls.Image();
				Refresh_Icon.Width				= 16;
				Refresh_Icon.Height				= 16;				
				Refresh_Icon.Source				= white_refresh_png;
				System.Windows.Controls.Grid.SetColumn(Refresh_Icon, 1);	
				
				Refresh_Canvas.Visibility				= System.Windows.Visibility.Hidden;
				
				Refresh_Grid.Children.Add(Access_Denied_Label);
				Refresh_Grid.Children.Add(Refresh_Icon);

				Refresh_Canvas.Children.Add(Refresh_Grid);
				
				Alert_Canvas							= new System.Windows.Controls.Canvas();
				Alert_Canvas.Cursor						= System.Windows.Input.Cursors.Hand;
				
				Alert_Grid								= new System.Windows.Controls.Grid();
				Alert_Grid.Width						= 24 + 3;
				Alert_Grid.Height						= 24;
				
				Alert_Icon								= new System.Windows.Controls.Image();
				Alert_Icon.Width						= 16;
				Alert_Icon.Height						= 16;
			
				UpdateAlertIcon();
				
				Alert_Grid.Children.Add(Alert_Icon);
				
				System.Windows.Controls.Grid.SetColumn(Alert_Icon, 0);	
				System.Windows.Controls.Grid.SetColumn(Alert_Canvas, 3);
				
				Alert_Canvas.Children.Add(Alert_Grid);
				
				GUI_Grid.Children.Add(Expiration_Canvas);
				GUI_Grid.Children.Add(Refresh_Canvas);
				GUI_Grid.Children.Add(Alert_Canvas);

				GUI_Indicator_Name					= new System.Windows.Controls.Label
				{
					HorizontalAlignment	= System.Windows.HorizontalAlignment.Left,
					VerticalAlignment	= System.Windows.VerticalAlignment.Top,
					Content				= IndicatorName,
					FontSize			= 12,
					Foreground			= new SolidColorBrush(System.Windows.Media.Color.FromRgb(34,34,34)),
				};
				
				GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");

				System.Windows.Controls.Grid.SetColumn(GUI_Indicator_Name, 2);
				GUI_Grid.Children.Add(GUI_Indicator_Name);

				GUI_Panel.Children.Add(GUI_Border);
				GUI_Panel.Children.Add(GUI_Grid);

				// Adding the strip to UserControlCollection places it over the chart.
				UserControlCollection.Add(GUI_Panel);
			}));
		}
		
		/// <summary>
		/// Opens the authorizer window when the status icon is clicked; does nothing if the
		/// authorizer was never created.
		/// </summary>
		private void OpenAuthorizator(object sender, System.Windows.RoutedEventArgs rea)
		{
			if (Authorizer != null)
			{
				Authorizer.Show();
			}
		}
		
		/// <summary>
		/// Re-runs authorization on the UI thread, then queues the icon update behind it on the
		/// same dispatcher, so the icon reflects the new status.
		/// </summary>
		private void RefreshCurrentStatus(object sender, RoutedEventArgs rea)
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
			catch (Exception)
			{
			}
			
			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Same sequence as the refresh button, but reached from the download path; callers do not
		/// await it.
		/// </summary>
		private async Task RefreshAuthorization()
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
		
		private void UpdateAlertIcon()
		{
			if (!GUI) return;
		}
		
		/// <summary>
		/// Maps the authorizer status to one of four icon strings from EvraLorTools: -1, 2 and 1
		/// each have their own, and any other value, including 0 when no authorizer exists, uses
		/// the default. Status -1 opens the denied label and refresh button and shortens the name
		/// label. Any other status hides them and shows the name with the instrument label.
		/// </summary>
		private void UpdateAuthorizationIcon()
		{
			if (!GUI) return;
			
			if (ChartControl != null)
			{
				ChartControl.Dispatcher.InvokeAsync((Action)(() =>
				{
					try {
						int Auth_Status				= 0;
						if (Authorizer != null) Auth_Status	= Authorizer.GetAuthStatus();
						
						MemoryStream white_status_png16	= new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
						
						if (Auth_Status == -1)
						{
							white_status_png16			= new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
						}
						else if (Auth_Status == 2)
						{
							white_status_png16			= new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
						}
						else if (Auth_Status == 1)
						{
							white_status_png16			= new System.IO.MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
						}
						
						BitmapImage white_status_16		= new BitmapImage();
						white_status_16.BeginInit();
						white_status_16.CacheOption		= BitmapCacheOption.OnLoad;
						white_status_16.StreamSource	= white_status_png16;
						
						white_status_16.EndInit();
						
						if (GUI_Panel != null)
						{
							Expiration_Icon.Source			= white_status_16;
							
							if (Auth_Status == -1)
							{
								GUI_Indicator_Name.Content		= " | " + IndicatorName;
								
								GUI_Grid.ColumnDefinitions[1].Width	= new GridLength(0 + 130);
								
								Refresh_Grid.ColumnDefinitions[0].Width	= new GridLength(0 + 108);
								Refresh_Grid.ColumnDefinitions[1].Width	= new GridLength(0 + 22);
								
								Refresh_Canvas.Visibility		= System.Windows.Visibility.Visible;
							}
							else
							{
								GUI_Indicator_Name.Content		= IndicatorName + Get_Full_Instrument_Name(true);
								
								GUI_Grid.ColumnDefinitions[1].Width	= new GridLength(0 + 0);
							
								Refresh_Grid.ColumnDefinitions[0].Width	= new GridLength(0 + 0);
								Refresh_Grid.ColumnDefinitions[1].Width	= new GridLength(0 + 0);
								
								Refresh_Canvas.Visibility		= System.Windows.Visibility.Hidden;
							}
						}
					}
					catch (Exception)
					{
					}
				}));
			}
		}

		/// <summary>
		/// Fits the scale to the visible highs and lows, then adds headroom above the top equal to
		/// 30 pixels minus 5 percent of the panel height, converted to value units. For example, a
		/// 400 px panel with a range of 200 gives 10 px at 0.5 per pixel, so 5 is added; panels of
		/// 600 px or more get none. A computed bound of exactly zero leaves that bound unset.
		/// </summary>
		public override void OnCalculateMinMax()
		{
			double minValue 		= double.MaxValue;
		    double maxValue 		= double.MinValue;
		
		    for (int index = ChartBars.FromIndex; index <= ChartBars.ToIndex; index++)
		    {
		        double high			= CumDeltaBarHigh.GetValueAt(index);
		        double low			= CumDeltaBarLow.GetValueAt(index);
		
		        minValue			= Math.Min(minValue, low);
		        maxValue			= Math.Max(maxValue, high);
		    }
			
			double CanvasToValue	= 0;
			double ChartPanelH		= 0;
			
			try
			{
				ChartPanelH			= ChartPanel.H;
				CanvasToValue 		= (maxValue - minValue) / ChartPanelH;
			}
			catch {}
			

			if (ChartPanelH > 0)
			{
				double add_offset	= 30 - (ChartPanelH * 0.05);
				if (add_offset < 0) add_offset = 0;
				
				if (minValue != 0) MinValue = minValue;
				if (maxValue != 0) MaxValue = maxValue + (add_offset * CanvasToValue);
			}
		}
		
		/// <summary>
		/// Draws each visible bar as a candle from the four plots: a wick from high to low, then a
		/// body between open and close, or a single line when both fall on the same pixel row.
		/// Direct2D brushes are created for each bar and disposed after use.
		/// </summary>
		protected override void OnRender(NinjaTrader.Gui.Chart.ChartControl chartControl, NinjaTrader.Gui.Chart.ChartScale chartScale)
		{
			if (Bars == null || ChartControl == null) return;
		
			// Barwidth for bodies
			int candlebarWidth		= Math.Max(3, 2 + 2*((int)ChartControl.BarWidth-1) + 2*shadowWidth);
	
			// Bars that Displacement shifts outside the series, or that fall below
			// BarsRequiredToPlot, are skipped. Body width comes from the formula above: with
			// BarWidth 3 and shadowWidth 1 it is max(3, 2 + 4 + 2) = 8 pixels.
			for (int endBarIndex = ChartBars.FromIndex; endBarIndex <= ChartBars.ToIndex; endBarIndex++)
			{
				if (endBarIndex - Displacement < 0) continue;
				if (endBarIndex - Displacement >= BarsArray[0].Count) continue;
				if (endBarIndex - Displacement < BarsRequiredToPlot) continue;
				
				double barTop		= CumDeltaBarHigh.GetValueAt(endBarIndex);
				double barLow		= CumDeltaBarLow.GetValueAt(endBarIndex);
				double barClose		= CumDeltaBarClose.GetValueAt(endBarIndex);
				double barOpen		= CumDeltaBarOpen.GetValueAt(endBarIndex);

				// The X coordinate of the current bar
				int xPosCurrent		= chartControl.GetXByBarIndex(ChartBars, endBarIndex);

				int candleXPos	= xPosCurrent;

				// The Y coordinate of the Open value ('-!')
				int barOpenYPos		= chartScale.GetYByValue(barOpen);
				// The Y coordinate of the Top value (the top of the shadow)
				int barTopYPos		= chartScale.GetYByValue(barTop);
				// The Y coordinate of the Low value (the low of the shadow)
				int barLowYPos		= chartScale.GetYByValue(barLow);			
				// The Y coordinate of the Close value ('-!')
				int barCloseYPos	= chartScale.GetYByValue(barClose);
				
				SharpDX.Direct2D1.Brush dxShadowColor = null;

				dxShadowColor		= shadowColor.ToDxBrush(RenderTarget);
				SharpDX.Vector2 chartleft	= new SharpDX.Vector2(candleXPos, barTopYPos);
				SharpDX.Vector2 chartright	= new SharpDX.Vector2(candleXPos, barLowYPos);
				RenderTarget.DrawLine(chartleft, chartright, dxShadowColor, shadowWidth);

				if (barCloseYPos == barOpenYPos)
				{
					RenderTarget.DrawLine(new SharpDX.Vector2(candleXPos - (candlebarWidth/2), barOpenYPos), new SharpDX.Vector2(candleXPos + (candlebarWidth/2), barOpenYPos), dxShadowColor, shadowWidth);
				}
				else
				{
					// Screen Y grows downward, so a close drawn below the open is a falling bar
					// and gets the down color.
					if (barCloseYPos > barOpenYPos)
					{
						SharpDX.Direct2D1.Brush dxBarColorDown	= barColorDown.ToDxBrush(RenderTarget);
						RenderTarget.FillRectangle(new SharpDX.RectangleF(candleXPos - (candlebarWidth/2) - 0.1f, barOpenYPos, candlebarWidth - 0.5f, barCloseYPos - barOpenYPos), dxBarColorDown);
						dxBarColorDown.Dispose(); 
					}
					else
					{
						SharpDX.Direct2D1.Brush dxBarColorUp	= barColorUp.ToDxBrush(RenderTarget);
						RenderTarget.FillRectangle(new SharpDX.RectangleF(candleXPos - (candlebarWidth/2) - 0.1f, barCloseYPos, candlebarWidth - 0.5f, barOpenYPos - barCloseYPos), dxBarColorUp);
						dxBarColorUp.Dispose(); 
					}
					// The outline is inset by half the shadow width so that its stroke stays
					// within the filled body.
					RenderTarget.DrawRectangle(new SharpDX.RectangleF(candleXPos - (candlebarWidth/2f) + (shadowWidth/2f) - 0.1f, Math.Min(barCloseYPos, barOpenYPos), (float)candlebarWidth - (float)shadowWidth - 0.5f, (float)Math.Abs(barCloseYPos - barOpenYPos)), dxShadowColor, shadowWidth);
				}
				
				dxShadowColor.Dispose(); 
			}
		}
	}
}
