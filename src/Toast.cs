using UnityEngine;
using TMPro;

/// <summary>
/// A short message that removes its whole object (its root) a few seconds after Show.
/// </summary>
public class Toast : MonoBehaviour {

	public TextMeshPro Body;
	public float Duration = 3f;

	private bool shown = false;
	private float shownFor = 0f;

	public void SetBody( string body ) {
		Body.text = body;
	}

	public void Show() {
		transform.root.gameObject.SetActive( true );
		shown = true;
		shownFor = 0f;
	}

	void Update() {
		if ( !shown ) {
			return;
		}
		shownFor += Time.deltaTime;
		if ( shownFor >= Duration ) {
			shown = false;
			Destroy( transform.root.gameObject );
		}
	}
}
