using System;
using System.IO;
using UnityEngine.StandIn;

// Starts each test on a fresh engine whose Resources folder is the tests' own data (tests/Data/Resources: the plain
// configs, views and tiles that the battle and city code read); Dispose points the engine back at the game's folder.
public abstract class TestBoot : IDisposable
{
    readonly string m_resources = Engine.ResourcesPath;

    protected TestBoot()
    {
        Engine.Reset();
        Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Data", "Resources");
    }

    public void Dispose() => Engine.ResourcesPath = m_resources;
}
