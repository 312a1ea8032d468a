// One test a job of GhostMod, run through the plug-in as the start joins it: loaded once as a component, a fresh
// round for each test, and the host events that call the game's patched methods and send LateUpdate and OnGUI.
using System;
using System.IO;
using System.Linq;
using GhostMod;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class GhostModTests : IDisposable
{
    /// <summary>
    /// Filled once by the static constructor, so the plug-in is loaded and patches the game once
    /// for all tests, and its load message is kept for the load test.
    /// </summary>
    private static readonly string LoadLog;

    static GhostModTests() => LoadLog = Output(Program.Load);

    /// <summary>
    /// Each test gets a fresh round. Dispose sends leave, which the last test shows ends ghost mode
    /// and removes the figure before the next round.
    /// </summary>
    public GhostModTests() => Program.SetUpRound();

    public void Dispose() => Program.Handle("leave");

    /// <summary>
    /// Console.Out is restored in finally, so output after a failing action still goes to the real
    /// console.
    /// </summary>
    private static string Output(Action action)
    {
        var before = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); } finally { Console.SetOut(before); }
        return output.ToString();
    }

    private static void Handle(params string[] events)
    {
        foreach (var line in events) Program.Handle(line);
    }

    /// <summary>
    /// Passes when the two points are less than 0.01 units apart.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 0.01f, $"{actual}, not {expected}");

    private static Transform Camera => StartOfRound.Instance.spectateCamera.transform;
    private static Vector3 Eyes(int player) => Program.Players[player].gameplayCamera.transform.position;
    /// <summary>
    /// The orbit's distance, yaw and pitch, compared as one tuple.
    /// </summary>
    private static (float, float, float) Orbit => (GhostModPlugin.OrbitDist, GhostModPlugin.OrbitYaw, GhostModPlugin.OrbitPitch);

    [Fact]
    public void LoadsAndPatchesTheFiveGameMethods()
    {
        Assert.Contains("[Info: GhostMod] GhostMod v1.0.0 loaded!", LoadLog);
        // Harmony lists every patched method, and the ordinal sort keeps the comparison
        // independent of patch order.
        Assert.Equal(new[] { "KillPlayer", "OnDisable", "ReviveDeadPlayers", "SetSpectatedPlayerEffects", "UpdatePlayerVoiceEffects" },
            Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void TheLocalPlayersDeathBuildsOneGhostFigure()
    {
        // Another player's death does not start ghost mode; the local player's death does.
        Handle("die 1");
        Assert.False(GhostModPlugin.IsGhostMode);

        Handle("die 0");
        Assert.True(GhostModPlugin.IsGhostMode);
        Assert.Equal((3.5f, 0f, 15f), Orbit);
        var figure = GhostModPlugin.GhostVisualObj.transform;
        // Renderers come back in scene order here, which is the order the parts were made.
        Assert.Equal(new[] { "Capsule", "Sphere", "Capsule", "Capsule", "Sphere", "Sphere", "Sphere", "Sphere", "Sphere" },
            figure.GetComponentsInChildren<Renderer>().Select(r => r.gameObject.name));
        Assert.Equal(5, figure.Find("Particles").GetComponentsInChildren<Renderer>().Length);
        // The engine here gives every primitive part a Collider, so an empty list means each one
        // was removed.
        Assert.Empty(figure.GetComponentsInChildren<Collider>());
        Near(Vector3.one * 0.55f, figure.localScale);

        // Dying again while already a ghost keeps the same figure instead of building another.
        Handle("die 0");
        Assert.Same(figure, GhostModPlugin.GhostVisualObj.transform);
    }

    [Fact]
    public void TheOrbitCameraTurnsWithMouseAndWheelAndStopsShortOfWalls()
    {
        Handle("die 0", "spectate 2", "frame 0 0 0");
        // With distance 3.5 and pitch 15 the camera sits 3.5 · sin 15 ≈ 0.91 above the watched
        // eyes and 3.5 · cos 15 ≈ 3.38 behind them along -z at yaw 0, and it looks at them.
        Near(Eyes(2) + new Vector3(0f, 0.91f, -3.38f), Camera.position);
        Near((Eyes(2) - Camera.position).normalized, Camera.forward);

        Cursor.lockState = CursorLockMode.None;
        // With the cursor unlocked, a frame's mouse input leaves the orbit unchanged.
        Handle("frame 30 30 0");
        Assert.Equal((3.5f, 0f, 15f), Orbit);
        Cursor.lockState = CursorLockMode.Locked;
        Handle("frame 10 -100 10");
        Assert.Equal((0.8f, 25f, 75f), Orbit);

        // Changing target puts the orbit back to 3.5, 0, 15 before the wall check.
        Handle("spectate 1", "frame 0 0 0");
        // Find returns the first wall in the scene list; every round places its wall at the same
        // spot.
        var wall = GameObject.Find("Wall").transform;
        // Player 1's eyes are at z = 0 and the wall's near face is at z = -1.9, so the ray pitched
        // 15 degrees meets it after 1.9 / cos 15 ≈ 1.97. The camera stops 0.2 short, at ≈ 1.77
        // instead of 3.5.
        float toWall = (Eyes(1).z - wall.position.z - wall.localScale.z / 2) / Mathf.Cos(15f * Mathf.Deg2Rad);
        Assert.Equal(toWall - 0.2f, (Camera.position - Eyes(1)).magnitude, 0.01f);

        var pose = Camera.position;
        // Once the watched player is dead as well, a frame with mouse input neither moves the
        // camera nor turns the orbit.
        Handle("die 1", "frame 30 0 0");
        Assert.Equal(pose, Camera.position);
        Assert.Equal(0f, GhostModPlugin.OrbitYaw);
    }

    [Fact]
    public void TheFigureFloatsBesideTheWatchedPlayerFacingThem()
    {
        Handle("die 0", "spectate 2", "frame 12 0 0");
        var figure = GhostModPlugin.GhostVisualObj.transform;
        // The expected spot is 0.85 units behind player 2's eyes, turned 60 degrees about Y: an
        // offset of (-0.74, 0, -0.43) from (6, 1.6, 0), so about (5.26, y, -0.43). Only x and z
        // are compared here, and the height is checked next.
        var beside = Eyes(2) + Quaternion.Euler(0f, 60f, 0f) * new Vector3(0f, 0f, -0.85f);
        Near(new Vector3(beside.x, figure.position.y, beside.z), figure.position);
        // The figure's height above the player's feet may be up to 0.06 from 0.45 either way.
        Assert.Equal(0.45f, figure.position.y - Program.Players[2].transform.position.y, 0.06f);
        // Facing is checked on the level: the eyes are moved to the figure's own height before the
        // direction is taken.
        Near((new Vector3(Eyes(2).x, figure.position.y, Eyes(2).z) - figure.position).normalized, figure.forward);

        var particles = figure.Find("Particles");
        var turn = particles.localRotation;
        // One more frame must turn the particle group, so its local rotation differs from the
        // saved one.
        Handle("frame 0 0 0");
        Assert.NotEqual(turn, particles.localRotation);
    }

    [Fact]
    public void TheHudShowsOnlyWhileAGhost()
    {
        // Before any death, a frame prints no label at all.
        Assert.DoesNotContain("label", Output(() => Handle("frame 0 0 0")));
        Handle("die 0");
        var hud = Output(() => Handle("frame 0 0 0"));
        Assert.Contains("· GHOST MODE ·", hud);
        Assert.Contains("Mouse: Rotacionar | Scroll: Zoom | V: VOIP", hud);
    }

    [Fact]
    public void DeadPlayersAreHeardEverywhereByTheLiving()
    {
        var voices = Program.Players.Select(p => p.currentVoiceChatAudioSource).ToArray();
        // Volume and mute are moved off their set-up values first, so the assertions show what the
        // voice event changed.
        voices[0].volume = 0.5f;
        voices[1].mute = true;
        Handle("die 0", "die 1", "voice");
        Assert.Equal((1f, false), (voices[0].volume, voices[0].mute));
        Assert.Equal((1f, 1f, true), (voices[1].volume, voices[1].spatialBlend, voices[1].mute));

        Handle("revive", "die 1", "die 2", "voice", "voice");
        Assert.Equal((0.7f, 0f, false), (voices[1].volume, voices[1].spatialBlend, voices[1].mute));
        // Two voice events in a row still leave only one reverb filter under player 1's voice
        // object.
        Assert.Single(voices[1].GetComponentsInChildren<AudioReverbFilter>());
        Assert.Null(voices[1].GetComponent<AudioHighPassFilter>());
        // GetComponent gives the filter added at round set-up, which now reads 600 Hz instead of
        // 5000.
        Assert.Equal(600f, voices[2].GetComponent<AudioHighPassFilter>().cutoffFrequency);

        Handle("revive", "voice");
        // After revive, the reverb filter is gone from player 1's voice object.
        Assert.Null(voices[1].GetComponent<AudioReverbFilter>());
    }

    [Fact]
    public void WatchingAnotherPlayerResetsTheOrbit()
    {
        // Mouse and wheel move the orbit while player 2 is watched; switching to player 1 brings
        // back the starting values.
        Handle("die 0", "spectate 2", "frame 20 -4 0.2", "spectate 1");
        Assert.Equal((3.5f, 0f, 15f), Orbit);
    }

    [Theory]
    [InlineData("revive")]
    [InlineData("leave")]
    public void ReviveOrLeavingTheRoundEndsTheGhost(string end)
    {
        // revive calls ReviveDeadPlayers and leave sends OnDisable; either must end ghost mode and
        // remove the figure from the scene.
        Handle("die 0", end);
        Assert.False(GhostModPlugin.IsGhostMode);
        Assert.Null(GameObject.Find("GhostMod_Visual"));
    }
}
