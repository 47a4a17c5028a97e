/*
 * Holds serializable data shapes for candy effects, bucket refill times and candy packets, plus
 * two animated decorations. SpectralRibbon keeps a 16-segment strip mesh and rewrites its vertices
 * in every LateUpdate into either a waving tail or a rising aura. VortexGhosts spawns seven ghosts
 * through Art.Ghost and moves them in a level swirl around its parent that ignores the parent's
 * scale, turning each ghost toward the main camera when one exists.
 */
using System;
using UnityEngine;

namespace CyvoLio.Halloween
{
    [Serializable] public sealed class CandyEffect { public int player,kind,life; public double until; }
    [Serializable] public sealed class BucketState { public ulong id; public double until; }
    [Serializable] public sealed class CandyPacket
    {
        public string kind,version,session; public int sequence,epoch,player,life;
        public bool enabled,racing; public CandyEffect[] effects; public BucketState[] buckets;
    }

    public sealed class SpectralRibbon : MonoBehaviour
    {
        Mesh mesh; Vector3[] vertices; float phase; bool aura;
        internal void Init(float offset,bool purple)
        {
            phase=offset; aura=purple; var root=Art.Root(transform,"flowing spectral ribbon",Vector3.zero);
            // Seventeen cross-sections of two vertices each make 34 vertices.
            mesh=new Mesh{name="Halloween wispy ribbon"}; vertices=new Vector3[34];
            int[] triangles=new int[16*12]; int t=0;
            // Each segment emits four triangles, two per face with opposite winding, so the strip
            // is visible from both sides.
            for (int i=0;i<16;i++) { int a=i*2,b=a+1,c=a+2,d=a+3; foreach(int v in new[]{a,b,c,b,d,c,c,b,a,c,d,b}) triangles[t++]=v; }
            mesh.vertices=vertices; mesh.triangles=triangles; root.AddComponent<MeshFilter>().sharedMesh=mesh;
            var m=Art.Material(purple?new Color(.55f,.1f,.9f,.17f):new Color(.65f,.84f,1,.13f));
            root.AddComponent<MeshRenderer>().sharedMaterial=m;
            // The mesh and material are added to the lists of the OwnedArt component on the root.
            var artwork=root.GetComponent<OwnedArt>(); artwork.meshes.Add(mesh); artwork.materials.Add(m);
        }
        void LateUpdate()
        {
            if (!mesh) return; float t=Time.time;
            for (int i=0;i<=16;i++)
            {
                // f runs from 0 to 1 along the strip. The aura climbs 2.6 units while its sway
                // widens, and the tail hangs from −.05 to −1.7 with more sway toward its tip.
                float f=i/16f; Vector3 c=aura?new Vector3(Mathf.Sin(t*.9f+f*5+phase)*(.28f+f*.5f),f*2.6f,Mathf.Cos(t*.7f+f*6+phase)*(.25f+f*.45f)):new Vector3(Mathf.Sin(t*2.1f+f*5+phase)*f*.48f,-.05f-f*1.65f,Mathf.Cos(t*1.7f+f*4+phase)*f*.33f);
                // The half-width tapers to zero at the tip. The aura is also multiplied by
                // sin(πf), so its width is zero at the base too.
                float w=(aura?.24f:.29f)*(1-f)*(aura?Mathf.Sin(Mathf.PI*f):1);
                vertices[i*2]=c+Vector3.right*w; vertices[i*2+1]=c-Vector3.right*w;
            }
            // Bounds are recomputed because the vertices move, which keeps culling correct.
            mesh.vertices=vertices; mesh.RecalculateBounds();
        }
    }

    public sealed class VortexGhosts : MonoBehaviour
    {
        readonly Transform[] ghosts=new Transform[7]; float radius,size;
        internal void Init(float nativeRadius)
        {
            // Example: a native radius of 10 keeps radius 10 and gives size 2.4. A native radius
            // of 2 is raised to 3, and its size of .72 is raised to 1.2.
            radius=Mathf.Clamp(nativeRadius,3f,14f); size=Mathf.Clamp(radius*.24f,1.2f,3.2f);
            for (int i=0;i<ghosts.Length;i++) ghosts[i]=Art.Ghost(transform,Vector3.zero,size,true).transform;
        }
        void LateUpdate()
        {
            Transform p=transform.parent; if (!p) return;
            // Undoing the parent's world scale and rotation keeps the swirl round and level, and
            // the same size however the parent is scaled or turned.
            Vector3 s=p.lossyScale; transform.localScale=new Vector3(1/Nonzero(s.x),1/Nonzero(s.y),1/Nonzero(s.z));
            transform.rotation=Quaternion.identity;
            float t=Time.time;
            for (int i=0;i<ghosts.Length;i++)
            {
                float a=i*2.39996f;
                // Even-indexed ghosts orbit one way and odd-indexed ghosts the other, with a sine
                // wobble on the angle.
                float angle=t*(i%2==0?.7f:-.55f)+a+Mathf.Sin(t*.83f+a)*.75f;
                // The orbit radius moves between about .32 and .98 of radius.
                float r=radius*(.65f+.23f*Mathf.Sin(t*.77f+a)+.1f*Mathf.Sin(t*1.61f+i));
                Vector3 next=new Vector3(Mathf.Cos(angle)*r,size*(.65f+.65f*Mathf.Sin(t*(.9f+i*.07f)+a)),Mathf.Sin(angle)*r);
                Transform g=ghosts[i]; Vector3 previous=g.localPosition; g.localPosition=next;
                Vector3 heading=next-previous;
                // When a main camera exists, the ghost faces it instead of its direction of
                // travel.
                if (Camera.main) heading=Camera.main.transform.position-g.position;
                heading.y=0;
                if (heading.sqrMagnitude>.001f)
                    g.rotation=Quaternion.LookRotation(heading,Vector3.up);
                // Without a heading, keep the last facing but drop last frame's roll, so the roll
                // can't build up.
                else g.rotation=Quaternion.LookRotation(g.forward,Vector3.up);
                // Barrel roll only around its local nose/tail axis.
                g.localRotation*=Quaternion.Euler(0,0,Mathf.Sin(t*1.5f+a)*18);
            }
        }

        static float Nonzero(float f)
        {
            // Keeps tiny scale components from producing huge or infinite inverses; near-zero
            // values of either sign become +.001.
            return Mathf.Abs(f)<.001f ? .001f : f;
        }
    }
}
