/*
 * Builds and tears down a borderless, always-on-top 550×400 settings window for the footprint
 * indicator, and fills the chart builder's selection list. Create_Indicators_Window runs
 * synchronously on the chart's dispatcher. It places the existing Indicators_Window near the mouse
 * and stacks a border and a canvas in one grid. It then adds a title strip, logo, close and
 * expiration icons, name and link labels, a divider and seven section buttons that share one
 * style, and calls each section builder. Remove_Indicators_Window reverses this asynchronously,
 * detaching handlers, running each section's _Destructor, closing the window and nulling the
 * fields. FillSelectComboBox and GUI_Chart_Builder_Style rely on the builder list and the toolbar
 * chart type list sharing the same indexes as TotalChartTypes.
 */
#region Using declarations
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using System.Windows.Controls;
using System.Windows.Shapes;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript.DrawingTools;
using EvraLor_Helper;
using SharpDX;
using NinjaTrader.NinjaScript.AddOns;
using System.IO.Ports;
using System.Windows.Threading;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Controls;
using System.IO.Compression;
using NinjaTrader.Core.FloatingPoint;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        #region indicator settings
        /// <summary>
        /// Fills the already constructed Indicators_Window with its whole layout; the window object
        /// itself is not created here, so it must be non-null before this runs. The window is only
        /// shown by code elsewhere.
        /// </summary>
        private void Create_Indicators_Window()
        {
            // With no chart hosting the indicator there is no dispatcher to build on, so nothing
            // is created and the GUI_ fields keep their previous values.
            if (ChartControl == null) return;
            // WPF elements must be created on the thread that owns them, so the build runs on the
            // chart's UI thread; Invoke blocks the caller until the whole layout exists.
            ChartControl.Dispatcher.Invoke(new Action(() =>
            {
                // Индикаторы - Footprints

                #region window
                Indicators_Window.Width = 550; // Ширина
                // The border below uses the same 550×400 size, so the visible frame exactly fills
                // the window.
                Indicators_Window.Height = 400; // Высота
                Indicators_Window.ResizeMode = System.Windows.ResizeMode.NoResize;
                // With no system title bar or frame, the title strip and name label act as the
                // drag handles, and the close icon is the only built-in way to dismiss the window.
                Indicators_Window.WindowStyle = System.Windows.WindowStyle.None;
                Indicators_Window.Topmost = true;
                // Win32 cursor position in screen pixels, used to open the window next to where
                // the user clicked.
                POINT lpPoint;
                GetCursorPos(out lpPoint);
                // Offsets place the window left of and below the pointer; for a cursor at (800,
                // 300) the window opens with Left 575 and Top 340.
                Indicators_Window.Left = (Int32)lpPoint.X - 225;
                Indicators_Window.Top = (Int32)lpPoint.Y + 40;
                Indicators_Window.Title = "#Footprint settings";
                // Border and canvas go into the same grid cell; the border is added first, so it
                // draws underneath and serves as the dark background for everything on the canvas.
                GUI_Grid = new Grid();

                GUI_Border = new Border
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(64, 64, 64)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138)),
                    BorderThickness = new System.Windows.Thickness(1),
                    Width = 550,
                    Height = 400,
                    Margin = new System.Windows.Thickness(0, 0, 0, 0),
                };
                GUI_Grid.Children.Add(GUI_Border);

                // Canvas children are positioned only through their Margin values, measured from
                // the canvas's top-left corner, so each margin below acts as an absolute x, y
                // position inside the window.
                GUI_Canvas = new Canvas
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top
                };
                GUI_Grid.Children.Add(GUI_Canvas);

                // A 25-pixel strip across the full 550 width; its left-button press starts a
                // window drag.
                GUI_Title = new Border
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 196, 222)),
                    BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(138, 138, 138)),
                    BorderThickness = new System.Windows.Thickness(1),
                    Width = 550,
                    Height = 25,
                    Margin = new System.Windows.Thickness(0, 0, 0, 0),
                };
                GUI_Title.MouseLeftButtonDown += IndicatorWindow_MouseDown;
                GUI_Canvas.Children.Add(GUI_Title);

                GUI_Image_Logo = new System.Windows.Controls.Image();
                GUI_Image_Logo.Width = 120;
                GUI_Image_Logo.Height = 100;
                GUI_Image_Logo.Margin = new System.Windows.Thickness(20, 35, 0, 0);
                // The logo arrives as a base64 string and is turned into bytes for the bitmap
                // decoder.
                var imageData = Convert.FromBase64String(EvraLor_Gray_Logo());
                var image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the bitmap no longer reads
                // from the MemoryStream afterwards.
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(imageData);
                image.EndInit();
                GUI_Image_Logo.Source = image;
                GUI_Canvas.Children.Add(GUI_Image_Logo);

                GUI_Close_Icon = new System.Windows.Controls.Image();
                GUI_Close_Icon.Cursor = System.Windows.Input.Cursors.Hand;
                GUI_Close_Icon.Width = 20;
                GUI_Close_Icon.Height = 20;
                // x 527 plus the 20-pixel width ends at 547, which keeps the icon inside the
                // 550-pixel title strip at its right edge.
                GUI_Close_Icon.Margin = new System.Windows.Thickness(527, 2, 0, 0);
                imageData = Convert.FromBase64String(Remove_Icon());
                image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(imageData);
                image.EndInit();
                GUI_Close_Icon.Source = image;
                // Hide_Indicator_Window is attached as a new delegate here and detached with an
                // equal new delegate in Remove_Indicators_Window; delegates with the same target
                // and method compare equal, so the removal matches.
                GUI_Close_Icon.MouseLeftButtonUp += new MouseButtonEventHandler(Hide_Indicator_Window);
                GUI_Canvas.Children.Add(GUI_Close_Icon);

                // No Source is set here, so this icon stays blank until other code assigns an
                // image; clicking it calls OpenAuthorizator.
                Expiration_Icon = new System.Windows.Controls.Image();
                Expiration_Icon.Cursor = System.Windows.Input.Cursors.Hand;
                Expiration_Icon.Width = 16;
                Expiration_Icon.Height = 16;
                Expiration_Icon.Margin = new System.Windows.Thickness(4, 4, 0, 0);
                Expiration_Icon.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OpenAuthorizator);
                GUI_Canvas.Children.Add(Expiration_Icon);
                
                GUI_Indicator_Name = new System.Windows.Controls.Label
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = "#Footprint Indicator Settings ",
                    FontSize = 12,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),
                    Margin = new System.Windows.Thickness(20, 0, 0, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };
                // The label lies over the title strip and would otherwise swallow the press, so it
                // gets the same drag handler.
                GUI_Indicator_Name.MouseLeftButtonDown += IndicatorWindow_MouseDown;
                GUI_Canvas.Children.Add(GUI_Indicator_Name);

                // Placed at y 360, below the last section button at y 330, in the left column; a
                // left-button release on it calls evralor_com_clicked.
                GUI_Indicator_Url = new System.Windows.Controls.Label
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = "https://evralor.example",
                    FontSize = 12,
                    MinWidth = 128,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 224, 0)),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new System.Windows.Thickness(15, 360, 0, 0),
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial")
                };
                GUI_Indicator_Url.PreviewMouseLeftButtonUp += evralor_com_clicked;
                GUI_Canvas.Children.Add(GUI_Indicator_Url);

                // The divider runs from y 35 to y 385 at x 165, separating the left column of
                // buttons (x 15 plus a minimum width of 128, ending near x 143) from the section
                // content area.
                GUI_Vertical_Line = new System.Windows.Shapes.Rectangle
                {
                    Stroke = Brushes.White,
                    Margin = new System.Windows.Thickness(165.0, 35.0, 0.0, 0.0),
                    Height = 350,
                    Width = 1,
                    StrokeThickness = 1
                };
                GUI_Canvas.Children.Add(GUI_Vertical_Line);

                // One shared style gives all seven section buttons the same look: a dark fill and
                // light text by default, with different colors on hover, press or default.
                Style buttonStyle = new Style();
                buttonStyle.TargetType = typeof(System.Windows.Controls.Button);
                // The custom template replaces the platform button chrome, and its Background,
                // BorderBrush and BorderThickness bindings pull those values from the styled
                // button, so the setters and triggers below control what is drawn.
                ControlTemplate template = new ControlTemplate(typeof(System.Windows.Controls.Button));
                FrameworkElementFactory border = new FrameworkElementFactory(typeof(System.Windows.Controls.Button));
                border.SetBinding(Border.BackgroundProperty, new Binding { RelativeSource = RelativeSource.TemplatedParent, Path = new PropertyPath("Background") });
                border.SetBinding(Border.BorderBrushProperty, new Binding { RelativeSource = RelativeSource.TemplatedParent, Path = new PropertyPath("BorderBrush") });
                border.SetBinding(Border.BorderThicknessProperty, new Binding { RelativeSource = RelativeSource.TemplatedParent, Path = new PropertyPath("BorderThickness") });
                template.VisualTree = border;
                FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ContentPresenter));
                border.AppendChild(textBlockFactory);
                border.SetValue(Button.HorizontalContentAlignmentProperty, System.Windows.HorizontalAlignment.Left);
                border.SetValue(Button.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Center);
                border.SetValue(Button.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left);
                border.SetValue(Button.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
                border.SetValue(Button.FontSizeProperty, 12.0);
                // MaxHeight and Height both fix buttons at 21 pixels; with 25-pixel vertical steps
                // between most buttons this leaves a 4-pixel gap.
                border.SetValue(Button.MaxHeightProperty, 21.0); // высота
                border.SetValue(Button.HeightProperty, 21.0); // высота
                border.SetValue(Button.MinWidthProperty, 128.0); // ширина
                border.SetValue(Button.FontWeightProperty, System.Windows.FontWeights.Normal);
                border.SetValue(Button.FontStretchProperty, System.Windows.FontStretches.Normal);
                border.SetValue(Button.FontFamilyProperty, new System.Windows.Media.FontFamily("Calibri, Arial"));
                border.SetValue(Button.PaddingProperty, new System.Windows.Thickness(0, 0, 0, 1));
                border.SetValue(Button.BorderThicknessProperty, new System.Windows.Thickness(1, 1, 1, 1));
                border.SetValue(Button.ToolTipProperty, "");
                buttonStyle.Setters.Add(new Setter { Property = Button.ForegroundProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)) });
                buttonStyle.Setters.Add(new Setter { Property = Button.BackgroundProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(64, 64, 64)) });
                buttonStyle.Setters.Add(new Setter { Property = Button.BorderBrushProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(119, 119, 119)) });
                buttonStyle.Setters.Add(new Setter { Property = Button.TemplateProperty, Value = template });
                // When several triggers are true at once, the one later in the collection wins; a
                // pressed button is also under the mouse, so the pressed colors, added after this
                // trigger, take effect while it is held.
                var mouseOverTrigger = new Trigger { Property = Button.IsMouseOverProperty, Value = true };
                mouseOverTrigger.Setters.Add(new Setter { Property = Button.BorderBrushProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(17, 119, 221)) });
                mouseOverTrigger.Setters.Add(new Setter { Property = Button.BackgroundProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(66, 96, 127)) });
                buttonStyle.Triggers.Add(mouseOverTrigger);
                var pressedTrigger = new Trigger { Property = System.Windows.Controls.Button.IsPressedProperty, Value = true };
                pressedTrigger.Setters.Add(new Setter { Property = Button.BorderBrushProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(119, 119, 119)) });
                pressedTrigger.Setters.Add(new Setter { Property = Button.BackgroundProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(82, 112, 143)) });
                buttonStyle.Triggers.Add(pressedTrigger);
                var defaultedTrigger = new Trigger { Property = System.Windows.Controls.Button.IsDefaultProperty, Value = true };
                defaultedTrigger.Setters.Add(new Setter { Property = Button.BorderBrushProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(119, 119, 119)) });
                defaultedTrigger.Setters.Add(new Setter { Property = Button.BackgroundProperty, Value = new SolidColorBrush(System.Windows.Media.Color.FromRgb(82, 112, 143)) });
                buttonStyle.Triggers.Add(defaultedTrigger);
                // Кнопка - How To Start
                GUI_Indicator_AboutButton = new Button
                {
                    Content = "   How To Start",
                    Margin = new System.Windows.Thickness(15, 160, 0, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                // Кнопка - Summary Indicators
                GUI_Indicator_SummaryButton = new Button
                {
                    Content = "   Summary Indicators",
                    Margin = new System.Windows.Thickness(15, 195, 0, 0)
                };
                // Кнопка - Imbalances
                GUI_Indicator_ImbalanceButton = new Button
                {
                    Content = "   Imbalances",
                    Margin = new System.Windows.Thickness(15, 220, 0, 0)
                };
                // Кнопка - Unfinished Auctions
                GUI_Indicator_UnfinishedButton = new Button
                {
                    Content = "   Unfinished Auctions",
                    Margin = new System.Windows.Thickness(15, 245, 0, 0)
                };
                // Кнопка - Value Area - POC
                GUI_Indicator_ValueAreaPOC = new Button
                {
                    Content = "   Value Area / POC",
                    Margin = new System.Windows.Thickness(15, 270, 0, 0)
                };
                // Кнопка - Color Settings
                GUI_Indicator_ColorSettings = new Button
                {
                    Content = "   Color Settings",
                    Margin = new System.Windows.Thickness(15, 305, 0, 0)
                };
                // Кнопка - Chart Builder
                GUI_Indicator_ChartBuilder = new Button
                {
                    Content = "   Chart Builder",
                    Margin = new System.Windows.Thickness(15, 330, 0, 0)
                };

                // Buttons sit at y 160, 195, 220, 245, 270, 305 and 330. The 35-pixel steps before
                // Summary and before Color Settings split them into three visual groups, and the
                // 25-pixel steps keep each group tight.
                GUI_Indicator_AboutButton.Style = buttonStyle;
                GUI_Indicator_SummaryButton.Style = buttonStyle;
                GUI_Indicator_ImbalanceButton.Style = buttonStyle;
                GUI_Indicator_UnfinishedButton.Style = buttonStyle;
                GUI_Indicator_ValueAreaPOC.Style = buttonStyle;
                GUI_Indicator_ColorSettings.Style = buttonStyle;
                GUI_Indicator_ChartBuilder.Style = buttonStyle;
                // Using the Preview (tunnelling) event means IndicatorButtonClick receives the
                // press before the button handles it itself; all seven buttons share one handler,
                // which has to tell them apart by sender.
                GUI_Indicator_AboutButton.PreviewMouseLeftButtonDown += IndicatorButtonClick;
                GUI_Indicator_SummaryButton.PreviewMouseLeftButtonDown += IndicatorButtonClick;
                GUI_Indicator_ImbalanceButton.PreviewMouseLeftButtonDown += IndicatorButtonClick;
                GUI_Indicator_UnfinishedButton.PreviewMouseLeftButtonDown += IndicatorButtonClick;
                GUI_Indicator_ValueAreaPOC.PreviewMouseLeftButtonDown += IndicatorButtonClick;
                GUI_Indicator_ColorSettings.PreviewMouseLeftButtonDown += IndicatorButtonClick;
                GUI_Indicator_ChartBuilder.PreviewMouseLeftButtonDown += IndicatorButtonClick;
                GUI_Canvas.Children.Add(GUI_Indicator_AboutButton);
                GUI_Canvas.Children.Add(GUI_Indicator_SummaryButton);
                GUI_Canvas.Children.Add(GUI_Indicator_ImbalanceButton);
                GUI_Canvas.Children.Add(GUI_Indicator_UnfinishedButton);
                GUI_Canvas.Children.Add(GUI_Indicator_ValueAreaPOC);
                GUI_Canvas.Children.Add(GUI_Indicator_ColorSettings);
                GUI_Canvas.Children.Add(GUI_Indicator_ChartBuilder);

                // Each section builder called here has a matching _Destructor call in
                // Remove_Indicators_Window, in the same order; a new section needs both calls.
                GUI_How_To_Start();
                GUI_Summary_Indicators();
                GUI_Imbalance_Indicators();
                GUI_Unfinished_Indicators();
                GUI_ValueAreaPOC_Indicators();
                GUI_Color_Settings();
                GUI_Chart_Builder();

                // The content is assigned only after every child exists, so the window receives
                // the finished tree in one step.
                Indicators_Window.Content = GUI_Grid;
                // Detached again in Remove_Indicators_Window before that method's own Close call.
                Indicators_Window.Closing += Indicators_Window_Closing;
                #endregion

            }));
        }
        /// <summary>
        /// Attached to MouseLeftButtonDown only, so the left button is always down when DragMove
        /// runs, which WPF requires.
        /// </summary>
        private void IndicatorWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Indicators_Window.DragMove();
        }
        /// <summary>
        /// Queued with InvokeAsync, so it returns before the teardown runs; until the queued work
        /// executes, the controls and Indicators_Window still exist.
        /// </summary>
        private void Remove_Indicators_Window()
        {
            if (ChartControl == null) return;
            ChartControl.Dispatcher.InvokeAsync(new Action(() =>
            {
                // A null grid means the layout was never built or was already removed, so repeated
                // calls do nothing further.
                if (GUI_Grid == null) return;
                // Each empty catch swallows a failure, such as a null field, and skips only the
                // rest of its own block; the nested blocks let later steps still run.
                try
                {
                    GUI_Indicator_AboutButton.PreviewMouseLeftButtonDown -= IndicatorButtonClick;
                    GUI_Indicator_SummaryButton.PreviewMouseLeftButtonDown -= IndicatorButtonClick;
                    GUI_Indicator_ImbalanceButton.PreviewMouseLeftButtonDown -= IndicatorButtonClick;
                    GUI_Indicator_UnfinishedButton.PreviewMouseLeftButtonDown -= IndicatorButtonClick;
                    GUI_Indicator_ValueAreaPOC.PreviewMouseLeftButtonDown -= IndicatorButtonClick;
                    GUI_Indicator_ColorSettings.PreviewMouseLeftButtonDown -= IndicatorButtonClick;
                    GUI_Indicator_ChartBuilder.PreviewMouseLeftButtonDown -= IndicatorButtonClick;
                    GUI_Title.MouseLeftButtonDown -= IndicatorWindow_MouseDown;
                    GUI_Indicator_Name.MouseLeftButtonDown -= IndicatorWindow_MouseDown;
                    GUI_Indicator_Url.PreviewMouseLeftButtonUp -= evralor_com_clicked;
                }
                catch { };
                // Each control is removed from the canvas and its field set to null, so a later
                // Create_Indicators_Window builds fresh instances. If a field is already null
                // here, the statements after it in this block are skipped.
                try
                {
                    GUI_Canvas.Children.Remove(GUI_Title); GUI_Title = null;
                    GUI_Canvas.Children.Remove(GUI_Image_Logo); GUI_Image_Logo = null;
                    GUI_Close_Icon.MouseLeftButtonUp -= new MouseButtonEventHandler(Hide_Indicator_Window);
                    GUI_Canvas.Children.Remove(GUI_Close_Icon); GUI_Close_Icon = null;
                    Expiration_Icon.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(this.OpenAuthorizator);
                    GUI_Canvas.Children.Remove(Expiration_Icon); Expiration_Icon = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_Name); GUI_Indicator_Name = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_Url); GUI_Indicator_Url = null;
                    GUI_Canvas.Children.Remove(GUI_Vertical_Line); GUI_Vertical_Line = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_AboutButton); GUI_Indicator_AboutButton = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_SummaryButton); GUI_Indicator_SummaryButton = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_ImbalanceButton); GUI_Indicator_ImbalanceButton = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_UnfinishedButton); GUI_Indicator_UnfinishedButton = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_ValueAreaPOC); GUI_Indicator_ValueAreaPOC = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_ColorSettings); GUI_Indicator_ColorSettings = null;
                    GUI_Canvas.Children.Remove(GUI_Indicator_ChartBuilder); GUI_Indicator_ChartBuilder = null;
                    // Section teardown runs after the top-level controls are gone; a failure in
                    // one destructor skips the destructors that follow it.
                    try
                    {
                        GUI_How_To_Start_Destructor();
                        GUI_Summary_Indicators_Destructor();
                        GUI_Imbalance_Indicators_Destructor();
                        GUI_Unfinished_Indicators_Destructor();
                        GUI_ValueAreaPOC_Indicators_Destructor();
                        GUI_Color_Settings_Destructor();
                        GUI_Chart_Builder_Destructor();
                    }
                    catch { };
                    try { GUI_Grid.Children.Remove(GUI_Canvas); GUI_Canvas = null; } catch { }
                    try { GUI_Grid.Children.Remove(GUI_Border); GUI_Border = null; } catch { }
                    // Detaching first means Indicators_Window_Closing does not run for this
                    // programmatic Close.
                    try { Indicators_Window.Closing -= Indicators_Window_Closing; } catch { }
                    try { Indicators_Window.Close(); } catch { }
                    GUI_Grid = null;
                }
                catch { }
                // This runs even when the steps above failed, so the window reference is always
                // dropped. A new window object must be assigned before Create_Indicators_Window is
                // used again.
                Indicators_Window = null;

            }));
        }
        #endregion

        #region Chart Builder
        /// <summary>
        /// Rebuilds the list from scratch, so calling it again does not duplicate entries.
        /// </summary>
        private void FillSelectComboBox()
        {
            GUI_ChartBuilder_SelectComboBox.Clear();
            int TotalChartTypes_Length = TotalChartTypes.Count();
            // Items are numbered from 1 while list index i stays equal to the TotalChartTypes
            // index; an entry whose name is Range at index 0 shows as 1. Range.
            for (Int32 i = 0; i < TotalChartTypes_Length; i++)
                GUI_ChartBuilder_SelectComboBox.Items.Add((i + 1).ToString() + ". " + TotalChartTypes[i].name);
        }

        /// <summary>
        /// Copies the toolbar's current chart type selection into ChartType_Edit_Index and shows
        /// the same entry in the builder list. This is only correct while both lists are filled in
        /// TotalChartTypes order. A toolbar index of -1 leaves the builder list with no selection.
        /// </summary>
        private void GUI_Chart_Builder_Style(bool enabled = false)
        {
            ChartType_Edit_Index = GUI_Toolbar_ChartType_ComboBox.SelectedIndex;
            GUI_ChartBuilder_SelectComboBox.SelectedIndex = ChartType_Edit_Index;
        }
        #endregion
    }
}
