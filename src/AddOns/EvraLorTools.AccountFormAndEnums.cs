/*
 * Handles the account panel of the authorizer window and declares the enums for instrument choice,
 * build periods, profile layouts and cell types. The left and right buttons switch between a view
 * mode with labels and an edit mode with input boxes by swapping their Click handlers. Saving in
 * edit mode writes the login and a Base64 form of the password to a per-user registry key, then
 * calls Authorisation and Authorizer_Screen. Get_LoginData_FromRegistry reads the same key back
 * into the shared login and password fields, so both sides must agree on value names and encoding.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Microsoft.Win32;
using NinjaTrader.Cbi;
using NinjaTrader.Custom;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Gui.NinjaScript;
using SharpDX;
using SharpDX.Direct2D1;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
#endregion

namespace NinjaTrader.NinjaScript.AddOns    // v2.0.5.0
{
	public partial class EvraLorTools : AddOnBase
	{
		public partial class EvraLor_Authorizer : System.Windows.Window
		{
			/// <summary>
			/// An empty login or password box keeps the values already held in the fields, so only
			/// a save with both boxes filled replaces the account.
			/// </summary>
			private void AuthRightButton_is_Save_MouseUp(object sender, RoutedEventArgs e) {
				string login = authcontrol_TextBox.Text;
				string pwd = authcontrol_PasswordBox.Password;
				if(login != "" && pwd != "") {
					EvraLor_Login = login;
					// The asterisk string is the placeholder that the Change Account handler puts
					// in the box, so an untouched box keeps the stored password instead of saving
					// the asterisks.
					if(pwd != "********") {
						EvraLor_Pwd = pwd;
					}
				}
				// The 128-character cap also applies to values read earlier from the registry,
				// even when the boxes were left empty.
				if(EvraLor_Login.Length > 128) {
					EvraLor_Login = EvraLor_Login.Substring(0, 128);
				}
				if(EvraLor_Pwd.Length > 128) {
					EvraLor_Pwd = EvraLor_Pwd.Substring(0, 128);
				}
				// Nothing is written unless both values are non-empty after trimming, so an empty
				// pair never overwrites a saved account.
				if(EvraLor_Login != "" && EvraLor_Pwd != "") {
					try {
						// CreateSubKey opens the key if it exists and creates it otherwise, so the
						// first save needs no separate setup.
						using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\EvraLor"))
						{
							if (key != null) {
								key.SetValue("Login", EvraLor_Login);
								// The password is stored as Base64 of its UTF-16 bytes: "ab"
								// becomes bytes 61 00 62 00 and is saved as "YQBiAA==", which
								// Get_LoginData_FromRegistry decodes back to "ab".
								key.SetValue("Password", Base64Encode(EvraLor_Pwd));
							}
						}
					} catch {
						MessageBox.Show("Error writing settings to registry. Use simple authorization by visiting https://my.portal.example");
					}
				}
				// Runs after every save, whether or not the registry write happened.
				Authorisation();
				Authorizer_Screen();
			}
			
			/// <summary>
			/// Switches to edit mode: the labels hide, the input boxes show, and the buttons become
			/// Cancel and Save.
			/// </summary>
			private void AuthLeftButton_is_Change_Account_MouseUp(object sender, RoutedEventArgs e) {
				authcontrol_Label_AuthLogin.Visibility = System.Windows.Visibility.Hidden;
				authcontrol_Label_AuthPassword.Visibility = System.Windows.Visibility.Hidden;
				authcontrol_TextBox.Visibility = System.Windows.Visibility.Visible;
				authcontrol_PasswordBox.Visibility = System.Windows.Visibility.Visible;
				authcontrol_TextBox.Text = EvraLor_Login;
				// The placeholder appears only when a login is known, so a first-time user starts
				// with an empty password box.
				if(EvraLor_Login != "") {
					authcontrol_PasswordBox.Password = "********";
				} else {
					authcontrol_PasswordBox.Password = "";
				}
				authcontrol_Button_AuthLeft.Content = "Cancel";
				// Each handler is removed before its replacement is added, so every button keeps
				// exactly one handler; without the removal a click would run both the old and new
				// actions.
				authcontrol_Button_AuthLeft.Click -= AuthLeftButton_is_Change_Account_MouseUp;
				authcontrol_Button_AuthLeft.Click += AuthLeftButton_is_Cancel_MouseUp;
				authcontrol_Button_AuthRight.Content = "Save";
				authcontrol_Button_AuthRight.Click -= AuthRightButton_is_Refresh_MouseUp;
				authcontrol_Button_AuthRight.Click += AuthRightButton_is_Save_MouseUp;
			}
			
			/// <summary>
			/// Returns to view mode without copying the box contents into the fields, so Cancel
			/// discards whatever was typed.
			/// </summary>
			private void AuthLeftButton_is_Cancel_MouseUp(object sender, RoutedEventArgs e) {
				authcontrol_Label_AuthLogin.Visibility = System.Windows.Visibility.Visible;
				authcontrol_Label_AuthPassword.Visibility = System.Windows.Visibility.Visible;
				authcontrol_TextBox.Visibility = System.Windows.Visibility.Hidden;
				authcontrol_PasswordBox.Visibility = System.Windows.Visibility.Hidden;
				authcontrol_Label_AuthLogin.Content = EvraLor_Login;
				authcontrol_Label_AuthPassword.Content = "********";
				authcontrol_Button_AuthLeft.Content = "Change Account";
				authcontrol_Button_AuthLeft.Click -= AuthLeftButton_is_Cancel_MouseUp;
				authcontrol_Button_AuthLeft.Click += AuthLeftButton_is_Change_Account_MouseUp;
				authcontrol_Button_AuthRight.Content = "Refresh";
				authcontrol_Button_AuthRight.Click -= AuthRightButton_is_Save_MouseUp;
				authcontrol_Button_AuthRight.Click += AuthRightButton_is_Refresh_MouseUp;
			}
			
			/// <summary>
			/// When the key does not exist, OpenSubKey returns null and the login and password
			/// fields keep their current values.
			/// </summary>
			private void Get_LoginData_FromRegistry() {
				// Any exception while reading clears both the login and the password.
				try {
					using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EvraLor"))
					{
						if (key != null) {
							Object loginObj = key.GetValue("Login");
							Object pwdObj = key.GetValue("Password");
							if(loginObj != null) {
								string loginString = loginObj.ToString();
								EvraLor_Login = loginString;
								// Cuts the string at its first NUL character; with no NUL, IndexOf
								// gives -1, Remove throws, the exception is swallowed and the
								// whole string is kept.
								try {
									EvraLor_Login = EvraLor_Login.Remove(loginString.IndexOf('\0'));
								} catch {}
							}
							if(pwdObj != null) {
								string pwdString = pwdObj.ToString();
								try {
									pwdString = pwdString.Remove(pwdString.IndexOf('\0'));
								} catch {}
								// An empty stored value leaves both the encoded and the decoded
								// password as they were.
								if(pwdString.Length > 0) {
									// EvraLor_PwdHash keeps the encoded text exactly as stored,
									// while EvraLor_Pwd gets the decoded text.
									EvraLor_PwdHash = pwdString;
									EvraLor_Pwd = Base64Decode(pwdString);
								}
							}
						}
					}
				} catch {EvraLor_Login = "";EvraLor_Pwd = "";}
			}

			/// <summary>
			/// Encodes the UTF-16 bytes of the text; a null input throws inside GetBytes and yields
			/// an empty string.
			/// </summary>
			private string Base64Encode(string plainText) {
				try {
					var plainTextBytes = System.Text.Encoding.Unicode.GetBytes(plainText);
					return System.Convert.ToBase64String(plainTextBytes);
				} catch {
					return "";
				}
			}
			
			/// <summary>
			/// Malformed Base64 yields an empty string, which Save then treats as a missing
			/// password.
			/// </summary>
			private string Base64Decode(string base64EncodedData) {
				try {
					var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
					return System.Text.Encoding.Unicode.GetString(base64EncodedBytes);
				} catch {
					return "";
				}
			}
			
			/// <summary>
			/// Only hides the window, so the same window object can be shown again.
			/// </summary>
			private void Button_Click(object sender, RoutedEventArgs e)
			{
			    window.Visibility = System.Windows.Visibility.Hidden;
            }
			
			private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://my.portal.example/") { UseShellExecute = true, WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal } );			    
			}
			
			/// <summary>
			/// The result of coded_login_and_password is appended after the question mark as the
			/// query string of the page that opens.
			/// </summary>
			private void Button_Click_1(object sender, RoutedEventArgs e)
			{
			    var codedLogPass = coded_login_and_password();
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://my.portal.example/en/manage?" + codedLogPass) { UseShellExecute = true, WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal } );			    
			}

			private void Button_Click_2(object sender, RoutedEventArgs e)
			{
			    var codedLogPass = coded_login_and_password();
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://my.portal.example/en/fund?" + codedLogPass) { UseShellExecute = true, WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal } );			    
			}

			private void Button_Click_3(object sender, RoutedEventArgs e)
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://portal.example/contacts") { UseShellExecute = true, WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal } );			    
			}

		}


		/// <summary>
		/// AUTO is -1, and the underscore-named members (0, 10, 20, 30, 40, 60) sit between
		/// numbered groups of instruments; values such as 9, 50 or 85 are not assigned to any
		/// member.
		/// </summary>
		public enum ChartFutures {
			AUTO					                    = -1,
			____________________							= 0,
			AUDUSD__6A				                    = 1,
			GBPUSD__6B				                    = 2,
			USDCAD__6C				                    = 3,
			EURUSD__6E				                    = 4,
			USDJPY__6J				                    = 5,
			USDCHF__6S				                    = 6,
			NZDUSD__6N				                    = 7,
			USDMXN__6M				                    = 8,
			___________________ 						= 10,
			GC__XAUUSD_Gold			                    = 11,
			CL__Crude_Oil			                    = 12,
			ES__SP500				                    = 13,
			NQ__Nasdaq100			                    = 14,
			YM__Dow_Jones_US30		                    = 15,
			FDAX__Dax40				                    = 16,
			RTY__Russel_2000		                    = 17,
			MNQ__Micro_Nasdaq		                    = 18,
			__________________  						= 20,
			BRN__Brent_Oil			                    = 21,
			NG__Natural__Gas		                    = 22,
			SI__XAGUSD_Silver		                    = 23,
			DX__Dollar_Index		                    = 24,
			FESX__Euro_Stoxx50		                    = 25,
			ZB__US_Bonds		                        = 26,
			HG__Copper              	                = 27,
			ZW__Wheat                  	                = 28,
			_________________   						= 30,
			WIN__iBovespa			                    = 31,
			WDO__USDBRL				                    = 32,
			________________    						= 40,
			BTCUSDT__Bitcoin		                    = 51,
			ETHUSDT__Etherium		                    = 52,
			_______________ 							= 60,
			ADAUSDT__Cardano		                    = 81,
			APEUSDT__ApeCoin		                    = 82,
			AVAXUSDT__Avalanche		                    = 83,
			BNBUSDT__Binance_Coin	                    = 84,
			DOTUSDT__Polkadot		                    = 86,
			FTMUSDT__Fantom			                    = 87,
			GMTUSDT__Green_Metaverse                    = 88,
			LINKUSDT__ChainLink		                    = 89,
			LITUSDT__Litentry		                    = 91,
			LTCUSDT__LiteCoin		                    = 92,
			NEARUSDT__Near_Protocol	                    = 93,
			PEOPLEUSDT_ConstitutionDAO                  = 94,
			SOLUSDT__Solana			                    = 95,
			TRXUSDT__Tron			                    = 96,
			WAVESUSDT__Waves		                    = 97,
			XRPUSDT__Ripples			                = 98
		}
		
		/// <summary>
		/// Up and Down carry their direction as the sign of the value, +1 and -1.
		/// </summary>
		public enum Direction { Up = 1, Down = -1 }
		
		/// <summary>
		/// Values are explicit and not in declaration order (Globex is 9, Previous_Weeks is 10), so
		/// code comparing or storing them must use the numbers, not the position in the list.
		/// </summary>
		public enum IndicatorBuildPeriods {Custom_Period = 0, per_Hour = 1, Daily = 2, Weekly = 3, Previous_Weeks = 10, Globex = 9, per_Asia = 4, per_Europe = 5, per_NYSE = 6, per_CME = 7, per_Contract = 8 }
        public enum OverlayData { No_Overlay, Delta, Ask_or_Bid }
        public enum ProfilePlacements { Profile_on_Chart, Left_Side_Profile, Right_Side_Profile }
        /// <summary>
        /// Only the first member has an explicit value; the rest count up from 0, so Volume_Profile
        /// is 0, Bid_Ask_Profile is 2 and Delta_Left is 18, and inserting a member shifts the
        /// number of every member after it.
        /// </summary>
        public enum ProfileTypes {
            Custom_From_Properties = -1, Volume_Profile, Delta_Profile, Bid_Ask_Profile, Volume_Profile_Right_Direction, Delta_Profile_Right_Direction, Delta_Negative_Left_Positive_Right, Volume_Right_Delta_Right, Volume_Right_Delta_Left, Volume_Right_Delta_Overlay, 
            Delta_Left_Volume_Right, Ask_Left_Bid_Right, Bid_Left_Ask_Right, BidAsk_Overlay_Right,
            BidAsk_Overlay_Left_Volume_Right, Volume_Right_BidAsk_Overlay, BidAsk_Overlay_Left_Delta_Right, 
            Bid_Left_Ask_Right_Volume_Right, Volume_Left, Delta_Left}
        
        public enum cell_proportions {equal, first_cell_bigger, last_cell_bigger, middle_cell_bigger }
        /// <summary>
        /// The first five members count up from 0; each later pair shares a tens group with the
        /// left member even and the right member the next odd value, for example volume_left 10 and
        /// volume_right 11.
        /// </summary>
        public enum cell_types {
            not_used, volume, delta, bid_x_ask, ask_x_bid,
            volume_left  = 10, volume_right  = 11,
            delta_both_left  = 20, delta_both_right  = 21,
            delta_negative_left = 22, delta_negative_right = 23,
            delta_positive_left = 24, delta_positive_right = 25,
            delta_over_volume_left = 30, delta_over_volume_right = 31,
            ask_left = 40, ask_right = 41, bid_left = 42, bid_right = 43,
            ask_or_bid_left = 44, ask_or_bid_right = 45,
            ask_bid_over_volume_left = 50, ask_bid_over_volume_right = 51
            }

	} //public class EvraLorTools
} //namespace NinjaTrader.NinjaScript.AddOns
