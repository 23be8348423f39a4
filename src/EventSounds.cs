/*
 * Plays menu sounds on game-state events. Each realtime start after the first plays the next-turn
 * sound, and a game start plays the coin sound only before any realtime start.
 */
using UnityEngine;

public class EventSounds : MonoBehaviour
{
	private bool firstRound = true;
	
	void Start()
	{
		GameState gameState = IngameScene.gameState;
		gameState.OnRealtimeStarted += () =>
		{
			if (!firstRound)
			{
				IceEngine.SoundManager.Instance.PlayMenuSound(PoolSounds.Next_Turn);
			}
			firstRound = false;
		};
		gameState.OnGameStarted += () =>
		{
			if (firstRound)
			{
				IceEngine.SoundManager.Instance.PlayMenuSound(PoolSounds.Menu_Buy_w_Coins);
			}
		};
	}
}
