/*
 * Draws Halloween pictures in the screen margins while the game is in its menu, and can play a
 * quiet synthesized loop there. Update polls Plugin.Instance's settings every frame. It builds the
 * overlay canvas when first needed, shows or hides it, and repositions every picture from the
 * screen size and unscaled time. It also adds or removes an AudioSource for the loop. The clip is
 * generated once, on the first menu frame that wants music, through reflected AudioClip methods,
 * and OnDestroy releases the source, clip and canvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CyvoLio.Halloween
{
    public sealed class MenuFlair : MonoBehaviour
    {
        /// <summary>
        /// Slots by index: 0–1 pumpkins, 2–4 bats, 5–6 ghosts and 7–18 leaves. The Place calls in
        /// Update rely on this layout.
        /// </summary>
        readonly RawImage[] pictures = new RawImage[19];
        AudioSource ambience; AudioClip clip; bool attempted; GameObject canvas;
        void Build()
        {
            canvas = UI.Canvas("Halloween menu edges", 29990, false);
            for (int i = 0; i < pictures.Length; i++)
                pictures[i] = UI.Picture(canvas.transform, "Halloween decoration", i < 2 ? "pumpkin" : i < 5 ? "bat" : i < 7 ? "ghost" : "leaf");
        }

        void LoadAmbience()
        {
            // Set first so that a failed attempt is not retried every frame.
            attempted = true;
            try
            {
                // Twelve seconds of mono audio at 22050 Hz gives 264600 samples.
                float[] samples = new float[22050*12];
                for (int i=0;i<samples.Length;i++)
                {
                    // The swell gain moves between .3 and .8 over exactly one 12 s cycle, so the
                    // peak is about .8 × (.17 + .07 + .035) ≈ .22.
                    double t=i/22050.0, swell=.55+.25*Math.Sin(Math.PI*2*t/12);
                    samples[i]=(float)(swell*(.17*Math.Sin(Math.PI*2*110*t)+
                        .07*Math.Sin(Math.PI*2*146.83*t)+
                        .035*Math.Sin(Math.PI*2*220*t)));
                }
                System.Reflection.BindingFlags flags=System.Reflection.BindingFlags.Static|
                    System.Reflection.BindingFlags.Public|
                    System.Reflection.BindingFlags.NonPublic|
                    System.Reflection.BindingFlags.Instance;
                // All three members are looked up by name, non-public ones included. If any is
                // absent, the throw reaches the catch below, which logs a warning and leaves clip
                // null, so Update never adds a source.
                var construct=typeof(AudioClip).GetMethod("Construct_Internal",flags);
                var create=typeof(AudioClip).GetMethod("CreateUserSound",flags);
                var set=typeof(AudioClip).GetMethod("SetData",flags,null,
                    new[]{typeof(AudioClip),typeof(float[]),typeof(int),typeof(int)},null);
                if (construct==null||create==null||set==null)
                    throw new InvalidOperationException("Install the included Halloween AudioBootstrap DLL under BepInEx/patchers and restart for optional ambience.");
                clip=(AudioClip)construct.Invoke(null,null);
                create.Invoke(clip,new object[]{"Halloween original soft ambience",samples.Length,1,22050,false});
                if (!(bool)set.Invoke(null,new object[]{clip,samples,samples.Length,0}))
                    throw new InvalidOperationException("Ambience upload failed.");
            }
            catch(Exception e){ if(clip)Destroy(clip); clip=null; Debug.LogWarning("Halloween optional ambience: "+e.Message); }
        }

        void Update()
        {
            Plugin p = Plugin.Instance; if (!p) return;
            bool active = p.Enabled.Value && p.MenuDecorations.Value && p.IsMenu;
            // The canvas is built lazily the first time decorations are wanted and is only toggled
            // afterwards.
            if (active && !canvas) Build(); if (canvas) canvas.SetActive(active);
            bool listen = p.Enabled.Value && p.Music.Value && p.IsMenu;
            if (listen && !attempted) LoadAmbience();
            if (listen && clip && !ambience)
            {
                ambience = gameObject.AddComponent<AudioSource>();
                ambience.clip=clip; ambience.loop=true; ambience.volume=.08f; ambience.spatialBlend=0;
                ambience.Play();
            }
            // Leaving the menu or turning music off stops and removes the source, but the clip is
            // kept for later.
            if (ambience && !listen) { ambience.Stop(); Destroy(ambience); ambience=null; }
            if (!active) return;
            // Scale follows a 900-pixel reference height: 1080 gives 1.2, while 450 would give .5
            // and is clamped to .6.
            float s=Mathf.Clamp(Screen.height/900f,.6f,1.8f), t=Time.unscaledTime;
            Place(0,14,Screen.height-100*s,86*s,86*s,.82f);
            Place(1,Screen.width-104*s,Screen.height-91*s,72*s,72*s,.82f);
            // Bats: i=0 sits at 28s, i=1 near the right edge and i=2 at 158s, each bobbing ±9s
            // near the top.
            for (int i=0;i<3;i++) Place(2+i,i==1?Screen.width-100*s:28*s+i*65*s,32*s+Mathf.Sin(t*.5f+i)*9*s,66*s,48*s,.82f);
            for (int i=0;i<2;i++) Place(5+i,i==0?18*s:Screen.width-69*s,Screen.height*(.38f+.08f*Mathf.Sin(t*.23f+i*3)),48*s,64*s,.36f);
            // Leaves alternate between the left and right margins and fall at 12, 16 or 20 px per
            // second. The modulo restarts each leaf 30 px above the top after it passes the
            // bottom, and i*79 staggers them.
            for (int i=0;i<12;i++) Place(7+i,(i%2==0?10:Screen.width-42)+Mathf.Sin(t*.3f+i)*12,(t*(12+i%3*4)+i*79)%(Screen.height+30)-30,18*s,26*s,.65f);
        }
        void Place(int i, float x,float y,float w,float h,float alpha)
        {
            // y is negated, so callers pass a distance downward from the anchor.
            pictures[i].rectTransform.anchoredPosition=new Vector2(x,-y);
            pictures[i].rectTransform.sizeDelta=new Vector2(w,h);
            pictures[i].color=new Color(1,1,1,alpha);
        }
        void OnDestroy(){ if(ambience)Destroy(ambience); if(clip)Destroy(clip); if(canvas)Destroy(canvas); }
    }
}
