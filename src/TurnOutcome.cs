using System;
using UnityEngine;

/// <summary>
/// Contains the result of a turn. A new instance of this will be created for each
/// turn, and will be transfered to WELTADOR server. Instance of this will also be transfered
/// to clients. Each turn previous turn game state can follow from the recorded hit strengths (directions)
/// of the previous turn. Color of each player can either stay the same (if it has been decided already),
/// or can be decided this turn.
/// </summary>
public class TurnOutcome {
    /// <summary>
    /// The cancel marker reuses the winner field, so GameEnded also returns true for a cancelled
    /// match.
    /// </summary>
    private const byte MATCH_CANCELED = 42;
	private const byte UNDEFINED = 255;

	public bool BreakOver;
	public bool BallInHand;
	public BallType.Type ColorForCurrentPlayer;
	public bool ColorDecided;
	public bool Timeout;
	public string Msg = string.Empty;
	/// <summary>
	/// 255 means no winner yet; 0 is the server player and 1 the client.
	/// </summary>
	public byte winningPlayerIndex = UNDEFINED;
	public byte currentPlayerIndex;
	public byte nextPlayerIndex;
	public Vector2 nextCueBallPos = new Vector2();


	public bool GameEnded() {
		return winningPlayerIndex != UNDEFINED;
	}

	public bool ServerWon() {
		return winningPlayerIndex == 0;
	}

    public bool MatchWasCanceled() {
        return winningPlayerIndex == MATCH_CANCELED;
    }

    public void SetMatchCanceled() {
        winningPlayerIndex = MATCH_CANCELED;
    }

	/// <summary>
	/// The opponent always gets the other of striped and solid.
	/// </summary>
	public BallType.Type GetColor(byte playerIndex) {
		if (ColorDecided == false) {
			Debug.LogError("Color was not decided this turn!");
			return BallType.Type.Cue; //returning something nonsensical
		}
		if (currentPlayerIndex == playerIndex) {
			return ColorForCurrentPlayer;
		} else { //opponent player
			if (ColorForCurrentPlayer == BallType.Type.Striped) {
				return BallType.Type.Solid;
			} else { //the color can only be striped or solid since this was called
				return BallType.Type.Striped;
			}
		}
	}

	public bool IsMyTurnNext() {
		// The host is player index 0 and the other side is 1.
		if (UnityEngine.Object.FindObjectOfType<IGameClient>().isHost) { //I'm server
			return nextPlayerIndex == 0;
		} else {
			return nextPlayerIndex == 1;
		}
	}

	public bool IsMyTurn() {
		if (UnityEngine.Object.FindObjectOfType<IGameClient>().isHost) { //I'm server
			return currentPlayerIndex == 0;
		} else {
			return currentPlayerIndex == 1;
		}
	}

	/// <summary>
	/// Ball in hand, timeout, colour choice and player indices are kept between uses.
	/// </summary>
	public void Reset() {
		BreakOver = ColorDecided = false;
		Msg = string.Empty;
		winningPlayerIndex = UNDEFINED;
	}
}
