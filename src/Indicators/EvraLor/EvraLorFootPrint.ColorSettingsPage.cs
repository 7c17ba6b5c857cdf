/*
 * Builds the Colors tab of the indicator's custom panel as a hidden canvas placed inside
 * GUI_Canvas. The canvas holds a scroll viewer whose content is a two-column grid of rows with
 * alternating shading. Section header rows (0, 10, 19, 31, 50, 57 and 60) are turned into dark
 * bars that span both columns and carry a title label. The rows between them are filled by
 * ColorPicker calls, each given a row index, a caption, a Workspace color and two delegates that
 * move a color between Selected and the Workspace or an indicator property. A reset-all button
 * goes in one extra row after the last, and a hidden color dialog is then built on the same grid:
 * hex and RGB text boxes, a brightness strip, a hue spectrum, a preview swatch, two slider markers
 * and Close and Reset buttons, all wired to the named handlers.
 */
#region Using declarations
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using FontFamily = System.Windows.Media.FontFamily;
using Point = System.Windows.Point;
using Brush = System.Windows.Media.Brush;
using Cursors = System.Windows.Input.Cursors;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
#endregion

//This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    using Footprint_Types;

    #region GUI Functions

    public partial class EvraLorFootPrint : Indicator
    {
        /// <summary>
        /// Colors Tab Cell
        /// </summary>
        private void GUI_Color_Settings()
        {
            // RowH holds one RowDefinition per configurable row, and the border arrays below get
            // the same length. Every row index used later (headers up to 60, pickers up to 63)
            // must therefore be below ColorSettings_Rows, or the RowBorderLeft accesses throw
            // IndexOutOfRangeException.
            RowDefinition[] RowH = new RowDefinition[ColorSettings_Rows];
            RowBorderLeft = new Border[ColorSettings_Rows];
            RowBorderRight = new Border[ColorSettings_Rows];

            // These three fields are allocated fresh with one slot per row. Calling this method
            // again replaces them, and the border arrays above, with new empty arrays.
            ColorPicker_OutLine = new Border[ColorSettings_Rows];
            ColorPicker_ComboBox = new ComboBox[ColorSettings_Rows];
            ColorPicker_Label = new Label[ColorSettings_Rows];

            // brush (light gray 240) and brush2 (white) alternate as row shading, and brush3 is
            // the darker blue fill used for section header bars.
            Brush brush = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            Brush brush2 = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            Brush brush3 = new SolidColorBrush(Color.FromRgb(80, 100, 142));


            // The canvas sits 180 units from the left and 35 from the top of GUI_Canvas and starts
            // Hidden. Nothing on this tab shows until its Visibility is changed elsewhere in the
            // class.
            GUI_ColorSettings_Canvas = new Canvas() { 
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(180, 35, 0, 0),
                Width = 366,
                Visibility = Visibility.Hidden,
            };
            GUI_Canvas.Children.Add(GUI_ColorSettings_Canvas);

            // The viewer is 10 units narrower than its 366-wide canvas and has a fixed height of
            // 349. Rows are 30 high, so the grid is far taller than that and scrolls. Setting the
            // scroll bar to Visible, rather than Auto, keeps its width reserved at all times, so
            // the layout does not shift.
            scrollViewer = new ScrollViewer() { 
                VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
                Width = 356,
                Height = 349,
                Margin = new Thickness(0,0,0,0),
            };
            GUI_ColorSettings_Canvas.Children.Add(scrollViewer);

            #region GroupLabels

            // Seven section titles share one style. The white text is meant to sit on the brush3
            // header bars, so each label is added to the grid only after its bar, which keeps it
            // drawn on top.
            GUI_ColorSettings_VolumeChartTile = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Volume Chart Colors",
                FontSize = 12,
                Foreground = Brushes.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial"),
            };
            GUI_ColorSettings_DeltaChartTile = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Delta Chart Colors",
                FontSize = 12,
                Foreground = Brushes.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial"),
            };
            GUI_ColorSettings_FpChartTile = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Footprint Chart Colors",
                FontSize = 12,
                Foreground = Brushes.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial"),
            };
            GUI_ColorSettings_SummaryChartTile = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Summary Indicators Colors",
                FontSize = 12,
                Foreground = Brushes.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial"),
            };
            GUI_ColorSettings_ImbalanceChartTile = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Imbalance Indicator Colors",
                FontSize = 12,
                Foreground = Brushes.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial"),
            };
            GUI_ColorSettings_UnfinishedChartTile = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Unfinished Auction Colors",
                FontSize = 12,
                Foreground = Brushes.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial"),
            };
            GUI_ColorSettings_ValueAreaChartTile = new Label()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Value Area Colors",
                FontSize = 12,
                Foreground = Brushes.White,
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial"),
            };
            #endregion
                
                    
            // The grid is filled completely before it is assigned as the scroll viewer's content
            // at the very end of the method.
            GUI_ColorSettings_Grid = new Grid();

            // Each pass creates the row definition and both cell borders for row i. Header rows
            // are built here like the others and reshaped afterwards.
            for (int i = 0; i < ColorSettings_Rows; i++)
            {
                // A fixed height of 30 per row keeps row positions predictable. For example, the
                // reset row placed after them starts at ColorSettings_Rows × 30.
                RowH[i] = new RowDefinition()
                {
                    Height = new GridLength(30),
                };
                    
                GUI_ColorSettings_Grid.RowDefinitions.Add(RowH[i]);

                // Only columns 0 and 1 receive children. Their widths, 221 + 110 = 331, fit inside
                // the 356-wide viewer with its scroll bar showing.
                GUI_ColorSettings_Grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(221), // Element 1
                });

                GUI_ColorSettings_Grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(110), // Element 2
                });

                // Even rows get white and odd rows get light gray, so row 1 is gray and row 2 is
                // white. The -1 top margin pulls each border up by one unit so its top edge
                // overlaps the bottom edge of the row above, drawing one gray line between rows
                // instead of two.
                RowBorderLeft[i] = new Border()
                {
                    Background = (i % 2 == 0 ? brush2 : brush),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Margin = new Thickness(0, -1, 0, 0),
                };

                // The right cell is also shifted one unit left, so its left edge overlaps the left
                // cell's right edge and the vertical divider is a single line.
                RowBorderRight[i] = new Border()
                {
                    Background = (i % 2 == 0 ? brush2 : brush),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Margin = new Thickness(-1, -1, 0, 0),
                };

                // Both borders take row i, with the left border in column 0 and the right border
                // in column 1.
                Grid.SetRow(RowBorderLeft[i], i);
                Grid.SetColumn(RowBorderLeft[i], 0);

                Grid.SetRow(RowBorderRight[i], i);
                Grid.SetColumn(RowBorderRight[i], 1);

                GUI_ColorSettings_Grid.Children.Add(RowBorderLeft[i]);
                GUI_ColorSettings_Grid.Children.Add(RowBorderRight[i]);
            }

            // Row 0 becomes the first section header. The margin is reset to zero because there is
            // no row above it to overlap.
            RowBorderLeft[0].Background = brush3;
            RowBorderLeft[0].Margin = new Thickness(0, 0, 0, 0);

            // The left border is stretched over both columns and the right border is removed from
            // the grid, so the header reads as one bar. RowBorderRight[0] stays in the array but
            // is no longer displayed.
            Grid.SetColumnSpan(RowBorderLeft[0], 2);
            GUI_ColorSettings_Grid.Children.Remove(RowBorderRight[0]);

            // The title is placed over the same row and span as the bar. Because it is added after
            // the bar, it draws above it.
            Grid.SetRow(GUI_ColorSettings_VolumeChartTile, 0);
            Grid.SetColumn(GUI_ColorSettings_VolumeChartTile, 0);
            Grid.SetColumnSpan(GUI_ColorSettings_VolumeChartTile, 2);
            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettings_VolumeChartTile);

            // Every picker call follows this pattern. The first delegate writes Selected's color
            // into a Workspace field as a uint, and that field is the same one passed as the third
            // argument in every call. The second delegate loads Selected from the matching
            // indicator property through ToColor. Both delegates read the Selected field when they
            // run, not when they are created, so they act on whatever Selected holds at that
            // moment.
            ColorPicker(1, "Low Volumes Bg", Workspace.ClusterBackground,
            delegate { Workspace.ClusterBackground = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_LowV_Background.ToColor()); });

            ColorPicker(2, "Low Volumes Font", Workspace.ClusterFontColor,
            delegate { Workspace.ClusterFontColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_LowV_FontColor.ToColor()); });

            // Rows 1 to 9 form the volume section. Background and font colors are interleaved by
            // row index, not grouped by kind.
            ColorPicker(3, "Normal Volumes Bg", Workspace.BackgroundVColor_Minor,
            delegate { Workspace.BackgroundVColor_Minor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_MinorV_Background.ToColor()); });

            ColorPicker(4, "High Volumes Bg", Workspace.BackgroundVColor_Major,
            delegate { Workspace.BackgroundVColor_Major = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_MajorV_Background.ToColor()); });

            ColorPicker(5, "Normal Volumes Font", Workspace.FontVColor_MinorMajor,
            delegate { Workspace.FontVColor_MinorMajor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_Minor_Major_FontColor.ToColor()); });

            // The arrow characters are part of the caption text and are displayed as written.
            ColorPicker(6, "High ←→ Top Volumes Bg", Workspace.BackgroundVColor_AboveMajor,
            delegate { Workspace.BackgroundVColor_AboveMajor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_AboveMajorV_Background.ToColor()); });

            ColorPicker(7, "High Volumes Font", Workspace.FontVColor_AboveMajor,
            delegate { Workspace.FontVColor_AboveMajor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_Above_Major_FontColor.ToColor()); });

            ColorPicker(8, "Top Volumes Bg", Workspace.BackgroundVColor_TopMajor,
            delegate { Workspace.BackgroundVColor_TopMajor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_TopV_Background.ToColor()); });

            ColorPicker(9, "Top Volumes Font", Workspace.FontVColor_TopMajor,
            delegate { Workspace.FontVColor_TopMajor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_Top_Major_FontColor.ToColor()); });

            // Row 10 is turned into the delta section header using the same recipe as row 0. Its
            // color rows are 11 to 18.
            RowBorderLeft[10].Background = brush3;
            RowBorderLeft[10].Margin = new Thickness(0, 0, 0, 0);

            Grid.SetColumnSpan(RowBorderLeft[10], 2);
            GUI_ColorSettings_Grid.Children.Remove(RowBorderRight[10]);

            Grid.SetRow(GUI_ColorSettings_DeltaChartTile, 10);
            Grid.SetColumn(GUI_ColorSettings_DeltaChartTile, 0);
            Grid.SetColumnSpan(GUI_ColorSettings_DeltaChartTile, 2);
            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettings_DeltaChartTile);

            // In the delta rows, each setting comes as a normal and a Max variant, for positive
            // and negative sides and for background and font.
            ColorPicker(11, "Positive Delta/Ask Bg", Workspace.BackgroundDeltaPColor,
            delegate { Workspace.BackgroundDeltaPColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(EvraLor_Positive_Background.ToColor()); });

            ColorPicker(12, "Positive Delta/Ask Max Bg", Workspace.BackgroundDeltaPMaxColor,
            delegate { Workspace.BackgroundDeltaPMaxColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(EvraLor_PMax_Background.ToColor()); });

            ColorPicker(13, "Positive Delta/Ask Font", Workspace.FontDeltaPColor,
            delegate { Workspace.FontDeltaPColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(EvraLor_Positive_FontColor.ToColor()); });

            ColorPicker(14, "Positive Delta/Ask Max Font", Workspace.FontDeltaPMaxColor,
            delegate { Workspace.FontDeltaPMaxColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(EvraLor_PMax_FontColor.ToColor()); });

            ColorPicker(15, "Negative Delta/Bid Bg", Workspace.BackgroundDeltaNColor,
            delegate { Workspace.BackgroundDeltaNColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(EvraLor_Negative_Background.ToColor()); });

            ColorPicker(16, "Negative Delta/Bid Max Bg", Workspace.BackgroundDeltaNMaxColor,
            delegate { Workspace.BackgroundDeltaNMaxColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(EvraLor_NMax_Background.ToColor()); });

            ColorPicker(17, "Negative Delta/Bid Font", Workspace.FontDeltaNColor,
            delegate { Workspace.FontDeltaNColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(EvraLor_Negative_FontColor.ToColor()); });

            ColorPicker(18, "Negative Delta/Bid Max Font", Workspace.FontDeltaNMaxColor,
            delegate { Workspace.FontDeltaNMaxColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(EvraLor_NMax_FontColor.ToColor()); });

            // Row 19 is the header for the footprint section, which covers rows 20 to 30.
            RowBorderLeft[19].Background = brush3;
            RowBorderLeft[19].Margin = new Thickness(0, 0, 0, 0);

            Grid.SetColumnSpan(RowBorderLeft[19], 2);
            GUI_ColorSettings_Grid.Children.Remove(RowBorderRight[19]);

            Grid.SetRow(GUI_ColorSettings_FpChartTile, 19);
            Grid.SetColumn(GUI_ColorSettings_FpChartTile, 0);
            Grid.SetColumnSpan(GUI_ColorSettings_FpChartTile, 2);
            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettings_FpChartTile);

            ColorPicker(20, "Current Price Background", Workspace.Background_CurrentPrice,
            delegate { Workspace.Background_CurrentPrice = Selected.GetUintColor(); },
            delegate { Selected.SetColor(PricePanel_CurrentPrice_Background.ToColor()); });

            ColorPicker(21, "Current Price Font", Workspace.FontColor_CurrentPrice,
            delegate { Workspace.FontColor_CurrentPrice = Selected.GetUintColor(); },
            delegate { Selected.SetColor(PricePanel_CurrentPrice_FontColor.ToColor()); });

            // The bear and bull candle colors are kept in Workspace.BearColor and BullColor and
            // reloaded from Cluster_Bear_Color and Cluster_Bull_Color.
            ColorPicker(22, "Bear User Candle Color", Workspace.BearColor,
            delegate { Workspace.BearColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_Bear_Color.ToColor()); });

            ColorPicker(23, "Bull User Candle Color", Workspace.BullColor,
            delegate { Workspace.BullColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Cluster_Bull_Color.ToColor()); });

            // The caption and the fourth argument are computed once, from
            // Fill_CellBG_Before_Profile_Drawn as it stands when this method runs. When the option
            // is off, the caption gets a "[‼] " prefix and an explanatory text. When it is on, the
            // prefix is dropped and an empty string is passed. Changing the option later leaves
            // this text as it is until the method runs again.
            ColorPicker(24, (!Fill_CellBG_Before_Profile_Drawn ? "[‼] " : "") + "Volume Profile Background", Workspace.VolumeProfileBGColor,
            delegate { Workspace.VolumeProfileBGColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VolumeProfileBGColor.ToColor()); },
            !Fill_CellBG_Before_Profile_Drawn ? "This color is not used now as it requires global option: [Fill Background on Profiles]" : "");

            // This row uses the same conditional caption and text as the row above, since it
            // depends on the same option.
            ColorPicker(25, (!Fill_CellBG_Before_Profile_Drawn ? "[‼] " : "") + "Delta/AskBid Profile Background", Workspace.DeltaABProfileBGColor,
            delegate { Workspace.DeltaABProfileBGColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(DeltaABProfileBGColor.ToColor()); },
            !Fill_CellBG_Before_Profile_Drawn ? "This color is not used now as it requires global option: [Fill Background on Profiles]" : "");

            // The caption, the Workspace field and the property that reloads Selected have
            // different names in this row. The bindings in the delegates decide which value is
            // used.
            ColorPicker(26, "POC Color", Workspace.CellPocColor,
            delegate { Workspace.CellPocColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(COT_Color.ToColor()); });

            ColorPicker(27, "POC Border", Workspace.CellPocBg,
            delegate { Workspace.CellPocBg = Selected.GetUintColor(); },
            delegate { Selected.SetColor(COT_Border.ToColor()); });

            ColorPicker(28, "Candle Grid Lines", Workspace.CellGridColor,
            delegate { Workspace.CellGridColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(CellGridColor.ToColor()); });

            ColorPicker(29, "Candle Profile Border Color", Workspace.CellProfileStrokeColor,
            delegate { Workspace.CellProfileStrokeColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(CellProfileStrokeColor.ToColor()); });

            ColorPicker(30, "Candle Border Color", Workspace.BorderColor,
            delegate { Workspace.BorderColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(CandleBorderColor.ToColor()); });

            // Row 31 is the header for the summary section. Its rows, 32 to 49, make up the
            // longest section on the tab.
            RowBorderLeft[31].Background = brush3;
            RowBorderLeft[31].Margin = new Thickness(0, 0, 0, 0);

            Grid.SetColumnSpan(RowBorderLeft[31], 2);
            GUI_ColorSettings_Grid.Children.Remove(RowBorderRight[31]);

            Grid.SetRow(GUI_ColorSettings_SummaryChartTile, 31);
            Grid.SetColumn(GUI_ColorSettings_SummaryChartTile, 0);
            Grid.SetColumnSpan(GUI_ColorSettings_SummaryChartTile, 2);
            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettings_SummaryChartTile);

            // Rows 32 to 45 come in pairs of a normal and a Max background for each summary value.
            // Rows 46 to 49 cover font colors and the cell border color.
            ColorPicker(32, "Volume Background", Workspace.PanelVolumeBG,
            delegate { Workspace.PanelVolumeBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_Volume_Background.ToColor()); });

            ColorPicker(33, "Volume Max Background", Workspace.PanelVolumeMaxBG,
            delegate { Workspace.PanelVolumeMaxBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_Volume_MaxBackground.ToColor()); });

            ColorPicker(34, "Delta+ Background", Workspace.PanelDeltaPosBG,
            delegate { Workspace.PanelDeltaPosBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_DeltaPos_Background.ToColor()); });

            ColorPicker(35, "Delta+ Max Background", Workspace.PanelDeltaPosMaxBG,
            delegate { Workspace.PanelDeltaPosMaxBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_DeltaPos_MaxBackground.ToColor()); });

            ColorPicker(36, "Delta- Background", Workspace.PanelDeltaNegBG,
            delegate { Workspace.PanelDeltaNegBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_DeltaNeg_Background.ToColor()); });

            ColorPicker(37, "Delta- Max Background", Workspace.PanelDeltaNegMaxBG,
            delegate { Workspace.PanelDeltaNegMaxBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_DeltaNeg_MaxBackground.ToColor()); });

            ColorPicker(38, "Cumulative Delta Bg", Workspace.PanelCumDeltaBG,
            delegate { Workspace.PanelCumDeltaBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_CumDelta_Background.ToColor()); });

            ColorPicker(39, "Cumulative Delta Max Bg", Workspace.PanelCumDeltaMaxBG,
            delegate { Workspace.PanelCumDeltaMaxBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_CumDelta_MaxBackground.ToColor()); });

            ColorPicker(40, "MinMax Delta- Bg", Workspace.PanelMinDeltaBG,
            delegate { Workspace.PanelMinDeltaBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_MinDelta_Background.ToColor()); });

            ColorPicker(41, "MinMax Delta- Max Bg", Workspace.PanelMinDeltaMaxBG,
            delegate { Workspace.PanelMinDeltaMaxBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_MinDelta_MaxBackground.ToColor()); });

            ColorPicker(42, "MinMax Delta+ Bg", Workspace.PanelMaxDeltaBG,
            delegate { Workspace.PanelMaxDeltaBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_MaxDelta_Background.ToColor()); });

            ColorPicker(43, "MinMax Delta+ Max Bg", Workspace.PanelMaxDeltaMaxBG,
            delegate { Workspace.PanelMaxDeltaMaxBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_MaxDelta_MaxBackground.ToColor()); });

            ColorPicker(44, "Delta/Volume Bg", Workspace.PanelDeltaVBG,
            delegate { Workspace.PanelDeltaVBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_DeltaV_Background.ToColor()); });

            ColorPicker(45, "Delta/Volume Max Bg", Workspace.PanelDeltaVMaxBG,
            delegate { Workspace.PanelDeltaVMaxBG = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_DeltaV_MaxBackground.ToColor()); });

            ColorPicker(46, "Volume Font Color", Workspace.PanelVolumeColor,
            delegate { Workspace.PanelVolumeColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_Panel_Volume_FontColor.ToColor()); });

            ColorPicker(47, "Delta Positive Font Color", Workspace.PanelDeltaPositiveColor,
            delegate { Workspace.PanelDeltaPositiveColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_Panel_Delta_Positive_FontColor.ToColor()); });

            ColorPicker(48, "Delta Negative Font Color", Workspace.PanelDeltaNegativeColor,
            delegate { Workspace.PanelDeltaNegativeColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_Panel_Delta_Negative_FontColor.ToColor()); });

            ColorPicker(49, "Cell Borders Color", Workspace.PanelVDSeparator,
            delegate { Workspace.PanelVDSeparator = Selected.GetUintColor(); },
            delegate { Selected.SetColor(VD_Separator.ToColor()); });

            // Row 50 is the header for the imbalance section, which covers rows 51 to 56.
            RowBorderLeft[50].Background = brush3;
            RowBorderLeft[50].Margin = new Thickness(0, 0, 0, 0);

            Grid.SetColumnSpan(RowBorderLeft[50], 2);
            GUI_ColorSettings_Grid.Children.Remove(RowBorderRight[50]);

            Grid.SetRow(GUI_ColorSettings_ImbalanceChartTile, 50);
            Grid.SetColumn(GUI_ColorSettings_ImbalanceChartTile, 0);
            Grid.SetColumnSpan(GUI_ColorSettings_ImbalanceChartTile, 2);
            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettings_ImbalanceChartTile);

            ColorPicker(51, "Imbalance Ask Color", Workspace.Imbalance_Color_ASK,
            delegate { Workspace.Imbalance_Color_ASK = Selected.GetUintColor(); },
            delegate { Selected.SetColor(ImbalanceAskBg.ToColor()); });

            ColorPicker(52, "Imbalance Bid Color", Workspace.Imbalance_Color_BID,
            delegate { Workspace.Imbalance_Color_BID = Selected.GetUintColor(); },
            delegate { Selected.SetColor(ImbalanceBidBg.ToColor()); });
            
            ColorPicker(53, "Alt.Imbalance Ask Color", Workspace.CellAltImbalance_AskBg,
            delegate { Workspace.CellAltImbalance_AskBg = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Alternative_Imbalance_Color_ASK.ToColor()); });

            ColorPicker(54, "Alt.Imbalance Bid Color", Workspace.CellAltImbalance_BidBg,
            delegate { Workspace.CellAltImbalance_BidBg = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Alternative_Imbalance_Color_BID.ToColor()); });
            
            // Rows 55 and 56 use the same conditional-caption pattern as rows 24 and 25, keyed to
            // Imbalance_Highlight_OnPOC instead.
            ColorPicker(55, (!Imbalance_Highlight_OnPOC ? "[‼] " : "") + "Highlight POC Imbalance Color", Workspace.Imbalance_Highlight_OnPOC_StrokeColor,
            delegate { Workspace.Imbalance_Highlight_OnPOC_StrokeColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Imbalance_Highlight_OnPOC_Color.ToColor()); },
            !Imbalance_Highlight_OnPOC ? "This color is not used now as it requires global option: [HighLight Imbalance on POC]" : "");

            ColorPicker(56, (!Imbalance_Highlight_OnPOC ? "[‼] " : "") + "Highlight POC Alt.Imbalance Color", Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor,
            delegate { Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(Alternative_Imbalance_Highlight_OnPOC_Color.ToColor()); },
            !Imbalance_Highlight_OnPOC ? "This color is not used now as it requires global option: [HighLight Imbalance on POC]" : "");

            // Row 57 is the header for the unfinished-auction section, which has only rows 58 and
            // 59.
            RowBorderLeft[57].Background = brush3;
            RowBorderLeft[57].Margin = new Thickness(0, 0, 0, 0);

            Grid.SetColumnSpan(RowBorderLeft[57], 2);
            GUI_ColorSettings_Grid.Children.Remove(RowBorderRight[57]);

            Grid.SetRow(GUI_ColorSettings_UnfinishedChartTile, 57);
            Grid.SetColumn(GUI_ColorSettings_UnfinishedChartTile, 0);
            Grid.SetColumnSpan(GUI_ColorSettings_UnfinishedChartTile, 2);
            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettings_UnfinishedChartTile);

            ColorPicker(58, "Unfinished Auction ASK (on High)", Workspace.CellUnfinishedAuction_AskBg,
            delegate { Workspace.CellUnfinishedAuction_AskBg = Selected.GetUintColor(); },
            delegate { Selected.SetColor(UnfinishedAuction_Color_Ask.ToColor()); });

            ColorPicker(59, "Unfinished Auction BID (on Low)", Workspace.CellUnfinishedAuction_BidBg,
            delegate { Workspace.CellUnfinishedAuction_BidBg = Selected.GetUintColor(); },
            delegate { Selected.SetColor(UnfinishedAuction_Color_Bid.ToColor()); });

            // Row 60 is the header for the value area section. Rows 61 to 63 are the last pickers,
            // so 63 is the highest row index this method fills.
            RowBorderLeft[60].Background = brush3;
            RowBorderLeft[60].Margin = new Thickness(0, 0, 0, 0);

            Grid.SetColumnSpan(RowBorderLeft[60], 2);
            GUI_ColorSettings_Grid.Children.Remove(RowBorderRight[60]);

            Grid.SetRow(GUI_ColorSettings_ValueAreaChartTile, 60);
            Grid.SetColumn(GUI_ColorSettings_ValueAreaChartTile, 0);
            Grid.SetColumnSpan(GUI_ColorSettings_ValueAreaChartTile, 2);
            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettings_ValueAreaChartTile);

            ColorPicker(61, "Candle Value Area Line Color", Workspace.ValVahColor,
            delegate { Workspace.ValVahColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(ValVahColor.ToColor()); });

            ColorPicker(62, "Profile BG inside VA", Workspace.CellMProfileInColor,
            delegate { Workspace.CellMProfileInColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(CellMProfileInColor.ToColor()); });

            ColorPicker(63, "Profile BG outside VA", Workspace.CellMProfileOutColor,
            delegate { Workspace.CellMProfileOutColor = Selected.GetUintColor(); },
            delegate { Selected.SetColor(CellMProfileOutColor.ToColor()); });

            // This button resets every color in one step through ResetAllColors. It is 30 high
            // inside a 60-high row, which leaves space around it.
            GUI_ColorSettings_ResetAllColors = new Button()
            {
                Content = "Reset All Colors To Default",
                MinWidth = 210,
                Height = 30,
                FontSize = 10,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 0, 0),
                ToolTip = "",
            };

            // The loop has already added ColorSettings_Rows row definitions, so this extra row
            // gets index ColorSettings_Rows. That is the index used for the button below.
            RowDefinition resetRow = new RowDefinition()
            {
                Height = new GridLength(60),
            };
                    
            GUI_ColorSettings_Grid.RowDefinitions.Add(resetRow);

            Grid.SetRow(GUI_ColorSettings_ResetAllColors, ColorSettings_Rows);
            Grid.SetColumn(GUI_ColorSettings_ResetAllColors, 0);
            Grid.SetColumnSpan(GUI_ColorSettings_ResetAllColors, 2);
            // The handler is attached before the button is added, and the button receives its row,
            // column and span beforehand, so it appears already placed.
            GUI_ColorSettings_ResetAllColors.Click += new RoutedEventHandler(ResetAllColors);
            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettings_ResetAllColors);

            // custColor is the dialog's starting color. The hex box, the three RGB boxes and the
            // preview swatch are all seeded from it, so they agree when first shown.
            System.Windows.Media.Color custColor;

            #region Color Picker
            custColor = System.Windows.Media.Color.FromRgb(0, 100,0);

            // The dialog canvas is added to the grid without Grid.SetRow or Grid.SetColumn, so the
            // attached defaults put it in row 0, column 0, and its margin moves it 97 right and 33
            // down from there. It is added after every row and the reset button, so with equal
            // ZIndex it draws over them.
            GUI_ColorSettingsDialog_Canvas = new Canvas()
            {
                Width = 240,
                Height = 250,
                Margin = new Thickness(97, 33, 0, 0),
                Background = Brushes.Gray,
            };
            GUI_ColorSettingsDialog_Canvas.IsHitTestVisible = true;

            GUI_ColorSettings_Grid.Children.Add(GUI_ColorSettingsDialog_Canvas);

            // This border matches the canvas size and gives the dialog its light background and
            // black outline. It is added first, so every other dialog control draws above it.
            GUI_ColorSettingsDialog_Border = new Border()
            {
                Background = new SolidColorBrush(Color.FromRgb(224, 224, 224)),
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1),
                Width = 240,
                Height = 250,
                Margin = new Thickness(0, 0, 0, 0),
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_Border);

            // The label sits just left of the hex box at x 138 and ends before it.
            GUI_ColorSettingsDialog_HexColor_Label = new Label()
            {
                FontSize = 12,
                Content = "Hex Color #",
                Margin = new Thickness(74, 4, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                FontFamily = new FontFamily("Calibri, Arial"),
                Foreground = Brushes.Black,
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_HexColor_Label);

            // Each X2 placeholder formats one byte as two uppercase hex digits with a leading
            // zero, so (0, 100, 0) becomes "006400". MaxLength 6 allows exactly RRGGBB, with no
            // alpha and no leading '#', because the label already shows the '#'.
            GUI_ColorSettingsDialog_HexColor = new TextBox()
            {
                Width = 97,
                MaxLength = 6,
                Margin = new Thickness(138, 5, 0, 0),
                FontSize = 12,
                FontFamily = new FontFamily("Calibri, Arial"),
                Text = string.Format("{0:X2}{1:X2}{2:X2}", custColor.R, custColor.G, custColor.B),
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_HexColor);

            GUI_ColorSettingsDialog_RColor_Label = new Label()
            {
                FontSize = 12,
                Content = "Red",
                Margin = new Thickness(10, 34, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                FontFamily = new FontFamily("Calibri, Arial"),
                Foreground = Brushes.Black,
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_RColor_Label);

            // MaxLength 3 is enough for decimal values up to 255. The text box does not itself
            // restrict which characters are typed or what value they form.
            GUI_ColorSettingsDialog_RColor = new TextBox()
            {
                Width = 30,
                MaxLength = 3,
                Margin = new Thickness(40, 35, 0, 0),
                FontSize = 12,
                FontFamily = new FontFamily("Calibri, Arial"),
                Text = custColor.R.ToString(),
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_RColor);


            // The Green label and box follow the Red pair's layout, shifted right to x 85 and x
            // 125.
            GUI_ColorSettingsDialog_GColor_Label = new Label()
            {
                FontSize = 12,
                Content = "Green",
                Margin = new Thickness(85, 34, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                FontFamily = new FontFamily("Calibri, Arial"),
                Foreground = Brushes.Black,
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_GColor_Label);

            GUI_ColorSettingsDialog_GColor = new TextBox()
            {
                Width = 30,
                MaxLength = 3,
                Margin = new Thickness(125, 35, 0, 0),
                FontSize = 12,
                FontFamily = new FontFamily("Calibri, Arial"),
                Text = custColor.G.ToString(),
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_GColor);

            // The Blue pair sits at x 175 and x 205, which fills the row out to the 240-wide
            // dialog.
            GUI_ColorSettingsDialog_BColor_Label = new Label()
            {
                FontSize = 12,
                Content = "Blue",
                Margin = new Thickness(175, 34, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                FontFamily = new FontFamily("Calibri, Arial"),
                Foreground = Brushes.Black,
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_BColor_Label);

            GUI_ColorSettingsDialog_BColor = new TextBox()
            {
                Width = 30,
                MaxLength = 3,
                Margin = new Thickness(205, 35, 0, 0),
                FontSize = 12,
                FontFamily = new FontFamily("Calibri, Arial"),
                Text = custColor.B.ToString(),
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_BColor);

            // The handlers are subscribed only after each box's initial Text is set, so building
            // the dialog does not fire them. Any later Text change, typed or set in code, does.
            // The three RGB boxes share ColorRGBChanged.
            GUI_ColorSettingsDialog_RColor.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ColorRGBChanged);
            GUI_ColorSettingsDialog_GColor.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ColorRGBChanged);
            GUI_ColorSettingsDialog_BColor.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ColorRGBChanged);

            // The hex box has its own handler, separate from the shared RGB handler.
            GUI_ColorSettingsDialog_HexColor.TextChanged += new System.Windows.Controls.TextChangedEventHandler(HexColorChanged);


            // The brightness strip is 180×24 at (10, 70). A press is caught in the preview
            // (tunneling) phase, and drags are tracked through MouseMove.
            RGBGradient = new Canvas()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Width = 180,
                Height = 24,
                Margin = new Thickness(10, 70, 0, 0),
            };
            RGBGradient.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(RgbGradient_MouseClick);
            RGBGradient.MouseMove += new MouseEventHandler(RgbGradient_MouseMove);

            // Start and end points are relative to the strip's bounds, so (0, 0.5) to (1, 0.5)
            // runs the gradient left to right across the vertical center.
            LinearGradientBrush Hued = new LinearGradientBrush();
            Hued.StartPoint = new Point(0, 0.5);
            Hued.EndPoint = new Point(1, 0.5);

            MiddleStop = new GradientStop((Color)ColorConverter.ConvertFromString("#FF787878"), 0.5);

            // The stops run black at offset 0, the middle stop at 0.5 and white at 1, so the left
            // half of the strip darkens the middle color and the right half lightens it.
            Hued.GradientStops.Add(new GradientStop(Colors.Black, 0f));
            Hued.GradientStops.Add(MiddleStop);
            Hued.GradientStops.Add(new GradientStop(Colors.White, 1f));

            RGBGradient.Background = Hued;
            GUI_ColorSettingsDialog_Canvas.Children.Add(RGBGradient);

            // The hue column is 24×115 at (200, 96), to the right of the preview swatch, and uses
            // the same press and move hooks as the brightness strip.
            SpectrumGrid = new Grid()
            {
                Name = "SpectrumGrid",
                Width = 24,
                Height = 115,
                Margin = new Thickness(200, 96, 0, 0),
            };
            SpectrumGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SpectrumGrid_MouseClick);
            SpectrumGrid.MouseMove += new MouseEventHandler(SpectrumGrid_MouseMove);

            // Stop offsets are i / 7, and multiplying by 1.00 forces double division. Without it,
            // integer division would give offset 0 for every i below 7. With eight colors the
            // offsets run 0, 1/7, … up to 1, so i = 3 lands at about 0.4286.
            Footprint_Types.RGB[] hueColors = Footprint_Types.HSV.GradientSpectrum();
            LinearGradientBrush RainbowBackground;

            RainbowBackground = new LinearGradientBrush();
            // The gradient runs top to bottom. An EndPoint y of 1.02 stretches it 2 percent past
            // the grid's height, so offset 1 falls about 115 × 0.02 ≈ 2.3 units below the visible
            // bottom edge.
            RainbowBackground.StartPoint = new System.Windows.Point(0, 0);
            RainbowBackground.EndPoint = new System.Windows.Point(0.0, 1.02);

            for (int i = 0; i < hueColors.Length; i++)
            {
                GradientStop newColorGrad = new GradientStop(hueColors[i].Color(), (1.00 * i) / 7);
                RainbowBackground.GradientStops.Add(newColorGrad);
            }
            SpectrumGrid.Opacity = 1.0f;
            SpectrumGrid.Background = RainbowBackground;

            // RGBFromHSV(0, 1, 1) is hue 0 at full saturation and full value, which is pure red in
            // the HSV model. The brightness strip therefore starts as black, then red, then white.
            MiddleStop.Color = Footprint_Types.HSV.RGBFromHSV(0, 1, 1).Color();
            GUI_ColorSettingsDialog_Canvas.Children.Add(SpectrumGrid);

            // The preview swatch is 130×95 at (35, 108), between the left edge and the hue column,
            // and starts filled with custColor.
            GUI_ColorSettings_Fill = new Border()
            {
                Background = new SolidColorBrush(custColor),
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1),
                Width = 130,
                Height = 95,
                Margin = new Thickness(35, 108, 0, 0),
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettings_Fill);

            // Close sits centered under the swatch at y 220 and runs CloseColorPicker.
            GUI_ColorSettingsDialog_Close_Button = new Button()
            {
                Content = "Close",
                Width = 90,
                MinWidth = 60,
                Height = 20,
                FontSize = 8,
                Background = Brushes.Gray,
                Margin = new Thickness(75, 220, 0, 0),
                ToolTip = "",
                Cursor = Cursors.Hand,
            };
            GUI_ColorSettingsDialog_Close_Button.Click += new RoutedEventHandler(CloseColorPicker);

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_Close_Button);

            // Reset sits at the top-left, beside the hex label, and runs ResetColorPicker.
            GUI_ColorSettingsDialog_Reset_Button = new Button()
            {
                Content = "Reset",
                Width = 60,
                MinWidth = 60,
                Height = 20,
                FontSize = 8,
                Background = Brushes.Gray,
                Margin = new Thickness(10, 6, 0, 0),
                ToolTip = "",
                Cursor = Cursors.Hand,
            };
            GUI_ColorSettingsDialog_Reset_Button.Click += new RoutedEventHandler(ResetColorPicker);
                    
            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_Reset_Button);

            // 90 is half of the strip's 180 width, which places the marker at the strip's midpoint
            // where the middle stop sits. The margin below adds the strip's own left offset of 10,
            // giving x 100.
            Horizontal_Color_Slider_X = 90;

            // The marker is 26 high against the strip's 24 and starts at y 69 against 70, so it
            // overhangs the strip by one unit above and below. Its transparent fill leaves the
            // gradient visible through it.
            GUI_ColorSettingsDialog_HorizontalSlider = new Border()
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(2),
                Width = 5,
                Height = 26,
                Margin = new Thickness(10 + Horizontal_Color_Slider_X, 69, 0, 0),
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_HorizontalSlider);

            // The hue marker is 26 wide at x 199 against the column's 24 at x 200, so it overhangs
            // by one unit on each side. Its top at 154 is 58 below the column's top at 96, about
            // half of the 115 height (57.5).
            GUI_ColorSettingsDialog_VerticalSlider = new Border()
            {
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(2),
                Width = 26,
                Height = 5,
                Margin = new Thickness(199, 154, 0, 0),
            };

            GUI_ColorSettingsDialog_Canvas.Children.Add(GUI_ColorSettingsDialog_VerticalSlider);
            
            //Visibility
            GUI_ColorSettingsDialog_Canvas.Visibility = Visibility.Hidden;

            // The grid becomes the scroll viewer's content only here, after every row, border,
            // label, button and the dialog have been added to it.
            scrollViewer.Content = GUI_ColorSettings_Grid;

            #endregion
        }

        #endregion
    }
}
