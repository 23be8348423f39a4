using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// An offline match started from the main menu as a player would, with helpers to lay out the
/// table for a rule and to play a shot through to the next turn.
/// </summary>
public sealed class OfflineMatch : IDisposable
{
    public readonly GameRunner Game = new GameRunner();
    public readonly RuleMachine Rules;
    public readonly Replay Replay;
    readonly BallLink[] balls;
    bool realtime;

    public OfflineMatch(string mode = "OnTwoPlayer")
    {
        Game.Frames(2.5f);
        // No game server: the player closes the Connecting popup.
        Game.Do("press CancelButtonHandler");
        Game.Do("press OnPlayOffline");
        Game.Do("press " + mode);
        Rules = Object.FindObjectOfType<RuleMachine>();
        Replay = Object.FindObjectOfType<Replay>();
        balls = Object.FindObjectsOfType<BallLink>();
        IngameScene.gameState.OnRealtimeStarted += () => realtime = true;
        Game.Frames(0.5f);
    }

    public TurnOutcome Outcome { get { return Replay.current.outcome; } }

    public BallLink Ball(int number)
    {
        return balls.First(b => b.physics.GetComponent<BallType>().number == number);
    }

    public void Place(int number, float x, float y)
    {
        BallLink ball = Ball(number);
        ball.physics.transform.position = new Vector3(x, y, 0);
        ball.UpdateGraphicsPos();
    }

    /// <summary>
    /// Moves every object ball still in play to a row along the bottom rail, out of the way.
    /// </summary>
    public void ClearTable()
    {
        float x = -8f;
        foreach (BallLink ball in balls.Where(b => !b.IsPocketed() && b.physics.GetComponent<BallType>().number != 0))
        {
            Place(ball.physics.GetComponent<BallType>().number, x, -4.4f);
            x += 0.6f;
        }
    }

    /// <summary>
    /// Shoots from the cue ball toward a point and plays until the next turn starts or the game ends.
    /// </summary>
    public TurnOutcome ShootAt(float x, float y, float strength)
    {
        Vector3 cue = Ball(0).graphics.transform.position;
        return Shoot(Mathf.Atan2(y - cue.y, x - cue.x) * Mathf.Rad2Deg, strength);
    }

    public TurnOutcome Shoot(float angle, float strength)
    {
        Game.Do(FormattableString.Invariant($"shot {angle} {strength}"));
        return NextTurn(120);
    }

    /// <summary>
    /// Plays until the next turn starts or the game ends.
    /// </summary>
    public TurnOutcome NextTurn(float seconds)
    {
        realtime = false;
        Assert.True(Game.RunUntil(() => realtime || Game.Top is GameOverPopup, seconds), "the turn never ended");
        return Outcome;
    }

    public void Dispose()
    {
        Game.Dispose();
    }
}
