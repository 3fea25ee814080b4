/*
 * Exposes a CanvasRenderer's alpha as a float tween target; the babysitter check skips writes once
 * the renderer has been destroyed.
 */
using Prime31.ZestKit;

public class CanvasAlphaTweenTarget : AbstractTweenTarget<UnityEngine.CanvasRenderer, float> {

	public CanvasAlphaTweenTarget( UnityEngine.CanvasRenderer renderer )
	{
		_target = renderer;
	}

	public override void setTweenedValue( float value )
	{
		if( ZestKit.enableBabysitter && !_target )
			return;

		_target.SetAlpha(value);
	}

	public override float getTweenedValue()
	{
		return _target.GetAlpha();
	}
}
