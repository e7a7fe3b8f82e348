// Stand-in for the Facebook SDK for Unity (Facebook.Unity: FB, HttpMethod, IGraphResult): nobody is ever logged in
// here, and a Graph API request answers with an error and no data, so no friends come back.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public delegate void FacebookDelegate<T>(T in_result) where T : IResult;

    public static class FB
    {
        private class GraphResult : IGraphResult
        {
            public string Error { get { return "Not logged in"; } }
            public string RawResult { get { return string.Empty; } }
        }

        public static bool IsLoggedIn { get { return false; } }

        public static void API(string in_query, HttpMethod in_method, FacebookDelegate<IGraphResult> in_callback = null, IDictionary<string, string> in_formData = null)
        {
            if (in_callback != null)
            {
                in_callback(new GraphResult());
            }
        }
    }
}
