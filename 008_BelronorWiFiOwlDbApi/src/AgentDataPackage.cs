/*
 * Carries a job id, a time and an offset, and formats all three as one comma-separated line of
 * text.
 */
using System;

namespace Belronor.WiFiOwl.DbApi
{
    public class AgentDataPackage
    {
        public string JobId;
        public DateTime Time;
        public long Offset;

        public override string ToString()
        {
            // Time goes through Convert2.datetime2str, not DateTime's own ToString.
            return 
                "JobId=" + JobId +
                ", Time=" + Belronor.WiFiOwl.CommonTools.Convert2.datetime2str(Time) +
                ", Offset=" + Offset;
        }


    }


}
