// Stands in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin). Sign-in itself goes
// through UnityEngine.Social.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }

        /// <summary>Makes Google Play the Social platform; the stand-in Social is that platform already.</summary>
        public static void Activate()
        {
            if (DebugLogEnabled)
                UnityEngine.Debug.Log("[Play Games Plugin] Activating PlayGamesPlatform.");
        }
    }
}
