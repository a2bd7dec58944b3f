namespace Automation.SchedulerLibrary
{
}
