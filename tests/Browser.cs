/*
 * One HttpClient with a cookie container carries the session from request to request, and Keep
 * records the final URL and body of every response in Url and Html. Post rebuilds a WebForms
 * postback from what Fields scrapes out of Html, then applies the event fields, the changes and
 * the clicked button. Tag and Text read single elements back for assertions. A Get must come
 * first, since Post and Fields work on the last page.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

// Drives the started site as a browser does: keeps the cookie and posts back every field of the last page.
public class Browser
{
    /// <summary>
    /// The trailing slash matters, because relative paths such as "users/UpdateUser.aspx" are
    /// resolved against BaseAddress.
    /// </summary>
    public static readonly string Site = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/";

    private readonly HttpClient mClient = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
    {
        BaseAddress = new Uri(Site),
        Timeout = TimeSpan.FromMinutes(3)
    };

    public string Html = "";
    public Uri Url;

    public async Task Get(string path)
    {
        Keep(await mClient.GetAsync(path));
    }

    /// <summary>Posts the form with the given changes; a button is clicked, or target raises an auto-postback.</summary>
    public async Task Post(Dictionary<string, string> changes = null, string button = null, string target = "", string argument = "")
    {
        Dictionary<string, string> mFields = Fields();
        // Both event fields are always overwritten, so values left over from the previous postback
        // do not carry into this one.
        mFields["__EVENTTARGET"] = target;
        mFields["__EVENTARGUMENT"] = argument;

        foreach (var mChange in changes ?? new Dictionary<string, string>()) mFields[mChange.Key] = mChange.Value;

        // Fields leaves out every submit input, so the button named here is the only one in the
        // post.
        if (button != null) mFields[button] = "x";

        Keep(await mClient.PostAsync(Url, new FormUrlEncodedContent(mFields)));
    }

    public async Task<string> PostJson(string path, string json)
    {
        // Keep is not called here, so Html and Url still hold the last page.
        var mAnswer = await mClient.PostAsync(path, new StringContent(json, System.Text.Encoding.UTF8, "application/json"));
        return await mAnswer.Content.ReadAsStringAsync();
    }

    private void Keep(HttpResponseMessage answer)
    {
        Url = answer.RequestMessage.RequestUri;
        Html = answer.Content.ReadAsStringAsync().Result;
    }

    public Dictionary<string, string> Fields()
    {
        var mFields = new Dictionary<string, string>();

        // An input without a name is skipped, and one without a value posts "".
        foreach (Match mInput in Regex.Matches(Html, "<input ([^>]*)>"))
        {
            string mName = Attr(mInput.Value, "name");
            if (mName != null && Attr(mInput.Value, "type") != "submit") mFields[mName] = Attr(mInput.Value, "value") ?? "";
        }

        // Only selects whose name is word characters, and whose chosen option writes selected
        // before value, are picked up. A select with no selected option is left out.
        foreach (Match mSelect in Regex.Matches(Html, "<select name=\"(\\w+)\".*?</select>", RegexOptions.Singleline))
        {
            Match mSelected = Regex.Match(mSelect.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            if (mSelected.Success) mFields[mSelect.Groups[1].Value] = WebUtility.HtmlDecode(mSelected.Groups[1].Value);
        }

        foreach (Match mArea in Regex.Matches(Html, "<textarea[^>]*name=\"(\\w+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
        {
            mFields[mArea.Groups[1].Value] = WebUtility.HtmlDecode(mArea.Groups[2].Value.Trim());
        }

        return mFields;
    }

    private static string Attr(string tag, string name)
    {
        // The leading space keeps "name" from matching inside another attribute. For example,
        // value="a&amp;b" gives "a&b".
        Match mAttr = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
        return mAttr.Success ? WebUtility.HtmlDecode(mAttr.Groups[1].Value) : null;
    }

    /// <summary>The opening tag of the element with this id, or null when it is not rendered.</summary>
    public string Tag(string id)
    {
        Match mTag = Regex.Match(Html, "<[^>]* id=\"" + id + "\"[^>]*>");
        return mTag.Success ? mTag.Value : null;
    }

    /// <summary>The text inside the element with this id.</summary>
    public string Text(string id)
    {
        // The \1 backreference makes the closing tag match the opening one. The lazy match stops
        // at the first such tag, so <span id="lblFee">$50.00</span> gives "$50.00".
        Match mText = Regex.Match(Html, "<(\\w+)[^>]* id=\"" + id + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
        return mText.Success ? mText.Groups[2].Value.Trim() : null;
    }
}
