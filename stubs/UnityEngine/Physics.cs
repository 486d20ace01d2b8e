// Stand-in for the Unity engine: bodies, colliders and contacts.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		/// The local bounds of the object's mesh, that a new collider fits itself to.
		internal Bounds MeshBounds() {
			MeshFilter mf = GetComponent<MeshFilter>();
			return mf == null || mf.sharedMesh == null ? new Bounds(Vector3.zero, Vector3.one) : mf.sharedMesh.bounds;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override void OnAdded() { Bounds b = MeshBounds(); center = b.center; size = b.size; }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override void OnAdded() {
			Bounds b = MeshBounds();
			center = b.center;
			radius = Mathf.Max(b.extents.x, Mathf.Max(b.extents.y, b.extents.z));
		}
	}

	public class Rigidbody : Component
	{
		public float mass = 1;
		public bool isKinematic;
		public Vector3 velocity;
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider thisCollider;
		public Collider otherCollider;
	}

	public class Collision
	{
		public ContactPoint[] contacts = new ContactPoint[0];
		public Collider collider;
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Vector3 relativeVelocity;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}
}
