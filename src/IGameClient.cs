/*
 * Abstract base for the component that runs one side of a networked cue-ball match. It holds the
 * cue ball body, the start handshake flags, the host, offline and single-player modes, the match
 * start info and the shot tuning values. It declares the operations each concrete client must
 * supply for hitting, chatting, starting the game and its turn timer, and ending a match.
 */
using UnityEngine;

public abstract class IGameClient : MonoBehaviour {
    public Rigidbody2D cueBall;
    /// <summary>
    /// HideInInspector fields stay public for other components but are hidden in the Unity
    /// Inspector; the unmarked tuning values can be set there.
    /// </summary>
    [HideInInspector]
    public bool clientReadyToStart;
    [HideInInspector]
    public bool serverReadyToStart;

    [HideInInspector]
    public IPlayer player;
    [HideInInspector]
    public bool isHost;

    public float maxHitVelocityChange = 27;
    public float maxAngleEffectBySpin = 4;
    [HideInInspector]
    public Vector2 ballHitLocation;
    public float maxPartialFollowBySpin = 0.2f;
    [HideInInspector]
    public BallPosLerper cueBallLerperSending;
    [HideInInspector]
    public BallPosLerper cueBallLerperReceiving;
    [HideInInspector]
    public Vector3 lastEnglishballLocalPos = Vector3.zero; 
    [HideInInspector]
    public bool offline;
    [HideInInspector]
    public MatchStartInfoDTO startInfo;
    [HideInInspector]
    public bool singlePlayer;
    [HideInInspector]
    public SpeechBubbleGenerator mySpeechBubble;

    public abstract void InstantlyEndGame(bool serverWon);
    public abstract void SendChatMessage(long dtoId, int messageIndex);
    public abstract void Hit(Vector3 force, Vector2 ballHitLocation, int? assumedTurn = null, Vector3? cueballPos = null);
    public abstract void PossiblyStartGame();
    public abstract bool PossiblyStartTurnTimer();
    public abstract void UpdateSendingLerperPos(Vector2 v);
    public abstract bool AtLeastV3();
}
