/*
 * Fades vertex alpha on each mesh that GSUtils.enumChilds reports under the target's transform,
 * moving linearly by time01 from fadeFrom to fadeTo. Each mesh is handled by FadeMesh.setOpacity.
 * Unlike FadeMesh, it reads no start value on reinit, so the starting alpha is whatever fadeFrom
 * was set to.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public class FadeMeshWithChildren : Action
    {
        bool _useShared;
        public float fadeFrom = 1;
        public float fadeTo = 1;
        float _fadeStart = 1;

        public FadeMeshWithChildren(float duration, float fadeFrom_, float fadeTo_, bool useShared)
        {
            _duration = duration;
            _useShared = useShared;
            fadeFrom = fadeFrom_;
            fadeTo = fadeTo_;
        }

        override public void update(GameObject target)
        {
            float a = (fadeTo - fadeFrom) * time01 + fadeFrom;
            setOpacity(target.transform, _useShared, a);
        }

        public static void setOpacity(UnityEngine.Transform root, bool useShared, float a)
        {
            GSUtils.enumChilds(root, delegate (UnityEngine.Transform child)
            {
                MeshFilter mf = child.GetComponent<MeshFilter>();
                if (mf != null)
                {
                    // useShared chooses sharedMesh, the mesh asset that other objects may also
                    // use; otherwise it chooses mesh, which Unity instantiates per filter on first
                    // access.
                    Mesh m = useShared ? mf.sharedMesh : mf.mesh;
                    if (m != null)
                    {
                        FadeMesh.setOpacity(m, a);
                    }
                }
                // The callback returns true for every child it is given.
                return true;
            });
        }
    }
}
