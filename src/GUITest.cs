using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Logs this object's RectTransform offsetMin every frame.
/// </summary>
public class GUITest : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        Debug.Log(GetComponent<RectTransform>().offsetMin);
	}
}
