using IceEngine;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The offline match from the main menu: shots, replays handing over turns, the game over popup.
/// </summary>
public class OfflineMatchTests
{
    [Fact]
    public void OfflineMatchPlaysShotAfterShotToGameOver()
    {
        using (var match = new OfflineMatch())
        {
            Assert.True(match.Game.Logged("GameStarted"));
            TurnOutcome brk = match.Shoot(0, 1f);
            Assert.True(match.Game.Logged("Replay.FetchNext() 2 / 2"));
            Assert.Equal(RuleMachine.State.ColorUndecided, match.Rules.state);
            Assert.True(match.Replay.current.TurnReplayFinished);

            match.ClearTable();
            match.Place(0, 7.2f, 2.2f);
            match.Place(8, 9.2f, 4.2f);
            match.ShootAt(9.2f, 4.2f, 0.5f);
            Assert.IsType<GameOverPopup>(match.Game.Top);
            Assert.Equal(brk.nextPlayerIndex == 0 ? 1 : 0, match.Outcome.winningPlayerIndex);

            match.Game.Do("press OnPlayAgain");
            Assert.IsType<IngameScene>(match.Game.Top);
            Assert.True(match.Game.RunUntil(() => match.Game.Logged("Playing in offline mode"), 2));
        }
    }
}
