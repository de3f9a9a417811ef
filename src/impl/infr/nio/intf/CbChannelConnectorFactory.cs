namespace Talrotrolp.Bravelor.impl.infr.nio.intf
{
    interface CbChannelConnectorFactory
    {
            /// <summary>
            /// Each call gives a new connector.
            /// </summary>
            CbChannelConnector create();
    }
}
