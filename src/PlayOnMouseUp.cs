/*
 * Plays the chosen pooled sound on each pointer release over this object, using four channels so
 * rapid presses overlap.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayOnMouseUp : MonoBehaviour, IPointerUpHandler
{
    public PoolSounds sound;
    private MultiSourceAudioPlayer player;

    void Start()
    {
        player = MultiSourceAudioPlayer.Create(transform, sound, 4);
    }
    
    public void OnPointerUp(PointerEventData eventData)
    {
        player.Play();
    }
}
