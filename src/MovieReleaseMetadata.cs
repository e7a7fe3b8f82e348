/*
 * Loads a premiere timestamp from a downloaded asset bundle JSON file and answers release-timing
 * questions by comparing it with server time. Load must run first, because it fills the two static
 * fields that every query reads. Load also schedules a release notification while the date is
 * still ahead. Every check measures from midnight of the release day. The use window runs from
 * that midnight until a further auto-unlock period, taken from GeneralEconomyMetadata, has passed.
 */
using System;
using UnityEngine;

public static class MovieReleaseMetadata
{
    const string k_movieMagicMetaData = "PremierTimer/PremierTime";

    static DateTime s_movieTime;
    static MoviePremierData s_moviePremierData;
    /// <summary>
    /// 32400 seconds is nine hours, added after the release midnight when the notification is
    /// scheduled.
    /// </summary>
    const double k_numSecondsAddedForMovieNotification = 32400;

    public static void Load()
    {
        MoviePremierData data = MoviePremierData.Load();

        s_moviePremierData = data;
        s_movieTime = data.GetAsDateTime();

        if(!HasMovieReleased())
        {
            // The fire time is local now plus the server-measured time left plus the offset. For
            // example, with 2 days left it fires in 2 days and 9 hours.
            AppSingleton<NotificationSystem>.GetInstance().
                CreateLocalNotification(DateTime.Now.AddSeconds(GetRemainingTimeToRelease().TotalSeconds + k_numSecondsAddedForMovieNotification), 
                LocalNotificationSystem.NotificationTypes.MOVIE_RELEASED); 
        }
    }

    public static bool HasWaitTimeForPublicAccessExpired()
    {
        // True once the auto-unlock seconds have also elapsed past release. For example, release
        // 3600 s ago (remaining -3600) with 7200 unlock seconds gives 3600, which is still false.
        return GetRemainingTimeToRelease().TotalSeconds + GeneralEconomyMetadata.GetNumSecondsToAutoPigUnlock() <= 0;
    }

    public static bool HasMovieReleased()
    {
        return GetRemainingTimeToRelease().TotalSeconds <= 0;
    }

    public static bool IsInDigimarcUseWindow()
    {
        // True only after release and before the auto-unlock period ends.
        return HasMovieReleased() && !HasWaitTimeForPublicAccessExpired();
    }

    public static TimeSpan GetRemainingTimeToRelease()
    {
        // The .Date call drops the timestamp's time of day, so a positive result means the release
        // day has not yet started on the server clock.
        return s_movieTime.Date - AppSingleton<ServerTime>.GetInstance().GetServerDateTime();
    }

    public static DateTime GetMovieTime()
    {
        return s_movieTime.Date;
    }

    public static string GetLocale()
    {
        return s_moviePremierData.LocaleText;
    }

    public class MoviePremierData
    {
        public MoviePremierData()
        {
            // A value missing from the JSON leaves 0, which converts to the epoch itself.
            m_unixDate = 0.0d;   
        }

        public double MovieReleaseUnixTimestamp
        {
            get { return m_unixDate; }
            set { m_unixDate = value; }
        }

        public string LocaleText
        {
            get { return m_country; }
            set { m_country = value; }
        }

        double m_unixDate;
        string m_country;

        public static MoviePremierData Load()
        {
            Maybe<MoviePremierData> maybeMovieData = JsonUtils.ParseJsonFileFromAssetBundle<MoviePremierData>(k_movieMagicMetaData, JsonUtils.LoadType.DOWNLOAD);
            MoviePremierData movieData = maybeMovieData.GetValue();
            return movieData;
        }

        public DateTime GetAsDateTime()
        {
            // The timestamp is in seconds since the Unix epoch and may be fractional, since it is
            // a double.
            DateTime retVal = Time.k_unixEpochTime;
            retVal = retVal.AddSeconds(MovieReleaseUnixTimestamp);
            return retVal;
        }
    }
}
