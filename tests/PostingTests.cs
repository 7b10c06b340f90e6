using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuaraNo.Cms.OAuth.Client;
using QuaraNo.Cms.OAuth.Client.Facebook;
using QuaraNo.Cms.OAuth.Client.Google;
using QuaraNo.Cms.OAuth.Client.LinkedIn;
using Xunit;

namespace OAuthClientTests
{
    public class PostingTests
    {
        private const string Events = "https://www.googleapis.com/calendar/v3/calendars/primary/events";

        [Fact]
        public void FacebookPostReachesFeedWithPrivacy()
        {
            var standIn = SignIn.StandIn();
            var facebook = SignIn.As(new FacebookApi(), OAuthScope.SignIn);
            var post = new FacebookPublishMessageModel { message = "Hello", link = "https://example.org/", privacy = new FacebookPublishPrivacyModel { value = "SELF" } };
            Assert.Equal(standIn.PersonId + "_1", facebook.PublishMessage(post).id);
            Assert.Equal("Hello", standIn.Posts[0]["message"]);
            Assert.Equal("SELF", (string)JObject.Parse(standIn.Posts[0]["privacy"])["value"]);

            // Neither message nor link: Facebook refuses the post.
            Assert.Null(facebook.PublishMessage(new FacebookPublishMessageModel { caption = "caption" }));
            Assert.Single(standIn.Posts);
        }

        [Fact]
        public void GoogleApiCallsCarryTokenAndQuery()
        {
            var standIn = SignIn.StandIn();
            var google = SignIn.As(new GoogleApi(), OAuthScope.SignIn);
            foreach (string summary in new[] { "Lecture", "Tea" })
            {
                var added = google.Call<GoogleApiCalenderEvent>("post", Events, null, new GoogleApiCalenderEvent { summary = summary, start = new GoogleApiCalenderEventsDate { dateTime = "2026-12-14T10:00:00Z" } });
                Assert.Equal(summary, added.summary);
            }
            Assert.Equal("Tea", (string)standIn.Events[1]["summary"]);

            // FetchResult keeps the url's own query.
            Assert.Single(JObject.Parse(google.FetchResult(Events + "?maxResults=1"))["items"]);
            Assert.Equal(2, JObject.Parse(google.Call("GET", Events, new Dictionary<string, string>(), null))["items"].Children().Count());
        }

        [Fact]
        public void GoogleActivityTextIsTheModels()
        {
            var standIn = SignIn.StandIn();
            var google = SignIn.As(new GoogleApi(), OAuthScope.SignIn);
            var answer = google.WriteActivity(null, new GoogleActivityMessageModel { message = "Notes on the engine" });
            Assert.Equal((string)standIn.Activities[0]["id"], answer.id);
            Assert.Equal("Notes on the engine", (string)standIn.Activities[0]["object"]["originalContent"]);
            // The model sets no access, so this true value comes from the client itself.
            Assert.True((bool)standIn.Activities[0]["access"]["domainRestricted"]);
        }

        [Fact]
        public void LinkedInCompanyPagesOfTheAdministrator()
        {
            SignIn.StandIn(new Dictionary<uint, string> { { 7, "Analytical Engines" } });
            var linkedIn = SignIn.As(new LinkedIn(), OAuthScope.SignIn);
            var pages = linkedIn.CompanyPages();
            Assert.Equal(1u, pages.Total);
            Assert.Equal(7u, pages.values[0].id);
            Assert.Equal("Analytical Engines", pages.values[0].name);
            Assert.True(linkedIn.CompanyPageShareEnabled(7));
            Assert.False(linkedIn.CompanyPageShareEnabled(8));
        }

        [Fact]
        public void LinkedInShareGoesOutWithVisibilityName()
        {
            var standIn = SignIn.StandIn();
            var linkedIn = SignIn.As(new LinkedIn(), OAuthScope.SignIn);
            Assert.True(linkedIn.Share(new LinkedInShareModel
            {
                comment = "Read this",
                content = new LinkedInShareContent { title = "Notes", submittedUrl = "https://example.org/notes" },
                visibility = new LinkedInVisibilityModel { code = LinkedInVisibilityCode.connectionsOnly }
            }));
            Assert.Equal("connections-only", (string)standIn.Shares[0]["visibility"]["code"]);
            Assert.Equal("https://example.org/notes", (string)standIn.Shares[0]["content"]["submitted-url"]);
            Assert.True(linkedIn.Share(new LinkedInShareModel { comment = "Hello", visibility = new LinkedInVisibilityModel() }));
            Assert.Equal("anyone", (string)standIn.Shares[1]["visibility"]["code"]);
        }
    }
}
