/*
 * Tests SyncModel's parsing of service replies. Fetching video 5 must give its title, channel,
 * date and time, flags, cost and an empty on-demand link. GetBoolFromString must accept several
 * spellings of true and treat "0", "false", "no", the empty string and "2" as false.
 */
using System;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class SyncModelTests
    {
        [Fact]
        public void ParsesFlagsDatesAndQuotedStringsFromTheService()
        {
            var sync = new SyncModel();

            Video video = AppSession.Call(() => sync.GetVideo(5, 0));

            Assert.Equal("Winter Concert", video.sVideoTitle);
            Assert.Equal("Music Live", video.sChannelName);
            Assert.Equal(new DateTime(2026, 12, 1, 19, 30, 0), video.tLiveTime);
            Assert.True(video.isOnDemand);
            Assert.False(video.isLive);
            Assert.False(video.isCanView);
            Assert.Equal(15, video.cCost);
            Assert.Equal("", video.sDemandLink);
            Assert.Equal("https://www.youtube.com/watch?v=Xk3pLm9QdT0", video.sTeaserLink);
        }

        [Fact]
        public void ReadsTheServiceFlagsInTheirForms()
        {
            var sync = new SyncModel();

            // The true forms mix upper and lower case, so at least these spellings must match
            // regardless of case.
            foreach (string sTrue in new[] { "1", "true", "True", "YES", "y", "accepted", "positive", "t" })
                Assert.True(sync.GetBoolFromString(sTrue), sTrue);
            foreach (string sFalse in new[] { "0", "false", "no", "", "2" })
                Assert.False(sync.GetBoolFromString(sFalse), sFalse);
        }
    }
}
