// Stand-in for the Unity engine's 2D physics step (UnityEngine): box colliders on active objects that begin
// to overlap on screen collide, and OnCollisionEnter2D goes to the behaviours of both objects. Bodies are not
// simulated: the objects move only as the code or its animations move them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();

        static void Collide2D()
        {
            BoxCollider2D[] boxes = AllObjects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.GetComponents<BoxCollider2D>()).Where(b => b.enabled).ToArray();
            var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            for (int i = 0; i < boxes.Length; i++)
            {
                for (int j = i + 1; j < boxes.Length; j++)
                {
                    if (!Overlap(boxes[i], boxes[j])) continue;
                    now.Add((boxes[i], boxes[j]));
                    if (touching.Contains((boxes[i], boxes[j]))) continue;
                    // As in the engine, collisions reach disabled behaviours too.
                    var collision = new Collision2D();
                    foreach (MonoBehaviour mb in boxes[i].GetComponents<MonoBehaviour>().Concat(boxes[j].GetComponents<MonoBehaviour>()))
                        if (mb.awoken && !mb.destroyed) Send(mb, "OnCollisionEnter2D", collision);
                }
            }
            touching = now;
        }

        // The boxes are centred on their objects, unscaled and unrotated.
        static bool Overlap(BoxCollider2D a, BoxCollider2D b)
        {
            Vector3 pa = a.transform.position, pb = b.transform.position;
            return Mathf.Abs(pa.x - pb.x) * 2f < Mathf.Abs(a.size.x) + Mathf.Abs(b.size.x)
                && Mathf.Abs(pa.y - pb.y) * 2f < Mathf.Abs(a.size.y) + Mathf.Abs(b.size.y);
        }
    }
}
