/*
 * Handles the chart's settings window: the four summary legend groups (top, bottom, above candle
 * and below candle), the summary cell and font size steppers, switching between the panel tabs,
 * and showing the authorization status. A choice in a legend combo box is mapped to its group, the
 * group's indicator list is edited, and then all seven rows of that group are rebuilt from the
 * list. The rebuild also returns a space-separated summary string, which is stored in the group's
 * *_Input field. Size steppers clamp their shared fields and redraw the chart with ForceRefresh.
 * Authorization work and icon updates are queued on the chart dispatcher, the icon update after
 * the authorization call.
 */
#region Using declarations
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.AddOns;

#endregion
//This namespace holds Indicators in this folder and is required. Do not change it.
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        #region Indicator Summary

        /// <summary>
        /// Shared SelectionChanged handler for every legend combo box in all four groups. It finds
        /// the row that raised the event by comparing the sender's hash code with each group's box
        /// at rows 0 to 6, then hands that row to Legend_Row_Process_Selected with the group's own
        /// arrays and list.
        /// </summary>
        private void Legend_Row_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                int SelectedIndex = ((ComboBox)sender).SelectedIndex;
                // Each pass checks all four groups, so a box matched in one group updates only
                // that group's indicator list and summary string.
                for (int n = 0; n < 7; n++)
                {
                    if (((ComboBox)sender).GetHashCode() == GUI_Summary_Top_Legend_Row[n].GetHashCode())
                    {
                        Summary_Indicators_Top_Input = Legend_Row_Process_Selected(SelectedIndex, n, GUI_Summary_Top_Legend_Row, GUI_Summary_Top_LegendList_Row, Summary_Indicators_Top);
                    }

                    if (((ComboBox)sender).GetHashCode() == GUI_Summary_Bottom_Legend_Row[n].GetHashCode())
                    {
                        Summary_Indicators_Bottom_Input = Legend_Row_Process_Selected(SelectedIndex, n, GUI_Summary_Bottom_Legend_Row, GUI_Summary_Bottom_LegendList_Row, Summary_Indicators_Bottom);
                    }

                    if (((ComboBox)sender).GetHashCode() == GUI_Summary_AboveCandle_Legend_Row[n].GetHashCode())
                    {
                        Summary_Indicators_AboveCandle_Input = Legend_Row_Process_Selected(SelectedIndex, n, GUI_Summary_AboveCandle_Legend_Row, GUI_Summary_AboveCandle_LegendList_Row, Summary_Indicators_AboveCandle);
                    }

                    if (((ComboBox)sender).GetHashCode() == GUI_Summary_BelowCandle_Legend_Row[n].GetHashCode())
                    {
                        Summary_Indicators_BelowCandle_Input = Legend_Row_Process_Selected(SelectedIndex, n, GUI_Summary_BelowCandle_Legend_Row, GUI_Summary_BelowCandle_LegendList_Row, Summary_Indicators_BelowCandle);
                    }
                }
                // The chart is redrawn only when processing finishes without an exception, because
                // the catch returns before reaching this line.
                ForceRefresh();
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Edits the indicator list for one row and rebuilds the group's rows. Which edit happens
        /// depends on the row's item 0 text, and that text is set by Rebuild_Legend_ComboBoxes. A
        /// SelectedIndex above 0 is cast straight to FootPrint_Summary_Indicator, so item positions
        /// must match enum values. If no branch matches, an empty string is returned and the caller
        /// stores it.
        /// </summary>
        private string Legend_Row_Process_Selected(
            int SelectedIndex,
            int n,
            ComboBox[] Legend_Row,
            Label[] LegendList_Row,
            List<Footprint_Types.FootPrint_Summary_Indicator> Summary_Indicators_List)
        {
            string SummaryStr = "";
            // The top placeholder row inserts the chosen indicator at the start of the list.
            if (Legend_Row[n].Items[0].ToString() == Summary_AddRowAsFirst && SelectedIndex > 0)
            {
                Summary_Indicators_List.Insert(0, (Footprint_Types.FootPrint_Summary_Indicator)SelectedIndex);
                SummaryStr = Rebuild_Legend_ComboBoxes(Summary_Indicators_List, Legend_Row, LegendList_Row);
                return SummaryStr;
            }

            // The bottom placeholder row appends the chosen indicator to the end of the list.
            if (Legend_Row[n].Items[0].ToString() == Summary_AddRowAsLast && SelectedIndex > 0)
            {
                Summary_Indicators_List.Add((Footprint_Types.FootPrint_Summary_Indicator)SelectedIndex);
                SummaryStr = Rebuild_Legend_ComboBoxes(Summary_Indicators_List, Legend_Row, LegendList_Row);
                return SummaryStr;
            }

            // An occupied row whose new choice is a real indicator replaces the entry at that
            // position in the list.
            if (Legend_Row[n].Items[0].ToString() == Footprint_Types.Summary_Indicators_Extensions.Name(Footprint_Types.FootPrint_Summary_Indicator.Not_Used) && SelectedIndex > 0)
            {
                // Row n maps to list index n - 1 while the add-first row sits at row 0. With six
                // entries there is no such row, so row n maps to index n. Example: with 3 entries,
                // picking in row 2 replaces list[1].
                int id_replace = n - 1;
                if (Summary_Indicators_List.Count() == 6)
                {
                    id_replace = n;
                }
                Summary_Indicators_List.RemoveAt(id_replace);
                Summary_Indicators_List.Insert(id_replace, (Footprint_Types.FootPrint_Summary_Indicator)SelectedIndex);
                SummaryStr = Rebuild_Legend_ComboBoxes(Summary_Indicators_List, Legend_Row, LegendList_Row);
                return SummaryStr;
            }

            // Choosing item 0 (the Not_Used name) on an occupied row removes that entry, using the
            // same row-to-index offset as the replace branch.
            if (Legend_Row[n].Items[0].ToString() == Footprint_Types.Summary_Indicators_Extensions.Name(Footprint_Types.FootPrint_Summary_Indicator.Not_Used) && SelectedIndex == 0)
            {
                int id_remove = n - 1;
                if (Summary_Indicators_List.Count() == 6)
                {
                    id_remove = n;
                }
                Summary_Indicators_List.RemoveAt(id_remove);
                SummaryStr = Rebuild_Legend_ComboBoxes(Summary_Indicators_List, Legend_Row, LegendList_Row);
                return SummaryStr;
            }
            return SummaryStr;
        }

        /// <summary>
        /// Lays the list out over the seven rows and returns the indicator names, each followed by
        /// a space. With 1 to 5 entries the layout is: add-first row, one row per entry, add-last
        /// row, then hidden rows. An empty list shows only an add-last row at row 0. A list of six
        /// fills rows 0 to 5, has no add rows, and hides row 6. If an exception occurs, the names
        /// gathered so far are returned.
        /// </summary>
        private string Rebuild_Legend_ComboBoxes(
            List<Footprint_Types.FootPrint_Summary_Indicator> Summary_Indicators_List,
            ComboBox[] Legend_Row,
            Label[] LegendList_Row)
        {
            string SummaryStr = "";

            try
            {
                int n = 0;
                int Summary_Indicators_Numer = Summary_Indicators_List.Count();
                if (n < 7 && Summary_Indicators_Numer > 0 && Summary_Indicators_Numer < 6)
                {
                    // The handler is detached before Items[0] and SelectedIndex are changed in
                    // code, so these changes do not re-enter Legend_Row_SelectionChanged and edit
                    // the list again.
                    Legend_Row[n].SelectionChanged -= Legend_Row_SelectionChanged;
                    Legend_Row[n].Items[0] = Summary_AddRowAsFirst;
                    Legend_Row[n].SelectedIndex = 0;
                    Legend_Row[n].Visibility = Visibility.Visible;
                    LegendList_Row[n].Visibility = Visibility.Hidden;
                    Legend_Row[n].SelectionChanged += Legend_Row_SelectionChanged;
                    n++;
                }

                foreach (Footprint_Types.FootPrint_Summary_Indicator indicator in Summary_Indicators_List)
                {
                    Legend_Row[n].SelectionChanged -= Legend_Row_SelectionChanged;
                    Legend_Row[n].Items[0] = Footprint_Types.Summary_Indicators_Extensions.Name(Footprint_Types.FootPrint_Summary_Indicator.Not_Used);
                    // Each entry row shows its indicator by selecting the item whose index equals
                    // the enum value. Item 0 is relabelled as Not_Used so that choosing it means
                    // removal.
                    Legend_Row[n].SelectedIndex = (int)indicator;
                    Legend_Row[n].Visibility = Visibility.Visible;
                    // The number label starts at "1." in both layouts. With six entries the first
                    // entry is at row 0 and shows n+1. Otherwise it is at row 1 and shows n.
                    LegendList_Row[n].Content = ((Summary_Indicators_Numer == 6 ? (n+1) : n).ToString()) + ".";
                    LegendList_Row[n].Visibility = Visibility.Visible;
                    Legend_Row[n].SelectionChanged += Legend_Row_SelectionChanged;
                    SummaryStr += Footprint_Types.Summary_Indicators_Extensions.Name(indicator) + " ";
                    n++;
                }

                // The add-last row appears only while fewer than six entries exist, which keeps
                // the add rows from adding a seventh entry.
                if (n < 7 && Summary_Indicators_Numer < 6)
                {
                    Legend_Row[n].SelectionChanged -= Legend_Row_SelectionChanged;
                    Legend_Row[n].Items[0] = Summary_AddRowAsLast;
                    Legend_Row[n].SelectedIndex = 0;
                    Legend_Row[n].Visibility = Visibility.Visible;
                    LegendList_Row[n].Visibility = Visibility.Hidden;
                    Legend_Row[n].SelectionChanged += Legend_Row_SelectionChanged;
                    n++;
                }

                // Any rows still unused are hidden together with their number labels.
                while (n < 7)
                {
                    Legend_Row[n].Visibility = Visibility.Hidden;
                    LegendList_Row[n].Visibility = Visibility.Hidden;
                    n++;
                }
            }
            catch
            {
                return SummaryStr;
            }

            return SummaryStr;
        }

        /// <summary>
        /// Mouse handler that raises the summary cell height by one, capped at 50. It updates the
        /// shown value and redraws the chart.
        /// </summary>
        private void Increase_Height_Size(object sender, System.Windows.Input.MouseEventArgs e)
        {
            max_height_summary_cell = max_height_summary_cell + 1;
            if (max_height_summary_cell > 50)
            {
                max_height_summary_cell = 50;
            }
            GUI_Summary_CellHeight.Content = max_height_summary_cell.ToString();
            ForceRefresh();
        }

        /// <summary>
        /// Lowers the summary cell height by one, no lower than 8. Example: at 8 it stays 8.
        /// </summary>
        private void Decrease_Height_Size(object sender, System.Windows.Input.MouseEventArgs e)
        {
            max_height_summary_cell = max_height_summary_cell - 1;
            if (max_height_summary_cell < 8)
            {
                max_height_summary_cell = 8;
            }
            GUI_Summary_CellHeight.Content = max_height_summary_cell.ToString();
            ForceRefresh();
        }

        /// <summary>
        /// Raises the summary font size by one, capped at 32, and shows the new value.
        /// </summary>
        private void Increase_Font_Size(object sender, System.Windows.Input.MouseEventArgs e)
        {
            max_font_summary_size = max_font_summary_size + 1;
            if (max_font_summary_size > 32)
            {
                max_font_summary_size = 32;
            }
            GUI_Summary_FontHeight.Content = max_font_summary_size.ToString();
            ForceRefresh();
        }

        /// <summary>
        /// Lowers the summary font size by one, with MinFontSize as the lower bound.
        /// </summary>
        private void Decrease_Font_Size(object sender, System.Windows.Input.MouseEventArgs e)
        {
            max_font_summary_size = max_font_summary_size - 1;
            if (max_font_summary_size < MinFontSize)
            {
                max_font_summary_size = MinFontSize;
            }
            GUI_Summary_FontHeight.Content = max_font_summary_size.ToString();
            ForceRefresh();
        }

        /// <summary>
        /// Copies the auto-size check box state into Summary_AboveBelow_ActualSize and redraws the
        /// chart.
        /// </summary>
        private void AboveBelow_ActualSizeChange(Object sender, RoutedEventArgs e)
        {
            Summary_AboveBelow_ActualSize = (bool)GUI_Summary_AutoSize.IsChecked;
            ForceRefresh();
        }
        #endregion

        #region GUI
        /// <summary>
        /// Clears the default highlight on all seven tab buttons and hides each panel canvas that
        /// has been created. Null checks let this run before every canvas exists.
        /// </summary>
        private void IndicatorButtonRemoveSelected()
        {
            GUI_Indicator_AboutButton.IsDefault = false;
            GUI_Indicator_SummaryButton.IsDefault = false;
            GUI_Indicator_ImbalanceButton.IsDefault = false;
            GUI_Indicator_UnfinishedButton.IsDefault = false;
            GUI_Indicator_ValueAreaPOC.IsDefault = false;
            GUI_Indicator_ColorSettings.IsDefault = false;
            GUI_Indicator_ChartBuilder.IsDefault = false;

            if (GUI_HowToStart_Canvas != null)
            {
                GUI_HowToStart_Canvas.Visibility = Visibility.Hidden;
            }

            if (GUI_Summary_Canvas != null)
            {
                GUI_Summary_Canvas.Visibility = Visibility.Hidden;
            }

            if (GUI_Summary_Canvas != null)
            {
                GUI_Summary_Canvas.Visibility = Visibility.Hidden;
            }

            if (GUI_Imbalance_Canvas != null)
            {
                GUI_Imbalance_Canvas.Visibility = Visibility.Hidden;
            }

            if (GUI_Unfinished_Canvas != null)
            {
                GUI_Unfinished_Canvas.Visibility = Visibility.Hidden;
            }

            if (GUI_ValueAreaPOC_Canvas != null)
            {
                GUI_ValueAreaPOC_Canvas.Visibility = Visibility.Hidden;
            }

            if (GUI_ColorSettings_Canvas != null)
            {
                GUI_ColorSettings_Canvas.Visibility = Visibility.Hidden;
            }

            if (GUI_ChartBuilder_Canvas != null)
            {
                GUI_ChartBuilder_Canvas.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Highlights the clicked tab button and shows the canvas that belongs to it, found by
        /// comparing hash codes with each tab button.
        /// </summary>
        private void IndicatorButtonSelected(Object sender)
        {
            // Setting IsDefault is wrapped so that a failure here still lets the matching panel be
            // shown.
            try
            {
                ((Button)sender).IsDefault = true;
            }
            catch
            { };

            if (((Button)sender).GetHashCode() == GUI_Indicator_AboutButton.GetHashCode() &&
                GUI_HowToStart_Canvas != null)
            {
                GUI_HowToStart_Canvas.Visibility = Visibility.Visible;
            }

            if (((Button)sender).GetHashCode() == GUI_Indicator_SummaryButton.GetHashCode() &&
                GUI_Summary_Canvas != null)
            {
                GUI_Summary_Canvas.Visibility = Visibility.Visible;
            }

            if (((Button)sender).GetHashCode() == GUI_Indicator_ImbalanceButton.GetHashCode() &&
                GUI_Imbalance_Canvas != null)
            {
                GUI_Imbalance_Canvas.Visibility = Visibility.Visible;
            }

            if (((Button)sender).GetHashCode() == GUI_Indicator_UnfinishedButton.GetHashCode() &&
                GUI_Unfinished_Canvas != null)
            {
                GUI_Unfinished_Canvas.Visibility = Visibility.Visible;
            }

            if (((Button)sender).GetHashCode() == GUI_Indicator_ValueAreaPOC.GetHashCode() &&
                GUI_ValueAreaPOC_Canvas != null)
            {
                GUI_ValueAreaPOC_Canvas.Visibility = Visibility.Visible;
            }

            if (((Button)sender).GetHashCode() == GUI_Indicator_ColorSettings.GetHashCode() &&
                GUI_ColorSettings_Canvas != null)
            {
                // The colour dialog canvas is hidden whenever the colour settings tab opens, so
                // the tab starts on its main view.
                GUI_ColorSettingsDialog_Canvas.Visibility = Visibility.Hidden;                
                GUI_ColorSettings_Canvas.Visibility = Visibility.Visible;
            }

            if (((Button)sender).GetHashCode() == GUI_Indicator_ChartBuilder.GetHashCode() &&
                GUI_ChartBuilder_Canvas != null)
            {
                // Opening the chart builder tab also calls GUI_Chart_Builder_Style with false
                // after the canvas is made visible.
                GUI_ChartBuilder_Canvas.Visibility = Visibility.Visible;
                GUI_Chart_Builder_Style(false);
            }
        }

        /// <summary>
        /// The order matters: clearing first and then selecting leaves only the clicked tab
        /// visible. The reverse order would hide the panel that was just shown.
        /// </summary>
        private void IndicatorButtonClick(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            IndicatorButtonRemoveSelected();
            IndicatorButtonSelected(sender);
        }

        /// <summary>
        /// Opens the web page through the shell. UseShellExecute is needed for Process.Start to
        /// open a URL in the default browser rather than treating it as an executable.
        /// </summary>
        private void evralor_com_clicked(Object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo() { FileName = "https://vendor-site.example/", UseShellExecute = true, WindowStyle = ProcessWindowStyle.Normal });
        }

        /// <summary>
        /// Cancels the window close and only hides the window, so the same window instance can be
        /// shown again later.
        /// </summary>
        private void Indicators_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Indicators_Window.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the authorizer window when one exists and does nothing otherwise.
        /// </summary>
        private void OpenAuthorizator(object sender, RoutedEventArgs rea)
        {
            if (Authorizer != null)
            {
                Authorizer.Show();
            }
        }

        /// <summary>
        /// Queues the authorization call on the chart's dispatcher thread. Then it queues the icon
        /// update on the same dispatcher, so the icon reads the status after the call has run.
        /// </summary>
        private void RefreshCurrentStatus(object sender, RoutedEventArgs rea)
        {
            try
            {
                if (ChartControl != null)
                {
                    // Without a ChartControl, nothing is queued, and the icon update below also
                    // does nothing because it needs ChartControl as well.
                    ChartControl.Dispatcher.InvokeAsync((() =>
                    {
                        Authorizer.Authorisation();
                    }));
                }
            }
            catch (Exception)
            {
            }            
            
            UpdateAuthorizationIcon();
        }
        /// <summary>
        /// Same queueing as RefreshCurrentStatus, but without the surrounding try/catch.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshAuthorization()
        {
            if (ChartControl != null)
            {
                ChartControl.Dispatcher.InvokeAsync((() =>
                {
                    Authorizer.Authorisation();
                }));
            }

            UpdateAuthorizationIcon();
        }


        /// <summary>
        /// Reads the authorization status on the dispatcher and shows it three ways: the 16-pixel
        /// icon, the background colour of the access border, and the access text. Status -1 gives
        /// red and "ACCESS DENIED". Status 1 gives green and status 2 gives orange, both with
        /// "ACCESS ALLOWED". Any other value gives the blue icon, dark blue and "ACCESS STATUS
        /// UNKNOWN".
        /// </summary>
        private void UpdateAuthorizationIcon()
        {
            // Returns at once if the settings window has not been built, because the icon and the
            // labels belong to it.
            if (Indicators_Window == null) return;

            if (ChartControl != null)
            {
                ChartControl.Dispatcher.InvokeAsync((() =>
                {
                    try
                    {
                        // The status stays 0, shown as unknown, when no authorizer exists.
                        int myindicatorstatus = 0;
                        if (Authorizer != null)
                        {
                            myindicatorstatus = Authorizer.GetAuthStatus();
                        }

                        // The blue icon is the default and is replaced only for statuses -1, 2 and
                        // 1.
                        MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
                        if (myindicatorstatus == -1)
                        {
                            memoryStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
                        }
                        else if (myindicatorstatus == 2)
                        {
                            memoryStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
                        }
                        else if (myindicatorstatus == 1)
                        {
                            memoryStream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
                        }

                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        // OnLoad makes EndInit read the whole stream at once, so the image does
                        // not keep depending on the memory stream afterwards.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = memoryStream;
                        image.EndInit();

                        if (Expiration_Icon != null) Expiration_Icon.Source = image;

                        // Each target control is checked for null on its own, so the controls that
                        // exist are updated even when others are missing.
                        if (GUI_HowToUse_Common_AccessBorder != null)
                        {
                            if (myindicatorstatus == -1)
                            {
                                GUI_HowToUse_Common_AccessBorder.Background = new SolidColorBrush(Color.FromRgb(192, 0, 0));
                            }
                            else if (myindicatorstatus == 1)
                            {
                                GUI_HowToUse_Common_AccessBorder.Background = new SolidColorBrush(Color.FromRgb(0, 127, 0));
                            }
                            else if (myindicatorstatus == 2)
                            {
                                GUI_HowToUse_Common_AccessBorder.Background = new SolidColorBrush(Color.FromRgb(255, 165, 0));
                            }
                            else
                            {
                                GUI_HowToUse_Common_AccessBorder.Background = new SolidColorBrush(Color.FromRgb(0, 0, 127));
                            }
                        }

                        // Statuses 1 and 2 share the same text and differ only in icon and border
                        // colour.
                        if (GUI_HowToUse_Common_Access != null)
                        {
                            if (myindicatorstatus == -1)
                            {
                                GUI_HowToUse_Common_Access.Text = "ACCESS DENIED";
                            }
                            else if (myindicatorstatus == 1 || myindicatorstatus == 2)
                            {
                                GUI_HowToUse_Common_Access.Text = "ACCESS ALLOWED";
                            }
                            else
                            {
                                GUI_HowToUse_Common_Access.Text = "ACCESS STATUS UNKNOWN";
                            }
                        }

                    }
                    catch
                    { };

                }));
            }
        }
        #endregion
    }
}
