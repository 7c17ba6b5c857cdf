/*
 * Builds, updates and tears down three WPF settings panels drawn over the footprint chart: the
 * value area and POC panel, a start panel with an access-status banner and two buttons, and the
 * unfinished-auctions panel. The start and unfinished panels are Canvas objects added hidden to
 * GUI_Canvas, and their borders, labels, check boxes and buttons are placed only through margins.
 * Check box and slider handlers copy the control state into the indicator's settings properties,
 * refresh dependent captions through the style methods, and call ForceRefresh so the chart
 * repaints with the new settings. Each destructor detaches its handlers, removes the children,
 * nulls the fields and then removes the panel canvas from GUI_Canvas.
 */
#region Using declarations
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO.Compression;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Diagnostics;
using SharpDX;
using System.Windows.Threading;
using NinjaTrader.Cbi;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.Http;
using System.Windows.Controls.Primitives;
using SharpDX.Mathematics.Interop;
using System.Windows.Media.TextFormatting;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public partial class EvraLorFootPrint : Indicator
	{
		/// <summary>
		/// Dismantles the value area and POC panel. Handlers are detached before the fields are
		/// nulled, because once a field is null its control can no longer be reached to
		/// unsubscribe.
		/// </summary>
		private void GUI_ValueAreaPOC_Indicators_Destructor()
		{
			// Any exception inside this block, for example a control field that is already null,
			// is swallowed and skips the rest of the block. The panel canvas below is still
			// removed and cleared either way.
			try
			{
				GUI_ValueAreaPOC_Activate.Checked -= Activate_Desactivate_ValueArea;
				GUI_ValueAreaPOC_Activate.Unchecked -= Activate_Desactivate_ValueArea;
				GUI_ValueAreaPOC_ProfileActivate.Checked -= Activate_Desactivate_ValueAreaProfile;
				GUI_ValueAreaPOC_ProfileActivate.Unchecked -= Activate_Desactivate_ValueAreaProfile;
				GUI_ValueAreaPOC_POCActivate.Checked -= Activate_Desactivate_POC;
				GUI_ValueAreaPOC_POCActivate.Unchecked -= Activate_Desactivate_POC;
				GUI_ValueAreaPOC_POCDoubleLineActivate.Checked -= Activate_Desactivate_POCDoubleLines;
				GUI_ValueAreaPOC_POCDoubleLineActivate.Unchecked -= Activate_Desactivate_POCDoubleLines;
				GUI_ValueAreaPOC_POCHighLightImbalanceActivate.Checked -= Activate_Desactivate_POCIMbalanceHighlight;
				GUI_ValueAreaPOC_POCHighLightImbalanceActivate.Unchecked -= Activate_Desactivate_POCIMbalanceHighlight;

				// Each child is taken off the panel canvas before its field is dropped, so the
				// canvas holds no reference to a control the indicator has forgotten.
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_SettingsBorder);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_Settings);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_Activate);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_Border);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_VAChart_Border);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_VAChart);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_VAProfile_Border);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_VAProfile);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_ProfileActivate);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_POC_Border);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_POC);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_POCActivate);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_POCBorder);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_POCDoubleLineActivate);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_POCHighLightImbalanceActivate);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_POCDoubleLine);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_POCHighLightImbalance);
				
				GUI_ValueAreaPOC_POC_Border = null;
				GUI_ValueAreaPOC_POC = null;
				GUI_ValueAreaPOC_POCActivate = null;
				GUI_ValueAreaPOC_POCBorder = null;
				GUI_ValueAreaPOC_POCDoubleLineActivate = null;
				GUI_ValueAreaPOC_POCHighLightImbalanceActivate = null;
				GUI_ValueAreaPOC_POCDoubleLine = null;
				GUI_ValueAreaPOC_POCHighLightImbalance = null;
				
				GUI_ValueAreaPOC_SettingsBorder = null;
				GUI_ValueAreaPOC_Settings = null;
				GUI_ValueAreaPOC_Activate = null;
				GUI_ValueAreaPOC_Border = null;
				GUI_ValueAreaPOC_VAChart_Border = null;
				GUI_ValueAreaPOC_VAChart = null;
				GUI_ValueAreaPOC_VAProfile_Border = null;
				GUI_ValueAreaPOC_VAProfile = null;
				GUI_ValueAreaPOC_ProfileActivate = null;

				// The slider and its text box are detached and removed after the other controls.
				// Their fields are not set to null in this method.
				GUI_ValueAreaPOC_TextBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
				GUI_ValueAreaPOCSlider.ValueChanged -= ValueAreaSlider_ValueChanged;
				GUI_ValueAreaPOC_TextBox.IsKeyboardFocusedChanged -= ValueAreaSlider_IsKeyboardFocusedChanged;
			
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOCSlider);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_Title);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_MinValue);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_MaxValue);
				GUI_ValueAreaPOC_Canvas.Children.Remove(GUI_ValueAreaPOC_TextBox);
			}
			catch { }
			
			// This runs outside the try, so the panel canvas is removed from the overlay and its
			// field cleared even when the teardown above failed partway.
			GUI_Canvas.Children.Remove(GUI_ValueAreaPOC_Canvas);
			GUI_ValueAreaPOC_Canvas = null;
		}
		
		/// <summary>
		/// Stores the POC check box state in ShowPOC and calls ValueAreaPOC_Style, because the
		/// double-line and imbalance-highlight options are enabled or greyed out according to this
		/// flag.
		/// </summary>
		private void Activate_Desactivate_POC(object sender, RoutedEventArgs e)
		{
			// IsChecked is a nullable bool, and .Value reads it directly. Checked and Unchecked
			// only report the true and false states.
			ShowPOC = GUI_ValueAreaPOC_POCActivate.IsChecked.Value;
			ValueAreaPOC_Style();
			ForceRefresh();
		}
		
		/// <summary>
		/// Sets only the double-line flag. Nothing in the panel depends on it, so no style update
		/// is needed before the repaint.
		/// </summary>
		private void Activate_Desactivate_POCDoubleLines(object sender, RoutedEventArgs e)
		{
			POC_DoubleLines = GUI_ValueAreaPOC_POCDoubleLineActivate.IsChecked.Value;
			ForceRefresh();
		}
		
		/// <summary>
		/// Sets only the imbalance-highlight-on-POC flag and repaints. No caption or enabled state
		/// depends on this flag.
		/// </summary>
		private void Activate_Desactivate_POCIMbalanceHighlight(object sender, RoutedEventArgs e)
		{
			Imbalance_Highlight_OnPOC = GUI_ValueAreaPOC_POCHighLightImbalanceActivate.IsChecked.Value;
			ForceRefresh();
		}
		
		/// <summary>
		/// Toggles VAH/VAL display on the footprint chart. ValueAreaPOC_Style rewrites the caption
		/// to match before the chart repaints.
		/// </summary>
		private void Activate_Desactivate_ValueArea(object sender, RoutedEventArgs e)
		{
			Show_VAH_VAL = GUI_ValueAreaPOC_Activate.IsChecked.Value;
			ValueAreaPOC_Style();
			ForceRefresh();
		}
		
		/// <summary>
		/// Toggles the value area on profile chart types. The same style pass updates the profile
		/// caption.
		/// </summary>
		private void Activate_Desactivate_ValueAreaProfile(object sender, RoutedEventArgs e)
		{
			MarketProfile_ValueArea = GUI_ValueAreaPOC_ProfileActivate.IsChecked.Value;
			ValueAreaPOC_Style();
			ForceRefresh();
		}
		
		/// <summary>
		/// Syncs the text box, ValueAreaPercent and the header caption with the slider. It then
		/// clears every candle's stored VAH/VAL prices, so none keeps a value area worked out with
		/// the old percentage.
		/// </summary>
		private void ValueAreaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Guards against events raised while the controls are not built or have already been
			// torn down.
			if(	GUI_ValueAreaPOC_TextBox != null && GUI_ValueAreaPOCSlider != null)
			{
				// The text shows the rounded value, but the setting below truncates. For 70.6 the
				// text first becomes "71" and ValueAreaPercent becomes 70.
				GUI_ValueAreaPOC_TextBox.Text = Math.Round(GUI_ValueAreaPOCSlider.Value, 0).ToString();
				ValueAreaPercent = (int)GUI_ValueAreaPOCSlider.Value;
				// Writing the truncated value back snaps the slider to a whole number. When this
				// changes the value, ValueChanged fires again; in the 70.6 example the nested call
				// rewrites the text to "70", and that call's own write of 70 changes nothing, so
				// the recursion stops.
				GUI_ValueAreaPOCSlider.Value = ValueAreaPercent;
				GUI_ValueAreaPOC_Settings.Content = "Value Area   [ " + ValueAreaPercent.ToString()+ " % ] ";
				// Iterates the whole CANDLES dictionary, so the cost of one slider move grows with
				// the number of candles held.
				foreach (KeyValuePair<DateTime, Candle> item in CANDLES)
				{
					item.Value.vah_price = 0;
					item.Value.val_price = 0;
				}
				ForceRefresh();
			}
		}
		
		/// <summary>
		/// Applies typed text only when the text box loses focus, so partial input is not pushed to
		/// the slider while the user is still typing.
		/// </summary>
		private void ValueAreaSlider_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if(!GUI_ValueAreaPOC_TextBox.IsKeyboardFocused)
			{
				double TXTValue = 0;
				string Txt = GUI_ValueAreaPOC_TextBox.Text;
				// Text that is not a whole number leaves TXTValue at 0, which the clamp below
				// lifts to the slider Minimum. For example "abc" becomes Minimum.
				try{TXTValue = Convert.ToInt32(Txt);}catch(Exception){}
				// Clamps to the slider's range, so "150" on a slider with Maximum 100 becomes 100.
				if(TXTValue < GUI_ValueAreaPOCSlider.Minimum)
					TXTValue = GUI_ValueAreaPOCSlider.Minimum;
				if(TXTValue > GUI_ValueAreaPOCSlider.Maximum)
					TXTValue = GUI_ValueAreaPOCSlider.Maximum;
					
				// Setting the slider raises ValueChanged when the value differs, and that handler
				// updates ValueAreaPercent, the caption and the candles.
				GUI_ValueAreaPOCSlider.Value = TXTValue;
				// Writes the clamped number back, so an invalid or out-of-range entry is replaced
				// by the value actually applied.
				if(sender is TextBox)
					((TextBox)sender).Text = TXTValue.ToString();
			}
		}
		
		/// <summary>
		/// Rewrites the panel captions and enabled states from Show_VAH_VAL,
		/// MarketProfile_ValueArea and ShowPOC. The early return makes it a no-op while the panel
		/// does not exist.
		/// </summary>
		private void ValueAreaPOC_Style()
		{
			if(GUI_ValueAreaPOC_VAChart == null)
				return;
			
			if(!Show_VAH_VAL)
				GUI_ValueAreaPOC_VAChart.Content = "Enable Value Area (VAH/VAL prices) on Footprint chart";
			else
				GUI_ValueAreaPOC_VAChart.Content = "Value Area (VAH/VAL) on Footprint chart is enabled";
			
			if(!MarketProfile_ValueArea)
				GUI_ValueAreaPOC_VAProfile.Content = "Enable Full Value Area on Profile Chart Types";
			else
				GUI_ValueAreaPOC_VAProfile.Content = "Value Area on Profile Chart Types is enabled";
			
			// The two POC sub-options, both their labels and their check boxes, can only be
			// changed while POC display is on.
			GUI_ValueAreaPOC_POCDoubleLine.IsEnabled =  ShowPOC;
			GUI_ValueAreaPOC_POCHighLightImbalance.IsEnabled =  ShowPOC;
			GUI_ValueAreaPOC_POCDoubleLineActivate.IsEnabled =  ShowPOC;
			GUI_ValueAreaPOC_POCHighLightImbalanceActivate.IsEnabled =  ShowPOC;
			
			// Greys the sub-option labels when POC is off and restores black text when it is on,
			// alongside the IsEnabled change above.
			if(!ShowPOC)
			{
				GUI_ValueAreaPOC_POCDoubleLine.Foreground = Brushes.Gray;
				GUI_ValueAreaPOC_POCHighLightImbalance.Foreground = Brushes.Gray;
				
				GUI_ValueAreaPOC_POC.Content = "Enable POC levels (Price of highest volume in candle)";
			}
			else
			{
				GUI_ValueAreaPOC_POCDoubleLine.Foreground = Brushes.Black;
				GUI_ValueAreaPOC_POCHighLightImbalance.Foreground = Brushes.Black;
				
				GUI_ValueAreaPOC_POC.Content = "POC levels (Price of highest volume in candle) are enabled";
			}
		}
		
		/// <summary>
		/// Builds the hidden start panel, which has a title band, a description box, an
		/// access-status banner, an instruction text and two buttons, all stacked by top margin
		/// inside a canvas offset 190 by 10.
		/// </summary>
		private void GUI_How_To_Start()
		{		
			// Inside a Canvas the alignment settings have no layout effect, and each child's
			// Margin alone sets its position relative to the canvas origin.
			GUI_HowToStart_Canvas = new System.Windows.Controls.Canvas()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Margin 						= new Thickness(190, 10,0,0),
				Visibility 					= Visibility.Hidden
			};
			GUI_Canvas.Children.Add(GUI_HowToStart_Canvas);
			
			// Title band from top 24 to 44. The label below starts at 22 so its text sits inside
			// this band.
			GUI_HowToUse_CommonSettingsBorder 		    	= new System.Windows.Controls.Border()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Background 					= new SolidColorBrush(System.Windows.Media.Color.FromRgb(80, 100, 142)),
				BorderBrush					= Brushes.Gray,
				BorderThickness				= new Thickness(1),
				Width						= 340,
				Height						= 20,
				Margin 						= new Thickness(0,24,0,0)
			};
			
			GUI_HowToUse_CommonSettings 				= new System.Windows.Controls.Label()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				HorizontalContentAlignment  = HorizontalAlignment.Center,
				VerticalAlignment 			= VerticalAlignment.Top,
				Content 					= "EvraLor #Footprint for NinjaTrader",
				FontSize					= 12,
				Width						= 340,
				Foreground 					= new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)),
				Margin 						= new Thickness(0,22,0,0),
				FontFamily					= new System.Windows.Media.FontFamily("Calibri, Arial")
			};

			// Description box of 340 by 80 from top 43, matching the 340 width of the title band.
			// The text block inside is inset 10 on the left, at top 50, with width 320.
			GUI_HowToUse_Common_Border 		    		= new System.Windows.Controls.Border()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Background 					= new SolidColorBrush(System.Windows.Media.Color.FromRgb(208, 208, 208)),
				BorderBrush					= Brushes.Gray,
				BorderThickness				= new Thickness(1),
				Width						= 320 + 20,
				Height						= 60 + 20,
				Margin 						= new Thickness(0,43,0,0)
			};
			
			GUI_HowToUse_Common_TextBlock 		    		= new System.Windows.Controls.TextBlock()
			{
				Width						= 320,
				Height						= 70,
				FontSize					= 12,
				Margin 						= new Thickness(10,50,0,0),
				Text						= "#Footprint indicator for NinjaTrader was designed for traders who want to gain a deeper insight of the trading activity using the power of real volumes data.\n#Footprint version 1.1, compiled in March, 2025",
				TextWrapping  				= TextWrapping.WrapWithOverflow,
				TextAlignment 				= TextAlignment.Justify
			};
			
			// Banner behind the access status, 36 high from top 130. The status text inside starts
			// at 138 and is 34 high.
			GUI_HowToUse_Common_AccessBorder 		    		= new System.Windows.Controls.Border()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Background 					= new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 127)),
				BorderBrush					= Brushes.Gray,
				BorderThickness				= new Thickness(1),
				Width						= 320 + 20,
				Height						= 34 + 2,
				Margin 						= new Thickness(0,130,0,0)
			};
			
			// Starts as an unknown-status placeholder. UpdateAuthorizationIcon is called at the
			// end of this method.
			GUI_HowToUse_Common_Access 		    		= new System.Windows.Controls.TextBlock()
			{
				Width						= 320,
				Height						= 34,
				Margin 						= new Thickness(10,138,0,0),
				Text						= "ACCESS STATUS UNKNOWN",
				TextAlignment 				= TextAlignment.Center,
				FontSize					= 18,
				FontFamily					= new System.Windows.Media.FontFamily("Arial"),
				Foreground 					= Brushes.White,
				FontWeight					= FontWeights.Bold				
			};
			
			GUI_HowToUse_Access_InstructionBorder 		    		= new System.Windows.Controls.Border()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Background 					= new SolidColorBrush(System.Windows.Media.Color.FromRgb(80, 100, 142)),
				BorderBrush					= Brushes.Gray,
				BorderThickness				= new Thickness(1),
				Width						= 340,
				Height						= 20,
				Margin 						= new Thickness(0,180,0,0)
			};
			
			// Instruction text 170 high from top 175, so it ends at 345, just above the buttons at
			// 350.
			GUI_HowToUse_Access_Instruction 		    	= new System.Windows.Controls.TextBlock()
			{
				Width						= 340,
				Height						= 170,
				Margin 						= new Thickness(0,175,0,0),
				Text						= "    To get guaranteed access, open EvraLor Manager, use the Change Account button and enter your EvraLor username and password. After that, click the Save button to make sure that the data was entered correctly and the subscription is active.\n\n    If you are not yet registered, you have to complete the registration procedure. If you do not have an active subscription, please fund your account and activate the appropriate subscription.",
				TextAlignment 				= TextAlignment.Justify,
				TextWrapping  				= TextWrapping.WrapWithOverflow,
				FontSize					= 12,
				Foreground 					= Brushes.White
			};

			// The two 150-wide buttons sit side by side on one row at top 350, at left offsets 0
			// and 190.
			GUI_HowToUse_Registration 						= new System.Windows.Controls.Button()
			{
				Width						= 150,
				Height						= 24,
				FontSize					= 11,
				Content 					= "Registration",
				Margin 						= new Thickness(0,350,0,0)
			};
			
			GUI_HowToUse_OpenAuthorizer 						= new System.Windows.Controls.Button()
			{
				Width						= 150,
				Height						= 24,
				FontSize					= 11,
				Content 					= "EvraLor Manager",
				Margin 						= new Thickness(190,350,0,0)
			};

			// Both click handlers are detached again in GUI_How_To_Start_Destructor.
			GUI_HowToUse_OpenAuthorizer.Click 					+= OpenAuthorizator;
			GUI_HowToUse_Registration.Click 					+= Registration_clicked;
			
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_CommonSettingsBorder);
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_CommonSettings);
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_Common_Border);
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_Common_TextBlock);
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_Common_AccessBorder);
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_Common_Access);
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_Access_Instruction);
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_Registration);
			GUI_HowToStart_Canvas.Children.Add(GUI_HowToUse_OpenAuthorizer);
			
			// Runs only after the status text block and the other controls have been created and
			// added to the canvas.
			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Dismantles the start panel in the same order as the other destructors: handlers first,
		/// then the children, then the fields, then the canvas itself.
		/// </summary>
		private void GUI_How_To_Start_Destructor()
		{	
			try
			{	
				GUI_HowToUse_OpenAuthorizer.Click 					-= OpenAuthorizator;
				GUI_HowToUse_Registration.Click 					-= Registration_clicked;
				
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_CommonSettingsBorder);
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_CommonSettings);
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_Common_Border);
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_Common_TextBlock);
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_Common_AccessBorder);
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_Common_Access);
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_Access_Instruction);
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_Registration);
				GUI_HowToStart_Canvas.Children.Remove(GUI_HowToUse_OpenAuthorizer);
				
				GUI_HowToUse_CommonSettingsBorder 					= null;
				GUI_HowToUse_CommonSettings 						= null;
				GUI_HowToUse_Common_Border 							= null;
				GUI_HowToUse_Common_TextBlock 						= null;
				GUI_HowToUse_Common_AccessBorder 					= null;
				GUI_HowToUse_Common_Access 							= null;
				GUI_HowToUse_Access_Instruction						= null;
				GUI_HowToUse_Registration 							= null;
				GUI_HowToUse_OpenAuthorizer 						= null;
			}
			catch { }
			
			GUI_Canvas.Children.Remove(GUI_HowToStart_Canvas);
			GUI_HowToStart_Canvas = null;
		}
		
		/// <summary>
		/// Opens a fixed registration web address. UseShellExecute makes the operating system open
		/// the address with its default handler instead of starting it as an executable file.
		/// </summary>
		private void Registration_clicked(object sender, EventArgs e)
		{
			ProcessStartInfo startInfo = null;
			string url = "https://portal.example/register";
			startInfo = new ProcessStartInfo(url);
			startInfo.UseShellExecute = true;
			startInfo.WindowStyle = ProcessWindowStyle.Normal;
			Process.Start(startInfo);
		}
		
		/// <summary>
		/// Builds the hidden unfinished-auctions panel: a header band holding a caption and an
		/// on/off check box, a body border, and two sliders with title, min, max and text-box
		/// parts.
		/// </summary>
		private void GUI_Unfinished_Indicators()
		{
			GUI_Unfinished_Canvas = new System.Windows.Controls.Canvas()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Margin 						= new Thickness(190, 10,0,0),
				Visibility 					= Visibility.Hidden
			};
			GUI_Canvas.Children.Add(GUI_Unfinished_Canvas);
			
			// Header band from top 113 to 133. The caption at left 20 and the check box at left 5
			// are placed on this band.
			GUI_Unfinished_SettingsBorder 		    		= new System.Windows.Controls.Border()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Background 					= new SolidColorBrush(System.Windows.Media.Color.FromRgb(112, 132, 190)),
				BorderBrush					= Brushes.Gray,
				BorderThickness				= new Thickness(1),
				Width						= 340,
				Height						= 20,
				Margin 						= new Thickness(0,113,0,0)
			};
			
			GUI_Unfinished_Settings 					= new System.Windows.Controls.Label()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Content 					= "Activate Unfinished Auctions",
				FontSize					= 12,
				MinWidth					= 128,
				Foreground 					= new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)),
				Margin 						= new Thickness(20,111,0,0),
				FontFamily					= new System.Windows.Media.FontFamily("Calibri, Arial")
			};
	
			GUI_Unfinished_Activate 								= new System.Windows.Controls.CheckBox()
			{
				Margin 						= new Thickness(5,113,0,0),
				Cursor 						= Cursors.Hand,
				BorderBrush 				= Brushes.Black,
				BorderThickness				= new Thickness(1)
			};
			// The initial state is set before the handlers are attached, so building the panel
			// does not fire Activate_Desactivate_Unfinished or trigger a repaint.
			GUI_Unfinished_Activate.IsChecked 						= Unfinished_Auctions;
			GUI_Unfinished_Activate.Checked 						+= Activate_Desactivate_Unfinished;
			GUI_Unfinished_Activate.Unchecked 						+= Activate_Desactivate_Unfinished;
			
			// Body border from top 132 to 235. The two slider rows are placed at 132 + 13 = 145
			// and 132 + 51 = 183, inside this area.
			GUI_Unfinished_Border 		    					= new System.Windows.Controls.Border()
			{
				HorizontalAlignment 		= HorizontalAlignment.Left,
				VerticalAlignment 			= VerticalAlignment.Top,
				Background 					= new SolidColorBrush(System.Windows.Media.Color.FromRgb(224, 224, 224)),
				BorderBrush					= Brushes.Gray,
				BorderThickness				= new Thickness(1),
				Width						= 340,
				Height						= 103,
				Margin 						= new Thickness(0,132,0,0)
			};
			
			GUI_Unfinished_Canvas.Children.Add(GUI_Unfinished_SettingsBorder);
			GUI_Unfinished_Canvas.Children.Add(GUI_Unfinished_Settings);
			GUI_Unfinished_Canvas.Children.Add(GUI_Unfinished_Activate);
			GUI_Unfinished_Canvas.Children.Add(GUI_Unfinished_Border);
			
			// DrawSlider is given the five control fields by ref, along with the canvas, the two
			// offsets, the bounds 1 and MaxImbalanceStrike, the current setting and a caption. The
			// subscriptions below rely on those fields having been assigned by this call.
			DrawSlider(ref GUI_UnfinishedMinorSlider, ref GUI_UnfinishedMinorSlider_Title, ref GUI_UnfinishedMinorSlider_MinValue, ref GUI_UnfinishedMinorSlider_MaxValue, ref GUI_UnfinishedMinorSlider_TextBox, ref GUI_Unfinished_Canvas, 0, 132 + 13, 1                        , MaxImbalanceStrike, Unfinished_Auction_Min_Minor_Value, "Minor Value");
			DrawSlider(ref GUI_UnfinishedMajorSlider, ref GUI_UnfinishedMajorSlider_Title, ref GUI_UnfinishedMajorSlider_MinValue, ref GUI_UnfinishedMajorSlider_MaxValue, ref GUI_UnfinishedMajorSlider_TextBox,ref GUI_Unfinished_Canvas, 0, 132 + 51, 1                        , MaxImbalanceStrike, Unfinished_Auction_Min_Major_Value, "Major Value");

			// Each slider gets its own ValueChanged handler and a focus handler on its text box,
			// so the minor and major values are tracked separately.
			GUI_UnfinishedMinorSlider.ValueChanged 						+= UnfinishedMinorSizeSlider_ValueChanged;				
			GUI_UnfinishedMinorSlider_TextBox.IsKeyboardFocusedChanged 	+= UnfinishedMinorSlider_IsKeyboardFocusedChanged;
			
			GUI_UnfinishedMajorSlider.ValueChanged 						+= UnfinishedMajorSizeSlider_ValueChanged;				
			GUI_UnfinishedMajorSlider_TextBox.IsKeyboardFocusedChanged 	+= UnfinishedMajorSlider_IsKeyboardFocusedChanged;
		}

		/// <summary>
		/// Dismantles the unfinished-auctions panel. If any step in the try throws, the remaining
		/// steps are skipped, but the canvas is still removed afterwards.
		/// </summary>
		private void GUI_Unfinished_Indicators_Destructor()
		{
			try
			{
				GUI_Unfinished_Activate.Checked 						-= Activate_Desactivate_Unfinished;
				GUI_Unfinished_Activate.Unchecked 						-= Activate_Desactivate_Unfinished;
				
				GUI_Unfinished_Canvas.Children.Remove(GUI_Unfinished_SettingsBorder);
				GUI_Unfinished_Canvas.Children.Remove(GUI_Unfinished_Settings);
				GUI_Unfinished_Canvas.Children.Remove(GUI_Unfinished_Activate);
				GUI_Unfinished_Canvas.Children.Remove(GUI_Unfinished_Border);
				
				GUI_Unfinished_SettingsBorder 				= null;
				GUI_Unfinished_Settings 					= null;
				GUI_Unfinished_Activate 					= null;
				GUI_Unfinished_Border 						= null;

				// The slider handlers are detached before the sliders are removed and nulled, in
				// the same order as the header controls above.
				GUI_UnfinishedMinorSlider_TextBox.PreviewKeyDown 			-= TextBox_PreviewKeyDown;
				GUI_UnfinishedMinorSlider.ValueChanged 						-= UnfinishedMinorSizeSlider_ValueChanged;				
				GUI_UnfinishedMinorSlider_TextBox.IsKeyboardFocusedChanged 	-= UnfinishedMinorSlider_IsKeyboardFocusedChanged;
				
				GUI_UnfinishedMajorSlider_TextBox.PreviewKeyDown 			-= TextBox_PreviewKeyDown;
				GUI_UnfinishedMajorSlider.ValueChanged 						-= UnfinishedMajorSizeSlider_ValueChanged;				
				GUI_UnfinishedMajorSlider_TextBox.IsKeyboardFocusedChanged 	-= UnfinishedMajorSlider_IsKeyboardFocusedChanged;

				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMinorSlider);
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMinorSlider_Title);
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMinorSlider_MinValue);
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMinorSlider_MaxValue);
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMinorSlider_TextBox);
				
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMajorSlider);
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMajorSlider_Title);
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMajorSlider_MinValue);
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMajorSlider_MaxValue);
				GUI_Unfinished_Canvas.Children.Remove(GUI_UnfinishedMajorSlider_TextBox);
				
				GUI_UnfinishedMinorSlider 									= null;
				GUI_UnfinishedMinorSlider_Title 							= null;
				GUI_UnfinishedMinorSlider_MinValue 							= null;
				GUI_UnfinishedMinorSlider_MaxValue 							= null;
				GUI_UnfinishedMinorSlider_TextBox 							= null;
				
				GUI_UnfinishedMajorSlider 									= null;
				GUI_UnfinishedMajorSlider_Title 							= null;
				GUI_UnfinishedMajorSlider_MinValue 							= null;
				GUI_UnfinishedMajorSlider_MaxValue 							= null;
				GUI_UnfinishedMajorSlider_TextBox 							= null;
			}
			catch { }
			
			// Runs even after a failed teardown, so the panel never stays attached to GUI_Canvas.
			GUI_Canvas.Children.Remove(GUI_Unfinished_Canvas);
			GUI_Unfinished_Canvas = null;
		}
		
		/// <summary>
		/// Stores the check box state in Unfinished_Auctions and runs Unfinished_Style before
		/// repainting, so the panel's appearance reflects the new flag when the chart redraws.
		/// </summary>
		private void Activate_Desactivate_Unfinished(object sender, RoutedEventArgs e)
		{
			Unfinished_Auctions = GUI_Unfinished_Activate.IsChecked.Value;
			Unfinished_Style();
			ForceRefresh();
		}
	}
}
