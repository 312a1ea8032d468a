// Stand-ins for Unity.Netcode's NetworkBehaviour and the game's own classes that GhostMod reads and patches;
// the host sets their state. The patched methods are never inlined, so the patches always run.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Settable in this stub so the host picks the owner; in Netcode it is read-only and set by
        /// the network.
        /// </summary>
        public bool IsOwner { get; set; }
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : Unity.Netcode.NetworkBehaviour
    {
        public bool isPlayerDead, isPlayerControlled;
        public PlayerControllerB spectatedPlayerScript;
        public Camera gameplayCamera;
        public AudioSource currentVoiceChatAudioSource;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayer() => isPlayerDead = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSpectatedPlayerEffects() { }
    }
}

public class StartOfRound : Unity.Netcode.NetworkBehaviour
{
    public static StartOfRound Instance;
    public Camera spectateCamera;
    public int collidersAndRoomMask;
    public PlayerControllerB[] allPlayerScripts;

    private void Awake() => Instance = this;

    /// <summary>
    /// Empty in this stub; the game's method adjusts each player's voice audio.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlayerVoiceEffects() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReviveDeadPlayers()
    {
        foreach (var player in allPlayerScripts) player.isPlayerDead = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDisable() { }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
}
