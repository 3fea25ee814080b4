/*
 * Float tween target for a TextMeshPro's alpha, skipping writes to a destroyed mesh when the
 * babysitter is on.
 */
using Prime31.ZestKit;
using TMPro;

public class TextAlphaTweenTarget : AbstractTweenTarget<TextMeshPro, float> {

	public TextAlphaTweenTarget( TextMeshPro mesh )
	{
		_target = mesh;
	}

	public override void setTweenedValue( float value )
	{
		if( ZestKit.enableBabysitter && !_target )
			return;

		_target.alpha = value;
	}

	public override float getTweenedValue()
	{
		return _target.alpha;
	}
}
