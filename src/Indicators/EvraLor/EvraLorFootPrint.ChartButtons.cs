/*
 * Handles the footprint chart's on-chart controls: dragging the basis marker, toolbar buttons that
 * rescale bar width and price range, session and display toggles, chart type switching, last-bar
 * following, and opening the indicators settings window. Most handlers change a shared setting or
 * a ChartControl or ChartScale property and then call ForceRefresh so the chart redraws. Width and
 * height fitting measure the largest candle volume in CANDLES (read under Receive_Object) at trial
 * font sizes and size bars or price range to fit it. The basis drag runs from MouseDown, through
 * MouseMove, to MouseUp, with ModifyBasis_Drag_Mode and the values saved on MouseDown shared by
 * all three.
 */
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using System.Windows.Input;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public partial class EvraLorFootPrint : Indicator 
	{
        #region Modify_BasisIcon_Events

        private void GUI_Chart_ModifyBasis_MouseDown(object sender, MouseEventArgs e)
		{
			// Starts a drag only once, so a second MouseDown during a drag cannot overwrite the
			// saved start values.
			if (ModifyBasis_Drag_Mode) return;
			ModifyBasis_Drag_Mode = true;
			// Freezing the width at its rendered size keeps the box from resizing while its text
			// switches from a price to the short signed basis.
			GUI_Chart_CurrentPrice.Width=GUI_Chart_CurrentPrice.ActualWidth;
			GUI_Chart_CurrentPrice.TextAlignment=TextAlignment.Center;
			// Shows the basis with an explicit sign, so 3 reads "+3", 0 reads "+0" and -2 reads
			// "-2".
			GUI_Chart_CurrentPrice.Text=(ModifyBasis>=0?"+":"")+ModifyBasis.ToString();
			// MouseMove is attached to the whole ChartPanel, not to the marker, so the drag keeps
			// tracking when the pointer leaves the small icon; MouseUp detaches it.
			ChartPanel.MouseMove += GUI_Chart_ModifyBasis_MouseMove;
			// The mouse point, the grid's top margin and the basis are all captured here because
			// MouseMove measures every step from these start values, not from the previous move.
			MB_move = e.GetPosition(ChartPanel);
			MB_startpos.Y = GUI_Chart_ModifyBasis_Grid.Margin.Top;
			oldModifyBasis=ModifyBasis;
		}
		private void GUI_Chart_ModifyBasis_MouseUp(object sender, MouseEventArgs e)
		{
			if (!ModifyBasis_Drag_Mode) return;
			// Clearing drag mode first makes a stray MouseUp without a matching MouseDown return
			// at once.
			ModifyBasis_Drag_Mode = false;
			GUI_Chart_CurrentPrice.TextAlignment=TextAlignment.Right;
			string target_price_Text;
			if (CANDLES.Count != 0)
			{
				// Puts the box back to showing the last candle close, formatted with
				// EvraLor_TickSize_DigitsAfterComa decimals; the comma-to-dot replace keeps a dot
				// separator under cultures that print a comma.
				var last_close = (double)CANDLES.Last().Value.close;
				target_price_Text = last_close.ToString("F" + EvraLor_TickSize_DigitsAfterComa.ToString()).Replace(',', '.');
			}
			else
			{
				// With no candles yet there is no close to show, so a fixed placeholder is used.
				target_price_Text = "0.00";
			}
			GUI_Chart_CurrentPrice.Text="   " + target_price_Text + "  ";
			ChartPanel.MouseMove -= GUI_Chart_ModifyBasis_MouseMove;
			// Resets the marker to its faint normal look, since MouseLeave skipped this while the
			// drag was active.
			GUI_Chart_ModifyBasis.Source = GUI_ModifyBasis_normal;
			GUI_Chart_ModifyBasis.Opacity = 0.05;
            ForceRefresh();
		}
		private void GUI_Chart_ModifyBasis_MouseMove(object sender, MouseEventArgs e)
		{
			// Moves are ignored unless the left button is still held and a drag is active.
			if ((e.LeftButton==MouseButtonState.Pressed)&&(ModifyBasis_Drag_Mode))
			{
				var move= e.GetPosition(ChartPanel);
				// Delta is the total pixel distance from the MouseDown point, positive when
				// dragging down.
				var delta=move.Y-MB_move.Y;
				// Any manual drag turns off FuturesSpotAdjustment.
				FuturesSpotAdjustment = false;
				var new_Y=MB_startpos.Y+delta;
				// Stops the marker at the top edge; delta is cut by the overshoot so the basis
				// stops changing at the same point the marker stops.
				if (new_Y<0.0)
				{
					delta-=new_Y;
					new_Y=0.0;
				}
				// Dragging down lowers the basis and dragging up raises it; the product is
				// truncated toward zero, so with TicksPerPixel 0.5 and a start basis of 4, a 10
				// pixel drag down gives 4 - 5 = -1 and a 3 pixel drag gives 4 - 1 = 3.
				ModifyBasis=oldModifyBasis-(int)(delta*TicksPerPixel);
				GUI_Chart_ModifyBasis_Grid.Margin = new Thickness(0, new_Y, 0, 0);
				GUI_Chart_CurrentPrice.Text=(ModifyBasis>=0?"+":"")+ModifyBasis.ToString();
			}
		}
		private void GUI_Chart_ModifyBasis_MouseEnter(object sender, EventArgs e)
		{
			// Hover handlers can fire before the marker image exists, so they do nothing until it
			// does.
			if (GUI_Chart_ModifyBasis==null) return;
			GUI_Chart_ModifyBasis.Source = GUI_ModifyBasis_hover;
			GUI_Chart_ModifyBasis.Opacity = 1;
		}
		private void GUI_Chart_CurrentPrice_MouseEnter(object sender, EventArgs e)
		{
			if (GUI_Chart_ModifyBasis==null) return;
			GUI_Chart_ModifyBasis.Opacity = 1;
		}
		private void GUI_Chart_ModifyBasis_MouseLeave(object sender, EventArgs e)
		{
			if (GUI_Chart_ModifyBasis==null) return;
			// While dragging, the marker stays at full opacity even if the pointer leaves it;
			// MouseUp restores it instead.
			if (ModifyBasis_Drag_Mode) return;
			GUI_Chart_ModifyBasis.Source = GUI_ModifyBasis_normal;
			GUI_Chart_ModifyBasis.Opacity = 0.05;
		}
		#endregion

		#region GUI Click events

		private void ProfileSessionButtonClicked(object sender, MouseEventArgs e)
		{
			// Flips between global and local profile sessions; the button label follows the flag.
			profile_session_global = !profile_session_global;
			ProfileSessionButton.Text = profile_session_global ? "PROFILE GLOBAL" : "PROFILE LOCAL";
			ForceRefresh();
		}

		private void WIDTHFITButtonClicked(object sender, MouseEventArgs e)
		{
			// Needs loaded bars; the volume scan below also needs CANDLES to have entries, and if
			// it has none Max throws, the empty catch skips the resize and only the refresh runs.
			if (ChartBars == null || Bars == null) return;
			if (ChartBars.Count == 0) return;
			try
			{
				// The column count is the highest-numbered cell that is not none, so cell1 and
				// cell3 set with cell2 none gives 3. Current_ChartType_Index is one-based, hence
				// the -1.
				int used_columns_in_cell = 0;
		        Footprint_Types.cell_values cell1_v = TotalChartTypes[Current_ChartType_Index - 1].cell1_value;
		        Footprint_Types.cell_values cell2_v = TotalChartTypes[Current_ChartType_Index - 1].cell2_value;
		        Footprint_Types.cell_values cell3_v = TotalChartTypes[Current_ChartType_Index - 1].cell3_value;
		        if (cell1_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 1; }
		        if (cell2_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 2; }
		        if (cell3_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 3; }
		        long max_volume_size_template = 0;
                lock(Receive_Object)
                {
                    max_volume_size_template = CANDLES.Max(o => o.Value.max_volume_size);
                }
                // Start font size is one below Current_MinFontSize; if that is zero or less,
                // MinFontSize - 1 is used instead, and never less than 4.
                int MinFontSize_minus = (int)(Current_MinFontSize) - 1;
		        int MinFontSize_pre = MinFontSize_minus;
		        float variant_with = 0;
		        float variant_height = 0;
		        float final_width = 0;
		        float final_height = 0;
		        if (MinFontSize_minus <= 0) MinFontSize_minus = MinFontSize - 1;
		        if (MinFontSize_minus < 4 ) MinFontSize_minus = 4;
		        // Measures the largest volume's digit string at the start font size; this width is
		        // the seed for the widening search below.
		        GetMinWidthHeight_onFontSize(MinFontSize_minus, FontFamily, out variant_with, out variant_height, max_volume_size_template.ToString());
		        int calculation_tryes = 0;
                // Target font size is at least one above the start size and at least MinFontSize.
                MinFontSize_pre = Math.Max(MinFontSize_minus + 1, MinFontSize);
		        float try_font_size = MinFontSize_minus;
                // Widens the trial cell by 2 pixels per pass until GetFontSize, with a fixed
                // height of 100, can fit the target size; at most 20 passes, and none when the
                // target already reaches MaxFontSize.
                while (try_font_size < MinFontSize_pre && MinFontSize_pre < MaxFontSize && calculation_tryes < 20)
		        {
					variant_with += 2f;
		            try_font_size = GetFontSize(MinFontSize_minus, MaxFontSize, FontFamily, variant_with, 100, max_volume_size_template.ToString());
		            calculation_tryes += 1;
                }
				GetMinWidthHeight_onFontSize(MinFontSize_pre, FontFamily, out final_width, out final_height, max_volume_size_template.ToString(), true);
			    // Each column holds twice the text width; for example a 20 pixel text width with 2
			    // columns gives 80.
			    final_width = Math.Max(final_width, variant_with) * 2f * used_columns_in_cell;
			    // Chart types that draw the native candle reserve 6 pixels plus twice the bar
			    // width, so with BarWidth 3 the 80 grows to 92.
			    final_width += ((int)TotalChartTypes[Current_ChartType_Index - 1].native_candle_position != 0) ? 6f + (float)(ChartControl.Properties.ChartControl.BarWidth * 2) : 0;
			    if (final_width > ChartControl.Properties.BarDistance)
			    {
			        // Bars narrower than the needed width jump to it plus 10%, so 92 becomes
			        // 101.2; bars already wide enough only grow by 10%.
			        ChartControl.Properties.BarDistance = final_width * 1.1f; 
			    }
			    else
			    {
			        ChartControl.Properties.BarDistance = ChartControl.Properties.BarDistance * 1.1f;
			    }
		    }
		    catch
		    {
			}
			ForceRefresh();
		}

		private void WIDTHFITMINUSButtonClicked(object sender, MouseEventArgs e)
		{
			if (ChartBars == null || Bars == null) return;
			if (ChartBars.Count == 0) return;
			// Shrinks bar spacing by 10% per click, the inverse step of the width fit button's
			// growth branch.
			ChartControl.Properties.BarDistance = ChartControl.Properties.BarDistance * 0.9f;
			ForceRefresh();
		}

		private void HEIGHTFITMINUSButtonClicked(object sender, MouseEventArgs e)
		{
			if (ChartBars == null || Bars == null) return;
			if (ChartBars.Count == 0) return;
			try
			{
		        double chartPanelScaleMinValue_1time;
		        double chartPanelScaleMaxValue_1time;
                chartPanelScaleMinValue_1time = ChartPanel.MinValue;
                chartPanelScaleMaxValue_1time = ChartPanel.MaxValue;
                // Number of ticks currently visible: price range divided by the tick size scaled
                // by ChartTickMultiplier. A range of 100 to 110 with tick 0.25 and multiplier 1
                // gives 40.
                double lastTickValue_digit = (chartPanelScaleMaxValue_1time - chartPanelScaleMinValue_1time) /
	                                         ((double) (Decimal) EvraLor_TickSize * ChartTickMultiplier);
		        // Uses the right price scale of the first chart panel, or the left one if there is
		        // no right scale; without either the range is left alone.
		        ChartScale cpanel_scale = ChartControl.ChartPanels.FirstOrDefault()
					.Scales.Where(o => o.ScaleJustification == ScaleJustification.Right).FirstOrDefault();
		        if (cpanel_scale == null)
		            cpanel_scale = ChartControl.ChartPanels.FirstOrDefault()
		                .Scales.Where(o => o.ScaleJustification == ScaleJustification.Left).FirstOrDefault();
		        if (cpanel_scale != null)
				{
                    // Switching to a fixed range is needed because the scale would otherwise set
                    // its own range and discard FixedScaleMax and FixedScaleMin.
                    cpanel_scale.Properties.YAxisRangeType = YAxisRangeType.Fixed;
                    double newTickPixels = lastTickValue_digit * 1.1;
			        double ScaleCenter = (chartPanelScaleMaxValue_1time + chartPanelScaleMinValue_1time) / 2;
			        // Since newTickPixels is 1.1 times the tick count, this is simply the current
			        // range widened by 10% about its center; the 100 to 110 range becomes 99.5 to
			        // 110.5.
			        double chartScaleZoomSize = (chartPanelScaleMaxValue_1time - chartPanelScaleMinValue_1time) * newTickPixels / lastTickValue_digit;
			        double newMaxScaleValue = ScaleCenter + chartScaleZoomSize / 2;
			        double newMinScaleValue = ScaleCenter - chartScaleZoomSize / 2;
                    cpanel_scale.Properties.FixedScaleMax = newMaxScaleValue;
                    cpanel_scale.Properties.FixedScaleMin = newMinScaleValue;
                }
			}
		    catch
		    {
			}
			ForceRefresh();
		}

		private void HEIGHTFITButtonClicked(object sender, MouseEventArgs e)
		{
			if (ChartBars == null || Bars == null) return;
			if (ChartBars.Count == 0) return;
			try
			{
				// Same start font size rule as the width fit: one below Current_MinFontSize, with
				// MinFontSize - 1 as fallback and 4 as the floor.
				int MinFontSize_minus = (int)(Current_MinFontSize) - 1;
                int MinFontSize_pre = MinFontSize_minus;
                long max_volume_size_template = 0;
                lock(Receive_Object)
                {
                    max_volume_size_template = CANDLES.Max(o => o.Value.max_volume_size);
                }
                float variant_with = 0;
                float variant_height = 0;
                float final_width = 0;
                float final_height = 0;

                if (MinFontSize_minus <= 0) MinFontSize_minus = MinFontSize - 1;
                if (MinFontSize_minus < 4 ) MinFontSize_minus = 4;
                double chartPanelScaleHeight;
                double chartPanelScaleMinValue_1time;
                double chartPanelScaleMaxValue_1time;
                chartPanelScaleHeight = ChartPanel.H;
                chartPanelScaleMinValue_1time = ChartPanel.MinValue;
                chartPanelScaleMaxValue_1time = ChartPanel.MaxValue;
                // Ticks currently visible, computed as in the height-minus handler.
                double lastTickValue_digit = (chartPanelScaleMaxValue_1time - chartPanelScaleMinValue_1time) /
                                             ((double) (Decimal) EvraLor_TickSize * ChartTickMultiplier);
                GetMinWidthHeight_onFontSize(MinFontSize_minus, FontFamily, out variant_with, out variant_height, max_volume_size_template.ToString());
				int calculation_tryes = 0;
                MinFontSize_pre = Math.Max(MinFontSize_minus + 1, MinFontSize);
		        float try_font_size = MinFontSize_minus;
                // Grows the trial cell height by 0.8 pixel per pass while the width is held at
                // 1000 so only height limits GetFontSize; same 20-pass cap and stop conditions as
                // the width search.
                while (try_font_size < MinFontSize_pre && MinFontSize_pre < MaxFontSize && calculation_tryes < 20)
                {
                    variant_height += 0.8f;
		            try_font_size = GetFontSize(MinFontSize_minus, MaxFontSize, FontFamily, 1000f, variant_height, max_volume_size_template.ToString());
		            calculation_tryes += 1;
                }
                GetMinWidthHeight_onFontSize(MinFontSize_pre, FontFamily, out final_width, out final_height, max_volume_size_template.ToString(), true);
                final_height = Math.Max(final_height, variant_height);
                // How many text rows fit in the panel height; a 600 pixel panel with 15 pixel rows
                // gives 40.
                double final_font_pixelheight = chartPanelScaleHeight / Math.Ceiling(final_height);
			    ChartScale cpanel_scale = ChartControl.ChartPanels.FirstOrDefault()
					.Scales.Where(o => o.ScaleJustification == ScaleJustification.Right).FirstOrDefault();
                if (cpanel_scale == null)
                    cpanel_scale = ChartControl.ChartPanels.FirstOrDefault()
                        .Scales.Where(o => o.ScaleJustification == ScaleJustification.Left).FirstOrDefault();
		        if (cpanel_scale != null)
				{
                    cpanel_scale.Properties.YAxisRangeType = YAxisRangeType.Fixed;
			        // Capping at 90% of the visible ticks means every click zooms in by at least
			        // 10%, even when the text already fits.
			        final_font_pixelheight = Math.Min(final_font_pixelheight, lastTickValue_digit * 0.9);
			        double ScaleCenter = (chartPanelScaleMaxValue_1time + chartPanelScaleMinValue_1time) / 2;
			        // Scales the range so it holds final_font_pixelheight ticks; with 80 ticks
			        // visible and a 40-row limit the range halves around its center, about one row
			        // of text per tick.
			        double chartScaleZoomSize =
				        (chartPanelScaleMaxValue_1time - chartPanelScaleMinValue_1time) * final_font_pixelheight /
				        lastTickValue_digit;
			        double newMaxScaleValue = ScaleCenter + chartScaleZoomSize / 2;
			        double newMinScaleValue = ScaleCenter - chartScaleZoomSize / 2;
                    cpanel_scale.Properties.FixedScaleMax = newMaxScaleValue;
                    cpanel_scale.Properties.FixedScaleMin = newMinScaleValue;
                }
			}
		    catch
		    {
			}
			ForceRefresh();
		}

		private void CtrlButtonClicked(object sender, MouseEventArgs e)
		{
			// Sends a key event for the key named VK_CONTROL and flips the emulated Ctrl flag; the
			// button text shows the new state.
			keybd_event(VK_CONTROL, 0x9d, 2, 0);
			Emulate_CTRL_pressdown = !Emulate_CTRL_pressdown;
			CTRLButton.Text = Emulate_CTRL_pressdown ? "CTRL ON" : "CTRL OFF";
		}

		private void FontAddSizeIncreaseClicked(object sender, MouseEventArgs e)
		{
			// The extra font size is kept within -5 to +5; clicks past the limit only refresh the
			// labels.
			if (font_add_size < 5) font_add_size++;
			SessionMarkedButton();
			ForceRefresh();
		}

		private void FontAddSizeDecreaseClicked(object sender, MouseEventArgs e)
		{
			if (font_add_size > -5) font_add_size--;
			SessionMarkedButton();
			ForceRefresh();
		}

		private void CurrentSessionClicked(object sender, MouseEventArgs e)
		{
			// The three session buttons set the period used for maximum values;
			// SessionMarkedButton then bolds the chosen one and redraws.
			MaxValues_Calculation_Period = Footprint_Types.max_values_calculation.current_session;
			SessionMarkedButton();
		}

		private void PrevSessionClicked(object sender, MouseEventArgs e)
		{
			MaxValues_Calculation_Period = Footprint_Types.max_values_calculation.previous_session;
			SessionMarkedButton();
		}

		private void LoadedChartClicked(object sender, MouseEventArgs e)
		{
			MaxValues_Calculation_Period = Footprint_Types.max_values_calculation.loaded_chart;
			SessionMarkedButton();
		}

		private void ValuesToShowButtonClicked(object sender, MouseEventArgs e)
		{
			// Cycles ValuesToShow through the enum values 0 to 4, wrapping from 4 back to 0.
			ValuesToShow =
				(Footprint_Types.ValueToShow) (((int) ValuesToShow + 1) % 5);
			SessionMarkedButton();
		}

		private void SessionMarkedButton()
		{
			// Exactly one period button is drawn semi-bold, the one matching
			// MaxValues_Calculation_Period.
			MAXVALUESessionButton.FontWeight = MaxValues_Calculation_Period == Footprint_Types.max_values_calculation.current_session
				? FontWeights.SemiBold
				: FontWeights.Normal;
			MAXVALUE2SessionsButton.FontWeight =
				MaxValues_Calculation_Period == Footprint_Types.max_values_calculation.previous_session
					? FontWeights.SemiBold
					: FontWeights.Normal;
			CHARTSessionButton.FontWeight =
				MaxValues_Calculation_Period == Footprint_Types.max_values_calculation.loaded_chart
					? FontWeights.SemiBold
					: FontWeights.Normal;
			FONTPLUSButton.FontWeight = font_add_size > 0 ? FontWeights.SemiBold : FontWeights.Normal;
			FONTMINUSButton.FontWeight = font_add_size < 0 ? FontWeights.SemiBold : FontWeights.Normal;
			// The font buttons show the offset only on the active side, so +2 shows "F+2" with a
			// plain "F-", and -3 shows "F-3" with a plain "F+".
			FONTPLUSButton.Text = font_add_size > 0 ? "F+" + font_add_size.ToString() : "F+";
			FONTMINUSButton.Text = font_add_size < 0 ? "F-" + Math.Abs(font_add_size).ToString() : "F-";
			// Any enum value not named here, including the fifth value in the cycle, is shown as
			// "ALL VALUES".
			ValuesToShowButton.Text = ValuesToShow == Footprint_Types.ValueToShow.indicator_and_high
				? "INDICATORS+HIGH"
				: ValuesToShow == Footprint_Types.ValueToShow.indicator_only
					? "INDICATORS ONLY"
					: ValuesToShow == Footprint_Types.ValueToShow.high_values_only
						? "HIGH VALUES"
						: ValuesToShow == Footprint_Types.ValueToShow.no_values
							? "NO VALUES"
							: "ALL VALUES";
		    ForceRefresh();
        }

        private void ChartType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int used_columns_in_cell = 0;
			// Index 0 means no chart type is set yet, so nothing is resized or restyled.
			if (Current_ChartType_Index < 1 || ChartControl == null ) return;
	        // These column counts describe the chart type in use before the switch, because
	        // Current_ChartType_Index is only updated from the combo box further down.
	        Footprint_Types.cell_values cell1_v = TotalChartTypes[Current_ChartType_Index - 1].cell1_value;
	        Footprint_Types.cell_values cell2_v = TotalChartTypes[Current_ChartType_Index - 1].cell2_value;
	        Footprint_Types.cell_values cell3_v = TotalChartTypes[Current_ChartType_Index - 1].cell3_value;
	        if (cell1_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 1; }
	        if (cell2_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 2; }
	        if (cell3_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 3; }
			float oneColumnBarDistance = ChartControl.Properties.BarDistance;
	        // Removes the native-candle space from the old spacing to get the width used by the
	        // footprint columns alone.
	        if ((int)TotalChartTypes[Current_ChartType_Index - 1].native_candle_position != 0) oneColumnBarDistance -= (float)(ChartControl.Properties.ChartControl.BarWidth * 2) + 6;
	        if (oneColumnBarDistance < 0)
	        {
	            // If the candle space ate all the spacing, this value gives one pixel per column
	            // after the division below.
	            oneColumnBarDistance = used_columns_in_cell;
	        }
	        if (used_columns_in_cell > 1)
	        {
		        // Per-column width: spacing 100 with BarWidth 2 and a candle gives 100 - 10 = 90,
		        // which split over 2 columns is 45.
		        oneColumnBarDistance /= used_columns_in_cell;
	        }

	        Current_ChartType_Index = GUI_Toolbar_ChartType_ComboBox.SelectedIndex + 1;
		    // Puts back the bar colors saved earlier when defaults are enabled, so a style made
		    // transparent for a previous type does not carry over.
		    if (set_defaults_chart_bars && ChartBarsPropertiesChartStyleStroke != null)
		    {
                ChartBars.Properties.ChartStyle.Stroke = ChartBarsPropertiesChartStyleStroke;
                ChartBars.Properties.ChartStyle.Stroke2 = ChartBarsPropertiesChartStyleStroke2;
                ChartBars.Properties.ChartStyle.UpBrush = ChartBarsPropertiesChartStyleUpBrush;
                ChartBars.Properties.ChartStyle.DownBrush = ChartBarsPropertiesChartStyleDownBrush;
		    }
		    // If both strokes are still transparent, falls back to black outlines with lime green
		    // up and red down bodies.
		    if (ChartBars.Properties.ChartStyle.Stroke.Brush == Brushes.Transparent &&
		        ChartBars.Properties.ChartStyle.Stroke2.Brush == Brushes.Transparent)
		    {
		        ChartBars.Properties.ChartStyle.Stroke = new Stroke(Brushes.Black);
		        ChartBars.Properties.ChartStyle.Stroke2 = new Stroke(Brushes.Black);
		        ChartBars.Properties.ChartStyle.UpBrush = Brushes.LimeGreen;
                ChartBars.Properties.ChartStyle.DownBrush = Brushes.Red;
            }

	        // Recounts columns for the new chart type; the count is not reset, so a type whose
	        // three cells are all none keeps the previous count.
	        cell1_v = TotalChartTypes[Current_ChartType_Index - 1].cell1_value;
	        cell2_v = TotalChartTypes[Current_ChartType_Index - 1].cell2_value;
	        cell3_v = TotalChartTypes[Current_ChartType_Index - 1].cell3_value;
	        if (cell1_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 1; }
	        if (cell2_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 2; }
	        if (cell3_v != Footprint_Types.cell_values.none) { used_columns_in_cell = 3; }
	        // Keeps each column's width across the switch: 45 per column for a new 3-column type
	        // without a candle gives 135, and a type with a candle adds 6 plus twice the bar
	        // width.
	        ChartControl.Properties.BarDistance = used_columns_in_cell * oneColumnBarDistance +
	                                              (((int) TotalChartTypes[Current_ChartType_Index - 1]
		                                              .native_candle_position != 0)
		                                              ? 6f + (float)(ChartControl.Properties.ChartControl.BarWidth * 2)
		                                              : 0);

			// Types with no native candle, or with only space reserved for it, hide the native
			// bars by making all their strokes and brushes transparent.
			if ((int) TotalChartTypes[Current_ChartType_Index - 1].native_candle_position == 0 ||
	            TotalChartTypes[Current_ChartType_Index - 1].native_candle_position ==
			    Footprint_Types.candle_position.No_Candle_But_Space)
			{
                ChartBars.Properties.ChartStyle.Stroke = new Stroke(Brushes.Transparent);
                ChartBars.Properties.ChartStyle.Stroke2 = new Stroke(Brushes.Transparent);
                ChartBars.Properties.ChartStyle.UpBrush = Brushes.Transparent;
                ChartBars.Properties.ChartStyle.DownBrush = Brushes.Transparent;
            }
			else
			{
			    // Types that draw the candle restore the saved colors only when both bodies are
			    // transparent, which leaves colors set by the user untouched.
			    if (ChartBars.Properties.ChartStyle.UpBrush == Brushes.Transparent &&
			        ChartBars.Properties.ChartStyle.DownBrush == Brushes.Transparent &&
			        set_defaults_chart_bars && ChartBarsPropertiesChartStyleStroke != null)
			    {
			        ChartBars.Properties.ChartStyle.Stroke = ChartBarsPropertiesChartStyleStroke;
			        ChartBars.Properties.ChartStyle.Stroke2 = ChartBarsPropertiesChartStyleStroke2;
			        ChartBars.Properties.ChartStyle.UpBrush = ChartBarsPropertiesChartStyleUpBrush;
			        ChartBars.Properties.ChartStyle.DownBrush = ChartBarsPropertiesChartStyleDownBrush;
			    }
			}
			ForceRefresh();
		}
 
		private void GUI_Chart_AutoMode_Click(object sender, MouseEventArgs e)
		{
		    if (Bars == null) return;
		    if (CANDLES.Count == 0) return;
		    var last_close = CANDLES.Last().Value.close;
            if (last_close == 0) return;
			try
		    {
		        // Turns on last-bar following, which Follow_Last_Bar checks, and hides the button
		        // while following is active.
		        Footprint_Conrols_Last_Bar_Position = true;
                GUI_Chart_AutoMode.Visibility = Visibility.Hidden;

                ChartScale cpanel_scale = ChartControl.ChartPanels.FirstOrDefault()
					.Scales.Where(o => o.ScaleJustification == ScaleJustification.Right).FirstOrDefault();
                if (cpanel_scale == null)
                    cpanel_scale = ChartControl.ChartPanels.FirstOrDefault()
					.Scales.Where(o => o.ScaleJustification == ScaleJustification.Left).FirstOrDefault();
                if (cpanel_scale != null)
                {
                    cpanel_scale.Properties.YAxisRangeType = YAxisRangeType.Fixed;
		            double chartMax = (double) ChartPanel.MaxValue;
		            double chartMin = (double) ChartPanel.MinValue;
		            // Shifts the last close by ModifyBasis ticks; close 100 with basis 4 and tick
		            // size 0.25 gives 101.
		            double modifyBasisSize = (-1 * ModifyBasis) * TickSize;
		            double last_close_modifybasis = (double)last_close - modifyBasisSize;
		            int candle_position_bottom_Y = cpanel_scale.GetYByValue(last_close_modifybasis);
		            // Despite the name, this is the new top of the scale: half the current range
		            // above the shifted close, so the new range keeps its height and is centered
		            // on the close.
		            double center_Y = last_close_modifybasis + ((chartMax - chartMin) / 2);
		            double newMinScaleValue = center_Y - (chartMax - chartMin);
		            // The scale is re-centered only if the close is drawn outside the band between
		            // Footprint_Last_Bar_Position_TopY and Footprint_Last_Bar_Position_BottomY.
		            if (candle_position_bottom_Y < Footprint_Last_Bar_Position_TopY ||
		                candle_position_bottom_Y > Footprint_Last_Bar_Position_BottomY)
		            {
		                cpanel_scale.Properties.FixedScaleMax = center_Y;
		                cpanel_scale.Properties.FixedScaleMin = newMinScaleValue;
		            }
                }
                int last_barX = ChartControl.GetXByTime(Bars.GetTime(ChartBars.Count - 1));
		        // The last bar is scrolled into view if it sits left of the panel or within 40
		        // pixels of its right edge.
		        if (last_barX > ChartPanel.W - 40 || last_barX < 0)
		        {
			        Scroll_To_Last_Bar();
		        }
			}
		    catch
		    {
			}
			ForceRefresh();
        }

		private void Scroll_To_Last_Bar()
		{
			// Presses and releases the key named VK_END to make the chart scroll to its newest
			// bar.
			keybd_event(VK_END, 0x9d, 0, 0);
			keybd_event(VK_END, 0x9d, 2, 0);
		}

		private void Follow_Last_Bar()
		{
		    // Runs only while following is on and a band top has been set; a negative top means no
		    // band has been set yet.
		    if (!Footprint_Conrols_Last_Bar_Position) return;
			if (Footprint_Last_Bar_Position_TopY < 0) return;
		    if (CANDLES.Count == 0) return;
		    var last_close = CANDLES.Last().Value.close;
            if (last_close == 0) return;
            if (Bars == null) return;
		    try
		    {
				ChartScale cpanel_scale = ChartControl.ChartPanels.FirstOrDefault()
					.Scales.Where(o => o.ScaleJustification == ScaleJustification.Right).FirstOrDefault();
                if (cpanel_scale == null)
                    cpanel_scale = ChartControl.ChartPanels.FirstOrDefault()
					.Scales.Where(o => o.ScaleJustification == ScaleJustification.Left).FirstOrDefault();
		        if (cpanel_scale == null) return;
                {
                    cpanel_scale.Properties.YAxisRangeType = YAxisRangeType.Fixed;
		            // A quarter of the band height is used as the margin the close is pulled back
		            // to.
		            float horiz_hight = (Footprint_Last_Bar_Position_BottomY - Footprint_Last_Bar_Position_TopY) / 4;
		            double modifyBasisSize = (-1 * ModifyBasis) * TickSize;
			        double last_close_modifybasis = (double)last_close - modifyBasisSize;
		            int candle_position_Y = cpanel_scale.GetYByValue(last_close_modifybasis);
		            double chartMax = ChartPanel.MaxValue;
		            double chartMin = ChartPanel.MinValue;
		            // Screen Y grows downward, so a Y above the band top means the close has risen
		            // out of view; the check on the band size makes sure the target stays inside
		            // the band.
		            if (candle_position_Y < Footprint_Last_Bar_Position_TopY &&
			            Footprint_Last_Bar_Position_TopY + horiz_hight < Footprint_Last_Bar_Position_BottomY)
		            {
			            double horiz_size = cpanel_scale.GetValueByY(Footprint_Last_Bar_Position_TopY + horiz_hight);
			            // Price gap between the close and the price a quarter of the band below
			            // its top; raising both scale limits by it redraws the close at that
			            // point.
			            double scale_move_distance = last_close_modifybasis - horiz_size;
			            if (scale_move_distance > 0)
			            {
				            cpanel_scale.Properties.FixedScaleMax = chartMax + scale_move_distance;
				            cpanel_scale.Properties.FixedScaleMin = chartMin + scale_move_distance;
				            ForceRefresh();
				        }
			        }
		            // The mirror case: the close has dropped below the band, and both limits are
		            // lowered until it sits a quarter of the band above the bottom.
		            if (candle_position_Y > Footprint_Last_Bar_Position_BottomY &&
			            Footprint_Last_Bar_Position_BottomY - horiz_hight > Footprint_Last_Bar_Position_TopY)
		            {
			            double horiz_size = cpanel_scale.GetValueByY(Footprint_Last_Bar_Position_BottomY - horiz_hight);
			            double scale_move_distance = horiz_size - last_close_modifybasis;
			            if (scale_move_distance > 0)
			            {
				            cpanel_scale.Properties.FixedScaleMax = chartMax - scale_move_distance;
				            cpanel_scale.Properties.FixedScaleMin = chartMin - scale_move_distance;
				            ForceRefresh();
				        }
			        }
				}
			}
		    catch
		    {
			}
		}
		#endregion

		#region Indicators Window Events

		/// <summary>
		/// Toolbar handlers open the settings window on a fixed tab index; index 3 is not used by
		/// any of them.
		/// </summary>
		private void GUI_Toolbar_CDIcon_Click(object sender, RoutedEventArgs rea)
        {
			Open_Indicators_Window(0);
        }
		private void GUI_Toolbar_Summary_Click(object sender, RoutedEventArgs rea)
        {
			Open_Indicators_Window(1);
        }
        private void GUI_Toolbar_Imbalance_Click(object sender, RoutedEventArgs rea)
        {
			Open_Indicators_Window(2);
        }
		private void GUI_Toolbar_VAPoc_Click(object sender, RoutedEventArgs rea)
		{
			Open_Indicators_Window(4);
		}
		private void Hide_Indicator_Window(object sender, RoutedEventArgs rea)
		{
			// Hiding instead of closing keeps the window object, so Open_Indicators_Window can
			// show it again without rebuilding it.
			Indicators_Window.Visibility=Visibility.Hidden;
		}

        private void Open_Indicators_Window(int indicator)
		{
			// The window is built on first use and then reused for each later open.
			if(Indicators_Window==null)
			{ 
				Indicators_Window=new System.Windows.Window();
				Create_Indicators_Window();
			}
			try
			{
                Indicators_Window.Show();
				Indicators_Window.Visibility=Visibility.Visible;
				Indicators_Window.Focus();
                // Every open refreshes the authorization icon and all section styles and sliders,
                // so the window matches settings changed while it was hidden.
                UpdateAuthorizationIcon(); 
				Imbalance_Style();
				AltImbalance_Style();
				UpdateImbalanceSliders();
                Imbalance_AskBidRatio_Style();
                Imbalance_ZeroSide_Style();
                Imbalance_PriceMode_Style();
                Unfinished_Style();
				ValueAreaPOC_Style();
				CloseColorPicker(null,null);
				GUI_Chart_Builder_Style(false);
				// Indices 0, 1, 2 and 4 select a tab; any other value opens the window without
				// choosing one. Exceptions here are ignored.
				if (indicator==0) IndicatorButtonClick(GUI_Indicator_AboutButton, null);
				if (indicator==1) IndicatorButtonClick(GUI_Indicator_SummaryButton, null);
				if (indicator==2) IndicatorButtonClick(GUI_Indicator_ImbalanceButton, null);
				if (indicator==4) IndicatorButtonClick(GUI_Indicator_ValueAreaPOC, null);
            }
			catch
			{}
		}
		#endregion
	}
}
