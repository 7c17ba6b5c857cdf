/*
 * Builds footprint data for a chart indicator from live trades. Each trade's ask or bid volume is
 * tallied per price and per minute, either from the local market-data feed or from text fetched
 * through EvraLorTools, and turned into text packets. OnMarketData classifies each trade and
 * accumulates volumes under OnlineObject, flushing the finished minute into the OnlineData buffer
 * (guarded by OnlineDataObject) when the minute changes. A timer drives IndicatorBuild, which
 * calls GetOnline to drain that buffer or download remote packets. ProcessOnlineData then merges
 * them into the per-bar price rows in CLUSTERS and the bar summaries in CANDLES under
 * Receive_Object, and Recalculate_Max_Values derives each bar's maxima, totals and value area.
 * DefaultValues empties all of this state, and a key handler limits a text box to digits and a
 * period.
 */
#region Using declarations
using Footprint_Types;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript.AddOns;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
		#region Calculations		
		/// <summary>
		/// Recomputes a bar's summary by walking from the highest to the lowest price key one tick
		/// at a time. Ask and bid are summed into one row until GroupPriceValue differs between a
		/// price and the price one tick below, or the lowest price is reached, so grouped ticks
		/// count as a single row for the maxima. Tick levels with no entry count as zero.
		/// </summary>
		void Recalculate_Max_Values(DateTime cluster)
		{
			// A zero tick size would keep the loop below from ever advancing, so nothing is
			// computed until a tick size is set.
			if(EvraLor_TickSize == 0) return;
			
			decimal max_price = CLUSTERS[cluster].Keys.Max();
			decimal min_price = CLUSTERS[cluster].Keys.Min();
			
			long bar_ask = 0, bar_bid = 0;
			long bar_max_volume_ask = 0, bar_max_volume_bid = 0, bar_max_volume = 0, bar_max_delta = 0;
			long bar_total_volume = 0, bar_total_delta = 0;
			long bar_printed_ask = 0, bar_printed_bid = 0;
						
			for(decimal price = max_price; price >= min_price; price-= EvraLor_TickSize)
			{
				bar_ask = 0;
				bar_bid = 0;
				try
				{
					if(CLUSTERS[cluster].ContainsKey(price))
					{
						bar_ask = CLUSTERS[cluster][price].ask;
						bar_bid = CLUSTERS[cluster][price].bid;
					}
				}
				catch { }
				
				bar_printed_ask += bar_ask;
				bar_printed_bid += bar_bid;
				
				// The level below is rounded to the tick's digit count before the grouping
				// comparison.
				decimal lower_price_level = System.Math.Round(price - EvraLor_TickSize, EvraLor_TickSize_DigitsAfterComa);
				
				// Closing a group: its sums update the per-row maxima (volume, absolute delta,
				// ask, bid) and the bar totals, then restart. Example, with each tick its own
				// group: rows ask 3/bid 1 and ask 2/bid 5 give max volume 7, max delta 3, total
				// volume 11 and total delta -1.
				if(GroupPriceValue(lower_price_level) != GroupPriceValue(price) || price == min_price)
				{
					if(bar_max_volume < bar_printed_ask + bar_printed_bid)
						bar_max_volume = bar_printed_ask + bar_printed_bid;
					if(bar_max_delta < Math.Abs(bar_printed_ask - bar_printed_bid))
						bar_max_delta = Math.Abs(bar_printed_ask - bar_printed_bid);
					if(bar_max_volume_ask < System.Math.Abs(bar_printed_ask))
						bar_max_volume_ask = System.Math.Abs(bar_printed_ask);
					if(bar_max_volume_bid < System.Math.Abs(bar_printed_bid))
						bar_max_volume_bid = System.Math.Abs(bar_printed_bid);
					
					bar_total_volume += bar_printed_ask + bar_printed_bid;
					bar_total_delta += bar_printed_ask - bar_printed_bid;
					
					bar_printed_ask = 0;
					bar_printed_bid = 0;
				}
			}
			CANDLES[cluster].max_ask = bar_max_volume_ask;
			CANDLES[cluster].max_bid = bar_max_volume_bid;
			CANDLES[cluster].max_volume_size = bar_max_volume;
			CANDLES[cluster].max_delta_size = bar_max_delta;
			CANDLES[cluster].total_volume = bar_total_volume;
			CANDLES[cluster].total_delta = bar_total_delta;

			// find vah and val
			try
			{
				// value_area_volume is the volume to cut from the bar's extremes, not the volume
				// kept. With ValueAreaPercent 70 and total_volume 1000 it is round(30 * 1000 /
				// 100) = 300.
				long value_area_volume = (long)Math.Round((((double)(100 - ValueAreaPercent)) * (double)CANDLES[cluster].total_volume) / 100.0);
							
				long sum_top = 0;
				long sum_bottom = 0;
				
				decimal high_price = CANDLES[cluster].high;
				decimal low_price = CANDLES[cluster].low;
				
				// Cuts from the top or the bottom, always on the side with less cut so far (top on
				// ties), until the cut volume reaches the target or the edges meet; the edges left
				// become VAH and VAL. It walks from the candle's high and low using each row's
				// stored volume field.
				while((sum_top + sum_bottom < value_area_volume) && high_price > low_price)
				{
					if(sum_top <= sum_bottom)
					{	// move top high
						if(CLUSTERS[cluster].ContainsKey(high_price)) 
							sum_top += CLUSTERS[cluster][high_price].volume;
						high_price -= EvraLor_TickSize;
					}
					else
					{
						if(CLUSTERS[cluster].ContainsKey(low_price))
							sum_bottom += CLUSTERS[cluster][low_price].volume;
						low_price += EvraLor_TickSize;
					}
				}
				CANDLES[cluster].vah_price = high_price;
				CANDLES[cluster].val_price = low_price;
			}
			catch {}
						
		}

      	#endregion
		
		#region Events
		/// <summary>
		/// Resets all live-data state. The dictionaries are cleared under Receive_Object, the lock
		/// ProcessOnlineData holds while merging, so a merge does not run against half-cleared
		/// data.
		/// </summary>
		private void DefaultValues()
		{
			// Setting myUpdateTime to now makes the next IndicatorBuild call SetData at once.
			myUpdateTime = DateTime.Now;
			last_loaded = new DateTime(0);
			
			query_in_progress = false;
			
			EvraLor_Instrument = "";
			// A zero tick size keeps Recalculate_Max_Values inert until a tick size is assigned.
			EvraLor_TickSize = 0;
			
			// The authorizer is created on the chart's dispatcher and only when a chart exists; if
			// creation throws it stays null, so a later reset tries again.
			if(ChartControl != null && Authorizer == null)
				Dispatcher.InvokeAsync(() => { try{  Authorizer = new EvraLorTools.EvraLor_Authorizer(); }catch { } }); 

			try
			{
				lock(Receive_Object)
					if(CLUSTERS != null)
					{
					   	// clear all data
					    foreach(var item in CLUSTERS) 
						{ 
							try
							{
								// Each bar's price dictionary is emptied through its key before
								// the outer dictionaries are cleared; the outer collection itself
								// is not changed while it is enumerated.
								DateTime item2 = item.Key; 
								CLUSTERS[item2].Clear(); 
							}
							catch {}
						}
					    CLUSTERS.Clear();
						CANDLES.Clear();
					}
				
			}
			catch { }
			
			try
			{
				// Rebuilds the four summary-indicator lists from their text inputs; an exception
				// in one skips the ones after it.
				ProcessSummaryIndicators_Inputs(Summary_Indicators_Top_Input, Summary_Indicators_Top);
				ProcessSummaryIndicators_Inputs(Summary_Indicators_Bottom_Input, Summary_Indicators_Bottom);
				ProcessSummaryIndicators_Inputs(Summary_Indicators_AboveCandle_Input, Summary_Indicators_AboveCandle);
				ProcessSummaryIndicators_Inputs(Summary_Indicators_BelowCandle_Input, Summary_Indicators_BelowCandle);
			}
			catch { }
			
			MaxImbalanceStrike = 0;
			
			// ChartTickMultiplier is held within 1 to 1000.
			if(ChartTickMultiplier < 1)
				ChartTickMultiplier = 1;
			if(ChartTickMultiplier > 1000)
				ChartTickMultiplier = 1000;
			
			
			last_ask = 0;
			last_bid = 0;
			type_askbid = 0;
			
			DailyVolume = 0;
			
			last_price = 0;
			prev_price = 0;
			lastvolume = 0;
			
			tick_type = 0;
			prev_tick_type = 0;
			
			aggregate_volume = 0;
			master_tick_id = 0;
			master_price = 0;
			
			ticknumber = 0;
			
			tick_id = 0;
			
			// With DateTime.MinValue, the first merged packet is always later, so it starts fresh
			// per-minute tracking.
			LastClusterTime = DateTime.MinValue;
			CurrentCluster.Clear();
			ClusterAskData.Clear();
			ClusterBidData.Clear();
			LastCluster.Clear();
			LastClusterAskData.Clear();
			LastClusterBidData.Clear();
			
			market_data_open_price = 0;
			market_data_close_price = 0;
		}
		
		/// <summary>
		/// Rebuilds the list from space-separated names in the order typed. Tokens matching no
		/// indicator name are skipped, a repeated name is added again, and an empty input leaves
		/// the list empty. Example: tokens naming Delta then Volume yield [Delta, Volume].
		/// </summary>
		void ProcessSummaryIndicators_Inputs(string indicator_user_list, List<FootPrint_Summary_Indicator> Summary_Indicators_List)
		{
			Summary_Indicators_List.Clear();
			string[] data = indicator_user_list.Split(' ');
			int max_elem = data.Count();
			for(int i = 0; i < max_elem; i++)
			{
				if(data[i] == Summary_Indicators_Extensions.Name(FootPrint_Summary_Indicator.Volume))
					Summary_Indicators_List.Add(FootPrint_Summary_Indicator.Volume);
				if(data[i] == Summary_Indicators_Extensions.Name(FootPrint_Summary_Indicator.Delta))
					Summary_Indicators_List.Add(FootPrint_Summary_Indicator.Delta);
				if(data[i] == Summary_Indicators_Extensions.Name(FootPrint_Summary_Indicator.CumDelta))
					Summary_Indicators_List.Add(FootPrint_Summary_Indicator.CumDelta);
				if(data[i] == Summary_Indicators_Extensions.Name(FootPrint_Summary_Indicator.MinDelta))
					Summary_Indicators_List.Add(FootPrint_Summary_Indicator.MinDelta);
				if(data[i] == Summary_Indicators_Extensions.Name(FootPrint_Summary_Indicator.MaxDelta))
					Summary_Indicators_List.Add(FootPrint_Summary_Indicator.MaxDelta);
				if(data[i] == Summary_Indicators_Extensions.Name(FootPrint_Summary_Indicator.Delta_V))
					Summary_Indicators_List.Add(FootPrint_Summary_Indicator.Delta_V);
				             			
			}
		}
		
		/// <summary>
		/// Replaces the text box's own typing: only digits and a period are inserted, Backspace,
		/// Delete, Left and Right edit or move the caret, and Return or Tab hands focus back to the
		/// chart panel.
		/// </summary>
		void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {  
			// Marking every key handled stops WPF from inserting characters itself, so the box
			// changes only through the edits below, even for keys this handler ignores.
			e.Handled = true;
			
			System.Windows.Controls.TextBox sendertextbox = (System.Windows.Controls.TextBox)sender;

			string before_textbox_text = sendertextbox.Text;
			
			// Backspace removes the selection if there is one, otherwise the character before the
			// caret, and leaves the caret where that character was. Example: "123" with the caret
			// at 2 becomes "13" with the caret at 1.
			if (e.Key.ToString() == "Back" && sendertextbox.Text.Length > 0)
			{
				if(sendertextbox.SelectedText != "") 
				{
					int before_delete_selection = sendertextbox.SelectionStart;
					sendertextbox.Text = sendertextbox.Text.Remove(sendertextbox.SelectionStart, sendertextbox.SelectionLength);			
					sendertextbox.SelectionStart = before_delete_selection;
					return;
				}
				
				int iSs = sendertextbox.SelectionStart;
		
				if (iSs == 0) return;
				
				if (iSs <= sendertextbox.Text.Length)
				{
					string s1 = "";
					string s2 = "";
					int position_ptr = sendertextbox.Text.Length;
					
					s1 = sendertextbox.Text.Substring(0, (iSs - 1));
					s2 = sendertextbox.Text.Substring(iSs, (position_ptr - iSs));
					before_textbox_text = s1 + s2;
					sendertextbox.Text = before_textbox_text;
					sendertextbox.SelectionStart = iSs - 1;
				}
				
				return;
			}
			// Backspace in an empty box does nothing.
			if(e.Key.ToString()== "Back") 
				return;

			// Delete removes the selection or the character after the caret and keeps the caret in
			// place; at the end of the text nothing changes.
			if (e.Key.ToString() == "Delete" && sendertextbox.Text.Length > 0)
			{
				if(sendertextbox.SelectedText != "") 
				{
					int before_delete_selection = sendertextbox.SelectionStart;
					sendertextbox.Text = sendertextbox.Text.Remove(sendertextbox.SelectionStart, sendertextbox.SelectionLength);			
					sendertextbox.SelectionStart = before_delete_selection;
					return;
				}
				
				int iSs = sendertextbox.SelectionStart;
		
				if (iSs < sendertextbox.Text.Length)
				{
					string s1 = "";
					string s2 = "";
					
					s1 = sendertextbox.Text.Substring(0, iSs);			
					s2 = sendertextbox.Text.Substring(s1.Length + 1);			
					before_textbox_text = s1 + s2;
					sendertextbox.Text = before_textbox_text;
					sendertextbox.SelectionStart = iSs;
				}
				
				return;
			}
			if(e.Key.ToString() == "Delete") 
				return;
			
			
			// Caps Lock itself produces no character.
			if(e.Key.ToString() == "Capital") 
				return;
		
			// Left and Right move the caret by one, stopping at the start and end of the text.
			if(e.Key.ToString() == "Left")
            {
                if (sendertextbox.SelectionStart>0)
                    sendertextbox.SelectionStart = sendertextbox.SelectionStart -1;
				return;
            }
			if(e.Key.ToString() == "Right")
            {
                if (sendertextbox.SelectionStart < sendertextbox.Text.Length)
                    sendertextbox.SelectionStart = sendertextbox.SelectionStart+1;
				return;
            }
			
			if(e.Key == Key.Return || e.Key == Key.Tab) 
			{
				ChartPanel.Focus();
				return;
			}
			
			// The caret splits the text into a_ (before) and b_ (after); an empty box uses
			// position 0.
			int position = 0;
			
			if(sendertextbox.Text.Length > 0)
				position = sendertextbox.SelectionStart;
			
			string a_ = "", b_ = "";

			if(position < sendertextbox.Text.Length)
			{
				a_ = sendertextbox.Text.Substring(0, position);
				b_ = sendertextbox.Text.Substring(a_.Length);
			}
			else
				if(position != 0)
					a_ = sendertextbox.Text.Substring(0, position);
			
			string chtoadd = "";
			
			// Letter keys are cased by Shift or Caps Lock, but the filter below drops them.
			// Top-row digit names are two characters long, so they reach the digit mapping even
			// with Shift held. A period is accepted only when the caret is not at the start.
			if((System.Windows.Input.Keyboard.IsKeyToggled(Key.Capital) || System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift)) && e.Key.ToString().Length == 1)
			{
				chtoadd = e.Key.ToString();
			}
			else
			{
				if (e.Key.ToString().Length == 1)
				{
					chtoadd = e.Key.ToString().ToLower();
				}
				else
				{
					if(e.Key == Key.D0) chtoadd = "0";
					if(e.Key == Key.D1) chtoadd = "1";
					if(e.Key == Key.D2) chtoadd = "2";
					if(e.Key == Key.D3) chtoadd = "3";
					if(e.Key == Key.D4) chtoadd = "4";
					if(e.Key == Key.D5) chtoadd = "5";
					if(e.Key == Key.D6) chtoadd = "6";
					if(e.Key == Key.D7) chtoadd = "7";
					if(e.Key == Key.D8) chtoadd = "8";
					if(e.Key == Key.D9) chtoadd = "9";
					
					if(e.Key == Key.NumPad0) chtoadd = "0";
					if(e.Key == Key.NumPad1) chtoadd = "1";
					if(e.Key == Key.NumPad2) chtoadd = "2";
					if(e.Key == Key.NumPad3) chtoadd = "3";
					if(e.Key == Key.NumPad4) chtoadd = "4";
					if(e.Key == Key.NumPad5) chtoadd = "5";
					if(e.Key == Key.NumPad6) chtoadd = "6";
					if(e.Key == Key.NumPad7) chtoadd = "7";
					if(e.Key == Key.NumPad8) chtoadd = "8";
					if(e.Key == Key.NumPad9) chtoadd = "9";
					if(e.Key == Key.OemPeriod && position > 0) chtoadd = ".";
				}
			}

			if(chtoadd != "0" && chtoadd != "1" && chtoadd != "2" && chtoadd != "3" && chtoadd != "4" && chtoadd != "5" && chtoadd != "6" && chtoadd != "7" && chtoadd != "8" && chtoadd != "9" && chtoadd != ".")
				chtoadd = "";
			
			// A full box accepts no more characters, but a selection is still removed. A
			// MaxLength of 0 sets no limit.
			if(sendertextbox.MaxLength > 0 && sendertextbox.MaxLength <= sendertextbox.Text.Length)
				chtoadd = "";
			
			// With no selection the character goes in at the caret; with a selection it replaces
			// the selected text. Example: "12.5" with the caret at 2 and key 7 gives "127.5" and
			// the caret moves to 3.
			if(sendertextbox.SelectionLength == 0)
			{
				before_textbox_text = a_ + chtoadd + b_;
				sendertextbox.Text = before_textbox_text;
			}
			else
				sendertextbox.Text = sendertextbox.Text.Remove(sendertextbox.SelectionStart, sendertextbox.SelectionLength).Insert(sendertextbox.SelectionStart, chtoadd);
			
			if(chtoadd != "")
			{
				sendertextbox.SelectionStart = position + 1;
				return;
			}
			// When nothing was inserted the caret stays put, though a selection has still been
			// removed.
			sendertextbox.SelectionStart = position;
        }
		
        /// <summary>
        /// Timer callback that runs IndicatorBuild through TriggerCustomEvent; any exception it
        /// throws is discarded, so one failed build does not stop later ticks.
        /// </summary>
        void TimerEventProcessor(Object myObject, EventArgs myEventArgs) 
        {
            TriggerCustomEvent(o =>
            {
                try
                {
                    IndicatorBuild();
                }
                catch { }
            }, null);
        }
		
		/// <summary>
		/// Tallies local trades into per-minute, per-price ask and bid volumes. A tick whose master
		/// instrument name differs from EvraLor_Instrument, compared case-insensitively, turns the
		/// local feed off, and GetOnline then downloads data instead.
		/// </summary>
		protected override void OnMarketData(MarketDataEventArgs e)
		{
			if(got_access_denied) return;
			
			if(!UseLocalFeedData)
				return;
			
			if(e.Instrument.MasterInstrument.Name.ToUpper() != EvraLor_Instrument.ToUpper())
			{
				UseLocalFeedData = false;
				return;
			}
			
			// type_askbid records which side of the quote changed last (1 ask, 2 bid) and breaks
			// ties when classifying trades.
			if(e.MarketDataType == MarketDataType.Ask)
			{
				last_ask = (decimal) e.Price;
				type_askbid = 1;
			}
			if(e.MarketDataType == MarketDataType.Bid)
			{
				last_bid = (decimal) e.Price;
				type_askbid = 2;
			}
			if(e.MarketDataType == MarketDataType.DailyVolume)
			{
				DailyVolume = e.Volume;	
			}
			// Trades are ignored until a daily-volume update has arrived.
			if(e.MarketDataType == MarketDataType.Last && DailyVolume > 0)
			{
				last_price = (decimal) e.Price;
				lastvolume = e.Volume;
				
				// This minute string groups trades; a change of minute closes the previous group.
				lastticktime = e.Time.ToString("yyyyMMddHHmm");
				
				tick_id = DailyVolume + lastvolume; 
				
				// A trade at or above the ask counts as buying (1), at or below the bid as selling
				// (2); when both hold, as with equal ask and bid, the side that changed last wins.
				// A trade strictly inside the spread takes the side that changed last. Example:
				// bid 100.00, ask 100.25, trade at 100.25 gives 1.
				if(last_price >= last_ask && last_price > 0 && type_askbid == 1)
					tick_type = 1;
				else if(last_price <= last_bid && last_price > 0 && type_askbid == 2)
					tick_type = 2;				
				else if(last_price >= last_ask && last_price > 0)
					tick_type = 1;
				else if(last_price <= last_bid && last_price > 0)
					tick_type = 2;
				else
				{
					if(type_askbid == 1 && last_price > 0)
						tick_type = 1;
					else
						if(type_askbid == 2 && last_price > 0)
					    	tick_type = 2;

				}
				
				// myprice holds the price text with a period as decimal separator.
				myprice = last_price.ToString().Replace(",",".");


				// Only trades with a full quote and a classified side are accumulated.
				if(last_price > 0 && last_ask > 0 && last_bid > 0 && tick_type > 0 && type_askbid > 0) 
				{
					lock(OnlineObject)
					{
						// On a new minute the old minute is flushed first, while prevticktime
						// still names it. Only then are the accumulators cleared and the new open
						// taken; any other order would lose or mislabel the old minute.
						if(lastticktime != prevticktime)
						{
							OnlineProcessingAsync();
							market_data_open_price = last_price;
							CurrentCluster.Clear();
							ClusterAskData.Clear();
							ClusterBidData.Clear();
						}
						prevticktime = lastticktime;
						market_data_close_price = last_price;
						// The ask and bid dictionaries keep running totals for the whole minute;
						// CurrentCluster only marks prices traded since the last flush.
						if(!CurrentCluster.ContainsKey(last_price)) CurrentCluster.Add(last_price, true);
						if(!ClusterAskData.ContainsKey(last_price)) ClusterAskData.Add(last_price, 0);
						if(!ClusterBidData.ContainsKey(last_price)) ClusterBidData.Add(last_price, 0);
						if(tick_type == 1) ClusterAskData[last_price] += lastvolume;
						if(tick_type == 2) ClusterBidData[last_price] += lastvolume;		
					}
				}
				
				prev_price = last_price; 
				prev_tick_type = tick_type; 
				
				prevtime = e.Time;
			}
		}
		
		
		/// <summary>
		/// Serializes the prices traded since the last flush into one line. The line is
		/// "client:instrument:yyyyMMddHHmm00;open;close" followed by "|price;ask;bid" for each
		/// price. The volumes are the minute's running totals, and clearing only CurrentCluster
		/// keeps them, so later flushes in the same minute resend cumulative values. Nothing is
		/// appended when no price traded.
		/// </summary>
		protected void OnlineProcessingAsync()
		{
			string tempdata = "";
			
			// OnMarketData calls this while already holding OnlineObject; the lock is reentrant
			// for the same thread.
			lock(OnlineObject)
			{
				foreach(var cluster in CurrentCluster.Keys)
				{
					tempdata += "|" + cluster.ToString() + ";" + ClusterAskData[cluster].ToString() + ";" + ClusterBidData[cluster].ToString();
				}
				
				if(tempdata != "")
				{
					tempdata = evralor_client + ":" + EvraLor_Instrument + ":" + prevticktime + "00"
					+ ";" + market_data_open_price.ToString() 
					+ ";" + market_data_close_price.ToString()
					+ tempdata + "\n";
				
					CurrentCluster.Clear();					
				}
				
			}
			lock(OnlineDataObject)
				OnlineData += tempdata;
		}
		
		/// <summary>
		/// Flushes pending trades, then takes the whole buffer and leaves it empty, so each packet
		/// is handed out once.
		/// </summary>
		protected string OnlineProcessing()
		{
			OnlineProcessingAsync();
			
			string returnData = "";
			
			lock(OnlineDataObject)
			{
				returnData = OnlineData;
				OnlineData = "";
			}
			return returnData;
		}
		
		/// <summary>
		/// One update step: reads the local buffer or the remote service, depending on
		/// UseLocalFeedData, and merges and redraws only when text arrived. A remote error counts
		/// as no data.
		/// </summary>
		protected void GetOnline()
		{  
			if(got_access_denied) return;
			
			string tempOnline = "";
			if(UseLocalFeedData)
				tempOnline = OnlineProcessing();
			else
			{
				try { tempOnline = EvraLorTools.GetFootprintOnlineData(evralor_client); } catch { }
			}
			if(tempOnline != "")
			{
				ProcessOnlineData(tempOnline);
				ForceRefresh();
			}
		}
		
		
		/// <summary>
		/// Merges newline-separated packets into CLUSTERS and CANDLES. A header needs three ':'
		/// parts naming this client and instrument, then a time, open and close separated by ';';
		/// other lines are skipped. Each price entry's volumes are treated as the minute's running
		/// totals, so only the growth since the previous packet for that minute and price is added.
		/// An exception outside the header check stops the remaining lines.
		/// </summary>
		protected void ProcessOnlineData(string online)
		{
			if(online == "") return;

			decimal open_timestamp = 0, close_timestamp = 0;

			lock(Receive_Object)
			{
				try					
				{
					string[] data = online.Split('\n');  
					int max_string = data.Count();
					for(int i = 0; i < max_string; i++)
					{
						string[] data2 = data[i].Split('|');
						
						int max_elem = data2.Count();
						
						if(max_elem == 0) continue; // bad data packet
						
						string packet_instrument, packet_time;
						string client, market_instrument;
						DateTime packet_OpenTime;
						decimal price = 0;
						
						// master data
						try
						{
							string[] id_data = data2[0].Split(':');
							if(id_data.Count() != 3) continue; // bad data packet
							client = id_data[0];
							market_instrument = id_data[1];
							if(client != evralor_client) continue; // not for us
							if(market_instrument != EvraLor_Instrument) continue; // not for us
							string[] market_data = id_data[2].Split(';');
							if(market_data.Count() != 3) continue; // bad data packet							
							packet_instrument = market_instrument;
							packet_time = market_data[0];
							string temp_open_timestamp = market_data[1];
							string temp_close_timestamp = market_data[2];
							open_timestamp = EvraLorTools.ToDecimal(temp_open_timestamp);
							close_timestamp = EvraLorTools.ToDecimal(temp_close_timestamp);
							packet_OpenTime = DateTime.ParseExact(packet_time, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
							// Remote times are shifted by TMS hours; local times are used as they
							// are.
							if(!UseLocalFeedData)
								packet_OpenTime = packet_OpenTime.AddHours((TMS));
						}
						catch { continue; }// if some strange error
						
						// find candle in chart data
						var query = 
						from QQ in CANDLES
						where QQ.Key <= packet_OpenTime && packet_OpenTime < QQ.Key.AddMinutes(Period())
						select QQ.Key;
						DateTime PacketCluster;
						
						// A packet belongs to the bar whose range [key, key + Period() minutes)
						// contains its time; with several matches the last one is used.
						if(query.Count() == 0)
						{
							// With no match, the chart is asked for the bar at the packet time
							// plus one minute, and that bar's time minus Period() becomes the key.
							// A packet later than that bar's time is dropped. A new bar starts
							// with zeroed fields and fresh per-minute tracking.
							int BarIdx = ChartBars.GetBarIdxByTime(ChartControl, packet_OpenTime.AddMinutes(1));
							
							DateTime BarTime = ChartBars.GetTimeByBarIdx(ChartControl, BarIdx);
							
							PacketCluster = BarTime.AddMinutes(-Period());
	
							if(packet_OpenTime > BarTime) continue;
							
							if(!CLUSTERS.ContainsKey(PacketCluster))
							{
								CLUSTERS[PacketCluster] = new Dictionary<decimal, Cluster>();

								CANDLES[PacketCluster] = new Candle();
								
								CANDLES[PacketCluster].open = 0;
								CANDLES[PacketCluster].close = 0;
								CANDLES[PacketCluster].low = 0;
								CANDLES[PacketCluster].high = 0;
								
								CANDLES[PacketCluster].total_volume = 0;
								CANDLES[PacketCluster].total_delta = 0;
								CANDLES[PacketCluster].total_cumdelta = 0;
								CANDLES[PacketCluster].max_delta = 0;
								CANDLES[PacketCluster].min_delta = 0;
								
								CANDLES[PacketCluster].max_ask = 0;
								CANDLES[PacketCluster].max_bid = 0;
								CANDLES[PacketCluster].max_volume_size = 0;
								CANDLES[PacketCluster].max_delta_size = 0;
								
								CANDLES[PacketCluster].val_price = 0;
								CANDLES[PacketCluster].vah_price = 0;
								
								// CLEAR global delta calculations
								LastCluster.Clear();
								LastClusterAskData.Clear();
								LastClusterBidData.Clear();
								LastClusterTime = packet_OpenTime;
							}
						}
						else // exists
							PacketCluster = query.Last();
						
						// The packet's minute must end inside the bar. With Period() 5 and a bar
						// keyed 10:00, a 10:04 packet passes (10:05 is not after 10:05), while a
						// 10:05 packet is skipped.
						if(packet_OpenTime.AddMinutes(1) > PacketCluster.AddMinutes(Period())) continue;
						
						// A later minute restarts the per-price running totals, matching the
						// sender's totals, which restart every minute.
						if(packet_OpenTime > LastClusterTime)
						{	
							LastClusterTime = packet_OpenTime;
							LastCluster.Clear();
							LastClusterAskData.Clear();
							LastClusterBidData.Clear();
						}
						
						long RecvVolAsk = 0;
						long RecvVolBid = 0;

						// Prices are read through EvraLorTools.ToDecimal, and volumes are read as
						// 32-bit integers.
						for(int j = 1; j < max_elem; j++)
						{
							// price, ask, bid						
							string[] data3 = data2[j].Split(';');						
							if(data3.Count() != 3) continue;
													
							price = EvraLorTools.ToDecimal(data3[0]);
													
							long vol_ask = System.Convert.ToInt32(data3[1]);
							long vol_bid = System.Convert.ToInt32(data3[2]);
							
							// just in case
							if(CANDLES[PacketCluster].open == 0)
								CANDLES[PacketCluster].open = open_timestamp;
							// Open is filled once; close takes each packet's close; low and high,
							// with zero meaning unset, widen to each entry's price.
							CANDLES[PacketCluster].close = close_timestamp;
							if(CANDLES[PacketCluster].low == 0 || CANDLES[PacketCluster].low > price)
								CANDLES[PacketCluster].low = price;
							if(CANDLES[PacketCluster].high == 0 || CANDLES[PacketCluster].high < price)
								CANDLES[PacketCluster].high = price;
							
							// An existing row keeps its ask and bid so only the growth is added to
							// them.
							long prev_ask = 0, prev_bid = 0;							
							if(!CLUSTERS[PacketCluster].ContainsKey(price))
							{
								CLUSTERS[PacketCluster][price] = new Cluster();
								CLUSTERS[PacketCluster][price].volume = 0;
								CLUSTERS[PacketCluster][price].delta = 0;
								CLUSTERS[PacketCluster][price].ask = 0;
								CLUSTERS[PacketCluster][price].bid = 0;
							}
							else
							{
								prev_ask = CLUSTERS[PacketCluster][price].ask;
								prev_bid = CLUSTERS[PacketCluster][price].bid;
							}
							
							// global delta calculations
							if(!LastCluster.ContainsKey(price))
								LastCluster.Add(price, true);
							if(!LastClusterAskData.ContainsKey(price))
								LastClusterAskData.Add(price, 0);
							if(!LastClusterBidData.ContainsKey(price))
								LastClusterBidData.Add(price, 0);
								
							// RecvVolAsk and RecvVolBid are what this minute has already
							// contributed at this price. A received value below that is taken as
							// an increment and added to it; otherwise it is taken as the new
							// running total.
							RecvVolAsk = LastClusterAskData[price];
							RecvVolBid = LastClusterBidData[price];
								
							if(vol_ask < RecvVolAsk)
								vol_ask += RecvVolAsk;
							if(vol_bid < RecvVolBid)
								vol_bid += RecvVolBid;
							
							LastClusterAskData[price] = vol_ask;
							LastClusterBidData[price] = vol_bid;
							
							// end of delta calculations
							
							long temp_ask = prev_ask - RecvVolAsk + vol_ask;
							long temp_bid = prev_bid - RecvVolBid + vol_bid;

							// Rows and bar totals gain only the difference from the earlier value.
							// Example: a row with ask 10, 3 of it from this minute, gets a packet
							// with 5; it stores 5, the row becomes 10 - 3 + 5 = 12, and
							// total_volume grows by 2.
							CLUSTERS[PacketCluster][price].ask = temp_ask;
							CLUSTERS[PacketCluster][price].bid = temp_bid;
							CLUSTERS[PacketCluster][price].volume = temp_ask + temp_bid;
							CLUSTERS[PacketCluster][price].delta = temp_ask - temp_bid;
							
							CANDLES[PacketCluster].total_volume += (vol_ask - RecvVolAsk) + (vol_bid - RecvVolBid);
							CANDLES[PacketCluster].total_delta += (vol_ask - RecvVolAsk) - (vol_bid - RecvVolBid);
							
							// max_delta and min_delta track the highest and lowest running
							// total_delta during the bar; both start at zero.
							if(CANDLES[PacketCluster].max_delta < CANDLES[PacketCluster].total_delta)
								CANDLES[PacketCluster].max_delta = CANDLES[PacketCluster].total_delta;
							
							if(CANDLES[PacketCluster].min_delta > CANDLES[PacketCluster].total_delta)
								CANDLES[PacketCluster].min_delta = CANDLES[PacketCluster].total_delta;
							
						}
						
						// Rebuilds maxima and value area after each packet line; this overwrites
						// total_volume and total_delta with sums over the rows.
						Recalculate_Max_Values(PacketCluster);
					}
					
					// The close from the last parsed header becomes the current price.
					EvraLor_Current_Price = close_timestamp;
				
				}
				catch { }
			}
					
		}      
		
		/// <summary>
		/// Each timer call pulls live packets and follows the last bar, while SetData(false) runs
		/// at most once every UpdateFreq seconds.
		/// </summary>
		protected void IndicatorBuild()
		{
			ready_to_fetch = myUpdateTime <= DateTime.Now;
			if(ready_to_fetch)
			{
				myUpdateTime = DateTime.Now.AddSeconds(UpdateFreq);
				SetData(false);
			}
			
			GetOnline();
			
			Follow_Last_Bar();
		}	   
		
		/// <summary>
		/// The full name is returned only during the Configure state; otherwise a single space.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				if(State != State.Configure)
					return " ";
				return "EvraLor #Footprint";
			}
		}
		
		#endregion
		
    }
}
