// Stand-in for the Rcs SDK's server time service (ServiceTime): the "server" time is the machine's clock.
using System;

namespace Rcs
{
    public class ServiceTime
    {
        public delegate void GetSuccessCallback(long in_epochSeconds);
        public delegate void GetErrorCallback(int in_errorCode, string in_message);

        /// <summary>Gives the current Unix time in seconds.</summary>
        public void Get(GetSuccessCallback in_successCallback, GetErrorCallback in_errorCallback)
        {
            if (in_successCallback != null)
            {
                in_successCallback(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            }
        }
    }
}
