using Prime31.ZestKit;
using UnityEngine;

/// <summary>
/// Tween target that reads and writes the material's "_Alpha" float property, skipping writes to a
/// destroyed material when the babysitter is on.
/// </summary>
public class MaterialAlphaTweenTarget : AbstractTweenTarget<UnityEngine.Material, float> {

	public MaterialAlphaTweenTarget( UnityEngine.Material mat )
	{
		_target = mat;
	}

	public override void setTweenedValue( float value )
	{
		if( ZestKit.enableBabysitter && !_target )
			return;

		_target.SetFloat( "_Alpha", value );
	}

	public override float getTweenedValue()
	{
		return _target.GetFloat( "_Alpha" );
	}
}
