/*
 * Builds and drives a floating WPF control panel for the imbalance indicator on the chart.
 * BuildGUI first picks a position that avoids other panels. Those panels publish their rectangles
 * as hidden, non-user Text drawing objects whose tag contains coordstag. It then queues
 * construction of the panel on the chart dispatcher and finally publishes its own rectangle the
 * same way. The panel holds icons, labels, a period combobox and arrow buttons. The event handlers
 * below change Days, toggle the advanced section or start a timed close. DrawSlider adds controls
 * straight into GUI_Panel, so it can only run once BuildGUI's dispatcher work has created that
 * canvas.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Cbi.Serialization;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.SuperDom;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
  public partial class EvraLorImbalance : Indicator
  {
    /// <summary>
    /// Returns without doing anything when GUI is off or the chart has no ChartControl. Otherwise
    /// it searches for a free spot in panel coordinates, then queues the WPF build and writes the
    /// position marker.
    /// </summary>
    private void BuildGUI()
    {
      // The candidate position starts at the top-left corner (1,1), and the placement search only
      // ever moves it right or down.
      int GUI_X = 1;
      int GUI_Y = 1;
      // To relocate the Canvas
      if(!GUI)
        return;
      if(ChartControl==null)
        return;
      // This panel's own marker tag is excluded from the scan, so a marker left from an earlier
      // build cannot push the panel away from itself.
      string pc_tag = coordstag+evralor_client;
      // Counts the other panels' markers. The count bounds the number of placement passes, so the
      // search always ends.
      int i = 0;
      foreach(NinjaTrader.NinjaScript.DrawingTools.DrawingTool dt in DrawObjects.ToList())
      {
        if(dt is NinjaTrader.NinjaScript.DrawingTools.Text && !dt.IsUserDrawn && dt.Tag != pc_tag && dt.Tag.Contains(coordstag))
          i++;
      }
      bool intersection_found = false;
      // Each pass scans the markers until the first one that overlaps the candidate rectangle,
      // moves the candidate, and starts a new pass, because the new spot may hit a marker already
      // checked. The first pass that finds no overlap ends the search. With zero markers, no pass
      // runs and (1,1) is kept.
      for(int j=0;j<i;j++)
      {
        intersection_found = false;
        for(int k=0;k<i;k++)
        {
          foreach(NinjaTrader.NinjaScript.DrawingTools.DrawingTool dt in DrawObjects.ToList())
          {
            if(dt is NinjaTrader.NinjaScript.DrawingTools.Text && !dt.IsUserDrawn && dt.Tag != pc_tag && dt.Tag.Contains(coordstag))
            {
              // A marker's text is "x;y;w;h", written by the Draw.Text call at the end of this
              // method. Text that does not parse throws inside the try and is skipped by the empty
              // catch.
              string str = (DrawObjects[dt.Tag] as NinjaTrader.NinjaScript.DrawingTools.Text).DisplayText;
              try
              {
                string[] coordinates = str.Split(';');
                if(coordinates.Length >= 4)
                {
                  int x = Convert.ToInt32(coordinates[0]);
                  int y = Convert.ToInt32(coordinates[1]);
                  int w = Convert.ToInt32(coordinates[2]);
                  int h = Convert.ToInt32(coordinates[3]);
                  // The candidate rectangle is (GUI_X, GUI_Y, panel_width, panel_height), and it
                  // is tested against the rectangle parsed from the marker.
                  if(AreIntersected(GUI_X,GUI_Y,panel_width,panel_height,x,y,w,h))
                  {
                    // Moves the panel to just right of the colliding panel, with a 2px gap. It
                    // wraps to column 1 below that panel if the right edge would pass the chart
                    // panel. Example: x=1, w=320 gives GUI_X=323; with panel_width 320 and a chart
                    // right edge of 600, 643>600, so GUI_X=1 and GUI_Y=y+h+2.
                    GUI_X = x+w+2;
                    if(GUI_X+panel_width>(ChartPanel.X+ChartPanel.W))
                    {
                      GUI_X = 1;
                      GUI_Y = y+h+2;
                    }
                    intersection_found = true;
                    // Clamps the bottom so the panel stays inside the chart panel. Example: bottom
                    // 500, panel_height 30, candidate GUI_Y 480 gives 509>500, so GUI_Y becomes
                    // 471.
                    if(GUI_Y+panel_height-1>(ChartPanel.Y+ChartPanel.H))
                      GUI_Y = ChartPanel.Y+ChartPanel.H-panel_height+1;
                    break;
                  }
                }
              }
              catch{}
            }
          }
          if(intersection_found)
            break;
        }
        if(!intersection_found)
          break;
      }
      // Draw the GUI
      ChartControl.Dispatcher.InvokeAsync((Action)(() =>
      {
        // Stops a second BuildGUI call from adding a duplicate panel while the current one is
        // still in the chart's UserControlCollection.
        if(UserControlCollection.Contains(GUI_Panel))
          return;
        
        // The outer canvas carries the computed position as its margin, so every child is laid out
        // relative to that point.
        GUI_Panel = new System.Windows.Controls.Canvas
        {
          Name = "GUI_Volume_Panel",
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          Width = panel_width-2,
          Height = panel_height-1,
          Margin = new Thickness(GUI_X,GUI_Y,0,0)
        };
        
        GUI_Border = new System.Windows.Controls.Border
        {
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          Background = new SolidColorBrush(Color.FromRgb(176,196,222)),
          BorderBrush = new SolidColorBrush(Color.FromRgb(138,138,138)),
          BorderThickness = new Thickness(1),
          Width = panel_width,
          Height = panel_height,
          Margin = new Thickness(0,0,0,0),
        };
        // The border, the name label and the access-denied label all share the two drag handlers,
        // so the panel can be grabbed by its background or its text.
        GUI_Border.MouseLeftButtonDown += PanelMove_MouseDown;
        GUI_Border.MouseMove += PanelMove_MouseMove;
        // Grid encapsulation (its requiered for mouse click observation);
        GUI_Grid = new System.Windows.Controls.Grid()
        {
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
        };
        // Seven grid columns are defined. Three have fixed pixel widths, col_ind is zero pixels,
        // and the rest keep WPF's default star width. Children are assigned by column index 0 to 4
        // below, not by these variable names.
        ColumnDefinition col_icon = new ColumnDefinition();
        ColumnDefinition col_ind = new ColumnDefinition();
        ColumnDefinition col_ind_value = new ColumnDefinition();
        ColumnDefinition col_timerange = new ColumnDefinition();
        ColumnDefinition col_timerange_value = new ColumnDefinition();
        ColumnDefinition col_alert = new ColumnDefinition();
        ColumnDefinition col_close = new ColumnDefinition();
        col_icon.Width = new GridLength(24);
        col_ind.Width = new GridLength(0);
        col_timerange_value.Width = new GridLength(36);
        col_alert.Width = new GridLength(16);
        col_close.Width = new GridLength(16);
        GUI_Grid.ColumnDefinitions.Add(col_icon);
        GUI_Grid.ColumnDefinitions.Add(col_ind);
        GUI_Grid.ColumnDefinitions.Add(col_ind_value);
        GUI_Grid.ColumnDefinitions.Add(col_timerange);
        GUI_Grid.ColumnDefinitions.Add(col_timerange_value);
        GUI_Grid.ColumnDefinitions.Add(col_alert);
        GUI_Grid.ColumnDefinitions.Add(col_close);
        // Expiration_Canvas Canvas
        Expiration_Canvas = new System.Windows.Controls.Canvas();
        // Add MouseLeftButtonDown
        Expiration_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
        // A fixed 27x24 cell centres the 16px icon and gives a larger click target than the image
        // alone.
        Expiration_Grid = new System.Windows.Controls.Grid()
        {
          Width = 27,
          Height = 24
        };
        Expiration_Icon = new System.Windows.Controls.Image()
        {
          Width = 16,
          Height = 16
        };
        // The icon is created without a Source; UpdateAuthorizationIcon is expected to assign it.
        UpdateAuthorizationIcon();
        System.Windows.Controls.Grid.SetColumn(Expiration_Icon, 0);
        // This uses the button-up preview event, while the refresh, alert and arrow buttons react
        // to button-down.
        Expiration_Canvas.PreviewMouseLeftButtonUp += OpenAuthorizator;
        Expiration_Grid.Children.Add(Expiration_Icon);
        Expiration_Canvas.Children.Add(Expiration_Grid);
        System.Windows.Controls.Grid.SetColumn(Expiration_Canvas, 0);
        GUI_Grid.Children.Add(Expiration_Canvas);

        // Refresh_Canvas Canvas
        Refresh_Canvas = new System.Windows.Controls.Canvas()
        {
          Visibility = Visibility.Hidden
        };
        // Add MouseLeftButtonDown
        Refresh_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
        // The refresh area starts hidden, so this handler can only fire after other code makes
        // Refresh_Canvas visible.
        Refresh_Canvas.PreviewMouseLeftButtonDown += RefreshCurrentStatus;

        Refresh_Grid = new System.Windows.Controls.Grid()
        {
          Margin = new Thickness(0,0,0,0)
        };

        ColumnDefinition refresh_first_col = new ColumnDefinition();
        ColumnDefinition refresh_second_col = new ColumnDefinition();
        refresh_first_col.Width = new GridLength(0);
        refresh_second_col.Width = new GridLength(0);
        Refresh_Grid.ColumnDefinitions.Add(refresh_first_col);
        Refresh_Grid.ColumnDefinitions.Add(refresh_second_col);
        Access_Denied_Label = new System.Windows.Controls.Label()
        {
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          Content = "◄ ACCESS DENIED ",
          FontSize = 12,
          Foreground = new SolidColorBrush(Color.FromRgb(192,0,0)),
          FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
        };
        Access_Denied_Label.MouseLeftButtonDown += PanelMove_MouseDown;
        Access_Denied_Label.MouseMove += PanelMove_MouseMove;
        System.Windows.Controls.Grid.SetColumn(Access_Denied_Label, 0);

        // The icon bytes come from a base64 string supplied by EvraLorTools and are decoded in
        // memory, so no file is read.
        var Refresh_Icon_Binary = System.Convert.FromBase64String(EvraLorTools.IconRefresh24());
        var Refresh_Icon_Image = new System.Windows.Media.Imaging.BitmapImage();
        Refresh_Icon_Image.BeginInit(); // BeginInit() and EndInit() constitute a so-called "transaction" mechanism, needed during initialization of the object
        // OnLoad makes the bitmap read all pixels during EndInit, so the image no longer depends
        // on the MemoryStream afterwards.
        Refresh_Icon_Image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        Refresh_Icon_Image.StreamSource = new System.IO.MemoryStream(Refresh_Icon_Binary);
        Refresh_Icon_Image.EndInit();

        Refresh_Icon = new System.Windows.Controls.Image()
        {
          Width = 16,
          Height = 16,
          Source = Refresh_Icon_Image
        };
        System.Windows.Controls.Grid.SetColumn(Refresh_Icon, 1);

        Refresh_Canvas.Visibility = Visibility.Hidden;
        Refresh_Grid.Children.Add(Access_Denied_Label);
        Refresh_Grid.Children.Add(Refresh_Icon);
        Refresh_Canvas.Children.Add(Refresh_Grid);
        System.Windows.Controls.Grid.SetColumn(Refresh_Canvas, 1);
        GUI_Grid.Children.Add(Refresh_Canvas);

        // Indicator Label
        GUI_Indicator_Name = new System.Windows.Controls.Label()
        {
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          Content = "#Imbalance    ",
          FontSize = 12,
          Foreground = new SolidColorBrush(Color.FromRgb(34,34,34)),
        };
        GUI_Indicator_Name.FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial");
        GUI_Indicator_Name.MouseLeftButtonDown += PanelMove_MouseDown;
        GUI_Indicator_Name.MouseMove += PanelMove_MouseMove;
        System.Windows.Controls.Grid.SetColumn(GUI_Indicator_Name, 2);
        GUI_Grid.Children.Add(GUI_Indicator_Name);

        // Period Combobox
        Period_Amount = new System.Windows.Controls.ComboBox()
        {
          Width = 60,
          Height = 19,
          Margin = new Thickness(2,1,2,0),
          FontFamily = new System.Windows.Media.FontFamily("Arial, Calibri"),
          FontSize = 11,
        };
        // Item index maps to days as follows: 0 is 1, 1 is 2, and 2 ("None") is 0.
        // Period_Amount_SelectionChanged uses the same mapping in reverse.
        Period_Amount.Items.Add("1");
        Period_Amount.Items.Add("2");
        Period_Amount.Items.Add("None");
        if(DaysToLoad==1)
          Period_Amount.SelectedIndex = 0;
        else if(DaysToLoad==2)
          Period_Amount.SelectedIndex = 1;
        else if(DaysToLoad==0)
          Period_Amount.SelectedIndex = 2;
        else
        {
          // Any other DaysToLoad is appended as a fourth item and selected. Example: DaysToLoad=5
          // gives the items 1, 2, None, 5 with index 3 selected.
          Period_Amount.Items.Add(DaysToLoad.ToString());
          Period_Amount.SelectedIndex = 3;
        }
        
        System.Windows.Controls.Grid.SetColumn(Period_Amount, 3);
        // The handler is attached only after the initial SelectedIndex is set, so building the
        // panel does not trigger a reload of Days.
        Period_Amount.SelectionChanged += Period_Amount_SelectionChanged;
        GUI_Grid.Children.Add(Period_Amount);

        // Alert Canvas
        Alert_Canvas = new System.Windows.Controls.Canvas();
        Alert_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
        
        Alert_Grid = new System.Windows.Controls.Grid()
        {
          Width = 27,
          Height = 24
        };        
        Alert_Icon = new System.Windows.Controls.Image()
        {
          Width = 16,
          Height = 16
        };
        UpdateAlertIcon();
        System.Windows.Controls.Grid.SetColumn(Alert_Icon, 0);
        // The alert button goes into grid column 4, the 36px column, after the combobox in column
        // 3.
        System.Windows.Controls.Grid.SetColumn(Alert_Canvas, 4);
        Alert_Canvas.PreviewMouseLeftButtonDown += ChangeAlert;
        Alert_Grid.Children.Add(Alert_Icon);
        Alert_Canvas.Children.Add(Alert_Grid);
        GUI_Grid.Children.Add(Alert_Canvas);

        // ArrowDown_Canvas Canvas
        ArrowDown_Canvas = new System.Windows.Controls.Canvas()
        {
        };        
        // Add MouseLeftButtonDown
        ArrowDown_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
        ArrowDown_Grid = new System.Windows.Controls.Grid()
        {
          Width = 16,
          Height = 25
        };
        ArrowDown_Icon = new System.Windows.Controls.Image()
        {
          Width = 16,
          Height = 16
        };
        // The two arrow canvases sit at fixed left offsets 294 and 310, exactly one 16px icon
        // apart, so they appear side by side near the panel's right end.
        ArrowDown_Canvas.Margin = new Thickness(294,0,0,0);
        UpdateArrowDownIcon();
        System.Windows.Controls.Grid.SetColumn(ArrowDown_Icon, 0);
        // Clicking the down arrow shows the advanced section through OpenAdvancedGUI, with the
        // canvas as a non-null sender.
        ArrowDown_Canvas.PreviewMouseLeftButtonDown += OpenAdvancedGUI;
        ArrowDown_Grid.Children.Add(ArrowDown_Icon);
        ArrowDown_Canvas.Children.Add(ArrowDown_Grid);
        GUI_Grid.Children.Add(ArrowDown_Canvas);
        
        ArrowUp_Canvas = new System.Windows.Controls.Canvas();
        // Add MouseLeftButtonDown
        ArrowUp_Canvas.Cursor = System.Windows.Input.Cursors.Hand;
        ArrowUp_Grid = new System.Windows.Controls.Grid()
        {
          Width = 16,
          Height = 25
        };
        ArrowUp_Icon = new System.Windows.Controls.Image()
        {
          Width = 16,
          Height = 16,
          ToolTip = "Hide Panel"
        };
        ArrowUp_Canvas.Margin = new Thickness(310,0,0,0);
        UpdateArrowUpIcon();
        System.Windows.Controls.Grid.SetColumn(ArrowUp_Icon, 0);
        // Clicking the up arrow either collapses the advanced section or toggles the delayed hide;
        // see InitiateGUIClose.
        ArrowUp_Canvas.PreviewMouseLeftButtonDown += InitiateGUIClose;
        ArrowUp_Grid.Children.Add(ArrowUp_Icon);
        ArrowUp_Canvas.Children.Add(ArrowUp_Grid);
        GUI_Grid.Children.Add(ArrowUp_Canvas);

        GUI_Border = new System.Windows.Controls.Border
        {
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          Background = new SolidColorBrush(Color.FromRgb(176,196,222)),
          BorderBrush = new SolidColorBrush(Color.FromRgb(138,138,138)),
          BorderThickness = new Thickness(1),
          Width = panel_width,
          Height = panel_height,
          Margin = new Thickness(0,0,0,0),
        };
        GUI_Border.MouseLeftButtonDown += PanelMove_MouseDown;
        GUI_Border.MouseMove += PanelMove_MouseMove;
        // The border is added before the grid, so it draws underneath and acts as the panel
        // background.
        GUI_Panel.Children.Add(GUI_Border);
        GUI_Panel.Children.Add(GUI_Grid);
        // Adding the canvas to UserControlCollection is what puts the panel on the chart. The
        // guard at the top of the lambda checks this same collection.
        UserControlCollection.Add(GUI_Panel);
      }));
      // This runs on the calling thread right after the build is queued, not after it completes.
      if(AdvancedGUI)
        ShowAdvancedGUI();
      // The rectangle is written in the "x;y;w;h" format that the placement scan parses.
      string panel_coordinates = GUI_X.ToString()+";"+GUI_Y.ToString()+";"+panel_width.ToString()+";"+panel_height.ToString();
      try
      {
        // Publishes this panel's rectangle as a hidden text object at bar 0, price 0, under
        // coordstag plus evralor_client. Other panels read it when placing themselves. Failures
        // are swallowed, so the panel still shows without the marker.
        PanelCoords = Draw.Text(this, coordstag+evralor_client, panel_coordinates, 0, 0);
        PanelCoords.IsVisible = false;
      }
      catch(Exception) {}
    }
    
    /// <summary>
    /// Resets state through DefaultValues, then maps the selected index back to Days. Index 3 reads
    /// the appended fourth item; if it is missing or not a number, the catch falls back to 1 day.
    /// The advanced section is rebuilt, and only after that is Days capped at Max_Days.
    /// </summary>
    private void Period_Amount_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      DefaultValues();
      int selected_value = Period_Amount.SelectedIndex;
      if(selected_value == 0)
        Days = 1;
      if(selected_value == 1)
        Days = 2;
      if(selected_value == 2)
        Days = 0;
      if(selected_value == 3)
      {
        try
        {
          int period = Convert.ToInt32(Period_Amount.Items.GetItemAt(3).ToString());
          Days = period;
        }
        catch
        {
          Days = 1;
        }
      }
      Remove_Advanced_GUI();
      ShowAdvancedGUI();
      if(Days>Max_Days)
        Days = Max_Days;
    }

    /// <summary>
    /// When the advanced section is open, the click only collapses it. OpenAdvancedGUI is called
    /// with a null sender because that is the only path that removes it. Otherwise each click
    /// toggles a pending hide: the first sets a deadline five seconds ahead, and the second cancels
    /// it by resetting the time to DateTime.MinValue.
    /// </summary>
    private void InitiateGUIClose(object sender, RoutedEventArgs rea)
    {
      if(!GUI)
        return;
      if(AdvancedGUI)
        OpenAdvancedGUI(null,null);
      else if(!GUIClosing)
      {
        GUIClosing = true;
        GUICloseTime = DateTime.Now.AddSeconds(5);
      }
      else
      {
        GUIClosing = false;
        GUICloseTime = DateTime.MinValue;
      }
      // The up-arrow icon is refreshed in every case, so it can reflect the new AdvancedGUI or
      // GUIClosing state.
      UpdateArrowUpIcon();
    }
    /// <summary>
    /// This whole-number overload passes step 0. That selects the integer format "0" for every
    /// label and a SmallChange of 1.
    /// </summary>
    public void DrawSlider(ref System.Windows.Controls.Slider GUI_Slider, ref System.Windows.Controls.Label GUI_SliderTitle, ref System.Windows.Controls.Label GUI_Slider_MinValue, ref System.Windows.Controls.Label GUI_Slider_MaxValue, ref System.Windows.Controls.TextBox GUI_Slider_TextBox, int x, int y, long MinSliderValue, long MaxSliderValue, long CurrentValue, string SliderTitle)
    {
      DrawSlider(ref GUI_Slider, ref GUI_SliderTitle, ref GUI_Slider_MinValue, ref GUI_Slider_MaxValue, ref GUI_Slider_TextBox, x, y, (double)MinSliderValue, (double)MaxSliderValue, (double)CurrentValue, SliderTitle, 0d);
    }
    /// <summary>
    /// Creates a row of controls at offset (x, y) and returns them through the ref parameters, so
    /// the caller's fields point to the new controls. From left to right: the title at x, the
    /// textbox at x+87, the slider at x+131 with the min label above it at x+126, and the max label
    /// right-aligned near x+273. A nonzero step switches the text to one decimal.
    /// </summary>
    public void DrawSlider(ref System.Windows.Controls.Slider GUI_Slider, ref System.Windows.Controls.Label GUI_SliderTitle, ref System.Windows.Controls.Label GUI_Slider_MinValue, ref System.Windows.Controls.Label GUI_Slider_MaxValue, ref System.Windows.Controls.TextBox GUI_Slider_TextBox, int x, int y, double MinSliderValue, double MaxSliderValue, double CurrentValue, string SliderTitle, double step = 1d)
    {
      // The slider's Value is clamped into [Min, Max]. Example: Min 0, Max 100 and Current 150
      // give 100.
      GUI_Slider = new System.Windows.Controls.Slider
      {
        Margin = new Thickness(x+127+4,y+10,0,0),
        Width = 148,
        Height = 20,
        MaxHeight = 20,
        Minimum = MinSliderValue,
        Maximum = MaxSliderValue,
        Value = CurrentValue<MinSliderValue?MinSliderValue:(CurrentValue>MaxSliderValue?MaxSliderValue:CurrentValue),
        SmallChange = step==0d ? 1d : step,
        Foreground = new SolidColorBrush(Color.FromRgb(85,170,255)),
        BorderBrush = new SolidColorBrush(Color.FromRgb(0,0,255))
      };
      GUI_SliderTitle = new System.Windows.Controls.Label()
      {
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          FontSize = 12,
          Foreground = new SolidColorBrush(Color.FromRgb(34,34,34)),
          FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
          Content = SliderTitle,
          Margin = new Thickness(x,y+7,0,0)
      };
      GUI_Slider_MinValue = new System.Windows.Controls.Label()
      {
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          FontSize = 9,
          Foreground = new SolidColorBrush(Color.FromRgb(34,34,34)),
          FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
          Content = MinSliderValue.ToString(step==0?"0":"0.0"),
          Margin = new Thickness(126+x,y-6,0,0)
      };
      // The max label is shifted left 4px per character so its text ends near the slider's right
      // end. Example: "100" has 3 characters, giving a left margin of x+261.
      GUI_Slider_MaxValue = new System.Windows.Controls.Label()
      {
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top,
          FontSize = 9,
          Foreground = new SolidColorBrush(Color.FromRgb(34,34,34)),
          FontFamily = new System.Windows.Media.FontFamily("Arial"),
          Content = MaxSliderValue.ToString(step==0?"0":"0.0"),
          Margin = new Thickness(273+x-(MaxSliderValue.ToString(step==0?"0":"0.0").Length*4),y-6,0,0)
      };
      GUI_Slider_TextBox = new System.Windows.Controls.TextBox
      {
        Margin = new Thickness(87+x,y+10-1,0,0),
        TextWrapping = TextWrapping.NoWrap,
        Width = 36,
        Height = 21,
        FontSize = 10,
        VerticalContentAlignment = VerticalAlignment.Center,
        Text = CurrentValue.ToString(step==0?"0":"0.0")
      };
      // Key presses in the textbox go first to TextBox_PreviewKeyDown.
      GUI_Slider_TextBox.PreviewKeyDown += TextBox_PreviewKeyDown;
      // The controls are added straight to GUI_Panel, so GUI_Panel must already have been created
      // by BuildGUI's dispatcher work.
      GUI_Panel.Children.Add(GUI_Slider);
      GUI_Panel.Children.Add(GUI_SliderTitle);
      GUI_Panel.Children.Add(GUI_Slider_MinValue);
      GUI_Panel.Children.Add(GUI_Slider_MaxValue);
      GUI_Panel.Children.Add(GUI_Slider_TextBox);
    }

    /// <summary>
    /// A click while the section is closed sets AdvancedGUI. A click with a real sender while it is
    /// open changes nothing. Only a null sender, as InitiateGUIClose passes, removes the section
    /// and clears the flag. ShowAdvancedGUI runs in each case once GUI is on.
    /// </summary>
    private void OpenAdvancedGUI(object sender, RoutedEventArgs rea)
    {
      if(!GUI)
        return;
      if(!AdvancedGUI)
        AdvancedGUI = true;
      else
      {
        if(sender == null)
        {
          Remove_Advanced_GUI();
          AdvancedGUI = false;
        }
      }
      ShowAdvancedGUI();
    }
  }
}
