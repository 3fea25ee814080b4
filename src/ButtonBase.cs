using UnityEngine;

/// <summary>
/// Base of the app's clickable buttons; each subclass handles its own click.
/// </summary>
public class ButtonBase : MonoBehaviour {
}
