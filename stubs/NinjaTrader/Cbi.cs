// Stand-in for the NinjaTrader 8 host (not the platform): only the types and members the project calls.
using System;

namespace NinjaTrader.Cbi
{
    public class Instrument
    {
        public MasterInstrument MasterInstrument { get; set; }
        public DateTime Expiry { get; set; }
    }

    public class MasterInstrument
    {
        public string Name { get; set; }
    }
}
