using System.Collections.Generic;
using UnityEngine;

namespace Dresses
{
    /// <summary>
    /// Gives the traveller's trousers a shell of their own: the character's
    /// lower leg and foot, taken from the character's own body mesh.
    ///
    /// The shell is the body's triangles below the boot top, cut at the top,
    /// in the same bones. Each vertex is pushed outward along its normal by the
    /// shape's thickness for its height, with a thicker sole, cuff and heel
    /// block, and only a thin floor where the normal points down the leg; the
    /// uvs are untouched, so the cloth runs all the way down the foot.
    ///
    /// The shift is wholly additive - nothing shrinks and no bone weight
    /// changes - so the new surface sits outside the body by the thickness.
    /// </summary>
    public static class BootShell
    {
        /// <summary>The boot's geometry: how high it comes, where the cloth lies off, and its shape along the foot.</summary>
        public sealed class Shape
        {
            /// <summary>How far up the leg the boot comes, after the renderer's rotation and scale.</summary>
            public float Top = 0.45f;
            /// <summary>How far off the body the cloth lies on its leg, along a normal.</summary>
            public float Thickness = 0.013f;
            /// <summary>How far off the body the sole is built on the foot, along a normal.</summary>
            public float SoleThickness = 0.024f;
            /// <summary>Below this height the sole's thickness is used.</summary>
            public float SoleHeight = 0.04f;
            /// <summary>How far off the body the cuff lies, just under the boot's edge.</summary>
            public float CuffThickness = 0.022f;
            /// <summary>How far the cuff reaches down from the boot's edge.</summary>
            public float CuffDepth = 0.045f;
            /// <summary>How far off the body the heel block lies, below <see cref="HeelHeight"/> and behind <see cref="HeelFront"/>.</summary>
            public float HeelThickness = 0.04f;
            /// <summary>How high the heel is built.</summary>
            public float HeelHeight = 0.075f;
            /// <summary>Vertices behind this, along the forward axis, take the heel block.</summary>
            public float HeelFront = -0.05f;
        }

        /// <summary>
        /// Builds the shell: every triangle of the body wholly below the top,
        /// with those that cross it cut at it, each vertex pushed along its own
        /// normal by the shape's thickness for where it lies. Vertex attributes
        /// and the bind poses are copied across; bone weights are unchanged.
        /// </summary>
        /// <param name="body">The body's readable, bind-posed mesh.</param>
        /// <param name="rotation">The body renderer's own rotation, from prefab to world.</param>
        /// <param name="scale">The body renderer's own scale, from prefab to world.</param>
        /// <param name="shape">The boot's geometry, before <paramref name="scale"/>.</param>
        public static Mesh Build(Mesh body, Quaternion rotation, Vector3 scale, Shape shape)
        {
            // Each property returns a copy of the mesh data, so it is read once here, not inside
            // the loops.
            var positions = body.vertices;
            var normals   = body.normals;
            var uvs       = body.uv;
            var weights   = body.boneWeights;
            var triangles = body.triangles;

            // Height and forward position of each vertex, with the renderer's
            // rotation and scale applied.
            float invScale = 1f / Mathf.Max(1e-6f, Mathf.Abs(scale.x));
            var height  = new float[positions.Length];
            var forward = new float[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                // Height and forward position are measured in the renderer's rotated, scaled
                // frame, which is the frame Shape's heights are given in.
                var world = rotation * Vector3.Scale(positions[i], scale);
                height[i]  = world.y;
                forward[i] = world.z;
            }

            var outPositions = new List<Vector3>();
            var outNormals   = new List<Vector3>();
            var outUvs       = new List<Vector2>();
            var outWeights   = new List<BoneWeight>();
            var outHeights   = new List<float>();
            var outForward   = new List<float>();
            var outTriangles = new List<int>();

            var kept = new Dictionary<int, int>();     // body vertex -> shell vertex
            var cuts = new Dictionary<long, int>();    // body vertex pair -> shell vertex on the plane

            // Each body vertex is added to the shell once, however many kept triangles use it.
            int Keep(int b)
            {
                if (kept.TryGetValue(b, out var index)) return index;
                index = outPositions.Count;
                kept[b] = index;
                outPositions.Add(positions[b]);
                outNormals.Add(normals[b]);
                outUvs.Add(uvs[b]);
                outWeights.Add(weights[b]);
                outHeights.Add(height[b]);
                outForward.Add(forward[b]);
                return index;
            }

            int Cut(int below, int above)
            {
                // The edge is keyed below-then-above, so the two triangles that
                // share a crossing edge share its cut vertex.
                long key = ((long)below << 32) | (uint)above;
                if (cuts.TryGetValue(key, out var index)) return index;

                // below is at or under Top and above is over it, so their heights differ and t
                // lies between 0 and 1.
                float t   = Mathf.InverseLerp(height[below], height[above], shape.Top);
                index     = outPositions.Count;
                cuts[key] = index;
                outPositions.Add(Vector3.Lerp(positions[below], positions[above], t));
                outNormals.Add(Vector3.Lerp(normals[below], normals[above], t).normalized);
                outUvs.Add(Vector2.Lerp(uvs[below], uvs[above], t));
                // A cut vertex takes the under corner's bone weights whole, not a blend.
                outWeights.Add(weights[below]);
                outHeights.Add(shape.Top);
                outForward.Add(Mathf.Lerp(forward[below], forward[above], t));
                return index;
            }

            for (int t = 0; t < triangles.Length; t += 3)
            {
                int below = 0;
                // A corner exactly at Top counts as under the boot.
                for (int k = 0; k < 3; k++) if (height[triangles[t + k]] <= shape.Top) below++;
                if (below == 0) continue;                    // the boot is not up here

                if (below == 3)                              // wholly under the boot
                {
                    for (int k = 0; k < 3; k++) outTriangles.Add(Keep(triangles[t + k]));
                    continue;
                }

                // A triangle crossing the top is cut at it, each new corner on a
                // crossing edge, with its attributes interpolated.
                if (below == 1)                              // one corner under: a small triangle
                {
                    // The three corners are kept in their original cyclic order, so the new
                    // triangles face the same way as the body's.
                    int a = 0; while (height[triangles[t + a]] > shape.Top) a++;
                    int b = triangles[t + a];
                    int u = triangles[t + (a + 1) % 3];
                    int v = triangles[t + (a + 2) % 3];
                    outTriangles.Add(Keep(b));
                    outTriangles.Add(Cut(b, u));
                    outTriangles.Add(Cut(b, v));
                }
                else                                         // two corners under: a quad
                {
                    int a = 0; while (height[triangles[t + a]] <= shape.Top) a++;
                    int above = triangles[t + a];
                    int u = triangles[t + (a + 1) % 3];
                    int v = triangles[t + (a + 2) % 3];
                    int bu = Keep(u), bv = Keep(v);
                    // The quad's two triangles follow u, v, then the cuts towards above, which
                    // keeps the original winding.
                    int cv = Cut(v, above), cu = Cut(u, above);
                    outTriangles.Add(bu); outTriangles.Add(bv); outTriangles.Add(cv);
                    outTriangles.Add(bu); outTriangles.Add(cv); outTriangles.Add(cu);
                }
            }

            // The cloth lies off the body along its normal: thicker at the sole
            // and at the cuff under the top, thickest in the heel block below
            // the heel's height and behind its front.
            for (int i = 0; i < outPositions.Count; i++)
            {
                float h = outHeights[i];
                // With the default shape, heights under 0.04 get the sole, heights over 0.405
                // (0.45 − 0.045) get the cuff, and the rest get 0.013.
                float grow = h < shape.SoleHeight ? shape.SoleThickness
                    : h > shape.Top - shape.CuffDepth ? shape.CuffThickness
                    : shape.Thickness;
                // The normal is tested with the renderer's rotation applied;
                // one pointing down the leg gets only a thin floor.
                Vector3 normal = outNormals[i].sqrMagnitude > 1e-8f ? outNormals[i].normalized : Vector3.zero;
                // The heel overrides the sole. For example, a vertex at height 0.02 and forward
                // −0.08 is pushed out 0.04.
                if (h < shape.HeelHeight && outForward[i] < shape.HeelFront) grow = shape.HeelThickness;
                // This check runs last, so it overrides the heel and sole as well.
                if ((rotation * normal).y < -0.5f) grow = 0.003f; // a normal pointing down the leg: the floor thickness
                outPositions[i] += normal * (grow * invScale);
            }

            var mesh = new Mesh { name = body.name + "_bootshell" };
            mesh.SetVertices(outPositions);
            // The normals are the body's unchanged, since the shift moves each vertex along its
            // own normal.
            mesh.SetNormals(outNormals);
            mesh.SetUVs(0, outUvs);
            mesh.boneWeights = outWeights.ToArray();
            mesh.bindposes   = body.bindposes;               // all of the body's, so the boot's bone indices hold
            mesh.SetTriangles(outTriangles, 0);
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
