using UnityEngine;
using TMPro;
using Prime31.ZestKit;

/// <summary>
/// Tween shortcuts: relative moves of a GameObject and alpha fades of texts and sprites. Each
/// returns the tween unstarted; the caller calls start().
/// </summary>
public static class TweenExtensions {

	public static ITween<Vector3> MoveLeft( this GameObject go, float delta, float duration ) {
		return moveBy( go, new Vector3( -delta, 0, 0 ), duration );
	}

	public static ITween<Vector3> MoveRight( this GameObject go, float delta, float duration ) {
		return moveBy( go, new Vector3( delta, 0, 0 ), duration );
	}

	public static ITween<Vector3> MoveUp( this GameObject go, float delta, float duration ) {
		return moveBy( go, new Vector3( 0, delta, 0 ), duration );
	}

	public static ITween<Vector3> MoveDown( this GameObject go, float delta, float duration ) {
		return moveBy( go, new Vector3( 0, -delta, 0 ), duration );
	}

	public static ITween<float> FadeIn( this TextMeshPro text, float duration ) {
		return new FloatTween( new TextAlphaTweenTarget( text ), 1f, duration );
	}

	public static ITween<float> FadeOut( this TextMeshPro text, float duration ) {
		return new FloatTween( new TextAlphaTweenTarget( text ), 0f, duration );
	}

	public static ITween<float> FadeInHalf( this TextMeshPro text, float duration ) {
		return new FloatTween( new TextAlphaTweenTarget( text ), 0.5f, duration );
	}

	public static ITween<float> FadeIn( this SpriteRenderer renderer, float duration ) {
		return new FloatTween( new MaterialAlphaTweenTarget( renderer.material ), 1f, duration );
	}

	public static ITween<float> FadeOut( this SpriteRenderer renderer, float duration ) {
		return new FloatTween( new MaterialAlphaTweenTarget( renderer.material ), 0f, duration );
	}

	public static ITween<float> FadeInHalf( this SpriteRenderer renderer, float duration ) {
		return new FloatTween( new MaterialAlphaTweenTarget( renderer.material ), 0.5f, duration );
	}

	/// <summary>
	/// The end position is fixed now: the current position plus offset.
	/// </summary>
	private static ITween<Vector3> moveBy( GameObject go, Vector3 offset, float duration ) {
		return new Vector3Tween( new PositionTweenTarget( go ), go.transform.position + offset, duration );
	}

	/// <summary>
	/// Tweens transform.position. The target object is the GameObject, so
	/// ZestKit.instance.stopAllTweensWithTarget( gameObject ) stops its moves.
	/// </summary>
	private class PositionTweenTarget : AbstractTweenTarget<GameObject, Vector3> {

		public PositionTweenTarget( GameObject go ) {
			_target = go;
		}

		public override void setTweenedValue( Vector3 value ) {
			if ( ZestKit.enableBabysitter && !_target )
				return;

			_target.transform.position = value;
		}

		public override Vector3 getTweenedValue() {
			return _target.transform.position;
		}
	}
}
