// Stand-in for the other Steam users (Facepunch.Steamworks): the host makes friends join or leave a lobby and sends the local user a join request.
using Steamworks;
using Steamworks.Data;

namespace Stubs
{
    public static partial class Host
    {
        // The latest lobby the local user is a member of, or null.
        public static Lobby? CurrentLobby
        {
            get
            {
                Lobby? found = null;
                foreach (ulong id in SteamMatchmaking.Lobbies.Keys)
                {
                    Lobby lobby = new Lobby(id);
                    if (lobby.HasLocalMember) found = lobby;
                }
                return found;
            }
        }

        public static bool IsPublic(Lobby lobby) => lobby.State?.Public == true;

        // The members already in the lobby (the local user among them) get OnLobbyMemberJoined.
        public static RoomEnter FriendJoinsLobby(Lobby lobby, ulong steamId, string name)
        {
            SteamFriends.Names[steamId] = name;
            RoomEnter result = lobby.Enter(steamId);
            if (result == RoomEnter.Success && lobby.HasLocalMember) SteamMatchmaking.RaiseMemberJoined(lobby, new Friend(steamId));
            return result;
        }

        public static bool FriendLeavesLobby(Lobby lobby, ulong steamId)
        {
            if (!lobby.Remove(steamId)) return false;
            if (lobby.HasLocalMember) SteamMatchmaking.RaiseMemberLeave(lobby, new Friend(steamId));
            return true;
        }

        // A friend hosting a lobby of their own (4 places) asks the local user to join it; returns that lobby.
        public static Lobby SendJoinRequest(ulong friendId, string friendName)
        {
            SteamFriends.Names[friendId] = friendName;
            Lobby lobby = SteamMatchmaking.NewLobby(friendId, 4);
            SteamFriends.RaiseJoinRequested(lobby, friendId);
            return lobby;
        }
    }
}
