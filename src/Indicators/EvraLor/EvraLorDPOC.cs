/*
 * Plots a developing point of control with value-area high and low lines on the price panel, using
 * data fetched from a remote HTTP service, as three plots. A 250 ms timer drives everything: each
 * tick runs IndicatorBuild through TriggerCustomEvent. Every UpdateFreq seconds IndicatorBuild
 * starts SetData and Send_Query, whose continuation stores the reply and lets GetData parse it
 * into DPOC_Buffer under the Receive_Object lock. Each tick then maps the buffered periods' values
 * onto chart bars. A small WPF panel lets the user switch build period and count, toggle alerts,
 * open the authorizer or hide the panel, and each change clears plots and buffer through
 * DefaultValues so the next tick refetches. The panel's position is published as a hidden text
 * drawing so several such panels on one chart can avoid overlapping.
 */
#region Using declarations

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.Custom;
using ChartFutures = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures;
using IndicatorBuildPeriods = NinjaTrader.NinjaScript.AddOns.EvraLorTools.IndicatorBuildPeriods;
using EvraLor_Authorizer = NinjaTrader.NinjaScript.AddOns.EvraLorTools.EvraLor_Authorizer;

#endregion

// This namespace holds all indicators and is required. Do not change it.

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public class EvraLorDPOC : Indicator
    {
        private const string IndicatorName = "#DPOC";
        private const string PoweredByEvraLorCom = "    ";
        /// <summary>
        /// Seconds between fetches. IndicatorBuild pushes myUpdateTime this far ahead each time it
        /// starts a request, so with the 250 ms timer roughly one tick in sixty starts a fetch.
        /// </summary>
        private int UpdateFreq = 15;
        
        /// <summary>
        /// Earliest time of the next fetch. DefaultValues sets it to now, so the next timer tick
        /// requests data at once.
        /// </summary>
        private DateTime myUpdateTime = DateTime.MinValue;
        private DateTime last_loaded = DateTime.MinValue;
        /// <summary>
        /// Base width and height of the panel in pixels. Alert and access-denied states widen it by
        /// alert_panel_width, and these sizes are what the coordinates drawing publishes for other
        /// panels' placement.
        /// </summary>
        private const int panel_width = 325;
        private const int panel_height = 26;
        /// <summary>
        /// Sent unchanged as the mtgmt query parameter.
        /// </summary>
        private string NinjaTrader_GMT = "AUTO";
        /// <summary>
        /// Prefix of the hidden text drawing tag that holds panel coordinates; the full tag appends
        /// the client id. BuildGUI treats any other non-user text whose tag contains this prefix as
        /// another panel to avoid.
        /// </summary>
        private const string coordstag = "Coordinates_";

        /// <summary>
        /// Both tables are keyed by a bar's end time as a string. AlertTrigger holds a play counter
        /// starting at 1 and PlayAlert the time the sound last played; both entries are dropped
        /// when that bar stops touching any line.
        /// </summary>
        Hashtable AlertTrigger = new Hashtable();
        Hashtable PlayAlert = new Hashtable();

        /// <summary>
        /// Instrument code read from the first line of a reply. It stays empty until then and is
        /// reset to empty by DefaultValues.
        /// </summary>
        private string EvraLor_Instrument = "";

        private DateTime LoadMore_Time = DateTime.MinValue;
        /// <summary>
        /// True while Send_Query awaits the server. SetData returns early while it is set, unless
        /// asked to cancel earlier requests.
        /// </summary>
        private bool query_in_progress = false;

        /// <summary>
        /// Guards Received_Data and DPOC_Buffer. The fetch continuation writes them and
        /// IndicatorBuild reads them on the timer's custom event.
        /// </summary>
        private object Receive_Object = new object();
        private string Received_Data = "";

        /// <summary>
        /// How many bars ago IndicatorBuild starts when mapping values onto bars. It is reset to
        /// the full bar count whenever data is cleared so the whole chart is redrawn, and drops to
        /// 3 once a pass reaches the newest bars, so later passes repaint only the last three.
        /// </summary>
        private int last_counted_bar = 0;

        private string evralor_client = "CDPW0000";
        /// <summary>
        /// Starts true, so the first non-alert reply in GetData triggers one authorization refresh.
        /// Any reply beginning with alert sets it again.
        /// </summary>
        private bool got_access_denied = true;

        /// <summary>
        /// GMT offset parsed from the bracketed number in the first reply line. GMT_SET stops later
        /// replies from overwriting it.
        /// </summary>
        private int GMT;
        private bool GMT_SET;
        private bool ready_to_fetch;

        private int history_length;
        /// <summary>
        /// Amount_of_DPOCs is the count the user chose or Auto produced, limited by Max_DPOCs.
        /// Amount_of_DPOC is the count for the next request: it is copied from Amount_of_DPOCs on
        /// every reset and forced to 1 after a reply block ends with #end, so later fetches ask
        /// only for the newest period.
        /// </summary>
        private int Amount_of_DPOC;
        /// <summary>
        /// Upper bound on the count. MaxDPOC_Calculation computes it from the age of the first
        /// chart bar and the build period.
        /// </summary>
        private int Max_DPOCs;
        /// <summary>
        /// Extra pixels added to the panel width while the alert message or the access-denied strip
        /// is shown, 0 otherwise. It also shifts the countdown label to the right.
        /// </summary>
        private int alert_panel_width;

        /// <summary>
        /// Region drawing the user drags to define a custom build period; null whenever the period
        /// is not custom.
        /// </summary>
        private NinjaTrader.NinjaScript.DrawingTools.RegionHighlightX CustomLines;
        /// <summary>
        /// Hidden text drawing that holds this panel's left;top;width;height.
        /// </summary>
        private NinjaTrader.NinjaScript.DrawingTools.Text PanelCoords;

        private System.Windows.Controls.Canvas GUI_Panel;
        private System.Windows.Controls.Border GUI_Border;
        private System.Windows.Controls.Grid GUI_Grid;
        private System.Windows.Controls.Canvas Expiration_Canvas;
        private System.Windows.Controls.Grid Expiration_Grid;
        private System.Windows.Controls.Image Expiration_Icon;
        private System.Windows.Controls.Canvas Refresh_Canvas;
        private System.Windows.Controls.Grid Refresh_Grid;
        private System.Windows.Controls.Image Refresh_Icon;
        private System.Windows.Controls.Label Access_Denied_Label;
        private System.Windows.Controls.Label GUI_Indicator_Name;
        private System.Windows.Controls.Canvas Alert_Canvas;
        private System.Windows.Controls.Grid Alert_Grid;
        private System.Windows.Controls.Image Alert_Icon;
        private System.Windows.Controls.Canvas Period_Canvas;
        private System.Windows.Controls.Grid Period_Grid;
        private System.Windows.Controls.ComboBox Period_List;
        private System.Windows.Controls.ComboBox Period_Amount;
        private System.Windows.Controls.Canvas ArrowDown_Canvas;
        private System.Windows.Controls.Grid ArrowDown_Grid;
        private System.Windows.Controls.Image ArrowDown_Icon;
        private System.Windows.Controls.Canvas ArrowUp_Canvas;
        private System.Windows.Controls.Grid ArrowUp_Grid;
        private System.Windows.Controls.Image ArrowUp_Icon;
        private System.Windows.Controls.Label Close_In_Time;

        /// <summary>
        /// True during the five-second hide countdown started from the up-arrow icon.
        /// </summary>
        private bool GUIClosing;
        /// <summary>
        /// Whether cross alerts are evaluated right now. It starts as the OR of the two alert
        /// properties and the alert icon toggles it.
        /// </summary>
        private bool Alert_Enabled;
        /// <summary>
        /// Set when the count is Auto, either from a Number_of_DPOCs of -1 or from the Auto menu
        /// item. MaxDPOC_Calculation then sets the count to Max_DPOCs.
        /// </summary>
        private bool automatic_dpoc_number;

        private EvraLor_Authorizer Authorizer;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, not the chart thread.
        /// TimerEventProcessor therefore moves data work into TriggerCustomEvent and all WPF work
        /// onto the dispatcher.
        /// </summary>
        private System.Timers.Timer myTimer;

        /// <summary>
        /// One client is shared by every request. Send_Query cancels whatever is still pending on
        /// it before sending, so a new request supersedes an older one still in flight.
        /// </summary>
        private HttpClient Client = new HttpClient();

        /// <summary>
        /// Bounds of the custom region, copied from its anchors. Both are MinValue when no custom
        /// region exists, and then no custom range is added to the query.
        /// </summary>
        private DateTime Custom_Start_Time = DateTime.MinValue;
        private DateTime Custom_End_Time = DateTime.MinValue;

        private int Amount_of_DPOCs = -1;

        private DateTime GUICloseTime = DateTime.MinValue;

        /// <summary>
        /// Data-source override. AUTO sends instrument=AUTO together with the chart's own master
        /// instrument name.
        /// </summary>
        ChartFutures NinjaTraderInstrument = ChartFutures.AUTO;
        IndicatorBuildPeriods DPOC_Period = IndicatorBuildPeriods.Daily;

        /// <summary>
        /// Lifecycle handler. SetDefaults declares properties and the three plots, Configure clears
        /// leftovers and forms the client id, DataLoaded starts the timer and builds the panel, and
        /// Terminated tears everything down.
        /// </summary>
        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
            {
                Description = @"DPOC by EvraLor.example";
                Name = "EvraLor #DPOC";
                Calculate = Calculate.OnEachTick;
                IsOverlay = true;
                BarsRequiredToPlot = 0;
                DisplayInDataBox = true;
                DrawOnPricePanel = true;
                DrawHorizontalGridLines = true;
                DrawVerticalGridLines = true;
                PaintPriceMarkers = true;
                IsAutoScale = false;
                ScaleJustification = NinjaTrader.Gui.Chart.ScaleJustification.Right;
                //Disable this property if your indicator dont' require to access market data to calculate
                IsSuspendedWhileInactive = false;

                NinjaTraderInstrument = ChartFutures.AUTO;
                VAHVAL_Show = true;
                ValueAreaPercent = 68;

                Alert_File = "Alert2";
                Alert_DPOCCross = false;
                Alert_VAHVALCross = false;
                DPOC_Period = IndicatorBuildPeriods.Daily;

                // Two periods by default. A value of -1 switches on automatic counting in
                // DataLoaded.
                Number_of_DPOCs = 2;
                GUI = true;
                DaysAgo = 0;
                ReverseChart = false;
                FuturesSpotAdjustment = true;
                ModifyBasis = 0;

                // Plot order fixes the Values indexes: DPOC is 0, VAH is 1 and VAL is 2, matching
                // the series properties at the end of the class.
                AddPlot(new Stroke(Brushes.Chocolate, 2), PlotStyle.Square, "DPOC");
                AddPlot(new Stroke(Brushes.Gray, 1), PlotStyle.Square, "VAH");
                AddPlot(new Stroke(Brushes.Gray, 1), PlotStyle.Square, "VAL");
            }
            else if (State == State.Configure)
            {
                // Any earlier panel, drawings and buffered data are dropped before the client id
                // is rebuilt. The id is part of every tag this instance uses, so it must be set
                // before drawings are made; an exception leaves the initial id in place.
                try
                {
                    RemoveDrawObjects();                 
                    DisposeGUI();
                    DefaultValues();
                    evralor_client = ("CDPC" + EvraLorTools.Get_EvraLor_Client_ID());
                }
                catch (Exception) { }
            }
            else if (State == State.Terminated)
            {
                // Each period's dictionary is cleared before the array is dropped, so no buffered
                // data outlives termination.
                if (DPOC_Buffer != null)
                {
                    for (int i = DPOC_Buffer.Count(); i > 0; i--)
                    {
                        try
                        {
                            DPOC_Buffer[i - 1].Data.Clear();
                        }
                        catch
                        {
                        }
                    }
                    Array.Resize(ref DPOC_Buffer, 0);
                    DPOC_Buffer = null;
                }
                
                // Disabling the timer and removing its handler stops further ticks from calling
                // IndicatorBuild. The chart's mouse and size handlers are removed the same way.
                Client.Dispose();
                DisposeGUI();

                if (myTimer != null)
                {
                    myTimer.Enabled = false;
                    myTimer.Elapsed -= new System.Timers.ElapsedEventHandler(TimerEventProcessor);
                    myTimer = null;
                }
             

                if (ChartControl != null)
                {
                    ChartControl.MouseMove -= new System.Windows.Input.MouseEventHandler(PanelMove_MouseMove);
                    ChartControl.SizeChanged -= new System.Windows.SizeChangedEventHandler(Window_SizeChanged);
                }                

                PanelCoords = null;

                RemoveDrawObjects();
            }
            else if (State == State.DataLoaded)
            {
                // Ticks every 250 ms. Fetches are paced separately by UpdateFreq inside
                // IndicatorBuild.
                myTimer = new System.Timers.Timer(250);
                myTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerEventProcessor);
                myTimer.Enabled = true;
                // A request with no reply within 30 seconds throws. Send_Query's catch turns that
                // into an empty reply.
                Client.Timeout = TimeSpan.FromSeconds(30);
                DefaultValues();
                // The first pass maps data across every bar on the chart.
                last_counted_bar = ChartBars.Count;

                // A value of -1 in the properties means Auto.
                if (Number_of_DPOCs == -1)
                {
                    automatic_dpoc_number = true;
                }

                // Must run before Amount_of_DPOC is copied and before BuildGUI, because BuildGUI
                // picks the count menu item from Amount_of_DPOCs and Max_DPOCs.
                MaxDPOC_Calculation();
                Amount_of_DPOC = Amount_of_DPOCs;

                if (ChartControl != null)
                {
                    ChartControl.MouseMove += new System.Windows.Input.MouseEventHandler(PanelMove_MouseMove);
                    ChartControl.SizeChanged += new System.Windows.SizeChangedEventHandler(Window_SizeChanged);
                }

                // Alerts start enabled if either cross alert property is set.
                Alert_Enabled = Alert_DPOCCross | Alert_VAHVALCross;

                BuildGUI();
            }
        }
        
        /// <summary>
        /// Derives Max_DPOCs from how far back the chart reaches, then settles Amount_of_DPOCs.
        /// Auto takes the maximum, a first call takes Number_of_DPOCs, and the result is capped at
        /// the maximum. Max_DPOCs stays 1 for an empty chart and for periods not listed below.
        /// </summary>
        private void MaxDPOC_Calculation()
        {
            Max_DPOCs = 1;
            if (ChartBars.Count > 0)
            {
                if (DPOC_Period == IndicatorBuildPeriods.Daily || DPOC_Period == IndicatorBuildPeriods.Globex || DPOC_Period == IndicatorBuildPeriods.per_Asia || DPOC_Period == IndicatorBuildPeriods.per_CME
                    || DPOC_Period == IndicatorBuildPeriods.per_Europe || DPOC_Period == IndicatorBuildPeriods.per_NYSE)
                { 
                    // Intraday-style periods allow one period per whole day spanned, plus today,
                    // less DaysAgo. A first bar 10 days and some hours old with DaysAgo 2 gives 10
                    // + 1 - 2 = 9.
                    Max_DPOCs = (DateTime.Now - Time.GetValueAt(0)).Days + 1 - DaysAgo;
                }

                if (DPOC_Period == IndicatorBuildPeriods.Weekly)
                {
                    // Weekly allows one period per whole week spanned, plus two. A 20-day-old
                    // first bar gives floor(20/7) + 2 = 4; Previous_Weeks below adds one instead,
                    // giving 3.
                    Max_DPOCs = (int)(Math.Floor((decimal)(DateTime.Now - Time.GetValueAt(0)).Days / 7)) + 2;
                }

                if (DPOC_Period == IndicatorBuildPeriods.Previous_Weeks)
                {
                    Max_DPOCs = (int)(Math.Floor((decimal)(DateTime.Now - Time.GetValueAt(0)).Days / 7)) + 1;
                }
                if (DPOC_Period == IndicatorBuildPeriods.per_Hour)
                {
                    // Hourly is fixed at 25 whatever the chart length.
                    Max_DPOCs = 25;
                }
            }

            if (automatic_dpoc_number)
            {
                Amount_of_DPOCs = Max_DPOCs;
            }
            else
            {
                // A value of -1 means not yet chosen, so only the first call reads the property
                // and later calls keep the menu choice. A negative property value leaves the count
                // at 1.
                if (Amount_of_DPOCs == -1)
                {
                    Amount_of_DPOCs = 1;
                    if (Number_of_DPOCs >= 0) Amount_of_DPOCs = Number_of_DPOCs;
                }
            }

            if (Amount_of_DPOCs > Max_DPOCs)
            {
                Amount_of_DPOCs = Max_DPOCs;
            }

            // Period value 0, which the picker shows as Custom, and per-contract periods allow
            // only 0 or 1. Any other count falls back to 1 and the count menu moves to its first
            // item, which raises Period_Amount_SelectionChanged when the index actually changes.
            if ((int)DPOC_Period == 0 && Amount_of_DPOCs != 0 && Amount_of_DPOCs != 1)
            {
                Amount_of_DPOCs = 1;
                if (Period_Amount != null)
                {
                    Period_Amount.SelectedIndex = 0;
                }
            }
            if (DPOC_Period == IndicatorBuildPeriods.per_Contract && Amount_of_DPOCs != 0 && Amount_of_DPOCs != 1)
            {
                Amount_of_DPOCs = 1;
                if (Period_Amount != null)
                {
                    Period_Amount.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Resets variables.
        /// </summary>
        private void DefaultValues()
        {
            // Marks every bar for redrawing and schedules an immediate fetch, since the buffer
            // below is emptied.
            if (ChartBars != null)
            {
                last_counted_bar = ChartBars.Count;
            }

            myUpdateTime = DateTime.Now;

            query_in_progress = false;
            EvraLor_Instrument = "";

            // The buffer is emptied rather than merged, so a changed period, count or custom range
            // never mixes with old periods.
            try
            {
                if (DPOC_Buffer != null)
                {
                    for (int i = DPOC_Buffer.Count(); i > 0; i--)
                    {
                        try
                        {
                            DPOC_Buffer[i - 1].Data.Clear();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    Array.Resize(ref DPOC_Buffer, 0);
                    DPOC_Buffer = null;
                }
            }
            catch (Exception)
            {
            }

            // The authorizer is built once, on the dispatcher thread, since it owns a window. If
            // construction throws it stays null, and UpdateAuthorizationIcon then treats the
            // status as 0.
            if (ChartControl != null && Authorizer == null)
            {
                Dispatcher.InvokeAsync(() => { 
                       try
                    {
                    Authorizer = new EvraLor_Authorizer();
                    } catch { }
                }
                );
            }
        }

        /// <summary>
        /// Runs on every timer tick. It keeps the custom region in sync while that period is
        /// active, then runs IndicatorBuild inside TriggerCustomEvent so that indexing such as
        /// Time[k] refers to the chart's bars, swallowing any exception. While the hide countdown
        /// runs, it also refreshes the countdown label.
        /// </summary>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            if ((int)DPOC_Period == 0)
            {
                DrawCustomPeriodRegion();
            }

            TriggerCustomEvent(o =>
            {
                try
                {
                    IndicatorBuild();
                }
                catch
                {
                }
            }, null);

            if (GUIClosing)
            {
                UpdateArrowUpIcon(); 
            }
        }

        /// <summary>
        /// Turns the instrument code from the reply into a display label. Unknown codes show as
        /// #code, an empty code as Loading..., N/A as No Data, and any code containing Alert as
        /// ACCESS DENIED; with res false it returns an empty string.
        /// </summary>
        string Get_Full_Instrument_Name(bool res = true)
        {
            string instrument = "Loading...";
            if (EvraLor_Instrument == "6A") instrument = "#6A AUD/USD";
            if (EvraLor_Instrument == "6B") instrument = "#6B GBP/USD";
            if (EvraLor_Instrument == "6C") instrument = "#6C CAD/USD";
            if (EvraLor_Instrument == "6E") instrument = "#6E EUR/USD";
            if (EvraLor_Instrument == "6J") instrument = "#6J JPY/USD";
            if (EvraLor_Instrument == "6S") instrument = "#6S CHF/USD";
            if (EvraLor_Instrument == "6N") instrument = "#6N NZD/USD";
            if (EvraLor_Instrument == "6M") instrument = "#6M MXN/USD";
            if (EvraLor_Instrument == "FDAX") instrument = "#FDAX Dax40";

            if (EvraLor_Instrument == "BRN") instrument = "#BRN Brent Oil";
            if (EvraLor_Instrument == "CL") instrument = "#CL Crude Oil";

            if (EvraLor_Instrument == "GC") instrument = "#GC Gold (XAU/USD)";
            if (EvraLor_Instrument == "ES") instrument = "#ES S&P500";
            if (EvraLor_Instrument == "NQ") instrument = "#NQ Nasdaq100";
            if (EvraLor_Instrument == "MNQ") instrument = "#MNQ Micro Nasdaq";
            if (EvraLor_Instrument == "YM") instrument = "#YM Dow Jones";
            if (EvraLor_Instrument == "DX") instrument = "#DX Dollar Index";
            if (EvraLor_Instrument == "ZB") instrument = "#ZB US Bonds";
            if (EvraLor_Instrument == "NG") instrument = "#NG Natural Gas";
            if (EvraLor_Instrument == "SI") instrument = "#SI Silver (XAG/USD)";
            if (EvraLor_Instrument == "HG") instrument = "#HG Copper";
            if (EvraLor_Instrument == "ZW") instrument = "#ZW Wheat";
            if (EvraLor_Instrument == "BTC") instrument = "#BTC Bitcoin";
            if (EvraLor_Instrument == "RI") instrument = "#RI RTS Index";
            if (EvraLor_Instrument == "ETH") instrument = "#ETH Etherium";
            if (EvraLor_Instrument == "FESX") instrument = "#FESX EuroStoxx";
            if (EvraLor_Instrument == "NIFTY") instrument = "#NIFTY NSE Index";
            if (EvraLor_Instrument == "BANKNIFTY") instrument = "#BANKNIFTY NSE Index";
            if (EvraLor_Instrument == "RTY") instrument = "#RTY Russel 2000";
            if (EvraLor_Instrument == "WIN") instrument = "#WIN iBovespa Index";
            if (EvraLor_Instrument == "WDO") instrument = "#WDO USD/BRL";


            // With ReverseChart every known label gets an arrow prefix, and the four pairs below
            // replace the whole label to show the inverted quote.
            if (ReverseChart && instrument != "Loading...") instrument = "↕ " + instrument;

            if (EvraLor_Instrument == "6C" && ReverseChart) instrument = "↕ #6C as USD/CAD";
            if (EvraLor_Instrument == "6J" && ReverseChart) instrument = "↕ #6J as USD/JPY";
            if (EvraLor_Instrument == "6S" && ReverseChart) instrument = "↕ #6S as USD/CHF";
            if (EvraLor_Instrument == "6M" && ReverseChart) instrument = "↕ #6M as USD/MXN";


            if (EvraLor_Instrument == "N/A") instrument = "No Data";
            if (instrument == "Loading..." && EvraLor_Instrument != "") instrument = "#" + EvraLor_Instrument;

            // Checked last, so it overrides every earlier label.
            if (EvraLor_Instrument.Contains("Alert")) instrument = "ACCESS DENIED";

            if (res) return ("   [ " + instrument + " ] ");
            else return "";
        }
        
        /// <summary>
        /// Called on every timer tick inside TriggerCustomEvent. It starts a fetch when one is due,
        /// then under the lock measures each buffered period's price shift. It walks bars from
        /// last_counted_bar bars ago down to the newest, writing the period value last stamped
        /// before each bar's close, and checks the newest bar for alerts.
        /// </summary>
        protected void IndicatorBuild()
        {
            double forex_shift = 0;

            // A fetch is due once myUpdateTime has passed. The next due time is set before the
            // request starts, so ticks during the request don't repeat it. SetData is not awaited,
            // so the mapping below uses whatever is already buffered.
            ready_to_fetch = myUpdateTime <= DateTime.Now;
            if (ready_to_fetch)
            {   
                myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
                SetData(false);
            }

            // Nothing is drawn until GetData has stored at least one period.
            if (DPOC_Buffer == null) return;
            int buffered_days = DPOC_Buffer.Count();
            if (buffered_days == 0) return;

            lock (Receive_Object)
            {
                // Recounted inside the lock because GetData can append periods after the check
                // above.
                buffered_days = DPOC_Buffer.Count();
                for (int i = 0; i < buffered_days; i++)
                {
                    DateTime max_found_time = DateTime.MinValue;
                    DateTime min_found_time = DateTime.MinValue;

                    // Auto adjustment aligns server prices with the chart's own prices. It scans
                    // every chart bar inside the period window for the highest high and lowest
                    // low, which are kept in the buffer across ticks, with 0 meaning not yet set.
                    if (FuturesSpotAdjustment)
                    {
                        //get highest and lowest on current chart
                        int k = ChartBars.Count - 1;
                        try
                        {
                            // k counts bars ago, so the scan runs from the oldest bar to the
                            // newest. max_found_time and min_found_time end at the time of the
                            // last bar that set a new extreme in this pass, and stay MinValue when
                            // none did.
                            for (; k >= 0; k--)
                            {
                                if (Time[k] > DPOC_Buffer[i].last_Start_time && Time[k] <= DPOC_Buffer[i].last_End_time)
                                {
                                    if (DPOC_Buffer[i].highest_spot < High[k] || DPOC_Buffer[i].highest_spot == 0)
                                    {
                                        DPOC_Buffer[i].highest_spot = High[k];
                                        max_found_time = Time[k];
                                    }
                                    if (DPOC_Buffer[i].lowest_spot > Low[k] || DPOC_Buffer[i].lowest_spot == 0)
                                    {
                                        DPOC_Buffer[i].lowest_spot = Low[k];
                                        min_found_time = Time[k];
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }

                        // The shift is the gap between the chart high and the server's period
                        // high; a chart high of 4510.25 against 4508.00 gives 2.25. When the low
                        // was last set at an earlier bar than the high in this pass, the gap
                        // between the lows is used instead.
                        DPOC_Buffer[i].forex_shift = DPOC_Buffer[i].highest_spot - DPOC_Buffer[i].maxprice;
                        if (min_found_time < max_found_time)
                        {
                            DPOC_Buffer[i].forex_shift = DPOC_Buffer[i].lowest_spot - DPOC_Buffer[i].minprice;
                        }
                        // The measured shift is written back to the property in ticks: 2.25 with a
                        // 0.25 tick gives 9.
                        ModifyBasis = (int)(DPOC_Buffer[i].forex_shift / TickSize);
                    }
                    else
                    {
                        // In manual mode ModifyBasis counts ticks, so 4 with a 0.25 tick shifts
                        // every value by 1.0.
                        DPOC_Buffer[i].forex_shift = ModifyBasis * TickSize;
                    }
                }           

                // pos counts down, so drawing_bar runs from the oldest requested bar, in bars ago,
                // to the newest at 0.
                for (int pos = last_counted_bar; pos > 0; pos--)
                {
                    int drawing_bar = pos - 1;
                    // A bar is taken to cover the Period() minutes up to its timestamp. A 5-minute
                    // bar stamped 10:05 covers 10:00 to 10:05.
                    DateTime barstart = Time[drawing_bar].AddMinutes(Period() * -1);
                    DateTime barend = Time[drawing_bar];

                    // Periods are tried in buffer order, and the loop ends after the first period
                    // that decides this bar. A bar inside two periods therefore takes the earlier
                    // buffered one.
                    for (int idx = 0; idx < buffered_days; idx++)
                    {
                        int keycnt = 0;
                        try
                        {
                            keycnt = DPOC_Buffer[idx].Data.Count();
                        }
                        catch (Exception)
                        {
                        }
                        if (keycnt == 0) continue;

                        // Periods whose window doesn't overlap this bar's span are skipped.
                        if (barend <= DPOC_Buffer[idx].last_Start_time) continue;
                        if (barstart >= DPOC_Buffer[idx].last_End_time) continue;

                        double value = -1;
                        double vah = 0;
                        double val = 0;

                        int checkdate = 0;

                        // Data is sorted by time, so this loop keeps the last entry stamped before
                        // the bar's close, while checkdate counts how many entries were passed.
                        foreach (KeyValuePair<DateTime, DPOC_Data> pair_dpoc in DPOC_Buffer[idx].Data)
                        {
                            if (pair_dpoc.Key >= barend)
                            {
                                break;
                            }
                            else
                            {
                                value = pair_dpoc.Value.ValueData;
                                vah = pair_dpoc.Value.VAH_Data;
                                val = pair_dpoc.Value.VAL_Data;
                                checkdate++;
                            }
                        }
                        // With no entry before the bar's close, the bar is left untouched and no
                        // later period is tried.
                        if (value == -1) break;
                        else
                        if (checkdate >= keycnt)
                        {
                            // Every entry precedes the bar. If the bar also starts after the last
                            // entry and closes past the period end, it lies beyond the period and
                            // is left unplotted.
                            if (barstart > DPOC_Buffer[idx].Data.Last().Key)
                            {
                                if (barend > DPOC_Buffer[idx].last_End_time)
                                {
                                    break;
                                }
                            }
                        }

                        forex_shift = DPOC_Buffer[idx].forex_shift;

                        // A bar that starts at or before the period start straddles the boundary,
                        // so its plots are cleared instead of showing the new period's first
                        // value.
                        if (barstart <= DPOC_Buffer[idx].last_Start_time)
                        {
                            DPOC.Reset(drawing_bar);
                            DPOC_VAH.Reset(drawing_bar);
                            DPOC_VAL.Reset(drawing_bar);
                            break;
                        }

                        // Values are stored in server prices, and the shift moves them onto the
                        // chart's price level.
                        DPOC[drawing_bar] = value + forex_shift;

                        // With VAH/VAL hidden, only the DPOC plot is written.
                        if (!VAHVAL_Show) break;
                        DPOC_VAH[drawing_bar] = vah + forex_shift;
                        DPOC_VAL[drawing_bar] = val + forex_shift;
                        
                        break;

                    } 


                    // Once the newest three bars are reached, later ticks revisit only those three
                    // bars.
                    if (drawing_bar < 3) last_counted_bar = 3;
                    
                    // Alerts are keyed on the bar's close time. For the custom period, bars after
                    // the region's end never alert.
                    if (Alert_Enabled)
                    {
                        string key = barend.ToString();
                        if ((int)DPOC_Period == 0)
                        {
                            if (Time[drawing_bar] > Custom_End_Time)
                            {
                                continue;
                            }
                        }

                        if (Alert_DPOCCross | Alert_VAHVALCross)
                        {
                            // After the first full pass last_counted_bar is 3, so this admits only
                            // the newest bar. The sound plays only for bar 0, and DPOC is checked
                            // before VAH, then VAL.
                            if (drawing_bar < (last_counted_bar - 2))
                            {
                                if (Low[drawing_bar] <= DPOC[drawing_bar] && DPOC[drawing_bar] <= High[drawing_bar] && Alert_DPOCCross)
                                {
                                    if (drawing_bar == 0) Alert(key);
                                }
                                else
                                if (Low[drawing_bar] <= DPOC_VAH[drawing_bar] && DPOC_VAH[drawing_bar] <= High[drawing_bar] && Alert_VAHVALCross)
                                {
                                    if (drawing_bar == 0) Alert(key);
                                }
                                else
                                if (Low[drawing_bar] <= DPOC_VAL[drawing_bar] && DPOC_VAL[drawing_bar] <= High[drawing_bar] && Alert_VAHVALCross)
                                {
                                    if (drawing_bar == 0) Alert(key);
                                }
                                else
                                {
                                    // When the bar touches none of the enabled lines, its counters
                                    // are dropped, so a later touch on the same bar can alert
                                    // again.
                                    if (AlertTrigger.Contains(key))
                                    {
                                        try
                                        {
                                            PlayAlert.Remove(key);
                                            AlertTrigger.Remove(key);
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            } // lock (Receive_Object)
                    
            ForceRefresh();
        }

        /// <summary>
        /// Plays the alert file for a bar at most three times, at least 10 seconds apart. The
        /// counter starts at 1 and grows after each play, so plays happen at counts 1, 2 and 3.
        /// Each play also widens the panel on the dispatcher to show an alert message in place of
        /// the refresh strip.
        /// </summary>
        void Alert(string key)
        {
            if (!AlertTrigger.Contains(key))
            {
                AlertTrigger[key] = 1;
            }

            int count = (int)AlertTrigger[key];
            if (count <= 3)
            {
                DateTime old = DateTime.MinValue;
                if (PlayAlert.Contains(key))
                {
                    old = (DateTime)PlayAlert[key];
                }
                if ((DateTime.Now - old).TotalSeconds > 10)
                {
                    PlayAlert[key] = DateTime.Now;

                    AlertTrigger[key] = (int)AlertTrigger[key] + 1;

                    try
                    {
                        // The wav file is looked up by name in the sounds folder under the
                        // platform's install directory; a failure only prints a message.
                        PlaySound(Core.Globals.InstallDir + @"\sounds\" + Alert_File + ".wav");
                    }
                    catch
                    {
                        Print("PlaySound error (File Not Found?)");
                    }

                    if (ChartControl != null && GUI)
                    {
                        ChartControl.Dispatcher.InvokeAsync(() =>
                        {
                            GUI_Indicator_Name.Content = "ALERT IS PLAYING ON #DPOC";
                            alert_panel_width = 100;
                            // The width grows by 100 pixels and both arrow icons move right with
                            // it, staying 19 and 35 pixels from the right edge.
                            GUI_Panel.Width = panel_width + alert_panel_width - 2;
                            GUI_Border.Width = panel_width + alert_panel_width;

                            ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 19, 0, 0, 0);
                            ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 35, 0, 0, 0);

                            GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);
                            Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
                            Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
                            Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Chart bar length in minutes: the bar value for minute bars, 1440 for daily, 10080 for
        /// weekly and 60 for anything else. SetData refuses other bar types before querying,
        /// though.
        /// </summary>
        protected int Period()
        {
            int p = 60;
            if (Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Minute)
            {
                p = Bars.BarsPeriod.Value;
            }
            if (Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Day)
            {
                p = 1440;
            }
            if (Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Week)
            {
                p = 1440 * 7;
            }

            return p;
        }
        /// <summary>
        /// Builds the request parameters and starts Send_Query without awaiting it. It returns
        /// while a request is in flight unless CancelPreviousRequests is true; only minute, day and
        /// week charts are supported, and a count of 0 (None) sends nothing.
        /// </summary>
        protected async Task SetData(bool CancelPreviousRequests = false)
        {
            if (query_in_progress && !CancelPreviousRequests) return;

            string NT_instrument = "AUTO";

            // A chosen data source is sent as a short code. AUTO, or any value not listed, is sent
            // as AUTO.
            if (NinjaTraderInstrument != ChartFutures.AUTO)
            {
                switch (NinjaTraderInstrument)
                {
                    case ChartFutures.AUDUSD__6A: NT_instrument = "6A"; break;
                    case ChartFutures.GBPUSD__6B: NT_instrument = "6B"; break;
                    case ChartFutures.USDCAD__6C: NT_instrument = "6C"; break;
                    case ChartFutures.EURUSD__6E: NT_instrument = "6E"; break;
                    case ChartFutures.USDJPY__6J: NT_instrument = "6J"; break;
                    case ChartFutures.USDCHF__6S: NT_instrument = "6S"; break;
                    case ChartFutures.NZDUSD__6N: NT_instrument = "6N"; break;
                    case ChartFutures.USDMXN__6M: NT_instrument = "6M"; break;

                    case ChartFutures.GC__XAUUSD_Gold: NT_instrument = "GC"; break;
                    case ChartFutures.CL__Crude_Oil: NT_instrument = "CL"; break;
                    case ChartFutures.ES__SP500: NT_instrument = "ES"; break;
                    case ChartFutures.NQ__Nasdaq100: NT_instrument = "NQ"; break;
                    case ChartFutures.MNQ__Micro_Nasdaq: NT_instrument = "MNQ"; break;
                    case ChartFutures.YM__Dow_Jones_US30: NT_instrument = "YM"; break;
                    case ChartFutures.FDAX__Dax40: NT_instrument = "FDAX"; break;
                    case ChartFutures.RTY__Russel_2000: NT_instrument = "RTY"; break;
                    case ChartFutures.BRN__Brent_Oil: NT_instrument = "BRN"; break;

                    case ChartFutures.NG__Natural__Gas: NT_instrument = "NG"; break;
                    case ChartFutures.SI__XAGUSD_Silver: NT_instrument = "SI"; break;
                    case ChartFutures.DX__Dollar_Index: NT_instrument = "DX"; break;
                    case ChartFutures.FESX__Euro_Stoxx50: NT_instrument = "FESX"; break;
                    case ChartFutures.ZB__US_Bonds: NT_instrument = "ZB"; break;
                    case ChartFutures.HG__Copper: NT_instrument = "HG"; break;
                    case ChartFutures.ZW__Wheat: NT_instrument = "ZW"; break;

                    case ChartFutures.WIN__iBovespa: NT_instrument = "WIN"; break;
                    case ChartFutures.WDO__USDBRL: NT_instrument = "WDO"; break;

                    case ChartFutures.BTCUSDT__Bitcoin: NT_instrument = "BTC"; break;
                    case ChartFutures.ETHUSDT__Etherium: NT_instrument = "ETH"; break;
                    case ChartFutures.ADAUSDT__Cardano: NT_instrument = "ADAUSD"; break;
                    case ChartFutures.APEUSDT__ApeCoin: NT_instrument = "APEUSD"; break;
                    case ChartFutures.AVAXUSDT__Avalanche: NT_instrument = "AVAXUSD"; break;
                    case ChartFutures.BNBUSDT__Binance_Coin: NT_instrument = "BNBUSD"; break;
                    case ChartFutures.DOTUSDT__Polkadot: NT_instrument = "DOTUSD"; break;
                    case ChartFutures.FTMUSDT__Fantom: NT_instrument = "FTMUSD"; break;
                    case ChartFutures.GMTUSDT__Green_Metaverse: NT_instrument = "GMTUSD"; break;
                    case ChartFutures.LINKUSDT__ChainLink: NT_instrument = "LINKUSD"; break;
                    case ChartFutures.LITUSDT__Litentry: NT_instrument = "LITUSD"; break;
                    case ChartFutures.LTCUSDT__LiteCoin: NT_instrument = "LTCUSD"; break;
                    case ChartFutures.NEARUSDT__Near_Protocol: NT_instrument = "NEARUSD"; break;
                    case ChartFutures.PEOPLEUSDT_ConstitutionDAO: NT_instrument = "PEOPLEUSD"; break;
                    case ChartFutures.SOLUSDT__Solana: NT_instrument = "SOLUSD"; break;
                    case ChartFutures.TRXUSDT__Tron: NT_instrument = "TRXUSD"; break;
                    case ChartFutures.WAVESUSDT__Waves: NT_instrument = "WAVESUSD"; break;
                    case ChartFutures.XRPUSDT__Ripples: NT_instrument = "XRPUSD"; break;

                    default: NT_instrument = "AUTO"; break;
                }
            }

            NT_instrument = NT_instrument.ToUpper();

            // User time is the current time converted to the platform's application time zone.
            string timecurrent = Core.Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");

            string symbol = Instrument.MasterInstrument.Name;

            if (Bars.BarsPeriod.BarsPeriodType != NinjaTrader.Data.BarsPeriodType.Minute
                && Bars.BarsPeriod.BarsPeriodType != NinjaTrader.Data.BarsPeriodType.Day
                && Bars.BarsPeriod.BarsPeriodType != NinjaTrader.Data.BarsPeriodType.Week)
            {
                Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());
                return;
            }


            if (Amount_of_DPOC > 0)
            {
                // lastopen is one less than the count, so two periods sends 1 and one period sends
                // 0.
                Send_Query(symbol, Period(), (Amount_of_DPOC - 1).ToString(), timecurrent, NT_instrument, last_loaded, (int)DPOC_Period);
            }
        }

        /// <summary>
        /// Performs the HTTP GET and, if the body starts with alert, refreshes authorization and
        /// retries once. It stores the body, or an empty string on any failure, under the lock,
        /// clears query_in_progress and hands off to GetData.
        /// </summary>
        private async Task Send_Query(string symbol, int period, string amount, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded, int Period)
        {
            string evralor_domain = "evralor.example";
            string query = "/scripts/global_dpoc.php";
            int DaysAgo_cleaned = 0;

            if (period == 0) return;

            // DaysAgo applies only to intraday-style periods. Weekly, previous-weeks, per-contract
            // and the period with value 0 always send 0 days.
            if (DPOC_Period != IndicatorBuildPeriods.Weekly && (int)DPOC_Period != 0 && DPOC_Period != IndicatorBuildPeriods.per_Contract && DPOC_Period != IndicatorBuildPeriods.Previous_Weeks)
            {
                if (DaysAgo > 0) DaysAgo_cleaned = DaysAgo;
            }

            // Packs days and hours into one number sent as lastloaded. DaysAgo 3 with FloatInHours
            // 6 gives 3006; hours outside 1 to 120 are dropped.
            string td = (DaysAgo_cleaned * 1000 + ((FloatInHours > 0 && FloatInHours <= 120) ? FloatInHours : 0)).ToString();

            // valuearea is 0 when VAH/VAL are hidden, and days carries the numeric value of the
            // build period.
            string arg = "?symbol=" + symbol + "&timeframe=" + period.ToString() + "&usertime=" + timecurrent_in_NT + "&lastopen=" + amount + "&instrument=" + chartinstrument + "&lastloaded=" + td +
                "&mtgmt=" + NinjaTrader_GMT + "&valuearea=" + (VAHVAL_Show ? ValueAreaPercent.ToString() : "0") + "&premium=5.0&ver=" + "5.2" + "&days=" + Period.ToString() + "&company=NinjaTrader%20Indicators";

            // The custom range is sent earliest first, whichever way the region's anchors were
            // dragged.
            if ((int)DPOC_Period == 0 && Custom_Start_Time != DateTime.MinValue)
            {
                if (Custom_Start_Time < Custom_End_Time)
                {
                    arg += "&customstart=" + Custom_Start_Time.ToString("yyyy.MM.dd HH:mm") + "&customend=" + Custom_End_Time.ToString("yyyy.MM.dd HH:mm");
                }
                else
                {
                    arg += "&customstart=" + Custom_End_Time.ToString("yyyy.MM.dd HH:mm") + "&customend=" + Custom_Start_Time.ToString("yyyy.MM.dd HH:mm");
                }
            }

            string _Data = "";

            query_in_progress = true;
            string myquery = "https://" + evralor_domain + query + arg;
            try
            {
                // Cancels any request still pending on the shared client before sending this one.
                Client.CancelPendingRequests();
                var response = await Client.GetAsync(myquery);
                if (response.IsSuccessStatusCode)
                {
                    string responseString = await response.Content.ReadAsStringAsync();
                    _Data = responseString.ToString();

                    // A body shorter than five characters throws here and lands in the catch,
                    // which gives an empty reply.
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
                _Data = "";
            }

            // The body replaces Received_Data under the lock. An empty string makes GetData return
            // without touching the buffer or the icon.
            lock (Receive_Object)
            {
                Received_Data = _Data;
            }

            query_in_progress = false;

            GetData();
        }
        /// <summary>
        /// Parses the stored reply into DPOC_Buffer under the lock. Line one carries the instrument
        /// code and the bracketed GMT offset. Each later block is a period header of
        /// min;max;start;end followed by data lines of time;DPOC;VAH;VAL up to #end. Periods are
        /// matched by exact start and end, so repeat fetches update them rather than duplicate
        /// them.
        /// </summary>
        private void GetData()
        {
            if (Received_Data == "")
            {
                return;
            }

            string restext = "";
            lock (Receive_Object)
            {
                restext = Received_Data;
                try
                {
                    // A reply beginning with alert only marks access as denied. The first normal
                    // reply after that asks the authorizer to refresh once.
                    if (restext.Substring(0, 5).ToLower() == "alert")
                    {
                        got_access_denied = true;
                    }
                    else
                    if (got_access_denied)
                    {
                        got_access_denied = false;
                        RefreshAuthorization();
                    }

                    int i = 0;
                    string[] txtwhole = restext.Split('\n');
                    int cntwhole = txtwhole.Count();
                    if (cntwhole > 0)
                    {
                        try
                        {
                            // The header is read only until a GMT offset has been stored. A header
                            // like "XX abc [3]" sets the code to XX and GMT to 3; a header without
                            // a bracket after its first character keeps being reread on later
                            // replies.
                            if (txtwhole[0].Length > 5 && !GMT_SET)
                            {
                                string txthead = txtwhole[0].TrimStart(' ');
                                EvraLor_Instrument = txthead.Split(' ')[0];
                                int f = txtwhole[0].IndexOf('[');
                                int l = txtwhole[0].IndexOf(']');
                                if (f > 0 && l > 0)
                                {
                                    GMT = Convert.ToInt32(txtwhole[0].Substring(f + 1, l - f - 1));
                                    GMT_SET = true;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Counts the tick size's decimal places, used to round inverted prices: a 0.25
                    // tick gives 2 and a whole tick gives 0.
                    decimal dis = decimal.Parse(TickSize.ToString(CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture);
                    String disp = dis.ToString();
                    String[] split = disp.Split(new char[] { '.', ',' });
                    int numen = split[0] != disp ? (split[1].Length) : (0);

                    // i starts at the header line. Each pass moves to the next period header,
                    // because the inner loop leaves i on the previous block's #end line.
                    while (i < cntwhole && cntwhole > 1)
                    {
                        i++;
                        if (i == cntwhole) break;
                        string sdata = txtwhole[i];
                        try
                        {
                            Print("DPOC :" + sdata);

                            string[] tokens = sdata.Split(new char[] { ';' });
                            if (tokens.Count() >= 4)
                            {
                                // The two times use different layouts: the start is day first and
                                // the end is year first.
                                DateTime starttime = DateTime.ParseExact(tokens[2], "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture); 
                                DateTime endtime = DateTime.ParseExact(tokens[3], "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                                double minprice = EvraLorTools.ToDouble(tokens[0]); 
                                double maxprice = EvraLorTools.ToDouble(tokens[1]); 

                                // Inverting a quote reverses its order, so the new minimum comes
                                // from the old maximum. A range of 0.8 to 0.9 becomes 1.1111 to
                                // 1.25 with four decimals.
                                if (ReverseChart)
                                {
                                    double miprx = Math.Round(1 / minprice, numen);
                                    minprice = Math.Round(1 / maxprice, numen);
                                    maxprice = miprx;
                                }

                                int ddd = 0, idx = 0;
                                try
                                {
                                    ddd = DPOC_Buffer.Count();
                                }
                                catch { }
                                while (idx < ddd)
                                {
                                    if (DPOC_Buffer[idx].last_Start_time == starttime && DPOC_Buffer[idx].last_End_time == endtime)
                                    {
                                        break;
                                    }
                                    idx++;
                                }

                                // An unknown period grows the array by one, and the new slot gets
                                // an empty sorted dictionary. A known period keeps its data and
                                // only its bounds are refreshed.
                                if (idx >= ddd)
                                {
                                    Array.Resize(ref DPOC_Buffer, idx + 1);
                                    DPOC_Buffer[idx].Data = new SortedDictionary<DateTime, DPOC_Data>();
                                }

                                DPOC_Buffer[idx].minprice = minprice;
                                DPOC_Buffer[idx].maxprice = maxprice;
                                DPOC_Buffer[idx].last_Start_time = starttime;
                                DPOC_Buffer[idx].last_End_time = endtime;

                                i++;
                                for (; i < cntwhole; i++)
                                {
                                    sdata = txtwhole[i];
                                    // #end closes the block and cuts the next request to a single
                                    // period, so after the first full load only the newest period
                                    // is refetched. A line shorter than four characters throws
                                    // here and ends this block's parsing.
                                    if (sdata.Substring(0, 4) == "#end")
                                    {
                                        Amount_of_DPOC = 1;
                                        break;
                                    }

                                    tokens = sdata.Split(new char[] { ';' });
                                    if (tokens.Count() >= 4)
                                    {
                                        DateTime datavalue = DateTime.MinValue;
                                        double highvalue = 0;
                                        double lowvalue = 0;
                                        double minv = 0;

                                        try
                                        {
                                            datavalue = DateTime.ParseExact(tokens[0], "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);

                                            highvalue = EvraLorTools.ToDouble(tokens[1]);
                                            lowvalue = EvraLorTools.ToDouble(tokens[2]);
                                            minv = EvraLorTools.ToDouble(tokens[3]);

                                            // Inverting also swaps VAH and VAL: the new VAH is
                                            // 1/VAL and the new VAL is 1/VAH, while the DPOC is
                                            // simply inverted.
                                            if (ReverseChart)
                                            {
                                                highvalue = Math.Round(1 / highvalue, numen);
                                                double trsfm = Math.Round(1 / lowvalue, numen);
                                                lowvalue = Math.Round(1 / minv, numen);
                                                minv = trsfm;
                                            }

                                        }
                                        catch { }
                                        // Lines whose time failed to parse, or whose DPOC is 0 or
                                        // unparsable, are skipped.
                                        if (datavalue == DateTime.MinValue) continue;
                                        if (highvalue == 0) continue;

                                        // Entries are keyed by time, so a repeated time overwrites
                                        // the earlier values instead of adding a duplicate.
                                        if (!DPOC_Buffer[idx].Data.ContainsKey(datavalue))
                                        {
                                            DPOC_Buffer[idx].Data[datavalue] = new DPOC_Data();
                                        }

                                        DPOC_Buffer[idx].Data[datavalue].ValueData = highvalue;
                                        DPOC_Buffer[idx].Data[datavalue].VAH_Data = lowvalue;
                                        DPOC_Buffer[idx].Data[datavalue].VAL_Data = minv;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                }
                catch (Exception)
                {
                }

                // Cleared so the same reply is never parsed twice.
                Received_Data = "";
            }

            UpdateAuthorizationIcon();
        }

        /// <summary>
        /// Toggles Alert_Enabled only when at least one cross type is set. If none is set and
        /// alerts are off, both types are switched on first, so the click turns alerts on.
        /// </summary>
        private void ChangeAlert(object sender, System.Windows.RoutedEventArgs rea)
        {
            if (!Alert_DPOCCross && !Alert_VAHVALCross && !Alert_Enabled)
            {
                Alert_DPOCCross = true;
                Alert_VAHVALCross = true;
            }

            if (Alert_DPOCCross || Alert_VAHVALCross)
            {
                Alert_Enabled = !Alert_Enabled;
            }

            UpdateAlertIcon();
        }

        /// <summary>
        /// Takes the panel apart on the dispatcher, children before parents, detaching each mouse
        /// and selection handler and nulling the fields. It then closes the authorizer window. The
        /// coordinates drawing is removed at once, while the rest runs later on the dispatcher.
        /// </summary>
        private void DisposeGUI()
        {
            if (ChartControl == null) return;

            ChartControl.Dispatcher.InvokeAsync(() =>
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
                                Expiration_Icon = null;

                                Expiration_Canvas.Children.Remove(Expiration_Grid);
                                Expiration_Grid = null;
                                if (Access_Denied_Label != null)
                                {
                                    try
                                    {
                                        Refresh_Grid.Children.Remove(Access_Denied_Label);
                                    }
                                    catch
                                    {
                                    }
                                    Access_Denied_Label = null;
                                }
                                if (Refresh_Icon != null)
                                {
                                    try
                                    {
                                        Refresh_Grid.Children.Remove(Refresh_Icon);
                                    }
                                    catch
                                    {
                                    }
                                    Refresh_Icon = null;
                                }
                                Refresh_Canvas.Children.Remove(Refresh_Grid);
                                Refresh_Grid = null;
                                if (Alert_Icon != null)
                                {
                                    try
                                    {
                                        Alert_Grid.Children.Remove(Alert_Icon);
                                    }
                                    catch
                                    {
                                    }
                                    Alert_Icon = null;
                                }
                                Alert_Canvas.Children.Remove(Alert_Grid);
                                Alert_Grid = null;
                                if (ArrowDown_Icon != null)
                                {
                                    try
                                    {
                                        ArrowDown_Grid.Children.Remove(ArrowDown_Icon);
                                    }
                                    catch
                                    {
                                    }
                                    ArrowDown_Icon = null;
                                }
                                ArrowDown_Canvas.Children.Remove(ArrowDown_Grid);
                                ArrowDown_Grid = null;
                                if (ArrowUp_Icon != null)
                                {
                                    try
                                    {
                                        ArrowUp_Grid.Children.Remove(ArrowUp_Icon);
                                    }
                                    catch
                                    {
                                    }
                                    ArrowUp_Icon = null;
                                }
                                ArrowUp_Canvas.Children.Remove(ArrowUp_Grid);
                                ArrowUp_Grid = null;
                            }

                            Expiration_Canvas.PreviewMouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(OpenAuthorizator);

                            Refresh_Canvas.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(RefreshCurrentStatus);

                            Alert_Canvas.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(ChangeAlert);
                            ArrowUp_Canvas.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(InitiateGUIClose);

                            Period_Amount.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(Period_Amount_SelectionChanged);
                            Period_List.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(Period_List_SelectionChanged);

                            GUI_Panel.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(PanelMove_MouseDown);
                            GUI_Panel.MouseMove -= new System.Windows.Input.MouseEventHandler(PanelMove_MouseMove);

                            GUI_Grid.Children.Remove(ArrowDown_Canvas);
                            ArrowDown_Canvas = null;
                            GUI_Grid.Children.Remove(ArrowUp_Canvas);
                            ArrowUp_Canvas = null;
                            if (Close_In_Time != null)
                            {
                                GUI_Panel.Children.Remove(Close_In_Time);
                                Close_In_Time = null;
                            }
                            GUI_Grid.Children.Remove(Alert_Canvas);
                            Alert_Canvas = null;
                            GUI_Grid.Children.Remove(Refresh_Canvas);
                            Refresh_Canvas = null;
                            Period_Grid.Children.Remove(Period_List);
                            Period_List = null;
                            Period_Grid.Children.Remove(Period_Amount);
                            Period_Amount = null;
                            GUI_Grid.Children.Remove(Period_Grid);
                            Period_Grid = null;
                            GUI_Grid.Children.Remove(Expiration_Canvas);
                            Expiration_Canvas = null;
                        }
                        if (GUI_Indicator_Name != null)
                        {
                            GUI_Grid.Children.Remove(GUI_Indicator_Name);
                            GUI_Indicator_Name = null;
                        }

                        GUI_Panel.Children.Remove(GUI_Grid);
                        GUI_Grid = null;
                    }

                    if (GUI_Border != null)
                    {
                        GUI_Panel.Children.Remove(GUI_Border);
                        GUI_Border = null;
                    }

                    UserControlCollection.Remove(GUI_Panel);
                    GUI_Panel = null;
                }

                // Detaching Closing first lets Close run without Window_Closing being called.
                try
                {
                    Authorizer.window.Closing -= new System.ComponentModel.CancelEventHandler(Authorizer.Window_Closing);
                    Authorizer.window.Close();
                }
                catch
                {
                }
                if (Authorizer != null)
                {
                    Authorizer.window = null;
                }

                Authorizer = null;
            });

            RemoveDrawObject(coordstag + evralor_client);
        }

        #region PanelMove
        
        /// <summary>
        /// True from a left press on the panel until the button is found released.
        /// GUI_Clicked_Coords holds the last mouse position relative to the chart panel during the
        /// drag.
        /// </summary>
        private bool GUI_IsMoving;

        private System.Windows.Point GUI_Clicked_Coords;

        /// <summary>
        /// Starts a drag by recording the press position relative to the chart panel.
        /// </summary>
        private void PanelMove_MouseDown(object sender,
                    System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == e.LeftButton) // Just to handle left mouse button only
            {
                NinjaTrader.Gui.Chart.ChartPanel panel1;
                panel1 = this.ChartPanel;
                if (panel1 == null) return;

                double xmouse = System.Windows.Input.Mouse.GetPosition(panel1).X;
                double ymouse = System.Windows.Input.Mouse.GetPosition(panel1).Y; ;

                GUI_Clicked_Coords.X = xmouse;
                GUI_Clicked_Coords.Y = ymouse;

                GUI_IsMoving = true;
            }
        }

        /// <summary>
        /// Each time after moving, resizing, adding and removing the elements, this procedure checks whether the GUI panel does not
        /// go off its bounds
        /// </summary>
        private void Panel_Coords_Check()
        {
            if (GUI_Panel == null) return;

            var left = GUI_Panel.Margin.Left;
            var top = GUI_Panel.Margin.Top;

            if (left < ChartPanel.X) left = ChartPanel.X;
            if (left + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W) left = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth;

            if (top < ChartPanel.Y) top = ChartPanel.Y;
            if (top + GUI_Panel.ActualHeight > ChartPanel.Y + ChartPanel.H) top = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight;

            GUI_Panel.Margin = new Thickness(left, top, 0, 0);

            // After clamping, the position and actual size are republished in the coordinates
            // drawing, anchored at the newest bar and its close, so panels placed later avoid this
            // one.
            string panelcoords = left.ToString() + ";" + top.ToString() + ";" + GUI_Panel.ActualWidth.ToString() + ";" + GUI_Panel.ActualHeight.ToString();
            try
            {
                PanelCoords = Draw.Text(this, coordstag + evralor_client, panelcoords, 0, Close[0]);
            }
            catch
            { }
        }

        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Panel_Coords_Check();
        }

        /// <summary>
        /// Moves the panel by the mouse delta since the last event, clamped to the chart panel, and
        /// ends the drag once the left button is found released. Both the panel's and the chart's
        /// MouseMove call it, so the drag continues when the pointer leaves the panel.
        /// </summary>
        private void PanelMove()
        {
            if (GUI_IsMoving == false) return;

            NinjaTrader.Gui.Chart.ChartPanel panel1;
            panel1 = this.ChartPanel;
            if (panel1 == null) return;

            if (GUI_IsMoving)
            {
                if (System.Windows.Input.Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                {
                    GUI_IsMoving = false;
                    return;
                }

                var xmouse = System.Windows.Input.Mouse.GetPosition(panel1).X;
                var ymouse = System.Windows.Input.Mouse.GetPosition(panel1).Y; ;

                // With a left margin of 100 and the mouse moving from x 50 to x 62, the new left
                // is 112.
                var left = GUI_Panel.Margin.Left + xmouse - GUI_Clicked_Coords.X;
                var top = GUI_Panel.Margin.Top + ymouse - GUI_Clicked_Coords.Y;

                if (left < ChartPanel.X) left = ChartPanel.X;
                if (left + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W) left = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth;

                if (top < ChartPanel.Y) top = ChartPanel.Y;
                if (top + GUI_Panel.ActualHeight > ChartPanel.Y + ChartPanel.H) top = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight;

                GUI_Panel.Margin = new Thickness(left, top, 0, 0);

                GUI_Clicked_Coords.X = xmouse;
                GUI_Clicked_Coords.Y = ymouse;

                Panel_Coords_Check();
            }
        }

        private void PanelMove_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PanelMove();
        }

        #endregion

        /// <summary>
        /// Edges are inclusive, so rectangles that only touch count as overlapping. A 325-wide
        /// panel at x 1 and another at x 326 intersect, which is why BuildGUI leaves a 2-pixel gap.
        /// </summary>
        public bool AreIntersected(int r1X, int r1Y, int r1Width, int r1Height, int r2X, int r2Y, int r2Width, int r2Height)
        {
            return (r2X <= r1X + r1Width && r1X <= r2X + r2Width && r2Y <= r1Y + r1Height && r1Y <= r2Y + r2Height);
        }

        /// <summary>
        /// Places and builds the panel. It first finds a free spot by reading the other panels'
        /// coordinates drawings. On the dispatcher it then creates the nested WPF controls,
        /// returning if the panel is already present, and finally publishes its own position as a
        /// hidden coordinates drawing.
        /// </summary>
        private void BuildGUI()
        {
            int GUI_X = 1;
            int GUI_Y = 1;
            if (!GUI) return;
            if (ChartControl == null) return;

            string panelcoordstag = coordstag + evralor_client;
            // Counts the other panels' coordinates drawings; user-drawn text never counts as one.
            int clpanels = 0;
            foreach (DrawingTool tool_f in DrawObjects.ToList())
            {
                if (tool_f is Text && !tool_f.IsUserDrawn)
                {
                    if (tool_f.Tag != panelcoordstag && tool_f.Tag.Contains(coordstag)) clpanels++;
                }
            }

            bool ve = false;
            // Runs up to one pass per other panel. Each pass moves the spot past the first panel
            // it overlaps, to its right or, if that would run off the chart, to the start of the
            // row below it; the passes stop once a spot overlaps none.
            for (int lpos = 0; lpos < clpanels; lpos++)
            {
                ve = false;
                for (int kpos = 0; kpos < clpanels; kpos++)
                {
                    foreach (DrawingTool tool_f in DrawObjects.ToList())
                    {
                        if (tool_f is Text && !tool_f.IsUserDrawn)
                        {
                            if (tool_f.Tag != panelcoordstag && tool_f.Tag.Contains(coordstag))
                            {
                                string thisall = (DrawObjects[tool_f.Tag] as Text).DisplayText;
                                try
                                {
                                    string[] spl = thisall.Split(';');
                                    if (spl.Length >= 4)
                                    {
                                        int formerleft = Convert.ToInt32(spl[0]);
                                        int formertop = Convert.ToInt32(spl[1]);
                                        int formerwidth = Convert.ToInt32(spl[2]);
                                        int formerheight = Convert.ToInt32(spl[3]);

                                        if (AreIntersected(GUI_X, GUI_Y, panel_width, panel_height, formerleft, formertop, formerwidth, formerheight))
                                        {
                                            GUI_X = formerleft + formerwidth + 2;
                                            if (GUI_X + panel_width > ChartPanel.X + ChartPanel.W)
                                            {
                                                GUI_X = 1;
                                                GUI_Y = formertop + formerheight + 2;
                                            }
                                            ve = true;
                                            if (GUI_Y + panel_height > ChartPanel.Y + ChartPanel.H)
                                            {
                                                // Clamped to the bottom edge, so when the chart is
                                                // full, further panels stack along the bottom row.
                                                GUI_Y = ChartPanel.Y + ChartPanel.H - panel_height;
                                            }
                                            break;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    if (ve) break;
                }
                if (!ve) break;
            }

            ChartControl.Dispatcher.InvokeAsync(() =>
            {
                // One panel per instance: if it is already among the chart's user controls,
                // nothing is rebuilt.
                if (UserControlCollection.Contains(GUI_Panel)) return;
                
                GUI_Panel = new System.Windows.Controls.Canvas()
                {
                    Name = "GUI_Volume_Panel",
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Width = 323,
                    Height = 24,
                    Margin = new Thickness(GUI_X, GUI_Y, 0, 0)
                };
                GUI_Panel.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(PanelMove_MouseDown);
                GUI_Panel.MouseMove += new System.Windows.Input.MouseEventHandler(PanelMove_MouseMove);

                GUI_Border = new System.Windows.Controls.Border()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(176,196,222)),
                    BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138)),
                    BorderThickness = new Thickness(1),
                    Width = panel_width,
                    Height = 26,
                    Margin = new Thickness(0,0,0,0)
                };

                GUI_Grid = new System.Windows.Controls.Grid()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top
                };

                System.Windows.Controls.ColumnDefinition column_exp = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column_auth = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column_label = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column_field = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column_alert = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column_hide = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column_fold = new System.Windows.Controls.ColumnDefinition();

                // Seven columns: authorization icon, access-denied strip (0 wide until needed),
                // name label, period pickers, alert icon, and two 16-pixel columns. The arrow
                // icons are placed by margin instead.
                column_exp.Width = new GridLength(24);
                column_auth.Width = new GridLength(0);
                column_field.Width = new GridLength(36);
                column_hide.Width = new GridLength(16);
                column_fold.Width = new GridLength(16);

                GUI_Grid.ColumnDefinitions.Add(column_exp);
                GUI_Grid.ColumnDefinitions.Add(column_auth);
                GUI_Grid.ColumnDefinitions.Add(column_label);
                GUI_Grid.ColumnDefinitions.Add(column_field);
                GUI_Grid.ColumnDefinitions.Add(column_alert);
                GUI_Grid.ColumnDefinitions.Add(column_hide);
                GUI_Grid.ColumnDefinitions.Add(column_fold);

                Expiration_Canvas = new System.Windows.Controls.Canvas();
                Expiration_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
                Expiration_Grid = new System.Windows.Controls.Grid();
                Expiration_Grid.Width = 27;
                Expiration_Grid.Height = 24;
                Expiration_Icon = new System.Windows.Controls.Image();
                Expiration_Icon.Width = 16;
                Expiration_Icon.Height = 16;
                // Called before the icon is attached. It queues its update on the same dispatcher,
                // so the update runs after this build finishes.
                UpdateAuthorizationIcon();
                System.Windows.Controls.Grid.SetColumn(Expiration_Icon, 0);
                Expiration_Canvas.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OpenAuthorizator);

                Expiration_Grid.Children.Add(Expiration_Icon);
                Expiration_Canvas.Children.Add(Expiration_Grid);
                System.Windows.Controls.Grid.SetColumn(Expiration_Canvas, 0);
                GUI_Grid.Children.Add(Expiration_Canvas);

                // Holds the access-denied label and the refresh icon. It stays hidden with
                // zero-width columns until the authorization status is -1.
                Refresh_Canvas = new System.Windows.Controls.Canvas();
                Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
                Refresh_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
                Refresh_Canvas.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(RefreshCurrentStatus);
                Refresh_Grid = new System.Windows.Controls.Grid();
                Refresh_Grid.Margin = new Thickness(0, 0, 0, 0);

                System.Windows.Controls.ColumnDefinition column_label_col = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column_icon_col = new System.Windows.Controls.ColumnDefinition();
                column_label_col.Width = new GridLength(0);
                column_icon_col.Width = new GridLength(0);

                Refresh_Grid.ColumnDefinitions.Add(column_label_col);
                Refresh_Grid.ColumnDefinitions.Add(column_icon_col);

                Access_Denied_Label = new System.Windows.Controls.Label()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = "◄ ACCESS DENIED ",
                    FontSize = 12,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 0, 0)),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };
                System.Windows.Controls.Grid.SetColumn(Access_Denied_Label, 0);

                // The refresh image is built from base64 data returned by the tools class and
                // loaded fully into memory.
                byte[] Access_Denied_Icon = Convert.FromBase64String(EvraLorTools.IconRefresh24());
                System.Windows.Media.Imaging.BitmapImage Access_Denied_BitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                Access_Denied_BitmapImage.BeginInit();
                Access_Denied_BitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                Access_Denied_BitmapImage.StreamSource = new MemoryStream(Access_Denied_Icon);
                Access_Denied_BitmapImage.EndInit();

                Refresh_Icon = new System.Windows.Controls.Image();
                Refresh_Icon.Width = 16;
                Refresh_Icon.Height = 16;
                Refresh_Icon.Source = Access_Denied_BitmapImage;
                System.Windows.Controls.Grid.SetColumn(Refresh_Icon, 1);

                Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
                Refresh_Grid.Children.Add(Access_Denied_Label);
                Refresh_Grid.Children.Add(Refresh_Icon);
                Refresh_Canvas.Children.Add(Refresh_Grid);
                System.Windows.Controls.Grid.SetColumn(Refresh_Canvas, 1);
                GUI_Grid.Children.Add(Refresh_Canvas);

                GUI_Indicator_Name = new System.Windows.Controls.Label()
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = IndicatorName,
                    FontSize = 12,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34))
                };
                GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");

                System.Windows.Controls.Grid.SetColumn(GUI_Indicator_Name, 2);
                GUI_Grid.Children.Add(GUI_Indicator_Name);

                Period_Grid = new System.Windows.Controls.Grid();
                Period_Grid.Margin = new Thickness(0, 0, 0, 0);

                System.Windows.Controls.ColumnDefinition column_combobox_left = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column_combobox_right = new System.Windows.Controls.ColumnDefinition();
                column_combobox_left.Width = new GridLength(105);
                column_combobox_right.Width = new GridLength(65);

                Period_Grid.ColumnDefinitions.Add(column_combobox_left);
                Period_Grid.ColumnDefinitions.Add(column_combobox_right);

                Period_List = new System.Windows.Controls.ComboBox();

                Period_List.Width = 100;
                Period_List.Height = 19;
                Period_List.Margin = new Thickness(2, 1, 2, 0);
                Period_List.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
                Period_List.FontSize = 11;
                // Item order must match the index mapping here and in
                // Period_List_SelectionChanged; index 10 corresponds to period value 0.
                Period_List.Items.Add("Daily");
                Period_List.Items.Add("Weekly");
                Period_List.Items.Add("Prev Weeks");
                Period_List.Items.Add("Asia");
                Period_List.Items.Add("Europe");
                Period_List.Items.Add("NYSE");
                Period_List.Items.Add("CME");
                Period_List.Items.Add("Globex");
                Period_List.Items.Add("Contract");
                Period_List.Items.Add("Hourly");
                Period_List.Items.Add("Custom");

                if (DPOC_Period == IndicatorBuildPeriods.Daily) Period_List.SelectedIndex = 0;
                if (DPOC_Period == IndicatorBuildPeriods.Weekly) Period_List.SelectedIndex = 1;
                if (DPOC_Period == IndicatorBuildPeriods.Previous_Weeks) Period_List.SelectedIndex = 2;
                if (DPOC_Period == IndicatorBuildPeriods.per_Asia) Period_List.SelectedIndex = 3;
                if (DPOC_Period == IndicatorBuildPeriods.per_Europe) Period_List.SelectedIndex = 4;
                if (DPOC_Period == IndicatorBuildPeriods.per_NYSE) Period_List.SelectedIndex = 5;
                if (DPOC_Period == IndicatorBuildPeriods.per_CME) Period_List.SelectedIndex = 6;
                if (DPOC_Period == IndicatorBuildPeriods.Globex) Period_List.SelectedIndex = 7;
                if (DPOC_Period == IndicatorBuildPeriods.per_Contract) Period_List.SelectedIndex = 8;
                if (DPOC_Period == IndicatorBuildPeriods.per_Hour) Period_List.SelectedIndex = 9;
                if ((int)DPOC_Period == 0) Period_List.SelectedIndex = 10;


                Period_List.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(Period_List_SelectionChanged);

                Period_Amount = new System.Windows.Controls.ComboBox();

                Period_Amount.Width = 60;
                Period_Amount.Height = 19;
                Period_Amount.Margin = new Thickness(2, 1, 2, 0);
                Period_Amount.FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri");
                Period_Amount.FontSize = 11;
                // Items 0 to 3 map to counts 1, 2, 0 and Auto. Any other count is appended as a
                // fifth item, so a property value of 5 adds item 5 at index 4.
                Period_Amount.Items.Add("1");
                Period_Amount.Items.Add("2");
                Period_Amount.Items.Add("None");
                Period_Amount.Items.Add("Auto");

                // The checks run in this order, so when Max_DPOCs is 2 a count of 2 shows as 2,
                // not Auto.
                if (Amount_of_DPOCs == 1) Period_Amount.SelectedIndex = 0;
                else
                if (Amount_of_DPOCs == 2) Period_Amount.SelectedIndex = 1;
                else
                if (Amount_of_DPOCs == 0) Period_Amount.SelectedIndex = 2;
                else
                if (Amount_of_DPOCs == Max_DPOCs) Period_Amount.SelectedIndex = 3;
                else
                {
                    Period_Amount.Items.Add(Amount_of_DPOCs.ToString());
                    Period_Amount.SelectedIndex = 4;
                }

                System.Windows.Controls.Grid.SetColumn(Period_List, 0);
                System.Windows.Controls.Grid.SetColumn(Period_Amount, 1);
                System.Windows.Controls.Grid.SetColumn(Period_Grid, 3);

                Period_Amount.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(Period_Amount_SelectionChanged);

                Period_Grid.Children.Add(Period_List);
                Period_Grid.Children.Add(Period_Amount);

                GUI_Grid.Children.Add(Period_Grid);

                Alert_Canvas = new System.Windows.Controls.Canvas();
                Alert_Canvas.Cursor = System.Windows.Input.Cursors.Hand;

                Alert_Grid = new System.Windows.Controls.Grid();
                Alert_Grid.Width = 27;
                Alert_Grid.Height = 24;

                Alert_Icon = new System.Windows.Controls.Image();
                Alert_Icon.Width = 16;
                Alert_Icon.Height = 16;

                UpdateAlertIcon();

                System.Windows.Controls.Grid.SetColumn(Alert_Icon, 0);
                System.Windows.Controls.Grid.SetColumn(Alert_Canvas, 4);

                Alert_Canvas.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ChangeAlert);

                Alert_Grid.Children.Add(Alert_Icon);
                Alert_Canvas.Children.Add(Alert_Grid);
                GUI_Grid.Children.Add(Alert_Canvas);

                ArrowDown_Canvas = new System.Windows.Controls.Canvas();
                ArrowDown_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
                ArrowDown_Grid = new System.Windows.Controls.Grid();
                ArrowDown_Grid.Width = 16;
                ArrowDown_Grid.Height = 25;
                ArrowDown_Icon = new System.Windows.Controls.Image();
                ArrowDown_Icon.Width = 16;
                ArrowDown_Icon.Height = 16;
                ArrowDown_Canvas.Margin = new Thickness(290, 0, 0, 0);
                UpdateArrowDownIcon();
                System.Windows.Controls.Grid.SetColumn(ArrowDown_Icon, 0);
                ArrowDown_Grid.Children.Add(ArrowDown_Icon);
                ArrowDown_Canvas.Children.Add(ArrowDown_Grid);
                GUI_Grid.Children.Add(ArrowDown_Canvas);

                ArrowUp_Canvas = new System.Windows.Controls.Canvas();
                ArrowUp_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
                ArrowUp_Grid = new System.Windows.Controls.Grid();
                ArrowUp_Grid.Width = 16;
                ArrowUp_Grid.Height = 25;
                ArrowUp_Icon = new System.Windows.Controls.Image();
                ArrowUp_Icon.Width = 16;
                ArrowUp_Icon.Height = 16;
                ArrowUp_Icon.ToolTip = "Hide Panel";
                ArrowUp_Canvas.Margin = new Thickness(306, 0, 0, 0);
                UpdateArrowUpIcon();
                System.Windows.Controls.Grid.SetColumn(ArrowUp_Icon, 0);
                ArrowUp_Canvas.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(InitiateGUIClose);

                ArrowUp_Grid.Children.Add(ArrowUp_Icon);
                ArrowUp_Canvas.Children.Add(ArrowUp_Grid);
                GUI_Grid.Children.Add(ArrowUp_Canvas);

                GUI_Panel.Children.Add(GUI_Border);
                GUI_Panel.Children.Add(GUI_Grid);

                UserControlCollection.Add(GUI_Panel);
            });

            // Position is stored as left;top;width;height, such as 1;1;325;26 for a first panel.
            // The drawing is hidden but other panels can still read it.
            string panelcoords = GUI_X.ToString() + ";" + GUI_Y.ToString() + ";" + panel_width.ToString() + ";" + panel_height.ToString();

            try
            {
                PanelCoords = Draw.Text(this, coordstag + evralor_client, panelcoords, 0, 0);
                PanelCoords.IsVisible = false;
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Clears all three plots on every bar inside TriggerCustomEvent, indexing by bars ago from
        /// the oldest bar to the newest.
        /// </summary>
        private void ResetAllPlots()
        {
            TriggerCustomEvent(o =>
            {
                try
                {
                    for (int kdx = ChartBars.Count - 1; kdx >= 0; kdx--)
                    {
                        DPOC.Reset(kdx);
                        DPOC_VAH.Reset(kdx);
                        DPOC_VAL.Reset(kdx);
                    }
                }
                catch (Exception)
                {
                }
            }, null);
        }

        /// <summary>
        /// Applies the count picker. Index 4 is read as a number, falling back to 1 if it isn't
        /// one. The count is capped at Max_DPOCs, plots and buffer are cleared, and the next
        /// request's count is set so the next timer tick refetches.
        /// </summary>
        private void Period_Amount_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            automatic_dpoc_number = false;
            int sel = Period_Amount.SelectedIndex;
            if (sel == 0) Amount_of_DPOCs = 1;
            if (sel == 1) Amount_of_DPOCs = 2;
            if (sel == 2) Amount_of_DPOCs = 0;
            if (sel == 3) { automatic_dpoc_number = true; Amount_of_DPOCs = Max_DPOCs; }
            if (sel == 4) 
            {
                try 
                { 
                    int val = Convert.ToInt32(Period_Amount.Items.GetItemAt(4).ToString());
                    Amount_of_DPOCs = val;
                } 
                catch 
                { 
                    Amount_of_DPOCs = 1; 
                }
            }

            if (Amount_of_DPOCs > Max_DPOCs)
            {
                Amount_of_DPOCs = Max_DPOCs;
            }

            ResetAllPlots();
            DefaultValues();

            Amount_of_DPOC = Amount_of_DPOCs;
            last_counted_bar = ChartBars.Count;
        }


        /// <summary>
        /// Applies the build period picker: recomputes the limits for the new period, adds or
        /// removes the custom region, then clears plots and buffer as the count picker does.
        /// </summary>
        private void Period_List_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            int sel = Period_List.SelectedIndex;
            if (sel == 0) DPOC_Period = IndicatorBuildPeriods.Daily;
            if (sel == 1) DPOC_Period = IndicatorBuildPeriods.Weekly;
            if (sel == 2) DPOC_Period = IndicatorBuildPeriods.Previous_Weeks;
            if (sel == 3) DPOC_Period = IndicatorBuildPeriods.per_Asia;
            if (sel == 4) DPOC_Period = IndicatorBuildPeriods.per_Europe;
            if (sel == 5) DPOC_Period = IndicatorBuildPeriods.per_NYSE;
            if (sel == 6) DPOC_Period = IndicatorBuildPeriods.per_CME;
            if (sel == 7) DPOC_Period = IndicatorBuildPeriods.Globex;
            if (sel == 8) DPOC_Period = IndicatorBuildPeriods.per_Contract;
            if (sel == 9) DPOC_Period = IndicatorBuildPeriods.per_Hour;
            if (sel == 10) DPOC_Period = IndicatorBuildPeriods.Custom_Period;

            MaxDPOC_Calculation();

            DrawCustomPeriodRegion();
            ResetAllPlots();
            DefaultValues();

            Amount_of_DPOC = Amount_of_DPOCs;
            last_counted_bar = ChartBars.Count;
        }


        /// <summary>
        /// Keeps the custom region and Custom_Start_Time/Custom_End_Time in step, on the
        /// dispatcher. With a region present, it removes the region when the period is no longer
        /// custom, or else picks up anchor moves and triggers a one-period refetch. With no region,
        /// it creates a default one once processing has reached the last chart bar.
        /// </summary>
        private void DrawCustomPeriodRegion()
        {
            if (ChartControl == null) return;

            ChartControl.Dispatcher.InvokeAsync(() =>
            {
                string customdpoc = "EvraLor_DPOC_CustomPeriod_" + evralor_client;

                if (CustomLines != null)
                {
                    if ((int)DPOC_Period != 0)
                    {
                        RemoveDrawObject(customdpoc);
                        Custom_Start_Time = DateTime.MinValue;
                        Custom_End_Time = DateTime.MinValue;
                        CustomLines = null;
                        return;
                    }
                    
                    // Anchors are copied from the drawing stored under the tag when it sits on
                    // this panel, so CustomLines follows what the chart shows.
                    if (DrawObjects[CustomLines.Name] != null && DrawObjects[CustomLines.Name] is RegionHighlightX)
                    {
                        if (((NinjaTrader.Gui.NinjaScript.IChartObject)DrawObjects[CustomLines.Name]).ChartPanel.PanelIndex == ChartPanel.PanelIndex)
                        {
                            DateTime existing_start_time = (DrawObjects[customdpoc] as RegionHighlightX).StartAnchor.Time;
                            if (CustomLines.StartAnchor.Time != existing_start_time)
                            {
                                CustomLines.StartAnchor.Time = existing_start_time;
                            }

                            DateTime existing_end_time = (DrawObjects[customdpoc] as RegionHighlightX).EndAnchor.Time;
                            if (CustomLines.EndAnchor.Time != existing_end_time)
                            {
                                CustomLines.EndAnchor.Time = existing_end_time;
                            }
                        }
                    }

                    // Any moved anchor clears plots and buffer and asks for exactly one period
                    // over the new range.
                    if (Custom_Start_Time != CustomLines.StartAnchor.Time  || Custom_End_Time != CustomLines.EndAnchor.Time)
                    {
                        Custom_Start_Time = CustomLines.StartAnchor.Time;
                        Custom_End_Time = CustomLines.EndAnchor.Time;

                        MaxDPOC_Calculation();

                        ResetAllPlots();
                        DefaultValues();
                        Amount_of_DPOC = 1;
                        last_counted_bar = ChartBars.Count;
                    }
                }
                else
                {
                    if ((int)DPOC_Period == 0)
                    {
                        // Waits until processing has reached the last bar, so Time and ChartBars
                        // indexes cover the whole chart.
                        if (CurrentBar != ChartBars.Count - 1)
                        {
                            return;
                        }

                        try
                        {
                            // The default region starts a quarter of the visible bars back, at
                            // least 24, from the last visible bar, and ends a third of that many
                            // bar lengths after it. 200 visible 5-minute bars give 50 bars back
                            // and 16 * 5 = 80 minutes ahead.
                            int ss = (ChartBars.ToIndex - ChartBars.FromIndex) / 4;
                            if (ss < 24) ss = 24;
                            int kx = ChartBars.ToIndex - (ss);
                            if (kx < 1) kx = 1;
                            DateTime customdate1 = Time.GetValueAt(ChartBars.ToIndex);
                            DateTime customdate2 = Time.GetValueAt(kx);

                            customdate1 = customdate1.AddMinutes(Period() * (ss / 3));

                            Custom_Start_Time = customdate2;
                            Custom_End_Time = customdate1;

                            CustomLines = Draw.RegionHighlightX(this, customdpoc, customdate2, customdate1, Brushes.Goldenrod, Brushes.DodgerBlue, 10);
                            CustomLines.Name = customdpoc;
                            CustomLines.IsLocked = false;
                            CustomLines.OutlineStroke = new Stroke(Brushes.Goldenrod, DashStyleHelper.Solid, 2);
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The first click starts a five-second countdown to hide the panel and a second click
        /// cancels it. While it runs, the timer refreshes the countdown through UpdateArrowUpIcon.
        /// </summary>
        private void InitiateGUIClose(object sender, System.Windows.RoutedEventArgs rea)
        {
            if (!GUI) return;

            if (GUIClosing == false)
            {
                GUIClosing = true;
                GUICloseTime = DateTime.Now.AddSeconds(5);
            }
            else
            {
                GUIClosing = false;
                GUICloseTime = DateTime.MinValue;
            }

            UpdateArrowUpIcon();
        }

        private void OpenAuthorizator(object sender, System.Windows.RoutedEventArgs rea)
        {
            if (Authorizer != null)
            {
                Authorizer.Show();
            }
        }

        /// <summary>
        /// Queues a re-check on the authorizer on the dispatcher and refreshes the status icon.
        /// </summary>
        private void RefreshCurrentStatus(object sender, System.Windows.RoutedEventArgs rea)
        {
            try
            {
                if (ChartControl != null)
                {
                    ChartControl.Dispatcher.InvokeAsync(() => { Authorizer.Authorisation(); });
                }
            }
            catch (Exception)
            {
            }
            UpdateAuthorizationIcon(); 
        }

        /// <summary>
        /// Queues a re-check on the authorizer and refreshes the icon, returning without waiting
        /// for either.
        /// </summary>
        private async Task RefreshAuthorization()
        {
            if (ChartControl != null)
            {
                ChartControl.Dispatcher.InvokeAsync(() => { Authorizer.Authorisation(); });
            }
            UpdateAuthorizationIcon();
        }

        /// <summary>
        /// Always loads the same down-arrow image, sized 16 by 16.
        /// </summary>
        private void UpdateArrowDownIcon()
        {
            if (!GUI) return;

            if (ChartControl != null)
            {
                ChartControl.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        MemoryStream icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDownDisabled16()));
                        ArrowDown_Icon.Width = 16;
                        ArrowDown_Icon.Height = 16;

                        System.Windows.Media.Imaging.BitmapImage icon_bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        icon_bitmap.BeginInit();
                        icon_bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        icon_bitmap.StreamSource = icon_stream;
                        icon_bitmap.EndInit();

                        ArrowDown_Icon.Source = icon_bitmap;
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Redraws the up-arrow and the countdown. While closing it swaps in the cancel image,
        /// hides the other controls and shows "Cancel in N...". Once N turns negative the panel is
        /// disposed and GUI is set false, so later icon updates return early.
        /// </summary>
        private void UpdateArrowUpIcon()
        {
            if (!GUI) return;

            if (ChartControl != null)
            {
                ChartControl.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        MemoryStream icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowUp16()));
                        ArrowUp_Icon.Width = 16;
                        ArrowUp_Icon.Height = 16;

                        if (Close_In_Time != null)
                        {
                            GUI_Panel.Children.Remove(Close_In_Time);
                            Close_In_Time = null;
                        }

                        if (GUIClosing)
                        {
                            icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.Undo16()));
                            ArrowUp_Icon.Width = 16;
                            ArrowUp_Icon.Height = 16;

                            ArrowDown_Icon.Visibility = System.Windows.Visibility.Hidden;
                            Alert_Icon.Visibility = System.Windows.Visibility.Hidden;
                            Period_Amount.Visibility = System.Windows.Visibility.Hidden;
                            ArrowUp_Icon.ToolTip = "Cancel";

                            // TimeSpan.Seconds truncates toward zero, so 0.4 s left and 0.4 s past
                            // the deadline both show 0. Disposal happens once a full second has
                            // passed the deadline, about six seconds after the click.
                            int seconds_left = (GUICloseTime - DateTime.Now).Seconds;

                            Close_In_Time = new System.Windows.Controls.Label()
                            {
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                FontSize = 12,
                                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),
                                Margin = new Thickness(220 + alert_panel_width, 0, 0, 0)
                            };
                            Close_In_Time.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
                            Close_In_Time.Content = "Cancel in " + seconds_left.ToString() + "...";
                            System.Windows.Controls.Grid.SetColumn(Close_In_Time, 4);
                            GUI_Panel.Children.Add(Close_In_Time);

                            if (seconds_left < 0)
                            {
                                GUICloseTime = DateTime.MinValue;
                                GUIClosing = false;
                                DisposeGUI();
                                GUI = false;
                            }
                        }
                        else
                        {
                            if (Close_In_Time != null)
                            {
                                GUI_Panel.Children.Remove(Close_In_Time);
                                Close_In_Time = null;
                            }
                            ArrowUp_Icon.ToolTip = "Hide Panel";
                            ArrowDown_Icon.Visibility = System.Windows.Visibility.Visible;
                            Alert_Icon.Visibility = System.Windows.Visibility.Visible;
                            Period_Amount.Visibility = System.Windows.Visibility.Visible;
                        }

                        System.Windows.Media.Imaging.BitmapImage icon_bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        icon_bitmap.BeginInit();
                        icon_bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        icon_bitmap.StreamSource = icon_stream;
                        icon_bitmap.EndInit();

                        ArrowUp_Icon.Source = icon_bitmap;
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Shows the on image at 24 pixels when alerts are enabled and the off image at 16
        /// otherwise, with matching tooltips.
        /// </summary>
        private void UpdateAlertIcon()
        {
            if (!GUI) return;

            if (ChartControl != null)
            {
                ChartControl.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        MemoryStream icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconNoAlert24()));
                        Alert_Icon.Width = 16;
                        Alert_Icon.Height = 16;
                        Alert_Icon.ToolTip = "Alerts Off";

                        if (Alert_Enabled)
                        {
                            icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconAlert24()));
                            Alert_Icon.Width = 24;
                            Alert_Icon.Height = 24;
                            Alert_Icon.ToolTip = "Alerts On";
                        }

                        System.Windows.Media.Imaging.BitmapImage icon_bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        icon_bitmap.BeginInit();
                        icon_bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        icon_bitmap.StreamSource = icon_stream;
                        icon_bitmap.EndInit();

                        Alert_Icon.Source = icon_bitmap;
                    }
                    catch
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Maps the authorizer status to an icon: -1 red, 2 orange, 1 green, and anything else,
        /// including no authorizer, blue. Status -1 also widens the panel by 125 pixels and opens
        /// the access-denied strip; any other status restores the base width.
        /// </summary>
        private void UpdateAuthorizationIcon()
        {
            if (!GUI) return;

            if (ChartControl != null)
            {
                ChartControl.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        int auth_status = 0;
                        if (Authorizer != null)
                        {
                            auth_status = Authorizer.GetAuthStatus();
                        }

                        MemoryStream icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
                        if (auth_status == -1)
                        {
                            icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
                        }
                        else
                        if (auth_status == 2)
                        {
                            icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
                        }
                        else
                        if (auth_status == 1)
                        {
                            icon_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
                        }

                        System.Windows.Media.Imaging.BitmapImage icon_bitmap = new System.Windows.Media.Imaging.BitmapImage();
                        icon_bitmap.BeginInit();
                        icon_bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        icon_bitmap.StreamSource = icon_stream;
                        icon_bitmap.EndInit();

                        if (GUI_Panel != null)
                        {
                            Expiration_Icon.Source = icon_bitmap;

                            if (auth_status == -1)
                            {
                                GUI_Indicator_Name.Content = " | #DPOC";
                                alert_panel_width = 125;
                                GUI_Panel.Width = 323 + alert_panel_width;
                                GUI_Border.Width = panel_width + alert_panel_width;

                                ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 19, 0, 0, 0);
                                ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 35, 0, 0, 0);

                                GUI_Grid.ColumnDefinitions[1].Width = new GridLength(130);
                                Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(108);
                                Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(22);
                                Refresh_Canvas.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                GUI_Indicator_Name.Content = "#DPOC    ";
                                GUI_Panel.Width = 323;
                                GUI_Border.Width = panel_width;
                                alert_panel_width = 0;

                                GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);
                                Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
                                Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
                                Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;

                                ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 19, 0, 0, 0);
                                ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 35, 0, 0, 0);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }

            ForceRefresh();
        }

        /// <summary>
        /// Exposes the build period as a NinjaScript property. The panel's period picker writes the
        /// same field at run time.
        /// </summary>
        [NinjaScriptProperty]
        [Display(ResourceType = typeof(Custom.Resource), Name = "DPOC Build Period", GroupName = "1.Parameters", Order = 3)]
        public IndicatorBuildPeriods DPOC_Period_Value
        {
            get { return DPOC_Period; }
            set { DPOC_Period = value; }
        }

        [Display(Name = "Display Indicator GUI", GroupName = "1.Parameters", Order = 1)]
        public bool GUI
        { get; set; }
        [Display(Name = "Instrument as Data Source", GroupName = "1.Parameters", Order = 2)]
        public ChartFutures NinjaTraderInstrument_Value
        {
            get { return NinjaTraderInstrument; }
            set { NinjaTraderInstrument = value; }
        }

        /// <summary>
        /// A value of -1 means Auto, and 0 leaves the plots empty because no request is sent.
        /// </summary>
        [Range(-1, 120)]
        [Display(Name = "Amount (-1 is Auto)", GroupName = "1.Parameters", Order = 4)]
        public int Number_of_DPOCs
        { get; set; }

        [Range(1, 100)]
        [Display(Name = "Value Area %", GroupName = "1.Parameters", Order = 5)]
        public int ValueAreaPercent
        { get; set; }

        [Display(Name = "Show VAH/VAL", GroupName = "1.Parameters", Order = 6)]
        public bool VAHVAL_Show
        { get; set; }


        /// <summary>
        /// Days back for intraday-style periods. It is ignored for weekly, previous-weeks,
        /// per-contract and custom periods, and it lowers the daily maximum.
        /// </summary>
        [Range(0, 1000)]
        [Display(Name = "Day Ago (intraday periods)", GroupName = "1.Parameters", Order = 7)]
        public int DaysAgo
        { get; set; }

        /// <summary>
        /// Hours added into the lastloaded value; 0 adds none.
        /// </summary>
        [Range(0, 120)]
        [Display(Name = "Float (in hours)", GroupName = "1.Parameters", Order = 8)]
        public int FloatInHours
        { get; set; }

        [Display(Name = "Alert File", GroupName = "2.Alert", Order = 3)]
        public string Alert_File
        { get; set; }

        [Display(Name = "Alert on DPOC cross", GroupName = "2.Alert", Order = 1)]
        public bool Alert_DPOCCross
        { get; set; }

        [Display(Name = "Alert on VAH/VAL cross", GroupName = "2.Alert", Order = 2)]
        public bool Alert_VAHVALCross
        { get; set; }

        /// <summary>
        /// Inverts every received price and swaps the high and low roles, rounding to the tick
        /// size's decimals.
        /// </summary>
        [Display(Name = "Reverse Data (for forex pairs)", GroupName = "1.Parameters", Order = 8)]
        public bool ReverseChart
        { get; set; }

        [Display(Name = "[Expert] Spot/Merge Auto Adjustment", GroupName = "1.Parameters", Order = 11)]
        public bool FuturesSpotAdjustment
        { get; set; }

        /// <summary>
        /// Counted in ticks, since it is multiplied by TickSize. It is overwritten with the
        /// measured shift while auto adjustment is on.
        /// </summary>
        [Display(Name = "[Expert] Manual Spot Shift in points", GroupName = "1.Parameters", Order = 12)]
        public int ModifyBasis
        { get; set; }

        /// <summary>
        /// Values at one timestamp inside a period: DPOC, VAH and VAL, all in server prices.
        /// </summary>
        private class DPOC_Data
        {
            public double ValueData;
            public double VAH_Data;
            public double VAL_Data;
        }

        /// <summary>
        /// One build period: its time window, the server's min and max, the chart's extremes and
        /// the shift between them. Because this is a struct, fields must be changed through
        /// DPOC_Buffer[i], as the code does; changing a copy would leave the array untouched.
        /// </summary>
        private struct dinf
        {
            public SortedDictionary<DateTime, DPOC_Data> Data;
            public double minprice;
            public double maxprice;
            public DateTime last_Start_time;
            public DateTime last_End_time;
            public double highest_spot;
            public double lowest_spot;
            public double forex_shift;
        }
        /// <summary>
        /// Null until the first reply is parsed, and null again after each DefaultValues.
        /// </summary>
        private dinf[] DPOC_Buffer = null;

        #region Properties
        /// <summary>
        /// Backed by Values[0], the first plot added in SetDefaults; VAH and VAL follow as 1 and 2.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Series<double> DPOC
        {
            get { return Values[0]; }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> DPOC_VAH
        {
            get { return Values[1]; }
        }

        [Browsable(false)]
        [XmlIgnore]
        public Series<double> DPOC_VAL
        {
            get { return Values[2]; }
        }
        #endregion
    }
}
