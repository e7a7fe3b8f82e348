// Stand-in for the Rcs online-services SDK's core: RCSSDK.Initialize, Application (the SDK's update pump and
// suspend/resume), IdentitySessionParameters, ServiceManager (hands out the services) and ServiceIdentity, and the
// SDK's StringList/StringDict. Nothing goes to a network: every service keeps its data in local files under
// GAME_DATA_DIR if set, else LocalApplicationData/GameStandIn (subfolder Rcs).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Rcs
{
    /// <summary>A plain list of strings.</summary>
    public class StringList : List<string>
    {
        public StringList() { }
        public StringList(int in_capacity) : base(in_capacity) { }
        public StringList(IEnumerable<string> in_items) : base(in_items) { }
    }

    /// <summary>A plain string-to-string dictionary.</summary>
    public class StringDict : Dictionary<string, string>
    {
    }

    public static class RCSSDK
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize(string in_publisher, string in_appName)
        {
            IsInitialized = true;
        }
    }

    /// <summary>
    /// The SDK's pump: the game calls Update once a frame, and callbacks that the SDK defers (the channel view's
    /// result) and the monitored mailboxes' syncs run from it.
    /// </summary>
    public static class Application
    {
        /// <summary>Server choice for IdentitySessionParameters.ServerUrl; no server is reached here.</summary>
        public const string ServerProduction = "local";

        private static readonly List<Action> s_pending = new List<Action>();
        internal static event Action Updated;

        public static bool IsSuspended { get; private set; }

        public static void Activate()
        {
            IsSuspended = false;
        }

        public static void Suspend()
        {
            IsSuspended = true;
        }

        public static void Update()
        {
            if (IsSuspended)
            {
                return;
            }

            Action[] pending = s_pending.ToArray();
            s_pending.Clear();
            foreach (Action action in pending)
            {
                action();
            }

            if (Updated != null)
            {
                Updated();
            }
        }

        internal static void Defer(Action in_action)
        {
            s_pending.Add(in_action);
        }
    }

    public class IdentitySessionParameters
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string ClientVersion { get; set; }
        public string ServerUrl { get; set; }
        public string DistributionChannel { get; set; }
    }

    public class ServiceIdentity
    {
        private readonly IdentitySessionParameters m_params;

        internal ServiceIdentity(IdentitySessionParameters in_params)
        {
            m_params = in_params;
        }

        public IdentitySessionParameters GetParams()
        {
            return m_params;
        }
    }

    /// <summary>Hands out one instance of each service, all bound to the same session.</summary>
    public class ServiceManager : IDisposable
    {
        public enum ServiceAuthenticationMode
        {
            ModeSessionBased
        }

        private readonly ServiceIdentity m_identity;
        private readonly ServiceSession m_session;
        private ServiceAssets m_assets;
        private ServiceStorage m_storage;
        private ServiceMailbox m_mailbox;
        private ServiceLeaderboard m_leaderboard;
        private ServiceTime m_time;
        private ServicePayment m_payment;

        public ServiceManager(IdentitySessionParameters in_params, ServiceAuthenticationMode in_mode)
        {
            m_identity = new ServiceIdentity(in_params ?? new IdentitySessionParameters());
            m_session = new ServiceSession();
        }

        public ServiceIdentity GetServiceIdentity() { return m_identity; }
        public ServiceSession GetServiceSession() { return m_session; }
        public ServiceAssets GetServiceAssets() { return m_assets ?? (m_assets = new ServiceAssets()); }
        public ServiceStorage GetServiceStorage() { return m_storage ?? (m_storage = new ServiceStorage()); }
        public ServiceMailbox GetServiceMailbox() { return m_mailbox ?? (m_mailbox = new ServiceMailbox()); }
        public ServiceLeaderboard GetServiceLeaderboard() { return m_leaderboard ?? (m_leaderboard = new ServiceLeaderboard()); }
        public ServiceTime GetServiceTime() { return m_time ?? (m_time = new ServiceTime()); }
        public ServicePayment GetServicePayment() { return m_payment ?? (m_payment = new ServicePayment()); }

        public void Dispose()
        {
            if (m_mailbox != null)
            {
                m_mailbox.Dispose();
            }
        }
    }

    /// <summary>Where the services keep their files, and the JSON reading and writing of them.</summary>
    internal static class LocalFiles
    {
        public static string DataDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GameStandIn");
                }
                dir = Path.Combine(dir, "Rcs");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>GAME_RESOURCES_DIR if set, else Resources/ beside the build, else under the working folder.</summary>
        public static string ResourcesDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                if (!string.IsNullOrEmpty(dir)) return dir;
                foreach (string candidate in new[] { Path.Combine(AppContext.BaseDirectory, "Resources"), Path.Combine(Directory.GetCurrentDirectory(), "Resources") })
                {
                    if (Directory.Exists(candidate)) return candidate;
                }
                return Path.Combine(Directory.GetCurrentDirectory(), "src", "Resources");
            }
        }

        public static T Load<T>(string in_fileName) where T : new()
        {
            string path = Path.Combine(DataDir, in_fileName);
            if (File.Exists(path))
            {
                try
                {
                    T value = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                    if (value != null) return value;
                }
                catch (JsonException)
                {
                    // A damaged file counts as empty.
                }
            }
            return new T();
        }

        public static void Save<T>(string in_fileName, T in_value)
        {
            string path = Path.Combine(DataDir, in_fileName);
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(in_value, Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
