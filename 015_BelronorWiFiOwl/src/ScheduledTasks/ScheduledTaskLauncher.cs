/*
 * Builds the launch URL for a named task: it loads every category, binds the task to the given
 * context, and then disposes the collection.
 */
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.ScheduledTasks
{
    public class ScheduledTaskLauncher
    {
        public static string constructUrl(string taskName,ICfgContext ctx)
        {
            using(ScheduledTaskCollection stc = new ScheduledTaskCollection())
            {
                ScheduledTask stask = stc.getTask(taskName);               
                stask.bind(ctx);
                return stask.constructUrl();
            }
        }
    }
}
