/*
 * Application context whose constructor creates a MainProgram and keeps no reference.
 */
using prinoRa.calnoLio;
using System.Windows.Forms;

namespace ixdeVan
{
    public class Context : ApplicationContext
    {
        public Context()
        {
            new MainProgram();
        }
    }
}
