/*
 * Manages the indicator's floating WPF control panel on the chart: tearing it down, dragging it
 * with the mouse, keeping it inside the chart panel, and showing hover text for imbalance entries.
 * PanelMove_MouseDown records where a drag starts and sets GUI_IsMoving. PanelMove_MouseMove then
 * calls PanelMove, which shifts the panel by the mouse delta while the left button stays pressed.
 * When no drag is active, PanelMove_MouseMove builds the ToolTip text instead. Panel_Coords_Check
 * clamps the panel after a resize and saves its bounds as a text drawing object, which DisposeGUI
 * removes again along with every control.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Markup;
using System.Net.Http;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;
using NinjaTrader.NinjaScript.DrawingTools;
using DrawingBrush = System.Windows.Media.Brush;
using DrawingColor = System.Windows.Media.Color;
using DrawingPoint = System.Windows.Point;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public partial class EvraLorImbalance : Indicator
	{
		/// <summary>
		/// Tears down the whole panel. Returns at once when there is no ChartControl, since the
		/// dispatcher is reached through it.
		/// </summary>
		private void DisposeGUI()
		{
		    if (ChartControl == null)
                return;

			// WPF elements may only be touched on their owning UI thread, so all removals are
			// queued on the chart's dispatcher. The RemoveDrawObject call below runs right away on
			// the calling thread, without waiting for this block.
			ChartControl.Dispatcher.InvokeAsync((() =>
			{	
			    if (GUI_Panel != null)
                {
			        // Children are removed before their parents: icons from their grids, grids
			        // from their canvases, canvases from GUI_Grid, GUI_Grid from GUI_Panel, and
			        // the panel from UserControlCollection last.
			        Remove_Advanced_GUI();
                    if (GUI_Grid != null) {
      				  // The icon canvases, the refresh and alert grids, Close_In_Time and
      				  // Period_Amount are torn down only inside this Expiration_Canvas branch.
      				  // When it is null, only the name label and GUI_Grid are removed here.
      				  if (Expiration_Canvas != null) {
                           if (Expiration_Icon != null) {
                                 Expiration_Grid.Children.Remove(Expiration_Icon);
                                Expiration_Icon = null;
                                Expiration_Canvas.Children.Remove(Expiration_Grid);
                                Expiration_Grid = null;
                           }
            
                           if (Access_Denied_Label != null) {
                               try{ Refresh_Grid.Children.Remove(Access_Denied_Label); } catch {}
                                // Handlers are detached before a field is nulled so that the
                                // removed elements stop calling back into this indicator.
                                Access_Denied_Label.MouseLeftButtonDown -= PanelMove_MouseDown;
                                Access_Denied_Label.MouseMove -= PanelMove_MouseMove;
								Access_Denied_Label = null;
                            }
				          if (Refresh_Icon != null) {
                               try { Refresh_Grid.Children.Remove(Refresh_Icon); } catch {}
                             Refresh_Icon = null;
                          }
                           // Refresh_Grid is taken out of its canvas after its label and icon,
                           // then nulled. The same pattern repeats for the alert and arrow grids.
                           Refresh_Canvas.Children.Remove(Refresh_Grid);
                          Refresh_Grid = null;
		   			    if (Alert_Icon != null) {
                               try { Alert_Grid.Children.Remove(Alert_Icon); } catch {}
                             Alert_Icon = null;
                          }
                          Alert_Canvas.Children.Remove(Alert_Grid);
                           Alert_Grid = null;
				          if (ArrowDown_Icon != null) {
                               try{ ArrowDown_Grid.Children.Remove(ArrowDown_Icon); } catch {}
                             ArrowDown_Icon = null;
                          }
                          ArrowDown_Canvas.Children.Remove(ArrowDown_Grid);
                          ArrowDown_Grid = null;
				          if (ArrowUp_Icon != null) {
                               try{ ArrowUp_Grid.Children.Remove(ArrowUp_Icon); } catch {}
                             ArrowUp_Icon = null;
                          }
                          ArrowUp_Canvas.Children.Remove(ArrowUp_Grid);
                          ArrowUp_Grid = null;
                         if (ArrowDown_Canvas != null) {
                               try{
                               // Each canvas unsubscribes the same handler it was given, for
                               // example OpenAdvancedGUI here and InitiateGUIClose for the up
                               // arrow. The try keeps a failed removal from stopping the remaining
                               // cleanup.
                               ArrowDown_Canvas.PreviewMouseLeftButtonDown -= OpenAdvancedGUI;
						        GUI_Grid.Children.Remove(ArrowDown_Canvas);
                               } catch {}
						        ArrowDown_Canvas = null;
                          }
                         if (ArrowUp_Canvas != null) {
                               try{
                               ArrowUp_Canvas.PreviewMouseLeftButtonDown -= (InitiateGUIClose);
						        GUI_Grid.Children.Remove(ArrowUp_Canvas);
                               } catch {}
						        ArrowUp_Canvas = null;
                          }
			    if (Close_In_Time != null) {
                               try{ GUI_Panel.Children.Remove(Close_In_Time); } catch {}
                             Close_In_Time = null;
                          }
			if (Alert_Canvas != null) {
                                try {
                               Alert_Canvas.PreviewMouseLeftButtonDown -= ChangeAlert;
						        GUI_Grid.Children.Remove(Alert_Canvas);
                               } catch {}
						        Alert_Canvas = null;
                          }
                         if (Refresh_Canvas != null) {
                                try {
                               Refresh_Canvas.PreviewMouseLeftButtonDown -= RefreshCurrentStatus;
						        GUI_Grid.Children.Remove(Refresh_Canvas);
                               } catch {}
						        Refresh_Canvas = null;
                          }
                        if (Period_Amount != null) {
                            try {
                              // Unhooking SelectionChanged first keeps the removal itself from
                              // firing Period_Amount_SelectionChanged.
                              Period_Amount.SelectionChanged -= Period_Amount_SelectionChanged;
                               Period_Grid.Children.Remove(Period_Amount);
                               } catch {}
                               Period_Amount = null;
                        }
                              try {
                               Expiration_Canvas.PreviewMouseLeftButtonUp -= OpenAuthorizator;
						        GUI_Grid.Children.Remove(Expiration_Canvas);
                               } catch {}
						        Expiration_Canvas = null;
                          }
			              if (GUI_Indicator_Name != null) {
                                try {
                                   GUI_Indicator_Name.MouseLeftButtonDown -= PanelMove_MouseDown;
                                  GUI_Indicator_Name.MouseMove -= PanelMove_MouseMove;
						        GUI_Grid.Children.Remove(GUI_Indicator_Name);
                                } catch {}
							GUI_Indicator_Name = null;
                          }
			try { GUI_Panel.Children.Remove(GUI_Grid); } catch {}
			GUI_Grid = null;
			}
                    if (GUI_Border != null) {
                        try {
                            GUI_Border.MouseLeftButtonDown -= PanelMove_MouseDown;
                            GUI_Border.MouseMove -= PanelMove_MouseMove;
                        GUI_Panel.Children.Remove(GUI_Border);
                        } catch {}
                        GUI_Border = null;
                    }
                    UserControlCollection.Remove(GUI_Panel);
                    GUI_Panel = null;
                 }
                    // Closing is unsubscribed before Close(), so closing the window from here does
                    // not run Authorizer.Window_Closing. The try also absorbs the case where
                    // Authorizer or its window is null.
                    try { Authorizer.window.Closing -= Authorizer.Window_Closing; Authorizer.window.Close(); } catch {}
                    if (Authorizer != null)
                        Authorizer.window = null;
                    Authorizer = null;
			}));

                // The tag is coordstag plus evralor_client, the same tag Panel_Coords_Check
                // writes with, so the stored position is dropped together with the panel.
                RemoveDrawObject(coordstag+evralor_client);
            }
        /// <summary>
        /// Starts a drag and is attached to the name label, the access-denied label and the border.
        /// It stores the press position relative to ChartPanel so that PanelMove can work with
        /// deltas from it.
        /// </summary>
        private void PanelMove_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ButtonState == e.LeftButton)
			{
        	     Point mouse_coords = new Point();
          	     NinjaTrader.Gui.Chart.ChartPanel chartPanel = ChartPanel;
                 if (chartPanel == null)
                   return;
                 mouse_coords.X = System.Windows.Input.Mouse.GetPosition(chartPanel).X;
                 mouse_coords.Y = System.Windows.Input.Mouse.GetPosition(chartPanel).Y;
                 GUI_Clicked_Coords.X = mouse_coords.X;
                 GUI_Clicked_Coords.Y = mouse_coords.Y;
                 GUI_IsMoving = true;
		    }
		}
        /// <summary>
        /// Pulls the panel back inside ChartPanel, for example after a resize, and then stores its
        /// bounds.
        /// </summary>
        private void Panel_Coords_Check()
        {
            if (GUI_Panel == null)
                return;

            double x = GUI_Panel.Margin.Left;
            double y = GUI_Panel.Margin.Top;

            // Clamping example: with ChartPanel X=0 and W=800, a panel 200 wide at x=700 ends at
            // 900, past 800, so x becomes 800-200=600.
            if (x < ChartPanel.X) x = ChartPanel.X;
            if (x + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W)
                x = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth;

            if (y < ChartPanel.Y) y = ChartPanel.Y;
            // The ±1 lets the bottom edge sit one pixel past the panel. For example, with Y=0,
            // H=400, height 100 and y=350, 449>400 gives y=400-100+1=301.
            if (y + GUI_Panel.ActualHeight - 1 > ChartPanel.Y + ChartPanel.H)
                y = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight + 1;                

            GUI_Panel.Margin = new System.Windows.Thickness(x, y, 0, 0);

            // Saved as "x;y;width;height", for example "600;301;200;100", using current-culture
            // number formatting.
            string coordinates = x.ToString() + ";" + y.ToString() + ";" + GUI_Panel.ActualWidth.ToString() + ";" + GUI_Panel.ActualHeight.ToString();

            try
            {
                // The text is anchored at the latest bar and its close. Any drawing failure is
                // swallowed, so a resize never throws from here.
                PanelCoords = Draw.Text(this, coordstag+evralor_client, coordinates, 0, Close[0]);
            }
            catch
            {
            }
        }
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Panel_Coords_Check();
        }
        /// <summary>
        /// Moves the panel by the mouse offset since the last call, for as long as the left button
        /// is held.
        /// </summary>
        private void PanelMove()
		{
			if(GUI_IsMoving == false)
				return;

			System.Windows.Point mouse_coords = new System.Windows.Point();
    	    NinjaTrader.Gui.Chart.ChartPanel chartPanel = ChartPanel;
            if (chartPanel == null)
               return;

			if(GUI_IsMoving == true)
			{
			    // The button state is polled rather than using a mouse-up event, so releasing the
			    // button anywhere ends the drag on the next move.
			    if (System.Windows.Input.Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                {
					GUI_IsMoving = false;
				    return;
				}
				
				mouse_coords.X = System.Windows.Input.Mouse.GetPosition(chartPanel).X;
				mouse_coords.Y = System.Windows.Input.Mouse.GetPosition(chartPanel).Y;
                
				// Delta example: margin left 100, last mouse x 50, current mouse x 60, so x
				// becomes 110.
				double x = GUI_Panel.Margin.Left + mouse_coords.X - GUI_Clicked_Coords.X;
				double y = GUI_Panel.Margin.Top + mouse_coords.Y - GUI_Clicked_Coords.Y;

				if (x < ChartPanel.X) x = ChartPanel.X;
				if (x + GUI_Panel.ActualWidth > ChartPanel.X + ChartPanel.W)
					x = ChartPanel.X + ChartPanel.W - GUI_Panel.ActualWidth;

				if (y < ChartPanel.Y) y = ChartPanel.Y;
				if(y + GUI_Panel.ActualHeight - 1 > ChartPanel.Y + ChartPanel.H)
					y = ChartPanel.Y + ChartPanel.H - GUI_Panel.ActualHeight + 1;                

				GUI_Panel.Margin = new System.Windows.Thickness(x, y, 0, 0);

				// The reference point advances to the current mouse position, so the next call
				// applies only the new movement.
				GUI_Clicked_Coords.X = mouse_coords.X;
				GUI_Clicked_Coords.Y = mouse_coords.Y;
			}
		}
		/// <summary>
		/// While a drag is active this only moves the panel. Otherwise it rebuilds ToolTip from
		/// every visible, enabled imbalance whose rectangle (x1..x2, y1..y2, edges included)
		/// contains the mouse.
		/// </summary>
		private void PanelMove_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
			PanelMove();
			if(GUI_IsMoving != true)
			{
				if(IMBALANCE == null)
					return;
				int cnt = IMBALANCE.Count();
				if(cnt == 0) 
					return;
				 
				Point mouseCoordinates = e.GetPosition(ChartControl);
				 
				// ToolTip is cleared before the early returns are passed, so hovering outside
				// every entry leaves it empty.
				ToolTip = "";
				string line = "";
				
				double ratio;
				int bidaskmode = 0;
				long x, y;
				double t, pr;
                // Finds the decimal places for prices from TickSize. 0.25 splits into "0" and
                // "25", giving 2 and "F2"; 1 leaves one part equal to the whole string, giving 0
                // and "F0". Both '.' and ',' are split on because decimal.ToString uses the
                // current culture.
                decimal tsize=Decimal.Parse(TickSize.ToString(System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                string[] tsizes = tsize.ToString().Split('.', ',');
                int instruments_forprice = (tsizes[0] != tsize.ToString() ? tsizes[1].Length : 0);
                string doubleformat_forprice = "F"+instruments_forprice.ToString();

				for(int i=0; i<cnt; i++)
				{
					try
					{
						if((IMBALANCE[i].visible == true) && (IMBALANCE[i].enabled == true) && ((mouseCoordinates.X >= IMBALANCE[i].x1) && (mouseCoordinates.X <= IMBALANCE[i].x2) && (mouseCoordinates.Y >= IMBALANCE[i].y1) && (mouseCoordinates.Y <= IMBALANCE[i].y2)))
						{
							// Several overlapping hits are joined with '#'.
							if(ToolTip != "")
								ToolTip += "#";

							// bidaskmode is 1 for ratio checks only, 2 for zero-side only, 3 for
							// both, and 0 when both flags are off, which adds no ratio or
							// zero-side text.
							if(AskBidMode == true && ZeroSideMode == false)
								bidaskmode = 1;
							if(AskBidMode == false && ZeroSideMode == true)
								bidaskmode = 2;
							if(AskBidMode == true && ZeroSideMode == true)
								bidaskmode = 3;

							// x is the bid and y the ask. A reversed chart swaps them and marks
							// the values with "↨".
							x = ReverseChart == false ? IMBALANCE[i].bid : IMBALANCE[i].ask;
							y = ReverseChart == false ? IMBALANCE[i].ask : IMBALANCE[i].bid;

							if(ToolTipBidAsk == true)
								line = "Bid x Ask: " + (ReverseChart == true ? "↨ " : "")+ x.ToString() + " x " + y.ToString() + "\n";
							else
								line = "Ask x Bid: " + (ReverseChart == true ? "↨ " : "") + y.ToString() + " x " + x.ToString() + "\n";					

							// An entry at the bar high or low counts as an unfinished auction when
							// the larger side reaches ImbalanceMajorValue. When it does, the ratio
							// and zero-side text are skipped.
							if(Unfinished_Auctions == true && CalculateMode == true && Calculate_HighestLowestPrice == true
								&& ((IMBALANCE[i].price == IMBALANCE[i].barhigh) || (IMBALANCE[i].price == IMBALANCE[i].barlow))
								&& (((y >= ImbalanceMajorValue) && (x <= y)) || ((x >= ImbalanceMajorValue) && (x >= y))))
							{
								line += "Unfinished auction\n";
							}
							else
							{
								if(bidaskmode == 1 || bidaskmode == 3)
								{
									if((y > 0) && (x > 0))
									{
										// The alternative thresholds are tested first, and only
										// when their ratio is above the normal one. Example: ask
										// 30 and bid 10 give 30/10 = 3.0, shown as "3.0".
										if((Alternative_ImbalanceRatio > ImbalanceRatio) && Alternative_Imbalance == true
											&& (((y >= Alternative_ImbalanceMajorValue) && (x >= Alternative_ImbalanceMinorValue) && (x <= y) && (((double)y/(double)x) >= Alternative_ImbalanceRatio)) || ((x >= Alternative_ImbalanceMajorValue) && (y >= Alternative_ImbalanceMinorValue) && (x >= y) && (((double)x/(double)y) >= Alternative_ImbalanceRatio))))
										{
											if(y > x)
												ratio = Math.Round(((double)y/(double)x), 1);
											else
												ratio = Math.Round(((double)x/(double)y), 1);
											line += "Ratio: " + ratio.ToString("0.0") +" (Alternative)\n";
										}
										else if(!(((y < ImbalanceMajorValue) || (x < ImbalanceMinorValue) || (x > y) || (((double)y/(double)x) < ImbalanceRatio))
											&& ((x < ImbalanceMajorValue) || (y < ImbalanceMinorValue) || (x < y) || (((double)x/(double)y) < ImbalanceRatio))))
										{
											if(y > x)
												ratio = Math.Round(((double)y/(double)x), 1);
											else
												ratio = Math.Round(((double)x/(double)y), 1);
											line += "Ratio: " + ratio.ToString("0.0") + "\n";
										}
									}
								}

								if(bidaskmode == 2 || bidaskmode == 3)
								{
									// A zero-side imbalance is reported when one side is zero and
									// the other reaches ImbalanceMajorValue.
									if((y == 0) || (x == 0))
										if(y >= ImbalanceMajorValue && x == 0)
											line += "Ask Zero Side Imbalance\n";
										else if(x >= ImbalanceMajorValue && y == 0)
											line += "Bid Zero Side Imbalance\n";
								}
							}

							pr = Math.Round(IMBALANCE[i].price, instruments_forprice);
							// The shown price is price minus price_diff. When price_diff is
							// nonzero, the raw price follows after "☼". "[L]" marks entries not
							// confirmed_by_evralor.
							t = Math.Round(IMBALANCE[i].price - IMBALANCE[i].price_diff, instruments_forprice);
							ToolTip += "Time: " + IMBALANCE[i].time.ToString("dd.MM.yyyy HH:mm:ss") + "\nPrice: " + (ReverseChart == true ? "↨ " : "") + t.ToString(doubleformat_forprice) + ((IMBALANCE[i].price_diff != 0) ? " (☼ " + pr.ToString(doubleformat_forprice) + ")" : "") + (IMBALANCE[i].confirmed_by_evralor ? "" : "[L]") + "\n" + line;
						}
					}
					catch{}
				}
			}
		}
		/// <summary>
		/// Treats edges as inclusive, so rectangles that only touch count as intersecting. For
		/// example, (0,0,10,10) and (10,0,5,5) return true because 10 ≤ 0+10.
		/// </summary>
		public bool AreIntersected(int r1X, int r1Y, int r1Width, int r1Height, int r2X, int r2Y, int r2Width, int r2Height)
        {
            return r2X <= r1X + r1Width && r1X <= r2X + r2Width && r2Y <= r1Y + r1Height && r1Y <= r2Y + r2Height;
        }
	}
}
