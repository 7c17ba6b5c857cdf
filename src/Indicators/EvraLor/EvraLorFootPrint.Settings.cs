/*
 * Declares the settings surface of the footprint indicator: the inputs that the chart's property
 * grid shows in numbered groups, plus hidden twins that carry values the grid cannot store. Plain
 * values are auto-properties. A few properties wrap members declared elsewhere in the class, such
 * as NinjaTraderInstrument, MaxValues_Calculation_Period and ValuesToShow. Each color is a pair: a
 * Brush property that the grid edits but XML skips, and a hidden uint property that is serialized.
 * Both setters write the backing uint field and then mirror it into the matching Workspace member,
 * so Workspace must already exist whenever these properties are read or set, including while
 * settings load.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Xps.Packaging;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.NinjaScript.Indicators.EvraLor;
using NinjaTrader.NinjaScript.DrawingTools;
using SharpDX;
using SharpDX.DirectWrite;
using SharpDX.DXGI;
using SharpDX.Direct3D11;

#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        #region Indicator input variables

        /// <summary>
        /// This is the only input here marked NinjaScriptProperty. It is a pass-through to the
        /// NinjaTraderInstrument member with no conversion or validation, so the grid and the rest
        /// of the class always see the same enum value.
        /// </summary>
        [NinjaScriptProperty]
        [Display(Name = "Instrument as Data Source", Order = 1, GroupName = "1.Common Settings")]
        public NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures NinjaTraderInstrument_Value //making NinjaTraderInstrument available to the indicator menu
        {
            get { return NinjaTraderInstrument; }
            set { NinjaTraderInstrument = value; }
        }

        /// <summary>
        /// No Range attribute, so any int is accepted here. The display name reserves -1 for
        /// automatic selection, and every other value is left to the code that reads Max_Days.
        /// </summary>
        [Display(Name = "Max Days to load (-1 = Auto)", Order = 2, GroupName = "1.Common Settings")]
        public int Max_Days { get; set; }

        /// <summary>
        /// Hidden from the grid but still a public read/write property with no XmlIgnore, so it
        /// still takes part in XML serialization and can be set from code.
        /// </summary>
        [Browsable(false)]
        public bool ReverseChart { get; set; } // This property will not appear in the configuration window

        [Display(Name = "[Expert] Auto Spot Adjusting", Order = 10, GroupName = "1.Common Settings")]
        public bool FuturesSpotAdjustment { get; set; }

        /// <summary>
        /// Plain int with no Range attribute, so negative shifts are allowed. The display name
        /// gives the unit as points.
        /// </summary>
        [Display(Name = "[Expert] Manual Spot Shift in points", Order = 11, GroupName = "1.Common Settings")]
        public int ModifyBasis { get; set; }

        [Display(Name = "[Expert] Display Last Price", Order = 12, GroupName = "1.Common Settings")]
        public bool Show_Last_Price { get; set; }

        [Display(Name = "Use Native Data Feed", Order = 15, GroupName = "1.Common Settings")]
        public bool UseLocalFeedData { get; set; }

        /// <summary>
        /// The three level percentages are each bounded only to 1..100. The order Minor &lt; Major
        /// &lt; Top appears only in the display names. For example, Top 90, Major 60, Minor 30
        /// matches the names, but Minor 80 with Major 20 also passes these attributes.
        /// </summary>
        [Display(Name = "Top Values Level in %", Order = 20, GroupName = "1.Common Settings")]
        [Range(1, 100)]
        public int TopPercent { get; set; }

        [Display(Name = "Major Values Level , Major < Top", Order = 21, GroupName = "1.Common Settings")]
        [Range(1, 100)]
        public int MajorPercent { get; set; }

        [Display(Name = "Minor Values Level, Minor < Major", Order = 22, GroupName = "1.Common Settings")]
        [Range(1, 100)]
        public int MinorPercent { get; set; }

        /// <summary>
        /// Unlike the level percentages, this range starts at 0, so a zero coefficient is a valid
        /// input.
        /// </summary>
        [Display(Name = "Koef to Find Top Value", Order = 23, GroupName = "1.Common Settings")]
        [Range(0, 100)]
        public int TopValue_koef { get; set; }

        /// <summary>
        /// Bounded to 1..1000, so the multiplier can never be zero or negative when it comes from
        /// the grid.
        /// </summary>
        [Display(Name = "Chart Tick Multiplier", Order = 24, GroupName = "1.Common Settings")]
        [Range(1, 1000)]
        public int ChartTickMultiplier { get; set; }

        /// <summary>
        /// The display name says this value is the tick count times ten, and the range 10..1000
        /// keeps it at least 10.
        /// </summary>
        [Display(Name = "Tick x 10 start value", Order = 25, GroupName = "1.Common Settings")]
        [Range(10, 1000)]
        public int TickMultiplier_x_10 { get; set; }
        
        [Display(Name = "Emulate CTRL press when chart is moving by mouse", Order = 30, GroupName = "1.Common Settings")]
        public bool Emulate_CTRL_pressdown{ get; set; }

        /// <summary>
        /// Signed offset: the range -5..5 lets the user shrink or grow fonts by up to five units,
        /// and 0 leaves them unchanged.
        /// </summary>
        [Display(Name = "Font Size to add [-5..+5]", Order = 31, GroupName = "1.Common Settings")]
        [Range(-5, 5)]
        public int font_add_size { get; set; }

        /// <summary>
        /// Wraps the MaxValues_Calculation_Period member, so the grid edits that member directly
        /// through the Footprint_Types.max_values_calculation enum.
        /// </summary>
        [Display(Name = "Max Values calculation period", Order = 32, GroupName = "1.Common Settings")]
        public Footprint_Types.max_values_calculation MaxValues_Calculation_Period_Value
        {
            get { return MaxValues_Calculation_Period; }
            set { MaxValues_Calculation_Period   = value; }
        }
        
        /// <summary>
        /// The display name describes true as global data and false as local data.
        /// </summary>
        [Display(Name = "Profiles use global(local) data", Order = 33, GroupName = "1.Common Settings")]
        public bool profile_session_global            { get; set; }

        /// <summary>
        /// Same pass-through pattern as above, over the ValuesToShow member, typed as the
        /// Footprint_Types.ValueToShow enum.
        /// </summary>
        [Display(Name = "Values to Show", Order = 34, GroupName = "1.Common Settings")]
        public Footprint_Types.ValueToShow ValuesToShow_Value
        {
            get { return ValuesToShow; }
            set { ValuesToShow = value; }
        }
        
        /// <summary>
        /// Each bound is checked against 1..60 on its own. Nothing here keeps MinFontSize at or
        /// below MaxFontSize, so a pair such as 40 and 10 passes these attributes.
        /// </summary>
        [Range(1, 60)]
        [Display(Name = "Min Font Size", Order = 1, GroupName = "2.Drawing settings")]
        public int MinFontSize { get; set; }

        [Range(1, 60)]
        [Display(Name = "Max Font Size", Order = 2, GroupName = "2.Drawing settings")]
        public int MaxFontSize { get; set; }

        /// <summary>
        /// Free text with no validation here. Whatever is typed is stored as given.
        /// </summary>
        [Display(Name = "Fonts for use", Order = 3, GroupName = "2.Drawing settings")]
        public string FontFamily { get; set; }

        /// <summary>
        /// The range allows 0..60. The display name documents 0 as leaving the native bar width as
        /// it is.
        /// </summary>
        [Range(0, 60)]
        [Display(Name = "NT Bar Width (0 = keep as is)", Order = 10, GroupName = "2.Drawing settings")]
        public int NT_BarWidth { get; set; }

        [Display(Name = "Keep native NT Grid Chart Lines", Order = 11, GroupName = "2.Drawing settings")]
        public bool NT_Grid_Lines { get; set; }

        [Display(Name = "Draw Border Lines for Profile", Order = 20, GroupName = "2.Drawing settings")]
        public bool Profile_Border_Lines { get; set; }

        [Display(Name = "Fill Background for Profiles", Order = 21, GroupName = "2.Drawing settings")]
        public bool Fill_CellBG_Before_Profile_Drawn { get; set; }
        
        [Display(Name = "Draw Grid for Profiles w/o value", Order = 22, GroupName = "2.Drawing settings")]
        public bool DrawGridOnProfileWithoutValue { get; set; }

        [Display(Name = "Bid/Ask uses Aggressive Color Scheme", Order = 30, GroupName = "2.Drawing settings")]
        public bool Aggressive_Bid_Ask_Colors { get; set; }

        /// <summary>
        /// The four summary inputs are free strings. No format is checked in these properties, so
        /// an empty or malformed string is stored unchanged.
        /// </summary>
        [Display(Name = "Chart Top Summary Indicators", Order = 10, GroupName = "3.Summary Indicator Settings")]
        public string Summary_Indicators_Top_Input { get; set; }

        [Display(Name = "Chart Bottom Summary Indicators", Order = 11, GroupName = "3.Summary Indicator Settings")]
        public string Summary_Indicators_Bottom_Input { get; set; }

        [Display(Name = "Above Candle Summary Indicators", Order = 12, GroupName = "3.Summary Indicator Settings")]
        public string Summary_Indicators_AboveCandle_Input { get; set; }

        [Display(Name = "Below Candle Summary Indicators", Order = 13, GroupName = "3.Summary Indicator Settings")]
        public string Summary_Indicators_BelowCandle_Input { get; set; }

        /// <summary>
        /// The summary sizes are floats with no Range attribute, so zero or negative values are not
        /// rejected at this level.
        /// </summary>
        [Display(Name = "Max Font Size", Order = 1, GroupName = "3.Summary Indicator Settings")]
        public float max_font_summary_size { get; set; }

        [Display(Name = "Max Cell Height", Order = 2, GroupName = "3.Summary Indicator Settings")]
        public float max_height_summary_cell { get; set; }

        [Display(Name = "Above/Below Distance from Cell", Order = 3, GroupName = "3.Summary Indicator Settings")]
        public float size_in_px_from_candle { get; set; }

        /// <summary>
        /// Plain toggles with no dependency on the neighbouring float sizes in this file.
        /// </summary>
        [Display(Name = "Actuals Size for Above/Below Summary", Order = 4, GroupName = "3.Summary Indicator Settings")]
        public bool Summary_AboveBelow_ActualSize { get; set; }

        [Display(Name = "Legend Top/Bottom", Order = 5, GroupName = "3.Summary Indicator Settings")]
        public bool Legend_TopBottom { get; set; }

        [Display(Name = "Show Imbalance", Order = 1, GroupName = "4.Imbalance Indicator Settings")]
        public bool     Normal_Imbalance { get; set; }

        /// <summary>
        /// A double bounded to 1.5..10, so the bid/ask ratio can never be at or below 1 when set
        /// through the grid.
        /// </summary>
        [Range(1.5, 10)]
        [Display(Name = "Ratio between bid / ask", Order = 2, GroupName = "4.Imbalance Indicator Settings")]
        public double ImbalanceRatio { get; set; }

        [Display(Name = "Ask:Bid mode", Order = 10, GroupName = "4.Imbalance Indicator Settings")]
        public bool AskBidMode { get; set; }

        [Display(Name = "Zero side (ask or bid is 0)", Order = 11, GroupName = "4.Imbalance Indicator Settings")]
        public bool ZeroSideMode { get; set; }

        /// <summary>
        /// Per the display name, true compares ask and bid on the same price and false compares ask
        /// against bid on different prices.
        /// </summary>
        [Display(Name = "Ask=Bid (on false Ask>Bid) prices", Order = 12, GroupName = "4.Imbalance Indicator Settings")]
        public bool     CalculateMode                   { get; set; }

        /// <summary>
        /// Major and minor thresholds are longs bounded to 1..1000000 independently. Neither
        /// attribute ties one to the other.
        /// </summary>
        [Range(1, 1000000)]
        [Display(Name = "Major value of bid / ask", Order = 20, GroupName = "4.Imbalance Indicator Settings")]
        public long     ImbalanceMajorValue             { get; set; }

        [Range(1, 1000000)]
        [Display(Name = "Minor value of bid / ask", Order = 21, GroupName = "4.Imbalance Indicator Settings")]
        public long     ImbalanceMinorValue             { get; set; }

        [Display(Name = "Calculate Imbalance on High/Low", Order = 22, GroupName = "4.Imbalance Indicator Settings")]
        public bool     Imbalance_OnPeaks               { get; set; }

        /// <summary>
        /// Shares the 1.5..10 bounds of ImbalanceRatio, but nothing here relates the two values.
        /// </summary>
        [Range(1.5, 10)]
        [Display(Name = "Minimum Ratio value", Order = 25, GroupName = "4.Imbalance Indicator Settings")]
        public double   MinimumRatio                    { get; set; }

        [Display(Name = "Double width Imbalance Lines", Order = 41, GroupName = "4.Imbalance Indicator Settings")]
        public bool     Draw_Imbalance_Lines            { get; set; }

        [Display(Name = "Alternative Imbalance", Order = 50, GroupName = "4.Imbalance Indicator Settings")]
        public bool     Alternative_Imbalance            { get; set; }

        /// <summary>
        /// Allows up to 30, a wider range than the normal ratio. The display name asks for a value
        /// above ImbalanceRatio, but that is not enforced: ImbalanceRatio 3 with an alternative
        /// ratio of 2 passes both attributes.
        /// </summary>
        [Range(1.5, 30)]
        [Display(Name = "Alt. Ratio (!) > Imb. Ratio", Order = 51, GroupName = "4.Imbalance Indicator Settings")]
        public double   Alternative_ImbalanceRatio       { get; set; }

        /// <summary>
        /// Same independent 1..1000000 bounds as the normal imbalance thresholds, kept as a
        /// separate pair for the alternative mode.
        /// </summary>
        [Range(1, 1000000)]
        [Display(Name = "Alt. Major value", Order = 60, GroupName = "4.Imbalance Indicator Settings")]
        public long     Alternative_ImbalanceMajorValue  { get; set; }

        [Range(1, 1000000)]
        [Display(Name = "Alt. Minor value", Order = 61, GroupName = "4.Imbalance Indicator Settings")]
        public long     Alternative_ImbalanceMinorValue  { get; set; }

        [Display(Name = "Calc Alt.Imbalance on High/Low", Order = 70, GroupName = "4.Imbalance Indicator Settings")]
        public bool     Alternative_Imbalance_OnPeaks    { get; set; }

        [Display(Name = "Unfinished Auctions", Order = 1, GroupName = "5.Unfinished Auctions")]
        public bool     Unfinished_Auctions         { get; set; }

        /// <summary>
        /// Both minimum values are plain ints without Range attributes, so zero or negative values
        /// are accepted here.
        /// </summary>
        [Display(Name = "Unfinished Minimum Minor Value", Order = 2, GroupName = "5.Unfinished Auctions")]
        public int      Unfinished_Auction_Min_Minor_Value     { get; set; }
        
        [Display(Name = "Unfinished Minimum Major Value", Order = 3, GroupName = "5.Unfinished Auctions")]
        public int      Unfinished_Auction_Min_Major_Value     { get; set; }

        /// <summary>
        /// Grid-facing half of a color pair. XmlIgnore keeps the Brush out of the saved XML, so the
        /// hidden uint property below is what gets serialized.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Unfinished Ask Color (on High)", Order = 10, GroupName = "5.Unfinished Auctions")]
        public System.Windows.Media.Brush CellUnfinishedAuction_AskBg_Color
        {
            // Reads from Workspace, not from the backing field. A new SolidColorBrush is built on
            // each get, so the grid shows whatever Workspace currently holds.
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.CellUnfinishedAuction_AskBg)); }
            // The value must be a SolidColorBrush, because any other Brush type makes the cast
            // throw. The color is converted to uint, stored in the field first, and then copied
            // into Workspace, so both always receive the same value.
            set { UnfinishedAuction_Color_Ask = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.CellUnfinishedAuction_AskBg = UnfinishedAuction_Color_Ask;
            }
        }

        /// <summary>
        /// Serialized half of the pair. On load its setter restores the field and pushes the value
        /// into Workspace, which is how a saved color reaches the drawing state without the Brush
        /// property.
        /// </summary>
        [Browsable(false)]
        public uint CellUnfinishedAuction_AskBg_Settings
        {
            // Returns the field rather than Workspace. The two getters of this pair agree only as
            // long as Workspace's member is written solely through these setters.
            get { return UnfinishedAuction_Color_Ask; }
            set { UnfinishedAuction_Color_Ask = value; this.Workspace.CellUnfinishedAuction_AskBg = UnfinishedAuction_Color_Ask;
            }
        }

        /// <summary>
        /// Bid-side counterpart of the ask color pair, wired the same way to
        /// CellUnfinishedAuction_BidBg and UnfinishedAuction_Color_Bid.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Unfinished Bid Color (on Low)", Order = 11, GroupName = "5.Unfinished Auctions")]
        public System.Windows.Media.Brush CellUnfinishedAuction_BidBg_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.CellUnfinishedAuction_BidBg)); }
            // Same SolidColorBrush cast requirement and field-then-Workspace order as the ask
            // setter.
            set { UnfinishedAuction_Color_Bid = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.CellUnfinishedAuction_BidBg = UnfinishedAuction_Color_Bid;
            }
        }

        /// <summary>
        /// Hidden serialized twin for the bid color; its setter restores both the field and
        /// Workspace on load.
        /// </summary>
        [Browsable(false)]
        public uint CellUnfinishedAuction_BidBg_Settings
        {
            get { return UnfinishedAuction_Color_Bid; }
            set { UnfinishedAuction_Color_Bid = value; this.Workspace.CellUnfinishedAuction_BidBg = UnfinishedAuction_Color_Bid;
            }
        }

        /// <summary>
        /// Hidden but serializable, so it is saved and loaded with the other settings without
        /// appearing in the grid.
        /// </summary>
        [Browsable(false)]
        public long MaxImbalanceStrike { get; set; }

        [Display(Name = "Display POC price", Order = 1, GroupName = "6.Value Area / POC")]
        public bool     ShowPOC                     { get; set; }

        [Display(Name = "POC Lines Double Width", Order = 2, GroupName = "6.Value Area / POC")]
        public bool     POC_DoubleLines             { get; set; }

        [Display(Name = "Show Value Area (VAH/VAL) prices", Order = 4, GroupName = "6.Value Area / POC")]
        public bool     Show_VAH_VAL                { get; set; }

        [Display(Name = "Fill Value Area in Volume Profile", Order = 5, GroupName = "6.Value Area / POC")]
        public bool     MarketProfile_ValueArea     { get; set; }

        /// <summary>
        /// Unlike the level percentages above, this has no Range attribute, so values outside
        /// 0..100 are not rejected here.
        /// </summary>
        [Display(Name = "Value Area %", Order = 8, GroupName = "6.Value Area / POC")]
        public int      ValueAreaPercent            { get; set; }

        /// <summary>
        /// The class member and the Workspace member share the name ValVahColor. The setter's last
        /// statement copies the class member into Workspace's member of the same name.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Value Area Line Color", Order = 10, GroupName = "6.Value Area / POC")]
        public System.Windows.Media.Brush ValVahColor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.ValVahColor)); }
            set { ValVahColor = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.ValVahColor = ValVahColor;
            }
        }

        [Browsable(false)]
        public uint ValVahColor_Settings
        {
            // The getter returns the class member, and the setter writes it and mirrors it to
            // Workspace, following the same pattern as every other uint twin here.
            get { return ValVahColor; }
            set { ValVahColor = value; this.Workspace.ValVahColor = ValVahColor;
            }
        }

        /// <summary>
        /// Background used for profile cells inside the value area. It follows the same Brush/uint
        /// pairing with CellMProfileInColor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Profile BG inside VA ", Order = 11, GroupName = "6.Value Area / POC")]
        public System.Windows.Media.Brush CellMProfileInColor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.CellMProfileInColor)); }
            set { CellMProfileInColor = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.CellMProfileInColor = CellMProfileInColor;
            }
        }

        [Browsable(false)]
        public uint CellMProfileInColor_Settings
        {
            get { return CellMProfileInColor; }
            set { CellMProfileInColor = value; this.Workspace.CellMProfileInColor = CellMProfileInColor;
            }
        }

        /// <summary>
        /// Outside-value-area counterpart, paired with CellMProfileOutColor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Profile BG outside VA ", Order = 12, GroupName = "6.Value Area / POC")]
        public System.Windows.Media.Brush CellMProfileOutColor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.CellMProfileOutColor)); }
            set { CellMProfileOutColor = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.CellMProfileOutColor = CellMProfileOutColor;
            }
        }

        [Browsable(false)]
        public uint CellMProfileOutColor_Settings
        {
            get { return CellMProfileOutColor; }
            set { CellMProfileOutColor = value; this.Workspace.CellMProfileOutColor = CellMProfileOutColor;
            }
        }


        /// <summary>
        /// Field and Workspace member names differ here: Cluster_LowV_Background is copied into
        /// Workspace.ClusterBackground. The pairing is fixed by the assignment, not by matching
        /// names.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Low Volumes Background", Order = 1, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush ClusterBackground_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.ClusterBackground)); }
            set { Cluster_LowV_Background = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.ClusterBackground = Cluster_LowV_Background;
            }
        }

        [Browsable(false)]
        public uint ClusterBackground_Settings
        {
            get { return Cluster_LowV_Background; }
            set { Cluster_LowV_Background = value; this.Workspace.ClusterBackground = Cluster_LowV_Background;
            }
        }

        /// <summary>
        /// Low-volume font color: Cluster_LowV_FontColor is mirrored into
        /// Workspace.ClusterFontColor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Low Volumes Font Color", Order = 2, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush ClusterFontColor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.ClusterFontColor)); }
            set { Cluster_LowV_FontColor = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.ClusterFontColor = Cluster_LowV_FontColor;
            }
        }

        [Browsable(false)]
        public uint ClusterFontColor_Settings
        {
            get { return Cluster_LowV_FontColor; }
            set { Cluster_LowV_FontColor = value; this.Workspace.ClusterFontColor = Cluster_LowV_FontColor;
            }
        }

        /// <summary>
        /// The grid's Normal volumes entry maps to the Minor background members,
        /// Cluster_MinorV_Background and BackgroundVColor_Minor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Normal Volumes Background", Order = 3, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush BackgroundVColor_Minor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.BackgroundVColor_Minor)); }
            set { Cluster_MinorV_Background = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.BackgroundVColor_Minor = Cluster_MinorV_Background;
            }
        }

        [Browsable(false)]
        public uint BackgroundVColor_Minor_Settings
        {
            get { return Cluster_MinorV_Background; }
            set { Cluster_MinorV_Background = value; this.Workspace.BackgroundVColor_Minor = Cluster_MinorV_Background;
            }
        }

        /// <summary>
        /// The grid's High volumes background maps to the Major members, Cluster_MajorV_Background
        /// and BackgroundVColor_Major.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "High Volumes Background", Order = 4, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush BackgroundVColor_Major_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.BackgroundVColor_Major)); }
            set { Cluster_MajorV_Background = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.BackgroundVColor_Major = Cluster_MajorV_Background;
            }
        }

        [Browsable(false)]
        public uint BackgroundVColor_Major_Settings
        {
            get { return Cluster_MajorV_Background; }
            set { Cluster_MajorV_Background = value; this.Workspace.BackgroundVColor_Major = Cluster_MajorV_Background;
            }
        }


        /// <summary>
        /// A single font color that covers both the minor and major tiers, stored in
        /// Cluster_Minor_Major_FontColor and FontVColor_MinorMajor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Normal Volumes Font Color", Order = 5, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush FontVColor_MinorMajor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.FontVColor_MinorMajor)); }
            set { Cluster_Minor_Major_FontColor = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.FontVColor_MinorMajor = Cluster_Minor_Major_FontColor;
            }
        }

        [Browsable(false)]
        public uint FontVColor_MinorMajor_Settings
        {
            get { return Cluster_Minor_Major_FontColor; }
            set { Cluster_Minor_Major_FontColor = value; this.Workspace.FontVColor_MinorMajor = Cluster_Minor_Major_FontColor;
            }
        }

        /// <summary>
        /// The bold flag is a plain bool and does not go through Workspace, unlike the color pairs.
        /// </summary>
        [Display(Name = "Normal Volumes use Bold Font", Order = 6, GroupName = "7.Footprint Colors")]
        public bool Cluster_Minor_Major_Font_Bold              { get; set; }


        /// <summary>
        /// Background for the band between the major and top levels, stored in
        /// Cluster_AboveMajorV_Background and BackgroundVColor_AboveMajor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "High ←→ Top Background", Order = 7, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush BackgroundVColor_AboveMajor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.BackgroundVColor_AboveMajor)); }
            set { Cluster_AboveMajorV_Background = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.BackgroundVColor_AboveMajor = Cluster_AboveMajorV_Background;
            }
        }

        [Browsable(false)]
        public uint BackgroundVColor_AboveMajor_Settings
        {
            get { return Cluster_AboveMajorV_Background; }
            set { Cluster_AboveMajorV_Background = value; this.Workspace.BackgroundVColor_AboveMajor = Cluster_AboveMajorV_Background;
            }
        }

        /// <summary>
        /// Writes the AboveMajor font members, Cluster_Above_Major_FontColor and
        /// FontVColor_AboveMajor, not the Major background pair that the High background entry
        /// uses.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "High Volumes Font Color", Order = 8, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush FontVColor_AboveMajor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.FontVColor_AboveMajor)); }
            set { Cluster_Above_Major_FontColor = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.FontVColor_AboveMajor = Cluster_Above_Major_FontColor;
            }
        }

        [Browsable(false)]
        public uint FontVColor_AboveMajor_Settings
        {
            get { return Cluster_Above_Major_FontColor; }
            set { Cluster_Above_Major_FontColor = value; this.Workspace.FontVColor_AboveMajor = Cluster_Above_Major_FontColor;
            }
        }

        [Display(Name = "High Volumes use Bold Font", Order = 9, GroupName = "7.Footprint Colors")]
        public bool Cluster_Above_Major_Font_Bold              { get; set; }


        /// <summary>
        /// Top-tier background: Cluster_TopV_Background is mirrored into BackgroundVColor_TopMajor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Top Volumes Background", Order = 10, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush BackgroundVColor_TopMajor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.BackgroundVColor_TopMajor)); }
            set { Cluster_TopV_Background = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.BackgroundVColor_TopMajor = Cluster_TopV_Background;
            }
        }

        [Browsable(false)]
        public uint BackgroundVColor_TopMajor_Settings
        {
            get { return Cluster_TopV_Background; }
            set { Cluster_TopV_Background = value; this.Workspace.BackgroundVColor_TopMajor = Cluster_TopV_Background;
            }
        }

        /// <summary>
        /// Top-tier font color: Cluster_Top_Major_FontColor is mirrored into FontVColor_TopMajor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Top Volumes Font Color", Order = 11, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush FontVColor_TopMajor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.FontVColor_TopMajor)); }
            set { Cluster_Top_Major_FontColor = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.FontVColor_TopMajor = Cluster_Top_Major_FontColor;
            }
        }

        [Browsable(false)]
        public uint FontVColor_TopMajor_Settings
        {
            get { return Cluster_Top_Major_FontColor; }
            set { Cluster_Top_Major_FontColor = value; this.Workspace.FontVColor_TopMajor = Cluster_Top_Major_FontColor;
            }
        }

        [Display(Name = "Top Volumes use Bold Font", Order = 12, GroupName = "7.Footprint Colors")]
        public bool Cluster_TopV_Font_Bold              { get; set; }

        

        /// <summary>
        /// Positive delta / ask background: EvraLor_Positive_Background is mirrored into
        /// Workspace.BackgroundDeltaPColor.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Delta+ / Ask Background", Order = 13, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush BackgroundDeltaPColor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.BackgroundDeltaPColor)); }
            set { EvraLor_Positive_Background = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.BackgroundDeltaPColor = EvraLor_Positive_Background;
            }
        }

        [Browsable(false)]
        public uint BackgroundDeltaPColor_Settings
        {
            get { return EvraLor_Positive_Background; }
            set { EvraLor_Positive_Background = value; this.Workspace.BackgroundDeltaPColor = EvraLor_Positive_Background;
            }
        }

        /// <summary>
        /// Background for the maximum positive delta / ask, kept as its own pair,
        /// EvraLor_PMax_Background and BackgroundDeltaPMaxColor, separate from the ordinary
        /// positive color.
        /// </summary>
        [XmlIgnore()]
        [Display(Name = "Max Delta+ / Ask Background", Order = 14, GroupName = "7.Footprint Colors")]
        public System.Windows.Media.Brush BackgroundDeltaPMaxColor_Color
        {
            get { return new SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(this.Workspace.BackgroundDeltaPMaxColor)); }
            set { EvraLor_PMax_Background = Footprint_Types.ExtensionMethods.FromColor(((SolidColorBrush)value).Color); this.Workspace.BackgroundDeltaPMaxColor = EvraLor_PMax_Background;
            }
        }

        [Browsable(false)]
        public uint BackgroundDeltaPMaxColor_Settings
        {
            // Like the other twins, the getter returns the field and the setter restores
            // Workspace, so loading this value updates the drawing state as well.
            get { return EvraLor_PMax_Background; }
            set { EvraLor_PMax_Background = value; this.Workspace.BackgroundDeltaPMaxColor = EvraLor_PMax_Background;
            }
        }

        #endregion Indicator variables
    }
}
