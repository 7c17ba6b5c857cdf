/*
 * Builds, styles, syncs and tears down the WPF controls that set the footprint's imbalance
 * options: each option has a labelled slider with a min/max caption and a text box, plus
 * activation check boxes and mode buttons on GUI_Imbalance_Canvas. DrawSlider creates one slider
 * group and writes the new controls back through its ref parameters. The ValueChanged and
 * focus-lost handlers copy slider and text-box input into ImbalanceMajorValue and call
 * ForceRefresh. UpdateImbalanceSliders pushes property values back into the controls, and the two
 * style methods enable or grey out a group to match Normal_Imbalance or Alternative_Imbalance. The
 * destructor detaches the handlers, removes every control from the canvas, and nulls the fields.
 */
#region Using declarations
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Cbi;
using NinjaTrader.Code;
using System.Xml.Serialization;
using System.Windows.Media;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;


using System.Net.Http;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Interop;
using System.IO.Ports;
using System.Linq.Expressions;
#endregion

// This namespace holds Indicators in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using Brushes = SharpDX.Direct2D1.Brush;
    using Color = SharpDX.Color;
    using Rectangle = SharpDX.Rectangle;

    public partial class EvraLorFootPrint : Indicator
    {
        //*************
        #region function_Destructor
        //*************
        private void GUI_Imbalance_Indicators_Destructor()
        {
            // Every detach and removal for the main controls sits in one try whose catch swallows
            // every exception. If any step throws, for example because a field is already null,
            // the rest of the block is skipped. The canvas itself is still detached and nulled at
            // the end, because that step sits outside this try.
            try
            {
                // GUI_Imbalance_Common_Border Events
                GUI_Imbalance_AskBidMode.MouseEnter -= new System.Windows.Input.MouseEventHandler(Imbalance_Button_MouseOver);
                // Detaching works with a freshly built delegate because delegates compare equal
                // when they have the same target and method. Each hover handler is removed from
                // each of the four mode buttons.
                GUI_Imbalance_AskBidMode.MouseLeave -= new System.Windows.Input.MouseEventHandler(Imbalance_Button_MouseOut);

                GUI_Imbalance_ZeroSideMode.MouseEnter -= new System.Windows.Input.MouseEventHandler(Imbalance_Button_MouseOver);
                GUI_Imbalance_ZeroSideMode.MouseLeave -= new System.Windows.Input.MouseEventHandler(Imbalance_Button_MouseOut);

                GUI_Imbalance_Ask_Equal_Bid.MouseEnter -= new System.Windows.Input.MouseEventHandler(Imbalance_Button_MouseOver);
                GUI_Imbalance_Ask_Equal_Bid.MouseLeave -= new System.Windows.Input.MouseEventHandler(Imbalance_Button_MouseOut);

                GUI_Imbalance_Ask_Above_Bid.MouseEnter -= new System.Windows.Input.MouseEventHandler(Imbalance_Button_MouseOver);
                GUI_Imbalance_Ask_Above_Bid.MouseLeave -= new System.Windows.Input.MouseEventHandler(Imbalance_Button_MouseOut);

                // Click handlers hang on PreviewMouseLeftButtonDown, the tunnelling event, so they
                // run before the control's own click handling. They are detached here as well.
                GUI_Imbalance_AskBidMode.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(Imbalance_AskBidRatio_Click);
                GUI_Imbalance_ZeroSideMode.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(Imbalance_ZeroSide_Click);
                GUI_Imbalance_Ask_Equal_Bid.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(Imbalance_AskEqualBid_Click);
                GUI_Imbalance_Ask_Above_Bid.PreviewMouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(Imbalance_AskAboveBid_Click);
                // The same handler serves both Checked and Unchecked, so both subscriptions must
                // be removed.
                GUI_Imbalance_Lines.Checked -= new System.Windows.RoutedEventHandler(Change_Draw_Imbalance_Lines);
                GUI_Imbalance_Lines.Unchecked -= new System.Windows.RoutedEventHandler(Change_Draw_Imbalance_Lines);

                // DisableSelection is detached only from the two mode buttons, the only controls
                // in this method it is taken off.
                GUI_Imbalance_AskBidMode.SelectionChanged -= new System.Windows.RoutedEventHandler(this.DisableSelection);
                GUI_Imbalance_ZeroSideMode.SelectionChanged -= new System.Windows.RoutedEventHandler(this.DisableSelection);

                // GUI_Imbalance_ImbSettingsBorder Events
                GUI_Imbalance_Activate.Checked -= new System.Windows.RoutedEventHandler(Activate_Desactivate_Imbalance);
                GUI_Imbalance_Activate.Unchecked -= new System.Windows.RoutedEventHandler(Activate_Desactivate_Imbalance);

                // Remove in GUI_Imbalance_Canvas
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_Common_Border);
                // Each element is removed from the canvas before its field is nulled. Nulling
                // first would pass null to Remove and leave the element attached.
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_CommonSettingsBorder);
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_CommonSettings);
                GUI_Imbalance_Common_Border = null;
                GUI_Imbalance_CommonSettingsBorder = null;
                GUI_Imbalance_CommonSettings = null;

                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_AskBidMode);
                GUI_Imbalance_AskBidMode = null;
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_ZeroSideMode);
                GUI_Imbalance_ZeroSideMode = null;

                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_AskBidTitle);
                GUI_Imbalance_AskBidTitle = null;
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_Ask_Equal_Bid);
                GUI_Imbalance_Ask_Equal_Bid = null;
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_Ask_Above_Bid);
                GUI_Imbalance_Ask_Above_Bid = null;
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_CalculateModeTitle);
                GUI_Imbalance_CalculateModeTitle = null;

                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_ImbSettingsBorder);
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_ImgSettings);
                GUI_Imbalance_ImbSettingsBorder = null;
                GUI_Imbalance_ImgSettings = null;

                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_Activate);
                GUI_Imbalance_Activate = null;
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_Border);
                GUI_Imbalance_Border = null;



                // Remove GUI_ImbalanceMajorSlider
                GUI_ImbalanceMajorSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(TextBox_PreviewKeyDown);
                // Only slider value and text-box events are detached here. The controls are
                // removed from the canvas further down, after both slider groups have been
                // unhooked.
                GUI_ImbalanceMajorSlider.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(ImbalanceMajorSizeSlider_ValueChanged);
                GUI_ImbalanceMajorSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(ImbalanceMajorSlider_IsKeyboardFocusedChanged);

                // Remove GUI_ImbalanceRatioSlider
                GUI_ImbalanceRatioSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(TextBox_PreviewKeyDown);
                GUI_ImbalanceRatioSlider.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(RatioSlider_ValueChanged);
                GUI_ImbalanceRatioSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(RatioSlider_IsKeyboardFocusedChanged);

                // The major slider group is the five controls DrawSlider creates, and all five are
                // removed.
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceMajorSlider);
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceMajorSlider_Title);
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceMajorSlider_MinValue);
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceMajorSlider_MaxValue);
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceMajorSlider_TextBox);

                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceRatioSlider);
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceRatioSlider_Title);
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceRatioSlider_MinValue);
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceRatioSlider_MaxValue);
                GUI_Imbalance_Canvas.Children.Remove(GUI_ImbalanceRatioSlider_TextBox);
                // The fields are nulled only after every removal above has run. From then on,
                // UpdateImbalanceSliders, Imbalance_Style and
                // ImbalanceMajorSizeSlider_ValueChanged skip their work because of their null
                // checks.
                GUI_ImbalanceRatioSlider = null;
                GUI_ImbalanceRatioSlider_Title = null;
                GUI_ImbalanceRatioSlider_MinValue = null;
                GUI_ImbalanceRatioSlider_MaxValue = null;
                GUI_ImbalanceRatioSlider_TextBox = null;
                GUI_ImbalanceMajorSlider = null;
                GUI_ImbalanceMajorSlider_Title = null;
                GUI_ImbalanceMajorSlider_MinValue = null;
                GUI_ImbalanceMajorSlider_MaxValue = null;
                GUI_ImbalanceMajorSlider_TextBox = null;

                // Remove GUI_Alternative_ImbalanceMajorSlider
                try
                {
                    // The alternative slider group has its own try/catch. If any of its controls
                    // is null, the catch stops only this block, and the nulling and removal of the
                    // alternative settings controls below still run.
                    GUI_Alternative_ImbalanceMajorSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(TextBox_PreviewKeyDown);
                    GUI_Alternative_ImbalanceMajorSlider.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(Alternate_ImbalanceMajorSizeSlider_ValueChanged);
                    GUI_Alternative_ImbalanceMajorSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(Alternate_ImbalanceMajorSlider_IsKeyboardFocusedChanged);

                    // Remove GUI_Alternative_ImbalanceRatioSlider
                    GUI_Alternative_ImbalanceRatioSlider_TextBox.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(TextBox_PreviewKeyDown);
                    GUI_Alternative_ImbalanceRatioSlider.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(Alternate_RatioSlider_ValueChanged);
                    GUI_Alternative_ImbalanceRatioSlider_TextBox.IsKeyboardFocusedChanged -= new System.Windows.DependencyPropertyChangedEventHandler(Alternate_RatioSlider_IsKeyboardFocusedChanged);

                    GUI_AltImbalance_Activate.Checked -= new System.Windows.RoutedEventHandler(Activate_Desactivate_AltImbalance);
                    GUI_AltImbalance_Activate.Unchecked -= new System.Windows.RoutedEventHandler(Activate_Desactivate_AltImbalance);

                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceMajorSlider);
                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceMajorSlider_Title);
                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceMajorSlider_MinValue);
                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceMajorSlider_MaxValue);
                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceMajorSlider_TextBox);

                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceRatioSlider);
                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceRatioSlider_Title);
                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceRatioSlider_MinValue);
                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceRatioSlider_MaxValue);
                    GUI_Imbalance_Canvas.Children.Remove(GUI_Alternative_ImbalanceRatioSlider_TextBox);
                }
                catch { }
                // These assignments sit outside the inner try, so they run even when the detaching
                // above failed part way.
                GUI_Alternative_ImbalanceMajorSlider = null;
                GUI_Alternative_ImbalanceMajorSlider_Title = null;
                GUI_Alternative_ImbalanceMajorSlider_MinValue = null;
                GUI_Alternative_ImbalanceMajorSlider_MaxValue = null;
                GUI_Alternative_ImbalanceMajorSlider_TextBox = null;
                GUI_Alternative_ImbalanceRatioSlider = null;
                GUI_Alternative_ImbalanceRatioSlider_Title = null;
                GUI_Alternative_ImbalanceRatioSlider_MinValue = null;
                GUI_Alternative_ImbalanceRatioSlider_MaxValue = null;
                GUI_Alternative_ImbalanceRatioSlider_TextBox = null;

                // The alternative settings header, its image label, its activation check box and
                // its border are removed, and then their fields are nulled.
                GUI_Imbalance_Canvas.Children.Remove(GUI_AltImbalance_ImbSettingsBorder);
                GUI_Imbalance_Canvas.Children.Remove(GUI_AltImbalance_ImgSettings);
                GUI_Imbalance_Canvas.Children.Remove(GUI_AltImbalance_Activate);
                GUI_Imbalance_Canvas.Children.Remove(GUI_AltImbalance_Border);
                GUI_AltImbalance_ImbSettingsBorder = null;
                GUI_AltImbalance_ImgSettings = null;
                GUI_AltImbalance_Activate = null;
                GUI_AltImbalance_Border = null;

                // Remove Lines
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_LineObjects);
                GUI_Imbalance_LineObjects = null;
                GUI_Imbalance_Canvas.Children.Remove(GUI_Imbalance_Lines);
                GUI_Imbalance_Lines = null;

            }
            catch { }

            // This runs whether or not the try above threw, so the imbalance canvas is always
            // taken off the parent GUI_Canvas once execution reaches here.
            GUI_Canvas.Children.Remove(GUI_Imbalance_Canvas);
            GUI_Imbalance_Canvas = null;
        }
        #endregion function_Destructor
        //*************
        #region function_Common
        //*************
        private void UpdateImbalanceSliders()
        {
            // The method pushes current property values into the controls and is a no-op for a
            // group whose slider is null. The main group is updated whenever it exists. The
            // alternative group is updated only while Alternative_Imbalance is true.
            if (GUI_ImbalanceMajorSlider != null)
            {
                // Maximum is raised before Value is set. Otherwise WPF would clamp the new value
                // to the old maximum. For example, with an old Maximum of 100, a new
                // MaxImbalanceStrike of 200 and a value of 150, setting Value first would leave
                // 100.
                if (GUI_ImbalanceMajorSlider.Maximum != MaxImbalanceStrike)
                {
                    GUI_ImbalanceMajorSlider.Maximum = (double)MaxImbalanceStrike;
                }
                GUI_ImbalanceMajorSlider_MaxValue.Content = MaxImbalanceStrike.ToString();
                // Setting a different value raises the slider's ValueChanged. With
                // ImbalanceMajorSizeSlider_ValueChanged attached, that handler then writes the
                // text box and calls ForceRefresh.
                GUI_ImbalanceMajorSlider.Value = (double)ImbalanceMajorValue;
                // The text box is left alone while it has keyboard focus, so a number the user is
                // typing is not overwritten mid-edit.
                if (System.Windows.Input.Keyboard.FocusedElement != GUI_ImbalanceMajorSlider_TextBox)
                {
                    // Math.Round on a decimal uses banker's rounding by default, so 2.5 becomes 2
                    // and 3.5 becomes 4. The result is shown with no decimals.
                    GUI_ImbalanceMajorSlider_TextBox.Text = Math.Round((decimal)ImbalanceMajorValue, 0).ToString();
                }
            }

            // Only the main group is updated unconditionally. While Alternative_Imbalance is
            // false, the alternative controls keep whatever values they last showed.
            if (GUI_Alternative_ImbalanceMajorSlider != null && Alternative_Imbalance)
            {
                if (GUI_Alternative_ImbalanceMajorSlider.Maximum != MaxImbalanceStrike)
                {
                    GUI_Alternative_ImbalanceMajorSlider.Maximum = (double)MaxImbalanceStrike;
                }
                GUI_Alternative_ImbalanceMajorSlider_MaxValue.Content = MaxImbalanceStrike.ToString();
                GUI_Alternative_ImbalanceMajorSlider.Value = (double)Alternative_ImbalanceMajorValue;
                if (System.Windows.Input.Keyboard.FocusedElement != GUI_Alternative_ImbalanceMajorSlider_TextBox)
                {
                    GUI_Alternative_ImbalanceMajorSlider_TextBox.Text = Math.Round((decimal)Alternative_ImbalanceMajorValue, 0).ToString();
                }
            }

        }
        //*************
        private void Imbalance_Style()
        {
            bool isActivate = Normal_Imbalance;
            // Only the ratio slider is checked for null. The other nine controls and the header
            // label are assumed to exist whenever it does.
            if (GUI_ImbalanceRatioSlider == null) { return; }

            // Disabling all ten controls of both sliders stops input while Normal_Imbalance is
            // off. The grey foreground set below is the visible cue for that state.
            GUI_ImbalanceRatioSlider.IsEnabled = isActivate;
            GUI_ImbalanceRatioSlider_Title.IsEnabled = isActivate;
            GUI_ImbalanceRatioSlider_MinValue.IsEnabled = isActivate;
            GUI_ImbalanceRatioSlider_MaxValue.IsEnabled = isActivate;
            GUI_ImbalanceRatioSlider_TextBox.IsEnabled = isActivate;

            GUI_ImbalanceMajorSlider.IsEnabled = isActivate;
            GUI_ImbalanceMajorSlider_Title.IsEnabled = isActivate;
            GUI_ImbalanceMajorSlider_MinValue.IsEnabled = isActivate;
            GUI_ImbalanceMajorSlider_MaxValue.IsEnabled = isActivate;
            GUI_ImbalanceMajorSlider_TextBox.IsEnabled = isActivate;

            if (isActivate)
            {
                GUI_ImbalanceRatioSlider_MinValue.Foreground = System.Windows.Media.Brushes.Black;
                GUI_ImbalanceRatioSlider_MaxValue.Foreground = System.Windows.Media.Brushes.Black;
                GUI_ImbalanceRatioSlider_Title.Foreground = System.Windows.Media.Brushes.Black;
                GUI_ImbalanceMajorSlider_MinValue.Foreground = System.Windows.Media.Brushes.Black;
                GUI_ImbalanceMajorSlider_MaxValue.Foreground = System.Windows.Media.Brushes.Black;
                GUI_ImbalanceMajorSlider_Title.Foreground = System.Windows.Media.Brushes.Black;
                // The header shows the ratio with one decimal in the current culture, so
                // ImbalanceRatio 3 reads "Imbalance   [ k 3.0 ]". When inactive, the header
                // instead invites the user to activate.
                GUI_Imbalance_ImgSettings.Content = "Imbalance   [ k " + ImbalanceRatio.ToString("0.0") + " ]";
            }
            else
            {
                GUI_ImbalanceRatioSlider_MinValue.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_ImbalanceRatioSlider_MaxValue.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_ImbalanceRatioSlider_Title.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_ImbalanceMajorSlider_MinValue.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_ImbalanceMajorSlider_MaxValue.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_ImbalanceMajorSlider_Title.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_Imbalance_ImgSettings.Content = "Activate Imbalance";
            }

        }
        //*************
        private void AltImbalance_Style()
        {
            bool isActivate = Alternative_Imbalance;
            // The guard checks the alternative major slider, while the style method for the main
            // group checks the ratio slider. Both assume the rest of their group exists.
            if (GUI_Alternative_ImbalanceMajorSlider == null) { return; }

            GUI_Alternative_ImbalanceMajorSlider.IsEnabled = isActivate;
            GUI_Alternative_ImbalanceMajorSlider_Title.IsEnabled = isActivate;
            GUI_Alternative_ImbalanceMajorSlider_MinValue.IsEnabled = isActivate;
            GUI_Alternative_ImbalanceMajorSlider_MaxValue.IsEnabled = isActivate;
            GUI_Alternative_ImbalanceMajorSlider_TextBox.IsEnabled = isActivate;

            GUI_Alternative_ImbalanceRatioSlider.IsEnabled = isActivate;
            GUI_Alternative_ImbalanceRatioSlider_Title.IsEnabled = isActivate;
            GUI_Alternative_ImbalanceRatioSlider_MinValue.IsEnabled = isActivate;
            GUI_Alternative_ImbalanceRatioSlider_MaxValue.IsEnabled = isActivate;
            GUI_Alternative_ImbalanceRatioSlider_TextBox.IsEnabled = isActivate;

            if (isActivate)
            {
                GUI_Alternative_ImbalanceRatioSlider_MinValue.Foreground = System.Windows.Media.Brushes.Black;
                GUI_Alternative_ImbalanceRatioSlider_MaxValue.Foreground = System.Windows.Media.Brushes.Black;
                GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = System.Windows.Media.Brushes.Black;
                GUI_Alternative_ImbalanceMajorSlider_MinValue.Foreground = System.Windows.Media.Brushes.Black;
                GUI_Alternative_ImbalanceMajorSlider_MaxValue.Foreground = System.Windows.Media.Brushes.Black;
                GUI_Alternative_ImbalanceMajorSlider_Title.Foreground = System.Windows.Media.Brushes.Black;
                // Unlike the main style method, this one also recolours the ratio text box, so its
                // text turns black or grey together with the captions.
                GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = System.Windows.Media.Brushes.Black;
                // With Alternative_ImbalanceRatio 2.5 the header reads "Alternative Imbalance   [
                // k 2.5 ]".
                GUI_AltImbalance_ImgSettings.Content = "Alternative Imbalance   [ k " + Alternative_ImbalanceRatio.ToString("0.0") + " ]";
            }
            else
            {
                GUI_Alternative_ImbalanceRatioSlider_MinValue.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_Alternative_ImbalanceRatioSlider_MaxValue.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_Alternative_ImbalanceRatioSlider_Title.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_Alternative_ImbalanceMajorSlider_MinValue.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_Alternative_ImbalanceMajorSlider_MaxValue.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_Alternative_ImbalanceMajorSlider_Title.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_Alternative_ImbalanceRatioSlider_TextBox.Foreground = System.Windows.Media.Brushes.Gray;
                GUI_AltImbalance_ImgSettings.Content = "Activate Alternative Imbalance";
            }

        }
        //*************
        private void Activate_Desactivate_Imbalance(object sender, System.Windows.RoutedEventArgs e)
        {
            // The property is set before Imbalance_Style runs because that method reads
            // Normal_Imbalance. ForceRefresh then redraws the chart with the new setting. Casting
            // IsChecked to bool throws if the check box is ever in its indeterminate (null) state.
            Normal_Imbalance = (bool)GUI_Imbalance_Activate.IsChecked;
            Imbalance_Style();
            ForceRefresh();
        }
        //*************
        private void Activate_Desactivate_AltImbalance(object sender, System.Windows.RoutedEventArgs e)
        {
            // The same order applies here: store Alternative_Imbalance, restyle the alternative
            // group from it, then redraw.
            Alternative_Imbalance = (bool)GUI_AltImbalance_Activate.IsChecked;
            AltImbalance_Style();
            ForceRefresh();
        }
        //*************
        private void Change_Draw_Imbalance_Lines(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the flag changes and the chart is redrawn. No controls are restyled.
            Draw_Imbalance_Lines = (bool)GUI_Imbalance_Lines.IsChecked;
            ForceRefresh();
        }
        //*************
        private void DrawSlider(ref System.Windows.Controls.Slider GUI_Slider, ref System.Windows.Controls.Label GUI_SliderTitle, ref System.Windows.Controls.Label GUI_Slider_MinValue, ref System.Windows.Controls.Label GUI_Slider_MaxValue, ref System.Windows.Controls.TextBox GUI_Slider_TextBox, ref System.Windows.Controls.Canvas Canvas_To_Add, int x, int y, long MinSliderValue, long MaxSliderValue, long CurrentValue, string SliderTitle)
        {
            // The integer overload forwards with step 0. In the double overload that selects the
            // "0" display format for the captions and text box, and a SmallChange of 1. For
            // example, min 1 and max 500 are shown as "1" and "500" rather than "1.0" and "500.0".
            DrawSlider(ref GUI_Slider, ref GUI_SliderTitle, ref GUI_Slider_MinValue, ref GUI_Slider_MaxValue, ref GUI_Slider_TextBox, ref Canvas_To_Add, x, y, (double)MinSliderValue, (double)MaxSliderValue, (double)CurrentValue, SliderTitle, 0);
        }
        //*************
        private void DrawSlider(ref System.Windows.Controls.Slider GUI_Slider, ref System.Windows.Controls.Label GUI_SliderTitle, ref System.Windows.Controls.Label GUI_Slider_MinValue, ref System.Windows.Controls.Label GUI_Slider_MaxValue, ref System.Windows.Controls.TextBox GUI_Slider_TextBox, ref System.Windows.Controls.Canvas Canvas_To_Add, int x, int y, double MinSliderValue, double MaxSliderValue, double CurrentValue, string SliderTitle, double step = 1)
        {
            // Positions are offsets from (x, y): the title at x, the text box at x+87, the min
            // caption at x+126, and the 148-pixel slider from x+131 to x+279. The initial Value is
            // clamped into [MinSliderValue, MaxSliderValue], so a current value of 700 with a
            // range of 1 to 500 starts the slider at 500. Step 0 is replaced by a SmallChange of
            // 1.
            GUI_Slider = new System.Windows.Controls.Slider()
            {
                Margin = new Thickness(x + 131, y + 10, 0, 0),
                Width = 148,
                Height = 20,
                MaxHeight = 20,
                Minimum = MinSliderValue,
                Maximum = MaxSliderValue,
                Value = (CurrentValue < MinSliderValue) ? MinSliderValue : ((CurrentValue > MaxSliderValue) ? MaxSliderValue : CurrentValue),
                SmallChange = step == 0 ? 1 : step,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(85, 170, 255)),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255)),
            };
            // The title label sits 7 pixels below y, so it lines up with the slider track, which
            // sits 10 pixels below y.
            GUI_SliderTitle = new System.Windows.Controls.Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                FontSize = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),  // #FF222222
                FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                Content = SliderTitle,
                Margin = new Thickness(x, y + 7, 0, 0)
            };
            // The min caption sits 6 pixels above y, over the left end of the slider, in a 9-point
            // font.
            GUI_Slider_MinValue = new System.Windows.Controls.Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                FontSize = 9,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),  // #FF222222
                FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                Content = MinSliderValue.ToString(step == 0 ? "0" : "0.0"),
                Margin = new Thickness(126 + x, y - 6, 0, 0)
            };
            // The max caption's left edge moves left by 4 pixels per character, so it roughly ends
            // at the slider's right end. For example, "500" in integer mode is 3 characters,
            // giving x+273-12 = x+261.
            GUI_Slider_MaxValue = new System.Windows.Controls.Label()
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                FontSize = 9,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)),  // #FF222222
                FontFamily = new System.Windows.Media.FontFamily("Arial"),
                Content = MaxSliderValue.ToString(step == 0 ? "0" : "0.0"),
                Margin = new Thickness(273 + x - MaxSliderValue.ToString(step == 0 ? "0" : "0.0").Length * 4, y - 6, 0, 0)
            };
            // The text box starts with CurrentValue in the same format as the captions. It is 36
            // pixels wide and never wraps.
            GUI_Slider_TextBox = new System.Windows.Controls.TextBox()
            {
                Margin = new Thickness(87 + x, y + 9, 0, 0),
                TextWrapping = System.Windows.TextWrapping.NoWrap,
                Width = 36,
                Height = 21,
                FontSize = 10,
                VerticalContentAlignment = VerticalAlignment.Center,
                Text = CurrentValue.ToString(step == 0 ? "0" : "0.0")
            };
            // Only PreviewKeyDown is attached here. No ValueChanged or focus handler is attached
            // by this method.
            GUI_Slider_TextBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(TextBox_PreviewKeyDown);
            // All five controls go on the canvas passed in, so the caller's canvas becomes their
            // parent. The destructor removes them from GUI_Imbalance_Canvas.
            Canvas_To_Add.Children.Add(GUI_Slider);
            Canvas_To_Add.Children.Add(GUI_SliderTitle);
            Canvas_To_Add.Children.Add(GUI_Slider_MinValue);
            Canvas_To_Add.Children.Add(GUI_Slider_MaxValue);
            Canvas_To_Add.Children.Add(GUI_Slider_TextBox);
        }

        //*************
        // Imbalance_Sliders =======
        private void ImbalanceMajorSizeSlider_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The null check makes the handler do nothing once the destructor has nulled the
            // fields.
            if (GUI_ImbalanceMajorSlider_TextBox != null && GUI_ImbalanceMajorSlider != null)
            {
                // The text shows the rounded value, but the stored value below is truncated.
                // Math.Round on a double uses banker's rounding, so 2.5 shows as "2".
                GUI_ImbalanceMajorSlider_TextBox.Text = Math.Round(GUI_ImbalanceMajorSlider.Value, 0).ToString();
                // The cast to long truncates toward zero, so a slider position of 2.7 stores
                // ImbalanceMajorValue = 2.
                ImbalanceMajorValue = (long)GUI_ImbalanceMajorSlider.Value;
                // Writing the truncated value back snaps the slider to whole numbers. From 2.7
                // this re-raises ValueChanged with 2, and that nested call rewrites the text to
                // "2", replacing the "3" set above. Its own write-back of 2 causes no change, so
                // the nesting stops after one level.
                GUI_ImbalanceMajorSlider.Value = (double)ImbalanceMajorValue;
                // The chart is redrawn so footprint cells are re-evaluated against the new
                // ImbalanceMajorValue. After a snap, ForceRefresh runs once in the nested call and
                // again here.
                ForceRefresh();
            }
        }

        // ====================
        private void ImbalanceMajorSlider_IsKeyboardFocusedChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // Typed input is applied only when the text box loses keyboard focus. Gaining focus
            // does nothing.
            if (!GUI_ImbalanceMajorSlider_TextBox.IsKeyboardFocused)
            {
                double Value = 0;
                string Text = GUI_ImbalanceMajorSlider_TextBox.Text;
                // Convert.ToInt32 accepts only whole-number text. "12.5", "abc" or an empty box
                // throw, the catch keeps Value at 0, and the clamp below then lifts it to the
                // slider's Minimum.
                try { Value = Convert.ToInt32(Text); }
                catch { }
                // Clamping keeps the value inside the slider's range. For example, "9999" with a
                // Maximum of 500 becomes 500.
                if (Value < GUI_ImbalanceMajorSlider.Minimum) { Value = GUI_ImbalanceMajorSlider.Minimum; }
                if (Value > GUI_ImbalanceMajorSlider.Maximum) { Value = GUI_ImbalanceMajorSlider.Maximum; }
                // Setting the slider's value, when it differs, raises ValueChanged. That is how
                // typed input reaches ImbalanceMajorValue through
                // ImbalanceMajorSizeSlider_ValueChanged.
                GUI_ImbalanceMajorSlider.Value = (double)Value;
                // The clamped value is written back to the text box that raised the event, so
                // out-of-range or unparsable text is replaced by the value actually used.
                if (sender is System.Windows.Controls.TextBox) { ((System.Windows.Controls.TextBox)sender).Text = Value.ToString(); }
            }
        }
        //*************
        #endregion function_Common
        //*************

    }
}
