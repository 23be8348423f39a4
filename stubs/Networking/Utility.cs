// Stands in for UnityEngine.Networking.Utility (UNET): this program's source id and the access tokens
// the relay asks for, per match.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public static class Utility
    {
        static readonly SourceID sourceId = (SourceID)(ulong)System.Random.Shared.NextInt64(1, long.MaxValue);
        static readonly Dictionary<NetworkID, NetworkAccessToken> tokens = new Dictionary<NetworkID, NetworkAccessToken>();

        public static SourceID GetSourceID()
        {
            return sourceId;
        }

        /// <summary>Null when no token is stored for the match.</summary>
        public static NetworkAccessToken GetAccessTokenForNetwork(NetworkID netId)
        {
            NetworkAccessToken token;
            return tokens.TryGetValue(netId, out token) ? token : null;
        }

        public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken)
        {
            tokens[netId] = accessToken;
        }
    }
}
