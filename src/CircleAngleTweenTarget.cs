/*
 * Lets a float tween drive a BuildCircleMesh's endAngle, skipping writes to a destroyed mesh when
 * the babysitter is on.
 */
using Prime31.ZestKit;

public class CircleAngleTweenTarget : AbstractTweenTarget<BuildCircleMesh, float> {

	public CircleAngleTweenTarget( BuildCircleMesh mesh )
	{
		_target = mesh;
	}

	public override void setTweenedValue( float value )
	{
		if( ZestKit.enableBabysitter && !_target )
			return;

		_target.endAngle = value;
	}

	public override float getTweenedValue()
	{
		return _target.endAngle;
	}
}
