/*
 * Defines five distinct integer constants, numbered 1 through 5, grouped under one type as named
 * control-service codes.
 */
namespace Talrotrolp.Bravelor.Internal.SessionImplementation
{
    internal class BbcControlServiceCodes
    {
        public const int BbcControlCcsRoute = 1;
        public const int BbcControlCancelCommand = 2;
        public const int BbcControlCancelRequest = 3;
        public const int BbcControlCancelAck = 4;
        public const int BbcControlMinVersion = 5;
    }
}
