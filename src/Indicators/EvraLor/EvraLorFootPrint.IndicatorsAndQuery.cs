/*
 * Draws summary-panel cells, decides which cells of a footprint candle carry ask and bid totals,
 * flags imbalances and unfinished auctions per price level, buckets prices into group keys, and
 * loads footprint data from a remote server. The flags live in shared fields written through the
 * *_Set helpers: Indicators_Initialize stores them for one level, and the Is_*_Applied methods
 * read them back as one combined number. SetData works out the instrument code and the date
 * window, then Send_Query runs the HTTP request, publishes the text into Received_Data under a
 * lock, and hands off to GetData. query_in_progress, shared by the two loaders, makes a new load
 * return early while one is in flight unless the caller asks to cancel.
 */
#region Using declarations

using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.XPath;

using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;

using System.Net.Http;


using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Core.Extensions;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Forms;
using NinjaTrader.Gui.Chart;

using System.Net.Http.Headers;

using System.Windows.Forms;
using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;

#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        // =================== all time values returned in minutes!!!! ===========================================================
        // =================== all time values returned in minutes!!!! ===========================================================
        // =================== all time values returned in minutes!!!! ===========================================================


        // ======================================================= ENGINE SPECIFIC ==========================================================
        // ======================================================= ENGINE SPECIFIC ==========================================================
        private void Display_Summary_Panel(string Description, int min_value, int current_value, int max_value, System.UInt32 color_start, System.UInt32 color_finish, float x, float y, float w, float h, uint fontColor, SharpDX.Direct2D1.Brush CellBackgrounddx, SharpDX.Direct2D1.Brush CellFontdx, SharpDX.Direct2D1.Brush CellSeparatorColordx, SharpDX.DirectWrite.TextFormat SummaryFormatBold, SharpDX.DirectWrite.TextFormat SummaryFormatNormal, float textsize, bool legend = true)
        {
            // Fills one summary cell with a color graded between color_start and color_finish by
            // the size of current_value, prints the value, and can also paint a legend cell at the
            // left edge labelled with Description. The two brush arguments are replaced by brushes
            // built from the computed colors on each call and disposed at the end, so only
            // CellSeparatorColordx and the two text formats outlive the call.
            string strTexta = current_value.ToString();
            // The absolute value is used, so -250 gets the same gradient color as 250 within the
            // min_value to max_value range.
            System.UInt32 current_color = find_gradient_color(color_start, color_finish, min_value, max_value, Math.Abs(current_value));
            var CellBackground = Footprint_Types.ExtensionMethods.ToColor(current_color);
            var CellFont = Footprint_Types.ExtensionMethods.ToColor(fontColor);
            var CellBackgroundMedia = new System.Windows.Media.SolidColorBrush(CellBackground);
            System.Windows.Media.Brush CellFontMedia = new System.Windows.Media.SolidColorBrush(CellFont);
            CellBackgrounddx = CellBackgroundMedia.ToDxBrush(RenderTarget);
            CellFontdx = CellFontMedia.ToDxBrush(RenderTarget);
            // The text format object is passed in and the legend branch leaves it set to Leading,
            // so alignment is reset to Center on every call before the value is drawn.
            SummaryFormatNormal.TextAlignment = SharpDX.DirectWrite.TextAlignment.Center;
            RenderTarget.FillRectangle(new SharpDX.RectangleF(x, y, w, h), CellBackgrounddx);
            RenderTarget.DrawRectangle(new SharpDX.RectangleF(x, y, w, h), CellSeparatorColordx);
            // A textsize of zero or less still fills and outlines the cell but skips the text.
            if (textsize > 0)
            {
                // Bold marks values at or past the top of the range, so with max_value 500 both
                // 500 and -600 print bold. Width and height shrink by 4 and 1 pixels to keep the
                // text off the border.
                RenderTarget.DrawText(strTexta, Math.Abs(current_value) >= max_value ? SummaryFormatBold : SummaryFormatNormal, new SharpDX.RectangleF(x, y, w - 4, h - 1), CellFontdx);
            }
            if (legend)
            {
                // The legend cell keeps y and h so it lines up with the value cell, but sits one
                // pixel from the left edge with width LegendWidth.
                x = 1;
                w = LegendWidth;
                RenderTarget.FillRectangle(new SharpDX.RectangleF(x, y, w, h), CellBackgrounddx);
                RenderTarget.DrawRectangle(new SharpDX.RectangleF(x, y, w, h), CellSeparatorColordx);
                SummaryFormatNormal.TextAlignment = SharpDX.DirectWrite.TextAlignment.Leading;
                // Legend text takes ContrastColor of the background instead of fontColor, so the
                // label stays readable on any gradient color. The first font brush is disposed
                // before its replacement is assigned, so it is not left behind.
                CellFontMedia = ContrastColor(Footprint_Types.ExtensionMethods.ToColor(current_color));
                CellFontdx.Dispose();
                CellFontdx = CellFontMedia.ToDxBrush(RenderTarget);
                if (textsize > 0)
                {
                    RenderTarget.DrawText(Description, SummaryFormatNormal, new SharpDX.RectangleF(x + 4, y, w - 4, h - 1), CellFontdx);
                }
            }
            // Both per-call brushes are released here; when the legend was drawn, CellFontdx is
            // the contrast brush.
            CellBackgrounddx.Dispose();
            CellFontdx.Dispose();
        }

        //candlestick cell drawer
        // ========================================== Check for cell drawing ============================================
        private (bool, bool, bool) CheckDrawingAvailable(int my_cell, int total_cells, Footprint_Types.cell_candle custom_candle)
        {
          
            // Returns (ask, bid, candle) flags for cell my_cell of total_cells under the
            // custom_candle layout. Among the cells a layout covers, ask totals go on the first
            // and bid totals on the last, so a single covered cell shows both. Traced for
            // all_cells with three cells: cell 1 gives (true, false, true), cell 2 (false, false,
            // true), cell 3 (false, true, true). A cell number outside 1 to 3, or a cell the
            // layout does not cover, gets all false.
            bool iAskCumulate_Draw = false;
            bool iBidCumulate_Draw = false;
            bool iCandle_Draw = false;

            if (my_cell == 1
                && (
                    custom_candle == Footprint_Types.cell_candle.cell_1
                    || custom_candle == Footprint_Types.cell_candle.cell_1_and_2
                    || custom_candle == Footprint_Types.cell_candle.all_cells
                    )
                )
            {
                iCandle_Draw = true;
                iAskCumulate_Draw = true;
                // Cell 1 also shows bid only when it is the sole covered cell, meaning layout
                // cell_1 or all_cells with one cell in total.
                iBidCumulate_Draw = ((custom_candle == Footprint_Types.cell_candle.cell_1) || (total_cells == 1 && (custom_candle == Footprint_Types.cell_candle.all_cells)));
            }

            if (my_cell == 2
                && (
                    custom_candle == Footprint_Types.cell_candle.cell_2
                    || custom_candle == Footprint_Types.cell_candle.cell_1_and_2
                    || custom_candle == Footprint_Types.cell_candle.all_cells
                    || custom_candle == Footprint_Types.cell_candle.cell_2_and_3
                    )
                )
            {
                iCandle_Draw = true;
                // Cell 2 begins a group only for cell_2 and cell_2_and_3. It ends one for cell_2,
                // for cell_1_and_2, and for all_cells when there are exactly two cells.
                iAskCumulate_Draw = (custom_candle == Footprint_Types.cell_candle.cell_2 || custom_candle == Footprint_Types.cell_candle.cell_2_and_3);
                iBidCumulate_Draw = (custom_candle == Footprint_Types.cell_candle.cell_2
                                    || custom_candle == Footprint_Types.cell_candle.cell_1_and_2
                                    || (total_cells == 2 && custom_candle == Footprint_Types.cell_candle.all_cells)
                                    );
            }

            if (my_cell == 3
                && (
                    custom_candle == Footprint_Types.cell_candle.cell_3
                    || custom_candle == Footprint_Types.cell_candle.cell_2_and_3
                    || custom_candle == Footprint_Types.cell_candle.all_cells
                    )
                )
            {
                iCandle_Draw = true;
                // Cell 3 always ends its group, so it always carries bid; ask joins it only when
                // cell_3 is the whole layout.
                iBidCumulate_Draw = true;
                iAskCumulate_Draw = custom_candle == Footprint_Types.cell_candle.cell_3;
            }

            return (iAskCumulate_Draw, iBidCumulate_Draw, iCandle_Draw);
        }



        //================= imbalance tools ========================
        // imbalace set value
        private int Is_Imbalance_Applied()
        {
            // Selector 0 writes nothing and just returns the current sum, or 0 when the feature is
            // switched off.
            return Imbalance_Set(0,0);
        }

        private int Is_Alternative_Imbalance_Applied()
        {
            // Same read-only call for the alternative imbalance fields.
            return Alternative_Imbalance_Set(0,0);
        }

        private int Is_UnfinishedAuction_Applied()
        {
            return UnfinishedAuction_Set(0,0);
        }


        /// <summary>
        /// Selector 1 stores imb_val as the ask flag and 2 as the bid flag; any other selector
        /// stores nothing, and the sum is returned. Indicators_Initialize only stores 0 or 1 on the
        /// ask side and 0 or 2 on the bid side, so the sum reads 0 for none, 1 for ask, 2 for bid
        /// and 3 for both.
        /// </summary>
        private int Imbalance_Set(int imb_set, int imb_val = 0)
        {
            // With Normal_Imbalance off, the stored flags are left as they are and 0 is reported,
            // so earlier values never show through.
            if (!Normal_Imbalance)
            {
                return (0);
            }
            if (imb_set == 1) imbalance_ask = imb_val;
            if (imb_set == 2) imbalance_bid = imb_val;

            return imbalance_ask + imbalance_bid;
        }

        /// <summary>
        /// Same scheme as Imbalance_Set on separate fields, gated by Alternative_Imbalance.
        /// </summary>
        private int Alternative_Imbalance_Set(int imb_set, int imb_val = 0)
        {
            if (!Alternative_Imbalance)
            {
                return (0);
            }
            if (imb_set == 1) alt_imbalance_ask = imb_val;
            if (imb_set == 2) alt_imbalance_bid = imb_val;

            return alt_imbalance_ask+alt_imbalance_bid;
        }

        /// <summary>
        /// Same scheme again for unfinished auctions, gated by Unfinished_Auctions.
        /// </summary>
        private int UnfinishedAuction_Set(int ua_set, int ua_val = 0)
        {
            if (!Unfinished_Auctions)
            {
                return (0);
            }
            if (ua_set == 1) ua_ask = ua_val;
            if (ua_set == 2) ua_bid = ua_val;

            return ua_ask + ua_bid;
        }


        // initialize imbalance and unfinished auctions
        private void Indicators_Initialize(long _AskCumulate, long _BidCumulate, long _LastAskCumulate, long _LastBidCumulate, bool candle_high, bool candle_low, double groupprice)
        {

            // UNFINISHED AUCTIONS
            if (Unfinished_Auctions)
            {
                // Evaluates one price level's totals and writes the flags for each enabled feature
                // through the *_Set helpers, where the Is_*_Applied readers pick them up. Each
                // feature clears both of its sides first, so a level that passes no test ends at 0
                // instead of keeping the previous level's flags.
                UnfinishedAuction_Set(1, 0);
                UnfinishedAuction_Set(2, 0);

                // An unfinished auction needs volume on both sides. With minor 5 and major 20, ask
                // 30 and bid 8 on the candle high flag the ask side, while the same numbers on a
                // level that is not a candle peak flag nothing.
                if (_AskCumulate > 0 && _BidCumulate > 0)
                {
                    UnfinishedAuction_Set(1, (_BidCumulate >= Unfinished_Auction_Min_Minor_Value) && (_AskCumulate >= Unfinished_Auction_Min_Major_Value) && candle_high ? 1 : 0);
                    UnfinishedAuction_Set(2, (_AskCumulate >= Unfinished_Auction_Min_Minor_Value) && (_BidCumulate >= Unfinished_Auction_Min_Major_Value) && candle_low ? 2 : 0);
                }
            }



            // IMBALANCE
            if (Normal_Imbalance)
            {
                Imbalance_Set(1, 0);
                Imbalance_Set(2, 0);

                // The ratio tests are skipped on the candle's high or low unless Imbalance_OnPeaks
                // allows them there.
                if (AskBidMode && (!(candle_high || candle_low) || Imbalance_OnPeaks))
                {
                    // CalculateMode compares ask and bid of the same level. Otherwise
                    // _LastAskCumulate takes the ask role in both the ratio and the threshold
                    // tests, while bid stays this level's value.
                    if (CalculateMode)
                    {
                        // Each ratio is computed only when its divisor is positive. With ratio 3,
                        // major 100 and minor 10, ask 300 and bid 90 give 3.33, so the ask flag is
                        // 1; the bid test gives 0.3 and leaves the bid flag at 0.
                        if (_BidCumulate > 0)
                        {
                            Imbalance_Set(1, (((double)_AskCumulate / _BidCumulate >= ImbalanceRatio) && (_AskCumulate >= ImbalanceMajorValue) && (_BidCumulate >= ImbalanceMinorValue) ? 1 : 0));
                        }

                        if (_AskCumulate > 0)
                        {
                            Imbalance_Set(2, ((double)_BidCumulate / _AskCumulate >= ImbalanceRatio) && (_BidCumulate >= ImbalanceMajorValue) && (_AskCumulate >= ImbalanceMinorValue) ? 2 : 0);
                        }

                        // A zero divisor cannot meet a positive minor threshold anyway. So a
                        // one-sided level qualifies only when the minor threshold is 0, and it is
                        // then judged by the major threshold alone.
                        if ((_BidCumulate == 0) && (ImbalanceMinorValue == 0))
                        {
                            Imbalance_Set(1, (_AskCumulate >= ImbalanceMajorValue) ? 1 : 0);
                        }

                        if ((_AskCumulate == 0) && (ImbalanceMinorValue == 0))
                        {
                            Imbalance_Set(2, (_BidCumulate >= ImbalanceMajorValue) ? 2 : 0);
                        }
                    }
                    else if (!CalculateMode)
                    {
                        // The same four tests as above, with _LastAskCumulate in the ask role.
                        if (_BidCumulate > 0)
                        {
                            Imbalance_Set(1, ((double)_LastAskCumulate / _BidCumulate >= ImbalanceRatio) && (_LastAskCumulate >= ImbalanceMajorValue) && (_BidCumulate >= ImbalanceMinorValue) ? 1 : 0);
                        }

                        if (_LastAskCumulate > 0)
                        {
                            Imbalance_Set(2, ((double)_BidCumulate / _LastAskCumulate >= ImbalanceRatio) && (_BidCumulate >= ImbalanceMajorValue) && (_LastAskCumulate >= ImbalanceMinorValue) ? 2 : 0);
                        }

                        if ((_BidCumulate == 0) && (ImbalanceMinorValue == 0))
                        {
                            Imbalance_Set(1, (_LastAskCumulate >= ImbalanceMajorValue) ? 1 : 0);
                        }
                        if ((_LastAskCumulate == 0) && (ImbalanceMinorValue == 0))
                        {
                            Imbalance_Set(2, (_BidCumulate >= ImbalanceMajorValue) ? 2 : 0);
                        }
                    }
                }

                // Zero-side tests run after the ratio tests. When exactly one side of the pair is
                // zero, they rewrite both flags and replace whatever the ratio tests set; when
                // both sides are zero, the earlier result stays.
                if (ZeroSideMode && (!(candle_high || candle_low) || Imbalance_OnPeaks))
                {
                    if (CalculateMode)
                    {
                        if ((_AskCumulate == 0) || (_BidCumulate == 0))
                        {
                            if (_AskCumulate + _BidCumulate != 0)
                            {
                                // Here the ask flag is never set on a candle high and the bid flag
                                // never on a candle low, even when Imbalance_OnPeaks let the block
                                // run. With major 50, ask 60 and bid 0 on an inner level give 1 on
                                // ask and 0 on bid.
                                Imbalance_Set(1, (_BidCumulate == 0) && (_AskCumulate >= ImbalanceMajorValue) && !candle_high ? 1 : 0);
                                Imbalance_Set(2, (_AskCumulate == 0) && (_BidCumulate >= ImbalanceMajorValue) && !candle_low ? 2 : 0);
                            }
                        }
                    }

                    if (!CalculateMode)
                    {
                        // Same zero-side test using _LastAskCumulate against this level's bid.
                        if ((_LastAskCumulate == 0) || (_BidCumulate == 0))
                        {
                            if (_LastAskCumulate + _BidCumulate != 0)
                            {
                                Imbalance_Set(1, (_BidCumulate == 0) && (_LastAskCumulate >= ImbalanceMajorValue) && !candle_high ? 1 : 0);
                                Imbalance_Set(2, (_LastAskCumulate == 0) && (_BidCumulate >= ImbalanceMajorValue) ? 2 : 0);
                            }
                        }
                    }
                }
            }




            // ALTERNATIVE IMBALANCE
            if (Alternative_Imbalance)
            {
                // Repeats the normal imbalance tests with its own ratio, thresholds and
                // Alternative_Imbalance_OnPeaks, writing to separate fields, so both kinds can be
                // flagged on the same level independently.
                Alternative_Imbalance_Set(1, 0);
                Alternative_Imbalance_Set(2, 0);

                if (AskBidMode && (!(candle_high || candle_low) || Alternative_Imbalance_OnPeaks))
                {
                    if (CalculateMode)
                    {
                        if (_BidCumulate > 0)
                        {
                            Alternative_Imbalance_Set(1, (((double)_AskCumulate / _BidCumulate >= Alternative_ImbalanceRatio) && (_AskCumulate >= Alternative_ImbalanceMajorValue) && (_BidCumulate >= Alternative_ImbalanceMinorValue) ? 1 : 0));
                        }

                        if (_AskCumulate > 0)
                        {
                            Alternative_Imbalance_Set(2, ((double)_BidCumulate / _AskCumulate >= Alternative_ImbalanceRatio) && (_BidCumulate >= Alternative_ImbalanceMajorValue) && (_AskCumulate >= Alternative_ImbalanceMinorValue) ? 2 : 0);
                        }

                        if ((_BidCumulate == 0) && (Alternative_ImbalanceMinorValue == 0))
                        {
                            Alternative_Imbalance_Set(1, (_AskCumulate >= Alternative_ImbalanceMajorValue) ? 1 : 0);
                        }

                        if ((_AskCumulate == 0) && (Alternative_ImbalanceMinorValue == 0))
                        {
                            Alternative_Imbalance_Set(2, (_BidCumulate >= Alternative_ImbalanceMajorValue) ? 2 : 0);
                        }
                    }
                    else
                    {
                        if (_BidCumulate > 0)
                        {
                            Alternative_Imbalance_Set(1, ((double)_LastAskCumulate / _BidCumulate >= Alternative_ImbalanceRatio) && (_LastAskCumulate >= Alternative_ImbalanceMajorValue) && (_BidCumulate >= Alternative_ImbalanceMinorValue) ? 1 : 0);
                        }

                        if (_LastAskCumulate > 0)
                        {
                            Alternative_Imbalance_Set(2, ((double)_BidCumulate / _LastAskCumulate >= Alternative_ImbalanceRatio) && (_BidCumulate >= Alternative_ImbalanceMajorValue) && (_LastAskCumulate >= Alternative_ImbalanceMinorValue) ? 2 : 0);
                        }

                        if ((_BidCumulate == 0) && (Alternative_ImbalanceMinorValue == 0))
                        {
                            Alternative_Imbalance_Set(1, (_LastAskCumulate >= Alternative_ImbalanceMajorValue) ? 1 : 0);
                        }

                        if ((_LastAskCumulate == 0) && (Alternative_ImbalanceMinorValue == 0))
                        {
                            Alternative_Imbalance_Set(2, (_BidCumulate >= Alternative_ImbalanceMajorValue) ? 2 : 0);
                        }
                    }
                }

                // Zero-side override for the alternative flags, with the same exactly-one-zero
                // condition and peak exclusions as the normal version.
                if (ZeroSideMode && (!(candle_high || candle_low) || Alternative_Imbalance_OnPeaks))
                {
                    if (CalculateMode)
                    {
                        if ((_AskCumulate == 0) || (_BidCumulate == 0))
                        {
                            if (_AskCumulate + _BidCumulate != 0)
                            {
                                Alternative_Imbalance_Set(1, (_BidCumulate == 0) && (_AskCumulate >= Alternative_ImbalanceMajorValue) && !candle_high ? 1 : 0);
                                Alternative_Imbalance_Set(2, (_AskCumulate == 0) && (_BidCumulate >= Alternative_ImbalanceMajorValue) && !candle_low ? 2 : 0);
                            }
                        }
                    }

                    if (!CalculateMode)
                    {
                        if ((_LastAskCumulate == 0) || (_BidCumulate == 0))
                        {
                            if (_LastAskCumulate + _BidCumulate != 0)
                            {
                                Alternative_Imbalance_Set(1, (_BidCumulate == 0) && (_LastAskCumulate >= Alternative_ImbalanceMajorValue) && !candle_high ? 1 : 0);
                                Alternative_Imbalance_Set(2, (_LastAskCumulate == 0) && (_BidCumulate >= Alternative_ImbalanceMajorValue) ? 2 : 0);
                            }
                        }
                    }
                }
            }
        }

        // ============ group price initializer ==============
        private int GroupPriceValue(decimal p)
        {
            // Maps a price to an integer group key: the price in ticks, floored, then cut down to
            // a multiple of ChartTickMultiplier. With tick 0.25, multiplier 4 and price 4500.30,
            // the price is 18001.2 ticks, floored to 18001, minus 18001 % 4 = 1, giving key 18000.
            // A zero tick size or multiplier returns 0 before any division by zero.
            if ((EvraLor_TickSize == 0) || (ChartTickMultiplier == 0)) { return 0; }
            int x = (int)Math.Floor(p / EvraLor_TickSize);
            // C# remainder keeps the sign of the dividend, so for a negative tick count the key
            // moves toward zero; -5 with multiplier 4 gives -4.
            return x - x % ChartTickMultiplier;
        }


        // ============= chart period trigger / state ==================
        protected int Period()
        {
            // chart period in minutes
            int x = 60;
            // minutes
            if (base.Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute) x = base.Bars.BarsPeriod.Value;
            // days
            if (base.Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day) x = 1 * 24 * 60;
            // weeks
            if (base.Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week) x = 7 * 24 * 60;
            // Minute bars give their own value, day bars 1440 and week bars 10080. Any other type
            // falls back to 60, but SetData stops on those types before calling this.
            return x;
        }

        /// <summary>
        /// Builds the instrument code and request window from the chart and settings, then awaits
        /// Send_Query. While a query is in flight, a new call returns at once unless
        /// CancelPreviousRequests is true; Send_Query then cancels whatever is still pending on the
        /// shared client.
        /// </summary>
        protected async Task SetData(bool CancelPreviousRequests = false)
        {
            if (query_in_progress && !CancelPreviousRequests) return;

            // AUTO is sent when NinjaTraderInstrument is left on AUTO, and also for any enum value
            // the switch does not list.
            string NT_Instrument = "AUTO";

            if (NinjaTraderInstrument != ChartFutures.AUTO)
            {
                switch (NinjaTraderInstrument)
                {
                    case (ChartFutures.AUDUSD__6A):
                        NT_Instrument = "6A";
                        break;
                    case (ChartFutures.GBPUSD__6B):
                        NT_Instrument = "6B";
                        break;
                    case (ChartFutures.USDCAD__6C):
                        NT_Instrument = "6C";
                        break;
                    case (ChartFutures.EURUSD__6E):
                        NT_Instrument = "6E";
                        break;
                    case (ChartFutures.USDJPY__6J):
                        NT_Instrument = "6J";
                        break;
                    case (ChartFutures.USDCHF__6S):
                        NT_Instrument = "6S";
                        break;
                    case (ChartFutures.NZDUSD__6N):
                        NT_Instrument = "6N";
                        break;
                    case (ChartFutures.USDMXN__6M):
                        NT_Instrument = "6M";
                        break;
                    case (ChartFutures.GC__XAUUSD_Gold):
                        NT_Instrument = "GC";
                        break;
                    case (ChartFutures.CL__Crude_Oil):
                        NT_Instrument = "CL";
                        break;
                    case (ChartFutures.ES__SP500):
                        NT_Instrument = "ES";
                        break;
                    case (ChartFutures.NQ__Nasdaq100):
                        NT_Instrument = "NQ";
                        break;
                    case (ChartFutures.MNQ__Micro_Nasdaq):
                        NT_Instrument = "MNQ";
                        break;
                    case (ChartFutures.YM__Dow_Jones_US30):
                        NT_Instrument = "YM";
                        break;
                    case (ChartFutures.FDAX__Dax40):
                        NT_Instrument = "FDAX";
                        break;
                    case (ChartFutures.RTY__Russel_2000):
                        NT_Instrument = "RTY";
                        break;
                    case (ChartFutures.BRN__Brent_Oil):
                        NT_Instrument = "BRN";
                        break;
                    case (ChartFutures.NG__Natural__Gas):
                        NT_Instrument = "NG";
                        break;
                    case (ChartFutures.SI__XAGUSD_Silver):
                        NT_Instrument = "SI";
                        break;
                    case (ChartFutures.DX__Dollar_Index):
                        NT_Instrument = "DX";
                        break;
                    case (ChartFutures.FESX__Euro_Stoxx50):
                        NT_Instrument = "FESX";
                        break;
                    case (ChartFutures.ZB__US_Bonds):
                        NT_Instrument = "ZB";
                        break;
                    case (ChartFutures.HG__Copper):
                        NT_Instrument = "HG";
                        break;
                    case (ChartFutures.ZW__Wheat):
                        NT_Instrument = "ZW";
                        break;
                    case (ChartFutures.WIN__iBovespa):
                        NT_Instrument = "WIN";
                        break;
                    case (ChartFutures.WDO__USDBRL):
                        NT_Instrument = "WDO";
                        break;
                    case (ChartFutures.BTCUSDT__Bitcoin):
                        NT_Instrument = "BTC";
                        break;
                    case (ChartFutures.ETHUSDT__Etherium):
                        NT_Instrument = "ETH";
                        break;
                    case (ChartFutures.ADAUSDT__Cardano):
                        NT_Instrument = "ADAUSD";
                        break;
                    case (ChartFutures.APEUSDT__ApeCoin):
                        NT_Instrument = "APEUSD";
                        break;
                    case (ChartFutures.AVAXUSDT__Avalanche):
                        NT_Instrument = "AVAXUSD";
                        break;
                    case (ChartFutures.BNBUSDT__Binance_Coin):
                        NT_Instrument = "BNBUSD";
                        break;
                    case (ChartFutures.DOTUSDT__Polkadot):
                        NT_Instrument = "DOTUSD";
                        break;
                    case (ChartFutures.FTMUSDT__Fantom):
                        NT_Instrument = "FTMUSD";
                        break;
                    case (ChartFutures.GMTUSDT__Green_Metaverse):
                        NT_Instrument = "GMTUSD";
                        break;
                    case (ChartFutures.LINKUSDT__ChainLink):
                        NT_Instrument = "LINKUSD";
                        break;
                    case (ChartFutures.LITUSDT__Litentry):
                        NT_Instrument = "LITUSD";
                        break;
                    case (ChartFutures.LTCUSDT__LiteCoin):
                        NT_Instrument = "LTCUSD";
                        break;
                    case (ChartFutures.NEARUSDT__Near_Protocol):
                        NT_Instrument = "NEARUSD";
                        break;
                    case (ChartFutures.PEOPLEUSDT_ConstitutionDAO):
                        NT_Instrument = "PEOPLEUSD";
                        break;
                    case (ChartFutures.SOLUSDT__Solana):
                        NT_Instrument = "SOLUSD";
                        break;
                    case (ChartFutures.TRXUSDT__Tron):
                        NT_Instrument = "TRXUSD";
                        break;
                    case (ChartFutures.WAVESUSDT__Waves):
                        NT_Instrument = "WAVESUSD";
                        break;
                    case (ChartFutures.XRPUSDT__Ripples):
                        NT_Instrument = "XRPUSD";
                        break;
                    default:
                        NT_Instrument = "AUTO";
                        break;
                }
            }



            // Every code the switch assigns is already upper case, so this only affects values set
            // some other way.
            NT_Instrument = NT_Instrument.ToUpper();
            string tme_end;
            DateTime customstart_period, customend_period;

            // user time now
            DateTime timecurrent_now;

            // The current time is converted to the application's time zone and sent as usertime in
            // yyyy.MM.dd HH:mm form.
            timecurrent_now = Core.Globals.ToApplicationTime(DateTime.Now);

            tme_end = timecurrent_now.ToString("yyyy.MM.dd HH:mm");

            double total_number_of_days;
            int max_days_back;

            string mysymbol;

            // symbol converter

            mysymbol = Instrument.MasterInstrument.Name;

            // Only minute, day and week bars have real mappings in Period(). Any other bar type
            // prints a message, and no request is sent.
            if (!((base.Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Minute) ||
                 (base.Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Day) ||
                 (base.Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)))
            {
                Print("Invalid period of chart " + base.Bars.BarsPeriod.BarsPeriodType.ToString());
                return;
            }
            // period minutes

            customstart_period = Time[0].AddMinutes(-1 * Period());
            // The window runs from Time[0] minus one period to Time[ChartBars.Count - 1] plus one
            // period and one extra day. With 5-minute bars that is 5 minutes before the one, and 5
            // minutes plus 24 hours after the other.
            customend_period = Time[base.ChartBars.Count - 1].AddMinutes(Period()).AddDays(1);
            total_number_of_days = (customend_period - customstart_period).TotalDays;

            max_days_back = Max_Days;

            // Max_Days of -1 picks a cap from the window length and bar size. For example, 20 days
            // of 30-minute bars cap at 7, 20 days of hourly bars at 14, and 40 days of daily bars
            // at 30. Shorter windows, such as 10 days of hourly bars, stay at -1 and are not
            // trimmed.
            if (max_days_back == -1)
            {
                // atomatic
                if ((total_number_of_days > 7) && (Period() < 60)) max_days_back = 7;
                else if ((total_number_of_days > 14) && (Period() < 1440)) max_days_back = 14;
                else if ((total_number_of_days > 30) && (Period() >= 1440)) max_days_back = 30;
            }


            // A cap of N days moves the start to N days before the end and snaps it to the
            // beginning of that trading day through the session iterator. It is then clamped so it
            // is never earlier than Time[0] minus one period.
            if (max_days_back > -1)
            {
                customstart_period = customend_period.AddDays(-1 * max_days_back);
                customstart_period = sessionIterator.GetTradingDayBeginLocal(customstart_period);
         
                // start no earlier than the first bar of the chart
                if (customstart_period < Time[0].AddMinutes(-1 * Period()))
                {
                    customstart_period = Time[0].AddMinutes(-1 * Period());
                }
            }

            // Weekly charts move the start back by 7 days plus the weekday number, with Sunday as
            // 0. A Wednesday start moves back 10 days, to the Sunday of the week before.
            if (base.Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)
            {
                customstart_period = customstart_period.AddDays(-7 - (int)customstart_period.DayOfWeek);
            }

            // last_loaded is passed through unchanged and becomes the lastloaded query parameter.
            await Send_Query(mysymbol, Period(), tme_end, NT_Instrument, last_loaded, customstart_period, customend_period);
        }


        //async loader
        private async Task Send_Query(string symbol, int period, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded, DateTime CustomStart_Period, DateTime CustomeEnd_Period)
        {
            // Host and script path are joined with the query string below into an https URL.
            string ServerIP = "evralor.example";
            string serverFile = "/mt4/global_footprint.php";

            // With no chart bars there is nothing to request; returning here leaves
            // query_in_progress unchanged and skips GetData.
            if (ChartBars.Count < 1)
            {
                return;
            }

            // All dates use the same yyyy.MM.dd HH:mm format as usertime, and symbol and
            // instrument are inserted as given.
            string FootPrintQuery = "?symbol=" + symbol + "&timeframe=" + period.ToString() + "&instrument=" + chartinstrument +
                                    "&usertime=" + timecurrent_in_NT +
                                    "&lastloaded=" + lastloaded.ToString("yyyy.MM.dd HH:mm") +
                                    "&customstart=" + CustomStart_Period.ToString("yyyy.MM.dd HH:mm") +
                                    "&customend=" + CustomeEnd_Period.ToString("yyyy.MM.dd HH:mm") +
                                    "&company=NinjaTrader%20Indicators";

            string _Data = "";
            // Set before the request so SetData calls made meanwhile return early; it is cleared
            // only after the result has been stored.
            query_in_progress = true;

            string myquery = "https://" + ServerIP + serverFile + FootPrintQuery;

            try
            {
                // Any earlier request still pending on the shared Client is cancelled first. That
                // earlier call then lands in the catch below, stores an empty string and goes on
                // to GetData.
                Client.CancelPendingRequests();
                HttpResponseMessage response = await Client.GetAsync(myquery);

                // A non-success status leaves _Data empty, and the empty string is stored like any
                // other result.
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    _Data = responseString.ToString();

                    // A body starting with alert, in any letter case, triggers one authorization
                    // refresh and a single retry. If the retry fails its status check, the alert
                    // text is kept. A body shorter than five characters makes Substring throw, and
                    // the catch turns that into an empty result.
                    if (_Data.Substring(0, 5).ToLower() == "alert")
                    {
                        await RefreshAuthorization();

                        response = await Client.GetAsync(myquery);
                        if (response.IsSuccessStatusCode)
                        {
                            responseString = await response.Content.ReadAsStringAsync();
                            _Data = responseString.ToString();
                        }
                    }
                }
            }
            catch
            {
                // Network errors, cancellation and the short-body case all end here as an empty
                // string, so the steps below still run.
                _Data = "";
            }

            // Received_Data is written under Receive_Object, so any reader that takes the same
            // lock sees the complete string.
            lock (Receive_Object)
            {
                Received_Data = _Data;
            }

            // Cleared before GetData is awaited, so a new SetData call can start while this data
            // is still being processed.
            query_in_progress = false;

            // Every path past the early return reaches this call, including empty and alert
            // results.
            await GetData();
        }
    }
}
