/*
 * Scalar functions that map an availability ratio to a colour name and turn values into database
 * nulls.
 */
using System;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.RepEngine.Functions
{
	/// <summary>
	/// Miscellaneous scalar DB functions.
	/// </summary>
	internal class Misc
	{        
        static private string AvailabilityToColor(ICfgContext ctx, double dAv)
        {
            // Both thresholds are strict: 0.71 gives "green", 0.7 gives "Burlywood" and 0.3 gives
            // "red".
            if (dAv > 0.7)
                return "green";
            if (dAv > 0.3)
                return "Burlywood";
            return "red";
        }        
        
        static private object DbNULL(ICfgContext ctx)
        {
            return DBNull.Value;
        }

        static private object transBW(ICfgContext ctx, object bw)
        {
            // bw must be a boxed double, since the unboxing cast throws InvalidCastException
            // otherwise.
            if ((double)bw == -1)
                return DBNull.Value; 
            else
                return bw;
        }

     }
}
