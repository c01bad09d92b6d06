using UnityEngine;

namespace ZalveZo
{
    /// <summary>A waving flag: one cloth mesh hung from its hoist corner. Vertices are animated with a
    /// sine field every frame, but only while the renderer is on screen.</summary>
    public class FlagCloth : MonoBehaviour
    {
        /// <summary>
        /// Grid resolution: 19 x 11 = 209 vertices and 18 x 10 x 2 = 360 triangles per flag.
        /// </summary>
        const int Nx = 18, Ny = 10;

        Mesh mesh;
        Vector3[] rest, verts;
        Renderer rend;
        float width;
        float phase;

        public void Init(float width, float height, Material material, float phase)
        {
            this.width = width;
            this.phase = phase;

            // Vertices run row by row from the hoist corner, so index k = j * (Nx + 1) + i; Update
            // relies on this same layout.
            rest = new Vector3[(Nx + 1) * (Ny + 1)];
            verts = new Vector3[rest.Length];
            var uvs = new Vector2[rest.Length];
            for (int j = 0; j <= Ny; j++)
                for (int i = 0; i <= Nx; i++)
                {
                    int k = j * (Nx + 1) + i;
                    // The flag hangs down from the origin: x runs 0..width, y runs 0..-height, so
                    // the transform position is the hoist corner.
                    rest[k] = new Vector3(i / (float)Nx * width, -j / (float)Ny * height, 0f);
                    uvs[k] = new Vector2(i / (float)Nx, 1f - j / (float)Ny);
                }

            var tri = new System.Collections.Generic.List<int>();
            for (int j = 0; j < Ny; j++)
                for (int i = 0; i < Nx; i++)
                {
                    // a and b are on one row and c and d on the next; the two triangles per cell
                    // share the b-c diagonal.
                    int a = j * (Nx + 1) + i, b = a + 1, c = a + Nx + 1, d = c + 1;
                    tri.Add(a); tri.Add(b); tri.Add(c);
                    tri.Add(b); tri.Add(d); tri.Add(c);
                }

            mesh = new Mesh { name = "Flag" };
            // Marked dynamic because the vertices are rewritten every visible frame.
            mesh.MarkDynamic();
            mesh.SetVertices(rest);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tri, 0);
            mesh.RecalculateNormals();
            // The mesh swings in z, so the bounds have to cover the swing or the camera culls it.
            mesh.bounds = new Bounds(new Vector3(width * 0.5f, -height * 0.5f, 0f),
                                     new Vector3(width * 1.2f, height * 1.4f, width));

            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            rend = gameObject.AddComponent<MeshRenderer>();
            rend.sharedMaterial = material;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        void Update()
        {
            // Invisible flags skip the per-vertex work entirely; the mesh keeps its last pose
            // until it is seen again.
            if (!rend.isVisible) return;
            float t = Time.time;
            for (int k = 0; k < rest.Length; k++)
            {
                Vector3 p = rest[k];
                // x is 0 at the pole and 1 at the free end, so the pole edge never moves.
                float x = p.x / width;
                float wave = Mathf.Sin(p.x * 2.3f - t * 7f + phase) * 0.16f
                           + Mathf.Sin(p.x * 5.3f + p.y * 1.7f - t * 11f + phase * 1.7f) * 0.05f;
                // The free end droops a little and pulls in toward the pole, and the wave grows
                // toward it: it should move like cloth, not a rigid fin.
                verts[k] = new Vector3(p.x - x * x * 0.06f * width,
                                       p.y - x * x * 0.05f * width,
                                       wave * x * width * 0.35f);
            }
            mesh.SetVertices(verts);
            // Normals are recomputed after every deformation so lighting follows the wave.
            mesh.RecalculateNormals();
        }
    }
}
