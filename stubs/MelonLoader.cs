/*
 * Stand-in for MelonLoader: the mod base class whose callbacks it calls, and the attribute naming it.
 */
using System;

namespace MelonLoader;

public abstract class MelonMod
{
    public virtual void OnInitializeMelon() { }
    public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
    public virtual void OnUpdate() { }
    public virtual void OnApplicationQuit() { }
}

[AttributeUsage(AttributeTargets.Assembly)]
public class MelonInfoAttribute : Attribute
{
    public Type SystemType { get; }

    public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
    {
        SystemType = type;
    }
}
