/*
 * Marks a player with the Wet status effect and attaches a component that shows looping yellow
 * drip particles on them for a limited time. Apply restarts the status effect, finds or adds the
 * component, and calls Refresh, which extends the remaining time and makes sure the emitter
 * exists. Update counts the time down and removes the component when time runs out or the player
 * dies; OnDestroy then removes the emitter. One particle material is shared by every instance.
 */
using UnityEngine;

namespace GoldRain.Core
{
    public class GoldPeeWetDrip : MonoBehaviour
    {
        private Player _player;
        private float _remainingDuration;
        private GameObject _dripEmitterObject;
        private ParticleSystem _dripParticleSystem;
        private ParticleSystemRenderer _dripRenderer;
        private static Material s_dripMaterial;

        /// <summary>
        /// Null or dead players return at once, so nothing is attached to a corpse.
        /// </summary>
        public static void Apply(Player player, float duration = 15f)
        {
            if (player == null || player.IsDead())
            {
                return;
            }

            SEMan seMan = player.GetSEMan();
            if (seMan != null)
            {
                // resetTime restarts the status timer when the player is already wet.
                seMan.AddStatusEffect("Wet".GetStableHashCode(), resetTime: true);
            }

            // Reusing an existing component means repeated hits extend one effect instead of
            // stacking emitters.
            GoldPeeWetDrip drip = player.GetComponent<GoldPeeWetDrip>();
            if (drip == null)
            {
                drip = player.gameObject.AddComponent<GoldPeeWetDrip>();
            }

            drip.Refresh(duration);
        }

        public void Refresh(float duration)
        {
            // The longer time wins: with 10 s left, Refresh(15) gives 15 s; with 20 s left, it
            // stays at 20 s. On a new component the value starts at 0, so it becomes the requested
            // duration.
            _remainingDuration = Mathf.Max(_remainingDuration, duration);
            EnsureEmitter();
        }

        private void Awake()
        {
            // If there is no Player here, Update checks only the timer.
            _player = GetComponent<Player>();
            EnsureEmitter();
        }

        private void EnsureEmitter()
        {
            // Awake and Refresh both call this, so this guard builds the emitter only once.
            if (_dripEmitterObject != null)
            {
                return;
            }

            _dripEmitterObject = new GameObject("GoldRain_WetDripEmitter");
            _dripEmitterObject.transform.SetParent(transform, false);
            _dripEmitterObject.transform.localPosition = new Vector3(0f, 1.1f, 0f);

            _dripParticleSystem = _dripEmitterObject.AddComponent<ParticleSystem>();
            // A new system plays at once, and a playing one keeps its duration, so it is stopped
            // until it is set up.
            _dripParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            _dripRenderer = _dripEmitterObject.GetComponent<ParticleSystemRenderer>();

            // The first shader found is used, and the material is built once for all instances.
            if (s_dripMaterial == null)
            {
                Shader shader = Shader.Find("Particles/Standard Unlit")
                    ?? Shader.Find("Sprites/Default")
                    ?? Shader.Find("UI/Default");

                s_dripMaterial = new Material(shader)
                {
                    name = "GoldRain_WetDripMat"
                };
            }

            _dripRenderer.material = s_dripMaterial;

            // Настраиваем капли, стекающие с волос/одежды
            ParticleSystem.MainModule main = _dripParticleSystem.main;
            main.duration = 1f;
            main.loop = true;
            main.startLifetime = 0.85f;
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.6f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.045f);
            main.gravityModifier = 1.3f;
            // World space leaves drops already emitted where they fell instead of dragging them
            // along with the player.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // At 18 drops per second and a 0.85 s lifetime, about 15 are alive at once, under this
            // cap.
            main.maxParticles = 30;

            ParticleSystem.EmissionModule emission = _dripParticleSystem.emission;
            emission.enabled = true;
            emission.rateOverTime = 18f;

            ParticleSystem.ShapeModule shape = _dripParticleSystem.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(0.5f, 0.9f, 0.4f);

            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = _dripParticleSystem.colorOverLifetime;
            colorOverLifetime.enabled = true;

            Gradient yellowGradient = new Gradient();
            yellowGradient.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(1f, 0.88f, 0.05f), 0f), // Яркий золотой цвет
                    new GradientColorKey(new Color(1f, 0.72f, 0f), 0.7f),  // Насыщенный янтарь
                    new GradientColorKey(new Color(0.9f, 0.6f, 0f), 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0.9f, 0f),
                    new GradientAlphaKey(0.8f, 0.6f),
                    new GradientAlphaKey(0f, 1f)
                }
            );

            // Alpha falls to zero at the end of each drop's life, so drops fade out instead of
            // vanishing.
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(yellowGradient);

            _dripParticleSystem.Play();
        }

        private void Update()
        {
            _remainingDuration -= Time.deltaTime;
            if (_remainingDuration <= 0f || (_player != null && _player.IsDead()))
            {
                // This removes only the component; the Wet status effect is left to run out on its
                // own timer.
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            if (_dripEmitterObject != null)
            {
                // The emitter is a separate child object, so destroying the component alone would
                // leave it emitting.
                Destroy(_dripEmitterObject);
            }
        }
    }
}
