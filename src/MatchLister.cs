/*
 * Lists up to 400 matches with an empty name filter from a fixed matchmaker base address. It logs
 * the count and each name in alphabetical order, and keeps no result.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking.Match;

public class MatchLister : MonoBehaviour
{
    NetworkMatch networkMatch;
    
	void Start()
    {
        networkMatch = gameObject.AddComponent<NetworkMatch>();
        networkMatch.baseUri = new Uri("https://us1-mm.unet.unity3d.com/");
        networkMatch.ListMatches(0, 400, string.Empty, false, 0, 0, OnListReceived);
    }

    void OnListReceived(bool success, string extendedInfo, System.Collections.Generic.List<MatchInfoSnapshot> matches) {
        if(!success) {
            Debug.Log("Failed! " + extendedInfo);
            return;
        }
                
        matches = matches.OrderBy(m => m.name).ToList();
        
        Debug.Log(matches.Count() + " matches");
        foreach(var m in matches) {
            Debug.Log(m.name);
        }
    }
}
