/*
 * Adds Halloween decorations to game objects by attaching a HalloweenSkin component to them and
 * building props on it. Install looks up target types by full name, maps each type to a decoration
 * kind, and adds Harmony postfixes that call Apply after those objects initialise or change.
 * FindExisting applies the same kinds to objects that are already in the scene. Apply checks the
 * cosmetics setting, keeps one skin per transform, and builds it; the skin records every renderer
 * it changes and restores them when it is destroyed.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CyvoLio.Halloween;

internal static class Integration {
    /// <summary>
    /// Maps each resolved target type to its decoration kind. Install fills it, AfterInit matches
    /// against it by exact runtime type, and FindExisting scans the scene for each entry.
    /// </summary>
    private static readonly Dictionary<Type, string> types = new();
    /// <summary>
    /// Each row holds a type's full name, the method to postfix, and the decoration kind that
    /// method's instance receives.
    /// </summary>
    private static readonly string[,] hooks = {{"SlipSkid.RaceWorkshop.WorkshopMailbox","Awake","mailbox"},{"SlipSkid.RaceWorkshop.WorkshopObject","Init","depot"},{"SlipSkid.RaceWorkshop.WorkshopDrawbridge","Init","bridge"},{"SlipSkid.RaceWorkshop.WorkshopDispenserView","Init","cauldron"},{"SlipSkid.ChaosSystems.ChaosGateGeometry","Init","gate"},{"SlipSkid.ChaosSystems.ChaosPlaced","Init","potatoPad"},{"SlipSkid.TankCards.MountedLaser","Init","eye"},{"SlipSkid.TankCards.DroppedBlackHoleSize","Init","vortex"},{"SlipSkid.TankCards.FiredTankMine","Initialize","mine"}};

    /// <summary>
    /// Reads an instance field by name through reflection, public or not. It returns null when the
    /// target is null or has no such field, so callers fall back with ?? or a type test.
    /// </summary>
    internal static object Field(object target, string name) => target == null ? null : AccessTools.Field(target.GetType(), name)?.GetValue(target);

    internal static void Install(Harmony harmony, ManualLogSource log) {
        // Clearing first means the map holds only the types resolved by this call.
        types.Clear();
        for (var i=0;i<hooks.GetLength(0);i++) {
            var type = ExpandedTypes.Find(hooks[i,0]);
            if (type == null) continue;
            // The type is registered before the method check, so a type whose hook is missing can
            // still be decorated through FindExisting.
            types[type]=hooks[i,2];
            var method = AccessTools.Method(type,hooks[i,1]);
            if (method==null) { log.LogWarning($"Halloween: no {hooks[i,0]}.{hooks[i,1]}; existing-object fallback active."); continue; }
            try { harmony.Patch(method,postfix:new HarmonyMethod(typeof(Integration),nameof(AfterInit))); }
            catch(Exception e) { log.LogWarning($"Halloween skin hook skipped: {type.Name}: {e.Message}"); }
        }
        Patch(harmony,"SlipSkid.RaceWorkshop.WorkshopWorld","PresentCargo",nameof(AfterCargo),log);
        Patch(harmony,"SlipSkid.RaceWorkshop.WorkshopObject","SetDepotKind",nameof(AfterInit),log);
        Patch(harmony,"SlipSkid.RaceWorkshop.WorkshopFlight","Make",nameof(AfterWings),log);
        Patch(harmony,"SlipSkid.ChaosSystems.ChaosVisual","Bomb",nameof(AfterBomb),log);
        Patch(harmony,"SlipSkid.ChaosSystems.ChaosGateGeometry","SetSpent",nameof(AfterSpent),log);
        // The potato display gets no hook, so only FindExisting decorates it.
        var potato=ExpandedTypes.Find("SlipSkid.ChaosSystems.ChaosPotatoDisplay");
        if (potato!=null) types[potato]="pumpkin";
    }

    /// <summary>
    /// Postfixes one method by name and quietly returns when the type or method does not exist, so
    /// an absent game feature costs nothing.
    /// </summary>
    private static void Patch(Harmony h,string typeName,string method,string callback,ManualLogSource log) {
        var type=ExpandedTypes.Find(typeName); if(type==null) return;
        var m=AccessTools.Method(type,method); if(m==null) return;
        try { h.Patch(m,postfix:new HarmonyMethod(typeof(Integration),callback)); } catch(Exception e) { log.LogWarning($"Halloween hook skipped: {method}: {e.Message}"); }
    }

    /// <summary>
    /// Harmony supplies the patched object as __instance. The lookup uses the exact runtime type,
    /// so a subclass that is not in the map is left alone.
    /// </summary>
    private static void AfterInit(Component __instance) { if (__instance && types.TryGetValue(__instance.GetType(),out var kind)) Apply(__instance.transform,kind,__instance); }
    /// <summary>
    /// Only bombs with these two object names become pumpkins. The skin is placed on the returned
    /// object, with no source component.
    /// </summary>
    private static void AfterBomb(GameObject __result) { if (__result && (__result.name=="Hot Potato bomb"||__result.name=="Holographic pickup bomb")) Apply(__result.transform,"pumpkin"); }
    /// <summary>
    /// The patched method's return value carries the wing model in its "root" field.
    /// </summary>
    private static void AfterWings(object __result) { if (Field(__result,"root") is GameObject w && w) Apply(w.transform,"wings"); }
    /// <summary>
    /// Only updates a skin that already exists, passing the gate's isSpent field, or false when
    /// that field is missing.
    /// </summary>
    private static void AfterSpent(Component __instance) { if (__instance&&__instance.GetComponent<HalloweenSkin>() is {} s && s) s.SetSpent((bool)(Field(__instance,"isSpent")??false)); }

    private static void AfterCargo(object __instance) {
        // Checking the setting first skips the reflection walk when cosmetics are off. The cargo
        // visuals are expected in a dictionary field, and each GameObject value is decorated
        // separately.
        if (!Plugin.Instance||!Plugin.Instance.Cosmetics||Field(__instance,"cargoVisuals") is not System.Collections.IDictionary dictionary) return;
        foreach (var value in dictionary.Values) if (value is GameObject g && g) Apply(g.transform,"cargo");
    }

    internal static void FindExisting() {
        // FindObjectsOfType(Type) returns only active objects, so inactive ones wait for their
        // hook. The component is passed as the source so that kind-specific fields can be read.
        foreach (var hook in types) foreach (var o in UnityEngine.Object.FindObjectsOfType(hook.Key)) if (o is Component c && c) Apply(c.transform,hook.Value,c);
        var workshop=ExpandedTypes.Find("SlipSkid.RaceWorkshop.WorkshopPlugin");
        // The plugin's "World" object is passed to AfterCargo, so cargo found here takes the same
        // path as cargo presented later.
        if (workshop!=null) foreach (var p in UnityEngine.Object.FindObjectsOfType(workshop)) AfterCargo(Field(p,"World"));
        var flight=ExpandedTypes.Find("SlipSkid.RaceWorkshop.WorkshopFlight");
        // Each flight visual keeps its wing model in a "root" field, like the value AfterWings
        // reads.
        if (flight!=null) foreach (var f in UnityEngine.Object.FindObjectsOfType(flight)) if (Field(f,"visuals") is System.Collections.IDictionary visuals) foreach (var visual in visuals.Values) if (Field(visual,"root") is GameObject g && g) Apply(g.transform,"wings");
    }

    /// <summary>
    /// t is where the skin goes; source is the component whose fields the depot, potato pad, eye,
    /// mine and gate kinds read.
    /// </summary>
    private static void Apply(Transform t,string kind,Component source=null) {
        if (!Plugin.Instance||!Plugin.Instance.Cosmetics||!t) return;
        // A potato pad is never skinned itself. Only its hologram gets a pumpkin, and only when
        // the card field is 0; a missing field reads as -1 and decorates nothing.
        if (kind=="potatoPad") { if ((int)(Field(source,"card")??-1)==0 && Field(source,"hologram") is GameObject h && h) Apply(h.transform,"pumpkin"); return; }
        // Only depot kinds 0 and 1 are decorated. Because SetDepotKind is also hooked, a depot is
        // checked again once its kind is set: one skipped at Init gets its skin, and one set to
        // another kind loses it.
        if (kind=="depot") { var depotKind=(int)(Field(source,"kind")??-1); if (depotKind!=0 && depotKind!=1) { if (t.GetComponent<HalloweenSkin>() is {} old && old) UnityEngine.Object.Destroy(old); return; } }
        // One skin per transform, so the repeated calls from Init, SetDepotKind and FindExisting
        // are ignored once a skin exists.
        if (t.GetComponent<HalloweenSkin>()) return;
        var skin=t.gameObject.AddComponent<HalloweenSkin>();
        // If building fails partway, destroying the skin runs its OnDestroy, which restores any
        // renderers already changed and removes any props already made.
        try { skin.Build(kind,source); }
        catch(Exception e) { UnityEngine.Debug.LogWarning($"Halloween decoration failed ({kind}): {e.Message}"); UnityEngine.Object.Destroy(skin); }
    }
}

/// <summary>
/// The high execution order makes this LateUpdate run after scripts with lower order, so its hiding
/// and placement win within a frame.
/// </summary>
[UnityEngine.DefaultExecutionOrder(32500)]
public sealed class HalloweenSkin : UnityEngine.MonoBehaviour {
    /// <summary>
    /// A snapshot of one renderer before tinting. hidden marks the renderers that LateUpdate keeps
    /// switched off.
    /// </summary>
    private sealed class Original { internal UnityEngine.Renderer renderer; internal UnityEngine.Material[] materials; internal bool enabled,hidden,forceOff; }
    /// <summary>
    /// originals, allocated and roots are everything this skin owns or changed; OnDestroy undoes or
    /// destroys all three.
    /// </summary>
    private readonly List<Original> originals=new();
    private readonly List<UnityEngine.Material> allocated=new();
    private readonly List<UnityEngine.GameObject> roots=new();
    /// <summary>
    /// decoration is the root of the kind's props. escape is the gate ghost, which is detached and
    /// animated once the gate is spent.
    /// </summary>
    private UnityEngine.GameObject decoration,escape;
    private string kind; private Obstacles.Obstacle eyeObstacle; private Player.SphereCarController eyeCar; private Obstacles.Obstacle mineObstacle; private bool spent; private float escapedAt;

    /// <summary>
    /// Tracks each created root so that OnDestroy removes it.
    /// </summary>
    private UnityEngine.GameObject Root(UnityEngine.Transform p,string name,UnityEngine.Vector3 pos) { var r=Art.Root(p,name,pos); roots.Add(r); return r; }
    private void Tint(UnityEngine.Renderer r,UnityEngine.Color color,bool hide=false) {
        // Renderers marked with OwnedArt, and null ones, are skipped. The state is recorded before
        // any change so OnDestroy can restore it.
        if (!r||r.GetComponent<OwnedArt>()) return; originals.Add(new Original{renderer=r,materials=r.sharedMaterials,enabled=r.enabled,hidden=hide,forceOff=r.forceRenderingOff});
        if (hide) { r.enabled=false; return; }
        var mats=new UnityEngine.Material[r.sharedMaterials.Length];
        // A hidden renderer keeps its materials. Otherwise every material slot gets its own new
        // material, which is tracked so it can be destroyed later.
        for (var i=0;i<mats.Length;i++) { mats[i]=Art.Material(color); allocated.Add(mats[i]); }
        r.sharedMaterials=mats;
    }

    internal void Build(string value,UnityEngine.Component source) {
        // Every kind starts with an empty decoration root at the object's origin. The pumpkin and
        // wings kinds return early and the rest pick one branch below.
        kind=value; decoration=Root(base.transform,value+" decoration",UnityEngine.Vector3.zero); var d=decoration.transform;
        if (kind=="pumpkin") {
            foreach (var r in base.GetComponentsInChildren<UnityEngine.Renderer>()) if (r.name=="Bomb"||r.name=="Fuse"||r.name=="Fuse spark") Tint(r,Art.Orange,true);
            Art.Pumpkin(d,UnityEngine.Vector3.zero,0.78f); return;
        }
        if (kind=="wings") {
            foreach (var r in base.GetComponentsInChildren<UnityEngine.Renderer>()) if (r.name=="Left wing"||r.name=="Right wing"||r.name=="Wing tip") Tint(r,Art.Purple,true);
            // Wing size follows how far the pivot sits from centre. A pivot at x = -0.48 gives
            // scale 1.5 and side -1. The wings hang on the pivots, outside decoration, so they are
            // tracked in roots.
            foreach (UnityEngine.Transform pivot in base.GetComponentsInChildren<UnityEngine.Transform>()) if (pivot.name=="Left wing pivot"||pivot.name=="Right wing pivot") { var scale=UnityEngine.Mathf.Abs(pivot.localPosition.x)/0.32f; roots.Add(Art.Wing(pivot,pivot.name.StartsWith("Left")?-1:1,scale)); }
            return;
        }
        if (kind=="mailbox") {
            // These renderers are tinted but not hidden, so the building keeps its shape in
            // purple.
            foreach (var r in base.GetComponentsInChildren<UnityEngine.Renderer>()) if (r.name.Contains("wall")||r.name.Contains("roof")||r.name.Contains("door ramp")) Tint(r,Art.Purple);
            Art.Pumpkin(d,new UnityEngine.Vector3(-3.05f,0.55f,-3.7f),0.7f); Art.Gravestone(d,new UnityEngine.Vector3(3.05f,0.4f,-3.8f),1f); Art.Ghost(d,new UnityEngine.Vector3(0,4.65f,0),0.8f);
            // Turn each prop's front around by half a turn.
            foreach (UnityEngine.Transform child in d) child.localRotation=UnityEngine.Quaternion.Euler(0f,180f,0f)*child.localRotation;
        }
        else if (kind=="cauldron") {
            // The dispenser parts are hidden and replaced by a flattened dark sphere, a thin green
            // disc at its rim, and a CauldronMotion on the root.
            foreach (var r in base.GetComponentsInChildren<UnityEngine.Renderer>()) if (r.name=="Dispenser pedestal"||r.name=="Warning stripe"||r.name=="Glowing dispenser rim") Tint(r,Art.Dark,true);
            Art.Shape(d,UnityEngine.PrimitiveType.Sphere,"cauldron",new UnityEngine.Vector3(0,0.58f,0),new UnityEngine.Vector3(1.65f,0.76f,1.65f),Art.Dark);
            Art.Shape(d,UnityEngine.PrimitiveType.Cylinder,"potion surface",new UnityEngine.Vector3(0,0.96f,0),new UnityEngine.Vector3(1.35f,0.04f,1.35f),Art.Green);
            decoration.AddComponent<CauldronMotion>().Build();
        }
        else if (kind=="bridge") {
            foreach (var r in base.GetComponentsInChildren<UnityEngine.Renderer>()) if (r.name.Contains("rail")||r.name.Contains("girder")||r.name.Contains("housing")) Tint(r,new UnityEngine.Color(.25f,.18f,.13f));
            // made counts only matching rails, because && stops before made++ on other names. So
            // the first four rails get a pumpkin marker and the first two also get a gravestone. A
            // fifth rail tests 4<4 and is skipped.
            int made=0; foreach (UnityEngine.Transform rail in base.GetComponentsInChildren<UnityEngine.Transform>()) if (rail.name=="Drawbridge guardrail" && made++<4) {
                // Small cemetery cues placed beside the rail.
                Art.Pumpkin(Root(rail.parent,"cemetery rail marker",rail.localPosition+UnityEngine.Vector3.up*0.18f).transform,UnityEngine.Vector3.zero,0.4f);
                // The stone moves 0.25 toward the centre line and 0.6 along z, turned to face
                // inward. Mathf.Sign(0) is 1, so a rail at x = 0 counts as the positive side.
                if (made<=2) { float side=UnityEngine.Mathf.Sign(rail.localPosition.x); var stone=Root(rail.parent,"deck gravestone",new UnityEngine.Vector3(rail.localPosition.x-side*0.25f,0.25f,rail.localPosition.z+0.6f)); stone.transform.localRotation=UnityEngine.Quaternion.Euler(0,side>0?-90:90,0); Art.Gravestone(stone.transform,UnityEngine.Vector3.zero,0.45f); }
            }
        }
        else if (kind=="depot") {
            // Inactive texts are included. Only the depot's label is hidden; if it has no
            // renderer, Tint ignores it.
            foreach (var title in base.GetComponentsInChildren<TMPro.TMP_Text>(true))
                if (title.gameObject.name=="Depot label")
                    Tint(title.GetComponent<UnityEngine.Renderer>(),Art.Bone,true);
        }
        else if (kind=="cargo") {
            foreach (var r in base.GetComponentsInChildren<UnityEngine.Renderer>(true)) Tint(r,Art.Orange,true);
            // Keep the pumpkin at a clamped visual diameter whatever the parent's scale.
            float visualDiameter=UnityEngine.Mathf.Clamp(UnityEngine.Mathf.Abs(base.transform.lossyScale.x)*2.5f,1.8f,2.5f); var scale=base.transform.lossyScale;
            d.localScale=new UnityEngine.Vector3(visualDiameter/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.x)),visualDiameter/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.y)),visualDiameter/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.z)));
            Art.Pumpkin(d,UnityEngine.Vector3.zero,1,true);
        }
        else if (kind=="eye") {
            // Beam objects are read from each ray's rayHitObject, which may be a GameObject or a
            // Component.
            var rays=Integration.Field(source,"rays") as Obstacles.Ray[]; eyeObstacle=Integration.Field(source,"obstacle") as Obstacles.Obstacle;
            // Hide every mesh except the laser beams themselves.
            foreach (var r in base.GetComponentsInChildren<UnityEngine.Renderer>(true))
                if (r is UnityEngine.MeshRenderer||r is UnityEngine.SkinnedMeshRenderer) {
                    bool isBeam=false;
                    if (rays!=null) foreach (var ray in rays) {
                        var raw=Integration.Field(ray,"rayHitObject");
                        var beamTransform=raw is UnityEngine.GameObject beamObject?beamObject.transform:raw is UnityEngine.Component beamComponent?beamComponent.transform:null;
                        // A renderer counts as a beam if it sits on a beam transform or anywhere
                        // below one.
                        if (beamTransform && (r.transform==beamTransform || r.transform.IsChildOf(beamTransform))) isBeam=true;
                    }
                    if (!isBeam) Tint(r,Art.Bone,true);
                }
            BuildEye(d);
        }
        else if (kind=="mine") {
            mineObstacle=Integration.Field(source,"mine") as Obstacles.Obstacle;
            var renderers=base.GetComponentsInChildren<UnityEngine.Renderer>(true);
            // Tint's hiding is undone at once: enabled goes back to its recorded value, and the
            // mesh is hidden through forceRenderingOff instead, which LateUpdate reapplies for
            // mines.
            foreach (var r in renderers) if (r is UnityEngine.MeshRenderer||r is UnityEngine.SkinnedMeshRenderer) { var wasEnabled=r.enabled; Tint(r,Art.Orange,true); r.enabled=wasEnabled; r.forceRenderingOff=true; }
            // Counter the object's scale so the pumpkin keeps its own proportions.
            var scale=base.transform.lossyScale; d.localScale=new UnityEngine.Vector3(1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.x)),1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.y)),1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.z)));
            var pumpkin=Art.Pumpkin(d,UnityEngine.Vector3.up*0.38f,1.25f,true); UnityEngine.Renderer stem=null;
            // MineWarning is added only if the pumpkin has a renderer named "Halloween stem".
            foreach (var r in pumpkin.GetComponentsInChildren<UnityEngine.Renderer>()) if (r.name=="Halloween stem") { stem=r; break; }
            if (stem) decoration.AddComponent<MineWarning>().Init(renderers,stem);
        }
        else if (kind=="vortex") {
            float visualRadius=3;
            // The radius is at least 3, or larger if the widest horizontal world-bounds extent of
            // the object's own renderers is bigger.
            foreach (var r in base.GetComponentsInChildren<UnityEngine.Renderer>()) if (!r.GetComponent<OwnedArt>()) visualRadius=UnityEngine.Mathf.Max(visualRadius,UnityEngine.Mathf.Max(r.bounds.extents.x,r.bounds.extents.z));
            decoration.AddComponent<VortexGhosts>().Init(visualRadius);
        }
        else if (kind=="gate") {
            // Without an aperture collider no gate props are built, and the decoration root stays
            // empty.
            var aperture=Integration.Field(source,"aperture") as UnityEngine.BoxCollider;
            if (aperture) {
                var frame=source.transform;
                // Anchor on the visible gate meshes rather than the gameplay collider.
                var visible=VisibleGateBounds(frame,aperture);
                var c=visible.size;
                var scale=frame.lossyScale;
                // The size is measured in the frame's local space, so multiplying by the absolute
                // lossy scale turns it into world units.
                var worldSize=new UnityEngine.Vector3(c.x*UnityEngine.Mathf.Abs(scale.x),c.y*UnityEngine.Mathf.Abs(scale.y),c.z*UnityEngine.Mathf.Abs(scale.z));
                // The longer horizontal axis is taken as the gate's width. When that is z, the
                // props are turned 90 degrees.
                bool facesZ=worldSize.z>worldSize.x;
                // The root moves under the frame, so visible.center, which is in the frame's local
                // space, can be used directly as its position.
                d.SetParent(frame,false);
                d.localPosition=visible.center;
                // After the 90-degree turn the decoration's x runs along the frame's z, so the x
                // and z counter-scales swap.
                d.localScale=new UnityEngine.Vector3(1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(facesZ?scale.z:scale.x)),1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.y)),1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(facesZ?scale.x:scale.z)));
                d.rotation=frame.rotation*UnityEngine.Quaternion.Euler(0,facesZ?90:0,0);
                // Graves stand at the bottom of the gate, one beside each side.
                float side=(facesZ?worldSize.z:worldSize.x)*0.5f+0.40f; float floor=-worldSize.y*0.5f;
                foreach (float sideSign in new[]{-1f,1f}) {
                    var p=new UnityEngine.Vector3(sideSign*side,floor,0);
                    Art.Gravestone(d,p,1);
                    Art.Pumpkin(d,p+new UnityEngine.Vector3(0,0.23f,0.4f),0.5f);
                    // Four ribbons per side sit at offsets -0.27, -0.09, 0.09 and 0.27, each
                    // getting a different first Init argument (i*1.7 plus 2 or minus 2 for the
                    // side).
                    for (int i=0;i<4;i++) Art.Root(d,"malignant purple aura",p+new UnityEngine.Vector3((i-1.5f)*0.18f,0.05f,0)).AddComponent<SpectralRibbon>().Init(i*1.7f+sideSign*2,true);
                }
                // Ghost above the gate that rises away once the gate is spent.
                escape=Art.Ghost(d,new UnityEngine.Vector3(0,worldSize.y*.5f+0.8f,0),1.1f,true);
                // Syncs at once with a gate that is already spent, since AfterSpent only reports
                // later changes.
                SetSpent((bool)(Integration.Field(source,"isSpent")??false));
            }
        }
    }

    /// <summary>
    /// Builds the eye props under the given parent. Build and LateUpdate's rebuild both use it.
    /// </summary>
    private static void BuildEye(UnityEngine.Transform parent) {
        Art.Shape(parent,UnityEngine.PrimitiveType.Sphere,"eyeball",UnityEngine.Vector3.zero,UnityEngine.Vector3.one*1.2f,Art.Bone);
        Art.Shape(parent,UnityEngine.PrimitiveType.Sphere,"iris",new UnityEngine.Vector3(0,0,.56f),new UnityEngine.Vector3(.6f,.6f,.12f),Art.Green);
        Art.Shape(parent,UnityEngine.PrimitiveType.Sphere,"pupil",new UnityEngine.Vector3(0,0,.64f),new UnityEngine.Vector3(.19f,.44f,.07f),Art.Dark);
    }

    /// <summary>
    /// Returns a box in the frame's local space around every enabled, non-OwnedArt mesh below the
    /// frame, by moving each mesh's eight bounding-box corners into that space.
    /// </summary>
    private static UnityEngine.Bounds VisibleGateBounds(UnityEngine.Transform frame,UnityEngine.BoxCollider fallback) {
        UnityEngine.Bounds result=default; bool found=false;
        foreach (var filter in frame.GetComponentsInChildren<UnityEngine.MeshFilter>(true)) {
            var renderer=filter.GetComponent<UnityEngine.Renderer>();
            if (!filter.sharedMesh || !renderer || !renderer.enabled || filter.GetComponent<OwnedArt>()) continue;
            var local=filter.sharedMesh.bounds;
            for (int i=0;i<8;i++) {
                // The three low bits of i choose min or max on each axis; i = 5 (binary 101) is
                // +x, -y, +z.
                var corner=local.center+UnityEngine.Vector3.Scale(local.extents,new UnityEngine.Vector3((i&1)==0?-1:1,(i&2)==0?-1:1,(i&4)==0?-1:1));
                var p=frame.InverseTransformPoint(filter.transform.TransformPoint(corner));
                if (!found) { result=new UnityEngine.Bounds(p,UnityEngine.Vector3.zero); found=true; }
                else result.Encapsulate(p);
            }
        }
        if (found) return result;
        // No visible mesh: use the collider box instead.
        for (int i=0;i<8;i++) {
            var corner=fallback.center+UnityEngine.Vector3.Scale(fallback.size*.5f,new UnityEngine.Vector3((i&1)==0?-1:1,(i&2)==0?-1:1,(i&4)==0?-1:1));
            var p=frame.InverseTransformPoint(fallback.transform.TransformPoint(corner));
            if (i==0) result=new UnityEngine.Bounds(p,UnityEngine.Vector3.zero); else result.Encapsulate(p);
        }
        return result;
    }

    /// <summary>
    /// Only the first switch to spent records the time and detaches the ghost. It keeps its world
    /// pose and joins roots, so it stays visible while decoration is hidden, and OnDestroy still
    /// removes it.
    /// </summary>
    internal void SetSpent(bool value) { if (value && !spent) { escapedAt=UnityEngine.Time.unscaledTime; if (escape) { escape.transform.SetParent(base.transform,true); roots.Add(escape); } } spent=value; if (decoration) decoration.SetActive(!value); }

    private void LateUpdate() {
        // Turning cosmetics off destroys the skin, and OnDestroy restores the object's appearance.
        if (!Plugin.Instance||!Plugin.Instance.Cosmetics) { UnityEngine.Object.Destroy(this); return; }
        // These kinds hide their renderers again each frame. Mines use forceRenderingOff so that
        // their enabled state is left as it is.
        if (kind=="eye"||kind=="cargo"||kind=="depot"||kind=="mine"||kind=="pumpkin"||kind=="cauldron") foreach (var o in originals) if (o.hidden && o.renderer) { if(kind=="mine") o.renderer.forceRenderingOff=true; else o.renderer.enabled=false; }
        if (decoration) {
            // Keep these decorations turned toward the viewer.
            if (kind=="cargo" || (kind=="pumpkin" && base.gameObject.name=="Holographic pickup bomb"))
                Art.FaceViewer(decoration.transform,base.transform.up);
        }
        // Keep counter-scaling the mine decoration as the object's scale changes.
        if (kind=="mine" && decoration) { if (mineObstacle) decoration.SetActive(!mineObstacle.Destroyed); Art.FaceViewer(decoration.transform,base.transform.up); var scale=base.transform.lossyScale; decoration.transform.localScale=new UnityEngine.Vector3(1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.x)),1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.y)),1/UnityEngine.Mathf.Max(.001f,UnityEngine.Mathf.Abs(scale.z))); }
        // If the eye decoration has been destroyed while its obstacle still exists, it is rebuilt.
        if (kind=="eye" && !decoration && eyeObstacle && !eyeObstacle.Destroyed) { decoration=Root(base.transform,"eye decoration",UnityEngine.Vector3.zero); BuildEye(decoration.transform); }
        if (kind=="eye" && decoration && eyeObstacle) {
            // Attach the eye to the car of the player who owns the laser.
            int playerIndex=eyeObstacle.playerInfosIndex.Value;
            // The cached car is searched for again only when it is gone or belongs to a different
            // player index.
            if (!eyeCar || !eyeCar.player || eyeCar.player.playerIndex.Value!=playerIndex) { eyeCar=null; if (Game.GameManager.instance && Game.GameManager.Players!=null) foreach (var p in Game.GameManager.Players) if (p && p.playerIndex.Value==playerIndex) { eyeCar=p.controller; break; } }
            if (eyeCar && eyeCar.car) {
                var car=eyeCar.car;
                if (decoration.transform.parent!=car) decoration.transform.SetParent(car,false);
                // Place the eye above and in front of the sphere, and counter
                // the car's scale on all three axes.
                var worldTarget=car.up*(eyeCar.SphereRadius*1.3f)+car.forward*((eyeCar.SphereRadius+0.5f)-0.675f);
                decoration.transform.localPosition=car.InverseTransformVector(worldTarget);
                decoration.transform.localRotation=UnityEngine.Quaternion.identity;
                // SafeScale keeps the sign, so a mirrored car axis gives a mirrored counter-scale.
                var scale=car.lossyScale; decoration.transform.localScale=new UnityEngine.Vector3(1/SafeScale(scale.x),1/SafeScale(scale.y),1/SafeScale(scale.z));
                // The eye shows only while the obstacle exists and its player is alive and still
                // racing.
                decoration.SetActive(!eyeObstacle.Destroyed && eyeCar.player && !eyeCar.player.isDead.Value && !eyeCar.player.finishedRace.Value);
            } else decoration.SetActive(false);
        }
        // Unscaled time keeps the ghost moving when the time scale changes. It rises 1.3 units a
        // second and is destroyed after 2.5 s, about 3.25 units up.
        if (spent && escape) { escape.transform.position+=UnityEngine.Vector3.up*UnityEngine.Time.unscaledDeltaTime*1.3f; if (UnityEngine.Time.unscaledTime-escapedAt>2.5f) { UnityEngine.Object.Destroy(escape); escape=null; } }
    }

    /// <summary>
    /// Magnitudes below 0.001 become ±0.001 with the same sign, and 0 becomes 0.001, so 1/value
    /// stays finite.
    /// </summary>
    private static float SafeScale(float value) => Mathf.Abs(value)<0.001f ? (value<0?-0.001f:0.001f) : value;

    private void OnDestroy() {
        // Restores each recorded renderer's materials, enabled flag and forceRenderingOff, then
        // destroys the props and the materials this skin created.
        foreach (var o in originals) if (o.renderer) { o.renderer.sharedMaterials=o.materials; o.renderer.enabled=o.enabled; o.renderer.forceRenderingOff=o.forceOff; }
        foreach (var g in roots) if(g)UnityEngine.Object.Destroy(g);
        foreach (var m in allocated) if(m)UnityEngine.Object.Destroy(m);
    }
}
