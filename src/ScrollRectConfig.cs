/*
 * A MonoBehaviour component whose Start method is empty.
 */
using UnityEngine;

public class ScrollRectConfig : MonoBehaviour {
	void Start() {
	}
}
