/*
 * Keeps every turn record in arrival order and hands them out by index. Each new record copies
 * state from the latest server-accepted one, and the first record counts as accepted so that chain
 * has a start.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List of Turn records. Has methods that are need in replay handling such as getters.
/// </summary>
public class TurnRecordStorage : MonoBehaviour {
	private List<FullTurnRecord> records = new List<FullTurnRecord>();
    private bool atLeastV3;

    void Start() {
        IngameScene.gameState.OnNetworkStarted += delegate(GameObject versionRoot) {
            atLeastV3 = versionRoot.GetComponent<IGameClient>().AtLeastV3();
        };
    }

	public FullTurnRecord Add() {
		FullTurnRecord newRecord = new FullTurnRecord();
		if (records.Count() == 0) {
			// Checked before adding, so a second record copies from the first.
			newRecord.ServerAccepted = true;
		}

		FullTurnRecord lastAccepted = GetLastAccepted();
		if (lastAccepted != null) {
			newRecord.CopyFromLastRecord(lastAccepted);
		}
		records.Add(newRecord);
		return newRecord;
	}

	private FullTurnRecord GetLastAccepted () {
		return records.LastOrDefault (rec=>rec.ServerAccepted);
	}

	public FullTurnRecord Latest() {
		if (records.Count == 0) {
			return Add();
		}
		return records.Last();
	}

	public FullTurnRecord ElementAtOrDefault (int i) {
		return records.ElementAtOrDefault(i);
	}

	public int Count () {
		return records.Count();
	}

	/// <summary>
	/// True if any record, not just the last one, still lacks server acceptance.
	/// </summary>
	public bool UnacceptedRecordsExist () {
		return records.FirstOrDefault(r=>!r.ServerAccepted) != null;
	}
}
