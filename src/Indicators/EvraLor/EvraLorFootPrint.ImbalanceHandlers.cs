/*
 * Connects the imbalance settings panel of a footprint indicator to the indicator's fields and
 * redraws the chart after every change. There are three slider and text box pairs: the imbalance
 * ratio, the alternative imbalance ratio and the alternative major value. Moving a slider writes
 * the rounded value to its text box and its field. Typing in a text box takes effect only when
 * focus leaves it: the text is parsed, clamped to the slider's range and assigned to the slider,
 * which raises ValueChanged to do the rest. Text boxes used as buttons switch AskBidMode,
 * ZeroSideMode and CalculateMode, and a DarkViolet border marks the active state for the style and
 * hover code.
 */
#region Using declarations
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.Data;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript.AddOns;
#endregion 

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        #region Methods

		/// <summary>
		/// Rounds the slider value to one decimal for both the text box and ImbalanceRatio, so 2.36
		/// shows as "2.4" and stores 2.4. It then recolours the alternative slider, because that
		/// warning depends on both ratios.
		/// </summary>
		private void RatioSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			// Any exception raised while updating the controls is caught and ignored, so the steps
			// after the failing one are skipped without an error.
			try {
				if (GUI_ImbalanceRatioSlider_TextBox != null && GUI_ImbalanceRatioSlider != null)
				{
					double CurrentValue = GUI_ImbalanceRatioSlider.Value;
					GUI_ImbalanceRatioSlider_TextBox.Text = Math.Round(CurrentValue, 1).ToString("0.0");
					ImbalanceRatio = Math.Round(CurrentValue, 1);

					// The section header repeats the current ratio, for example "Imbalance[ k 2.4
					// ]".
					GUI_Imbalance_ImgSettings.Content = ("Imbalance[ k " + ImbalanceRatio.ToString("0.0") + " ]");

					if (Alternative_Imbalance == true && GUI_Alternative_ImbalanceRatioSlider != null)
					{
						// Red marks an alternative ratio below the main ratio while both imbalance
						// kinds are on. Otherwise the blue and black defaults are restored, so the
						// warning clears once the ratios are valid again.
						if (Alternative_ImbalanceRatio < ImbalanceRatio && Normal_Imbalance == true)
						{
							GUI_Alternative_ImbalanceRatioSlider.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
							GUI_Alternative_ImbalanceRatioSlider.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));

							GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
							GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
						}
						else
						{
							GUI_Alternative_ImbalanceRatioSlider.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
							GUI_Alternative_ImbalanceRatioSlider.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255));

							GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
							GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
						}
					}
					// Redraws the chart so the new ratio takes effect at once.
					ForceRefresh();
				}
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Commits the typed ratio when keyboard focus leaves the text box, not on each keystroke.
		/// </summary>
		private void RatioSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (!GUI_ImbalanceRatioSlider_TextBox.IsKeyboardFocused)
			{
				// If parsing fails, val stays 0 and is clamped up to the slider Minimum, so text
				// such as "abc" becomes the lowest allowed ratio.
				double val = 0;
				string str = GUI_ImbalanceRatioSlider_TextBox.Text;
				try {
					val = Math.Round(EvraLorTools.ToDouble(str), 1);
				}
				catch {}
				// Clamping keeps the value inside the slider's range; for example, "7.26" rounds
				// to 7.3 and would become 5 if Maximum were 5.
				if (val < GUI_ImbalanceRatioSlider.Minimum) { val = GUI_ImbalanceRatioSlider.Minimum; }
				if (val > GUI_ImbalanceRatioSlider.Maximum) { val = GUI_ImbalanceRatioSlider.Maximum; }
				// Assigning the slider raises RatioSlider_ValueChanged when the value differs, and
				// that handler updates ImbalanceRatio and the header.
				GUI_ImbalanceRatioSlider.Value = val;
				// Rewrites the text box with the normalised value, so "  3" becomes "3.0".
				if (sender is System.Windows.Controls.TextBox) { ((System.Windows.Controls.TextBox)sender).Text = val.ToString("0.0"); }
			}
		}

		/// <summary>
		/// Snaps the major-value slider to whole numbers. The long cast truncates, so a value of
		/// 3.7 first shows "4", then stores 3 and sets the slider to 3. That raises this handler
		/// again, which shows "3" and stops because the value no longer changes.
		/// </summary>
		private void Alternate_ImbalanceMajorSizeSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (GUI_Alternative_ImbalanceMajorSlider_TextBox != null && GUI_Alternative_ImbalanceMajorSlider != null)
			{
				GUI_Alternative_ImbalanceMajorSlider_TextBox.Text = Math.Round(GUI_Alternative_ImbalanceMajorSlider.Value, 0).ToString();
				Alternative_ImbalanceMajorValue = (long)GUI_Alternative_ImbalanceMajorSlider.Value;
				GUI_Alternative_ImbalanceMajorSlider.Value = Alternative_ImbalanceMajorValue;

				ForceRefresh();
			}
		}

		/// <summary>
		/// Commits the typed major value when focus leaves its text box.
		/// </summary>
		private void Alternate_ImbalanceMajorSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (!GUI_Alternative_ImbalanceMajorSlider_TextBox.IsKeyboardFocused)
			{
				double val = 0;
				string str = GUI_Alternative_ImbalanceMajorSlider_TextBox.Text;
				try {
					// Convert.ToInt32 accepts only whole numbers, so "2.5" or an empty box throws,
					// leaves val at 0 and ends at the slider Minimum after clamping.
					val = Convert.ToInt32(str);
				}
				catch {}
				if (val < GUI_Alternative_ImbalanceMajorSlider.Minimum) { val = GUI_Alternative_ImbalanceMajorSlider.Minimum; }
				if (val > GUI_Alternative_ImbalanceMajorSlider.Maximum) { val = GUI_Alternative_ImbalanceMajorSlider.Maximum; }
				GUI_Alternative_ImbalanceMajorSlider.Value = val;
				if (sender is System.Windows.Controls.TextBox) { ((System.Windows.Controls.TextBox)sender).Text = val.ToString(); }
			}
		}

		/// <summary>
		/// Mirrors RatioSlider_ValueChanged for the alternative ratio. It stores
		/// Alternative_ImbalanceRatio to one decimal and applies the same red-or-blue warning
		/// against ImbalanceRatio.
		/// </summary>
		private void Alternate_RatioSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			if (GUI_Alternative_ImbalanceRatioSlider_TextBox != null  && GUI_Alternative_ImbalanceRatioSlider != null)
			{
				double CurrentValue = GUI_Alternative_ImbalanceRatioSlider.Value;
				GUI_Alternative_ImbalanceRatioSlider_TextBox.Text = Math.Round(CurrentValue, 1).ToString("0.0");
				Alternative_ImbalanceRatio = Math.Round(CurrentValue, 1);

				GUI_AltImbalance_ImgSettings.Content = ("Alternative Imbalance[ k " + Alternative_ImbalanceRatio.ToString("0.0") + " ]");

				if (Alternative_Imbalance == true && GUI_Alternative_ImbalanceRatioSlider != null)
				{
					// Same rule as in the main handler: red only when both imbalance kinds are on
					// and the alternative ratio is the smaller one.
					if (Alternative_ImbalanceRatio < ImbalanceRatio && Normal_Imbalance == true)
					{
						GUI_Alternative_ImbalanceRatioSlider.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 119, 119));
						GUI_Alternative_ImbalanceRatioSlider.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
						GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
						GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
					}
					else
					{
						GUI_Alternative_ImbalanceRatioSlider.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255));
						GUI_Alternative_ImbalanceRatioSlider.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));
						GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
						GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));
					}
				}
				ForceRefresh();
			}
		}

		/// <summary>
		/// Commits the typed alternative ratio when focus leaves the text box, using the same
		/// parse, round and clamp steps as the main ratio.
		/// </summary>
		private void Alternate_RatioSlider_IsKeyboardFocusedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (!GUI_Alternative_ImbalanceRatioSlider_TextBox.IsKeyboardFocused)
			{
				double val = 0;
				string str = GUI_Alternative_ImbalanceRatioSlider_TextBox.Text;
				try {
					// A parse failure leaves val at 0, which the clamp below raises to Minimum.
					val = Math.Round(EvraLorTools.ToDouble(str), 1);
				}
				catch {}
				if (val < GUI_Alternative_ImbalanceRatioSlider.Minimum) { val = GUI_Alternative_ImbalanceRatioSlider.Minimum; }
				if (val > GUI_Alternative_ImbalanceRatioSlider.Maximum) { val = GUI_Alternative_ImbalanceRatioSlider.Maximum; }
				GUI_Alternative_ImbalanceRatioSlider.Value = val;
				if (sender is System.Windows.Controls.TextBox) { ((System.Windows.Controls.TextBox)sender).Text = val.ToString("0.0"); }
			}
		}

		/// <summary>
		/// Marks the event as handled and collapses any selection, so the text of a button-like
		/// text box cannot stay highlighted.
		/// </summary>
		private void DisableSelection(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			if (!((sender as System.Windows.Controls.TextBox).SelectionLength == 0)) { (sender as System.Windows.Controls.TextBox).SelectionLength = 0; }
		}

		/// <summary>
		/// Paints the ask:bid toggle as on, with a DarkViolet border, pink background and demi-bold
		/// text, or off, with a gray border, blue background and normal text. The border colour is
		/// what Imbalance_Button_MouseOut later reads back.
		/// </summary>
		private void Imbalance_AskBidRatio_Style()
		{
			if (AskBidMode == true)
			{
				GUI_Imbalance_AskBidMode.BorderBrush = System.Windows.Media.Brushes.DarkViolet;
				GUI_Imbalance_AskBidMode.Foreground = System.Windows.Media.Brushes.Black;
				GUI_Imbalance_AskBidMode.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 140, 140));
				GUI_Imbalance_AskBidMode.FontWeight = FontWeights.DemiBold;
				GUI_Imbalance_AskBidMode.Text = "Ask:Bid Ratio ON";
			}
			else
			{
				GUI_Imbalance_AskBidMode.BorderBrush = System.Windows.Media.Brushes.Gray;
				GUI_Imbalance_AskBidMode.Foreground = System.Windows.Media.Brushes.Black;
				GUI_Imbalance_AskBidMode.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 200, 240));
				GUI_Imbalance_AskBidMode.FontWeight = FontWeights.Normal;
				GUI_Imbalance_AskBidMode.Text = "Ask:Bid Ratio OFF";
			}
		}

		/// <summary>
		/// Same on/off styling as the ask:bid toggle, driven by ZeroSideMode.
		/// </summary>
		private void Imbalance_ZeroSide_Style()
		{
			if (ZeroSideMode == true)
			{
				GUI_Imbalance_ZeroSideMode.BorderBrush = System.Windows.Media.Brushes.DarkViolet;
				GUI_Imbalance_ZeroSideMode.Foreground = System.Windows.Media.Brushes.Black;
				GUI_Imbalance_ZeroSideMode.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 140, 140));
				GUI_Imbalance_ZeroSideMode.FontWeight = FontWeights.DemiBold;
				GUI_Imbalance_ZeroSideMode.Text = "Zero Size (x:0) ON";
			}
			else
			{
				GUI_Imbalance_ZeroSideMode.BorderBrush = System.Windows.Media.Brushes.Gray;
				GUI_Imbalance_ZeroSideMode.Foreground = System.Windows.Media.Brushes.Black;
				GUI_Imbalance_ZeroSideMode.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 200, 240));
				GUI_Imbalance_ZeroSideMode.FontWeight = FontWeights.Normal;
				GUI_Imbalance_ZeroSideMode.Text = "Zero Size (x:0) OFF";
			}
		}

		/// <summary>
		/// Styles the two calculation buttons as an exclusive pair: exactly one has the DarkViolet
		/// active look, chosen by CalculateMode.
		/// </summary>
		private void Imbalance_PriceMode_Style()
		{
			if (CalculateMode == true)
			{
				GUI_Imbalance_Ask_Equal_Bid.BorderBrush = System.Windows.Media.Brushes.DarkViolet;
				GUI_Imbalance_Ask_Equal_Bid.Foreground = System.Windows.Media.Brushes.Black;
				GUI_Imbalance_Ask_Equal_Bid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 140, 140));
				GUI_Imbalance_Ask_Equal_Bid.FontWeight = FontWeights.DemiBold;

				GUI_Imbalance_Ask_Above_Bid.BorderBrush = System.Windows.Media.Brushes.Gray; 
				GUI_Imbalance_Ask_Above_Bid.Foreground = System.Windows.Media.Brushes.Black;
				GUI_Imbalance_Ask_Above_Bid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 200, 240));
				GUI_Imbalance_Ask_Above_Bid.FontWeight = FontWeights.Normal;
			}
			else
			{
				GUI_Imbalance_Ask_Equal_Bid.BorderBrush = System.Windows.Media.Brushes.Gray;
				GUI_Imbalance_Ask_Equal_Bid.Foreground = System.Windows.Media.Brushes.Black;
				GUI_Imbalance_Ask_Equal_Bid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 200, 240));
				GUI_Imbalance_Ask_Equal_Bid.FontWeight = FontWeights.Normal;

				GUI_Imbalance_Ask_Above_Bid.BorderBrush = System.Windows.Media.Brushes.DarkViolet;
				GUI_Imbalance_Ask_Above_Bid.Foreground = System.Windows.Media.Brushes.Black;
				GUI_Imbalance_Ask_Above_Bid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 140, 140));
				GUI_Imbalance_Ask_Above_Bid.FontWeight = FontWeights.DemiBold;
			}
		}

		/// <summary>
		/// Flips the mode, restyles the button to match and redraws, so each click alternates ON
		/// and OFF.
		/// </summary>
		private void Imbalance_AskBidRatio_Click(Object Imbalance_Button, System.Windows.Input.MouseEventArgs e)
		{
			AskBidMode = !AskBidMode;
			Imbalance_AskBidRatio_Style();
			ForceRefresh();
		}

		/// <summary>
		/// Flips ZeroSideMode, restyles and redraws in the same order as the ask:bid toggle.
		/// </summary>
		private void Imbalance_ZeroSide_Click(Object Imbalance_Button, System.Windows.Input.MouseEventArgs e)
		{
			ZeroSideMode = !ZeroSideMode;
			Imbalance_ZeroSide_Style();
			ForceRefresh();
		}

		/// <summary>
		/// Sets, rather than toggles, CalculateMode to true, so clicking the already active button
		/// leaves it unchanged.
		/// </summary>
		private void Imbalance_AskEqualBid_Click(Object Imbalance_Button, System.Windows.Input.MouseEventArgs e)
		{
			CalculateMode = true;
			Imbalance_PriceMode_Style();
			ForceRefresh();
		}

		/// <summary>
		/// Selects the other calculation mode; together with Imbalance_AskEqualBid_Click this acts
		/// like a pair of radio buttons.
		/// </summary>
		private void Imbalance_AskAboveBid_Click(Object Imbalance_Button, System.Windows.Input.MouseEventArgs e)
		{
			CalculateMode = false;
			Imbalance_PriceMode_Style();
			ForceRefresh();
		}

		/// <summary>
		/// The sender is cast to TextBox, so this handler works only for text boxes. The hover
		/// colours replace the styled background until the pointer leaves.
		/// </summary>
		private void Imbalance_Button_MouseOver(System.Object Imbalance_Button, System.EventArgs e)
		{
			((System.Windows.Controls.TextBox)Imbalance_Button).Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 90, 90));
			((System.Windows.Controls.TextBox)Imbalance_Button).Foreground = System.Windows.Media.Brushes.White;
		}

		/// <summary>
		/// Restores the background from the border colour, because hovering overwrote it.
		/// </summary>
		private void Imbalance_Button_MouseOut(System.Object Imbalance_Button, System.EventArgs e)
		{
			// A DarkViolet border set by the style methods marks an active button, so it gets back
			// its pink background; any other border restores the inactive blue.
			if (((System.Windows.Controls.TextBox)Imbalance_Button).BorderBrush == System.Windows.Media.Brushes.DarkViolet)
			{
				((System.Windows.Controls.TextBox)Imbalance_Button).Foreground = System.Windows.Media.Brushes.Black;
				((System.Windows.Controls.TextBox)Imbalance_Button).Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 140, 140));
			}
			else
			{
				((System.Windows.Controls.TextBox)Imbalance_Button).Foreground = System.Windows.Media.Brushes.Black;
				((System.Windows.Controls.TextBox)Imbalance_Button).Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 200, 240));
			}
		}

		#endregion

    }
}
