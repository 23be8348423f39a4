/*
 * On start, sends a scene-loaded analytics event that carries the active scene's name with leading
 * underscores removed.
 */
using UnityEngine;
public class AnalyticsSceneLoaded : MonoBehaviour
{
    const string sceneNameParam = "scene_name";
    void Start()
    {
        var activeScene = IceEngine.ScreenManager.Instance.PeekScene(true);
        if (!activeScene) {
            Debug.LogError("Couldn't find active scene!", gameObject);
            return;
        }
        // Every leading underscore goes, so "__Game" is sent as "Game".
        string name = activeScene.name.TrimStart('_');
        AnalyticsPool.Event(AnalyticsEvents.SceneLoaded.ToString(), sceneNameParam, name);
    }
}
