// Stand-in for Facepunch.Steamworks (Steamworks.Data): Lobby, a handle on a lobby kept in this process (owner, members, data, joinable), and the avatar Image.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Steamworks.Data
{
    public struct Image
    {
        public uint Width;
        public uint Height;
        public byte[] Data;
    }

    internal class LobbyState
    {
        public SteamId Owner;
        public int MaxMembers;
        public bool Public;
        public bool Joinable = true;
        public readonly List<Friend> Members = new List<Friend>();
        public readonly Dictionary<string, string> Data = new Dictionary<string, string>();

        public int IndexOf(SteamId id) => Members.FindIndex(m => m.Id == id);
    }

    public struct Lobby
    {
        public SteamId Id;

        internal Lobby(SteamId id) { Id = id; }

        internal LobbyState State => SteamMatchmaking.Lobbies.TryGetValue(Id, out LobbyState s) ? s : null;

        internal bool HasLocalMember => SteamClient.IsValid && State?.IndexOf(SteamClient.SteamId) >= 0;

        // Only the owner may change the lobby; anyone else (or a lobby that is gone) gets false.
        LobbyState Owned
        {
            get
            {
                LobbyState s = State;
                return s != null && SteamClient.IsValid && s.Owner == SteamClient.SteamId ? s : null;
            }
        }

        public Friend Owner => new Friend(State?.Owner ?? default);

        /// <summary>
        /// Members are listed here even when the local user is not in the lobby; Steam gives them
        /// only to a member.
        /// </summary>
        public IEnumerable<Friend> Members => State?.Members.ToArray() ?? Array.Empty<Friend>();

        public bool SetPublic()
        {
            LobbyState s = Owned;
            if (s != null) s.Public = true;
            return s != null;
        }

        public bool SetJoinable(bool b)
        {
            LobbyState s = Owned;
            if (s != null) s.Joinable = b;
            return s != null;
        }

        public bool SetData(string key, string value)
        {
            LobbyState s = Owned;
            if (s != null) s.Data[key] = value;
            return s != null;
        }

        public string GetData(string key) => State != null && State.Data.TryGetValue(key, out string value) ? value : "";

        public Task<RoomEnter> Join()
        {
            // Entry is decided at once, and the returned task is already complete, with
            // OnLobbyEntered raised before the caller awaits it; through Steam, the result arrives
            // later with its callbacks.
            RoomEnter result = SteamClient.IsValid ? Enter(SteamClient.SteamId) : RoomEnter.Error;
            if (result == RoomEnter.Success) SteamMatchmaking.RaiseEntered(this);
            return Task.FromResult(result);
        }

        public void Leave()
        {
            if (SteamClient.IsValid) Remove(SteamClient.SteamId);
        }

        internal RoomEnter Enter(SteamId id)
        {
            LobbyState s = State;
            if (s == null) return RoomEnter.DoesntExist;
            if (s.IndexOf(id) >= 0) return RoomEnter.Success;
            if (!s.Joinable) return RoomEnter.NotAllowed;
            if (s.Members.Count >= s.MaxMembers) return RoomEnter.Full;
            s.Members.Add(new Friend(id));
            return RoomEnter.Success;
        }

        // The owner leaving hands the lobby to the longest-standing member; the last one out ends it.
        internal bool Remove(SteamId id)
        {
            LobbyState s = State;
            int i = s == null ? -1 : s.IndexOf(id);
            if (i < 0) return false;
            s.Members.RemoveAt(i);
            if (s.Members.Count == 0) SteamMatchmaking.Lobbies.Remove(Id);
            else if (s.Owner == id) s.Owner = s.Members[0].Id;
            return true;
        }
    }
}
