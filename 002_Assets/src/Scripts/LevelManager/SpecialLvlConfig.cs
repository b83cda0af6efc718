using UnityEngine;

/// <summary>
/// Special Level Config.
/// </summary>
public class SpecialLvlConfig : MonoBehaviour 
{
	/// <summary>
	/// Special level data attached to a scene object.
	/// </summary>
	public SpecialLvlInfo info;
}
