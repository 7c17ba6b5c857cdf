/*
 * Draws the footprint chart on each repaint: for every visible candle it shows per-price cells of
 * volume, delta, ask and bid, with profile bars, imbalance frames, point-of-control marks, a
 * custom candle body and summary panels. OnRender reads the active layout from TotalChartTypes,
 * saves the native bar style once, and converts the WPF brushes into Direct2D brushes for this
 * frame. Under the Receive_Object lock it then computes cumulative delta, per-session maxima
 * cached in MaxValues and linked through PrevDatas, a vertical price shift tied to ModifyBasis,
 * and one shared font size taken from the narrowest cell. Each candle's rows are walked twice: the
 * first pass paints fills, grid and borders and records bullish imbalance rows in done_poc, and
 * the second pass draws imbalance frames, candle bodies, POC and value-area lines and text on top.
 * Finally the frame's resources are disposed and the last-price label is positioned outside the
 * main try block.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using SharpDX.DirectWrite;
using TextAlignment = SharpDX.DirectWrite.TextAlignment;
using DashStyle = SharpDX.Direct2D1.DashStyle;
using CapStyle = SharpDX.Direct2D1.CapStyle;
using Footprint_Types;
#endregion

#pragma warning disable 0618

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        /// <summary>
        /// Main rendering method
        /// </summary>
        protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
            // Everything up to the last-price label sits in a try with an empty catch, so an
            // exception anywhere in the footprint drawing just ends that part of the frame
            // silently; the last-price label after it is still updated.
            try
            {
                // Called with a null sender and null arguments, so its size handling runs on every
                // frame even when no resize event fired.
                Window_SizeChanged(null, null);

                #region Validation & Configuration
                // chart_type_length ends as the position of the last configured cell, not a count
                // of them: the three checks run in order and each overwrites the previous one.
                // With cell1 set, cell2 empty and cell3 set it is 3; with all three empty it stays
                // 0 and nothing is drawn.
                int chart_type_length = 0;
                // Current_ChartType_Index is one-based, so the entry read is at index minus one;
                // every layout field below comes from that same entry.
                Footprint_Types.cell_values cell1_value = TotalChartTypes[Current_ChartType_Index - 1].cell1_value;
                Footprint_Types.cell_values cell2_value = TotalChartTypes[Current_ChartType_Index - 1].cell2_value;
                Footprint_Types.cell_values cell3_value = TotalChartTypes[Current_ChartType_Index - 1].cell3_value;
                if (cell1_value != 0) { chart_type_length = 1; }
                if (cell2_value != 0) { chart_type_length = 2; }
                if (cell3_value != 0) { chart_type_length = 3; }
                if (chart_type_length == 0) { return; }
                // The rest of the layout is copied into locals so the whole frame uses one
                // consistent configuration even if the selected chart type changes meanwhile.
                Footprint_Types.cell_proportions cells_proportion = TotalChartTypes[Current_ChartType_Index - 1].cells_proportion;
                Footprint_Types.cell_background cell1_background = TotalChartTypes[Current_ChartType_Index - 1].cell1_background;
                Footprint_Types.cell_background cell2_background = TotalChartTypes[Current_ChartType_Index - 1].cell2_background;
                Footprint_Types.cell_background cell3_background = TotalChartTypes[Current_ChartType_Index - 1].cell3_background;
                Footprint_Types.candle_position native_candle_position = TotalChartTypes[Current_ChartType_Index - 1].native_candle_position;
                Footprint_Types.cell_candle custom_candle_style = TotalChartTypes[Current_ChartType_Index - 1].custom_candle_style;
                bool custom_candle_enabled = TotalChartTypes[Current_ChartType_Index - 1].custom_candle_enabled;
                bool border_lines = TotalChartTypes[Current_ChartType_Index - 1].border_lines;
                bool grid_lines = TotalChartTypes[Current_ChartType_Index - 1].grid_lines;
                // These checks come before any Direct2D brush is created, so returning here leaves
                // nothing to dispose.
                if (Bars == null || ChartControl == null || chartScale == null || ChartBars == null) { return; }
                if (ChartBars.Count == 0) { return; }
                #endregion

                #region ChartBars Defaults
                // The native bar stroke, brushes and bar width are captured only once, so the
                // footprint can later restore the chart's own look when it falls back to native
                // bars. The flag is set before the chart properties are written, so if one of
                // those writes throws, the catch returns and the defaults are still not captured a
                // second time.
                if (!set_defaults_chart_bars)
                {
                    try
                    {
                        ChartBarsPropertiesChartStyleStroke = ChartBars.Properties.ChartStyle.Stroke;
                        ChartBarsPropertiesChartStyleStroke2 = ChartBars.Properties.ChartStyle.Stroke2;
                        ChartBarsPropertiesChartStyleUpBrush = ChartBars.Properties.ChartStyle.UpBrush;
                        ChartBarsPropertiesChartStyleDownBrush = ChartBars.Properties.ChartStyle.DownBrush;
                        ChartControlPropertiesChartControlBarWidth = ChartControl.Properties.ChartControl.BarWidth;
                        set_defaults_chart_bars = true;
                        // Bar spacing leaves 40 px per cell plus room for two native bar widths
                        // and a 6 px gap; with three cells and a bar width of 5 this is 3 * 40 + 6
                        // + 10 = 136 px.
                        ChartControl.Properties.BarDistance = chart_type_length * 40 + (float)(6 + (ChartControl.Properties.ChartControl.BarWidth * 2));
                        // A first right margin; the measurement pass below replaces it on every
                        // frame with the last visible candle's width plus 8 px, and never lets it
                        // drop below 45.
                        ChartControl.Properties.BarMarginRightUser = 45;
                        ChartControl.Properties.AreHGridLinesVisible = NT_Grid_Lines;
                        ChartControl.Properties.AreVGridLinesVisible = NT_Grid_Lines;
                    }
                    catch { return; }
                }
                #endregion

                // Without any cluster data there are no price rows to draw, so the frame ends
                // before brushes are created.
                if (CLUSTERS.Count() == 0) return;

                #region Cell_Coords

                // cell_width only starts from the bar spacing here; Get_Cell_Coords overwrites it
                // per candle through its out parameter.
                float cell_width = ChartControl.Properties.BarDistance;
                // Caps the native bar width at twice NT_BarWidth when the spacing is wider than
                // that; with NT_BarWidth 4 and a spacing of 136, the bar width becomes 8.
                if (NT_BarWidth > 0 && cell_width > NT_BarWidth * 2)
                {
                    ChartControl.Properties.ChartControl.BarWidth = NT_BarWidth * 2;
                }

                // Per-cell and per-row accumulators and cell x positions, refilled by the loops
                // and by Get_Cell_Coords for each candle.
                long cell_ask, cell_bid;
                long cluster_volume, evralor;
                float x_start = 0;
                float x_end = 0;
                float x1_start = 0;
                float x1_end = 0;
                float x2_start = 0;
                float x2_end = 0;
                float x3_start = 0;
                float x3_end = 0;
                float x1_value_arrow = 0;
                float x2_value_arrow = 0;
                float x3_value_arrow = 0;
                float max_font_size = 0;
                float max_font_size_arrow = 0;
                float max_font_size_summary_cell = 0;
                bool profile_right = true;
                #endregion

                #region Draw Variables

                // Height of one footprint row in price units: tick size times the chart tick
                // multiplier, e.g. 0.25 * 4 = 1.00. Each drawn row spans this much price, and
                // pixel heights are measured from it.
                var y_min_cl = EvraLor_TickSize * (decimal)ChartTickMultiplier;

                // Refreshes the WPF brush properties before they are converted, so the Direct2D
                // brushes below match the current settings.
                UpdateColors();

                // Each ToDxBrush call creates a new Direct2D brush bound to the current
                // RenderTarget; all of them are disposed at the end of the frame or in the
                // early-return branch for tiny cells, so any brush added here must be added to
                // both disposal lists.
                var cell_stroke_NT73 = CellStrokeBrush.ToDxBrush(RenderTarget);
                var cell_background_color_NT73 = CellBackgroundBrush.ToDxBrush(RenderTarget);
                var cell_font_color_NT73 = CellFontBrush.ToDxBrush(RenderTarget);
                var cell_candle_stroke_color_NT73 = CellCandleStrokeBrush.ToDxBrush(RenderTarget);
                var grid_color_NT73 = CellGridBrush.ToDxBrush(RenderTarget);
                var cell_profile_stroke_color_NT73 = CellProfileStrokeBrush.ToDxBrush(RenderTarget);
                var profile_brush = CellVProfileFillBrush.ToDxBrush(RenderTarget);
                var profile_brush_NT73 = CellDProfileFillBrush.ToDxBrush(RenderTarget);
                var profile_border_brush = CellProfileStrokeBrush.ToDxBrush(RenderTarget);
                // The profile border brush is made partly transparent on the converted Direct2D
                // brush only.
                profile_border_brush.Opacity = 0.35f;
                var cell_candle_bull_color_NT73 = CellCandleBullBrush.ToDxBrush(RenderTarget);
                var cell_candle_bear_color_NT73 = CellCandleBearBrush.ToDxBrush(RenderTarget);
                var POC_fill_NT73 = CellPOCColorBrush.ToDxBrush(RenderTarget);
                var POC_stroke_NT73 = CellPOCBorderBrush.ToDxBrush(RenderTarget);

                // Dotted stroke style shared by the cell grid lines and the VAH/VAL lines; it is a
                // factory resource and is disposed with the brushes.
                var strokeStyleProperties = new SharpDX.Direct2D1.StrokeStyleProperties();
                strokeStyleProperties.DashStyle = DashStyle.Dot;
                strokeStyleProperties.DashCap = CapStyle.Square;
                var gridStyle = new SharpDX.Direct2D1.StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, strokeStyleProperties);
                // font later points at either font_ or font_1 for the text of a cell, and stays
                // null if no text is drawn; that is why its disposal at the end sits in its own
                // try.
                TextFormat font = null;
                // Unfinished-auction fills are drawn at 0.8 opacity over the cell background.
                var unfinishedBrushAsk = CellUnfinishedAuction_AskBgBrush.ToDxBrush(RenderTarget);
                unfinishedBrushAsk.Opacity = 0.8f;
                var unfinishedBrushBid = CellUnfinishedAuction_BidBgBrush.ToDxBrush(RenderTarget);
                unfinishedBrushBid.Opacity = 0.8f;
                var imbalanceBrushAsk = CellImbalance_AskBgBrush.ToDxBrush(RenderTarget);
                var imbalanceBrushBid = CellImbalance_BidBgBrush.ToDxBrush(RenderTarget);
                var alternativeImbalanceBrushAsk = CellAltImbalance_AskBgBrush.ToDxBrush(RenderTarget);
                var alternativeImbalanceBrushBid = CellAltImbalance_BidBgBrush.ToDxBrush(RenderTarget);
                var imbalanceColor_NT73 = Imbalance_Highlight_OnPOC_StrokeColorBrush.ToDxBrush(RenderTarget);
                var alternativeImbalanceColor_NT73 = Alternative_Imbalance_Highlight_OnPOC_StrokeColorBrush.ToDxBrush(RenderTarget);
                var vahValColor_NT73 = VAL_VAH_Brush.ToDxBrush(RenderTarget);
                var mProfileOut = CellMProfileOutBrush.ToDxBrush(RenderTarget);
                var mProfileIn = CellMProfileInBrush.ToDxBrush(RenderTarget);

                // Width shares handed to Get_Cell_Coords for the first and second cell. Per
                // layout: two cells give 1/2, or 2/3 when the first is bigger and 1/3 when the
                // last is; three cells give 1/3 and 1/3, or 1/2 and 1/4 (first bigger), 1/4 and
                // 1/4 (last bigger), 1/4 and 1/2 (middle bigger). In every case the two values add
                // up to at most 1, so 1/2 and 1/4 leave 1/4.
                float one_cell_height_percantage = 1;
                float one_cell_height_percantage2 = 1;

                if (chart_type_length == 1)
                {
                    one_cell_height_percantage = 1f;
                }
                if (chart_type_length == 2)
                {
                    one_cell_height_percantage = 0.5f;
                    if (cells_proportion == Footprint_Types.cell_proportions.first_cell_bigger)
                    {
                        one_cell_height_percantage = 2f / 3;
                    }
                    if (cells_proportion == Footprint_Types.cell_proportions.last_cell_bigger)
                    {
                        one_cell_height_percantage = 1f / 3;
                    }
                }
                if (chart_type_length == 3)
                {
                    one_cell_height_percantage = 1f / 3;
                    one_cell_height_percantage2 = 1f / 3;
                    if (cells_proportion == Footprint_Types.cell_proportions.first_cell_bigger)
                    {
                        one_cell_height_percantage = 0.5f;
                        one_cell_height_percantage2 = 0.25f;
                    }
                    if (cells_proportion == Footprint_Types.cell_proportions.last_cell_bigger)
                    {
                        one_cell_height_percantage = 0.25f;
                        one_cell_height_percantage2 = 0.25f;
                    }
                    if (cells_proportion == Footprint_Types.cell_proportions.middle_cell_bigger)
                    {
                        one_cell_height_percantage = 0.25f;
                        one_cell_height_percantage2 = 0.5f;
                    }
                }

                #endregion

                #region Iterations & Drawing
                // The lock is held for all pre-calculation and drawing, so CANDLES, CLUSTERS and
                // the cached maxima are read as one consistent snapshot for the frame; the
                // last-price label takes the same lock separately.
                lock (Receive_Object)
                {
                    decimal price = 0;
                    long text_size_cell_ask = 0;
                    long text_size_cell_bid = 0;
                    long text_size_cell_cell = 0;
                    long text_size_cell_maxvalue = 0;

                    int max_chars_ = 0;

                    float text_size_y = 0;
                    float text_size_x = 0;
                    float text_size_x_arrow = 0;

                    float text_size_y_arrow = 0;
                    float text_size_x_max = 0;
                    float min_height = 0;

                    float candle_max_height = 0;
                    float pix = 0;
                    float x1 = 0;
                    float x2 = 0;

                    string session_desc_lastmax = "";
                    string session_descMax;
                    long _CumDelta = 0;

                    DateTime ct;

                    // First pass over all candles. It fills in missing per-candle maxima, writes a
                    // running cumulative delta into each candle in enumeration order (deltas 5,
                    // -3, 4 give 5, 2, 6), and raises MaxImbalanceStrike to the largest
                    // max_volume_size. MaxImbalanceStrike is never lowered here, so across frames
                    // it can only grow.
                    foreach (var item in CANDLES)
                    {
                        // A zero max_volume_size is treated as "not computed yet", so
                        // Recalculate_Max_Values fills that candle before the values are read.
                        if (item.Value.max_volume_size == 0)
                        {
                            Recalculate_Max_Values(item.Key);
                        }
                        _CumDelta += item.Value.total_delta;
                        CANDLES[item.Key].total_cumdelta = _CumDelta;

                        if (MaxImbalanceStrike < item.Value.max_volume_size)
                        {
                            MaxImbalanceStrike = item.Value.max_volume_size;
                        }
                    }

                    // Session window of the last candle: trading-day end minus 24 hours. For
                    // weekly bars it becomes the week from the Sunday before the session end
                    // (DayOfWeek counts Sunday as 0) to seven days later; a Wednesday 17:00 end
                    // gives Sunday 17:00 to the next Sunday 17:00.
                    var session_end = sessionIterator.GetTradingDayEndLocal(CANDLES.Last().Key);
                    var session_start = session_end.AddHours(-24);

                    if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)
                    {
                        session_start = session_end.AddDays(-1 * (int)session_end.DayOfWeek);
                        session_end = session_start.AddDays(7);
                    }

                    // Sessions are keyed by the text of their start and end times; only equality
                    // between keys built the same way within the process matters.
                    session_descMax = session_start.ToString() + " " + session_end.ToString();

                    // The last session's link to its predecessor is read first, and then its
                    // cached maxima are removed. This way the loop below recomputes that session
                    // on every frame while older sessions keep their cached entry, and the
                    // predecessor link is kept.
                    if (PrevDatas.ContainsKey(session_descMax))
                    {
                        session_desc_lastmax = PrevDatas[session_descMax];
                    }

                    if (MaxValues.ContainsKey(session_descMax))
                    {
                        MaxValues.Remove(session_descMax);
                    }

                    // max_dt is the time of the last chart bar. For periods of 1440 or more it
                    // moves 1440 minutes later, so candles keyed within the last day pass the
                    // check below, which skips any candle whose key plus one minute is past
                    // max_dt.
                    DateTime max_dt = Bars.GetTime(ChartBars.Count - 1);
                    if (Period() >= 1440)
                    {
                        max_dt = max_dt.AddMinutes(1440);
                    }

                    /* Chart precalc section */
                    foreach (var item in CANDLES)
                    {
                        ct = item.Key;
                        if (ct.AddMinutes(1) > max_dt)
                            continue;

                        // Session maxima pass: each session not yet in MaxValues gets one entry
                        // from all of its candles. If an exception occurs after the entry is
                        // created, the entry keeps whatever fields were set, and later candles of
                        // the same session skip it at the ContainsKey check.
                        try
                        {
                            // Weekly bars put the whole CANDLES range into a single session key,
                            // unlike the first-candle computation above, which uses the calendar
                            // week.
                            session_end = sessionIterator.GetTradingDayEndLocal(item.Key);
                            session_start = session_end.AddHours(-24);

                            if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)
                            {
                                session_start = CANDLES.First().Key;
                                session_end = CANDLES.Last().Key;
                            }

                            session_descMax = session_start.ToString() + " " + session_end.ToString();

                            // Cached sessions are skipped before PrevDatas and
                            // session_desc_lastmax are touched, so the predecessor chain only
                            // advances through sessions computed in this frame.
                            if (MaxValues.ContainsKey(session_descMax)) continue;

                            MaxValues[session_descMax] = new Candle();

                            // Candles with keys from the session start (inclusive) up to the
                            // session end (exclusive).
                            var Candles_in_session = (from o in CANDLES where o.Key >= session_start && o.Key < session_end select o);

                            MaxValues[session_descMax].max_volume_size = Candles_in_session.Max(m => m.Value.max_volume_size);
                            MaxValues[session_descMax].max_delta_size = Candles_in_session.Max(m => m.Value.max_delta_size);
                            MaxValues[session_descMax].max_ask = Candles_in_session.Max(m => m.Value.max_ask);
                            MaxValues[session_descMax].max_bid = Candles_in_session.Max(m => m.Value.max_bid);
                            // Number of top candles to average: TopValue_koef percent of the
                            // session's candle count, rounded, at least 1. 40 candles at 10 give
                            // 4; 25 candles at 10 give 2.5, which Math.Round's default to-even
                            // rounding turns into 2.
                            var x_counter = (int)(Math.Round((double)Candles_in_session.Count() * (double)TopValue_koef / 100));
                            if (x_counter == 0) x_counter = 1;
                            // total_volume and total_delta of the cached entry are reused to hold
                            // averages: the mean of the x_counter largest per-candle
                            // max_volume_size and max_delta_size values. These averages later feed
                            // the "major" thresholds.
                            MaxValues[session_descMax].total_volume = Candles_in_session.OrderByDescending(o => o.Value.max_volume_size).Take(x_counter).Sum(l => l.Value.max_volume_size) / x_counter;
                            MaxValues[session_descMax].total_delta = Candles_in_session.OrderByDescending(o => o.Value.max_delta_size).Take(x_counter).Sum(l => l.Value.max_delta_size) / x_counter;

                            /* Top Values for previous session if required */
                            PrevDatas[session_descMax] = session_desc_lastmax == "" ? session_descMax : session_desc_lastmax;
                            // Each newly computed session records the session before it (the first
                            // one ever computed points to itself), then becomes the predecessor
                            // for the next one. The previous_session mode follows these links.
                            session_desc_lastmax = session_descMax;
                        }
                        catch { }
                    }

                    // Same top-average scheme over all candles, used as the global scale; e.g. 200
                    // candles at TopValue_koef 5 average the 10 largest values.
                    int x = (int)(Math.Round((double)CANDLES.Count * (double)TopValue_koef / 100));
                    if (x == 0) { x = 1; }

                    // Global scale values; in current_session and previous_session modes they are
                    // overwritten per candle from MaxValues inside the drawing loop.
                    Workspace.TopValueVolumeSize = (int)CANDLES.Max(o => o.Value.max_volume_size);
                    Workspace.TopValueDeltaSize = (int)CANDLES.Max(o => o.Value.max_delta_size);
                    Workspace.TopValueAsk = (int)CANDLES.Max(o => o.Value.max_ask);
                    Workspace.TopValueBid = (int)CANDLES.Max(o => o.Value.max_bid);
                    Workspace.TopValueVolume = (int)(CANDLES.OrderByDescending(o => o.Value.max_volume_size).Take(x).Sum(l => l.Value.max_volume_size) / x);
                    Workspace.TopValueDelta = (int)(CANDLES.OrderByDescending(o => o.Value.max_delta_size).Take(x).Sum(l => l.Value.max_delta_size) / x);

                    // Largest totals over all candles. They set the digit count of the summary
                    // sample text and the thresholds of the summary panels; the delta maximum uses
                    // absolute values.
                    int max_total_volume_size = (int)(CANDLES.Max(o => o.Value.total_volume));
                    int max_total_delta_size = (int)(CANDLES.Max(o => Math.Abs(o.Value.total_delta)));
                    int max_total_cumdelta_size = (int)(CANDLES.Max(o => o.Value.total_cumdelta));
                    int min_total_cumdelta_size = (int)(CANDLES.Min(o => o.Value.total_cumdelta));

                    // A value counts as "high" when it is above MajorPercent of its top value;
                    // with TopValueVolume 800 and MajorPercent 60, rows with more than 480 volume
                    // are shown in the high-value modes.
                    int major_major_volume_size = (int)(1d * Workspace.TopValueVolume * MajorPercent / 100d);
                    int major_delta_size = (int)(1d * Workspace.TopValueDelta * MajorPercent / 100d);
                    int major_ask_size = (int)(1d * Workspace.TopValueAsk * MajorPercent / 100d);
                    int major_bid_size = (int)(1d * Workspace.TopValueBid * MajorPercent / 100d);

                    // j and z are chart bar indices bounding the session in the spot/futures
                    // adjustment; shift_pix and _tick hold the resulting vertical offset in pixels
                    // and in price.
                    int j = -1, z = -1;
                    float shift_pix = 0;
                    decimal _tick = 0;

                    try
                    {
                        // Automatic adjustment: the session high and low of the chart's own bars
                        // are compared with the highs and lows of the footprint candles, and the
                        // difference becomes the pixel shift applied to every row and the
                        // ModifyBasis tick offset. A failure anywhere lands in the catch below,
                        // which sets both offsets to zero.
                        if (FuturesSpotAdjustment)
                        {
                            session_end = sessionIterator.GetTradingDayEndLocal(CANDLES.Last().Key);
                            // The session starts one minute after the day boundary here, so the
                            // bar at the boundary itself is not counted.
                            session_start = session_end.AddHours(-24).AddMinutes(1);

                            if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)
                            {
                                session_start = session_end.AddDays(-1 * (int)session_end.DayOfWeek);
                                session_end = session_start.AddDays(7);
                            }

                            // The session end is clipped to max_dt so bars past the last data are
                            // not scanned.
                            if (session_end > max_dt)
                            {
                                session_end = max_dt;
                            }

                            // j is moved forward to the first bar strictly after the session
                            // start, and z is moved back to the last bar not after the session
                            // end; z never goes below j.
                            j = ChartBars.GetBarIdxByTime(chartControl, session_start);

                            while (j < ChartBars.Count && session_start >= ChartBars.GetTimeByBarIdx(chartControl, j)) { j++; }
                            z = ChartBars.GetBarIdxByTime(chartControl, session_end);
                            while (z > j && session_end < ChartBars.GetTimeByBarIdx(chartControl, z)) { z--; }
                            // Bar high and low are tracked together with the time they occurred;
                            // the times decide below which extreme is used as the reference.
                            double session_max = Bars.GetHigh(j), session_low = Bars.GetLow(j);
                            DateTime max_dt_ = Bars.GetTime(j), low_dt_ = Bars.GetTime(j);
                            while (j <= z && j <= ChartBars.Count - 1)
                            {
                                if (session_max < Bars.GetHigh(j)) { session_max = Bars.GetHigh(j); max_dt_ = Bars.GetTime(j); }
                                if (session_low > Bars.GetLow(j)) { session_low = Bars.GetLow(j); low_dt_ = Bars.GetTime(j); }
                                j++;
                            }

                            // The footprint candles of the session, taken from one minute before
                            // the shifted start so the first candle is included.
                            var session_candles = (from o in CANDLES where o.Key >= session_start.AddMinutes(-1) && o.Key < session_end select o);

                            var max_ = session_candles.Max(o => o.Value.high);
                            var min_ = session_candles.Min(o => o.Value.low);

                            // The high is the default reference. When the session low came before
                            // the high, the low is used instead, so the earlier extreme is
                            // matched. Example: candle high 4510.25 against bar high 4512.25 with
                            // tick 0.25 gives _tick -2.00 and ModifyBasis 8.
                            shift_pix = chartScale.GetYByValue((double)max_) - chartScale.GetYByValue(session_max);
                            _tick = max_ - (decimal)session_max;

                            if (low_dt_ < max_dt_)
                            {
                                shift_pix = chartScale.GetYByValue((double)min_) - chartScale.GetYByValue(session_low);
                                _tick = min_ - (decimal)session_low;
                            }

                            ModifyBasis = -1 * (int)(_tick / (decimal)TickSize);
                        }
                        else
                        {
                            // Manual mode: the offset comes from the stored ModifyBasis. shift_pix
                            // is the pixel height of ModifyBasis ticks measured at the
                            // second-to-last bar's high. Screen y grows downward, so a positive
                            // ModifyBasis gives a positive shift, and subtracting it later moves
                            // rows up, toward higher prices.
                            shift_pix = 0;
                            _tick = 0;
                            j = ChartBars.Count - 2;
                            _tick = decimal.MinusOne * (decimal)TickSize * (decimal)ModifyBasis;
                            shift_pix = -1 * (chartScale.GetYByValue(Bars.GetHigh(j) + TickSize * ModifyBasis) - chartScale.GetYByValue(Bars.GetHigh(j)));
                        }
                    }
                    catch
                    {
                        shift_pix = 0;
                        _tick = 0;
                    }

                    // The setting is clamped to at least 2, because it is the lower bound for
                    // every font created below.
                    if (MinFontSize < 2)
                    {
                        MinFontSize = 2;
                    }

                    // maxWidth ends as the pixel width of the last visible candle;
                    // max_height_price and min_height_price track the highest and lowest candle
                    // prices padded by one row.
                    float maxWidth = 0;
                    decimal max_height_price = 0;
                    decimal min_height_price = 0;

                    // Measuring pass over visible candles only. It collects the smallest positive
                    // width of each cell position into text_size_y, text_size_x and
                    // text_size_x_arrow, and the largest ones into text_size_y_arrow,
                    // text_size_x_max and min_height. It also records the smallest positive row
                    // height, the widest ask plus bid digit count, and the price range.
                    foreach (var item in CANDLES)
                    {
                        ct = item.Key;
                        if (ct.AddMinutes(1) > max_dt)
                            continue;

                        var _st = item.Key;
                        // The candle is aligned to its chart bar: _et is the time of the bar found
                        // for the key plus one minute, and _st is one Period() before it, so both
                        // passes place the candle on the same bar.
                        var _et = ChartBars.GetTimeByBarIdx(chartControl, ChartBars.GetBarIdxByTime(ChartControl, _st.AddMinutes(1)));
                        _st = _et.AddMinutes(-1 * Period());
                        Get_Cell_Coords(_st, _et, out x_start, out x_end, chart_type_length, out cell_width, one_cell_height_percantage, one_cell_height_percantage2, out x1_start, out x1_end, out x2_start, out x2_end, out x3_start, out x3_end, out x1_value_arrow, out x2_value_arrow, out x3_value_arrow, native_candle_position, chartControl);
                        // A candle starting right of the panel means the view is not at the latest
                        // bar, so the auto-mode control is shown. This runs before the skip checks
                        // so it happens even though the candle is not drawn.
                        if (x_start > ChartPanel.W)
                        {
                            GUI_Chart_AutoMode.Visibility = System.Windows.Visibility.Visible;
                            Footprint_Conrols_Last_Bar_Position = false;
                        }
                        if (cell_width == 0) continue;
                        if (x_end < 0) continue;
                        if (x_start > ChartPanel.W) continue;

                        // text_size_cell_maxvalue keeps the largest row volume of the visible
                        // candles; it becomes the digit sample for font sizing.
                        text_size_cell_cell = item.Value.max_volume_size;
                        if (text_size_cell_cell > text_size_cell_maxvalue)
                        {
                            text_size_cell_maxvalue = text_size_cell_cell;
                        }

                        // The candle whose maximum ask and maximum bid have the most digits
                        // together supplies the "bid ask" sample string for ask x bid cells.
                        if ((item.Value.max_ask.ToString().Length + item.Value.max_bid.ToString().Length) > max_chars_)
                        {
                            max_chars_ = item.Value.max_ask.ToString().Length + item.Value.max_bid.ToString().Length;
                            text_size_cell_ask = item.Value.max_ask;
                            text_size_cell_bid = item.Value.max_bid;
                        }

                        // A zero measurement means "not set yet" and non-positive widths are
                        // ignored, so cells absent from the layout (width 0) don't drag the
                        // minimums to zero.
                        if (text_size_y > x1_value_arrow || text_size_y == 0)
                        {
                            if (x1_value_arrow > 0) { text_size_y = x1_value_arrow; }
                        }
                        if (text_size_x > x2_value_arrow || text_size_x == 0)
                        {
                            if (x2_value_arrow > 0) { text_size_x = x2_value_arrow; }
                        }
                        if (text_size_x_arrow > x3_value_arrow || text_size_x_arrow == 0)
                        {
                            if (x3_value_arrow > 0) { text_size_x_arrow = x3_value_arrow; }
                        }
                        if (text_size_y_arrow < x1_value_arrow || text_size_y_arrow == 0)
                        {
                            if (x1_value_arrow > 0) { text_size_y_arrow = x1_value_arrow; }
                        }
                        if (text_size_x_max < x2_value_arrow || text_size_x_max == 0)
                        {
                            if (x2_value_arrow > 0) { text_size_x_max = x2_value_arrow; }
                        }
                        if (min_height < x3_value_arrow || min_height == 0)
                        {
                            if (x3_value_arrow > 0) { min_height = x3_value_arrow; }
                        }

                        price = item.Value.high;
                        // Pixel height of one row at the candle's high and again at its low; the
                        // smallest positive value is kept. Measuring at both ends lets a
                        // non-linear scale yield the smaller of the two heights.
                        pix = chartScale.GetYByValue((double)(price - y_min_cl)) - chartScale.GetYByValue((double)price);
                        if (candle_max_height > pix || candle_max_height == 0)
                        {
                            if (pix > 0)
                            {
                                candle_max_height = pix;
                            }
                        }

                        price = item.Value.low;
                        pix = chartScale.GetYByValue((double)(price - y_min_cl)) - chartScale.GetYByValue((double)price);
                        if (candle_max_height > pix || candle_max_height == 0)
                        {
                            if (pix > 0)
                            {
                                candle_max_height = pix;
                            }
                        }

                        x1 = chartControl.GetXByTime(_st);
                        x2 = chartControl.GetXByTime(_et);
                        maxWidth = x2 - x1;
                        // Tracks the padded top of the visible candles: a high of 4510 with a row
                        // of 1.00 gives 4511. This value anchors the shared row grid through gpr.
                        if (max_height_price == decimal.Zero || max_height_price < CANDLES[item.Key].high)
                        {
                            max_height_price = CANDLES[item.Key].high + y_min_cl;
                        }
                        if (min_height_price == decimal.Zero || min_height_price > CANDLES[item.Key].low)
                        {
                            min_height_price = CANDLES[item.Key].low + y_min_cl;
                        }
                    }

                    // The right margin follows the footprint width, so the last candle's cells are
                    // not cut off by the panel edge.
                    ChartControl.Properties.BarMarginRightUser = Math.Max(((int)maxWidth + 8), 45);

                    // Row height (above 3 px) and cell widths are reduced to 90% so text keeps a
                    // margin inside its cell.
                    float candle_size = .9f;
                    float fontsize_summary_koef = .9f;

                    if (candle_max_height > 3)
                    {
                        candle_max_height = candle_max_height * candle_size;
                    }
                    if (text_size_y > 0)
                    {
                        text_size_y = text_size_y * fontsize_summary_koef;
                    }
                    if (text_size_x > 0)
                    {
                        text_size_x = text_size_x * fontsize_summary_koef;
                    }
                    if (text_size_x_arrow > 0)
                    {
                        text_size_x_arrow = text_size_x_arrow * fontsize_summary_koef;
                    }

                    // The font sizes are recomputed from zero on every frame, so zoom changes take
                    // effect immediately.
                    Current_MinFontSize = 0;
                    max_font_size = 0;
                    max_font_size_arrow = 0;
                    max_font_size_summary_cell = 0;

                    // Each cell position gets a size fitted by GetFontSize between MinFontSize and
                    // MaxFontSize, using its narrowest width, the row height and a sample string.
                    // Ask x bid cells use the widest "bid ask" pair; other cells use a minus sign
                    // plus the largest volume digits, so a negative delta of the same length still
                    // fits.
                    if (cell1_value == Footprint_Types.cell_values.ask_x_bid || cell1_value == Footprint_Types.cell_values.bid_x_ask)
                    {
                        max_font_size = GetFontSize(MinFontSize, MaxFontSize, FontFamily, text_size_y, candle_max_height, text_size_cell_bid.ToString() + " " + text_size_cell_ask.ToString(), true);
                    }
                    else
                    {
                        max_font_size = GetFontSize(MinFontSize, MaxFontSize, FontFamily, text_size_y, candle_max_height, "-" + text_size_cell_maxvalue.ToString(), true);
                    }

                    if (cell2_value == Footprint_Types.cell_values.ask_x_bid || cell2_value == Footprint_Types.cell_values.bid_x_ask)
                    {
                        max_font_size_arrow = GetFontSize(MinFontSize, MaxFontSize, FontFamily, text_size_x, candle_max_height, text_size_cell_bid.ToString() + " " + text_size_cell_ask.ToString(), true);
                    }
                    else
                    {
                        max_font_size_arrow = GetFontSize(MinFontSize, MaxFontSize, FontFamily, text_size_x, candle_max_height, "-" + text_size_cell_maxvalue.ToString(), true);
                    }

                    if (cell3_value == Footprint_Types.cell_values.ask_x_bid || cell3_value == Footprint_Types.cell_values.bid_x_ask)
                    {
                        max_font_size_summary_cell = GetFontSize(MinFontSize, MaxFontSize, FontFamily, text_size_x_arrow, candle_max_height, text_size_cell_bid.ToString() + " " + text_size_cell_ask.ToString(), true);
                    }
                    else
                    {
                        max_font_size_summary_cell = GetFontSize(MinFontSize, MaxFontSize, FontFamily, text_size_x_arrow, candle_max_height, "-" + text_size_cell_maxvalue.ToString(), true);
                    }

                    // The three sizes are unified to the smallest positive one, so all cells share
                    // one text size; && binds before ||, so a current size of 0 is always
                    // replaced. With 11, 9 and 0 the result is 9 for the first two cells, and the
                    // third stays 0, so it draws no text.
                    Current_MinFontSize = max_font_size;
                    if (max_font_size_arrow > 0 && max_font_size_arrow < Current_MinFontSize || Current_MinFontSize == 0)
                    {
                        Current_MinFontSize = max_font_size_arrow;
                    }
                    if (max_font_size_summary_cell > 0 && max_font_size_summary_cell < Current_MinFontSize || Current_MinFontSize == 0)
                    {
                        Current_MinFontSize = max_font_size_summary_cell;
                    }

                    if (max_font_size > 0) { max_font_size = Current_MinFontSize; }
                    if (max_font_size_arrow > 0) { max_font_size_arrow = Current_MinFontSize; }
                    if (max_font_size_summary_cell > 0) { max_font_size_summary_cell = Current_MinFontSize; }

                    // Bold and normal text formats at the unified size, never below MinFontSize.
                    // Their TextAlignment is changed per drawn cell, so each draw must set it
                    // first.
                    var font_ = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, FontFamily, SharpDX.DirectWrite.FontWeight.Bold, SharpDX.DirectWrite.FontStyle.Normal, SharpDX.DirectWrite.FontStretch.SemiCondensed, Current_MinFontSize >= MinFontSize ? Current_MinFontSize : MinFontSize)
                    { ParagraphAlignment = ParagraphAlignment.Center, TextAlignment = TextAlignment.Leading, WordWrapping = WordWrapping.NoWrap, ReadingDirection = ReadingDirection.LeftToRight };

                    var font_1 = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, FontFamily, SharpDX.DirectWrite.FontWeight.Normal, SharpDX.DirectWrite.FontStyle.Normal, SharpDX.DirectWrite.FontStretch.SemiCondensed, Current_MinFontSize >= MinFontSize ? Current_MinFontSize : MinFontSize)
                    { ParagraphAlignment = ParagraphAlignment.Center, TextAlignment = TextAlignment.Leading, WordWrapping = WordWrapping.NoWrap, ReadingDirection = ReadingDirection.LeftToRight };

                    // Digit count of the widest summary value: the volume digits, or the delta and
                    // cumulative delta digits plus one for a sign. With a max volume of 12345 and
                    // a max delta of 987 it is 5, so the sample is "88888".
                    int counterWidth_Max = max_total_volume_size.ToString().Length;
                    if (max_total_delta_size.ToString().Length + 1 > counterWidth_Max)
                        counterWidth_Max = max_total_delta_size.ToString().Length + 1;

                    if (max_total_cumdelta_size.ToString().Length + 1 > counterWidth_Max)
                        counterWidth_Max = max_total_cumdelta_size.ToString().Length + 1;

                    if (min_total_cumdelta_size.ToString().Length + 1 > counterWidth_Max)
                        counterWidth_Max = min_total_cumdelta_size.ToString().Length + 1;

                    string tmpString = "";

                    for (int i1 = 0; i1 < counterWidth_Max; i1++)
                    {
                        tmpString += "8";
                    }

                    // The summary size is fitted to the candle width and max_height_summary_cell
                    // using the sample; its lower bound is MinFontSize - 1, while the formats
                    // below still never go under MinFontSize.
                    float summary_label_size = GetFontSize(MinFontSize - 1, (int)max_font_summary_size, FontFamily, maxWidth, max_height_summary_cell, tmpString, false);

                    var font_summary = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, FontFamily, SharpDX.DirectWrite.FontWeight.Normal, SharpDX.DirectWrite.FontStyle.Normal, SharpDX.DirectWrite.FontStretch.SemiCondensed, summary_label_size >= MinFontSize ? summary_label_size : MinFontSize)
                    { ParagraphAlignment = ParagraphAlignment.Center, TextAlignment = TextAlignment.Trailing, WordWrapping = WordWrapping.NoWrap, ReadingDirection = ReadingDirection.LeftToRight };

                    var font_IndicatorContent = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, FontFamily, SharpDX.DirectWrite.FontWeight.Bold, SharpDX.DirectWrite.FontStyle.Normal, SharpDX.DirectWrite.FontStretch.SemiCondensed, summary_label_size >= MinFontSize ? summary_label_size : MinFontSize)
                    { ParagraphAlignment = ParagraphAlignment.Center, TextAlignment = TextAlignment.Trailing, WordWrapping = WordWrapping.NoWrap, ReadingDirection = ReadingDirection.LeftToRight };

                    // The legend width is measured from the "Max.Delta" label plus 11 px; the
                    // layout is disposed right after measuring.
                    var textLayout = new TextLayout(NinjaTrader.Core.Globals.DirectWriteFactory, "Max.Delta", font_summary, ChartPanel.W, ChartPanel.H);
                    LegendWidth = (float)textLayout.Metrics.Width + 11;
                    textLayout.Dispose();

                    if (native_candle_position == Footprint_Types.candle_position.Native || native_candle_position == Footprint_Types.candle_position.No_Candle_But_Space)
                    {
                        // When every cell is under 4 px wide, the footprint is abandoned for this
                        // frame. The native bars are restored, and the resources created so far
                        // are disposed before the early return.
                        if (text_size_y_arrow < 4 && text_size_x_max < 4 && min_height < 4)
                        {
                            // The native bar look saved on the first frame is restored before
                            // leaving.
                            ChartBars.Properties.ChartStyle.Stroke = ChartBarsPropertiesChartStyleStroke;
                            ChartBars.Properties.ChartStyle.Stroke2 = ChartBarsPropertiesChartStyleStroke2;
                            ChartBars.Properties.ChartStyle.UpBrush = ChartBarsPropertiesChartStyleUpBrush;
                            ChartBars.Properties.ChartStyle.DownBrush = ChartBarsPropertiesChartStyleDownBrush;
                            ForceRefresh();
                            font_.Dispose(); font_1.Dispose(); font_summary.Dispose(); font_IndicatorContent.Dispose();
                            cell_background_color_NT73.Dispose(); cell_font_color_NT73.Dispose(); cell_candle_stroke_color_NT73.Dispose(); grid_color_NT73.Dispose();
                            cell_profile_stroke_color_NT73.Dispose(); profile_border_brush.Dispose(); profile_brush.Dispose(); profile_brush_NT73.Dispose();
                            cell_candle_bull_color_NT73.Dispose(); cell_candle_bear_color_NT73.Dispose(); POC_fill_NT73.Dispose(); POC_stroke_NT73.Dispose();
                            cell_stroke_NT73.Dispose(); unfinishedBrushAsk.Dispose(); unfinishedBrushBid.Dispose(); imbalanceBrushAsk.Dispose(); imbalanceBrushBid.Dispose();
                            alternativeImbalanceBrushAsk.Dispose(); alternativeImbalanceBrushBid.Dispose(); mProfileOut.Dispose(); mProfileIn.Dispose();
                            imbalanceColor_NT73.Dispose(); alternativeImbalanceColor_NT73.Dispose(); vahValColor_NT73.Dispose(); gridStyle.Dispose();
                            return;
                        }

                        // In these candle positions the native bars are hidden by making them
                        // transparent. The check against the transparent UpBrush keeps
                        // ForceRefresh from firing on every frame once they are already hidden.
                        if (ChartBars.Properties.ChartStyle.UpBrush != System.Windows.Media.Brushes.Transparent)
                        {
                            ChartBars.Properties.ChartStyle.Stroke = new NinjaTrader.Gui.Stroke(System.Windows.Media.Brushes.Transparent);
                            ChartBars.Properties.ChartStyle.Stroke2 = new NinjaTrader.Gui.Stroke(System.Windows.Media.Brushes.Transparent);
                            ChartBars.Properties.ChartStyle.UpBrush = System.Windows.Media.Brushes.Transparent;
                            ChartBars.Properties.ChartStyle.DownBrush = System.Windows.Media.Brushes.Transparent;
                            ForceRefresh();
                        }
                    }
                    else if (ChartBars.Properties.ChartStyle.UpBrush == System.Windows.Media.Brushes.Transparent && ChartBars.Properties.ChartStyle.DownBrush == System.Windows.Media.Brushes.Transparent)
                    {
                        // Other candle positions bring back the saved native style if both brushes
                        // were left transparent. The comparison is by reference to the same static
                        // transparent brush assigned in the hiding branch.
                        ChartBars.Properties.ChartStyle.Stroke = ChartBarsPropertiesChartStyleStroke;
                        ChartBars.Properties.ChartStyle.Stroke2 = ChartBarsPropertiesChartStyleStroke2;
                        ChartBars.Properties.ChartStyle.UpBrush = ChartBarsPropertiesChartStyleUpBrush;
                        ChartBars.Properties.ChartStyle.DownBrush = ChartBarsPropertiesChartStyleDownBrush;
                        ForceRefresh();
                    }

                    long _cell_ask, _cell_bid;
                    float max_cluster_y = 0;
                    float tmp_cluster_y = 0;
                    // gpr is the top of the shared row grid: the group of the padded visible high
                    // times the tick size. Every candle starts its y walk from gpr, so rows of the
                    // same price line up across candles.
                    decimal gpr = GroupPriceValue(max_height_price) * (decimal)EvraLor_TickSize;

                    // Maps a price group to whether the alternative imbalance bit was set for it.
                    // It is filled in the first drawing pass of a candle, read in the second, and
                    // cleared for each new candle.
                    Dictionary<int, bool> done_poc = new Dictionary<int, bool>();

                    foreach (DateTime _ct in CANDLES.Keys)
                    {
                        // Candles without clusters and candles past max_dt are skipped, using the
                        // same rule as the measuring pass.
                        if (CLUSTERS[_ct].Count() == 0) { continue; }
                        ct = _ct;
                        if (ct.AddMinutes(1) > max_dt) { continue; }
                        var _st = ct;
                        var _et = ChartBars.GetTimeByBarIdx(chartControl, ChartBars.GetBarIdxByTime(ChartControl, _st.AddMinutes(1)));
                        _st = _et.AddMinutes(-1 * Period());
                        // Candles whose bar lookup gives DateTime.MinValue for either bound are
                        // not drawn.
                        if (_st == DateTime.MinValue) continue;
                        if (_et == DateTime.MinValue) continue;

                        /* Calc session maxs */
                        session_end = sessionIterator.GetTradingDayEndLocal(_ct);
                        session_start = session_end.AddHours(-24);
                        if (Bars.BarsPeriod.BarsPeriodType == BarsPeriodType.Week)
                        {
                            session_start = CANDLES.First().Key;
                            session_end = CANDLES.Last().Key;
                        }

                        session_descMax = session_start.ToString() + " " + session_end.ToString();

                        // In the session modes, every scale value and every "major" threshold is
                        // reloaded from this candle's session entry, so colours and highlights are
                        // relative to the session and not to all loaded data.
                        if (MaxValues_Calculation_Period == Footprint_Types.max_values_calculation.current_session ||
                            MaxValues_Calculation_Period == Footprint_Types.max_values_calculation.previous_session)
                        {
                            Workspace.TopValueVolumeSize = (int)MaxValues[session_descMax].max_volume_size;
                            Workspace.TopValueDeltaSize = (int)MaxValues[session_descMax].max_delta_size;
                            Workspace.TopValueAsk = (int)MaxValues[session_descMax].max_ask;
                            Workspace.TopValueBid = (int)MaxValues[session_descMax].max_bid;
                            Workspace.TopValueVolume = (int)MaxValues[session_descMax].total_volume;
                            Workspace.TopValueDelta = (int)MaxValues[session_descMax].total_delta;
                            major_major_volume_size = (int)(1d * Workspace.TopValueVolume * MajorPercent / 100d);
                            major_delta_size = (int)(1d * Workspace.TopValueDelta * MajorPercent / 100d);
                            major_ask_size = (int)(1d * Workspace.TopValueAsk * MajorPercent / 100d);
                            major_bid_size = (int)(1d * Workspace.TopValueBid * MajorPercent / 100d);

                            // previous_session mode raises each scale to the larger of this
                            // session and the session linked in PrevDatas. For example, a session
                            // maximum of 500 against a previous 800 uses 800, and the matching
                            // major threshold is recomputed only when a value was raised.
                            if (PrevDatas.ContainsKey(session_descMax) && MaxValues_Calculation_Period == Footprint_Types.max_values_calculation.previous_session)
                            {
                                session_descMax = PrevDatas[session_descMax];
                                Workspace.TopValueVolumeSize = Workspace.TopValueVolumeSize > (int)MaxValues[session_descMax].max_volume_size ? Workspace.TopValueVolumeSize : (int)MaxValues[session_descMax].max_volume_size;
                                Workspace.TopValueDeltaSize = Workspace.TopValueDeltaSize > (int)MaxValues[session_descMax].max_delta_size ? Workspace.TopValueDeltaSize : (int)MaxValues[session_descMax].max_delta_size;
                                if (Workspace.TopValueVolume < MaxValues[session_descMax].total_volume)
                                {
                                    Workspace.TopValueVolume = (int)MaxValues[session_descMax].total_volume;
                                    major_major_volume_size = (int)(1d * Workspace.TopValueVolume * MajorPercent / 100d);
                                }
                                if (Workspace.TopValueDelta < MaxValues[session_descMax].total_delta)
                                {
                                    Workspace.TopValueDelta = (int)MaxValues[session_descMax].total_delta;
                                    major_delta_size = (int)(1d * Workspace.TopValueDelta * MajorPercent / 100d);
                                }
                                if (Workspace.TopValueAsk < MaxValues[session_descMax].max_ask)
                                {
                                    Workspace.TopValueAsk = (int)MaxValues[session_descMax].max_ask;
                                    major_ask_size = (int)(1d * Workspace.TopValueAsk * MajorPercent / 100d);
                                }
                                if (Workspace.TopValueBid < MaxValues[session_descMax].max_bid)
                                {
                                    Workspace.TopValueBid = (int)MaxValues[session_descMax].max_bid;
                                    major_bid_size = (int)(1d * Workspace.TopValueBid * MajorPercent / 100d);
                                }
                            }

                        }

                        // cell_width is reset so a candle for which Get_Cell_Coords yields no
                        // width is skipped rather than reusing the previous candle's value.
                        cell_width = 0;
                        Get_Cell_Coords(_st, _et, out x_start, out x_end, chart_type_length, out cell_width, one_cell_height_percantage, one_cell_height_percantage2, out x1_start, out x1_end, out x2_start, out x2_end, out x3_start, out x3_end, out x1_value_arrow, out x2_value_arrow, out x3_value_arrow, native_candle_position, chartControl);
                        if (cell_width == 0) continue;
                        if (x_end < 0) continue;
                        if (x_start > ChartPanel.W) continue;
                        // Zero-volume candles are skipped, which also keeps total_volume non-zero
                        // for the delta-per-volume division in the summary panels.
                        if (CANDLES[_ct].total_volume == 0) continue;

                        bool font_bold;
                        // The candle's highest and lowest cluster prices bound the row walk below.
                        var cluster_max = CLUSTERS[_ct].Keys.Max();
                        decimal cluster_min = CLUSTERS[_ct].Keys.Min();
                        long cluster_ask = 0;
                        long cluster_bid = 0;
                        long prev_cluster_ask = 0;
                        long prev_cluster_bid = 0;
                        decimal price_tmp;
                        bool is_current_price;
                        float x_candle_open = 0;
                        float x_candle_close = 0;
                        pix = 0;
                        float summary_left_relation_y = 0;
                        done_poc.Clear();

                        // Two passes over the same rows: pass 0 paints fills, profile bars, grid,
                        // borders and records imbalances; pass 1 draws frames, candle bodies, POC,
                        // value-area lines and text. Doing the overlays in a second pass puts them
                        // above the fills of neighbouring rows too.
                        for (int _time = 0; _time < 2; _time++)
                        {
                            cluster_ask = 0;
                            cluster_bid = 0;
                            prev_cluster_ask = 0;
                            prev_cluster_bid = 0;

                            // Starting y: the y of gpr plus two rows, plus half a tick, minus the
                            // global shift. pix is then set to one row's height for the first
                            // step.
                            pix = chartScale.GetYByValue((double)(gpr + y_min_cl * 2 - EvraLor_TickSize)) - chartScale.GetYByValue((double)(gpr + y_min_cl * 2));
                            max_cluster_y = chartScale.GetYByValue((double)(gpr + y_min_cl * 2)) + (pix / 2) - shift_pix;
                            summary_left_relation_y = max_cluster_y;
                            pix = chartScale.GetYByValue((double)(gpr + y_min_cl)) - chartScale.GetYByValue((double)(gpr + y_min_cl * 2));
                            var pricetmp = gpr;
                            // Walks down from gpr to the candle's top price, adding one row height
                            // at each group boundary, so max_cluster_y reaches this candle's first
                            // row on the grid shared by all candles.
                            while (pricetmp > cluster_max)
                            {
                                // Each next-lower tick is rounded to the instrument's decimal
                                // places so its group matches those of the cluster keys.
                                price_tmp = Math.Round(pricetmp - EvraLor_TickSize, EvraLor_TickSize_DigitsAfterComa);
                                if (GroupPriceValue(price_tmp) != GroupPriceValue(pricetmp))
                                {
                                    max_cluster_y += pix;
                                    pix = chartScale.GetYByValue((double)(GroupPriceValue(pricetmp) * EvraLor_TickSize - y_min_cl)) - chartScale.GetYByValue((double)(GroupPriceValue(pricetmp) * EvraLor_TickSize));
                                }
                                pricetmp -= EvraLor_TickSize;
                            }

                            price = cluster_max;
                            // Walks every tick from the highest price down to the lowest. Ask and
                            // bid are added into the row totals until the next tick falls in
                            // another group, or the bottom price is reached; then the row is drawn
                            // and the totals reset. If four ticks share one group value, their
                            // four ask and bid amounts form one row.
                            while (price >= cluster_min)
                            {
                                cell_ask = 0;
                                cell_bid = 0;
                                try
                                {
                                    // Ticks without a cluster entry add zero, so gaps inside the
                                    // range still produce rows.
                                    if (CLUSTERS[_ct].ContainsKey(price))
                                    {
                                        cell_ask = CLUSTERS[_ct][price].ask;
                                        cell_bid = CLUSTERS[_ct][price].bid;
                                    }
                                    _cell_ask = cell_ask;
                                    _cell_bid = cell_bid;
                                }
                                catch (Exception)
                                {
                                    cluster_volume = 0;
                                    evralor = 0;
                                    cell_ask = 0;
                                    cell_bid = 0;
                                    _cell_ask = cell_ask;
                                    _cell_bid = cell_bid;
                                }
                                cluster_ask += _cell_ask;
                                cluster_bid += _cell_bid;
                                // Row totals: volume is ask plus bid and evralor is ask minus bid;
                                // ask 120 and bid 80 give 200 and 40.
                                cluster_volume = cluster_ask + cluster_bid;
                                evralor = cluster_ask - cluster_bid;
                                cell_ask = cluster_ask;
                                cell_bid = cluster_bid;
                                price_tmp = Math.Round(price - EvraLor_TickSize, EvraLor_TickSize_DigitsAfterComa);
                                if (GroupPriceValue(price_tmp) != GroupPriceValue(price) || price == cluster_min)
                                {
                                    // Called once per finished row, before the cells are drawn,
                                    // with the row totals, the totals of the row above (zero for
                                    // the top row), top and bottom flags and the group; the
                                    // Is_*_Applied calls in this row come after it.
                                    Indicators_Initialize(cluster_ask, cluster_bid, prev_cluster_ask, prev_cluster_bid, price == cluster_max, price == cluster_min, GroupPriceValue(price));

                                    // Moves down by the height of the previous row, so
                                    // max_cluster_y becomes this row's top edge.
                                    max_cluster_y += pix;
                                    // Marks the live price row, but only on the last candle.
                                    is_current_price = (ct == CANDLES.Last().Key && GroupPriceValue(price) == GroupPriceValue(EvraLor_Current_Price));
                                    // Loops over the configured cell positions; position 1 is the
                                    // default and 2 or 3 overwrite the value, width, x, font size
                                    // and background kind.
                                    for (int i1 = 1; i1 <= chart_type_length; i1++)
                                    {
                                        Footprint_Types.cell_values cell_value = cell1_value;
                                        float cell_w = x1_value_arrow;
                                        float cell_x = x1_start;
                                        // The per-cell font size set here is what the text check
                                        // later tests, so a position whose size came out as 0
                                        // draws no text.
                                        Current_MinFontSize = max_font_size;
                                        Footprint_Types.cell_background cell_background_color = cell1_background;
                                        if (i1 == 2)
                                        {
                                            cell_value = cell2_value;
                                            cell_w = x2_value_arrow;
                                            cell_x = x2_start;
                                            Current_MinFontSize = max_font_size_arrow;
                                            cell_background_color = cell2_background;
                                        }
                                        else if (i1 == 3)
                                        {
                                            cell_value = cell3_value;
                                            cell_w = x3_value_arrow;
                                            cell_x = x3_start;
                                            Current_MinFontSize = max_font_size_summary_cell;
                                            cell_background_color = cell3_background;
                                        }
                                        if (cell_value != 0)
                                        {
                                            string text_to_draw = "";
                                            TextAlignment cell_alignment = TextAlignment.Leading;
                                            // Visibility starts true only in all_values mode. Each
                                            // case adds "high" values above their major threshold
                                            // in the indicator_and_high and high_values_only
                                            // modes; imbalance frames, unfinished auctions and the
                                            // POC add visibility later in the indicator modes.
                                            bool bool_value = ValuesToShow == Footprint_Types.ValueToShow.all_values;
                                            switch (cell_value)
                                            {
                                                case Footprint_Types.cell_values.volume_left:
                                                case Footprint_Types.cell_values.volume_right:
                                                    if (cell_value == Footprint_Types.cell_values.volume_right)
                                                    {
                                                        cell_alignment = TextAlignment.Trailing;
                                                    }
                                                    text_to_draw = cluster_volume.ToString();
                                                    // Volume cells count as high when the row volume is
                                                    // above the volume threshold, e.g. 520 against 480.
                                                    bool_value = bool_value || (cluster_volume > major_major_volume_size && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only));
                                                    break;
                                                case Footprint_Types.cell_values.delta_left:
                                                case Footprint_Types.cell_values.delta_right:
                                                case Footprint_Types.cell_values.delta_negative_left:
                                                case Footprint_Types.cell_values.delta_negative_right:
                                                case Footprint_Types.cell_values.delta_positive_left:
                                                case Footprint_Types.cell_values.delta_positive_right:
                                                    // Delta variants share one text. The negative
                                                    // variants blank it when evralor is zero or more,
                                                    // and the positive variants blank it when it is
                                                    // below zero, so a zero delta shows only in positive
                                                    // cells.
                                                    text_to_draw = evralor.ToString();
                                                    if (cell_value == Footprint_Types.cell_values.delta_left)
                                                    {
                                                        cell_alignment = TextAlignment.Leading;
                                                    }
                                                    if (cell_value == Footprint_Types.cell_values.delta_right)
                                                    {
                                                        cell_alignment = TextAlignment.Trailing;
                                                    }
                                                    if (cell_value == Footprint_Types.cell_values.delta_negative_left)
                                                    {
                                                        if (evralor >= 0) { text_to_draw = ""; }
                                                        cell_alignment = TextAlignment.Leading;
                                                    }
                                                    if (cell_value == Footprint_Types.cell_values.delta_negative_right)
                                                    {
                                                        if (evralor >= 0) { text_to_draw = ""; }
                                                        cell_alignment = TextAlignment.Trailing;
                                                    }
                                                    if (cell_value == Footprint_Types.cell_values.delta_positive_left)
                                                    {
                                                        if (evralor < 0) { text_to_draw = ""; }
                                                        cell_alignment = TextAlignment.Leading;
                                                    }
                                                    if (cell_value == Footprint_Types.cell_values.delta_positive_right)
                                                    {
                                                        if (evralor < 0) { text_to_draw = ""; }
                                                        cell_alignment = TextAlignment.Trailing;
                                                    }
                                                    bool_value = (bool_value || (Math.Abs(evralor) > major_delta_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only));
                                                    break;
                                                case Footprint_Types.cell_values.ask_x_bid:
                                                    // The placeholder text only passes the non-empty
                                                    // text check; the actual ask and bid numbers are
                                                    // drawn separately in the two halves of the cell.
                                                    text_to_draw = "ask x bid";
                                                    cell_alignment = TextAlignment.Center;
                                                    bool_value = (bool_value || (Math.Abs(cluster_ask) > major_ask_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only));
                                                    bool_value = (bool_value || (Math.Abs(cluster_bid) > major_bid_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only));
                                                    break;
                                                case Footprint_Types.cell_values.bid_x_ask:
                                                    text_to_draw = "bid x ask";
                                                    cell_alignment = TextAlignment.Center;
                                                    bool_value = (bool_value || (Math.Abs(cluster_ask) > major_ask_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only));
                                                    bool_value = (bool_value || (Math.Abs(cluster_bid) > major_bid_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only));
                                                    break;
                                                case Footprint_Types.cell_values.ask_left:
                                                    cell_alignment = TextAlignment.Leading;
                                                    text_to_draw = cluster_ask.ToString();
                                                    bool_value = bool_value || (Math.Abs(cluster_ask) > major_ask_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only);
                                                    break;
                                                case Footprint_Types.cell_values.ask_right:
                                                    cell_alignment = TextAlignment.Trailing;
                                                    text_to_draw = cluster_ask.ToString();
                                                    bool_value = bool_value || (Math.Abs(cluster_ask) > major_ask_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only);
                                                    break;
                                                case Footprint_Types.cell_values.bid_left:
                                                    cell_alignment = TextAlignment.Leading;
                                                    text_to_draw = cluster_bid.ToString();
                                                    bool_value = bool_value || (Math.Abs(cluster_bid) > major_bid_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only);
                                                    break;
                                                case Footprint_Types.cell_values.bid_right:
                                                    cell_alignment = TextAlignment.Trailing;
                                                    text_to_draw = cluster_bid.ToString();
                                                    bool_value = bool_value || (Math.Abs(cluster_bid) > major_bid_size) && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only);
                                                    break;
                                                case Footprint_Types.cell_values.ask_or_bid_left:
                                                    cell_alignment = TextAlignment.Leading;
                                                    // Shows the larger side; on a tie the bid is shown
                                                    // (same number). The high check uses the ask
                                                    // threshold when ask is larger and the bid threshold
                                                    // otherwise.
                                                    text_to_draw = (cluster_ask > cluster_bid ? cluster_ask : cluster_bid).ToString();
                                                    bool_value = bool_value || ((Math.Abs(cluster_ask) > major_ask_size) && cluster_ask > cluster_bid && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only));
                                                    bool_value = bool_value || ((Math.Abs(cluster_bid) > major_bid_size) && cluster_ask <= cluster_bid && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only));
                                                    break;
                                                case Footprint_Types.cell_values.ask_or_bid_right:
                                                    text_to_draw = (cluster_ask > cluster_bid ? cluster_ask : cluster_bid).ToString();
                                                    cell_alignment = TextAlignment.Trailing;
                                                    bool_value = (bool_value || ((Math.Abs(cluster_ask) > major_ask_size) && cluster_ask > cluster_bid && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only)));
                                                    bool_value = (bool_value || ((Math.Abs(cluster_bid) > major_bid_size) && cluster_ask <= cluster_bid && (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.high_values_only)));
                                                    break;
                                                default:
                                                    break;
                                            }

                                            // Group price of the row, used to measure its pixel
                                            // height.
                                            decimal tmp_price_ = (decimal)GroupPriceValue(price) * EvraLor_TickSize;

                                            try
                                            {
                                                // Colours and boldness for this row come from
                                                // Get_CellColorScheme. The current-price row of the
                                                // last bar overrides both brushes. The Direct2D
                                                // brushes are then disposed and rebuilt for every
                                                // cell, so the variables always hold the latest
                                                // ones, which the final disposal block releases.
                                                Get_CellColorScheme(cell_background_color, cluster_ask, cluster_bid, is_current_price, out _CellBackgroundColor, out _CellFontColor, out font_bold);
                                                CellBackgroundBrush = new System.Windows.Media.SolidColorBrush(_CellBackgroundColor);
                                                CellFontBrush = new System.Windows.Media.SolidColorBrush(_CellFontColor);

                                                if (_et == Bars.GetTime(ChartBars.Count - 1) && GroupPriceValue(price) == GroupPriceValue(EvraLor_Current_Price))
                                                {
                                                    CellBackgroundBrush = CellCurrentPriceBackgroundBrush;
                                                    CellFontBrush = CellCurrentPriceFontColorBrush;
                                                }

                                                cell_background_color_NT73.Dispose();
                                                cell_font_color_NT73.Dispose();
                                                cell_background_color_NT73 = CellBackgroundBrush.ToDxBrush(RenderTarget);
                                                cell_font_color_NT73 = CellFontBrush.ToDxBrush(RenderTarget);

                                                float bar_x = cell_x;
                                                float bar_width = cell_w;

                                                // Remembers the top edge of the candle's top row;
                                                // vertical borders, separators and the above-candle
                                                // summary panels start from it.
                                                if (GroupPriceValue(price) == GroupPriceValue(cluster_max))
                                                {
                                                    summary_left_relation_y = max_cluster_y;
                                                }

                                                // The bottom edge of the row is its top plus the
                                                // pixel height of one row measured at this row's
                                                // price.
                                                pix = chartScale.GetYByValue((double)(tmp_price_ - y_min_cl)) - chartScale.GetYByValue((double)tmp_price_);
                                                tmp_cluster_y = max_cluster_y + pix;

                                                long x_max_size = 0;
                                                long this_max = 0;
                                                bool drawSelection = false;
                                                // Profile backgrounds choose the value that sets the
                                                // bar length and the maximum it is scaled against.
                                                // The maximum is the global or session value, or
                                                // only this candle's maximum when
                                                // profile_session_global is off.
                                                if (cell_background_color == Footprint_Types.cell_background.volume_profile_left || cell_background_color == Footprint_Types.cell_background.volume_profile_right)
                                                {
                                                    profile_right = cell_background_color == Footprint_Types.cell_background.volume_profile_right;
                                                    drawSelection = true;
                                                    x_max_size = cluster_volume;
                                                    this_max = Workspace.TopValueVolumeSize;
                                                    if (!profile_session_global)
                                                    {
                                                        this_max = CANDLES[_ct].max_volume_size;
                                                    }
                                                }
                                                if (cell_background_color == Footprint_Types.cell_background.delta_profile_left || cell_background_color == Footprint_Types.cell_background.delta_profile_right)
                                                {
                                                    profile_right = cell_background_color == Footprint_Types.cell_background.delta_profile_right;
                                                    drawSelection = true;
                                                    x_max_size = Math.Abs(evralor);
                                                    this_max = Workspace.TopValueDeltaSize;
                                                    if (!profile_session_global)
                                                    {
                                                        this_max = CANDLES[_ct].max_delta_size;
                                                    }
                                                }
                                                // Negative-delta profiles measure only rows whose
                                                // delta is below zero; other rows keep value 0 and
                                                // maximum 0, and so get no bar.
                                                if (cell_background_color == Footprint_Types.cell_background.delta_negative_left || cell_background_color == Footprint_Types.cell_background.delta_negative_right)
                                                {
                                                    profile_right = cell_background_color == Footprint_Types.cell_background.delta_negative_right;
                                                    drawSelection = true;
                                                    if (evralor < 0)
                                                    {
                                                        x_max_size = Math.Abs(evralor);
                                                        this_max = Workspace.TopValueDeltaSize;
                                                        if (!profile_session_global)
                                                        {
                                                            this_max = CANDLES[_ct].max_delta_size;
                                                        }
                                                    }
                                                }
                                                if (cell_background_color == Footprint_Types.cell_background.delta_positive_left || cell_background_color == Footprint_Types.cell_background.delta_positive_right)
                                                {
                                                    profile_right = cell_background_color == Footprint_Types.cell_background.delta_positive_right;
                                                    drawSelection = true;
                                                    if (evralor > 0)
                                                    {
                                                        x_max_size = Math.Abs(evralor);
                                                        this_max = Workspace.TopValueDeltaSize;
                                                        if (!profile_session_global)
                                                        {
                                                            this_max = CANDLES[_ct].max_delta_size;
                                                        }
                                                    }
                                                }
                                                // Ask and bid profiles scale against the larger of
                                                // the ask and bid maxima, so both sides use the same
                                                // scale.
                                                if (cell_background_color == Footprint_Types.cell_background.ask_profile_left || cell_background_color == Footprint_Types.cell_background.ask_profile_right)
                                                {
                                                    profile_right = cell_background_color == Footprint_Types.cell_background.ask_profile_right;
                                                    drawSelection = true;
                                                    x_max_size = cluster_ask;
                                                    this_max = Math.Max(Workspace.TopValueAsk, Workspace.TopValueBid);
                                                    if (!profile_session_global)
                                                    {
                                                        this_max = Math.Max(CANDLES[_ct].max_ask, CANDLES[_ct].max_bid);
                                                    }
                                                }
                                                if (cell_background_color == Footprint_Types.cell_background.bid_profile_left || cell_background_color == Footprint_Types.cell_background.bid_profile_right)
                                                {
                                                    profile_right = cell_background_color == Footprint_Types.cell_background.bid_profile_right;
                                                    drawSelection = true;
                                                    x_max_size = cluster_bid;
                                                    this_max = Math.Max(Workspace.TopValueAsk, Workspace.TopValueBid);
                                                    if (!profile_session_global)
                                                    {
                                                        this_max = Math.Max(CANDLES[_ct].max_ask, CANDLES[_ct].max_bid);
                                                    }
                                                }
                                                if (cell_background_color == Footprint_Types.cell_background.ask_or_bid_left || cell_background_color == Footprint_Types.cell_background.ask_or_bid_right)
                                                {
                                                    profile_right = cell_background_color == Footprint_Types.cell_background.ask_or_bid_right;
                                                    drawSelection = true;
                                                    x_max_size = cluster_ask > cluster_bid ? cluster_ask : cluster_bid;
                                                    this_max = Math.Max(Workspace.TopValueAsk, Workspace.TopValueBid);
                                                    if (!profile_session_global)
                                                    {
                                                        this_max = Math.Max(CANDLES[_ct].max_ask, CANDLES[_ct].max_bid);
                                                    }
                                                }

                                                // Bar length is value * cell width / maximum,
                                                // floored and clamped to between 1 px and the cell
                                                // width; 300 * 50 / 1200 = 12.5 gives 12 px. In the
                                                // *_right kinds the bar starts at the cell's left
                                                // edge. In the left kinds it starts at the right
                                                // edge with a negative width, so it extends
                                                // leftward.
                                                if (drawSelection && x_max_size >= 0 && this_max > 0)
                                                {
                                                    if (profile_right)
                                                    {
                                                        bar_width = (float)Math.Floor((double)(x_max_size * cell_w / this_max));
                                                        if (bar_width > cell_w)
                                                        {
                                                            bar_width = cell_w;
                                                        }

                                                        if (bar_width < 1)
                                                        {
                                                            bar_width = 1;
                                                        }

                                                        bar_x = cell_x;
                                                    }
                                                    else
                                                    {
                                                        bar_x = cell_x + cell_w;
                                                        bar_width = (float)Math.Floor((double)(x_max_size * cell_w / this_max));
                                                        if (bar_width > cell_w)
                                                        {
                                                            bar_width = cell_w;
                                                        }

                                                        if (bar_width < 1)
                                                        {
                                                            bar_width = 1;
                                                        }

                                                        bar_width = -1 * bar_width;
                                                    }
                                                }

                                                // Per-cell flags from the custom candle style:
                                                // whether the left edge, the right edge and the top
                                                // and bottom border lines belong to this cell.
                                                var (show_left, show_right, show_candle_border_on_cell) = CheckDrawingAvailable(i1, chart_type_length, custom_candle_style);

                                                if (_time == 0)
                                                {
                                                    // An optional full-cell profile fill under the bar:
                                                    // volume profiles use the volume profile brush and
                                                    // the others the delta profile brush. In value-area
                                                    // mode rows above VAH or below VAL get the "out"
                                                    // brush and the rest the "in" brush.
                                                    if (drawSelection && Fill_CellBG_Before_Profile_Drawn && !MarketProfile_ValueArea)
                                                    {
                                                        RenderTarget.FillRectangle(new SharpDX.RectangleF(cell_x, max_cluster_y, cell_w, tmp_cluster_y - max_cluster_y), cell_background_color == Footprint_Types.cell_background.volume_profile_left || cell_background_color == Footprint_Types.cell_background.volume_profile_right ? profile_brush : profile_brush_NT73);
                                                    }
                                                    if (drawSelection && MarketProfile_ValueArea)
                                                    {
                                                        RenderTarget.FillRectangle(new SharpDX.RectangleF(cell_x, max_cluster_y, cell_w, tmp_cluster_y - max_cluster_y), GroupPriceValue(price) > GroupPriceValue(CANDLES[_ct].vah_price) || GroupPriceValue(price) < GroupPriceValue(CANDLES[_ct].val_price) ? mProfileOut : mProfileIn);
                                                    }
                                                    // Plain cells always get the full cell fill; profile
                                                    // cells get only their bar, and only when both the
                                                    // value and the maximum are positive.
                                                    if (!drawSelection || (x_max_size > 0 && this_max > 0))
                                                        RenderTarget.FillRectangle(new SharpDX.RectangleF(bar_x, max_cluster_y, bar_width, tmp_cluster_y - max_cluster_y), cell_background_color_NT73);
                                                    // Dotted top line on every row except the top one.
                                                    // On profile cells it is drawn only when there is
                                                    // text, when DrawGridOnProfileWithoutValue is set,
                                                    // or for the positive and negative delta kinds.
                                                    if (grid_lines && price != cluster_max)
                                                    {
                                                        /* Top horizontal line */
                                                        if (!drawSelection || text_to_draw.Length > 0 || DrawGridOnProfileWithoutValue || cell_background_color == Footprint_Types.cell_background.delta_positive_left || cell_background_color == Footprint_Types.cell_background.delta_positive_right || cell_background_color == Footprint_Types.cell_background.delta_negative_left || cell_background_color == Footprint_Types.cell_background.delta_negative_right)
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, max_cluster_y), new SharpDX.Vector2(cell_x + cell_w, max_cluster_y), grid_color_NT73, 1, gridStyle);
                                                    }

                                                    // On the bottom row, full-height dotted separators
                                                    // are drawn: at the left edge of cells 2 and 3, and
                                                    // at the right edge of the cell next to the native
                                                    // candle gap.
                                                    if (GroupPriceValue(price) == GroupPriceValue(cluster_min) && grid_lines)
                                                    {
                                                        if (i1 <= chart_type_length && i1 > 1)
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, summary_left_relation_y), new SharpDX.Vector2(cell_x, tmp_cluster_y), grid_color_NT73, 1, gridStyle);
                                                        }
                                                        if ((i1 == 1 && native_candle_position == Footprint_Types.candle_position.After_First_Cell && chart_type_length > 1) || (i1 == 2 && native_candle_position == Footprint_Types.candle_position.After_Second_Cell && chart_type_length > 2))
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + cell_w, summary_left_relation_y), new SharpDX.Vector2(cell_x + cell_w, tmp_cluster_y), grid_color_NT73, 1, gridStyle);
                                                        }
                                                    }

                                                    if (Unfinished_Auctions)
                                                    {
                                                        // The applied flags are bits: 1 marks the ask side
                                                        // and 2 the bid side; the ask fill wins when both
                                                        // are set, and it is drawn only on cells that show
                                                        // candle borders.
                                                        if ((Is_UnfinishedAuction_Applied() & 1) == 1 && show_candle_border_on_cell)
                                                        {
                                                            RenderTarget.FillRectangle(new SharpDX.RectangleF(cell_x, max_cluster_y, cell_w, tmp_cluster_y - max_cluster_y), unfinishedBrushAsk);
                                                        }
                                                        else if ((Is_UnfinishedAuction_Applied() & 2) == 2 && show_candle_border_on_cell)
                                                        {
                                                            RenderTarget.FillRectangle(new SharpDX.RectangleF(cell_x, max_cluster_y, cell_w, tmp_cluster_y - max_cluster_y), unfinishedBrushBid);
                                                        }
                                                    }

                                                    // Solid border: a top line on the top row, a bottom
                                                    // line on the bottom row, the left edge of the first
                                                    // cell and the right edge of the last cell form a
                                                    // box around the candle.
                                                    if (GroupPriceValue(price) == GroupPriceValue(cluster_max) && border_lines)
                                                    {
                                                        RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, max_cluster_y), new SharpDX.Vector2(cell_x + cell_w, max_cluster_y), cell_candle_stroke_color_NT73, 1);
                                                    }

                                                    if (GroupPriceValue(price) == GroupPriceValue(cluster_min) && border_lines)
                                                    {
                                                        /* Bottom horizontal line */
                                                        RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, tmp_cluster_y), new SharpDX.Vector2(cell_x + cell_w, tmp_cluster_y), cell_candle_stroke_color_NT73, 1);
                                                        if (i1 == 1)
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, summary_left_relation_y), new SharpDX.Vector2(cell_x, tmp_cluster_y), cell_candle_stroke_color_NT73, 1);
                                                        }
                                                        if (i1 == chart_type_length)
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + cell_w, summary_left_relation_y), new SharpDX.Vector2(cell_x + cell_w, tmp_cluster_y), cell_candle_stroke_color_NT73, 1);
                                                        }
                                                    }

                                                    // Pass 0 only records bullish imbalances in
                                                    // done_poc, keyed by group; the stored flag tells
                                                    // pass 1 to use the alternative brush. When
                                                    // Alternative_Imbalance is on, its bit decides the
                                                    // direction. Nothing is recorded in CalculateMode.
                                                    if (Is_Imbalance_Applied() != 0 && Normal_Imbalance || Is_Alternative_Imbalance_Applied() != 0 && Alternative_Imbalance)
                                                    {
                                                        bool ib_is_bull = (Is_Imbalance_Applied() & 1) == 1;
                                                        if (Alternative_Imbalance) { ib_is_bull = (Is_Alternative_Imbalance_Applied() & 1) == 1; }
                                                        if (!CalculateMode && ib_is_bull)
                                                        {
                                                            done_poc[GroupPriceValue(price)] = (Is_Alternative_Imbalance_Applied() & 1) == 1;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (Unfinished_Auctions)
                                                    {
                                                        // In pass 1 an unfinished-auction row makes the
                                                        // value visible in the indicator display modes.
                                                        if ((Is_UnfinishedAuction_Applied() & 1) == 1 || (Is_UnfinishedAuction_Applied() & 2) == 2)
                                                        {
                                                            bool_value = bool_value || (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.indicator_only);
                                                        }
                                                    }

                                                    // Profile bar outlines are drawn in pass 1, so they
                                                    // stay above all pass-0 fills.
                                                    if (Profile_Border_Lines)
                                                    {
                                                        if (drawSelection && x_max_size > 0 && this_max > 0 && Math.Abs(bar_width) >= 1)
                                                        {
                                                            RenderTarget.DrawRectangle(new SharpDX.RectangleF(bar_x, max_cluster_y, bar_width, tmp_cluster_y - max_cluster_y), cell_profile_stroke_color_NT73, 1);
                                                        }
                                                    }

                                                    // price_tmp is the tick just below this row, which
                                                    // at a group boundary is in the next row down. So,
                                                    // outside CalculateMode and except in bid columns, a
                                                    // row gets an ask-coloured frame when the row below
                                                    // it was recorded as a bullish imbalance in pass 0.
                                                    int poc_search = (CalculateMode || !done_poc.ContainsKey(GroupPriceValue(price_tmp)) || cell_value == Footprint_Types.cell_values.bid_left || cell_value == Footprint_Types.cell_values.bid_right) ? 0 : 1;
                                                    bool doing_POC = poc_search != 0;
                                                    bool poc_black_cells = false;
                                                    // Uses the non-short-circuit |, but the result
                                                    // equals an or: enter when an imbalance applies to
                                                    // this row or the row below flagged one.
                                                    if ((Is_Imbalance_Applied() != 0 && Normal_Imbalance || Is_Alternative_Imbalance_Applied() != 0 && Alternative_Imbalance) | doing_POC)
                                                    {
                                                        bool ib_is_bull = (Is_Imbalance_Applied() & 1) == 1;
                                                        var ib_color = ib_is_bull ? imbalanceBrushAsk : imbalanceBrushBid;
                                                        if (Is_Alternative_Imbalance_Applied() != 0 && Alternative_Imbalance)
                                                        {
                                                            ib_is_bull = (Is_Alternative_Imbalance_Applied() & 1) == 1;
                                                            ib_color = ib_is_bull ? alternativeImbalanceBrushAsk : alternativeImbalanceBrushBid;
                                                        }
                                                        float y_imb_top = max_cluster_y;
                                                        float y_imb_bottom = tmp_cluster_y;
                                                        // The frame coming from the row below is always
                                                        // bullish. It uses the alternative ask brush when
                                                        // that row was recorded with the alternative flag,
                                                        // otherwise the normal ask brush.
                                                        if (doing_POC)
                                                        {
                                                            ib_is_bull = true;
                                                            ib_color = done_poc[GroupPriceValue(price_tmp)] ? alternativeImbalanceBrushAsk : imbalanceBrushAsk;
                                                        }

                                                        // A row's own bullish imbalance is not framed on
                                                        // non-bid cells (outside CalculateMode); it only
                                                        // shows on the row above through done_poc. Bearish
                                                        // imbalances are framed on their own row.
                                                        if (!CalculateMode && ib_is_bull && cell_value != Footprint_Types.cell_values.bid_left && cell_value != Footprint_Types.cell_values.bid_right && !doing_POC)
                                                        {
                                                            poc_black_cells = true;
                                                        }

                                                        // Triangle leg length is a third of the row height
                                                        // or the cell width, each minus 5 px, whichever is
                                                        // smaller, and at least 1; a 20 px row and a 60 px
                                                        // cell give 5 px.
                                                        float one_pix_triangle = Math.Min((y_imb_bottom - y_imb_top - 5) / 3, (cell_w - 5) / 3);
                                                        if (one_pix_triangle < 1) { one_pix_triangle = 1; }
                                                        if (show_left || show_right || show_candle_border_on_cell)
                                                        {
                                                            bool triangle_left_top = false;
                                                            bool triangle_left_bottom = false;
                                                            bool triangle_right_top = false;
                                                            bool triangle_right_bottom = false;
                                                            bool line_left = false;
                                                            bool line_top = false;
                                                            bool line_bottom = false;
                                                            bool line_right = false;
                                                            // Bullish frames go on any column that is not a bid
                                                            // column, and bearish frames on any column that is
                                                            // not an ask column.
                                                            bool cell_on_imbalance_side = (cell_value != Footprint_Types.cell_values.bid_left && cell_value != Footprint_Types.cell_values.bid_right) && ib_is_bull || (cell_value != Footprint_Types.cell_values.ask_left && cell_value != Footprint_Types.cell_values.ask_right) && !ib_is_bull;

                                                            // First cell: left, top and bottom lines. The right
                                                            // line and the triangle are added when the second
                                                            // cell shows the opposite side, when this is the
                                                            // last cell, or when the right edge is shown.
                                                            // Bullish rows get a bottom-right triangle and
                                                            // bearish rows a top-right one; CalculateMode marks
                                                            // both.
                                                            if (i1 == 1 && show_candle_border_on_cell)
                                                            {
                                                                if (show_right) { line_right = true; }
                                                                line_left = true;
                                                                if (cell_on_imbalance_side)
                                                                {
                                                                    if (ib_is_bull && (cell2_value == Footprint_Types.cell_values.bid_left || cell2_value == Footprint_Types.cell_values.bid_right) || !ib_is_bull && (cell2_value == Footprint_Types.cell_values.ask_left || cell2_value == Footprint_Types.cell_values.ask_right) || i1 == chart_type_length || show_right)
                                                                    {
                                                                        line_right = true;
                                                                        if (ib_is_bull) { triangle_right_bottom = true; }
                                                                        else { triangle_right_top = true; }
                                                                        if (CalculateMode) { triangle_right_top = true; triangle_right_bottom = true; }
                                                                    }
                                                                }
                                                                line_top = true;
                                                                line_bottom = true;
                                                            }
                                                            // Second cell: the triangle goes on the left when
                                                            // the first cell is the opposite column, otherwise
                                                            // on the right when the third cell is the opposite
                                                            // column, this is the last cell, or the right edge
                                                            // is shown.
                                                            if (i1 == 2 && show_candle_border_on_cell)
                                                            {
                                                                if (show_left) { line_left = true; }
                                                                if (show_right) { line_right = true; }
                                                                if (cell_on_imbalance_side)
                                                                {
                                                                    if (ib_is_bull && (cell1_value == Footprint_Types.cell_values.bid_left || cell1_value == Footprint_Types.cell_values.bid_right) || !ib_is_bull && (cell1_value == Footprint_Types.cell_values.ask_left || cell1_value == Footprint_Types.cell_values.ask_right))
                                                                    {
                                                                        line_left = true;
                                                                        if (ib_is_bull) { triangle_left_bottom = true; }
                                                                        else { triangle_left_top = true; }
                                                                        if (CalculateMode) { triangle_left_top = true; triangle_left_bottom = true; }
                                                                    }
                                                                    else if (ib_is_bull && (cell3_value == Footprint_Types.cell_values.bid_left || cell3_value == Footprint_Types.cell_values.bid_right) || !ib_is_bull && (cell3_value == Footprint_Types.cell_values.ask_left || cell3_value == Footprint_Types.cell_values.ask_right) || i1 == chart_type_length || show_right)
                                                                    {
                                                                        line_right = true;
                                                                        if (ib_is_bull) { triangle_right_bottom = true; }
                                                                        else { triangle_right_top = true; }
                                                                        if (CalculateMode) { triangle_right_top = true; triangle_right_bottom = true; }
                                                                    }
                                                                }
                                                                line_top = true;
                                                                line_bottom = true;
                                                            }
                                                            // Third cell: all four lines; the triangle goes on
                                                            // the left when the second cell is the opposite
                                                            // column, otherwise on the right.
                                                            if (i1 == 3 && show_candle_border_on_cell)
                                                            {
                                                                if (show_left) { line_left = true; }
                                                                line_top = true;
                                                                line_bottom = true;
                                                                line_right = true;
                                                                if (cell_on_imbalance_side)
                                                                {
                                                                    if (ib_is_bull && (cell2_value == Footprint_Types.cell_values.bid_left || cell2_value == Footprint_Types.cell_values.bid_right) || !ib_is_bull && (cell2_value == Footprint_Types.cell_values.ask_left || cell2_value == Footprint_Types.cell_values.ask_right))
                                                                    {
                                                                        line_left = true;
                                                                        if (ib_is_bull) { triangle_left_bottom = true; }
                                                                        else { triangle_left_top = true; }
                                                                        if (CalculateMode) { triangle_left_top = true; triangle_left_bottom = true; }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (ib_is_bull) { triangle_right_bottom = true; }
                                                                        else { triangle_right_top = true; }
                                                                        if (CalculateMode) { triangle_right_top = true; triangle_right_bottom = true; }
                                                                    }
                                                                }
                                                            }
                                                            // The last configured cell always closes the frame
                                                            // on its right.
                                                            if (i1 == chart_type_length)
                                                            {
                                                                line_right = true;
                                                            }
                                                            // Each frame side is two 1 px lines inset by about
                                                            // 0.5 and 2.5 px. Draw_Imbalance_Lines adds the
                                                            // middle line at 1.5 px, turning the double line
                                                            // into a solid band. Insets shrink to 0 where no
                                                            // side line meets, so the top and bottom lines run
                                                            // to the cell edge.
                                                            if (!poc_black_cells && cell_on_imbalance_side)
                                                            {
                                                                if (line_left)
                                                                {
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + 0.5f, y_imb_top + 1), new SharpDX.Vector2(cell_x + 0.5f, y_imb_bottom - 1), ib_color, 1);
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + 2.5f, y_imb_top + 3), new SharpDX.Vector2(cell_x + 2.5f, y_imb_bottom - 3), ib_color, 1);
                                                                    if (Draw_Imbalance_Lines)
                                                                        RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + 1.5f, y_imb_top + 2), new SharpDX.Vector2(cell_x + 1.5f, y_imb_bottom - 2), ib_color, 1);
                                                                }
                                                                if (line_top)
                                                                {
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (line_left ? 0.5f : 0f), y_imb_top + 1), new SharpDX.Vector2(cell_x + cell_w - (line_right ? 1f : 0f), y_imb_top + 1), ib_color, 1);
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (line_left ? 2.5f : 0f), y_imb_top + 3), new SharpDX.Vector2(cell_x + cell_w - (line_right ? 3f : 0f), y_imb_top + 3), ib_color, 1);
                                                                    if (Draw_Imbalance_Lines)
                                                                        RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (line_left ? 1.5f : 0f), y_imb_top + 2), new SharpDX.Vector2(cell_x + cell_w - (line_right ? 2f : 0f), y_imb_top + 2), ib_color, 1);
                                                                    // A framed top line makes the row's value visible in
                                                                    // the indicator display modes.
                                                                    bool_value = bool_value || (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.indicator_only);
                                                                }
                                                                if (line_bottom)
                                                                {
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (line_left ? 0.5f : 0f), y_imb_bottom - 1), new SharpDX.Vector2(cell_x + cell_w - (line_right ? 1f : 0f), y_imb_bottom - 1), ib_color, 1);
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (line_left ? 2.5f : 0f), y_imb_bottom - 3), new SharpDX.Vector2(cell_x + cell_w - (line_right ? 3f : 0f), y_imb_bottom - 3), ib_color, 1);
                                                                    if (Draw_Imbalance_Lines)
                                                                        RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (line_left ? 1.5f : 0f), y_imb_bottom - 2), new SharpDX.Vector2(cell_x + cell_w - (line_right ? 2f : 0f), y_imb_bottom - 2), ib_color, 1);
                                                                }
                                                                if (line_right)
                                                                {
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + cell_w - 1, y_imb_top + 1), new SharpDX.Vector2(cell_x + cell_w - 1, y_imb_bottom - 1), ib_color, 1);
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + cell_w - 3, y_imb_top + 3), new SharpDX.Vector2(cell_x + cell_w - 3, y_imb_bottom - 3), ib_color, 1);
                                                                    if (Draw_Imbalance_Lines)
                                                                        RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + cell_w - 2, y_imb_top + 2), new SharpDX.Vector2(cell_x + cell_w - 2, y_imb_bottom - 2), ib_color, 1);
                                                                }
                                                                // Left triangles are right-angled at the inner
                                                                // corner with legs of one_pix_triangle. When both
                                                                // corners are set they form one closed figure
                                                                // through both corners. The sink and geometry are
                                                                // disposed right after filling.
                                                                if (triangle_left_top || triangle_left_bottom)
                                                                {
                                                                    var left_geometry = new SharpDX.Direct2D1.PathGeometry(NinjaTrader.Core.Globals.D2DFactory);
                                                                    var left_sink = left_geometry.Open();
                                                                    if (triangle_left_top)
                                                                    {
                                                                        left_sink.BeginFigure(new SharpDX.Vector2(cell_x + 2.5f, y_imb_top + 3), SharpDX.Direct2D1.FigureBegin.Filled);
                                                                        left_sink.AddLine(new SharpDX.Vector2(cell_x + 2.5f + one_pix_triangle, y_imb_top + 3));
                                                                        left_sink.AddLine(new SharpDX.Vector2(cell_x + 2.5f, y_imb_top + 3 + one_pix_triangle));
                                                                    }
                                                                    if (triangle_left_bottom)
                                                                    {
                                                                        if (!triangle_left_top)
                                                                            left_sink.BeginFigure(new SharpDX.Vector2(cell_x + 2.5f, y_imb_bottom - 3 - one_pix_triangle), SharpDX.Direct2D1.FigureBegin.Filled);
                                                                        else
                                                                            left_sink.AddLine(new SharpDX.Vector2(cell_x + 2.5f, y_imb_bottom - 3 - one_pix_triangle));
                                                                        left_sink.AddLine(new SharpDX.Vector2(cell_x + 2.5f + one_pix_triangle, y_imb_bottom - 3));
                                                                        left_sink.AddLine(new SharpDX.Vector2(cell_x + 2.5f, y_imb_bottom - 3));
                                                                    }
                                                                    left_sink.EndFigure(SharpDX.Direct2D1.FigureEnd.Closed);
                                                                    left_sink.Close();
                                                                    RenderTarget.FillGeometry(left_geometry, ib_color);
                                                                    left_sink.Dispose();
                                                                    left_geometry.Dispose();
                                                                }
                                                                if (triangle_right_top || triangle_right_bottom)
                                                                {
                                                                    var right_geometry = new SharpDX.Direct2D1.PathGeometry(NinjaTrader.Core.Globals.D2DFactory);
                                                                    var right_sink = right_geometry.Open();
                                                                    if (triangle_right_top)
                                                                    {
                                                                        right_sink.BeginFigure(new SharpDX.Vector2(cell_x + cell_w - 3, y_imb_top + 3), SharpDX.Direct2D1.FigureBegin.Filled);
                                                                        right_sink.AddLine(new SharpDX.Vector2(cell_x + cell_w - 3 - one_pix_triangle, y_imb_top + 3));
                                                                        right_sink.AddLine(new SharpDX.Vector2(cell_x + cell_w - 3, y_imb_top + 3 + one_pix_triangle));
                                                                    }
                                                                    if (triangle_right_bottom)
                                                                    {
                                                                        if (!triangle_right_top)
                                                                            right_sink.BeginFigure(new SharpDX.Vector2(cell_x + cell_w - 3, y_imb_bottom - 3 - one_pix_triangle), SharpDX.Direct2D1.FigureBegin.Filled);
                                                                        else
                                                                            right_sink.AddLine(new SharpDX.Vector2(cell_x + cell_w - 3, y_imb_bottom - 3 - one_pix_triangle));
                                                                        right_sink.AddLine(new SharpDX.Vector2(cell_x + cell_w - 3 - one_pix_triangle, y_imb_bottom - 3));
                                                                        right_sink.AddLine(new SharpDX.Vector2(cell_x + cell_w - 3, y_imb_bottom - 3));
                                                                    }
                                                                    right_sink.EndFigure(SharpDX.Direct2D1.FigureEnd.Closed);
                                                                    right_sink.Close();
                                                                    RenderTarget.FillGeometry(right_geometry, ib_color);
                                                                    right_sink.Dispose();
                                                                    right_geometry.Dispose();
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Custom candle body: the open row sets its bottom
                                                    // edge for a rising candle and its top edge for a
                                                    // falling one, and the close row the opposite, so
                                                    // the body covers both rows fully. If the open or
                                                    // close row is not among this candle's clusters, its
                                                    // y stays 0.
                                                    if (custom_candle_enabled)
                                                    {
                                                        float add_width = -1;
                                                        float add_height = 0.5f;
                                                        float Thickness = 3;

                                                        // Native positioning moves the side lines half a
                                                        // pixel right of the left edge and 1.5 px left of
                                                        // the right edge.
                                                        if (native_candle_position == Footprint_Types.candle_position.Native)
                                                        {
                                                            add_height = -1.5f;
                                                            add_width = 0.5f;
                                                            Thickness = 3;
                                                        }

                                                        if (GroupPriceValue(price) == GroupPriceValue(CANDLES[_ct].open))
                                                        {
                                                            x_candle_open = CANDLES[_ct].open > CANDLES[_ct].close ? max_cluster_y : tmp_cluster_y;
                                                        }
                                                        if (GroupPriceValue(price) == GroupPriceValue(CANDLES[_ct].close))
                                                        {
                                                            x_candle_close = CANDLES[_ct].open > CANDLES[_ct].close ? tmp_cluster_y : max_cluster_y;
                                                        }
                                                        if (GroupPriceValue(price) == GroupPriceValue(cluster_min))
                                                        {
                                                            float _open = x_candle_open < x_candle_close ? x_candle_open : x_candle_close;
                                                            float _close = x_candle_open < x_candle_close ? x_candle_close : x_candle_open;
                                                            SharpDX.Direct2D1.Brush _candle;

                                                            // Bull colour when the close edge is at or above the
                                                            // open edge on screen (smaller y); bear colour
                                                            // otherwise.
                                                            _candle = x_candle_close <= x_candle_open ? cell_candle_bull_color_NT73 : cell_candle_bear_color_NT73;

                                                            // Once the bottom row is reached, the body is drawn
                                                            // as 3 px vertical lines on the cell edges this cell
                                                            // owns, plus horizontal lines at the body's top and
                                                            // bottom when the cell carries the candle borders.
                                                            if (show_left)
                                                                RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + add_width, _open - Thickness + 1), new SharpDX.Vector2(cell_x + add_width, _close + 1), _candle, Thickness);
                                                            if (show_right)
                                                                RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + cell_w + add_height, _open - Thickness + 1), new SharpDX.Vector2(cell_x + cell_w + add_height, _close + 1), _candle, Thickness);
                                                            if (show_candle_border_on_cell)
                                                            {
                                                                if (!show_left)
                                                                {
                                                                    add_width = 0f;
                                                                }
                                                                if (!show_right)
                                                                {
                                                                    add_height = 0;
                                                                }
                                                                RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + add_width, _open - Thickness + 2), new SharpDX.Vector2(cell_x + cell_w + add_height, _open - Thickness + 2), _candle, Thickness);
                                                                RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + add_width, _close + 0), new SharpDX.Vector2(cell_x + cell_w + add_height, _close + 0), _candle, Thickness);
                                                            }
                                                            // Inner cells with only a right edge also draw lines
                                                            // at their left edge from the body up to the top row
                                                            // and down to the bottom row, when there is space.
                                                            if (!show_left && show_right && i1 > 1 && i1 <= chart_type_length)
                                                            {
                                                                if (_open - Thickness > summary_left_relation_y)
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, _open - Thickness), new SharpDX.Vector2(cell_x, summary_left_relation_y), _candle, Thickness);
                                                                if (_close + 2 < tmp_cluster_y)
                                                                    RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, _close + 2), new SharpDX.Vector2(cell_x, tmp_cluster_y), _candle, Thickness);
                                                            }
                                                        }
                                                    }

                                                    /* Max.POC */
                                                    if (ShowPOC && cluster_volume == CANDLES[_ct].max_volume_size)
                                                    {
                                                        // POC row: its volume equals the candle's largest
                                                        // row volume. The row becomes visible in indicator
                                                        // modes; when Imbalance_Highlight_OnPOC is set, an
                                                        // imbalance on the row switches the fill colour.
                                                        // With POC_DoubleLines the outer line uses the fill
                                                        // colour too, otherwise the stroke colour.
                                                        bool_value = bool_value || (ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high || ValuesToShow == Footprint_Types.ValueToShow.indicator_only);
                                                        var draw_poc_color = POC_fill_NT73;
                                                        if (Imbalance_Highlight_OnPOC)
                                                        {
                                                            if (Is_Imbalance_Applied() != 0 && Normal_Imbalance) { draw_poc_color = imbalanceColor_NT73; }
                                                            if (Is_Alternative_Imbalance_Applied() != 0 && Alternative_Imbalance) { draw_poc_color = alternativeImbalanceColor_NT73; }
                                                        }
                                                        if (show_left)
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + 0.5f, max_cluster_y + 1), new SharpDX.Vector2(cell_x + 1, tmp_cluster_y - 1), POC_DoubleLines ? draw_poc_color : POC_stroke_NT73, 1);
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + 2, max_cluster_y + 1), new SharpDX.Vector2(cell_x + 2, tmp_cluster_y - 1), draw_poc_color, 2);
                                                        }
                                                        if (show_right)
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + cell_w - 1, max_cluster_y + 1), new SharpDX.Vector2(cell_x + cell_w - 1, tmp_cluster_y - 1), POC_DoubleLines ? draw_poc_color : POC_stroke_NT73, 1);
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + cell_w - 3, max_cluster_y + 1), new SharpDX.Vector2(cell_x + cell_w - 3, tmp_cluster_y - 1), draw_poc_color, 2);
                                                        }
                                                        if (show_candle_border_on_cell)
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (show_left ? 0.5f : 0f), max_cluster_y + 1), new SharpDX.Vector2(cell_x + cell_w - (show_right ? 1 : 0), max_cluster_y + 1), POC_DoubleLines ? draw_poc_color : POC_stroke_NT73, 1);
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (show_left ? 2 : 0), max_cluster_y + 2), new SharpDX.Vector2(cell_x + cell_w - (show_right ? 2 : 0), max_cluster_y + 2), draw_poc_color, 1);
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (show_left ? 0.5f : 0f), tmp_cluster_y - 1), new SharpDX.Vector2(cell_x + cell_w - (show_right ? 1 : 0), tmp_cluster_y - 1), POC_DoubleLines ? draw_poc_color : POC_stroke_NT73, 1);
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x + (show_left ? 2 : 0), tmp_cluster_y - 2), new SharpDX.Vector2(cell_x + cell_w - (show_right ? 2 : 0), tmp_cluster_y - 2), draw_poc_color, 1);
                                                        }
                                                    }

                                                    // Value-area high is a 3 px dotted line at the top
                                                    // of its row and value-area low one at the bottom of
                                                    // its row, drawn only on cells that carry candle
                                                    // borders.
                                                    if (Show_VAH_VAL && show_candle_border_on_cell)
                                                    {
                                                        if (GroupPriceValue(price) == GroupPriceValue(CANDLES[_ct].vah_price))
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, max_cluster_y + 0), new SharpDX.Vector2(cell_x + cell_w, max_cluster_y + 0), vahValColor_NT73, 3, gridStyle);
                                                        }
                                                        if (GroupPriceValue(price) == GroupPriceValue(CANDLES[_ct].val_price))
                                                        {
                                                            RenderTarget.DrawLine(new SharpDX.Vector2(cell_x, tmp_cluster_y - 1.5f), new SharpDX.Vector2(cell_x + cell_w, tmp_cluster_y - 1.5f), vahValColor_NT73, 3, gridStyle);
                                                        }
                                                    }

                                                    // Text is drawn when the cell has a font size,
                                                    // non-empty text and visibility. Padding is a third
                                                    // of the size (plus 2 on the right), e.g. size 9
                                                    // gives 3 and 5. Leading text keeps only 1 px on the
                                                    // right, trailing text only 1 px on the left, and
                                                    // centred text has none.
                                                    if (Current_MinFontSize > 0 && text_to_draw.Length > 0 && bool_value)
                                                    {
                                                        font = font_1;
                                                        if (font_bold)
                                                        {
                                                            font = font_;
                                                        }
                                                        float shift_left = Current_MinFontSize / 3;
                                                        float shift_right = Current_MinFontSize / 3 + 2;
                                                        if (cell_alignment == TextAlignment.Leading)
                                                        {
                                                            shift_right = 1;
                                                        }
                                                        if (cell_alignment == TextAlignment.Trailing)
                                                        {
                                                            shift_left = 1;
                                                        }
                                                        if (cell_alignment == TextAlignment.Center)
                                                        {
                                                            shift_left = 0;
                                                            shift_right = 0;
                                                        }
                                                        font.TextAlignment = cell_alignment;
                                                        // Split cells draw absolute ask and bid values in
                                                        // two halves, each half the cell width minus 3 px.
                                                        if (cell_value == Footprint_Types.cell_values.ask_x_bid)
                                                        {
                                                            RenderTarget.DrawText(Math.Abs(cluster_ask).ToString(), font, new SharpDX.RectangleF(cell_x + shift_left, max_cluster_y, cell_w / 2 - 3, tmp_cluster_y - max_cluster_y - 1), cell_font_color_NT73);
                                                            RenderTarget.DrawText(Math.Abs(cluster_bid).ToString(), font, new SharpDX.RectangleF(cell_x + shift_left + cell_w / 2, max_cluster_y, cell_w / 2 - 3, tmp_cluster_y - max_cluster_y - 1), cell_font_color_NT73);
                                                        }
                                                        else if (cell_value == Footprint_Types.cell_values.bid_x_ask)
                                                        {
                                                            RenderTarget.DrawText(Math.Abs(cluster_bid).ToString(), font, new SharpDX.RectangleF(cell_x + shift_left, max_cluster_y, cell_w / 2 - 3, tmp_cluster_y - max_cluster_y - 1), cell_font_color_NT73);
                                                            RenderTarget.DrawText(Math.Abs(cluster_ask).ToString(), font, new SharpDX.RectangleF(cell_x + shift_left + cell_w / 2, max_cluster_y, cell_w / 2 - 3, tmp_cluster_y - max_cluster_y - 1), cell_font_color_NT73);
                                                        }
                                                        else
                                                        {
                                                            RenderTarget.DrawText(text_to_draw.ToString(), font, new SharpDX.RectangleF(cell_x + shift_left, max_cluster_y, cell_w - shift_right, tmp_cluster_y - max_cluster_y - 1), cell_font_color_NT73);
                                                        }
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }

                                    // The height of this row becomes the step for the next one,
                                    // and the totals move into the previous-row values that
                                    // Indicators_Initialize receives for the next row.
                                    pix = chartScale.GetYByValue((double)(GroupPriceValue(price) * EvraLor_TickSize - y_min_cl)) - chartScale.GetYByValue((double)(GroupPriceValue(price) * EvraLor_TickSize));
                                    prev_cluster_ask = cluster_ask;
                                    prev_cluster_bid = cluster_bid;
                                    cluster_ask = 0;
                                    cluster_bid = 0;
                                }
                                // Steps one tick down; group boundaries, not ticks, decide when a
                                // row is drawn.
                                price -= EvraLor_TickSize;
                            }
                        }

                        /*  Summary panels above and below the candle, and at the top and bottom of the chart */
                        try
                        {
                            // Panel anchors: the chart-top panels start at y 0 and the
                            // chart-bottom panels at the panel height minus 14 px and one panel
                            // height. The candle panels start size_in_px_from_candle above the top
                            // row and below the bottom row.
                            float summary_top_relation_y = 0;
                            float summary_bottom_relation_y = (float)ChartPanel.ActualHeight - 14 - max_height_summary_cell;
                            float _summary_bottom_relation_y = tmp_cluster_y + size_in_px_from_candle;
                            float _summary_top_relation_y = summary_left_relation_y - size_in_px_from_candle - max_height_summary_cell;

                            float max_width_summary_cell = max_height_summary_cell;

                            // In actual-size mode the candle panels take the height of the
                            // candle's last row and use the cell text fonts, aligned to the right.
                            if (Summary_AboveBelow_ActualSize)
                            {
                                max_width_summary_cell = pix;
                                _summary_top_relation_y = summary_left_relation_y - size_in_px_from_candle - pix;
                                font_1.TextAlignment = TextAlignment.Trailing;
                                font_.TextAlignment = TextAlignment.Trailing;
                            }

                            // Candle panels span from the first cell to the end of the last
                            // configured cell.
                            float summary_x_start = x1_start;
                            float summary_x_end = x1_end;
                            if (cell2_value != 0) summary_x_end = x2_end;
                            if (cell3_value != 0) summary_x_end = x3_end;

                            // Chart-top and chart-bottom panels take the bar's pixel width from
                            // the candle's start; for the Left candle position they are
                            // right-aligned to the end of the cells instead.
                            x1 = (int)x1_start;
                            x2 = x1 + chartControl.GetXByTime(_et) - chartControl.GetXByTime(_st);
                            if (native_candle_position == Footprint_Types.candle_position.Left)
                            {
                                x2 = (int)summary_x_end;
                                x1 = x2 - (chartControl.GetXByTime(_et) - chartControl.GetXByTime(_st)) - 1;
                            }

                            /* Current summary panel */
                            int _volume = 0;
                            // Each indicator is described by a zero base, this candle's value and
                            // a threshold of TopPercent of the largest total; a max total volume
                            // of 5000 at 80 gives 4000.
                            int _xvolume = (int)CANDLES[_ct].total_volume;
                            int _txvolume = (int)(1d * max_total_volume_size * TopPercent / 100d);
                            var _vcolorfill = Workspace.PanelVolumeBG;
                            var _vcolorfillMAX = Workspace.PanelVolumeMaxBG;
                            var _vcolorborder = Workspace.PanelVolumeColor;

                            int _delta = 0;
                            int _xdelta = (int)CANDLES[_ct].total_delta;
                            int _txdelta = (int)(1d * max_total_delta_size * TopPercent / 100d);
                            var _dcolorfill = CANDLES[_ct].total_delta < 0 ? Workspace.PanelDeltaNegBG : Workspace.PanelDeltaPosBG;
                            var _dcolorfillMAX = CANDLES[_ct].total_delta < 0 ? Workspace.PanelDeltaNegMaxBG : Workspace.PanelDeltaPosMaxBG;
                            var _dcolorborder = CANDLES[_ct].total_delta < 0 ? Workspace.PanelDeltaNegativeColor : Workspace.PanelDeltaPositiveColor;

                            // Cumulative delta colour comes from find_gradient_color over 0 to
                            // half the cumulative range, e.g. a max of 3000 and a min of -1000
                            // give 2000. Its threshold is the candle's own absolute value plus 1.
                            int _cumtxdelta = (max_total_cumdelta_size - min_total_cumdelta_size) / 2;
                            var _cumdcolor = find_gradient_color(Workspace.PanelCumDeltaBG, Workspace.PanelCumDeltaMaxBG, 0, _cumtxdelta, (int)CANDLES[_ct].total_cumdelta);
                            int _cumdeltamin = 0;
                            int _cumxdeltamin = (int)CANDLES[_ct].total_cumdelta;
                            int _cumtxdeltamin = (int)Math.Abs(CANDLES[_ct].total_cumdelta) + 1;
                            var _cumdeltamincolorfill = _cumdcolor;
                            var _cumdeltamincolorfillmax = _cumdcolor;
                            var _cumdeltamincolorborder = CANDLES[_ct].total_cumdelta < 0 ? Workspace.PanelDeltaNegativeColor : Workspace.PanelDeltaPositiveColor;

                            int _mindelta = 0;
                            int _xmindelta = (int)CANDLES[_ct].min_delta;
                            int _txmindelta = (int)(1d * max_total_delta_size * TopPercent / 100d);
                            var _mindcolorfill = Workspace.PanelMinDeltaBG;
                            var _mindcolorfillmax = Workspace.PanelMinDeltaMaxBG;
                            var _mindcolorborder = Workspace.PanelDeltaNegativeColor;

                            int _maxdelta = 0;
                            int _xmaxdelta = (int)CANDLES[_ct].max_delta;
                            int _txmaxdelta = (int)(1d * max_total_delta_size * TopPercent / 100d);
                            var _maxdcolorfill = Workspace.PanelMaxDeltaBG;
                            var _maxdcolorfillmax = Workspace.PanelMaxDeltaMaxBG;
                            var _maxdcolorborder = Workspace.PanelDeltaPositiveColor;

                            int _deltav = 0;
                            // Delta per volume is |TopPercent * delta / volume| rounded, with a
                            // fixed threshold of 90; TopPercent 100, delta -150 and volume 600
                            // give 25.
                            int _xdeltav = (int)Math.Round((double)Math.Abs(TopPercent * CANDLES[_ct].total_delta / CANDLES[_ct].total_volume));
                            int _txdeltav = 90;
                            var _dvcolorfill = Workspace.PanelDeltaVBG;
                            var _dvcolorfillmax = Workspace.PanelDeltaVMaxBG;
                            var _dvcolorborder = CANDLES[_ct].total_delta < 0 ? Workspace.PanelDeltaNegativeColor : Workspace.PanelDeltaPositiveColor;

                            int _min_ask = 0;
                            int _max_ask = 0;
                            int _ask_s = 0;
                            uint _colorfill = 0;
                            uint _colorfillmax = 0;
                            uint _colorborder = 0;
                            // Above-candle panels are drawn in reverse list order, each one higher
                            // than the last, so the first list entry ends up on top and the list
                            // reads top to bottom.
                            foreach (var summary_indicator_above in Enumerable.Reverse(Summary_Indicators_AboveCandle))
                            {
                                if (summary_indicator_above == Footprint_Types.FootPrint_Summary_Indicator.Volume)
                                {
                                    _min_ask = _volume;
                                    _max_ask = _xvolume;
                                    _ask_s = _txvolume;
                                    _colorfill = _vcolorfill;
                                    _colorfillmax = _vcolorfillMAX;
                                    _colorborder = _vcolorborder;
                                }
                                if (summary_indicator_above == Footprint_Types.FootPrint_Summary_Indicator.Delta)
                                {
                                    _min_ask = _delta;
                                    _max_ask = _xdelta;
                                    _ask_s = _txdelta;
                                    _colorfill = _dcolorfill;
                                    _colorfillmax = _dcolorfillMAX;
                                    _colorborder = _dcolorborder;
                                }
                                if (summary_indicator_above == Footprint_Types.FootPrint_Summary_Indicator.CumDelta)
                                {
                                    _min_ask = _cumdeltamin;
                                    _max_ask = _cumxdeltamin;
                                    _ask_s = _cumtxdeltamin;
                                    _colorfill = _cumdeltamincolorfill;
                                    _colorfillmax = _cumdeltamincolorfillmax;
                                    _colorborder = _cumdeltamincolorborder;
                                }
                                if (summary_indicator_above == Footprint_Types.FootPrint_Summary_Indicator.MinDelta)
                                {
                                    _min_ask = _mindelta;
                                    _max_ask = _xmindelta;
                                    _ask_s = _txmindelta;
                                    _colorfill = _mindcolorfill;
                                    _colorfillmax = _mindcolorfillmax;
                                    _colorborder = _mindcolorborder;
                                }
                                if (summary_indicator_above == Footprint_Types.FootPrint_Summary_Indicator.MaxDelta)
                                {
                                    _min_ask = _maxdelta;
                                    _max_ask = _xmaxdelta;
                                    _ask_s = _txmaxdelta;
                                    _colorfill = _maxdcolorfill;
                                    _colorfillmax = _maxdcolorfillmax;
                                    _colorborder = _maxdcolorborder;
                                }
                                if (summary_indicator_above == Footprint_Types.FootPrint_Summary_Indicator.Delta_V)
                                {
                                    _min_ask = _deltav;
                                    _max_ask = _xdeltav;
                                    _ask_s = _txdeltav;
                                    _colorfill = _dvcolorfill;
                                    _colorfillmax = _dvcolorfillmax;
                                    _colorborder = _dvcolorborder;
                                }

                                // Candle panels are drawn only when the font chosen by the mode
                                // has a positive size, but their position still advances, so the
                                // slots of the stack stay in place.
                                if (summary_label_size > 0 && Summary_AboveBelow_ActualSize == false || Current_MinFontSize > 0 && Summary_AboveBelow_ActualSize == true)
                                {
                                    Display_Summary_Panel(summary_indicator_above.Name(), _min_ask, _max_ask, _ask_s, _colorfill, _colorfillmax, summary_x_start, _summary_top_relation_y, summary_x_end - summary_x_start, max_width_summary_cell, _colorborder, cell_background_color_NT73, cell_font_color_NT73, cell_stroke_NT73, Summary_AboveBelow_ActualSize == true ? font_ : font_IndicatorContent, Summary_AboveBelow_ActualSize == true ? font_1 : font_summary, Summary_AboveBelow_ActualSize == true ? Current_MinFontSize : summary_label_size, false);
                                }
                                _summary_top_relation_y -= max_width_summary_cell;
                            }

                            // Below-candle panels follow the list order, each one further down.
                            foreach (var summary_indicator_below in Summary_Indicators_BelowCandle)
                            {
                                if (summary_indicator_below == Footprint_Types.FootPrint_Summary_Indicator.Volume)
                                {
                                    _min_ask = _volume;
                                    _max_ask = _xvolume;
                                    _ask_s = _txvolume;
                                    _colorfill = _vcolorfill;
                                    _colorfillmax = _vcolorfillMAX;
                                    _colorborder = _vcolorborder;
                                }
                                if (summary_indicator_below == Footprint_Types.FootPrint_Summary_Indicator.Delta)
                                {
                                    _min_ask = _delta;
                                    _max_ask = _xdelta;
                                    _ask_s = _txdelta;
                                    _colorfill = _dcolorfill;
                                    _colorfillmax = _dcolorfillMAX;
                                    _colorborder = _dcolorborder;
                                }
                                if (summary_indicator_below == Footprint_Types.FootPrint_Summary_Indicator.CumDelta)
                                {
                                    _min_ask = _cumdeltamin;
                                    _max_ask = _cumxdeltamin;
                                    _ask_s = _cumtxdeltamin;
                                    _colorfill = _cumdeltamincolorfill;
                                    _colorfillmax = _cumdeltamincolorfillmax;
                                    _colorborder = _cumdeltamincolorborder;
                                }
                                if (summary_indicator_below == Footprint_Types.FootPrint_Summary_Indicator.MinDelta)
                                {
                                    _min_ask = _mindelta;
                                    _max_ask = _xmindelta;
                                    _ask_s = _txmindelta;
                                    _colorfill = _mindcolorfill;
                                    _colorfillmax = _mindcolorfillmax;
                                    _colorborder = _mindcolorborder;
                                }
                                if (summary_indicator_below == Footprint_Types.FootPrint_Summary_Indicator.MaxDelta)
                                {
                                    _min_ask = _maxdelta;
                                    _max_ask = _xmaxdelta;
                                    _ask_s = _txmaxdelta;
                                    _colorfill = _maxdcolorfill;
                                    _colorfillmax = _maxdcolorfillmax;
                                    _colorborder = _maxdcolorborder;
                                }
                                if (summary_indicator_below == Footprint_Types.FootPrint_Summary_Indicator.Delta_V)
                                {
                                    _min_ask = _deltav;
                                    _max_ask = _xdeltav;
                                    _ask_s = _txdeltav;
                                    _colorfill = _dvcolorfill;
                                    _colorfillmax = _dvcolorfillmax;
                                    _colorborder = _dvcolorborder;
                                }

                                if (summary_label_size > 0 && Summary_AboveBelow_ActualSize == false || Current_MinFontSize > 0 && Summary_AboveBelow_ActualSize == true)
                                {
                                    Display_Summary_Panel(summary_indicator_below.Name(), _min_ask, _max_ask, _ask_s, _colorfill, _colorfillmax, summary_x_start, _summary_bottom_relation_y, summary_x_end - summary_x_start, max_width_summary_cell, _colorborder, cell_background_color_NT73, cell_font_color_NT73, cell_stroke_NT73, Summary_AboveBelow_ActualSize == true ? font_ : font_IndicatorContent, Summary_AboveBelow_ActualSize == true ? font_1 : font_summary, Summary_AboveBelow_ActualSize == true ? Current_MinFontSize : summary_label_size, false);
                                }
                                _summary_bottom_relation_y += max_width_summary_cell;
                            }

                            // Chart-top panels stack downward from the top of the chart in list
                            // order.
                            foreach (var summary_indicator_top in Summary_Indicators_Top)
                            {
                                if (summary_indicator_top == Footprint_Types.FootPrint_Summary_Indicator.Volume)
                                {
                                    _min_ask = _volume;
                                    _max_ask = _xvolume;
                                    _ask_s = _txvolume;
                                    _colorfill = _vcolorfill;
                                    _colorfillmax = _vcolorfillMAX;
                                    _colorborder = _vcolorborder;
                                }
                                if (summary_indicator_top == Footprint_Types.FootPrint_Summary_Indicator.Delta)
                                {
                                    _min_ask = _delta;
                                    _max_ask = _xdelta;
                                    _ask_s = _txdelta;
                                    _colorfill = _dcolorfill;
                                    _colorfillmax = _dcolorfillMAX;
                                    _colorborder = _dcolorborder;
                                }
                                if (summary_indicator_top == Footprint_Types.FootPrint_Summary_Indicator.CumDelta)
                                {
                                    _min_ask = _cumdeltamin;
                                    _max_ask = _cumxdeltamin;
                                    _ask_s = _cumtxdeltamin;
                                    _colorfill = _cumdeltamincolorfill;
                                    _colorfillmax = _cumdeltamincolorfillmax;
                                    _colorborder = _cumdeltamincolorborder;
                                }
                                if (summary_indicator_top == Footprint_Types.FootPrint_Summary_Indicator.MinDelta)
                                {
                                    _min_ask = _mindelta;
                                    _max_ask = _xmindelta;
                                    _ask_s = _txmindelta;
                                    _colorfill = _mindcolorfill;
                                    _colorfillmax = _mindcolorfillmax;
                                    _colorborder = _mindcolorborder;
                                }
                                if (summary_indicator_top == Footprint_Types.FootPrint_Summary_Indicator.MaxDelta)
                                {
                                    _min_ask = _maxdelta;
                                    _max_ask = _xmaxdelta;
                                    _ask_s = _txmaxdelta;
                                    _colorfill = _maxdcolorfill;
                                    _colorfillmax = _maxdcolorfillmax;
                                    _colorborder = _maxdcolorborder;
                                }
                                if (summary_indicator_top == Footprint_Types.FootPrint_Summary_Indicator.Delta_V)
                                {
                                    _min_ask = _deltav;
                                    _max_ask = _xdeltav;
                                    _ask_s = _txdeltav;
                                    _colorfill = _dvcolorfill;
                                    _colorfillmax = _dvcolorfillmax;
                                    _colorborder = _dvcolorborder;
                                }

                                Display_Summary_Panel(summary_indicator_top.Name(), _min_ask, _max_ask, _ask_s, _colorfill, _colorfillmax, x1, summary_top_relation_y, x2 - x1, max_height_summary_cell, _colorborder, cell_background_color_NT73, cell_font_color_NT73, cell_stroke_NT73, font_IndicatorContent, font_summary, summary_label_size, Legend_TopBottom);
                                summary_top_relation_y += max_height_summary_cell;
                            }
                            // Chart-bottom panels are drawn in reverse order, stacking upward, so
                            // the list again reads top to bottom.
                            foreach (var summary_indicator_bottom in Enumerable.Reverse(Summary_Indicators_Bottom))
                            {
                                if (summary_indicator_bottom == Footprint_Types.FootPrint_Summary_Indicator.Volume)
                                {
                                    _min_ask = _volume;
                                    _max_ask = _xvolume;
                                    _ask_s = _txvolume;
                                    _colorfill = _vcolorfill;
                                    _colorfillmax = _vcolorfillMAX;
                                    _colorborder = _vcolorborder;
                                }
                                if (summary_indicator_bottom == Footprint_Types.FootPrint_Summary_Indicator.Delta)
                                {
                                    _min_ask = _delta;
                                    _max_ask = _xdelta;
                                    _ask_s = _txdelta;
                                    _colorfill = _dcolorfill;
                                    _colorfillmax = _dcolorfillMAX;
                                    _colorborder = _dcolorborder;
                                }
                                if (summary_indicator_bottom == Footprint_Types.FootPrint_Summary_Indicator.CumDelta)
                                {
                                    _min_ask = _cumdeltamin;
                                    _max_ask = _cumxdeltamin;
                                    _ask_s = _cumtxdeltamin;
                                    _colorfill = _cumdeltamincolorfill;
                                    _colorfillmax = _cumdeltamincolorfillmax;
                                    _colorborder = _cumdeltamincolorborder;
                                }
                                if (summary_indicator_bottom == Footprint_Types.FootPrint_Summary_Indicator.MinDelta)
                                {
                                    _min_ask = _mindelta;
                                    _max_ask = _xmindelta;
                                    _ask_s = _txmindelta;
                                    _colorfill = _mindcolorfill;
                                    _colorfillmax = _mindcolorfillmax;
                                    _colorborder = _mindcolorborder;
                                }
                                if (summary_indicator_bottom == Footprint_Types.FootPrint_Summary_Indicator.MaxDelta)
                                {
                                    _min_ask = _maxdelta;
                                    _max_ask = _xmaxdelta;
                                    _ask_s = _txmaxdelta;
                                    _colorfill = _maxdcolorfill;
                                    _colorfillmax = _maxdcolorfillmax;
                                    _colorborder = _maxdcolorborder;
                                }
                                if (summary_indicator_bottom == Footprint_Types.FootPrint_Summary_Indicator.Delta_V)
                                {
                                    _min_ask = _deltav;
                                    _max_ask = _xdeltav;
                                    _ask_s = _txdeltav;
                                    _colorfill = _dvcolorfill;
                                    _colorfillmax = _dvcolorfillmax;
                                    _colorborder = _dvcolorborder;
                                }

                                Display_Summary_Panel(summary_indicator_bottom.Name(), _min_ask, _max_ask, _ask_s, _colorfill, _colorfillmax, x1, summary_bottom_relation_y, x2 - x1, max_height_summary_cell, _colorborder, cell_background_color_NT73, cell_font_color_NT73, cell_stroke_NT73, font_IndicatorContent, font_summary, summary_label_size, Legend_TopBottom);
                                summary_bottom_relation_y -= max_height_summary_cell;
                            }

                            // Vertical limits between the top and bottom panel stacks, kept two
                            // row heights inside them; each drawn candle overwrites them, so the
                            // values of the last drawn candle remain.
                            Footprint_Last_Bar_Position_TopY = summary_top_relation_y + pix * 2;
                            Footprint_Last_Bar_Position_BottomY = summary_bottom_relation_y - pix * 2;
                        }
                        catch { }
                    }

                    // The text formats are disposed inside the lock, once all candles and panels
                    // are drawn.
                    font_.Dispose();
                    font_1.Dispose();
                    font_summary.Dispose();
                    font_IndicatorContent.Dispose();
                }
                // Releases every brush created for this frame, including the last pair rebuilt per
                // cell, and the grid stroke style.
                cell_background_color_NT73.Dispose();
                cell_font_color_NT73.Dispose();
                cell_candle_stroke_color_NT73.Dispose();
                grid_color_NT73.Dispose();
                cell_profile_stroke_color_NT73.Dispose();
                profile_border_brush.Dispose();
                profile_brush.Dispose();
                profile_brush_NT73.Dispose();
                cell_candle_bull_color_NT73.Dispose();
                cell_candle_bear_color_NT73.Dispose();
                POC_fill_NT73.Dispose();
                POC_stroke_NT73.Dispose();
                cell_stroke_NT73.Dispose();
                unfinishedBrushAsk.Dispose();
                unfinishedBrushBid.Dispose();
                imbalanceBrushAsk.Dispose();
                imbalanceBrushBid.Dispose();
                alternativeImbalanceBrushAsk.Dispose();
                alternativeImbalanceBrushBid.Dispose();
                mProfileOut.Dispose();
                mProfileIn.Dispose();
                imbalanceColor_NT73.Dispose();
                alternativeImbalanceColor_NT73.Dispose();
                vahValColor_NT73.Dispose();
                gridStyle.Dispose();
                // font only points at one of the formats already released, or is null when no text
                // was drawn; the try keeps either case from escaping.
                try
                {
                    font.Dispose();
                }
                catch { }

                #endregion
            }
            catch { }

            // The last-price label is updated even if the footprint drawing failed, except while
            // ModifyBasis is being dragged. The lock is held only to read the last close.
            if (Show_Last_Price && !ModifyBasis_Drag_Mode)
            {
                double lastPrice;
                lock (Receive_Object)
                {
                    if (CANDLES.Count == 0) return;
                    lastPrice = (double)CANDLES.Last().Value.close;
                }
                // The label line follows the shifted grid: a close of 4510.25 with ModifyBasis 8
                // and tick 0.25 sits at 4512.25. Its grid is offset 11 px up from that y.
                double linePrice = lastPrice + ModifyBasis * TickSize;
                // Formatted with the instrument's decimal count, a comma separator replaced by a
                // dot, and padded with spaces.
                string lastPriceString = "   " + lastPrice.ToString("F" + EvraLor_TickSize_DigitsAfterComa.ToString()).Replace(',', '.') + "  ";
                int y = chartScale.GetYByValue(linePrice);
                GUI_Chart_ModifyBasis_Grid.Margin = new System.Windows.Thickness(0, y - 11, 0, 0);
                GUI_Chart_CurrentPrice.Text = lastPriceString;
                // Ticks per pixel of the visible range: a 50-point range at tick 0.25 on an 800 px
                // panel gives 0.25.
                TicksPerPixel = chartScale.MaxMinusMin / TickSize / ChartPanel.ActualHeight;
            }
        }
    }
}
