/*
 * Handles the editing keys of a numeric text box in the indicator's panel, and redraws the panel's
 * icons and layout from the current state. The key handler marks every key press handled and
 * rebuilds the text by hand, so typing inserts only digit and period characters. Each
 * Update...Icon method returns at once when GUI is off. Otherwise it queues its work on the
 * chart's dispatcher, turning a base64 image string from EvraLorTools into a BitmapImage for its
 * icon. The authorization status read from Authorizer picks the status icon and also widens or
 * narrows the panel through alert_panel_width, which the arrow canvases and the countdown label
 * use for placement. The rest declares the user-facing parameters, with string twins that let the
 * Brush settings be saved.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using NinjaTrader.Core.FloatingPoint;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorImbalance : Indicator
    {
		/// <summary>
		/// Rebuilds the text box contents by hand for each key press. Backspace and Delete remove
		/// the selection or one character, Left and Right move the caret one step, and Return and
		/// Tab hand focus back to the chart panel. Any other key is mapped to a character, filtered
		/// down to digits and a period, and inserted at the caret.
		/// </summary>
		private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Marking the event handled keeps the TextBox from applying the key itself, so the
			// code below decides the whole result of each press.
			e.Handled=true;
			
			System.Windows.Controls.TextBox t=(System.Windows.Controls.TextBox)sender;
			string s=t.Text;
			
			
			#region KEY PROCESS BACK SPACE
			
			// Backspace trace: text "123" with the caret at 2 gives s1 "1" and s2 "3", so the text
			// becomes "13" and the caret moves to 1.
			if(e.Key.ToString()=="Back" && t.Text.Length>0)
			{
				// A selection is removed whole and the caret is put back where the selection
				// began.
				if(t.SelectedText!="")
				{
					int si=t.SelectionStart;
					
					t.Text=t.Text.Remove(t.SelectionStart,t.SelectionLength);
					t.SelectionStart=si;
				}
				else
				{
					int loc=t.SelectionStart;
						
					// With the caret at the start there is nothing to the left to delete.
					if(loc<=0) // reach start of the line
						return; // do nothing
						
					if(t.Text.Length>=loc)
					{	
						int l=t.Text.Length; // length of full string
							
						string s1=t.Text.Substring(0,loc-1);
						string s2=t.Text.Substring(loc,(l-loc));
							
						s=s1+s2;
						t.Text=s;
						t.SelectionStart=loc-1;
					}
				}
				return;
			}
			
			// Backspace on an empty box ends here, so it is never treated as a typed character
			// further down.
			if(e.Key.ToString()=="Back")
				return;
			
			#endregion
			
			#region KEY PROCESS DELETE
			
			if(e.Key.ToString()=="Delete" && t.Text.Length>0)
			{
				if(t.SelectedText!="")
				{
					int si=t.SelectionStart;
					
					t.Text=t.Text.Remove(t.SelectionStart,t.SelectionLength);
					t.SelectionStart=si;
				}
				else
				{
					int loc=t.SelectionStart;
						
					// With the caret at the end there is no character to its right to delete.
					if(loc>=t.Text.Length) // reach end of the line
						return; // do nothing

					// Delete trace: text "123" with the caret at 1 gives s1 "1" and s2 =
					// Substring(2) = "3", so the text becomes "13" and the caret stays at 1.
					string s1=t.Text.Substring(0,loc);
					string s2=t.Text.Substring(s1.Length+1);
					s=s1+s2;
					t.Text=s;
					t.SelectionStart=loc;

				}
				return;
			}
			
			// Delete on an empty box ends here for the same reason as Backspace above.
			if(e.Key.ToString()=="Delete")
				return;
			
			#endregion
			
			#region KEY PROCESS BY BLOCK
			
			// Caps Lock alone inserts nothing; its toggle state is read later when a letter is
			// typed.
			if(e.Key.ToString()=="Capital") // uppercase key
				return;
			
			// Left and Right only move the caret, kept between 0 and the text length; they do not
			// extend a selection.
			if(e.Key.ToString()=="Left")
			{
				if(t.SelectionStart>0)
					t.SelectionStart=t.SelectionStart-1;
				
				return;
			}

			if(e.Key.ToString()=="Right")
			{
				if(t.SelectionStart<t.Text.Length)
					t.SelectionStart=t.SelectionStart+1;
				
				return;
			}
			
			// Return or Tab ends editing by moving keyboard focus to the chart panel.
			if(e.Key==Key.Return || e.Key==Key.Tab)
			{
	            ChartPanel.Focus();
				return;				
			}
			
			#endregion
			#region Process string
			// loc1 is the insertion point; s3 and s4 hold the text to its left and to its right.
			int loc1=0;
			if(t.Text.Length>0)
				loc1=t.SelectionStart; // get cursor starting location
			
			string s3="";
			string s4="";
			
			// When the caret is at the end, s4 stays empty and s3 takes the whole text; with empty
			// text both stay empty.
			if(loc1<t.Text.Length)
			{ 	
				s3=t.Text.Substring(0,loc1);	// get only left side string
				s4=t.Text.Substring(s3.Length);	// get only right side string
			}
			else
			{	
				if(loc1!=0)
					s3=t.Text.Substring(0,loc1);
			}
			

			string neww="";
			
			// Single-character key names are letters. They keep their case here, but the filter
			// below discards them, so typing a letter leaves the text unchanged.
			if((Keyboard.IsKeyToggled(Key.Capital) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && e.Key.ToString().Length==1)	// check if uppercase is activated
			{
				neww=e.Key.ToString();
			}
			else if(e.Key.ToString().Length==1) // if string is only 1 character (like [s]tring)
			{
				neww=e.Key.ToString().ToLower();
			}
			else
			{
			// Top-row and keypad digit keys map to the same digit.
			if(e.Key==Key.D0) neww="0";
			if(e.Key==Key.D1) neww="1";
			if(e.Key==Key.D2) neww="2";
			if(e.Key==Key.D3) neww="3";
			if(e.Key==Key.D4) neww="4";
			if(e.Key==Key.D5) neww="5";
			if(e.Key==Key.D6) neww="6";
			if(e.Key==Key.D7) neww="7";
			if(e.Key==Key.D8) neww="8";
			if(e.Key==Key.D9) neww="9";
				
			if(e.Key==Key.NumPad0) neww="0";
			if(e.Key==Key.NumPad1) neww="1";
			if(e.Key==Key.NumPad2) neww="2";
			if(e.Key==Key.NumPad3) neww="3";
			if(e.Key==Key.NumPad4) neww="4";
			if(e.Key==Key.NumPad5) neww="5";
			if(e.Key==Key.NumPad6) neww="6";
			if(e.Key==Key.NumPad7) neww="7";
			if(e.Key==Key.NumPad8) neww="8";
			if(e.Key==Key.NumPad9) neww="9";
				
			// A period is accepted only when the caret is past the start, so the value cannot
			// begin with ".".
			if(e.Key==Key.OemPeriod && loc1>0) neww=".";
			}
			
			#endregion
			#region Filter Rules
			// Any result other than a digit or period becomes empty, which leaves the text
			// unchanged and the caret where it was.
			if(neww !="0" &&
				neww !="1" && neww !="2" && neww !="3" && neww !="4" && neww !="5" && neww !="6" && neww !="7" && neww !="8" && neww !="9" && neww !=".")
			{
				neww="";
			}
			#endregion
			
			
			// display processed text
			if(t.SelectionLength==0)
			{
				// Insert trace: text "12" with the caret at 1 and key D5 gives s3 "1" and s4 "2",
				// so the text becomes "152" and the caret moves to 2.
				s=s3+neww+s4;
				t.Text=s;	
			}
			else if(neww!="")
			{
				// With a selection, the typed character replaces the selected text. A filtered key
				// leaves the selected text in place and inserts nothing.
				t.Text=t.Text.Remove(t.SelectionStart,t.SelectionLength).Insert(t.SelectionStart,neww);
			}
			
			// reset cursor position
			if(neww!="")
			{
				// After a replaced selection the caret also lands just past the inserted
				// character, because loc1 was the selection start.
				t.SelectionStart=loc1+1;		// when string is correct
			}
			else
			{
				t.SelectionStart=loc1;			// when string is incorrect
			}
			
			
		}
	
/// <summary>
/// Opens the authorization window when one exists.
/// </summary>
private void OpenAuthorizator(object sender, RoutedEventArgs rea) {
	if(Authorizer!=null) Authorizer.Show();
}
		
/// <summary>
/// Queues an authorization check on the chart's dispatcher and then calls UpdateAuthorizationIcon.
/// Any exception thrown while queuing is caught and ignored.
/// </summary>
private void RefreshCurrentStatus(object sender, RoutedEventArgs rea) {
	try
	{
		if(ChartControl!=null) 	
			ChartControl.Dispatcher.InvokeAsync(new Action(delegate () {
				Authorizer.Authorisation();																
			}));
	}
	catch(Exception){
	}
				
	UpdateAuthorizationIcon();
}

/// <summary>
/// Same sequence as RefreshCurrentStatus, without the try/catch around the queued check.
/// </summary>
private async Task RefreshAuthorization() {
	if(ChartControl!=null) 	
		ChartControl.Dispatcher.InvokeAsync(new Action(delegate () {
			Authorizer.Authorisation();																
		}));		
		
	UpdateAuthorizationIcon();			
}

/// <summary>
/// Sets the down-arrow icon, using the disabled image while AdvancedGUI is on.
/// </summary>
private void UpdateArrowDownIcon() {
	if(!GUI)
		return;
			
	if(ChartControl!=null) 	
		ChartControl.Dispatcher.InvokeAsync(new Action(delegate () { 
		// Errors from decoding or from the WPF controls inside the queued work are caught and
		// ignored.
		try {
			// load image from string
			MemoryStream stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDown16()));

			if(AdvancedGUI)
				stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowDownDisabled16()));
			ArrowDown_Icon.Width = 16;
			ArrowDown_Icon.Height = 16;

			BitmapImage Qimage = new BitmapImage();
			Qimage.BeginInit();
			// OnLoad makes the BitmapImage read the whole stream during EndInit, so the image does
			// not depend on the stream afterwards.
			Qimage.CacheOption = BitmapCacheOption.OnLoad;
			Qimage.StreamSource = stream;
			Qimage.EndInit();																
			ArrowDown_Icon.Source = Qimage;														
		}
		catch { }}));
}

/// <summary>
/// Draws the up-arrow icon and drives the close countdown. While GUIClosing is set it shows an undo
/// icon and a "Cancel in N..." label and hides the other icons. Once the deadline has passed it
/// disposes the panel and turns GUI off.
/// </summary>
private void UpdateArrowUpIcon() {
	if(!GUI)
		return;
			
	if(ChartControl!=null) 	
		ChartControl.Dispatcher.InvokeAsync(new Action(delegate () { 
		try {
			// load image from string
			MemoryStream stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.ArrowUp16()));

			ArrowUp_Icon.Width = 16;
			ArrowUp_Icon.Height = 16;
					
			// Any earlier countdown label is removed first, so repeated calls do not stack labels
			// in the panel.
			if(Close_In_Time!=null) {
				GUI_Panel.Children.Remove(Close_In_Time);
				Close_In_Time=null;
			}
			
			if(GUIClosing) {
				stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.Undo16()));

				ArrowUp_Icon.Width = 16;
				ArrowUp_Icon.Height = 16;
					
				ArrowDown_Icon.Visibility = System.Windows.Visibility.Hidden;
				Alert_Icon.Visibility = System.Windows.Visibility.Hidden;
				Period_Amount.Visibility = System.Windows.Visibility.Hidden;
				ArrowUp_Icon.ToolTip = "Cancel";
				// Seconds is the seconds part of the remaining TimeSpan; it goes negative once
				// GUICloseTime is at least a full second in the past.
				int time = GUICloseTime.Subtract(DateTime.Now).Seconds;
				
				// The label sits to the right of the icons at 220 plus alert_panel_width, e.g. 275
				// while the status widening of 55 is in effect.
				Close_In_Time = new System.Windows.Controls.Label() { HorizontalAlignment= System.Windows.HorizontalAlignment.Left, VerticalAlignment= System.Windows.VerticalAlignment.Top, FontSize= 12, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34)), Margin= new Thickness((220 + alert_panel_width) , 0, 0, 0)};
				Close_In_Time.FontFamily= new System.Windows.Media.FontFamily("Calibri, Arial");
				Close_In_Time.Content=  "Cancel in "+time.ToString()+"...";
					
				System.Windows.Controls.Grid.SetColumn(Close_In_Time,4);
				GUI_Panel.Children.Add(Close_In_Time);
				
 			
				// After the deadline the countdown is cleared and the panel is torn down. GUI is
				// set false last, so later Update...Icon calls return early.
				if(time<0) {
					GUICloseTime=DateTime.MinValue;
					GUIClosing=false;
					DisposeGUI(); // run disposal
					GUI=false;
				}
								
			} else {
				if(Close_In_Time!=null) {
					GUI_Panel.Children.Remove(Close_In_Time);
					Close_In_Time=null;
				}
				// When not closing, this restores the normal tooltip and shows the icons that the
				// countdown hid.
				ArrowUp_Icon.ToolTip="Hide Panel";
				ArrowDown_Icon.Visibility = System.Windows.Visibility.Visible;
				Alert_Icon.Visibility = System.Windows.Visibility.Visible;
				Period_Amount.Visibility = System.Windows.Visibility.Visible;
			}
			BitmapImage Qimage = new BitmapImage();
			Qimage.BeginInit();
			Qimage.CacheOption = BitmapCacheOption.OnLoad;
			Qimage.StreamSource = stream;
			Qimage.EndInit();																
			ArrowUp_Icon.Source = Qimage;														
		
			} 
		catch { 
		}}));
}

/// <summary>
/// Shows the 24-pixel alert image with the tooltip "Alerts On" when Alert_Enabled is set, and
/// otherwise the 16-pixel no-alert image.
/// </summary>
private void UpdateAlertIcon() {
	if(!GUI)
		return;
			
	if(ChartControl!=null) 	
		ChartControl.Dispatcher.InvokeAsync(new Action(delegate () { 
			try {
				// load image from string
				MemoryStream stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconNoAlert24()));

				Alert_Icon.Width = 16;
				Alert_Icon.Height = 16;
				Alert_Icon.ToolTip = "Alerts Off";
				
				if(Alert_Enabled) {
					stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconAlert24()));
					Alert_Icon.Width = 24;
					Alert_Icon.Height = 24;
					Alert_Icon.ToolTip = "Alerts On";
				}

				BitmapImage Qimage = new BitmapImage();
				Qimage.BeginInit();
				Qimage.CacheOption = BitmapCacheOption.OnLoad;
				Qimage.StreamSource = stream;
				Qimage.EndInit();																
				Alert_Icon.Source = Qimage;														
			}
			catch { }}));
}

/// <summary>
/// Picks the status icon from Authorizer.GetAuthStatus() and resizes the panel to match. Status -1
/// gives red, 2 orange and 1 green. Any other value, including 0 when Authorizer is null, keeps
/// blue.
/// </summary>
private void UpdateAuthorizationIcon() {
	if(!GUI)
		return;


	if(ChartControl!=null) 	
		ChartControl.Dispatcher.InvokeAsync(new Action(delegate () { 
			try {
				
				int authStat = 0;
				if(Authorizer!=null) authStat = Authorizer.GetAuthStatus();
				
				// load image from string
				MemoryStream stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconBlue16()));
				
				switch(authStat) {
					case -1:
						stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconRed16()));
						break;
					case 2:
						stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconOrange16()));
						break;
					case 1:
						stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.IconGreen16()));
						break;
					default:
						break;
				}

				BitmapImage Qimage = new BitmapImage();
				Qimage.BeginInit();
				Qimage.CacheOption = BitmapCacheOption.OnLoad;
				Qimage.StreamSource = stream;
				Qimage.EndInit();																
				
				// The icon source and all layout changes need the panel; when it is null the
				// decoded image goes unused.
				if(GUI_Panel!=null) {
					// The bell image is removed from the panel on every status update.
					if(GUI_AlertBell_Image!=null) {
						GUI_Panel.Children.Remove(GUI_AlertBell_Image);
						GUI_AlertBell_Image=null;
					}
					
					Expiration_Icon.Source = Qimage;														
					// Status -1 shortens the title and adds an alert_panel_width of 55, e.g.
					// GUI_Panel 327 + 55 = 382. It also opens the refresh columns at 108 and 22.
					// The arrow canvases are placed 19 and 35 pixels in from the new right edge.
					if(authStat==-1) {
						GUI_Indicator_Name.Content = " | #Imbalance";

						alert_panel_width=55;
						GUI_Panel.Width=327+alert_panel_width;
						GUI_Border.Width=panel_width+alert_panel_width;
						ArrowUp_Canvas.Margin = new Thickness(panel_width+alert_panel_width-19,0,0,0);
						ArrowDown_Canvas.Margin = new Thickness(panel_width+alert_panel_width-35,0,0,0);
						if(GUI_AdvancedBorder!=null) {
							GUI_AdvancedBorder.Width=panel_width+alert_panel_width;
							Alternative_Imbalance_Title_Border.Width=panel_width+alert_panel_width-4;
							if(Alternative_Imbalance) Alternative_Imbalance_Border.Width=panel_width+alert_panel_width-4;
						}
						GUI_Grid.ColumnDefinitions[1].Width=new GridLength(130);
						Refresh_Grid.ColumnDefinitions[0].Width=new GridLength(108);
						Refresh_Grid.ColumnDefinitions[1].Width=new GridLength(22);
						Refresh_Canvas.Visibility = System.Windows.Visibility.Visible;
					
					} else {
						// Other statuses show the ratios in the title, e.g. "#Imbalance  [ k 3.0,
						// Alt 5.0 ]  " when the alternative is on. They reset the widths to 327
						// and 329 and collapse the refresh columns to zero.
						GUI_Indicator_Name.Content = "#Imbalance  [ k "+ImbalanceRatio.ToString("0.0")+
							(Alternative_Imbalance?", Alt "+Alternative_ImbalanceRatio.ToString("0.0"):"")+
							" ]  ";
						GUI_Panel.Width=327;
						GUI_Border.Width=329;
						if(GUI_AdvancedBorder!=null) {
							GUI_AdvancedBorder.Width=329;
							Alternative_Imbalance_Title_Border.Width=325;
							if(Alternative_Imbalance) Alternative_Imbalance_Border.Width=325;
						}
						// alert_panel_width is reset to 0 before the arrow margins below use it,
						// so the margins fall back to panel_width-19 and panel_width-35.
						alert_panel_width=0;
						GUI_Grid.ColumnDefinitions[1].Width=new GridLength(0);
						Refresh_Grid.ColumnDefinitions[0].Width=new GridLength(0);
						Refresh_Grid.ColumnDefinitions[1].Width=new GridLength(0);
						Refresh_Canvas.Visibility = System.Windows.Visibility.Hidden;
						ArrowUp_Canvas.Margin = new Thickness(panel_width+alert_panel_width-19,0,0,0);
						ArrowDown_Canvas.Margin = new Thickness(panel_width+alert_panel_width-35,0,0,0);
					}
				}
				
			}
			catch(Exception) {
			}}));

	// ForceRefresh is called directly, outside the queued work, and it still runs when
	// ChartControl is null.
	ForceRefresh();

}

/// <summary>
/// This is the only property in this file marked NinjaScriptProperty; Range limits it to 0–5.
/// </summary>
[NinjaScriptPropertyAttribute]
[Range(0, 5)]
[Display(Name="Days to Load (up to 5 days)", Order=2, GroupName="1.Parameters")]
public int DaysToLoad
{ get; set; }

/// <summary>
/// Range allows 0 to 1000.
/// </summary>
[Range(0, 1000)]
[Display(Name="Days Ago (to get far history)", Order=5, GroupName="1.Parameters")]
public int DaysAgo
{ get; set; }

[Display(Name="Alert File", Order=4, GroupName="6.Options")]
public string Alert_File
{ get; set; }

/// <summary>
/// UpdateAlertIcon reads this to choose the alert image and tooltip.
/// </summary>
[Display(Name="Alert on Imbalance", Order=6, GroupName="1.Parameters")]
public bool Alert_Enabled
{ get; set; }

[Display(Name="Number of Alerts (for new Imbalance)", Order=4, GroupName="6.Options")]
public int Alerts_per_Imbalance
{ get; set; }

[Display(Name="Bell Animation", Order=3, GroupName="6.Options")]
public bool BellAnimation
{ get; set; }

[Display(Name="Bell on Alert", Order=2, GroupName="6.Options")]
public bool ResizeOnAlert
{ get; set; }

[Display(Name="Min Width/Height of Imbalance object", Order=10, GroupName="6.Options")]
public int MinObjectWidth
{ get; set; }

[Display(Name="Max Width/Height of Imbalance object", Order=11, GroupName="6.Options")]
public int MaxObjectWidth
{ get; set; }

/// <summary>
/// Range limits opacity to 1–100 percent.
/// </summary>
[Range(1, 100)]
[Display(Name="Transparency of Imbalance object [1-100%]", Order=12, GroupName="6.Options")]
public int ObjectOpacity
{ get; set; }

/// <summary>
/// When false, each of the four Update...Icon methods returns immediately. UpdateArrowUpIcon sets
/// it false when the close countdown expires.
/// </summary>
[Display(Name="Display Indicator GUI", Order=7, GroupName="1.Parameters")]
public bool GUI
{ get; set; }

/// <summary>
/// UpdateArrowDownIcon switches the down arrow to its disabled image while this is on.
/// </summary>
[Display(Name="Display Advanced GUI", Order=8, GroupName="1.Parameters")]
public bool AdvancedGUI
{ get; set; }

/// <summary>
/// Exposes the NinjaTraderInstrument field as a property so that it appears in the settings grid.
/// </summary>
[Display(Name="Instrument as Data Source", Order=9, GroupName="1.Parameters")]
public EvraLorTools.ChartFutures NinjaTraderInstrument_Value { get { return NinjaTraderInstrument; } set { NinjaTraderInstrument = value; } }

[Display(Name="Reverse Data (for forex pairs)", Order=10, GroupName="1.Parameters")]
public bool ReverseChart
{ get; set; }

[Display(Name="[Expert] Spot/Merge Auto Adjustment", Order=11, GroupName="1.Parameters")]
public bool FuturesSpotAdjustment
{ get; set; }

[Display(Name="[Expert] Manual Spot Shift in points", Order=12, GroupName="1.Parameters")]
public int ModifyBasis
{ get; set; }

[Display(Name="Use Native Data Feed", Order=5, GroupName="6.Options")]
public bool UseLocalFeedData
{ get; set; }

/// <summary>
/// Range 1.5 to 10; the panel title shows this value with one decimal.
/// </summary>
[Range(1.5, 10)]
[Display(Name="Ratio between bid / ask", Order=1, GroupName="2.Imbalance Settings")]
public double ImbalanceRatio
{ get; set; }

/// <summary>
/// The major and minor thresholds are longs, each limited by Range to 1 to 1,000,000.
/// </summary>
[Range(1, 1000000)]
[Display(Name="Major value of bid / ask", Order=3, GroupName="2.Imbalance Settings")]
public long ImbalanceMajorValue
{ get; set; }

[Range(1, 1000000)]
[Display(Name="Minor value of bid / ask", Order=2, GroupName="2.Imbalance Settings")]
public long ImbalanceMinorValue
{ get; set; }

[Range(1.5, 10)]
[Display(Name="Minimum Ratio to load", Order=1, GroupName="2.Imbalance Settings")]
public double MinimumRatio
{ get; set; }

/// <summary>
/// When set, the title also shows the alternative ratio, and the alternative border is resized
/// along with the panel.
/// </summary>
[Display(Name="Alternative Imbalance", Order=40, GroupName="3.Alternative Imbalance Settings")]
public bool Alternative_Imbalance
{ get; set; }

/// <summary>
/// Range bounds this to 1.5–30 on its own; nothing here compares it with ImbalanceRatio.
/// </summary>
[Range(1.5, 30)]
[Display(Name="Alt. Ratio (!) > Imb. Ratio", Order=41, GroupName="3.Alternative Imbalance Settings")]
public double Alternative_ImbalanceRatio
{ get; set; }

[Range(1, 1000000)]
[Display(Name="Alt. Major value", Order=42, GroupName="3.Alternative Imbalance Settings")]
public long Alternative_ImbalanceMajorValue
{ get; set; }

[Range(1, 1000000)]
[Display(Name="Alt. Minor value", Order=43, GroupName="3.Alternative Imbalance Settings")]
public long Alternative_ImbalanceMinorValue
{ get; set; }
		
/// <summary>
/// The Brush is excluded from XML by XmlIgnore. The hidden string twin below carries its value
/// through Serialize.BrushToString and Serialize.StringToBrush. Each colour setting below follows
/// the same pair pattern.
/// </summary>
[Display(Name = "Imbalance Ask Color", Description="Ask Color for Ask:Bid Imbalance", Order = 10, GroupName="2.Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush ImbalanceColorAsk
{
	get { return ImbalanceAskColor; }
	set { ImbalanceAskColor = value; }
}
		
/// <summary>
/// This is hidden from the grid; setting it replaces ImbalanceAskColor with the brush parsed from
/// the saved string.
/// </summary>
[Browsable(false)]
public string ImbalanceColorAskSerializable
{
	get { return Serialize.BrushToString(ImbalanceAskColor); }
	set { ImbalanceAskColor = Serialize.StringToBrush(value); }
}

[Display(Name = "Imbalance Bid Color", Description="Bid Color for Ask:Bid Imbalance", Order = 11, GroupName="2.Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush ImbalanceColorBid
{
	get { return ImbalanceBidColor; }
	set { ImbalanceBidColor = value; }
}
		
[Browsable(false)]
public string ImbalanceColorBidSerializable
{
	get { return Serialize.BrushToString(ImbalanceBidColor); }
	set { ImbalanceBidColor = Serialize.StringToBrush(value); }
}

/// <summary>
/// The stroke colours pair a Brush with a string twin in the same way, backed by
/// ImbalanceHighStroke and ImbalanceStroke.
/// </summary>
[Display(Name = "Imbalance High Stroke Color", Description="High Stroke for Ask:Bid Imbalance", Order = 12, GroupName="2.Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush ImbalanceColorHighStroke
{
	get { return ImbalanceHighStroke; }
	set { ImbalanceHighStroke = value; }
}
		
[Browsable(false)]
public string ImbalanceColorHighStrokSerializable
{
	get { return Serialize.BrushToString(ImbalanceHighStroke); }
	set { ImbalanceHighStroke = Serialize.StringToBrush(value); }
}

[Display(Name = "Imbalance Normal Stroke Color", Description="Normal Stroke for Ask:Bid Imbalance", Order = 13, GroupName="2.Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush ImbalanceColorNormalStroke
{
	get { return ImbalanceStroke; }
	set { ImbalanceStroke = value; }
}

[Browsable(false)]
public string ImbalanceColorNormalStrokSerializable
{
	get { return Serialize.BrushToString(ImbalanceStroke); }
	set { ImbalanceStroke = Serialize.StringToBrush(value); }
}

/// <summary>
/// The zero-side colours follow the same Brush and string pair, each backed by its own field.
/// </summary>
[Display(Name = "Zero Side Ask Color", Description="Ask Zero Side (Bid=0) color", Order = 20, GroupName="2.Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush ZeroSideColorAsk
{
	get { return ZeroSideAskColor; }
	set { ZeroSideAskColor = value; }
}
		
[Browsable(false)]
public string ZeroSideColorAskSerializable
{
	get { return Serialize.BrushToString(ZeroSideAskColor); }
	set { ZeroSideAskColor = Serialize.StringToBrush(value); }
}

[Display(Name = "Zero Side Bid Color", Description="Bid Zero Side (Ask=0) color", Order = 21, GroupName="2.Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush ZeroSideColorBid
{
	get { return ZeroSideBidColor; }
	set { ZeroSideBidColor = value; }
}
		
[Browsable(false)]
public string ZeroSideColorBidSerializable
{
	get { return Serialize.BrushToString(ZeroSideBidColor); }
	set { ZeroSideBidColor = Serialize.StringToBrush(value); }
}

[Display(Name = "Zero Side High Stroke Color", Description="Zero Side High Stroke", Order = 22, GroupName="2.Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush ZeroSideColorHighStroke
{
	get { return ZeroSideHighStroke; }
	set { ZeroSideHighStroke = value; }
}
		
[Browsable(false)]
public string ZeroSideColorHighStrokSerializable
{
	get { return Serialize.BrushToString(ZeroSideHighStroke); }
	set { ZeroSideHighStroke = Serialize.StringToBrush(value); }
}

[Display(Name = "Zero Side Normal Stroke Color", Description="Zero Side Normal Stroke", Order = 23, GroupName="2.Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush ZeroSideColorNormalStroke
{
	get { return ZeroSideStroke; }
	set { ZeroSideStroke = value; }
}

[Browsable(false)]
public string ZeroSideColorNormalStrokSerializable
{
	get { return Serialize.BrushToString(ZeroSideStroke); }
	set { ZeroSideStroke = Serialize.StringToBrush(value); }
}

/// <summary>
/// The alternative imbalance ask and bid brushes use the same pair pattern.
/// </summary>
[Display(Name = "Alt. Imbalance Ask Color", Description="Alt. Ask Color for Ask:Bid Imbalance", Order = 50, GroupName="3.Alternative Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush Alternative_ImbalanceColorAsk
{
	get { return Alternative_ImbalanceAskColor; }
	set { Alternative_ImbalanceAskColor = value; }
}
		
[Browsable(false)]
public string Alternative_ImbalanceColorAskSerializable
{
	get { return Serialize.BrushToString(Alternative_ImbalanceAskColor); }
	set { Alternative_ImbalanceAskColor = Serialize.StringToBrush(value); }
}

[Display(Name = "Alt. Imbalance Bid Color", Description="Alt. Bid Color for Ask:Bid Imbalance", Order = 51, GroupName="3.Alternative Imbalance Settings")]
[XmlIgnore]
public System.Windows.Media.Brush Alternative_ImbalanceColorBid
{
	get { return Alternative_ImbalanceBidColor; }
	set { Alternative_ImbalanceBidColor = value; }
}
		
[Browsable(false)]
public string Alternative_ImbalanceColorBidSerializable
{
	get { return Serialize.BrushToString(Alternative_ImbalanceBidColor); }
	set { Alternative_ImbalanceBidColor = Serialize.StringToBrush(value); }
}
    }
}
