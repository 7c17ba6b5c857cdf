/*
 * Builds a fixed-size WPF window that shows an account's login, balance, access state and
 * subscription status, and updates that state by querying a remote authorization endpoint. The
 * constructor creates the inner window, and Build_Window places the controls on one canvas, loads
 * the stored login data and draws the read-only screen. Authorisation builds a checksummed query
 * from the stored login and sends a blocking HTTP GET. It keeps the reply's first character as a
 * subscription code and, for some codes, a balance and an expiration date. GetAuthStatus reduces
 * that code to a status number and RefreshWindow turns it into label texts and colours. Closing
 * only hides the window, so the instance keeps its state between shows.
 */
#region Using declarations
using System;
    using System.Net.Http;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using SharpDX.DirectWrite;
using Registry = Microsoft.Win32.Registry;
using NinjaTrader.Core;
#endregion
using System.Windows.Controls;


// This namespace holds all market analyzer add ons in this folder and is required. Do not change it.
namespace NinjaTrader.NinjaScript.AddOns
{
    public partial class EvraLorTools : AddOnBase
    {
       
      public partial class EvraLor_Authorizer : Window
      {
            // The window the indicators show, close and drop; Build_Window lays it out.
            public Window window;

            /// <summary>
            /// Root of the layout; its only child is the canvas below, which holds the other
            /// controls.
            /// </summary>
            private Grid authcontrol_Grid;
            /// <summary>
            /// Controls are placed on this canvas by their left and top margins, used as x and y
            /// offsets. The left panel sits at x 20, the divider at x 170, and the right panel's
            /// captions, colons and values at x 190, 310 and 340.
            /// </summary>
            private Canvas authcontrol_Canvas;
            private System.Windows.Controls.Image authcontrol_Image_Logo;
            /// <summary>
            /// Input controls for editing the login; they start hidden and share the position of
            /// the login and password value labels.
            /// </summary>
            private TextBox authcontrol_TextBox;
            private PasswordBox authcontrol_PasswordBox;
            private System.Windows.Shapes.Rectangle authcontrol_Rectangle1, authcontrol_Rectangle2;
            private Button authcontrol_Button_AuthLeft;
            private Button authcontrol_Button_AuthRight;
            private Button authcontrol_Button_Close;
            private Button authcontrol_Button_Contacts;
            private Button authcontrol_Button_FundAnAccount;
            private Button authcontrol_Button_ManageSubscription;
            private Label authcontrol_Label_Access;
            private Label authcontrol_Label_Access2dots;
            private Label authcontrol_Label_AccessValue;
            private Label authcontrol_Label_AuthLogin;
            private Label authcontrol_Label_AuthPassword;
            private Label authcontrol_Label_AuthSubscription;
            private Label authcontrol_Label_AuthSubscriptionSep;
            private Label authcontrol_Label_AuthSubscriptionValue;
            private Label authcontrol_Label_Authorization;
            private Label authcontrol_Label_AuthorizationSep;
            private Label authcontrol_Label_AuthorizationValue;
            private Label authcontrol_Label_Balance;
            private Label authcontrol_Label_Balance2dots;
            private Label authcontrol_Label_BalanceValue;
            private Label authcontrol_Label_EvraLorManager;
            private Label authcontrol_Label_EvraLorManagerBuild;
            private Label authcontrol_Label_Expiration;
            private Label authcontrol_Label_ExpirationSep;
            private Label authcontrol_Label_ExpirationValue;
            private Label authcontrol_Label_LastConnection;
            private Label authcontrol_Label_LastConnectionSep;
            private Label authcontrol_Label_LastConnectionValue;
            private Label authcontrol_Label_Login;
            private Label authcontrol_Label_Login2dots;
            private Label authcontrol_Label_Password;
            private Label authcontrol_Label_Password2dots;
            private Label authcontrol_Label_Text1;
            private Label authcontrol_Label_Text2;
            private Label authcontrol_Label_Text3;

            // Account state: the stored login, the server's last answer and what the window shows of it.
            private string EvraLor_Login = "", EvraLor_Pwd = "", EvraLor_PwdHash = "";
            /// <summary>
            /// auth_subscription holds the last code the server sent, and 0 means no code has been
            /// read yet. AuthStatus is recomputed from it by each GetAuthStatus call.
            /// </summary>
            private int auth_subscription, AuthStatus;
            /// <summary>
            /// MinValue means "no value": RefreshWindow shows a date only when it differs from
            /// MinValue, and GetAuthStatus skips the near-expiry check for it.
            /// </summary>
            private DateTime ExpirationDate = DateTime.MinValue, LastConnection = DateTime.MinValue;
            private string Expiration;
            /// <summary>
            /// "--.--" matches the label's starting text, and RefreshWindow treats it as "no
            /// balance received".
            /// </summary>
            private string Balance = "--.--";
            /// <summary>
            /// Empty until RefreshWindow recognises a code; while empty, the Access label keeps its
            /// starting "?".
            /// </summary>
            private string AccessOnOff = "";

            /// <summary>
            /// The control actually shown is the separate window field. It must exist before
            /// Build_Window runs, because Build_Window writes its size, title and content.
            /// </summary>
            public EvraLor_Authorizer()
            {
                window = new Window();
                Build_Window();
            }

            // =================================================================
            // FORMATION DE LA FENETRE
            // =================================================================
  
            public void Build_Window()
            {
                // The size is fixed and resizing is disabled because every control sits at an
                // absolute canvas offset laid out for 550 by 400.
                window.Width = 550;
                window.Height = 400;
                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                // Centres the window horizontally (275 is half of 550) and places it 50 pixels
                // above the vertical centre (250 is 50 more than half of 400). On a 1920 by 1080
                // screen, Top is 540 - 250 = 290 and Left is 960 - 275 = 685.
                window.Top = SystemParameters.PrimaryScreenHeight / 2 - 250;
                window.Left = SystemParameters.PrimaryScreenWidth / 2 - 275;
                window.Title = "EvraLor Account Information";


                authcontrol_Grid = new Grid
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = new SolidColorBrush(Colors.Green),
                };
                window.Content = authcontrol_Grid;

               authcontrol_Canvas = new System.Windows.Controls.Canvas
               {
                   HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                   VerticalAlignment = System.Windows.VerticalAlignment.Top,
               };

                authcontrol_Grid.Children.Add(authcontrol_Canvas);


                // -------------- LOGO --------------------
                authcontrol_Image_Logo = new System.Windows.Controls.Image();
                authcontrol_Image_Logo.Width = 120;
                authcontrol_Image_Logo.Height = 100;
                authcontrol_Image_Logo.Margin = new Thickness(20, 20, 0, 0);

                // The logo bytes come from the Base64 text that EvraLor_Logo_Image returns;
                // invalid Base64 would make Convert.FromBase64String throw here and stop the
                // window from being built.
                var imageArr = Convert.FromBase64String(EvraLor_Logo_Image());
                var image_ms = new System.IO.MemoryStream(imageArr);
                var imageSource = new System.Windows.Media.Imaging.BitmapImage();
                imageSource.BeginInit();
                // OnLoad makes the BitmapImage read the whole stream during EndInit, so the image
                // does not depend on the memory stream afterwards.
                imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                imageSource.StreamSource = image_ms;
                imageSource.EndInit();

                authcontrol_Image_Logo.Source = imageSource;

                authcontrol_Canvas.Children.Add(authcontrol_Image_Logo);


                //-------- LEFT PART  -------------------
                authcontrol_Label_Balance = new System.Windows.Controls.Label
                {
                    Content = "Balance",
                    Margin = new Thickness(20, 135, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Balance);

                authcontrol_Label_Balance2dots = new System.Windows.Controls.Label
                {
                    Content = ":",
                    Margin = new Thickness(80, 135, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Balance2dots);

                // Starts as "--.--"; RefreshWindow replaces it only when a real balance has been
                // stored.
                authcontrol_Label_BalanceValue = new System.Windows.Controls.Label
                {
                    Content = "--.--",
                    Margin = new Thickness(100, 135, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_BalanceValue);
                authcontrol_Label_Access = new System.Windows.Controls.Label
                {
                    Content = "Access",
                    Margin = new Thickness(20, 160, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Access);

                authcontrol_Label_Access2dots = new System.Windows.Controls.Label
                {
                    Content = ":",
                    Margin = new Thickness(80, 160, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Access2dots);

                // Shows "?" until RefreshWindow sets On or Off and colours the text green or red.
                authcontrol_Label_AccessValue = new System.Windows.Controls.Label
                {
                    Name = "AccessValue",
                    Content = "?",
                    Margin = new Thickness(100, 160, 0, 0),
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_AccessValue);



               // The three left-side buttons get their click handlers here, once, unlike the two
               // account buttons on the right, whose handlers are swapped by Authorizer_Screen.
               authcontrol_Button_ManageSubscription = new System.Windows.Controls.Button
                {
                    Content = "Manage Subscription",
                    Margin = new Thickness(20, 200, 0, 0),
                    Width = 120,
                    MaxWidth = 120,
                    MinHeight = 25,
                    Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                    Foreground = new SolidColorBrush(Colors.Black),
                    FontSize = 12,
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                };
                authcontrol_Button_ManageSubscription.Click += new RoutedEventHandler(Button_Click_1);
                authcontrol_Canvas.Children.Add(authcontrol_Button_ManageSubscription);


                authcontrol_Button_FundAnAccount = new System.Windows.Controls.Button
                {
                    Content = "Fund Account",
                    Margin = new Thickness(20, 230, 0, 0),
                    Width = 120,
                    MaxWidth = 120,
                    MinHeight = 25,
                    Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                    Foreground = new SolidColorBrush(Colors.Black),
                    FontSize = 12,
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                };
                authcontrol_Button_FundAnAccount.Click += new RoutedEventHandler(Button_Click_2);
                authcontrol_Canvas.Children.Add(authcontrol_Button_FundAnAccount);
              authcontrol_Button_Contacts = new System.Windows.Controls.Button
                {
                    Content = "Contacts",
                    Margin = new Thickness(20, 270, 0, 0),
                    Width = 120,
                    MaxWidth = 120,
                    MinHeight = 25,
                    Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                    Foreground = new SolidColorBrush(Colors.Black),
                    FontSize = 12,
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                };
                authcontrol_Button_Contacts.Click += new RoutedEventHandler(Button_Click_3);
                authcontrol_Canvas.Children.Add(authcontrol_Button_Contacts);


                // Fixed product name and build text shown under the left buttons; nothing updates
                // them.
                authcontrol_Label_EvraLorManager = new System.Windows.Controls.Label
                {
                    Content = "EvraLor Manager",
                    Margin = new Thickness(18, 305, 0, 0),
                    FontSize = 12,
                    FontWeight = FontWeights.Normal,
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_EvraLorManager);

                authcontrol_Label_EvraLorManagerBuild = new System.Windows.Controls.Label
                {
                    Content = "Build: 3.1 for NinjaTrader",
                    Margin = new Thickness(20, 321, 0, 0),
                    FontSize = 10,
                    FontWeight = FontWeights.Normal,
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_EvraLorManagerBuild);


                //------------222-----------------

                authcontrol_Rectangle1 = new System.Windows.Shapes.Rectangle
                {
                    Stroke = new SolidColorBrush(Colors.Black),
                    Margin = new Thickness(170, 10, 0, 0),
                    Height = 340,
                    Width = 1,
                    StrokeThickness = 1,
                };
                // Rectangle1 is a 1-pixel-wide, 340-tall vertical divider at x 170 separating the
                // two panels; Rectangle2 is a horizontal rule at y 190 separating the login area
                // from the status area.
                authcontrol_Canvas.Children.Add(authcontrol_Rectangle1);

                authcontrol_Rectangle2 = new System.Windows.Shapes.Rectangle
                {
                    Stroke = new SolidColorBrush(Colors.Black),
                    Margin = new Thickness(170, 190, 0, 0),
                    Height = 1,
                    Width = 350,
                    StrokeThickness = 1,
                };
                authcontrol_Canvas.Children.Add(authcontrol_Rectangle2);

                authcontrol_Label_Text1 = new System.Windows.Controls.Label
                {
                    Content = "Please, enter your login and password that you used  ",
                    Margin = new Thickness(190, 20, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Text1);

                authcontrol_Label_Text2 = new System.Windows.Controls.Label
                {
                    Content = "when registering on the site",
                    Margin = new Thickness(190, 40, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Text2);

                // Label_MouseDown handles clicks on this blue, hand-cursor label; it is placed at
                // x 342 to follow the Text2 line at the same height.
                authcontrol_Label_Text3 = new System.Windows.Controls.Label
                {
                    Content = "https://my.evralor.example",
                    Margin = new Thickness(342, 40, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Foreground = new SolidColorBrush(Colors.Blue),
                    Cursor = Cursors.Hand,
                };
                authcontrol_Label_Text3.MouseDown += new System.Windows.Input.MouseButtonEventHandler(Label_MouseDown);
                authcontrol_Canvas.Children.Add(authcontrol_Label_Text3);

                //---------------------------
                authcontrol_Label_Login = new System.Windows.Controls.Label
                {
                    Content = "EvraLor Login",
                    Margin = new Thickness(190, 80, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Login);

                authcontrol_Label_Password = new System.Windows.Controls.Label
                {
                    Content = "Password",
                    Margin = new Thickness(190, 105, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Password);

                authcontrol_Label_Login2dots = new System.Windows.Controls.Label
                {
                    Content = ":",
                    Margin = new Thickness(310, 80, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Login2dots);

                authcontrol_Label_Password2dots = new System.Windows.Controls.Label
                {
                    Content = ":",
                    Margin = new Thickness(310, 105, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Password2dots);

                // No click handler is attached to either account button here. Authorizer_Screen
                // attaches the Change Account and Refresh handlers and removes the Cancel and Save
                // ones, so the button text and behaviour are set together there.
                authcontrol_Button_AuthLeft = new System.Windows.Controls.Button
                {
                    Name = "AuthLeftButton",
                    Content = "Change Account",
                    Margin = new Thickness(210, 150, 0, 0),
                    Width = 100,
                    MinHeight = 18,
                    Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                    Foreground = new SolidColorBrush(Colors.Black),
                    FontSize = 12,
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Button_AuthLeft);

                authcontrol_Button_AuthRight = new System.Windows.Controls.Button
                {
                    Name = "AuthRightButton",
                    Content = "Refresh",
                    Margin = new Thickness(375, 150, 0, 0),
                    Width = 100,
                    MinHeight = 18,
                    Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                    Foreground = new SolidColorBrush(Colors.Black),
                    FontSize = 12,
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Button_AuthRight);

                //Labels-------------------
                authcontrol_Label_LastConnection = new System.Windows.Controls.Label
                {
                    Name = "LastConnectionLabel",
                    Content = "Last Connection",
                    Margin = new Thickness(190, 200, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Visibility = System.Windows.Visibility.Hidden,
                };
                // The status captions and their colons start Hidden. RefreshWindow makes each pair
                // visible once it has a value for that row and never hides them again.
                authcontrol_Canvas.Children.Add(authcontrol_Label_LastConnection);

                authcontrol_Label_LastConnectionSep = new System.Windows.Controls.Label
                {
                    Name = "LastConnectionLabelSep",
                    Content = ":",
                    Margin = new Thickness(310, 200, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Visibility = System.Windows.Visibility.Hidden,
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_LastConnectionSep);

                authcontrol_Label_Authorization = new System.Windows.Controls.Label
                {
                    Name = "AuthorizationLabel",
                    Content = "Authorization",
                    Margin = new Thickness(190, 225, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Visibility = System.Windows.Visibility.Hidden,
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Authorization);

                authcontrol_Label_AuthorizationSep = new System.Windows.Controls.Label
                {
                    Name = "AuthorizationLabelSep",
                    Content = ":",
                    Margin = new Thickness(310, 225, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Visibility = System.Windows.Visibility.Hidden,
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_AuthorizationSep);

                authcontrol_Label_AuthSubscription = new System.Windows.Controls.Label
                {
                    Name = "AuthSubscriptionLabel",
                    Content = "Subscription",
                    Margin = new Thickness(190, 250, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Visibility = System.Windows.Visibility.Hidden,
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_AuthSubscription);

                authcontrol_Label_AuthSubscriptionSep = new System.Windows.Controls.Label
                {
                    Name = "AuthSubscriptionLabelSep",
                    Content = ":",
                    Margin = new Thickness(310, 250, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Visibility = System.Windows.Visibility.Hidden,
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_AuthSubscriptionSep);
                authcontrol_Label_Expiration = new System.Windows.Controls.Label
                {
                    Name = "ExpirationLabel",
                    Content = "Expiration Date",
                    Margin = new Thickness(190, 275, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Visibility = System.Windows.Visibility.Hidden,
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_Expiration);

                authcontrol_Label_ExpirationSep = new System.Windows.Controls.Label
                {
                    Name = "ExpirationLabelSep",
                    Content = ":",
                    Margin = new Thickness(310, 275, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                    Visibility = System.Windows.Visibility.Hidden,
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_ExpirationSep);

                // The value labels are visible from the start but empty, so a row shows nothing
                // until RefreshWindow writes its value and reveals the caption beside it.
                authcontrol_Label_LastConnectionValue = new System.Windows.Controls.Label
                {
                    Name = "LastConnectionValue",
                    Content = "",
                    Margin = new Thickness(340, 200, 0, 0),
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_LastConnectionValue);

                authcontrol_Label_AuthorizationValue = new System.Windows.Controls.Label
                {
                    Name = "AuthorizationValue",
                    Content = "",
                    Margin = new Thickness(340, 225, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Green),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_AuthorizationValue);

                authcontrol_Label_AuthSubscriptionValue = new System.Windows.Controls.Label
                {
                    Name = "AuthSubscriptionValue",
                    Content = "",
                    Margin = new Thickness(340, 250, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Green),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_AuthSubscriptionValue);

                authcontrol_Label_ExpirationValue = new System.Windows.Controls.Label
                {
                    Name = "ExpirationValue",
                    Content = "",
                    Margin = new Thickness(340, 275, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Green),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_ExpirationValue);

                // Read-only display of the stored login; Authorizer_Screen shows the login here
                // and shows "********" in the password label whenever a login is stored.
                authcontrol_Label_AuthLogin = new System.Windows.Controls.Label
                {
                    Name = "Auth_Username",
                    Content = "",
                    Margin = new Thickness(340, 80, 0, 0),
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_AuthLogin);

                authcontrol_Label_AuthPassword = new System.Windows.Controls.Label
                {
                    Name = "Auth_Password",
                    Content = "",
                    Margin = new Thickness(340, 105, 0, 0),
                    Foreground = new SolidColorBrush(Colors.Black),
                };
                authcontrol_Canvas.Children.Add(authcontrol_Label_AuthPassword);

                //Close
                authcontrol_Button_Close = new System.Windows.Controls.Button
                {
                    Content = "Close",
                    Margin = new Thickness(290, 318, 0, 0),
                    Width = 100,
                    MinHeight = 18,
                    Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                    Foreground = new SolidColorBrush(Colors.Black),
                    FontSize = 12,
                    FontFamily = new System.Windows.Media.FontFamily("Calibri, Arial"),
                };
                // Close is wired to Button_Click; closing through the title bar goes through
                // Window_Closing instead.
                authcontrol_Button_Close.Click += new RoutedEventHandler(Button_Click);
                authcontrol_Canvas.Children.Add(authcontrol_Button_Close);

                ////textbox
                authcontrol_TextBox = new System.Windows.Controls.TextBox
                {
                    Name = "Input_Username",
                    Visibility = System.Windows.Visibility.Hidden,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Margin = new Thickness(340, 86, 0, 0),
                    Text = "",
                    TextWrapping = System.Windows.TextWrapping.NoWrap,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    FontSize = 11,
                    Width = 150,
                    Height = 18,
                };
                // The text box and password box overlap the login and password value labels,
                // offset by 6 pixels vertically; Authorizer_Screen hides them and shows the
                // labels.
                authcontrol_Canvas.Children.Add(authcontrol_TextBox);

                authcontrol_PasswordBox = new System.Windows.Controls.PasswordBox
                {
                    Name = "Input_Password",
                    Password = "",
                    Visibility = System.Windows.Visibility.Hidden,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Margin = new Thickness(340, 111, 0, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    FontSize = 11,
                    Width = 150,
                    Height = 18,
                };
                authcontrol_Canvas.Children.Add(authcontrol_PasswordBox);

                // The closing handler keeps the window object alive so it can be shown again with
                // its state.
                window.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);

                // The stored login data is loaded before the first draw, so Authorizer_Screen can
                // show the saved login right away.
                Get_LoginData_FromRegistry();
                Authorizer_Screen();
            }


            /// <summary>
            /// Shows the inner window field, not this instance. When GetAuthStatus returns 0, it
            /// queries the server first, then redraws and brings the window to the front.
            /// </summary>
            public void Show()
            {
                // Status 0 covers "no code yet", code 4 and any unrecognised code, so opening the
                // window in any of those states sends a new request, and the other states reuse
                // the last answer.
                if (GetAuthStatus() == 0)
                {
                    Authorisation();
                }
                Authorizer_Screen();
                window.Show();
                window.Focus();
            }

            /// <summary>
            /// Cancelling the close and hiding the window instead means Show can bring back the
            /// same window with its controls and account state unchanged.
            /// </summary>
            public void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
            {
                e.Cancel = true;
                window.Visibility = System.Windows.Visibility.Hidden;
            }

            /// <summary>
            /// Resets the right panel to its read-only mode: labels visible, input boxes hidden,
            /// buttons labelled Change Account and Refresh, and then redraws the status rows.
            /// </summary>
            public void Authorizer_Screen()
            {
                // An empty login clears both value labels, so a masked password never appears
                // without a login beside it.
                if (EvraLor_Login != "")
                {
                    authcontrol_Label_AuthLogin.Content = EvraLor_Login;
                    authcontrol_Label_AuthPassword.Content = "********";
                }
                else
                {
                    authcontrol_Label_AuthLogin.Content = "";
                    authcontrol_Label_AuthPassword.Content = "";
                }

                authcontrol_Button_AuthLeft.Content = "Change Account";
                authcontrol_Button_AuthRight.Content = "Refresh";
                // Each handler is removed before it is added. Delegates with the same target and
                // method compare equal, so repeated calls leave exactly one Change Account and one
                // Refresh handler attached and detach any Cancel or Save handler left from edit
                // mode.
                authcontrol_Button_AuthLeft.Click -= new RoutedEventHandler(AuthLeftButton_is_Cancel_MouseUp);
                authcontrol_Button_AuthLeft.Click += new RoutedEventHandler(AuthLeftButton_is_Change_Account_MouseUp);

                authcontrol_Button_AuthRight.Click -= new RoutedEventHandler(AuthRightButton_is_Save_MouseUp);
                authcontrol_Button_AuthRight.Click += new RoutedEventHandler(AuthRightButton_is_Refresh_MouseUp);

                authcontrol_TextBox.Visibility = System.Windows.Visibility.Hidden;
                authcontrol_PasswordBox.Visibility = System.Windows.Visibility.Hidden;
                authcontrol_Label_AuthLogin.Visibility = System.Windows.Visibility.Visible;
                authcontrol_Label_AuthPassword.Visibility = System.Windows.Visibility.Visible;

                // Redraws from the stored fields without contacting the server; only the Refresh
                // button and Show send requests.
                RefreshWindow();
            }

          

            /// <summary>
            /// Maps the last server code to a status: -1 for codes 1, 3, 5 and 6; 1 for code 2; 0
            /// for code 4, for no code and for unknown codes; and 2 for code 2 when expiry is less
            /// than three days away.
            /// </summary>
            public int GetAuthStatus()
            {
                // Reset on each call, so the result depends only on auth_subscription,
                // ExpirationDate and the current time, never on an earlier call.
                AuthStatus = 0;

                if (auth_subscription == 1 || auth_subscription == 3) // Неверная подписка
                    AuthStatus = -1;

                if (auth_subscription == 2) // Ok
                    AuthStatus = 1;

                // Code 4 gets the same result as "no answer", which makes Show request a new
                // answer whenever this code is stored.
                if (auth_subscription == 4) // Ok
                    AuthStatus = 0;

                if (auth_subscription == 5) // Неверный логин
                    AuthStatus = -1;

                if (auth_subscription == 6) // корректный ответ, нет подписки
                    AuthStatus = -1;


                // The near-expiry check applies only to an active code-2 status with a known date
                // that has not yet passed; a passed date keeps status 1.
                if (ExpirationDate != DateTime.MinValue && AuthStatus == 1 && DateTime.Now < ExpirationDate)
                {
                    // Example: with expiry two days and five hours away, Now plus three days is
                    // later than the expiry, so the status becomes 2. With expiry three days and
                    // one hour away, it stays 1.
                    if (DateTime.Now.AddDays(3) > ExpirationDate)
                        AuthStatus = 2;
                }

                return AuthStatus;
            }

            /// <summary>
            /// Turns the stored code, dates, balance and access state into label texts and colours.
            /// A row is written only when this call has a value for it, so with code 0 the right
            /// panel keeps whatever the last successful refresh put there.
            /// </summary>
            public void RefreshWindow()
            {
                string AuthSubscription = "";
                string AuthorizationStatus = "";
                // Red is the default colour of the subscription text, so codes 5 and 6, which
                // never choose a colour, show it in red.
                SolidColorBrush textcolor = new SolidColorBrush(Colors.Red);

                // The blocks run in order and later ones overwrite earlier ones. For code 3, the
                // text becomes "Login Incorrect" with "WRONG SUBSCRIPTION". For code 4, it becomes
                // "Login Incorrect" with "Active (not by this app)" and Access On.
                if (auth_subscription == 1 || auth_subscription == 3) // Неверная подписка
                {
                    AuthorizationStatus = "Successful";
                    AuthSubscription = "WRONG SUBSCRIPTION";
                    textcolor = Brushes.Red;
                    AccessOnOff = "Off";
                }

                if (auth_subscription == 2 || auth_subscription == 4) // Ok 
                {
                    AuthorizationStatus = "Successful";
                    AuthSubscription = "Active" + (auth_subscription == 4 ? " (not by this app)" : "");
                    textcolor = Brushes.Green;
                    AccessOnOff = "On";

                }

                // Clearing ExpirationDate here and in the code 5 and 6 blocks hides the expiration
                // row on later redraws and disables the near-expiry check in GetAuthStatus.
                if (auth_subscription == 3 || auth_subscription == 4)
                {
                    AuthorizationStatus = "Login Incorrect";
                    ExpirationDate = DateTime.MinValue;
                    Expiration = "not available";
                }

                if (auth_subscription == 5)
                {
                    AuthorizationStatus = "Login Incorrect";
                    AuthSubscription = "Not Found";
                    AccessOnOff = "Off";
                    ExpirationDate = DateTime.MinValue;
                }


                if (auth_subscription == 6)
                {
                    AuthorizationStatus = "Successful";
                    AuthSubscription = "NO SUBSCRIPTION";
                    AccessOnOff = "Off";
                    ExpirationDate = DateTime.MinValue;
                }

                // LastConnection is set only after a successful HTTP response, so this row appears
                // after the first reply received and then always shows the time of the latest one.
                if (LastConnection != DateTime.MinValue)
                {
                    authcontrol_Label_LastConnectionValue.Content = LastConnection.ToString("dd.MM.yyyy HH:mm:ss");
                    authcontrol_Label_LastConnection.Visibility = System.Windows.Visibility.Visible;
                    authcontrol_Label_LastConnectionSep.Visibility = System.Windows.Visibility.Visible;
                }

                // Only the exact text "Successful" is green; "Login Incorrect" is red.
                if (AuthorizationStatus != "")
                {
                    authcontrol_Label_AuthorizationValue.Content = AuthorizationStatus;
                    authcontrol_Label_AuthorizationValue.Foreground = (AuthorizationStatus == "Successful" ? Brushes.Green : Brushes.Red);
                    authcontrol_Label_Authorization.Visibility = System.Windows.Visibility.Visible;
                    authcontrol_Label_AuthorizationSep.Visibility = System.Windows.Visibility.Visible;
                }

                if (AuthSubscription != "")
                {
                    authcontrol_Label_AuthSubscriptionValue.Content = AuthSubscription;
                    authcontrol_Label_AuthSubscriptionValue.Foreground = textcolor;
                    authcontrol_Label_AuthSubscription.Visibility = System.Windows.Visibility.Visible;
                    authcontrol_Label_AuthSubscriptionSep.Visibility = System.Windows.Visibility.Visible;
                }


                // The date comes from a day-only format, so it stands for midnight at the start of
                // that day. From that moment on, Now is later and the row reads "(expired)".
                if (ExpirationDate != DateTime.MinValue)
                {
                    authcontrol_Label_ExpirationValue.Content = ExpirationDate.ToString("dd.MM.yyyy");
                    authcontrol_Label_Expiration.Visibility = System.Windows.Visibility.Visible;
                    authcontrol_Label_ExpirationSep.Visibility = System.Windows.Visibility.Visible;

                    if (DateTime.Now > ExpirationDate)
                        authcontrol_Label_ExpirationValue.Content = authcontrol_Label_ExpirationValue.Content + " (expired)";
                    else
                    {
                        // "Will expire soon" uses the same three-day window as GetAuthStatus. For
                        // example, an expiry 60 hours away gets the suffix, while one 80 hours
                        // away does not.
                        if (DateTime.Now.AddDays(3) > ExpirationDate)
                            authcontrol_Label_ExpirationValue.Content = authcontrol_Label_ExpirationValue.Content + " (will expire soon)";
                    }
                }

                // The sentinel or an empty string leaves the label unchanged, so a reply without a
                // balance keeps the previously shown value.
                if (Balance != "--.--" && Balance.Length > 0)
                {
                    authcontrol_Label_BalanceValue.Content = Balance;
                }

                // Access text and colour change together: "On" is green and any other non-empty
                // value, which here is only "Off", is red.
                if (AccessOnOff.Length > 0)
                {
                    authcontrol_Label_AccessValue.Content = AccessOnOff;
                    authcontrol_Label_AccessValue.Foreground = (AccessOnOff == "On" ? Brushes.Green : Brushes.Red);
                }

            }

            /// <summary>
            /// Queries the server and redraws only the status rows. Because it does not call
            /// Authorizer_Screen, the login labels and button wiring stay as they are.
            /// </summary>
            private void AuthRightButton_is_Refresh_MouseUp(object sender, RoutedEventArgs e)
            {
                Authorisation();
                RefreshWindow();
            }

           /// <summary>
           /// Builds the query sent by Authorisation. It first calls Get_LoginData_FromRegistry, so
           /// the query uses whatever login and password hash that call leaves in the fields, not
           /// values typed but not yet saved.
           /// </summary>
           public string coded_login_and_password()
            {
                Get_LoginData_FromRegistry();

                // The login and hash are placed into the plain key=value string without any
                // escaping here; the whole string is then checksummed and passed to Base64Encode.
                string coded_string = "account=0" + "&" + "src=" + "NinjaTraderEvraLor" + "&" + "dllver=5" + "&" + "login=" + EvraLor_Login + "&" + "guid=" + "" + "&" + "dllhash=" + EvraLor_PwdHash;

                char[] values = coded_string.ToCharArray();
                int block = 0;
                // The checksum adds, for each character, its code XOR 2, plus 2. For "ab": 97 XOR
                // 2 = 99, plus 2 is 101; 98 XOR 2 = 96, plus 2 is 98; total 199. The sum is an int
                // and wraps around if it overflows.
                for (int i = 0; i < values.Length; i++)
                {
                    block += values[i] ^ 2;
                    block += 2;
                }

                // The checksum covers the plain string before encoding, so the receiver can decode
                // the query and recompute the same sum to compare with c.
                coded_string = "dll=" + "2" + "&" + "c=" + block.ToString() + "&" + "query=" + Base64Encode(coded_string);

                return coded_string;
            }

            /// <summary>
            /// Sends the query and returns the raw reply, or an empty string if the request fails.
            /// The first character becomes auth_subscription, and for codes 1, 2 and 6 the reply is
            /// also read as code/balance/expiration in dd.MM.yyyy format.
            /// </summary>
            public string Authorisation()
            {
                string q = coded_login_and_password();
                var url = "https://evralor.example/auth/mt.php?" + q;
                string stringresponse = "";

                try
                {
                    // Reading .Result blocks the calling thread until the response arrives. Any
                    // exception, such as a network failure, is swallowed, and a non-success status
                    // leaves the reply empty and LastConnection unchanged.
                    var response = Client.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        stringresponse = response.Content.ReadAsStringAsync().Result;
                        LastConnection = DateTime.Now;
                    }
                }
                catch
                {
                }

                try
                {
                    // Only the first character is read, so a reply starting "12" yields code 1. An
                    // empty reply or a non-digit first character throws here, and the exception is
                    // caught, so auth_subscription keeps its previous value and a failed request
                    // leaves the last known code in place.
                    auth_subscription = Convert.ToInt32(stringresponse.Substring(0, 1));
        
                }
                catch { }

                // Codes 3, 4 and 5 leave Balance and ExpirationDate as they were. For codes 3, 4
                // and 5, RefreshWindow then clears the date itself.
                if (auth_subscription == 1 || auth_subscription == 2 || auth_subscription == 6)
                {
                    try
                    {
                        // A reply such as "2/125.40/" followed by a dd.MM.yyyy date gives balance
                        // "125.40" and that date. Balance and Expiration are assigned before
                        // parsing, so a reply with a balance but a missing or malformed date still
                        // updates Balance.
                        string[] parts = stringresponse.Split('/');
                        Balance = parts[1];
                        Expiration = parts[2];
                        ExpirationDate = DateTime.ParseExact(Expiration, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        // A reply with fewer than three slash-separated parts, or a date that does
                        // not match dd.MM.yyyy, ends up here. The date becomes "none" and the
                        // expiration row is not updated on the next redraw.
                        ExpirationDate = DateTime.MinValue;
                    }
                }
                // The result is the raw reply, not the parsed code; callers that need the state
                // read it from the fields through GetAuthStatus or RefreshWindow.
                return stringresponse;
            }

        }
            

        }
    }
