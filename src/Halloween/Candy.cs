using UnityEngine;

namespace CyvoLio.Halloween
{
    /// <summary>
    /// The Trick or Treat card's bucket. Only the local player's car asks for candy; the host decides,
    /// and the candies on top follow the state it sends.
    /// </summary>
    public sealed class CandyBucket : MonoBehaviour
    {
        const float Radius = 1.1f;
        Obstacles.Obstacle obstacle;
        GameObject candies;
        bool touching;
        internal ulong Id => obstacle ? obstacle.NetworkObjectId : 0;
        internal bool Placed => obstacle && !obstacle.Destroyed;

        internal void Init(Obstacles.Obstacle owner, GameObject visual)
        {
            obstacle = owner;
            var pail = Art.Root(visual.transform, "candy bucket", Vector3.zero);
            Art.Pumpkin(pail.transform, new Vector3(0, .55f, 0), 1.4f, true);
            Art.Shape(pail.transform, PrimitiveType.Cube, "bucket handle", new Vector3(0, 1.45f, 0), new Vector3(1.1f, .05f, .05f), Art.Dark);
            candies = Art.Root(pail.transform, "candies", new Vector3(0, 1.15f, 0));
            for (int i = 0; i < 5; i++) { float a = i * Mathf.PI * 2 / 5; Art.Shape(candies.transform, PrimitiveType.Sphere, "candy", new Vector3(Mathf.Cos(a) * .3f, 0, Mathf.Sin(a) * .3f), Vector3.one * .18f, i % 2 == 0 ? Art.Green : Art.Purple); }
        }

        void Update()
        {
            var treats = Plugin.Instance ? Plugin.Instance.Treats : null;
            if (!treats) return;
            double now = treats.Now, ready = treats.ReadyAt(Id);
            candies.SetActive(treats.Open && ready <= now);
            var car = TreatNetwork.Local ? TreatNetwork.Local.controller : null;
            bool hit = car && Vector3.Distance(car.transform.position, transform.position) <= Radius + car.SphereRadius;
            // Only a fresh entry counts, so a driver who stays inside gets nothing more.
            if (CandyRules.CanCollect(Placed, hit, touching, ready, now)) treats.Collect(Id);
            touching = hit;
        }
    }

    /// <summary>
    /// One candy on a car's physics sphere, for as long as the host's state holds it. Rush and Sticky
    /// move the car only where its player is local; the ghost shows on every client.
    /// </summary>
    public sealed class Candy : MonoBehaviour
    {
        internal enum Kind { Rush, Sticky, Ghost }
        internal CandyEffect Effect { get; private set; }
        Player.SphereCarController car;
        Rigidbody body;
        GameObject ghost;
        bool kicked;

        internal void Init(CandyEffect effect)
        {
            Effect = effect; car = GetComponent<Player.SphereCarController>(); body = GetComponent<Rigidbody>();
            if (effect.kind == (int)Kind.Ghost) ghost = Art.Ghost(car.car, Vector3.up * (car.SphereRadius + 1.2f), 1.4f, true);
        }

        void Update()
        {
            var treats = Plugin.Instance ? Plugin.Instance.Treats : null;
            if (!treats || !treats.Holds(Effect) || treats.Now >= Effect.until) { Destroy(this); return; }
            if (!body || !car.player || !car.player.IsOwner) return;
            if (Effect.kind == (int)Kind.Rush)
            {
                if (!kicked) { body.velocity += car.car.forward * CandyRules.BoostKick; kicked = true; }
                else if (body.velocity.magnitude < CandyRules.BoostSpeedLimit) body.velocity += car.car.forward * (CandyRules.BoostAcceleration * Time.deltaTime);
            }
            else if (Effect.kind == (int)Kind.Sticky) body.velocity *= CandyRules.StickyRetain(Time.deltaTime);
        }

        void OnDestroy() { if (ghost) Destroy(ghost); }
    }
}
