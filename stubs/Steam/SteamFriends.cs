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
        /// <summary>Steam ids of individual accounts start here.</summary>
        const ulong firstIndividualId = 76561197960265728UL;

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
            return iFriend >= 0 && iFriend < GetFriendCount(iFriendFlags)
                ? new CSteamID(firstIndividualId + 1 + (ulong)iFriend) : new CSteamID(0);
        }

        /// <summary>"[unknown]" for an id that is no friend, as Steam answers.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            ulong index = steamIDFriend.m_SteamID - firstIndividualId - 1;
            return index < (ulong)friends.Length ? friends[index] : "[unknown]";
        }
    }
}
