/*
 * Tears down the footprint color-settings page and its color-picker dialog, runs that dialog's
 * color editing, and builds the Value Area / POC settings panel. The picker keeps one shared
 * color, Selected, and shows it in four places at once: the hex box, the R/G/B boxes, a vertical
 * hue spectrum and a horizontal gradient, each with a slider marker. A click on the gradient or
 * the spectrum picks which drag is live; mouse moves then turn the pointer position into a color
 * through Footprint_Types.HSV and write it to the text boxes. The hue lives in currH and the
 * gradient position in Horizontal_Color_Slider_X, so each control can rebuild Selected when the
 * other one moves. GUI_Color_Settings_Destructor detaches the handlers that tie these controls
 * together, then removes the controls.
 */
#region Using declarations
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Gui.Code;
using NinjaTrader.NinjaScript;
using NinjaTrader.Data;
#endregion
//This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {


        //************************************************************************************************************
        //**
        //** GUI COLOR SETTINGS
        //** V1 - COL - Simple Clcluster Settings Color
        //**
		
        
		
	#region Misc		
		
	#region Color Picker		
        private void GUI_Color_Settings_Destructor()
        {

            // One outer try covers the whole dialog teardown, so an exception from any step skips
            // the rest of it but not the final canvas removal below.
            try
            {


                // Each per-row removal sits in its own try/catch, so a failed removal of one
                // element still lets that row's other elements be removed and nulled.
                for (int i=0; i < ColorSettings_Rows; i++) {

                    try { GUI_ColorSettings_Grid.Children.Remove(RowBorderLeft[i]); } catch { }
                    RowBorderLeft[i] = null;                    
                    try { GUI_ColorSettings_Grid.Children.Remove(RowBorderRight[i]); } catch { }
                    RowBorderRight[i] = null;
                    
                    try { GUI_ColorSettings_Grid.Children.Remove(ColorPicker_OutLine[i]); } catch {}
                    ColorPicker_OutLine[i] = null;

                    // The combo box handler is detached in the same try as its removal, before the
                    // array slot is nulled, because detaching through a null slot would throw.
                    try {
                        GUI_ColorSettings_Grid.Children.Remove(ColorPicker_ComboBox[i]);
                        ColorPicker_ComboBox[i].DropDownOpened -= new EventHandler(OpenColorPicker);
                        GUI_ColorSettings_Grid.Children.Remove(ColorPicker_Label[i]);
                    }
                    catch { }                   
                    ColorPicker_ComboBox[i] = null;
                    ColorPicker_Label[i].PreviewMouseDown-= new MouseButtonEventHandler(CloseColorPicker);
                    ColorPicker_Label[i] = null;                    
                }

          
                // The section tiles are taken out of the grid before their fields are nulled, so
                // the grid holds no element the fields no longer reach.
                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettings_VolumeChartTile);
                GUI_ColorSettings_VolumeChartTile = null;

                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettings_DeltaChartTile);
                GUI_ColorSettings_DeltaChartTile = null;

                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettings_FpChartTile);
                GUI_ColorSettings_FpChartTile = null;

                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettings_ImbalanceChartTile);
                GUI_ColorSettings_ImbalanceChartTile = null;

                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettings_SummaryChartTile);
                GUI_ColorSettings_SummaryChartTile = null;

                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettings_UnfinishedChartTile);
                GUI_ColorSettings_UnfinishedChartTile = null;

                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettings_ValueAreaChartTile);
                GUI_ColorSettings_ValueAreaChartTile = null;

                // The Click handler is detached while the field still refers to the button; once
                // the field is nulled the button can no longer be reached to detach it.
                GUI_ColorSettings_ResetAllColors.Click -= new System.Windows.RoutedEventHandler(ResetAllColors);
                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettings_ResetAllColors);
                GUI_ColorSettings_ResetAllColors = null;

                // Detaches the grid-level click handler that closes the picker, so a press on the
                // grid during teardown does not call CloseColorPicker.
                GUI_ColorSettings_Grid.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(CloseColorPicker);


                // The text handlers are detached before the boxes are removed, so later text
                // changes on these boxes no longer run ColorRGBChanged or HexColorChanged.
                GUI_ColorSettingsDialog_RColor.TextChanged-= new TextChangedEventHandler(ColorRGBChanged);
                GUI_ColorSettingsDialog_GColor.TextChanged-= new TextChangedEventHandler(ColorRGBChanged);
                GUI_ColorSettingsDialog_BColor.TextChanged-= new TextChangedEventHandler(ColorRGBChanged);
                GUI_ColorSettingsDialog_HexColor.PreviewKeyDown-= new KeyEventHandler(TextBox_PreviewKeyDown);
                GUI_ColorSettingsDialog_HexColor.TextChanged-= new TextChangedEventHandler(HexColorChanged);

                GUI_ColorSettingsDialog_Close_Button.Click -= new System.Windows.RoutedEventHandler(CloseColorPicker);
                GUI_ColorSettingsDialog_Reset_Button.Click -= new System.Windows.RoutedEventHandler(ResetColorPicker);

                // Each dialog element is removed from the dialog canvas before its field is
                // nulled. Some fields are nulled further down, after the gradient handlers are
                // detached.
                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_Border);
                GUI_ColorSettingsDialog_Border=null;

                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_HexColor_Label);
                GUI_ColorSettingsDialog_HexColor_Label=null;
                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_HexColor);
                GUI_ColorSettingsDialog_HexColor=null;

                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_RColor_Label);
                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_RColor);

                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_GColor_Label);
                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_GColor);

                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_BColor_Label);
                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_BColor);

                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettings_Fill);

                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_Close_Button);
                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_Reset_Button);

                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_HorizontalSlider);
                GUI_ColorSettingsDialog_Canvas.Children.Remove(GUI_ColorSettingsDialog_VerticalSlider);

                // Mouse handlers on both gradients are detached before the fields are nulled
                // below, since they cannot be reached once the references are gone.
                RGBGradient.MouseMove-= new MouseEventHandler(RgbGradient_MouseMove);
                SpectrumGrid.MouseMove-= new MouseEventHandler(SpectrumGrid_MouseMove);

                SpectrumGrid.PreviewMouseLeftButtonDown-= new MouseButtonEventHandler(SpectrumGrid_MouseClick);
                RGBGradient.PreviewMouseLeftButtonDown-= new MouseButtonEventHandler(RgbGradient_MouseClick);

                GUI_ColorSettingsDialog_Canvas.Children.Remove(RGBGradient);
                GUI_ColorSettingsDialog_Canvas.Children.Remove(SpectrumGrid);
                RGBGradient=null;
                SpectrumGrid=null;

                GUI_ColorSettings_Fill = null;
                GUI_ColorSettingsDialog_HorizontalSlider = null;
                GUI_ColorSettingsDialog_VerticalSlider = null;
                GUI_ColorSettingsDialog_RColor_Label = null;
                GUI_ColorSettingsDialog_RColor = null;
                GUI_ColorSettingsDialog_GColor_Label = null;
                GUI_ColorSettingsDialog_GColor = null;
                GUI_ColorSettingsDialog_BColor_Label = null;
                GUI_ColorSettingsDialog_BColor = null;
                // Detaching a handler that is no longer attached has no effect, so these repeat
                // the earlier detaches without error.
                GUI_ColorSettingsDialog_Close_Button.Click-= new System.Windows.RoutedEventHandler(CloseColorPicker);
                GUI_ColorSettingsDialog_Close_Button = null;
                GUI_ColorSettingsDialog_Reset_Button.Click-= new System.Windows.RoutedEventHandler(ResetColorPicker);
                GUI_ColorSettingsDialog_Reset_Button = null;


                // The dialog canvas is removed from the grid only after all of its own children
                // are gone.
                GUI_ColorSettings_Grid.Children.Remove(GUI_ColorSettingsDialog_Canvas);
                GUI_ColorSettingsDialog_Canvas = null;

                // Clearing Content cuts the grid off from the scroll viewer before the grid field
                // is dropped. The scroll viewer is then taken off the color-settings canvas.
                scrollViewer.Content = null;                
                GUI_ColorSettings_Grid = null;


                GUI_ColorSettings_Canvas.Children.Remove(scrollViewer);
                scrollViewer = null;                
            }
            catch { }

            // Runs outside the try, so the color-settings canvas always leaves GUI_Canvas, even
            // when an earlier teardown step threw.
            GUI_Canvas.Children.Remove(GUI_ColorSettings_Canvas);
            GUI_ColorSettings_Canvas = null;
        }

        //Event Hexa color changed
        private void HexColorChanged( object sender, EventArgs e)
        {
            // Forwards the hex box's text event to the parameterless worker, which the spectrum
            // drag also calls directly.
            HexColorChanged();
        }

                //Calculate if Hex Value has a new color
        private void HexColorChanged()
        {
            // Waits for exactly six hex digits, so partial typing such as "FF00" changes nothing
            // until the value is complete.
            if (GUI_ColorSettingsDialog_HexColor.Text.Length != 6) { return; }
            // The current R/G/B boxes give fallback channel values; a box that will not parse
            // leaves its channel at 0.
            int R = 0;
            int G = 0;
            int B = 0;
            
            try
            {
                R = Convert.ToInt32(GUI_ColorSettingsDialog_RColor.Text);
            }
            catch     {    }
            try
            {
                G = Convert.ToInt32(GUI_ColorSettingsDialog_GColor.Text);
            }
            catch { }
            try
            {
                B = Convert.ToInt32(GUI_ColorSettingsDialog_BColor.Text);
            }
            catch { }
            
            // When "#FF" plus the hex text parses, the hex color wins over the boxes. For example,
            // "ff8000" gives R=255, G=128, B=0. When it fails to parse, the fallback values from
            // the boxes stay.
            try
            {
                var foo = (System.Windows.Media.Color) ColorConverter.ConvertFromString("#FF" + GUI_ColorSettingsDialog_HexColor.Text);
                R = foo.R;
                G = foo.G;
                B = foo.B;
            }
            catch { }

            // The modulo wraps values of 256 and above, so 300 becomes 44.
            R = R % 256;
            G = G % 256;
            B = B % 256;
            // Writing back normalizes the hex to upper-case digits, for example "ff8000" to
            // "FF8000". The three boxes then show the same channels in decimal.
            GUI_ColorSettingsDialog_HexColor.Text = String.Format("{0:X2}{1:X2}{2:X2}", R, G, B);
            GUI_ColorSettingsDialog_RColor.Text = R.ToString();
            GUI_ColorSettingsDialog_GColor.Text = G.ToString();
            GUI_ColorSettingsDialog_BColor.Text = B.ToString();

            Selected.R = (byte)R;
            Selected.G = (byte)G;
            Selected.B = (byte)B;

            // Paints the preview fill with the updated Selected color.
            GUI_ColorSettings_Fill.Background = new SolidColorBrush(Selected.Color());

            double H1;
            double S1;
            double V1;
            // Converts Selected back to hue and two more components, so the sliders follow a color
            // typed as text. The second out value lands in V1 and the third in S1.
            Footprint_Types.HSV.ColorToHSV(Selected.Color(), out H1, out V1, out S1);
            
            // The hue marker moves only when the returned hue is not negative. Its top offset is
            // the hue scaled to the spectrum height plus 94, clamped to 94..208. For example, a
            // scaled position of 50 gives 144, and any position past 114 stops at 208.
            if (H1 >= 0)
            {
                currH = H1; 
                double h = currH * SpectrumGrid.Height / 360.0;
                // MiddleStop is set to the full-strength color of the current hue, so the gradient
                // shows that hue.
                MiddleStop.Color = Footprint_Types.HSV.RGBFromHSV(currH, 1.0, 1.0).Color();
                double val = h + 96 - 2;
                if (val < 94) val = 94; if (val > 208) val = 208;
                GUI_ColorSettingsDialog_VerticalSlider.Margin = new Thickness(0 + 199, val, 0, 0);
            }

            double X;

            // Inverts the gradient's mapping from position to color. With width 200, S1=0.5 and
            // V1=1 gives X=50 (left half), while S1=1 and V1=0.4 gives X=200-40=160 (right half).
            // RgbGradient_MouseMove maps 160 back to 0.4 as its second argument.
            if ((S1 < V1) && S1 < 1.0)
            {
                X = S1 * RGBGradient.Width / 2.0;
            }
            else
            {
                X = RGBGradient.Width - (V1 * RGBGradient.Width / 2.0);
            }
            
            // Storing X lets a later hue drag rebuild the color at this same gradient position.
            Horizontal_Color_Slider_X = X;
            // The marker sits 7 units right of the color position, never below 8, on a fixed top
            // of 69. The gradient drag uses the same rule.
            double Hx = X + 7;
            if (Hx < 8) Hx = 8;
            GUI_ColorSettingsDialog_HorizontalSlider.Margin = new Thickness(0 + Hx, 69, 0, 0);
            ApplyNewColor();
        }

        //RGB Color changed ( text numbers)
        private void ColorRGBChanged( object sender, EventArgs e)
        {
            // Handles edits to any of the three decimal boxes: it rebuilds Selected from them and
            // then writes the hex box.
            int R = 0;
            int G = 0;
            int B = 0;
            // While any box is empty nothing happens, so clearing a box to retype it does not
            // reset the color to 0.
            if (GUI_ColorSettingsDialog_RColor.Text.Length == 0 || GUI_ColorSettingsDialog_GColor.Text.Length == 0 ||  GUI_ColorSettingsDialog_BColor.Text.Length == 0 ) 
                return;            
            // Text that will not parse counts as 0 for that channel.
            try
            {
                R = Convert.ToInt32(GUI_ColorSettingsDialog_RColor.Text);
            }
            catch { }
            try
            {
                G = Convert.ToInt32(GUI_ColorSettingsDialog_GColor.Text);
            }
            catch { }
            try
            {
                B = Convert.ToInt32(GUI_ColorSettingsDialog_BColor.Text);
            }
            catch { }
            // Channels wrap at 256, so typing 300 shows 44 and the hex gets "2C" for that channel.
            R = R % 256;
            G = G % 256;
            B = B % 256;

            Selected.R = (byte)R;
            Selected.G = (byte)G;
            Selected.B = (byte)B;

            GUI_ColorSettingsDialog_RColor.Text = R.ToString();
            GUI_ColorSettingsDialog_GColor.Text = G.ToString();
            GUI_ColorSettingsDialog_BColor.Text = B.ToString();

            // The hex box is written last; HexColorChanged is attached to its TextChanged event
            // and handles the fill and the sliders.
            GUI_ColorSettingsDialog_HexColor.Text = String.Format("{0:X2}{1:X2}{2:X2}", R, G, B);
        }

        //Event Color Gradient Click
        private void RgbGradient_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the gradient drag stays live, so a move handler for the other control does
            // nothing until its own click. The move handler is called straight away so the click
            // itself picks a color.
            GradientMove = true;
            SpectrumMove = false;
            RgbGradient_MouseMove(sender, e);
        }

        //Spectrum Gradient Click
        private void SpectrumGrid_MouseClick(object sender, MouseEventArgs e)
        {
            // Mirrors the gradient click: only the spectrum drag stays live, and the click point
            // is applied at once.
            GradientMove = false;
            SpectrumMove = true;
            SpectrumGrid_MouseMove(sender, e);
        }

        //** New Color Gradient Picker  

        //Verify if the user clicked on RGB Gradient
        private void RgbGradient_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only while the left button is held and this gradient's drag is the live one.
            if (e.LeftButton == MouseButtonState.Pressed && GradientMove)
            {
                Point position = e.GetPosition(sender as System.Windows.Controls.Canvas);
                double horizontalPos = position.X;
                double gWidth = RGBGradient.Width;
                // The raw pointer X is kept as the gradient position the hue drag reuses.
                Horizontal_Color_Slider_X = horizontalPos;

                byte R, G, B;

                // Left half: the second argument is held at 1 and the third rises from 0 to 1
                // across the half. With width 200, X=50 gives (currH, 1, 0.25).
                if (horizontalPos < gWidth/2) //Mostra cores puras
                {                    
                     Selected = Footprint_Types.HSV.RGBFromHSV(currH, 1.0 , horizontalPos / (gWidth/2.0) );    
                }
                else //mostra cores com Branco misturando
                {
                     // Right half: the third argument is held at 1 and the second falls from 1 to
                     // 0 toward the right edge. With width 200, X=150 gives (currH, 0.5, 1).
                     Selected = Footprint_Types.HSV.RGBFromHSV(currH, ((gWidth/2.0) - (horizontalPos- gWidth/2.0)) / (gWidth/2.0), 1.0);
                }
                R=Selected.R; G= Selected.G; B= Selected.B;

                GUI_ColorSettingsDialog_RColor.Text = R.ToString();
                GUI_ColorSettingsDialog_GColor.Text = G.ToString();
                GUI_ColorSettingsDialog_BColor.Text = B.ToString();
                // The hex box is written after the three channel boxes, so it holds the full new
                // color.
                GUI_ColorSettingsDialog_HexColor.Text = String.Format("{0:X2}{1:X2}{2:X2}", R, G, B);

                double Hx = horizontalPos + 7;
                if (Hx < 8) Hx = 8;
                GUI_ColorSettingsDialog_HorizontalSlider.Margin = new Thickness(0 + Hx, 69, 0, 0);
            }
        }

        //Spectrum Grid ( Vertical Gradient )
        private void SpectrumGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && SpectrumMove)
            {
                Point position = e.GetPosition(SpectrumGrid);
                double verticalPos = position.Y;
                // Hue is the pointer's share of the spectrum height times 360. At half the height
                // the hue is 180; at the top it is 0.
                currH = 360.0 * (verticalPos / SpectrumGrid.Height);

                MiddleStop.Color = Footprint_Types.HSV.RGBFromHSV(currH, 1.0, 1.0).Color();

                // Places the hue marker with the same offset and the same 94..208 clamp that
                // HexColorChanged uses.
                double val = verticalPos + 96 - 2;
                if (val < 94) val = 94; if (val > 208) val = 208;
                GUI_ColorSettingsDialog_VerticalSlider.Margin = new Thickness(0 + 199, val, 0, 0);

                double gWidth = RGBGradient.Width;
                // The variable is reused to hold the stored gradient position, so the color keeps
                // its place on the gradient while only the hue changes.
                verticalPos = Horizontal_Color_Slider_X;
                //Paint selected color

                if (verticalPos < gWidth / 2) //Mostra cores puras
                {
                    Selected = Footprint_Types.HSV.RGBFromHSV(currH, 1.0, verticalPos / (gWidth / 2.0));
                }
                else //mostra cores com Branco misturando
                {
                    Selected = Footprint_Types.HSV.RGBFromHSV(currH, ((gWidth / 2.0) - (verticalPos - gWidth / 2.0)) / (gWidth / 2.0), 1.0);
                }

                byte  R, G, B;
                R = Selected.R; G = Selected.G; B = Selected.B;

                GUI_ColorSettingsDialog_HexColor.Text = String.Format("{0:X2}{1:X2}{2:X2}", R, G, B);
                GUI_ColorSettingsDialog_RColor.Text = R.ToString();
                GUI_ColorSettingsDialog_GColor.Text = G.ToString();
                GUI_ColorSettingsDialog_BColor.Text = B.ToString();
                // Called directly so the fill, the markers and ApplyNewColor all follow the new
                // hue straight away.
                HexColorChanged(); //fill colors and confirm color                
            }
        }

		#endregion
        
        //*************************************************************
        //** V1 - COL - Color Picker
        
		#region Value Area STRUCT
		
        private void GUI_ValueAreaPOC_Indicators()
        {   //** THIS IS SIMPLE CHART INDICADORES

            // The panel starts collapsed and is added to GUI_Canvas; it stays hidden until its
            // Visibility is set elsewhere. Rows are stacked by their top margins: title at 22,
            // slider block at 41, chart and profile toggles at 100 and 125, POC toggle at 190, and
            // the POC options block from 210 to 290.
            GUI_ValueAreaPOC_Canvas = new System.Windows.Controls.Canvas()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new Thickness(190, 10, 0, 0),       //space from border chart
                Visibility = Visibility.Collapsed,
            };
            GUI_Canvas.Children.Add(GUI_ValueAreaPOC_Canvas);


            //** BACKGROUND FOR TITLE LABEL IN SIMPLE SETTINGS    
            GUI_ValueAreaPOC_SettingsBorder = new System.Windows.Controls.Border()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(80, 100, 142)),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 20,                
                Margin = new Thickness(0, 22, 0, 0),       //space from border chart
            };

            //** TITLE LABEL            
            GUI_ValueAreaPOC_Settings = new Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Content = "Value Area   [ " + ValueAreaPercent.ToString() + " % ] ",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                Margin = new Thickness(5, 20, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };

            // Gray block behind the value-area percentage slider, 55 high from a top of 41.
            GUI_ValueAreaPOC_Border = new System.Windows.Controls.Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(208, 208, 208)),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 55,               
                Margin = new Thickness(0, 41, 0, 0),       //space from border chart
            };
            // Children are drawn in the order they are added, so each colored border goes in
            // before its label and stays behind the text.
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_SettingsBorder);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_Settings);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_Border);

            // DrawSlider assigns the slider, title, min/max labels and text box through its ref
            // parameters. It gets 1 and 99 and the current ValueAreaPercent.
            DrawSlider(ref GUI_ValueAreaPOCSlider, ref GUI_ValueAreaPOC_Title, ref GUI_ValueAreaPOC_MinValue, ref GUI_ValueAreaPOC_MaxValue, ref GUI_ValueAreaPOC_TextBox, ref GUI_ValueAreaPOC_Canvas, 0, 50, 1, 99, (long)ValueAreaPercent, " Percent");
            // These handlers can only be attached after DrawSlider, because the slider and text
            // box fields are set by that call.
            GUI_ValueAreaPOCSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ValueAreaSlider_ValueChanged);
            GUI_ValueAreaPOC_TextBox.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(ValueAreaSlider_IsKeyboardFocusedChanged);

            GUI_ValueAreaPOC_VAChart_Border = new System.Windows.Controls.Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(112, 132, 190)),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 20,                
                Margin = new Thickness(0, 100, 0, 0),       //space from border chart
            };
            GUI_ValueAreaPOC_VAChart = new Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Content = "Enable Value Area (VAH/VAL prices) on Footprint chart",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                Margin = new Thickness(20, 98, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")            
            };
            GUI_ValueAreaPOC_Activate = new CheckBox()
            {
                Margin = new Thickness(5, 100, 0, 0),
                Cursor = Cursors.Hand,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };            
            // The initial state is set before the Checked/Unchecked handlers are attached, so
            // building the panel does not run the toggle handlers.
            GUI_ValueAreaPOC_Activate.IsChecked = Show_VAH_VAL;
            GUI_ValueAreaPOC_Activate.Checked += new RoutedEventHandler(Activate_Desactivate_ValueArea);
            GUI_ValueAreaPOC_Activate.Unchecked += new RoutedEventHandler(Activate_Desactivate_ValueArea);
            
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_VAChart_Border);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_VAChart);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_Activate);

            GUI_ValueAreaPOC_VAProfile_Border = new System.Windows.Controls.Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(112, 132, 190)),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 20,                
                Margin = new Thickness(0, 125, 0, 0),       //space from border chart
            };
            GUI_ValueAreaPOC_VAProfile = new Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Content = "Enable Full Value Area on Profile Chart Types",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                Margin = new Thickness(20, 123, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };
            GUI_ValueAreaPOC_ProfileActivate = new CheckBox()
            {
                Margin = new Thickness(5, 125, 0, 0),
                Cursor = Cursors.Hand,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            // Like the chart toggle, the initial state is set before the handlers are attached, so
            // building the panel does not run them.
            GUI_ValueAreaPOC_ProfileActivate.IsChecked = MarketProfile_ValueArea;
            GUI_ValueAreaPOC_ProfileActivate.Checked += new RoutedEventHandler(Activate_Desactivate_ValueAreaProfile);
            GUI_ValueAreaPOC_ProfileActivate.Unchecked += new RoutedEventHandler(Activate_Desactivate_ValueAreaProfile);
            
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_VAProfile_Border);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_VAProfile);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_ProfileActivate);

            
            GUI_ValueAreaPOC_POC_Border = new System.Windows.Controls.Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(112, 132, 190)),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 20,              
                Margin = new Thickness(0, 190, 0, 0),       //space from border chart
            };
            GUI_ValueAreaPOC_POC = new Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Content = "Enable POC levels (Price of highest volume in candle)",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                Margin = new Thickness(20, 188, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };
            GUI_ValueAreaPOC_POCActivate = new CheckBox()
            {
                Margin = new Thickness(5, 190, 0, 0),
                Cursor = Cursors.Hand
                ,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };


            // Lighter sub-panel under the POC toggle that holds the two POC options; its labels
            // use black text, unlike the white text on the blue header rows.
            GUI_ValueAreaPOC_POCBorder = new System.Windows.Controls.Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(224, 224, 224)),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 80,                
                Margin = new Thickness(0, 210, 0, 0),       //space from border chart
            };
            GUI_ValueAreaPOC_POCDoubleLineActivate = new CheckBox()
            {
                Margin = new Thickness(10, 220, 0, 0),
                Cursor = Cursors.Hand,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            GUI_ValueAreaPOC_POCDoubleLine = new Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Content = "Draw POC object using double width of lines",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
                Margin = new Thickness(30, 218, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };
            GUI_ValueAreaPOC_POCHighLightImbalanceActivate = new CheckBox()
            {
                Margin = new Thickness(10, 250, 0, 0),
                Cursor = Cursors.Hand,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            GUI_ValueAreaPOC_POCHighLightImbalance = new Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Content = "Highlight POC when POC and Imbalance on the same price",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
                Margin = new Thickness(30, 248, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };

            // All three POC checkboxes get their saved state first and their handlers only
            // afterwards, so the setup does not run Activate_Desactivate_POC or the option
            // handlers.
            GUI_ValueAreaPOC_POCActivate.IsChecked = ShowPOC;
            GUI_ValueAreaPOC_POCActivate.Checked += new RoutedEventHandler(Activate_Desactivate_POC);
            GUI_ValueAreaPOC_POCActivate.Unchecked += new RoutedEventHandler(Activate_Desactivate_POC);
            GUI_ValueAreaPOC_POCDoubleLineActivate.IsChecked = POC_DoubleLines;
            GUI_ValueAreaPOC_POCDoubleLineActivate.Checked += new RoutedEventHandler(Activate_Desactivate_POCDoubleLines);
            GUI_ValueAreaPOC_POCDoubleLineActivate.Unchecked += new RoutedEventHandler(Activate_Desactivate_POCDoubleLines);
            GUI_ValueAreaPOC_POCHighLightImbalanceActivate.IsChecked = Imbalance_Highlight_OnPOC;
            GUI_ValueAreaPOC_POCHighLightImbalanceActivate.Checked += new RoutedEventHandler(Activate_Desactivate_POCIMbalanceHighlight);
            GUI_ValueAreaPOC_POCHighLightImbalanceActivate.Unchecked += new RoutedEventHandler(Activate_Desactivate_POCIMbalanceHighlight);
            
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_POC_Border);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_POC);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_POCActivate);
            // The options panel is added after the POC row and before its own checkboxes and
            // labels, so it lies behind them.
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_POCBorder);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_POCDoubleLineActivate);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_POCHighLightImbalanceActivate);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_POCDoubleLine);
            GUI_ValueAreaPOC_Canvas.Children.Add(GUI_ValueAreaPOC_POCHighLightImbalance);
        }

        #endregion
		
		#endregion

    }//end of Indicator
}//end of NameSpace
