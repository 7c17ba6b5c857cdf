/*
 * Fetches imbalance data for the chart's instrument over HTTP and parses the reply into the
 * indicator's shared state. SetData picks the symbol, checks the chart period and starts
 * Send_Query when Days is positive. Send_Query builds the query from the settings, sends it,
 * stores the reply body in Received_Data under the Receive_Object lock and then calls GetData.
 * GetData reads a header line, sends every further line to ProcessImbalanceLine, and then
 * recomputes MaxStrike and clamps the two major values to it. The query_in_progress flag keeps a
 * second request from starting while one is still running.
 */
#region Using declarations
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using ChartFutures = NinjaTrader.NinjaScript.AddOns.EvraLorTools.ChartFutures;
using NinjaTrader.NinjaScript.Indicators;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public partial class EvraLorImbalance : Indicator
	{
		/// <summary>
		/// Returns at once while a request is running, unless CancelPreviousRequests is true, in
		/// which case Send_Query also cancels the pending calls on the shared client.
		/// </summary>
		protected async System.Threading.Tasks.Task SetData(bool CancelPreviousRequests = false)
		{
			if ((query_in_progress)&&(!CancelPreviousRequests))
				return;
			
			// "AUTO" is kept when the enum is AUTO or has no matching case below.
			string chartsymbol = "AUTO";
			if (NinjaTraderInstrument != ChartFutures.AUTO)
			{
				switch (NinjaTraderInstrument)
				{
					// Futures cases give the exchange root symbol. Crypto cases drop the trailing
					// T of USDT (ADAUSDT gives "ADAUSD"), except Bitcoin and Ether, which send
					// only the base coin.
					case ChartFutures.AUDUSD__6A : chartsymbol = "6A"; break;
					case ChartFutures.GBPUSD__6B : chartsymbol = "6B"; break;
					case ChartFutures.USDCAD__6C : chartsymbol = "6C"; break;
					case ChartFutures.EURUSD__6E : chartsymbol = "6E"; break;
					case ChartFutures.USDJPY__6J : chartsymbol = "6J"; break;
					case ChartFutures.USDCHF__6S : chartsymbol = "6S"; break;
					case ChartFutures.NZDUSD__6N : chartsymbol = "6N"; break;
					case ChartFutures.USDMXN__6M : chartsymbol = "6M"; break;
					case ChartFutures.GC__XAUUSD_Gold : chartsymbol = "GC"; break;
					case ChartFutures.CL__Crude_Oil : chartsymbol = "CL"; break;
					case ChartFutures.ES__SP500 : chartsymbol = "ES"; break;
					case ChartFutures.NQ__Nasdaq100 : chartsymbol = "NQ"; break;
					case ChartFutures.MNQ__Micro_Nasdaq : chartsymbol = "MNQ"; break;
					case ChartFutures.YM__Dow_Jones_US30 : chartsymbol = "YM"; break;
					case ChartFutures.FDAX__Dax40 : chartsymbol = "FDAX"; break;
					case ChartFutures.RTY__Russel_2000 : chartsymbol = "RTY"; break;
					case ChartFutures.BRN__Brent_Oil : chartsymbol = "BRN"; break;
					case ChartFutures.NG__Natural__Gas : chartsymbol = "NG"; break;

					case ChartFutures.SI__XAGUSD_Silver : chartsymbol = "SI"; break;
					case ChartFutures.DX__Dollar_Index: chartsymbol = "DX"; break;
					case ChartFutures.FESX__Euro_Stoxx50: chartsymbol = "FESX"; break;
					case ChartFutures.ZB__US_Bonds: chartsymbol = "ZB"; break;
					case ChartFutures.HG__Copper: chartsymbol = "HG"; break;
					case ChartFutures.ZW__Wheat: chartsymbol = "ZW"; break;
					case ChartFutures.WIN__iBovespa: chartsymbol = "WIN"; break;
					case ChartFutures.WDO__USDBRL: chartsymbol = "WDO"; break;

					case ChartFutures.BTCUSDT__Bitcoin: chartsymbol = "BTC"; break;
					case ChartFutures.ETHUSDT__Etherium: chartsymbol = "ETH"; break;
					case ChartFutures.ADAUSDT__Cardano: chartsymbol = "ADAUSD"; break;
					case ChartFutures.APEUSDT__ApeCoin: chartsymbol = "APEUSD"; break;
					case ChartFutures.AVAXUSDT__Avalanche: chartsymbol = "AVAXUSD"; break;
					case ChartFutures.BNBUSDT__Binance_Coin: chartsymbol = "BNBUSD"; break;
					case ChartFutures.DOTUSDT__Polkadot: chartsymbol = "DOTUSD"; break;
					case ChartFutures.FTMUSDT__Fantom: chartsymbol = "FTMUSD"; break;
					case ChartFutures.GMTUSDT__Green_Metaverse: chartsymbol = "GMTUSD"; break;
					case ChartFutures.LINKUSDT__ChainLink: chartsymbol = "LINKUSD"; break;
					case ChartFutures.LITUSDT__Litentry: chartsymbol = "LITUSD"; break;
					case ChartFutures.LTCUSDT__LiteCoin: chartsymbol = "LTCUSD"; break;
					case ChartFutures.NEARUSDT__Near_Protocol: chartsymbol = "NEARUSD"; break;
					case ChartFutures.PEOPLEUSDT_ConstitutionDAO: chartsymbol = "PEOPLEUSD"; break;
					case ChartFutures.SOLUSDT__Solana: chartsymbol = "SOLUSD"; break;
					case ChartFutures.TRXUSDT__Tron: chartsymbol = "TRXUSD"; break;
					case ChartFutures.WAVESUSDT__Waves: chartsymbol = "WAVESUSD"; break;
					case ChartFutures.XRPUSDT__Ripples: chartsymbol = "XRPUSD"; break;
				}
			}
			
			chartsymbol = chartsymbol.ToUpper();
			
			// Uses the same "yyyy.MM.dd HH:mm" format that ProcessImbalanceLine expects back in
			// the timestamps of the reply.
			string timecurrent_in_NT = NinjaTrader.Core.Globals.ToApplicationTime(DateTime.Now).ToString("yyyy.MM.dd HH:mm");

			// The master instrument name is sent as the symbol parameter, and chartsymbol is sent
			// as the instrument parameter.
			string instrumentname = Instrument.MasterInstrument.Name;
			
			// Only Minute, Day and Week bars are queried. Any other type prints a message and
			// returns before query_in_progress is touched.
			if ((Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Minute)
            &&(Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Day)
            &&(Bars.BarsPeriod.BarsPeriodType != BarsPeriodType.Week))
			{
				Print("Invalid period of chart " + Bars.BarsPeriod.BarsPeriodType.ToString());
				return;
			}
			
			// When Days is zero or negative, no request goes out and only the authorization icon
			// is refreshed.
			if (Days > 0)
				Send_Query(instrumentname, Period(), timecurrent_in_NT, chartsymbol, last_loaded);
			else
				UpdateAuthorizationIcon();
				
		}
		
		private async System.Threading.Tasks.Task Send_Query(string symbol, int period, string timecurrent_in_NT, string chartinstrument, DateTime lastloaded)
		{
			string domain = "orderflow-data.example";
			string path = "/scripts/global_imbalance.php";
			
			// A zero period returns before query_in_progress is set, so later calls are not
			// blocked.
			if (period == 0)
				return;
			
			long oi_minorvalue = ImbalanceMinorValue;
			
			// AskBidMode adds 1 and ZeroSideMode adds 2: neither gives 0, AskBidMode alone gives
			// 1, ZeroSideMode alone gives 2, and both give 3.
			int datamode = 0;
			
			if ((AskBidMode) && (!ZeroSideMode)) datamode = 1;
			if ((!AskBidMode) && (ZeroSideMode)) datamode = 2;
			if ((AskBidMode) && (ZeroSideMode)) datamode = 3;

			// minratio10 sends the ratio times ten, rounded with the default to-even rule: 1.5
			// gives 15 and 2.25 gives 22. unfinished is 1 only when both of its flags are set, and
			// calculate_mode is "0" when CalculateMode is true.
			string querystring = "?symbol=" + symbol +
				"&timeframe=" + period +
				"&usertime=" + timecurrent_in_NT +
				"&instrument=" + chartinstrument +
				"&data_mode=" + datamode +
				"&calculate_mode=" + ((CalculateMode) ? "0" : "1") +
				"&minorvalue=" + oi_minorvalue +
				"&minratio10=" + Math.Round(MinimumRatio * 10, 0) +
				"&unfinished=" + ((Unfinished_Auctions && Calculate_HighestLowestPrice) ? "1" : "0") +
				"&mtgmt=" + "AUTO" +
				"&premium=" + "5.0" +
				"&ver=" + "5.2" +
				"&days=" + Days.ToString() +
				"&daysago=" + DaysAgo.ToString() +
				"&company=" + "NinjaTrader%20Indicators";

			// Stays empty on a failed status or an exception. An empty Received_Data makes GetData
			// return without parsing.
			string _Data = "";
			query_in_progress = true;

			string myquery = "https://" + domain + path + querystring;

			try
			{
				// A call cancelled here by a newer request throws in its own await and lands in
				// the catch below, so it stores an empty string.
				Client.CancelPendingRequests();
				System.Net.Http.HttpResponseMessage response = await Client.GetAsync(myquery);
				if (response.IsSuccessStatusCode)
				{
					string responseString = await response.Content.ReadAsStringAsync();

					_Data = responseString.ToString();
					// A reply starting with "alert" in any case means access was refused.
					// Authorization is refreshed and the same URL is requested once more. If that
					// retry fails, the first "alert" text is kept, and GetData flags it.
					if (_Data.Substring(0, 5).ToLower() == "alert")
					{
						await RefreshAuthorization();
						response = await Client.GetAsync(myquery);
						if (response.IsSuccessStatusCode)
						{
							responseString = await response.Content.ReadAsStringAsync();
							
							_Data = responseString.ToString();
						}
					}					
				}
			}
			catch
			{
				_Data = "";
			}
			
			// Written under the same lock that GetData uses to read and clear Received_Data.
			lock (Receive_Object)
			{
				Received_Data = _Data;
			}
			
			query_in_progress = false;

			GetData();
		}		
		
		protected async System.Threading.Tasks.Task GetData()
		{
			// A quick unlocked check that skips parsing and the icon update when nothing has
			// arrived.
			if (Received_Data == "")
				return;
			
			string Data = "";
			
			lock (Receive_Object)
			{
				Data = Received_Data;

				try
				{
					// An "alert" reply sets got_access_denied. The first normal reply after that
					// clears the flag and refreshes authorization again. A reply shorter than five
					// characters throws here, so nothing is parsed, but Received_Data is still
					// cleared below.
					if (Data.Substring(0,5).ToLower() == "alert")
						got_access_denied = true;
					else
						if (got_access_denied)
					{
						got_access_denied = false;
						RefreshAuthorization();
					}

					string[] result = Data.Split('\n');
					int l_result = result.Count();
					
					if (l_result > 0)
					try
					{
						string first_line = result[0].TrimStart(' ');

						// The GMT offset is the integer between the first '[' and ']' of the
						// header, so "[3]" gives 3. It is read only once, and only when '[' is not
						// the first character.
						if ((result[0].Length > 5) && (!GMT_SET))
						{
							int a = result[0].IndexOf('[');
							int b = result[0].IndexOf(']');
						
							if ((a > 0) && (b > 0))
							{
								GMT = System.Convert.ToInt32(result[0].Substring(a+1, (b-a)-1));
								GMT_SET = true;
							}
						}
						
						string[] firstline = first_line.Split(' ');
						// A header whose first word is "Imbalance" and fourth word is "Max"
						// supplies the instrument name as its second word. Fewer than four words
						// throws, and the catch skips this step.
						if ((firstline[0] == "Imbalance") && (firstline[3] == "Max"))
							EvraLor_Instrument = firstline[1];					
					}	
					catch { }						
					
					for (int i = 1; (i < l_result) && (l_result > 1); i++)
						this.ProcessImbalanceLine(result[i], (i == 1));
					
					int l_imb = 0;
					try
					{
						l_imb = IMBALANCE.Count();
					}
					catch { }

					// MaxStrike is the largest ask or bid among enabled imbalances. For example,
					// ask 120 with bid 80 and ask 50 with bid 200 give 200.
					if (l_imb > 0)
						MaxStrike = 0;
					
					long strikeask, strikebid;
					strikeask = 0; strikebid = 0;

					for (int u = 0; u < l_imb; u++)
					{
						if (IMBALANCE[u].enabled)
						{
							strikeask = IMBALANCE[u].ask;
							strikebid = IMBALANCE[u].bid;
	
							if (MaxStrike < strikeask)
								MaxStrike = strikeask;
		
							if (MaxStrike < strikebid)
								MaxStrike = strikebid;
						}
					}
					
					// With no nonzero enabled strike, MaxStrike falls back to the larger major
					// value, so the clamps below leave both major values as they were.
					if (MaxStrike == 0)
					{
						MaxStrike = (ImbalanceMajorValue > Alternative_ImbalanceMajorValue) ? ImbalanceMajorValue : Alternative_ImbalanceMajorValue;
					}
					
					if (ImbalanceMajorValue > MaxStrike)
						ImbalanceMajorValue = MaxStrike;

					if (Alternative_ImbalanceMajorValue > MaxStrike)
						Alternative_ImbalanceMajorValue = MaxStrike;

				}
				catch { }
			
				// Cleared inside the lock even when parsing threw, so the same reply is never
				// parsed twice.
				Received_Data = "";
			}
			
			UpdateAuthorizationIcon();
		}
		
		/// <summary>
		/// Dispatches on the first character of the line: '#' for highs and lows, '@' for the
		/// global cluster, '*' for the last cluster, and anything else for an imbalance record. The
		/// outer catch also absorbs an empty line, where line[0] throws.
		/// </summary>
		private void ProcessImbalanceLine(string line, bool remove_imbalances, bool evralor_confirmed = true)
		{
			try
			{
			string[] result = line.Split(';');

			// highs and lows
			if (line[0] == '#')
			{
				try
				{
					// The format is "#time;high;low". The entry is keyed by its time, so a
					// repeated time overwrites it, and it ends 24 hours later.
					if (result.Length < 3) return;
					
					string ntime = result[0].Substring(1);
					string highv = result[1];
					string lowv = result[2];
					
					DateTime ndt;
					ndt = DateTime.ParseExact(ntime, "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
					
					decimal high, low;
					
					high = highv.ToDecimal();
					low = lowv.ToDecimal();
					
					highlow hl = new highlow();
					hl.high = high;
					hl.low = low;
					hl.EndTime = ndt.AddHours(24);

					HighLow[ndt] = hl;
				}
				catch { }
				
				return;
			}
			
			// global cluster
			if (line[0] == '@')
			{
				try
				{
					// Needs exactly three '#'-separated parts: a prefix, a header whose fields 0,
					// 2 and 3 are the time, high and low, and a ';' list of price:ask:bid triples.
					string[] dataresult = line.Split('#');
					if (dataresult.Count() == 3)
					{
						string[] globalresult = dataresult[1].Split(';');

						DateTime ndt;
						ndt = DateTime.ParseExact(globalresult[0], "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
						
						// A newer timestamp clears all three maps and the high and low, then
						// adopts that time. High and low use 0 to mean unset, and they are widened
						// before the age check, so an older record can still widen them.
						if (GlobalClusterTime == "")
							GlobalClusterTime = globalresult[0];
						
						DateTime grt = DateTime.ParseExact(GlobalClusterTime, "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

						if (ndt > grt)
						{
							GlobalClusterTime = globalresult[0];
							GlobalCluster.Clear();

							GlobalClusterAskData.Clear();
							GlobalClusterBidData.Clear();
							
							globalClusterHigh = 0;
							globalClusterLow = 0;
							
							grt = ndt;
						}

						if ((globalClusterHigh < globalresult[2].ToDouble()) || (globalClusterHigh == 0))
							globalClusterHigh = globalresult[2].ToDouble();

						if ((globalClusterLow > globalresult[3].ToDouble()) || (globalClusterLow == 0))
							globalClusterLow = globalresult[3].ToDouble();
						
						// do not process the global cluster if the date is old
						if (ndt < grt)
							return;

						// Records with the current time merge, and each price keeps the largest
						// ask and bid seen. An ask or bid outside the int range throws and drops
						// the rest of the line.
						string[] clusterdata = dataresult[2].Split(';');
						for (int i = 0, l = clusterdata.Count(); i < l; i++)
						{
							string[] values = clusterdata[i].Split(':');
							if (values.Count() == 3)
							{
								double _price = values[0].ToDouble();
								long _ask = System.Convert.ToInt32(values[1]);
								long _bid = System.Convert.ToInt32(values[2]);

								if (!GlobalCluster.ContainsKey(_price))
									GlobalCluster.Add(_price, true);
								
								if (GlobalClusterAskData.ContainsKey(_price))
								{
									if (GlobalClusterAskData[_price] < _ask)
										GlobalClusterAskData[_price] = _ask;
								}
								else
									GlobalClusterAskData[_price] = _ask;
								
								if (GlobalClusterBidData.ContainsKey(_price))
								{
									if (GlobalClusterBidData[_price] < _bid)
										GlobalClusterBidData[_price] = _bid;
								}
								else
									GlobalClusterBidData[_price] = _bid;
							}
						}
					}
				}
				catch { }

				return;
			}			
			
			// last cluster
			if (line[0] == '*')
			{
				try
				{
					// Handled the same way as the global cluster, but with its own time and maps
					// and no high or low tracking.
					string[] dataresult = line.Split('#');
					if (dataresult.Count() == 3)
					{
						string[] lastresult = dataresult[1].Split(';');

						DateTime ndt;
						ndt = DateTime.ParseExact(lastresult[0], "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
						
						if (LastClusterTime == "")
							LastClusterTime = lastresult[0];
						
						DateTime lrt = DateTime.ParseExact(LastClusterTime, "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

						if (ndt > lrt)
						{
							LastClusterTime = lastresult[0];
							LastCluster.Clear();

							LastClusterAskData.Clear();
							LastClusterBidData.Clear();

							lrt = ndt;
						}

						// do not process the last cluster if the date is old
						if (ndt < lrt)
							return;

						string[] clusterdata = dataresult[2].Split(';');
						for (int i = 0, l = clusterdata.Count(); i < l; i++)
						{
							string[] values = clusterdata[i].Split(':');
							if (values.Count() == 3)
							{
								double _price = values[0].ToDouble();
								long _ask = System.Convert.ToInt32(values[1]);
								long _bid = System.Convert.ToInt32(values[2]);

								if (!LastCluster.ContainsKey(_price))
									LastCluster.Add(_price, true);
								
								if (LastClusterAskData.ContainsKey(_price))
								{
									if (LastClusterAskData[_price] < _ask)
										LastClusterAskData[_price] = _ask;
								}
								else
									LastClusterAskData[_price] = _ask;
								
								if (LastClusterBidData.ContainsKey(_price))
								{
									if (LastClusterBidData[_price] < _bid)
										LastClusterBidData[_price] = _bid;
								}
								else
									LastClusterBidData[_price] = _bid;
							}
						}
					}
				}
				catch { }

				return;
			}			
			
			// imbalances
			if (result.Count() >= 6)
			{
				int n = 0;
				try
				{
					n = IMBALANCE.Count();
				}
				catch { }
				
				DateTime wanttime = DateTime.MinValue; 
				double wantprice = 0;
				double barhigh = 0.0, barlow = 0.0;
				long askstrike=0, bidstrike=0;
				
				try
				{
					wanttime = DateTime.ParseExact(result[0], "yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture); 
					wantprice = result[1].ToDouble();
					askstrike = System.Convert.ToInt32(result[2]);
					bidstrike = System.Convert.ToInt32(result[3]);
					barhigh = result[4].ToDouble();
					barlow = result[5].ToDouble();
				}
				catch { }

				// A record is dropped only when its time or price could not be read.
				if ((wanttime == DateTime.MinValue) || (wantprice == 0))
					return;

				// remove all imbalances from this bar on, we now got the info
				if (remove_imbalances)
				{
					// Entries are disabled rather than removed, so their slots can be refilled by
					// matching records below.
					for (int i = 0; i < n; i++)
					{
						if (IMBALANCE[i].time >= wanttime)
						{
							IMBALANCE[i].ask = 0;
							IMBALANCE[i].bid = 0;
							IMBALANCE[i].enabled = false;
						}
					}
				}
	
				// Finds an entry by exact time and price. When none matches, ii ends equal to n
				// and the array grows by one slot for the new record.
				int ii;
				for (ii = 0; ii < n; ii++)
				{
					if ((wanttime == IMBALANCE[ii].time) && (wantprice == IMBALANCE[ii].price))
						break;
				}
				
				if (ii == n)
					System.Array.Resize(ref IMBALANCE, n + 1);

				IMBALANCE[ii].time = wanttime;
				IMBALANCE[ii].price = wantprice;
				IMBALANCE[ii].ask = askstrike;
				IMBALANCE[ii].bid = bidstrike;
				IMBALANCE[ii].barhigh = barhigh;
				IMBALANCE[ii].barlow = barlow;
				IMBALANCE[ii].enabled = true;
				IMBALANCE[ii].confirmed_by_evralor = evralor_confirmed;
				
				// After any stored imbalance, the next request asks for a single day.
				Days = 1;
			}
			}
			catch { }
		}
		
		#region GUI stuff
		/// <summary>
		/// Toggles alerts from the chart button and redraws its icon to match the new state.
		/// </summary>
		private void ChangeAlert(object sender, RoutedEventArgs rea)
		{
			Alert_Enabled = !Alert_Enabled;

			UpdateAlertIcon();
		}
		#endregion
	}
}
