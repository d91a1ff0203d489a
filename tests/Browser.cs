/*
 * Drives the test sites over HTTP as a browser would. Each request goes through one of two clients
 * that share a cookie jar, and Load copies the final URL, status, Location header and body into
 * the properties. Submit scrapes the current Page for its hidden inputs and form action, so it
 * needs an earlier Get or Submit that left a form in Page. LogIn, Register and ChangePassword are
 * Submit calls that fill in the WebForms control names of each page's fields.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Security.Tests
{
    /// <summary>Talks HTTP to the started sites as a browser would: cookies, redirects, form posts.</summary>
    class Browser
    {
        /// <summary>
        /// Both clients share this container, so a session cookie set while following redirects is
        /// still sent by the non-following client, and the other way round.
        /// </summary>
        readonly CookieContainer _cookies = new CookieContainer();
        readonly HttpClient _following, _staying;

        public Browser()
        {
            _following = new HttpClient(new HttpClientHandler { CookieContainer = _cookies });
            // Used when a test needs to see the redirect itself: Status stays 3xx and Location
            // holds the target instead of it being fetched.
            _staying = new HttpClient(new HttpClientHandler { CookieContainer = _cookies, AllowAutoRedirect = false });
        }

        public Uri Url { get; private set; }
        public HttpStatusCode Status { get; private set; }
        public string Page { get; private set; }
        /// <summary>
        /// Null when the response has no Location header, which tests use to check that a redirect
        /// was refused.
        /// </summary>
        public Uri Location { get; private set; }

        public Browser Get(string url, bool follow = true)
        {
            return Load((follow ? _following : _staying).GetAsync(url).Result);
        }

        /// <summary>Posts the page's form with its hidden fields and the given name/value pairs.</summary>
        public Browser Submit(bool follow, params string[] fields)
        {
            // Picks up only inputs whose attributes appear as type, name, an optional id, then
            // value, in that order; a page with a repeated hidden name makes ToDictionary throw.
            var values = Regex.Matches(Page, "<input type=\"hidden\" name=\"([^\"]+)\"(?: id=\"[^\"]*\")? value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // Fields come as name and value pairs that add to or override the hidden values; an
            // odd count throws IndexOutOfRangeException.
            for (int i = 0; i < fields.Length; i += 2) values[fields[i]] = fields[i + 1];
            // Uses the first form's action, resolved against the current URL; if no form matches,
            // the action is empty and the post goes back to Url itself.
            var action = new Uri(Url, WebUtility.HtmlDecode(Regex.Match(Page, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value));
            return Load((follow ? _following : _staying).PostAsync(action, new FormUrlEncodedContent(values)).Result);
        }

        public Browser Submit(params string[] fields)
        {
            return Submit(true, fields);
        }

        public Browser LogIn(string user, string password, bool follow = true)
        {
            const string login = "ctl00$MainContent$LoginUser$";
            return Submit(follow, login + "UserName", user, login + "Password", password, login + "LoginButton", "Log In");
        }

        /// <summary>Creates the user with the page's CreateUserWizard; the password is "secret".</summary>
        public Browser Register(string user, bool follow = true)
        {
            const string register = "ctl00$MainContent$RegisterUser$ctl02$";
            return Submit(follow, register + "UserName", user, register + "Password", "secret", register + "ConfirmPassword", "secret",
                register + "Email", user + "@mail.example", register + "Question", "q", register + "Answer", "a",
                "ctl00$MainContent$RegisterUser$CustomNavigationTemplateContainerID0$StepNextButtonButton", "Create User");
        }

        public Browser ChangePassword(string current, string changed)
        {
            const string change = "ctl00$MainContent$ChangeUserPassword$ChangePasswordContainerID$";
            return Submit(change + "CurrentPassword", current, change + "NewPassword", changed, change + "ConfirmNewPassword", changed,
                change + "ChangePasswordPushButton", "Change Password");
        }

        Browser Load(HttpResponseMessage response)
        {
            // When redirects are followed, this is the URI of the last request, not the one passed
            // to Get.
            Url = response.RequestMessage.RequestUri;
            Status = response.StatusCode;
            Location = response.Headers.Location;
            Page = response.Content.ReadAsStringAsync().Result;
            return this;
        }
    }
}
