// Stand-in for the Facebook sign-in SDK (Facebook.Unity), which cannot be had here: init, log in with read
// permissions, the access token's user id and a Graph call for the user's name. It signs in the account that
// the console player's --facebook ID:NAME sets in StandInAccount, and cancels the login when none is set.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public static class StandInAccount
    {
        public static string Id, Name;
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
    }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Result result = new Result();
            if (!IsInitialized)
                result.Error = "FB.Init has not been called";
            else if (string.IsNullOrEmpty(StandInAccount.Id))
                result.Cancelled = true;
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken { UserId = StandInAccount.Id };
                result.AccessToken = AccessToken.CurrentAccessToken;
            }
            callback?.Invoke(result);
        }

        // Answers "me" queries for the signed-in user's id and name.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Result result = new Result();
            if (!IsLoggedIn)
                result.Error = "not logged in";
            else if (!query.TrimStart('/').StartsWith("me"))
                result.Error = "unsupported query: " + query;
            else
            {
                result.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId;
                result.ResultDictionary["name"] = StandInAccount.Name;
            }
            callback?.Invoke(result);
        }
    }
}
