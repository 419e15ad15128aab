/*
 * Lists the kinds of PXI resource change: connecting or disconnecting a producer or a consumer,
 * numbered 0 to 3 in declaration order.
 */
using Keysight.ModularInstruments.Utility;

namespace Keysight.ModularInstruments.Core.PxiResources
{
    public enum PxiResourceChangedEventTypes
    {
        [DescriptionAttribute( "Connect Producer" )]
        ConnectProducer,

        [DescriptionAttribute( "Connect Consumer" )]
        ConnectConsumer,

        [DescriptionAttribute( "Disconnect Producer" )]
        DisconnectProducer,

        [DescriptionAttribute( "Disconnect Consumer" )]
        DisconnectConsumer,
    };
}
