/*
 * Turns each FootPrint_Summary_Indicator value into the text label held in the constants below,
 * through an extension method called as indicator.Name().
 */
using System.Security.AccessControl;

namespace Footprint_Types
{
    public static class Summary_Indicators_Extensions
    {
        /// <summary>
        /// Labels returned by Name, one per indicator case; editing a string here changes what Name
        /// returns for that case only.
        /// </summary>
        private const string Summary_Name_Not_Used = "Not used";
        private const string Summary_Name_Volume = "Volume";
        private const string Summary_Name_Delta = "Delta";
        private const string Summary_Name_CumDelta = "Cum.Delta";
        private const string Summary_Name_MinDelta = "Min.Delta";
        private const string Summary_Name_MaxDelta = "Max.Delta";
        private const string Summary_Name_DeltaV = "Delta/Vol";

        /// <summary>
        /// Each listed member maps to its own distinct constant, so no two members share a label.
        /// </summary>
        public static string Name(this FootPrint_Summary_Indicator me)
        {
            switch (me)
            {
                case FootPrint_Summary_Indicator.Not_Used:
                    return Summary_Name_Not_Used;
                case FootPrint_Summary_Indicator.Volume:
                    return Summary_Name_Volume;
                case FootPrint_Summary_Indicator.Delta:
                    return Summary_Name_Delta;
                case FootPrint_Summary_Indicator.CumDelta:
                    return Summary_Name_CumDelta;
                case FootPrint_Summary_Indicator.MinDelta:
                    return Summary_Name_MinDelta;
                case FootPrint_Summary_Indicator.MaxDelta:
                    return Summary_Name_MaxDelta;
                case FootPrint_Summary_Indicator.Delta_V:
                    return Summary_Name_DeltaV;
                // Any value with no case, such as an integer cast to the enum, gets an empty
                // string rather than an exception.
                default:
                    return "";
            }
        }
    }
}
