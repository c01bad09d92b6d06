/*
 * Builds two narrow blue spotlights on child objects facing opposite ways and spins the parent
 * around its vertical axis, so both beams sweep together; the beams are made once in Start and
 * then only the parent turns.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace ZalveZo
{
    /// <summary>Two spotlights 180° apart sweeping with the lighthouse lens.</summary>
    public class LighthouseBeam : MonoBehaviour
    {
        const float DegreesPerSecond = 40f;

        void Start()
        {
            for (int i = 0; i < 2; i++)
            {
                var go = new GameObject("Beam");
                go.transform.SetParent(transform, false);
                // The 4° pitch tilts each beam slightly downward, and the 180° yaw step puts the
                // second beam opposite the first.
                go.transform.localRotation = Quaternion.Euler(4f, i * 180f, 0f);
                var light = go.AddComponent<Light>();
                var hd = go.GetOrAdd<HDAdditionalLightData>();
                light.type = LightType.Spot;
                light.spotAngle = 7f;
                light.innerSpotAngle = 3f;
                light.color = WorldMaterials.BluePalette[7];
                light.range = 1200f;
                light.shadows = LightShadows.None;
                light.intensity = 198943.67f;
                hd.affectsVolumetric = true;
                hd.volumetricDimmer = 2.5f;
            }
        }

        /// <summary>
        /// At 40° per second, scaled by frame time, a full turn takes 9 s, so one of the two beams
        /// passes any direction every 4.5 s.
        /// </summary>
        void Update() => transform.Rotate(0f, DegreesPerSecond * Time.deltaTime, 0f);
    }
}
