/*
 * Builds and tears down the summary settings panel of the footprint indicator. The panel is a
 * canvas on GUI_Canvas holding four groups of seven drop-downs: chart top, chart bottom, above
 * candle and below candle. Below them sit controls for maximum cell height, maximum font size and
 * an actual-size check box. GUI_Summary_Indicators creates every control, fills each drop-down
 * with the names of all FootPrint_Summary_Indicator values, wires events to shared handlers and
 * then loads the saved selections through Rebuild_Legend_ComboBoxes.
 * GUI_Summary_Indicators_Destructor undoes this group by group, detaching handlers before removing
 * controls and nulling their fields. The panel is created with Visibility Hidden.
 */
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    #region Using declarations
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows.Media.Imaging;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using System.Net.Http;
    using EvraLor_Helper;

    using NinjaTrader.Core.FloatingPoint;
    using NinjaTrader.Gui.Tools;
    using NinjaTrader.NinjaScript.Indicators;
    using NinjaTrader.NinjaScript.DrawingTools;
    using Footprint_Types;
    #endregion

    public partial class EvraLorFootPrint : Indicator
    {
        #region
        /// <summary>
        /// Summary tiles to display indicators at the specific chart location or above/below candle
        /// </summary>
        #endregion

        #region

        private void GUI_Summary_Indicators()
        {
            // Root of the panel. Every control below is positioned by its Margin relative to this
            // canvas, so this one margin (190, 10) places the whole panel. The canvas is created
            // Hidden and stays hidden as far as this method goes.
            GUI_Summary_Canvas = new Canvas
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new Thickness(190, 10, 0, 0),
                Visibility = Visibility.Hidden,
            };

            // Attaching here puts the panel in the visual tree. The destructor removes it from
            // GUI_Canvas only as its last step, after its children are gone.
            GUI_Canvas.Children.Add(GUI_Summary_Canvas);

            // Chart Top Location
            GUI_Summary_Title_TopChartBorder = new Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb((byte)112, (byte)132, (byte)190)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 125,
                Height = 19,
                Margin = new Thickness(20, 25, 0, 0),
            };

            // The border is added before its label. Canvas children with equal z-index draw in
            // insertion order, so the label text paints over the coloured band.
            GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_TopChartBorder);

            // Same left edge and width as the border, but its top is 2 px higher (23 against 25),
            // so the text lands over the 19-px band. The other three titles keep the same 2-px
            // offset.
            GUI_Summary_Title_TopChart = new Label
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Content = "Chart Top Location",
                FontSize = 12,
                Width = 125,
                Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)255, (byte)255, (byte)255)),
                Margin = new Thickness(20, 23, 0, 0),
                FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
            };

            GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_TopChart);

            #region

            // Each group has seven rows. The loop below and the destructor loop both use 7 as a
            // literal, so all three places must change together.
            GUI_Summary_Top_Legend_Row = new ComboBox[7];
            GUI_Summary_Top_LegendList_Row = new Label[7];
            GUI_Summary_Bottom_Legend_Row = new ComboBox[7];
            GUI_Summary_Bottom_LegendList_Row = new Label[7];
            GUI_Summary_AboveCandle_Legend_Row = new ComboBox[7];
            GUI_Summary_AboveCandle_LegendList_Row = new Label[7];
            GUI_Summary_BelowCandle_Legend_Row = new ComboBox[7];
            GUI_Summary_BelowCandle_LegendList_Row = new Label[7];

            // Layout example: the top group's title band spans y 25 to 44. Rows start at 45 and
            // step by 16, so row 6 sits at 141 and ends at 157. That leaves room before the Above
            // Candle title at 175.
            for (int i = 0; i < 7; i++)
            {
                GUI_Summary_Top_Legend_Row[i] = new ComboBox
                {
                    Width = 125,
                    Height = 16,
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 10,
                    Margin = new Thickness(20, 45 + i * 16, 0, 0)
                };

                // The chart-bottom column repeats the top column shifted right to x 200, using the
                // same row heights.
                GUI_Summary_Bottom_Legend_Row[i] = new ComboBox
                {
                    Width = 125,
                    Height = 16,
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 10,
                    Margin = new Thickness(200, 45 + i * 16, 0, 0)
                };

                // Above-candle rows start at 195, exactly 150 px below the top rows. This matches
                // the 150-px gap between the two title rows. Row 6 ends at 307, just above the
                // cell-height row at 310.
                GUI_Summary_AboveCandle_Legend_Row[i] = new ComboBox
                {
                    Width = 125,
                    Height = 16,
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 10,
                    Margin = new Thickness(20, 195 + i * 16, 0, 0)
                };

                GUI_Summary_BelowCandle_Legend_Row[i] = new ComboBox
                {
                    Width = 125,
                    Height = 16,
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 10,
                    Margin = new Thickness(200, 195 + i * 16, 0, 0)
                };

                GUI_Summary_Top_Legend_Row[i].Items.Clear();
                GUI_Summary_Bottom_Legend_Row[i].Items.Clear();
                GUI_Summary_AboveCandle_Legend_Row[i].Items.Clear();
                GUI_Summary_BelowCandle_Legend_Row[i].Items.Clear();

                // Enum.GetValues returns the values sorted by their underlying number. Every
                // drop-down gets the same names in the same order, so a given SelectedIndex means
                // the same enum value in all 28 boxes. Index 0 is the lowest-valued member.
                foreach (FootPrint_Summary_Indicator Summary_indicator in (FootPrint_Summary_Indicator[])Enum.GetValues(typeof(FootPrint_Summary_Indicator)))
                {
                    GUI_Summary_Top_Legend_Row[i].Items.Add(Summary_indicator.Name());
                    GUI_Summary_Bottom_Legend_Row[i].Items.Add(Summary_indicator.Name());
                    GUI_Summary_AboveCandle_Legend_Row[i].Items.Add(Summary_indicator.Name());
                    GUI_Summary_BelowCandle_Legend_Row[i].Items.Add(Summary_indicator.Name());
                }

                // The default selection is set before SelectionChanged is subscribed, so it does
                // not call Legend_Row_SelectionChanged. Any exception here is swallowed, and the
                // row is still wired and added.
                try
                {
                    GUI_Summary_Top_Legend_Row[i].SelectedIndex = 0;
                    GUI_Summary_Bottom_Legend_Row[i].SelectedIndex = 0;
                    GUI_Summary_AboveCandle_Legend_Row[i].SelectedIndex = 0;
                    GUI_Summary_BelowCandle_Legend_Row[i].SelectedIndex = 0;
                }
                catch { }

                // All 28 drop-downs share Legend_Row_SelectionChanged as their handler. The
                // destructor removes each subscription in its own try block.
                GUI_Summary_Top_Legend_Row[i].SelectionChanged += Legend_Row_SelectionChanged;
                GUI_Summary_Bottom_Legend_Row[i].SelectionChanged += Legend_Row_SelectionChanged;
                GUI_Summary_AboveCandle_Legend_Row[i].SelectionChanged += Legend_Row_SelectionChanged;
                GUI_Summary_BelowCandle_Legend_Row[i].SelectionChanged += Legend_Row_SelectionChanged;

                GUI_Summary_Canvas.Children.Add(GUI_Summary_Top_Legend_Row[i]);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_Bottom_Legend_Row[i]);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_AboveCandle_Legend_Row[i]);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_BelowCandle_Legend_Row[i]);

                // A 20-px label sits directly left of its drop-down (x 0 against 20) and 2 px
                // higher (43 against 45). Its Content is not set here.
                GUI_Summary_Top_LegendList_Row[i] = new Label
                {
                    Width = 20,
                    Foreground = Brushes.White,
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 10,
                    Margin = new Thickness(0, 43 + i * 16, 0, 0)
                };

                // The number label for the bottom group sits at x 180, just left of that group's
                // drop-downs at 200.
                GUI_Summary_Bottom_LegendList_Row[i] = new Label
                {
                    Width = 20,
                    Foreground = Brushes.White,
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 10,
                    Margin = new Thickness(180, 43 + i * 16, 0, 0)
                };

                GUI_Summary_AboveCandle_LegendList_Row[i] = new Label
                {
                    Width = 20,
                    Foreground = Brushes.White,
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 10,
                    Margin = new Thickness(0, 193 + i * 16, 0, 0)
                };

                GUI_Summary_BelowCandle_LegendList_Row[i] = new Label
                {
                    Width = 20,
                    Foreground = Brushes.White,
                    FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
                    FontSize = 10,
                    Margin = new Thickness(180, 193 + i * 16, 0, 0)
                };

                // The labels are added after the drop-downs. They do not overlap them
                // horizontally, so the order here affects only the children list.
                GUI_Summary_Canvas.Children.Add(GUI_Summary_Top_LegendList_Row[i]);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_Bottom_LegendList_Row[i]);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_AboveCandle_LegendList_Row[i]);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_BelowCandle_LegendList_Row[i]);
            }

            #endregion

            // Chart Bottom Location
            GUI_Summary_Title_BottomChartBorder = new Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb((byte)112, (byte)132, (byte)190)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 125,
                Height = 19,
                Margin = new Thickness(200, 25, 0, 0),
            };

            // Chart-bottom title: same size and colour as the top title, placed at x 200 so it
            // heads the second column.
            GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_BottomChartBorder);

            GUI_Summary_Title_BottomChart = new Label
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Content = "Chart Bottom Location",
                FontSize = 12,
                Width = 125,
                Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)255, (byte)255, (byte)255)),
                Margin = new Thickness(200, 23, 0, 0),
                FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
            };

            GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_BottomChart);

            // Above Candle Title
            GUI_Summary_Title_AboveCandleBorder = new Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb((byte)112, (byte)132, (byte)190)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 125,
                Height = 19,
                Margin = new Thickness(20, 175, 0, 0),
            };

            // The Above Candle title band spans y 175 to 193, ending just above that group's first
            // row at 195.
            GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_AboveCandleBorder);

            GUI_Summary_Title_AboveCandle = new Label
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Content = "Above Candle",
                FontSize = 12,
                Width = 125,
                Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)255, (byte)255, (byte)255)),
                Margin = new Thickness(20, 173, 0, 0),
                FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
            };

            GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_AboveCandle);

            // Below Candle Title
            GUI_Summary_Title_BelowCandleBorder = new Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb((byte)112, (byte)132, (byte)190)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 125,
                Height = 19,
                Margin = new Thickness(200, 175, 0, 0),
            };

            // The Below Candle title mirrors the Above Candle title in the right-hand column.
            GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_BelowCandleBorder);

            GUI_Summary_Title_BelowCandle = new Label
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Content = "Below Candle",
                FontSize = 12,
                Width = 125,
                Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)255, (byte)255, (byte)255)),
                Margin = new Thickness(200, 173, 0, 0),
                FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
            };

            GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_BelowCandle);

            // Rebuild the summary selections.
            Summary_Indicators_Top_Input = Rebuild_Legend_ComboBoxes(Summary_Indicators_Top, GUI_Summary_Top_Legend_Row, GUI_Summary_Top_LegendList_Row);
            // These four calls run only after every drop-down exists and has its handler attached.
            // In WPF, any selection change they make therefore raises Legend_Row_SelectionChanged.
            // Each call pairs a stored setting with its own group's drop-down and label arrays,
            // and the result is written back to the matching Input field. Mixing up the arrays
            // would load one group's settings into another group.
            Summary_Indicators_Bottom_Input = Rebuild_Legend_ComboBoxes(Summary_Indicators_Bottom, GUI_Summary_Bottom_Legend_Row, GUI_Summary_Bottom_LegendList_Row);
            Summary_Indicators_AboveCandle_Input = Rebuild_Legend_ComboBoxes(Summary_Indicators_AboveCandle, GUI_Summary_AboveCandle_Legend_Row, GUI_Summary_AboveCandle_LegendList_Row);
            Summary_Indicators_BelowCandle_Input = Rebuild_Legend_ComboBoxes(Summary_Indicators_BelowCandle, GUI_Summary_BelowCandle_Legend_Row, GUI_Summary_BelowCandle_LegendList_Row);

            // Cell Height
            try
            {
                // Everything from here to the check box is in one try block. An exception at any
                // step, such as an invalid icon string, silently stops the remaining controls from
                // being created, wired or added. Their fields keep whatever they held before.
                GUI_Summary_Title_CellHeight = new Label
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Content = "Cell Maximum Height",
                    FontSize = 12,
                    Width = 125,
                    Foreground = new SolidColorBrush(Color.FromRgb((byte)224, (byte)224, (byte)224)),
                    Margin = new Thickness(20, 310, 0, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };

                // The displayed number is a snapshot of max_height_summary_cell taken at build
                // time. This method does not refresh it later.
                GUI_Summary_CellHeight = new Label
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    Content = max_height_summary_cell.ToString(),
                    FontSize = 12,
                    Width = 30,
                    Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)255, (byte)255, (byte)255)),
                    Margin = new Thickness(220, 310, 0, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };

                // The controls in this row sit side by side. The decrease icon occupies x 200 to
                // 220, the value label 220 to 250, and the increase icon starts at 250. The icons
                // sit 2 px lower (312) than the labels (310).
                GUI_Summary_CellHeight_Decrease = new Image();
                GUI_Summary_CellHeight_Decrease.Width = 20;
                GUI_Summary_CellHeight_Decrease.Height = 20;
                GUI_Summary_CellHeight_Decrease.Cursor = System.Windows.Input.Cursors.Hand;
                GUI_Summary_CellHeight_Decrease.Margin = new Thickness(200, 312, 0, 0);
                // Convert.FromBase64String throws FormatException on a malformed string. The
                // enclosing catch swallows that, so no icon or later control in this block is
                // built.
                System.IO.MemoryStream Summary_Height_Decrease = new System.IO.MemoryStream(Convert.FromBase64String(Decrease_Icon()));
                BitmapImage bitmap_Summary_Height_Decrease = new BitmapImage();

                bitmap_Summary_Height_Decrease.BeginInit();
                // With OnLoad, the bitmap reads the whole stream during EndInit. After that it no
                // longer depends on the MemoryStream.
                bitmap_Summary_Height_Decrease.CacheOption = BitmapCacheOption.OnLoad;
                bitmap_Summary_Height_Decrease.StreamSource = Summary_Height_Decrease;
                bitmap_Summary_Height_Decrease.EndInit();

                GUI_Summary_CellHeight_Decrease.Source = bitmap_Summary_Height_Decrease;
                // PreviewMouseLeftButtonUp is the tunnelling event raised when the left button is
                // released over the image, so the icon acts as a click target.
                GUI_Summary_CellHeight_Decrease.PreviewMouseLeftButtonUp += Decrease_Height_Size;

                GUI_Summary_CellHeight_Increase = new Image();
                GUI_Summary_CellHeight_Increase.Width = 20;
                GUI_Summary_CellHeight_Increase.Height = 20;
                GUI_Summary_CellHeight_Increase.Cursor = System.Windows.Input.Cursors.Hand;
                GUI_Summary_CellHeight_Increase.Margin = new Thickness(250, 312, 0, 0);

                // The increase icon is decoded the same way as the decrease icon, from its own
                // base64 string.
                System.IO.MemoryStream Summary_Height_Increase = new System.IO.MemoryStream(Convert.FromBase64String(Increase_Icon()));
                BitmapImage bitmap_Summary_Height_Increase = new BitmapImage();

                bitmap_Summary_Height_Increase.BeginInit();
                bitmap_Summary_Height_Increase.CacheOption = BitmapCacheOption.OnLoad;
                bitmap_Summary_Height_Increase.StreamSource = Summary_Height_Increase;
                bitmap_Summary_Height_Increase.EndInit();

                GUI_Summary_CellHeight_Increase.Source = bitmap_Summary_Height_Increase;
                GUI_Summary_CellHeight_Increase.PreviewMouseLeftButtonUp += Increase_Height_Size;

                // The row's four controls are added only after both icons decoded successfully. A
                // failure above therefore leaves none of this row on the canvas.
                GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_CellHeight);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_CellHeight);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_CellHeight_Increase);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_CellHeight_Decrease);

                // Font Height
                GUI_Summary_Title_FontHeight = new Label
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Content = "Maximum Font Size",
                    FontSize = 12,
                    Width = 125,
                    Foreground = new SolidColorBrush(Color.FromRgb((byte)224, (byte)224, (byte)224)),
                    Margin = new Thickness(20, 330, 0, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };

                // The font-size value label is a snapshot of max_font_summary_size, built like the
                // cell-height value label 20 px higher.
                GUI_Summary_FontHeight = new Label
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    Content = max_font_summary_size.ToString(),
                    FontSize = 12,
                    Width = 30,
                    Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)255, (byte)255, (byte)255)),
                    Margin = new Thickness(220, 330, 0, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };

                // The font row repeats the cell-height row 20 px lower: decrease icon at x 200,
                // increase icon at 250, y 332.
                GUI_Summary_FontHeight_Decrease = new Image();
                GUI_Summary_FontHeight_Decrease.Width = 20;
                GUI_Summary_FontHeight_Decrease.Height = 20;
                GUI_Summary_FontHeight_Decrease.Cursor = System.Windows.Input.Cursors.Hand;
                GUI_Summary_FontHeight_Decrease.Margin = new Thickness(200, 332, 0, 0);

                // The bitmap decoded for the cell-height row is reused here, so one BitmapImage
                // backs two Image controls and no second decode happens.
                GUI_Summary_FontHeight_Decrease.Source = bitmap_Summary_Height_Decrease;
                GUI_Summary_FontHeight_Decrease.PreviewMouseLeftButtonUp += Decrease_Font_Size;

                GUI_Summary_FontHeight_Increase = new Image();
                GUI_Summary_FontHeight_Increase.Width = 20;
                GUI_Summary_FontHeight_Increase.Height = 20;
                GUI_Summary_FontHeight_Increase.Cursor = System.Windows.Input.Cursors.Hand;
                GUI_Summary_FontHeight_Increase.Margin = new Thickness(250, 332, 0, 0);
                GUI_Summary_FontHeight_Increase.Source = bitmap_Summary_Height_Increase;
                // The font icons are wired to separate handlers (Decrease_Font_Size and
                // Increase_Font_Size), even though they share images with the height icons.
                GUI_Summary_FontHeight_Increase.PreviewMouseLeftButtonUp += Increase_Font_Size;

                GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_FontHeight);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_FontHeight);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_FontHeight_Increase);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_FontHeight_Decrease);

                // Auto Type Size
                GUI_Summary_Title_AutoSize = new Label
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                    Content = "Use Actual Chart Sizes",
                    FontSize = 12,
                    Width = 125,
                    Foreground = new SolidColorBrush(Color.FromRgb((byte)224, (byte)224, (byte)224)),
                    Margin = new Thickness(20, 350, 0, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };

                // IsChecked is set from Summary_AboveBelow_ActualSize in the initializer. This
                // happens before the Checked and Unchecked subscriptions, so the initial state
                // does not call AboveBelow_ActualSizeChange. The tooltip limits the setting to the
                // above/below candle groups.
                GUI_Summary_AutoSize = new CheckBox
                {
                    Margin = new Thickness(204, 350, 0, 0),
                    ToolTip = "Applies only to Above/Below Candle Summary Data",
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1),
                    IsChecked = Summary_AboveBelow_ActualSize
                };

                // Both transitions go to the same handler, so it runs whether the box is ticked or
                // cleared.
                GUI_Summary_AutoSize.Checked += AboveBelow_ActualSizeChange;
                GUI_Summary_AutoSize.Unchecked += AboveBelow_ActualSizeChange;

                GUI_Summary_Canvas.Children.Add(GUI_Summary_Title_AutoSize);
                GUI_Summary_Canvas.Children.Add(GUI_Summary_AutoSize);
            }
            catch
            { }
        }

        /// <summary>
        /// Undoes GUI_Summary_Indicators: per row, it detaches the handler, removes the controls
        /// and nulls the array slots. Then it does the same for the titles, the size controls and
        /// the check box, and finally the panel canvas. Most steps have their own try block, so a
        /// control that is already null or missing only skips its own block.
        /// </summary>
        void GUI_Summary_Indicators_Destructor()
        {
            // The loop bound 7 matches the array length used when building the panel.
            for (int i = 0; i < 7; i++)
            {
                // Handlers are removed before Items.Clear below. Clearing a drop-down drops its
                // selection, which can raise SelectionChanged, so without this order the handler
                // could run during teardown. Each group gets its own try block, so one failure
                // does not leave the other three subscribed.
                try
                {
                    GUI_Summary_Top_Legend_Row[i].SelectionChanged -= Legend_Row_SelectionChanged;
                }
                catch
                { }

                try
                {
                    GUI_Summary_Bottom_Legend_Row[i].SelectionChanged -= Legend_Row_SelectionChanged;
                }
                catch
                { }

                try
                {
                    GUI_Summary_AboveCandle_Legend_Row[i].SelectionChanged -= Legend_Row_SelectionChanged;
                }
                catch
                { }

                try
                {
                    GUI_Summary_BelowCandle_Legend_Row[i].SelectionChanged -= Legend_Row_SelectionChanged;
                }
                catch
                { }

                try
                {
                    // The drop-down and its number label share one try block. If removing or
                    // clearing the drop-down throws, the label is not removed from the canvas,
                    // although its slot is still nulled below.
                    GUI_Summary_Canvas.Children.Remove(GUI_Summary_Top_Legend_Row[i]);
                    GUI_Summary_Top_Legend_Row[i].Items.Clear();
                    GUI_Summary_Canvas.Children.Remove(GUI_Summary_Top_LegendList_Row[i]);
                }
                catch
                { }

                // The slots are nulled outside the try block, so they are cleared even when
                // removal failed. The arrays themselves are kept; only their entries are released.
                GUI_Summary_Top_Legend_Row[i] = null;
                GUI_Summary_Top_LegendList_Row[i] = null;

                try
                {
                    GUI_Summary_Canvas.Children.Remove(GUI_Summary_Bottom_Legend_Row[i]);
                    GUI_Summary_Bottom_Legend_Row[i].Items.Clear();
                    GUI_Summary_Canvas.Children.Remove(GUI_Summary_Bottom_LegendList_Row[i]);
                }
                catch
                { }

                // The bottom group is torn down the same way: remove, clear, then null the slots.
                GUI_Summary_Bottom_Legend_Row[i] = null;
                GUI_Summary_Bottom_LegendList_Row[i] = null;

                try
                {
                    GUI_Summary_Canvas.Children.Remove(GUI_Summary_AboveCandle_Legend_Row[i]);
                    GUI_Summary_AboveCandle_Legend_Row[i].Items.Clear();
                    GUI_Summary_Canvas.Children.Remove(GUI_Summary_AboveCandle_LegendList_Row[i]);
                }
                catch
                { }

                // The above-candle slots are nulled after their removal attempt.
                GUI_Summary_AboveCandle_Legend_Row[i] = null;
                GUI_Summary_AboveCandle_LegendList_Row[i] = null;

                try
                {
                    GUI_Summary_Canvas.Children.Remove(GUI_Summary_BelowCandle_Legend_Row[i]);
                    GUI_Summary_BelowCandle_Legend_Row[i].Items.Clear();
                    GUI_Summary_Canvas.Children.Remove(GUI_Summary_BelowCandle_LegendList_Row[i]);
                }
                catch
                { }

                // The below-candle slots are nulled last in each iteration.
                GUI_Summary_BelowCandle_Legend_Row[i] = null;
                GUI_Summary_BelowCandle_LegendList_Row[i] = null;
            }

            try
            {
                // All eight title controls are removed in one block, each border and label
                // followed by nulling its field. A throw partway stops the rest of this block but
                // not the blocks after it.
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_TopChartBorder);
                GUI_Summary_Title_TopChartBorder = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_TopChart);
                GUI_Summary_Title_TopChart = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_BottomChartBorder);
                GUI_Summary_Title_BottomChartBorder = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_BottomChart);
                GUI_Summary_Title_BottomChart = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_AboveCandleBorder);
                GUI_Summary_Title_AboveCandleBorder = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_AboveCandle);
                GUI_Summary_Title_AboveCandle = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_BelowCandleBorder);
                GUI_Summary_Title_BelowCandleBorder = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_BelowCandle);
                GUI_Summary_Title_BelowCandle = null;
            }
            catch
            { }

            try
            {
                // Handlers are detached before their controls are removed and nulled. Because this
                // whole block shares one try, a null control throws at its own line and skips
                // every later line in the block. That can happen when the build stopped early.
                GUI_Summary_CellHeight_Increase.PreviewMouseLeftButtonUp -= Increase_Height_Size;
                GUI_Summary_CellHeight_Decrease.PreviewMouseLeftButtonUp -= Decrease_Height_Size;
                GUI_Summary_FontHeight_Increase.PreviewMouseLeftButtonUp -= Increase_Font_Size;
                GUI_Summary_FontHeight_Decrease.PreviewMouseLeftButtonUp -= Decrease_Font_Size;
                GUI_Summary_AutoSize.Checked -= AboveBelow_ActualSizeChange;
                GUI_Summary_AutoSize.Unchecked -= AboveBelow_ActualSizeChange;
                // Canvas removal and field nulling follow the same order as the build: title,
                // value label, increase icon, decrease icon, for the cell-height row and then the
                // font row.
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_CellHeight);
                GUI_Summary_Title_CellHeight = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_CellHeight);
                GUI_Summary_CellHeight = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_CellHeight_Increase);
                GUI_Summary_CellHeight_Increase = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_CellHeight_Decrease);
                GUI_Summary_CellHeight_Decrease = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_FontHeight);
                GUI_Summary_Title_FontHeight = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_FontHeight);
                GUI_Summary_FontHeight = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_FontHeight_Increase);
                GUI_Summary_FontHeight_Increase = null;
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_FontHeight_Decrease);
                GUI_Summary_FontHeight_Decrease = null;
                // Both check-box-row controls are removed before either field is nulled, unlike
                // the paired remove-then-null pattern above.
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_Title_AutoSize);
                GUI_Summary_Canvas.Children.Remove(GUI_Summary_AutoSize);
                GUI_Summary_Title_AutoSize = null;
                GUI_Summary_AutoSize = null;
            }
            catch
            { }

            // The panel canvas is detached from GUI_Canvas only after its children were removed.
            // This step is outside any try block, so a failure here reaches the caller.
            GUI_Canvas.Children.Remove(GUI_Summary_Canvas);
            GUI_Summary_Canvas = null;
        }
        #endregion
    }
}
