using UnityEngine;

public class IAPLoadingStarter : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Store loading begins as soon as this object starts.
		IapDataLoader.Instance.StartConnecting();
	}
}
