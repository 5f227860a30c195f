/*
 * Names two scheduled task kinds, numbered from 1, so the value zero matches neither of them.
 */
namespace Belronor.WiFiOwl.ScheduledTasks
{
  public enum ScheduledTaskCategory
  {
    ReportGeneration = 1,
    UpdateSiteContent = 2
  };
}
