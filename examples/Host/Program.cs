/*
 * Plays MelonLoader's part for HealOnKill, and the game's from the commands on standard input.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Il2Cpp;
using Il2CppActiveRagdoll;
using MelonLoader;
using UnityEngine;
using Object = UnityEngine.Object;

// The mod finds its folder through the game's data folder.
Application.dataPath = Directory.CreateDirectory(Path.Combine(args.Length > 0 ? args[0] : ".", "Game_Data")).FullName;
// The mod class named by the HealOnKill assembly's MelonInfo attribute is built with its
// parameterless constructor and initialized before any scene exists.
MelonMod mod = (MelonMod)Activator.CreateInstance(Assembly.Load("HealOnKill").GetCustomAttribute<MelonInfoAttribute>().SystemType);
mod.OnInitializeMelon();
PlayerHealthManager player = null;
StickHealth[] enemies = { };
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Every argument after the command becomes its value if it parses as a non-negative int, else
    // -1, so "kill x" gives n = [-1] and fails the check below.
    int[] n = w.Skip(1).Select(x => int.TryParse(x, out int v) && v >= 0 ? v : -1).ToArray();
    // The command with its count of numbers, as "kill1".
    string cmd = w.FirstOrDefault() + n.Length;
    // A blank line gives cmd "0" and is refused; kill is also refused when its index is past the
    // enemies, as "kill 3" with three of them.
    if (n.Contains(-1) || cmd is not ("scene3" or "kill1" or "frames1") || (cmd == "kill1" && n[0] >= enemies.Length))
    {
        Console.WriteLine("commands: scene START HEALTH ENEMIES | kill N | frames N | quit");
        continue;
    }
    if (cmd == "scene3")
    {
        // Every live object goes first, so the previous scene's player, enemies, camera and flash
        // do not carry over.
        foreach (Object old in Object.FindObjectsOfType<Object>()) Object.Destroy(old);
        new Shader().name = "Sprites/Default";
        Camera cam = new GameObject().AddComponent<Camera>();
        (cam.stereoTargetEye, cam.fieldOfView, cam.aspect) = (StereoTargetEyeMask.Both, 60f, 1f);
        player = new GameObject().AddComponent<PlayerHealthManager>();
        (player.startHealth, player.health) = (n[0], n[1]);
        enemies = Enumerable.Range(0, n[2]).Select(_ => new GameObject().AddComponent<StickHealth>()).ToArray();
        // The mod hears of the load only after the player, enemies and camera exist.
        mod.OnSceneWasLoaded(1, "scene");
    }
    else if (cmd == "kill1")
        enemies[n[0]].isDead = true;
    else
    {
        // Each frame advances 1/60 s, so "frames 60" is one second of unscaled time.
        Time.unscaledDeltaTime = 1f / 60f;
        for (int i = 0; i < n[0]; i++) mod.OnUpdate();
    }
    GameObject flash = Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == "HealFlash");
    string state = flash == null ? "none" : flash.activeSelf ? $"on, alpha {flash.GetComponent<Renderer>().material.color.a:0.000}" : "off";
    Console.WriteLine(player == null ? "no scene" : $"health {player.health}/{player.startHealth}, flash {state}");
}
mod.OnApplicationQuit();
