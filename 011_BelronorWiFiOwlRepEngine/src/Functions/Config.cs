using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.RepEngine.Functions
{
	/// <summary>
	/// Scalar DB functions with some bringing to do with config objects.
	/// </summary>
	internal class Config
	{        
        /// <summary>
        /// Returns the owner id of the config instance with the given id.
        /// </summary>
        static private int getOwnerId(ICfgContext ctx, int id)
        {
            Instance inst = ctx.Cfg.getInstance(ctx, id);
            return inst.OwnerId;                    
        }
    }
}
