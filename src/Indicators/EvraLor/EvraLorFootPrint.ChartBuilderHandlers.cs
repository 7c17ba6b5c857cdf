/*
 * Connects the chart-builder panel's WPF controls to the chart-type entries in TotalChartTypes.
 * Each control handler first checks ChartType_Edit_Index. It then turns the control's position
 * into a Footprint_Types value through a Get…ByIndex lookup, stores it in the entry being edited
 * and calls ForceRefresh. FillChartTypeValues goes the other way: it loads an entry into the
 * controls through the GetChartType…Index lookups. Picking an entry in the builder combo also
 * selects it in the toolbar combo, and renaming detaches both combos' selection handlers while it
 * rewrites their items. GUI_Chart_Builder_Destructor unhooks the handlers, removes the controls
 * and drops their references.
 */
#region Using declarations

using System;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Net.Http;
using System.Net.Http.Headers;

using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.NinjaScript.Indicators.EvraLor;
using CDF = NinjaTrader.NinjaScript.Indicators.EvraLor.EvraLorFootPrint;

#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {

    		/// <summary>
    		/// Tears the builder panel down in a fixed order. It unsubscribes each handler, removes
    		/// each label and control from GUI_ChartBuilder_Canvas, clears the fields, and finally
    		/// detaches the canvas itself from GUI_Canvas.
    		/// </summary>
    		private void GUI_Chart_Builder_Destructor()
    		{
    			// An exception anywhere in this block silently skips the remaining steps, for
    			// example when a control field is already null and its event is touched. The two
    			// lines after the catch still run.
    			try
    			{
    				// Handlers are removed before the controls leave the canvas, so no event
    				// reaches this instance through a control that is being discarded.
    				GUI_ChartBuilder_SelectComboBox.SelectionChanged -= SelectComboBox_SelectionChanged;
    				GUI_ChartBuilder_ChartTypeNameTextBox.TextChanged -= NewChartTypeName;
    				GUI_ChartBuilder_ResetComboBox.Click -= ResetChartType;

    				GUI_ChartBuilder_Cell1ValueComboBox.SelectionChanged -= Cell1Value_Changed;
    				GUI_ChartBuilder_Cell2ValueComboBox.SelectionChanged -= Cell2Value_Changed;
    				GUI_ChartBuilder_Cell3ValueComboBox.SelectionChanged -= Cell3Value_Changed;

    				GUI_ChartBuilder_Cell1BgComboBox.SelectionChanged -= Cell1BG_Changed;
    				GUI_ChartBuilder_Cell2BgComboBox.SelectionChanged -= Cell2BG_Changed;
    				GUI_ChartBuilder_Cell3BgComboBox.SelectionChanged -= Cell3BG_Changed;

    				GUI_ChartBuilder_CellProportionsComboBox.SelectionChanged -= ChartTypeCellProportions_Changed;
    				GUI_ChartBuilder_NativeCandleComboBox.SelectionChanged -= ChartTypeNativeCandle_Changed;
    				GUI_ChartBuilder_ActualAreaComboBox.SelectionChanged -= ChartTypeActualArea_Changed;

    				// Each checkbox had both Checked and Unchecked wired to one handler, so both
    				// subscriptions must be removed.
    				GUI_ChartBuilder_CustomCandleCheckBox.Checked -= ChangeCustomCandleEnabledValue;
    				GUI_ChartBuilder_CustomCandleCheckBox.Unchecked -= ChangeCustomCandleEnabledValue;
    				GUI_ChartBuilder_BorderLinesCheckBox.Checked -= ChangeBorderLinesValue;
    				GUI_ChartBuilder_BorderLinesCheckBox.Unchecked -= ChangeBorderLinesValue;
    				GUI_ChartBuilder_GridLinesCheckBox.Checked -= ChangeGridLinesValue;
    				GUI_ChartBuilder_GridLinesCheckBox.Unchecked -= ChangeGridLinesValue;

    				// Removing an element from the canvas's Children takes it out of the visual
    				// tree. The border, labels and inputs all share this one canvas.
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_ChartTypeBorder);

    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_SelectChartType);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_SelectComboBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_ChartTypeName);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_ChartTypeNameTextBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_ResetComboBox);

    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell1);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell1Value);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell1ValueComboBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell1Bg);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell1BgComboBox);

    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell2);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell2Value);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell2ValueComboBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell2Bg);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell2BgComboBox);

    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell3);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell3Value);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell3ValueComboBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell3Bg);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_Cell3BgComboBox);

    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_CellProportions);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_CellProportionsComboBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_NativeCandle);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_NativeCandleComboBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_ActualArea);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_ActualAreaComboBox);

    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_CustomCandle);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_CustomCandleCheckBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_BorderLines);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_BorderLinesCheckBox);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_GridLines);
    				GUI_ChartBuilder_Canvas.Children.Remove(GUI_ChartBuilder_GridLinesCheckBox);

    				// Clearing the fields lets the controls be collected once nothing else holds
    				// them.
    				GUI_ChartBuilder_ChartTypeBorder = null;

    				GUI_ChartBuilder_SelectChartType = null;
    				GUI_ChartBuilder_SelectComboBox = null;
    				GUI_ChartBuilder_ChartTypeName = null;
    				GUI_ChartBuilder_ChartTypeNameTextBox = null;
    				GUI_ChartBuilder_ResetComboBox = null;

    				GUI_ChartBuilder_Cell1 = null;
    				GUI_ChartBuilder_Cell1Value = null;
    				GUI_ChartBuilder_Cell1ValueComboBox = null;
    				GUI_ChartBuilder_Cell1Bg = null;
    				GUI_ChartBuilder_Cell1BgComboBox = null;

    				GUI_ChartBuilder_Cell2 = null;
    				GUI_ChartBuilder_Cell2Value = null;
    				GUI_ChartBuilder_Cell2ValueComboBox = null;
    				GUI_ChartBuilder_Cell2Bg = null;
    				GUI_ChartBuilder_Cell2BgComboBox = null;

    				GUI_ChartBuilder_Cell3 = null;
    				GUI_ChartBuilder_Cell3Value = null;
    				GUI_ChartBuilder_Cell3ValueComboBox = null;
    				GUI_ChartBuilder_Cell3Bg = null;
    				GUI_ChartBuilder_Cell3BgComboBox = null;

    				GUI_ChartBuilder_CellProportions = null;
    				GUI_ChartBuilder_CellProportionsComboBox = null;
    				GUI_ChartBuilder_NativeCandle = null;
    				GUI_ChartBuilder_NativeCandleComboBox = null;
    				GUI_ChartBuilder_ActualArea = null;
    				GUI_ChartBuilder_ActualAreaComboBox = null;

    				GUI_ChartBuilder_CustomCandle = null;
    				GUI_ChartBuilder_CustomCandleCheckBox = null;
    				GUI_ChartBuilder_BorderLines = null;
    				GUI_ChartBuilder_BorderLinesCheckBox = null;
    				GUI_ChartBuilder_GridLines = null;
    				GUI_ChartBuilder_GridLinesCheckBox = null;
    			}
    			catch { }

    			// This sits outside the try, so the builder canvas leaves GUI_Canvas even when the
    			// inner teardown stopped partway.
    			GUI_Canvas.Children.Remove(GUI_ChartBuilder_Canvas);
    			GUI_ChartBuilder_Canvas = null;
    		}

    		/// <summary>
    		/// Reset button handler. It passes the edited index to CreateChartTypeList, reloads
    		/// every control from TotalChartTypes, then calls NewChartTypeName(true) so both combo
    		/// labels match the entry again.
    		/// </summary>
    		private void ResetChartType(object sender, EventArgs e)
    		{
    			// A negative edit index means no chart type is chosen in the builder. Every
    			// handler here that indexes TotalChartTypes with ChartType_Edit_Index returns
    			// early in that case.
    			if(ChartType_Edit_Index < 0)
    				return;
    			CreateChartTypeList(ChartType_Edit_Index);
    			FillChartTypeValues();
    			// change=true makes the rename step rewrite both combo entries even when the
    			// stored name already equals the text box.
    			this.NewChartTypeName(true);
    		}

    		/// <summary>
    		/// TextChanged handler. It runs on every keystroke, so the chart type is renamed as the
    		/// user types.
    		/// </summary>
    		private void NewChartTypeName(object sender, EventArgs e)
    		{
    			this.NewChartTypeName();
    		}

    		/// <summary>
    		/// Shared by Checked and Unchecked. Reading IsChecked, not the event kind, gives the
    		/// new state for both directions, and ForceRefresh redraws with the changed flag.
    		/// </summary>
    		private void ChangeCustomCandleEnabledValue(object sender, EventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			TotalChartTypes[ChartType_Edit_Index].custom_candle_enabled=GUI_ChartBuilder_CustomCandleCheckBox.IsChecked.Value;
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Same pattern as ChangeCustomCandleEnabledValue, for the border_lines flag of the
    		/// edited entry.
    		/// </summary>
    		private void ChangeBorderLinesValue(object sender, EventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			TotalChartTypes[ChartType_Edit_Index].border_lines=GUI_ChartBuilder_BorderLinesCheckBox.IsChecked.Value;
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Same pattern as ChangeCustomCandleEnabledValue, for the grid_lines flag of the
    		/// edited entry.
    		/// </summary>
    		private void ChangeGridLinesValue(object sender, EventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			TotalChartTypes[ChartType_Edit_Index].grid_lines=GUI_ChartBuilder_GridLinesCheckBox.IsChecked.Value;
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Stores the custom candle style. GetCustomCandleByIndex maps position 0 to all_cells
    		/// through position 5 to cell_2_and_3.
    		/// </summary>
    		private void ChartTypeActualArea_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_ActualAreaComboBox.SelectedIndex;
    			// SelectedIndex is -1 when the selection is cleared, for instance when
    			// FillChartTypeValues assigns -1 for an unlisted value. Returning here keeps the
    			// stored setting.
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].custom_candle_style = GetCustomCandleByIndex(index);
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Stores the native candle position. Only when the edited entry is the one shown on
    		/// the chart does it also hide or restore the chart's own bar colors.
    		/// </summary>
    		private void ChartTypeNativeCandle_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_NativeCandleComboBox.SelectedIndex;
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].native_candle_position = GetNativeCandleByIndex(index);


    			// Current_ChartType_Index is one-based and ChartType_Edit_Index is zero-based.
    			// Editing entry 0 while Current_ChartType_Index is 1 takes this branch; editing
    			// entry 1 then does not.
    			if(ChartType_Edit_Index == Current_ChartType_Index -1)
    			{
    				// None and No_Candle_But_Space both mean no native candle is drawn. The bar
    				// strokes and the up and down brushes are therefore set to transparent.
    				if(TotalChartTypes[ChartType_Edit_Index].native_candle_position == Footprint_Types.candle_position.None || TotalChartTypes[ChartType_Edit_Index].native_candle_position == Footprint_Types.candle_position.No_Candle_But_Space)
    				{
    					this.ChartBars.Properties.ChartStyle.Stroke = new Stroke(Brushes.Transparent);
    					this.ChartBars.Properties.ChartStyle.Stroke2 = new Stroke(Brushes.Transparent);
    					this.ChartBars.Properties.ChartStyle.UpBrush = Brushes.Transparent;
    					this.ChartBars.Properties.ChartStyle.DownBrush = Brushes.Transparent;
    				}
    				else
    				{
    					// Restores the saved bar style only when four conditions hold: both
    					// brushes are the Brushes.Transparent object assigned above,
    					// set_defaults_chart_bars is true, and a saved stroke exists. Otherwise
    					// whatever colors the chart has now stay. Brushes are compared by
    					// reference.
    					if(this.ChartBars.Properties.ChartStyle.UpBrush == Brushes.Transparent && this.ChartBars.Properties.ChartStyle.DownBrush == Brushes.Transparent && set_defaults_chart_bars && ChartBarsPropertiesChartStyleStroke != null)
    					{
    						this.ChartBars.Properties.ChartStyle.Stroke = ChartBarsPropertiesChartStyleStroke;
    						this.ChartBars.Properties.ChartStyle.Stroke2 = ChartBarsPropertiesChartStyleStroke2;
    						this.ChartBars.Properties.ChartStyle.UpBrush = ChartBarsPropertiesChartStyleUpBrush;
    						this.ChartBars.Properties.ChartStyle.DownBrush = ChartBarsPropertiesChartStyleDownBrush;
    					}
    				}

    			}

    			// Redraws in both branches, including when the edited entry is not the one on
    			// screen.
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Stores the cell proportions. Position 0 is equal and 1 to 3 are first, last and
    		/// middle cell bigger; anything else falls back to equal.
    		/// </summary>
    		private void ChartTypeCellProportions_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_CellProportionsComboBox.SelectedIndex;
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].cells_proportion = GetCellProportionByIndex(index);
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Stores cell 1's background. In every background combo, position 0 is not_used and 1
    		/// to 19 follow GetCellBgByIndex.
    		/// </summary>
    		private void Cell1BG_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_Cell1BgComboBox.SelectedIndex;
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].cell1_background = GetCellBgByIndex(index);
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Same as Cell1BG_Changed, for the second cell's background.
    		/// </summary>
    		private void Cell2BG_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_Cell2BgComboBox.SelectedIndex;
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].cell2_background = GetCellBgByIndex(index);
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Same as Cell1BG_Changed, for the third cell's background.
    		/// </summary>
    		private void Cell3BG_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_Cell3BgComboBox.SelectedIndex;
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].cell3_background = GetCellBgByIndex(index);
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Cell 1 passes maybe_not_used=false because its combo has no "not used" entry.
    		/// Position 0 here is volume_left.
    		/// </summary>
    		private void Cell1Value_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_Cell1ValueComboBox.SelectedIndex;
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].cell1_value = GetCellValuesByIndex(index, false);
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Cells 2 and 3 pass true, so their position 0 is not_used and the cell can be
    		/// switched off.
    		/// </summary>
    		private void Cell2Value_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_Cell2ValueComboBox.SelectedIndex;
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].cell2_value = GetCellValuesByIndex(index, true);
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Same mapping as Cell2Value_Changed, stored into cell3_value.
    		/// </summary>
    		private void Cell3Value_Changed(object sender, SelectionChangedEventArgs e)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			var index = GUI_ChartBuilder_Cell3ValueComboBox.SelectedIndex;
    			if(index < 0)
    				return;

    			TotalChartTypes[ChartType_Edit_Index].cell3_value = GetCellValuesByIndex(index, true);
    			this.ForceRefresh();
    		}

    		/// <summary>
    		/// Renames the edited entry in TotalChartTypes, in the toolbar combo and in the builder
    		/// combo.
    		/// </summary>
    		private void NewChartTypeName(bool change=false)
    		{
    			if(ChartType_Edit_Index < 0)
    				return;
    			// An empty box is ignored, so clearing the text while typing keeps the previous
    			// name instead of storing an empty one.
    			if(GUI_ChartBuilder_ChartTypeNameTextBox.Text.Length == 0)
    				return;

    			var new_name = GUI_ChartBuilder_ChartTypeNameTextBox.Text;
    			// Names are capped at 20 characters. Typing a 25-character name stores its first
    			// 20, while the text box keeps showing all 25.
    			if(new_name.Length > 20)
    				new_name = new_name.Substring(0, 20);


    			// Replacing Items and setting SelectedIndex below raise SelectionChanged, which is
    			// why both handlers are detached first. Without that, the builder handler would
    			// run FillChartTypeValues, whose Text assignment re-enters this method, and the
    			// toolbar's ChartType_SelectionChanged would also run.
    			GUI_ChartBuilder_SelectComboBox.SelectionChanged -= SelectComboBox_SelectionChanged;
    			GUI_Toolbar_ChartType_ComboBox.SelectionChanged -= ChartType_SelectionChanged;

    			// Skips the rewrite when the name is unchanged, unless change forces it.
    			if(new_name != TotalChartTypes[ChartType_Edit_Index].name || change)
    			{
    				// Replacing the item at the selected position can clear the combo's selection,
    				// so the toolbar's index is saved and put back.
    				var selected_index = this.GUI_Toolbar_ChartType_ComboBox.SelectedIndex;
    				this.GUI_Toolbar_ChartType_ComboBox.Items[ChartType_Edit_Index] = new_name;
    				this.GUI_Toolbar_ChartType_ComboBox.SelectedIndex = selected_index;

    				// Builder entries carry a one-based number prefix, and toolbar entries hold
    				// only the name. Index 2 renamed "Delta" shows "3. Delta" here and "Delta" on
    				// the toolbar.
    				this.GUI_ChartBuilder_SelectComboBox.Items[ChartType_Edit_Index] = (ChartType_Edit_Index+1).ToString() + ". " + new_name;
    				this.GUI_ChartBuilder_SelectComboBox.SelectedIndex = ChartType_Edit_Index;

    				TotalChartTypes[ChartType_Edit_Index].name = new_name;
    			}
    			// Reattached on both paths, including when nothing changed. Each call therefore
    			// ends with the same subscriptions it found.
    			GUI_ChartBuilder_SelectComboBox.SelectionChanged += SelectComboBox_SelectionChanged;
    			GUI_Toolbar_ChartType_ComboBox.SelectionChanged += ChartType_SelectionChanged;
    		}

    		/// <summary>
    		/// Builder picker: chooses which chart type the panel edits and mirrors the choice onto
    		/// the toolbar.
    		/// </summary>
    		private void SelectComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    		{
    			var index = GUI_ChartBuilder_SelectComboBox.SelectedIndex;
    			// The index is -1 while the selection is cleared, so nothing is loaded then.
    			if(index == -1)
    				return;

    			// The toolbar's handler stays attached here, so this assignment raises its
    			// SelectionChanged as well.
    			this.GUI_Toolbar_ChartType_ComboBox.SelectedIndex = index;
    			this.GUI_Chart_Builder_Style(true);
    			// The edit index must be set before FillChartTypeValues, which reads
    			// TotalChartTypes at that index.
    			ChartType_Edit_Index = index;
    			// The label is one-based, so index 0 shows "Reset #1".
    			GUI_ChartBuilder_ResetComboBox.Content = "Reset #" + (index+1).ToString();
    			FillChartTypeValues();
    		}

    		/// <summary>
    		/// Loads the edited entry into the controls. Any assignment that changes a control
    		/// raises that control's handler, which writes the same value back and calls
    		/// ForceRefresh. A lookup result of -1 clears a combo, and that handler's index guard
    		/// then ignores it.
    		/// </summary>
    		private void FillChartTypeValues()
    		{
    			if(ChartType_Edit_Index == -1)
    				return;

    			// Setting Text raises TextChanged, so NewChartTypeName runs with the entry's own
    			// name.
    			GUI_ChartBuilder_ChartTypeNameTextBox.Text = TotalChartTypes[ChartType_Edit_Index].name;

    			// Cell 1 passes false, so for the same value its combo position is one less than
    			// that of cells 2 and 3.
    			GUI_ChartBuilder_Cell1ValueComboBox.SelectedIndex = GetChartTypeValueIndex(TotalChartTypes[ChartType_Edit_Index].cell1_value, false);
    			GUI_ChartBuilder_Cell2ValueComboBox.SelectedIndex = GetChartTypeValueIndex(TotalChartTypes[ChartType_Edit_Index].cell2_value, true);
    			GUI_ChartBuilder_Cell3ValueComboBox.SelectedIndex = GetChartTypeValueIndex(TotalChartTypes[ChartType_Edit_Index].cell3_value, true);

    			GUI_ChartBuilder_Cell1BgComboBox.SelectedIndex = GetChartTypeBgIndex(TotalChartTypes[ChartType_Edit_Index].cell1_background);
    			GUI_ChartBuilder_Cell2BgComboBox.SelectedIndex = GetChartTypeBgIndex(TotalChartTypes[ChartType_Edit_Index].cell2_background);
    			GUI_ChartBuilder_Cell3BgComboBox.SelectedIndex = GetChartTypeBgIndex(TotalChartTypes[ChartType_Edit_Index].cell3_background);

    			GUI_ChartBuilder_CellProportionsComboBox.SelectedIndex = GetChartTypeProportionsIndex(TotalChartTypes[ChartType_Edit_Index].cells_proportion);
    			GUI_ChartBuilder_NativeCandleComboBox.SelectedIndex = GetChartTypeCandlePositionIndex(TotalChartTypes[ChartType_Edit_Index].native_candle_position);
    			GUI_ChartBuilder_ActualAreaComboBox.SelectedIndex = GetChartTypeCustomCandleIndex(TotalChartTypes[ChartType_Edit_Index].custom_candle_style);

    			GUI_ChartBuilder_CustomCandleCheckBox.IsChecked = TotalChartTypes[ChartType_Edit_Index].custom_candle_enabled;
    			GUI_ChartBuilder_BorderLinesCheckBox.IsChecked = TotalChartTypes[ChartType_Edit_Index].border_lines;
    			GUI_ChartBuilder_GridLinesCheckBox.IsChecked = TotalChartTypes[ChartType_Edit_Index].grid_lines;
    		}

    		#region get cell settings by index
    		/// <summary>
    		/// Inverse of GetChartTypeBgIndex. Position 0, negative positions and any position
    		/// above 19 all give not_used.
    		/// </summary>
    		private Footprint_Types.cell_background GetCellBgByIndex(int index)
    		{
    			switch(index)
    			{
    				case  1: return Footprint_Types.cell_background.volumes_full_cell;
    				case  2: return Footprint_Types.cell_background.delta_full_cell;
    				case  3: return Footprint_Types.cell_background.ask_full_cell;
    				case  4: return Footprint_Types.cell_background.bid_full_cell;
    				case  5: return Footprint_Types.cell_background.volume_profile_left;
    				case  6: return Footprint_Types.cell_background.volume_profile_right;
    				case  7: return Footprint_Types.cell_background.delta_profile_left;
    				case  8: return Footprint_Types.cell_background.delta_profile_right;
    				case  9: return Footprint_Types.cell_background.delta_negative_left;
    				case 10: return Footprint_Types.cell_background.delta_negative_right;
    				case 11: return Footprint_Types.cell_background.delta_positive_left;
    				case 12: return Footprint_Types.cell_background.delta_positive_right;
    				case 13: return Footprint_Types.cell_background.ask_profile_left;
    				case 14: return Footprint_Types.cell_background.ask_profile_right;
    				case 15: return Footprint_Types.cell_background.bid_profile_left;
    				case 16: return Footprint_Types.cell_background.bid_profile_right;
    				case 17: return Footprint_Types.cell_background.ask_or_bid_left;
    				case 18: return Footprint_Types.cell_background.ask_or_bid_right;
    				case 19: return Footprint_Types.cell_background.ask_or_bid_full_cell;
    				default: return Footprint_Types.cell_background.not_used;
    			}
    		}

    		/// <summary>
    		/// Inverse of GetChartTypeCustomCandleIndex. Positions outside 0 to 5 fall back to
    		/// all_cells, the same as position 0.
    		/// </summary>
    		private Footprint_Types.cell_candle GetCustomCandleByIndex(int index)
    		{
    			switch(index)
    			{
    				case 0: return Footprint_Types.cell_candle.all_cells;
    				case 1: return Footprint_Types.cell_candle.cell_1;
    				case 2: return Footprint_Types.cell_candle.cell_2;
    				case 3: return Footprint_Types.cell_candle.cell_3;
    				case 4: return Footprint_Types.cell_candle.cell_1_and_2;
    				case 5: return Footprint_Types.cell_candle.cell_2_and_3;
    				default: return Footprint_Types.cell_candle.all_cells;
    			}
    		}

    		/// <summary>
    		/// Inverse of GetChartTypeCandlePositionIndex. Positions outside 0 to 5 fall back to
    		/// None, the same as position 0.
    		/// </summary>
    		private Footprint_Types.candle_position GetNativeCandleByIndex(int index)
    		{
    			switch(index)
    			{
    				case 0: return Footprint_Types.candle_position.None;
    				case 1: return Footprint_Types.candle_position.Left;
    				case 2: return Footprint_Types.candle_position.Right;
    				case 3: return Footprint_Types.candle_position.After_First_Cell;
    				case 4: return Footprint_Types.candle_position.After_Second_Cell;
    				case 5: return Footprint_Types.candle_position.No_Candle_But_Space;
    				default: return Footprint_Types.candle_position.None;
    			}
    		}

    		/// <summary>
    		/// Inverse of GetChartTypeProportionsIndex. Positions outside 0 to 3 fall back to
    		/// equal.
    		/// </summary>
    		private Footprint_Types.cell_proportions GetCellProportionByIndex(int index)
    		{
    			switch(index)
    			{
    				case 0: return Footprint_Types.cell_proportions.equal;
    				case 1: return Footprint_Types.cell_proportions.first_cell_bigger;
    				case 2: return Footprint_Types.cell_proportions.last_cell_bigger;
    				case 3: return Footprint_Types.cell_proportions.middle_cell_bigger;
    				default: return Footprint_Types.cell_proportions.equal;
    			}
    		}

    		/// <summary>
    		/// maybe_not_used says whether the combo starts with a "not used" entry. The switch
    		/// works on positions that include that entry.
    		/// </summary>
    		private Footprint_Types.cell_values GetCellValuesByIndex(int index, bool maybe_not_used)
    		{
    			// Without the leading entry, positions shift up one before the switch. Cell 1
    			// position 0 becomes 1, volume_left, and position 16 becomes 17, no_value. With
    			// the entry, 0 stays not_used and 17 is no_value. Any result above 17 or below 1
    			// gives not_used.
    			if(!maybe_not_used)
    				index = index + 1;

    			switch(index)
    			{
    				case  1: return Footprint_Types.cell_values.volume_left;
    				case  2: return Footprint_Types.cell_values.volume_right;
    				case  3: return Footprint_Types.cell_values.delta_left;
    				case  4: return Footprint_Types.cell_values.delta_right;
    				case  5: return Footprint_Types.cell_values.delta_negative_left;
    				case  6: return Footprint_Types.cell_values.delta_negative_right;
    				case  7: return Footprint_Types.cell_values.delta_positive_left;
    				case  8: return Footprint_Types.cell_values.delta_positive_right;
    				case  9: return Footprint_Types.cell_values.ask_x_bid;
    				case 10: return Footprint_Types.cell_values.bid_x_ask;
    				case 11: return Footprint_Types.cell_values.ask_left;
    				case 12: return Footprint_Types.cell_values.ask_right;
    				case 13: return Footprint_Types.cell_values.bid_left;
    				case 14: return Footprint_Types.cell_values.bid_right;
    				case 15: return Footprint_Types.cell_values.ask_or_bid_left;
    				case 16: return Footprint_Types.cell_values.ask_or_bid_right;
    				case 17: return Footprint_Types.cell_values.no_value;
    				default: return Footprint_Types.cell_values.not_used;
    			}

    		}
    		#endregion

    		#region get chart type setting index
    		/// <summary>
    		/// Reverse of GetCustomCandleByIndex. An unlisted value yields -1, which leaves the
    		/// combo with no selection.
    		/// </summary>
    		private int GetChartTypeCustomCandleIndex(Footprint_Types.cell_candle candlestyle)
    		{
    			var i = -1;
    			switch(candlestyle)
    			{
    				case Footprint_Types.cell_candle.all_cells: 		i = 0; break;
    				case Footprint_Types.cell_candle.cell_1: 			i = 1; break;
    				case Footprint_Types.cell_candle.cell_2: 			i = 2; break;
    				case Footprint_Types.cell_candle.cell_3: 			i = 3; break;
    				case Footprint_Types.cell_candle.cell_1_and_2: 		i = 4; break;
    				case Footprint_Types.cell_candle.cell_2_and_3: 		i = 5; break;
    			}
    			return i;
    		}

    		/// <summary>
    		/// Reverse of GetNativeCandleByIndex. An unlisted position yields -1, clearing the
    		/// combo.
    		/// </summary>
    		private int GetChartTypeCandlePositionIndex(Footprint_Types.candle_position position)
    		{
    			var i = -1;
    			switch(position)
    			{
    				case Footprint_Types.candle_position.None: 						i = 0; break;
    				case Footprint_Types.candle_position.Left: 						i = 1; break;
    				case Footprint_Types.candle_position.Right: 					i = 2; break;
    				case Footprint_Types.candle_position.After_First_Cell: 			i = 3; break;
    				case Footprint_Types.candle_position.After_Second_Cell: 		i = 4; break;
    				case Footprint_Types.candle_position.No_Candle_But_Space: 		i = 5; break;
    			}
    			return i;
    		}

    		/// <summary>
    		/// Reverse of GetCellProportionByIndex. An unlisted value yields -1.
    		/// </summary>
    		private int GetChartTypeProportionsIndex(Footprint_Types.cell_proportions proportion)
    		{
    			var i = -1;
    			switch(proportion)
    			{
    				case Footprint_Types.cell_proportions.equal: 					i = 0; break;
    				case Footprint_Types.cell_proportions.first_cell_bigger: 		i = 1; break;
    				case Footprint_Types.cell_proportions.last_cell_bigger: 		i = 2; break;
    				case Footprint_Types.cell_proportions.middle_cell_bigger: 		i = 3; break;
    			}
    			return i;
    		}

    		/// <summary>
    		/// Reverse of GetCellBgByIndex. not_used is 0 and the others run 1 to 19; an unlisted
    		/// value yields -1.
    		/// </summary>
    		private int GetChartTypeBgIndex(Footprint_Types.cell_background cell_bg)
    		{
    			var i = -1;
    			switch(cell_bg)
    			{
    				case Footprint_Types.cell_background.not_used: 					i = 0; break;
    				case Footprint_Types.cell_background.volumes_full_cell: 		i = 1; break;
    				case Footprint_Types.cell_background.delta_full_cell: 			i = 2; break;
    				case Footprint_Types.cell_background.ask_full_cell: 			i = 3; break;
    				case Footprint_Types.cell_background.bid_full_cell: 			i = 4; break;
    				case Footprint_Types.cell_background.volume_profile_left: 		i = 5; break;
    				case Footprint_Types.cell_background.volume_profile_right: 		i = 6; break;
    				case Footprint_Types.cell_background.delta_profile_left: 		i = 7; break;
    				case Footprint_Types.cell_background.delta_profile_right: 		i = 8; break;
    				case Footprint_Types.cell_background.delta_negative_left: 		i = 9; break;
    				case Footprint_Types.cell_background.delta_negative_right: 		i = 10; break;
    				case Footprint_Types.cell_background.delta_positive_left: 		i = 11; break;
    				case Footprint_Types.cell_background.delta_positive_right: 		i = 12; break;
    				case Footprint_Types.cell_background.ask_profile_left: 			i = 13; break;
    				case Footprint_Types.cell_background.ask_profile_right: 		i = 14; break;
    				case Footprint_Types.cell_background.bid_profile_left: 			i = 15; break;
    				case Footprint_Types.cell_background.bid_profile_right: 		i = 16; break;
    				case Footprint_Types.cell_background.ask_or_bid_left: 			i = 17; break;
    				case Footprint_Types.cell_background.ask_or_bid_right: 			i = 18; break;
    				case Footprint_Types.cell_background.ask_or_bid_full_cell: 		i = 19; break;
    			}
    			return i;
    		}

    		/// <summary>
    		/// Reverse of GetCellValuesByIndex. Unlike the other lookups, an unlisted value starts
    		/// at 0, the not_used position.
    		/// </summary>
    		private int GetChartTypeValueIndex(Footprint_Types.cell_values cell_value, bool maybe_not_used)
    		{
    			var i = 0;
    			switch(cell_value)
    			{
    				case Footprint_Types.cell_values.not_used: 						i = 0; break;
    				case Footprint_Types.cell_values.volume_left: 					i = 1; break;
    				case Footprint_Types.cell_values.volume_right: 					i = 2; break;
    				case Footprint_Types.cell_values.delta_left: 					i = 3; break;
    				case Footprint_Types.cell_values.delta_right: 					i = 4; break;
    				case Footprint_Types.cell_values.delta_negative_left: 			i = 5; break;
    				case Footprint_Types.cell_values.delta_negative_right: 			i = 6; break;
    				case Footprint_Types.cell_values.delta_positive_left: 			i = 7; break;
    				case Footprint_Types.cell_values.delta_positive_right: 			i = 8; break;
    				case Footprint_Types.cell_values.ask_x_bid: 					i = 9; break;
    				case Footprint_Types.cell_values.bid_x_ask: 					i = 10; break;
    				case Footprint_Types.cell_values.ask_left: 						i = 11; break;
    				case Footprint_Types.cell_values.ask_right: 					i = 12; break;
    				case Footprint_Types.cell_values.bid_left: 						i = 13; break;
    				case Footprint_Types.cell_values.bid_right: 					i = 14; break;
    				case Footprint_Types.cell_values.ask_or_bid_left: 				i = 15; break;
    				case Footprint_Types.cell_values.ask_or_bid_right: 				i = 16; break;
    				case Footprint_Types.cell_values.no_value: 						i = 17; break;
    			}
    			// Cell 1's combo lacks the not_used entry, so its positions are one lower.
    			// volume_left gives 1 for cells 2 and 3 but 0 for cell 1. not_used on cell 1 gives
    			// -1, which leaves that combo with no selection.
    			i = i - (maybe_not_used ? 0 : 1);
    			return i;
    		}
    		#endregion
    }
}
