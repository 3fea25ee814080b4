using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Draws a hand texture in place of the system cursor while the pointer is over this object, or
/// only over a link when TextMeshWithLinks is set. Enter and exit events set didEnter. Update
/// recomputes showHand when the mouse moves, and OnGUI draws the texture.
/// </summary>
public class HandCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	public Texture2D cursorTexture;
	public int cursorWidth = 24;
	public int cursorHeight = 24;
	/// <summary>
	/// This is the click point inside the texture, subtracted from the mouse position when drawing.
	/// </summary>
	public Vector2 hotSpot = new Vector2(8, 0);
	public TextMeshPro TextMeshWithLinks;

	private Vector3 lastMouse = Vector3.zero;
	private bool showHand = false;
	private bool didEnter = false;
	private bool monitor = false;

	public void OnPointerEnter( PointerEventData eventData ) {
		didEnter = true;
	}
	public void OnPointerExit( PointerEventData eventData ) {
		didEnter = false;
		UnityEngine.Cursor.visible = true;
	}

	public void Update() {
		try {
			// Link hit-testing runs only on frames where the mouse moved.
			if ( lastMouse != Input.mousePosition ) {
				lastMouse = Input.mousePosition;

				if ( TextMeshWithLinks != null ) {
					int linkIndex = TMP_TextUtilities.FindIntersectingLink( TextMeshWithLinks, Input.mousePosition, Camera.main );
					if ( linkIndex >= 0) {
						showHand = true;
					} else {
						showHand = false;
					}
				} else {
					showHand = didEnter;
				}
				if ( didEnter ) {
					// The system cursor is hidden only while the hand is shown, and only after an
					// enter event.
					UnityEngine.Cursor.visible = !showHand;
				}
			}
		} catch ( System.Exception ) {
			//breaks the layout builder but if you just don't test too frequently it prevents
			//warnings in editor and prevents stopping experiance in emulator for mobile
		}
	}

	public void OnGUI() {
		if ( showHand ) {
			// GUI y grows downward while mouse y grows upward. For example, mouse y 100 on a
			// 600-pixel screen with hotspot y 0 draws at y 500.
			GUI.DrawTexture( new Rect( Input.mousePosition.x - hotSpot.x, Screen.height - Input.mousePosition.y - hotSpot.y,
				cursorWidth, cursorHeight ), cursorTexture );
		}
	}
	public void OnDisable() {
		// Without this, disabling the component could leave the system cursor hidden.
		UnityEngine.Cursor.visible = true;
	}
}
