// Stand-in for Unity engine: Physics queries and the fixed-step simulation (integration, trigger and collision messages).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct LayerMask
    {
        private static readonly List<string> s_names = new List<string>(new string[32]);

        static LayerMask()
        {
            s_names[0] = "Default";
            s_names[1] = "TransparentFX";
            s_names[2] = "Ignore Raycast";
            s_names[4] = "Water";
            s_names[5] = "UI";
        }

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

        // The project's layer table is not known: an unknown name gets the next free user layer (8..31).
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int index = s_names.IndexOf(layerName);
            if (index >= 0) return index;
            for (int i = 8; i < 32; i++)
            {
                if (s_names[i] == null)
                {
                    s_names[i] = layerName;
                    return i;
                }
            }
            return -1;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        private static readonly HashSet<long> s_ignoredPairs = new HashSet<long>();
        private static Dictionary<long, Contact> s_previous = new Dictionary<long, Contact>();

        private sealed class Contact
        {
            public Collider a;
            public Collider b;
            public bool trigger;
            public Vector3 normal;
        }

        private static long PairKey(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y)
            {
                int t = x; x = y; y = t;
            }
            return ((long)x << 32) ^ (uint)y;
        }

        // ---- collision filtering ----

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            long key = PairKey(collider1, collider2);
            if (ignore) s_ignoredPairs.Add(key);
            else s_ignoredPairs.Remove(key);
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            if (collider1 == null || collider2 == null) return false;
            return s_ignoredPairs.Contains(PairKey(collider1, collider2));
        }

        // Nothing ignores a layer pair (the game never calls IgnoreLayerCollision).
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return false; }

        // ---- queries ----

        private static bool HitsTriggers(QueryTriggerInteraction q)
        {
            return q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        private static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = HitsTriggers(q);
            foreach (Collider c in Collider.s_all.ToArray())
            {
                if (!c.IsLive) continue;
                if (c.isTrigger && !triggers) continue;
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                yield return c;
            }
        }

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction == Vector3.zero) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Live(layerMask, q))
            {
                float distance;
                Vector3 normal;
                if (c.GetShape().Raycast(origin, dir, out distance, out normal) && distance <= maxDistance)
                {
                    hits.Add(RaycastHit.Make(origin + dir * distance, normal, distance));
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        // ---- simulation ----

        internal static void Step(float dt)
        {
            Rigidbody.s_all.RemoveAll(r => r.m_destroyed);
            Collider.s_all.RemoveAll(c => c.m_destroyed);
            foreach (Rigidbody body in Rigidbody.s_all.ToArray())
            {
                if (body.m_destroyed || body.gameObject.m_isAsset || !body.gameObject.activeInHierarchy) continue;
                body.Integrate(dt);
            }

            List<Collider> live = new List<Collider>();
            foreach (Collider c in Collider.s_all)
            {
                if (c.IsLive) live.Add(c);
            }
            int n = live.Count;
            Shape[] shapes = new Shape[n];
            Bounds[] bounds = new Bounds[n];
            Rigidbody[] bodies = new Rigidbody[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = live[i].GetShape();
                bounds[i] = shapes[i].Bounds();
                bounds[i].Expand(0.001f);
                bodies[i] = live[i].attachedRigidbody;
            }

            Dictionary<long, Contact> current = new Dictionary<long, Contact>();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == null && rb == null) continue;
                    if (ra != null && ra == rb) continue;
                    if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    long key = PairKey(a, b);
                    if (s_ignoredPairs.Contains(key)) continue;
                    Vector3 normal;
                    if (!Shape.Overlap(shapes[i], shapes[j], out normal)) continue;
                    current[key] = new Contact { a = a, b = b, trigger = trigger, normal = normal };
                }
            }

            Dictionary<long, Contact> previous = s_previous;
            s_previous = current;
            foreach (KeyValuePair<long, Contact> pair in current)
            {
                Contact old;
                bool stay = previous.TryGetValue(pair.Key, out old) && old.trigger == pair.Value.trigger;
                Deliver(pair.Value, stay ? "Stay" : "Enter");
            }
            foreach (KeyValuePair<long, Contact> pair in previous)
            {
                if (current.ContainsKey(pair.Key)) continue;
                Contact c = pair.Value;
                // like Unity, no exit message once one side is gone or disabled
                if (!c.a.IsLive || !c.b.IsLive) continue;
                Deliver(c, "Exit");
            }
        }

        private static void Deliver(Contact c, string phase)
        {
            if (c.trigger)
            {
                SendToOwners(c.a, "OnTrigger" + phase, c.b);
                SendToOwners(c.b, "OnTrigger" + phase, c.a);
                return;
            }
            SendToOwners(c.a, "OnCollision" + phase, MakeCollision(c.a, c.b, c.normal));
            SendToOwners(c.b, "OnCollision" + phase, MakeCollision(c.b, c.a, -c.normal));
        }

        private static Collision MakeCollision(Collider self, Collider other, Vector3 normal)
        {
            Rigidbody selfBody = self.attachedRigidbody, otherBody = other.attachedRigidbody;
            Vector3 vSelf = selfBody != null ? selfBody.currentVelocity : Vector3.zero;
            Vector3 vOther = otherBody != null ? otherBody.currentVelocity : Vector3.zero;
            Collision collision = new Collision();
            collision.m_collider = other;
            collision.m_relativeVelocity = vOther - vSelf;
            float mass = selfBody != null ? selfBody.mass : otherBody != null ? otherBody.mass : 1f;
            collision.m_impulse = collision.m_relativeVelocity * mass;
            ContactPoint cp = new ContactPoint();
            cp.m_Normal = normal;
            collision.m_contacts = new[] { cp };
            return collision;
        }

        // The collider's object, and the rigidbody's object when that is another one.
        private static void SendToOwners(Collider self, string message, object arg)
        {
            if (self.m_destroyed) return;
            GameObject go = self.gameObject;
            Messages.SendToGameObject(go, message, arg);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != go) Messages.SendToGameObject(body.gameObject, message, arg);
        }

        internal static void ResetState()
        {
            s_ignoredPairs.Clear();
            s_previous = new Dictionary<long, Contact>();
            Rigidbody.s_all.Clear();
            Collider.s_all.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }
    }
}
