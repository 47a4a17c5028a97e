// Stand-in for the Expanded plug-in (assembly CyvoLio.Expanded): the types, methods, fields and child names
// that the Halloween skins hook and read, built by the cards it registers with ExtendedCore. The meshes are
// plain primitives; a gate is spent when a car passes through it, and a car that touches a mine sets it off.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Unity.Mono;
using CyvoLio.ExtendedCore;
using Game;
using Obstacles;
using SlipSkid.ChaosSystems;
using SlipSkid.TankCards;
using TMPro;
using UnityEngine;

namespace SlipSkid.RaceWorkshop
{
    [BepInPlugin("cyvolio.expanded", "Expanded", "1.0.0")]
    public sealed class WorkshopPlugin : BaseUnityPlugin
    {
        public WorkshopWorld World = new WorkshopWorld();

        void Awake()
        {
            CorePlugin.Instance.RegisterModule("cyvolio.expanded", "1.0.0");
            Card("Mailbox", p => p.Visual.AddComponent<WorkshopMailbox>());
            string[] depots = { "Parts Depot", "Fuel Depot", "Unclaimed Depot" };
            for (int kind = 0; kind < depots.Length; kind++) { int k = kind; Card(depots[k], p => p.Visual.AddComponent<WorkshopObject>().Init(k)); }
            Card("Drawbridge", p => p.Visual.AddComponent<WorkshopDrawbridge>().Init());
            Card("Dispenser", p => p.Visual.AddComponent<WorkshopDispenserView>().Init());
            Card("Cargo", p => World.PresentCargo(p.Visual.transform));
            Card("Flight", p => p.Visual.AddComponent<WorkshopFlight>().Make((int)p.Obstacle.NetworkObjectId));
            Card("Chaos Gate", p => p.Visual.AddComponent<ChaosGateGeometry>().Init());
            Card("Hot Potato", p => p.Visual.AddComponent<ChaosPlaced>().Init(0));
            Card("Holographic Bomb", p => p.Visual.AddComponent<ChaosPlaced>().Init(1));
            Card("Mounted Laser", p => p.Visual.AddComponent<MountedLaser>().Init(p.Obstacle));
            Card("Black Hole", p => p.Visual.AddComponent<DroppedBlackHoleSize>().Init(6));
            Card("Tank Mine", p => p.Visual.AddComponent<FiredTankMine>().Initialize(p.Obstacle));
        }

        static void Card(string name, Action<CorePlacedObject> attach) => CoreCards.Register(new CardDefinition { Id = "expanded." + name, ModuleId = "cyvolio.expanded", Name = name, Template = CardTemplate.SmallObstacle, Attach = attach });
    }

    static class Parts
    {
        internal static readonly Color Gray = new Color(.5f, .5f, .52f), Red = new Color(1, .05f, .05f), Wood = new Color(.55f, .38f, .2f);

        internal static GameObject Add(Transform parent, PrimitiveType type, string name, Vector3 position, Vector3 scale, Color color)
        {
            var go = GameObject.CreatePrimitive(type); go.name = name; go.transform.SetParent(parent, false);
            go.transform.localPosition = position; go.transform.localScale = scale;
            go.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name, color = color };
            return go;
        }

        internal static GameObject Empty(Transform parent, string name, Vector3 position)
        {
            var go = new GameObject(name); go.transform.SetParent(parent, false); go.transform.localPosition = position; return go;
        }

        internal static bool CarNear(Vector3 point, float reach) => GameManager.Players.Any(p => p && p.controller && Vector3.Distance(p.controller.transform.position, point) < reach + p.controller.SphereRadius);
    }

    public sealed class WorkshopWorld
    {
        public readonly Dictionary<int, GameObject> cargoVisuals = new Dictionary<int, GameObject>();
        public void PresentCargo(Transform at) { cargoVisuals[cargoVisuals.Count] = Parts.Add(at, PrimitiveType.Cube, "Workshop cargo " + cargoVisuals.Count, Vector3.up, Vector3.one * 1.2f, Parts.Wood); }
    }

    public sealed class WorkshopMailbox : MonoBehaviour
    {
        void Awake()
        {
            foreach (float x in new[] { -2f, 2f }) Parts.Add(transform, PrimitiveType.Cube, x < 0 ? "Mailbox left wall" : "Mailbox right wall", new Vector3(x, 1.5f, 0), new Vector3(.3f, 3, 4), Color.white);
            Parts.Add(transform, PrimitiveType.Cube, "Mailbox roof", new Vector3(0, 3.2f, 0), new Vector3(4.6f, .4f, 4.6f), Parts.Red);
            Parts.Add(transform, PrimitiveType.Cube, "Mailbox door ramp", new Vector3(0, .1f, -3), new Vector3(3, .2f, 2), Parts.Gray);
        }
    }

    public sealed class WorkshopObject : MonoBehaviour
    {
        public int kind;
        public void Init(int depotKind)
        {
            kind = depotKind;
            Parts.Add(transform, PrimitiveType.Cube, "Depot shed", Vector3.up, new Vector3(3, 2, 3), Parts.Wood);
            var label = Parts.Empty(transform, "Depot label", new Vector3(0, 2.6f, 0));
            label.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Unlit")) { name = "Depot label" };
            label.AddComponent<TextMeshPro>().text = kind == 1 ? "FUEL" : "PARTS";
        }
        public void SetDepotKind(int value) { kind = value; }
        // An unclaimed depot (kind 2) becomes a parts depot when a car reaches it.
        void Update() { if (kind == 2 && Parts.CarNear(transform.position, 2)) SetDepotKind(0); }
    }

    public sealed class WorkshopDrawbridge : MonoBehaviour
    {
        public void Init()
        {
            Parts.Add(transform, PrimitiveType.Cube, "Drawbridge deck", new Vector3(0, .5f, 0), new Vector3(4, .3f, 10), Parts.Wood);
            for (int i = 0; i < 6; i++) Parts.Add(transform, PrimitiveType.Cube, "Drawbridge guardrail", new Vector3(i % 2 == 0 ? -1.9f : 1.9f, 1, i / 2 * 3 - 3), new Vector3(.1f, .6f, 2.6f), Parts.Gray);
            Parts.Add(transform, PrimitiveType.Cube, "Drawbridge girder", new Vector3(0, .2f, 0), new Vector3(3.6f, .3f, 10), Parts.Gray);
            Parts.Add(transform, PrimitiveType.Cube, "Drawbridge motor housing", new Vector3(0, 1, 5.5f), new Vector3(2, 2, 1), Parts.Gray);
        }
    }

    public sealed class WorkshopDispenserView : MonoBehaviour
    {
        public void Init()
        {
            Parts.Add(transform, PrimitiveType.Cylinder, "Dispenser pedestal", new Vector3(0, .5f, 0), new Vector3(1.4f, .5f, 1.4f), Parts.Gray);
            Parts.Add(transform, PrimitiveType.Cylinder, "Warning stripe", new Vector3(0, 1.02f, 0), new Vector3(1.45f, .04f, 1.45f), new Color(1, .8f, 0));
            Parts.Add(transform, PrimitiveType.Cylinder, "Glowing dispenser rim", new Vector3(0, 1.1f, 0), new Vector3(1.5f, .05f, 1.5f), new Color(0, .9f, 1));
        }
    }

    public sealed class FlightVisual { public GameObject root; }

    public sealed class WorkshopFlight : MonoBehaviour
    {
        public readonly Dictionary<int, FlightVisual> visuals = new Dictionary<int, FlightVisual>();
        public FlightVisual Make(int id)
        {
            var root = Parts.Empty(transform, "Flight visual " + id, Vector3.up * 2);
            Parts.Add(root.transform, PrimitiveType.Capsule, "Fuselage", Vector3.zero, new Vector3(.5f, .5f, 1.5f), Color.white);
            foreach (int side in new[] { -1, 1 })
                Parts.Add(Parts.Empty(root.transform, side < 0 ? "Left wing pivot" : "Right wing pivot", new Vector3(side * .48f, 0, 0)).transform, PrimitiveType.Cube, side < 0 ? "Left wing" : "Right wing", new Vector3(side * .6f, 0, 0), new Vector3(1.2f, .05f, .5f), Color.white);
            Parts.Add(root.transform, PrimitiveType.Cube, "Wing tip", new Vector3(0, .3f, -.7f), new Vector3(.05f, .4f, .3f), Parts.Red);
            return visuals[id] = new FlightVisual { root = root };
        }
    }
}

namespace SlipSkid.ChaosSystems
{
    using SlipSkid.RaceWorkshop;

    public sealed class ChaosGateGeometry : MonoBehaviour
    {
        public BoxCollider aperture;
        public bool isSpent;
        public void Init()
        {
            foreach (float x in new[] { -2.2f, 2.2f }) Parts.Add(transform, PrimitiveType.Cube, "Gate post", new Vector3(x, 2, 0), new Vector3(.4f, 4, .4f), new Color(.6f, 0, .9f));
            Parts.Add(transform, PrimitiveType.Cube, "Gate lintel", new Vector3(0, 4.2f, 0), new Vector3(4.8f, .4f, .4f), new Color(.6f, 0, .9f));
            aperture = gameObject.AddComponent<BoxCollider>(); aperture.center = new Vector3(0, 2, 0); aperture.size = new Vector3(4, 4, 1);
        }
        public void SetSpent(bool value) { isSpent = value; }
        void Update()
        {
            if (isSpent) return;
            foreach (var p in GameManager.Players.Where(p => p && p.controller))
            {
                var local = transform.InverseTransformPoint(p.controller.transform.position) - aperture.center;
                if (Mathf.Abs(local.x) < aperture.size.x / 2 && Mathf.Abs(local.y) < aperture.size.y / 2 && Mathf.Abs(local.z) < aperture.size.z / 2) { SetSpent(true); return; }
            }
        }
    }

    public sealed class ChaosPlaced : MonoBehaviour
    {
        public int card;
        public GameObject hologram;
        public void Init(int chaosCard)
        {
            card = chaosCard;
            Parts.Add(transform, PrimitiveType.Cylinder, "Chaos pad", Vector3.zero, new Vector3(2, .05f, 2), Parts.Gray);
            hologram = Parts.Empty(transform, "Card hologram", Vector3.up * 1.5f);
            Parts.Add(hologram.transform, PrimitiveType.Cube, "Hologram card", Vector3.zero, new Vector3(.8f, 1.1f, .02f), new Color(0, .8f, 1, .5f));
            ChaosVisual.Bomb(card == 0 ? "Hot Potato bomb" : "Holographic pickup bomb", transform, new Vector3(1.5f, .5f, 0));
            if (card == 0) ChaosVisual.Bomb("Potato display", transform, new Vector3(-1.5f, .5f, 0)).AddComponent<ChaosPotatoDisplay>();
        }
    }

    public static class ChaosVisual
    {
        public static GameObject Bomb(string name, Transform parent, Vector3 position)
        {
            var bomb = Parts.Empty(parent, name, position);
            Parts.Add(bomb.transform, PrimitiveType.Sphere, "Bomb", Vector3.zero, Vector3.one * .6f, Color.black);
            Parts.Add(bomb.transform, PrimitiveType.Cylinder, "Fuse", new Vector3(0, .35f, 0), new Vector3(.05f, .1f, .05f), Parts.Wood);
            Parts.Add(bomb.transform, PrimitiveType.Sphere, "Fuse spark", new Vector3(0, .47f, 0), Vector3.one * .08f, new Color(1, .6f, 0));
            return bomb;
        }
    }

    public sealed class ChaosPotatoDisplay : MonoBehaviour { }
}

namespace SlipSkid.TankCards
{
    using SlipSkid.RaceWorkshop;

    public sealed class MountedLaser : MonoBehaviour
    {
        public Obstacles.Ray[] rays;
        public Obstacle obstacle;
        public void Init(Obstacle owner)
        {
            obstacle = owner;
            Parts.Add(transform, PrimitiveType.Cylinder, "Laser mount", new Vector3(0, .5f, 0), new Vector3(.8f, .5f, .8f), Parts.Gray);
            Parts.Add(transform, PrimitiveType.Cube, "Laser barrel", new Vector3(0, 1.1f, .5f), new Vector3(.3f, .3f, 1), Parts.Gray);
            rays = new Obstacles.Ray[2];
            for (int i = 0; i < rays.Length; i++)
            {
                rays[i] = Parts.Empty(transform, "Laser ray " + i, new Vector3(i * .4f - .2f, 1.1f, 5)).AddComponent<Obstacles.Ray>();
                rays[i].rayHitObject = Parts.Add(rays[i].transform, PrimitiveType.Cube, "Laser beam", Vector3.zero, new Vector3(.08f, .08f, 8), Parts.Red);
            }
        }
    }

    public sealed class DroppedBlackHoleSize : MonoBehaviour
    {
        public void Init(float radius) { Parts.Add(transform, PrimitiveType.Sphere, "Black hole core", Vector3.up, Vector3.one * radius * 2, Color.black); }
    }

    public sealed class FiredTankMine : MonoBehaviour
    {
        public Obstacle mine;
        public void Initialize(Obstacle owner)
        {
            mine = owner;
            Parts.Add(transform, PrimitiveType.Cylinder, "Mine shell", new Vector3(0, .15f, 0), new Vector3(1, .15f, 1), new Color(.2f, .3f, .15f));
            Parts.Add(transform, PrimitiveType.Sphere, "Warning light", new Vector3(0, .35f, 0), Vector3.one * .25f, Parts.Red).GetComponent<Renderer>().sharedMaterial.name = "Mine warning button";
        }
        void Update() { if (mine && !mine.Destroyed && Parts.CarNear(transform.position, .8f)) mine.Destroyed = true; }
    }
}
