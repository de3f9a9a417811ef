/*
 * A session over a CbChannel that starts and stops, each returning an int.
 */
using Talrotrolp.Bravelor.impl.infr.nio.intf;

namespace Talrotrolp.Bravelor.impl.infr.sm
{
    interface Session
    {
        int start();

        int stop();
        
        CbChannel channel();
    }
}
