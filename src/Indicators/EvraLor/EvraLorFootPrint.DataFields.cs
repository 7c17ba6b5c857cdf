/*
 * Holds the indicator's settings and working state and links them to a color editor and to the
 * property grid. Paired Bind_ and Reset_ methods move one color at a time between the shared
 * editor value Selected and the Workspace object: Bind copies Selected into one Workspace field,
 * and Reset loads one stored uint default into Selected. Color properties come in twins, a Brush
 * shown in the grid but kept out of XML and a hidden uint that is serialized, and both setters
 * update the backing field and Workspace together. The other fields hold chart-type slots,
 * time-keyed cluster and candle data, live ask and bid tallies for the current and previous
 * cluster, and summary indicator lists.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.NinjaScript;
using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;

using Point = System.Windows.Point;
using System.Collections.Generic;
using System.Windows.Controls;
using DateTime = System.DateTime;
using System.Net.Http;
using Collection = System.Collections;
using Footprint_Types;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	#region Summary Indicators 

	public partial class EvraLorFootPrint : Indicator
	{
		#region Parameters
		/// <summary>
		/// Copies the color now held by Selected into Workspace.ClusterBackground as a uint. Every
		/// Bind_ method below has this shape with its own Workspace field, so applying a choice
		/// means updating Selected first and then calling the matching Bind.
		/// </summary>
		private void Bind_ClusterBackground()
		{
			Workspace.ClusterBackground = Selected.GetUintColor();
		}
		/// <summary>
		/// Loads the value stored in the uint field Cluster_LowV_Background into Selected. It
		/// writes nothing to Workspace itself, so the drawn color returns to the default only when
		/// Bind_ClusterBackground runs afterwards. Every Reset_ method below works the same way
		/// with its own field.
		/// </summary>
		private void Reset_ClusterBackground()
		{
			Selected.SetColor(Cluster_LowV_Background.ToColor());
		}

		private void Bind_ClusterFontColor()
		{
			Workspace.ClusterFontColor = Selected.GetUintColor();
		}
		private void Reset_ClusterFontColor()
		{
			Selected.SetColor(Cluster_LowV_FontColor.ToColor());
		}
		private void Bind_MinorV()
		{
			Workspace.BackgroundVColor_Minor = Selected.GetUintColor();
		}
		private void Reset_MinorV()
		{
			Selected.SetColor(Cluster_MinorV_Background.ToColor());
		}
		private void Bind_MajorV()
		{
			Workspace.BackgroundVColor_Major = Selected.GetUintColor();
		}
		private void Reset_MajorV()
		{
			Selected.SetColor(Cluster_MajorV_Background.ToColor());
		}
		/// <summary>
		/// Minor and major levels share one font color: this pair drives the single Workspace field
		/// FontVColor_MinorMajor, while the backgrounds for those levels have separate pairs above.
		/// </summary>
		private void Bind_MinMajVFont()
		{
			Workspace.FontVColor_MinorMajor = Selected.GetUintColor();
		}
		private void Reset_MinMajVFont()
		{
			Selected.SetColor(Cluster_Minor_Major_FontColor.ToColor());
		}
		private void Bind_AboveMajorV()
		{
			Workspace.BackgroundVColor_AboveMajor = Selected.GetUintColor();
		}
		private void Reset_AboveMajorV()
		{
			Selected.SetColor(Cluster_AboveMajorV_Background.ToColor());
		}
		private void Bind_AboveMajorVFont()
		{
			Workspace.FontVColor_AboveMajor = Selected.GetUintColor();
		}
		private void Reset_AboveMajorVFont()
		{
			Selected.SetColor(Cluster_Above_Major_FontColor.ToColor());
		}
		private void Bind_TopMajorV()
		{
			Workspace.BackgroundVColor_TopMajor = Selected.GetUintColor();
		}
		private void Reset_TopMajorV()
		{
			Selected.SetColor(Cluster_TopV_Background.ToColor());
		}
		private void Bind_TopMajorVFont()
		{
			Workspace.FontVColor_TopMajor = Selected.GetUintColor();
		}
		private void Reset_TopMajorVFont()
		{
			Selected.SetColor(Cluster_Top_Major_FontColor.ToColor());
		}
		/// <summary>
		/// Positive and negative delta each have four slots (background, background at the maximum,
		/// font, font at the maximum), and each Bind/Reset pair from here to the negative font
		/// maximum targets a distinct Workspace field and default.
		/// </summary>
		private void Bind_PositiveDelta()
		{
			Workspace.BackgroundDeltaPColor = Selected.GetUintColor();
		}
		private void Reset_PositiveDelta()
		{
			Selected.SetColor(EvraLor_Positive_Background.ToColor());
		}
		private void Bind_PositiveDeltaMax()
		{
			Workspace.BackgroundDeltaPMaxColor = Selected.GetUintColor();
		}
		private void Reset_PositiveDeltaMax()
		{
			Selected.SetColor(EvraLor_PMax_Background.ToColor());
		}
		private void Bind_PositiveDeltaFont()
		{
			Workspace.FontDeltaPColor = Selected.GetUintColor();
		}
		private void Reset_PositiveDeltaFont()
		{
			Selected.SetColor(EvraLor_Positive_FontColor.ToColor());
		}
		private void Bind_PositiveDeltaFontMax()
		{
			Workspace.FontDeltaPMaxColor = Selected.GetUintColor();
		}
		private void Reset_PositiveDeltaFontMax()
		{
			Selected.SetColor(EvraLor_PMax_FontColor.ToColor());
		}
		private void Bind_NegativeDelta()
		{
			Workspace.BackgroundDeltaNColor = Selected.GetUintColor();
		}
		private void Reset_NegativeDelta()
		{
			Selected.SetColor(EvraLor_Negative_Background.ToColor());
		}
		private void Bind_NegativeDeltaMax()
		{
			Workspace.BackgroundDeltaNMaxColor = Selected.GetUintColor();
		}
		private void Reset_NegativeDeltaMax()
		{
			Selected.SetColor(EvraLor_NMax_Background.ToColor());
		}
		private void Bind_NegativeDeltaFont()
		{
			Workspace.FontDeltaNColor = Selected.GetUintColor();
		}
		private void Reset_NegativeDeltaFont()
		{
			Selected.SetColor(EvraLor_Negative_FontColor.ToColor());
		}
		private void Bind_NegativeDeltaFontMax()
		{
			Workspace.FontDeltaNMaxColor = Selected.GetUintColor();
		}
		private void Reset_NegativeDeltaFontMax()
		{
			Selected.SetColor(EvraLor_NMax_FontColor.ToColor());
		}
		/// <summary>
		/// Current price color for the price panel; its default is
		/// PricePanel_CurrentPrice_Background.
		/// </summary>
		private void Bind_CurrentPrice()
		{
			Workspace.Background_CurrentPrice = Selected.GetUintColor();
		}
		private void Reset_CurrentPrice()
		{
			Selected.SetColor(PricePanel_CurrentPrice_Background.ToColor());
		}
		private void Bind_CurrentPriceFont()
		{
			Workspace.FontColor_CurrentPrice = Selected.GetUintColor();
		}
		private void Reset_CurrentPriceFont()
		{
			Selected.SetColor(PricePanel_CurrentPrice_FontColor.ToColor());
		}
		/// <summary>
		/// Bear and bull candle colors; defaults are Cluster_Bear_Color and Cluster_Bull_Color.
		/// </summary>
		private void Bind_BearColor()
		{
			Workspace.BearColor = Selected.GetUintColor();
		}
		private void Reset_BearColor()
		{
			Selected.SetColor(Cluster_Bear_Color.ToColor());
		}
		private void Bind_BullColor()
		{
			Workspace.BullColor = Selected.GetUintColor();
		}
		private void Reset_BullColor()
		{
			Selected.SetColor(Cluster_Bull_Color.ToColor());
		}
		/// <summary>
		/// Writes the Workspace member VolumeProfileBGColor; the uint field of the same name
		/// declared below is not read or changed here.
		/// </summary>
		private void Bind_VolumeProfileBackground()
		{
			Workspace.VolumeProfileBGColor = Selected.GetUintColor();
		}
		#endregion Parameters
		#region Variables

		// User
		int UpdateFreq						= 15;
		/// <summary>
		/// DateTime.MinValue is earlier than any real timestamp, so these two times compare as
		/// older than any actual update or load until they are assigned.
		/// </summary>
		DateTime myUpdateTime				= DateTime.MinValue;
		DateTime last_loaded				= DateTime.MinValue;
		string NinjaTrader_GMT				= "AUTO";
		private string EvraLor_Instrument = "";
		/// <summary>
		/// The Range attribute declares 1 to 12, matching the twelve ChartTypeN properties, which
		/// are numbered from 1 while TotalChartTypes is indexed from 0.
		/// </summary>
		[Range(1, 12), Display(Name = "Chart Type # on default", Order = 0, GroupName = "Description of Chart Types")]
		public int Current_ChartType_Index { get; set; }
		/// <summary>
		/// Each ChartTypeN property reads and writes slot N-1 of TotalChartTypes, so ChartType1 is
		/// TotalChartTypes[0] and ChartType12 is TotalChartTypes[11].
		/// </summary>
		[Display(Name = "ChartType #1", Order = 1, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType1 { get => TotalChartTypes[0]; set => TotalChartTypes[0] = value; }
		[Display(Name = "ChartType #2", Order = 2, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType2 { get => TotalChartTypes[1]; set => TotalChartTypes[1] = value; }
		[Display(Name = "ChartType #3", Order = 3, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType3 { get => TotalChartTypes[2]; set => TotalChartTypes[2] = value; }
		[Display(Name = "ChartType #4", Order = 4, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType4 { get => TotalChartTypes[3]; set => TotalChartTypes[3] = value; }
		[Display(Name = "ChartType #5", Order = 5, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType5 { get => TotalChartTypes[4]; set => TotalChartTypes[4] = value; }
		[Display(Name = "ChartType #6", Order = 6, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType6 { get => TotalChartTypes[5]; set => TotalChartTypes[5] = value; }
		[Display(Name = "ChartType #7", Order = 7, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType7 { get => TotalChartTypes[6]; set => TotalChartTypes[6] = value; }
		[Display(Name = "ChartType #8", Order = 8, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType8 { get => TotalChartTypes[7]; set => TotalChartTypes[7] = value; }
		[Display(Name = "ChartType #9", Order = 9, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType9 { get => TotalChartTypes[8]; set => TotalChartTypes[8] = value; }
		[Display(Name = "ChartType #10", Order = 10, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType10 { get => TotalChartTypes[9]; set => TotalChartTypes[9] = value; }
		[Display(Name = "ChartType #11", Order = 11, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType11 { get => TotalChartTypes[10]; set => TotalChartTypes[10] = value; }
		[Display(Name = "ChartType #12", Order = 12, GroupName = "Description of Chart Types")]
		public ChartTypeStruct ChartType12 { get => TotalChartTypes[11]; set => TotalChartTypes[11] = value; }
		// dev
		private string evralor_client		= "CDPF0000";
		NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
		private object Receive_Object			= new object();
		private string Received_Data			= "";
		/// <summary>
		/// Starts true, so it reads as denied until other code sets it to false.
		/// </summary>
		private bool got_access_denied			= true;
		/// <summary>
		/// One HttpClient is created with each indicator instance and then reused for every request
		/// made through this field.
		/// </summary>
		private HttpClient Client				= new HttpClient();
		DateTime Custom_Start_Time				= DateTime.MinValue;
		DateTime Custom_End_Time				= DateTime.MinValue;
		/// <summary>
		/// Keyed by string; candles are stored here separately from the time-keyed CANDLES map.
		/// </summary>
		private Dictionary<string, Candle> MaxValues = new Dictionary<string, Candle>();

		/// <summary>
		/// Outer map is keyed by time and kept sorted, so iteration runs from the earliest time to
		/// the latest; each inner map holds one Cluster per decimal price and has no ordering of
		/// its own.
		/// </summary>
		SortedDictionary<DateTime, Dictionary<decimal, Cluster>> CLUSTERS = new SortedDictionary<DateTime, Dictionary<decimal, Cluster>>();
		/// <summary>
		/// Same time key as CLUSTERS, with one Candle per time, so both maps can be walked in the
		/// same chronological order.
		/// </summary>
		SortedDictionary<DateTime, Candle> CANDLES = new SortedDictionary<DateTime, Candle>();

		private Dictionary<string, string> PrevDatas = new Dictionary<string, string>();
		List<ImbalanceLinesClass> ImbalanceLines = new List<ImbalanceLinesClass>();
		/// <summary>
		/// Shared target for every Bind_ method and every color property setter in this class.
		/// </summary>
		private Workspace_class Workspace = new Workspace_class();

		/// <summary>
		/// Default colors as uint values, each with its hex form beside it. Reset_ methods and the
		/// _Settings getters read these fields; the Brush and _Settings setters below overwrite the
		/// VD_Panel, VD_Separator and imbalance fields, so those no longer equal their initial
		/// values after a user change.
		/// </summary>
		uint Cluster_LowV_Background						= 4294638290;				// #FFFAFAD2
		uint Cluster_LowV_FontColor							= 4278190080;				// #FF000000
		uint Cluster_MinorV_Background						= 4294965960;				// #FFFFFAC8
		uint Cluster_MajorV_Background						= 4294940928;				// #FFFF9900
		uint Cluster_AboveMajorV_Background					= 4294934272;				// #FFFF7F00
		uint Cluster_TopV_Background						= 4286611711;				// #FF8080FF
		uint Cluster_Minor_Major_FontColor					= 4278190080;				// #FF000000
		uint Cluster_Above_Major_FontColor					= 4278190080;				// #FF000000
		uint Cluster_Top_Major_FontColor					= 4278190080;				// #FF000000
		uint EvraLor_NMax_Background					= 4294901760;				// #FFFF0000
		uint EvraLor_NMax_FontColor					= 4278190080;				// #FF000000
		uint EvraLor_Negative_Background				= 4294965970;				// #FFFFFAD2
		uint EvraLor_Negative_FontColor				= 4278190080;				// #FF000000
		uint EvraLor_Positive_Background				= 4294639570;				// #FFFAFFD2
		uint EvraLor_Positive_FontColor				= 4278190080;				// #FF000000
		uint EvraLor_PMax_Background					= 4278255360;				// #FF00FF00
		uint EvraLor_PMax_FontColor					= 4278190080;				// #FF000000
		uint VD_Volume_Background							= 4291624908;				// #FFCCFFCC
		uint VD_CumDelta_Background							= 4288269567;				// #FF99CCFF
		uint VD_MinDelta_Background							= 4292931839;				// #FFE0F0FF
		uint VD_MaxDelta_Background							= 4294963424;				// #FFFFF0E0
		uint VD_DeltaV_Background							= 4292931839;				// #FFE0F0FF
		uint VD_Volume_MaxBackground						= 4288204927;				// #FF98D07F
		uint VD_CumDelta_MaxBackground						= 4288200938;				// #FF98C0EA
		uint VD_MinDelta_MaxBackground						= 4290826464;				// #FFC0D0E0
		uint VD_MaxDelta_MaxBackground						= 4292925648;				// #FFE0D8D0
		uint VD_DeltaV_MaxBackground						= 4292925648;				// #FFE0D8D0
		uint VD_DeltaPos_Background							= 4291624959;				// #FFCCFFFF
		uint VD_DeltaPos_MaxBackground						= 4288205024;				// #FF98D0E0
		uint VD_DeltaNeg_Background							= 4291624959;				// #FFCCFFFF
		uint VD_DeltaNeg_MaxBackground						= 4292923600;				// #FFE0D0D0
		uint VD_Panel_Volume_FontColor						= 4280295456;				// #FF202020
		uint VD_Panel_Delta_Positive_FontColor				= 4280295456;				// #FF202020
		uint VD_Panel_Delta_Negative_FontColor				= 4294909984;				// #FFFF2020
		uint VD_Separator									= 4278190080;				// #FF000000
		uint PricePanel_CurrentPrice_Background				= 4286019447;				// #FF777777
		uint PricePanel_CurrentPrice_FontColor				= 4292927712;				// #FFE0E0E0
		uint UnfinishedAuction_Color_Ask					= 4290827519;				// #FFC0D4FF
		uint UnfinishedAuction_Color_Bid					= 4289514239;				// #FFACCAFF
		uint VolumeProfileBGColor							= 4290822336;				// #FFC0C0C0
		uint DeltaABProfileBGColor							= 4290822336;				// #FFC0C0C0
		uint ImbalanceAskBg									= 4278226944;				// #FF009000
		uint ImbalanceBidBg									= 4289724416;				// #FFB00000
		uint Imbalance_Highlight_OnPOC_Color				= 4278190335;				// #FF0000FF
		uint Alternative_Imbalance_Color_ASK				= 4278227199;				// #FF0090FF
		uint Alternative_Imbalance_Color_BID				= 4294939080;				// #FFFF91C8
		uint Alternative_Imbalance_Highlight_OnPOC_Color	= 4278190335;				// #FF0000FF
		uint COT_Color										= 4278190080;				// #FF000000
		uint COT_Border										= 4292730333;				// #FFDDDDDD
		uint Cluster_Bull_Color								= 4278231040;				// #FF00A000
		uint Cluster_Bear_Color								= 4292870144;				// #FFE00000
		uint CellGridColor									= 4285098345;				// #FF696969
		uint CellProfileStrokeColor							= 4284506208;				// #FF606060
		uint ValVahColor									= 4284506208;				// #FF606060
		uint CellMProfileOutColor							= 4286611584;				// #FF808080
		uint CellMProfileInColor							= 4292072403;				// #FFD3D3D3
		uint CandleBorderColor								= 4278190080;				// #FF000000

		bool Reverse_6C_to_USDCAD							= true;
		bool Reverse_6J_to_USDJPY							= true;
		bool Reverse_6M_to_USDMXN							= true;
		bool Reverse_6S_to_USDCHF							= true;

		DateTime GUICloseTime								= DateTime.MinValue;

		/// <summary>
		/// Both positions start at -1 and stay there until other code assigns them.
		/// </summary>
		float Footprint_Last_Bar_Position_TopY				= -1f;
		float Footprint_Last_Bar_Position_BottomY			= -1f;
		/// <summary>
		/// -1 is not a valid index into TotalChartTypes, whose slots run 0 to 11, so it matches no
		/// chart type until a real index is stored.
		/// </summary>
		int ChartType_Edit_Index							= -1;
		private double currH								= 360;
		/// <summary>
		/// Single color value shared by every Bind_ and Reset_ method, so only one color is being
		/// edited at any moment, and a Bind copies whatever the last Reset or edit left here.
		/// </summary>
		private RGB Selected								= new RGB();

		/// <summary>
		/// A gradient stop at offset 0.5, the midpoint of the gradient axis, with a fixed gray; it
		/// is created once and kept in this field.
		/// </summary>
		GradientStop MiddleStop = new GradientStop((Color)ColorConverter.ConvertFromString("#FF787878"), 0.5);

		/// <summary>
		/// Both start as empty lambdas, so invoking either before a real method is assigned does
		/// nothing instead of throwing NullReferenceException. Their parameterless signature
		/// matches the Bind_ and Reset_ methods above.
		/// </summary>
		private System.Action BindedVariable				= () => { };
		private System.Action ResetColorToDefault			= () => { };
		private int ColorSettings_Rows = 64;

		// Summary Indicators
		private List<FootPrint_Summary_Indicator> Summary_Indicators_Top				= new List<FootPrint_Summary_Indicator>();
		private List<FootPrint_Summary_Indicator> Summary_Indicators_Bottom				= new List<FootPrint_Summary_Indicator>();
		private List<FootPrint_Summary_Indicator> Summary_Indicators_AboveCandle		= new List<FootPrint_Summary_Indicator>();
		private List<FootPrint_Summary_Indicator> Summary_Indicators_BelowCandle		= new List<FootPrint_Summary_Indicator>();

		// onLive
		private object OnlineObject					= new object();
		/// <summary>
		/// MinValue sorts before any real cluster time, so the first real time is always later than
		/// this starting value.
		/// </summary>
		private DateTime LastClusterTime			= DateTime.MinValue;
		/// <summary>
		/// Prices are kept in ascending order by the SortedDictionary; the ask and bid maps hold a
		/// long tally per decimal price, and their keys follow no order of their own.
		/// </summary>
		private SortedDictionary<decimal, bool> CurrentCluster = new SortedDictionary<decimal, bool>();
		private Dictionary<decimal, long> ClusterAskData = new Dictionary<decimal, long>();
		private Dictionary<decimal, long> ClusterBidData = new Dictionary<decimal, long>();

		/// <summary>
		/// Same three-map shape as the current set, holding the previous cluster's prices and ask
		/// and bid tallies.
		/// </summary>
		private SortedDictionary<decimal, bool> LastCluster = new SortedDictionary<decimal, bool>();
		private Dictionary<decimal, long> LastClusterAskData = new Dictionary<decimal, long>();
		private Dictionary<decimal, long> LastClusterBidData = new Dictionary<decimal, long>();

		private string OnlineData					= "";
		private object OnlineDataObject				= new object();

		#endregion Variables
		#region Properties
		#region Color
		#region Summary Indicator Colors
		/// <summary>
		/// Brush half of a color twin. XmlIgnore keeps it out of XML serialization, so the hidden
		/// uint PanelVolumeColor_Settings below carries the saved value. Either setter writes the
		/// field and Workspace.PanelVolumeColor, which keeps the two in step.
		/// </summary>
		[XmlIgnore, Display(Name = "Volume Font Color", Order = 15, GroupName = "8.Summary Indicator Colors")]
		public System.Windows.Media.Brush PanelVolumeColor_Color
		{
			// Builds a new SolidColorBrush on every read, from Workspace rather than from the
			// field, so it shows whatever was last written to Workspace.PanelVolumeColor,
			// including writes made outside these properties.
			get { return new SolidColorBrush(Workspace.PanelVolumeColor.ToColor()); }
			// The cast accepts only a SolidColorBrush: any other Brush type throws
			// InvalidCastException, and null throws NullReferenceException before either the field
			// or Workspace changes.
			set { VD_Panel_Volume_FontColor = ((SolidColorBrush)value).Color.FromColor(); Workspace.PanelVolumeColor = VD_Panel_Volume_FontColor; }
		}
		/// <summary>
		/// Browsable(false) hides this uint from the property grid, while the missing XmlIgnore
		/// leaves it in the XML, so it is the persisted form of the Brush above. Its getter returns
		/// the field, not Workspace.
		/// </summary>
		[Browsable(false)]
		public uint PanelVolumeColor_Settings
		{
			get { return VD_Panel_Volume_FontColor; }
			set { VD_Panel_Volume_FontColor = value; Workspace.PanelVolumeColor = VD_Panel_Volume_FontColor; }
		}
		/// <summary>
		/// Same twin pattern as the volume font color, using VD_Panel_Delta_Positive_FontColor and
		/// Workspace.PanelDeltaPositiveColor.
		/// </summary>
		[XmlIgnore, Display(Name = "Positive Delta Font Color", Order = 16, GroupName = "8.Summary Indicator Colors")]
		public System.Windows.Media.Brush PanelDeltaPositiveColor_Color
		{
			get { return new SolidColorBrush(Workspace.PanelDeltaPositiveColor.ToColor()); }
			set { VD_Panel_Delta_Positive_FontColor = ((SolidColorBrush)value).Color.FromColor(); Workspace.PanelDeltaPositiveColor = VD_Panel_Delta_Positive_FontColor; }
		}
		[Browsable(false)]
		public uint PanelDeltaPositiveColor_Settings
		{
			get { return VD_Panel_Delta_Positive_FontColor; }
			set { VD_Panel_Delta_Positive_FontColor = value; Workspace.PanelDeltaPositiveColor = VD_Panel_Delta_Positive_FontColor; }
		}
		/// <summary>
		/// Same twin pattern, using VD_Panel_Delta_Negative_FontColor and
		/// Workspace.PanelDeltaNegativeColor.
		/// </summary>
		[XmlIgnore, Display(Name = "Negative Delta Font Color", Order = 17, GroupName = "8.Summary Indicator Colors")]
		public System.Windows.Media.Brush PanelDeltaNegativeColor_Color
		{
			get { return new SolidColorBrush(Workspace.PanelDeltaNegativeColor.ToColor()); }
			set { VD_Panel_Delta_Negative_FontColor = ((SolidColorBrush)value).Color.FromColor(); Workspace.PanelDeltaNegativeColor = VD_Panel_Delta_Negative_FontColor; }
		}
		[Browsable(false)]
		public uint PanelDeltaNegativeColor_Settings
		{
			get { return VD_Panel_Delta_Negative_FontColor; }
			set { VD_Panel_Delta_Negative_FontColor = value; Workspace.PanelDeltaNegativeColor = VD_Panel_Delta_Negative_FontColor; }
		}
		/// <summary>
		/// Same twin pattern, using VD_Separator and Workspace.PanelVDSeparator.
		/// </summary>
		[XmlIgnore, Display(Name = "Cell Borders Color ", Order = 18, GroupName = "8.Summary Indicator Colors")]
		public System.Windows.Media.Brush PanelVDSeparator_Color
		{
			get { return new SolidColorBrush(Workspace.PanelVDSeparator.ToColor()); }
			set { VD_Separator = ((SolidColorBrush)value).Color.FromColor(); Workspace.PanelVDSeparator = VD_Separator; }
		}
		[Browsable(false)]
		public uint PanelVDSeparator_Settings
		{
			get { return VD_Separator; }
			set { VD_Separator = value; Workspace.PanelVDSeparator = VD_Separator; }
		}
		#endregion Summary Indicator Colors
		#region Imbalance Colors
		/// <summary>
		/// Imbalance twins follow the summary color pattern: the Brush setter and the uint setter
		/// both write ImbalanceAskBg and Workspace.Imbalance_Color_ASK, and only the uint is
		/// serialized.
		/// </summary>
		[XmlIgnore, Display(Name = "Imbalance Ask Color", Order = 1, GroupName = "9.Imbalance Colors")]
		public System.Windows.Media.Brush Imbalance_Color_ASK_Color
		{
			get { return new SolidColorBrush(Workspace.Imbalance_Color_ASK.ToColor()); }
			set { ImbalanceAskBg = ((SolidColorBrush)value).Color.FromColor(); Workspace.Imbalance_Color_ASK = ImbalanceAskBg; }
		}
		[Browsable(false)]
		public uint Imbalance_Color_ASK_Settings
		{
			get { return ImbalanceAskBg; }
			set { ImbalanceAskBg = value; Workspace.Imbalance_Color_ASK = ImbalanceAskBg; }
		}

		/// <summary>
		/// Bid side of the imbalance colors, backed by ImbalanceBidBg and
		/// Workspace.Imbalance_Color_BID.
		/// </summary>
		[XmlIgnore, Display(Name = "Imbalance Bid Color", Order = 2, GroupName = "9.Imbalance Colors")]
		public System.Windows.Media.Brush Imbalance_Color_BID_Color
		{
			get { return new SolidColorBrush(Workspace.Imbalance_Color_BID.ToColor()); }
			set { ImbalanceBidBg = ((SolidColorBrush)value).Color.FromColor(); Workspace.Imbalance_Color_BID = ImbalanceBidBg; }
		}
		[Browsable(false)]
		public uint Imbalance_Color_BID_Settings
		{
			get { return ImbalanceBidBg; }
			set { ImbalanceBidBg = value; Workspace.Imbalance_Color_BID = ImbalanceBidBg; }
		}
		/// <summary>
		/// Alternative ask color, backed by Alternative_Imbalance_Color_ASK and
		/// Workspace.CellAltImbalance_AskBg.
		/// </summary>
		[XmlIgnore, Display(Name = "Alt.Imbalance Ask Color", Order = 3, GroupName = "9.Imbalance Colors")]
		public System.Windows.Media.Brush CellAltImbalance_AskBg_Color
		{
			get { return new SolidColorBrush(Workspace.CellAltImbalance_AskBg.ToColor()); }
			set { Alternative_Imbalance_Color_ASK = ((SolidColorBrush)value).Color.FromColor(); Workspace.CellAltImbalance_AskBg = Alternative_Imbalance_Color_ASK; }
		}
		[Browsable(false)]
		public uint CellAltImbalance_AskBg_Settings
		{
			get { return Alternative_Imbalance_Color_ASK; }
			set { Alternative_Imbalance_Color_ASK = value; Workspace.CellAltImbalance_AskBg = Alternative_Imbalance_Color_ASK; }
		}
		/// <summary>
		/// Alternative bid color, backed by Alternative_Imbalance_Color_BID and
		/// Workspace.CellAltImbalance_BidBg.
		/// </summary>
		[XmlIgnore, Display(Name = "Alt.Imbalance Bid Color", Order = 4, GroupName = "9.Imbalance Colors")]
		public System.Windows.Media.Brush CellAltImbalance_BidBg_Color
		{
			get { return new SolidColorBrush(Workspace.CellAltImbalance_BidBg.ToColor()); }
			set { Alternative_Imbalance_Color_BID = ((SolidColorBrush)value).Color.FromColor(); Workspace.CellAltImbalance_BidBg = Alternative_Imbalance_Color_BID; }
		}
		[Browsable(false)]
		public uint CellAltImbalance_BidBg_Settings
		{
			get { return Alternative_Imbalance_Color_BID; }
			set { Alternative_Imbalance_Color_BID = value; Workspace.CellAltImbalance_BidBg = Alternative_Imbalance_Color_BID; }
		}
		/// <summary>
		/// Plain auto-property: unlike the color twins around it, setting it updates no field and
		/// no Workspace member.
		/// </summary>
		[Display(Name = "HighLight Imbalance on POC", Order = 5, GroupName = "9.Imbalance Colors")]
		public bool Imbalance_Highlight_OnPOC { get; set; }

		/// <summary>
		/// Highlight color for imbalance on POC, backed by Imbalance_Highlight_OnPOC_Color and
		/// Workspace.Imbalance_Highlight_OnPOC_StrokeColor.
		/// </summary>
		[XmlIgnore, Display(Name = "Highlight POC Imbalance Color", Order = 6, GroupName = "9.Imbalance Colors")]
		public System.Windows.Media.Brush Imbalance_Highlight_OnPOC_StrokeColor_Color
		{
			get { return new SolidColorBrush(Workspace.Imbalance_Highlight_OnPOC_StrokeColor.ToColor()); }
			set { Imbalance_Highlight_OnPOC_Color = ((SolidColorBrush)value).Color.FromColor(); Workspace.Imbalance_Highlight_OnPOC_StrokeColor = Imbalance_Highlight_OnPOC_Color; }
		}
		[Browsable(false)]
		public uint Imbalance_Highlight_OnPOC_StrokeColor_Settings
		{
			get { return Imbalance_Highlight_OnPOC_Color; }
			set { Imbalance_Highlight_OnPOC_Color = value; Workspace.Imbalance_Highlight_OnPOC_StrokeColor = Imbalance_Highlight_OnPOC_Color; }
		}

		/// <summary>
		/// Separate highlight color for the alternative imbalance, backed by
		/// Alternative_Imbalance_Highlight_OnPOC_Color. It starts at the same value as the standard
		/// highlight but is stored and serialized on its own.
		/// </summary>
		[XmlIgnore, Display(Name = "Highlight POC Alt.Imbalance Color", Order = 7, GroupName = "9.Imbalance Colors")]
		public System.Windows.Media.Brush Alternative_Imbalance_Highlight_OnPOC_StrokeColor_Color
		{
			get { return new SolidColorBrush(Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor.ToColor()); }
			set { Alternative_Imbalance_Highlight_OnPOC_Color = ((SolidColorBrush)value).Color.FromColor(); Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor = Alternative_Imbalance_Highlight_OnPOC_Color; }
		}
		[Browsable(false)]
		public uint Alternative_Imbalance_Highlight_OnPOC_StrokeColor_Settings
		{
			get { return Alternative_Imbalance_Highlight_OnPOC_Color; }
			set { Alternative_Imbalance_Highlight_OnPOC_Color = value; Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor = Alternative_Imbalance_Highlight_OnPOC_Color; }
		}
		#endregion Imbalance Colors
		#endregion Color
		#endregion
	}
	#endregion Summary Indicators

}
