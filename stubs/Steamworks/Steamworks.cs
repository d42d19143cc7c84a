// Stand-in for Facepunch.Steamworks (Steamworks): the signed-in local user (from a setting), friends' names and blank avatars, lobby creation and lobby events, all in this process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public enum Result { OK = 1, Fail = 2 }

    public enum RoomEnter { Success = 1, DoesntExist = 2, NotAllowed = 3, Full = 4, Error = 5 }

    public struct SteamId
    {
        public ulong Value;
        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
        public static implicit operator ulong(SteamId id) => id.Value;
    }

    public struct Friend
    {
        public SteamId Id;
        public Friend(SteamId steamid) { Id = steamid; }
        public string Name => SteamFriends.NameOf(Id);
        public Task<Image?> GetLargeAvatarAsync() => SteamFriends.GetLargeAvatarAsync(Id);
    }

    public static class SteamClient
    {
        public static bool IsValid { get; private set; }
        public static string Name { get; private set; }
        public static SteamId SteamId { get; private set; }

        static SteamClient() { Stubs.Host.OnReset += Shutdown; }

        /// <summary>
        /// Unlike the real Init, this ignores appid and asyncCallbacks and needs no running Steam
        /// client. It takes the user from STEAM_USER_NAME (default "Player") and STEAM_USER_ID, or
        /// a fixed id when that is unset.
        /// </summary>
        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (IsValid) throw new Exception("Calling SteamClient.Init but is already initialized");
            string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
            string id = Environment.GetEnvironmentVariable("STEAM_USER_ID");
            ulong value = 76561190000000001UL;
            if (!string.IsNullOrEmpty(id) && !ulong.TryParse(id, out value))
                throw new Exception("STEAM_USER_ID is not a Steam id: " + id);
            Name = string.IsNullOrEmpty(name) ? "Player" : name;
            SteamId = value;
            IsValid = true;
        }

        // Callbacks are raised as their cause happens here, so there is nothing to pump.
        public static void RunCallbacks() { }

        /// <summary>
        /// Only clears IsValid, and Name and SteamId keep their values, where the real Shutdown
        /// closes the Steam API connection.
        /// </summary>
        public static void Shutdown() { IsValid = false; }
    }

    public static class SteamFriends
    {
        public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;

        // Names of the other users this process has met (lobby members made by the host).
        internal static readonly Dictionary<ulong, string> Names = new Dictionary<ulong, string>();

        static SteamFriends() { Stubs.Host.OnReset += () => { Names.Clear(); OnGameLobbyJoinRequested = null; }; }

        static bool IsLocal(SteamId id) => SteamClient.IsValid && id == SteamClient.SteamId;

        internal static string NameOf(SteamId id) =>
            IsLocal(id) ? SteamClient.Name : Names.TryGetValue(id, out string name) ? name : "[unknown]";

        // A known user has a blank avatar of the asked size; an unknown one has none.
        public static Task<Image?> GetLargeAvatarAsync(SteamId steamid)
        {
            Image? image = null;
            if (IsLocal(steamid) || Names.ContainsKey(steamid))
                image = new Image { Width = 184, Height = 184, Data = new byte[184 * 184 * 4] };
            return Task.FromResult(image);
        }

        /// <summary>
        /// Only logs, where the real call opens the invite dialog in the Steam overlay.
        /// </summary>
        public static void OpenGameInviteOverlay(SteamId lobbyId) =>
            UnityEngine.Debug.Log("[Steam overlay] invite friends to lobby " + lobbyId.Value);

        internal static void RaiseJoinRequested(Lobby lobby, SteamId friend) => OnGameLobbyJoinRequested?.Invoke(lobby, friend);
    }

    public static class SteamMatchmaking
    {
        public static event Action<Result, Lobby> OnLobbyCreated;
        public static event Action<Lobby> OnLobbyEntered;
        public static event Action<Lobby, Friend> OnLobbyMemberJoined;
        public static event Action<Lobby, Friend> OnLobbyMemberLeave;

        internal static readonly Dictionary<ulong, LobbyState> Lobbies = new Dictionary<ulong, LobbyState>();
        static ulong lastLobbyId;

        static SteamMatchmaking()
        {
            Stubs.Host.OnReset += () =>
            {
                Lobbies.Clear();
                lastLobbyId = 0;
                OnLobbyCreated = null;
                OnLobbyEntered = null;
                OnLobbyMemberJoined = null;
                OnLobbyMemberLeave = null;
            };
        }

        // Steam allows 1 to 250 members; the lobby is owned and entered by the local user.
        public static Task<Lobby?> CreateLobbyAsync(int maxMembers)
        {
            if (!SteamClient.IsValid) throw new InvalidOperationException("Steam is not initialized");
            if (maxMembers < 1 || maxMembers > 250)
            {
                OnLobbyCreated?.Invoke(Result.Fail, default);
                return Task.FromResult<Lobby?>(null);
            }
            // Both events fire synchronously inside this call, created before entered, and the
            // task is already complete; with Steam they arrive later through callbacks.
            Lobby lobby = NewLobby(SteamClient.SteamId, maxMembers);
            OnLobbyCreated?.Invoke(Result.OK, lobby);
            OnLobbyEntered?.Invoke(lobby);
            return Task.FromResult<Lobby?>(lobby);
        }

        internal static Lobby NewLobby(SteamId owner, int maxMembers)
        {
            // Steam lobby ids carry the chat-room type bits, hence the base.
            ulong id = 109775240000000000UL + ++lastLobbyId;
            LobbyState state = new LobbyState { Owner = owner, MaxMembers = maxMembers };
            state.Members.Add(new Friend(owner));
            Lobbies[id] = state;
            return new Lobby(id);
        }

        internal static void RaiseEntered(Lobby lobby) => OnLobbyEntered?.Invoke(lobby);
        internal static void RaiseMemberJoined(Lobby lobby, Friend friend) => OnLobbyMemberJoined?.Invoke(lobby, friend);
        internal static void RaiseMemberLeave(Lobby lobby, Friend friend) => OnLobbyMemberLeave?.Invoke(lobby, friend);
    }
}
