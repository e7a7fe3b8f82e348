/*
 * Rotates the pig island door open. The door starts open when the player's highest unlocked level
 * on that island has a LevelIndex above 1. Otherwise it swings open with a bouncing tween once
 * game events show that the map started with that island's first level as highest and the map
 * ceremony then finished or was skipped. It subscribes to GameEventSystem in Awake and
 * unsubscribes in OnDestroy.
 */
using DG.Tweening;
using UnityEngine;

public class PiggyIslandDoor : MonoBehaviour
{
    private const float k_swingTime = 0.46f;

    private Transform m_transform;
    private bool m_isOpenOnEntry;
    private bool m_areOnCorrectLevel;
    private readonly Vector3 k_openRotation = new Vector3(-90f, 110f, 0f);
    /// <summary>
    /// Matches the event name raised when the map starts with level 1 of the pig island as the
    /// highest level.
    /// </summary>
    private readonly string k_levelEventName = "MapStartedWithHighestLevel_" + LevelsListSystem.k_pigIslandName + "_1";

    public void Awake()
    {
        m_transform = GetComponent<Transform>();

        m_isOpenOnEntry = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(LevelsListSystem.k_pigIslandName).HasValue() && AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(LevelsListSystem.k_pigIslandName).GetValue().LevelIndex > 1;

        if(m_isOpenOnEntry)
        {
            m_transform.localRotation = Quaternion.Euler(k_openRotation);
        }

        AppSingleton<GameEventSystem>.GetInstance().OnEvent += OnEvent;
    }

    public void OnDestroy()
    {
        if(AppSingleton<GameEventSystem>.GetInstance() != null 
        && AppSingleton<GameEventSystem>.GetInstance().OnEvent != null)
        {
            AppSingleton<GameEventSystem>.GetInstance().OnEvent -= OnEvent;
        }
    }

    private void OnEvent(string in_eventName)
    {
        if(!m_isOpenOnEntry)
        {
            if(in_eventName == k_levelEventName)
            {
                // This event must arrive before the ceremony event for the door to open, and the
                // flag is never cleared once set.
                m_areOnCorrectLevel = true;
            }

            if(in_eventName == "MapCeremonyFinishedOrDidNotHappen" && m_areOnCorrectLevel)
            {
                m_transform.DOLocalRotate(k_openRotation, k_swingTime).SetEase(Ease.OutBounce);
            }
        }
    }
}
