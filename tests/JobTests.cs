/*
 * Each test drives the host through text commands and checks the returned screen text, along with
 * the stored profiles, channels and preferences. Run sends one command and returns what is shown
 * afterwards. Restart reloads the host and returns its start screen. EditData rewrites the panel's
 * data before the next fetch. Saved data lasts across commands within a test, so the order of
 * commands in each test matters.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

// One test a job, through the host's commands against the panel stand-in.
public class JobTests : HostTest
{
    /// <summary>
    /// Server profiles are keyed by the username followed by the panel's host, as the GetUsersdata
    /// lookups show; M3U profiles are keyed by the playlist URL itself.
    /// </summary>
    const string Key = "demo127.0.0.1";

    /// <summary>
    /// The nickname is the last argument. With the empty default the command ends in a space and no
    /// nickname is given.
    /// </summary>
    string Login(string nick = "") => Run($"login {Panel} demo demo123 {nick}");

    [Fact]
    public void FirstStartShowsLoginThenSavedProfiles()
    {
        // With no saved profile, start-up goes straight to login; once one is saved, the next
        // start lists profiles instead.
        Assert.Contains("LoginPanel", StartScreen);
        Assert.DoesNotContain("ManageUserPanel", StartScreen);
        Run("m3u " + Playlist);
        string screen = Restart();
        Assert.Contains("ManageUserPanel", screen);
        Assert.Contains("Url: " + Playlist, screen);
    }

    [Fact]
    public void ServerLoginSavesProfileAndFetchesChannels()
    {
        string screen = Login("Home");
        Assert.Contains("toast: User added", screen);
        Assert.Contains("toast: Channels updated", screen);
        Assert.Contains("DashBoardPanel", screen);
        // The spinner must be hidden again once the channel fetch finishes.
        Assert.DoesNotContain("ProgressBar", screen);
        Assert.Equal("Home", DataHandler.GetUsersdata()[Key].user_info.nickName);
        Assert.Equal(4, DataHandler.GetChannelInfo()[Key].available_channels_LiveStream.Count);
    }

    [Fact]
    public void M3ULoginParsesPlaylist()
    {
        string screen = Run("m3u " + Playlist + " Tv");
        Assert.Contains("toast: User added", screen);
        Assert.Contains("M3UPanel", screen);
        // Channels with no group fall into UNCATEGORY, the M3U spelling, unlike UNCATEGORIES in
        // server lists; 2 + 1 + 1 gives the playlist's four entries.
        Assert.Contains("m3u: News (2), Sports (1), UNCATEGORY (1)", Run("show"));
        // The stream URL uses the panel's host and port, followed by user, password and stream id,
        // so it matches whatever port the panel listens on.
        Assert.Equal("http://" + new Uri(Panel).Authority + "/demo/demo123/101.ts", GameController.Instance.AllM3UPlaylist[0].url);
        Assert.True(DataHandler.GetUsersdata()[Playlist].user_info.isM3ULogin);
    }

    [Fact]
    public void OpeningSavedProfiles()
    {
        Login();
        Run("m3u " + Playlist);
        Restart();
        string server = Run("open 1");
        Assert.Contains("DashBoardPanel", server);
        // A saved server profile opens from cached channels, without a refresh dialog.
        Assert.DoesNotContain("dialog: Refreshing", server);
        Assert.Contains("live: FAVOURITES (0), News (2)", Run("show"));
        // Portal holds the key of the active profile and changes with each open.
        Assert.Equal(Key, PlayerPrefs.GetString("Portal"));
        Assert.Contains("M3UPanel", Run("open 2"));
        Assert.Equal(Playlist, PlayerPrefs.GetString("Portal"));
    }

    [Fact]
    public void DeletingTheActiveProfile()
    {
        // Only the output parameter differs, which is enough to give a second, distinct profile
        // key.
        string other = Playlist.Replace("output=ts", "output=m3u8");
        Run("m3u " + Playlist);
        Run("m3u " + other);
        Run("users");
        // Card 2 is the playlist added last, which is the active profile; deleting it must also
        // clear Portal.
        string screen = Run("delete 2");
        Assert.Contains("alert: Delete: Are you sure you want to delete this user?", screen);
        Assert.Equal(new[] { Playlist }, DataHandler.GetUsersdata().Keys);
        Assert.Single(screen.Split("UserCard").Skip(1));
        Assert.DoesNotContain("[active]", screen);
        Assert.False(PlayerPrefs.HasKey("Portal"));
    }

    [Fact]
    public void ProfileCardsShowMarkers()
    {
        Login("Home");
        Run("m3u " + Playlist + " Tv");
        // Splitting on UserCard and dropping the first piece leaves one chunk per card, in saved
        // order.
        string[] cards = Run("users").Split("UserCard").Skip(1).ToArray();
        Assert.Equal(2, cards.Length);
        Assert.Contains("Nickname: Home", cards[0]);
        Assert.Contains("Url: 127.0.0.1", cards[0]);
        Assert.Contains("Username: demo", cards[0]);
        Assert.DoesNotContain("[active]", cards[0]);
        Assert.DoesNotContain("[M3U]", cards[0]);
        Assert.Contains("Nickname: Tv", cards[1]);
        Assert.Contains("[active]", cards[1]);
        Assert.Contains("[M3U]", cards[1]);
        Assert.DoesNotContain("Username:", cards[1]);
    }

    [Fact]
    public void RefreshReadsBothCategoryIdForms()
    {
        Login();
        // The renamed category must still come through a refresh. It appears in third place in the
        // live list, which matches index 2 below.
        EditData("\"Sports\"", "\"Sport\"");
        EditData("\"episode_run_time\": \"25\", ", "");
        Assert.Contains("toast: Channels updated", Run("refresh"));
        string lists = Run("show");
        Assert.Contains("live: FAVOURITES (0), News (2), Sport (1), UNCATEGORIES (1)", lists);
        Assert.Contains("movies: FAVOURITES (0), Action (1), Drama (1), UNCATEGORIES (0)", lists);
        Assert.Contains("series: FAVOURITES (0), Comedy (1), UNCATEGORIES (0)", lists);
        Assert.Equal("Sport", DataHandler.GetChannelInfo()[Key].categories_LiveStream[2].category_name);
    }

    [Fact]
    public void MovieInfo()
    {
        Login();
        string screen = Run("movie 201");
        Assert.Contains("Name: The Heist", screen);
        Assert.Contains("Plot: A crew plans one last job.", screen);
        string unknown = Run("movie 999");
        // An unknown id surfaces the HTTP status line as a toast, and the spinner still closes.
        Assert.Contains("toast: HTTP/1.1 404 Not Found", unknown);
        Assert.DoesNotContain("ProgressBar", unknown);
    }

    [Fact]
    public void SeriesEpisodesAsListOrInfo()
    {
        Login();
        // An episode whose added value is null must still be counted: 2 + 1 across the seasons
        // gives 3 episodes.
        EditData("\"added\": \"1700000200\"", "\"added\": null");
        string list = Run("series 301");
        Assert.Contains("CategoryListPanel", list);
        Assert.Contains("Item: SEASON 1 (2)", list);
        Assert.Contains("Item: SEASON 2 (1)", list);
        string info = Run("seriesinfo 301");
        Assert.Contains("SeriesInfoPanel", info);
        Assert.DoesNotContain("CategoryListPanel", info);
        Assert.Equal(3, GameController.Instance.CurrentUserChannels.available_episodes.Count);
    }

    [Fact]
    public void EpgInstall()
    {
        Login();
        string screen = Run("epg");
        // Installing the EPG stops playback first and returns to the dashboard.
        Assert.Contains("player: stopped", screen);
        Assert.Contains("toast: EPG installed - 4", screen);
        Assert.Contains("DashBoardPanel", screen);
        Assert.Equal("Morning News", DataHandler.GetEpgInfo()[Key].epgProgramme[0].title);
    }

    [Fact]
    public void CatchupDates()
    {
        Login();
        string screen = Run("catchup 101 News One");
        Assert.Contains("Channel: News One", screen);
        // Each day appears as exactly one item.
        Assert.Single(screen.Split("Item: 2026-12-01").Skip(1));
        Assert.Contains("Item: 2026-12-02", screen);
        Assert.DoesNotContain("ProgressBar", screen);
        // A channel with no catch-up data still shows its name, with no date items.
        string none = Run("catchup 103 Sports One");
        Assert.Contains("Channel: Sports One", none);
        Assert.DoesNotContain("Item:", none);
    }

    [Fact]
    public void PointerEffects()
    {
        Login();
        string hover = Run("pointer enter menu");
        Assert.Contains("MenuButton scale (1.1, 1.1, 1.1)", hover);
        Assert.Contains("MenuHover", hover);
        // Pressing removes the hover scale and highlight that entering added.
        string pressed = Run("pointer down menu");
        Assert.DoesNotContain("scale", pressed);
        Assert.DoesNotContain("MenuHover", pressed);
        Run("users");
        Assert.Contains("UserCard scale (1.1, 1.1, 1.1)", Run("pointer enter 1"));
        Assert.DoesNotContain("scale", Run("pointer exit 1"));
    }

    [Fact]
    public void SpinnerTurnsClockwiseAndFormsOpenEmpty()
    {
        UIController ui = GameController.Instance.UIControllerInstance;
        ui.ProgressBar.SetActive(true);
        Stopwatch watch = Stopwatch.StartNew();
        for (int i = 0; i < 20; i++) Engine.RunUntilIdle();
        // Clockwise turning lowers the z angle from 360, so this gives degrees turned, valid while
        // under one full turn.
        double turned = 360 - ui.ProgressBar.transform.GetChild(0).localEulerAngles.z;
        // At 200 degrees a second, 20 passes of at least 0.01 s each give at least 40 degrees;
        // real elapsed time caps the upper bound.
        Assert.InRange(turned, 200 * 0.01 * 20, 200 * watch.Elapsed.TotalSeconds);

        ScreenHandler screens = GameController.Instance.ScreenHandlerInstance;
        ui.UserNameInput.text = "typed";
        screens.ShowDashBoard();
        // Reopening the login panel must clear text typed earlier.
        screens.ShowPanel(screens.LoginPanel);
        Assert.Equal("", ui.UserNameInput.text);
    }
}
