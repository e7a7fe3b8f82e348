/*
 * Checks that AppSingleton keeps the first TimedEventSystem added, removes only the duplicate
 * component while leaving its GameObject alive, and that the kept instance outlives a scene load.
 */
using UnityEngine;
using Xunit;

public class SingletonTests : EngineTest
{
    [Fact]
    public void AppSingletonKeepsTheFirstInstanceAcrossSceneLoads()
    {
        GameObject first = new GameObject("first");
        TimedEventSystem system = first.AddComponent<TimedEventSystem>();
        GameObject second = new GameObject("second");
        TimedEventSystem duplicate = second.AddComponent<TimedEventSystem>();
        // One tick lets the duplicate's removal take effect before the checks.
        EngineLoop.Tick(0.02f);

        Assert.Same(system, AppSingleton<TimedEventSystem>.GetInstance());
        // Unity's overloaded == reports destroyed objects as null.
        Assert.True(duplicate == null);
        Assert.True(second != null);

        UnityEngine.SceneManagement.SceneManager.LoadSceneNow("Next");
        Assert.Same(system, AppSingleton<TimedEventSystem>.GetInstance());
        Assert.True(second == null);
    }
}
