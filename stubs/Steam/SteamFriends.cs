// Stands in for Steamworks.NET's friend list (SteamFriends, CSteamID, EFriendFlags). The friends
// come from SteamFriends.SetFriends, which the host or a test calls; there are none by default.
using System;

namespace Steamworks
{
    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }
    }

    public static class SteamFriends
    {
        static string[] friends = new string[0];

        /// <summary>The player's immediate friends, by persona name.</summary>
        public static void SetFriends(params string[] names)
        {
            friends = names;
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) != 0 ? friends.Length : 0;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return new CSteamID((ulong)iFriend);
        }

        /// <summary>A friend's id is its index in the list.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return friends[steamIDFriend.m_SteamID];
        }
    }
}
