/*
 * Drives offline matches through OfflineMatch and GameRunner with real shots and button presses,
 * then checks rule state, turn outcomes, screens and physics values. Each test builds its own
 * match, which clicks from the splash screen through the main menu to the offline menu, and
 * disposing it resets the engine for the next test. Shots run until the next turn or the game over
 * popup before Outcome is read.
 */
using System;
using System.Linq;
using IceEngine;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The offline match from the main menu: shots, replays handing over turns, the turn timer, pause,
/// English and the game over popup's buttons.
/// </summary>
public class OfflineMatchTests
{
    /// <summary>
    /// Each row presses one game over button and names the screen type expected on top afterwards.
    /// </summary>
    [Theory]
    [InlineData("OnPlayAgain", typeof(IngameScene))]
    [InlineData("OnReturnToMainMenu", typeof(OfflineScene))]
    [InlineData("OnMoveToShop", typeof(ShopScene))]
    public void OfflineMatchPlaysShotAfterShotToGameOver(string button, Type next)
    {
        using (var match = new OfflineMatch())
        {
            Assert.True(match.Game.Logged("GameStarted"));
            // Angle 0 at full strength is the break; its nextPlayerIndex is the player who then
            // shoots the eight, so the winner must be the other index.
            TurnOutcome brk = match.Shoot(0, 1f);
            Assert.True(match.Game.Logged("Replay.FetchNext() 2 / 2"));
            Assert.True(match.Replay.current.TurnReplayFinished);
            Assert.Equal(RuleMachine.State.ColorUndecided, match.Rules.state);

            // The cue ball at (7.2, 2.2) and the eight at (9.2, 4.2) lie in line with the top
            // right pocket, so the half strength shot pots the eight before any group is cleared.
            match.ClearTable();
            match.Place(0, 7.2f, 2.2f);
            match.Place(8, 9.2f, 4.2f);
            match.ShootAt(9.2f, 4.2f, 0.5f);
            Assert.IsType<GameOverPopup>(match.Game.Top);
            Assert.Equal(brk.nextPlayerIndex == 0 ? 1 : 0, match.Outcome.winningPlayerIndex);

            match.Game.Do("press " + button);
            Assert.IsType(next, match.Game.Top);
        }
    }

    [Fact]
    public void WaitingPastTheTurnTimeGivesBallInHandToTheOtherPlayer()
    {
        using (var match = new OfflineMatch())
        {
            // No shot is played: the player lets the turn time run out within 35 game seconds, and
            // player 1 gets ball in hand.
            TurnOutcome outcome = match.NextTurn(35);
            Assert.True(outcome.Timeout);
            Assert.True(outcome.BallInHand);
            Assert.Equal(1, outcome.nextPlayerIndex);
        }
    }

    [Fact]
    public void BackPausesAndForfeitLeavesTheMatch()
    {
        using (var match = new OfflineMatch())
        {
            // Back opens the pause popup; OnForfeit there returns to the offline menu.
            match.Game.Do("back");
            Assert.IsType<PausePopup>(match.Game.Top);
            match.Game.Do("press OnForfeit");
            Assert.IsType<OfflineScene>(match.Game.Top);
        }
    }

    [Fact]
    public void EnglishChosenInThePopupSpinsTheNextShot()
    {
        using (var match = new OfflineMatch())
        {
            match.Game.Do("press PushPopup EnglishBallPopup");
            match.Game.Do("touch 1 1");
            Assert.IsType<IngameScene>(match.Game.Top);

            GameObject cue = match.Ball(0).physics;
            float angleEffect = 0, follow = 0;
            // The values are read when the cue ball is struck, so the test sees the spin that this
            // shot used.
            IngameScene.gameState.OnCueBallHit += () =>
            {
                angleEffect = cue.GetComponent<Spin>().angleEffectOnNextHit;
                follow = cue.GetComponent<PostCollisionImpulse>().partialVelocityForward;
            };
            match.Shoot(0, 1f);
            // The circle stops at (1, 1) of the 1.5 radius: two thirds right and up.
            Assert.Equal(-4f * 2 / 3, angleEffect, 2);
            Assert.Equal(0.2f * 2 / 3, follow, 2);
        }
    }

    [Fact]
    public void SoundsLoadAndPlay()
    {
        using (var game = new GameRunner())
        {
            // A few frames run before the log is searched for audio load failures.
            game.Frames(0.1f);
            Assert.False(game.Logged("Couldn't load audio resource"));
            SoundManager.Instance.PlayMenuSound(PoolSounds.Player_Win);
            Func<bool> playing = () => Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == "Player_Win");
            // No frame runs between the call and this check, so the clip must already be playing
            // when PlayMenuSound returns.
            Assert.True(playing());
        }
    }

    [Fact]
    public void TableAreaGivesHalfTheTableSize()
    {
        using (var match = new OfflineMatch())
        {
            // Both halves must match MatchScreen's values to three decimal places.
            Assert.Equal(MatchScreen.HalfWidth, IngameScene.fullTableArea.GetHalfWidth(), 3);
            Assert.Equal(MatchScreen.HalfHeight, IngameScene.fullTableArea.GetHalfHeight(), 3);
        }
    }
}
