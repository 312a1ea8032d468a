/*
 * Turns the local player's death into a spectator ghost mode. A postfix on the death method calls
 * ActivateGhost, which resets the shared static orbit values and builds a small translucent figure
 * from primitives. While the flag is set and the local player is dead, LateUpdate reads the mouse,
 * places the spectate camera on an orbit around the watched player and keeps the figure floating
 * beside that player, while OnGUI draws a banner. Other postfixes reset the orbit when the watched
 * player changes, alter voice audio between dead and living players, and clear the mode on revive
 * or when the round object is disabled.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Unity.Netcode;

namespace GhostMod
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public class GhostModPlugin : BaseUnityPlugin
    {
        private const string PLUGIN_GUID = "com.ghostmod.lethalcompany";
        private const string PLUGIN_NAME = "GhostMod";
        private const string PLUGIN_VERSION = "1.0.0";

        /// <summary>
        /// Static so the static ActivateGhost and DeactivateGhost can log; it is only assigned in
        /// Awake.
        /// </summary>
        internal static ManualLogSource LogSource;
        private Harmony _harmony;

        // ── Estado Fantasma ────────────────────────────────────────
        internal static bool IsGhostMode = false;
        /// <summary>
        /// Root of the ghost figure; null whenever no figure exists, and UpdateGhostVisual skips
        /// all work in that case.
        /// </summary>
        internal static GameObject GhostVisualObj = null;
        /// <summary>
        /// Orbit state shared with the patches: distance in metres, yaw and pitch in degrees.
        /// ActivateGhost and the spectate-switch patch restore the same defaults of 3.5, 0 and 15.
        /// </summary>
        internal static float OrbitDist = 3.5f;
        internal static float OrbitYaw  = 0f;
        internal static float OrbitPitch = 15f;
        /// <summary>
        /// Seconds accumulated while the figure is shown; it drives the vertical bob.
        /// </summary>
        internal static float BobTimer  = 0f;

        private void Awake()
        {
            LogSource = Logger;
            _harmony = new Harmony(PLUGIN_GUID);
            // Applies every [HarmonyPatch] class in this assembly, which includes the five patch
            // classes below.
            _harmony.PatchAll();
            LogSource.LogInfo($"{PLUGIN_NAME} v{PLUGIN_VERSION} loaded!");
        }

        // ── Atualizações a cada frame ──────────────────────────────
        private void LateUpdate()
        {
            if (!IsGhostMode) return;

            var local = GetLocalPlayer();
            // The camera is only driven while the local player is really dead, so a flag left set
            // after a respawn moves nothing.
            if (local == null || !local.isPlayerDead) return; // ← segurança extra

            var spectated = local.spectatedPlayerScript;
            if (spectated == null || spectated.isPlayerDead) return;

            // Input runs first so the camera and figure use this frame's yaw, pitch and distance.
            HandleInput();
            UpdateOrbitCamera(spectated);
            UpdateGhostVisual(spectated);
        }

        // ── Controles ──────────────────────────────────────────────
        private void HandleInput()
        {
            // Rotação com mouse (só se cursor estiver travado, estado normal de jogo)
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                // Each unit of mouse axis turns the orbit by 2.5 degrees.
                OrbitYaw   += Input.GetAxis("Mouse X") * 2.5f;
                OrbitPitch -= Input.GetAxis("Mouse Y") * 2.5f;
                // Keeping pitch within ±75 stops the camera from reaching straight above or below
                // the target, where LookAt would flip.
                OrbitPitch  = Mathf.Clamp(OrbitPitch, -75f, 75f);
            }

            // Zoom: rolar mouse aproxima ou afasta a câmera
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // Tiny axis values are ignored so the distance is not reclamped every frame.
            if (Mathf.Abs(scroll) > 0.001f)
            {
                // Scrolling up gives a positive value and shortens the distance; a scroll of 0.1
                // moves the camera 0.4 m closer, within 0.8 to 12 m.
                OrbitDist -= scroll * 4f;
                OrbitDist  = Mathf.Clamp(OrbitDist, 0.8f, 12f);
            }
        }

        // ── Câmera orbital ─────────────────────────────────────────
        private void UpdateOrbitCamera(PlayerControllerB spectated)
        {
            var cam = StartOfRound.Instance != null ? StartOfRound.Instance.spectateCamera : null;
            if (cam == null) return;

            Vector3 target = spectated.gameplayCamera.transform.position;

            // Rotating (0, 0, -dist) by pitch then yaw gives a point behind the target; with the
            // defaults (15°, 0°, 3.5) the offset is about (0, 0.91, -3.38), above and behind.
            Vector3 dir = Quaternion.Euler(OrbitPitch, OrbitYaw, 0f) * new Vector3(0f, 0f, -OrbitDist);
            // Casts from the target toward the camera spot against room and collider layers; on a
            // hit the camera is placed 0.2 m short of the surface so it does not sit inside walls.
            if (Physics.Raycast(target, dir.normalized, out RaycastHit hit, OrbitDist,
                    StartOfRound.Instance.collidersAndRoomMask))
            {
                cam.transform.position = target + dir.normalized * (hit.distance - 0.2f);
            }
            else
            {
                cam.transform.position = target + dir;
            }

            // Re-aimed every frame, so the watched player's camera position stays centred.
            cam.transform.LookAt(target);
        }

        // ── Visual do fantasma ────────────────────────────────────
        private void UpdateGhostVisual(PlayerControllerB spectated)
        {
            if (GhostVisualObj == null) return;

            BobTimer += Time.deltaTime;
            // Gives a ±0.06 m bob with a period of π seconds.
            float bob = Mathf.Sin(BobTimer * 2f) * 0.06f;

            Vector3 playerPos = spectated.gameplayCamera.transform.position;

            // Flutua ao lado do jogador observado
            Vector3 side = Quaternion.Euler(0f, OrbitYaw + 30f, 0f) * new Vector3(0f, 0f, -0.85f);
            // The side offset is 0.85 m horizontally at the orbit yaw plus 30°, ignoring pitch, so
            // the figure stays level as the camera tilts.
            Vector3 ghostPos = playerPos + side;
            // Height comes from the player's root transform plus 0.45 m, not from the camera
            // height used for x and z.
            ghostPos.y = spectated.transform.position.y + 0.45f + bob;

            GhostVisualObj.transform.position = ghostPos;

            // Sempre olhando para o jogador observado
            Vector3 lookTarget = new Vector3(playerPos.x, GhostVisualObj.transform.position.y, playerPos.z);
            // The look target is flattened to the figure's own height so it turns only about the
            // vertical axis.
            GhostVisualObj.transform.LookAt(lookTarget);

            // Partículas giram em torno do fantasma
            var particles = GhostVisualObj.transform.Find("Particles");
            // Found by the child name set in CreateGhostVisual; renaming that child silently stops
            // the spin of 40 degrees per second.
            if (particles != null)
                particles.Rotate(Vector3.up, 40f * Time.deltaTime, Space.World);
        }

        // ── HUD simples ───────────────────────────────────────────
        private void OnGUI()
        {
            // New GUIStyle objects are built on every OnGUI call while the mode is active.
            if (!IsGhostMode) return;

            // Título estilizado
            GUIStyle titleStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16,
                alignment = TextAnchor.UpperCenter
            };
            titleStyle.normal.textColor = new Color(0.6f, 0.85f, 1f, 0.85f);
            // The rect starts half its width left of screen centre, so the 240-wide label is
            // centred.
            GUI.Label(new Rect(Screen.width / 2f - 120f, 12f, 240f, 30f), "· GHOST MODE ·", titleStyle);

            GUIStyle hintStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                alignment = TextAnchor.UpperCenter
            };
            hintStyle.normal.textColor = new Color(0.75f, 0.75f, 0.75f, 0.55f);
            GUI.Label(new Rect(Screen.width / 2f - 180f, 36f, 360f, 22f),
                "Mouse: Rotacionar | Scroll: Zoom | V: VOIP", hintStyle);
        }

        // ── API Pública (chamada pelos patches) ────────────────────
        internal static void ActivateGhost()
        {
            // Repeated death calls do nothing, so the orbit is not reset and the figure is not
            // rebuilt.
            if (IsGhostMode) return;
            IsGhostMode = true;
            OrbitDist   = 3.5f;
            OrbitYaw    = 0f;
            OrbitPitch  = 15f;
            BobTimer    = 0f;
            CreateGhostVisual();
            LogSource.LogInfo("Ghost mode activated.");
        }

        internal static void DeactivateGhost()
        {
            // No guard here, so the revive and disable patches can call it whether or not the mode
            // is on; it logs each time.
            IsGhostMode = false;
            if (GhostVisualObj != null)
            {
                UnityEngine.Object.Destroy(GhostVisualObj);
                // Destroy only takes effect at the end of the frame, so clearing the reference now
                // makes UpdateGhostVisual stop touching it at once.
                GhostVisualObj = null;
            }
            LogSource.LogInfo("Ghost mode deactivated.");
        }

        // ── Criação do visual fantasmagórico ──────────────────────
        private static void CreateGhostVisual()
        {
            // Removes any earlier figure so only one root exists.
            if (GhostVisualObj != null)
                UnityEngine.Object.Destroy(GhostVisualObj);

            // Created at the world origin; LateUpdate moves it beside the watched player on its
            // first pass.
            GhostVisualObj = new GameObject("GhostMod_Visual");

            // Material translúcido azulado
            var mat = CreateGhostMaterial();

            // Corpo: cápsula simplificada (bastão alto)
            var body = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            body.transform.SetParent(GhostVisualObj.transform);
            body.transform.localPosition = Vector3.zero;
            // Unity's capsule primitive is 1 wide and 2 tall, so the body is 0.13 by 0.44 before
            // the root scale.
            body.transform.localScale = new Vector3(0.13f, 0.22f, 0.13f);
            // Removing the colliders keeps the figure out of physics.
            SafeDestroyCollider(body);
            // Body, head and arms share this one material instance.
            body.GetComponent<Renderer>().material = mat;

            // Cabeça (esfera pequena)
            var head = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            head.transform.SetParent(GhostVisualObj.transform);
            head.transform.localPosition = new Vector3(0f, 0.30f, 0f);
            head.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
            SafeDestroyCollider(head);
            head.GetComponent<Renderer>().material = mat;

            // Braços
            for (int s = -1; s <= 1; s += 2)
            {
                var arm = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                arm.transform.SetParent(GhostVisualObj.transform);
                // s takes only -1 and 1, giving mirrored arms at x ±0.12 tilted +30° and -30°
                // about Z.
                arm.transform.localPosition = new Vector3(s * 0.12f, 0.05f, 0f);
                arm.transform.localScale = new Vector3(0.04f, 0.10f, 0.04f);
                arm.transform.localRotation = Quaternion.Euler(0f, 0f, s * -30f);
                SafeDestroyCollider(arm);
                arm.GetComponent<Renderer>().material = mat;
            }

            // Partículas translúcidas em anel
            var ptcHolder = new GameObject("Particles");
            ptcHolder.transform.SetParent(GhostVisualObj.transform);
            ptcHolder.transform.localPosition = Vector3.zero;

            // A copy, so the particle colour change leaves the body material untouched.
            var ptcMat = new Material(mat);
            ptcMat.color = new Color(0.7f, 0.92f, 1f, 0.45f);
            if (ptcMat.HasProperty("_EmissionColor"))
                ptcMat.SetColor("_EmissionColor", new Color(0.4f, 0.65f, 1f) * 0.7f);

            for (int i = 0; i < 5; i++)
            {
                var ptc = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                ptc.transform.SetParent(ptcHolder.transform);
                // Steps of 72° place five spheres evenly on a ring of radius 0.22, each 0.07
                // higher; the last sits at 288° and 0.33 up.
                float a = i * 72f * Mathf.Deg2Rad;
                ptc.transform.localPosition = new Vector3(
                    Mathf.Sin(a) * 0.22f,
                    0.05f + i * 0.07f,
                    Mathf.Cos(a) * 0.22f
                );
                ptc.transform.localScale = Vector3.one * 0.03f;
                SafeDestroyCollider(ptc);
                ptc.GetComponent<Renderer>().material = ptcMat;
            }

            // Scaling the root last shrinks the children and their offsets; the head at 0.30 ends
            // 0.165 above the root.
            GhostVisualObj.transform.localScale = Vector3.one * 0.55f;
        }

        private static Material CreateGhostMaterial()
        {
            // Usa o shader Standard configurado para transparência
            Shader shader = Shader.Find("Standard");
            // Falls back to older transparent shaders when Standard is not found.
            if (shader == null) shader = Shader.Find("Legacy Shaders/Transparent/Diffuse");
            if (shader == null) shader = Shader.Find("Transparent/Diffuse");

            Material mat = new Material(shader);

            // Modo Transparent (Standard)
            if (mat.HasProperty("_Mode"))
            {
                // Setting _Mode alone does not change Standard's rendering, so the blend factors,
                // depth write and keywords the Standard material inspector would set are applied
                // by hand.
                mat.SetFloat("_Mode", 3f); // Transparent
                mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                mat.SetInt("_ZWrite", 0);
                mat.DisableKeyword("_ALPHATEST_ON");
                mat.EnableKeyword("_ALPHABLEND_ON");
                mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // Queue 3000 is Unity's transparent queue, drawn after opaque geometry.
                mat.renderQueue = 3000;
            }

            // Alpha 0.28 makes the figure mostly see-through.
            mat.color = new Color(0.55f, 0.82f, 1f, 0.28f);

            if (mat.HasProperty("_EmissionColor"))
            {
                // Standard only applies the emission colour when this keyword is on.
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", new Color(0.25f, 0.45f, 0.8f) * 0.4f);
            }

            return mat;
        }

        private static void SafeDestroyCollider(GameObject go)
        {
            var col = go.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
        }

        private static PlayerControllerB GetLocalPlayer()
        {
            if (GameNetworkManager.Instance != null)
                return GameNetworkManager.Instance.localPlayerController;
            return null;
        }
    }

    // ════════════════════════════════════════════════════════════════
    //  PATCHES
    // ════════════════════════════════════════════════════════════════

    [HarmonyPatch(typeof(PlayerControllerB), "KillPlayer")]
    static class Patch_KillPlayer
    {
        [HarmonyPostfix]
        static void Postfix(PlayerControllerB __instance)
        {
            // KillPlayer runs on every player's controller; only the one this client owns and
            // controls starts ghost mode.
            if (__instance.IsOwner && __instance.isPlayerControlled)
                GhostModPlugin.ActivateGhost();
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "UpdatePlayerVoiceEffects")]
    static class Patch_VoiceEffects
    {
        [HarmonyPostfix]
        static void Postfix(StartOfRound __instance)
        {
            PlayerControllerB local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (local == null) return;

            // Adjusts each remote player's voice source after the game's own voice update.
            for (int i = 0; i < __instance.allPlayerScripts.Length; i++)
            {
                PlayerControllerB p = __instance.allPlayerScripts[i];
                if (p == null || p == local) continue;

                // Dead players heard by a living listener get a louder, non-positional voice with
                // reverb.
                if (p.isPlayerDead && !local.isPlayerDead)
                {
                    AudioSource source = p.currentVoiceChatAudioSource;
                    if (source != null)
                    {
                        source.volume     = 0.7f;
                        // A blend of 0 makes the source 2D, so the listener hears it at the same
                        // level at any distance.
                        source.spatialBlend = 0f;
                        source.mute        = false; // não silenciar fantasma
                        // The reverb filter is added once per voice source and removed below when the
                        // player lives again or the listener dies; the check stops a second filter being
                        // stacked on every call.
                        if (source.GetComponent<AudioReverbFilter>() == null)
                        {
                            AudioReverbFilter reverb = source.gameObject.AddComponent<AudioReverbFilter>();
                            reverb.reverbPreset = AudioReverbPreset.Hallway;
                            // Dry level is in millibels; -2 keeps the direct voice almost at full
                            // strength under the reverb.
                            reverb.dryLevel = -2f;
                        }
                        AudioHighPassFilter hp = source.GetComponent<AudioHighPassFilter>();
                        if (hp != null)
                        {
                            hp.enabled = true;
                            // The cutoff is only changed when the source already has a high-pass
                            // filter; none is added here.
                            hp.cutoffFrequency = 600f;
                        }
                    }
                }
                else if (p.currentVoiceChatAudioSource != null)
                {
                    // Players who are alive, or any player once the listener is dead, lose the
                    // added reverb; volume and spatial blend are not restored here.
                    AudioReverbFilter reverb = p.currentVoiceChatAudioSource.GetComponent<AudioReverbFilter>();
                    if (reverb != null) UnityEngine.Object.Destroy(reverb);
                }

                // Sits inside the loop, so the listener's own voice is unmuted once for each other
                // player.
                if (local.isPlayerDead && GhostModPlugin.IsGhostMode)
                {
                    AudioSource self = local.currentVoiceChatAudioSource;
                    if (self != null)
                    {
                        self.mute   = false;
                        self.volume = 1f;
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(PlayerControllerB), "SetSpectatedPlayerEffects")]
    static class Patch_SpectateSwitch
    {
        [HarmonyPostfix]
        static void Postfix(PlayerControllerB __instance)
        {
            if (!GhostModPlugin.IsGhostMode) return;
            // Only the owned, dead controller resets the orbit when the spectated target changes.
            if (!__instance.IsOwner || !__instance.isPlayerDead) return;
            GhostModPlugin.OrbitYaw  = 0f;
            GhostModPlugin.OrbitPitch = 15f;
            GhostModPlugin.OrbitDist  = 3.5f;
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "ReviveDeadPlayers")]
    static class Patch_Revive
    {
        [HarmonyPostfix]
        static void Postfix()
        {
            // Revive ends ghost mode and removes the figure.
            GhostModPlugin.DeactivateGhost();
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "OnDisable")]
    static class Patch_Disconnect
    {
        [HarmonyPostfix]
        static void Postfix()
        {
            // Disabling the round object also clears the mode, so a later round starts without a
            // figure.
            GhostModPlugin.DeactivateGhost();
        }
    }
}
