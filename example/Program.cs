// The start: does the mod loader's and the game's part around GhostMod, and no more. It loads the plug-in as a
// component, sets up a round and does the host events read from standard input, one a line.
using System;
using System.Globalization;
using System.Linq;
using GameNetcodeStuff;
using GhostMod;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Holds the plug-in; each frame event sends LateUpdate and then OnGUI to this object's
    /// MonoBehaviours.
    /// </summary>
    public static GameObject Loader;
    public static StartOfRound Round;
    public static PlayerControllerB[] Players;

    /// <summary>
    /// Load runs before SetUpRound, so the plug-in's Awake runs while no round, players or managers
    /// exist yet. Events are then read until standard input ends, when ReadLine gives null.
    /// </summary>
    public static void Main()
    {
        Load();
        SetUpRound();
        for (string line; (line = Console.ReadLine()) != null;) Handle(line);
    }

    // As the loader does: the plug-in added to a GameObject, which runs its Awake.
    public static void Load()
    {
        Loader = new GameObject("BepInEx_Manager");
        Loader.AddComponent<GhostModPlugin>();
    }

    // Three controlled players 3 units apart, player 0 the local one, and a wall 2 units behind player 1.
    public static void SetUpRound()
    {
        // Players stand at x = 0, 3 and 6 with identity rotation and unit scale, so their eyes end
        // up at (0, 1.6, 0), (3, 1.6, 0) and (6, 1.6, 0).
        Players = Enumerable.Range(0, 3).Select(i =>
        {
            var player = new GameObject("Player " + i).AddComponent<PlayerControllerB>();
            player.transform.position = new Vector3(3f * i, 0f, 0f);
            player.isPlayerControlled = true;
            // Only player 0 is owned, the same player that becomes
            // GameNetworkManager.localPlayerController below.
            player.IsOwner = i == 0;
            player.gameplayCamera = new GameObject("Eyes " + i).AddComponent<Camera>();
            player.gameplayCamera.transform.SetParent(player.transform);
            player.gameplayCamera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            // The voice source sits on the player's own object, which is where the voice event
            // looks for reverb and high-pass filters.
            player.currentVoiceChatAudioSource = player.gameObject.AddComponent<AudioSource>();
            player.currentVoiceChatAudioSource.spatialBlend = 1f;
            // The local player does not hear its own voice.
            player.currentVoiceChatAudioSource.mute = i == 0;
            return player;
        }).ToArray();
        // Only player 2 starts with a high-pass filter, at the default 5000 Hz. The voice event
        // prints its cutoff, and prints none for a player without a filter.
        Players[2].gameObject.AddComponent<AudioHighPassFilter>();

        // The wall spans x 0 to 6, y -1 to 3 and z -2.1 to -1.9, so its near face is 1.9 units
        // along -z from player 1's eyes at z = 0.
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.name = "Wall";
        wall.layer = 8;
        wall.transform.position = new Vector3(3f, 1f, -2f);
        wall.transform.localScale = new Vector3(6f, 4f, 0.2f);

        Round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        Round.spectateCamera = new GameObject("SpectateCamera").AddComponent<Camera>();
        // 1 << 8 is 256, a mask with only the wall's layer set; the players and their cameras stay
        // on layer 0 and carry no collider.
        Round.collidersAndRoomMask = 1 << wall.layer;
        Round.allPlayerScripts = Players;
        // AddComponent runs Awake first, which sets GameNetworkManager.Instance; only then is the
        // local player assigned.
        new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = Players[0];

        // Locked by default; the tests unlock it to show that mouse input then leaves the orbit
        // alone.
        Cursor.lockState = CursorLockMode.Locked;
        // A fixed step of 60 frames a second, since nothing here advances time on its own.
        Time.deltaTime = 1f / 60f;
    }

    /// <summary>
    /// Each event is its words split on spaces. An empty or unknown line, a missing argument, a
    /// non-number or a player index outside 0 to 2 ends at the usage line instead of throwing.
    /// </summary>
    public static void Handle(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.FirstOrDefault())
            {
                case "die":
                    Players[int.Parse(words[1])].KillPlayer();
                    // Each handled event returns, so only unknown events and caught errors reach
                    // the usage line.
                    return;
                case "spectate":
                    Players[0].spectatedPlayerScript = Players[int.Parse(words[1])];
                    Players[0].SetSpectatedPlayerEffects();
                    return;
                case "frame":
                    // The invariant culture makes "0.2" parse the same under any locale. The axes
                    // stay set until the next frame event replaces them.
                    Input.axes["Mouse X"] = float.Parse(words[1], CultureInfo.InvariantCulture);
                    Input.axes["Mouse Y"] = float.Parse(words[2], CultureInfo.InvariantCulture);
                    Input.axes["Mouse ScrollWheel"] = float.Parse(words[3], CultureInfo.InvariantCulture);
                    // One frame: LateUpdate runs before OnGUI, then the spectate camera and the
                    // figure are printed.
                    Loader.SendMessage("LateUpdate");
                    Loader.SendMessage("OnGUI");
                    var camera = Round.spectateCamera.transform;
                    // The figure is found by name, so "figure none" is printed whenever no object
                    // of that name is left in the scene.
                    var figure = GameObject.Find("GhostMod_Visual");
                    Console.WriteLine($"camera {camera.position} forward {camera.forward}");
                    Console.WriteLine(figure == null ? "figure none" : $"figure {figure.transform.position}");
                    return;
                case "voice":
                    // The game's voice method runs first, so the printed state shows whatever the
                    // patches on it changed.
                    Round.UpdatePlayerVoiceEffects();
                    foreach (var player in Players)
                    {
                        var voice = player.currentVoiceChatAudioSource;
                        var highPass = voice.GetComponent<AudioHighPassFilter>();
                        Console.WriteLine($"{player.gameObject.name} voice volume {voice.volume:F2} spatialBlend {voice.spatialBlend:F2} " +
                            $"mute {voice.mute} reverb {voice.GetComponent<AudioReverbFilter>() != null} " +
                            $"highPass {(highPass == null ? "none" : highPass.cutoffFrequency + " Hz")}");
                    }
                    return;
                case "revive":
                    Round.ReviveDeadPlayers();
                    return;
                case "leave":
                    // Leaving is imitated by sending OnDisable to the round's object. SendMessage
                    // here also reaches private methods.
                    Round.gameObject.SendMessage("OnDisable");
                    return;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
        }
        // Reached only by falling through the switch or by a caught parse or index error.
        Console.WriteLine("events: die N | spectate N | frame DX DY WHEEL | voice | revive | leave");
    }
}
