/*
 * Receives two notices: a connection failure carrying its exception, or a process closed from
 * outside.
 */
namespace PRIBEVIO.E6
{
    using Foresight;

    public interface IE6ProcessManager
    {
        void ForesightConnectionFailed(ConnectionFailedException error);
        void E6ProcessClosedExternally();
    }
}
