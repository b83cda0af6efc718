using UnityEngine;


/// <summary>
/// Sensor types.
/// </summary>
public enum SensorType {
	/// <summary>
	/// None is last, so a default SensorType is Box.
	/// </summary>
	Box,
	Circle,
	Cone, 
	Ray,
	None
}
