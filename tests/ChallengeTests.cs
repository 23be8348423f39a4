using System.Linq;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Challenging a friend: the friends list.
/// </summary>
public class ChallengeTests
{
    static string[] FriendsListed(params string[] friends)
    {
        using (var game = new GameRunner())
        {
            Steamworks.SteamFriends.SetFriends(friends);
            game.Frames(2.5f);
            game.Do("press OnChallengeFriend");
            var scene = Assert.IsType<ChallengeScene>(game.Top);
            // The list is rebuilt every three seconds without doubling.
            game.Frames(3.5f);
            return scene.content.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        }
    }

    [Fact]
    public void ChallengeScreenListsTheFriendsOrSaysThereAreNone()
    {
        Assert.Equal(new[] { "Anna", "Bob" }, FriendsListed("Anna", "Bob"));
        Assert.Equal(new[] { "No friends to challenge yet" }, FriendsListed());
    }
}
