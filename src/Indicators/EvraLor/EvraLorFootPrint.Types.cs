/*
 * Holds the color save and load helpers and the small data types of the EvraLorFootPrint
 * indicator, whose class is split across partial files. Each Save method reads the color currently
 * held by Selected as a packed uint through GetUintColor and stores it in one field of the
 * Workspace object. Each Load method converts a color property with the ToColor extension from
 * Footprint_Types and pushes the result into Selected with SetColor. The methods do not call each
 * other; a Save only captures whatever Selected holds at that moment, so its result depends on the
 * most recent SetColor or user edit. The nested types hold per-cluster and per-bar aggregates, an
 * imbalance price record, a cell layout shown in the property grid, the workspace color and option
 * set, and an integer point for native interop.
 */
#region Using declarations

using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;

using NinjaTrader.NinjaScript;

using NinjaTrader.Data;
using NinjaTrader.NinjaScript.DrawingTools;

using System;
using System.Windows;
using System.Net.Http;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media;

using SharpDX;
using SharpDX.Direct2D1;
using System.Runtime;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Core.FloatingPoint;
using System.Diagnostics.SymbolStore;
using FontStretch = System.Windows.FontStretch;
using FontStretches = System.Windows.FontStretches;
using FontStyle = SharpDX.DirectWrite.FontStyle;
using FontWeight = System.Windows.FontWeight;
using Brush = SharpDX.Direct2D1.Brush;
using Point = System.Windows.Point;
using Rectangle = SharpDX.Mathematics.Interop.RawRectangle;
using RectangleF = SharpDX.Mathematics.Interop.RawRectangleF;
using ChartAlignment = NinjaTrader.Gui.Chart.ChartAlignment;
using Footprint_Types;

#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
        {

            /// <summary>
            /// Loads the volume profile background into Selected; pairs with
            /// SaveVolumeProfileBGColor only through the shared Selected object.
            /// </summary>
            private void LoadVolumeProfileBGColor()
            {
            // ToColor turns the stored property into the form SetColor takes, so Selected now
            // holds the value a later Save would read back.
            Selected.SetColor(VolumeProfileBGColor.ToColor());
        }

            private void SaveDeltaABProfileBGColor()
            {
            // GetUintColor returns the packed uint form that every Workspace color field uses, so
            // the value is stored with no further conversion.
            Workspace.DeltaABProfileBGColor = Selected.GetUintColor();
        }

            private void LoadDeltaABProfileBGColor()
            {
            Selected.SetColor(DeltaABProfileBGColor.ToColor());
        }

            private void SaveCellPocColor()
            {
            // Writes Workspace.CellPocColor, while the Load methods beside it read the separate
            // COT_Color and COT_Border properties.
            Workspace.CellPocColor = Selected.GetUintColor();
            }

            private void LoadCotColor()
            {
            Selected.SetColor(COT_Color.ToColor());
            }

            private void SaveCellPocBg()
            {
            Workspace.CellPocBg = Selected.GetUintColor();
            }

            private void LoadCotBorder()
            {
            Selected.SetColor(COT_Border.ToColor());
            }

            private void SaveCellGridColor()
            {
            Workspace.CellGridColor = Selected.GetUintColor();
            }

            private void LoadCellGridColor()
            {
            Selected.SetColor(CellGridColor.ToColor());
            }

            private void SaveCellProfileStrokeColor()
            {
            Workspace.CellProfileStrokeColor = Selected.GetUintColor();
            }

            private void LoadCellProfileStrokeColor()
            {
            Selected.SetColor(CellProfileStrokeColor.ToColor());
            }

            private void SaveBorderColor()
            {
            // Writes Workspace.BorderColor; the Load method below reads CandleBorderColor.
            Workspace.BorderColor = Selected.GetUintColor();
            }

            private void LoadCandleBorderColor()
            {
            Selected.SetColor(CandleBorderColor.ToColor());
            }

            /// <summary>
            /// The panel background methods cover seven rows (Volume, DeltaPos, DeltaNeg, CumDelta,
            /// MinDelta, MaxDelta, DeltaV), each with a plain and a Max background, saved to
            /// PanelXBG or PanelXMaxBG and loaded from VD_X_Background or VD_X_MaxBackground.
            /// </summary>
            private void SavePanelVolumeBG()
            {
            Workspace.PanelVolumeBG = Selected.GetUintColor();
            }

        private void LoadVolumeBackground()
        {
            Selected.SetColor(VD_Volume_Background.ToColor());
        }

        private void SavePanelVolumeMaxBG()
        {
            Workspace.PanelVolumeMaxBG = Selected.GetUintColor();
        }

        private void LoadVolumeMaxBackground()
        {
            Selected.SetColor(VD_Volume_MaxBackground.ToColor());
        }

        private void SavePanelDeltaPosBG()
        {
            Workspace.PanelDeltaPosBG = Selected.GetUintColor();
        }

        private void LoadDeltaPosBackground()
        {
            Selected.SetColor(VD_DeltaPos_Background.ToColor());
        }

        private void SavePanelDeltaPosMaxBG()
        {
            Workspace.PanelDeltaPosMaxBG = Selected.GetUintColor();
        }

        private void LoadDeltaPosMaxBackground()
        {
            Selected.SetColor(VD_DeltaPos_MaxBackground.ToColor());
        }

        private void SavePanelDeltaNegBG()
        {
            Workspace.PanelDeltaNegBG = Selected.GetUintColor();
        }

        private void LoadDeltaNegBackground()
        {
            Selected.SetColor(VD_DeltaNeg_Background.ToColor());
        }

        private void SavePanelDeltaNegMaxBG()
        {
            Workspace.PanelDeltaNegMaxBG = Selected.GetUintColor();
        }

        private void LoadDeltaNegMaxBackground()
        {
            Selected.SetColor(VD_DeltaNeg_MaxBackground.ToColor());
        }

        private void SavePanelCumDeltaBG()
        {
            Workspace.PanelCumDeltaBG = Selected.GetUintColor();
        }

        private void LoadCumDeltaBackground()
        {

            // Calls the ToColor extension through its static class by full name, which gives the
            // same result as the extension syntax used by the other Load methods.
            Selected.SetColor(Footprint_Types.ExtensionMethods.ToColor(VD_CumDelta_Background));
        }

        private void SavePanelCumDeltaMaxBG()
        {
            Workspace.PanelCumDeltaMaxBG = Selected.GetUintColor();
        }

        private void LoadCumDeltaMaxBackground()
        {
            Selected.SetColor(VD_CumDelta_MaxBackground.ToColor());
        }

        private void SavePanelMinDeltaBG()
        {
            Workspace.PanelMinDeltaBG = Selected.GetUintColor();
        }

        private void LoadMinDeltaBackground()
        {
            Selected.SetColor(VD_MinDelta_Background.ToColor());
        }

        private void SavePanelMinDeltaMaxBG()
        {
            Workspace.PanelMinDeltaMaxBG = Selected.GetUintColor();
        }

        private void LoadMinDeltaMaxBackground()
        {
            Selected.SetColor(VD_MinDelta_MaxBackground.ToColor());
        }

        private void SavePanelMaxDeltaBG()
        {
            Workspace.PanelMaxDeltaBG = Selected.GetUintColor();
        }

        private void LoadMaxDeltaBackground()
        {
            Selected.SetColor(VD_MaxDelta_Background.ToColor());
        }

        private void SavePanelMaxDeltaMaxBG()
        {
            Workspace.PanelMaxDeltaMaxBG = Selected.GetUintColor();
        }

        private void LoadMaxDeltaMaxBackground()
        {
            Selected.SetColor(VD_MaxDelta_MaxBackground.ToColor());
        }

        private void SavePanelDeltaVBG()
        {
            Workspace.PanelDeltaVBG = Selected.GetUintColor();
        }

        private void LoadDeltaVBackground()
        {
            Selected.SetColor(VD_DeltaV_Background.ToColor());
        }

        private void SavePanelDeltaVMaxBG()
        {
            Workspace.PanelDeltaVMaxBG = Selected.GetUintColor();
        }

        private void LoadDeltaVMaxBackground()
        {
            Selected.SetColor(VD_DeltaV_MaxBackground.ToColor());
        }

        /// <summary>
        /// Panel font colors for volume, positive delta and negative delta are saved to the
        /// PanelVolumeColor and PanelDelta fields and loaded from the matching VD_Panel FontColor
        /// properties.
        /// </summary>
        private void SavePanelVolumeColor()
        {
            Workspace.PanelVolumeColor = Selected.GetUintColor();
        }

        private void LoadPanelVolumeFontColor()
        {
            Selected.SetColor(VD_Panel_Volume_FontColor.ToColor());
        }

        private void SavePanelDeltaPositiveColor()
        {
            Workspace.PanelDeltaPositiveColor = Selected.GetUintColor();
        }

        private void LoadPanelDeltaPositiveFontColor()
        {
            Selected.SetColor(VD_Panel_Delta_Positive_FontColor.ToColor());
        }

        private void SavePanelDeltaNegativeColor()
        {
            Workspace.PanelDeltaNegativeColor = Selected.GetUintColor();            
        }

        private void LoadPanelDeltaNegativeFontColor()
        {
            Selected.SetColor(VD_Panel_Delta_Negative_FontColor.ToColor());        
        }

        /// <summary>
        /// The separator color uses the same Save and Load pattern, writing PanelVDSeparator and
        /// reading VD_Separator.
        /// </summary>
        private void SavePanelVDSeparator()
        {
            Workspace.PanelVDSeparator = Selected.GetUintColor();            
        }

        private void LoadSeparator()
        {
            Selected.SetColor(VD_Separator.ToColor());             
        }

        /// <summary>
        /// Imbalance colors are saved to Imbalance_Color_ASK and Imbalance_Color_BID but loaded
        /// from ImbalanceAskBg and ImbalanceBidBg, so the load side reads properties rather than
        /// these Workspace fields directly.
        /// </summary>
        private void SaveImbalanceColorAsk()
        {
            Workspace.Imbalance_Color_ASK = Selected.GetUintColor();            
        }

        private void LoadImbalanceAskBg()
        {
            Selected.SetColor(ImbalanceAskBg.ToColor());
        }

        private void SaveImbalanceColorBid()
        {
            Workspace.Imbalance_Color_BID = Selected.GetUintColor();
        }

        private void LoadImbalanceBidBg()
        {
            Selected.SetColor(ImbalanceBidBg.ToColor());
        }

        /// <summary>
        /// Alternative imbalance colors are saved to the CellAltImbalance background fields and
        /// loaded from the Alternative_Imbalance_Color properties.
        /// </summary>
        private void SaveAltImbalanceAskBg()
        {
            Workspace.CellAltImbalance_AskBg = Selected.GetUintColor();
        }

        private void LoadAltImbalanceColorAsk()
        {
            Selected.SetColor(Alternative_Imbalance_Color_ASK.ToColor());
        }

        private void SaveAltImbalanceBidBg()
        {
            Workspace.CellAltImbalance_BidBg = Selected.GetUintColor();
        }

        private void LoadAltImbalanceColorBid()
        {
            Selected.SetColor(Alternative_Imbalance_Color_BID.ToColor());
        }

        /// <summary>
        /// The highlight-on-POC methods save to the StrokeColor fields and load from the matching
        /// Color properties, for both the normal and the alternative imbalance.
        /// </summary>
        private void SaveImbalanceHighlightOnPocStrokeColor()
        {
            Workspace.Imbalance_Highlight_OnPOC_StrokeColor = Selected.GetUintColor();
        }

        private void LoadImbalanceHighlightOnPocColor()
        {
            Selected.SetColor(Imbalance_Highlight_OnPOC_Color.ToColor());
        }

        private void SaveAltImbalanceHighlightOnPocStrokeColor()
        {
            Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor = Selected.GetUintColor();
        }

        private void LoadAltImbalanceHighlightOnPocColor()
        {
            Selected.SetColor(Alternative_Imbalance_Highlight_OnPOC_Color.ToColor());
        }

        /// <summary>
        /// Unfinished auction colors are saved to the CellUnfinishedAuction background fields and
        /// loaded from the UnfinishedAuction_Color properties, one pair for ask and one for bid.
        /// </summary>
        private void SaveUnfinishedAuctionAskBg()
        {
            Workspace.CellUnfinishedAuction_AskBg = Selected.GetUintColor();
        }

        private void LoadUnfinishedAuctionColorAsk()
        {
            Selected.SetColor(UnfinishedAuction_Color_Ask.ToColor());
        }

        private void SaveUnfinishedAuctionBidBg()
        {
            Workspace.CellUnfinishedAuction_BidBg = Selected.GetUintColor();
        }

        private void LoadUnfinishedAuctionColorBid()
        {
            Selected.SetColor(UnfinishedAuction_Color_Bid.ToColor());
        }

        /// <summary>
        /// ValVahColor uses the same name on both sides, Workspace field and property.
        /// </summary>
        private void SaveValVahColor()
        {
            Workspace.ValVahColor = Selected.GetUintColor();
        }

        private void LoadValVahColor()
        {
            Selected.SetColor(ValVahColor.ToColor());
        }

        /// <summary>
        /// The M profile in and out colors keep matching names between their Workspace fields and
        /// their properties.
        /// </summary>
        private void SaveCellMProfileInColor()
        {
            Workspace.CellMProfileInColor = Selected.GetUintColor();
        }

        private void LoadCellMProfileInColor()
        {
            Selected.SetColor(CellMProfileInColor.ToColor());
        }

        private void SaveCellMProfileOutColor()
        {
            Workspace.CellMProfileOutColor = Selected.GetUintColor();
        }

        private void LoadCellMProfileOutColor()
        {
            Selected.SetColor(CellMProfileOutColor.ToColor());
        }

        
        /// <summary>
        /// Aggregates for one cluster, all as 64-bit integers: volume, delta, and separate ask and
        /// bid counts; the fields are public and mutable, so other code fills them directly.
        /// </summary>
        private class Cluster
            {
                public long volume;
                public long delta;
                public long ask, bid;
        }

            /// <summary>
            /// Per-bar summary: OHLC prices as decimal, which keeps prices in base 10 so tick-sized
            /// steps compare exactly, plus long totals and extremes of volume and delta, cumulative
            /// delta, and value-area high and low prices.
            /// </summary>
            private class Candle
            {
                public decimal open, high, low, close;
                public long min_delta, max_delta, total_volume, total_delta, total_cumdelta, max_ask, max_bid, max_volume_size, max_delta_size;
                public long cumdelta;
                public decimal vah_price;
                public decimal val_price;
             }

        
        
            /// <summary>
            /// Records the price of an imbalance line, together with private times for its creation
            /// and crossing and a flag for the alternative imbalance kind.
            /// </summary>
            private class ImbalanceLinesClass
            {
                public decimal price;
                DateTime ImbalanceCreated;
                DateTime ImbalanceCrossed;
                bool alt_imbalance;

            }

            
        /// <summary>
        /// ExpandableObjectConverter lets a property grid show this object as a collapsible node
        /// whose children are the properties below, ordered by their Display Order values 1 to 13.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public class ChartTypeStruct
        {

            /// <summary>
            /// The name serves as the node caption, because ToString returns it.
            /// </summary>
            [Display(Name = "Name", Order = 1)]
            public string name { get; set; }

            /// <summary>
            /// Each of the three cells pairs a cell_values choice with a cell_background choice;
            /// the three pairs differ only in position.
            /// </summary>
            [Display(Name = "First Cell Value", Order = 2)]
            public cell_values cell1_value { get; set; }

            [Display(Name = "First Cell Background", Order = 3)]
            public cell_background cell1_background { get; set; }

            [Display(Name = "Second Cell Value", Order = 4)]
            public cell_values cell2_value { get; set; }

            [Display(Name = "Second Cell Background", Order = 5)]
            public cell_background cell2_background { get; set; }

            [Display(Name = "Third Cell Value", Order = 6)]
            public cell_values cell3_value { get; set; }

            [Display(Name = "Third Cell Background", Order = 7)]
            public cell_background cell3_background { get; set; }

            /// <summary>
            /// The proportion, candle position and indicators area choices use their own
            /// Footprint_Types types, and the three bool flags switch border lines, grid lines and
            /// the custom candle.
            /// </summary>
            [Display(Name = "Cell Proportions", Order = 8)]
            public cell_proportions cells_proportion { get; set; }

            [Display(Name = "Candle Position", Order = 9)]
            public candle_position native_candle_position { get; set; }

            [Display(Name = "Indicators Area", Order = 10)]
            public cell_candle custom_candle_style { get; set; }

            [Display(Name = "Border Lines", Order = 11)]
            public bool border_lines { get; set; }

            [Display(Name = "Grid Lines", Order = 12)]
            public bool grid_lines { get; set; }

            [Display(Name = "Custom Candle", Order = 13)]
            public bool custom_candle_enabled { get; set; }

            /// <summary>
            /// Returns an empty string for a null name, so the grid caption is never null.
            /// </summary>
            public override string ToString()
            {
                return name ?? string.Empty;
            }
        }


             
            /// <summary>
            /// Plain holder for workspace settings: colors packed as uint, which the Save methods
            /// above write, plus int TopValue settings and bool Reverse flags, one for each listed
            /// symbol.
            /// </summary>
            private class Workspace_class
            {
            public uint ClusterBackground;
            public uint ClusterFontColor;
            public uint BearColor;
            public uint BullColor;
            public uint BackgroundVColor_Minor;
            public uint BackgroundVColor_Major;
            public uint BackgroundVColor_AboveMajor;
            public uint BackgroundVColor_TopMajor;
            public uint FontVColor_MinorMajor;
            public uint FontVColor_AboveMajor;
            public uint FontVColor_TopMajor;
            public uint BackgroundDeltaPColor;
            public uint BackgroundDeltaNColor;
            public uint BackgroundDeltaPMaxColor;
            public uint BackgroundDeltaNMaxColor;
            public uint FontDeltaPColor;
            public uint FontDeltaPMaxColor;
            public uint FontDeltaNColor;
            public uint FontDeltaNMaxColor;
            /// <summary>
            /// The profile and panel fields from here on are the ones the Save methods fill; the
            /// cluster, bar, volume and delta fields above are not written anywhere in this class.
            /// </summary>
            public uint VolumeProfileBGColor;
            public uint DeltaABProfileBGColor;
            public uint PanelVolumeColor;
            public uint PanelDeltaPositiveColor;
            public uint PanelDeltaNegativeColor;
            public uint PanelVolumeBG;
            public uint PanelDeltaPosBG;
            public uint PanelDeltaNegBG;
            public uint PanelCumDeltaBG;
            public uint PanelMinDeltaBG;
            public uint PanelMaxDeltaBG;
            public uint PanelDeltaVBG;
            public uint PanelVolumeMaxBG;
            public uint PanelDeltaPosMaxBG;
            public uint PanelDeltaNegMaxBG;
            public uint PanelCumDeltaMaxBG;
            public uint PanelMinDeltaMaxBG;
            public uint PanelMaxDeltaMaxBG;
            public uint PanelDeltaVMaxBG;
            public uint PanelVDSeparator;

            /// <summary>
            /// The current price background and font colors sit apart from the panel group and no
            /// Save method here writes them.
            /// </summary>
            public uint Background_CurrentPrice;
            public uint FontColor_CurrentPrice;

             /// <summary>
             /// Six int settings, one for each TopValue kind: volume size, delta size, volume,
             /// delta, ask and bid.
             /// </summary>
             public int TopValueVolumeSize, TopValueDeltaSize, TopValueVolume, TopValueDelta, TopValueAsk, TopValueBid;
             public bool Reverse_6C_to_USDCAD, Reverse_6J_to_USDJPY, Reverse_6M_to_USDMXN,  Reverse_6S_to_USDCHF;

            /// <summary>
            /// ASK and BID imbalance colors, written by SaveImbalanceColorAsk and
            /// SaveImbalanceColorBid.
            /// </summary>
            public uint Imbalance_Color_ASK, Imbalance_Color_BID;

            public uint CellGridColor;
            public uint CellProfileStrokeColor;
            public uint ValVahColor;
            public uint CellMProfileOutColor;
            public uint CellMProfileInColor;
            public uint CellUnfinishedAuction_AskBg;
            public uint CellUnfinishedAuction_BidBg;
            public uint CellAltImbalance_AskBg;
            public uint CellAltImbalance_BidBg;
            public uint Imbalance_Highlight_OnPOC_StrokeColor;
            public uint Alternative_Imbalance_Highlight_OnPOC_StrokeColor;

            /// <summary>
            /// CellPocColor and CellPocBg are filled by SaveCellPocColor and SaveCellPocBg.
            /// </summary>
            public uint CellPocColor;
            public uint CellPocBg;

            public uint BorderColor;
        }


             /// <summary>
             /// Sequential layout keeps X then Y in declaration order as two 32-bit ints, so the
             /// struct lines up with a native two-int point when marshaled.
             /// </summary>
             [StructLayout(LayoutKind.Sequential)]
             private struct POINT
             {
                 public int X;
                 public int Y;

                 /// <summary>
                 /// The implicit conversion widens each int to double, so a POINT can be passed
                 /// wherever a WPF Point is expected without a cast.
                 /// </summary>
                 public static implicit operator Point(POINT point)
                 {
                     return new Point(point.X, point.Y);
                 }
             }

        }
    }
