using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace ZalveZo
{
    /// <summary>
    /// Stage lighting for driver intro screens.
    ///
    /// The stage lives high above the world (400 m up), away from the racetrack and the city.
    /// The light is kept close to the machine so unrelated frontend geometry stays off the stage.
    /// </summary>
    public class DriverStage : MonoBehaviour
    {
        /// <summary>
        /// The display camera culls to this layer only, and the main camera has it masked out, so
        /// every stage object must carry it.
        /// </summary>
        const int Layer = 31;                       // dedicated room for the display camera to see

        // Everything stage lives this far up: away from the track (y<2) and the city (y=0),
        // and where no gameplay camera ever goes.
        static readonly Vector3 Place = new Vector3(0, 400, 0);

        WorldMaterials mats;
        Camera cam;
        Transform display;
        HoverCraft craft;
        Material ring;
        Material backdrop;
        Transform banner;
        Mesh cloth;
        Vector3[] clothRest;
        Vector3[] clothNow;
        Color[] clothShade;
        const float BannerWidth = 6.4f, BannerHeight = 8f, BannerTop = 10.3f;
        const int ClothColumns = 28, ClothRows = 34;
        Light rim;

        public RenderTexture Texture { get; private set; }

        public static DriverStage Create(WorldMaterials mats)
        {
            // The stage root sits at Place, so every child placed with local coordinates ends up
            // in the room 400 m up.
            var go = new GameObject("DriverStage") { transform = { position = Place } };
            var stage = go.AddComponent<DriverStage>();
            stage.mats = mats;
            stage.Build();
            return stage;
        }

        void Build()
        {
            display = new GameObject("Display").transform;
            display.SetParent(transform, false);

            // a dark floor, with a ring around it glowing in team colour
            ring = new Material(mats.CraftEngine) { name = "StageRing" };
            var floor = new Material(mats.CraftPaint) { name = "StageFloor" };
            floor.SetColor("_BaseColor", new Color(0.02f, 0.02f, 0.03f));
            Primitive(PrimitiveType.Cylinder, display, new Vector3(0, -0.06f, 0), Quaternion.identity,
                new Vector3(10f, 0.05f, 10f), floor);
            Primitive(PrimitiveType.Cylinder, display, new Vector3(0, -0.09f, 0), Quaternion.identity,
                new Vector3(10.4f, 0.04f, 10.4f), ring);

            // the banner: a cloth hung from a steel pipe, rippling in the wind.
            // Vertex-animated so that the top stays put.
            backdrop = new Material(Shader.Find("ZalveZo/Particle")) { name = "PortraitBanner", renderQueue = 3000 };
            backdrop.SetFloat("_Intensity", 1.6f);
            backdrop.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);

            banner = new GameObject("Banner").transform;
            banner.SetParent(transform, false);
            banner.localPosition = new Vector3(-0.1f, BannerTop, -4.5f);

            cloth = Cloth(BannerWidth, BannerHeight);
            banner.gameObject.AddComponent<MeshFilter>().sharedMesh = cloth;
            banner.gameObject.AddComponent<MeshRenderer>().sharedMaterial = backdrop;

            // the horizontal pipe above it, the knobs at its ends, and the hooks
            // threading the cloth through
            var metal = new Material(mats.CraftPaint) { name = "BannerStand" };
            metal.SetColor("_BaseColor", new Color(0.62f, 0.64f, 0.7f));
            float postX = 3.75f;
            // A cylinder is 2 units tall and is laid on its side here, so a y scale of 3.75 spans
            // -3.75 to 3.75, between the two knobs.
            Primitive(PrimitiveType.Cylinder, banner, new Vector3(0, 0.12f, 0), Quaternion.Euler(0, 0, 90),
                new Vector3(0.12f, postX, 0.12f), metal);
            foreach (int side in new[] { -1, 1 })
                Primitive(PrimitiveType.Sphere, banner, new Vector3(side * postX, 0.12f, 0), Quaternion.identity,
                    Vector3.one * 0.3f, metal);
            // The step is 5.8 / 6, so seven hooks from -2.9 to 2.9; the 2.91 bound keeps the last
            // one despite float drift.
            for (float ix = -2.9f; ix <= 2.91f; ix += 5.8f / 6f)
                Primitive(PrimitiveType.Sphere, banner, new Vector3(ix, 0.05f, 0), Quaternion.identity, Vector3.one * 0.14f, metal);

            // the pool of light, brightest around the face, team colour at the rim
            CityBuilder.CreatePointLight(transform, Place + new Vector3(1.5f, 6f, 10f), new Color(0.9f, 0.92f, 1f), 70000, 26f);
            rim = CityBuilder.CreatePointLight(transform, Place + new Vector3(2.5f, 3f, -5f), Color.white, 30000, 14f);

            // a camera in this quiet corner of the world
            cam = new GameObject("StageCamera").AddComponent<Camera>();
            cam.transform.SetParent(transform, false);
            cam.transform.localPosition = new Vector3(-0.1f, 3.6f, 21f);
            cam.transform.LookAt(Place + new Vector3(-0.1f, 5.1f, 0));
            // the banner faces its camera, turned a little away, like a poster on a wall
            var toCam = banner.position - cam.transform.position;
            toCam.y = 0;
            banner.rotation = Quaternion.LookRotation(toCam) * Quaternion.Euler(0, -16, 0);
            cam.fieldOfView = 33;
            cam.cullingMask = 1 << Layer;
            // A 1 m near plane and 60 m far plane frame the room; the camera stands 21 m from the
            // banner.
            cam.nearClipPlane = 1f;
            cam.farClipPlane = 60f;
            var hd = cam.gameObject.AddComponent<HDAdditionalCameraData>();
            // dark sky, not the bright default blue
            hd.clearColorMode = HDAdditionalCameraData.ClearColorMode.Color;
            hd.backgroundColorHDR = new Color(0.02f, 0.008f, 0.04f);
            // Not needed here: screen-space reflections / GI / AO, contact shadows and
            // volumetrics just cost FPS.
            hd.customRenderingSettings = true;
            foreach (var off in new[] { FrameSettingsField.SSR, FrameSettingsField.SSGI,
                FrameSettingsField.SSAO, FrameSettingsField.ContactShadows, FrameSettingsField.Volumetrics })
            {
                // The override mask bit has to be set, or the disabled value below is ignored and
                // the HDRP default stays.
                hd.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)off] = true;
                hd.renderingPathCustomFrameSettings.SetEnabled(off, false);
            }
            Texture = new RenderTexture(768, 768, 24, RenderTextureFormat.ARGB32) { name = "DriverStage" };
            cam.targetTexture = Texture;
            // Update animates the stage only while this camera is enabled, so a closed lineup
            // costs nothing.
            cam.enabled = false; // renders only while the lineup is open

            // Runs after the camera and lights exist so they take the layer too; a craft added
            // later by Show must be relayered itself.
            SetLayer(transform);

            // ...and the main camera should never see it; the room is way above the track
            var main = Camera.main;
            // Only the camera tagged main at build time loses the layer; a main camera made later
            // would still see the stage.
            if (main != null) main.cullingMask &= ~(1 << Layer);
        }

        static void Primitive(PrimitiveType type, Transform parent, Vector3 pos, Quaternion rot, Vector3 scale, Material mat)
        {
            var go = GameObject.CreatePrimitive(type);
            Object.Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.SetLocalPositionAndRotation(pos, rot);
            go.transform.localScale = scale;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
        }

        /// <summary>
        /// A plane of cloth <paramref name="w"/> across and <paramref name="h"/> high, hanging
        /// down from its top row.
        /// </summary>
        Mesh Cloth(float w, float h)
        {
            int n = (ClothColumns + 1) * (ClothRows + 1);
            clothRest = new Vector3[n];
            clothNow = new Vector3[n];
            clothShade = new Color[n];
            var uv = new Vector2[n];
            for (int r = 0; r <= ClothRows; r++)
                for (int c = 0; c <= ClothColumns; c++)
                {
                    // Row-major grid of (ClothColumns + 1) by (ClothRows + 1) vertices, 29 × 35 =
                    // 1015 here; row 0 is the top edge at y = 0.
                    int i = r * (ClothColumns + 1) + c;
                    float u = c / (float)ClothColumns, v = r / (float)ClothRows;
                    clothRest[i] = new Vector3((u - 0.5f) * w, -v * h, 0);
                    uv[i] = new Vector2(u, 1 - v);
                    clothShade[i] = Color.white;
                }
            var tri = new int[ClothRows * ClothColumns * 6];
            int t = 0;
            for (int r = 0; r < ClothRows; r++)
                for (int c = 0; c < ClothColumns; c++)
                {
                    int i = r * (ClothColumns + 1) + c;
                    // Two triangles per cell: i, i+1 and the vertex below i, then i+1, the one
                    // below it, and the one below i.
                    tri[t++] = i; tri[t++] = i + 1; tri[t++] = i + ClothColumns + 1;
                    tri[t++] = i + 1; tri[t++] = i + ClothColumns + 2; tri[t++] = i + ClothColumns + 1;
                }
            var mesh = new Mesh { name = "BannerCloth" };
            // The vertices are rewritten every rendered frame in Wave, so the mesh is flagged for
            // frequent updates.
            mesh.MarkDynamic();
            mesh.SetVertices(clothRest);
            mesh.SetUVs(0, uv);
            mesh.SetColors(clothShade);
            mesh.SetTriangles(tri, 0);
            // Fixed bounds padded past the rest shape, because the waving moves vertices up to
            // about 1 m in z and recalculating each frame costs time.
            mesh.bounds = new Bounds(new Vector3(0, -h / 2, 0), new Vector3(w + 2, h + 1, 3));
            return mesh;
        }

        /// <summary>
        /// Ripples: a travelling wave plus air moving in a section's own phases, both growing
        /// with distance from the pole, so the top stays put and the end waves like a flag.
        /// A cosine of the slope pinches folds in and throws them into shadow.
        /// </summary>
        void Wave(float t)
        {
            for (int i = 0; i < clothRest.Length; i++)
            {
                var rest = clothRest[i];
                // rest.y runs from 0 to -BannerHeight, so sag runs from 0 to 1 and scales every
                // motion below.
                float sag = -rest.y / BannerHeight;   // 0 at the pole, 1 at the bottom
                // Strong amplitude and high frequency — folds nearly a metre deep with
                // a couple of waves of crest to crest, like fabric lifted off a table.
                float a = 0.06f + 0.62f * sag;
                float p = rest.x * 0.9f + t * 2.1f - sag * 1.3f;
                float q = rest.x * 2.1f - t * 3.1f + sag * 2.0f;
                float z = a * (Mathf.Sin(p) + 0.45f * Mathf.Sin(q));
                // The x-derivative of z: the chain rule brings in the 0.9 and 2.1 factors from p
                // and q.
                float slope = a * (0.9f * Mathf.Cos(p) + 0.45f * 2.1f * Mathf.Cos(q));
                // air going left and right, and in and out, each with its own timing
                clothNow[i] = new Vector3(rest.x + 0.14f * sag * Mathf.Sin(t * 0.9f),
                    rest.y + 0.06f * sag * Mathf.Sin(t * 1.5f + rest.x),
                    z);
                // light from overhead: folds facing up are bright, folds dipping away go dark
                float lit = Mathf.Clamp(0.86f - 0.75f * slope, 0.45f, 1.18f);
                clothShade[i] = new Color(lit, lit, lit, 1f);
            }
            cloth.SetVertices(clothNow);
            cloth.SetColors(clothShade);
        }

        static void SetLayer(Transform t)
        {
            foreach (var child in t.GetComponentsInChildren<Transform>(true))
                child.gameObject.layer = Layer;
        }

        public void Show(DriverProfile d, Texture2D portrait)
        {
            var (primary, secondary) = RaceWorld.Livery(d.Name);
            // Only one craft is on display at a time; the previous one is destroyed before the
            // next is made.
            if (craft != null) Destroy(craft.gameObject);
            craft = CraftFactory.Create(d.Name, primary, secondary, mats, display,
                System.Array.IndexOf(Drivers.Rivals, d) + 1);
            // Kinematic and disabled so the craft holds its pose instead of falling or hovering
            // under gameplay code.
            craft.GetComponent<Rigidbody>().isKinematic = true;
            craft.enabled = false;
            CraftFactory.SetChassisLook(craft, d.Chassis);
            // off to one side, 3/4 toward the camera, across the face of the banner
            craft.transform.SetLocalPositionAndRotation(new Vector3(0.4f, 0.75f, 0.6f), Quaternion.Euler(0, 135, 0));
            // the craft only stands on display here, so its visuals stay switched off
            if (craft.TryGetComponent<CraftVisuals>(out var look)) look.enabled = false;
            // The new craft is parented under display but starts on its own layers, so it must be
            // relayered to show on this camera.
            SetLayer(craft.transform);

            // the ring and the rim light take the driver's team colour
            ring.SetColor("_EmissiveColor", secondary * 1.2f);
            rim.color = secondary;
            backdrop.SetTexture("_MainTex", portrait);
        }

        public bool Rendering { set => cam.enabled = value; }

        void Update()
        {
            if (cam.enabled)
            {
                // a slow look around, not "look at me"
                display.localRotation = Quaternion.Euler(0, Mathf.Sin(Time.unscaledTime * 0.35f) * 18f, 0);
                Wave(Time.unscaledTime);
            }
        }

        /// <summary>
        /// The render texture holds GPU memory that is released along with the stage.
        /// </summary>
        void OnDestroy() { if (Texture != null) Texture.Release(); }
    }
}
