// Stand-in for the Rcs SDK's video channel view (Channel, Channel.Params, LoadResult, AudioAction): no channel view
// can open here, so opening one reports Failed on the next Application.Update.
namespace Rcs
{
    public class Channel
    {
        public enum LoadResult
        {
            Success,
            Cancelled,
            Redirected,
            Failed,
            Closed
        }

        public enum AudioAction
        {
            Create,
            Play,
            Release
        }

        public delegate void LoadCallback(LoadResult in_result);
        public delegate void AudioCallback(AudioAction in_action, string in_fileName, string in_id);

        public class Params
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public string GroupId { get; set; }
            public string ChannelId { get; set; }
            public string VideoId { get; set; }
        }

        private readonly ServiceSession m_session;
        private AudioCallback m_audioCallback;
        private string m_clientId;

        public Channel(ServiceSession in_session)
        {
            m_session = in_session;
        }

        public void SetChannelAudioCallback(AudioCallback in_callback)
        {
            m_audioCallback = in_callback;
        }

        public void SetClientId(string in_clientId)
        {
            m_clientId = in_clientId;
        }

        public void OpenChannelView(Params in_params, LoadCallback in_callback)
        {
            if (in_callback != null)
            {
                Application.Defer(() => in_callback(LoadResult.Failed));
            }
        }

        public bool IsChannelViewOpened()
        {
            return false;
        }

        public void NavigateBackChannelView()
        {
        }

        public void CancelChannelViewLoading()
        {
        }
    }
}
