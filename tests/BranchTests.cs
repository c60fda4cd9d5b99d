using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The branches and error paths that the jobs rest on.
public class BranchTests : HostTest
{
    /// <summary>
    /// Key under which DataHandler holds favourites and EPG for the demo login on this panel; it is
    /// used both to seed them and to read them back.
    /// </summary>
    const string Key = "demo127.0.0.1";

    string Login() => Run($"login {Panel} demo demo123");

    [Fact]
    public void ServerLoginRefusals()
    {
        Assert.Contains("toast: Invalid username or password", Run($"login {Panel} demo wrong"));
        Assert.Contains("toast: Your account has expired", Run($"login {Panel} old old123"));
        Assert.Contains("toast: Account disabled by the reseller", Run($"login {Panel} off off123"));
        Assert.Contains("toast: This account is banned", Run($"login {Panel} ban ban123"));
        // With the panel stopped, the login must still print some toast, show no progress bar,
        // stay on the login panel and save no user.
        StopPanel();
        string down = Run($"login {Panel} demo demo123");
        Assert.Contains("toast: ", down);
        Assert.DoesNotContain("ProgressBar", down);
        Assert.Contains("LoginPanel", down);
        Assert.Empty(DataHandler.GetUsersdata());
    }

    [Fact]
    public void SavedProfileStatusChecks()
    {
        Login();
        Run("users");
        string status = "\"demo123\", \"status\": \"Active\"";
        foreach ((string next, string toast) in new[] { ("Disabled", "Your account is disabled"), ("Expired", "Your account has expired"), ("Banned", "Welcome") })
        {
            // The second argument assigns status before the call runs, so each pass swaps the
            // previous status text for the next: Active to Disabled, Disabled to Expired, then
            // Expired to Banned.
            EditData(status, status = "\"demo123\", \"status\": \"" + next + "\"");
            string screen = Run("open 1");
            Assert.Contains("toast: " + toast, screen);
            Assert.Contains("ManageUserPanel", screen);
            Assert.DoesNotContain("ProgressBar", screen);
        }
        // Renaming the password on the panel makes the stored credentials fail.
        EditData("\"demo123\"", "\"changed\"");
        Assert.Contains("toast: Invalid username or password", Run("open 1"));
        StopPanel();
        string down = Run("open 1");
        Assert.Contains("toast: ", down);
        Assert.DoesNotContain("DashBoardPanel", down);
    }

    [Fact]
    public void M3ULoginRefusals()
    {
        Assert.Contains("toast: Invalid M3U Url!", Run($"m3u {Panel}/player_api.php?username=demo&password=demo123"));
        Assert.Contains("toast: access denied", Run($"m3u {Panel}/get.php?username=demo&password=bad"));
        Assert.Contains("toast: User expired", Run($"m3u {Panel}/get.php?username=old&password=old123"));
        Assert.Empty(DataHandler.GetUsersdata());
    }

    [Fact]
    public void RefreshKeepsFavouritesThatStillExist()
    {
        // Ids 999, 998 and 399 are expected to be gone after the login's refresh, leaving live 101
        // and episode series 301; favourite series 301 is kept as well.
        var favourites = new FAVDATA();
        favourites.FavLive.Add(new AvailableChannel { name = "News One", stream_id = 101, category_id = "1" });
        favourites.FavLive.Add(new AvailableChannel { name = "Gone", stream_id = 999, category_id = "1" });
        favourites.FavSeries.Add(new AvailableChannel_Stream { name = "Office Days", series_id = 301, category_id = "1" });
        favourites.RecentWatchMovies.Add(new RecentMovie { MovieStreamid = 998 });
        favourites.RecentWatchEpisode.Add(new RecentEpisode { SeriesStreamid = 301 });
        favourites.RecentWatchEpisode.Add(new RecentEpisode { SeriesStreamid = 399 });
        DataHandler.SaveFav(new Dictionary<string, FAVDATA> { [Key] = favourites });
        Login();
        string lists = Run("show");
        Assert.Contains("live: FAVOURITES (1)", lists);
        Assert.Contains("series: FAVOURITES (1)", lists);
        FAVDATA saved = DataHandler.GetFavInfo()[Key];
        Assert.Equal(new[] { 101 }, saved.FavLive.Select(f => f.stream_id));
        Assert.Empty(saved.RecentWatchMovies);
        Assert.Equal(new[] { 301 }, saved.RecentWatchEpisode.Select(e => e.SeriesStreamid));
    }

    [Fact]
    public void EpgAfterADueRefreshAndWithAProgrammeWithoutDesc()
    {
        Login();
        // A timestamp two days old makes the channel refresh due, and the toast order checks that
        // it runs before the EPG install.
        PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.AddDays(-2).ToString());
        string due = Run("epg");
        Assert.Contains("toast: Channels updated", due);
        Assert.True(due.IndexOf("toast: Channels updated") < due.IndexOf("toast: EPG installed - 4"));

        // Removing that desc leaves the fourth programme without one, which must still install and
        // load as null.
        EditData(", \"desc\": \"Football, live.\"", "");
        Assert.Contains("toast: EPG installed - 4", Run("epg"));
        Assert.Null(DataHandler.GetEpgInfo()[Key].epgProgramme[3].desc);
    }
}

public class GzipPanelTests : HostTest
{
    public GzipPanelTests() : base(gzip: true) { }

    [Fact]
    public void RefreshDecompressesGzipLists()
    {
        // A non-ASCII category name checks that the decompressed lists keep their text intact.
        EditData("\"Sports\"", "\"Sportés\"");
        Assert.Contains("toast: Channels updated", Run($"login {Panel} demo demo123"));
        string lists = Run("show");
        Assert.Contains("live: FAVOURITES (0), News (2), Sportés (1), UNCATEGORIES (1)", lists);
        Assert.Contains("series: FAVOURITES (0), Comedy (1), UNCATEGORIES (0)", lists);
    }
}
