/*
 * Builds and runs the color-settings panel of the footprint indicator, where each row pairs a
 * label with a one-item combo box whose background shows the current color. Opening a combo's
 * drop-down first stores that row's two delegates in shared fields. It then closes the drop-down
 * and shows a separate dialog canvas filled in with the color's hex digits. ApplyNewColor and
 * ResetColorPicker later call those shared delegates and refresh the chart, while CloseColorPicker
 * hides the dialog and swaps the delegates for no-ops. ResetAllColors restores defaults and
 * repaints each listed combo from the workspace values.
 */
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	using System;
	using System.Windows.Controls;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Data;
	using Footprint_Types;
	public partial class EvraLorFootPrint : Indicator
	{
		/// <summary>
		/// Adds one settings row at grid row index and stores its label and combo in the two arrays
		/// at that same index, so index must fit both arrays and the grid must already have that
		/// row. The action and DefaultColor delegates are not run here; they are only captured and
		/// handed to BindedVariable and ResetColorToDefault when this row's drop-down opens.
		/// </summary>
		private void ColorPicker(int index, string title, uint color,Action action, Action DefaultColor, string tooltip="")
		{
			ColorPicker_Label[index] = new System.Windows.Controls.Label()
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Center,
				Content = title,
				FontSize = 12,
				Foreground = Brushes.Black,
				Margin = new Thickness(5, 0, 0, 0),
				FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
				ToolTip = tooltip,
			};
			// Clicking a label hides any open color dialog and clears the shared delegates.
			ColorPicker_Label[index].PreviewMouseDown += CloseColorPicker;
			Grid.SetRow(ColorPicker_Label[index], index);
			Grid.SetColumn(ColorPicker_Label[index], 0);
			// New ColorPickers
			ColorPicker_ComboBox[index] = new System.Windows.Controls.ComboBox()
			{
				Background = Brushes.Transparent,
				BorderBrush = Brushes.Black,
				BorderThickness = new Thickness(1),
				Margin = new Thickness(4, 4, 4, 4),
			};
			Grid.SetRow(ColorPicker_ComboBox[index], index);
			Grid.SetColumn(ColorPicker_ComboBox[index], 1);
			// The item template draws each item's ColorName as text in its TextColor brush. These
			// property names must match the anonymous object built in SetColorPicker_Background,
			// or the bindings show nothing.
			DataTemplate template = new DataTemplate();

			FrameworkElementFactory panel = new FrameworkElementFactory(typeof(WrapPanel));
			FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
			textBlock.SetBinding(TextBlock.TextProperty, new Binding("ColorName"));
			textBlock.SetBinding(TextBlock.ForegroundProperty, new Binding("TextColor"));
			textBlock.SetValue(TextBlock.HeightProperty, (double)18);
			textBlock.SetValue(TextBlock.MarginProperty, new Thickness(20, 2, 2, 0));
			textBlock.SetValue(TextBlock.ToolTipProperty, "");
			textBlock.SetValue(TextBlock.FontSizeProperty, (double)10);

			panel.AppendChild(textBlock);
			template.VisualTree = panel;
			ColorPicker_ComboBox[index].ToolTip = "";
			ColorPicker_ComboBox[index].ItemTemplate = template;
			SetColorPicker_Background(ColorPicker_ComboBox[index], color.ToColor());
			// Handlers run in the order they were added, so the shared delegates point at this row
			// before OpenColorPicker shows the dialog.
			ColorPicker_ComboBox[index].DropDownOpened += delegate (object sender, EventArgs EventArgs) {
				BindedVariable = action;
				ResetColorToDefault = DefaultColor;
			};
			ColorPicker_ComboBox[index].DropDownOpened += OpenColorPicker;
			GUI_ColorSettings_Grid.Children.Add(ColorPicker_Label[index]);
			GUI_ColorSettings_Grid.Children.Add(ColorPicker_ComboBox[index]);
		}
		private Brush ContrastColor(Color color)
		{
			byte d = 0;
			// Counting the perceptive luminance - human eye favors green color... 
			double a = 1 - (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;

			// a is darkness from 0 to 1. Yellow (255,255,0) has luminance 226.1, so a is about
			// 0.11 and the text is black. Navy (0,0,128) gives a about 0.94, so the text is white.
			if (a < 0.5)
				d = 0; // bright colors - black font
			else
				d = 255; // dark colors - white font
			return new SolidColorBrush(Color.FromRgb(d, d, d));
		}
		private void SetColorPicker_Background(ComboBox combo, Color newcolor)
		{
			Brush brush = new SolidColorBrush(newcolor);
			Brush contrast = ContrastColor(newcolor);
			combo.Background = brush;
			// The combo holds exactly one item, rebuilt on every call so its hex label and text
			// color follow the new background. Selecting index 0 makes that item show in the
			// closed box. For example, (255,128,0) shows as #FF8000: its a is about 0.41, so the
			// text is black.
			combo.Items.Clear();
			combo.Items.Add(new {
				ColorName = String.Format("#{0:X2}{1:X2}{2:X2}", newcolor.R, newcolor.G, newcolor.B),
				TextColor = contrast
			});
			combo.SelectedIndex = 0;
		}
		private void ApplyNewColor()
		{
			// Repaints the combo that opened the dialog with the dialog's Selected color, then
			// runs the bound delegate; after CloseColorPicker that delegate does nothing.
			if(colorpickeropenedby !=null)
				SetColorPicker_Background((ComboBox)colorpickeropenedby, Selected.Color());
			BindedVariable();
			this.UpdateColors();
			ForceRefresh();
		}
		private void ResetAllColors(object sender, EventArgs e)
		{
			// Does nothing while the color dialog is open, so a full reset never runs while a
			// row's delegates are bound.
			if (GUI_ColorSettingsDialog_Canvas != null && GUI_ColorSettingsDialog_Canvas.Visibility == Visibility.Visible)
				return;
			if (MessageBox.Show("Do you confirm colors reset ?", "Color Settings", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				DefaultColors();
				UpdateColors();
				// Combos are repainted by fixed index, each paired with the workspace field for
				// its row. Indices not listed (0, 10, 19, 31, 50, 57, 60) keep their current
				// display, so a new color row also needs a matching line here.
				SetColorPicker_Background(this.ColorPicker_ComboBox[1], Workspace.ClusterBackground.ToColor()); // Cluster BackGround
				SetColorPicker_Background(this.ColorPicker_ComboBox[2], Workspace.ClusterFontColor.ToColor()); // Cluster Font Color
				SetColorPicker_Background(this.ColorPicker_ComboBox[3], Workspace.BackgroundVColor_Minor.ToColor()); // Background Minor
				SetColorPicker_Background(this.ColorPicker_ComboBox[4], Workspace.BackgroundVColor_Major.ToColor()); // Background Major
				SetColorPicker_Background(this.ColorPicker_ComboBox[5], Workspace.FontVColor_MinorMajor.ToColor()); // Text Major
				SetColorPicker_Background(this.ColorPicker_ComboBox[6], Workspace.BackgroundVColor_AboveMajor.ToColor()); // Background Above Major
				SetColorPicker_Background(this.ColorPicker_ComboBox[7], Workspace.FontVColor_AboveMajor.ToColor());// Text Above
				SetColorPicker_Background(this.ColorPicker_ComboBox[8], Workspace.BackgroundVColor_TopMajor.ToColor()); // Background Top Major
				SetColorPicker_Background(this.ColorPicker_ComboBox[9], Workspace.FontVColor_TopMajor.ToColor());// Text Top
				SetColorPicker_Background(this.ColorPicker_ComboBox[11], Workspace.BackgroundDeltaPColor.ToColor());// Background Positive Delta Min
				SetColorPicker_Background(this.ColorPicker_ComboBox[12], Workspace.BackgroundDeltaPMaxColor.ToColor());// Background Positive Delta Max
				SetColorPicker_Background(this.ColorPicker_ComboBox[13], Workspace.FontDeltaPColor.ToColor());// Text Positive Delta Min
				SetColorPicker_Background(this.ColorPicker_ComboBox[14], Workspace.FontDeltaPMaxColor.ToColor());// Text Positive Delta Max
				SetColorPicker_Background(this.ColorPicker_ComboBox[15], Workspace.BackgroundDeltaNColor.ToColor());// Background Negative Delta Min
				SetColorPicker_Background(this.ColorPicker_ComboBox[16], Workspace.BackgroundDeltaNMaxColor.ToColor());// Background Negative Delta Max
				SetColorPicker_Background(this.ColorPicker_ComboBox[17], Workspace.FontDeltaNColor.ToColor());// Text Negative Delta Min
				SetColorPicker_Background(this.ColorPicker_ComboBox[18], Workspace.FontDeltaNMaxColor.ToColor());// Text Negative Delta Max
				SetColorPicker_Background(this.ColorPicker_ComboBox[20], Workspace.Background_CurrentPrice.ToColor());// BackGround Current Price
				SetColorPicker_Background(this.ColorPicker_ComboBox[21], Workspace.FontColor_CurrentPrice.ToColor());// Text Current Price
				SetColorPicker_Background(this.ColorPicker_ComboBox[22], Workspace.BearColor.ToColor());// Bar Candle Bear
				SetColorPicker_Background(this.ColorPicker_ComboBox[23], Workspace.BullColor.ToColor());// Bar Candle Bull
				SetColorPicker_Background(this.ColorPicker_ComboBox[24], Workspace.VolumeProfileBGColor.ToColor());//Profile Volume Background
				SetColorPicker_Background(this.ColorPicker_ComboBox[25], Workspace.DeltaABProfileBGColor.ToColor());// Profile Delta AB Background
				SetColorPicker_Background(this.ColorPicker_ComboBox[26], Workspace.CellPocColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[27], Workspace.CellPocBg.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[28], Workspace.CellGridColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[29], Workspace.CellProfileStrokeColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[30], Workspace.BorderColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[32], Workspace.PanelVolumeBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[33], Workspace.PanelVolumeMaxBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[34], Workspace.PanelDeltaPosBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[35], Workspace.PanelDeltaPosMaxBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[36], Workspace.PanelDeltaNegBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[37], Workspace.PanelDeltaNegMaxBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[38], Workspace.PanelCumDeltaBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[39], Workspace.PanelCumDeltaMaxBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[40], Workspace.PanelMinDeltaBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[41], Workspace.PanelMinDeltaMaxBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[42], Workspace.PanelMaxDeltaBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[43], Workspace.PanelMaxDeltaMaxBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[44], Workspace.PanelDeltaVBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[45], Workspace.PanelDeltaVMaxBG.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[46], Workspace.PanelVolumeColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[47], Workspace.PanelDeltaPositiveColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[48], Workspace.PanelDeltaNegativeColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[49], Workspace.PanelVDSeparator.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[51], Workspace.Imbalance_Color_ASK.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[52], Workspace.Imbalance_Color_BID.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[53], Workspace.CellAltImbalance_AskBg.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[54], Workspace.CellAltImbalance_BidBg.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[55], Workspace.Imbalance_Highlight_OnPOC_StrokeColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[56], Workspace.Alternative_Imbalance_Highlight_OnPOC_StrokeColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[58], Workspace.CellUnfinishedAuction_AskBg.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[59], Workspace.CellUnfinishedAuction_BidBg.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[61], Workspace.ValVahColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[62], Workspace.CellMProfileInColor.ToColor());
				SetColorPicker_Background(this.ColorPicker_ComboBox[63], Workspace.CellMProfileOutColor.ToColor());
			}
			// Runs whether the answer was Yes or No.
			ForceRefresh();
		}
		private void OpenColorPicker(object sender, EventArgs e)
		{
			ComboBox combo = (ComboBox)sender;
			// The real drop-down is closed at once; the combo only acts as a button that opens the
			// custom dialog.
			combo.IsDropDownOpen = false;
			// A SolidColorBrush prints as #AARRGGBB, so skipping three characters leaves the six
			// RRGGBB digits for the text box and drops alpha.
			string hex = combo.Background.ToString().Substring(3);
			double top = combo.Margin.Top;
			Point relativePoint = combo.TransformToVisual(GUI_ColorSettings_Canvas).Transform(new Point(0, 0));
			// The dialog goes 24 units below the combo's top in canvas coordinates, plus the
			// scroll offset. If 260 units from there would pass the bottom of the visible area, it
			// is pulled up to end at that bottom instead. With Height 400 and offset 0, a top of
			// 300 becomes 400 - 260 = 140.
			top = relativePoint.Y + 24 + scrollViewer.VerticalOffset;
			if (top + 260 > scrollViewer.Height + scrollViewer.VerticalOffset)
				top = scrollViewer.Height + scrollViewer.VerticalOffset - 220 - 40;
			GUI_ColorSettingsDialog_Canvas.Margin = new Thickness(70, top, 0, 0);
			// Recorded so ApplyNewColor knows which combo to repaint.
			colorpickeropenedby = sender;
			GUI_ColorSettingsDialog_HexColor.Text = hex;
			GUI_ColorSettingsDialog_Canvas.Visibility = Visibility.Visible;
			// Runs after the hex text and visibility are set, so it works from this combo's color.
			HexColorChanged();
		}
		private void CloseColorPicker(object sender, EventArgs e)
		{
			GUI_ColorSettingsDialog_Canvas.Visibility = Visibility.Hidden;
			// Empty delegates replace the row's actions, so later ApplyNewColor or
			// ResetColorPicker calls never write to the last-opened row and never invoke null.
			BindedVariable = delegate { };
			ResetColorToDefault = delegate { };
		}
		private void ResetColorPicker(object sender, EventArgs e)
		{
			// Restores the row's default first, then runs the bound delegate. The text box then
			// shows Selected as six hex digits with no # and no alpha, the same form
			// OpenColorPicker puts there.
			ResetColorToDefault();
			BindedVariable();
			GUI_ColorSettingsDialog_HexColor.Text = String.Format("{0:X2}{1:X2}{2:X2}", Selected.R, Selected.G, Selected.B);
			this.UpdateColors();
			ForceRefresh();
		}
	}
}
