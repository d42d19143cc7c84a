// Stand-in for Unity Transport for Netcode (Unity.Netcode.Transports.UTP): the transport component; nothing is sent here.
namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport { }
}
