/// <summary>
/// Estimates server time by keeping an offset in seconds between the local Time.unixTimestamp and
/// the time returned by the online time service. The offset is cached in PlayerPrefs, so a value
/// from an earlier run applies until a fresh sync succeeds. Init starts a sync, and resuming the
/// app starts another. A failed sync keeps the current offset.
/// </summary>
public class ServerTime : AppSingleton<ServerTime>, IMilenorSystem
{
  public delegate void OnGetSuccessDelegate(long in_epochTime);
  public delegate void OnGetFailureDelegate(int in_errorCode, string in_msg);
  
  private Rcs.ServiceTime m_serviceTime;
  
  private long m_deltaFromServerSeconds;
  
  private string k_preferenceKey = "ServerTimeDelta";


  public void Init(Rcs.ServiceManager in_serviceManager, System.Action in_completeDelegate)
  {
    m_serviceTime = in_serviceManager.GetServiceTime();
    m_deltaFromServerSeconds = 0;

    if(UnityEngine.PlayerPrefs.HasKey(k_preferenceKey))
    {
      // If the stored text does not parse, TryParse leaves the offset at 0.
      if(!long.TryParse(UnityEngine.PlayerPrefs.GetString(k_preferenceKey), out m_deltaFromServerSeconds))
      {
        LogUtils.WarningLog(string.Format("{0}::Init - PlayerPrefs does not contain key: {1}", GetType(), k_preferenceKey));
      }
    }

    SyncServerTime(
      (long a) => {},
      (int errorCode, string message) =>
      {
        LogUtils.ErrorLog(string.Format("{0}::Init -  Could not sync server time. ErrorCode: {1}", GetType(), errorCode));
      });

    // Completion is reported at once, before the sync started above returns, so early readers get
    // the cached offset or zero.
    in_completeDelegate();
  }
  
  public void InitPostSession(Rcs.ServiceManager in_serviceManager, System.Action in_completeDelegate)
  {
    in_completeDelegate();
  }
  
  public void OnLocalUserChanged(string in_accountId, LocalUserSystem.AccountStatus in_status)
  {}
  
  public long GetServerTimeUnixStamp()
  {
    // With local time 1000 and server time 990 the offset is 10, so a later local time of 1500
    // reads as server time 1490.
    return Time.unixTimestamp - m_deltaFromServerSeconds;
  }
  
  public System.DateTime GetServerDateTime()
  {
    return DateFromEpoch(GetServerTimeUnixStamp());
  }
  
  public System.DateTime DateFromEpoch(long in_seconds)
  {
    return Time.k_unixEpochTime.AddSeconds(in_seconds);
  }
  
  public bool IsWithinTimeRange(double in_startTime, double in_endTime)
  {
    double now = GetServerTimeUnixStamp();
    
    // The range is half-open: the start time is included and the end time is not.
    return now >= in_startTime && now < in_endTime;
  }
  
  private void SyncServerTime(
    OnGetSuccessDelegate in_successDelegate,
    OnGetFailureDelegate in_failureDelegate)
  {
    if(m_serviceTime != null)
    {
      m_serviceTime.Get(
	(long in_time) => 
	{
	    OnSynced(in_time, in_successDelegate);
	},
	(int in_errorCode, string in_message) =>
	{
	  in_failureDelegate(in_errorCode, in_message);      
	});
    }
    else
    {
      // Without a time service, the offset is reset and server time equals local time.
      m_deltaFromServerSeconds = 0;
      in_successDelegate(GetServerTimeUnixStamp());
    } 
  }

  private void OnSynced(
    long in_time,
    OnGetSuccessDelegate in_successDelegate)
  {
     // server time is in epoch seconds
    m_deltaFromServerSeconds = Time.unixTimestamp - in_time;	

    // The offset is saved immediately, so it is available on the next launch.
    UnityEngine.PlayerPrefs.SetString(k_preferenceKey, m_deltaFromServerSeconds.ToString());
    UnityEngine.PlayerPrefs.Save();

    in_successDelegate(GetServerTimeUnixStamp());
  }
  
  private void OnApplicationPause(bool in_pauseStatus)
  {
    // A value of false means the app is resuming, which starts a fresh sync.
    if(!in_pauseStatus)
    {
      SyncServerTime(
        (long a) => {},
        (int errorCode, string message) =>
        {
          LogUtils.ErrorLog(string.Format("{0}::Init -  Could not sync server time. ErrorCode: {1}", GetType(), errorCode));
        });
    }
  }

  public void OnServiceManagerChanged(Rcs.ServiceManager in_serviceManager)
  {
    m_serviceTime = in_serviceManager.GetServiceTime();
  }

  public long ConvertToUnixValue(int in_days, int in_hours, int in_mins, int in_secs)
  {  
    long secs = 0;

    // Converts a duration to seconds: 1 day, 2 hours, 3 minutes and 4 seconds give 86400 + 7200 +
    // 180 + 4 = 93784.
    secs += in_days * 24 * 60 * 60;
    secs += in_hours * 60 * 60;
    secs += in_mins * 60;
    secs += in_secs;

    return secs;
  }

  public static long GetServerTimeEpochOrDefault()
  {
    // Falls back to local time when no ServerTime instance exists.
    if(AppSingleton<ServerTime>.GetInstance() != null)
    {
      return AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp();
    }

    return Time.unixTimestamp;
  }
}
