/*
 * Holds a range with the smaller bound in x and the larger in y, whatever the argument order.
 */
using UnityEngine;

public class MinMaxAttribute : PropertyAttribute
{
	public Vector2 _limits;
	public System.Delegate method;

	public MinMaxAttribute(float _limitMin, float _limitMax)
	{
		_limits.x = _limitMin > _limitMax ? _limitMax : _limitMin;
		_limits.y = _limitMin > _limitMax ? _limitMin : _limitMax;
	}
}
