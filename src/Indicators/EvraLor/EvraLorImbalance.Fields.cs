/*
 * Holds the state and user settings for the EvraLorImbalance indicator, which draws bid/ask
 * imbalance areas on the chart. Per-price ask and bid volumes are kept in four parallel groups:
 * current, last, global and temp clusters. Each group pairs a sorted price set with ask and bid
 * volume maps that share the same price keys. Collected imbalances live in a Hashtable, and candle
 * high/low data is keyed by time. Each colour is a Brush field exposed twice: once as a Brush that
 * the settings grid edits but XML skips, and once as a hidden string that is saved and loaded
 * through Serialize.
 */
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	#region Using declarations
	using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;
	using NinjaTrader.Gui;
	using System;
	using System.Windows.Media;
	using System.Collections;
	using System.Net.Http;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using System.Xml.Serialization;
	#endregion
	
	/// <summary>
	/// This Indicator draws bid ask imbalance areas on the chart
	/// </summary>
	public partial class EvraLorImbalance : Indicator
	{
		
		#region Variables
		
			// Wizard generated variables
			private int UpdateFreq = 15;										// Default setting for UpdateFreq
			private DateTime myUpdateTime = DateTime.MinValue;
			private DateTime last_loaded = DateTime.MinValue;
			private string NinjaTrader_GMT = "AUTO"; // Default setting for NinjaTrader_GMT
			/// <summary>
			/// Hashtable is non-generic, so keys and values come back as object and must be cast
			/// when read; a value type stored here is boxed.
			/// </summary>
			private Hashtable AlertTrigger = new Hashtable();
			private Hashtable PlayAlert = new Hashtable();
			private string EvraLor_Instrument = "";
			private object Receive_Object = new object();
			private string Received_Data = "";
			private string evralor_client = "CDPW0000";
			private bool got_access_denied = true;
			/// <summary>
			/// One HttpClient is created per indicator instance as the field initialises, rather
			/// than per request.
			/// </summary>
			private System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient();
			/// <summary>
			/// These start at DateTime.MinValue, so any real timestamp compares later than the
			/// initial value.
			/// </summary>
			private DateTime Custom_Start_Time = DateTime.MinValue;
			private DateTime Custom_End_Time = DateTime.MinValue;
			private DateTime GUICloseTime = DateTime.MinValue;
			// Imbalance information
			private struct imb {
					 /// <summary>
					 /// imb is a struct, so reading one out of OnlineImbalance unboxes a copy.
					 /// Changing a field such as visible or confirmed_by_evralor on that copy
					 /// leaves the stored entry untouched until the struct is written back under
					 /// its key.
					 /// </summary>
					 public DateTime time;
					 public double price;
					 public long ask;
					 public long bid;
					 public double barhigh;
					 public double barlow;
					 public bool visible;
					 public bool enabled;
					 public bool confirmed_by_evralor;
					 public double price_diff;
					 public int x1;
					 public int y1;
					 public int x2;
					 public int y2;
			}
			/// <summary>
			/// highlow is a class, so an entry fetched from HighLow is a reference and can be
			/// updated in place without storing it again. Its prices are decimal while cluster
			/// prices are double, so values need converting when the two are compared.
			/// </summary>
			private class highlow {
				public decimal high;
				public decimal low;
				public DateTime EndTime;
				public float profile_chart_y_diff;
				public decimal profile_chart_diff;
			}
			
			// Collected imbalances
			private Hashtable OnlineImbalance = new Hashtable();
		
			// Information to know which period to load next on real-time data
			private SortedDictionary<DateTime, bool> SortedImbalance = new SortedDictionary<DateTime, bool>();
			/// <summary>
			/// Each time string pairs with one cluster group: GlobalClusterTime with GlobalCluster,
			/// CurrentClusterTime with CurrentCluster and LastClusterTime with LastCluster.
			/// </summary>
			private string GlobalClusterTime = "";
			private string CurrentClusterTime = "";
			private string LastClusterTime = "";
			
			/// <summary>
			/// SortedDictionary keeps price keys in ascending order, so iterating CurrentCluster
			/// walks from the lowest to the highest price. ClusterAskData and ClusterBidData use
			/// the same double prices as keys and hold the volume on each side.
			/// </summary>
			private SortedDictionary<double, bool> CurrentCluster = new SortedDictionary<double, bool>();
			private Dictionary<double, long> ClusterAskData = new Dictionary<double, long>();
			private Dictionary<double, long> ClusterBidData = new Dictionary<double, long>();
			
			/// <summary>
			/// The last-cluster triple has the same shape as the current one: sorted prices plus
			/// ask and bid volumes keyed by those prices.
			/// </summary>
			private SortedDictionary<double, bool> LastCluster = new SortedDictionary<double, bool>();
			private Dictionary<double, long> LastClusterAskData = new Dictionary<double, long>();
			private Dictionary<double, long> LastClusterBidData = new Dictionary<double, long>();
			
			/// <summary>
			/// The global-cluster triple has the same shape, with its own sorted price set and ask
			/// and bid volume maps.
			/// </summary>
			private SortedDictionary<double, bool> GlobalCluster = new SortedDictionary<double, bool>();
			private Dictionary<double, long> GlobalClusterAskData = new Dictionary<double, long>();
			private Dictionary<double, long> GlobalClusterBidData = new Dictionary<double, long>();
			
			// Microcaching of OHLC data
			private SortedDictionary<double, bool> TempCluster = new SortedDictionary<double, bool>();
			/// <summary>
			/// Temp ask and bid volume maps go with TempCluster above and share its price keys.
			/// </summary>
			private Dictionary<double, long> TempClusterAskData = new Dictionary<double, long>();
			private Dictionary<double, long> TempClusterBidData = new Dictionary<double, long>();
			
			// High low values of the current candle
			private Dictionary<DateTime, highlow> HighLow = new Dictionary<DateTime, highlow>();
			
			// Imbalance Mode: Cumulative imbalances
			private Brush ImbalanceAskColor = new SolidColorBrush(Color.FromRgb(144, 255, 31));
			/// <summary>
			/// Color.FromRgb gives a fully opaque colour. FromArgb with alpha 192 on the high
			/// stroke is about 75% opaque, since 192 / 255 ≈ 0.75.
			/// </summary>
			private Brush ImbalanceBidColor = new SolidColorBrush(Color.FromRgb(255, 170, 100));
			/// <summary>
			/// The high stroke uses the same ARGB value (192, 31, 144, 255) in the cumulative, zero
			/// side, alternative and unfinished groups. The normal stroke in each group is the same
			/// opaque dark grey.
			/// </summary>
			private Brush ImbalanceHighStroke	   	= new SolidColorBrush(Color.FromArgb(192, 31, 144, 255));
			private Brush ImbalanceStroke			= new SolidColorBrush(Color.FromRgb(34,34,34));

			// Imbalance Mode: Cumulative zero side imbalances
			private Brush ZeroSideAskColor = new SolidColorBrush(Color.FromRgb(96, 255, 0));
			/// <summary>
			/// Zero side colours are separate brushes from the cumulative ones, so changing one
			/// mode's colour leaves the other mode unchanged.
			/// </summary>
			private Brush ZeroSideBidColor = new SolidColorBrush(Color.FromRgb(255, 96, 156));
			private Brush ZeroSideHighStroke	   	= new SolidColorBrush(Color.FromArgb(192, 31, 144, 255));
			private Brush ZeroSideStroke			= new SolidColorBrush(Color.FromRgb(34,34,34));

			// Imbalance Mode: Normal imbalances
			private Brush Alternative_ImbalanceAskColor = new SolidColorBrush(Color.FromRgb(144, 255, 255));
			/// <summary>
			/// Alternative colours are the brushes for the normal imbalance mode.
			/// </summary>
			private Brush Alternative_ImbalanceBidColor = new SolidColorBrush(Color.FromRgb(255, 144, 200));
			private Brush Alternative_ImbalanceHighStroke	   	= new SolidColorBrush(Color.FromArgb(192, 31, 144, 255));
			private Brush Alternative_ImbalanceStroke			= new SolidColorBrush(Color.FromRgb(34,34,34));
		
			// Unfinished Color (totals high)
			private Brush UnfinishedHighColor = new SolidColorBrush(Color.FromRgb(192, 212, 255));
			/// <summary>
			/// The high and low colours differ only slightly in RGB, so the two ends of an
			/// unfinished auction look close but not identical.
			/// </summary>
			private Brush UnfinishedLowColor = new SolidColorBrush(Color.FromRgb(172, 202, 255));
			private Brush UnfinishedHighStroke	   	= new SolidColorBrush(Color.FromArgb(192, 31, 144, 255));
			private Brush UnfinishedStroke			= new SolidColorBrush(Color.FromRgb(34,34,34));

			// Setting to display for the last x days only
			private int Days = 5;
			
			/// <summary>
			/// AUTO is the starting choice for the instrument setting.
			/// </summary>
			private ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
			private bool skip_first_record = true;
			
			// Tooltip preparation
			private object OnlineObject = new object();
			private string ToolTip = "";
			
		#endregion
		
		#region Properties
		
			
			// Alternative imbalance settings
			// ##########################################################
			
			[XmlIgnore()]
			[Display(Name="Alt. Imbalance High Stroke Color", Description="Alt. High Stroke for Ask:Bid Imbalance", Order=52, GroupName="3.Alternative Imbalance Settings")]
			public Brush Alternative_ImbalanceColorHighStroke {
				// The Brush property reads and writes the backing field directly, so edits in the
				// settings grid and values restored from the string twin below end up in the same
				// field.
				get { return Alternative_ImbalanceHighStroke; }
				set { Alternative_ImbalanceHighStroke = value; }
			}
			/// <summary>
			/// Browsable(false) hides this string from the grid. Because the Brush property is
			/// XmlIgnore, this string is what gets saved, and its setter rebuilds the brush through
			/// Serialize.StringToBrush.
			/// </summary>
			[Browsable(false)]
			public string Alternative_ImbalanceColorHighStrokSerializable
			{
				get { return Serialize.BrushToString(Alternative_ImbalanceHighStroke); }
				set { Alternative_ImbalanceHighStroke = Serialize.StringToBrush(value); }
			}

			[XmlIgnore()]
			[Display(Name="Alt. Imbalance Normal Stroke Color", Description="Alt. Normal Stroke for Ask:Bid Imbalance", Order=53, GroupName="3.Alternative Imbalance Settings")]
			public Brush Alternative_ImbalanceColorNormalStroke {
				// This pair, and each of the unfinished-auction colour pairs below, follows the
				// same Brush plus hidden string pattern.
				get { return Alternative_ImbalanceStroke; }
				set { Alternative_ImbalanceStroke = value; }
			}
			[Browsable(false)]
			public string Alternative_ImbalanceColorNormalStrokSerializable
			{
				get { return Serialize.BrushToString(Alternative_ImbalanceStroke); }
				set { Alternative_ImbalanceStroke = Serialize.StringToBrush(value); }
			}
			
			
			// Imbalance Mode: Unfinished Auctions
			// ##########################################################
		
			[XmlIgnore()]
			[Display(Name="Unfinished Color at High", Description="Color at High for Unfinished auctions", Order=50, GroupName="5.Unfinished Auctions")]
			public Brush UnfinishedColorAsk {
				get { return UnfinishedHighColor; }
				set { UnfinishedHighColor = value; }
			}
			[Browsable(false)]
			public string UnfinishedColorAskSerializable
			{
				get { return Serialize.BrushToString(UnfinishedHighColor); }
				set { UnfinishedHighColor = Serialize.StringToBrush(value); }
			}
			
			[XmlIgnore()]
			[Display(Name="Unfinished Color at Low", Description="Color at Low for Unfinished auctions", Order=51, GroupName="5.Unfinished Auctions")]
			public Brush UnfinishedColorBid {
				get { return UnfinishedLowColor; }
				set { UnfinishedLowColor = value; }
			}
			[Browsable(false)]
			public string UnfinishedColorBidSerializable
			{
				get { return Serialize.BrushToString(UnfinishedLowColor); }
				set { UnfinishedLowColor = Serialize.StringToBrush(value); }
			}
			
			[XmlIgnore()]
			[Display(Name="Unfisnished Auct. High Stroke Color", Description="High Stroke for Unfinished Auctions", Order=52, GroupName="5.Unfinished Auctions")]
			public Brush UnfinishedColorHighStroke {
				get { return UnfinishedHighStroke; }
				set { UnfinishedHighStroke = value; }
			}
			[Browsable(false)]
			public string UnfinishedColorHighStrokSerializable
			{
				get { return Serialize.BrushToString(UnfinishedHighStroke); }
				set { UnfinishedHighStroke = Serialize.StringToBrush(value); }
			}
			
			[XmlIgnore()]
			[Display(Name="Unfinished Auct. Normal Stroke Color", Description="Normal Stroke for Unfinished Auctions", Order=53, GroupName="5.Unfinished Auctions")]
			public Brush UnfinishedColorNormalStroke {
				get { return UnfinishedStroke; }
				set { UnfinishedStroke = value; }
			}
			[Browsable(false)]
			public string UnfinishedColorNormalStrokSerializable
			{
				get { return Serialize.BrushToString(UnfinishedStroke); }
				set { UnfinishedStroke = Serialize.StringToBrush(value); }
			}
			
			/// <summary>
			/// Range(1, 100) limits the opacity percentage, so a value of 0 or anything above 100
			/// fails validation.
			/// </summary>
			[Display(Name="Unfinished Auctions opacity [1-100%]", Order=12, GroupName="5.Unfinished Auctions")]
			[Range(1, 100)]
			public int UnfinishedObjectOpacity
			{ get; set;}
			
			
			// Imbalance Mode
			// ##########################################################
			[Display(Name="Ask:Bid mode", Order=1, GroupName="4.Imbalance Mode")]
			public bool AskBidMode
			{ get; set;}
			
			[Display(Name="Zero side (ask or bid is 0)", Order=2, GroupName="4.Imbalance Mode")]
			public bool ZeroSideMode
			{ get; set;}
			
			/// <summary>
			/// CalculateMode and ToolTipBidAsk both carry Order 3 in group 4, so Order alone does
			/// not fix their position relative to each other.
			/// </summary>
			[Display(Name="Ask=Bid (on false Ask>Bid) Prices", Order=3, GroupName="4.Imbalance Mode")]
			public bool CalculateMode
			{ get; set;}
			
			[Display(Name="Tooltips use Bid x Ask", Order=3, GroupName="4.Imbalance Mode")]
			public bool ToolTipBidAsk
			{ get; set;}

			[Display(Name="Candle w/o high/low", Order=4, GroupName="4.Imbalance Mode")]
			public bool Calculate_WholeCandlePrice
			{ get; set;}

			[Display(Name="Enable High/low", Order=5, GroupName="4.Imbalance Mode")]
			public bool Calculate_HighestLowestPrice
			{ get; set;}
			
			/// <summary>
			/// The Enabled switch has Order 1, which places it ahead of the opacity setting (Order
			/// 12) and the colour settings (Orders 50 to 53) in group 5.
			/// </summary>
			[Display(Name="Enabled", Order=1, GroupName="5.Unfinished Auctions")]
			public bool Unfinished_Auctions
			{ get; set;}
			
			/// <summary>
			/// MaxStrike is hidden from the grid but is a public read/write property without
			/// XmlIgnore, so XML serialization still includes it.
			/// </summary>
			[Browsable(false)]
			public long MaxStrike
			{ get; set;}

		#endregion
	}
}
