/*
 * Puts the scene's input prioritizer into aiming mode on pointer down; the prioritizer is looked
 * up once in Awake.
 */
using UnityEngine;


public class AimingTouchActivator : MonoBehaviour
{

    private InputPrioritizer inputPrioritizer;


	// Use this for initialization
	void Awake ()
	{
        inputPrioritizer = FindObjectOfType<InputPrioritizer>();
	}


	public void OnPointerDown() {
        inputPrioritizer.setActive(InputPrioritizer.InputMode.Aiming);
	}

}
