/*
 * Lists the states an agent can be in, each pinned to a fixed integer value.
 */
namespace Belronor.WiFiOwl.Agent
{
	public enum AgentStatus
	{
		Stopped		= 0 ,
		Delayed		= 1 ,
		Monitoring  = 2 ,
		Paused		= 3 ,
		Deploying   = 4 
	};
}
