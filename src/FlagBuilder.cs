using System.Collections.Generic;
using UnityEngine;

namespace ZalveZo
{
    public static class FlagBuilder
    {
        const float FlagWidth = 3f;
        /// <summary>
        /// Flags keep a 1.9 : 1 aspect, e.g. 3 x about 1.58 at scale 1.
        /// </summary>
        const float FlagHeight = FlagWidth / 1.9f;
        static readonly Vector3 Wind = new Vector3(0.8f, 0f, 0.6f).normalized;

        /// <summary>Builds the flags: the given facade mounts, optional trackside bunting poles along
        /// the course, and a tall pole on each side of the grid.</summary>
        public static void Build(TrackSpline track, WorldMaterials mats, UnityEngine.Transform parent,
                                 List<FlagMount> facadeMounts, bool trackside = true)
        {
            var root = new GameObject("Flags").transform;
            root.SetParent(parent, false);

            var poles = new MeshBuilder();
            var flags = new List<FlagMount>(facadeMounts);

            // Street bunting: only where there is somewhere to fly them from, and not on every block.
            int side = 1;
            // A pole candidate every 75 m from 60 m on; the whole loop is skipped when trackside
            // is false.
            for (float x = 60f; trackside && x < track.Length; x += 75f)
            {
                TrackFrame f = track.FrameAt(x);
                switch (f.Zone)
                {
                    // No poles in alleys, on the highway or on bridges.
                    case TrackZone.Alley:
                    case TrackZone.Highway:
                    case TrackZone.Bridge:
                        continue;
                }
                // Side flips only for accepted positions, so the poles that are built alternate
                // left and right.
                side = -side;
                // Shorter poles on the skyway.
                float poleHeight = f.Zone == TrackZone.Skyway ? 6.5f : 9.5f;
                // Placed 1.8 m beyond the road edge and sunk 0.1 m so the foot does not float.
                Vector3 foot = f.Lateral(side * (f.HalfWidth + 1.8f), 0f) - Vector3.up * 0.1f;
                Vector3 top = foot + Vector3.up * poleHeight;
                poles.AddBeam(foot, top, 0.14f, Vector3.forward);
                poles.AddBox(top + Vector3.up * 0.15f, Quaternion.identity, Vector3.one * 0.3f);
                flags.Add(new FlagMount { Hoist = top - Vector3.up * 0.25f, Scale = 1f });
            }

            // Grid: one tall pole per side, one flag each.
            TrackFrame grid = track.FrameAt(0f);
            float gridW = grid.Width + 3f;
            foreach (int s in new[] { -1, 1 })
            {
                // Grid poles stand 9.8 m tall from the road's level, 1.5 m outside the grid edge on
                // each side.
                Vector3 foot = grid.Lateral(s * gridW * 0.5f, 0f);
                Vector3 top = foot + Vector3.up * 9.8f;
                poles.AddBeam(foot, top, 0.16f, Vector3.forward);
                flags.Add(new FlagMount { Hoist = top - Vector3.up * 0.2f, Scale = 1.5f });
            }

            // All poles share one mesh and one material, emitted before the cloths.
            poles.Emit(root, "FlagPoles", mats.Metal);

            // One orientation for all of them: the cloth lies across the wind line.
            var orient = Quaternion.LookRotation(Vector3.Cross(Wind, Vector3.up), Vector3.up);
            // Fixed seed gives every flag the same wave phase on every run; phases span roughly
            // 0..2π so neighbours do not wave in step.
            var rng = new System.Random(76);
            foreach (FlagMount m in flags)
            {
                var go = new GameObject("Flag");
                go.transform.SetParent(root, false);
                go.transform.SetPositionAndRotation(m.Hoist, orient);
                go.AddComponent<FlagCloth>().Init(FlagWidth * m.Scale, FlagHeight * m.Scale,
                                                 mats.Flag, (float)rng.NextDouble() * 6.28f);
            }
            Debug.Log("[ZalveZo] Flags: " + flags.Count);
        }
    }
}
