/*
 * Gives each database class its own Adapter, created at construction.
 */
using Solterix.SF.Helper;

namespace Solterix.SF.Dal
{
    public abstract class DbBase
    {
        protected Adapter adapter { get; set; }

        public DbBase()
        {
            adapter = new Adapter();
        }
    }
}
