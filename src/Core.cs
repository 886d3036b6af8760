/*
 * Polls every StickHealth in the scene ten times a second and remembers each one's last isDead
 * flag by instance ID. When a flag goes from false to true, OnKill raises the
 * PlayerHealthManager's health, capped at startHealth. If health actually rose, OnKill starts a
 * timer that UpdateFlash turns into a fading tinted quad on the stereo camera, and it plays a
 * sound through Mci. The health object and camera are looked up lazily in OnUpdate, and they are
 * dropped on every scene load together with the death table and the quad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelonLoader;
using UnityEngine;
using Il2Cpp;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppActiveRagdoll;

// MelonLoader loads only the class that this attribute names.
[assembly: MelonInfo(typeof(HealOnKill.Core), "HealOnKill", "1.0.0", null)]

namespace HealOnKill
{
    public class Core : MelonMod
    {
        /// <summary>
        /// Share of startHealth restored per kill: a startHealth of 100 gives 12.
        /// </summary>
        private const float HealFraction = 0.12f;
        private const float FlashTime = 0.15f;

        private PlayerHealthManager _health;
        private Camera _cam;
        /// <summary>
        /// Frames spent searching for the camera; after 120 misses the search stops until the next
        /// scene load, so that level shows no flash.
        /// </summary>
        private int _camTries;

        private GameObject _flash;
        private Material _flashMat;
        private float _flashTimer;

        /// <summary>
        /// An ID seen for the first time only records its state, so enemies already dead at the
        /// first scan never heal.
        /// </summary>
        private readonly Dictionary<int, bool> _dead = new Dictionary<int, bool>();
        private float _scanTimer;
        private bool _soundReady;

        public override void OnInitializeMelon()
        {
            string dir   = Path.Combine(Application.dataPath, "..", "Mods", "HealOnKill");
            Directory.CreateDirectory(dir);
            string wav   = Path.Combine(dir, "heal.wav");
            _soundReady  = File.Exists(wav) && Mci.Open("healonkill", wav, 0.9f);
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            _health = null;
            _cam    = null;
            _camTries = 0;
            _dead.Clear();
            _flashTimer = 0f;
            // The quad is parented to the old camera, so it is dropped here and rebuilt under the
            // new one.
            if (_flash != null) UnityEngine.Object.Destroy(_flash);
            _flash = null;
        }

        public override void OnApplicationQuit()
        {
            if (_flash != null) UnityEngine.Object.Destroy(_flash);
            Mci.Close("healonkill");
        }

        public override void OnUpdate()
        {
            if (_health == null)
            {
                // A failed lookup is ignored and retried on the next frame.
                try { _health = UnityEngine.Object.FindFirstObjectByType<PlayerHealthManager>(); }
                catch { }
            }

            if (_cam == null && _camTries < 120)
            {
                _camTries++;
                Il2CppReferenceArray<Camera> cams = Camera.allCameras;
                // Takes the first camera that renders to both eyes.
                if (cams != null)
                    for (int i = 0; i < cams.Length; i++)
                        if (cams[i] != null && cams[i].stereoTargetEye == StereoTargetEyeMask.Both)
                        {
                            _cam = cams[i];
                            break;
                        }
            }

            // Runs every frame before the scan throttle, so the fade stays smooth.
            UpdateFlash(Time.unscaledDeltaTime);

            _scanTimer -= Time.unscaledDeltaTime;
            if (_scanTimer > 0f) return;
            // Unscaled time keeps the scan rate fixed when the game's time scale changes.
            _scanTimer = 0.1f;

            Il2CppArrayBase<StickHealth> all = UnityEngine.Object.FindObjectsOfType<StickHealth>();
            if (all == null) return;
            for (int i = 0; i < all.Length; i++)
            {
                StickHealth s = all[i];
                if (s == null) continue;
                int id = s.GetInstanceID();
                bool dead;
                // If reading isDead throws, that enemy is skipped and its entry is left unchanged.
                try { dead = s.isDead; }
                catch { continue; }
                if (_dead.TryGetValue(id, out bool prev) && dead && !prev) OnKill();
                _dead[id] = dead;
            }
        }

        private void OnKill()
        {
            if (_health == null) return;
            float max = _health.startHealth;
            // Example: startHealth 100 and health 95 give amt 12, and health is capped at 100. The
            // gain of 5 passes the 0.1 check, while at full health there is no gain, so no flash
            // and no sound.
            float amt = max > 0f ? max * HealFraction : 20f;
            float before = _health.health;
            _health.health = Mathf.Min(max, before + amt);
            if (_health.health - before > 0.1f)
            {
                _flashTimer = FlashTime;
                if (_soundReady) Mci.Play("healonkill");
            }
        }

        private void UpdateFlash(float dt)
        {
            if (_flashTimer <= 0f)
            {
                if (_flash != null) _flash.SetActive(false);
                return;
            }
            // The timer still counts down without a camera, so the flash expires rather than
            // waiting.
            _flashTimer -= dt;
            if (_cam == null) return;

            if (_flash == null)
            {
                // Without this shader no quad is built, and the attempt repeats each frame while
                // the timer runs.
                Shader shader = Shader.Find("Sprites/Default");
                if (shader == null) return;
                _flash = GameObject.CreatePrimitive(PrimitiveType.Quad);
                UnityEngine.Object.Destroy(_flash.GetComponent<Collider>());
                _flash.name = "HealFlash";
                _flash.transform.SetParent(_cam.transform, false);
                _flash.transform.localPosition = new Vector3(0f, 0f, 0.3f);
                _flash.transform.localRotation = Quaternion.identity;
                float fov = _cam.fieldOfView > 1f ? _cam.fieldOfView : 60f;
                // Frustum height at the quad's 0.3 distance; a fov of 60 gives about 0.35, and the
                // 1.4 factor oversizes the unit quad to cover the view edges.
                float height = 0.6f * Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
                _flash.transform.localScale = new Vector3(height * _cam.aspect * 1.4f, height * 1.4f, 1f);
                _flashMat = new Material(shader);
                _flash.GetComponent<Renderer>().material = _flashMat;
            }
            _flash.SetActive(true);

            // Alpha falls linearly from 0.22 to 0 over FlashTime.
            float a = Mathf.Clamp01(_flashTimer / FlashTime);
            _flashMat.color = new Color(0.1f, 1f, 0.25f, 0.22f * a);
        }
    }
}
