/*
 * Builds and removes the expandable section of the indicator's floating chart panel: a
 * major-volume slider and a ratio slider, each paired with a text box, plus an optional
 * alternative pair that a checkbox switches on. ShowAdvancedGUI queues the construction on the
 * chart's dispatcher, grows the panel, keeps it inside the chart and records its coordinates.
 * Remove_Advanced_GUI synchronously unhooks the handlers, detaches the controls, nulls the fields
 * and collapses the panel to 25. Dragging a slider copies its value into the indicator fields,
 * while leaving a text box parses and clamps the text and pushes it back into the slider, so both
 * paths end in the same ValueChanged handler. UpdateStrikeSliders re-applies MaxStrike and the
 * stored values to existing sliders.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Net.Http;
using System.Timers;

using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;

using NinjaTrader;
using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;

using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorImbalance : Indicator
    {

    // ################################################################
    #region advanced ui
    void ShowAdvancedGUI()
    {
        // check
        if (GUI == false)
            return;

        // init
        int advanced_height = 0;

        // show | hide
        if (AdvancedGUI == true)
        {
            // math
            advanced_height = 100;

            // init
            if (this.ChartControl != null && GUI_AdvancedBorder == null)
            {
                // Building only when GUI_AdvancedBorder is null keeps repeated calls from stacking
                // a second set of controls; Remove_Advanced_GUI nulls it so the next call
                // rebuilds. InvokeAsync only queues the work on the chart's UI thread, so the
                // positioning code after this block runs without waiting for the build.
                this.ChartControl.Dispatcher.InvokeAsync((Action)(() =>
            {
                // Any exception while building is swallowed, which can leave the section partly
                // built with GUI_AdvancedBorder already set, so later calls will not retry the
                // build.
                try
                {
                    // alternative imbalance activated
                    if (Alternative_Imbalance == true)
                        advanced_height = 175;

                    // main panel
                    GUI_Panel.Height = (double)panel_height + advanced_height - 1;

                    // background
                    GUI_AdvancedBorder = new Border();
                    // The border sits under the 25-pixel title strip (top margin 25) and spans the
                    // main and alert widths, so it covers the full panel width below the header.
                    GUI_AdvancedBorder.HorizontalAlignment = HorizontalAlignment.Left;
                    GUI_AdvancedBorder.VerticalAlignment = VerticalAlignment.Top;
                    GUI_AdvancedBorder.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
                    GUI_AdvancedBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138));
                    GUI_AdvancedBorder.BorderThickness = new Thickness(1);
                    // Height is advanced_height + 1, i.e. 101 with the alternative section off and
                    // 176 with it on, matching the panel growth set just above.
                    GUI_AdvancedBorder.Width = panel_width + alert_panel_width;
                    GUI_AdvancedBorder.Height = advanced_height + 1;
                    GUI_AdvancedBorder.Margin = new Thickness(0, 25, 0, 0);
                    // Added first, so the sliders that DrawSlider adds afterwards are drawn on top
                    // of this white background.
                    GUI_Panel.Children.Add(GUI_AdvancedBorder);

                    // major volume sliders
                    DrawSlider(ref GUI_ImbalanceMajorSlider, ref GUI_ImbalanceMajorSlider_Title, ref GUI_ImbalanceMajorSlider_MinValue, ref GUI_ImbalanceMajorSlider_MaxValue, ref GUI_ImbalanceMajorSlider_TextBox, 4, (int)30, ImbalanceMinorValue, MaxStrike, ImbalanceMajorValue, "Major value");

                    // ratio slider
                    DrawSlider(ref GUI_ImbalanceRatioSlider, ref GUI_ImbalanceRatioSlider_Title, ref GUI_ImbalanceRatioSlider_MinValue, ref GUI_ImbalanceRatioSlider_MaxValue, ref GUI_ImbalanceRatioSlider_TextBox, 4, alert_default_panel_width, MinimumRatio, 10, ImbalanceRatio, "Ratio", 0.1);

                    // set major slider eventhandler
                    this.GUI_ImbalanceMajorSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.ImbalanceMajorSizeSlider_ValueChanged);
                    // The text box commits its value only when it loses keyboard focus; there is
                    // no per-keystroke handler here.
                    this.GUI_ImbalanceMajorSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.ImbalanceMajorSlider_IsKeyboardFocusedChanged);

                    // set ratio values eventhandler
                    this.GUI_ImbalanceRatioSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.RatioSlider_ValueChanged);
                    // Same focus-loss commit as the major box, but parsed as a decimal and rounded
                    // to one place.
                    this.GUI_ImbalanceRatioSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.RatioSlider_IsKeyboardFocusedChanged);

                    // alternative imbalance title
                    Alternative_Imbalance_Title_Border = new Border();
                    // The title strip is always created, even with the alternative section off, so
                    // the checkbox stays reachable and the user can turn the section on.
                    Alternative_Imbalance_Title_Border.HorizontalAlignment = HorizontalAlignment.Left;
                    Alternative_Imbalance_Title_Border.VerticalAlignment = VerticalAlignment.Top;
                    Alternative_Imbalance_Title_Border.Width = panel_width + alert_panel_width - 4;
                    Alternative_Imbalance_Title_Border.Height = 22;
                    // Top margin 102 places the strip just below the 101-pixel advanced border
                    // that starts at 25; the alternative border below uses the same origin.
                    Alternative_Imbalance_Title_Border.Margin = new Thickness(2, 102, 0, 0);
                    Alternative_Imbalance_Title_Border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(112, 132, 190));
                    Alternative_Imbalance_Title_Border.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                    Alternative_Imbalance_Title_Border.BorderThickness = new Thickness(1);

                    Alternative_Imbalance_Title_Name = new Label();
                    Alternative_Imbalance_Title_Name.HorizontalAlignment = HorizontalAlignment.Left;
                    Alternative_Imbalance_Title_Name.VerticalAlignment = VerticalAlignment.Top;
                    Alternative_Imbalance_Title_Name.FontSize = 12;
                    Alternative_Imbalance_Title_Name.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
                    Alternative_Imbalance_Title_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");

                    Alternative_Imbalance_Title_Name.Content = "Alternative Imbalance";
                    // Left margin 24 leaves room for the checkbox placed at 8 on the same row.
                    Alternative_Imbalance_Title_Name.Margin = new Thickness(24, 101, 0, 0);

                    Alternative_Imbalance_Title_CheckBox = new CheckBox();
                    Alternative_Imbalance_Title_CheckBox.Margin = new Thickness(8, 103, 0, 0);
                    // Initial state mirrors the field so the checkbox does not fire its own
                    // Checked event with a changed value while being built.
                    Alternative_Imbalance_Title_CheckBox.IsChecked = Alternative_Imbalance;
                    // Checked and Unchecked share one handler because the handler reads IsChecked
                    // itself and then rebuilds the whole section.
                    Alternative_Imbalance_Title_CheckBox.Checked += new RoutedEventHandler(Alternative_Imbalance_Title_CheckBox_Click);
                    Alternative_Imbalance_Title_CheckBox.Unchecked += new RoutedEventHandler(Alternative_Imbalance_Title_CheckBox_Click);

                    // alternative imbalance sliders
                    if (Alternative_Imbalance == true)
                    {
                        // alternative background
                        Alternative_Imbalance_Border = new Border();
                        Alternative_Imbalance_Border.HorizontalAlignment = HorizontalAlignment.Left;
                        Alternative_Imbalance_Border.VerticalAlignment = VerticalAlignment.Top;
                        Alternative_Imbalance_Border.Width = panel_width + alert_panel_width - 4;
                        // Height works out to panel_height + 175 - 104, so with the top margin of
                        // 102 the border ends 2 pixels above the panel's bottom edge.
                        Alternative_Imbalance_Border.Height = panel_height + advanced_height - 102 - 2;
                        Alternative_Imbalance_Border.Margin = new Thickness(2, 102, 0, 0);
                        Alternative_Imbalance_Border.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                        Alternative_Imbalance_Border.BorderThickness = new Thickness(1);

                        // major volume sliders
                        DrawSlider(ref GUI_Alternative_ImbalanceMajorSlider, ref GUI_Alternative_ImbalanceMajorSlider_Title, ref GUI_Alternative_ImbalanceMajorSlider_MinValue, ref GUI_Alternative_ImbalanceMajorSlider_MaxValue, ref GUI_Alternative_ImbalanceMajorSlider_TextBox, 4, (int)128, Alternative_ImbalanceMinorValue, MaxStrike, Alternative_ImbalanceMajorValue, "Alt. Major");

                        // ratio slider
                        DrawSlider(ref GUI_Alternative_ImbalanceRatioSlider, ref GUI_Alternative_ImbalanceRatioSlider_Title, ref GUI_Alternative_ImbalanceRatioSlider_MinValue, ref GUI_Alternative_ImbalanceRatioSlider_MaxValue, ref GUI_Alternative_ImbalanceRatioSlider_TextBox, 4, (int)128 + 30, MinimumRatio, 30, Alternative_ImbalanceRatio, "Alt. Ratio", 0.1);

                        // set major slider eventhandler
                        this.GUI_Alternative_ImbalanceMajorSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.Alternate_ImbalanceMajorSizeSlider_ValueChanged);
                        // Wired exactly like the main pair but to the Alternate_ handlers, which
                        // write the Alternative_ fields instead.
                        this.GUI_Alternative_ImbalanceMajorSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.Alternate_ImbalanceMajorSlider_IsKeyboardFocusedChanged);

                        // set ratio values eventhandler
                        this.GUI_Alternative_ImbalanceRatioSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.Alternate_RatioSlider_ValueChanged);
                        this.GUI_Alternative_ImbalanceRatioSlider_TextBox.IsKeyboardFocusedChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.Alternate_RatioSlider_IsKeyboardFocusedChanged);

                        // The alternative border is added only when the section is on;
                        // Remove_Advanced_GUI checks it for null before detaching it.
                        GUI_Panel.Children.Add(Alternative_Imbalance_Border);
                    }

                    // The title row is added last so the checkbox stays above the alternative
                    // border and receives clicks.
                    GUI_Panel.Children.Add(Alternative_Imbalance_Title_Border);
                    GUI_Panel.Children.Add(Alternative_Imbalance_Title_Name);
                    GUI_Panel.Children.Add(Alternative_Imbalance_Title_CheckBox);

                    // Header text shows the ratios to one decimal, e.g. main 3.0 and alternative
                    // 2.5 give "#Imbalance  [ k 3.0, Alt 2.5 ]  "; it is left alone when
                    // got_access_denied is set.
                    if (got_access_denied == false)
                        GUI_Indicator_Name.Content = "#Imbalance  [ k " + ImbalanceRatio.ToString("0.0") + (Alternative_Imbalance ? ", Alt " + Alternative_ImbalanceRatio.ToString("0.0") : "") + " ]  ";

                }
                catch (Exception) { }
            }));
            }
        }

        // Runs on every call, whether the section is shown, hidden or already built, so the panel
        // is re-clamped and its coordinates re-saved each time.
        try
        {

            UpdateArrowDownIcon();

            // last coords
            double x = GUI_Panel.Margin.Left;
            // Worked clamp: with ChartPanel.Y 0, H 600, advanced_height 100, panel_height 26 and y
            // 550, 550 + 26 + 99 = 675 exceeds 600, so y becomes 600 - 126 + 1 = 475 and the
            // expanded panel fits above the bottom edge.
            double y = GUI_Panel.Margin.Top;

            // keep panel within displayed chart
            if (y + 26 + advanced_height - 1 > ChartPanel.Y + ChartPanel.H)
                y = ChartPanel.Y + ChartPanel.H - (panel_height + advanced_height) + 1;

            // move panel back to display
            GUI_Panel.Margin = new System.Windows.Thickness(x, y, 0, 0);

            // update coords
            string panelcoords = x.ToString() + ";" + y.ToString() + ";" + GUI_Panel.ActualWidth.ToString() + ";" + (panel_height + advanced_height).ToString();

            // save id
            try
            {
                // The coordinates string "x;y;width;height" is written as the text of a Draw.Text
                // object at the current bar's close, tagged per client, and the returned object is
                // kept in PanelCoords; failures are ignored so positioning never stops the
                // indicator.
                PanelCoords = Draw.Text(this, coordstag + evralor_client, panelcoords, 0, this.Close[0]);
            }
            catch { }

        }
        catch { }

    }
    #endregion

    // ################################################################
    #region removeadvancedgui
    private void Remove_Advanced_GUI()
    {
        // Invoke waits for the UI thread to finish, so by the time this method returns the fields
        // are null and ShowAdvancedGUI can rebuild straight away, as the checkbox handler relies
        // on.
        this.ChartControl.Dispatcher.Invoke((Action)(() =>
        {
            try
            {
                // Shrinks the panel to its 25-pixel title strip, the same offset at which
                // ShowAdvancedGUI places the advanced border.
                this.GUI_Panel.Height = 25;

                // GUI_AdvancedBorder is the marker for a built section; if it is null nothing
                // below has been created and only the height change applies.
                if (GUI_AdvancedBorder != null)
                {
                    try
                    {
                        // Unsubscribing with new delegate objects works because delegate equality
                        // compares target and method, not instance.
                        this.GUI_ImbalanceMajorSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
                        this.GUI_ImbalanceMajorSlider.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(this.ImbalanceMajorSizeSlider_ValueChanged);
                        this.GUI_ImbalanceMajorSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(this.ImbalanceMajorSlider_IsKeyboardFocusedChanged);

                        this.GUI_ImbalanceRatioSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
                        this.GUI_ImbalanceRatioSlider.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(this.RatioSlider_ValueChanged);
                        this.GUI_ImbalanceRatioSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(this.RatioSlider_IsKeyboardFocusedChanged);

                        Alternative_Imbalance_Title_CheckBox.Checked -= new RoutedEventHandler(Alternative_Imbalance_Title_CheckBox_Click);
                        Alternative_Imbalance_Title_CheckBox.Unchecked -= new RoutedEventHandler(Alternative_Imbalance_Title_CheckBox_Click);

                        // Each control is detached one by one because they were added to GUI_Panel
                        // directly rather than inside the border.
                        GUI_Panel.Children.Remove(GUI_AdvancedBorder);
                        GUI_Panel.Children.Remove(GUI_ImbalanceMajorSlider);
                        GUI_Panel.Children.Remove(GUI_ImbalanceMajorSlider_Title);
                        GUI_Panel.Children.Remove(GUI_ImbalanceMajorSlider_MinValue);
                        GUI_Panel.Children.Remove(GUI_ImbalanceMajorSlider_MaxValue);
                        GUI_Panel.Children.Remove(GUI_ImbalanceMajorSlider_TextBox);

                        GUI_Panel.Children.Remove(GUI_ImbalanceRatioSlider);
                        GUI_Panel.Children.Remove(GUI_ImbalanceRatioSlider_Title);
                        GUI_Panel.Children.Remove(GUI_ImbalanceRatioSlider_MinValue);
                        GUI_Panel.Children.Remove(GUI_ImbalanceRatioSlider_MaxValue);
                        GUI_Panel.Children.Remove(GUI_ImbalanceRatioSlider_TextBox);

                        GUI_Panel.Children.Remove(Alternative_Imbalance_Title_Border);
                        GUI_Panel.Children.Remove(Alternative_Imbalance_Title_Name);
                        GUI_Panel.Children.Remove(Alternative_Imbalance_Title_CheckBox);

                    }
                    catch { }

                    // Fields are nulled outside the try so a failure while detaching still leaves
                    // the state that makes ShowAdvancedGUI rebuild.
                    Alternative_Imbalance_Title_Border = null;
                    Alternative_Imbalance_Title_Name = null;
                    Alternative_Imbalance_Title_CheckBox = null;

                    GUI_ImbalanceRatioSlider = null;
                    GUI_ImbalanceRatioSlider_Title = null;
                    GUI_ImbalanceRatioSlider_MinValue = null;
                    GUI_ImbalanceRatioSlider_MaxValue = null;
                    GUI_ImbalanceRatioSlider_TextBox = null;

                    GUI_ImbalanceMajorSlider = null;
                    GUI_ImbalanceMajorSlider_Title = null;
                    GUI_ImbalanceMajorSlider_MinValue = null;
                    GUI_ImbalanceMajorSlider_MaxValue = null;
                    GUI_ImbalanceMajorSlider_TextBox = null;

                    // Nulling this last marks the section as gone; ShowAdvancedGUI tests exactly
                    // this field before building again.
                    GUI_AdvancedBorder = null;

                    // The alternative controls exist only if the section was on when built, so
                    // they are torn down only when their border exists.
                    if (Alternative_Imbalance_Border != null)
                    {
                        try
                        {
                            // Mirrors the main teardown: unhook the Alternate_ handlers first so
                            // no ValueChanged fires on controls being removed.
                            this.GUI_Alternative_ImbalanceMajorSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
                            this.GUI_Alternative_ImbalanceMajorSlider.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(this.Alternate_ImbalanceMajorSizeSlider_ValueChanged);
                            this.GUI_Alternative_ImbalanceMajorSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(this.Alternate_ImbalanceMajorSlider_IsKeyboardFocusedChanged);
                            this.GUI_Alternative_ImbalanceRatioSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
                            this.GUI_Alternative_ImbalanceRatioSlider.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(this.Alternate_RatioSlider_ValueChanged);
                            this.GUI_Alternative_ImbalanceRatioSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(this.Alternate_RatioSlider_IsKeyboardFocusedChanged);

                            GUI_Panel.Children.Remove(Alternative_Imbalance_Border);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceMajorSlider);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceMajorSlider_Title);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceMajorSlider_MinValue);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceMajorSlider_MaxValue);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceMajorSlider_TextBox);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceRatioSlider);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceRatioSlider_Title);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceRatioSlider_MinValue);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceRatioSlider_MaxValue);
                            GUI_Panel.Children.Remove(GUI_Alternative_ImbalanceRatioSlider_TextBox);
                        }
                        catch { }

                        // Nulling these lets the null checks in the Alternate_ handlers and
                        // UpdateStrikeSliders skip work after removal.
                        Alternative_Imbalance_Border = null;

                        GUI_Alternative_ImbalanceMajorSlider = null;
                        GUI_Alternative_ImbalanceMajorSlider_Title = null;
                        GUI_Alternative_ImbalanceMajorSlider_MinValue = null;
                        GUI_Alternative_ImbalanceMajorSlider_MaxValue = null;
                        GUI_Alternative_ImbalanceMajorSlider_TextBox = null;

                        GUI_Alternative_ImbalanceRatioSlider = null;
                        GUI_Alternative_ImbalanceRatioSlider_Title = null;
                        GUI_Alternative_ImbalanceRatioSlider_MinValue = null;
                        GUI_Alternative_ImbalanceRatioSlider_MaxValue = null;
                        GUI_Alternative_ImbalanceRatioSlider_TextBox = null;
                    }

                    // The alert bell image is removed together with the advanced section, but only
                    // when the advanced border existed.
                    if (GUI_AlertBell_Image != null)
                    {
                        GUI_Panel.Children.Remove(GUI_AlertBell_Image);
                        GUI_AlertBell_Image = null;
                    }
                }
            }
            catch { }

        }));
        
    }
        #endregion
    #region advanced gui
    /// <summary>
    /// Toggling the checkbox rebuilds the section from scratch so the panel height, borders and
    /// alternative sliders all match the new state.
    /// </summary>
    protected void Alternative_Imbalance_Title_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Reading IsChecked, not the event type, lets one handler serve both Checked and
            // Unchecked.
            Alternative_Imbalance = (bool)Alternative_Imbalance_Title_CheckBox.IsChecked;

            // Remove must come first: it nulls GUI_AdvancedBorder, without which ShowAdvancedGUI
            // would skip the rebuild.
            Remove_Advanced_GUI();
            ShowAdvancedGUI();
    }
        #endregion

    // ################################################################
    // ImbalanceMajor slider and textbox
    private void ImbalanceMajorSizeSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
        // Guarded because the slider can raise ValueChanged while the section is being built or
        // after Remove_Advanced_GUI has nulled the fields.
        if (GUI_ImbalanceMajorSlider_TextBox != null && GUI_ImbalanceMajorSlider != null)
        {
            // The text box shows the value rounded, but the stored value is truncated by the long
            // cast; e.g. 12.7 shows "13", stores 12, and snapping the slider to 12 raises
            // ValueChanged again so the box then reads "12".
            double round = Math.Round(GUI_ImbalanceMajorSlider.Value, 0);
            GUI_ImbalanceMajorSlider_TextBox.Text = round.ToString();
            ImbalanceMajorValue = (long)GUI_ImbalanceMajorSlider.Value;
            // Writing the truncated value back keeps the slider on whole numbers; the re-entrant
            // call sees an integral value and sets the same value, which raises no further change.
            GUI_ImbalanceMajorSlider.Value = ImbalanceMajorValue;
        }
    }

    /// <summary>
    /// Runs on both gaining and losing focus; only the loss of focus commits the typed text.
    /// </summary>
    private void ImbalanceMajorSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {

        if (GUI_ImbalanceMajorSlider_TextBox.IsKeyboardFocused == false)
        {
            double value = 0;
            string text = GUI_ImbalanceMajorSlider_TextBox.Text;
            try
            {
                // Convert.ToInt32 throws on decimals or non-digits such as "12.5" or "abc",
                // leaving value at 0, which the clamp below lifts to the slider Minimum.
                value = Convert.ToInt32(text);
            }
            catch { }

            // Clamping to the slider's own range keeps typed values within the limits DrawSlider
            // and UpdateStrikeSliders set.
            if (value < GUI_ImbalanceMajorSlider.Minimum)
                value = GUI_ImbalanceMajorSlider.Minimum;
            if (value > GUI_ImbalanceMajorSlider.Maximum)
                value = GUI_ImbalanceMajorSlider.Maximum;

            // Setting the slider raises ValueChanged when the value differs, so the field update
            // happens there rather than here.
            GUI_ImbalanceMajorSlider.Value = value;

            // Rewrites the box so it shows the clamped number even when the slider value did not
            // change and ValueChanged did not fire.
            if (sender is TextBox)
                (sender as TextBox).Text = value.ToString();

        }
    }

    // ################################################################
    // Ratio sliders and textboxes
    private void RatioSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
        // Exceptions are swallowed so a failed header or colour update never propagates out of the
        // slider event.
        try
        {
            if (GUI_ImbalanceRatioSlider_TextBox != null && GUI_ImbalanceRatioSlider != null)
            {
                // Unlike the major handler, the rounded value is stored and the slider is not
                // snapped back; e.g. 3.46 stores 3.5.
                double round = Math.Round(GUI_ImbalanceRatioSlider.Value, 1);
                GUI_ImbalanceRatioSlider_TextBox.Text = round.ToString("0.0");
                ImbalanceRatio = (round);

                // Header refresh keeps the displayed k value in step with the slider.
                if (got_access_denied == false)
                    GUI_Indicator_Name.Content = "#Imbalance  [ k " + ImbalanceRatio.ToString("0.0") + (Alternative_Imbalance ? ", Alt " + Alternative_ImbalanceRatio.ToString("0.0") : "") + " ]  ";

                // Changing the main ratio can move it past the alternative one, so the alternative
                // slider's warning colour is re-evaluated here too.
                if (Alternative_Imbalance == true && GUI_Alternative_ImbalanceRatioSlider != null)
                {
                    // An alternative ratio below the main one is marked in red; e.g. main 3.0 and
                    // alternative 2.5 turn it red, while 3.0 and 3.0 keep the blue and black
                    // scheme.
                    if (Alternative_ImbalanceRatio < ImbalanceRatio)
                    {
                        GUI_Alternative_ImbalanceRatioSlider.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
                        GUI_Alternative_ImbalanceRatioSlider.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    }
                    else
                    {
                        GUI_Alternative_ImbalanceRatioSlider.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
                        GUI_Alternative_ImbalanceRatioSlider.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255));
                        GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                        GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                    }
                }

            }

        }
        catch (Exception) { }
    }

    /// <summary>
    /// Commits the ratio box on focus loss, mirroring the major box but keeping one decimal.
    /// </summary>
    private void RatioSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (GUI_ImbalanceRatioSlider_TextBox.IsKeyboardFocused == false)
        {
            double value = 0;
            string text = GUI_ImbalanceRatioSlider_TextBox.Text;
            try
            {
                // Parse failures leave value at 0, which the clamp below raises to the slider
                // Minimum; rounding first makes e.g. "2.34" commit as 2.3.
                value = Math.Round(EvraLorTools.ToDouble(text), 1);
            }
            catch { }

            if (value < GUI_ImbalanceRatioSlider.Minimum)
                value = GUI_ImbalanceRatioSlider.Minimum;
            if (value > GUI_ImbalanceRatioSlider.Maximum)
                value = GUI_ImbalanceRatioSlider.Maximum;

            // The field update happens in RatioSlider_ValueChanged, triggered by this assignment
            // when the value changes.
            GUI_ImbalanceRatioSlider.Value = value;
            if (sender is TextBox)
                (sender as TextBox).Text = value.ToString("0.0");

        }
    }

    // ################################################################
    // Alternate ImbalanceMajor slider and textbox
    private void Alternate_ImbalanceMajorSizeSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
        // Same truncation and snap-back as the main major slider, but writing
        // Alternative_ImbalanceMajorValue.
        if (GUI_Alternative_ImbalanceMajorSlider_TextBox != null && GUI_Alternative_ImbalanceMajorSlider != null)
        {
            double round = Math.Round(GUI_Alternative_ImbalanceMajorSlider.Value, 0);
            GUI_Alternative_ImbalanceMajorSlider_TextBox.Text = round.ToString();
            // Truncating cast: 40.9 stores 40, and the write-back below moves the slider to 40.
            Alternative_ImbalanceMajorValue = (long)GUI_Alternative_ImbalanceMajorSlider.Value;
            GUI_Alternative_ImbalanceMajorSlider.Value = Alternative_ImbalanceMajorValue;
        }
    }

    /// <summary>
    /// Commits the alternative major box on focus loss with the same integer parse and clamp as the
    /// main box.
    /// </summary>
    private void Alternate_ImbalanceMajorSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {

        if (GUI_Alternative_ImbalanceMajorSlider_TextBox.IsKeyboardFocused == false)
        {
            double value = 0;
            string text = GUI_Alternative_ImbalanceMajorSlider_TextBox.Text;
            try
            {
                // Non-integer text leaves 0, which becomes the slider Minimum after clamping.
                value = Convert.ToInt32(text);
            }
            catch { }

            if (value < GUI_Alternative_ImbalanceMajorSlider.Minimum)
                value = GUI_Alternative_ImbalanceMajorSlider.Minimum;
            if (value > GUI_Alternative_ImbalanceMajorSlider.Maximum)
                value = GUI_Alternative_ImbalanceMajorSlider.Maximum;

            // ValueChanged, not this handler, copies the value into
            // Alternative_ImbalanceMajorValue.
            GUI_Alternative_ImbalanceMajorSlider.Value = value;

            if (sender is TextBox)
                (sender as TextBox).Text = value.ToString();

        }
    }

    // ################################################################
    // Alternate Ratio sliders and textboxes
    private void Alternate_RatioSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
            // No try/catch here, unlike the main ratio handler; the null check is the only guard.
            if (GUI_Alternative_ImbalanceRatioSlider_TextBox != null && GUI_Alternative_ImbalanceRatioSlider != null)
            {
                double round = Math.Round(GUI_Alternative_ImbalanceRatioSlider.Value, 1);
                GUI_Alternative_ImbalanceRatioSlider_TextBox.Text = round.ToString("0.0");
                // The rounded value is stored directly; the slider itself keeps its unrounded
                // position.
                Alternative_ImbalanceRatio = (round);

                // Both ratios appear in the header, so changing either one rebuilds the full text.
                if (got_access_denied == false)
                    GUI_Indicator_Name.Content = "#Imbalance  [ k " + ImbalanceRatio.ToString("0.0") + (Alternative_Imbalance ? ", Alt " + Alternative_ImbalanceRatio.ToString("0.0") : "") + " ]  ";

                if (Alternative_Imbalance == true && GUI_Alternative_ImbalanceRatioSlider != null)
                {
                    // Same comparison as in RatioSlider_ValueChanged, so the alternative slider
                    // turns red whenever its ratio falls below the main one, whichever slider
                    // moved.
                    if (Alternative_ImbalanceRatio < ImbalanceRatio)
                    {
                        GUI_Alternative_ImbalanceRatioSlider.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
                        GUI_Alternative_ImbalanceRatioSlider.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                        GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    }
                    else
                    {
                        GUI_Alternative_ImbalanceRatioSlider.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255));
                        GUI_Alternative_ImbalanceRatioSlider.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
                        GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                        GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
                    }
                }

            }
    }

    /// <summary>
    /// Commits the alternative ratio box on focus loss with one-decimal rounding and clamping.
    /// </summary>
    private void Alternate_RatioSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        if (GUI_Alternative_ImbalanceRatioSlider_TextBox.IsKeyboardFocused == false)
        {
            double value = 0;
            string text = GUI_Alternative_ImbalanceRatioSlider_TextBox.Text;
            try
            {
                // Parse failures leave 0, which is then raised to the slider Minimum.
                value = Math.Round(EvraLorTools.ToDouble(text), 1);
            }
            catch { }

            if (value < GUI_Alternative_ImbalanceRatioSlider.Minimum)
                value = GUI_Alternative_ImbalanceRatioSlider.Minimum;
            if (value > GUI_Alternative_ImbalanceRatioSlider.Maximum)
                value = GUI_Alternative_ImbalanceRatioSlider.Maximum;

            // Triggers Alternate_RatioSlider_ValueChanged when the value differs, which stores the
            // ratio and refreshes colours.
            GUI_Alternative_ImbalanceRatioSlider.Value = value;
            if (sender is TextBox)
                (sender as TextBox).Text = value.ToString("0.0");

        }
    }

    // ################################################################
    // Strike sliders

        // ImbalanceVolume Major ##
    private void UpdateStrikeSliders()
    {
            // Null means the advanced section is not built, so there is nothing to refresh.
            if (GUI_ImbalanceMajorSlider != null)
            {
                // Maximum is assigned only when it differs, so an unchanged MaxStrike does not
                // rewrite the range.
                if (GUI_ImbalanceMajorSlider.Maximum != MaxStrike)
                    GUI_ImbalanceMajorSlider.Maximum = MaxStrike;

                GUI_ImbalanceMajorSlider_MaxValue.Content = MaxStrike.ToString();

                // Set after Maximum so the stored value is checked against the new range; WPF
                // coerces a Value above Maximum down to it, which fires ValueChanged and truncates
                // the stored field to the new top.
                GUI_ImbalanceMajorSlider.Value = ImbalanceMajorValue;
                // The text box is left alone while it has keyboard focus so a value being typed is
                // not overwritten.
                if (Keyboard.FocusedElement != GUI_ImbalanceMajorSlider_TextBox)
                    GUI_ImbalanceMajorSlider_TextBox.Text = Math.Round((decimal)ImbalanceMajorValue, 0).ToString();
            }

            // Alternative sliders are refreshed only while the section is on, even if stale fields
            // were still set.
            if (GUI_Alternative_ImbalanceMajorSlider != null && Alternative_Imbalance == true)
            {
                if (GUI_Alternative_ImbalanceMajorSlider.Maximum != MaxStrike)
                    GUI_Alternative_ImbalanceMajorSlider.Maximum = MaxStrike;

                GUI_Alternative_ImbalanceMajorSlider_MaxValue.Content = MaxStrike.ToString();

                // Same order as above: range first, then value, then text unless the box is
                // focused.
                GUI_Alternative_ImbalanceMajorSlider.Value = Alternative_ImbalanceMajorValue;
                if (Keyboard.FocusedElement != GUI_Alternative_ImbalanceMajorSlider_TextBox)
                    GUI_Alternative_ImbalanceMajorSlider_TextBox.Text = Math.Round((decimal)Alternative_ImbalanceMajorValue, 0).ToString();
            }

    }

    }
}
