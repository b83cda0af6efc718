// Stand-in for Unity 4's physics part: the 3D Collider.Raycast against a box collider, and the 2D colliders,
// Rigidbody2D and Physics2D (area/circle overlap queries, velocity moves, trigger enter messages).
// Shapes are axis-aligned in world space (rotation ignored); there is no gravity, mass response or contact solving.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		// The ray against this collider's world box (box colliders only), within maxDistance.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			BoxCollider box = this as BoxCollider;
			if (box == null) return false;
			Vector3 s = transform.lossyScale, p = transform.position;
			float[] c = { p.x + box.center.x * s.x, p.y + box.center.y * s.y, p.z + box.center.z * s.z };
			float[] half = { Mathf.Abs(box.size.x * s.x) * 0.5f, Mathf.Abs(box.size.y * s.y) * 0.5f, Mathf.Abs(box.size.z * s.z) * 0.5f };
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float near = 0f, far = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				float lo = c[i] - half[i], hi = c[i] + half[i];
				if (Mathf.Abs(d[i]) < 1e-8f) { if (o[i] < lo || o[i] > hi) return false; continue; }
				float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(t1, t2)); far = Mathf.Min(far, Mathf.Max(t1, t2));
				if (near > far) return false;
			}
			hitInfo.distance = near;
			hitInfo.point = ray.origin + ray.direction * near;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}

	public class Collider2D : Behaviour
	{
		public Vector2 center = Vector2.zero;
		public bool isTrigger;

		// The collider's world shape: a box of half size half around c.
		internal struct Shape
		{
			public Collider2D col;
			public Rigidbody2D body;
			public Vector2 c, half;

			public bool Touches(Vector2 min, Vector2 max)
			{
				return c.x - half.x <= max.x && c.x + half.x >= min.x && c.y - half.y <= max.y && c.y + half.y >= min.y;
			}
			public bool Touches(Vector2 point, float r)
			{
				Vector2 near = new Vector2(Mathf.Clamp(point.x, c.x - half.x, c.x + half.x), Mathf.Clamp(point.y, c.y - half.y, c.y + half.y));
				return (point - near).sqrMagnitude <= r * r;
			}
			public bool Touches(Shape o) { return Touches(o.c - o.half, o.c + o.half); }
		}

		internal Shape WorldShape()
		{
			Vector3 s = transform.lossyScale;
			Shape sh = new Shape { col = this, c = (Vector2)transform.position + new Vector2(center.x * s.x, center.y * s.y) };
			BoxCollider2D box = (BoxCollider2D)this;
			sh.half = new Vector2(Mathf.Abs(box.size.x * s.x), Mathf.Abs(box.size.y * s.y)) * 0.5f;
			// the Rigidbody2D this collider moves with (on its object or a parent)
			for (Transform t = transform; t != null && sh.body == null; t = t.parent) sh.body = t.GetComponent<Rigidbody2D>();
			return sh;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public bool fixedAngle;
		public float gravityScale = 1f;
		public bool isKinematic;
		public float mass = 1f;
	}

	public static class Physics2D
	{
		// Trigger pairs overlapping at the last step (instance ids, lower first).
		static HashSet<long> touching = new HashSet<long>();

		// Enabled colliders on live, active objects in the layer mask whose world shape touches the box between pointA and pointB.
		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = -5)
		{
			Vector2 min = new Vector2(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.y, pointB.y));
			Vector2 max = new Vector2(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.y, pointB.y));
			int n = 0;
			foreach (Collider2D.Shape s in Live(layerMask)) if (n < results.Length && s.Touches(min, max)) results[n++] = s.col;
			return n;
		}
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -5)
		{
			int n = 0;
			foreach (Collider2D.Shape s in Live(layerMask)) if (n < results.Length && s.Touches(point, radius)) results[n++] = s.col;
			return n;
		}
		static List<Collider2D.Shape> Live(int layerMask)
		{
			List<Collider2D.Shape> live = new List<Collider2D.Shape>();
			foreach (Collider2D c in Object.FindObjectsOfType(typeof(Collider2D)))
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c is BoxCollider2D) live.Add(c.WorldShape());
			return live;
		}

		// One fixed step: bodies move by their velocity (gravityScale is not applied), then trigger pairs
		// (a trigger and another collider, at least one of them with a Rigidbody2D, not both on the same body)
		// that began overlapping get OnTriggerEnter2D on both objects.
		internal static void Simulate(float dt)
		{
			foreach (Rigidbody2D rb in Object.FindObjectsOfType(typeof(Rigidbody2D)))
				if (!rb.isKinematic && rb.velocity != Vector2.zero) rb.transform.position += (Vector3)(rb.velocity * dt);

			List<Collider2D.Shape> live = Live(~0);
			HashSet<long> now = new HashSet<long>();
			List<Collider2D[]> entered = new List<Collider2D[]>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider2D.Shape a = live[i], b = live[j];
					if ((!a.col.isTrigger && !b.col.isTrigger) || a.body == b.body || !a.Touches(b)) continue;
					long key = Key(a.col.GetInstanceID(), b.col.GetInstanceID());
					now.Add(key);
					if (!touching.Contains(key)) entered.Add(new[] { a.col, b.col });
				}
			touching = now;
			foreach (Collider2D[] pair in entered)
			{
				Collider2D a = pair[0], b = pair[1];
				if (a && b) a.gameObject.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
				if (a && b) b.gameObject.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
			}
		}
		static long Key(int x, int y) { return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x; }

		internal static void Reset() { touching = new HashSet<long>(); }
	}
}
