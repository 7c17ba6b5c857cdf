/*
 * Turns text from a footprint feed into per-candle, per-price data and handles the chart controls
 * around it: tick-multiplier buttons, panel dragging with a synthesized Ctrl key, resizing, icon
 * hover images and teardown. GetData reads the shared Received_Data buffer under Receive_Object,
 * treats a message starting with "alert" as access denied, reads the header line and passes each
 * later line to ProcessFootprintLine. ProcessFootprintLine fills CLUSTERS, CANDLES and the
 * last-cluster dictionaries, then calls Recalculate_Max_Values for the candle. The tick-multiplier
 * handlers take the same lock, clear MaxValues and PrevDatas, and rebuild them for every stored
 * candle. DisposeGUI unhooks handlers and removes the added controls on the chart dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        #region Network and data methods

        /// <summary>
        /// Parses one buffered message and then decides whether to subscribe for more data. It
        /// returns at once when the buffer is empty. Otherwise the parse runs inside the
        /// Receive_Object lock, which the tick-multiplier handlers also take while they enumerate
        /// CANDLES. Parse errors are swallowed, so the buffer is still cleared at the end of the
        /// lock.
        /// </summary>
        protected async Task GetData()
        {
            if (Received_Data == "")
            {
                return;
            }

            string value = "";

            // The buffer is copied, parsed and cleared under one lock. Without it, a message
            // stored while parsing runs could be wiped by the clear that follows.
            lock (Receive_Object)
            {
                value = Received_Data;

                try
                {
                    // The first five characters are compared without regard to case. A message
                    // beginning with "alert" marks access as denied, and that flag then blocks the
                    // subscribe call further down.
                    if (value.Substring(0, 5).ToLower() == "alert")
                    {
                        got_access_denied = true;
                        if (Indicators_Window != null)
                        {
                            // The indicators window is only opened when it is not already visible,
                            // or when it does not exist yet (the else branch).
                            if (Indicators_Window.Visibility != Visibility.Visible)
                            {
                                try
                                {
                                    // Returning here leaves the whole method, still inside the
                                    // lock. Received_Data is not cleared and the subscribe and
                                    // refresh steps are skipped.
                                    if (ChartControl == null)
                                        return;
                                    // InvokeAsync queues the call on the chart's UI thread and
                                    // does not wait, so the window opens after this method has
                                    // moved on.
                                    ChartControl.Dispatcher.InvokeAsync(new Action(() => Open_Indicators_Window(0)));
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            try
                            {
                                if (ChartControl == null)
                                    return;
                                ChartControl.Dispatcher.InvokeAsync(new Action(() => Open_Indicators_Window(0)));
                            }
                            catch { }
                        }
                    }
                    else if (got_access_denied)
                    {
                        // The first normal message after a denial clears the flag and refreshes
                        // authorization once. Later messages skip this branch until another
                        // "alert" arrives.
                        got_access_denied = false;
                        RefreshAuthorization();
                    }

                    string[] lines = value.Split('\n');
                    int lines_count = lines.Count();

                    if (lines_count > 0)
                    {
                        try
                        {
                            // Header words are separated by spaces: the instrument at index 1, the
                            // tick size at index 2 and an optional "TMS" marker at index 3
                            // followed by an integer. For example, "Q ES 0.25 TMS 500" gives
                            // instrument ES, tick size 0.25 and TMS 500. A missing word throws,
                            // and the catch then skips the digit count and the GMT read.
                            string[] words = lines[0].TrimStart(' ').Split(' ');
                            EvraLor_Instrument = words[1];
                            EvraLor_TickSize = AddOns.EvraLorTools.ToDecimal(words[2]);

                            if (words[3] == "TMS")
                            {
                                TMS = Convert.ToInt32(words[4]);
                            }

                            string ts = EvraLor_TickSize.ToString();
                            // The count of decimal digits is the text after '.' or ',', so the
                            // separator of either culture works. For 0.25 the split gives "0" and
                            // "25", so the count is 2. For 1 nothing splits, the first part equals
                            // the whole string and the count is 0.
                            string[] dig = ts.Split(new char[] { '.', ',' });
                            EvraLor_TickSize_DigitsAfterComa = ((dig[0] != ts) ? dig[1].Length : 0);

                            // GMT is set only once per instance. It is the integer between the
                            // first '[' and the first ']' of the header, so "... [3]" gives 3. A
                            // '[' at position 0 is not accepted, because start must be greater
                            // than 0.
                            if (lines[0].Length > 5 && !GMT_SET)
                            {
                                int start = lines[0].IndexOf('[');
                                int end = lines[0].IndexOf(']');
                                if (start > 0 && end > 0)
                                {
                                    GMT = Convert.ToInt32(lines[0].Substring(start + 1, end - start - 1));
                                    GMT_SET = true;
                                }
                            }
                        }
                        catch { }
                    }

                    // Data lines are handled in arrival order. Later lines for the same candle or
                    // cluster merge into what earlier lines stored.
                    for (int current_line_number = 1;
                        current_line_number < lines_count && lines_count > 1; current_line_number++)
                    {
                        ProcessFootprintLine(lines[current_line_number]);
                    }
                }
                catch { }

                Received_Data = "";
            }

            // Runs outside the lock. CANDLES is read here without Receive_Object held.
            bool prefetch = false;

            // New data is requested while nothing is stored, or once the chart's newest bar has
            // reached the newest stored candle's time, so the feed is not asked again while it is
            // still ahead of the chart.
            if (CANDLES.Count == 0 || Bars.GetTime(Bars.Count - 1) >= CANDLES.Last().Key)
            {
                prefetch = true;
            }

            // The authorization icon is updated on every non-empty call, whether or not data is
            // requested.
            UpdateAuthorizationIcon();

            // A subscription is sent only for the remote feed, without a denial, and when prefetch
            // says the stored data does not reach past the chart.
            if (!UseLocalFeedData && !got_access_denied && prefetch)
            {
                AddOns.EvraLorTools.Footprint_Subscribe(evralor_client, EvraLor_Instrument);
            }

            // Repaints the chart so the parsed data shows right away.
            ForceRefresh();
        }

        /// <summary>
        /// Handles one '#'-separated data line. "*#time;...#levels" updates the last traded
        /// cluster. Any other line with at least three fields is a candle:
        /// "x#time;open;high;low;close;?;min_delta;max_delta#levels", where levels are
        /// "price:ask:bid" entries joined by ';'. Every exception is swallowed, so a malformed line
        /// is simply dropped.
        /// </summary>
        private void ProcessFootprintLine(string line)
        {
            decimal price;
            long ask, bid, volume, delta;
            DateTime candle_time = DateTime.MinValue;

            try
            {
                string[] lnwords = line.Split('#');
                int lnwords_count = lnwords.Count();

                if (lnwords[0] == "*") // last traded cluster message received
                {
                    try
                    {
                        // A last-cluster message needs exactly three fields. Other counts are
                        // ignored without error.
                        if (lnwords.Count() == 3)
                        {
                            string qw = lnwords[1].Split(';')[0];
                            // The time is the text before the first ';' of the second field,
                            // parsed with the invariant culture, so the local date format does not
                            // matter.
                            DateTime time = DateTime.ParseExact(qw, "yyyy.MM.dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                            // A newer time starts a new last cluster and empties all three
                            // dictionaries. An equal time merges into the current one, and an
                            // older time is dropped just below.
                            if (time > LastClusterTime)
                            {
                                LastClusterTime = time;
                                LastCluster.Clear();
                                LastClusterAskData.Clear();
                                LastClusterBidData.Clear();
                            }

                            if (time < LastClusterTime) // if the received message is older than our last cluster time, ignore the message
                            {
                                return;
                            }

                            string cluster_message = lnwords[2];
                            string[] price_values = cluster_message.Split(';');
                            int price_values_count = price_values.Count();

                            // One try block wraps this loop. An entry that fails to parse stops
                            // the rest of the message, but entries stored before it are kept.
                            for (int i = 0; i < price_values_count; i++)
                            {
                                string[] udata = price_values[i].Split(':');
                                if (udata.Count() == 3)
                                {
                                    price = AddOns.EvraLorTools.ToDecimal(udata[0]);
                                    ask = Convert.ToInt32(udata[1]);
                                    bid = Convert.ToInt32(udata[2]);

                                    if (!LastCluster.ContainsKey(price))
                                    {
                                        LastCluster.Add(price, true);
                                    }

                                    if (!LastClusterAskData.ContainsKey(price))
                                    {
                                        LastClusterAskData.Add(price, 0);
                                    }

                                    if (!LastClusterBidData.ContainsKey(price))
                                    {
                                        LastClusterBidData.Add(price, 0);
                                    }

                                    // For each price the largest ask and bid seen for this time
                                    // are kept, so repeated messages never lower a value. Ask 5
                                    // followed by ask 3 at the same price stays 5.
                                    if (LastClusterAskData[price] < ask)
                                    {
                                        LastClusterAskData[price] = ask;
                                    }

                                    if (LastClusterBidData[price] < bid)
                                    {
                                        LastClusterBidData[price] = bid;
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    return;
                }
                else if (lnwords_count >= 3) // candle and foorprint data for single candle
                {
                    string[] candleword = lnwords[1].Split(';');
                    candle_time = DateTime.MinValue;
                    // Every field starts at zero so that a partly parsed line still yields a
                    // usable candle.
                    Candle candle = new Candle
                    {
                        open = 0M,
                        close = 0M,
                        low = 0M,
                        high = 0M,
                        total_volume = 0,
                        total_delta = 0,
                        total_cumdelta = 0,
                        max_delta = 0,
                        min_delta = 0,
                        max_ask = 0,
                        max_bid = 0,
                        max_volume_size = 0,
                        max_delta_size = 0,
                        val_price = 0M,
                        vah_price = 0M
                    };
                    try
                    {
                        // Field 5 is not read. An empty field 6 means both deltas are 0; otherwise
                        // fields 6 and 7 are min and max delta. If the time parses but a later
                        // field fails, candle_time is already set, so the line goes on with the
                        // fields parsed so far.
                        candle_time = DateTime.ParseExact(candleword[0], "yyyy.MM.dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                        candle.open = AddOns.EvraLorTools.ToDecimal(candleword[1]);
                        candle.high = AddOns.EvraLorTools.ToDecimal(candleword[2]);
                        candle.low = AddOns.EvraLorTools.ToDecimal(candleword[3]);
                        candle.close = AddOns.EvraLorTools.ToDecimal(candleword[4]);
                        if (candleword[6] == "")
                        {
                            candle.min_delta = 0;
                            candle.max_delta = 0;
                        }
                        else
                        {
                            candle.min_delta = Convert.ToInt32(candleword[6]);
                            candle.max_delta = Convert.ToInt32(candleword[7]);
                        }

                        // last_loaded moves only when every candle field parsed.
                        last_loaded = candle_time;
                    }
                    catch { }

                    // A time that failed to parse leaves MinValue, and the whole line is skipped.
                    if (candle_time == DateTime.MinValue)
                    {
                        return;
                    }

                    try
                    {
                        // Creates the price map the first time a candle time is seen. Later lines
                        // for that time reuse it.
                        if (!CLUSTERS.ContainsKey(candle_time))
                            CLUSTERS[candle_time] = new Dictionary<decimal, Cluster>();
                    }
                    catch { }

                    string cluster_message = lnwords[2];
                    string[] price_values = cluster_message.Split(';');
                    int price_values_count = price_values.Count();

                    for (int i = 0; i < price_values_count; i++)
                    {
                        string[] udata = price_values[i].Split(':');
                        if (udata.Count() == 3)
                        {
                            // Values are reset for each entry, so a failed parse leaves price at 0
                            // and the check below skips the entry.
                            price = 0M;
                            ask = 0;
                            bid = 0;
                            volume = 0;
                            delta = 0;

                            try
                            {
                                price = AddOns.EvraLorTools.ToDecimal(udata[0]);
                                ask = Convert.ToInt32(udata[1]);
                                bid = Convert.ToInt32(udata[2]);
                                // Volume is ask plus bid and delta is ask minus bid. For
                                // "4500.25:12:7" this gives volume 19 and delta 5.
                                volume = ask + bid;
                                delta = ask - bid;

                                // A stored level with more volume wins, so a level's volume never
                                // goes down. If 30 is stored and 19 arrives, 30 and its ask, bid
                                // and delta are kept.
                                if (CLUSTERS[candle_time].ContainsKey(price))
                                {
                                    if (CLUSTERS[candle_time][price].volume > volume)
                                    {
                                        ask = CLUSTERS[candle_time][price].ask;
                                        bid = CLUSTERS[candle_time][price].bid;
                                        volume = CLUSTERS[candle_time][price].volume;
                                        delta = CLUSTERS[candle_time][price].delta;
                                    }
                                }
                                else
                                {
                                    // A placeholder is added so the writes below always find the
                                    // key.
                                    CLUSTERS[candle_time][price] = new Cluster { ask = 0, bid = 0, delta = 0, volume = 0 };
                                }
                            }
                            catch { }

                            // A price of 0 means the entry did not parse, and such entries add
                            // nothing.
                            if (price != 0M)
                            {
                                CLUSTERS[candle_time][price].volume = volume;
                                CLUSTERS[candle_time][price].delta = delta;
                                CLUSTERS[candle_time][price].bid = bid;
                                CLUSTERS[candle_time][price].ask = ask;
                                // Candle totals are summed from this message's levels after the
                                // merge above, so they include stored values that outweighed the
                                // incoming ones.
                                candle.total_volume += volume;
                                candle.total_delta += delta;
                            }
                        }
                    }

                    // When merging into a stored candle, open is always replaced, high takes the
                    // max and low the min. Close, totals and deltas are replaced only when the new
                    // total volume is at least the stored one: stored 100 with incoming 120 is
                    // replaced, stored 100 with incoming 90 is kept.
                    if (CANDLES.ContainsKey(candle_time))
                    {
                        CANDLES[candle_time].open = candle.open;
                        CANDLES[candle_time].high = Math.Max(CANDLES[candle_time].high, candle.high);
                        CANDLES[candle_time].low = Math.Min(CANDLES[candle_time].low, candle.low);
                        if (CANDLES[candle_time].total_volume <= candle.total_volume)
                        {
                            CANDLES[candle_time].close = candle.close;
                            CANDLES[candle_time].total_volume = candle.total_volume;
                            CANDLES[candle_time].total_delta = candle.total_delta; ;
                            CANDLES[candle_time].min_delta = candle.min_delta; ;
                            CANDLES[candle_time].max_delta = candle.max_delta; ;
                        }
                    }
                    else
                    {
                        CANDLES[candle_time] = candle;
                    }

                    // Per-candle maxima must be rebuilt after any change to the candle's levels or
                    // totals.
                    Recalculate_Max_Values(candle_time);
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes the toolbar items, canvas buttons and overlays this indicator added. It does
        /// nothing when chartWindow is null, and the work runs on the chart dispatcher because
        /// these are UI elements. Handlers are unhooked in a first try block and controls removed
        /// in a second, so a failure while unhooking still lets removal run. After GUI_Toolbar_Grid
        /// is set to null, a later call returns at the grid check.
        /// </summary>
        private void DisposeGUI()
        {
            if (chartWindow == null)
                return;

            ChartControl.Dispatcher.InvokeAsync(new Action(() =>
            {
                if (GUI_Toolbar_Grid == null)
                    return;

                try
                {
                    GUI_Toolbar_CD_icon.MouseEnter -= CD_Logo_Icon_MouseEnter;
                    GUI_Toolbar_CD_icon.MouseLeave -= CD_Logo_Icon_MouseLeave;
                    GUI_Toolbar_ChartType_ComboBox.SelectionChanged -= ChartType_SelectionChanged;
                    GUI_Toolbar_Summary_icon.MouseEnter -= GUI_Toolbar_Summary_MouseEnter;
                    GUI_Toolbar_Summary_icon.MouseLeave -= GUI_Toolbar_Summary_MouseLeave;
                    GUI_Toolbar_Profile_icon.MouseEnter -= GUI_Toolbar_Profile_MouseEnter;
                    GUI_Toolbar_Profile_icon.MouseLeave -= GUI_Toolbar_Profile_MouseLeave;
                    GUI_Toolbar_Indicators_icon.MouseEnter -= GUI_Toolbar_Indicators_MouseEnter;
                    GUI_Toolbar_Indicators_icon.MouseLeave -= GUI_Toolbar_Indicators_MouseLeave;
                    GUI_Toolbar_Expand_icon.MouseEnter -= GUI_Toolbar_Expand_MouseEnter;
                    GUI_Toolbar_Expand_icon.MouseLeave -= GUI_Toolbar_Expand_MouseLeave;
                    GUI_Toolbar_Shrink_icon.MouseEnter -= GUI_Toolbar_Shrink_MouseEnter;
                    GUI_Toolbar_Shrink_icon.MouseLeave -= GUI_Toolbar_Shrink_MouseLeave;
                    GUI_Toolbar_Shrink_icon.MouseLeftButtonUp -= TickMultiplier_Increase;
                    GUI_Toolbar_Expand_icon.MouseLeftButtonUp -= TickMultiplier_Decrease;
                    GUI_Toolbar_CD_icon.MouseLeftButtonUp -= GUI_Toolbar_CDIcon_Click;
                    GUI_Toolbar_Profile_icon.MouseLeftButtonUp -= GUI_Toolbar_VAPoc_Click;
                    GUI_Toolbar_Summary_icon.MouseLeftButtonUp -= GUI_Toolbar_Summary_Click;
                    GUI_Toolbar_Indicators_icon.MouseLeftButtonUp -= GUI_Toolbar_Imbalance_Click;

                    GUI_Chart_AutoMode.MouseEnter -= GUI_Chart_AutoMode_MouseEnter;
                    GUI_Chart_AutoMode.MouseLeave -= GUI_Chart_AutoMode_MouseLeave;
                    GUI_Chart_AutoMode.MouseLeftButtonUp -= GUI_Chart_AutoMode_Click;
                    GUI_Chart_ModifyBasis.MouseEnter -= GUI_Chart_ModifyBasis_MouseEnter;
                    GUI_Chart_ModifyBasis.MouseLeave -= GUI_Chart_ModifyBasis_MouseLeave;
                    GUI_Chart_ModifyBasis.MouseLeftButtonDown -= GUI_Chart_ModifyBasis_MouseDown;
                    GUI_Chart_ModifyBasis.MouseLeftButtonUp -= GUI_Chart_ModifyBasis_MouseUp;
                    GUI_Chart_CurrentPrice.MouseEnter -= GUI_Chart_CurrentPrice_MouseEnter;
                    GUI_Chart_CurrentPrice.MouseLeave -= GUI_Chart_ModifyBasis_MouseLeave;
                }
                catch { }

                // Each control is removed from its parent and its field set to null. The hover
                // handlers check for null, so they do nothing after this runs. A throw part way
                // through stops the removals that follow it.
                try
                {
                    GUI_Toolbar_Grid.Children.Remove(GUI_Separator1);
                    GUI_Separator1 = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Toolbar_CD_icon);
                    GUI_Toolbar_CD_icon = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Toolbar_ChartType_ComboBox);
                    GUI_Toolbar_ChartType_ComboBox = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Toolbar_Summary_icon);
                    GUI_Toolbar_Summary_icon = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Toolbar_Indicators_icon);
                    GUI_Toolbar_Indicators_icon = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Toolbar_Profile_icon);
                    GUI_Toolbar_Profile_icon = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_TickSeparator);
                    GUI_TickSeparator = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Toolbar_Expand_icon);
                    GUI_Toolbar_Expand_icon = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Toolbar_TickMultiplier_Label);
                    GUI_Toolbar_TickMultiplier_Label = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Toolbar_Shrink_icon);
                    GUI_Toolbar_Shrink_icon = null;
                    GUI_Toolbar_Grid.Children.Remove(GUI_Separator2);
                    GUI_Separator2 = null;
                    // The toolbar grid leaves the window's main menu only after its children are
                    // removed.
                    chartWindow.MainMenu.Remove(GUI_Toolbar_Grid);

                    GUI_Toolbar_Grid = null;

                    CTRLButton.SelectionChanged -= DisableSelection;
                    WIDTHFITButton.SelectionChanged -= DisableSelection;
                    HEIGHTFITButton.SelectionChanged -= DisableSelection;
                    WIDTHFITMINUSButton.SelectionChanged -= DisableSelection;
                    HEIGHTFITMINUSButton.SelectionChanged -= DisableSelection;
                    FONTPLUSButton.SelectionChanged -= DisableSelection;
                    FONTMINUSButton.SelectionChanged -= DisableSelection;
                    MAXVALUESessionButton.SelectionChanged -= DisableSelection;
                    MAXVALUE2SessionsButton.SelectionChanged -= DisableSelection;
                    CHARTSessionButton.SelectionChanged -= DisableSelection;
                    ProfileSessionButton.SelectionChanged -= DisableSelection;
                    ValuesToShowButton.SelectionChanged -= DisableSelection;

                    CTRLButton.PreviewMouseLeftButtonDown -= CtrlButtonClicked;
                    WIDTHFITButton.PreviewMouseLeftButtonDown -= WIDTHFITButtonClicked;
                    HEIGHTFITButton.PreviewMouseLeftButtonDown -= HEIGHTFITButtonClicked;
                    WIDTHFITMINUSButton.PreviewMouseLeftButtonDown -= WIDTHFITMINUSButtonClicked;
                    HEIGHTFITMINUSButton.PreviewMouseLeftButtonDown -= HEIGHTFITMINUSButtonClicked;
                    FONTPLUSButton.PreviewMouseLeftButtonDown -= FontAddSizeIncreaseClicked;
                    FONTMINUSButton.PreviewMouseLeftButtonDown -= FontAddSizeDecreaseClicked;
                    ProfileSessionButton.PreviewMouseLeftButtonDown -= ProfileSessionButtonClicked;
                    MAXVALUESessionButton.PreviewMouseLeftButtonDown -= CurrentSessionClicked;
                    MAXVALUE2SessionsButton.PreviewMouseLeftButtonDown -= PrevSessionClicked;
                    CHARTSessionButton.PreviewMouseLeftButtonDown -= LoadedChartClicked;
                    ValuesToShowButton.PreviewMouseLeftButtonDown -= ValuesToShowButtonClicked;

                    ChartCanvas.Children.Remove(CanvasLine);
                    CanvasLine = null;
                    ChartCanvas.Children.Remove(CanvasLabel);
                    CanvasLabel = null;
                    ChartCanvas.Children.Remove(CTRLButton);
                    CTRLButton = null;
                    ChartCanvas.Children.Remove(WIDTHFITButton);
                    WIDTHFITButton = null;
                    ChartCanvas.Children.Remove(HEIGHTFITButton);
                    HEIGHTFITButton = null;
                    ChartCanvas.Children.Remove(WIDTHFITMINUSButton);
                    WIDTHFITMINUSButton = null;
                    ChartCanvas.Children.Remove(HEIGHTFITMINUSButton);
                    HEIGHTFITMINUSButton = null;
                    ChartCanvas.Children.Remove(FONTPLUSButton);
                    FONTPLUSButton = null;
                    ChartCanvas.Children.Remove(FONTMINUSButton);
                    FONTMINUSButton = null;
                    ChartCanvas.Children.Remove(MAXVALUESessionButton);
                    MAXVALUESessionButton = null;
                    ChartCanvas.Children.Remove(MAXVALUE2SessionsButton);
                    MAXVALUE2SessionsButton = null;
                    ChartCanvas.Children.Remove(CHARTSessionButton);
                    CHARTSessionButton = null;
                    ChartCanvas.Children.Remove(ProfileSessionButton);
                    ProfileSessionButton = null;
                    ChartCanvas.Children.Remove(ValuesToShowButton);
                    ValuesToShowButton = null;

                    UserControlCollection.Remove(GUI_Chart_AutoMode);
                    GUI_Chart_AutoMode = null;

                    GUI_Chart_ModifyBasis_Grid.Children.Remove(GUI_Chart_ModifyBasis_Border);
                    GUI_Chart_ModifyBasis_Border = null;
                    GUI_Chart_ModifyBasis_Grid.Children.Remove(GUI_Chart_CurrentPrice);
                    GUI_Chart_CurrentPrice = null;
                    GUI_Chart_ModifyBasis_Grid.Children.Remove(GUI_Chart_ModifyBasis);
                    GUI_Chart_ModifyBasis = null;

                    UserControlCollection.Remove(GUI_Chart_ModifyBasis_Grid);
                    GUI_Chart_ModifyBasis_Grid = null;

                    UserControlCollection.Remove(ChartCanvas);
                    ChartCanvas = null;
                }
                catch { }
            }));
        }

        /// <summary>
        /// Wired to the shrink icon's click, as unhooked in DisposeGUI. Below TickMultiplier_x_10
        /// the step is 1, and from there on it is 10. With a threshold of 10, 9 goes to 10 and 10
        /// goes to 20. The 1000 check is made before stepping.
        /// </summary>
        private void TickMultiplier_Increase(object sender, RoutedEventArgs rea)
        {
            if (ChartTickMultiplier < 1000)
            {
                if (ChartTickMultiplier < TickMultiplier_x_10)
                {
                    ChartTickMultiplier = ChartTickMultiplier + 1;
                }
                else
                {
                    ChartTickMultiplier = ChartTickMultiplier + 10;
                }

                GUI_Toolbar_TickMultiplier_Label.Content = "Tick x " + ChartTickMultiplier;
                // CANDLES is also written by GetData under this lock. Cached maxima depend on the
                // multiplier, so they are cleared and rebuilt for every stored candle.
                lock (Receive_Object)
                {
                    MaxValues.Clear();
                    PrevDatas.Clear();

                    foreach (var candle in CANDLES) // prefetched candles
                    {
                        Recalculate_Max_Values(candle.Key);
                    }
                }
            }

            // The chart is refreshed even when the multiplier was already at its bound.
            ForceRefresh();
        }

        /// <summary>
        /// Wired to the expand icon's click. Above TickMultiplier_x_10 the step is 10, and at or
        /// below it the step is 1. With a threshold of 10, 20 goes to 10, 10 goes to 9 and 15 goes
        /// to 5. The clamp keeps the value at least 1 when a step of 10 would go lower.
        /// </summary>
        private void TickMultiplier_Decrease(object sender, RoutedEventArgs rea)
        {
            if (ChartTickMultiplier > 1)
            {
                if (ChartTickMultiplier > TickMultiplier_x_10)
                {
                    ChartTickMultiplier = ChartTickMultiplier - 10;
                }
                else
                {
                    ChartTickMultiplier = ChartTickMultiplier - 1;
                }

                if (ChartTickMultiplier < 1)
                {
                    ChartTickMultiplier = 1;
                }

                GUI_Toolbar_TickMultiplier_Label.Content = "Tick x " + ChartTickMultiplier;
                // Same rebuild as in the increase handler, for the same reason.
                lock (Receive_Object)
                {
                    MaxValues.Clear();
                    PrevDatas.Clear();

                    foreach (var candle in CANDLES) // prefetched candles
                    {
                        Recalculate_Max_Values(candle.Key);
                    }
                }
            }

            ForceRefresh();
        }

        /// <summary>
        /// Any press on the panel turns off automatic placement of the footprint controls at the
        /// last bar and shows the auto-mode button, so the user can turn it back on.
        /// </summary>
        private void PanelMove_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reset the auto positioning mode for Control Move
            if (Footprint_Conrols_Last_Bar_Position)
            {
                Footprint_Conrols_Last_Bar_Position = false;
                GUI_Chart_AutoMode.Visibility = Visibility.Visible;
            }

            if (Emulate_CTRL_pressdown == false)
                return;

            // Passes when the changed button's state equals the left button's state, as on a left
            // press.
            if (e.ButtonState == e.LeftButton)
            {
                NinjaTrader.Gui.Chart.ChartPanel panel_control0 = ChartPanel;

                if (panel_control0 == null)
                    return;

                var mpose_x = System.Windows.Input.Mouse.GetPosition(panel_control0).X;
                var mpose_y = System.Windows.Input.Mouse.GetPosition(panel_control0).Y;

                // The click point is kept for other handlers, relative to the panel.
                GUI_Clicked_Coords.X = mpose_x;
                GUI_Clicked_Coords.Y = mpose_y;

                // keybd_event synthesizes a Control key press, but only inside the panel's W by H
                // area. The chart then sees a Ctrl-held drag.
                if (mpose_x < panel_control0.W && mpose_y < panel_control0.H)
                {
                    keybd_event(VK_CONTROL, 0x9D, 0, 0);
                }
            }
        }

        /// <summary>
        /// Releases the synthesized Control key when the pointer leaves, so it is not left held
        /// outside the panel.
        /// </summary>
        private void PanelMove_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Emulate_CTRL_pressdown == false)
                return;

            keybd_event(VK_CONTROL, 0x9D, KEYEVENTF_KEYUP, 0);
        }

        /// <summary>
        /// On re-entry the Control key follows the left button: pressed means key down, otherwise
        /// key up. This way a drag that left and came back keeps working.
        /// </summary>
        private void PanelMove_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Emulate_CTRL_pressdown == false)
                return;

            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                keybd_event(VK_CONTROL, 0x9D, 0, 0);
            }
            else
            {
                keybd_event(VK_CONTROL, 0x9D, KEYEVENTF_KEYUP, 0);
            }
        }

        /// <summary>
        /// A basis drag takes precedence. The release goes to its handler and the Control key is
        /// not released here.
        /// </summary>
        private void PanelMove_MouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ModifyBasis_Drag_Mode)
            {
                GUI_Chart_ModifyBasis_MouseUp(sender, e);
                return;
            }

            if (Emulate_CTRL_pressdown == false)
                return;

            keybd_event(VK_CONTROL, 0x9D, KEYEVENTF_KEYUP, 0);
        }

        /// <summary>
        /// Keeps the overlay canvas 2 units wider than the panel and places its top so that its
        /// bottom lies 2 below the panel's bottom. For a 600 by 400 panel and a canvas 30 high, the
        /// width becomes 602 and the top margin 372. Writes happen only when a value differs, and
        /// the auto-mode button is placed 36 units in from the right edge.
        /// </summary>
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (ChartCanvas != null && ChartPanel != null)
            {
                if (ChartCanvas.Width != ChartPanel.ActualWidth + 2 || ChartCanvas.Margin.Top != ChartPanel.ActualHeight - ChartCanvas.ActualHeight + 2)
                {
                    ChartCanvas.Width = ChartPanel.ActualWidth + 2;
                    ChartCanvas.Margin = new Thickness(0, ChartPanel.ActualHeight - ChartCanvas.ActualHeight + 2, 0, 0);

                    CanvasLine.Width = ChartPanel.ActualWidth + 2;

                    GUI_Chart_AutoMode.Margin = new Thickness(ChartPanel.ActualWidth - 36, 36, 0, 0);
                }
            }
        }

        /// <summary>
        /// Hover handlers swap each icon between its hover and normal images. The null checks cover
        /// events that arrive after DisposeGUI has cleared the fields.
        /// </summary>
        private void CD_Logo_Icon_MouseEnter(object sender, EventArgs e)
        {
            if (GUI_Toolbar_CD_icon == null)
                return;

            GUI_Toolbar_CD_icon.Source = CD_icon_hover;
        }


        private void CD_Logo_Icon_MouseLeave(object sender, EventArgs e)
        {
            if (GUI_Toolbar_CD_icon == null)
                return;

            GUI_Toolbar_CD_icon.Source = CD_icon_normal;
        }

        /// <summary>
        /// Same swap for the summary icon: the hover image on enter, the normal image on leave.
        /// </summary>
        private void GUI_Toolbar_Summary_MouseEnter(object sender, EventArgs e)
        {
            if (GUI_Toolbar_Summary_icon == null)
                return;

            GUI_Toolbar_Summary_icon.Source = GUI_Summary_icon_hover;
        }

        private void GUI_Toolbar_Summary_MouseLeave(object sender, EventArgs e)
        {
            if (GUI_Toolbar_Summary_icon == null)
                return;

            GUI_Toolbar_Summary_icon.Source = GUI_Summary_icon_normal;
        }

        /// <summary>
        /// Same swap for the indicators icon.
        /// </summary>
        private void GUI_Toolbar_Indicators_MouseEnter(object sender, EventArgs e)
        {
            if (GUI_Toolbar_Indicators_icon == null)
                return;

            GUI_Toolbar_Indicators_icon.Source = GUI_Indicators_icon_hover;
        }

        private void GUI_Toolbar_Indicators_MouseLeave(object sender, EventArgs e)
        {
            if (GUI_Toolbar_Indicators_icon == null)
                return;

            GUI_Toolbar_Indicators_icon.Source = GUI_Indicators_icon_normal;
        }

        /// <summary>
        /// Same swap for the profile icon.
        /// </summary>
        private void GUI_Toolbar_Profile_MouseEnter(object sender, EventArgs e)
        {
            if (GUI_Toolbar_Profile_icon == null)
                return;

            GUI_Toolbar_Profile_icon.Source = GUI_Profile_icon_hover;
        }

        private void GUI_Toolbar_Profile_MouseLeave(object sender, EventArgs e)
        {
            if (GUI_Toolbar_Profile_icon == null)
                return;

            GUI_Toolbar_Profile_icon.Source = GUI_Profile_icon_normal;
        }

        /// <summary>
        /// Same swap for the expand icon. A click on this icon is handled separately by
        /// TickMultiplier_Decrease.
        /// </summary>
        private void GUI_Toolbar_Expand_MouseEnter(object sender, EventArgs e)
        {
            if (GUI_Toolbar_Expand_icon == null)
                return;

            GUI_Toolbar_Expand_icon.Source = GUI_Expand_icon_hover;
        }

        private void GUI_Toolbar_Expand_MouseLeave(object sender, EventArgs e)
        {
            if (GUI_Toolbar_Expand_icon == null)
                return;

            GUI_Toolbar_Expand_icon.Source = GUI_Expand_icon_normal;
        }
        #endregion Network and data methods
    }
}
