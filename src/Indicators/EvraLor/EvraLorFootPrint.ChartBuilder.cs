/*
 * Builds the hidden chart-builder settings panel inside GUI_Canvas. A single method creates a
 * Canvas and attaches it to GUI_Canvas, then creates each label, combo box, text box, button and
 * check box, positions it by its margin and adds it to that canvas. Each control is stored in a
 * class field and wired to a handler defined elsewhere in the partial class, so the handlers can
 * read and set the controls. The chart-type selector is filled by FillSelectComboBox; every other
 * list is filled inline with fixed strings, and an item's position in its list is the selected
 * index the handlers receive. GUI_Canvas must exist before GUI_Chart_Builder runs, since the new
 * canvas is added to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public partial class EvraLorFootPrint : Indicator
	{

		#region GUI

		/// <summary>
		/// Builds every control of the panel in one pass and does no data work itself. Each call
		/// adds a new canvas to GUI_Canvas and reassigns the fields to the new controls; nothing
		/// here removes a canvas added by an earlier call.
		/// </summary>
		private void GUI_Chart_Builder()
		{
		
			#region Chart_Builder_Canvas
			
			// ============START===== CHART BUILDER METHOD ========== START ==============
			GUI_ChartBuilder_Canvas = new Canvas
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(180, 35, 0, 0),
				Width = 366,
				Visibility = Visibility.Hidden,
			};
			// Adding the canvas to GUI_Canvas puts it in the visual tree, so its children display
			// once it is made visible.
			GUI_Canvas.Children.Add(GUI_ChartBuilder_Canvas);
			
			
			
			#region Chart Type Border
			// Header strip, 350 px wide and 26 px high, at the canvas origin. It is added before
			// the title label and the select combo box, so both are drawn over it, because WPF
			// draws later children on top of earlier ones when no ZIndex is set.
			GUI_ChartBuilder_ChartTypeBorder = new Border
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Background = new SolidColorBrush(Color.FromRgb(80, 100, 142)),
				BorderBrush = Brushes.Gray,
				BorderThickness = new Thickness(1),
				Width = 350,
				Height = 26,
				Margin = new Thickness(0, 0, 0, 0),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_ChartTypeBorder);
			// ============START===== CHART TYPE BORDER ========== START ==============
			GUI_ChartBuilder_SelectChartType = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(10, 1, 0, 0),
				Content = "Select Chart Type to Modify",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_SelectChartType);


			// Chooses which chart type the builder edits. At x 180 with a width of 140 it ends at
			// x 320, inside the 350 px header.
			GUI_ChartBuilder_SelectComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 140,
				FontSize = 11,
				Margin = new Thickness(180, 4, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			// The list is filled before the handler is attached below, so no selection change made
			// while filling reaches SelectComboBox_SelectionChanged.
			FillSelectComboBox();
			// Clears any selection left by filling, so the panel opens with no chart type chosen.
			// The handler is subscribed only on the next line, so this reset does not call it
			// either.
			GUI_ChartBuilder_SelectComboBox.SelectedIndex = -1;
			// From here on, every selection change raises SelectComboBox_SelectionChanged. The
			// cell combo boxes below follow the same order: clear the selection, then subscribe.
			GUI_ChartBuilder_SelectComboBox.SelectionChanged += SelectComboBox_SelectionChanged;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_SelectComboBox);


			// First row below the header, at y 40. Row labels sit at x 0 and their controls at x
			// 120.
			GUI_ChartBuilder_ChartTypeName = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 40, 0, 0),
				Content = "Chart Type Name",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_ChartTypeName);


			// MaxLength of 20 caps what the user can type; WPF does not apply it to text assigned
			// from code. Text is set in the initializer, before TextChanged is subscribed, so that
			// first value does not raise NewChartTypeName.
			GUI_ChartBuilder_ChartTypeNameTextBox = new TextBox
			{
				Width = 130,
				MaxLength = 20,
				BorderThickness = new Thickness(1),
				BorderBrush = Brushes.Black,
				Background = Brushes.White,
				Foreground = Brushes.Black,
				Margin = new Thickness(120, 42, 0, 0),
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
				Text = ""
			};
			// Each edit raises NewChartTypeName, which includes every keystroke.
			GUI_ChartBuilder_ChartTypeNameTextBox.TextChanged += NewChartTypeName;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_ChartTypeNameTextBox);


			// Sits on the name row at x 290. With a width of 60 it ends at x 350, level with the
			// header's right edge. MinWidth equal to Width stops layout from making it narrower.
			GUI_ChartBuilder_ResetComboBox = new Button
			{
				Content = "Reset",
				Width = 60,
				MinWidth = 60,
				Height = 20,
				FontSize = 8,
				Background = Brushes.Gray,
				Margin = new Thickness(290, 42, 0, 0),
				ToolTip = "",
				Cursor = Cursors.Hand,
			};
			// ResetChartType is the only handler wired to this button.
			GUI_ChartBuilder_ResetComboBox.Click += ResetChartType;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_ResetComboBox);


			// First cell block at y 70. The three cell blocks repeat every 65 px (y 70, 135 and
			// 200). Each block has a title row, a Value row 20 px lower and a Background row 42 px
			// lower. Each combo box sits 3 px below its label, for example at y 93 and y 115 in
			// this block.
			GUI_ChartBuilder_Cell1 = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 70, 0, 0),
				Content = "First cell",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell1);

			// Sub-labels are indented 20 px and are 90 px wide, so they end at x 110, before the
			// combo boxes at x 120.
			GUI_ChartBuilder_Cell1Value = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Width = 90,
				Margin = new Thickness(20, 90, 0, 0),
				Content = "Value",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell1Value);

			// Value choices for the first cell: 17 items, from index 0 "Volume on Left" to index
			// 16 "No Value". Unlike the lists for the second and third cells, this list has no
			// "Not Used" entry.
			GUI_ChartBuilder_Cell1ValueComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 130,
				FontSize = 11,
				Margin = new Thickness(120, 93, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Volume on Left");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Volume on Right");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Delta on Left");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Delta on Right");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Delta- on Left");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Delta- on Right");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Delta+ on Left");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Delta+ on Right");
			// Index 8 in this list, but index 9 in the second and third cells' lists because of
			// their extra first entry.
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Ask x Bid on Center");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Bid x Ask on Center");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Ask on Left");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Ask on Right");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Bid on Left");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Bid on Right");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Ask or Bid on Left");
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("Ask or Bid on Right");
			// The last entry is index 16 here and index 17 in the other two value lists.
			GUI_ChartBuilder_Cell1ValueComboBox.Items.Add("No Value");
			// Cleared before Cell1Value_Changed is subscribed, so the box opens empty without
			// calling the handler.
			GUI_ChartBuilder_Cell1ValueComboBox.SelectedIndex = -1;
			GUI_ChartBuilder_Cell1ValueComboBox.SelectionChanged += Cell1Value_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell1ValueComboBox);

			GUI_ChartBuilder_Cell1Bg = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(20, 112, 0, 0),
				Content = "Background",
				Foreground = Brushes.White,
				FontSize = 12,
                Width = 90,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell1Bg);

			// Background choices, 210 px wide, reaching from x 120 to x 330. The list has 20
			// items, from index 0 "No Background" to index 19 "Ask or Bid Color fill cell". It is
			// identical and in the same order for all three cells, so an index means the same
			// choice in each cell.
			GUI_ChartBuilder_Cell1BgComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 210,
				FontSize = 11,
				Margin = new Thickness(120, 115, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("No Background");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Volumes Colors fill cell");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Delta Colors fill cell");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Ask Colors fill cell");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Bid Colors fill cell");
			// Profile entries come in pairs: Right to Left at an odd index, then Left to Right at
			// the next even index. The pairs run from index 5 and 6 (Volume) to index 17 and 18
			// (Ask or Bid).
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Volume Profile from Right to Left");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Volume Profile from Left to Right");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Delta Profile from Right to Left");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Delta Profile from Left to Right");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Delta- Profile from Right to Left");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Delta- Profile from Left to Right");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Delta+ Profile from Right to Left");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Delta+ Profile from Left to Right");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Ask Profile from Right to Left");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Ask Profile from Left to Right");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Bid Profile from Right to Left");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Bid Profile from Left to Right");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Ask or Bid Pr. from Right to Left");
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Ask or Bid Pr. from Left to Right");
			// This fill option is at index 19, after the profiles. The fill choices are therefore
			// indices 1 to 4 plus 19, not one unbroken range.
			GUI_ChartBuilder_Cell1BgComboBox.Items.Add("Ask or Bid Color fill cell");
			GUI_ChartBuilder_Cell1BgComboBox.SelectedIndex = -1;
			// Attached after the selection is cleared, so Cell1BG_Changed runs only for later
			// changes.
			GUI_ChartBuilder_Cell1BgComboBox.SelectionChanged += Cell1BG_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell1BgComboBox);
			
			
			
			
			// Second cell block, 65 px below the first, at y 135.
			GUI_ChartBuilder_Cell2 = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 135, 0, 0),
				Content = "Second cell",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell2);

			GUI_ChartBuilder_Cell2Value = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Width = 90,
				Margin = new Thickness(20, 155, 0, 0),
				Content = "Value",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell2Value);

			// Same value list as the first cell, with "Not Used" inserted at index 0. Every other
			// entry therefore sits one index higher: "Volume on Left" is 1 here and 0 for the
			// first cell, and "No Value" is 17 here.
			GUI_ChartBuilder_Cell2ValueComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 130,
				FontSize = 11,
				Margin = new Thickness(120, 158, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Not Used");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Volume on Left");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Volume on Right");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Delta on Left");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Delta on Right");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Delta- on Left");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Delta- on Right");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Delta+ on Left");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Delta+ on Right");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Ask x Bid on Center");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Bid x Ask on Center");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Ask on Left");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Ask on Right");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Bid on Left");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Bid on Right");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Ask or Bid on Left");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("Ask or Bid on Right");
			GUI_ChartBuilder_Cell2ValueComboBox.Items.Add("No Value");
			// Cleared before Cell2Value_Changed is subscribed, as for the first cell.
			GUI_ChartBuilder_Cell2ValueComboBox.SelectedIndex = -1;
			GUI_ChartBuilder_Cell2ValueComboBox.SelectionChanged += Cell2Value_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell2ValueComboBox);

			GUI_ChartBuilder_Cell2Bg = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(20, 177, 0, 0),
				Content = "Background",
				Foreground = Brushes.White,
				FontSize = 12,
                Width = 90,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell2Bg);

			// The same 20-item background list as the first cell, on the row at y 180.
			GUI_ChartBuilder_Cell2BgComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 210,
				FontSize = 11,
				Margin = new Thickness(120, 180, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("No Background");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Volumes Colors fill cell");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Delta Colors fill cell");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Ask Colors fill cell");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Bid Colors fill cell");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Volume Profile from Right to Left");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Volume Profile from Left to Right");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Delta Profile from Right to Left");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Delta Profile from Left to Right");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Delta- Profile from Right to Left");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Delta- Profile from Left to Right");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Delta+ Profile from Right to Left");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Delta+ Profile from Left to Right");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Ask Profile from Right to Left");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Ask Profile from Left to Right");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Bid Profile from Right to Left");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Bid Profile from Left to Right");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Ask or Bid Pr. from Right to Left");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Ask or Bid Pr. from Left to Right");
			GUI_ChartBuilder_Cell2BgComboBox.Items.Add("Ask or Bid Color fill cell");
			GUI_ChartBuilder_Cell2BgComboBox.SelectedIndex = -1;
			// Cell2BG_Changed receives only selection changes made after this point.
			GUI_ChartBuilder_Cell2BgComboBox.SelectionChanged += Cell2BG_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell2BgComboBox);
	
			
			
			
			
			
			
			
			
			// Third cell block at y 200, the last of the three.
			GUI_ChartBuilder_Cell3 = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 200, 0, 0),
				Content = "Third cell",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell3);

			GUI_ChartBuilder_Cell3Value = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Width = 90,
				Margin = new Thickness(20, 220, 0, 0),
				Content = "Value",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell3Value);

			// Same 18-item list as the second cell. Its indices match the second cell's one for
			// one and are one higher than the first cell's.
			GUI_ChartBuilder_Cell3ValueComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 130,
				FontSize = 11,
				Margin = new Thickness(120, 223, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Not Used");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Volume on Left");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Volume on Right");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Delta on Left");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Delta on Right");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Delta- on Left");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Delta- on Right");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Delta+ on Left");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Delta+ on Right");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Ask x Bid on Center");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Bid x Ask on Center");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Ask on Left");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Ask on Right");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Bid on Left");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Bid on Right");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Ask or Bid on Left");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("Ask or Bid on Right");
			GUI_ChartBuilder_Cell3ValueComboBox.Items.Add("No Value");
			// Cleared before Cell3Value_Changed is subscribed, so no handler call happens at build
			// time.
			GUI_ChartBuilder_Cell3ValueComboBox.SelectedIndex = -1;
			GUI_ChartBuilder_Cell3ValueComboBox.SelectionChanged += Cell3Value_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell3ValueComboBox);

			GUI_ChartBuilder_Cell3Bg = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(20, 242, 0, 0),
				Content = "Background",
				Foreground = Brushes.White,
				FontSize = 12,
                Width = 90,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell3Bg);

			// The same 20-item background list as the other two cells, at y 245.
			GUI_ChartBuilder_Cell3BgComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 210,
				FontSize = 11,
				Margin = new Thickness(120, 245, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("No Background");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Volumes Colors fill cell");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Delta Colors fill cell");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Ask Colors fill cell");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Bid Colors fill cell");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Volume Profile from Right to Left");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Volume Profile from Left to Right");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Delta Profile from Right to Left");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Delta Profile from Left to Right");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Delta- Profile from Right to Left");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Delta- Profile from Left to Right");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Delta+ Profile from Right to Left");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Delta+ Profile from Left to Right");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Ask Profile from Right to Left");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Ask Profile from Left to Right");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Bid Profile from Right to Left");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Bid Profile from Left to Right");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Ask or Bid Pr. from Right to Left");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Ask or Bid Pr. from Left to Right");
			GUI_ChartBuilder_Cell3BgComboBox.Items.Add("Ask or Bid Color fill cell");
			GUI_ChartBuilder_Cell3BgComboBox.SelectedIndex = -1;
			// Cell3BG_Changed receives only selection changes made after this point.
			GUI_ChartBuilder_Cell3BgComboBox.SelectionChanged += Cell3BG_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_Cell3BgComboBox);
			
			
			
			
			
			
			
			
			
			// Settings rows start at y 275 and are 22 px apart (y 275, 297 and 319). Each label is
			// paired with a combo box 3 px lower at x 120.
			GUI_ChartBuilder_CellProportions = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 275, 0, 0),
				Content = "Cells Proportions",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_CellProportions);

			// Four proportion options, indices 0 to 3. SelectedIndex is not cleared here as it is
			// for the cell boxes; a new WPF ComboBox already starts at -1, so it still opens with
			// nothing chosen.
			GUI_ChartBuilder_CellProportionsComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 130,
				FontSize = 11,
				Margin = new Thickness(120, 278, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_CellProportionsComboBox.Items.Add("All cells are equal");
			GUI_ChartBuilder_CellProportionsComboBox.Items.Add("First cell is bigger");
			GUI_ChartBuilder_CellProportionsComboBox.Items.Add("Last cell is bigger");
			GUI_ChartBuilder_CellProportionsComboBox.Items.Add("Middle cell is bigger");
			// Any later selection raises ChartTypeCellProportions_Changed, including one set from
			// code, because WPF raises SelectionChanged for a programmatic SelectedIndex change.
			GUI_ChartBuilder_CellProportionsComboBox.SelectionChanged += ChartTypeCellProportions_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_CellProportionsComboBox);

			GUI_ChartBuilder_NativeCandle = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 297, 0, 0),
				Content = "Candle Position",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_NativeCandle);

			// Six candle-position options, from index 0 "No Candle" to index 5 "Space w/o Candle".
			// Indices 3 and 4 name positions relative to the first and second cells.
			GUI_ChartBuilder_NativeCandleComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 130,
				FontSize = 11,
				Margin = new Thickness(120, 300, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_NativeCandleComboBox.Items.Add("No Candle");
			GUI_ChartBuilder_NativeCandleComboBox.Items.Add("Candle on Left");
			GUI_ChartBuilder_NativeCandleComboBox.Items.Add("Candle on Right");
			GUI_ChartBuilder_NativeCandleComboBox.Items.Add("After First Cell");
			GUI_ChartBuilder_NativeCandleComboBox.Items.Add("After Second Cell");
			GUI_ChartBuilder_NativeCandleComboBox.Items.Add("Space w/o Candle");
			// ChartTypeNativeCandle_Changed is attached before any selection exists, so it first
			// runs on the first pick.
			GUI_ChartBuilder_NativeCandleComboBox.SelectionChanged += ChartTypeNativeCandle_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_NativeCandleComboBox);

			GUI_ChartBuilder_ActualArea = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 319, 0, 0),
				Content = "Indicators Area",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_ActualArea);

			// Six choices for which cells the indicators area covers: 0 is all cells, 1 to 3 are a
			// single cell, 4 is cells 1 and 2, and 5 is cells 2 and 3. There is no entry for cells
			// 1 and 3 together.
			GUI_ChartBuilder_ActualAreaComboBox = new ComboBox
			{
				Background = Brushes.White,
				Foreground = Brushes.Black,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Width = 130,
				FontSize = 11,
				Margin = new Thickness(120, 322, 0, 0),
				FontFamily = new FontFamily("Arial"),
			};
			GUI_ChartBuilder_ActualAreaComboBox.Items.Add("All Cells");
			GUI_ChartBuilder_ActualAreaComboBox.Items.Add("Only 1st cell");
			GUI_ChartBuilder_ActualAreaComboBox.Items.Add("Only 2nd cell");
			GUI_ChartBuilder_ActualAreaComboBox.Items.Add("Only 3rd cell");
			GUI_ChartBuilder_ActualAreaComboBox.Items.Add("Cells 1 and 2");
			GUI_ChartBuilder_ActualAreaComboBox.Items.Add("Cells 2 and 3");
			// ChartTypeActualArea_Changed receives every later selection of this box.
			GUI_ChartBuilder_ActualAreaComboBox.SelectionChanged += ChartTypeActualArea_Changed;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_ActualAreaComboBox);
			
			

			#endregion

			#endregion
			
			
			
			#region Chart_Builder_Canvas_Content_2
			
			// Right-hand column. The three check boxes sit at x 260 with their labels at x 270,
			// aligned with the rows at y 275, 297 and 319, and each box is 2 px below its label. A
			// 90 px label ends at x 360, inside the canvas's 366 px width.
			GUI_ChartBuilder_CustomCandle = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
                Width = 90,
				Margin = new Thickness(270, 319, 0, 0),
				Content = "Custom Candle",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			GUI_ChartBuilder_CustomCandleCheckBox = new CheckBox
			{
				Margin = new Thickness(260, 321, 0, 0),
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
			};
			// Checked and Unchecked both go to ChangeCustomCandleEnabledValue, so the handler gets
			// no separate signal for on and off and has to read the check box state. The box
			// starts unchecked without raising either event.
			GUI_ChartBuilder_CustomCandleCheckBox.Checked += ChangeCustomCandleEnabledValue;
			GUI_ChartBuilder_CustomCandleCheckBox.Unchecked += ChangeCustomCandleEnabledValue;
			// The label is added before its check box, so the check box is drawn on top wherever
			// the two overlap.
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_CustomCandle);
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_CustomCandleCheckBox);

			GUI_ChartBuilder_BorderLines = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
                Width = 90,
				Margin = new Thickness(270, 275, 0, 0),
				Content = "Border Lines",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			// Border Lines check box, on the row of Cells Proportions (label at y 275, box at y
			// 277).
			GUI_ChartBuilder_BorderLinesCheckBox = new CheckBox
			{
				Margin = new Thickness(260, 277, 0, 0),
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
			};
			// Both state changes go to ChangeBorderLinesValue, which has to read the check box
			// state to tell on from off.
			GUI_ChartBuilder_BorderLinesCheckBox.Checked += ChangeBorderLinesValue;
			GUI_ChartBuilder_BorderLinesCheckBox.Unchecked += ChangeBorderLinesValue;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_BorderLines);
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_BorderLinesCheckBox);

			GUI_ChartBuilder_GridLines = new Label
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top,
                Width = 90,
				Margin = new Thickness(270, 297, 0, 0),
				Content = "Grid Lines",
				Foreground = Brushes.White,
				FontSize = 12,
				FontFamily = new FontFamily("Calibri, Arial"),
			};
			// Grid Lines check box, on the row of Candle Position (label at y 297, box at y 299).
			GUI_ChartBuilder_GridLinesCheckBox = new CheckBox
			{
				Margin = new Thickness(260, 299, 0, 0),
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
			};
			// Both state changes go to ChangeGridLinesValue, following the same pattern as the
			// other two check boxes.
			GUI_ChartBuilder_GridLinesCheckBox.Checked += ChangeGridLinesValue;
			GUI_ChartBuilder_GridLinesCheckBox.Unchecked += ChangeGridLinesValue;
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_GridLines);
			// This is the last child added, so it is drawn above every other control on the panel.
			GUI_ChartBuilder_Canvas.Children.Add(GUI_ChartBuilder_GridLinesCheckBox);

			#endregion
		}

		#endregion
	}
}
