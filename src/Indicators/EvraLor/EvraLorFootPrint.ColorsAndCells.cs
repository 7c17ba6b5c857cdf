/*
 * Packs and blends colours, defines the chart-type presets, sizes fonts and works out each
 * footprint cell's colours and horizontal position. Colours are 32-bit integers with alpha in bits
 * 24–31, red in 16–23, green in 8–15 and blue in 0–7. Get_CellColorScheme sorts a cell by its ask
 * and bid totals against thresholds built from Workspace maxima and the percent settings, and
 * find_gradient_color blends between Workspace colours. The presets in TotalChartTypes pick a
 * cell_background style per cell, and that enum is what Get_CellColorScheme branches on.
 * Get_Cell_Coords turns a cluster's start and finish times into pixel edges for up to three cells
 * plus a gap for the candle.
 */
#region Using declarations
using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Gui.NinjaScript;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public partial class EvraLorFootPrint : Indicator
	{
		/// <summary>
		/// Channel getters for the packed layout: blue is the low byte. Each getter shifts before
		/// masking, because in C# `&gt;&gt;` binds tighter than `&amp;`.
		/// </summary>
		private uint Color_GetB(uint aColor) { return aColor & 0x00FF; }

		private uint Color_GetG(uint aColor) { return aColor >> 8 & 0x00FF; }

		private uint Color_GetR(uint aColor) { return aColor >> 16 & 0x00FF; }

		/// <summary>
		/// Alpha sits in the top byte. find_gradient_color ignores it, and ARGB and Color_ToARGB
		/// set it explicitly.
		/// </summary>
		private uint Color_GetA(uint aColor) { return aColor >> 24 & 0x00FF; }

		/// <summary>
		/// Puts aR in the low byte and aB in bits 16–23. Callers must pass the channels in the
		/// order that lands them where Color_GetR and Color_GetB read.
		/// </summary>
		private uint RGBToColor(uint aR, uint aG, uint aB) { return aB << 16 | aG << 8 | aR; }

		/// <summary>
		/// Blends linearly from Color1 at the smaller of start_value and stop_value to Color2 at
		/// the larger one. The swap means the two bounds may be passed in either order. Input alpha
		/// is ignored and the result is always opaque. For example, with Color1 red 0, Color2 red
		/// 200, range 0..100 and cur_value 25: difr = -200, the shift is -200*25/100 = -50, so red
		/// = 0 - (-50) = 50.
		/// </summary>
		private uint find_gradient_color(uint Color1, uint Color2, int start_value, int stop_value, int cur_value)
		{
			int r1;
			int g1;
			int b1;
			int difr;
			int difg;
			int difb;
			int start_v;
			int stop_v;
			int abs_val;
			uint res;
			r1 = 0;
			g1 = 0;
			b1 = 0;
			// Normalises the bounds so the fraction (cur - start_v)/abs_val grows from 0 to 1
			// across the range.
			start_v = start_value < stop_value ? start_value : stop_value;
			stop_v = start_value >= stop_value ? start_value : stop_value;
			abs_val = Math.Abs(stop_v - start_v);
			// Values above the range are held at Color2. Values below start_v are not clamped;
			// they extrapolate past Color1 and are then cut off by the 0..255 clamps.
			if (cur_value > stop_v) { cur_value = stop_v; }
			// Channel differences are signed ints, because Color2 may be lighter or darker than
			// Color1 in any channel.
			difr = (int)Color_GetR(Color1) - (int)Color_GetR(Color2);
			difg = (int)Color_GetG(Color1) - (int)Color_GetG(Color2);
			difb = (int)Color_GetB(Color1) - (int)Color_GetB(Color2);
			// When the range is empty (both bounds equal), r1, g1 and b1 stay 0 and the result is
			// opaque black.
			if (abs_val > 0)
			{
				// Convert.ToInt32 on a double rounds to nearest with ties to even, not truncation.
				// The division is done in double so small ranges still give fractional steps.
				r1 = (int)Color_GetR(Color1) - Convert.ToInt32(difr * (cur_value - start_v) / (double)abs_val);
				g1 = (int)Color_GetG(Color1) - Convert.ToInt32(difg * (cur_value - start_v) / (double)abs_val);
				b1 = (int)Color_GetB(Color1) - Convert.ToInt32(difb * (cur_value - start_v) / (double)abs_val);
			}
			// Clamping is needed because extrapolation below start_v can push a channel outside a
			// byte.
			if (r1 < 0) { r1 = 0; }
			if (g1 < 0) { g1 = 0; }
			if (b1 < 0) { b1 = 0; }
			if (r1 > 255) { r1 = 255; }
			if (g1 > 255) { g1 = 255; }
			if (b1 > 255) { b1 = 255; }
			// b1 goes in the aR slot, so it ends up in the low (blue) byte, and r1 ends up in bits
			// 16–23 (red). This matches Color_GetR, Color_GetG and Color_GetB.
			res = (uint)RGBToColor((uint)b1, (uint)g1, (uint)r1);
			// Rebuilds the colour through Color_ToARGB with alpha 255, so every gradient result is
			// fully opaque.
			res = Color_ToARGB(res, 255);
			return res;
		}

		/// <summary>
		/// Keeps the RGB of ChangeColor and replaces its alpha with mask. Each channel is already
		/// masked to 0..255, so Convert.ToByte cannot overflow here.
		/// </summary>
		private uint Color_ToARGB(uint ChangeColor, byte mask) { return ARGB(mask, Convert.ToByte(Color_GetR(ChangeColor)), Convert.ToByte(Color_GetG(ChangeColor)), Convert.ToByte(Color_GetB(ChangeColor))); }

		/// <summary>
		/// Packs alpha, red, green and blue into the same layout the Color_Get* helpers read.
		/// </summary>
		private uint ARGB(byte a, byte r, byte g, byte b) { return Convert.ToUInt32((uint)a << 24 | (uint)r << 16 | (uint)g << 8 | b); }

		/// <summary>
		/// With -1 (the default), sizes TotalChartTypes to 12 and fills every preset. With an index
		/// from 0 to 11, rewrites only that entry to its defaults. That path needs the array to
		/// already hold at least index+1 elements. Any other value changes nothing.
		/// </summary>
		void CreateChartTypeList(int selectedIndex = -1)
		{
			// Array.Resize allocates the array if it is null and keeps existing elements; every
			// slot is overwritten below anyway.
			if (selectedIndex == -1)
			{
				Array.Resize(ref TotalChartTypes, 12);
			}
			if (selectedIndex == -1 || selectedIndex == 0)
			{
				// Each preset sets, for up to three cells, the value shown and the cell_background
				// style passed to Get_CellColorScheme. It also sets relative cell widths, native
				// candle placement, custom candle use, and border and grid lines. A not_used
				// background makes Get_CellColorScheme return transparent for that cell.
				TotalChartTypes[0] = new ChartTypeStruct { name = "Volume", cell1_value = Footprint_Types.cell_values.volume_right, cell1_background = Footprint_Types.cell_background.volumes_full_cell, cell2_value = Footprint_Types.cell_values.not_used, cell2_background = Footprint_Types.cell_background.not_used, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.Right, custom_candle_style = Footprint_Types.cell_candle.all_cells, custom_candle_enabled = false, border_lines = true, grid_lines = true };
			}
			if (selectedIndex == -1 || selectedIndex == 1)
			{
				TotalChartTypes[1] = new ChartTypeStruct { name = "Delta", cell1_value = Footprint_Types.cell_values.delta_right, cell1_background = Footprint_Types.cell_background.delta_full_cell, cell2_value = Footprint_Types.cell_values.not_used, cell2_background = Footprint_Types.cell_background.not_used, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.Right, custom_candle_style = Footprint_Types.cell_candle.all_cells, custom_candle_enabled = false, border_lines = true, grid_lines = true };
			}
			if (selectedIndex == -1 || selectedIndex == 2)
			{
				TotalChartTypes[2] = new ChartTypeStruct { name = "Bid x Ask", cell1_value = Footprint_Types.cell_values.bid_right, cell1_background = Footprint_Types.cell_background.bid_full_cell, cell2_value = Footprint_Types.cell_values.ask_left, cell2_background = Footprint_Types.cell_background.ask_full_cell, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.Right, custom_candle_style = Footprint_Types.cell_candle.all_cells, custom_candle_enabled = false, border_lines = true, grid_lines = true };
			}
			if (selectedIndex == -1 || selectedIndex == 3)
			{
				TotalChartTypes[3] = new ChartTypeStruct { name = "Ask x Bid", cell1_value = Footprint_Types.cell_values.ask_x_bid, cell1_background = Footprint_Types.cell_background.ask_or_bid_full_cell, cell2_value = Footprint_Types.cell_values.not_used, cell2_background = Footprint_Types.cell_background.not_used, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.Right, custom_candle_style = Footprint_Types.cell_candle.all_cells, custom_candle_enabled = false, border_lines = true, grid_lines = true };
			}
			if (selectedIndex == -1 || selectedIndex == 4)
			{
				// Unlike the first four presets, this one hides the native candle (None), enables
				// the custom candle over cells 1 and 2, and turns off border and grid lines.
				TotalChartTypes[4] = new ChartTypeStruct { name = "Volume x Delta", cell1_value = Footprint_Types.cell_values.volume_left, cell1_background = Footprint_Types.cell_background.volumes_full_cell, cell2_value = Footprint_Types.cell_values.delta_left, cell2_background = Footprint_Types.cell_background.delta_full_cell, cell3_value = Footprint_Types.cell_values.no_value, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.None, custom_candle_style = Footprint_Types.cell_candle.cell_1_and_2, custom_candle_enabled = true, border_lines = false, grid_lines = false };
			}
			if (selectedIndex == -1 || selectedIndex == 5)
			{
				// Both cells use ask_or_bid_full_cell, so each cell is coloured by whichever side
				// dominates at that price rather than by its own side.
				TotalChartTypes[5] = new ChartTypeStruct { name = "Bid x Ask /Bg", cell1_value = Footprint_Types.cell_values.bid_right, cell1_background = Footprint_Types.cell_background.ask_or_bid_full_cell, cell2_value = Footprint_Types.cell_values.ask_left, cell2_background = Footprint_Types.cell_background.ask_or_bid_full_cell, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.No_Candle_But_Space, custom_candle_style = Footprint_Types.cell_candle.all_cells, custom_candle_enabled = false, border_lines = true, grid_lines = true };
			}
			if (selectedIndex == -1 || selectedIndex == 6)
			{
				// Uses a third cell with a volume-profile background. When Get_Cell_Coords lays
				// out three cells, After_Second_Cell puts the candle gap between cells 2 and 3.
				TotalChartTypes[6] = new ChartTypeStruct { name = "Bid x Ask x VP", cell1_value = Footprint_Types.cell_values.bid_right, cell1_background = Footprint_Types.cell_background.bid_profile_left, cell2_value = Footprint_Types.cell_values.ask_left, cell2_background = Footprint_Types.cell_background.ask_profile_right, cell3_value = Footprint_Types.cell_values.no_value, cell3_background = Footprint_Types.cell_background.volume_profile_right, cells_proportion = Footprint_Types.cell_proportions.last_cell_bigger, native_candle_position = Footprint_Types.candle_position.After_Second_Cell, custom_candle_style = Footprint_Types.cell_candle.cell_1_and_2, custom_candle_enabled = false, border_lines = false, grid_lines = false };
			}
			if (selectedIndex == -1 || selectedIndex == 7)
			{
				TotalChartTypes[7] = new ChartTypeStruct { name = "Volume Profile", cell1_value = Footprint_Types.cell_values.volume_left, cell1_background = Footprint_Types.cell_background.volume_profile_right, cell2_value = Footprint_Types.cell_values.not_used, cell2_background = Footprint_Types.cell_background.not_used, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.Left, custom_candle_style = Footprint_Types.cell_candle.all_cells, custom_candle_enabled = false, border_lines = false, grid_lines = false };
			}
			if (selectedIndex == -1 || selectedIndex == 8)
			{
				TotalChartTypes[8] = new ChartTypeStruct { name = "Delta Profile", cell1_value = Footprint_Types.cell_values.delta_negative_right, cell1_background = Footprint_Types.cell_background.delta_negative_left, cell2_value = Footprint_Types.cell_values.delta_positive_left, cell2_background = Footprint_Types.cell_background.delta_positive_right, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.After_First_Cell, custom_candle_style = Footprint_Types.cell_candle.cell_1_and_2, custom_candle_enabled = false, border_lines = false, grid_lines = false };
			}
			if (selectedIndex == -1 || selectedIndex == 9)
			{
				TotalChartTypes[9] = new ChartTypeStruct { name = "Bid/Ask Profile", cell1_value = Footprint_Types.cell_values.bid_right, cell1_background = Footprint_Types.cell_background.bid_profile_left, cell2_value = Footprint_Types.cell_values.ask_left, cell2_background = Footprint_Types.cell_background.ask_profile_right, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.No_Candle_But_Space, custom_candle_style = Footprint_Types.cell_candle.all_cells, custom_candle_enabled = true, border_lines = true, grid_lines = true };
			}
			if (selectedIndex == -1 || selectedIndex == 10)
			{
				// first_cell_bigger and a single-cell custom candle. Cell 2 has no text but
				// carries a delta-profile background.
				TotalChartTypes[10] = new ChartTypeStruct { name = "Bid/Ask x Delta Pr", cell1_value = Footprint_Types.cell_values.bid_x_ask, cell1_background = Footprint_Types.cell_background.volume_profile_right, cell2_value = Footprint_Types.cell_values.no_value, cell2_background = Footprint_Types.cell_background.delta_profile_right, cell3_value = Footprint_Types.cell_values.not_used, cell3_background = Footprint_Types.cell_background.not_used, cells_proportion = Footprint_Types.cell_proportions.first_cell_bigger, native_candle_position = Footprint_Types.candle_position.Left, custom_candle_style = Footprint_Types.cell_candle.cell_1, custom_candle_enabled = false, border_lines = false, grid_lines = true };
			}
			if (selectedIndex == -1 || selectedIndex == 11)
			{
				TotalChartTypes[11] = new ChartTypeStruct { name = "Bid/Ask x Volume", cell1_value = Footprint_Types.cell_values.bid_left, cell1_background = Footprint_Types.cell_background.bid_profile_left, cell2_value = Footprint_Types.cell_values.ask_left, cell2_background = Footprint_Types.cell_background.ask_profile_right, cell3_value = Footprint_Types.cell_values.volume_right, cell3_background = Footprint_Types.cell_background.volumes_full_cell, cells_proportion = Footprint_Types.cell_proportions.equal, native_candle_position = Footprint_Types.candle_position.Right, custom_candle_style = Footprint_Types.cell_candle.cell_1_and_2, custom_candle_enabled = false, border_lines = false, grid_lines = true };
			}
		}

		/// <summary>
		/// Finds the largest font size at which maxlength_string, set bold and semi-condensed on
		/// one line, fits strictly inside the cell. Each size is measured and the one returned is
		/// one above it: with min 6 and max 12, sizes 5..11 are measured, and if 5..8 fit the
		/// result is 9. The loop does not stop early, so the last size that fit wins. It returns 0
		/// when nothing fits, and adds font_add_size only to a nonzero result when use_add is set.
		/// </summary>
		private float GetFontSize(int min_font_size, int max_font_size, string Fonts, float cell_width, float cell_height, string maxlength_string, bool use_add = true)
		{
			float result;
			int font_size;
			SharpDX.DirectWrite.TextFormat textFormat;
			SharpDX.DirectWrite.TextLayout textLayout;
			float tmp_width;
			float tmp_height;
			result = 0;
			// Every step creates and disposes a DirectWrite TextFormat and TextLayout, so the cost
			// grows with the width of the min..max range.
			for (font_size = min_font_size - 1; font_size < max_font_size; font_size++)
			{
				textFormat = new SharpDX.DirectWrite.TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, Fonts, SharpDX.DirectWrite.FontWeight.Bold, SharpDX.DirectWrite.FontStyle.Normal, SharpDX.DirectWrite.FontStretch.SemiCondensed, font_size);
				textFormat.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Center;
				textFormat.TextAlignment = SharpDX.DirectWrite.TextAlignment.Leading;
				textFormat.WordWrapping = SharpDX.DirectWrite.WordWrapping.NoWrap;
				textFormat.ReadingDirection = SharpDX.DirectWrite.ReadingDirection.LeftToRight;
				// The layout box is the whole chart panel and wrapping is off, so the metrics give
				// the string's natural single-line extent, not a size squeezed into the cell.
				textLayout = new SharpDX.DirectWrite.TextLayout(NinjaTrader.Core.Globals.DirectWriteFactory, maxlength_string.ToString(), textFormat, ChartPanel.W, ChartPanel.H);
				tmp_width = textLayout.Metrics.Width;
				tmp_height = textLayout.Metrics.Height;
				textLayout.Dispose();
				// Both checks are strict. A string exactly as wide or as tall as the cell counts
				// as not fitting.
				if (tmp_width < cell_width && tmp_height < cell_height)
				{
					result = font_size + 1;
				}
				// The layout was disposed straight after its metrics were read. Both objects must
				// be released on every pass, because new ones are created each time.
				textFormat.Dispose();
			}
			// The `&` here is the non-short-circuit boolean and; both operands are simple values,
			// so the result is the same as `&&`.
			if (result > 0 & use_add) { result = result + font_add_size; }
			return result;
		}

		/// <summary>
		/// Does the reverse of GetFontSize: measures maxlength_string at exactly `size`, with the
		/// same bold, semi-condensed, single-line format, and returns its width and height as the
		/// minimum cell size.
		/// </summary>
		private void GetMinWidthHeight_onFontSize(int size, string Fonts, out float cell_width, out float cell_height, string maxlength_string, bool use_add = true)
		{
			SharpDX.DirectWrite.TextFormat textFormat;
			SharpDX.DirectWrite.TextLayout textLayout;
			float tmp_width;
			float tmp_height;
			textFormat = new SharpDX.DirectWrite.TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, Fonts, SharpDX.DirectWrite.FontWeight.Bold, SharpDX.DirectWrite.FontStyle.Normal, SharpDX.DirectWrite.FontStretch.SemiCondensed, size);
			textFormat.ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Center;
			textFormat.TextAlignment = SharpDX.DirectWrite.TextAlignment.Leading;
			textFormat.WordWrapping = SharpDX.DirectWrite.WordWrapping.NoWrap;
			textFormat.ReadingDirection = SharpDX.DirectWrite.ReadingDirection.LeftToRight;
			textLayout = new SharpDX.DirectWrite.TextLayout(NinjaTrader.Core.Globals.DirectWriteFactory, maxlength_string.ToString(), textFormat, ChartPanel.W, ChartPanel.H);
			tmp_width = textLayout.Metrics.Width;
			tmp_height = textLayout.Metrics.Height;
			textLayout.Dispose();
			textFormat.Dispose();
			cell_width = tmp_width;
			cell_height = tmp_height;
		}

		/// <summary>
		/// Works out a cell's background, font colour and bold flag from its ask and bid totals.
		/// Two candidate schemes are built first: a volume one from ask+bid and a delta one from
		/// ask−bid. Later blocks then overwrite the choice depending on cell_colorstyle. The
		/// current-price override is repeated in each later block because those blocks replace the
		/// background again after the first override. Styles not tested here keep the volume
		/// scheme.
		/// </summary>
		private void Get_CellColorScheme(Footprint_Types.cell_background cell_colorstyle, long _AskCumulate, long _BidCumulate, bool _cell_is_currentprice, out System.Windows.Media.Color _cell_BGColor, out System.Windows.Media.Color _cell_FontColor, out bool _cell_Bold)
		{
			// Delta is positive when ask exceeds bid. Volume is the sum of both sides.
			long _volume = _AskCumulate + _BidCumulate;
			long _delta = _AskCumulate - _BidCumulate;
			UInt32 _cell_SelectedBGColor = 0;
			UInt32 _cell_SelectedFontColor = 0;
			UInt32 __StackedCellBGColor;
			UInt32 __DeltaCellBGColor;
			UInt32 __StackedCellFontColor;
			UInt32 __DeltaCellFontColor;
			// Volume thresholds are percentages of Workspace.TopValueVolume. For example, with
			// 1000, TopPercent 90, MajorPercent 70 and MinorPercent 20, the top threshold is 900,
			// major 700 and minor 200+1 = 201.
			int _tmp_TopValueVolume = (int)Math.Round((Workspace.TopValueVolume * (double)TopPercent) / (double)100);
			// The +1 makes the minor test below effectively `volume > minor + 1`.
			int _tmp_TopValueVolumeGradientMinor = (int)Math.Round((Workspace.TopValueVolume * (double)MinorPercent) / (double)100) + 1;
			int _tmp_TopValueVolumeGradientMajor = (int)Math.Round((Workspace.TopValueVolume * (double)MajorPercent) / (double)100);
			int _tmp_TopValueDelta = (int)Math.Round((Workspace.TopValueDelta * (double)TopPercent) / (double)100);
			// Dividing by 1 only converts to double for Math.Round. The ask and bid maxima are
			// used unscaled.
			int _tmp_TopValueAsk = (int)Math.Round(Workspace.TopValueAsk / (double)1);
			int _tmp_TopValueBid = (int)Math.Round(Workspace.TopValueBid / (double)1);
			// These three serve as gradient upper bounds and as delta thresholds. Forcing them to
			// at least 1 keeps those ranges from being empty.
			if (_tmp_TopValueDelta == 0) { _tmp_TopValueDelta = 1; }
			if (_tmp_TopValueAsk == 0) { _tmp_TopValueAsk = 1; }
			if (_tmp_TopValueBid == 0) { _tmp_TopValueBid = 1; }
			// Default volume scheme: plain cluster colours, used when volume is at or below the
			// minor threshold.
			__StackedCellBGColor = (UInt32)Workspace.ClusterBackground;
			_cell_SelectedBGColor = __StackedCellBGColor;
			__StackedCellFontColor = (UInt32)Workspace.ClusterFontColor;
			_cell_SelectedFontColor = __StackedCellFontColor;
			bool _isClusterBold = false;
			bool _isClusterTopValue = false;
			// Tiers are checked from the top down, so each volume falls in exactly one band. With
			// the numbers above, 950 is top, 800 is above-major, 450 is gradient and 150 keeps the
			// defaults.
			if (_volume > _tmp_TopValueVolume)
			{
				__StackedCellBGColor = (UInt32)Workspace.BackgroundVColor_TopMajor;
				_cell_SelectedBGColor = __StackedCellBGColor;
				__StackedCellFontColor = (UInt32)Workspace.FontVColor_TopMajor;
				_cell_SelectedFontColor = __StackedCellFontColor;
				_isClusterBold = Cluster_TopV_Font_Bold;
				_isClusterTopValue = true;
			}
			else
			{
				// Between major and top the colour is solid, not blended.
				if (_volume > _tmp_TopValueVolumeGradientMajor)
				{
					__StackedCellBGColor = (UInt32)Workspace.BackgroundVColor_AboveMajor;
					_cell_SelectedBGColor = __StackedCellBGColor;
					__StackedCellFontColor = (UInt32)Workspace.FontVColor_AboveMajor;
					_cell_SelectedFontColor = __StackedCellFontColor;
					_isClusterBold = Cluster_Above_Major_Font_Bold;
				}
				else
				{
					// For 450 between 201 and 700, the fraction is (450−201)/499 ≈ 0.5, so the
					// background is about halfway from BackgroundVColor_Minor to
					// BackgroundVColor_Major.
					if (_volume > _tmp_TopValueVolumeGradientMinor)
					{
						__StackedCellBGColor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundVColor_Minor, (UInt32)Workspace.BackgroundVColor_Major, _tmp_TopValueVolumeGradientMinor, _tmp_TopValueVolumeGradientMajor, (int)_volume);
						_cell_SelectedBGColor = __StackedCellBGColor;
						__StackedCellFontColor = (UInt32)Workspace.FontVColor_MinorMajor;
						_cell_SelectedFontColor = __StackedCellFontColor;
						_isClusterBold = Cluster_Minor_Major_Font_Bold;
					}
				}
			}
			// This gradient runs over the raw Workspace.TopValueDelta, not the TopPercent-scaled
			// threshold, and negative deltas use their magnitude on the negative palette. A delta
			// of 0 takes the positive branch.
			if (_delta >= 0)
			{
				__DeltaCellBGColor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundDeltaPColor, (UInt32)Workspace.BackgroundDeltaPMaxColor, 0, Workspace.TopValueDelta, (int)_delta);
				__DeltaCellFontColor = (UInt32)Workspace.FontDeltaPColor;
			}
			else
			{
				__DeltaCellBGColor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundDeltaNColor, (UInt32)Workspace.BackgroundDeltaNMaxColor, 0, Workspace.TopValueDelta, (int)Math.Abs(_delta));
				__DeltaCellFontColor = (UInt32)Workspace.FontDeltaNColor;
			}
			bool _isDeltaBold = false;
			// Beyond the scaled delta threshold the gradient is replaced by the solid max colour
			// and the side's bold setting. Each sign can only meet its own test.
			if (_delta > (_tmp_TopValueDelta) && _delta > 0)
			{
				__DeltaCellBGColor = (UInt32)Workspace.BackgroundDeltaPMaxColor;
				__DeltaCellFontColor = (UInt32)Workspace.FontDeltaPMaxColor;
				_isDeltaBold = EvraLor_Positive_FontBold;
			}
			if (_delta < (-Math.Abs(_tmp_TopValueDelta)) && _delta < 0)
			{
				__DeltaCellBGColor = (UInt32)Workspace.BackgroundDeltaNMaxColor;
				__DeltaCellFontColor = (UInt32)Workspace.FontDeltaNMaxColor;
				_isDeltaBold = EvraLor_Negative_FontBold;
			}
			// Starts from the volume scheme; the style checks below may replace it.
			_cell_SelectedBGColor = (UInt32)__StackedCellBGColor;
			_cell_SelectedFontColor = (UInt32)__StackedCellFontColor;
			_cell_Bold = _isClusterBold;
			if (cell_colorstyle == Footprint_Types.cell_background.volumes_full_cell)
			{
				_cell_SelectedBGColor = (UInt32)__StackedCellBGColor;
				_cell_SelectedFontColor = (UInt32)__StackedCellFontColor;
				_cell_Bold = _isClusterBold;
			}
			// Full-cell delta style takes the delta scheme whole, including the delta-only bold
			// flag.
			if (cell_colorstyle == Footprint_Types.cell_background.delta_full_cell)
			{
				_cell_SelectedBGColor = (UInt32)__DeltaCellBGColor;
				_cell_SelectedFontColor = (UInt32)__DeltaCellFontColor;
				_cell_Bold = _isDeltaBold;
			}
			// The ask cell is graded by the ask total alone, over 0..max(ask top, bid top), so ask
			// and bid cells share one scale. The font comes from the delta scheme, and the cell is
			// bold if either scheme is.
			if (cell_colorstyle == Footprint_Types.cell_background.ask_full_cell)
			{
				_cell_SelectedBGColor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundDeltaPColor, (UInt32)Workspace.BackgroundDeltaPMaxColor, 0, Math.Max(_tmp_TopValueAsk, _tmp_TopValueBid), (int)_AskCumulate);
				_cell_SelectedFontColor = (UInt32)__DeltaCellFontColor;
				if (_isDeltaBold || _isClusterBold) { _cell_Bold = true; }
			}
			// Mirror of the ask case using the bid total and the negative palette.
			if (cell_colorstyle == Footprint_Types.cell_background.bid_full_cell)
			{
				_cell_SelectedBGColor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundDeltaNColor, (UInt32)Workspace.BackgroundDeltaNMaxColor, 0, Math.Max(_tmp_TopValueAsk, _tmp_TopValueBid), (int)_BidCumulate);
				_cell_SelectedFontColor = (UInt32)__DeltaCellFontColor;
				if (_isDeltaBold || _isClusterBold) { _cell_Bold = true; }
			}
			// Overrides background and font colour but not boldness. Later blocks that recompute
			// the background repeat this override.
			if (_cell_is_currentprice)
			{
				_cell_SelectedBGColor = (UInt32)Workspace.Background_CurrentPrice;
				_cell_SelectedFontColor = (UInt32)Workspace.FontColor_CurrentPrice;
			}
			// Profile backgrounds are graded from 0 rather than from the minor threshold, so
			// low-volume rows still get a tint. The font stays that of the volume scheme.
			if (cell_colorstyle == Footprint_Types.cell_background.volume_profile_left || cell_colorstyle == Footprint_Types.cell_background.volume_profile_right)
			{
				UInt32 _no_top_profile_bgcolor;
				_no_top_profile_bgcolor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundVColor_Minor, (UInt32)Workspace.BackgroundVColor_Major, 0, _tmp_TopValueVolume, (int)_volume);
				_no_top_profile_bgcolor = ARGB(255, (byte)Color_GetR(_no_top_profile_bgcolor), (byte)Color_GetG(_no_top_profile_bgcolor), (byte)Color_GetB(_no_top_profile_bgcolor));
				// Above the top threshold the solid TopMajor background from the volume scheme is
				// used instead, with alpha forced to 255.
				if (_volume > _tmp_TopValueVolume) { _no_top_profile_bgcolor = ARGB(255, (byte)Color_GetR(__StackedCellBGColor), (byte)Color_GetG(__StackedCellBGColor), (byte)Color_GetB(__StackedCellBGColor)); }
				_cell_SelectedBGColor = (UInt32)_no_top_profile_bgcolor;
				// Must come after the background above is set, otherwise the profile colour would
				// replace the current-price colour.
				if (_cell_is_currentprice)
				{
					_cell_SelectedBGColor = (UInt32)Workspace.Background_CurrentPrice;
					_cell_SelectedFontColor = (UInt32)Workspace.FontColor_CurrentPrice;
				}
			}
			// Both palettes are computed over |delta| against the scaled threshold, and the sign
			// picks one. A delta of 0 uses the positive palette at its base colour.
			if (cell_colorstyle == Footprint_Types.cell_background.delta_profile_left || cell_colorstyle == Footprint_Types.cell_background.delta_profile_right)
			{
				UInt32 __negative_cell_BGcolor;
				UInt32 __positive_cell_BGcolor;
				__positive_cell_BGcolor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundDeltaPColor, (UInt32)Workspace.BackgroundDeltaPMaxColor, 0, _tmp_TopValueDelta, (int)Math.Abs(_delta));
				__negative_cell_BGcolor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundDeltaNColor, (UInt32)Workspace.BackgroundDeltaNMaxColor, 0, _tmp_TopValueDelta, (int)Math.Abs(_delta));
				_cell_SelectedBGColor = (UInt32)__positive_cell_BGcolor;
				// Negative delta switches to the negative palette. Font and bold come from the
				// delta scheme.
				if (_delta < 0) { _cell_SelectedBGColor = (UInt32)__negative_cell_BGcolor; }
				_cell_SelectedFontColor = (UInt32)__DeltaCellFontColor;
				_cell_Bold = _isDeltaBold;
				if (_cell_is_currentprice)
				{
					_cell_SelectedBGColor = (UInt32)Workspace.Background_CurrentPrice;
					_cell_SelectedFontColor = (UInt32)Workspace.FontColor_CurrentPrice;
				}
			}
			// Positive side: delta_positive and ask_profile styles, plus ask_or_bid styles when
			// ask ≥ bid. A tie counts as ask. Together with the strict < test in the next block,
			// exactly one of the two applies to ask_or_bid cells.
			if (cell_colorstyle == Footprint_Types.cell_background.delta_positive_left || cell_colorstyle == Footprint_Types.cell_background.delta_positive_right || cell_colorstyle == Footprint_Types.cell_background.ask_profile_left || (cell_colorstyle == Footprint_Types.cell_background.ask_profile_right) || (_AskCumulate >= _BidCumulate && (cell_colorstyle == Footprint_Types.cell_background.ask_or_bid_left || cell_colorstyle == Footprint_Types.cell_background.ask_or_bid_right || cell_colorstyle == Footprint_Types.cell_background.ask_or_bid_full_cell)))
			{
				// The background is graded by the ask total. Its upper bound is the scaled delta
				// threshold when Aggressive_Bid_Ask_Colors is on, otherwise the larger of the ask
				// and bid maxima. For example, with ask 300 and a bound of 600, the colour is
				// halfway along the positive gradient.
				_cell_SelectedBGColor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundDeltaPColor, (UInt32)Workspace.BackgroundDeltaPMaxColor, 0, (Aggressive_Bid_Ask_Colors == true ? _tmp_TopValueDelta : Math.Max(_tmp_TopValueAsk, _tmp_TopValueBid)), (int)_AskCumulate);
				// delta_positive styles take the delta font and bold. Other styles keep the font
				// already chosen and are bold if either scheme is.
				if (cell_colorstyle == Footprint_Types.cell_background.delta_positive_left || cell_colorstyle == Footprint_Types.cell_background.delta_positive_right)
				{
					_cell_SelectedFontColor = (UInt32)__DeltaCellFontColor;
					_cell_Bold = _isDeltaBold;
				}
				else
				{
					_cell_Bold = _isDeltaBold | _isClusterBold;
				}
				if (_cell_is_currentprice)
				{
					_cell_SelectedBGColor = (UInt32)Workspace.Background_CurrentPrice;
					_cell_SelectedFontColor = (UInt32)Workspace.FontColor_CurrentPrice;
				}
			}
			// Negative side, mirroring the positive block: the bid total on the negative palette,
			// for bid_profile and delta_negative styles and for ask_or_bid styles when bid is
			// larger.
			if (cell_colorstyle == Footprint_Types.cell_background.bid_profile_left || (cell_colorstyle == Footprint_Types.cell_background.bid_profile_right) || (cell_colorstyle == Footprint_Types.cell_background.delta_negative_left) || (cell_colorstyle == Footprint_Types.cell_background.delta_negative_right) || (_AskCumulate < _BidCumulate && (cell_colorstyle == Footprint_Types.cell_background.ask_or_bid_left || cell_colorstyle == Footprint_Types.cell_background.ask_or_bid_right || cell_colorstyle == Footprint_Types.cell_background.ask_or_bid_full_cell)))
			{
				_cell_SelectedBGColor = (UInt32)find_gradient_color((UInt32)Workspace.BackgroundDeltaNColor, (UInt32)Workspace.BackgroundDeltaNMaxColor, 0, (Aggressive_Bid_Ask_Colors == true ? _tmp_TopValueDelta : Math.Max(_tmp_TopValueAsk, _tmp_TopValueBid)), (int)_BidCumulate);
				if (cell_colorstyle == Footprint_Types.cell_background.delta_negative_left || cell_colorstyle == Footprint_Types.cell_background.delta_negative_right)
				{
					_cell_SelectedFontColor = (UInt32)__DeltaCellFontColor;
					_cell_Bold = _isDeltaBold;
				}
				else
				{
					_cell_Bold = _isDeltaBold | _isClusterBold;
				}
				if (_cell_is_currentprice)
				{
					_cell_SelectedBGColor = (UInt32)Workspace.Background_CurrentPrice;
					_cell_SelectedFontColor = (UInt32)Workspace.FontColor_CurrentPrice;
				}
			}
			// Only a not_used style gives a transparent background. The font colour is converted
			// in every case.
			if (cell_colorstyle != Footprint_Types.cell_background.not_used) { _cell_BGColor = Footprint_Types.ExtensionMethods.ToColor((UInt32)_cell_SelectedBGColor); } else { _cell_BGColor = System.Windows.Media.Colors.Transparent; }
			_cell_FontColor = Footprint_Types.ExtensionMethods.ToColor((UInt32)_cell_SelectedFontColor);
		}

		/// <summary>
		/// Works out the horizontal pixel span of a footprint cluster and splits it into up to
		/// three cells, leaving room for the candle according to Draw_Normal_Candle. _cell1_divider
		/// and _cell2_divider are fractions of the usable width. Cells beyond _cells, and every
		/// cell when _cells is outside 1..3, come out with zero edges and width.
		/// </summary>
		private void Get_Cell_Coords(DateTime _ClusterStart, DateTime _ClusterFinish, out float _x1_footprint, out float _x2_footprint, int _cells, out float _width_footprint, float _cell1_divider, float _cell2_divider, out float _cell1_x1, out float _cell1_x2, out float _cell2_x1, out float _cell2_x2, out float _cell3_x1, out float _cell3_x2, out float _cell1_width, out float _cell2_width, out float _cell3_width, Footprint_Types.candle_position Draw_Normal_Candle, NinjaTrader.Gui.Chart.ChartControl _chartControl)
		{
			float _barWidth;
			// The bar width is read from the ChartControl property rather than the _chartControl
			// parameter and rounded to whole pixels. It sizes every candle margin below.
			_barWidth = (float)Math.Round(ChartControl.Properties.ChartControl.BarWidth);
			_x1_footprint = _chartControl.GetXByTime(_ClusterStart);
			_x2_footprint = _chartControl.GetXByTime(_ClusterFinish);
			// When start and finish map to the same x, the span is rebuilt leftward from x2. Its
			// width is the pixel width of one more cluster duration after finish. If start equals
			// finish the duration is zero and nothing changes.
			if (_x1_footprint == _x2_footprint)
			{
				_x1_footprint = _x2_footprint - ((_chartControl.GetXByTime(_ClusterFinish + (_ClusterFinish - _ClusterStart)) - _chartControl.GetXByTime(_ClusterFinish)));
			}
			_cell1_x1 = (float)(0);
			_cell1_x2 = (float)(0);
			_cell2_x1 = (float)(0);
			_cell2_x2 = (float)(0);
			_cell3_x1 = (float)(0);
			_cell3_x2 = (float)(0);
			// Left: shifts the whole span right by its own width and pulls each end in by the bar
			// width plus 4 or 5 pixels. With x1=100, x2=160 and bar width 6, the result is x1=170
			// and x2=209.
			if (Draw_Normal_Candle == Footprint_Types.candle_position.Left)
			{
				float _abs;
				_abs = (float)Math.Abs(_x2_footprint - _x1_footprint);
				_x1_footprint = _x1_footprint + _abs + (float)(4) + _barWidth;
				_x2_footprint = _x2_footprint + _abs - (float)(5) - _barWidth;
				if (_x2_footprint < _x1_footprint) { _x1_footprint = _x2_footprint; };
			}
			// Only the left edge moves, by 5 plus the bar width. An inverted span collapses onto
			// x1.
			if (Draw_Normal_Candle == Footprint_Types.candle_position.No_Candle_But_Space)
			{
				_x1_footprint = _x1_footprint + ((float)(5) + _barWidth);
				_x2_footprint = _x2_footprint - (float)(0);
				if (_x2_footprint < _x1_footprint) { _x2_footprint = _x1_footprint; };
			}
			// Right, or an After_* position with too few cells to put the candle between them:
			// both ends are inset. With x1=100, x2=160 and bar width 6, this gives 111..150.
			if (Draw_Normal_Candle == Footprint_Types.candle_position.Right || (_cells == 1 && (Draw_Normal_Candle == Footprint_Types.candle_position.After_First_Cell || Draw_Normal_Candle == Footprint_Types.candle_position.After_Second_Cell)) || (_cells == 2 && Draw_Normal_Candle == Footprint_Types.candle_position.After_Second_Cell))
			{
				_x1_footprint = _x1_footprint + ((float)(5) + _barWidth);
				_x2_footprint = _x2_footprint - ((float)(4) + _barWidth);
				if (_x2_footprint < _x1_footprint) { _x2_footprint = _x1_footprint; };
			}
			// A candle between cells: only x1 moves, by 2 plus twice the bar width. The cells are
			// later laid out around x2, so the span keeps x2 as its reference point.
			if ((_cells == 3 && (Draw_Normal_Candle == Footprint_Types.candle_position.After_First_Cell || Draw_Normal_Candle == Footprint_Types.candle_position.After_Second_Cell)) || ((_cells == 2 && Draw_Normal_Candle == Footprint_Types.candle_position.After_First_Cell)))
			{
				_x1_footprint = (_x1_footprint + ((float)(2) + (_barWidth * 2)));
				if (_x2_footprint < _x1_footprint) { _x2_footprint = _x1_footprint; };
			}
			// Total width after the adjustments. Cells split it by the dividers unless the candle
			// gap layout below takes over.
			_width_footprint = Math.Abs(_x2_footprint - _x1_footprint);
			float _width_footprint_divided1;
			float _width_footprint_divided2;
			_width_footprint_divided1 = _width_footprint * _cell1_divider;
			_width_footprint_divided2 = _width_footprint * _cell2_divider;
			// A single cell fills the whole span. _cell1_divider has no effect here.
			if (_cells == 1)
			{
				_cell1_x1 = _x1_footprint;
				_cell1_x2 = _x2_footprint;
			}
			else if (_cells == 2)
			{
				_cell1_x1 = _x1_footprint;
				_cell1_x2 = (float)(_x1_footprint + _width_footprint_divided1);
				_cell2_x1 = (float)(_cell1_x2);
				_cell2_x2 = _x2_footprint;
				// The candle gap is centred on x2 and is 2·(2+bar width) wide. Cell 1 lies left of
				// it and cell 2 right of it, sharing the width less 4+2·bar width in proportion d1
				// and 1−d1. With x1=114, x2=160, bar width 6 and d1=0.5, the usable width is 30,
				// cell 1 is 137..152 and cell 2 is 168..183. At 12 pixels or less every edge
				// collapses to x2 and all widths are 0.
				if (Draw_Normal_Candle == Footprint_Types.candle_position.After_First_Cell)
				{
					_cell1_x2 = _x2_footprint; if (_width_footprint > 12f) { _cell1_x2 = (float)(_cell1_x2 - ((float)(2) + _barWidth)); };
					_cell1_x1 = (float)(_cell1_x2); if (_width_footprint > 12f) { _cell1_x1 = (float)(_cell1_x1 - ((_width_footprint - ((float)(4) + ((float)(2) * _barWidth))) * _cell1_divider)); };
					_cell2_x1 = (float)(_x2_footprint); if (_width_footprint > 12f) { _cell2_x1 = (float)(_cell2_x1 + ((float)(2) + _barWidth)); };
					_cell2_x2 = (float)(_cell2_x1); if (_width_footprint > 12f) { _cell2_x2 = (float)(_cell2_x2 + ((_width_footprint - ((float)(4) + ((float)(2) * _barWidth))) * ((float)(1) - _cell1_divider))); };
				}
			}
			else if (_cells == 3)
			{
				// Cell 3 takes whatever is left of the span after cells 1 and 2 take their divider
				// shares.
				_cell1_x1 = _x1_footprint;
				_cell1_x2 = (float)(_cell1_x1 + _width_footprint_divided1);
				_cell2_x1 = (float)(_cell1_x2);
				_cell2_x2 = (float)(_cell2_x1 + _width_footprint_divided2);
				_cell3_x1 = (float)(_cell2_x2);
				_cell3_x2 = _x2_footprint;
				// Gap after cell 1: cell 1 ends left of x2, and cells 2 and 3 follow right of the
				// gap with shares d2 and 1−d1−d2 of the usable width.
				if (Draw_Normal_Candle == Footprint_Types.candle_position.After_First_Cell)
				{
					_cell1_x2 = _x2_footprint; if (_width_footprint > 12f) { _cell1_x2 = (float)(_cell1_x2 - ((float)(2) + _barWidth)); };
					_cell1_x1 = (float)(_cell1_x2); if (_width_footprint > 12f) { _cell1_x1 = (float)(_cell1_x1 - ((_width_footprint - ((float)(4) + ((float)(2) * _barWidth))) * _cell1_divider)); };
					_cell2_x1 = (float)(_x2_footprint); if (_width_footprint > 12f) { _cell2_x1 = (float)(_cell2_x1 + ((float)(2) + _barWidth)); };
					_cell2_x2 = (float)(_cell2_x1); if (_width_footprint > 12f) { _cell2_x2 = (float)(_cell2_x2 + ((_width_footprint - ((float)(4) + ((float)(2) * _barWidth))) * _cell2_divider)); };
					_cell3_x1 = (float)(_cell2_x2);
					_cell3_x2 = (float)(_cell3_x1); if (_width_footprint > 12f) { _cell3_x2 = (float)(_cell3_x2 + ((_width_footprint - ((float)(4) + ((float)(2) * _barWidth))) * ((float)(1) - _cell1_divider - _cell2_divider))); };
				}
				// Gap after cell 2: cell 2 ends left of x2 and cell 1 sits to its left, while cell
				// 3 starts right of the gap with share 1−d1−d2. Cell 1's right edge is set from
				// cell 2's left edge, so cell 2 must be placed first.
				if (Draw_Normal_Candle == Footprint_Types.candle_position.After_Second_Cell)
				{
					_cell2_x2 = _x2_footprint; if (_width_footprint > 12f) { _cell2_x2 = (float)(_cell2_x2 - ((float)(2) + _barWidth)); };
					_cell2_x1 = (float)(_cell2_x2); if (_width_footprint > 12f) { _cell2_x1 = (float)(_cell2_x1 - ((_width_footprint - ((float)(4) + ((float)(2) * _barWidth))) * _cell2_divider)); };
					_cell3_x1 = (float)(_x2_footprint); if (_width_footprint > 12f) { _cell3_x1 = (float)(_cell3_x1 + ((float)(2) + _barWidth)); };
					_cell3_x2 = (float)(_cell3_x1); if (_width_footprint > 12f) { _cell3_x2 = (float)(_cell3_x2 + ((_width_footprint - ((float)(4) + ((float)(2) * _barWidth))) * ((float)(1) - _cell1_divider - _cell2_divider))); };
					_cell1_x2 = (float)(_cell2_x1);
					_cell1_x1 = (float)(_cell1_x2); if (_width_footprint > 12f) { _cell1_x1 = (float)(_cell1_x1 - ((_width_footprint - ((float)(4) + ((float)(2) * _barWidth))) * _cell1_divider)); };
				}
			}
			// Widths are signed right-minus-left. Cells that were never assigned stay at 0.
			_cell1_width = (float)(_cell1_x2 - _cell1_x1);
			_cell2_width = (float)(_cell2_x2 - _cell2_x1);
			_cell3_width = (float)(_cell3_x2 - _cell3_x1);
		}
	}
}
