/*
 * Draws this indicator's imbalance markers on the chart and raises alerts for them. OnRender calls
 * process_online_data first. Then, under a lock on Receive_Object, it works out a price and pixel
 * offset for each HighLow range. It tests each enabled IMBALANCE entry against the ask/bid and
 * zero-side thresholds, draws passing entries as unfinished-auction, alternative, normal or
 * zero-side rectangles, and records their screen bounds. Qualifying entries inside the latest bar
 * period go through Alert, which counts and throttles plays per key and updates the GUI panel on
 * the chart dispatcher. A tooltip box built from '#'-separated ToolTip text is drawn near the
 * mouse.
 */
#region Using declarations
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO.Compression;
using NinjaTrader.Cbi;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.Data;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX;
using NinjaTrader.Custom;
using NinjaTrader.Gui.SuperDom;
using NinjaTrader.NinjaScript.Indicators.OrderFlowVWAP;
using NinjaTrader.Gui.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
#endregion

//This namespace holds Indicators in this folder and is required. Do not change it.
namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public partial class EvraLorImbalance : Indicator
	{
		#region Overrides
		protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
        {
            // Returns before drawing when any required object is missing, including IMBALANCE, so
            // the Count call below never runs on null.
            if(Bars == null || ChartControl == null || chartScale == null || IMBALANCE == null || ChartBars == null)
            {
                return;
            }

            // Runs before IMBALANCE is counted, so the count reflects whatever this call changes
            // for the current frame.
            process_online_data(false);

            int imbalanceCount = IMBALANCE.Count();
            if(imbalanceCount == 0)
            {
                return;
            }
            // BarDistance is the pixel spacing between bars; doubled and capped at MaxObjectWidth,
            // it is the widest a marker can be.
            double barWidth = ChartControl.Properties.BarDistance;;
            float objectWidth, objectHeigth;

            // ObjectOpacity acts as a transparency percentage: 0 gives opacity 1.0 and 75 gives
            // 0.25. Stroke brushes keep their own opacity.
            SharpDX.Direct2D1.Brush imbalanceAskColor = ImbalanceAskColor.ToDxBrush(RenderTarget);
            imbalanceAskColor.Opacity = (100 - ObjectOpacity) / 100f;
            SharpDX.Direct2D1.Brush imbalanceBidColor = ImbalanceBidColor.ToDxBrush(RenderTarget);
            imbalanceBidColor.Opacity = (100 - ObjectOpacity) / 100f;
            SharpDX.Direct2D1.Brush imbalanceStroke = ImbalanceStroke.ToDxBrush(RenderTarget);
            SharpDX.Direct2D1.Brush imbalanceHighStroke = ImbalanceHighStroke.ToDxBrush(RenderTarget);
            SharpDX.Direct2D1.Brush zeroSideAskColor = ZeroSideColorAsk.ToDxBrush(RenderTarget);
            zeroSideAskColor.Opacity = (100 - ObjectOpacity) / 100f;
            SharpDX.Direct2D1.Brush zeroSideBidColor = ZeroSideColorBid.ToDxBrush(RenderTarget);
            zeroSideBidColor.Opacity = (100 - ObjectOpacity) / 100f;
            SharpDX.Direct2D1.Brush zeroSideStroke = ZeroSideStroke.ToDxBrush(RenderTarget);
            SharpDX.Direct2D1.Brush zeroSideHighStroke = ZeroSideHighStroke.ToDxBrush(RenderTarget);

			SharpDX.Direct2D1.Brush altimbalanceAskColor = Alternative_ImbalanceAskColor.ToDxBrush(RenderTarget);
            altimbalanceAskColor.Opacity = (100 - ObjectOpacity) / 100f;
            SharpDX.Direct2D1.Brush altimbalanceBidColor = Alternative_ImbalanceBidColor.ToDxBrush(RenderTarget);
            altimbalanceBidColor.Opacity = (100 - ObjectOpacity) / 100f;
            SharpDX.Direct2D1.Brush altimbalanceStroke = Alternative_ImbalanceStroke.ToDxBrush(RenderTarget);
            SharpDX.Direct2D1.Brush altimbalanceHighStroke = Alternative_ImbalanceHighStroke.ToDxBrush(RenderTarget);

			// Unfinished-auction fills use their own transparency setting,
			// UnfinishedObjectOpacity, with the same 100-minus formula.
			SharpDX.Direct2D1.Brush unfinishedHighColor = UnfinishedHighColor.ToDxBrush(RenderTarget);
            unfinishedHighColor.Opacity = (100 - UnfinishedObjectOpacity) / 100f;
            SharpDX.Direct2D1.Brush unfinishedLowColor = UnfinishedLowColor.ToDxBrush(RenderTarget);
            unfinishedLowColor.Opacity = (100 - UnfinishedObjectOpacity) / 100f;
            SharpDX.Direct2D1.Brush unfinishedStroke = UnfinishedStroke.ToDxBrush(RenderTarget);
            SharpDX.Direct2D1.Brush unfinishedHighStroke = UnfinishedHighStroke.ToDxBrush(RenderTarget);

            // modify painting only in sight
            DateTime first_bar_painted_time = chartControl.FirstTimePainted.AddMinutes(-1 * Period());
            // The first painted time is moved back one bar period so an imbalance stamped inside
            // the first visible bar still counts; the last is clamped to Time[0], the newest bar.
            DateTime last_bar_painted_time = chartControl.LastTimePainted < Time[0] ? chartControl.LastTimePainted : Time[0];

			double minValue = chartScale.MinValue;
			double maxValue = chartScale.MaxValue;
			// Pixel height of one tick, e.g. a 600 px panel showing a 50-point range at 0.25 tick
			// size is 200 ticks, so 3 px per tick.
			double barHeight = ChartControl.ActualHeight / ((maxValue - minValue) / (TickSize));


			// In this method, HighLow and IMBALANCE are read and written, and UpdateStrikeSliders
			// is called, only while this lock is held.
			lock (Receive_Object) // lock on data
            {
				UpdateStrikeSliders();

                // Mode 0 means neither style is on. The filter below then passes entries on
                // position alone, and they are marked visible with bounds even though no ask/bid
                // or zero-side shape is drawn.
                int mode = 0;
                if(AskBidMode && !ZeroSideMode)
                {
                    mode = 1;
                }
                if(!AskBidMode && ZeroSideMode)
                {
                    mode = 2;
                }
                if(AskBidMode && ZeroSideMode)
                {
                    mode = 3;
                }

                long ask;
                long bid;
                double imbalance_price;
				float profile_chart_y_diff = 0f;
				decimal profile_chart_diff = 0;


                // An exception while enumerating HighLow ends the whole pass silently; ranges not
                // yet reached keep the offsets stored on them earlier.
                try
                {
                    // Each HighLow entry is a profile range keyed by its start time with an
                    // EndTime. The chart bars covering it are found, their high and low collected,
                    // and the gap to the profile's own high or low becomes that range's offset.
                    foreach(KeyValuePair<DateTime, highlow> h in HighLow)
                    {
                        DateTime start = h.Key;
                        DateTime end = HighLow[h.Key].EndTime;
						try
						{
							// barS is advanced past every bar stamped at or before start, so it
							// lands on the first bar strictly after the range start.
							int barS = ChartBars.GetBarIdxByTime(chartControl, start);
							while(barS < ChartBars.Count && start >= ChartBars.GetTimeByBarIdx(chartControl, barS))
							{
								barS++;
							}
							// barE is stepped back while its bar is stamped after end, but never
							// below barS.
							int barE = ChartBars.GetBarIdxByTime(chartControl, end);
							while(barE > barS && end < ChartBars.GetTimeByBarIdx(chartControl,barE))
							{
								barE--;
							}
							double chart_high = Bars.GetHigh(barS);
							double chart_low = Bars.GetLow(barS);
							DateTime chart_high_time = Bars.GetTime(barS);
							DateTime chart_low_time = Bars.GetTime(barS);
							// The scan stops before the last bar (ChartBars.Count-1); each new
							// extreme also records the time of the bar that made it.
							while(barS <= barE && barS < ChartBars.Count-1)
							{
								if(chart_high < Bars.GetHigh(barS))
                                {
									chart_high = Bars.GetHigh(barS);
									chart_high_time = Bars.GetTime(barS);
								}
								if(chart_low > Bars.GetLow(barS))
                                {
									chart_low = Bars.GetLow(barS);
									chart_low_time = Bars.GetTime(barS);
								}
								barS++;
							}
							decimal profile_high = HighLow[h.Key].high;
							decimal profile_low = HighLow[h.Key].low;
							// Inverting prices reverses their order, so high and low swap: high 4
							// and low 2 become 0.5 and 0.25.
							if(ReverseChart)
                            {
								decimal temp = profile_high;
								profile_high = 1/profile_low;
								profile_low = 1/temp;
							}

							// By default the offset is anchored on the highs. If the chart low
							// came before the chart high, it is anchored on the lows instead. When
							// both come from the same bar, the times are equal and the high is
							// kept.
							profile_chart_y_diff = chartScale.GetYByValue((double)profile_high) - chartScale.GetYByValue(chart_high);
							profile_chart_diff = profile_high - (decimal)chart_high;
							if(chart_low_time < chart_high_time)
                            {
								profile_chart_y_diff = chartScale.GetYByValue((double)profile_low) - chartScale.GetYByValue(chart_low);
								profile_chart_diff = profile_low - (decimal)chart_low;
							}

							// With the adjustment off, the measured offset is replaced by a fixed
							// shift of ModifyBasis ticks, e.g. ModifyBasis 4 at tick 0.25 gives a
							// price offset of -1.0. The pixel offset is the screen distance of
							// that shift at the last closed bar's high.
							if(!FuturesSpotAdjustment)
							{
								profile_chart_y_diff = 0;
								profile_chart_diff = 0;
								int Last_Closed_Bar_Index = ChartBars.Count-2;
								profile_chart_diff = -1 * (decimal)TickSize * ModifyBasis;
								profile_chart_y_diff = -1 * (chartScale.GetYByValue(Bars.GetHigh(Last_Closed_Bar_Index) + TickSize * ModifyBasis) - chartScale.GetYByValue(Bars.GetHigh(Last_Closed_Bar_Index)));
							}
							else
							{
								// With the adjustment on, ModifyBasis is overwritten with the
								// measured gap in whole ticks, truncated and negated: a 1.30 gap
								// at 0.25 ticks is 5.2, then 5, then -5.
								ModifyBasis = -1 * (int)(profile_chart_diff / (decimal)TickSize);
							}
						}
                        catch
                        {
							// Any failure in this range's lookups leaves it with no offset rather
							// than skipping it.
							profile_chart_y_diff = 0;
							profile_chart_diff = 0;
						}

						// Stored on the range so each imbalance below can pick up the offsets of
						// the range that contains it.
						HighLow[h.Key].profile_chart_y_diff=profile_chart_y_diff;
						HighLow[h.Key].profile_chart_diff=profile_chart_diff;
					}
                }
                catch
                {
                }

                // check all nearby candles
                for(int i = 0; i < imbalanceCount; i++)
                {
                    // Cleared every frame; only entries drawn in this frame set it again, so
                    // x1..y2 describe the current frame only when visible is true.
                    IMBALANCE[i].visible = false;

                    if(IMBALANCE[i].enabled)
                    {

						// On an inverted chart the sides swap along with the price axis, so the
						// ask and bid counts are exchanged.
						ask = ReverseChart ? IMBALANCE[i].bid : IMBALANCE[i].ask;
						bid = ReverseChart ? IMBALANCE[i].ask : IMBALANCE[i].bid;
						imbalance_price = IMBALANCE[i].price;

						// Passes on either of two paths. Unfinished auction: Unfinished_Auctions,
						// CalculateMode and Calculate_HighestLowestPrice are on, the price is at
						// the bar high or low, and the larger side reaches ImbalanceMajorValue.
						// Otherwise all of the following must hold: the ask/bid test when mode is
						// 1 or 3 and both sides are positive; the zero-side test when mode is 2 or
						// 3 and a side is zero; and the position switches for bar-extreme prices
						// and prices strictly inside the bar.
						if((Unfinished_Auctions && CalculateMode && Calculate_HighestLowestPrice
							&& (IMBALANCE[i].price == IMBALANCE[i].barhigh || IMBALANCE[i].price == IMBALANCE[i].barlow) 
							&& ((((ask >= ImbalanceMajorValue && bid <= ask)) || (bid >= ImbalanceMajorValue && bid >= ask)))) 
							|| ((!(mode == 1 || mode == 3) || ask <= 0 || bid <= 0 
							|| ((ask >= ImbalanceMajorValue) && (bid >= ImbalanceMinorValue) && (bid <= ask) && ((double) ask / bid >= ImbalanceRatio)) 
							|| ((bid >= ImbalanceMajorValue) && (ask >= ImbalanceMinorValue) && (bid >= ask) && ((double) bid / ask >= ImbalanceRatio)))
							&& (!(mode == 2 || mode == 3) || (ask != 0 && bid != 0) 
							|| (ask >= ImbalanceMajorValue && bid == 0) || (bid >= ImbalanceMajorValue && ask == 0)) 
							&& (IMBALANCE[i].price == IMBALANCE[i].barhigh || IMBALANCE[i].price == IMBALANCE[i].barlow ? Calculate_HighestLowestPrice : true)		//High/Low & MIN/MAX
							&& ((IMBALANCE[i].price < IMBALANCE[i].barhigh && IMBALANCE[i].price > IMBALANCE[i].barlow) ? Calculate_WholeCandlePrice : true))		//min<price<max & whole candle
						   )
						{
							if(Alert_Enabled) // saving only alerts for imbalances
							{
								// The key is the time to the second, so imbalances sharing a
								// timestamp share one alert counter.
								string key = IMBALANCE[i].time.ToString("dd.MM.yyyy HH:mm:ss");
								// Only imbalances within one bar period before Time[0] alert: with
								// 5-minute bars and Time[0] at 10:05, times from 10:00 up to, but
								// not including, 10:05 qualify.
								if(IMBALANCE[i].time < Time[0] && IMBALANCE[i].time >= Time[0].AddMinutes(-1 * Period()))
								{
									Alert(key);
								}
								else
								{
									// reset alert for candles outside the alert period
									if(AlertTrigger.Contains(key))
                                    {
                                        // Once an imbalance falls outside the alert window, its
                                        // counter and last-play time are dropped; a failed removal
                                        // is ignored.
                                        try
                                        {
											AlertTrigger.Remove(key);
											PlayAlert.Remove(key);
										}
                                        catch
                                        {
										}
									}
								}
							}


							// Picks the offsets of the range whose (start, end] interval contains
							// the imbalance time. If none does, the loop ends on the last range
							// and its offsets are used.
							foreach(KeyValuePair<DateTime, highlow> h in HighLow)
							{
								DateTime key1 = h.Key;
								DateTime value= HighLow[h.Key].EndTime;
								profile_chart_y_diff = HighLow[h.Key].profile_chart_y_diff;
								profile_chart_diff = HighLow[h.Key].profile_chart_diff;
								if(key1 < IMBALANCE[i].time && IMBALANCE[i].time <= value)
                                {
									break;
                                }
							}

							// Drawn only if the time is in the painted span and the shifted price
							// (or its reciprocal on an inverted chart) lies within the visible
							// scale range.
							if(IMBALANCE[i].time >= first_bar_painted_time && IMBALANCE[i].time <= last_bar_painted_time) // paint only imbalances in sight
							if(ReverseChart || !(imbalance_price-(double)profile_chart_diff < minValue || imbalance_price-(double)profile_chart_diff > maxValue))
							if(!ReverseChart || !(1/imbalance_price-(double)profile_chart_diff < minValue || 1/imbalance_price-(double)profile_chart_diff > maxValue))
							{
								// painting body between minobjectwidth to max objects width
								double calcWidth = barWidth * 2 > MaxObjectWidth ? MaxObjectWidth : barWidth * 2;
								// Height is capped by MaxObjectWidth as well, so markers never
								// exceed that size in either direction.
								double calcHeight = barHeight * 2 > MaxObjectWidth ? MaxObjectWidth : barHeight * 2;

								// The larger side sets the size, so a 300/100 imbalance is sized
								// as 300.
								long strikeSize = ask >= bid ? ask : bid;

								// Log scaling: with MaxStrike 1000, ln(850)≈6.745. A strike of 100
								// gives ln 100≈4.605, and 4.605*20/6.745≈13.65 becomes 13 px for a
								// 20 px cap. Strikes of 850 or more reach the full cap.
								objectWidth = (int)(Math.Log(strikeSize) * calcWidth / Math.Log(MaxStrike * .85));
								objectHeigth = (int)(Math.Log(strikeSize) * calcHeight / Math.Log(MaxStrike * .85));
							
								// The floor is at least 4 px, or MinObjectWidth if that is larger.
								if(objectWidth < 4) objectWidth = 4;
								if(objectHeigth < 4) objectHeigth = 4;
								if(objectWidth < MinObjectWidth) objectWidth = MinObjectWidth;
								if(objectHeigth < MinObjectWidth) objectHeigth = MinObjectWidth;

								// The x position is the centre of the bar found one second after
								// the imbalance time.
								float barX = chartControl.GetXByTime(Time.GetValueAt(ChartBars.GetBarIdxByTime(chartControl, IMBALANCE[i].time.AddSeconds(1))));
								// The screen y is shifted by the containing range's pixel offset
								// so the marker follows the chart prices.
								float barY = chartScale.GetYByValue(imbalance_price) - profile_chart_y_diff;
								if(ReverseChart)
                                {
									barY = chartScale.GetYByValue(1/imbalance_price) - profile_chart_y_diff;
								}
								IMBALANCE[i].price_diff = (double)profile_chart_diff;

								bool painted = false;

								// An unfinished auction is drawn as a half-height box starting at
								// barY. It is coloured by whether the price is the bar high or
								// low, needs both sides positive and past the major/minor
								// thresholds, and blocks every other style.
								if(Unfinished_Auctions)
								{
									if(IMBALANCE[i].price == IMBALANCE[i].barhigh || IMBALANCE[i].price == IMBALANCE[i].barlow) // High/Low
									{
										if(ask >= ImbalanceMajorValue && (bid <= ask) && bid >= ImbalanceMinorValue && bid > 0 || bid >= ImbalanceMajorValue && bid >= ask && ask >= ImbalanceMinorValue && ask > 0)
										{
											RenderTarget.FillRectangle(new RectangleF(barX - objectWidth/2, barY, objectWidth, objectHeigth/2), IMBALANCE[i].price == IMBALANCE[i].barhigh ? unfinishedHighColor : unfinishedLowColor);

											RenderTarget.DrawRectangle(new RectangleF(barX - objectWidth/2, barY, objectWidth, objectHeigth/2), unfinishedStroke, 1);
											// A second, thicker outline marks strikes above 85% of
											// MaxStrike; the other styles use the same rule.
											if(strikeSize > MaxStrike * .85)
											{
    											RenderTarget.DrawRectangle(new RectangleF(barX - objectWidth/2 - 1.7f, barY - 1.7f, objectWidth + 2.5f, objectHeigth/2 + 2.5f), unfinishedHighStroke, 2);
											}
											painted = true;
										}
									}
								}
                                if(!painted && (mode == 1 || mode == 3))
                                {
                                    if(ask > 0 && bid > 0) // Bid/Ask
									{
										// The alternative tier is tried first, and only when its
										// ratio exceeds the normal ratio. Its stricter markers
										// take priority over normal ones.
										if(Alternative_ImbalanceRatio > ImbalanceRatio && Alternative_Imbalance) // Alternative Imbalance
										{
											if(((ask >= Alternative_ImbalanceMajorValue) && (bid >= Alternative_ImbalanceMinorValue) && (bid <= ask) && ((double) ask / bid >= Alternative_ImbalanceRatio)) || ((bid >= Alternative_ImbalanceMajorValue) && (ask >= Alternative_ImbalanceMinorValue) && (bid >= ask) && ((double) bid / ask >= Alternative_ImbalanceRatio)))
											{
												RenderTarget.FillRectangle(new RectangleF(barX - objectWidth/2, barY - objectHeigth/2, objectWidth, objectHeigth), ask > bid ? altimbalanceAskColor : altimbalanceBidColor);

												RenderTarget.DrawRectangle(new RectangleF(barX - objectWidth/2, barY - objectHeigth/2, objectWidth, objectHeigth), altimbalanceStroke, 1);
												if(strikeSize > MaxStrike * .85)
												{
    												RenderTarget.DrawRectangle(new RectangleF(barX - objectWidth/2 - 1.7f, barY - objectHeigth/2 - 1.7f, objectWidth + 2.5f, objectHeigth + 2.5f), altimbalanceHighStroke, 2);
												}
												painted = true;
											}
										}
										// Normal imbalance: the dominant side must reach the major
										// value, the other the minor value, and their ratio
										// ImbalanceRatio. E.g. 300 against 100 with ratio 3
										// passes. Equal sides take the bid colour.
										if(!painted)
										{
											if(((ask >= ImbalanceMajorValue) && (bid >= ImbalanceMinorValue) && (bid <= ask) && ((double) ask / bid >= ImbalanceRatio)) || ((bid >= ImbalanceMajorValue) && (ask >= ImbalanceMinorValue) && (bid >= ask) && ((double) bid / ask >= ImbalanceRatio)))
											{
												RenderTarget.FillRectangle(new RectangleF(barX - objectWidth/2, barY - objectHeigth/2, objectWidth, objectHeigth), ask > bid ? imbalanceAskColor : imbalanceBidColor);

												RenderTarget.DrawRectangle(new RectangleF(barX - objectWidth/2, barY - objectHeigth/2, objectWidth, objectHeigth), imbalanceStroke, 1);
												if(strikeSize > MaxStrike * .85)
												{
    												RenderTarget.DrawRectangle(new RectangleF(barX - objectWidth/2 - 1.7f, barY - objectHeigth/2 - 1.7f, objectWidth + 2.5f, objectHeigth + 2.5f), imbalanceHighStroke, 2);
												}
											}
										}
									}
								}
                                if(!painted && (mode == 2 || mode == 3))
                                {
                                    // Zero-side entries are filled in the ask or bid colour only
                                    // when the non-zero side reaches ImbalanceMajorValue.
                                    if(ask == 0 || bid == 0) // Zero Side
									{
										if(ask >= ImbalanceMajorValue && bid == 0) // Ask
										{
											RenderTarget.FillRectangle(new RectangleF(barX - objectWidth/2, barY - objectHeigth/2, objectWidth, objectHeigth), zeroSideAskColor);
										}
										else if(bid >= ImbalanceMajorValue && ask == 0) // Bid
										{
											RenderTarget.FillRectangle(new RectangleF(barX - objectWidth/2, barY - objectHeigth/2, objectWidth, objectHeigth), zeroSideBidColor);
										}

										RenderTarget.DrawRectangle(new RectangleF(barX - objectWidth/2, barY - objectHeigth/2, objectWidth, objectHeigth), zeroSideStroke, 1);
										if(strikeSize > MaxStrike * .85)
										{
    										RenderTarget.DrawRectangle(new RectangleF(barX - objectWidth/2 - 1.7f, barY - objectHeigth/2 - 1.7f, objectWidth + 2.5f, objectHeigth + 2.5f), zeroSideHighStroke, 2);
										}
									}
								}
								// The bounds are an integer box centred on the marker.
								IMBALANCE[i].visible = true;
								IMBALANCE[i].x1 = (int)(barX - objectWidth / 2);
								IMBALANCE[i].x2 = (int)(barX + objectWidth / 2);
								IMBALANCE[i].y1 = (int)(barY - objectHeigth / 2);
								IMBALANCE[i].y2 = (int)(barY + objectHeigth / 2);
							}
						}
					}
                }
            }

			// paint tooltip

			if(ToolTip != "" && ChartPanel != null)
			{
				// The mouse position is read relative to the chart panel, the same space as the
				// panel's W and H used below.
				double mouseX = Mouse.GetPosition((IInputElement) ChartPanel).X;
				double mouseY = Mouse.GetPosition((IInputElement) ChartPanel).Y;

				System.Windows.Media.SolidColorBrush cBorder = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 34, 34));
				System.Windows.Media.SolidColorBrush cLightGray = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(64, 64, 64));
				System.Windows.Media.SolidColorBrush cLightYellow = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(224, 255, 255, 224));
				System.Windows.Media.SolidColorBrush cDarkGray = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(64, 64, 64));
				System.Windows.Media.SolidColorBrush cBlue = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(176, 196, 222));

				SharpDX.Direct2D1.Brush BorderBrush = cBorder.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush LightGray = cLightGray.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush LightYellow = cLightYellow.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush DarkGray = cDarkGray.ToDxBrush(RenderTarget);
				SharpDX.Direct2D1.Brush Blue = cBlue.ToDxBrush(RenderTarget);

                // The box starts 16 px right of and below the cursor and is 150 px wide, with 68
                // px per '#'-separated line under a 20 px header.
                int pX = (int) mouseX + 16;
                int pY = (int) mouseY + 16;
                int pW = 150;
                int pH2 = 68;
                string[] lines = ToolTip.Split('#');
                int lineCount = lines.Count();
                int pH = lineCount * pH2 + 24;
                // The box is moved up one line height at a time until it fits the panel height,
                // stopping at y=1.
                while(pY + pH > ChartPanel.H && pY > 1)
                {
                    pY-=pH2;
                    if(pY < 1) pY = 1;
                }
                // The box is moved left until it fits the panel width or reaches x=1.
                while(pX + pW > ChartPanel.W && pX > 1)
                {
                    pX-=alert_default_panel_width;
                    if(pX < 1) pX = 1;
                    if(pX == 1) break;
                }

                // The light body is drawn first, then the blue header over its top 20 px, each
                // with a gray outline.
                RenderTarget.FillRectangle(new SharpDX.RectangleF(pX, pY, pW, 20 + pH2 * lineCount), LightYellow);
				RenderTarget.FillRectangle(new SharpDX.RectangleF(pX, pY, pW, 20), Blue);
				RenderTarget.DrawRectangle(new SharpDX.RectangleF(pX, pY, pW, 20), LightGray, 1);
				RenderTarget.DrawRectangle(new SharpDX.RectangleF(pX, pY, pW, 20 + pH2 * lineCount), LightGray, 1);

				TextFormat tFont = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, "Calibri", 12);

				RenderTarget.DrawText(" #Imbalance details", tFont, new SharpDX.RectangleF(pX+2, pY+2, pW-4, 24), BorderBrush);

				// The dashed stroke separates tooltip lines; no separator is drawn after the last
				// line.
				var strokeStyleProperties = new SharpDX.Direct2D1.StrokeStyleProperties
				{
					DashStyle = SharpDX.Direct2D1.DashStyle.Dash,
					DashCap = SharpDX.Direct2D1.CapStyle.Flat,
					MiterLimit = 0,
					DashOffset = 2f
				};
				StrokeStyle strokeStyle = new StrokeStyle(NinjaTrader.Core.Globals.D2DFactory, strokeStyleProperties);

				for(int i=0; i<lineCount; i++)
				{
					RenderTarget.DrawText(lines[i], tFont, new SharpDX.RectangleF(pX + 3, pY + 24 + pH2 * i, pW - 4, pH2), DarkGray);

                    if(i < lineCount - 1)
                    {
                        RenderTarget.DrawLine(new Vector2(pX, pY + 20 + pH2 * (i+1)), new Vector2(pX + pW - 1, pY + 20 + pH2 * (i+1)), LightGray, 1, strokeStyle);
                    }
				}


				// These brushes and the stroke style are created each frame inside this block, so
				// they are released here.
				BorderBrush.Dispose();
				LightGray.Dispose();
				LightYellow.Dispose();
				DarkGray.Dispose();
				Blue.Dispose();
				strokeStyle.Dispose();
			}


            //dispose
            imbalanceAskColor.Dispose();
            imbalanceBidColor.Dispose();
            imbalanceStroke.Dispose();
            imbalanceHighStroke.Dispose();
            zeroSideAskColor.Dispose();
            zeroSideBidColor.Dispose();
            zeroSideStroke.Dispose();
            zeroSideHighStroke.Dispose();

			altimbalanceAskColor.Dispose();
            altimbalanceBidColor.Dispose();
            altimbalanceStroke.Dispose();
            altimbalanceHighStroke.Dispose();

			unfinishedHighColor.Dispose();
			unfinishedLowColor.Dispose();
			unfinishedStroke.Dispose();
			unfinishedHighStroke.Dispose();
		}
		#endregion

		#region Alert
		/// <summary>
		/// Plays the alert sound and widens the GUI panel for one imbalance key. With
		/// Alerts_per_Imbalance 2, sound plays while the counter is 1 and 2, at most once every 10
		/// seconds; after that the counter is 3 and only the bell step can still run.
		/// </summary>
		private void Alert(string key)
		{
            // A key seen for the first time starts its counter at 1.
            if(!AlertTrigger.Contains(key))
            {
				AlertTrigger[key] = 1;
			}

            if((int)AlertTrigger[key] <= Alerts_per_Imbalance)
            {
				// MinValue makes the first play for a key always pass the 10-second check.
				DateTime lastPlay = DateTime.MinValue;

				if(PlayAlert.Contains(key)) lastPlay = (DateTime)PlayAlert[key];

                if((DateTime.Now-lastPlay).TotalSeconds > 10)
                {

                    PlayAlert[key] = DateTime.Now;

                    AlertTrigger[key] = (int) AlertTrigger[key] + 1;

                    try
                    {					
                        // The file is looked up as Alert_File plus .wav in the sounds folder of
                        // the install directory; a failure is only printed.
                        PlaySound(Core.Globals.InstallDir + @"\sounds\" + Alert_File + ".wav");
                    }
                    catch
                    {
                        Print("PlaySound error (File Not Found?)");
                    }

                    // With ResizeOnAlert and AdvancedGUI both on, the alert column opens to its
                    // default width before the panel is resized.
                    if(ChartControl != null && GUI)
                    {
                        if(ResizeOnAlert == true && AdvancedGUI == true)
                        {
                            alert_panel_width = alert_default_panel_width;
                        }

                        // WPF controls are changed through the chart's dispatcher. The panel,
                        // borders and arrows are widened by alert_panel_width, and the refresh
                        // controls are collapsed.
                        ChartControl.Dispatcher.InvokeAsync((() =>
                        {
                            GUI_Indicator_Name.Content = "ALERT ON #Imbalance";

                            GUI_Panel.Width = panel_width + alert_panel_width - 2;
                            GUI_Border.Width = panel_width + alert_panel_width;
                            ArrowUp_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 19, 0, 0, 0);
                            ArrowDown_Canvas.Margin = new Thickness(panel_width + alert_panel_width - 35, 0, 0, 0);

                            if(GUI_AdvancedBorder != null)
                            {
                                GUI_AdvancedBorder.Width = panel_width + alert_panel_width;

								Alternative_Imbalance_Title_Border.Width = panel_width + alert_panel_width - 4;

								if(Alternative_Imbalance) Alternative_Imbalance_Border.Width = panel_width + alert_panel_width - 4;
							}
                            GUI_Grid.ColumnDefinitions[1].Width = new GridLength(0);

                            Refresh_Grid.ColumnDefinitions[0].Width = new GridLength(0);
                            Refresh_Grid.ColumnDefinitions[1].Width = new GridLength(0);
                            Refresh_Canvas.Visibility = Visibility.Hidden;
                        }));
                    }
                }
            }

			//second alert animation
			if(alert_panel_width == alert_default_panel_width && GUI_AdvancedBorder != null &&  (int)AlertTrigger[key] <= Alerts_per_Imbalance+1)
            {
                try
                {
                    if(ChartControl != null && GUI)
                    {
                        ChartControl.Dispatcher.InvokeAsync((() =>
                        {
                            if(GUI_AlertBell_Image != null)
                            {
                                try
                                {
                                    GUI_Panel.Children.Remove(GUI_AlertBell_Image);
                                    GUI_AlertBell_Image = null;
                                }
                                catch
                                {
                                }
                            }

                            GUI_AlertBell_Image = new System.Windows.Controls.Image();
                            MemoryStream memory_stream;
                            // With BellAnimation on, the frame follows the current millisecond, so
                            // successive renders alternate frames about twice a second; with it
                            // off, frame 2 is always used.
                            if(DateTime.Now.Millisecond < 500 && BellAnimation)
                            {
                                memory_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.Bell50x70_frame1()));
                            }
                            else
                            {
                                memory_stream = new MemoryStream(Convert.FromBase64String(EvraLorTools.Bell50x70_frame2()));
                            }
                            GUI_AlertBell_Image.Width = 70;
                            GUI_AlertBell_Image.Height = 50;
                            GUI_AlertBell_Image.ToolTip = "";
                            GUI_AlertBell_Image.Margin = new Thickness(panel_width + alert_panel_width - 85, 26, 0, 0);
                            var image = new System.Windows.Media.Imaging.BitmapImage();
                            image.BeginInit();
                            // OnLoad decodes the bitmap during EndInit, so the memory stream is
                            // not read again afterwards.
                            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            image.StreamSource = memory_stream;
                            image.EndInit();
                            GUI_AlertBell_Image.Source = image;
                            GUI_Panel.Children.Add(GUI_AlertBell_Image);
                        }));
                    }
                }
                catch
                {
                }
			}		
		}
		#endregion
		#region Common
		/// <summary>
		/// Returns the bar length in minutes for minute bars, 1440 for day bars and 10080 for week
		/// bars. OnRender uses it to extend the painted span and the alert window back by one bar.
		/// </summary>
		protected int Period()
		{
            int p = alert_default_panel_width;
            if(this.Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Minute)
            {
				p = this.Bars.BarsPeriod.Value;
            }
            if(this.Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Day)
			{
				p = 60 * 24;
			}
            if(this.Bars.BarsPeriod.BarsPeriodType == NinjaTrader.Data.BarsPeriodType.Week)
			{
				p = 10080;
			}
			return p;
		}
		#endregion

	}
}
