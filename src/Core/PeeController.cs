/*
 * Drives a player's urination effect: a world-space arc drawn by a LineRenderer, a splash particle
 * system at the arc's impact point, a looping 3D sound and a procedural spine-and-arm pose.
 * SetPeeing switches all of it on or off. Update fades the audio toward _targetVolume. LateUpdate
 * runs after animation and first cancels on disqualifying movement or damage, then aims the
 * emitter, overrides the bones and traces the arc, in that order because the pose reads the aim
 * angles and the arc reads the emitter transform. Only the local player's instance sends state and
 * hit messages through PeeNetwork, other instances mirror what they are given, and the clips and
 * droplet texture are cached in static fields shared by every instance.
 */
using UnityEngine;
using System;
using System.Reflection;
using GoldRain.Configuration;
using GoldRain.Network;

namespace GoldRain.Core
{
    /// <summary>
    /// Works with or without a Player on the same GameObject: with none, the health, movement and
    /// hand-item steps and all network sends are skipped, and the aim falls back to
    /// transform.forward.
    /// </summary>
    public class PeeController : MonoBehaviour
    {
        private Player _player;
        private Animator _animator;
        
        // Bones
        private Transform _hips;
        private Transform _spine;
        private Transform _leftUpperArm;
        private Transform _rightUpperArm;
        private Transform _leftLowerArm;
        private Transform _rightLowerArm;
        private Transform _leftHand;
        private Transform _rightHand;

        // Stream Particle System
        private GameObject _streamEmitterObject;
        private LineRenderer _lineRenderer;
        private ParticleSystem _particleSystem;
        private ParticleSystemRenderer _particleRenderer;
        private Material _streamMaterial;

        // 3D Audio
        private AudioSource _audioSource;
        
        /// <summary>
        /// Highest health seen since the stream started; it is reset in SetPeeing(true) and raised
        /// by healing in LateUpdate.
        /// </summary>
        private float _lastHealth;
        /// <summary>
        /// Lets EnsureInitialized build bones, emitter and audio once, although both Awake and
        /// SetPeeing(true) call it.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Changed only by SetPeeing; StopPeeing and LateUpdate read it to skip work when no stream
        /// is active.
        /// </summary>
        public bool IsPeeing { get; private set; }
        /// <summary>
        /// On an observer, the stored state that PeeNetwork last followed.
        /// </summary>
        public bool LastStoredState { get; set; }
        
        // Smooth volume fading
        private float _targetVolume = 0f;
        
        // Debounce timer for bidirectional character hit syncing
        private float _lastHitSyncTime = 0f;
        
        /// <summary>
        /// Looked up once for the type over public and non-public instance methods; if Humanoid has
        /// no such method it stays null and RestoreWeapons does nothing.
        /// </summary>
        private static readonly MethodInfo s_showHandItems = typeof(Humanoid).GetMethod("ShowHandItems", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        
        /// <summary>
        /// World-space target rotations captured when the stream starts; afterwards only the aim
        /// sway is multiplied onto them.
        /// </summary>
        private Quaternion _fixedSpineRot;
        private Quaternion _fixedUpperArmL;
        private Quaternion _fixedUpperArmR;
        private Quaternion _fixedLowerArmL;
        private Quaternion _fixedLowerArmR;
        private Quaternion _fixedHandL;
        private Quaternion _fixedHandR;
        private bool _hasFixedPose = false;
        /// <summary>
        /// Weight from 0 to 1 used by ApplyProceduralPose to fade from the animated pose into the
        /// fixed one.
        /// </summary>
        private float _poseBlend = 0f;
        /// <summary>
        /// Smoothed aim in degrees relative to the body's horizontal forward; yaw is kept within
        /// ±55 and pitch within -35..15, and both restart at 0 on each start.
        /// </summary>
        private float _currentAimYaw = 0f;
        private float _currentAimPitch = 0f;

        // Cached assets & Scriptable shared objects to prevent RAM spikes
        private static AudioClip s_fermenterClip;
        /// <summary>
        /// Synthesized fallback clip and droplet texture, built once and reused by all instances;
        /// OnDestroy leaves them alive for the others.
        /// </summary>
        private static AudioClip s_sharedAudioClip;
        private static Texture2D s_sharedParticleTex;

        private void Awake()
        {
            EnsureInitialized();
        }

        /// <summary>
        /// Idempotent setup. The Player comes from this GameObject and the Animator from its
        /// children, and the audio step needs the emitter object, so the three Create/Cache calls
        /// must stay in this order.
        /// </summary>
        public void EnsureInitialized()
        {
            if (_initialized) return;
            _initialized = true;

            _player = GetComponent<Player>();
            if (_player != null)
            {
                _lastHealth = _player.GetHealth();
                _animator = GetComponentInChildren<Animator>();
            }

            CacheBones();
            CreateParticleStreamSystem();
            CreateAudioSystem();
        }

        /// <summary>
        /// Humanoid rig lookups come first, then name matching. Each bone is assigned only while
        /// still null, so repeated calls keep what was found.
        /// </summary>
        private void CacheBones()
        {
            if (_animator == null) _animator = GetComponentInChildren<Animator>();

            if (_animator != null && _animator.isHuman)
            {
                if (_hips == null) _hips = _animator.GetBoneTransform(HumanBodyBones.Hips);
                if (_spine == null) _spine = _animator.GetBoneTransform(HumanBodyBones.Spine);
                if (_leftUpperArm == null) _leftUpperArm = _animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
                if (_rightUpperArm == null) _rightUpperArm = _animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
                if (_leftLowerArm == null) _leftLowerArm = _animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
                if (_rightLowerArm == null) _rightLowerArm = _animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
                if (_leftHand == null) _leftHand = _animator.GetBoneTransform(HumanBodyBones.LeftHand);
                if (_rightHand == null) _rightHand = _animator.GetBoneTransform(HumanBodyBones.RightHand);
            }

            // Fallback name matching
            if (_hips == null) _hips = FindBoneInChildren(transform, new string[] { "hips", "pelvis" });
            // Matching is a case-insensitive substring test, depth-first from this transform
            // including itself, and the names are tried in list order, so "spine" anywhere in the
            // hierarchy wins over "chest". A bone that is still not found stays null, and every
            // later use skips it.
            if (_spine == null) _spine = FindBoneInChildren(transform, new string[] { "spine", "chest" });
            if (_leftUpperArm == null) _leftUpperArm = FindBoneInChildren(transform, new string[] { "arm_l", "leftupperarm", "shoulder_l", "upperarm.l" });
            if (_rightUpperArm == null) _rightUpperArm = FindBoneInChildren(transform, new string[] { "arm_r", "rightupperarm", "shoulder_r", "upperarm.r" });
            if (_leftLowerArm == null) _leftLowerArm = FindBoneInChildren(transform, new string[] { "forearm_l", "leftlowerarm", "elbow_l", "lowerarm.l" });
            if (_rightLowerArm == null) _rightLowerArm = FindBoneInChildren(transform, new string[] { "forearm_r", "rightlowerarm", "elbow_r", "lowerarm.r" });
            if (_leftHand == null) _leftHand = FindBoneInChildren(transform, new string[] { "hand_l", "lefthand", "wrist_l", "hand.l" });
            if (_rightHand == null) _rightHand = FindBoneInChildren(transform, new string[] { "hand_r", "righthand", "wrist_r", "hand.r" });
        }

        /// <summary>
        /// Returns the first match for the earliest name in the list, or null if none of the names
        /// occurs anywhere under root.
        /// </summary>
        private static Transform FindBoneInChildren(Transform root, params string[] names)
        {
            foreach (var name in names)
            {
                var found = FindRecursive(root, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Pre-order search: a parent that matches is returned before any of its children are
        /// examined.
        /// </summary>
        private static Transform FindRecursive(Transform current, string targetName)
        {
            if (current.name.ToLowerInvariant().Contains(targetName.ToLowerInvariant()))
                return current;
            for (int i = 0; i < current.childCount; i++)
            {
                var found = FindRecursive(current.GetChild(i), targetName);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Builds one child object that carries the line, the splash particles and later the audio
        /// source. The early return keeps a second call from creating another one.
        /// </summary>
        private void CreateParticleStreamSystem()
        {
            if (_streamEmitterObject != null) return;

            _streamEmitterObject = new GameObject("GoldRain_StreamEmitter");
            _streamEmitterObject.transform.SetParent(transform, false);

            // Select unlit and robust shaders
            Shader particleShader = Shader.Find("Particles/Standard Unlit") ?? Shader.Find("Sprites/Default") ?? Shader.Find("UI/Default");
            // A single material serves both the line and the particle renderer, so the texture
            // scroll in UpdateStreamArc shows on both.
            _streamMaterial = new Material(particleShader)
            {
                name = "GoldRain_PeeStreamMat"
            };
            _streamMaterial.mainTexture = GetOrCreateParticleTexture();

            // Setup LineRenderer with a longer array for smooth high-resolution curve
            _lineRenderer = _streamEmitterObject.AddComponent<LineRenderer>();
            _lineRenderer.useWorldSpace = true;
            // Must match pointsCount in UpdateStreamArc, which sets every one of these positions
            // each frame.
            _lineRenderer.positionCount = 20;
            _lineRenderer.startWidth = 0.024f;
            _lineRenderer.endWidth = 0.042f; // Flowing outward naturally
            _lineRenderer.material = _streamMaterial;
            _lineRenderer.numCapVertices = 4;
            _lineRenderer.numCornerVertices = 4;
            // View alignment turns the flat ribbon toward the camera so the stream reads as a tube
            // from any angle.
            _lineRenderer.alignment = LineAlignment.View;
            // Hidden until SetPeeing(true) enables it.
            _lineRenderer.enabled = false;

            Gradient grad = new Gradient();
            // Keys run along the normalized length of the line, from the emitter at 0 to the end
            // at 1. The same gradient is reused below as the particles' colour over lifetime.
            grad.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(1.0f, 0.9f, 0.05f), 0.0f), // Gold core
                    new GradientColorKey(new Color(1.0f, 0.74f, 0.0f), 0.70f), // Gleaming gold halfway
                    new GradientColorKey(new Color(0.92f, 0.62f, 0.0f), 1.0f)  // Orange liquid end
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0.92f, 0.0f),
                    new GradientAlphaKey(0.85f, 0.7f),
                    new GradientAlphaKey(0.40f, 1.0f)
                }
            );
            _lineRenderer.colorGradient = grad;

            // Secondary particle system to create splashes at arcing impact contact point
            _particleSystem = _streamEmitterObject.AddComponent<ParticleSystem>();
            // A new system plays at once, and a playing one keeps its duration, so it is stopped
            // until SetPeeing plays it.
            _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // The splash system sits on the same GameObject as the line and the audio, so moving
            // the particle transform moves all three.
            _particleRenderer = _streamEmitterObject.GetComponent<ParticleSystemRenderer>();
            _particleRenderer.material = _streamMaterial;
            _particleRenderer.renderMode = ParticleSystemRenderMode.Billboard;

            var main = _particleSystem.main;
            main.duration = 1.0f;
            main.loop = true;
            // At 22 particles per second and 0.35 s of life, about 7.7 droplets are alive at once,
            // under the cap of 25.
            main.startLifetime = 0.35f;
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.1f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.05f);
            main.gravityModifier = 1.2f;
            // World simulation keeps emitted droplets in place while the emitter object is moved
            // every frame.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 25;
            main.playOnAwake = false;

            var emission = _particleSystem.emission;
            emission.enabled = true;
            emission.rateOverTime = 22f;

            var shape = _particleSystem.shape;
            shape.enabled = true;
            // The cone opens around the object's forward axis, which UpdateStreamArc turns toward
            // the hit surface's normal.
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 45f;
            shape.radius = 0.04f;

            var col = _particleSystem.colorOverLifetime;
            col.enabled = true;
            col.color = new ParticleSystem.MinMaxGradient(grad);
        }

        /// <summary>
        /// Needs the emitter object and returns without it. The clip is the fermenter's tap sound
        /// when it can be found, otherwise the synthesized loop, and the volume starts at 0 so
        /// Update can fade it in.
        /// </summary>
        private void CreateAudioSystem()
        {
            if (_audioSource != null || _streamEmitterObject == null) return;

            _audioSource = _streamEmitterObject.AddComponent<AudioSource>();
            _audioSource.clip = GetFermenterClip() ?? GetOrCreateStreamClip();
            
            _audioSource.loop = true;
            _audioSource.spatialBlend = 1.0f; // full 3D spatial
            _audioSource.minDistance = 0.5f;
            _audioSource.maxDistance = 8.0f;
            _audioSource.rolloffMode = AudioRolloffMode.Linear;
            _audioSource.dopplerLevel = 0.0f;
            _audioSource.playOnAwake = false;
            _audioSource.volume = 0.0f;
        }

        /// <summary>
        /// Reads the first clip from the fermenter prefab's tap effects, trying a ZSFX clip list
        /// before a plain AudioSource on each effect. It returns null while ZNetScene is not up,
        /// when nothing matches or when anything throws. Only a found clip is cached, so later
        /// calls try again after a miss.
        /// </summary>
        private static AudioClip GetFermenterClip()
        {
            if (s_fermenterClip != null) return s_fermenterClip;

            try
            {
                if (ZNetScene.instance != null)
                {
                    GameObject go = ZNetScene.instance.GetPrefab("fermenter");
                    if (go != null)
                    {
                        var ferm = go.GetComponent<Fermenter>();
                        if (ferm != null && ferm.m_tapEffects != null && ferm.m_tapEffects.m_effectPrefabs != null)
                        {
                            foreach (var effect in ferm.m_tapEffects.m_effectPrefabs)
                            {
                                if (effect != null && effect.m_prefab != null)
                                {
                                    var zsfx = effect.m_prefab.GetComponentInChildren<ZSFX>();
                                    if (zsfx != null && zsfx.m_audioClips != null && zsfx.m_audioClips.Length > 0)
                                    {
                                        s_fermenterClip = zsfx.m_audioClips[0];
                                        return s_fermenterClip;
                                    }
                                    
                                    var audioSrc = effect.m_prefab.GetComponentInChildren<AudioSource>();
                                    if (audioSrc != null && audioSrc.clip != null)
                                    {
                                        s_fermenterClip = audioSrc.clip;
                                        return s_fermenterClip;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public void SetPeeing(bool state)
        {
            // Returning on an unchanged state keeps repeated calls from recapturing the pose,
            // replaying the particles or resetting the fade.
            if (IsPeeing == state) return;
            IsPeeing = state;

            if (state)
            {
                EnsureInitialized();

                if (_player != null)
                {
                    _player.HideHandItems(false, false);
                }
                
                if (_player != null)
                {
                    _lastHealth = _player.GetHealth();
                }

                // Capture the animated rest rotations
                Quaternion spineRot = _spine != null ? _spine.rotation : transform.rotation;
                // Rotations are read while the bones still hold the current animation frame; a
                // missing bone takes the root rotation so every variable is defined even though
                // that target is never applied.
                Quaternion lUp = _leftUpperArm != null ? _leftUpperArm.rotation : transform.rotation;
                Quaternion rUp = _rightUpperArm != null ? _rightUpperArm.rotation : transform.rotation;
                Quaternion lLow = _leftLowerArm != null ? _leftLowerArm.rotation : transform.rotation;
                Quaternion rLow = _rightLowerArm != null ? _rightLowerArm.rotation : transform.rotation;
                Quaternion lHnd = _leftHand != null ? _leftHand.rotation : transform.rotation;
                Quaternion rHnd = _rightHand != null ? _rightHand.rotation : transform.rotation;

                // Natural standing pose
                _fixedSpineRot = Quaternion.AngleAxis(-5f, transform.right) * spineRot;
                // Each target puts world-axis tilts about the player's right and up axes on top of
                // the captured rotation. Left and right use opposite yaw signs (22 and -22, 35 and
                // -35, 25 and -25) so the two sides mirror each other.
                _fixedUpperArmL = Quaternion.AngleAxis(-28f, transform.right) * Quaternion.AngleAxis(22f, transform.up) * lUp;
                _fixedUpperArmR = Quaternion.AngleAxis(-28f, transform.right) * Quaternion.AngleAxis(-22f, transform.up) * rUp;
                _fixedLowerArmL = Quaternion.AngleAxis(-65f, transform.right) * Quaternion.AngleAxis(35f, transform.up) * lLow;
                _fixedLowerArmR = Quaternion.AngleAxis(-65f, transform.right) * Quaternion.AngleAxis(-35f, transform.up) * rLow;
                _fixedHandL = Quaternion.AngleAxis(-15f, transform.right) * Quaternion.AngleAxis(25f, transform.up) * lHnd;
                _fixedHandR = Quaternion.AngleAxis(-15f, transform.right) * Quaternion.AngleAxis(-25f, transform.up) * rHnd;

                _hasFixedPose = true;
                // The blend and aim restart from zero so the pose fades in from the animation and
                // the stream starts pointing straight ahead.
                _poseBlend = 0f;
                _currentAimYaw = 0f;
                _currentAimPitch = 0f;

                if (_lineRenderer != null) _lineRenderer.enabled = true;
                if (_particleSystem != null) _particleSystem.Play();

                if (_audioSource != null)
                {
                    // Looked up again here because the clip may not have been found when the audio
                    // source was created, in which case the synthesized loop is replaced now.
                    AudioClip fermClip = GetFermenterClip();
                    if (fermClip != null && _audioSource.clip != fermClip)
                    {
                        _audioSource.clip = fermClip;
                    }

                    _audioSource.loop = true;
                    if (!_audioSource.isPlaying)
                    {
                        // Zero volume plus play gives the fade-in. A source still fading out is
                        // not restarted and rises from its current volume instead.
                        _audioSource.volume = 0.0f;
                        _audioSource.Play();
                    }
                    
                    // Scale sound relatively low to match barely louder than fermenter's dripping/hissing
                    float volMax = ModConfig.AudioVolume != null ? ModConfig.AudioVolume.Value : 0.35f;
                    // With the default 0.35 the target is 0.35 × 0.2 = 0.07; Update recomputes it
                    // every frame while streaming.
                    _targetVolume = volMax * 0.2f; 
                }

                // The centre message shows only on the local player's own HUD and only while the
                // config entry is on.
                if (_player != null && _player == Player.m_localPlayer && ModConfig.ShowNotifications != null && ModConfig.ShowNotifications.Value)
                {
                    _player.Message(MessageHud.MessageType.Center, "<color=#FFE600>Облегчение...</color>");
                }
            }
            else
            {
                // The line is hidden and the splash cleared at once, but the sound only gets a
                // zero target; Update stops the source once it has faded.
                if (_lineRenderer != null) _lineRenderer.enabled = false;
                if (_particleSystem != null) _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                _targetVolume = 0.0f;

                // Restore Procedural Pose Override states
                _hasFixedPose = false;
                // With the flag cleared, ApplyProceduralPose stops writing the bones and the
                // animator's pose shows again.
                _poseBlend = 0f;

                // Restore animators and equipped weapon visual models
                RestoreWeapons();

                if (_player != null && _player == Player.m_localPlayer && ModConfig.ShowNotifications != null && ModConfig.ShowNotifications.Value)
                {
                    _player.Message(MessageHud.MessageType.TopLeft, "<color=#FFE600>Готово.</color>");
                }
            }
        }

        /// <summary>
        /// Calls Humanoid.ShowHandItems through reflection to bring back the items hidden by
        /// HideHandItems in SetPeeing(true). Any exception is swallowed so ending the stream always
        /// completes.
        /// </summary>
        private void RestoreWeapons()
        {
            if (_player != null)
            {
                try
                {
                    s_showHandItems?.Invoke(_player, new object[] { false, false });
                }
                catch { } // harmless no-op fallback
            }
        }

        /// <summary>
        /// Ends the stream locally and, only when this is the local player, broadcasts the new
        /// state; remote instances change through PeeNetwork instead.
        /// </summary>
        public void StopPeeing()
        {
            if (!IsPeeing) return;
            SetPeeing(false);
            if (_player != null && _player == Player.m_localPlayer)
            {
                PeeNetwork.SendPeeState(_player, false);
            }
        }

        private void Update()
        {
            if (IsPeeing)
            {
                float volMax = ModConfig.AudioVolume != null ? ModConfig.AudioVolume.Value : 0.35f;
                // Recomputed each frame so a volume change in the config takes effect during the
                // stream.
                _targetVolume = volMax * 0.2f;
            }

            if (_audioSource != null && _audioSource.isPlaying)
            {
                // At 3.5 units per second a fade from 0.07 to 0 takes 0.02 s. At 60 fps each frame
                // moves about 0.058, so the fade-in reaches 0.07 in the second frame.
                _audioSource.volume = Mathf.MoveTowards(_audioSource.volume, _targetVolume, Time.deltaTime * 3.5f);
                
                // The source is stopped only after a fade-out has nearly reached silence, never
                // while the stream is active.
                if (_targetVolume <= 0.0f && _audioSource.volume <= 0.01f)
                {
                    _audioSource.Stop();
                }
            }
        }

        /// <summary>
        /// Runs after the animator has written the bones this frame, so the pose override in
        /// ApplyProceduralPose is what gets rendered.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsPeeing) return;

            // Validation & cancellation triggers
            if (_player != null)
            {
                // Death and swimming end the stream on every instance, remote ones included.
                if (_player.IsDead() || _player.IsSwimming())
                {
                    StopPeeing();
                    return;
                }

                if (_player == Player.m_localPlayer)
                {
                    // The remaining checks run only for the owning player, whose input and
                    // velocity this client reads.
                    Vector3 velocity = _player.GetVelocity();
                    // Cancels when a movement key is held and horizontal speed exceeds 0.6, or
                    // when speed exceeds 1.3 with or without keys, or when running. For example,
                    // drifting at 0.5 with a key held continues, 0.8 with a key held cancels, and
                    // 1.4 with no key cancels.
                    Vector3 horizVelocity = new Vector3(velocity.x, 0, velocity.z);
                    
                    // Allow small tap while peeing, cancel on active walking or sprinting
                    if ((ZInput.GetButton("Forward") || ZInput.GetButton("Backward") || 
                         ZInput.GetButton("Left") || ZInput.GetButton("Right")) && horizVelocity.magnitude > 0.6f || 
                         horizVelocity.magnitude > 1.3f || _player.IsRunning())
                    {
                        StopPeeing();
                        return;
                    }
                    
                    // Allow slight Y shifts
                    if (velocity.y > 2.8f || velocity.y < -4.0f)
                    {
                        // Vertical speed above 2.8 upward or 4.0 downward, as in a jump or a fall,
                        // also cancels.
                        StopPeeing();
                        return;
                    }

                    if (_player.InAttack() || _player.InDodge())
                    {
                        StopPeeing();
                        return;
                    }

                    float curHealth = _player.GetHealth();
                    // Only a loss of more than one point cancels. From a recorded 50, health 48.5
                    // stops the stream and 49.2 does not, and since the baseline only ever rises,
                    // small losses add up until they cross the limit.
                    if (curHealth < _lastHealth - 1f)
                    {
                        _lastHealth = curHealth;
                        StopPeeing();
                        return;
                    }
                    else
                    {
                        _lastHealth = Mathf.Max(_lastHealth, curHealth);
                    }
                }
            }

            // The emitter update also refreshes the aim angles that the pose sway uses, and the
            // arc starts from the emitter's new transform, so these three calls must stay in this
            // order.
            UpdateEmitterTransform();
            ApplyProceduralPose();
            UpdateStreamArc();
        }

        /// <summary>
        /// Writes world rotations onto the cached bones each frame while a pose is held, swayed by
        /// the smoothed aim.
        /// </summary>
        private void ApplyProceduralPose()
        {
            if (!_hasFixedPose) return;
            // At 10 per second the blend reaches 1 after 0.1 s, about six frames at 60 fps.
            _poseBlend = Mathf.MoveTowards(_poseBlend, 1.0f, Time.deltaTime * 10.0f);

            // Continuous slow sway that follows the aim direction
            Quaternion yawSway = Quaternion.AngleAxis(_currentAimYaw * 0.35f, transform.up);
            // The torso follows 35% of the aim yaw and 15% of the pitch; UpdateEmitterTransform
            // uses the same 0.35 so the emitter stays with the torso.
            Quaternion pitchSway = Quaternion.AngleAxis(_currentAimPitch * 0.15f, transform.right);
            Quaternion aimSway = yawSway * pitchSway;

            // Precomputed target world-space absolute bone rotations
            Quaternion spineRot = aimSway * _fixedSpineRot;
            // All targets get the same sway in front of their captured world rotation, so the
            // whole upper body turns as one.
            Quaternion upperArmRotL = aimSway * _fixedUpperArmL;
            Quaternion upperArmRotR = aimSway * _fixedUpperArmR;
            Quaternion lowerArmRotL = aimSway * _fixedLowerArmL;
            Quaternion lowerArmRotR = aimSway * _fixedLowerArmR;
            Quaternion handRotL = aimSway * _fixedHandL;
            Quaternion handRotR = aimSway * _fixedHandR;

            // Once the blend is all but complete the targets are assigned directly. Before that,
            // each bone is slerped from its current rotation by the growing weight.
            if (_poseBlend >= 0.999f)
            {
                if (_spine != null) _spine.rotation = spineRot;
                if (_leftUpperArm != null) _leftUpperArm.rotation = upperArmRotL;
                if (_rightUpperArm != null) _rightUpperArm.rotation = upperArmRotR;
                if (_leftLowerArm != null) _leftLowerArm.rotation = lowerArmRotL;
                if (_rightLowerArm != null) _rightLowerArm.rotation = lowerArmRotR;
                if (_leftHand != null) _leftHand.rotation = handRotL;
                if (_rightHand != null) _rightHand.rotation = handRotR;
            }
            else
            {
                if (_spine != null) _spine.rotation = Quaternion.Slerp(_spine.rotation, spineRot, _poseBlend);
                if (_leftUpperArm != null) _leftUpperArm.rotation = Quaternion.Slerp(_leftUpperArm.rotation, upperArmRotL, _poseBlend);
                if (_rightUpperArm != null) _rightUpperArm.rotation = Quaternion.Slerp(_rightUpperArm.rotation, upperArmRotR, _poseBlend);
                if (_leftLowerArm != null) _leftLowerArm.rotation = Quaternion.Slerp(_leftLowerArm.rotation, lowerArmRotL, _poseBlend);
                if (_rightLowerArm != null) _rightLowerArm.rotation = Quaternion.Slerp(_rightLowerArm.rotation, lowerArmRotR, _poseBlend);
                if (_leftHand != null) _leftHand.rotation = Quaternion.Slerp(_leftHand.rotation, handRotL, _poseBlend);
                if (_rightHand != null) _rightHand.rotation = Quaternion.Slerp(_rightHand.rotation, handRotR, _poseBlend);
            }
        }

        /// <summary>
        /// Places and orients the emitter at the pelvis toward the player's aim, limited to a cone
        /// in front of the body.
        /// </summary>
        private void UpdateEmitterTransform()
        {
            if (_streamEmitterObject == null) return;

            Vector3 playerForward = transform.forward;
            Vector3 playerUp = transform.up;

            // Resolve target world-space aim coordinates
            Vector3 targetDir;
            // The local player aims with the camera; every other instance uses the character's
            // look direction.
            if (_player == Player.m_localPlayer && GameCamera.instance != null)
            {
                targetDir = GameCamera.instance.transform.forward;
            }
            else
            {
                targetDir = _player != null ? _player.GetLookDir() : playerForward;
            }

            Vector3 horizontalTarget = Vector3.ProjectOnPlane(targetDir, playerUp).normalized;
            Vector3 horizontalForward = Vector3.ProjectOnPlane(playerForward, playerUp).normalized;
            
            float dynamicYaw = 0f;
            // When the aim or the body forward is near vertical its horizontal projection
            // vanishes, and yaw stays 0 instead of taking a meaningless angle.
            if (horizontalTarget.sqrMagnitude > 0.001f && horizontalForward.sqrMagnitude > 0.001f)
            {
                dynamicYaw = Vector3.SignedAngle(horizontalForward, horizontalTarget, playerUp);
            }
            float targetYaw = Mathf.Clamp(dynamicYaw, -55f, 55f);
            
            // Pitch is the arcsine of the aim's vertical component. Looking 30° down gives y =
            // -0.5 and asin = -30°, inside the -35..15 range. The clamp to ±0.99 keeps asin
            // defined.
            float dynamicPitch = Mathf.Asin(Mathf.Clamp(targetDir.y, -0.99f, 0.99f)) * Mathf.Rad2Deg;
            float targetPitch = Mathf.Clamp(dynamicPitch, -35f, 15f);

            // Employ interpolation for smooth flowing responsiveness
            _currentAimYaw = Mathf.MoveTowardsAngle(_currentAimYaw, targetYaw, Time.deltaTime * 180f);
            // Aim follows at up to 180° per second in yaw and 120° per second in pitch, so quick
            // camera turns ease in.
            _currentAimPitch = Mathf.MoveTowards(_currentAimPitch, targetPitch, Time.deltaTime * 120f);

            // A 10° offset is added, and because a positive Euler x rotation tilts downward, the
            // negated value sets the tilt. A level look gives 10° above horizontal, while a look
            // 30° down gives -20 and so 20° below horizontal.
            float barrelPitchOffset = _currentAimPitch + 10f;

            // The base is the body's horizontal forward rather than the tilted transform, so
            // slopes and body lean do not tip the stream.
            Quaternion streamRot = Quaternion.LookRotation(horizontalForward, playerUp) * 
                                   Quaternion.Euler(-barrelPitchOffset, _currentAimYaw, 0f);

            // Body-facing direction following the swayed torso
            Vector3 bodyForward = Quaternion.AngleAxis(_currentAimYaw * 0.35f, playerUp) * horizontalForward;

            // Stream exit position from pelvis bone location
            Vector3 bonePos;
            // The exit is 0.22 in front of the hips along the swayed body direction and 0.05
            // below. Without a hips bone it is estimated 0.85 above the root.
            if (_hips != null)
            {
                bonePos = _hips.position + bodyForward * 0.22f + Vector3.down * 0.05f;
            }
            else
            {
                bonePos = transform.position + Vector3.up * 0.85f + bodyForward * 0.22f + Vector3.down * 0.05f;
            }

            _streamEmitterObject.transform.position = bonePos;
            _streamEmitterObject.transform.rotation = streamRot;
        }

        /// <summary>
        /// Traces a ballistic path from the emitter in 20 steps, casting a ray along each segment.
        /// The line ends at the first hit that is not part of this character, and that hit places
        /// the splash and may report a character hit.
        /// </summary>
        private void UpdateStreamArc()
        {
            if (_streamEmitterObject == null || _lineRenderer == null) return;

            Vector3 startPos = _streamEmitterObject.transform.position;
            Vector3 forward = _streamEmitterObject.transform.forward;
            // Initial speed along the emitter's forward, 3 when the config entry is missing.
            float velocity = ModConfig.StreamForce != null ? ModConfig.StreamForce.Value : 3.0f;
            
            Vector3 dynamicVelocity = forward * velocity;

            const int pointsCount = 20;
            _lineRenderer.positionCount = pointsCount;

            Vector3 currentPos = startPos;
            Vector3 gravity = Physics.gravity * 0.95f;
            // Point i holds the position after i steps, so point 19 is 0.855 s into the flight.
            // With speed 3 and default gravity scaled to about 9.32, the first step moves 0.135
            // forward and drops about 0.009.
            float dt = 0.045f; // Segment interval

            int mask = LayerMask.GetMask("terrain", "Default", "piece", "character", "character_net");
            // If none of the named layers exist the mask is 0, and the Default layer bit is used
            // instead so the rays still hit something.
            if (mask == 0) mask = LayerMask.GetMask("Default") | 1;

            bool hasHit = false;
            Vector3 hitPoint = Vector3.zero;
            Vector3 hitNormal = Vector3.up;
            Collider hitCollider = null;

            for (int i = 0; i < pointsCount; i++)
            {
                // After a hit, every remaining point collapses onto the hit point so the visible
                // line ends there.
                if (hasHit)
                {
                    _lineRenderer.SetPosition(i, hitPoint);
                    continue;
                }

                // Constant-acceleration step: position advances by v·dt + ½·g·dt², then velocity
                // takes the gravity increment for the next segment.
                Vector3 nextPoint = currentPos + dynamicVelocity * dt + 0.5f * gravity * (dt * dt);
                dynamicVelocity += gravity * dt;

                Vector3 diff = nextPoint - currentPos;
                float dist = diff.magnitude;

                if (dist > 0.001f)
                {
                    // RaycastAll returns hits in no set order, so they are sorted by distance and
                    // the nearest qualifying hit wins.
                    var allHits = Physics.RaycastAll(currentPos, diff.normalized, dist, mask);
                    Array.Sort(allHits, (a, b) => a.distance.CompareTo(b.distance));

                    foreach (var h in allHits)
                    {
                        // Exclude ourselves from self-collision
                        if (h.collider != null && h.collider.transform.root == transform.root) continue;

                        // Anything whose root is not this character's root counts as a hit, so the
                        // player's own colliders never stop the stream.
                        hasHit = true;
                        hitPoint = h.point;
                        hitNormal = h.normal;
                        hitCollider = h.collider;
                        break;
                    }

                    if (hasHit)
                    {
                        _lineRenderer.SetPosition(i, hitPoint);
                        currentPos = hitPoint;
                    }
                    else
                    {
                        // Without a hit the point takes the segment's start and tracing continues
                        // from the segment's end.
                        _lineRenderer.SetPosition(i, currentPos);
                        currentPos = nextPoint;
                    }
                }
                else
                {
                    _lineRenderer.SetPosition(i, currentPos);
                    currentPos = nextPoint;
                }
            }

            // Slowly animate texture offset along the arc
            if (_streamMaterial != null)
            {
                // Scrolls the texture 6.5 UV units per second along the line; the repeat wrap mode
                // of the droplet texture makes this loop seamlessly.
                _streamMaterial.mainTextureOffset = new Vector2(-Time.time * 6.5f, 0f);
            }

            // Splash impact coordinate update
            if (hasHit && _particleSystem != null)
            {
                // This transform is the emitter object's, so the line's source, splash and sound
                // all sit at the hit point until the next LateUpdate moves the object back to the
                // pelvis before tracing again. The splash cone then points along the surface
                // normal.
                _particleSystem.transform.position = hitPoint;
                _particleSystem.transform.rotation = Quaternion.LookRotation(hitNormal);
            }

            // Bidirectional character-to-character hit syncing
            if (hasHit && hitCollider != null)
            {
                // Reached only when a collider was hit, with its owner checked below.
                CheckPeeTargetHit(hitCollider);
            }
        }

        /// <summary>
        /// Acts only for the local player. A hit on another Player is sent over the network, while
        /// any other Character gets the Wet effect directly. One 1.5 s timer covers both cases, so
        /// at most one hit of either kind counts per 1.5 s.
        /// </summary>
        private void CheckPeeTargetHit(Collider col)
        {
            if (_player == null || _player != Player.m_localPlayer) return;

            Player hitPlayer = col.GetComponentInParent<Player>();
            if (hitPlayer != null && hitPlayer != _player)
            {
                if (Time.time > _lastHitSyncTime + 1.5f)
                {
                    _lastHitSyncTime = Time.time;
                    PeeNetwork.SendPeeHit(hitPlayer);
                }
                return;
            }

            Character hitChar = col.GetComponentInParent<Character>();
            if (hitChar != null && hitChar != _player)
            {
                if (Time.time > _lastHitSyncTime + 1.5f)
                {
                    _lastHitSyncTime = Time.time;
                    
                    SEMan sem = hitChar.GetSEMan();
                    if (sem != null && !sem.HaveStatusEffect("Wet".GetStableHashCode()))
                    {
                        // Effects are looked up by the stable hash of their name. Adding only when
                        // it is missing keeps an existing Wet effect from being re-added on every
                        // hit.
                        sem.AddStatusEffect("Wet".GetStableHashCode(), true);
                    }
                }
            }
        }

        /// <summary>
        /// Synthesizes a two-second mono noise loop once and caches it; it is used only when the
        /// fermenter clip is unavailable.
        /// </summary>
        private static AudioClip GetOrCreateStreamClip()
        {
            if (s_sharedAudioClip != null) return s_sharedAudioClip;

            // 44100 × 2.0 gives 88200 samples.
            int sampleRate = 44100;
            float duration = 2.0f;
            int totalSamples = (int)(sampleRate * duration);

            float[] samples = new float[totalSamples];
            // A fixed seed produces the same clip on every run and every client.
            System.Random rand = new System.Random(1337);

            // Three one-pole low-pass filters fed with the same white noise and summed with a
            // little raw noise tilt the spectrum toward low frequencies.
            float b0 = 0, b1 = 0, b2 = 0;

            for (int i = 0; i < totalSamples; i++)
            {
                float white = (float)(rand.NextDouble() * 2 - 1);
                b0 = 0.99765f * b0 + white * 0.0990460f;
                b1 = 0.96300f * b1 + white * 0.2965164f;
                b2 = 0.57000f * b2 + white * 1.0526913f;
                float pinkNoise = b0 + b1 + b2 + white * 0.1848f;

                // Multi-frequency trickle modulations
                float t = (float)i / sampleRate;
                // Slow sine modulations at 11.2, 23.7 and 47.1 Hz vary the loudness by up to ±38%,
                // and a quiet 420 Hz tone is added before the modulation is applied.
                float mod1 = Mathf.Sin(2.0f * Mathf.PI * 11.2f * t) * 0.18f;
                float mod2 = Mathf.Sin(2.0f * Mathf.PI * 23.7f * t) * 0.12f;
                float mod3 = Mathf.Cos(2.0f * Mathf.PI * 47.1f * t) * 0.08f;
                float mod4 = Mathf.Sin(2.0f * Mathf.PI * 420.0f * t) * 0.04f;

                float finalSample = (pinkNoise * 0.14f + mod4) * (1.0f + mod1 + mod2 + mod3);
                samples[i] = Mathf.Clamp(finalSample, -1.0f, 1.0f);
            }

            // Smoothing crossfade
            int xfade = (int)(sampleRate * 0.1f);
            // The last 0.1 s (4410 samples) is blended toward the first 4410, with weight rising
            // from 0 to nearly 1, so the sample just before the loop point nearly equals sample 0
            // and the wrap has no click.
            for (int i = 0; i < xfade; i++)
            {
                float alpha = (float)i / xfade;
                samples[totalSamples - xfade + i] = Mathf.Lerp(samples[totalSamples - xfade + i], samples[i], alpha);
            }

            s_sharedAudioClip = AudioClip.Create("GoldRain_StreamAudio", totalSamples, 1, sampleRate, false);
            s_sharedAudioClip.SetData(samples, 0);
            return s_sharedAudioClip;
        }

        /// <summary>
        /// Builds a 32×32 white texture once whose alpha falls from the centre to the edge, and
        /// caches it for all instances.
        /// </summary>
        private static Texture2D GetOrCreateParticleTexture()
        {
            if (s_sharedParticleTex != null) return s_sharedParticleTex;

            // Soft circular gradient blob
            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = "GoldRain_DropletTex",
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Bilinear
            };

            Vector2 center = new Vector2(size * 0.5f, size * 0.5f);
            float radius = size * 0.5f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Distances are measured from pixel centres and divided by the radius of 16.
                    // Pixel (15,15) lies 0.707 from the centre, giving 0.044, so its alpha is
                    // 0.956 before and about 0.995 after smoothstep; corner pixels lie past radius
                    // 1 and get alpha 0.
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), center) / radius;
                    float alpha = Mathf.Clamp01(1.0f - dist);
                    alpha = Mathf.SmoothStep(0.0f, 1.0f, alpha);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            tex.Apply();
            s_sharedParticleTex = tex;
            return s_sharedParticleTex;
        }

        private void OnDestroy()
        {
            if (IsPeeing)
            {
                SetPeeing(false);
            }
            if (_streamEmitterObject != null)
            {
                // Destroying the emitter object removes the line, the particles and the audio
                // source with it, while the static clip and texture stay for other instances.
                Destroy(_streamEmitterObject);
            }
            // The material belongs to this instance alone, so it goes with it.
            if (_streamMaterial != null)
            {
                Destroy(_streamMaterial);
            }
        }
    }
}
