using System;
using UnityEngine;

public class VillageBuilding
{
    public enum State
    {
        NONE = -1,
        LOCKED,
        UNLOCKED,
        BUILT,
        TOTAL
    }

    public enum Type
    {
        NONE = -1,
        AIMLINE,
        STICKY,
        WARP,
        ICEWAND,
        BOUNCY,
        TOTAL
    }

    public class PersistentData
    {
        private State m_buildingState;
        private Type m_buildingType;
        private long m_lastCollectTime;
        private int m_minutesTilNextCollect;

        public PersistentData(Type in_type)
        {
            m_buildingType = in_type;
            m_buildingState = State.LOCKED;
            m_lastCollectTime = DateTime.UtcNow.ToFileTimeUtc();
            m_minutesTilNextCollect = 0;
        }

        public PersistentData()
        {
        }

        public State BuildingState
        {
            get
            {
                return m_buildingState;
            }
            set
            {
                m_buildingState = value;
            }
        }

        public Type BuildingType
        {
            get
            {
                return m_buildingType;
            }
            set
            {
                m_buildingType = value;
            }
        }

        public long LastCollectTime
        {
            get
            {
                return m_lastCollectTime;
            }
            set
            {
                m_lastCollectTime = value;
            }
        }

        public int MinutesTilNextCollect
        {
            get
            {
                return m_minutesTilNextCollect;
            }
            set
            {
                m_minutesTilNextCollect = value;
            }
        }

        public void Unlock()
        {
            m_buildingState = State.UNLOCKED;
            m_lastCollectTime = DateTime.UtcNow.ToFileTimeUtc();
            m_minutesTilNextCollect = 0;
        }
    }

    private const string k_powerUpAimline = "Aimline";
    private const string k_powerUpSticky = "Sticky";
    private const string k_powerUpWarp = "Warp";
    private const string k_powerUpIcewand = "Icewand";
    private const string k_powerUpBouncy = "Bouncy";

    private PersistentData m_data;

    public VillageBuilding(PersistentData in_data)
    {
        m_data = in_data;
    }

    public VillageBuilding(Type in_type)
    {
        m_data = new PersistentData(in_type);
    }

    public State BuildingState
    {
        get
        {
            return m_data.BuildingState;
        }
        private set
        {
            m_data.BuildingState = value;
        }
    }

    public Type BuildingType
    {
        get
        {
            return m_data.BuildingType;
        }
    }

    public DateTime LastCollectTime
    {
        get
        {
            return DateTime.FromFileTimeUtc(m_data.LastCollectTime);
        }
        private set
        {
            m_data.LastCollectTime = value.ToFileTimeUtc();
        }
    }

    public int MinutesTilNextCollect
    {
        get
        {
            return m_data.MinutesTilNextCollect;
        }
        private set
        {
            m_data.MinutesTilNextCollect = value;
        }
    }

    public PersistentData Serialise()
    {
        return m_data;
    }

    public bool TryUnlockBuilding()
    {
        bool wasLocked = false;

        if (BuildingState == State.LOCKED)
        {
            m_data.Unlock();
            wasLocked = true;
        }

        return wasLocked;
    }

    public void NotifyBuildingBuilt()
    {
        BuildingState = State.BUILT;
    }

    public void CollectPowerUp()
    {
        if (IsReadyToCollect())
        {
            LastCollectTime = DateTime.UtcNow;
            MinutesTilNextCollect = BuildingsEconomyMetadata.GetGenerationTime(BuildingType);

            AppSingleton<NotificationSystem>.GetInstance().CreateLocalNotification(LastCollectTime.AddMinutes(MinutesTilNextCollect), GetNotificationTypeForBuildingType(BuildingType));
        }
        else
        {
#if DEBUG
            LogUtils.Log("VillageBuilding::CollectPowerUp: building isn't ready to collect!");
#endif
        }
    }

    public bool AddTokens(int in_tokensCount)
    {
        bool hasAdded = false;

        if (BuildingState == State.BUILT)
        {
            int tokenTime = BuildingsEconomyMetadata.GetTokenTime(BuildingType);
            m_data.MinutesTilNextCollect = Mathf.Clamp(m_data.MinutesTilNextCollect - tokenTime * in_tokensCount, 0, int.MaxValue);

            AppSingleton<NotificationSystem>.GetInstance().CreateLocalNotification(LastCollectTime.AddMinutes(MinutesTilNextCollect), GetNotificationTypeForBuildingType(BuildingType));

            hasAdded = true;
        }

        return hasAdded;
    }

    public bool IsReadyToCollect()
    {
        return BuildingState == State.BUILT && DateTime.UtcNow >= LastCollectTime.AddMinutes(MinutesTilNextCollect);
    }

    public int GetGenerationTime()
    {
        return BuildingsEconomyMetadata.GetGenerationTime(BuildingType);
    }

    public static Type[] GetAllTypes()
    {
        int index = 0;
        Type[] retValue = new Type[(int)Type.TOTAL];
        for (int i = 0; i < (int)Type.TOTAL; ++i)
        {
            if (i != (int)Type.NONE)
            {
                retValue[index] = (Type)i;
                ++index;
            }
        }
        return retValue;
    }

    public static LocalNotificationSystem.NotificationTypes GetNotificationTypeForBuildingType(VillageBuilding.Type in_buildingType)
    {
        switch (in_buildingType)
        {
            case VillageBuilding.Type.AIMLINE:
                return LocalNotificationSystem.NotificationTypes.AIMLINE_POWER_UP_READY;
            case VillageBuilding.Type.ICEWAND:
                return LocalNotificationSystem.NotificationTypes.ICE_POWER_UP_READY;
            case VillageBuilding.Type.STICKY:
                return LocalNotificationSystem.NotificationTypes.STICKY_POWER_UP_READY;
            case VillageBuilding.Type.WARP:
                return LocalNotificationSystem.NotificationTypes.WARP_POWER_UP_READY;
            case VillageBuilding.Type.BOUNCY:
                return LocalNotificationSystem.NotificationTypes.SUPER_BOUNCE_POWER_UP_READY;
            default:
                LogUtils.LogWarning("GetNotificationTypeForBuildingType: couldnt find notification for this building! type = " + in_buildingType);
                return LocalNotificationSystem.NotificationTypes.AIMLINE_POWER_UP_READY;
        }
    }

    public static Type Convert(string in_type)
    {
        switch (in_type)
        {
            case k_powerUpAimline:
                return Type.AIMLINE;
            case k_powerUpSticky:
                return Type.STICKY;
            case k_powerUpWarp:
                return Type.WARP;
            case k_powerUpIcewand:
                return Type.ICEWAND;
            case k_powerUpBouncy:
                return Type.BOUNCY;
        }

        return Type.AIMLINE;
    }

    [System.Diagnostics.Conditional("DEBUG")]
    public void Debug_LockBuilding()
    {
        m_data = new PersistentData(m_data.BuildingType);
    }

    [System.Diagnostics.Conditional("DEBUG")]
    public void Debug_UnlockBuilding()
    {
        m_data.Unlock();
    }
}
