/*
 * Adds background tasks, the database and the current log action to the configuration and model
 * contexts that tasks use.
 */
using System;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.DataReceiver
{
    public interface IContext : ICfgContext, IModelContext 
    { 
        BackgroundTasks BTasks { get; }
        Database Db { get; }
        LogAction Action { get; }        
    }
}
