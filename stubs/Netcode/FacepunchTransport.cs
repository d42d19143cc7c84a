// Stand-in for the Facepunch Steamworks transport for Netcode: a client connects toward targetSteamId (the lobby owner).
using Unity.Netcode;

namespace Netcode.Transports.Facepunch
{
    public class FacepunchTransport : NetworkTransport
    {
        public ulong targetSteamId;
        internal override ulong ServerTarget => targetSteamId;
    }
}
