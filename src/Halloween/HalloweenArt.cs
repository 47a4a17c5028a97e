/*
 * Art builds Halloween decorations from Unity primitives, generated meshes and procedurally
 * painted textures. Shape creates a primitive, strips its collider and gives it a material of its
 * own. Root creates an empty parent, and the composite builders stack shapes under one scaled
 * root. Each object carries OwnedArt, which destroys the materials and meshes registered with it
 * when the object is destroyed. Textures are instead cached by kind in a static dictionary until
 * Dispose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyvoLio.Halloween
{
    internal static class Art
    {
        internal static readonly Color Orange = new Color(.93f, .34f, .04f), Purple = new Color(.32f, .12f, .43f),
            Dark = new Color(.06f, .045f, .085f), Green = new Color(.36f, .77f, .31f), Bone = new Color(.86f, .87f, .77f);
        /// <summary>
        /// Entries are freed only by Dispose, not by OwnedArt.
        /// </summary>
        static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        internal static Material Material(Color c)
        {
            // Tries URP Unlit, then built-in Unlit/Color, then Standard.
            var shader = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Color") ?? Shader.Find("Standard");
            var mat = new Material(shader);
            // Both colour names are set so the colour applies whichever shader was found.
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", c);
            // Any alpha below 0.999 switches to alpha blending. _Surface 1 is URP's transparent
            // surface, and _Mode 3 is Standard's transparent mode.
            if (c.a < 0.999f)
            {
                if (mat.HasProperty("_Surface")) mat.SetFloat("_Surface", 1);
                if (mat.HasProperty("_Mode")) mat.SetFloat("_Mode", 3);
                mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                // Depth writes are off so translucent pieces do not hide what lies behind them.
                mat.SetInt("_ZWrite", 0);
                mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.EnableKeyword("_ALPHABLEND_ON");
                // Unity's Transparent queue is drawn after opaque geometry.
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            }
            // Each call makes a new Material, and the caller must see that it is destroyed, as
            // Shape does through OwnedArt.
            return mat;
        }

        internal static void FaceViewer(Transform visual, Vector3 up)
        {
            // Does nothing for a destroyed visual or when there is no main camera.
            if (!visual || !Camera.main) return;
            up = up.normalized;
            var toward = Camera.main.transform.position - visual.position;
            // Removes the part of the direction along up, so the visual only turns about that
            // axis. With up as Y, the camera's height is ignored.
            toward -= up * Vector3.Dot(toward, up);
            // When the camera sits on the up axis through the visual, the direction is nearly zero
            // and LookRotation has no defined answer, so the rotation is left as it was.
            if (toward.sqrMagnitude > .0001f) visual.rotation = Quaternion.LookRotation(toward, up);
        }

        internal static GameObject Root(Transform p, string n, Vector3 pos)
        {
            // Root adds an OwnedArt with empty lists, which Wing later fills.
            var go = new GameObject("Halloween " + n); go.transform.SetParent(p, false); go.transform.localPosition = pos; go.AddComponent<OwnedArt>(); return go;
        }

        internal static GameObject Shape(Transform p, PrimitiveType type, string n, Vector3 pos, Vector3 size, Color color)
        {
            var go = GameObject.CreatePrimitive(type); go.name = "Halloween " + n; go.transform.SetParent(p, false); go.transform.localPosition = pos; go.transform.localScale = size;
            // Destroy is deferred to the end of the frame, so the collider is disabled first to
            // keep it out of physics until then.
            var col = go.GetComponent<Collider>(); if (col) { col.enabled = false; Object.Destroy(col); }
            // The material is assigned as sharedMaterial, so no per-renderer copy is made, and it
            // is registered below so OwnedArt destroys it.
            var material = Material(color); go.GetComponent<Renderer>().sharedMaterial = material;
            var owner = go.AddComponent<OwnedArt>(); owner.materials.Add(material); return go;
        }

        internal static GameObject Pumpkin(Transform p, Vector3 pos, float size, bool glowing = false)
        {
            var root = Root(p, "pumpkin", pos); root.transform.localScale = Vector3.one * size;
            // Seven lobes sit on a 0.19 ring in alternating colours. Since 7 is odd, lobes 6 and 0
            // are both Orange and adjacent.
            for (int i=0;i<7;i++) { float a = i * Mathf.PI * 2 / 7; Shape(root.transform, PrimitiveType.Sphere, "pumpkin lobe", new Vector3(Mathf.Sin(a) * .19f, 0, Mathf.Cos(a) * .19f), new Vector3(.65f,.75f,.65f), i%2==0?Orange:new Color(.78f,.23f,.025f)); }
            Shape(root.transform, PrimitiveType.Cylinder, "stem", new Vector3(0,.43f,0), new Vector3(.12f,.17f,.12f), new Color(.25f,.3f,.08f)).transform.localRotation = Quaternion.Euler(0,0,-16);
            Shape(root.transform, PrimitiveType.Cube, "left eye", new Vector3(-.17f,.1f,.47f), new Vector3(.15f,.13f,.03f), Dark).transform.localRotation=Quaternion.Euler(0,0,-18);
            Shape(root.transform, PrimitiveType.Cube, "right eye", new Vector3(.17f,.1f,.47f), new Vector3(.15f,.13f,.03f), Dark).transform.localRotation=Quaternion.Euler(0,0,18);
            Shape(root.transform, PrimitiveType.Cube, "grin", new Vector3(0,-.15f,.48f), new Vector3(.37f,.09f,.03f), Dark);
            Shape(root.transform, PrimitiveType.Cube, "tooth", new Vector3(.07f,-.12f,.5f), new Vector3(.07f,.06f,.03f), Orange);
            if(glowing)
            {
                // The renderer array is taken before the loop, so aura spheres added inside it,
                // even those named "eye glow", are not revisited. Only the eyes and the grin match
                // the names checked.
                foreach(var r in root.GetComponentsInChildren<Renderer>())
                    if(r.name.Contains("eye") || r.name.Contains("grin"))
                    {
                        // Each shape has its own material, so recolouring it leaves other pumpkins
                        // untouched.
                        var material = r.sharedMaterial;
                        var glow = new Color(1f,.68f,.08f);
                        if(material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", glow);
                        if(material.HasProperty("_Color")) material.SetColor("_Color", glow);
                        if(material.HasProperty("_EmissionColor")) { material.SetColor("_EmissionColor", glow * 2.5f); material.EnableKeyword("_EMISSION"); }
                        // The aura sits 0.018 in front at 1.65 times the feature's size. Its alpha
                        // of 0.15 takes the transparent path in Material.
                        var aura = Shape(root.transform, PrimitiveType.Sphere, "steady eye glow", r.transform.localPosition + Vector3.forward * .018f, r.transform.localScale * 1.65f, new Color(1f,.48f,.015f,.15f));
                        aura.transform.localRotation = r.transform.localRotation;
                    }
            }
            return root;
        }

        internal static GameObject Ghost(Transform p, Vector3 pos, float size, bool spectral = false)
        {
            var root = Root(p, "ghost", pos); root.transform.localScale = Vector3.one * size;
            // The spectral alpha of 0.42 makes every ghost part translucent.
            var col = spectral ? new Color(.74f,.9f,1,.42f) : Bone;
            Shape(root.transform, PrimitiveType.Sphere, "head", new Vector3(0,.2f,0), new Vector3(.65f,.8f,.5f), col);
            for (int i=0;i<3;i++) Shape(root.transform, PrimitiveType.Sphere, "sheet tail", new Vector3((i-1)*.2f,-.15f,0), new Vector3(.25f,.48f,.4f), col);
            foreach(float x in new[]{-.12f,.12f}) Shape(root.transform, PrimitiveType.Sphere, "eye", new Vector3(x,.25f,.235f), new Vector3(.09f,.13f,.05f), Dark);
            if (spectral) root.AddComponent<SpectralRibbon>().Init(0, false);
            return root;
        }

        internal static void Gravestone(Transform p, Vector3 pos, float size)
        {
            var root = Root(p, "crooked gravestone", pos); root.transform.localScale = Vector3.one * size; root.transform.localRotation = Quaternion.Euler(0,0,8);
            Shape(root.transform, PrimitiveType.Cube, "stone", new Vector3(0,.5f,0), new Vector3(.65f,1,.18f), new Color(.24f,.27f,.31f));
            Shape(root.transform, PrimitiveType.Sphere, "stone arch", new Vector3(0,1,0), new Vector3(.65f,.5f,.18f), new Color(.24f,.27f,.31f));
            Shape(root.transform, PrimitiveType.Cube, "cross vertical", new Vector3(0,.7f,.1f), new Vector3(.08f,.4f,.025f), Bone);
            Shape(root.transform, PrimitiveType.Cube, "cross horizontal", new Vector3(0,.77f,.1f), new Vector3(.28f,.08f,.025f), Bone);
        }

        internal static GameObject Wing(Transform p, float side, float span)
        {
            var root = Root(p, "bat wing", Vector3.zero);
            // side should be ±1 to mirror the eight-point outline in X, and vertex 0 is the hub of
            // a triangle fan.
            var vertices=new Vector3[]{Vector3.zero,new Vector3(side*span*.35f,0,span*.5f),new Vector3(side*span*1.2f,0,span*.25f),
                new Vector3(side*span*.92f,0,0),new Vector3(side*span*.82f,0,-span*.22f),new Vector3(side*span*.61f,0,-span*.08f),
                new Vector3(side*span*.4f,0,-span*.4f),new Vector3(side*span*.22f,0,-span*.16f)};
            // Each fan triangle is added in both windings, giving 12 triangles, so the membrane
            // shows from both sides despite back-face culling.
            var tris=new List<int>(); for(int i=1;i<vertices.Length-1;i++){tris.Add(0);tris.Add(i);tris.Add(i+1);tris.Add(0);tris.Add(i+1);tris.Add(i);}
            var mesh=new Mesh(); mesh.name="Halloween bat membrane"; mesh.vertices=vertices; mesh.triangles=tris.ToArray(); mesh.RecalculateNormals();
            root.AddComponent<MeshFilter>().sharedMesh=mesh; var material=Material(Purple); root.AddComponent<MeshRenderer>().sharedMaterial=material;
            // Registers the mesh and material with the OwnedArt that Root added.
            var owner=root.GetComponent<OwnedArt>(); owner.meshes.Add(mesh); owner.materials.Add(material); return root;
        }

        internal static Texture2D Icon() { return Texture("card"); }

        internal static Texture2D Texture(string kind)
        {
            Texture2D cached;
            // The extra check rebuilds a texture whose cached instance has been destroyed.
            if (textures.TryGetValue(kind, out cached) && cached) return cached;
            var tex = new Texture2D(128,128,TextureFormat.RGBA32,false); tex.name="Halloween original "+kind;
            var pixels=new Color[128*128];
            for(int z=0;z<128;z++) for(int x=0;x<128;x++)
            {
                // u and v map pixels to [-1,1) centred on 64. Because z is the row index and
                // SetPixels row 0 is the bottom, v grows upward.
                float u=(x-64)/64f,v=(z-64)/64f; var p=Color.clear;
                if(kind=="bat") { float au=Mathf.Abs(u); if(au<.13f&&v>-.3f&&v<.35f || au>.1f&&au<.95f&&v<.45f-au*.28f&&v>-.2f+.17f*Mathf.Cos(au*18)) p=Dark; }
                else if(kind=="ghost") { if(u*u/.36f+Mathf.Pow(v-.25f,2)/.3f<1 || Mathf.Abs(u)<.6f&&v<.25f&&v>-.63f+.1f*Mathf.Cos(u*18)) p=Bone; if(Mathf.Pow(Mathf.Abs(u)-.23f,2)+Mathf.Pow(v-.23f,2)<.014f) p=Dark; }
                else if(kind=="leaf") { if(u*u/.16f+v*v/.65f<1) p=new Color(.7f,.26f,.055f); }
                else { if(kind=="card") p=new Color(.12f,.065f,.18f); if(u*u/.7f+v*v/.45f<1) p=Orange; if(Mathf.Abs(u)<.09f&&v>.55f&&v<.82f) p=Green; if(Mathf.Abs(u)>.12f&&Mathf.Abs(u)<.44f&&v>.05f&&v<.28f-Mathf.Abs(u)*.14f) p=Dark; if(v<-.18f&&v>-.37f&&Mathf.Abs(u)<.48f) p=Dark; if(Mathf.Abs(u-.12f)<.06f&&v<-.16f&&v>-.27f) p=Orange; }
                pixels[z*128+x]=p;
            }
            // Apply uploads the painted pixels before the texture is cached.
            tex.SetPixels(pixels); tex.Apply(); textures[kind]=tex; return tex;
        }

        internal static void Dispose()
        {
            foreach(var t in textures.Values) if(t) Object.Destroy(t);
            textures.Clear();
        }
    }

    public sealed class OwnedArt : MonoBehaviour
    {
        /// <summary>
        /// Art fills these lists, and OnDestroy destroys each entry that is still alive.
        /// </summary>
        internal readonly List<Material> materials = new List<Material>();
        internal readonly List<Mesh> meshes = new List<Mesh>();
        private void OnDestroy()
        {
            foreach(var m in materials) if(m) Object.Destroy(m);
            foreach(var m in meshes) if(m) Object.Destroy(m);
        }
    }
}
