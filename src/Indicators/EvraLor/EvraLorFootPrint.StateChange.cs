/*
 * Runs the indicator's lifecycle. On SetDefaults it gives the inputs their starting values and
 * turns the configured colors into Workspace fields and then brushes. On Configure it builds a
 * client identifier. On DataLoaded it removes itself if another copy of the same type is already
 * on the chart; otherwise it attaches mouse and resize handlers, builds the GUI and a session
 * iterator, and starts a 250 ms timer. On Terminated it clears the CLUSTERS and CANDLES stores
 * under Receive_Object, undoes that wiring and restores the saved bar style.
 */
#region NinjaScript and System
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Timers;
using System.Windows.Threading;
using System.Windows.Input;
using System.Linq.Expressions;
using System.Net.Http;
using SharpDX;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.SuperDom;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.NinjaScript.Strategies;
using Footprint_Types;
using NinjaTrader.NinjaScript.AddOns;

#endregion

//This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
		#region prepearing GUI, inputs
		#region Initial preparation
		/// <summary>
		/// NinjaTrader calls this once per state change. The branches share fields: handlers and
		/// the timer set up in DataLoaded are torn down in Terminated, so any new subscription
		/// added there needs a matching removal below.
		/// </summary>
		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Description									= @"Footprint by EvraLor.com";
				Name										= "EvraLor #FootPrint";
				
				// OnEachTick makes NinjaTrader process every incoming tick instead of waiting for
				// the bar to close.
				Calculate									= Calculate.OnEachTick;
				
				// This indicator has been designed to render calculated values on the price panel
				IsOverlay								= true;
				// Zero lets output appear from the very first bar of the series.
				BarsRequiredToPlot							= 0;
				DisplayInDataBox							= true;
				DrawOnPricePanel							= true;
				DrawHorizontalGridLines						= true;
				DrawVerticalGridLines						= true;
				PaintPriceMarkers							= true;
				// With auto scale off, the indicator's own values do not stretch the chart's
				// vertical range.
				IsAutoScale									= false;
				ScaleJustification							= NinjaTrader.Gui.Chart.ScaleJustification.Right;
				// False keeps the indicator processing while its chart is not visible.
				IsSuspendedWhileInactive					= false;
				UseLocalFeedData							= true;
				FuturesSpotAdjustment			= true;
				
				// Order matters: DefaultColors writes the Workspace fields that UpdateColors reads
				// to build brushes. Swapping the two calls would build brushes from Workspace
				// values that have not been set yet.
				DefaultColors();
				UpdateColors();
				
				CreateChartTypeList(-1);
				
				Summary_Indicators_Top_Input = "";
				// The bottom summary area starts with three space-separated names; the top,
				// above-candle and below-candle areas start empty.
				Summary_Indicators_Bottom_Input = "Volume Delta Cum.Delta";
				Summary_Indicators_AboveCandle_Input = "";
				Summary_Indicators_BelowCandle_Input = "";
				Summary_AboveBelow_ActualSize = true;
				max_font_summary_size = (float)12;
				max_height_summary_cell = (float)16;
				Legend_TopBottom = true;

				size_in_px_from_candle = (float)20;
				

				
				AskBidMode = true;
				ZeroSideMode = false;
				CalculateMode = true;

				// Both imbalance modes start disabled. The alternative set defaults to a ratio of
				// 8 against 4 for the standard set, with the same major value of 30 and minor
				// value of 1.
				Normal_Imbalance = false;
				Alternative_Imbalance = false;
				ImbalanceMajorValue = 30;
				ImbalanceMinorValue = 1;
				ImbalanceRatio = (double)4;
				MinimumRatio = (double)1.5;

				Alternative_ImbalanceMajorValue  = 30;
				Alternative_ImbalanceRatio = (double)8;
				Alternative_ImbalanceMinorValue = 1;
				
				Draw_Imbalance_Lines = false;

				Unfinished_Auctions = false;
				Unfinished_Auction_Min_Minor_Value = 10;
				Unfinished_Auction_Min_Major_Value = 10;

				Show_VAH_VAL = false;
				MarketProfile_ValueArea = false;
				ValueAreaPercent = (int)68;

				ShowPOC = true;
				POC_DoubleLines = false;
				Imbalance_Highlight_OnPOC = false;
				
				profile_session_global = false;
				font_add_size = 0;
				
				DrawGridOnProfileWithoutValue = false;
				Max_Days = 2;
				// The starting thresholds descend from top to major to minor: 85, 68, 1.
				TopPercent = (int)85;
				MajorPercent = (int)68;
				MinorPercent = (int)1;
				TopValue_koef = 1;
				ChartTickMultiplier = 1;
				Current_ChartType_Index = 1;
				TickMultiplier_x_10 = 30;
				Profile_Border_Lines = true;
				Aggressive_Bid_Ask_Colors = true;
				
				MinFontSize = 6;
				MaxFontSize = 13;

				NT_BarWidth = 0;
				NT_Grid_Lines = false;
				Emulate_CTRL_pressdown = true;
				
				FontFamily = "Calibri, Arial";
				Fill_CellBG_Before_Profile_Drawn = false;
				
				Imbalance_OnPeaks = false;
				Alternative_Imbalance_OnPeaks = false;
				MaxImbalanceStrike = 0;
				ReverseChart = false;
				Cluster_Minor_Major_Font_Bold = false; Cluster_Above_Major_Font_Bold = true; Cluster_TopV_Font_Bold = true;
				EvraLor_Positive_FontBold = true; EvraLor_Negative_FontBold = true; Show_Last_Price = false;
			}
			else if (State == State.Configure)
			{
				// Built in Configure, so the identifier already exists by the time DataLoaded and
				// later states run.
				evralor_client = "CDPF" + EvraLorTools.Get_EvraLor_Client_ID();
			}
			else if (State == State.Terminated)
			{
				// Holding Receive_Object while clearing stops any other code that takes the same
				// lock from reading or filling CLUSTERS or CANDLES halfway through. Each inner
				// per-price dictionary is emptied before the outer map is cleared.
				lock(Receive_Object)
				{
					foreach(KeyValuePair<DateTime, Dictionary<decimal, Cluster>> entry in CLUSTERS)
					{
						// A failure on one entry is swallowed, so the remaining entries and the
						// two outer Clear calls still run. Only the inner dictionaries change
						// inside the loop; the map being enumerated does not.
						try
						{
							DateTime t_dt = entry.Key;
							CLUSTERS[t_dt].Clear();
						}
						catch
						{}
					}
					CLUSTERS.Clear();
					CANDLES.Clear();
				}
				
				Client.Dispose();
				DisposeGUI();
				Remove_Indicators_Window();
				
				// The null check covers instances that reach Terminated without passing through
				// DataLoaded. The timer is disabled and its handler detached before the reference
				// is dropped, so no further Elapsed callbacks reach TimerEventProcessor.
				if(myTimer != null)
				{
					myTimer.Enabled = false;
					myTimer.Elapsed -= TimerEventProcessor;
					myTimer = null;
				}
				
				// These removals mirror the subscriptions made in DataLoaded. ChartControl can be
				// null when the indicator is not hosted on a chart, and any exception during
				// removal is ignored.
				if(ChartControl != null)
				{
					try
					{
						ChartControl.MouseLeftButtonDown -= PanelMove_MouseDown;
						ChartControl.MouseLeftButtonUp -= PanelMove_MouseUp;
						ChartControl.MouseLeave -= PanelMove_MouseLeave;
						ChartControl.MouseEnter -= PanelMove_MouseEnter;

						ChartControl.SizeChanged -= Window_SizeChanged;
						
					}
					catch
					{}
				}
				
				try
				{
					// Puts back the bar style held in the ChartBarsProperties fields. This runs
					// only while set_defaults_chart_bars is true and a saved stroke exists, and
					// the flag is cleared afterwards so the restore happens at most once.
					if(set_defaults_chart_bars && ChartBarsPropertiesChartStyleStroke != null)
					{
						ChartBars.Properties.ChartStyle.Stroke = ChartBarsPropertiesChartStyleStroke;
						ChartBars.Properties.ChartStyle.Stroke2 = ChartBarsPropertiesChartStyleStroke2;
						ChartBars.Properties.ChartStyle.UpBrush = ChartBarsPropertiesChartStyleUpBrush;
						ChartBars.Properties.ChartStyle.DownBrush = ChartBarsPropertiesChartStyleDownBrush;
						ChartControl.Properties.BarMarginRightUser = 0;
						
						// If both restored strokes are transparent, the bars would be invisible.
						// In that case black outlines and lime/red bodies are applied instead.
						if(ChartBars.Properties.ChartStyle.Stroke.Brush == System.Windows.Media.Brushes.Transparent && ChartBars.Properties.ChartStyle.Stroke2.Brush == System.Windows.Media.Brushes.Transparent)
						{
							ChartBars.Properties.ChartStyle.Stroke = new Stroke(System.Windows.Media.Brushes.Black);
							ChartBars.Properties.ChartStyle.Stroke2 = new Stroke(System.Windows.Media.Brushes.Black);
							ChartBars.Properties.ChartStyle.UpBrush = System.Windows.Media.Brushes.LimeGreen;
							ChartBars.Properties.ChartStyle.DownBrush = System.Windows.Media.Brushes.Red;
						}
						
						set_defaults_chart_bars = false;
					}
				}
				catch{}
			}
			else if (State == State.DataLoaded)
			{
				
				// Detects a duplicate. this_tab is the index of the first indicator of this type,
				// current_tab is the index of this instance. Example: with indicators [X, FP1,
				// FP2], FP1 gets 1 and 1 and stays, while FP2 gets 1 and 2 and removes itself.
				// With no ChartControl the loop never runs, both stay -1 and setup continues.
				int this_tab = -1;
				int current_tab = -1;
				for (int idx = 0; ChartControl != null && idx < ChartControl.Indicators.Count; idx ++) 
				{
					if(this.GetType() == ChartControl.Indicators[idx].GetType() && this_tab == -1)
					{this_tab = idx;}
					
					if(this == ChartControl.Indicators[idx])
					{current_tab = idx;}
				}
				if(this_tab != current_tab)
				{
				   MessageBox.Show("Indicator removes itself. #Footprint Indicator already loaded.");
				   // After removing itself, the instance moves to Terminated and returns, so none
				   // of the handlers, GUI or timer below are created for the duplicate.
				   ChartControl.Indicators.RemoveAt(current_tab);
				   SetState(State.Terminated);
				   return;
				}
				
				
				DefaultValues();
				
				
				if(ChartControl != null)
				{
					// Subscribed only when a chart exists; the Terminated branch removes the same
					// five handlers.
					ChartControl.MouseLeftButtonDown += PanelMove_MouseDown;
					ChartControl.MouseLeftButtonUp += PanelMove_MouseUp;
					ChartControl.MouseLeave += PanelMove_MouseLeave;
					ChartControl.MouseEnter += PanelMove_MouseEnter;

					ChartControl.SizeChanged += Window_SizeChanged;
				}
				BuildGUI();
				// The session iterator is created over the primary Bars once data is loaded.
				sessionIterator = new SessionIterator(Bars);
				
				// A System.Timers.Timer raises Elapsed on a thread-pool thread every 250 ms, not
				// on the chart's UI thread.
				myTimer = new System.Timers.Timer(250);
				myTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerEventProcessor);
				myTimer.Enabled = true;
				
				// The 30-second timeout is applied after the timer has already been started.
				Client.Timeout = TimeSpan.FromSeconds(30);
				
			}
		}
		#endregion
		#region DefaultColors
		/// <summary>
		/// Copies each configured color property into its Workspace field. It only assigns, so the
		/// Workspace reflects the property values at the moment of the call; it runs from
		/// SetDefaults. Later property changes are not picked up unless this runs again.
		/// </summary>
		void DefaultColors()
		{
			Workspace.ClusterBackground = Cluster_LowV_Background;
			Workspace.ClusterFontColor = Cluster_LowV_FontColor;
			Workspace.BackgroundVColor_Minor = Cluster_MinorV_Background;
			Workspace.BackgroundVColor_Major = Cluster_MajorV_Background;
			
			Workspace.FontVColor_MinorMajor = Cluster_Minor_Major_FontColor;
			
			Workspace.BackgroundVColor_AboveMajor = Cluster_AboveMajorV_Background;
			Workspace.FontVColor_AboveMajor = Cluster_Above_Major_FontColor;
			
			Workspace.BackgroundVColor_TopMajor = Cluster_TopV_Background;
			Workspace.FontVColor_TopMajor = Cluster_Top_Major_FontColor;
			
			Workspace.BackgroundDeltaPColor = EvraLor_Positive_Background;
			Workspace.BackgroundDeltaPMaxColor = EvraLor_PMax_Background;
			Workspace.FontDeltaPColor = EvraLor_Positive_FontColor;
			Workspace.FontDeltaPMaxColor = EvraLor_PMax_FontColor;
			
			Workspace.BackgroundDeltaNColor = EvraLor_Negative_Background;
			Workspace.BackgroundDeltaNMaxColor = EvraLor_NMax_Background;
			Workspace.FontDeltaNColor = EvraLor_Negative_FontColor;
			Workspace.FontDeltaNMaxColor = EvraLor_NMax_FontColor;
			
			Workspace.Background_CurrentPrice = PricePanel_CurrentPrice_Background;
			Workspace.FontColor_CurrentPrice = PricePanel_CurrentPrice_FontColor;
			
			Workspace.BearColor = Cluster_Bear_Color;
			Workspace.BullColor = Cluster_Bull_Color;
			
			Workspace.VolumeProfileBGColor = VolumeProfileBGColor;
			Workspace.DeltaABProfileBGColor = DeltaABProfileBGColor;
			
			Workspace.PanelVolumeBG = VD_Volume_Background;
			Workspace.PanelVolumeMaxBG = VD_Volume_MaxBackground;
			Workspace.PanelDeltaPosBG = VD_DeltaPos_Background;
			Workspace.PanelDeltaPosMaxBG = VD_DeltaPos_MaxBackground;
			Workspace.PanelDeltaNegBG = VD_DeltaNeg_Background;
			Workspace.PanelDeltaNegMaxBG = VD_DeltaNeg_MaxBackground;
			
			Workspace.PanelCumDeltaBG = VD_CumDelta_Background;
			Workspace.PanelCumDeltaMaxBG = VD_CumDelta_MaxBackground;
			Workspace.PanelMinDeltaBG = VD_MinDelta_Background;
			Workspace.PanelMinDeltaMaxBG = VD_MinDelta_MaxBackground;
			Workspace.PanelMaxDeltaBG = VD_MaxDelta_Background;
			Workspace.PanelMaxDeltaMaxBG = VD_MaxDelta_MaxBackground;
			Workspace.PanelDeltaVBG = VD_DeltaV_Background;
			Workspace.PanelDeltaVMaxBG = VD_DeltaV_MaxBackground;
			
			Workspace.PanelVolumeColor = VD_Panel_Volume_FontColor;
			Workspace.PanelDeltaPositiveColor = VD_Panel_Delta_Positive_FontColor;
			Workspace.PanelDeltaNegativeColor = VD_Panel_Delta_Negative_FontColor;
			
			Workspace.PanelVDSeparator = VD_Separator;
			
			Workspace.Imbalance_Color_ASK = ImbalanceAskBg;
			Workspace.Imbalance_Color_BID = ImbalanceBidBg;
			
			Workspace.CellAltImbalance_AskBg = Alternative_Imbalance_Color_ASK;
			Workspace.CellAltImbalance_BidBg = Alternative_Imbalance_Color_BID;
			
			Workspace.Imbalance_Highlight_OnPOC_StrokeColor = Imbalance_Highlight_OnPOC_Color;
			Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor = Alternative_Imbalance_Highlight_OnPOC_Color;
			
			Workspace.CellUnfinishedAuction_AskBg = UnfinishedAuction_Color_Ask;
			Workspace.CellUnfinishedAuction_BidBg = UnfinishedAuction_Color_Bid;
			
			Workspace.ValVahColor = ValVahColor;
			Workspace.CellMProfileOutColor = CellMProfileOutColor;
			Workspace.CellMProfileInColor = CellMProfileInColor;
			
			// The POC cell color comes from COT_Color and its background from COT_Border.
			Workspace.CellPocColor = COT_Color;
			Workspace.CellPocBg = COT_Border;
			
			Workspace.CellGridColor = CellGridColor;
			Workspace.CellProfileStrokeColor = CellProfileStrokeColor;
			
			Workspace.BorderColor = CandleBorderColor;
		}
		#endregion
		
		#region UpdateBrushes
		/// <summary>
		/// Builds a fresh SolidColorBrush from each Workspace color via ToColor, so it must run
		/// after DefaultColors. Cell background and font brushes are fixed white and black and do
		/// not come from the Workspace.
		/// </summary>
		void UpdateColors()
		{
			CellBackgroundBrush = System.Windows.Media.Brushes.White;
			CellFontBrush = System.Windows.Media.Brushes.Black;
			CellStrokeBrush = new SolidColorBrush(Workspace.PanelVDSeparator.ToColor());
			CellCandleStrokeBrush = new SolidColorBrush(Workspace.BorderColor.ToColor());
			CellGridBrush = new SolidColorBrush(Workspace.CellGridColor.ToColor());
			CellProfileStrokeBrush = new SolidColorBrush(Workspace.CellProfileStrokeColor.ToColor());
			// Built from the same color as CellProfileStrokeBrush but as a separate instance, so
			// either brush can be changed without affecting the other.
			CellProfileStrokeBrushFinish = new SolidColorBrush(Workspace.CellProfileStrokeColor.ToColor());
			CellVProfileFillBrush = new SolidColorBrush(Workspace.VolumeProfileBGColor.ToColor());
			CellDProfileFillBrush = new SolidColorBrush(Workspace.DeltaABProfileBGColor.ToColor());
			CellCandleBullBrush = new SolidColorBrush(Workspace.BullColor.ToColor());
			CellCandleBearBrush = new SolidColorBrush(Workspace.BearColor.ToColor());
			CellPOCColorBrush = new SolidColorBrush(Workspace.CellPocColor.ToColor());
			CellPOCBorderBrush = new SolidColorBrush(Workspace.CellPocBg.ToColor());
			CellUnfinishedAuction_AskBgBrush = new SolidColorBrush(Workspace.CellUnfinishedAuction_AskBg.ToColor());
			CellUnfinishedAuction_BidBgBrush = new SolidColorBrush(Workspace.CellUnfinishedAuction_BidBg.ToColor());
			CellImbalance_AskBgBrush = new SolidColorBrush(Workspace.Imbalance_Color_ASK.ToColor());
			CellImbalance_BidBgBrush = new SolidColorBrush(Workspace.Imbalance_Color_BID.ToColor());
			CellAltImbalance_AskBgBrush = new SolidColorBrush(Workspace.CellAltImbalance_AskBg.ToColor());
			CellAltImbalance_BidBgBrush = new SolidColorBrush(Workspace.CellAltImbalance_BidBg.ToColor());
			
			Imbalance_Highlight_OnPOC_StrokeColorBrush = new SolidColorBrush(Workspace.Imbalance_Highlight_OnPOC_StrokeColor.ToColor());
			Alternative_Imbalance_Highlight_OnPOC_StrokeColorBrush = new SolidColorBrush(Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor.ToColor());
			
			CellMProfileOutBrush = new SolidColorBrush(Workspace.CellMProfileOutColor.ToColor());
			CellMProfileInBrush = new SolidColorBrush(Workspace.CellMProfileInColor.ToColor());

			CellCurrentPriceBackgroundBrush = new SolidColorBrush(Workspace.Background_CurrentPrice.ToColor());
			CellCurrentPriceFontColorBrush = new SolidColorBrush(Workspace.FontColor_CurrentPrice.ToColor());
			
			// The value-area boundary brush comes from ValVahColor, which DefaultColors copies
			// from the property of the same name.
			VAL_VAH_Brush = new SolidColorBrush(Workspace.ValVahColor.ToColor());
				
		}
		#endregion
		#endregion
	}
}
