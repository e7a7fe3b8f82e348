/*
 * Turns Facebook Graph API responses into FBUser objects holding an id, display name and avatar
 * URL. Both public parsers read the result's raw text as a JSON object through JsonUtils, then
 * pass each object to the private dictionary parser. ParseFBUsers does this for every element of
 * the top-level "data" array and keeps those that yield a user.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FBUser
{
    public string m_fbId;

    public string m_name;

    public string m_avatarUrl;

    public FBUser()
    {
    }

    public FBUser(string in_fbId, string in_name, string in_avatarUrl)
    {
        m_fbId = in_fbId;
        m_name = in_name;
        m_avatarUrl = in_avatarUrl;
    }

    public string FacebookId
    {
        get { return m_fbId; }
    }

    public string Name
    {
        get { return m_name; }
    }

    public string AvatarUrl
    {
        get { return m_avatarUrl; }
    }
}

public static class FBUtils
{
    /// <summary>
    /// Returns an empty list, not null, when the JSON does not parse or has no non-null "data"
    /// entry.
    /// </summary>
    public static List<FBUser> ParseFBUsers(IGraphResult in_result)
    {
        List<FBUser> users = new List<FBUser>();

        Maybe<Dictionary<string, object>> jsonFile =
            JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, object>>(in_result.RawResult);
        if (jsonFile.HasValue())
        {
            Dictionary<string, object> json = jsonFile.GetValue();
            object items = null;
            if (json.TryGetValue("data", out items) && items != null)
            {
                // Assumes "data" is a JSON array; any other type throws InvalidCastException here,
                // and the foreach cast throws likewise for an element that is not an object.
                object[] jsonItems = (object[]) items;
                foreach (Dictionary<string, object> item in jsonItems)
                {
                    Maybe<FBUser> user = ParseFBUser(item);
                    if (user.HasValue())
                    {
                        users.Add(user.GetValue());
                    }
                }
            }
        }

        return users;
    }

    /// <summary>
    /// Returns None only when the raw result does not parse; otherwise it returns a user, even one
    /// whose fields are all empty.
    /// </summary>
    public static Maybe<FBUser> ParseFBUser(IGraphResult in_result)
    {
        Maybe<Dictionary<string, object>> jsonFile =
            JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, object>>(in_result.RawResult);
        if (jsonFile.HasValue())
        {
            Dictionary<string, object> json = jsonFile.GetValue();

            return ParseFBUser(json);
        }
        return Maybe<FBUser>.None();
    }

    /// <summary>
    /// A missing key leaves its field as an empty string, so this always returns Some. The avatar
    /// is read from a nested path, e.g. {"picture":{"data":{"url":"u"}}} gives url "u"; values of
    /// another type throw on the casts.
    /// </summary>
    private static Maybe<FBUser> ParseFBUser(Dictionary<string, object> in_result)
    {
        string name = string.Empty;
        string url = string.Empty;
        string id = string.Empty;


        object nameObj = null;
        if (in_result.TryGetValue("name", out nameObj))
        {
            name = (string) nameObj;
        }

        object idObj = null;
        if (in_result.TryGetValue("id", out idObj))
        {
            id = (string) idObj;
        }

        object picrtureObj;
        if (in_result.TryGetValue("picture", out picrtureObj))
        {
            Dictionary<string, object> pictureJson = (Dictionary<string, object>) picrtureObj;
            object dataObj;
            if (pictureJson.TryGetValue("data", out dataObj))
            {
                Dictionary<string, object> jsonData = (Dictionary<string, object>) dataObj;

                object urlObj = null;
                if (jsonData.TryGetValue("url", out urlObj))
                {
                    url = (string) urlObj;
                }
            }
        }

        return Maybe<FBUser>.Some(new FBUser(id, name, url));
    }
}
