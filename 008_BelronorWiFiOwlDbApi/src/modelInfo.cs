using System;

namespace Belronor.WiFiOwl.DbApi
{
    /// <summary>
    /// ModelInfo represents basic information about 
    /// system configuration for a given installation.
    /// </summary>
    public class ModelInfo
    {
        /// <summary>
        /// Public fields with no checks: any of them may be null or 0 when the object was not
        /// filled.
        /// </summary>
        public Version Version;

        public string Product;

        public int Id;

        public override string ToString()
        {
            // A null Version or Product prints as empty text.
            return String.Format("'product:{0},version:{1}'",
                    this.Product,
                    this.Version);
        }

    }
}
