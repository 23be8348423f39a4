/*
 * Applies eight-ball pool rules to each finished shot and writes the result into a TurnOutcome.
 * During a shot it listens to GameState events: a cue hit resets the hit record, the first non-cue
 * ball touched is remembered and each pocketed ball is appended to a per-turn list. A timeout sets
 * a flag and calls CueBallHit on the game state. CreateTurnOutcome then reloads the latest stored
 * outcome, classifies the pocketed balls and decides fouls, colours, the next player and
 * ball-in-hand placement. The state field moves Break, ColorUndecided, ColorDecided and gates
 * which rules apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RuleMachine : MonoBehaviour
{
    public TableArea  table;
    public Transform  cueBallStartingPos;
    public BallLink   cueBallLink;

    /// <summary>
    /// Set by the timeout handler and cleared by the next GameStateUpdate, which then treats the
    /// shot as a timeout foul.
    /// </summary>
    public bool timeoutHappened { get; private set; }

    private int                 cueBallLayer;
    private MatchConnectorServer server;
    private IGameClient         gameClient;

    private List<BallLink>      ballsPocketedThisTurn;
    private GameState           gameState;

    private float               ballRadius;
    /// <summary>
    /// Scratch vector reused by GetFreePositionFromTable; callers receive a copy because Vector2 is
    /// a struct.
    /// </summary>
    private Vector2             tmp;

    private BallStats           ballStats;

    [HideInInspector]
    public State                state;
    [HideInInspector]
    public PlayerInfo[]         players;

    private TurnRecordStorage   recordStorage;
    private HitInfo             hitInfo = new HitInfo();
    private TurnOutcome         outcome;

    /// <summary>
    /// Taken from the game client when the network starts. When true, GameStateUpdate records the
    /// colour choice in the outcome but neither assigns colours nor changes state itself.
    /// </summary>
    private bool                atLeastV3;

    public enum State
    {
        Break = 0,
        ColorUndecided,
        ColorDecided,
    };

    /// <summary>
    /// Per-shot record, filled by event handlers during the shot and by HandlePocketedBalls
    /// afterwards, and reset on each cue hit.
    /// </summary>
    private class HitInfo
    {
        public BallType           firstColorPocketed;   // Or null if no colors pocketed
        public BallType           firstHit;             // Or null if nothing hit
        public bool               cushionHit;           // Did some color ball hit the cushion after hitting a colored ball or after the cueball has been pocketed
        public bool               cueBallPocketed;
        public bool               eightBallPocketed;
        public bool               ownBallPocketed;     // Only need to know if any one of player's own balls were pocketed.

        public void Reset()
        {
            firstColorPocketed= null;
            firstHit        = null;
            cueBallPocketed = false;
            eightBallPocketed = false;
            ownBallPocketed = false;

            cushionHit      = false;
        }
    };

    public class PlayerInfo
    {
        public BallType.Type   type;
        public string          name;
    };           

    void Awake()
    {
        timeoutHappened = false;
        ballStats = FindObjectOfType<BallStats>();
        ballRadius = GameObject.FindGameObjectWithTag("CueBall").GetComponent<BallRadius>().GetRadius();

        gameState = IngameScene.gameState;
        ballsPocketedThisTurn = new List<BallLink>(14);

        // Two players; NextPlayer, EndGame and DecideColors all index this array with the
        // outcome's player indices.
        players = new PlayerInfo[2];
        for (int i = 0; i < players.Length; ++i)
        {
            players[i]= new PlayerInfo();
            players[i].name = "AwesomePlayer " + i;
        }

        cueBallLayer= LayerMask.NameToLayer("Cueball");


        recordStorage  = FindObjectOfType<TurnRecordStorage>();
        // Needs a TurnRecordStorage in the scene that already has a latest record, since outcome
        // is read from it here.
        FetchLatestOutcome();

        // gameClient, server and atLeastV3 stay unset until this handler runs, so
        // ColorDecidedEvents depends on the network having started.
        gameState.OnNetworkStarted += delegate(GameObject versionRoot) 
        { 
            gameClient = versionRoot.GetComponent<IGameClient>(); 

			server = versionRoot.GetComponent<MatchConnectorServer>();

            atLeastV3 = gameClient.AtLeastV3();
        };
    }
	
    public void Start()
    {
        // Both indices start at player 0, so that player takes the first shot.
        outcome.currentPlayerIndex = 0;
        outcome.nextPlayerIndex    = 0;
        tmp                        = new Vector2();

        RegisterEvents();
        state = State.Break;
    }

    private void RegisterEvents()
    {
        gameState.OnCueBallHit += delegate() 
        {
            hitInfo.Reset();
        };
        gameState.OnBallHit += delegate(BallLink ball, Vector2 deltaV)
        {
            BallType b= ball.physics.GetComponent<BallType>();
            if(b.ballType == BallType.Type.Cue)
                return;
                                
            // Only the first non-cue ball touched is kept; later contacts do not overwrite it.
            if(hitInfo.firstHit == null)
                hitInfo.firstHit= b;
        };
        gameState.OnBallPocketedPhysics += delegate(BallLink ball)
        {
            // Kept in pocketing order, which NoBallsOfTypePocketedAfterEightBall relies on.
            ballsPocketedThisTurn.Add(ball);
        };
		gameState.OnTimeOut += TimeOut;
        gameState.OnGameStarted += StartGame;
    }

    public void CushionHit()
    {
        hitInfo.cushionHit= true;
    }

    void StartGame()
    {

    }

    void TimeOut()
    {
        timeoutHappened = true;
        // Uses the same CueBallHit call as a real shot, with timeoutHappened already set for
        // GameStateUpdate to read.
        gameState.CueBallHit();
    }

    public void FetchLatestOutcome()
    {
        outcome = recordStorage.Latest().outcome;
    }

    // Checks hit and pocket data and creates appropriate turn outcomes based on the rules of pool.
    public void CreateTurnOutcome()
    {
        // Reloading first means outcome fields not set below keep their stored values; pocketed
        // balls must fill hitInfo before the rules read it, and the list is emptied for the next
        // turn.
        FetchLatestOutcome();
        HandlePocketedBalls();
        GameStateUpdate();
        ballsPocketedThisTurn.Clear();
    }

    // Decides what next game state is, and who the next player is.
    private void GameStateUpdate()
    {
        bool nextPlayer   = false;
        bool ballInHand   = false;

        bool isTimeout    = false;

        // Pocketing the eight ball ends the game before any timeout or foul rule is checked;
        // EndGame picks the winner.
        if(hitInfo.eightBallPocketed)
        {
            EndGame();
            return;
        }

        if(timeoutHappened)
        {
            timeoutHappened = false;
            outcome.Timeout = true;
            // Only a timeout during the break later sends the cue ball to its starting spot; other
            // timeouts place it at a random free spot.
            if(state == State.Break)
            {
                isTimeout = true;
            }
            nextPlayer= true;
            ballInHand= true;
            outcome.Msg = "Timed out!";
        }
        else if(state == State.Break)
        {
            // Missing every ball on the break passes the turn and also resets the cue ball to its
            // starting spot, reusing the isTimeout flag for that.
            if(hitInfo.firstHit == null)
            {
                Debug.Log("Failed to hit any ball in break, switch player");
                ballInHand    = true;
                nextPlayer    = true;
                isTimeout     = true;
            }
            else
            {
                // Any contact on the break ends it, even if nothing is pocketed.
                state = State.ColorUndecided;
                Debug.Log("Break over");
                outcome.BreakOver = true;
            }
        }
        else
        {
            if(state == State.ColorDecided)
            {
                if(!WasObjectBallHitFirst())
                {
                    outcome.Msg = Translate.String("#RULE_OBJECT_FIRST");
                    ballInHand = true;
                    nextPlayer    = true;
                }
            }
            else if(state == State.ColorUndecided && hitInfo.firstHit == null)
            {
                outcome.Msg = Translate.String("#RULE_ANY_BALL");
                ballInHand = true;
                nextPlayer = true;
            }
        }

        // Common conditions
        if(!nextPlayer)
        {
            if(hitInfo.cueBallPocketed)
            {
                outcome.Msg = Translate.String("#RULE_CUE_POCKETED");
                ballInHand = true;
                nextPlayer = true;
            }
            else if(hitInfo.firstColorPocketed == null && !hitInfo.cushionHit)
            {
                outcome.Msg = Translate.String("#RULE_FAILED_CUSHION");
                ballInHand = true;
                nextPlayer    = true;
            }
        }

        // State specific actions 
        if(state == State.ColorUndecided)
        {
            if(hitInfo.firstColorPocketed != null)
            {
                // The colour comes from the first coloured ball pocketed, unless the cue ball was
                // also pocketed, in which case colours stay undecided.
                if(!hitInfo.cueBallPocketed)
                {
                    BallType.Type currentPlayerType= hitInfo.firstColorPocketed.ballType;
                    if(!atLeastV3)
                        DecideColors(currentPlayerType, outcome.currentPlayerIndex);

                    outcome.ColorDecided = true;
                    outcome.ColorForCurrentPlayer = currentPlayerType;

                    // With atLeastV3 the state stays ColorUndecided here and only the outcome
                    // flags carry the choice.
                    if(!atLeastV3)
                    state = State.ColorDecided;
                }
            }
            else if(!nextPlayer)
            {
                nextPlayer = true;
                Debug.Log("Didn't pocket any color balls, changing player");                
            }
        }
        else if(state == State.ColorDecided && !nextPlayer)
        {
			// Extra shot is given to a player only after a ball is pocketed.
           	if(!hitInfo.ownBallPocketed)
            {
                Debug.Log("No target balls pocketed, switching player");
                nextPlayer= true;
            }
            else
            {
                Debug.Log("At least one target ball pocketed, continuing with same player");
                // Player will shoot again
            }
        }

        if(nextPlayer)
            NextPlayer();

        if(ballInHand)
        {
            // Example: a timeout on the break puts the cue ball at cueBallStartingPos. A cue-ball
            // scratch after colours are decided picks a random free spot and turns the cue ball's
            // colliders back on.
            if(isTimeout)
            {
                outcome.nextCueBallPos = cueBallStartingPos.position;
            }
            else
            {
                outcome.nextCueBallPos = GetFreePositionFromTable();
                cueBallLink.SetLayerPhysics(cueBallLayer);
                cueBallLink.EnableColliders(true);
            }
            table.ToTableSpace(ref outcome.nextCueBallPos);

            outcome.BallInHand = true;
        }

    }

    // Switches the player
    public void NextPlayer()
    {
        // Computed from the current player every time, so repeated calls in one turn give the same
        // result; with two players, 0 becomes 1 and 1 wraps to 0.
        outcome.nextPlayerIndex = (byte)(outcome.currentPlayerIndex + 1);
        if(outcome.nextPlayerIndex >= players.Length)
            outcome.nextPlayerIndex = 0;
    }

    public void MoveCueBallToStartingPos()
    {
        cueBallLink.physics.transform.position = cueBallStartingPos.position;
    }

    public void EndGame()
    {
        bool currentPlayerWins;
        // A scratch or a wrong first contact on the shot that pockets the eight ball loses,
        // checked before every other case.
        if (hitInfo.cueBallPocketed || !WasObjectBallHitFirst())
        {
            currentPlayerWins = false;
        }
        else if (state == State.ColorUndecided)
        {
            // Before colours are chosen, sinking the eight ball wins only if one whole group
            // already counts zero in BallStats.
            currentPlayerWins = (ballStats.Count(BallType.Type.Solid)   == 0 || ballStats.Count(BallType.Type.Striped) == 0)
				                && !hitInfo.cueBallPocketed;
        }
        else if (state == State.Break)
        {
            // On the break, pocketing the eight ball without a scratch wins.
            currentPlayerWins = !hitInfo.cueBallPocketed;
        }
        else if (ballStats.Count(players[outcome.currentPlayerIndex].type) == 0 && NoBallsOfTypePocketedAfterEightBall(players[outcome.currentPlayerIndex].type))
        {
            currentPlayerWins = true;
        }
        else
        {
            currentPlayerWins = false;
        }

        if (currentPlayerWins)
        {
            outcome.winningPlayerIndex = outcome.currentPlayerIndex;
        }
        else
        {
            // The loser's index is mapped to the other of players 0 and 1.
            outcome.winningPlayerIndex = outcome.currentPlayerIndex == 0 ? (byte)1 : (byte)0;
        }

        outcome.Msg = Translate.Format("#RULE_WINNER", players[outcome.winningPlayerIndex].name);
    }

    private bool NoBallsOfTypePocketedAfterEightBall(BallType.Type type)
    {
        // Example: pocketed order stripe, eight, solid with the shooter on solids gives index 1,
        // finds the solid at index 2 and returns false. If no eight ball is in the list, the check
        // passes with a warning.
        int eightBallIndex = ballsPocketedThisTurn.FindIndex(delegate(BallLink link)
        {
            return link.physics.GetComponent<BallType>().ballType == BallType.Type.Eight;
        });
        if(eightBallIndex < 0) {
            Debug.LogWarning("Couldn't find eightball in the pocketed balls");
            return true;
        }

        for (int i = eightBallIndex + 1; i < ballsPocketedThisTurn.Count; ++i)
        {
            if (ballsPocketedThisTurn[i].physics.GetComponent<BallType>().ballType == type)
            {
                Debug.Log(ballsPocketedThisTurn[i].physics + " pocketed after eightball");
                return false;
            }
        }
        return true;
    }

    // If it's the first hit, check the player's correct balls are hit first
    private bool WasObjectBallHitFirst()
    {
        //This function assumes:
        // - It's the first hit of the turn and the beginning of the break has been handled by the caller
        if (hitInfo.firstHit == null)
        {
            return false;
        }
        return IsPlayersObjectBall(hitInfo.firstHit, outcome.currentPlayerIndex);
    }
    public bool IsPlayersObjectBall(BallType type, int playerIndex)
    {
        // Before colours are decided, any ball except the eight is legal. After that only the
        // player's group is legal, plus the eight once the group's count is zero.
        if ((state == State.ColorUndecided || state == State.Break) && type.ballType != BallType.Type.Eight)
        {
            return true;
        }
        if (type.ballType == players[playerIndex].type)
        {
            return true;
        }
        if (type.ballType == BallType.Type.Eight && ballStats.Count(players[playerIndex].type) == 0)
        {
            return true;
        }
        return false;
    }

    public void DecideColors(BallType.Type currentPlayerType, int currentPlayerIndex)
    {
        // Example: player 1 pockets a striped ball first, so player 1 gets Striped and player 0
        // gets Solid; any type other than Striped goes to the current player and Striped to the
        // other.
        state = State.ColorDecided;

        BallType.Type otherPlayerType;
        if(currentPlayerType == BallType.Type.Striped)
            otherPlayerType= BallType.Type.Solid;
        else
            otherPlayerType= BallType.Type.Striped;

        for (int i = 0; i < players.Length; ++i)
        {
            if(i == currentPlayerIndex)
                players[i].type= currentPlayerType;
            else
                players[i].type= otherPlayerType;
        }
    }

    private void HandlePocketedBalls()
    {
        for (int i = 0; i < ballsPocketedThisTurn.Count; ++i)
        {
           BallLink b= ballsPocketedThisTurn[i];
           BallType t= b.physics.GetComponent<BallType>();

           // A ball without a BallType stops processing, leaving the rest of the list unclassified
           // for this turn.
           if(t == null)
           {
               Debug.LogError("Couldn't find type from a ball!");
               return;
           }
    
           switch(t.ballType)
           {
               case BallType.Type.Cue: hitInfo.cueBallPocketed = true; break;
               case BallType.Type.Eight: hitInfo.eightBallPocketed = true; break;
               default:
               {
					// Each coloured ball is checked against the shooter's assigned type, and the
					// first one seen is kept whoever owns it.
					if(t.ballType == players[outcome.currentPlayerIndex].type)
						hitInfo.ownBallPocketed = true;

                    if(hitInfo.firstColorPocketed == null)
                        hitInfo.firstColorPocketed= t; 
               } break;
           }
        }
    }

    public Vector2 GetFreePositionFromTable()
    {
        // Draws random spots until one has no ball within ballRadius, and returns the first free
        // one.
        do
        {
            table.GetRandomPositionFromTable(ballRadius, ref tmp);
        }
        while (Util.BallExistsAtLocation(tmp, ballRadius));

        return tmp;
    }

    public void MoveToTableLayer(BallLink link)
    {
        link.EnableColliders(true);
        link.SetLayerAll(cueBallLayer);
        link.Show(true);
    }

    public void Message(string msg)
    {
        Debug.Log(msg);
        gameState.MessageToScreen(msg);
    }
    
    public PlayerInfo GetPlayer(int i)
    {
        if (i < players.Length && i >= 0)
        {
            return players[i];
        }
        else
        {
            return null;
        }
    }

    public void LoadGameState(GameStateResetMessage earlierGameState)
    {
        // A stored left-player colour assigns colours with player 0 as its owner and tells the
        // game state about it.
        state = earlierGameState.gameState;

        if(earlierGameState.colorForLeftPlayer != null)
        { 
            DecideColors((BallType.Type) earlierGameState.colorForLeftPlayer, 0);
            gameState.ColorDecided((BallType.Type) earlierGameState.colorForLeftPlayer);
        }

        // Both indices are set to the stored player, so the next outcome starts from that player.
        outcome.nextPlayerIndex = outcome.currentPlayerIndex = earlierGameState.currentPlayerIndex;

        if(state != State.Break) 
        {
            gameState.BreakOver();
        }
    }

    // Visual RPC for client when receiving a "ColorDecided" mesage from server
    public void ColorDecidedEvents(int currentPlayerIndex)
    {
        // Picks the local player: 0 offline or on the host, otherwise 1. The game state shows the
        // local player's colour, while the message names the current player.
        int player = gameClient.offline ? 0 : (server.active ? 0 : 1);
        gameState.ColorDecided(players[player].type);

        Message(Translate.Format("#IS_OBJECT", players[currentPlayerIndex].name,
                Translate.String("#" + players[currentPlayerIndex].type.ToString().ToUpper())));
    }


}
