/*
 * Draws text from registered delegates in an on-screen panel with an FPS line and a one-line
 * command box, toggled by the Home key. It also offers category-filtered logging and scene-view
 * line helpers for arcs, circles and boxes. The delegate and category lists are static, so all
 * instances share them. Start disables the component, so Update and OnGUI run only after something
 * enables it again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

using WeldaTor;

public class DebugConsole : MonoBehaviour
{
	#region S_DELEGATE_DEFS
	public delegate string GetDebugInfo();
	#endregion

	#region MEMBERS
	static DebugConsole _intance;

	// List of delegates to get info from GameObjects
	static List<GetDebugInfo> get_debug_info = new List<GetDebugInfo> ();
	
	public bool activeDebug;
	public GUIStyle debugStyle;

	/// <summary>
	/// Always starts with '&gt;'; OnGUI restores that prefix whenever the text loses it.
	/// </summary>
	string console_command = ">";
	#endregion

	#region S_CONSTANTS
	// Categories to show debug info
	public static List<string> includedLogs = new List<string> {"sensors"};
	
	#endregion

	#region STATIC_METHODS
	public static void AddDebugInfoDelegate (GetDebugInfo _f)
	{
		get_debug_info.Add (_f);
	}
	
	public static void RemoveDebugInfoDelegate (GetDebugInfo _f)
	{
		get_debug_info.Remove (_f);
	}
	#endregion
	
	#region UNITY_API
	public void Start ()
	{
		enabled = false;
	}
	
	public void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Home))
			activeDebug = !activeDebug;
	}
	
	public void OnGUI ()
	{
		if (activeDebug) {
			GUI.Box (new Rect(500, 1, 501, 202),  string.Empty);
			GUI.Label (new Rect (700, 4, 50, 50), TimeManager.fps+" FPS : "+TimeManager.time.ToString ("0.000"), debugStyle);
				
			float top_y = 4;
			foreach (GetDebugInfo del in get_debug_info) {
				// A delegate whose Target is null is taken as gone and removed. The loop must
				// break right after, because changing the list inside foreach would make the next
				// step throw, so later entries are skipped this frame.
				if (del.Target != null) {
					string info = del ();
					if (info != string.Empty) {
						GUI.Box (new Rect (504, top_y, 498, 198), info, debugStyle);
						// Each extra line moves the next box down 12 pixels plus a 5 pixel gap: a
						// three-line text gives 12*2+5 = 29.
						top_y += 12 * (info.Split('\n').Length-1) + 5;
					}
				}
				else {
					Log ("dbug function removed");
					get_debug_info.Remove (del);
					break;
				}
			}
			
			// Console handler
			GUI.Box (new Rect(501, 202, 501, 17),  string.Empty);
			console_command = GUI.TextArea (new Rect(502, 203, 500, 15),  console_command, debugStyle);
			if ((console_command.Length < 1) || (console_command [0]) != '>') {
				console_command = ">";
			}
			
			// Pressing return ends the command: for ">help" plus a newline, the logged text is
			// everything after the prefix, newline included, then the box resets.
			if (console_command [console_command.Length-1] == '\n') {
				Log ("command enter! => "+console_command.Substring (1, console_command.Length-1));
				console_command = ">";
			}
		}
	}
	#endregion
	
	#region S_COLOR_LOG
	public static void Log (object msg)
	{
		Log (string.Empty, msg.ToString());
	}
	
	public static void Log (string cat, string msg, UnityEngine.Object obj)
    {
        // A null or empty category always passes; any other category must be listed in
        // includedLogs.
        if (string.IsNullOrEmpty(cat) || includedLogs.Contains(cat)) {
			Type type = typeof(Debug);
			MethodInfo method = type.GetMethod("LogPlayerBuildError", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Static);
			
			method.Invoke(null, new object[] { msg, string.Empty, 0, 0 });
        }
    }

	public static void Log (string cat, object msg)
	{
		if (string.IsNullOrEmpty(cat) || includedLogs.Contains(cat))
			if (Application.isPlaying) {
				Debug.Log (TimeManager.time + " :"+cat+": " + msg.ToString ());
			} else {
				Debug.Log (Time.realtimeSinceStartup + " :"+cat+": " + msg.ToString ());
			}
	}
	#endregion
	
	#region S_GIZMOS
	public static void DrawCircle(Vector2 _center, float _radius, Color _color, float _time = 0f)
	{
		DrawArc (_center, _radius, 0.0f, 360.0f, _color, _time, false);
	}
	
	public static void DrawArc (Vector2 _center, float _radius, float _dir, float _angle, Color _color, float _time = 0f, bool _draw_radius = true)
	{
		// the angle of the arc is devided into 20 sub arc to simulate a smooth circle
		float start_dir = _dir - _angle*0.5f;
		// The arc spans _angle degrees centred on _dir, drawn as 20 straight segments: _dir 90 and
		// _angle 60 give a start of 60 and steps of 3 degrees up to 120.
		float draw_step = _angle / 20.0f;
		
		Vector2 prev_vertice = _center + new Vector2 (Mathf.Cos (Mathf.Deg2Rad*start_dir), Mathf.Sin (Mathf.Deg2Rad*start_dir))*_radius;
		// A zero or negative angle gives a step of zero or less, which the draw_step check turns
		// into no segments instead of an endless loop.
		for (float i=start_dir+draw_step; i<=_dir+_angle*0.5f&&draw_step>0; i+=draw_step) {
			Vector2 new_vertice = _center + new Vector2 (Mathf.Cos (Mathf.Deg2Rad*i), Mathf.Sin (Mathf.Deg2Rad*i))*_radius;
			
			Debug.DrawLine (prev_vertice, new_vertice, _color, _time, false);
			prev_vertice = new_vertice;
		}
		// Closes the arc into a pie slice with lines from the centre to both ends; DrawCircle
		// turns this off.
		if (_draw_radius) {
			start_dir = _dir - _angle*0.5f;
			Vector2 start_vertice = _center + new Vector2 (Mathf.Cos (Mathf.Deg2Rad*start_dir), Mathf.Sin (Mathf.Deg2Rad*start_dir))*_radius;
			
			start_dir = _dir + _angle*0.5f;
			Vector2 end_vertice = _center + new Vector2 (Mathf.Cos (Mathf.Deg2Rad*start_dir), Mathf.Sin (Mathf.Deg2Rad*start_dir))*_radius;
			
			Debug.DrawLine (_center, start_vertice, _color, _time, false);
			Debug.DrawLine (_center, end_vertice, _color, _time, false);
		}
	}
	
	public static void DrawBox (Vector2 corner1, Vector2 corner2, Color _color, float _time = 0f)
	{
		Debug.DrawLine (new Vector2(corner1.x, corner1.y), new Vector2(corner1.x, corner2.y), _color, _time, false);
		Debug.DrawLine (new Vector2(corner1.x, corner1.y), new Vector2(corner2.x, corner1.y), _color, _time, false);
		Debug.DrawLine (new Vector2(corner2.x, corner2.y), new Vector2(corner2.x, corner1.y), _color, _time, false);
		Debug.DrawLine (new Vector2(corner2.x, corner2.y), new Vector2(corner1.x, corner2.y), _color, _time, false);
	}
	
	/// <summary>
	/// Unlike DrawBox, which uses Debug.DrawLine for _time seconds, this uses Gizmos, which Unity
	/// only draws inside gizmo callbacks such as OnDrawGizmos.
	/// </summary>
	public static void GizmoBox (Vector2 corner1, Vector2 corner2, Color _color, float _time = 0f)
	{
		Gizmos.color = _color;
		Gizmos.DrawLine (new Vector2(corner1.x, corner1.y), new Vector2(corner1.x, corner2.y));
		Gizmos.DrawLine (new Vector2(corner1.x, corner1.y), new Vector2(corner2.x, corner1.y));
		Gizmos.DrawLine (new Vector2(corner2.x, corner2.y), new Vector2(corner2.x, corner1.y));
		Gizmos.DrawLine (new Vector2(corner2.x, corner2.y), new Vector2(corner1.x, corner2.y));
	}
	#endregion
}
