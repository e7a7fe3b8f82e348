using System;
using UnityEngine;

/// <summary>
/// Builds the app-wide systems that the meta jobs use as the boot scene holds them: the online systems on
/// MilenorInitSystem's object, initialised through it, and the others one GameObject each.
/// </summary>
public abstract class MetaTest : EngineTest
{
    protected MetaTest()
    {
        Rcs.ServicePayment.PaymentsApproved = false;
        Rcs.ServicePayment.Catalog.Clear();
    }

    /// <summary>Creates one object holding the given components, woken together.</summary>
    protected static GameObject Create(string in_name, params Type[] in_types)
    {
        GameObject go = new GameObject(in_name);
        go.SetActive(false);
        foreach (Type type in in_types)
        {
            go.AddComponent(type);
        }
        go.SetActive(true);
        return go;
    }

    /// <summary>The online systems, initialised and signed in as MilenorSyncSystem does, plus the systems the meta jobs call.</summary>
    protected static void CreateOnlineSystems()
    {
        Create("AudioSystem", typeof(AudioSystem));
        Create("AnalyticsEventSystem", typeof(AnalyticsEventSystem));
        Create("NotificationSystem", typeof(NotificationSystem));
        Create("MilenorInitSystem", typeof(MilenorInitSystem), typeof(LocalUserSystem), typeof(ServerTime),
            typeof(IAPSystem), typeof(LeaderboardSystem), typeof(OnlineStorageSystem));
        bool initialised = false;
        AppSingleton<MilenorInitSystem>.GetInstance().Init(() => initialised = true);
        bool loggedIn = false;
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => loggedIn = true, null, null);
        EngineLoop.RunUntil(() => loggedIn, 100);
        if (!initialised || !loggedIn)
        {
            throw new InvalidOperationException("online systems did not initialise and sign in");
        }
    }
}
