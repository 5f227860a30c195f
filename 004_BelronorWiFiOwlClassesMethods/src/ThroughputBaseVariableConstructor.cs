/*
 * Passes the context, id, time range and minimum reliability unchanged to BaseDbVariable and adds
 * no setup of its own.
 */
using System;

using Belronor.WiFiOwl.Config;


namespace Belronor.WiFiOwl.ClassesMethods
{
    // containing the constructor for the ThroughputBaseVariable class
    internal partial class ThroughputBaseVariable : BaseDbVariable
    {
        internal ThroughputBaseVariable(ICfgContext ctx, int in_id, DateTime in_dt1, DateTime in_dt2, double minReliability)
            : base(ctx, in_id, in_dt1, in_dt2, minReliability)
        {
        }
    }
}
