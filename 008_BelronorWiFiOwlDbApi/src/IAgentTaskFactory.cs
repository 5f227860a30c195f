/*
 * Declares a factory that creates an AgentTask for a given mode string.
 */
namespace Belronor.WiFiOwl.DbApi
{
    public interface IAgentTaskFactory
    {
        AgentTask   create      (string mode);
    }
}
