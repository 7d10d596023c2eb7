/*
 * Fades the alpha of every vertex color of one given mesh, moving linearly by time01 from the
 * first vertex's alpha at reinit toward fadeTo. The fade touches only the mesh passed to the
 * constructor; the target game object plays no part.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public class FadeMesh : Action
    {
        Mesh _mesh;
        public float fadeTo = 1;
        float _fadeStart = 1;

        public FadeMesh(float duration, float fadeTo_, Mesh mesh)
        {
            _duration = duration;
            _mesh = mesh;
            fadeTo = fadeTo_;
        }

        override public void reinit(GameObject target = null)
        {
            base.reinit(target);
            Color[] colors = _mesh.colors;
            // A mesh with no vertex colors keeps the previous start alpha, which is initially 1.
            if (colors.Length >= 1)
            {
                _fadeStart = colors[0].a;
            }
            else
            {
                return;
            }
        }

        override public void update(GameObject target)
        {
            // For example, start 1, fadeTo 0 and time01 0.25 give alpha 0.75.
            setOpacity(_mesh, (fadeTo - _fadeStart) * time01 + _fadeStart);
        }

        public static void setOpacity(Mesh mesh, float a)
        {
            Color[] cs = mesh.colors;
            for (int i = 0; i < cs.Length; i++)
            {
                cs[i].a = a;
            }
            // Assigning the array back is needed, because Mesh.colors returns a copy.
            mesh.colors = cs;
        }

        public void setDuration(float duration)
        {
            _duration = duration;
        }
    }
}
