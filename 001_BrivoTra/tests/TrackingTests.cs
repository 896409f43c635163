/*
 * Checks how tracking events reach the server set as TrackingURL: by GET with the fields in the
 * query string, or by POST as a form body. It also checks how XMLService.ReplaceCustomValues fills
 * placeholders. The constructor fixes the game key and device id, so the expected query and body
 * prefixes are known.
 */
using System;
using System.Net;
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Services;
using Xunit;

namespace BrivoTra.Tests
{
    public class TrackingTests : IDisposable
    {
        private readonly LocalServer server = new LocalServer();

        public TrackingTests()
        {
            StateService.TrackingURL = server.Url + "track";
            StateService.GameKey = "key9";
            StateService.RandDUID = "ab12";
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void DownloadErrorIsSentByGet()
        {
            StateService.TrackingHTTPMethod = TrackingHTTPMethod.GET;
            XO_ContainerPart part = new XO_ContainerPart("http://cdn.example/client_03.ga", "3", "client", "", false);

            TrackingService.DownloadError(new WebException("gone"), part);

            LocalServer.Request request = server.Next();
            Assert.Equal("GET", request.Method);
            // The event name, game key and device id come first, in that order. The WebException's
            // message becomes errormsg, and the part's URL becomes uri.
            Assert.StartsWith("?event=DownloadError&gk=key9&duid=ab12&", request.Query);
            Assert.Contains("&errormsg=gone", request.Query);
            Assert.Contains("&uri=http", request.Query);
        }

        [Fact]
        public void DownloadStartIsPostedAsAForm()
        {
            StateService.TrackingHTTPMethod = TrackingHTTPMethod.POST;
            StateService.LocalInstallPath = @"C:\Games\X";
            StateService.TotalBytesNeedToDownload = 5000;

            TrackingService.DownloadStart();

            LocalServer.Request request = server.Next();
            Assert.Equal("POST", request.Method);
            Assert.StartsWith("event=DownloadStart&gk=key9&duid=ab12&", request.Content);
            // The total set above must appear as dstotal. Hash and hwid must each be 32 lower-case
            // hex digits, the form UtilService.MD5 produces.
            Assert.Contains("&dstotal=5000&", request.Content);
            Assert.Matches("&hash=[0-9a-f]{32}&hwid=[0-9a-f]{32}&", request.Content);
        }

        [Fact]
        public void EveryCustomPlaceholderIsReplaced()
        {
            StateService.TrackingCustomValues.Clear();
            StateService.TrackingCustomValues.Add("site", "web");
            StateService.TrackingCustomValues.Add("camp", "c7");
            StateService.GameName = "Game";

            // A placeholder used twice is replaced at both places, and built-in ones such as
            // {gamename} and {duid} are filled beside the custom ones. The custom values are
            // cleared afterwards because the state is static and shared with other tests.
            Assert.Equal("web/c7/web Game ab12", XMLService.ReplaceCustomValues("{custom:site}/{custom:camp}/{custom:site} {gamename} {duid}"));
            StateService.TrackingCustomValues.Clear();
        }
    }
}
