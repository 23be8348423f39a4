// Stands in for UnityEngine.Networking.Match.NetworkMatch, the engine maker's matchmaker client. Rooms
// live in the relay behind IRelay; callbacks are invoked before the call returns.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        public Uri baseUri { get; set; }

        /// <summary>Also stores the creator's access token, as the engine does; fails if the service is unreachable.</summary>
        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword,
            string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain,
            DataResponseDelegate<MatchInfo> callback)
        {
            MatchInfo info;
            try
            {
                info = IRelay.Current.CreateMatch(matchName, matchAdvertise, matchPassword);
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                callback(false, e.Message, null);
                return;
            }
            Utility.SetAccessTokenForNetwork(info.networkId, info.accessToken);
            callback(true, string.Empty, info);
        }

        /// <summary>Fails when no match has the id or the password differs; stores the joiner's token.</summary>
        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForClient, int requestDomain,
            DataResponseDelegate<MatchInfo> callback)
        {
            string failure;
            MatchInfo info = IRelay.Current.JoinMatch(netId, matchPassword, out failure);
            if (info == null)
            {
                callback(false, failure, null);
                return;
            }
            Utility.SetAccessTokenForNetwork(info.networkId, info.accessToken);
            callback(true, string.Empty, info);
        }

        /// <summary>Advertised matches whose name contains the filter, one page of them; fails if the service is unreachable.</summary>
        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter,
            bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain,
            DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            List<MatchInfoSnapshot> all;
            try
            {
                all = IRelay.Current.ListMatches(matchNameFilter, filterOutPrivateMatchesFromResults);
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                callback(false, e.Message, null);
                return;
            }
            int start = Math.Min(startPageNumber * resultPageSize, all.Count);
            callback(true, string.Empty, all.GetRange(start, Math.Min(resultPageSize, all.Count - start)));
        }

        public void DestroyMatch(NetworkID netId, int requestDomain, BasicResponseDelegate callback)
        {
            bool destroyed = IRelay.Current.DestroyMatch(netId);
            callback(destroyed, destroyed ? string.Empty : "Match not found");
        }
    }
}
