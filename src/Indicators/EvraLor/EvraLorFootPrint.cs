/*
 * Declares the field state of the EvraLorFootPrint indicator, a partial class deriving from
 * NinjaTrader's Indicator. The fields fall into groups: chart and instrument bookkeeping, default
 * WPF brushes, footprint counters, toolbar and settings-window controls, the color picker, and
 * per-tick market data. No methods are declared here, so no call order is fixed. Value fields
 * start inline at zero, false, -1, empty strings or named brushes. Control, array and object
 * fields carry no initializer and stay null until assigned. Two user32 P/Invoke entry points, with
 * their key constants, are declared alongside.
 */
#region
    using System;
    using System.ComponentModel.DataAnnotations;
    using NinjaTrader.Data;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using System.Windows; 
    using NinjaTrader.Gui.Tools;
    using static NinjaTrader.NinjaScript.AddOns.EvraLorTools;
	using System.Runtime.InteropServices;
    using NinjaTrader.Cbi; 
	using NinjaTrader.Gui;
	using Button = System.Windows.Controls.Button;
	using Color = System.Windows.Media.Color;
	using Brush = System.Windows.Media.Brush;
	using Size = System.Windows.Size;
	using Grid = System.Windows.Controls.Grid;
	using Image = System.Windows.Controls.Image;
	using Orientation = System.Windows.Controls.Orientation;
	using Label = System.Windows.Controls.Label;
	using ComboBox = System.Windows.Controls.ComboBox;
	using CheckBox = System.Windows.Controls.CheckBox;
	using TextBox = System.Windows.Controls.TextBox;
    using TextBlock = System.Windows.Controls.TextBlock;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
    public partial class EvraLorFootPrint : Indicator
    {
		
		#region Common
		private const string IndicatorName = "#FootPrint";
        /// <summary>
        /// Holds the NinjaTrader chart window and is explicitly null until a chart reference is
        /// assigned, so code reading it before then must expect null.
        /// </summary>
        private NinjaTrader.Gui.Chart.Chart chartWindow = null;//chart window
        private bool query_in_progress = false;
        private int last_counted_bar =0;
        /// <summary>
        /// Starts at -1 rather than at the int default of 0.
        /// </summary>
        private int ChartInstrument = -1;
		/// <summary>
		/// Decimal keeps base-10 prices exact, so tick multiples compare reliably: in decimal 0.1m
		/// + 0.2m == 0.3m is true, while the same sum in double gives 0.30000000000000004.
		/// </summary>
		private decimal EvraLor_TickSize = 0.0m;
		private decimal EvraLor_Current_Price;
		private int EvraLor_TickSize_DigitsAfterComa;
        /// <summary>
        /// A separate flag, GMT_SET, is kept beside this value because 0 is itself a value GMT can
        /// hold, so the number alone cannot show whether it was ever set.
        /// </summary>
        private int GMT =0;
        private bool GMT_SET = false;
		private bool ready_to_fetch = true;
		/// <summary>
		/// Both enum fields have no initializer, so they start at the enum's zero-valued member
		/// until assigned.
		/// </summary>
		private Footprint_Types.max_values_calculation MaxValues_Calculation_Period;
		private Footprint_Types.ValueToShow ValuesToShow;
		private int TMS;
		/// <summary>
		/// Array reference starting null; its length is fixed only when it is allocated.
		/// </summary>
		private ChartTypeStruct[] TotalChartTypes;

		#endregion

		#region Defaults

		private bool set_defaults_chart_bars = false;
        /// <summary>
        /// Holds a NinjaTrader SessionIterator and is null until one is created.
        /// </summary>
        private  NinjaTrader.Data.SessionIterator sessionIterator;
		/// <summary>
		/// These fields hold chart-bar style and bar-width values in the indicator's own fields,
		/// with two separate Stroke slots.
		/// </summary>
		private Stroke ChartBarsPropertiesChartStyleStroke;
		private Stroke ChartBarsPropertiesChartStyleStroke2;
		private Brush ChartBarsPropertiesChartStyleUpBrush;
		private Brush ChartBarsPropertiesChartStyleDownBrush;
		private double ChartControlPropertiesChartControlBarWidth;
		
		// Default brushes
		private float Current_MinFontSize = 7f;
		/// <summary>
		/// Brushes.* members are frozen shared WPF brushes, so every field below initially points
		/// at the same immutable instance; changing a color means assigning a new or cloned brush,
		/// because modifying a frozen brush throws.
		/// </summary>
		private Brush CellBackgroundBrush = Brushes.Black;
		private Brush CellCandleStrokeBrush =Brushes.Yellow;
		private Brush CellFontBrush =Brushes.Silver;
		private Brush CellStrokeBrush =Brushes.Silver;
		private Brush CellGridBrush =Brushes.Silver;
		private Brush CellProfileStrokeBrush =Brushes.White;
		private Brush CellProfileStrokeBrushFinish =Brushes.White;
		private Brush CellVProfileFillBrush =Brushes.Silver;
		private Brush CellDProfileFillBrush =Brushes.White;
		private Brush CellCandleBullBrush =Brushes.White;
		private Brush CellCandleBearBrush =Brushes.Black;
		private Brush CellPOCColorBrush =Brushes.Yellow;			
		private Brush CellPOCBorderBrush =Brushes.Yellow;				
		/// <summary>
		/// The unfinished-auction, imbalance and alternative-imbalance pairs all default to Blue
		/// for the ask side and Violet for the bid side, so they look alike until reassigned.
		/// </summary>
		private Brush CellUnfinishedAuction_AskBgBrush =Brushes.Blue;				
		private Brush CellUnfinishedAuction_BidBgBrush =Brushes.Violet;			
		private Brush CellImbalance_AskBgBrush= Brushes.Blue;
		private Brush CellImbalance_BidBgBrush= Brushes.Violet;
		private Brush CellAltImbalance_AskBgBrush= Brushes.Blue;
		private Brush CellAltImbalance_BidBgBrush= Brushes.Violet;
		/// <summary>
		/// Both POC highlight strokes default to Red.
		/// </summary>
		private Brush Imbalance_Highlight_OnPOC_StrokeColorBrush= Brushes.Red;
		private Brush Alternative_Imbalance_Highlight_OnPOC_StrokeColorBrush= Brushes.Red;
		private Brush CellMProfileOutBrush =Brushes.White;						
		private Brush CellMProfileInBrush =Brushes.White;
		private Brush CellCurrentPriceBackgroundBrush =Brushes.Yellow;
		private Brush CellCurrentPriceFontColorBrush =Brushes.Black;
		private Brush VAL_VAH_Brush =Brushes.White;
	
		private EvraLor_Authorizer Authorizer;

		#endregion


		#region Footprint
        /// <summary>
        /// new Color() leaves A, R, G and B all at 0, which is fully transparent black rather than
        /// opaque black.
        /// </summary>
        private  Color _CellBackgroundColor=new Color() ;
        private  Color _CellFontColor = new Color() ;
		private float LegendWidth = 0;
		/// <summary>
		/// A double, so dividing by it while it is still 0 gives Infinity or NaN instead of
		/// throwing DivideByZeroException.
		/// </summary>
		private double TicksPerPixel =0;
		/// <summary>
		/// Six int counters, one per ask and bid side of imbalance, alternative imbalance and ua,
		/// each starting at 0.
		/// </summary>
		private int imbalance_ask=0;
		private int imbalance_bid=0;
		private int alt_imbalance_ask=0;
		private int alt_imbalance_bid=0;
		private int ua_ask=0;
		private int ua_bid=0;
		#endregion
		
		#region GUI main vars
		private Grid GUI_Toolbar_Grid;
		private Image GUI_Toolbar_CD_icon;
		private Image GUI_Toolbar_Indicators_icon;
		private Image GUI_Toolbar_Profile_icon;
		private Image GUI_Toolbar_Summary_icon;
		private Image GUI_Toolbar_Expand_icon;
		private Image GUI_Toolbar_Shrink_icon;
		private Label GUI_Toolbar_TickMultiplier_Label;
		private Image GUI_Toolbar_Lock_icon;
		private Image GUI_Chart_AutoMode;
		private Image GUI_Chart_ModifyBasis;
		private Grid GUI_Chart_ModifyBasis_Grid;
		private Border GUI_Chart_ModifyBasis_Border;
		private TextBlock GUI_Chart_CurrentPrice;
		private Rectangle GUI_Separator1;
		private Rectangle GUI_Separator2;
		private Rectangle GUI_TickSeparator;
		
		/// <summary>
		/// Paired normal and hover BitmapImage fields, one pair per toolbar icon; the close icon
		/// has only a normal image.
		/// </summary>
		private BitmapImage CD_icon_normal;
		private BitmapImage CD_icon_hover;
		
		private BitmapImage GUI_Summary_icon_normal;
		private BitmapImage GUI_Summary_icon_hover;
		
		private BitmapImage GUI_Indicators_icon_normal;
		private BitmapImage GUI_Indicators_icon_hover;
		
		private BitmapImage GUI_Profile_icon_normal;
		private BitmapImage GUI_Profile_icon_hover;
		
		private BitmapImage GUI_Shrink_icon_normal;
        private BitmapImage GUI_Shrink_icon_hover;
		
		private BitmapImage GUI_Expand_icon_normal;
        private BitmapImage GUI_Expand_icon_hover;
		
		private BitmapImage GUI_Close_icon_normal;

		private BitmapImage GUI_AutoMode_normal;
		private BitmapImage GUI_ModifyBasis_normal;
		private BitmapImage GUI_AutoMode_hover;
		private BitmapImage GUI_ModifyBasis_hover;
		
		private Label Close_In_Time;
		
		/// <summary>
		/// Field with no initializer, so it starts false.
		/// </summary>
		private bool GUIClosing;
		
		/// <summary>
		/// No access modifier, so this class member is private by default; Point is a WPF struct
		/// and starts at (0,0).
		/// </summary>
		Point GUI_Clicked_Coords;
		
		/// <summary>
		/// keybd_event from user32 synthesizes a keyboard event: bVk is the virtual-key code, and
		/// passing KEYEVENTF_KEYUP in dwFlags sends a release instead of a press.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "keybd_event", SetLastError = true)]
		private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);
		/// <summary>
		/// GetCursorPos writes the cursor position in screen coordinates into lpPoint and returns
		/// false on failure; with SetLastError = true, Marshal.GetLastWin32Error then reports the
		/// cause.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "GetCursorPos", SetLastError = true)]
		private static extern bool GetCursorPos(out POINT lpPoint);
		/// <summary>
		/// Flag bit for keybd_event's dwFlags; without it the call sends a key-down.
		/// </summary>
		private const int KEYEVENTF_KEYUP = 0x02;
		/// <summary>
		/// Standard Windows virtual-key codes: 0x11 is Ctrl and 0x23 is End.
		/// </summary>
		private const int VK_CONTROL = 0x11;
		private const int VK_END = 0x23;
		
		private Separator GUI_Separator_1;
		private Separator GUI_Separator_2;
		
		private ComboBox GUI_Toolbar_ChartType_ComboBox;
		
		/// <summary>
		/// Flag for ModifyBasis dragging, stored beside the MB_move and MB_startpos points and the
		/// oldModifyBasis int.
		/// </summary>
		private bool ModifyBasis_Drag_Mode;
		
		private Point MB_move;
		private Point MB_startpos;

		private int oldModifyBasis;
		#endregion
		
		#region Chart Controls
		private Canvas ChartCanvas;
		private Rectangle	CanvasLine;
		private Label	CanvasLabel;	
		/// <summary>
		/// These controls are declared as TextBox, not Button, despite the "Button" suffix in their
		/// names.
		/// </summary>
		private TextBox CTRLButton;
		private TextBox WIDTHFITButton;
		private TextBox HEIGHTFITButton;
		private TextBox FONTPLUSButton;
		private TextBox FONTMINUSButton;
		private TextBox MAXVALUESessionButton;
		private TextBox MAXVALUE2SessionsButton;
		private TextBox CHARTSessionButton;
		private TextBox ProfileSessionButton;
		private TextBox ValuesToShowButton;
		private TextBox WIDTHFITMINUSButton;
		private TextBox HEIGHTFITMINUSButton;
		/// <summary>
		/// Starts false.
		/// </summary>
		private bool Footprint_Conrols_Last_Bar_Position = false;
		#endregion
		
		#region Indicators GUI vars
		
		private Grid GUI_Grid;
		private Border GUI_Border;
		private Border GUI_Title;
		private Canvas GUI_Canvas;
		private Image GUI_Image_Logo;
		private Image GUI_Close_Icon;
		private Image Expiration_Icon;
		private Label GUI_Indicator_Name;
		private Label GUI_Indicator_Url;
		private Button GUI_Indicator_AboutButton;
		private Button GUI_Indicator_SummaryButton;
		private Button GUI_Indicator_ImbalanceButton;
		private Button GUI_Indicator_UnfinishedButton;
		private Button GUI_Indicator_ValueAreaPOC;
		private Button GUI_Indicator_ColorSettings;
		private Button GUI_Indicator_ChartBuilder;
		
		private Rectangle GUI_Vertical_Line;
		private Window Indicators_Window;
		private Canvas GUI_HowToStart_Canvas;
		private Canvas GUI_Unfinished_Canvas;
		private Canvas GUI_ValueAreaPOC_Canvas;
		private Canvas GUI_ColorSettings_Canvas;
		private Canvas GUI_ChartBuilder_Canvas;
		
		#endregion
		
		#region Chart Builder Controls
		private Border GUI_ChartBuilder_ChartTypeBorder;
		private Label GUI_ChartBuilder_SelectChartType;
		private ComboBox GUI_ChartBuilder_SelectComboBox;
		private Button GUI_ChartBuilder_ResetComboBox;
		
		private Label GUI_ChartBuilder_ChartTypeName;
		private TextBox GUI_ChartBuilder_ChartTypeNameTextBox;
		
		private Label GUI_ChartBuilder_Cell1;
		private Label GUI_ChartBuilder_Cell1Value;
		private Label GUI_ChartBuilder_Cell1Bg;
		
		private ComboBox GUI_ChartBuilder_Cell1ValueComboBox;
		private ComboBox GUI_ChartBuilder_Cell1BgComboBox;
		
		
		private Label GUI_ChartBuilder_Cell2;
		private Label GUI_ChartBuilder_Cell2Value;
		private Label GUI_ChartBuilder_Cell2Bg;
		
		private ComboBox GUI_ChartBuilder_Cell2ValueComboBox;
		private ComboBox GUI_ChartBuilder_Cell2BgComboBox;
		
		private Label GUI_ChartBuilder_Cell3;
		private Label GUI_ChartBuilder_Cell3Value;
		private Label GUI_ChartBuilder_Cell3Bg;
		
		private ComboBox GUI_ChartBuilder_Cell3ValueComboBox;
		private ComboBox GUI_ChartBuilder_Cell3BgComboBox;
		
		private Label GUI_ChartBuilder_CellProportions;
		private ComboBox GUI_ChartBuilder_CellProportionsComboBox;
		
		private Label GUI_ChartBuilder_NativeCandle;
		private ComboBox GUI_ChartBuilder_NativeCandleComboBox;
		
		private Label GUI_ChartBuilder_ActualArea;
		private ComboBox GUI_ChartBuilder_ActualAreaComboBox;

		private Label GUI_ChartBuilder_CustomCandle;
		private CheckBox GUI_ChartBuilder_CustomCandleCheckBox;
		
		private Label GUI_ChartBuilder_BorderLines;
		private CheckBox GUI_ChartBuilder_BorderLinesCheckBox;
		
		private Label GUI_ChartBuilder_GridLines;
		private CheckBox GUI_ChartBuilder_GridLinesCheckBox;

		
		#endregion
		
		#region ColorPicker Controls
		/// <summary>
		/// Arrays of color picker parts that stay null until allocated; nothing in their
		/// declarations ties their lengths together.
		/// </summary>
		private Border[] ColorPicker_OutLine;
		private Border[] ColorPicker_InDoorBox;
		private TextBox[] ColorPicker_TextBox;
		private ComboBox[] ColorPicker_ComboBox;
		private Label[] ColorPicker_Label;
		private Canvas RGBGradient;
		private Grid SpectrumGrid;
		private Button GUI_ColorSettingsDialog_Apply_Button;
		private Button GUI_ColorSettingsDialog_Close_Button;
		
		/// <summary>
		/// Typed as object, so it can hold a reference to any control.
		/// </summary>
		private object colorpickeropenedby;
		
		private Canvas GUI_ColorSettingsDialog_Canvas;
		private Grid GUI_ColorSettings_Grid;
		private Border[] RowBorderLeft;
		private Border[] RowBorderRight;
		
		private ScrollViewer scrollViewer;
		
		private Label GUI_ColorSettings_VolumeChartTile;
		private Label GUI_ColorSettings_DeltaChartTile;
		private Label GUI_ColorSettings_FpChartTile;
		private Border GUI_ColorSettings_Fill;
		private Label GUI_ColorSettings_ImbalanceChartTile;
		private Label GUI_ColorSettings_SummaryChartTile;
		private Label GUI_ColorSettings_UnfinishedChartTile;
		private Label GUI_ColorSettings_ValueAreaChartTile;
		private Button GUI_ColorSettings_ResetAllColors;
		
		private Border GUI_ColorSettingsDialog_Border;
		
		private TextBox GUI_ColorSettingsDialog_HexColor;
		private Label GUI_ColorSettingsDialog_HexColor_Label;
		
		private TextBox GUI_ColorSettingsDialog_RColor;
		private Label GUI_ColorSettingsDialog_RColor_Label;
		
		private TextBox GUI_ColorSettingsDialog_GColor;
		private Label GUI_ColorSettingsDialog_GColor_Label;
		
		private TextBox GUI_ColorSettingsDialog_BColor;
		private Label GUI_ColorSettingsDialog_BColor_Label;
		
		private Button GUI_ColorSettingsDialog_Reset_Button;
		
		private Border GUI_ColorSettingsDialog_HorizontalSlider;
		private Border GUI_ColorSettingsDialog_VerticalSlider;
		/// <summary>
		/// X position of the horizontal color slider, kept as a double, as WPF layout coordinates
		/// are.
		/// </summary>
		private double Horizontal_Color_Slider_X;
		/// <summary>
		/// GradientMove and SpectrumMove start false.
		/// </summary>
		private bool GradientMove;
		private bool SpectrumMove;
		#endregion
		#region ValueAreaPOC Controls
		private Border GUI_ValueAreaPOC_SettingsBorder;
		private Label GUI_ValueAreaPOC_Settings;
		private CheckBox GUI_ValueAreaPOC_Activate;
		private Border GUI_ValueAreaPOC_Border;
		private CheckBox GUI_ValueAreaPOC_ProfileActivate;
		private Label GUI_ValueAreaPOC_VAChart; 
		private Border GUI_ValueAreaPOC_VAChart_Border;
		private Label GUI_ValueAreaPOC_VAProfile;
		private Border GUI_ValueAreaPOC_VAProfile_Border;
		private Slider GUI_ValueAreaPOCSlider;
		private Label GUI_ValueAreaPOC_Title;
		private Label GUI_ValueAreaPOC_MinValue;
		private Label GUI_ValueAreaPOC_MaxValue;
		private TextBox GUI_ValueAreaPOC_TextBox;
		private Border GUI_ValueAreaPOC_POC_Border;
		private Label GUI_ValueAreaPOC_POC;
		private Border GUI_ValueAreaPOC_POCBorder;
		private CheckBox GUI_ValueAreaPOC_POCActivate;
		private Label GUI_ValueAreaPOC_POCDoubleLine;
		private CheckBox GUI_ValueAreaPOC_POCDoubleLineActivate;
		private Label GUI_ValueAreaPOC_POCHighLightImbalance; 
		private CheckBox GUI_ValueAreaPOC_POCHighLightImbalanceActivate;
		
		
		
		#endregion
		#region HowToUse Controls
		private Border GUI_HowToUse_CommonSettingsBorder;
		private Label GUI_HowToUse_CommonSettings;
		private Border GUI_HowToUse_Common_Border;
		private TextBlock GUI_HowToUse_Common_TextBlock;
		private Border GUI_HowToUse_Common_AccessBorder;
		private TextBlock GUI_HowToUse_Common_Access;
		private Border GUI_HowToUse_Access_InstructionBorder;
		private TextBlock GUI_HowToUse_Access_Instruction;
		
		private Button GUI_HowToUse_Registration;
		private Button GUI_HowToUse_OpenAuthorizer;

		#endregion

		#region Unfinished Controls
		private Border GUI_Unfinished_SettingsBorder;
		private Label GUI_Unfinished_Settings;
		private CheckBox GUI_Unfinished_Activate;
		private Border GUI_Unfinished_Border;
		private Slider GUI_UnfinishedMinorSlider;
		private Label GUI_UnfinishedMinorSlider_Title;
		private Label GUI_UnfinishedMinorSlider_MinValue;
		private Label GUI_UnfinishedMinorSlider_MaxValue;
		private TextBox GUI_UnfinishedMinorSlider_TextBox;
		
		private Slider GUI_UnfinishedMajorSlider;
		private Label GUI_UnfinishedMajorSlider_Title;
		private Label GUI_UnfinishedMajorSlider_MinValue;
		private Label GUI_UnfinishedMajorSlider_MaxValue;
		private TextBox GUI_UnfinishedMajorSlider_TextBox;

		#endregion
		#region How to start Controls

		#endregion
		#region Imbalance Controls
		private Canvas GUI_Imbalance_Canvas;
		private Border GUI_Imbalance_CommonSettingsBorder;
		private Label GUI_Imbalance_CommonSettings;
		private Border GUI_Imbalance_Common_Border;
		private Label GUI_Imbalance_AskBidTitle;
		private TextBox GUI_Imbalance_AskBidMode;
		private TextBox GUI_Imbalance_ZeroSideMode;
		
		private Label GUI_Imbalance_CalculateModeTitle;
		private TextBox GUI_Imbalance_Ask_Equal_Bid;
		private TextBox GUI_Imbalance_Ask_Above_Bid;
		
		private Border GUI_Imbalance_ImbSettingsBorder;
		private Label GUI_Imbalance_ImgSettings;
		private CheckBox GUI_Imbalance_Activate;
		
		private Border GUI_AltImbalance_ImbSettingsBorder;
		private Label GUI_AltImbalance_ImgSettings;
		private CheckBox GUI_AltImbalance_Activate;
		
		private Border GUI_Imbalance_Border;
		private Border GUI_AltImbalance_Border;
		
		private Slider GUI_ImbalanceMajorSlider;
		private Label GUI_ImbalanceMajorSlider_Title;
		private Label GUI_ImbalanceMajorSlider_MinValue;
		private Label GUI_ImbalanceMajorSlider_MaxValue;
		private TextBox GUI_ImbalanceMajorSlider_TextBox;
		
		private Slider GUI_ImbalanceRatioSlider;
		private Label GUI_ImbalanceRatioSlider_Title;
		private Label GUI_ImbalanceRatioSlider_MinValue;
		private Label GUI_ImbalanceRatioSlider_MaxValue;
		private TextBox GUI_ImbalanceRatioSlider_TextBox;
		
		private Slider GUI_Alternative_ImbalanceMajorSlider;
		private Label GUI_Alternative_ImbalanceMajorSlider_Title;
		private Label GUI_Alternative_ImbalanceMajorSlider_MinValue;
		private Label GUI_Alternative_ImbalanceMajorSlider_MaxValue;
		private TextBox GUI_Alternative_ImbalanceMajorSlider_TextBox;
		
		private Slider GUI_Alternative_ImbalanceRatioSlider;
		private Label GUI_Alternative_ImbalanceRatioSlider_Title;
		private Label GUI_Alternative_ImbalanceRatioSlider_MinValue;
		private Label GUI_Alternative_ImbalanceRatioSlider_MaxValue;
		private TextBox GUI_Alternative_ImbalanceRatioSlider_TextBox;
		
		private Label GUI_Imbalance_LineObjects;
		private CheckBox GUI_Imbalance_Lines;

		#endregion

		#region Summary Control
		/// <summary>
		/// Compile-time constants: 6 for total_indicators and 7 for max_indicator_rows, inlined
		/// wherever they are used.
		/// </summary>
		private const int total_indicators = 6;
		private const int max_indicator_rows = 7;
		
		/// <summary>
		/// Both strings begin with a space and "--", which sets them apart from ordinary row names
		/// in the text.
		/// </summary>
		private const string Summary_AddRowAsFirst = " -- Add Row as First";
		private const string Summary_AddRowAsLast = " -- Add New Row";
		
		private Canvas GUI_Summary_Canvas;
		
		#region Summary - Top Chart
		private Label GUI_Summary_Title_TopChart;
		private Border GUI_Summary_Title_TopChartBorder;		
		/// <summary>
		/// Each Summary section (top chart, bottom chart, above candle, below candle) has its own
		/// ComboBox and Label arrays, which are null until allocated.
		/// </summary>
		private ComboBox[] GUI_Summary_Top_Legend_Row;
		private Label[] GUI_Summary_Top_LegendList_Row;
		#endregion
		
		#region Summary - Bottom Chart
		private Label GUI_Summary_Title_BottomChart;
		private Border GUI_Summary_Title_BottomChartBorder;
		private ComboBox[] GUI_Summary_Bottom_Legend_Row;
		private Label[] GUI_Summary_Bottom_LegendList_Row;
		#endregion
		
		#region Summary - Above Candle
		private Label GUI_Summary_Title_AboveCandle;
		private Border GUI_Summary_Title_AboveCandleBorder;
		private ComboBox[] GUI_Summary_AboveCandle_Legend_Row;
		private Label[] GUI_Summary_AboveCandle_LegendList_Row;
		#endregion
		
		#region Summary - Below Candle
		private Label GUI_Summary_Title_BelowCandle;
		private Border GUI_Summary_Title_BelowCandleBorder;
		private ComboBox[] GUI_Summary_BelowCandle_Legend_Row;
		private Label[] GUI_Summary_BelowCandle_LegendList_Row;
		#endregion
		
		#region Summary - Chart SpaceSettings
		private Label GUI_Summary_Title_CellHeight;
		private Label GUI_Summary_CellHeight;
		private Image GUI_Summary_CellHeight_Increase;
		private Image GUI_Summary_CellHeight_Decrease;
		
		private Label GUI_Summary_Title_FontHeight;
		private Label GUI_Summary_FontHeight;
		private Image GUI_Summary_FontHeight_Increase;
		private Image GUI_Summary_FontHeight_Decrease;
		
		private Label GUI_Summary_Title_AutoSize;
		private CheckBox GUI_Summary_AutoSize;
		#endregion

		#endregion

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the WPF UI thread, so
        /// any handler that touches controls declared in this class has to go through their
        /// Dispatcher.
        /// </summary>
        private System.Timers.Timer myTimer;
		/// <summary>
		/// These three strings start empty rather than null, so comparisons and Length checks on
		/// them work before any tick has been stored.
		/// </summary>
		private string lastticktime="";
		private string prevticktime="";
		private string myprice="";
		/// <summary>
		/// Decimal, like the other price fields here, so ask and bid values keep exact tick steps.
		/// </summary>
		private decimal last_ask=0;
		private decimal last_bid=0;
		private int type_askbid=0;
		
		/// <summary>
		/// Declared long: a 64-bit count goes past int's limit of 2,147,483,647, which an int total
		/// would overflow and wrap negative.
		/// </summary>
		private long DailyVolume=0;
		private decimal last_price = 0.0m;
		private decimal prev_price = 0.0m;
		private long lastvolume=0;
		/// <summary>
		/// tick_type and prev_tick_type form a current/previous pair, matching last_price and
		/// prev_price.
		/// </summary>
		private int tick_type = 0;
		private int prev_tick_type = 0;
		private long aggregate_volume = 0;
		/// <summary>
		/// long id counter starting at 0, alongside the decimal master_price.
		/// </summary>
		private long master_tick_id=0;
		private decimal master_price=0;
		private int ticknumber=0;
		private long tick_id=0;
		/// <summary>
		/// An uninitialized DateTime field holds DateTime.MinValue, so any time difference taken
		/// against it before assignment is very large.
		/// </summary>
		private DateTime prevtime;
		
		//Market data event variables
		private decimal market_data_open_price = 0.0m;
		/// <summary>
		/// Decimal close price starting at 0.0m; a zero here cannot be told apart from a real zero
		/// price.
		/// </summary>
		private decimal market_data_close_price = 0.0m;
	}
}
