// Stand-in for the NinjaTrader 8 host (not the platform): namespaces the project's files import
// and call nothing from. Declared here, in the product's own compilation, they need no type.
namespace NinjaTrader.Cbi.Serialization { }
namespace NinjaTrader.Code { }
namespace NinjaTrader.Core.Extensions { }
namespace NinjaTrader.Core.FloatingPoint { }
namespace NinjaTrader.Gui.Code { }
namespace NinjaTrader.Gui.Forms { }
namespace NinjaTrader.Gui.SuperDom { }
namespace NinjaTrader.NinjaScript.Indicators.OrderFlowVWAP { }
namespace NinjaTrader.NinjaScript.SuperDomColumns { }
