/*
 * CauldronMotion builds a cauldron scene from child primitives in Build and stores the bubble,
 * flame and ghost transforms in fixed arrays. LateUpdate then moves them every frame from
 * Time.time alone, so Build must run before the first LateUpdate, which reads every array slot.
 * CandyRules holds stateless helpers for roll outcomes, effect duration, collection gating, sticky
 * decay and snapshot acceptance.
 */
using System;
using UnityEngine;

namespace CyvoLio.Halloween
{
    public sealed class CauldronMotion : MonoBehaviour
    {
        readonly Transform[] bubbles = new Transform[11];
        readonly Transform[] flames = new Transform[7];
        readonly Transform[] ghosts = new Transform[3];
        /// <summary>
        /// Keeps each bubble's base size so the pulse in LateUpdate scales from it instead of
        /// compounding frame after frame.
        /// </summary>
        readonly float[] bubbleSizes = new float[11];

        internal void Build()
        {
            for(int i=0;i<bubbles.Length;i++)
            {
                // Sizes cycle in five steps: i=0 gives 0.1, i=4 gives 0.28, and i=5 returns to
                // 0.1.
                float size=.1f+(i%5)*.045f; bubbleSizes[i]=size;
                bubbles[i]=Art.Shape(transform,PrimitiveType.Sphere,"bobbing potion bubble",Vector3.zero,Vector3.one*size,i%2==0?Art.Green:new Color(.57f,.94f,.15f,.75f)).transform;
            }
            // The four logs sit at the corners (±0.65, ±0.62), and i<2 gives the negative z. Each
            // is rotated 90° about X to lie flat, with yaw stepping 45°.
            for(int i=0;i<4;i++) Art.Shape(transform,PrimitiveType.Cylinder,"firewood log",new Vector3(i%2==0?-.65f:.65f,.04f,i<2?-.62f:.62f),new Vector3(.21f,.72f,.21f),new Color(.29f,.14f,.065f)).transform.localRotation=Quaternion.Euler(90,i*45,0);
            for(int i=0;i<flames.Length;i++) flames[i]=Art.Shape(transform,PrimitiveType.Sphere,"gentle fake flame",Vector3.zero,new Vector3(.16f,.3f,.16f),i%2==0?new Color(1,.25f,.015f,.58f):new Color(1,.68f,.08f,.55f)).transform;
            for(int i=0;i<4;i++)
            {
                // The four auras sit a quarter turn apart on a 0.56 ring, and each gets a
                // different first Init argument.
                float a=i*Mathf.PI/2; var p=Art.Root(transform,"wafting cauldron aura",new Vector3(Mathf.Cos(a)*.56f,.65f,Mathf.Sin(a)*.56f));
                p.transform.localScale=new Vector3(.65f,.55f,.65f); p.AddComponent<SpectralRibbon>().Init(i*1.7f,true);
            }
            for(int i=0;i<ghosts.Length;i++) ghosts[i]=Art.Ghost(transform,Vector3.zero,.36f,true).transform;
        }
        void LateUpdate()
        {
            float t=Time.time;
            for(int i=0;i<bubbles.Length;i++)
            {
                // A phase step of about 2.4 radians (the golden angle) spreads the bubbles around
                // the ring. Radius cycles through 0.12, 0.24, 0.36 and 0.48.
                float phase=i*2.39996f,angle=phase+t*(.13f+i*.015f),radius=.12f+(i%4)*.12f;
                // Height stays between 1 and 1.3, because 1+sin lies in [0,2] and is multiplied by
                // 0.15.
                bubbles[i].localPosition=new Vector3(Mathf.Cos(angle)*radius,1+.15f*(1+Mathf.Sin(t*(1.1f+i*.12f)+phase)),Mathf.Sin(angle)*radius);
                bubbles[i].localScale=Vector3.one*bubbleSizes[i]*(1+Mathf.Sin(t*.8f+phase)*.12f);
            }
            for(int i=0;i<flames.Length;i++)
            {
                // With 7 flames, each step is about 51.4° around a 0.5 ring.
                float a=i*Mathf.PI*2/flames.Length;
                flames[i].localPosition=new Vector3(Mathf.Cos(a)*.5f,.16f,Mathf.Sin(a)*.5f);
                flames[i].localScale=new Vector3(.19f,.24f+.12f*(1+Mathf.Sin(t*1.6f+i)),.19f);
                flames[i].localRotation=Quaternion.Euler(Mathf.Sin(t+i)*12,0,Mathf.Cos(t*.8f+i)*15);
            }
            for(int i=0;i<ghosts.Length;i++)
            {
                // Ghosts start 120° apart, and each orbits at its own speed, so their spacing
                // drifts.
                float angle=t*(.5f+i*.12f)+i*Mathf.PI*2/ghosts.Length;
                ghosts[i].localPosition=new Vector3(Mathf.Cos(angle)*1.12f,1.05f+Mathf.Sin(t*1.3f+i)*.28f,Mathf.Sin(angle)*1.12f);
                // A yaw of 90° minus the angle points local forward to (cos a, 0, sin a), so each
                // ghost faces outward from the centre.
                ghosts[i].localRotation=Quaternion.Euler(0,-angle*Mathf.Rad2Deg+90,Mathf.Sin(t+i)*12);
            }
        }
    }

    internal static class CandyRules
    {
        internal const float BoostAcceleration = 18f, BoostSpeedLimit = 60f, BoostKick = 8f;

        internal static int Outcome(int roll, int chance, int trick)
        {
            // roll must lie in 0..99. chance is clamped to 0..100 first, so 100 always gives 0.
            // With chance 30, roll 29 gives 0 and roll 30 gives 1 plus trick's parity.
            if(roll<0 || roll>99) throw new ArgumentOutOfRangeException("roll");
            return roll<Math.Max(0,Math.Min(100,chance)) ? 0 : 1+(trick%2);
        }

        /// <summary>
        /// Sticky lasts 4 and every other kind lasts 5.
        /// </summary>
        internal static double Duration(int kind) { return kind==(int)Candy.Kind.Sticky ? 4 : 5; }

        internal static bool CanCollect(bool placed, bool hit, bool alreadyTouching, double ready, double now)
        {
            // Collection is allowed from the exact moment now equals ready.
            return placed && hit && !alreadyTouching && ready<=now;
        }

        /// <summary>
        /// Negative delta is clamped, so the factor never exceeds 1. For example, delta 1 gives
        /// about 0.223.
        /// </summary>
        internal static float StickyRetain(float delta) { return (float)Math.Exp(-1.5*Math.Max(0,delta)); }

        internal static bool AcceptSnapshot(bool fromServer,string expectedSession,string receivedSession,int previous,int sequence)
        {
            // A new session is accepted whatever its sequence. The same session needs a strictly
            // higher sequence, so repeats are dropped.
            return fromServer && !string.IsNullOrEmpty(receivedSession) && (expectedSession!=receivedSession || sequence>previous);
        }

    }
}
