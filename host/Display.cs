using System.Linq;
using IceEngine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The console's picture of the screen: a line whenever the screen or popup on top changes (with a
/// popup's title and content), and on the match screen the rack, whose turn it is and the balls
/// that drop, as the table would show them.
/// </summary>
public class Display
{
    GameScreen shown;
    GameState watched;
    string friends = "";

    public void Show()
    {
        GameScreen top = ScreenManager.Instance.PeekScene();
        if (top is ChallengeScene)
            ShowFriends((ChallengeScene)top);
        if (top == shown)
            return;
        shown = top;
        if (top == null)
            return;
        var popup = top as PopupScreen;
        System.Console.WriteLine(popup == null
            ? "[screen] " + top.name
            : "[popup] " + top.name + ": " + Text(popup.title) + " | " + Text(popup.content));
        if (top is IngameScene && IngameScene.gameState != watched)
            Watch(IngameScene.gameState);
    }

    void Watch(GameState gameState)
    {
        watched = gameState;
        var rules = Object.FindObjectOfType<RuleMachine>();
        var replay = Object.FindObjectOfType<Replay>();
        gameState.OnGameStarted += () => System.Console.WriteLine("[table] rack: " + Rack());
        gameState.OnRealtimeStarted += () =>
        {
            TurnOutcome outcome = replay.current.outcome;
            System.Console.WriteLine("[table] " + rules.GetPlayer(outcome.nextPlayerIndex).name + " to play"
                + (rules.state == RuleMachine.State.ColorDecided ? " (" + rules.GetPlayer(outcome.nextPlayerIndex).type + ")" : "")
                + (outcome.BallInHand ? ", ball in hand" : ""));
            System.Console.WriteLine("[table] balls: " + Positions());
        };
        // Online and against the computer "your turn" marks this side's turns; in a local two-player
        // match both players sit at this screen.
        RuntimeConfiguration match = RuntimeConfiguration.Instance;
        if (!match.isOffline || match.isSinglePlayer)
            gameState.OnMyRealtimeStarted += () => System.Console.WriteLine("[table] your turn");
        gameState.OnGameEnded += state =>
        {
            RuleMachine.PlayerInfo winner = rules.GetPlayer(replay.current.outcome.winningPlayerIndex);
            System.Console.WriteLine("[table] game over, " + (winner == null ? state.ToString() : "winner: " + winner.name));
        };
        gameState.OnBallPocketedGraphics += ball => System.Console.WriteLine("[table] pocketed " + ball.physics.GetComponent<BallType>().number);
    }

    /// <summary>
    /// The challenge screen's list, whenever its lines change.
    /// </summary>
    void ShowFriends(ChallengeScene scene)
    {
        string list = string.Join(", ", scene.content.GetComponentsInChildren<Text>().Select(t => t.text));
        if (list != friends)
            System.Console.WriteLine("[friends] " + list);
        friends = list;
    }

    /// <summary>
    /// The racked balls' numbers, row by row from the apex.
    /// </summary>
    static string Rack()
    {
        var rack = Object.FindObjectOfType<BallPlacementRandomizer>().GetComponentsInChildren<BallType>();
        return string.Join(" | ", rack.GroupBy(b => (int)System.Math.Round(b.transform.position.x / (MatchScreen.BallRadius * 1.732f)))
            .OrderBy(row => row.Key)
            .Select(row => string.Join(" ", row.OrderBy(b => b.transform.position.y).Select(b => b.number))));
    }

    /// <summary>
    /// Where each ball on the table lies, as "number (x, y)" in world units.
    /// </summary>
    static string Positions()
    {
        var balls = Object.FindObjectOfType<BallMovementListener>().GetComponentsInChildren<BallLink>()
            .Where(b => !b.IsPocketed())
            .Select(b => new { number = b.physics.GetComponent<BallType>().number, at = b.graphics.transform.position })
            .OrderBy(b => b.number);
        return string.Join(" ", balls.Select(b => System.FormattableString.Invariant($"{b.number} ({b.at.x:0.00}, {b.at.y:0.00})")));
    }

    static string Text(Text text)
    {
        return text == null ? "" : text.text;
    }
}
