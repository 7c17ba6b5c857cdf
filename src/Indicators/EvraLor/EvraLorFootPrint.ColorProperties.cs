/*
 * Exposes the footprint indicator's colors to the NinjaTrader property grid and to XML settings
 * persistence. Each color is a pair of properties over one packed uint member of the indicator.
 * The first is a Brush property shown in the grid but skipped by XmlSerializer; the second is a
 * hidden uint *_Settings property that the serializer writes and reads. Both setters store the
 * packed value on the indicator and copy it into the matching Workspace member, and the Brush
 * getter reads back from Workspace, so the grid shows what Workspace holds.
 * Footprint_Types.ExtensionMethods.ToColor and FromColor convert between uint and Color, and the
 * two bold-font flags are plain bools that never touch Workspace.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

using NinjaTrader.Data;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;

namespace NinjaTrader.NinjaScript.Indicators.EvraLor
{
	public partial class EvraLorFootPrint : Indicator
	{
		#region Colors Footprint
		
		#region FontDeltaP 	
		/// <summary>
		/// The grid sorts group "7.Footprint Colors" by Order, and the entries in this file run
		/// from 15 to 33 in declaration order. XmlIgnore keeps XmlSerializer from trying to write a
		/// Brush, so FontDeltaPColor_Settings below carries the saved value instead.
		/// </summary>
		[Display(Name="Delta+ / Ask Font Color", Order=15, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush FontDeltaPColor_Color
		{
			get
			{
			  // Builds a new SolidColorBrush from Workspace.FontDeltaPColor on every read, so two
			  // reads give different brush objects with equal colors. Workspace must already exist
			  // by the time the grid first asks for the value.
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.FontDeltaPColor));
			}
			set
			{
				
				// The incoming brush is cast to SolidColorBrush, so any other Brush type throws
				// InvalidCastException, and a null brush fails when .Color is read. If FromColor's
				// number falls outside the uint range, Convert.ToUInt32 throws OverflowException
				// rather than wrapping.
				EvraLor_Positive_FontColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			// Copying into Workspace right after the field keeps the two equal. The getter
     			// above reads only Workspace, so without this line the grid would keep showing the
     			// old color while the saved value changed.
     			Workspace.FontDeltaPColor = EvraLor_Positive_FontColor;
			}
		}
		
		/// <summary>
		/// Browsable(false) hides this property from the grid, and because it has no XmlIgnore,
		/// XmlSerializer saves it. Example: a user picks a color and the Brush setter stores its
		/// packed uint; saving then writes that uint from here. On load, this setter restores both
		/// EvraLor_Positive_FontColor and Workspace.FontDeltaPColor, so the Brush getter shows the
		/// same color again.
		/// </summary>
		[Browsable(false)]
		public uint FontDeltaPColor_Settings 
		{
			// Returns the indicator's own member, not Workspace, so the saved value and the
			// displayed value agree only while every write goes through these setters.
			get {return EvraLor_Positive_FontColor;}
			// value is already a uint, so Convert.ToUInt32 hands it back unchanged. The next
			// statement does the same Workspace copy as the Brush setter.
			set {EvraLor_Positive_FontColor = Convert.ToUInt32(value);					 
			Workspace.FontDeltaPColor = EvraLor_Positive_FontColor;}
		} 
		
		#endregion
		
		#region FontDeltaPMax 	
		/// <summary>
		/// Follows the same Brush-over-uint pattern for the Max Delta+ font, with
		/// EvraLor_PMax_FontColor as the stored member and Workspace.FontDeltaPMaxColor as the
		/// source the getter reads.
		/// </summary>
		[Display(Name="Max Delta+ / Ask Font Color", Order=16, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush FontDeltaPMaxColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.FontDeltaPMaxColor));
			}
			set
			{
				
				EvraLor_PMax_FontColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			// Writes Workspace.FontDeltaPMaxColor, the only place the getter above looks.
     			Workspace.FontDeltaPMaxColor = EvraLor_PMax_FontColor;
			}
		}
		
		/// <summary>
		/// This is the persisted form of the Max Delta+ font color. Setting it during load updates
		/// both EvraLor_PMax_FontColor and Workspace.
		/// </summary>
		[Browsable(false)]
		public uint FontDeltaPMaxColor_Settings 
		{
			get {return EvraLor_PMax_FontColor;}
			set {EvraLor_PMax_FontColor = Convert.ToUInt32(value);					 
			Workspace.FontDeltaPMaxColor = EvraLor_PMax_FontColor;}
		} 
		#endregion
		
		#region FontDeltaPMaxBold	
		/// <summary>
		/// A plain auto-property without XmlIgnore, so XmlSerializer saves the bool as is. Nothing
		/// in this file copies it into Workspace.
		/// </summary>
		[Display(Name="Max Delta+ / Ask use Bold Font", Order=17, GroupName="7.Footprint Colors")]
		public bool EvraLor_Positive_FontBold
		{get; set;}
		#endregion
		
		#region BackgroundNDelta 		
		/// <summary>
		/// Delta- background at Order 18. The setter writes EvraLor_Negative_Background first and
		/// then Workspace.BackgroundDeltaNColor, which is what the getter reads.
		/// </summary>
		[Display(Name="Delta- / Bid Background", Order=18, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush BackgroundDeltaNColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.BackgroundDeltaNColor));
			}
			set
			{
				
				EvraLor_Negative_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.BackgroundDeltaNColor = EvraLor_Negative_Background;
			}
		}
		
		/// <summary>
		/// The saved copy of the Delta- background. Its getter reads EvraLor_Negative_Background
		/// rather than Workspace.
		/// </summary>
		[Browsable(false)]
		public uint BackgroundDeltaNColor_Settings 
		{
			get {return EvraLor_Negative_Background;}
			set {EvraLor_Negative_Background = Convert.ToUInt32(value);					 
			Workspace.BackgroundDeltaNColor = EvraLor_Negative_Background;}
		} 
		#endregion	
		
		#region BackgroundNDeltaMax 	
		/// <summary>
		/// The maximum-delta variant of the background above. It stores into
		/// EvraLor_NMax_Background and Workspace.BackgroundDeltaNMaxColor.
		/// </summary>
		[Display(Name="Max Delta- / Bid Background", Order=19, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush BackgroundDeltaNMaxColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.BackgroundDeltaNMaxColor));
			}
			set
			{
				
				EvraLor_NMax_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.BackgroundDeltaNMaxColor = EvraLor_NMax_Background;
			}
		}
		
		/// <summary>
		/// Loading through this setter restores the max Delta- background on both the indicator and
		/// Workspace in one step.
		/// </summary>
		[Browsable(false)]
		public uint BackgroundDeltaNMaxColor_Settings 
		{
			get {return EvraLor_NMax_Background;}
			set {EvraLor_NMax_Background = Convert.ToUInt32(value);					 
			Workspace.BackgroundDeltaNMaxColor = EvraLor_NMax_Background;}
		} 
		#endregion		
		
		#region FontNDelta 		
		/// <summary>
		/// Delta-/Bid font color at Order 20, backed by EvraLor_Negative_FontColor and mirrored
		/// into Workspace.FontDeltaNColor.
		/// </summary>
		[Display(Name="Delta-/Bid Font Color", Order=20, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush FontDeltaNColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.FontDeltaNColor));
			}
			set
			{
				
				EvraLor_Negative_FontColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.FontDeltaNColor = EvraLor_Negative_FontColor;
			}
		}
		
		/// <summary>
		/// XmlSerializer reads and writes this uint; the grid never shows it.
		/// </summary>
		[Browsable(false)]
		public uint FontDeltaNColor_Settings 
		{
			get {return EvraLor_Negative_FontColor;}
			set {EvraLor_Negative_FontColor = Convert.ToUInt32(value);					 
			Workspace.FontDeltaNColor = EvraLor_Negative_FontColor;}
		} 
		#endregion		
		
		#region FontNDeltaMax 
		/// <summary>
		/// Max Delta-/Bid font color, kept in EvraLor_NMax_FontColor and in
		/// Workspace.FontDeltaNMaxColor.
		/// </summary>
		[Display(Name="Max Delta-/Bid Font Color", Order=21, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush FontDeltaNMaxColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.FontDeltaNMaxColor));
			}
			set
			{
				
				EvraLor_NMax_FontColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.FontDeltaNMaxColor = EvraLor_NMax_FontColor;
			}
		}
		
		/// <summary>
		/// Its getter returns EvraLor_NMax_FontColor, and its setter fills both that member and
		/// Workspace.
		/// </summary>
		[Browsable(false)]
		public uint FontDeltaNMaxColor_Settings 
		{
			get {return EvraLor_NMax_FontColor;}
			set {EvraLor_NMax_FontColor = Convert.ToUInt32(value);					 
			Workspace.FontDeltaNMaxColor = EvraLor_NMax_FontColor;}
		} 
		#endregion	
		
		#region FontNMaxBold 	
		/// <summary>
		/// Bold flag for the Delta-/Bid side, the counterpart of EvraLor_Positive_FontBold. It is
		/// saved as a bool and held only on the indicator.
		/// </summary>
		[Display(Name="Max Delta-/Bid use Bold Font", Order=22, GroupName="7.Footprint Colors")]
		public bool EvraLor_Negative_FontBold
		{get; set;}
		#endregion
		
		#region CurrentPriceBid Background
		/// <summary>
		/// Although this entry sits in the footprint group, it writes
		/// PricePanel_CurrentPrice_Background and Workspace.Background_CurrentPrice.
		/// </summary>
		[Display(Name="Current Price Background", Order=23, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush Background_CurrentPrice_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.Background_CurrentPrice));
			}
			set
			{
				
				PricePanel_CurrentPrice_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.Background_CurrentPrice = PricePanel_CurrentPrice_Background;
			}
		}
		
		/// <summary>
		/// The persisted current-price background. Restoring it sets the PricePanel member and
		/// Workspace together.
		/// </summary>
		[Browsable(false)]
		public uint Background_CurrentPrice_Settings 
		{
			get {return PricePanel_CurrentPrice_Background;}
			set {PricePanel_CurrentPrice_Background = Convert.ToUInt32(value);					 
			Workspace.Background_CurrentPrice = PricePanel_CurrentPrice_Background;}
		} 
		#endregion
		
		#region CurrentPriceBid Font
		/// <summary>
		/// Current-price font color, kept in PricePanel_CurrentPrice_FontColor and in
		/// Workspace.FontColor_CurrentPrice.
		/// </summary>
		[Display(Name="Current Price Font Color", Order=24, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush FontColor_CurrentPrice_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.FontColor_CurrentPrice));
			}
			set
			{
				
				PricePanel_CurrentPrice_FontColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.FontColor_CurrentPrice = PricePanel_CurrentPrice_FontColor;
			}
		}
		
		/// <summary>
		/// The saved form of the current-price font color, written and read by XmlSerializer.
		/// </summary>
		[Browsable(false)]
		public uint FontColor_CurrentPrice_Settings 
		{
			get {return PricePanel_CurrentPrice_FontColor;}
			set {PricePanel_CurrentPrice_FontColor = Convert.ToUInt32(value);					 
			Workspace.FontColor_CurrentPrice = PricePanel_CurrentPrice_FontColor;}
		} 
		#endregion
		
		#region Bear User Candle Color
		/// <summary>
		/// Bear candle color at Order 25, stored in Cluster_Bear_Color and in Workspace.BearColor.
		/// </summary>
		[Display(Name="Bear User Candle Color", Order=25, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush BearColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.BearColor));
			}
			set
			{
				
				Cluster_Bear_Color = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.BearColor = Cluster_Bear_Color;
			}
		}
		
		/// <summary>
		/// Reading it gives Cluster_Bear_Color, while the grid shows Workspace.BearColor.
		/// </summary>
		[Browsable(false)]
		public uint BearColor_Settings 
		{
			get {return Cluster_Bear_Color;}
			set {Cluster_Bear_Color = Convert.ToUInt32(value);					 
			Workspace.BearColor = Cluster_Bear_Color;}
		} 
		#endregion
		
		#region Bull User Candle Color
		/// <summary>
		/// Bull candle color at Order 26, stored in Cluster_Bull_Color and in Workspace.BullColor.
		/// </summary>
		[Display(Name="Bull User Candle Color", Order=26, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush BullColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.BullColor));
			}
			set
			{
				
				Cluster_Bull_Color = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.BullColor = Cluster_Bull_Color;
			}
		}
		
		/// <summary>
		/// The persisted bull color; its setter keeps Cluster_Bull_Color and Workspace.BullColor
		/// equal.
		/// </summary>
		[Browsable(false)]
		public uint BullColor_Settings 
		{
			get {return Cluster_Bull_Color;}
			set {Cluster_Bull_Color = Convert.ToUInt32(value);					 
			Workspace.BullColor = Cluster_Bull_Color;}
		}
		#endregion
		
		#region Volume Profile BG Color
		[Display(Name="Volume Profile Bg Color", Order=27, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush VolumeProfileBGColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.VolumeProfileBGColor));
			}
			set
			{
				
				// The unqualified VolumeProfileBGColor is the indicator's own member. It is
				// separate from Workspace.VolumeProfileBGColor on the next line, even though the
				// names match.
				VolumeProfileBGColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.VolumeProfileBGColor = VolumeProfileBGColor;
			}
		}
		
		/// <summary>
		/// Saved twin of VolumeProfileBGColor_Color. Inside it, the bare name again means the
		/// indicator's member, not Workspace's.
		/// </summary>
		[Browsable(false)]
		public uint VolumeProfileBGColor_Settings 
		{
			get {return VolumeProfileBGColor;}
			set {VolumeProfileBGColor = Convert.ToUInt32(value);					 
			Workspace.VolumeProfileBGColor = VolumeProfileBGColor;}
		} 
		#endregion
		
		#region Delta/AB Profile BG Color
		[Display(Name="Delta/AskBid Profile Bg Color", Order=28, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush DeltaABProfileBGColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.DeltaABProfileBGColor));
			}
			set
			{
				
				// As with the volume profile color, the bare DeltaABProfileBGColor is the
				// indicator's member, and the next line copies it to Workspace's member of the
				// same name.
				DeltaABProfileBGColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.DeltaABProfileBGColor = DeltaABProfileBGColor;
			}
		}
		
		/// <summary>
		/// Persisted Delta/AskBid profile background; loading sets both same-named members.
		/// </summary>
		[Browsable(false)]
		public uint DeltaABProfileBGColor_Settings 
		{
			get {return DeltaABProfileBGColor;}
			set {DeltaABProfileBGColor = Convert.ToUInt32(value);					 
			Workspace.DeltaABProfileBGColor = DeltaABProfileBGColor;}
		} 
		#endregion
		
		#region COT Color
		/// <summary>
		/// The grid label reads "POC (COT) Color", but the value lands in COT_Color and in
		/// Workspace.CellPocColor.
		/// </summary>
		[Display(Name="POC (COT) Color", Order=29, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush CellPocColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.CellPocColor));
			}
			set
			{
				
				COT_Color = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.CellPocColor = COT_Color;
			}
		}
		
		/// <summary>
		/// Its getter returns COT_Color, not Workspace.CellPocColor.
		/// </summary>
		[Browsable(false)]
		public uint CellPocColor_Settings 
		{
			get {return COT_Color;}
			set {COT_Color = Convert.ToUInt32(value);					 
			Workspace.CellPocColor = COT_Color;}
		} 
		#endregion
		
		#region COT Border
		/// <summary>
		/// The label says Border while the Workspace member is CellPocBg. The setter writes
		/// COT_Border and then Workspace.CellPocBg, and the getter reads CellPocBg.
		/// </summary>
		[Display(Name="POC (COT) Border", Order=30, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush CellPocBg_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.CellPocBg));
			}
			set
			{
				
				COT_Border = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.CellPocBg = COT_Border;
			}
		}
		
		/// <summary>
		/// The saved value behind the POC border entry, read from COT_Border.
		/// </summary>
		[Browsable(false)]
		public uint CellPocBg_Settings 
		{
			get {return COT_Border;}
			set {COT_Border = Convert.ToUInt32(value);					 
			Workspace.CellPocBg = COT_Border;}
		} 
		#endregion 
		
		#region Cell Grid Color
		[Display(Name="Candle Grid Lines", Order=31, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush CellGridColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.CellGridColor));
			}
			set
			{
				
				// The bare CellGridColor is the indicator's member; the next line copies it into
				// Workspace.CellGridColor, which the getter reads.
				CellGridColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.CellGridColor = CellGridColor;
			}
		}
		
		/// <summary>
		/// The persisted grid-line color, kept on both same-named members by its setter.
		/// </summary>
		[Browsable(false)]
		public uint CellGridColor_Settings 
		{
			get {return CellGridColor;}
			set {CellGridColor = Convert.ToUInt32(value);					 
			Workspace.CellGridColor = CellGridColor;}
		} 
		#endregion		
		
		#region Cell Profile Background 	
		/// <summary>
		/// The region title mentions background, but the code sets a stroke color,
		/// CellProfileStrokeColor, on both the indicator and Workspace.
		/// </summary>
		[Display(Name="Candle Profile Border Color", Order=32, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush CellProfileStrokeColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.CellProfileStrokeColor));
			}
			set
			{
				
				CellProfileStrokeColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.CellProfileStrokeColor = CellProfileStrokeColor;
			}
		}
		
		/// <summary>
		/// Saved copy of the profile stroke color; its getter reads the indicator's
		/// CellProfileStrokeColor.
		/// </summary>
		[Browsable(false)]
		public uint CellProfileStrokeColor_Settings 
		{
			get {return CellProfileStrokeColor;}
			set {CellProfileStrokeColor = Convert.ToUInt32(value);					 
			Workspace.CellProfileStrokeColor = CellProfileStrokeColor;}
		}
		#endregion	
		
		#region Candle Body/OHLC 	
		/// <summary>
		/// The last footprint entry, at Order 33. It stores into CandleBorderColor and
		/// Workspace.BorderColor.
		/// </summary>
		[Display(Name="Candle Border Color", Order=33, GroupName="7.Footprint Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush BorderColor_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.BorderColor));
			}
			set
			{
				
				CandleBorderColor = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.BorderColor = CandleBorderColor;
			}
		}
		
		/// <summary>
		/// The persisted candle border color; restoring it sets CandleBorderColor and
		/// Workspace.BorderColor.
		/// </summary>
		[Browsable(false)]
		public uint BorderColor_Settings 
		{
			get {return CandleBorderColor;}
			set {CandleBorderColor = Convert.ToUInt32(value);					 
			Workspace.BorderColor = CandleBorderColor;}
		}
		#endregion
		
		#endregion

		#region Summary Indicator Colors

		#region Volume BG
		/// <summary>
		/// The grid group "8.Summary Indicator Colors" restarts Order at 1 and runs to 14. Each
		/// pair in it stores into a VD_ member and a Workspace Panel* member.
		/// </summary>
		[Display(Name="Volume Bg Color", Order=1, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelVolumeBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelVolumeBG));
			}
			set
			{
				
				VD_Volume_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelVolumeBG = VD_Volume_Background;
			}
		}
		
		/// <summary>
		/// Persisted volume background, backed by VD_Volume_Background.
		/// </summary>
		[Browsable(false)]
		public uint PanelVolumeBG_Settings 
		{
			get {return VD_Volume_Background;}
			set {VD_Volume_Background = Convert.ToUInt32(value);					 
			Workspace.PanelVolumeBG = VD_Volume_Background;}
		} 
		#endregion
		
		#region Volume Max BG
		/// <summary>
		/// Volume max background, stored in VD_Volume_MaxBackground and in
		/// Workspace.PanelVolumeMaxBG.
		/// </summary>
		[Display(Name="Volume Max Bg Color", Order=2, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelVolumeMaxBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelVolumeMaxBG));
			}
			set
			{
				
				VD_Volume_MaxBackground = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelVolumeMaxBG = VD_Volume_MaxBackground;
			}
		}
		
		/// <summary>
		/// The saved form of the volume max background.
		/// </summary>
		[Browsable(false)]
		public uint PanelVolumeMaxBG_Settings 
		{
			get {return VD_Volume_MaxBackground;}
			set {VD_Volume_MaxBackground = Convert.ToUInt32(value);					 
			Workspace.PanelVolumeMaxBG = VD_Volume_MaxBackground;}
		} 
		#endregion
		
		#region Delta+ BG 
		/// <summary>
		/// Delta+ background, stored in VD_DeltaPos_Background and in Workspace.PanelDeltaPosBG.
		/// </summary>
		[Display(Name="Delta+ Bg Color", Order=3, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelDeltaPosBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelDeltaPosBG));
			}
			set
			{
				
				VD_DeltaPos_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelDeltaPosBG = VD_DeltaPos_Background;
			}
		}
		
		/// <summary>
		/// Its getter reads VD_DeltaPos_Background, and its setter also refreshes
		/// Workspace.PanelDeltaPosBG.
		/// </summary>
		[Browsable(false)]
		public uint PanelDeltaPosBG_Settings 
		{
			get {return VD_DeltaPos_Background;}
			set {VD_DeltaPos_Background = Convert.ToUInt32(value);					 
			Workspace.PanelDeltaPosBG = VD_DeltaPos_Background;}
		} 
		#endregion
		
		#region Delta+ Max BG	
		/// <summary>
		/// Delta+ max background, stored in VD_DeltaPos_MaxBackground and in
		/// Workspace.PanelDeltaPosMaxBG.
		/// </summary>
		[Display(Name="Delta+ Max Bg Color", Order=4, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelDeltaPosMaxBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelDeltaPosMaxBG));
			}
			set
			{
				
				VD_DeltaPos_MaxBackground = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelDeltaPosMaxBG = VD_DeltaPos_MaxBackground;
			}
		}
		
		/// <summary>
		/// The persisted Delta+ max background.
		/// </summary>
		[Browsable(false)]
		public uint PanelDeltaPosMaxBG_Settings 
		{
			get {return VD_DeltaPos_MaxBackground;}
			set {VD_DeltaPos_MaxBackground = Convert.ToUInt32(value);					 
			Workspace.PanelDeltaPosMaxBG = VD_DeltaPos_MaxBackground;}
		} 
		#endregion		
		
		#region Delta- BG 
		/// <summary>
		/// Delta- background, stored in VD_DeltaNeg_Background and in Workspace.PanelDeltaNegBG.
		/// </summary>
		[Display(Name="Delta- Bg Color", Order=5, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelDeltaNegBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelDeltaNegBG));
			}
			set
			{
				
				VD_DeltaNeg_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelDeltaNegBG = VD_DeltaNeg_Background;
			}
		}
		
		/// <summary>
		/// The saved Delta- background; loading sets the VD_ member and Workspace.
		/// </summary>
		[Browsable(false)]
		public uint PanelDeltaNegBG_Settings 
		{
			get {return VD_DeltaNeg_Background;}
			set {VD_DeltaNeg_Background = Convert.ToUInt32(value);					 
			Workspace.PanelDeltaNegBG = VD_DeltaNeg_Background;}
		} 
		#endregion
		
		#region Delta- Max BG
		/// <summary>
		/// Delta- max background, stored in VD_DeltaNeg_MaxBackground and in
		/// Workspace.PanelDeltaNegMaxBG.
		/// </summary>
		[Display(Name="Delta- Max Bg Color", Order=6, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelDeltaNegMaxBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelDeltaNegMaxBG));
			}
			set
			{
				
				VD_DeltaNeg_MaxBackground = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelDeltaNegMaxBG = VD_DeltaNeg_MaxBackground;
			}
		}
		
		/// <summary>
		/// The persisted Delta- max background.
		/// </summary>
		[Browsable(false)]
		public uint PanelDeltaNegMaxBG_Settings 
		{
			get {return VD_DeltaNeg_MaxBackground;}
			set {VD_DeltaNeg_MaxBackground = Convert.ToUInt32(value);					 
			Workspace.PanelDeltaNegMaxBG = VD_DeltaNeg_MaxBackground;}
		} 
		#endregion	

		#region Cum.Delta BG
		/// <summary>
		/// Cumulative delta background, stored in VD_CumDelta_Background and in
		/// Workspace.PanelCumDeltaBG.
		/// </summary>
		[Display(Name="Cum.Delta Bg Color", Order=7, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelCumDeltaBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelCumDeltaBG));
			}
			set
			{
				
				VD_CumDelta_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelCumDeltaBG = VD_CumDelta_Background;
			}
		}
		
		/// <summary>
		/// Its getter returns VD_CumDelta_Background, the value XmlSerializer writes.
		/// </summary>
		[Browsable(false)]
		public uint PanelCumDeltaBG_Settings 
		{
			get {return VD_CumDelta_Background;}
			set {VD_CumDelta_Background = Convert.ToUInt32(value);					 
			Workspace.PanelCumDeltaBG = VD_CumDelta_Background;}
		} 
		#endregion
		
		#region Cum.Delta Max BG
		/// <summary>
		/// Cumulative delta max background, stored in VD_CumDelta_MaxBackground and in
		/// Workspace.PanelCumDeltaMaxBG.
		/// </summary>
		[Display(Name="Cum.Delta Max Bg Color", Order=8, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelCumDeltaMaxBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelCumDeltaMaxBG));
			}
			set
			{
				
				VD_CumDelta_MaxBackground = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelCumDeltaMaxBG = VD_CumDelta_MaxBackground;
			}
		}
		
		/// <summary>
		/// The saved form of the cumulative delta max background.
		/// </summary>
		[Browsable(false)]
		public uint PanelCumDeltaMaxBG_Settings 
		{
			get {return VD_CumDelta_MaxBackground;}
			set {VD_CumDelta_MaxBackground = Convert.ToUInt32(value);					 
			Workspace.PanelCumDeltaMaxBG = VD_CumDelta_MaxBackground;}
		} 
		#endregion	
	
		#region MinMax Delta- BG 
		/// <summary>
		/// Labelled "MinMax Delta-", but the code writes the Min members: VD_MinDelta_Background
		/// and Workspace.PanelMinDeltaBG.
		/// </summary>
		[Display(Name="MinMax Delta- Bg Color", Order=9, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelMinDeltaBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelMinDeltaBG));
			}
			set
			{
				
				VD_MinDelta_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelMinDeltaBG = VD_MinDelta_Background;
			}
		}
		
		/// <summary>
		/// The persisted MinMax Delta- background.
		/// </summary>
		[Browsable(false)]
		public uint PanelMinDeltaBG_Settings 
		{
			get {return VD_MinDelta_Background;}
			set {VD_MinDelta_Background = Convert.ToUInt32(value);					 
			Workspace.PanelMinDeltaBG = VD_MinDelta_Background;}
		} 
		#endregion

		#region MinMax Delta- Max BG
		/// <summary>
		/// Max variant of the entry above, writing VD_MinDelta_MaxBackground and
		/// Workspace.PanelMinDeltaMaxBG.
		/// </summary>
		[Display(Name="MinMax Delta- Max Bg Color", Order=10, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelMinDeltaMaxBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelMinDeltaMaxBG));
			}
			set
			{
				
				VD_MinDelta_MaxBackground = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelMinDeltaMaxBG = VD_MinDelta_MaxBackground;
			}
		}
		
		/// <summary>
		/// Loading this restores VD_MinDelta_MaxBackground and Workspace.PanelMinDeltaMaxBG
		/// together.
		/// </summary>
		[Browsable(false)]
		public uint PanelMinDeltaMaxBG_Settings 
		{
			get {return VD_MinDelta_MaxBackground;}
			set {VD_MinDelta_MaxBackground = Convert.ToUInt32(value);					 
			Workspace.PanelMinDeltaMaxBG = VD_MinDelta_MaxBackground;}
		} 
		#endregion	

		#region MinMax Delta+ BG 
		/// <summary>
		/// Labelled "MinMax Delta+", but the code writes the Max members: VD_MaxDelta_Background
		/// and Workspace.PanelMaxDeltaBG.
		/// </summary>
		[Display(Name="MinMax Delta+ Bg Color", Order=11, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelMaxDeltaBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelMaxDeltaBG));
			}
			set
			{
				
				VD_MaxDelta_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelMaxDeltaBG = VD_MaxDelta_Background;
			}
		}
		
		/// <summary>
		/// The persisted MinMax Delta+ background.
		/// </summary>
		[Browsable(false)]
		public uint PanelMaxDeltaBG_Settings 
		{
			get {return VD_MaxDelta_Background;}
			set {VD_MaxDelta_Background = Convert.ToUInt32(value);					 
			Workspace.PanelMaxDeltaBG = VD_MaxDelta_Background;}
		} 
		#endregion
		
		#region MinMax Delta+ Max BG	
		/// <summary>
		/// Max variant of the MinMax Delta+ background, writing VD_MaxDelta_MaxBackground and
		/// Workspace.PanelMaxDeltaMaxBG.
		/// </summary>
		[Display(Name="MinMax Delta+ Max Bg Color", Order=12, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelMaxDeltaMaxBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelMaxDeltaMaxBG));
			}
			set
			{
				
				VD_MaxDelta_MaxBackground = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelMaxDeltaMaxBG = VD_MaxDelta_MaxBackground;
			}
		}
		
		/// <summary>
		/// The saved MinMax Delta+ max background.
		/// </summary>
		[Browsable(false)]
		public uint PanelMaxDeltaMaxBG_Settings 
		{
			get {return VD_MaxDelta_MaxBackground;}
			set {VD_MaxDelta_MaxBackground = Convert.ToUInt32(value);					 
			Workspace.PanelMaxDeltaMaxBG = VD_MaxDelta_MaxBackground;}
		} 
		#endregion	
 
		#region Delta/AB BG
		/// <summary>
		/// The region is titled Delta/AB, while the grid shows "Delta/Volume". The code writes
		/// VD_DeltaV_Background and Workspace.PanelDeltaVBG.
		/// </summary>
		[Display(Name="Delta/Volume Bg Color", Order=13, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelDeltaVBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelDeltaVBG));
			}
			set
			{
				
				VD_DeltaV_Background = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelDeltaVBG = VD_DeltaV_Background;
			}
		}
		
		/// <summary>
		/// The persisted Delta/Volume background.
		/// </summary>
		[Browsable(false)]
		public uint PanelDeltaVBG_Settings 
		{
			get {return VD_DeltaV_Background;}
			set {VD_DeltaV_Background = Convert.ToUInt32(value);					 
			Workspace.PanelDeltaVBG = VD_DeltaV_Background;}
		} 
		#endregion
		
		#region Delta/AB Max BG
		/// <summary>
		/// The last summary entry, at Order 14. It writes VD_DeltaV_MaxBackground and
		/// Workspace.PanelDeltaVMaxBG.
		/// </summary>
		[Display(Name="Delta/Volume Max Bg Color", Order=14, GroupName="8.Summary Indicator Colors")]
		[XmlIgnore]
		public System.Windows.Media.Brush PanelDeltaVMaxBG_Color
		{
			get
			{
			  return new System.Windows.Media.SolidColorBrush(Footprint_Types.ExtensionMethods.ToColor(Workspace.PanelDeltaVMaxBG));
			}
			set
			{
				
				VD_DeltaV_MaxBackground = System.Convert.ToUInt32(Footprint_Types.ExtensionMethods.FromColor(((System.Windows.Media.SolidColorBrush)value).Color));
     			Workspace.PanelDeltaVMaxBG = VD_DeltaV_MaxBackground;
			}
		}
		
		/// <summary>
		/// Saved form of the Delta/Volume max background; like every *_Settings setter here, it
		/// updates the indicator and Workspace together.
		/// </summary>
		[Browsable(false)]
		public uint PanelDeltaVMaxBG_Settings 
		{
			get {return VD_DeltaV_MaxBackground;}
			set {VD_DeltaV_MaxBackground = Convert.ToUInt32(value);					 
			Workspace.PanelDeltaVMaxBG = VD_DeltaV_MaxBackground;}
		} 
		#endregion
		
		#endregion
	}
}
