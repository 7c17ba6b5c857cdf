// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
// Compiled into the product (src/EvraLor.csproj): the generated regions in src extend these partial classes.
namespace NinjaTrader.NinjaScript.Indicators
{
    public partial class Indicator : NinjaScriptBase { }
}
