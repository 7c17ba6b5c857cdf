/*
 * Builds the indicator's on-chart controls: a toolbar grid placed in the chart window's main menu,
 * a strip of text-box buttons near the bottom of the chart panel, an auto-mode image near the top
 * right, and a right-aligned current-price box with a handle image. All of the work is queued onto
 * the chart control's dispatcher, so BuildGUI returns before any control exists, and callers
 * cannot assume the control fields are set right after the call. Inside the queued delegate, the
 * icon bitmaps are decoded from base64 strings first. Each control is then created, wired to the
 * class's event handlers and added to its container. GUI_Toolbar_Grid doubles as a build-once
 * guard.
 */
#region Using declarations
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NinjaTrader.Gui.Chart;

#endregion


namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	using Footprint_Types;

	public partial class EvraLorFootPrint : Indicator
	{
		/// <summary>
		/// Returns at once when ChartControl is null, because every control below is reached
		/// through it and its dispatcher. No chart means no GUI.
		/// </summary>
		private void BuildGUI()
		{
			if (ChartControl == null)
				return;

			// InvokeAsync only queues the delegate, so this try surrounds the queuing call itself;
			// the code inside the lambda runs later on the dispatcher's thread.
			try {
				// WPF elements may only be created and attached on the thread that owns them, so
				// the whole build is marshalled onto the chart control's dispatcher.
				ChartControl.Dispatcher.InvokeAsync(()=> {
					// Window.GetWindow walks up from the chart control's parent to its hosting
					// window. The "as Chart" cast gives null if that window is some other type,
					// and the build then stops.
					chartWindow = Window.GetWindow(ChartControl.Parent) as Chart;
					if (chartWindow == null) return;
					// The dispatcher runs queued delegates one after another. If BuildGUI is
					// called twice, the second delegate finds the grid already assigned by the
					// first and returns here.
					if (GUI_Toolbar_Grid != null) return;  // do not add controls if we already created and added once

						#region loading toolbar buttons images

					// There is one BitmapImage per state because a BitmapImage can be initialised
					// only once, inside a single BeginInit/EndInit pair. Each button gets a normal
					// and a hover image for its Source.
					CD_icon_normal = new BitmapImage();
					CD_icon_hover = new BitmapImage();
					GUI_Summary_icon_normal = new BitmapImage();
					GUI_Summary_icon_hover = new BitmapImage();
					GUI_Indicators_icon_normal = new BitmapImage();
					GUI_Indicators_icon_hover = new BitmapImage();
					GUI_Profile_icon_normal = new BitmapImage();
					GUI_Profile_icon_hover = new BitmapImage();
					GUI_Expand_icon_normal = new BitmapImage();
					GUI_Expand_icon_hover = new BitmapImage();
					GUI_Shrink_icon_normal = new BitmapImage();
					GUI_Shrink_icon_hover = new BitmapImage();
					GUI_AutoMode_normal = new BitmapImage();
					GUI_AutoMode_hover = new BitmapImage();
					GUI_ModifyBasis_normal = new BitmapImage();
					GUI_ModifyBasis_hover = new BitmapImage();

					CD_icon_normal.BeginInit();
					// With CacheOption OnLoad, the image reads the whole stream during EndInit, so
					// the MemoryStream is not needed after EndInit returns. The same pattern
					// repeats for every icon below.
					CD_icon_normal.CacheOption = BitmapCacheOption.OnLoad;
					// Convert.FromBase64String throws FormatException on a malformed string. Since
					// every control is created after this block, a failure in any icon leaves the
					// whole GUI unbuilt and leaves GUI_Toolbar_Grid null.
					CD_icon_normal.StreamSource = new MemoryStream(Convert.FromBase64String(cd_logo_icon_normal()));
					CD_icon_normal.EndInit();

					CD_icon_hover.BeginInit();
					CD_icon_hover.CacheOption = BitmapCacheOption.OnLoad;
					CD_icon_hover.StreamSource = new MemoryStream(Convert.FromBase64String(cd_logo_icon_hover()));
					CD_icon_hover.EndInit();

					GUI_Summary_icon_normal.BeginInit();
					GUI_Summary_icon_normal.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Summary_icon_normal.StreamSource = new MemoryStream(Convert.FromBase64String(cd_indicators_normal()));
					GUI_Summary_icon_normal.EndInit();

					GUI_Summary_icon_hover.BeginInit();
					GUI_Summary_icon_hover.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Summary_icon_hover.StreamSource = new MemoryStream(Convert.FromBase64String(cd_indicators_hover()));
					GUI_Summary_icon_hover.EndInit();

					GUI_Indicators_icon_normal.BeginInit();
					GUI_Indicators_icon_normal.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Indicators_icon_normal.StreamSource = new MemoryStream(Convert.FromBase64String(cd_imbalance_normal()));
					GUI_Indicators_icon_normal.EndInit();

					GUI_Indicators_icon_hover.BeginInit();
					GUI_Indicators_icon_hover.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Indicators_icon_hover.StreamSource = new MemoryStream(Convert.FromBase64String(cd_imbalance_hover()));
					GUI_Indicators_icon_hover.EndInit();

					GUI_Profile_icon_normal.BeginInit();
					GUI_Profile_icon_normal.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Profile_icon_normal.StreamSource = new MemoryStream(Convert.FromBase64String(cd_profile_normal()));
					GUI_Profile_icon_normal.EndInit();

					GUI_Profile_icon_hover.BeginInit();
					GUI_Profile_icon_hover.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Profile_icon_hover.StreamSource = new MemoryStream(Convert.FromBase64String(cd_profile_hover()));
					GUI_Profile_icon_hover.EndInit();

					GUI_Expand_icon_normal.BeginInit();
					GUI_Expand_icon_normal.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Expand_icon_normal.StreamSource = new MemoryStream(Convert.FromBase64String(cd_expand_normal()));
					GUI_Expand_icon_normal.EndInit();

					GUI_Expand_icon_hover.BeginInit();
					GUI_Expand_icon_hover.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Expand_icon_hover.StreamSource = new MemoryStream(Convert.FromBase64String(cd_expand_hover()));
					GUI_Expand_icon_hover.EndInit();

					GUI_Shrink_icon_normal.BeginInit();
					GUI_Shrink_icon_normal.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Shrink_icon_normal.StreamSource = new MemoryStream(Convert.FromBase64String(cd_shrink_normal()));
					GUI_Shrink_icon_normal.EndInit();

					GUI_Shrink_icon_hover.BeginInit();
					GUI_Shrink_icon_hover.CacheOption = BitmapCacheOption.OnLoad;
					GUI_Shrink_icon_hover.StreamSource = new MemoryStream(Convert.FromBase64String(cd_shrink_hover()));
					GUI_Shrink_icon_hover.EndInit();

					GUI_AutoMode_normal.BeginInit();
					GUI_AutoMode_normal.CacheOption = BitmapCacheOption.OnLoad;
					GUI_AutoMode_normal.StreamSource = new MemoryStream(Convert.FromBase64String(AutoMode_Icon()));
					GUI_AutoMode_normal.EndInit();

					GUI_AutoMode_hover.BeginInit();
					GUI_AutoMode_hover.CacheOption = BitmapCacheOption.OnLoad;
					GUI_AutoMode_hover.StreamSource = new MemoryStream(Convert.FromBase64String(AutoMode_IconHover()));
					GUI_AutoMode_hover.EndInit();

					GUI_ModifyBasis_normal.BeginInit();
					GUI_ModifyBasis_normal.CacheOption = BitmapCacheOption.OnLoad;
					GUI_ModifyBasis_normal.StreamSource = new MemoryStream(Convert.FromBase64String(modifybasis_normal()));
					GUI_ModifyBasis_normal.EndInit();

					GUI_ModifyBasis_hover.BeginInit();
					GUI_ModifyBasis_hover.CacheOption = BitmapCacheOption.OnLoad;
					GUI_ModifyBasis_hover.StreamSource = new MemoryStream(Convert.FromBase64String(modifybasis_hover()));
					GUI_ModifyBasis_hover.EndInit();

					#endregion

					// This assignment is what the early-return guard tests. It happens before any
					// child is added or the grid is inserted into the menu.
					GUI_Toolbar_Grid = new Grid {HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 0, 0, 0)};

					//Add column definitions
					var col0 = new ColumnDefinition();
					// The ten columns map to the toolbar in this order: 0 logo and first
					// separator, 1 chart-type combo, 2 summary, 3 imbalance, 4 profile, 5
					// separator, 6 decrease, 7 multiplier label, 8 increase, 9 closing separator.
					var col1 = new ColumnDefinition();
					var col2 = new ColumnDefinition();
					var col3 = new ColumnDefinition();
					var col4 = new ColumnDefinition();
					var col5 = new ColumnDefinition();
					var col6 = new ColumnDefinition();
					var col7 = new ColumnDefinition();
					var col8 = new ColumnDefinition();
					var col9 = new ColumnDefinition();
					// The fixed columns total 36+24+24+24+8+22+16+8 = 162 px. col1 and col7 keep
					// the default star width and are left for the combo box and the tick label.
					col0.Width = new GridLength(36);
					col2.Width = new GridLength(24);
					col3.Width = new GridLength(24);
					col4.Width = new GridLength(24);
					col5.Width = new GridLength(8);
					col6.Width = new GridLength(22);
					col8.Width = new GridLength(16);
					col9.Width = new GridLength(8);

					// The order of these Add calls fixes each column's index. Reordering them
					// would shift where every later Grid.SetColumn lands.
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col0);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col1);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col2);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col3);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col4);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col5);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col6);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col7);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col8);
					GUI_Toolbar_Grid.ColumnDefinitions.Add(col9);

					// CD logo
					GUI_Toolbar_CD_icon = new Image {
						Width = 20, Height = 20,
						Source = CD_icon_normal,
						Margin = new Thickness(8, 1, 0, 0),
						Cursor = Cursors.Hand,
					};
					// Clicks act on button release. The enter and leave handlers are wired
					// separately for the hover state.
					GUI_Toolbar_CD_icon.MouseLeftButtonUp += GUI_Toolbar_CDIcon_Click;
					GUI_Toolbar_CD_icon.MouseEnter += CD_Logo_Icon_MouseEnter;
					GUI_Toolbar_CD_icon.MouseLeave += CD_Logo_Icon_MouseLeave;

					// 2 lines
					GUI_Separator1 = new System.Windows.Shapes.Rectangle {
						Stroke = new SolidColorBrush(Colors.Gray),
						Margin = new Thickness(-20, 1, 0, 0),
						Height = 19,
						Width = 1,
						StrokeThickness = 1
					};
					// Both elements share column 0. The separator's left margin shifts it within
					// that 36 px column, and the logo is added after it, so the logo draws on top
					// where they overlap.
					Grid.SetColumn(GUI_Separator1, 0);
					Grid.SetColumn(GUI_Toolbar_CD_icon, 0);
					GUI_Toolbar_Grid.Children.Add(GUI_Separator1);
					GUI_Toolbar_Grid.Children.Add(GUI_Toolbar_CD_icon);

					// Chart Type
					GUI_Toolbar_ChartType_ComboBox = new ComboBox {
						Width = 105, Height = 19,
						Margin = new Thickness(0, 0, 2, 0),
						FontFamily = new FontFamily("Arial, Calibri"),
						FontSize = 11,
					};
					// Items are added in TotalChartTypes order, so list position i shows
					// TotalChartTypes[i].name. The SelectedIndex assignment below relies on that
					// alignment.
					GUI_Toolbar_ChartType_ComboBox.Items.Clear();
					for (int i = 0; i < TotalChartTypes.Count(); i++){
						GUI_Toolbar_ChartType_ComboBox.Items.Add(TotalChartTypes[i].name);
					}
					// Current_ChartType_Index is treated as one above the list position. A value
					// of 1 selects the first item, and 0 gives -1, which WPF accepts as no
					// selection. A value past the end of the list makes the setter throw, and the
					// empty catch then leaves the combo with nothing selected.
					try { GUI_Toolbar_ChartType_ComboBox.SelectedIndex = Current_ChartType_Index-1; } catch { }
					// The handler is attached only after the initial index is set, so that
					// programmatic selection does not raise ChartType_SelectionChanged during the
					// build.
					GUI_Toolbar_ChartType_ComboBox.SelectionChanged += ChartType_SelectionChanged;
					Grid.SetColumn(GUI_Toolbar_ChartType_ComboBox, 1);
					GUI_Toolbar_Grid.Children.Add(GUI_Toolbar_ChartType_ComboBox);

					// Summary bars
					GUI_Toolbar_Summary_icon = new Image {
						Width = 20, Height = 20,
						Source = GUI_Summary_icon_normal,
						Margin = new Thickness(4, 2, 0, 0),
						ToolTip = "Summary Indicators",
						Cursor = Cursors.Hand,
					};
					// Same wiring as the logo. Hover enter and leave are handled separately, and
					// the action fires on left-button release.
					GUI_Toolbar_Summary_icon.MouseEnter += GUI_Toolbar_Summary_MouseEnter;
					GUI_Toolbar_Summary_icon.MouseLeave += GUI_Toolbar_Summary_MouseLeave;
					GUI_Toolbar_Summary_icon.MouseLeftButtonUp += GUI_Toolbar_Summary_Click;
					Grid.SetColumn(GUI_Toolbar_Summary_icon, 2);
					GUI_Toolbar_Grid.Children.Add(GUI_Toolbar_Summary_icon);

					//Indicators
					GUI_Toolbar_Indicators_icon = new Image {
						Width = 20, Height = 20,
						Source = GUI_Indicators_icon_normal,
						Margin = new Thickness(4, 2, 0, 0),
						ToolTip = "Imbalance Indicator",
					};
					GUI_Toolbar_Indicators_icon.MouseEnter += GUI_Toolbar_Indicators_MouseEnter;
					GUI_Toolbar_Indicators_icon.MouseLeave += GUI_Toolbar_Indicators_MouseLeave;
					GUI_Toolbar_Indicators_icon.MouseLeftButtonUp += GUI_Toolbar_Imbalance_Click;
					// Each toolbar image sits alone in its fixed 24 px column. The 4 px left
					// margin plus the 20 px image width fill it exactly.
					Grid.SetColumn(GUI_Toolbar_Indicators_icon, 3);
					GUI_Toolbar_Grid.Children.Add(GUI_Toolbar_Indicators_icon);

					//Profile
					GUI_Toolbar_Profile_icon = new Image
					{
						Width = 20, Height = 20,
						HorizontalAlignment = HorizontalAlignment.Left,
						Source = GUI_Profile_icon_normal,
						Margin = new Thickness(4, 2, 0, 0),
						ToolTip = "Value Area / POC settings",
					};
					GUI_Toolbar_Profile_icon.MouseEnter += GUI_Toolbar_Profile_MouseEnter;
					GUI_Toolbar_Profile_icon.MouseLeave += GUI_Toolbar_Profile_MouseLeave;
					GUI_Toolbar_Profile_icon.MouseLeftButtonUp += GUI_Toolbar_VAPoc_Click;
					// The profile image is left-aligned in its column, which makes the 4 px left
					// margin measure from the column's left edge.
					Grid.SetColumn(GUI_Toolbar_Profile_icon, 4);
					GUI_Toolbar_Grid.Children.Add(GUI_Toolbar_Profile_icon);

					//TICK
					GUI_TickSeparator = new System.Windows.Shapes.Rectangle {
						Stroke = new SolidColorBrush(Colors.Gray),
						Margin = new Thickness(6, 1, 0, 0),
						Height = 19,
						Width = 1,
						StrokeThickness = 1
					};
					// Column 5 is only 8 px wide and holds just this 1 px separator, which
					// visually starts the tick-multiplier group.
					Grid.SetColumn(GUI_TickSeparator, 5);
					GUI_Toolbar_Grid.Children.Add(GUI_TickSeparator);

					GUI_Toolbar_Expand_icon = new Image {
						Width = 20, Height = 20,
						Source = GUI_Expand_icon_normal,
						Margin = new Thickness(4, 2, 0, 0),
						ToolTip = "Decrease Tick Multiplier",
					};
					GUI_Toolbar_Expand_icon.MouseEnter += GUI_Toolbar_Expand_MouseEnter;
					GUI_Toolbar_Expand_icon.MouseLeave += GUI_Toolbar_Expand_MouseLeave;
					// The expand image is wired to decrease the multiplier, matching its tooltip.
					// The shrink image below is wired to increase it.
					GUI_Toolbar_Expand_icon.MouseLeftButtonUp += TickMultiplier_Decrease;
					Grid.SetColumn(GUI_Toolbar_Expand_icon, 6);
					GUI_Toolbar_Grid.Children.Add(GUI_Toolbar_Expand_icon);

					// The text is built once from ChartTickMultiplier; for example, a multiplier
					// of 4 shows "Tick x 4". There is no binding, so the label shows a new value
					// only when something rewrites its Content.
					GUI_Toolbar_TickMultiplier_Label = new Label {
						Content = "Tick x " + ChartTickMultiplier,
						Margin = new Thickness(0, 2, 0, 0),
					};
					Grid.SetColumn(GUI_Toolbar_TickMultiplier_Label, 7);
					GUI_Toolbar_Grid.Children.Add(GUI_Toolbar_TickMultiplier_Label);

					GUI_Toolbar_Shrink_icon = new Image {
						Width = 20, Height = 20,
						Source = GUI_Shrink_icon_normal,
						Margin = new Thickness(-2, 2, 0, 0),
						ToolTip = "Increase Tick Multiplier",
					};
					GUI_Toolbar_Shrink_icon.MouseEnter += GUI_Toolbar_Shrink_MouseEnter;
					GUI_Toolbar_Shrink_icon.MouseLeave += GUI_Toolbar_Shrink_MouseLeave;
					GUI_Toolbar_Shrink_icon.MouseLeftButtonUp += TickMultiplier_Increase;
					Grid.SetColumn(GUI_Toolbar_Shrink_icon, 8);
					GUI_Toolbar_Grid.Children.Add(GUI_Toolbar_Shrink_icon);

					//2 Lines
					GUI_Separator2 = new System.Windows.Shapes.Rectangle {
						Stroke = new SolidColorBrush(Colors.Gray),
						Margin = new Thickness(6, 1, 0, 0),
						Height = 19,
						Width = 1,
						StrokeThickness = 1
					};
					Grid.SetColumn(GUI_Separator2, 9);
					GUI_Toolbar_Grid.Children.Add(GUI_Separator2);


					// The toolbar goes in at position 2 of the chart window's MainMenu collection,
					// after the first two existing entries. It is inserted only after all its
					// children are in place.
					chartWindow.MainMenu.Insert(2, GUI_Toolbar_Grid);

					#region StartDatePanel

					// The strip is placed by a top margin of the panel height minus 16. With a 400
					// px panel it starts at 384 px, and its 18 px height reaches 2 px past that
					// height. The margin is computed once, from the panel size at build time.
					ChartCanvas = new Canvas {
						Background = ChartControl.Properties.ChartBackground,
						HorizontalAlignment = HorizontalAlignment.Left,
						Margin = new Thickness(0, ChartPanel.ActualHeight - 16, 0, 0),
						Width = 120,
						Height = 18
					};
					// This 1 px rectangle, one pixel wider than the canvas, forms the strip's top
					// border line.
					CanvasLine = new System.Windows.Shapes.Rectangle {
						Stroke = System.Windows.Media.Brushes.Black,
						Margin = new Thickness(0, 0, 0, 0),
						Height = 1,
						Width = 121,
						StrokeThickness = 1,
					};

					// A Canvas does not clip its children by default. That is why buttons laid out
					// well past the canvas's 120 px width, up to 748 px, still draw; only the
					// background and the top line span about the first 120 px.
					ChartCanvas.Children.Add(CanvasLine);

					// The label starts with empty Content and sits at the canvas origin, under the
					// buttons added after it.
					CanvasLabel = new Label {
						HorizontalAlignment = HorizontalAlignment.Left,
						VerticalAlignment = VerticalAlignment.Top,
						Content = "",
						Foreground = System.Windows.Media.Brushes.Black,
						FontFamily = new FontFamily("Calibri, Arial")
					};

					ChartCanvas.Children.Add(CanvasLabel);

					// CTRL pressed emulation textbox
					CTRLButton =
						new TextBox {
							Margin = new Thickness(2, 2, 0, 0),
							Background = System.Windows.Media.Brushes.LightGray,
							Foreground = System.Windows.Media.Brushes.Black,
							BorderThickness = new Thickness(1),
							BorderBrush = System.Windows.Media.Brushes.Black,
							Width = 59, Height = 15,
							FontSize = 8,
							Text = "CTRL ON",
							Cursor = Cursors.Hand,
							IsReadOnly = true,
							HorizontalContentAlignment = HorizontalAlignment.Center,
							IsReadOnlyCaretVisible = false,
							ToolTip = @"To navigate chart up/down by mouse #Footprint emulates pressing the CTRL key. Turn off if you need default NT behaviour."
						};
					// The initializer's text is overwritten here, so the label always reflects
					// Emulate_CTRL_pressdown at build time: true shows "CTRL ON", false shows
					// "CTRL OFF".
					CTRLButton.Text = Emulate_CTRL_pressdown ? "CTRL ON" : "CTRL OFF";
					ChartCanvas.Children.Add(CTRLButton);

					WIDTHFITButton = new TextBox {
						Margin = new Thickness(63, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 29, Height = 15,
						FontSize = 8,
						Text = "W+",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Increase current width of cluster to fit the values in the cell"
					};
					ChartCanvas.Children.Add(WIDTHFITButton);

					WIDTHFITMINUSButton = new TextBox {
						Margin = new Thickness(93, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 29, Height = 15,
						FontSize = 8,
						Text = "W-",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Decrease current width of cluster to fit the values in the cell"
					};
					ChartCanvas.Children.Add(WIDTHFITMINUSButton);

					HEIGHTFITButton = new TextBox {
						Margin = new Thickness(124, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 29, Height = 15,
						FontSize = 8,
						Text = "H+",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Increase current size of cell to fit the values to next font size"
					};
					ChartCanvas.Children.Add(HEIGHTFITButton);

					HEIGHTFITMINUSButton = new TextBox {
						Margin = new Thickness(154, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 29, Height = 15,
						FontSize = 8,
						Text = "H-",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Decrease current size of cell to fit the values to next font size"
					};
					ChartCanvas.Children.Add(HEIGHTFITMINUSButton);

					FONTPLUSButton = new TextBox {
						Margin = new Thickness(185, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 29, Height = 15,
						FontSize = 8,
						Text = "F+",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Increase current size of font for values in cells"
					};
					ChartCanvas.Children.Add(FONTPLUSButton);

					FONTMINUSButton = new TextBox {
						Margin = new Thickness(215, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 29, Height = 15,
						FontSize = 8,
						Text = "F-",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Decrease current size of font for values in cells"
					};
					ChartCanvas.Children.Add(FONTMINUSButton);

					// The three max-value scope buttons are each 99 px wide and sit at 247, 347
					// and 447 px, so they touch edge to edge. Their text is fixed; each tooltip
					// states the scope it stands for.
					MAXVALUESessionButton = new TextBox {
						Margin = new Thickness(247, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 99, Height = 15,
						FontSize = 8,
						Text = "CURRENT",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Indicator calculates max values only within the current trade session"
					};
					ChartCanvas.Children.Add(MAXVALUESessionButton);

					MAXVALUE2SessionsButton = new TextBox {
						Margin = new Thickness(347, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 99, Height = 15,
						FontSize = 8,
						Text = "LAST+CURRENT",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Indicator calculates max values using the previous and current trade sessions"
					};
					ChartCanvas.Children.Add(MAXVALUE2SessionsButton);

					CHARTSessionButton = new TextBox {
						Margin = new Thickness(447, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 99, Height = 15,
						FontSize = 8,
						Text = "LOADED CHART",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Indicator calculates max values using the loaded chart data"
					};
					ChartCanvas.Children.Add(CHARTSessionButton);

					// The profile button's text is chosen once, at build time, from
					// profile_session_global.
					ProfileSessionButton = new TextBox {
						Margin = new Thickness(549, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 99, Height = 15,
						FontSize = 8,
						Text = profile_session_global ? "PROFILE GLOBAL" : "PROFILE LOCAL",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip = "Profile data drawn based on local max value in the candle or global calculation of max value"
					};
					ChartCanvas.Children.Add(ProfileSessionButton);

					// The last button ends at 649 + 99 = 748 px, the right end of the whole strip.
					ValuesToShowButton = new TextBox {
						Margin = new Thickness(649, 2, 0, 0),
						Background = System.Windows.Media.Brushes.LightGray,
						Foreground = System.Windows.Media.Brushes.Black,
						BorderThickness = new Thickness(1),
						BorderBrush = System.Windows.Media.Brushes.Black,
						Width = 99, Height = 15,
						FontSize = 8,
						Text = "ALL VALUES",
						Cursor = Cursors.Hand,
						IsReadOnly = true,
						HorizontalContentAlignment = HorizontalAlignment.Center,
						IsReadOnlyCaretVisible = false,
						ToolTip =
							"Click to switch between which values to show, all values / Indicators only / Indicators and High / no values "
					};
					ChartCanvas.Children.Add(ValuesToShowButton);


					// A TextBox raises SelectionChanged when its text selection moves. Each of the
					// twelve button boxes routes that event to DisableSelection.
					CTRLButton.SelectionChanged += DisableSelection;
					WIDTHFITButton.SelectionChanged += DisableSelection;
					HEIGHTFITButton.SelectionChanged += DisableSelection;
					WIDTHFITMINUSButton.SelectionChanged += DisableSelection;
					HEIGHTFITMINUSButton.SelectionChanged += DisableSelection;
					FONTPLUSButton.SelectionChanged += DisableSelection;
					FONTMINUSButton.SelectionChanged += DisableSelection;
					MAXVALUESessionButton.SelectionChanged += DisableSelection;
					MAXVALUE2SessionsButton.SelectionChanged += DisableSelection;
					CHARTSessionButton.SelectionChanged += DisableSelection;
					ProfileSessionButton.SelectionChanged += DisableSelection;
					ValuesToShowButton.SelectionChanged += DisableSelection;

					// PreviewMouseLeftButtonDown tunnels down to the TextBox before its own
					// mouse-down handling, which would otherwise take focus and start a selection.
					// These buttons therefore act on press, while the toolbar images act on
					// release.
					CTRLButton.PreviewMouseLeftButtonDown += CtrlButtonClicked;
					WIDTHFITButton.PreviewMouseLeftButtonDown += WIDTHFITButtonClicked;
					HEIGHTFITButton.PreviewMouseLeftButtonDown += HEIGHTFITButtonClicked;
					WIDTHFITMINUSButton.PreviewMouseLeftButtonDown += WIDTHFITMINUSButtonClicked;
					HEIGHTFITMINUSButton.PreviewMouseLeftButtonDown += HEIGHTFITMINUSButtonClicked;
					FONTPLUSButton.PreviewMouseLeftButtonDown += FontAddSizeIncreaseClicked;
					FONTMINUSButton.PreviewMouseLeftButtonDown += FontAddSizeDecreaseClicked;
					MAXVALUESessionButton.PreviewMouseLeftButtonDown += CurrentSessionClicked;
					MAXVALUE2SessionsButton.PreviewMouseLeftButtonDown += PrevSessionClicked;
					CHARTSessionButton.PreviewMouseLeftButtonDown += LoadedChartClicked;
					ProfileSessionButton.PreviewMouseLeftButtonDown += ProfileSessionButtonClicked;
					ValuesToShowButton.PreviewMouseLeftButtonDown += ValuesToShowButtonClicked;

					// Adding the canvas to UserControlCollection overlays it on the chart panel,
					// after all its buttons are in place.
					UserControlCollection.Add(ChartCanvas);

					// SessionMarkedButton is called only after every strip button has been
					// created, wired and added to the canvas.
					SessionMarkedButton();

					#endregion

					// The left margin is the panel width minus 36. On a 1000 px panel the 32 px
					// image spans 964 to 996 px, leaving 4 px to the right edge, and it sits 36 px
					// from the top. Like the strip, this position is taken once, from the size at
					// build time.
					GUI_Chart_AutoMode = new Image {
						Width = 32, Height = 32,
						VerticalAlignment = VerticalAlignment.Top,
						HorizontalAlignment = HorizontalAlignment.Left,
						Source = GUI_AutoMode_normal,
						Margin = new Thickness(ChartPanel.ActualWidth - 36,36 ,0 ,0),
						ToolTip = "Footprint controls Current Price Position",
						Cursor = Cursors.Hand
					};
					GUI_Chart_AutoMode.MouseEnter += GUI_Chart_AutoMode_MouseEnter;
					GUI_Chart_AutoMode.MouseLeave += GUI_Chart_AutoMode_MouseLeave;
					GUI_Chart_AutoMode.MouseLeftButtonUp += GUI_Chart_AutoMode_Click;
					UserControlCollection.Add(GUI_Chart_AutoMode);


					// This right-aligned grid, 21 px tall, holds the handle image in a 16 px first
					// column and the price box in a second column of default star width.
					GUI_Chart_ModifyBasis_Grid = new Grid {
						Height = 21,
						HorizontalAlignment = HorizontalAlignment.Right,
						VerticalAlignment = VerticalAlignment.Top
					};
					var col0_5 = new ColumnDefinition();
					var col7_5 = new ColumnDefinition();
					// Only the first column gets a fixed width; col7_5 keeps the default star
					// width for the bordered price text.
					col0_5.Width = new GridLength(16);

					GUI_Chart_ModifyBasis = new Image {
						Width = 14, Height = 21,
						VerticalAlignment = VerticalAlignment.Top,
						HorizontalAlignment = HorizontalAlignment.Left,
						Source = GUI_ModifyBasis_normal,
						ToolTip = "",
						Cursor = Cursors.Hand,
						Opacity = 0.95
					};
					GUI_Chart_ModifyBasis.MouseEnter += GUI_Chart_ModifyBasis_MouseEnter;
					GUI_Chart_ModifyBasis.MouseLeave += GUI_Chart_ModifyBasis_MouseLeave;
					// Both the press and the release of the left button are handled on the handle.
					// The handle image is 14 px wide, inside its 16 px column.
					GUI_Chart_ModifyBasis.MouseLeftButtonDown += GUI_Chart_ModifyBasis_MouseDown;
					GUI_Chart_ModifyBasis.MouseLeftButtonUp += GUI_Chart_ModifyBasis_MouseUp;

					// Its colours come from the Workspace current-price settings through ToColor.
					// The font name is read from the indicator's own FontFamily member. The text
					// starts empty, and the 3 px right padding keeps the digits off the border.
					GUI_Chart_CurrentPrice = new TextBlock {
						TextTrimming = TextTrimming.None,
						TextWrapping = TextWrapping.NoWrap,
						Foreground = new SolidColorBrush(Workspace.FontColor_CurrentPrice.ToColor()),
						Background = Brushes.Transparent,
						Text = "",
						FontSize = 12,
						HorizontalAlignment = HorizontalAlignment.Right,
						VerticalAlignment = VerticalAlignment.Center,
						Margin = new Thickness(0, 0, 0, 0),
						FontFamily = new FontFamily(FontFamily),
						Padding = new Thickness(0, 0, 3, 0)
					};
					GUI_Chart_CurrentPrice.MouseEnter += GUI_Chart_CurrentPrice_MouseEnter;
					// Leaving the price text runs the same leave handler as the handle; entering
					// it has its own handler.
					GUI_Chart_CurrentPrice.MouseLeave += GUI_Chart_ModifyBasis_MouseLeave;

					GUI_Chart_ModifyBasis_Border = new Border {
						BorderBrush = Brushes.LightGray,
						Background = new SolidColorBrush(Workspace.Background_CurrentPrice.ToColor()),
						BorderThickness = new Thickness(1),
						Height = 21
					};
					GUI_Chart_ModifyBasis_Grid.ColumnDefinitions.Add(col0_5);
					GUI_Chart_ModifyBasis_Grid.ColumnDefinitions.Add(col7_5);

					// The border and the price text share column 1. The border is added first, so
					// the text draws over its background. The handle alone occupies column 0.
					Grid.SetColumn(GUI_Chart_ModifyBasis_Border, 1);
					Grid.SetColumn(GUI_Chart_CurrentPrice, 1);
					Grid.SetColumn(GUI_Chart_ModifyBasis, 0);
					GUI_Chart_ModifyBasis_Grid.Children.Add(GUI_Chart_ModifyBasis_Border);
					GUI_Chart_ModifyBasis_Grid.Children.Add(GUI_Chart_CurrentPrice);
					GUI_Chart_ModifyBasis_Grid.Children.Add(GUI_Chart_ModifyBasis);
					// Hidden keeps the grid in layout while not drawing it, unlike Collapsed. The
					// value is taken from Show_Last_Price once, at build time.
					GUI_Chart_ModifyBasis_Grid.Visibility =
						Show_Last_Price ? Visibility.Visible : Visibility.Hidden;
					// The price grid goes onto the chart panel last, so it is added after the
					// strip and the auto-mode image.
					UserControlCollection.Add(GUI_Chart_ModifyBasis_Grid);
				});
			}
			catch
			{ }
		}
	}
}
