/*
 * Builds the imbalance page of the footprint indicator's on-chart settings panel and handles the
 * events of its unfinished-auction sliders. GUI_Imbalance_Indicators creates a hidden canvas
 * inside GUI_Canvas and stacks four sections on it by fixed top margins: common toggles, the main
 * imbalance block, the alternative imbalance block and a line-drawing option. Slider ValueChanged
 * handlers copy the slider value into the indicator's setting fields, rebuild the section header
 * text and call ForceRefresh. Keyboard-focus handlers commit typed text when focus leaves a
 * slider's text box by clamping it and pushing it into the slider, which then runs the
 * ValueChanged path. Unfinished_Style enables or greys the unfinished-auction controls from the
 * Unfinished_Auctions flag.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Xml.Schema;
using NinjaTrader;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Gui.SuperDom;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.NinjaScript.SuperDomColumns;
using NinjaTrader.NinjaScript.AddOns;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using System.Net.Http;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using FontFamily = System.Windows.Media.FontFamily;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
        #region GUI

        /// <summary>
        /// Shows the slider value rounded in the text box but stores it truncated by the int cast,
        /// then writes the whole number back into the slider. For a value of 4.6 the first pass
        /// shows "5" and stores 4. Setting the slider to 4.0 raises ValueChanged again, and that
        /// second pass shows "4" and stores 4. It then sets 4.0 again, which is no change and
        /// raises no event, so the re-entry stops after one extra pass.
        /// </summary>
        private void UnfinishedMinorSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skips the update while either control is still null. Without this check the text
            // assignment would throw if the event fires before both fields are assigned.
            if (GUI_UnfinishedMinorSlider_TextBox != null && GUI_UnfinishedMinorSlider != null)
            {
                GUI_UnfinishedMinorSlider_TextBox.Text = Math.Round(GUI_UnfinishedMinorSlider.Value, 0).ToString();
                Unfinished_Auction_Min_Minor_Value = (int)GUI_UnfinishedMinorSlider.Value;
                // Snaps the slider to the whole number just stored, so the slider, the text box
                // and Unfinished_Auction_Min_Minor_Value agree once the re-entrant pass described
                // above has run.
                GUI_UnfinishedMinorSlider.Value = (double)Unfinished_Auction_Min_Minor_Value;
                // The header is rebuilt from both fields, not just this slider's, so moving either
                // slider keeps the "minor x major" pair current. It matches the text that
                // Unfinished_Style writes when the feature is active.
                GUI_Unfinished_Settings.Content = "Unfinished Auctions [ " + Unfinished_Auction_Min_Minor_Value.ToString() + " x " + Unfinished_Auction_Min_Major_Value.ToString() + " ] ";
                // Asks the chart to redraw so the new unfinished-auction threshold shows at once
                // instead of on the next data update.
                ForceRefresh();
            }
        }

        /// <summary>
        /// IsKeyboardFocusedChanged fires both when the text box gains focus and when it loses it.
        /// Only the loss of focus commits the typed value, so the user can edit freely until they
        /// leave the box.
        /// </summary>
        private void UnfinishedMinorSlider_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!GUI_UnfinishedMinorSlider_TextBox.IsKeyboardFocused)
            {
                double value = 0; string sliderValue = GUI_UnfinishedMinorSlider_TextBox.Text;

                // Convert.ToInt32 throws on text that is not a whole number, such as "abc" or
                // "2.5". The empty catch leaves value at 0, which the clamp below then lifts to
                // the slider's Minimum when that is above 0.
                try { value = Convert.ToInt32(sliderValue); }
                catch {}

                // Keeps the typed number inside the slider's range. For example, with a range of 1
                // to 20, typing 50 becomes 20 and typing 0 becomes 1.
                if (value < GUI_UnfinishedMinorSlider.Minimum) { value = GUI_UnfinishedMinorSlider.Minimum; }
                if (value > GUI_UnfinishedMinorSlider.Maximum) { value = GUI_UnfinishedMinorSlider.Maximum; }

                // Setting Value raises ValueChanged when the number differs, and that handler is
                // what actually updates Unfinished_Auction_Min_Minor_Value and the header.
                GUI_UnfinishedMinorSlider.Value = value;

                // Rewrites the box with the clamped number. This matters when the slider already
                // held that number: ValueChanged then does not fire, and without this line
                // out-of-range or invalid text would stay visible.
                if (sender is TextBox) { ((TextBox)sender).Text = value.ToString(); }
            }
        }

        /// <summary>
        /// Same flow as the minor handler but stores into Unfinished_Auction_Min_Major_Value, with
        /// the same round-for-display, truncate-for-storage behaviour and one re-entrant pass when
        /// the value had a fraction.
        /// </summary>
        private void UnfinishedMajorSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (GUI_UnfinishedMajorSlider_TextBox != null && GUI_UnfinishedMajorSlider != null)
            {
                GUI_UnfinishedMajorSlider_TextBox.Text = Math.Round(GUI_UnfinishedMajorSlider.Value, 0).ToString();
                Unfinished_Auction_Min_Major_Value = (int)GUI_UnfinishedMajorSlider.Value;
                // Writing the truncated value back snaps the major slider to a whole number, so
                // the header below never shows a fractional threshold.
                GUI_UnfinishedMajorSlider.Value = (double)Unfinished_Auction_Min_Major_Value;
                GUI_Unfinished_Settings.Content = "Unfinished Auctions [ " + Unfinished_Auction_Min_Minor_Value.ToString() + " x " + Unfinished_Auction_Min_Major_Value.ToString() + " ] ";
                ForceRefresh();
            }
        }

        /// <summary>
        /// Commits the major slider's typed text when focus leaves it, using the same parse, clamp
        /// and write-back steps as the minor version.
        /// </summary>
        private void UnfinishedMajorSlider_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!GUI_UnfinishedMajorSlider_TextBox.IsKeyboardFocused)
            {
                double value = 0; string sliderValue = GUI_UnfinishedMajorSlider_TextBox.Text;

                // Invalid or fractional text makes the conversion throw, and value stays 0 before
                // clamping.
                try { value = Convert.ToInt32(sliderValue); }
                catch {}

                if (value < GUI_UnfinishedMajorSlider.Minimum) { value = GUI_UnfinishedMajorSlider.Minimum; }
                if (value > GUI_UnfinishedMajorSlider.Maximum) { value = GUI_UnfinishedMajorSlider.Maximum; }

                // The slider change routes through UnfinishedMajorSizeSlider_ValueChanged, which
                // stores the setting and refreshes the chart.
                GUI_UnfinishedMajorSlider.Value = value;

                if (sender is TextBox) { ((TextBox)sender).Text = value.ToString(); }
            }
        }

        /// <summary>
        /// Only GUI_UnfinishedMinorSlider is null-checked. The nine other unfinished controls are
        /// dereferenced inside the block, so they must always exist whenever the minor slider does.
        /// </summary>
        private void Unfinished_Style() // To change the relevant sliders styles
        {
            Boolean GUI_Activated = Unfinished_Auctions;

            if (GUI_UnfinishedMinorSlider != null)
            {
                GUI_UnfinishedMinorSlider.IsEnabled = GUI_Activated;
                GUI_UnfinishedMinorSlider_Title.IsEnabled = GUI_Activated;
                GUI_UnfinishedMinorSlider_MinValue.IsEnabled = GUI_Activated;
                GUI_UnfinishedMinorSlider_MaxValue.IsEnabled = GUI_Activated;
                GUI_UnfinishedMinorSlider_TextBox.IsEnabled = GUI_Activated;

                GUI_UnfinishedMajorSlider.IsEnabled = GUI_Activated;
                GUI_UnfinishedMajorSlider_Title.IsEnabled = GUI_Activated;
                GUI_UnfinishedMajorSlider_MinValue.IsEnabled = GUI_Activated;
                GUI_UnfinishedMajorSlider_MaxValue.IsEnabled = GUI_Activated;
                GUI_UnfinishedMajorSlider_TextBox.IsEnabled = GUI_Activated;

                // Active state shows the current thresholds in the section header. Inactive state
                // replaces them with an activation prompt, and the labels turn gray to match the
                // disabled controls.
                if (GUI_Activated)
                {
                    GUI_UnfinishedMinorSlider_MinValue.Foreground = Brushes.Black;
                    GUI_UnfinishedMinorSlider_MaxValue.Foreground = Brushes.Black;
                    GUI_UnfinishedMinorSlider_Title.Foreground = Brushes.Black;

                    GUI_UnfinishedMajorSlider_MinValue.Foreground = Brushes.Black;
                    GUI_UnfinishedMajorSlider_MaxValue.Foreground = Brushes.Black;
                    GUI_UnfinishedMajorSlider_Title.Foreground = Brushes.Black;

                    GUI_Unfinished_Settings.Content = "Unfinished Auctions [ " + Unfinished_Auction_Min_Minor_Value.ToString() + " x " + Unfinished_Auction_Min_Major_Value.ToString() + " ] ";
                }
                else
                {
                    GUI_UnfinishedMinorSlider_MinValue.Foreground = Brushes.Gray;
                    GUI_UnfinishedMinorSlider_MaxValue.Foreground = Brushes.Gray;
                    GUI_UnfinishedMinorSlider_Title.Foreground = Brushes.Gray;

                    GUI_UnfinishedMajorSlider_MinValue.Foreground = Brushes.Gray;
                    GUI_UnfinishedMajorSlider_MaxValue.Foreground = Brushes.Gray;
                    GUI_UnfinishedMajorSlider_Title.Foreground = Brushes.Gray;

                    GUI_Unfinished_Settings.Content = "Activate Unfinished Auctions";
                }
            }
        }

        /// <summary>
        /// Constructs the whole imbalance page on every call and stores each control in a field
        /// that the click, slider and checkbox handlers use later. Every position is an absolute
        /// top margin on the same canvas, so moving one section means shifting the margins of
        /// everything below it. Children added later are drawn above earlier ones.
        /// </summary>
        private void GUI_Imbalance_Indicators()
        {
            // The page starts hidden and only appears when its Visibility is changed. The left
            // margin of 190 offsets it inside GUI_Canvas.
            GUI_Imbalance_Canvas = new Canvas
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(190, 10, 0, 0),
                Visibility = Visibility.Hidden
            };

            // Attaching the page canvas to GUI_Canvas puts it in the panel's visual tree; the
            // controls added below appear only through this canvas.
            GUI_Canvas.Children.Add(GUI_Imbalance_Canvas);

            GUI_Imbalance_CommonSettingsBorder = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(80, 100, 142)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 20,
                Margin = new Thickness(0, 24, 0, 0)
            };

            GUI_Imbalance_CommonSettings = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Content = "Common Imbalance Settings",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                Margin = new Thickness(5, 22, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };

            GUI_Imbalance_Common_Border = new Border()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(208, 208, 208)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 62,
                Margin = new Thickness(0, 43, 0, 0)
            };

            // Add order sets stacking: the body border (top 43) goes in first, the header strip
            // (top 24, height 20, ending at 44) overlaps its top edge and is drawn over it, and
            // the header label sits on top of both.
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_Common_Border);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_CommonSettingsBorder);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_CommonSettings);

            GUI_Imbalance_AskBidTitle = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Content = "Imbalance Types",
                FontSize = 12,
                Width = 90,
                Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 50, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };

            // The read-only text boxes serve as toggle buttons. The caret is hidden, and the
            // handlers attached below react to hover, click and selection instead of text entry.
            GUI_Imbalance_AskBidMode = new TextBox
            {
                Text = "Ask:Bid Ratio ON",
                Background = new SolidColorBrush(Color.FromRgb(140, 200, 240)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Foreground = Brushes.Black,
                Cursor = Cursors.Hand,
                FontFamily = new FontFamily("Calibri, Arial"),
                FontSize = 11,
                Width = 110,
                Height = 20,
                IsReadOnly = true,
                IsReadOnlyCaretVisible = false,
                FontWeight = FontWeights.DemiBold,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(100, 52, 0, 0)
            };

            GUI_Imbalance_ZeroSideMode = new TextBox
            {
                Text = "Zero Size (x:0) OFF",
                Background = new SolidColorBrush(Color.FromRgb(140, 200, 240)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Foreground = Brushes.Black,
                Cursor = Cursors.Hand,
                FontFamily = new FontFamily("Calibri, Arial"),
                FontSize = 11,
                Width = 110,
                Height = 20,
                IsReadOnly = true,
                IsReadOnlyCaretVisible = false,
                FontWeight = FontWeights.Normal,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(224, 52, 0, 0)
            };

            // All four toggle boxes share the same hover handlers, so the hover look is defined in
            // one place.
            GUI_Imbalance_AskBidMode.MouseEnter += Imbalance_Button_MouseOver;
            GUI_Imbalance_AskBidMode.MouseLeave += Imbalance_Button_MouseOut;
            GUI_Imbalance_ZeroSideMode.MouseEnter += Imbalance_Button_MouseOver;
            GUI_Imbalance_ZeroSideMode.MouseLeave += Imbalance_Button_MouseOut;

            // The Preview (tunneling) event reaches the handler before the TextBox processes the
            // click itself. A plain MouseLeftButtonDown would normally be handled by the TextBox
            // first and not reach this code.
            GUI_Imbalance_AskBidMode.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Imbalance_AskBidRatio_Click);
            GUI_Imbalance_ZeroSideMode.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Imbalance_ZeroSide_Click);

            // Text selection changes in the toggle boxes are routed to DisableSelection.
            GUI_Imbalance_AskBidMode.SelectionChanged += new RoutedEventHandler(DisableSelection);
            GUI_Imbalance_ZeroSideMode.SelectionChanged += new RoutedEventHandler(DisableSelection);

            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_AskBidTitle);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_AskBidMode);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_ZeroSideMode);

            GUI_Imbalance_CalculateModeTitle = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Content = "Price Mode",
                FontSize = 12,
                Width = 90,
                Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 76, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };

            // Price-mode pair laid out like the imbalance-type pair above: same size, same 100 and
            // 224 left offsets, one row lower at top 78.
            GUI_Imbalance_Ask_Equal_Bid = new TextBox
            {
                Text = "Price Ask = Bid",
                Background = new SolidColorBrush(Color.FromRgb(140, 200, 240)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Foreground = Brushes.Black,
                Cursor = Cursors.Hand,
                FontFamily = new FontFamily("Calibri, Arial"),
                FontSize = 11,
                Width = 110,
                Height = 20,
                IsReadOnly = true,
                IsReadOnlyCaretVisible = false,
                FontWeight = FontWeights.DemiBold,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(100, 78, 0, 0)
            };

            GUI_Imbalance_Ask_Above_Bid = new TextBox
            {
                Text = "Price Ask > Bid",
                Background = new SolidColorBrush(Color.FromRgb(140, 200, 240)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Foreground = Brushes.Black,
                Cursor = Cursors.Hand,
                FontFamily = new FontFamily("Calibri, Arial"),
                FontSize = 11,
                Width = 110,
                Height = 20,
                IsReadOnly = true,
                IsReadOnlyCaretVisible = false,
                FontWeight = FontWeights.Normal,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(224, 78, 0, 0)
            };

            GUI_Imbalance_Ask_Equal_Bid.MouseEnter += Imbalance_Button_MouseOver;
            GUI_Imbalance_Ask_Equal_Bid.MouseLeave += Imbalance_Button_MouseOut;
            GUI_Imbalance_Ask_Above_Bid.MouseEnter += Imbalance_Button_MouseOver;
            GUI_Imbalance_Ask_Above_Bid.MouseLeave += Imbalance_Button_MouseOut;

            GUI_Imbalance_Ask_Equal_Bid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Imbalance_AskEqualBid_Click);
            GUI_Imbalance_Ask_Above_Bid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Imbalance_AskAboveBid_Click);

            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_CalculateModeTitle);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_Ask_Equal_Bid);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_Ask_Above_Bid);

            // These style calls run only after all four toggle boxes have been constructed and
            // placed on the canvas.
            Imbalance_AskBidRatio_Style();
            Imbalance_ZeroSide_Style();
            Imbalance_PriceMode_Style();

            //-------------------

            GUI_Imbalance_ImbSettingsBorder = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(112, 132, 190)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 20,
                Margin = new Thickness(0, 118, 0, 0)
            };

            GUI_Imbalance_ImgSettings = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Content = "Activate Imbalance",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                Margin = new Thickness(20, 116, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };

            // Checkbox at left 5 with its label at left 20, both on the section header strip at
            // top 118.
            GUI_Imbalance_Activate = new CheckBox
            {
                Margin = new Thickness(5, 118, 0, 0),
                Cursor = Cursors.Hand,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };

            // IsChecked is set before the Checked and Unchecked handlers are attached. Loading the
            // saved Normal_Imbalance value therefore does not run Activate_Desactivate_Imbalance.
            GUI_Imbalance_Activate.IsChecked = Normal_Imbalance;
            GUI_Imbalance_Activate.Checked += new RoutedEventHandler(Activate_Desactivate_Imbalance);
            GUI_Imbalance_Activate.Unchecked += new RoutedEventHandler(Activate_Desactivate_Imbalance);

            GUI_Imbalance_Border = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(224, 224, 224)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 83,
                Margin = new Thickness(0, 137, 0, 0)
            };

            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_ImbSettingsBorder);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_ImgSettings);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_Activate);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_Border);

            // The slider and its four companion controls are passed by ref. The ValueChanged and
            // focus handlers are subscribed on these fields right after this call, so DrawSlider
            // must leave them filled. The major slider's lower bound is ImbalanceMinorValue, so it
            // cannot be set below the minor imbalance value.
            DrawSlider(ref GUI_ImbalanceMajorSlider, ref GUI_ImbalanceMajorSlider_Title, ref GUI_ImbalanceMajorSlider_MinValue, ref GUI_ImbalanceMajorSlider_MaxValue,
                ref GUI_ImbalanceMajorSlider_TextBox, ref GUI_Imbalance_Canvas, 0, 146, ImbalanceMinorValue, MaxImbalanceStrike, ImbalanceMajorValue, "Major value");

            // The ratio slider runs from MinimumRatio up to 10 and is the only one of the pair
            // given the extra 0.1 argument.
            DrawSlider(ref GUI_ImbalanceRatioSlider, ref GUI_ImbalanceRatioSlider_Title, ref GUI_ImbalanceRatioSlider_MinValue, ref GUI_ImbalanceRatioSlider_MaxValue,
                ref GUI_ImbalanceRatioSlider_TextBox, ref GUI_Imbalance_Canvas, 0, 178, MinimumRatio, 10, ImbalanceRatio, "Ratio", 0.1);

            // Handlers are attached after DrawSlider has set the initial value, so building the
            // slider does not trigger a settings write or a chart refresh.
            GUI_ImbalanceMajorSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ImbalanceMajorSizeSlider_ValueChanged);
            GUI_ImbalanceMajorSlider_TextBox.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(ImbalanceMajorSlider_IsKeyboardFocusedChanged);

            GUI_ImbalanceRatioSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(RatioSlider_ValueChanged);
            GUI_ImbalanceRatioSlider_TextBox.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(RatioSlider_IsKeyboardFocusedChanged);

            //---------

            // Alternative Imbalances

            GUI_AltImbalance_ImbSettingsBorder = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(112, 132, 190)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 20,
                Margin = new Thickness(0, 233, 0, 0)
            };

            GUI_AltImbalance_ImgSettings = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Content = "Activate Alternative Imbalance",
                FontSize = 12,
                MinWidth = 128,
                Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                Margin = new Thickness(20, 231, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };

            // The alternative section mirrors the main imbalance block, shifted down to a header
            // at 233 and a body at 252.
            GUI_AltImbalance_Activate = new CheckBox
            {
                Margin = new Thickness(5, 233, 0, 0),
                Cursor = Cursors.Hand,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };

            GUI_AltImbalance_Border = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Background = new SolidColorBrush(Color.FromRgb(224, 224, 224)),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Width = 340,
                Height = 85,
                Margin = new Thickness(0, 252, 0, 0)
            };

            // As with the main checkbox, the saved Alternative_Imbalance state is loaded before
            // the handlers are attached, so loading it calls no handler.
            GUI_AltImbalance_Activate.IsChecked = Alternative_Imbalance;
            GUI_AltImbalance_Activate.Checked += new RoutedEventHandler(Activate_Desactivate_AltImbalance);
            GUI_AltImbalance_Activate.Unchecked += new RoutedEventHandler(Activate_Desactivate_AltImbalance);

            GUI_Imbalance_Canvas.Children.Add(GUI_AltImbalance_ImbSettingsBorder);
            GUI_Imbalance_Canvas.Children.Add(GUI_AltImbalance_ImgSettings);
            GUI_Imbalance_Canvas.Children.Add(GUI_AltImbalance_Activate);
            GUI_Imbalance_Canvas.Children.Add(GUI_AltImbalance_Border);

            // The alternative major slider takes its lower bound from
            // Alternative_ImbalanceMinorValue and shares the MaxImbalanceStrike upper bound with
            // the main slider.
            DrawSlider(ref GUI_Alternative_ImbalanceMajorSlider, ref GUI_Alternative_ImbalanceMajorSlider_Title, ref GUI_Alternative_ImbalanceMajorSlider_MinValue, ref GUI_Alternative_ImbalanceMajorSlider_MaxValue,
                ref GUI_Alternative_ImbalanceMajorSlider_TextBox, ref GUI_Imbalance_Canvas, 0, 262, Alternative_ImbalanceMinorValue, MaxImbalanceStrike, Alternative_ImbalanceMajorValue, "Alt. Major");

            // The alternative ratio range goes up to 30, compared with 10 for the main ratio
            // slider.
            DrawSlider(ref GUI_Alternative_ImbalanceRatioSlider, ref GUI_Alternative_ImbalanceRatioSlider_Title, ref GUI_Alternative_ImbalanceRatioSlider_MinValue, ref GUI_Alternative_ImbalanceRatioSlider_MaxValue,
                ref GUI_Alternative_ImbalanceRatioSlider_TextBox, ref GUI_Imbalance_Canvas, 0, 293, MinimumRatio, 30, Alternative_ImbalanceRatio, "Alt. Ratio", 0.1);

            // These sliders use their own Alternate_ handlers, which keep their values separate
            // from the main imbalance settings.
            GUI_Alternative_ImbalanceMajorSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Alternate_ImbalanceMajorSizeSlider_ValueChanged);
            GUI_Alternative_ImbalanceMajorSlider_TextBox.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(Alternate_ImbalanceMajorSlider_IsKeyboardFocusedChanged);

            GUI_Alternative_ImbalanceRatioSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Alternate_RatioSlider_ValueChanged);
            GUI_Alternative_ImbalanceRatioSlider_TextBox.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(Alternate_RatioSlider_IsKeyboardFocusedChanged);

            //---------

            // Draw Imbalance using lines instead of squares //

            GUI_Imbalance_LineObjects = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Content = "Draw Imbalance using double width of lines",
                FontSize = 12,
                Width = 250,
                Foreground = new SolidColorBrush(Color.FromRgb(224, 224, 224)),
                Margin = new Thickness(20, 350, 0, 0),
                FontFamily = new FontFamily("Calibri, Arial")
            };

            // This checkbox sits below the last bordered section, which ends at 337. Its tooltip
            // is joined from string literals, and the trailing empty strings add nothing.
            GUI_Imbalance_Lines = new CheckBox
            {
                Margin = new Thickness(5, 352, 0, 0),
                ToolTip =
                "Instead of drawing large square uses two lines of the bar width to draw imbalance." +
                "\nPotentially will allow better identification of price levels levels." +
                "" +
                "",
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };

            // The same load-then-subscribe order applies: Draw_Imbalance_Lines is shown without
            // calling Change_Draw_Imbalance_Lines.
            GUI_Imbalance_Lines.IsChecked = Draw_Imbalance_Lines;
            GUI_Imbalance_Lines.Checked += new RoutedEventHandler(Change_Draw_Imbalance_Lines);
            GUI_Imbalance_Lines.Unchecked += new RoutedEventHandler(Change_Draw_Imbalance_Lines);

            // These two are added last, so they are drawn above every earlier child of the page
            // canvas.
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_LineObjects);
            GUI_Imbalance_Canvas.Children.Add(GUI_Imbalance_Lines);            
        }
        #endregion
    }
}
