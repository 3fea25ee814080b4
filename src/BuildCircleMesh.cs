using UnityEngine;

/// <summary>
/// The gauge's arc; endAngle (degrees) is how far it is drawn.
/// </summary>
public class BuildCircleMesh : MonoBehaviour {

	public float endAngle;
}
