#if DRAGONSG_PUBLIC_BUILD
using System;

public class MilenorInitSystemMock : IMilenorInitSystem
{
    public MilenorInitSystemMock() { }

    public void Init(IMilenorSystem[] in_systems, Action in_completeDelegate)
    {
        int initCount = in_systems.Length;

        foreach (IMilenorSystem system in in_systems)
        {
            system.Init(null, () =>
            {
                --initCount;
                if (initCount <= 0)
                {
                    in_completeDelegate.Invoke();
                }
            });
        }        
    }

    public void InitPostSession(IMilenorSystem[] in_systems, Action in_completeDelegate)
    {
        int initCount = in_systems.Length;

        foreach (IMilenorSystem system in in_systems)
        {
            system.InitPostSession(null, () =>
            {
                --initCount;
                if (initCount <= 0)
                {
                    in_completeDelegate.Invoke();
                }
            });
        }        
    }

    public void RegisterTestDevice()
    { }

    public void RequestNewServiceManager()
    { }

    public void UpdateApplication()
    { }

    public void OnApplicationPause(bool in_paused)
    { }

    public void CleanUp()
    { }
}
#endif
