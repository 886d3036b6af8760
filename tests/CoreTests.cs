/*
 * Drives Core, created as MelonLoader does, through its callbacks over the stand-in scene.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Il2Cpp;
using Il2CppActiveRagdoll;
using MelonLoader;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stand-in scene and winmm are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CoreTests
{
    private readonly MelonMod _core = (MelonMod)Activator.CreateInstance(
        Assembly.Load("HealOnKill").GetCustomAttribute<MelonInfoAttribute>().SystemType);
    private PlayerHealthManager _player;

    /// <summary>
    /// Queries go through winmm's MCI string interface to the device alias healonkill, so these
    /// checks run only on Windows.
    /// </summary>
    [DllImport("winmm.dll")]
    private static extern int mciSendStringA(string cmd, StringBuilder buf, int size, IntPtr callback);

    public CoreTests() { Start(); }
    private static GameObject Flash() { return Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == "HealFlash"); }

    private static string Status(string what)
    {
        StringBuilder sb = new StringBuilder(16);
        // A nonzero MCI error, as when no device with that alias is open, reads as "closed"; the
        // reply holds at most 15 characters.
        return mciSendStringA("status healonkill " + what, sb, 16, IntPtr.Zero) == 0 ? sb.ToString() : "closed";
    }

    // Clears the scene and starts Core on a new game folder, whose heal.wav holds wav if given.
    private void Start(string wav = null)
    {
        foreach (Object o in Object.FindObjectsOfType<Object>()) Object.Destroy(o);
        // A new temporary folder per call keeps a heal.wav from an earlier Start from being found.
        string game = Directory.CreateTempSubdirectory().FullName + "/";
        Application.dataPath = Directory.CreateDirectory(game + "Game_Data").FullName;
        if (wav != null) File.WriteAllText(Directory.CreateDirectory(game + "Mods/HealOnKill").FullName + "/heal.wav", wav);
        _core.OnInitializeMelon();
    }

    // Loads a scene beside what is left: a player at health of 100, then living enemies.
    private StickHealth[] Scene(float health, int enemies, StereoTargetEyeMask eye = StereoTargetEyeMask.Both, bool shader = true)
    {
        if (shader) new Shader().name = "Sprites/Default";
        new GameObject().AddComponent<Camera>().stereoTargetEye = eye;
        _player = new GameObject().AddComponent<PlayerHealthManager>();
        (_player.startHealth, _player.health) = (100f, health);
        StickHealth[] e = Enumerable.Range(0, enemies).Select(_ => new GameObject().AddComponent<StickHealth>()).ToArray();
        _core.OnSceneWasLoaded(0, "test");
        return e;
    }

    // A frame of 0.1 s scans.
    private void Frames(int count, float dt = 0.1f)
    {
        Time.unscaledDeltaTime = dt;
        for (int i = 0; i < count; i++) _core.OnUpdate();
    }

    // A scan sees the enemy alive, it dies, and the next scan sees it dead.
    private void Kill(StickHealth enemy)
    {
        Frames(1);
        enemy.isDead = true;
        Frames(1);
    }

    [Fact]
    public void KillHealsTwelvePercentCappedButNotForEnemyDeadAtFirstScan()
    {
        StickHealth[] e = Scene(50f, 3);
        // e[2] is dead before the first scan, so it never counts as a kill.
        e[2].isDead = true;
        Kill(e[0]);
        // 50 plus 12 % of startHealth 100 gives 62.
        Assert.Equal(62f, _player.health);
        _player.health = 95f;
        Kill(e[1]);
        // 95 plus 12 would be 107, capped at startHealth 100.
        Assert.Equal(100f, _player.health);
    }

    [Fact]
    public void HealShowsGreenQuadOnStereoCameraFadingOverFlashTime()
    {
        Kill(Scene(50f, 1)[0]);
        Frames(1, 0.01f);
        GameObject quad = Flash();
        Color c = quad.GetComponent<Renderer>().material.color;
        // The quad is expected active, full green and still just above 0.2 alpha after a 0.01 s
        // frame.
        Assert.True(quad.activeSelf && c.g == 1f && c.a > 0.2f && c.a < 0.22f);
        // It hangs under the camera's transform.
        Assert.Same(Object.FindFirstObjectByType<Camera>().transform, quad.transform.parent);
        Frames(5, 0.01f);
        Assert.True(quad.GetComponent<Renderer>().material.color.a < c.a);
        Frames(11, 0.01f);
        // By 0.17 s after the kill frame the quad is turned off.
        Assert.False(quad.activeSelf);
    }

    [Fact]
    public void NoQuadAtFullHealthOrWithoutStereoCameraOrShader()
    {
        // Each case removes one condition: full health, a camera not rendering both eyes, or no
        // Sprites/Default shader.
        foreach ((float health, StereoTargetEyeMask eye, bool shader) in new[] {
            (100f, StereoTargetEyeMask.Both, true), (50f, StereoTargetEyeMask.Left, true), (50f, StereoTargetEyeMask.Both, false) })
        {
            Start();
            Kill(Scene(health, 1, eye, shader)[0]);
            Frames(2);
            Assert.Null(Flash());
            // The heal still applies: 100 stays 100, 50 becomes 62.
            Assert.Equal(Math.Min(100f, health + 12f), _player.health);
        }
    }

    [Fact]
    public void SceneLoadDropsQuadDeathTablePlayerAndCamera()
    {
        StickHealth[] e = Scene(50f, 2);
        Kill(e[0]);
        Frames(1);
        Object.Destroy(_player.gameObject);
        // The quad's parent is the camera, so this drops the old camera as a scene change would,
        // along with the player above.
        Object.Destroy(Flash().transform.parent.gameObject);
        // e[1] outlives the load and is dead at the new scene's first scan.
        e[1].isDead = true;
        StickHealth[] next = Scene(50f, 1);
        Assert.Null(Flash());
        Kill(next[0]);
        Frames(1);
        // 62 means only next[0] healed the new player; e[1] did not count.
        Assert.Equal(62f, _player.health);
        // A new quad is made on the new camera.
        Assert.Same(Object.FindFirstObjectByType<Camera>().transform, Flash().transform.parent);
    }

    [Fact]
    public void HealPlaysWaveAtVolume900UntilQuitAndHealsWithoutOne()
    {
        // No file and a file that is not a wave leave the device closed; the short RIFF and WAVE
        // text gets it playing.
        foreach ((string wav, string mode) in new[] { (null, "closed"), ("no wave", "closed"), ("RIFF\x04\0\0\0WAVE", "playing") })
        {
            Start(wav);
            Kill(Scene(50f, 1)[0]);
            Assert.Equal(62f, _player.health);
            Assert.Equal(mode, Status("mode"));
        }
        // The volume is read from the device still open from the last case.
        Assert.Equal("900", Status("volume"));
        _core.OnApplicationQuit();
        Assert.Equal("closed", Status("mode"));
    }
}
