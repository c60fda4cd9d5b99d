/*
 * Holds the open profile's login data, channels, favourites and guide, reachable from every script
 * through the static Instance. Awake fills Instance and finds APIhandler, UIController and
 * ScreenHandler on the same object; Start then opens either the saved profiles list or the login
 * form. GetChannels loads a profile through DataHandler, taking cached channels or requesting
 * fresh ones, and Delete removes a profile from the stored files.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Null until Awake runs; other scripts reach the controller only through it.
    /// </summary>
    public static GameController Instance;

    public APIhandler APIhandlerInstance;
    public UIController UIControllerInstance;
    public ScreenHandler ScreenHandlerInstance;
    public UMP.UniversalMediaPlayer UMP_Live;

    public USERDATA CurrentUserData;
    public USERSCHANNEL CurrentUserChannels = new USERSCHANNEL();
    public FAVDATA CurrentFavData = new FAVDATA();
    public EPGDATA CurrentEPGData = new EPGDATA();
    public Movie_INFO currentMovieInfo;

    public List<AvailableChannel_Stream> Default_availableSeries = new List<AvailableChannel_Stream>();
    public List<Categories> Default_categories_LiveStream = new List<Categories>();
    public List<Categories> Default_AvailableMovCat = new List<Categories>();
    public List<Categories> Default_AvailableSeriesCat = new List<Categories>();
    public List<Categories> Default_AvailableSessionCat = new List<Categories>();

    public List<M3UCategories> AllM3UCategory = new List<M3UCategories>();
    public List<M3UPlaylist> AllM3UPlaylist = new List<M3UPlaylist>();
    public List<M3UCategories> defaultM3UCategory = new List<M3UCategories>();
    public List<M3UPlaylist> defaultM3UPlaylist = new List<M3UPlaylist>();

    public string currentDeleteUser;
    /// <summary>
    /// After asking for channels, ScreenHandler.Updation yields frame by frame until this reads
    /// true.
    /// </summary>
    public bool IsUpdationCompleted;
    public bool blnShowSeriesnfo;

    void Awake()
    {
        Instance = this;
        APIhandlerInstance = GetComponent<APIhandler>();
        UIControllerInstance = GetComponent<UIController>();
        ScreenHandlerInstance = GetComponent<ScreenHandler>();
    }

    void Start()
    {
        // GetInt gives 0 for a key that was never set, so a first run goes to the login form.
        if (PlayerPrefs.GetInt("PlayerLoginOnce") == 1)
        {
            ScreenHandlerInstance.ShowManageUsers();
        }
        else
        {
            ScreenHandlerInstance.ShowPanel(ScreenHandlerInstance.LoginPanel);
        }
    }

    // Opens a saved profile: its cached channels while they are under a day old (or auto update is off),
    // otherwise a fresh download.
    public void GetChannels(string key, string url, bool checkUpdate = true)
    {
        // The key must exist in the users file or the indexer throws KeyNotFoundException;
        // favourites fall back to an empty FAVDATA.
        CurrentUserData = DataHandler.GetUsersdata()[key];
        Dictionary<string, FAVDATA> favdata = DataHandler.GetFavInfo();
        CurrentFavData = favdata.ContainsKey(key) ? favdata[key] : new FAVDATA();
        Dictionary<string, USERSCHANNEL> channelInfo = DataHandler.GetChannelInfo();
        // The cache is used only with checkUpdate, a cached entry, and either the
        // PlayerChannelAutoUpdate flag at 1 or a stored time under a day old. The date is parsed
        // only when the flag is not 1, and must then parse. Days counts whole days: 23 hours gives
        // 0 and keeps the cache, while 25 hours gives 1 and downloads.
        if (checkUpdate && channelInfo.ContainsKey(key) && (PlayerPrefs.GetInt("PlayerChannelAutoUpdate") == 1 || (DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("ChannelAutoUpdate"))).Days < 1))
        {
            CurrentUserChannels = channelInfo[key];
            UIControllerInstance.ProgressBar.SetActive(false);
        }
        else
        {
            // Channels are reset before the request, so lists read in the meantime are empty
            // rather than the previous profile's.
            CurrentUserChannels = new USERSCHANNEL();
            APIhandlerInstance.GetUserChannels(CurrentUserData.user_info.username, CurrentUserData.user_info.password, url);
        }
        ScreenHandlerInstance.ShowDashBoard();
    }

    public void Delete()
    {
        Dictionary<string, USERDATA> usersdata = DataHandler.GetUsersdata();
        // Dictionary.Remove ignores a missing key, so a profile without cached channels or
        // favourites is removed without error; currentDeleteUser must be set first.
        usersdata.Remove(currentDeleteUser);
        DataHandler.SaveUsersdata(usersdata);
        Dictionary<string, USERSCHANNEL> channelInfo = DataHandler.GetChannelInfo();
        channelInfo.Remove(currentDeleteUser);
        DataHandler.SaveUsers_ChannelInfo(channelInfo);
        Dictionary<string, FAVDATA> favdata = DataHandler.GetFavInfo();
        favdata.Remove(currentDeleteUser);
        DataHandler.SaveFav(favdata);
        if (PlayerPrefs.GetString("Portal") == currentDeleteUser)
        {
            PlayerPrefs.DeleteKey("Portal");
        }
        ScreenHandlerInstance.ShowManageUsers();
    }

    public void Call_MovieInfoGetSuccesFully()
    {
        ScreenHandlerInstance.MovieName_text.text = currentMovieInfo.info.name;
        ScreenHandlerInstance.MoviePlot_text.text = currentMovieInfo.info.plot;
        ScreenHandlerInstance.ShowPanel(ScreenHandlerInstance.MovieInfoPanel);
    }

    public void Call_SeriesInfoGetSuccesFully()
    {
        ScreenHandlerInstance.ShowPanel(ScreenHandlerInstance.SeriesInfoPanel);
    }

    public void DeleteEpgBinFile()
    {
        DataHandler.DeleteEpgBinFile();
    }
}
