using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Gives each test a fresh engine and its own data folder.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string m_dataDir;

    /// <summary>The engine starts with the project's physics settings (the host's, example/BootScene.cs).</summary>
    static EngineTest()
    {
        BootScene.SetPhysics();
    }

    protected EngineTest()
    {
        m_dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(m_dataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_dataDir);
        EngineLoop.Reset();
        EngineLoop.SceneBuilder = null;
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("Test");
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(m_dataDir, true); } catch (IOException) { }
    }
}
