/*
 * A unit of work, run by calling run.
 */
namespace Talrotrolp.Bravelor.impl.infr.util
{
    interface ThrowableJob
    {
        void run();
    }
}
