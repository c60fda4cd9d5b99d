/*
 * Logs a user into an IPTV panel whose player_api.php queries return JSON, or into an M3U playlist
 * URL. It then loads live, movie and series catalogues, episode lists, movie info, catch-up tables
 * and an XMLTV programme guide. Each public entry point starts a coroutine that builds a query
 * string from the server URL and credentials and waits on the request. The body then goes to a
 * Processjson_ or Process_ method, which parses it into lists on GameController.Instance, the
 * shared state every step reads and writes. A catalogue refresh runs in a fixed order: stream
 * lists first, then category lists built from them, and only the series-category pass saves the
 * catalogue and favourites. Per-account data is keyed by username plus the server's reported url,
 * or by the playlist URL alone for M3U, and PlayerPrefs keeps the active portal and the time of
 * the last refresh.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using MaterialUI;
using System.Text;
using System.Security.Authentication;
using System.Linq.Expressions;

/// <summary>
/// A MonoBehaviour that reaches UIController, Language and ScreenHandler through GetComponent, so
/// those components must sit on the same GameObject for its toasts, progress bar and panels to
/// work.
/// </summary>
public class APIhandler : MonoBehaviour
{
    /// <summary>
    /// Path appended after the base URL and a slash; Movie_Info and GetEpisode also build their
    /// queries from it, so changing it affects vod-info and series-info requests too.
    /// </summary>
    [SerializeField] public string loginApi = "player_api.php?";

    /// <summary>
    /// Overwritten by Login and ChannelAPI with the link in use; the other requests here read the
    /// current user's serverurl through CreateURL instead.
    /// </summary>
    [HeaderAttribute("URL")]
    [SerializeField]
    [TextArea]
    private string BaseURL;

    [SerializeField] private string NETWORKURL;

    /// <summary>
    /// Each action suffix below begins with &amp; because it is appended straight after the
    /// password parameter.
    /// </summary>
    [SerializeField] private string channelApi = "player_api.php?";
    [SerializeField] private string live_categories = "&action=get_live_categories";
    [SerializeField] private string movie_categories = "&action=get_vod_categories";
    [SerializeField] private string series_categories = "&action=get_series_categories";
    [SerializeField] private string live_StreamAPI = "&action=get_live_streams";
    [SerializeField] private string movie_StreamAPI = "&action=get_vod_streams";
    [SerializeField] private string series_StreamAPI = "&action=get_series";
    [SerializeField] private string Movie_InfoAPI;
    /// <summary>
    /// Ends with series_id= so GetEpisode can append the series ID directly.
    /// </summary>
    [SerializeField] private string Series_EpisodeAPI = "&action=get_series_info&series_id=";
    /// <summary>
    /// Has its own ? so username can follow it directly in Epg.
    /// </summary>
    [SerializeField] private string EPG_Api = "xmltv.php?";

    /// <summary>
    /// Holds the most recent login: Processjson_login fills it from JSON, Processjson_loginM3U
    /// rewrites its fields in place for playlists, and CreateClientUrl reads its serverurl.
    /// </summary>
    public USERDATA logininfo;

    /// <summary>
    /// Progress dialog opened by ChannelAPI; every failure branch and the final save step hide it,
    /// so a new exit path must hide it too.
    /// </summary>
    [HideInInspector]
    private DialogProgress UpdateDdialog = null;
    /// <summary>
    /// Guide download dialog, hidden by Epg on request failure and by Process_Epg on success and on
    /// exception.
    /// </summary>
    [HideInInspector]
    private DialogProgress EpgLoaderDialog = null;

    private void Start()
    {
    }

    /// <summary>
    /// The login button is disabled before the request starts so a second tap cannot start a
    /// parallel login; Login re-enables it on both outcomes.
    /// </summary>
    public void Login_Method(string userName, string userpassword, string link, string nickName)
    {
        GameController.Instance.UIControllerInstance.LoginBTN.interactable = false;
        StartCoroutine(Login(userName, userpassword, link, nickName));
    }

    /// <summary>
    /// Sends the credentials as query parameters and counts the reply as a success only when there
    /// is no transport error and the body is not exactly the text access denied; any other body,
    /// even non-JSON, goes on to Processjson_login.
    /// </summary>
    IEnumerator Login(string userName, string userPassword, string link, string nickName)
    {
        // Remembered so this session's later URLs are built from the same link.
        BaseURL = link;
        string url = link + "/" + loginApi + "username=" + userName + "&password=" + userPassword;
        // The using block disposes the WWW once its text has been handed on.
        using (WWW www = new WWW(url))
        {
            yield return www;

            if (www.text != "access denied" && string.IsNullOrEmpty(www.error))
            {
                GameController.Instance.UIControllerInstance.LoginBTN.interactable = true;
                Processjson_login(www.text, nickName, link);
            }
            else
            {
                // The transport error takes priority in the toast; with no error, the raw body
                // such as the access denied reply is shown.
                GameController.Instance.UIControllerInstance.LoginBTN.interactable = true;
                GetComponent<UIController>().ProgressBar.SetActive(false);
                if (!string.IsNullOrEmpty(www.error))
                {
                    ToastManager.Show(www.error, 2.0f, Color.white, Color.black, 36, null);
                }
                else
                {
                    ToastManager.Show(www.text, 2.0f, Color.white, Color.black, 36, null);
                }
            }
        }

    }

    /// <summary>
    /// Classifies the account in a fixed order: auth 0 first, then status Expired, then any status
    /// other than Active, which shows the server's own message. Only an authenticated Active
    /// account is stored and loaded. Example: auth 1 with status Disabled takes the third branch.
    /// </summary>
    void Processjson_login(string jsonString, string nickName, string url)
    {
        // JsonUtility fills only fields USERDATA declares; nickName, serverurl and isM3ULogin are
        // set below from local values, not from the response.
        logininfo = JsonUtility.FromJson<USERDATA>(jsonString);

        if (logininfo.user_info.auth == 0)
        {
            GetComponent<UIController>().ProgressBar.SetActive(false);
            ToastManager.Show(GetComponent<Language>().LoginInvalidUserPassPopup, 2.0f, Color.white, Color.black, 36, null);
        }
        else if (logininfo.user_info.status == "Expired")
        {
            GetComponent<UIController>().ProgressBar.SetActive(false);
            ToastManager.Show(GetComponent<Language>().LoginAccountStatusExpiredPopup, 2.0f, Color.white, Color.black, 36, null);
        }
        else if (logininfo.user_info.status != "Active")
        {
            GetComponent<UIController>().ProgressBar.SetActive(false);
            ToastManager.Show(logininfo.user_info.message, 2.0f, Color.white, Color.black, 36, null);
        }
        else
        {
            // An empty or null nickname falls back to the literal Developer.
            if (!string.IsNullOrEmpty(nickName))
            {
                logininfo.user_info.nickName = nickName;
            }
            else
            {
                logininfo.user_info.nickName = "Developer";
            }

            // serverurl keeps the link the user typed, while server_info.url keeps whatever the
            // server reported; the account key uses the reported url, later requests use
            // serverurl.
            logininfo.server_info.serverurl = url;
            logininfo.user_info.isM3ULogin = false;
            // Accounts are keyed by username joined to the reported url, e.g. user u1 on url h1
            // gives u1h1. A known key keeps its stored USERDATA unchanged; only a new account
            // resets the language and channel-sort preferences to 0.
            Dictionary<string, USERDATA> usersdata = DataHandler.GetUsersdata();

            if (!usersdata.ContainsKey(logininfo.user_info.username + logininfo.server_info.url))
            {
                usersdata.Add(logininfo.user_info.username + logininfo.server_info.url, logininfo);
                PlayerPrefs.SetInt("PlayerLanguage", 0);
                PlayerPrefs.SetInt("SortCahnnelCategory", 0);
            }

            // Saved even when nothing was added, so the store is rewritten on every successful
            // login.
            DataHandler.SaveUsersdata(usersdata);
            PlayerPrefs.SetInt("PlayerLoginOnce", 1);
            ToastManager.Show(GetComponent<Language>().LoginUserAddedPopup, 2.0f, Color.white, Color.black, 36, null);
            // Loads channels for the key just stored, with CreateClientUrl returning the serverurl
            // set above, then marks that key as the active Portal.
            GameController.Instance.GetChannels(logininfo.user_info.username + logininfo.server_info.url, CreateClientUrl(), false);
            PlayerPrefs.SetString("Portal", logininfo.user_info.username + logininfo.server_info.url);
            // Seeded one day in the past on the first login only, so InstallEPG's age check, which
            // needs one whole day since this value, asks for a catalogue refresh.
            if (!PlayerPrefs.HasKey("ChannelAutoUpdate"))
            {
                PlayerPrefs.SetString("ChannelAutoUpdate",DateTime.Now.AddDays(-1).ToString());
            }
            GetComponent<UIController>().ProgressBar.SetActive(false);
        }


    }

    /// <summary>
    /// The try only sees exceptions thrown before ChannelAPI's first yield, because Unity runs a
    /// coroutine synchronously up to that point; failures during the downloads surface inside the
    /// coroutine.
    /// </summary>
    public void GetUserChannels(string userName, string userPassword, string baseUrl)
    {
        try
        {
            StartCoroutine(ChannelAPI(userName, userPassword, baseUrl));
        }
        catch (Exception e)
        {
            ToastManager.Show(e.Message, 2.0f, Color.white, Color.black, 36, null);
        }
    }
    /// <summary>
    /// Inflates a gzip payload into a new array; input that is not gzip makes GZipStream throw, and
    /// the exception leaves the calling coroutine.
    /// </summary>
    private static byte[] Decompress(byte[] gzip)
    {
        // Create a GZIP stream with decompression mode.
        // ... Then create a buffer and write into while reading from the GZIP stream.
        using (System.IO.Compression.GZipStream stream = new System.IO.Compression.GZipStream(new MemoryStream(gzip), System.IO.Compression.CompressionMode.Decompress))
        {
            const int size = 4096;
            byte[] buffer = new byte[size];
            using (MemoryStream memory = new MemoryStream())
            {
                int count = 0;
                do
                {
                    // Read can return fewer bytes than requested, so only count bytes are copied
                    // each pass, and 0 marks the end of the stream.
                    count = stream.Read(buffer, 0, size);
                    if (count > 0)
                    {
                        memory.Write(buffer, 0, count);
                    }
                }
                while (count > 0);
                return memory.ToArray();
            }
        }
    }
 
    /// <summary>
    /// Fetches six endpoints one after another: live, movie and series streams, then live, movie
    /// and series categories. Streams come first because each category pass fills its categories
    /// from the stream list of its kind. Each body is passed to its own Processjson_ServerAPI
    /// coroutine rather than awaited.
    /// </summary>
    IEnumerator ChannelAPI(string userName, string userPassword, string baseUrl)
    {
        // Swaps the login spinner for a blocking dialog and clears IsUpdationCompleted, which only
        // the tail of the series-category pass sets back to true.
        GetComponent<UIController>().ProgressBar.SetActive(false);
        GameController.Instance.IsUpdationCompleted = false;
        UpdateDdialog = DialogManager.ShowProgressLinear(GetComponent<Language>().RefreshLoaderPopup, GetComponent<Language>().RefreshLoaderPopupHeader, MaterialIconHelper.GetIcon(MaterialIconEnum.HOURGLASS_EMPTY), false);

        BaseURL = baseUrl;
      
        // All six URLs share the same credential prefix and differ only in the action suffix.
        string url_live_categories = BaseURL + "/" + channelApi + "username=" + userName + "&password=" + userPassword + live_categories;
        string url_movie_categories = BaseURL + "/" + channelApi + "username=" + userName + "&password=" + userPassword + movie_categories;
        string url_series_categories = BaseURL + "/" + channelApi + "username=" + userName + "&password=" + userPassword + series_categories;
        string url_live_Stream = BaseURL + "/" + channelApi + "username=" + userName + "&password=" + userPassword + live_StreamAPI;
        string url_movie_Stream = BaseURL + "/" + channelApi + "username=" + userName + "&password=" + userPassword + movie_StreamAPI;
        string url_series_Stream = BaseURL + "/" + channelApi + "username=" + userName + "&password=" + userPassword + series_StreamAPI;
      
        // using disposes each request after its text, or its decompressed string, has been passed
        // to the processing coroutine.
        using (UnityWebRequest www1 = UnityWebRequest.Get(url_live_Stream))
        {

            yield return www1.SendWebRequest();

            // Any network or HTTP error aborts the whole refresh. The dialog is hidden and
            // ChannelAutoUpdate is pushed back a day, so the next InstallEPG check asks again.
            // StopAllCoroutines halts every coroutine on this component, including passes already
            // started, so the save step is never reached.
            if (www1.isNetworkError || www1.isHttpError)
            {
                UpdateDdialog.Hide();
                ToastManager.Show(www1.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www1.error);
                PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.AddDays(-1).ToString());
                StopAllCoroutines();
                yield break;
            }
            else
            {
                // An empty or whitespace body starts no processing, so that list keeps its
                // previous contents; only the series-category request substitutes an empty array.
                if (!string.IsNullOrEmpty(www1.downloadHandler.text.Trim()))
                {
                    // && binds tighter than ||, so the body counts as plain JSON when wrapped in
                    // braces or in square brackets; anything else is treated as gzip and inflated.
                    if (www1.downloadHandler.text.Trim().StartsWith("{") && www1.downloadHandler.text.Trim().EndsWith("}") || www1.downloadHandler.text.Trim().StartsWith("[") && www1.downloadHandler.text.Trim().EndsWith("]"))
                    {
                        // Stream passes have no yield before their yield break, so this call runs
                        // the whole parse at once and the list is ready before the next request
                        // goes out.
                        StartCoroutine(Processjson_ServerAPI(www1.downloadHandler.text.Trim(), "Live_Stream"));
                    }
                    else
                    {
                        // downloadHandler.data holds the raw bytes; the inflated output is decoded
                        // as UTF-8 before parsing.
                        byte[] decompressed = Decompress(www1.downloadHandler.data);
                        string sRet = System.Text.Encoding.UTF8.GetString(decompressed);
                        StartCoroutine(Processjson_ServerAPI(sRet, "Live_Stream"));
                    }
                }
            }
          
        }

        // Movie streams get the same error, empty-body and gzip handling as live streams.
        using (UnityWebRequest www1 = UnityWebRequest.Get(url_movie_Stream))
        {
            yield return www1.SendWebRequest();

            if (www1.isNetworkError || www1.isHttpError)
            {
                UpdateDdialog.Hide();
                ToastManager.Show(www1.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www1.error);
                PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.AddDays(-1).ToString());
                StopAllCoroutines();
                yield break;
            }
            else
            {

                if (!string.IsNullOrEmpty(www1.downloadHandler.text.Trim()))
                {
                    if (www1.downloadHandler.text.Trim().StartsWith("{") && www1.downloadHandler.text.Trim().EndsWith("}") || www1.downloadHandler.text.Trim().StartsWith("[") && www1.downloadHandler.text.Trim().EndsWith("]"))
                    {
                        StartCoroutine(Processjson_ServerAPI(www1.downloadHandler.text.Trim(), "Movie_Stream"));
                    }
                    else
                    {
                        byte[] decompressed = Decompress(www1.downloadHandler.data);
                        string sRet = System.Text.Encoding.UTF8.GetString(decompressed);
                        StartCoroutine(Processjson_ServerAPI(sRet, "Movie_Stream"));
                    }
                }
            }

             
        } 

        // Series streams must be loaded before the series categories and before favourite series
        // are matched in the save step.
        using (UnityWebRequest www1 = UnityWebRequest.Get(url_series_Stream))
        {
            yield return www1.SendWebRequest();

            if (www1.isNetworkError || www1.isHttpError)
            {
                UpdateDdialog.Hide();
                ToastManager.Show(www1.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www1.error);
                PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.AddDays(-1).ToString());
                StopAllCoroutines();
                yield break;
            }
            else
            {
                if (!string.IsNullOrEmpty(www1.downloadHandler.text.Trim()))
                {
                    if (www1.downloadHandler.text.Trim().StartsWith("{") && www1.downloadHandler.text.Trim().EndsWith("}") || www1.downloadHandler.text.Trim().StartsWith("[") && www1.downloadHandler.text.Trim().EndsWith("]"))
                    {
                        StartCoroutine(Processjson_ServerAPI(www1.downloadHandler.text.Trim(), "Series_Stream"));
                    }
                    else
                    {
                        byte[] decompressed = Decompress(www1.downloadHandler.data);
                        string sRet = System.Text.Encoding.UTF8.GetString(decompressed);
                        StartCoroutine(Processjson_ServerAPI(sRet, "Series_Stream"));
                    }
                }
            }
              
        } 

        // Category passes yield once per category, so unlike the stream passes they keep running
        // over later frames while the next request is already in flight.
        using (UnityWebRequest www1 = UnityWebRequest.Get(url_live_categories))
        {
           

            yield return www1.SendWebRequest();

            if (www1.isNetworkError || www1.isHttpError)
            {
                UpdateDdialog.Hide();
                ToastManager.Show(www1.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www1.error);
                PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.AddDays(-1).ToString());
                StopAllCoroutines();
                yield break;
            }
            else
            {
                if (!string.IsNullOrEmpty(www1.downloadHandler.text.Trim()))
                {
                    if (www1.downloadHandler.text.Trim().StartsWith("{") && www1.downloadHandler.text.Trim().EndsWith("}") || www1.downloadHandler.text.Trim().StartsWith("[") && www1.downloadHandler.text.Trim().EndsWith("]"))
                    {
                        StartCoroutine(Processjson_ServerAPI(www1.downloadHandler.text.Trim(), "Live_Cat"));
                    }
                    else
                    {
                        byte[] decompressed = Decompress(www1.downloadHandler.data);
                        string sRet = System.Text.Encoding.UTF8.GetString(decompressed);
                        StartCoroutine(Processjson_ServerAPI(sRet, "Live_Cat"));
                    }
                }
            }
              
        }

        // This movie-category pass ends with yield break and never reaches the save step.
        using (UnityWebRequest www1 = UnityWebRequest.Get(url_movie_categories))
        {

            yield return www1.SendWebRequest();

            if (www1.isNetworkError || www1.isHttpError)
            {
                UpdateDdialog.Hide();
                ToastManager.Show(www1.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www1.error);
                PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.AddDays(-1).ToString());
                StopAllCoroutines();
                yield break;
            }
            else
            {
              
                if (!string.IsNullOrEmpty(www1.downloadHandler.text.Trim()))
                {
                    if (www1.downloadHandler.text.Trim().StartsWith("{") && www1.downloadHandler.text.Trim().EndsWith("}") || www1.downloadHandler.text.Trim().StartsWith("[") && www1.downloadHandler.text.Trim().EndsWith("]"))
                    {
                        StartCoroutine(Processjson_ServerAPI(www1.downloadHandler.text.Trim(), "Movie_Cat"));
                    }
                    else
                    {
                        byte[] decompressed = Decompress(www1.downloadHandler.data);
                        string sRet = System.Text.Encoding.UTF8.GetString(decompressed);
                        StartCoroutine(Processjson_ServerAPI(sRet, "Movie_Cat"));
                    }
                }
            }
              
        } 

        // Last request; its processing pass is the only one that continues into the save and
        // favourites step at the end of Processjson_ServerAPI.
        using (UnityWebRequest www1 = UnityWebRequest.Get(url_series_categories))
        {
            yield return www1.SendWebRequest();

            if (www1.isNetworkError || www1.isHttpError)
            {
                UpdateDdialog.Hide();
                ToastManager.Show(www1.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www1.error);
                PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.AddDays(-1).ToString());
                StopAllCoroutines();
                yield break;
            }
            else
            {
                if (!string.IsNullOrEmpty(www1.downloadHandler.text.Trim()))
                {
                    if (www1.downloadHandler.text.Trim().StartsWith("{") && www1.downloadHandler.text.Trim().EndsWith("}") || www1.downloadHandler.text.Trim().StartsWith("[") && www1.downloadHandler.text.Trim().EndsWith("]"))
                    {
                        StartCoroutine(Processjson_ServerAPI(www1.downloadHandler.text.Trim(), "Series_Cat"));
                    }
                    else
                    {
                        byte[] decompressed = Decompress(www1.downloadHandler.data);
                        string sRet = System.Text.Encoding.UTF8.GetString(decompressed);
                        StartCoroutine(Processjson_ServerAPI(sRet, "Series_Cat"));
                    }
                }
                else
                {
                    // An empty body becomes an empty JSON array so the save step still runs; the
                    // category list then holds only FAVOURITES and UNCATEGORIES.
                    StartCoroutine(Processjson_ServerAPI("[]", "Series_Cat"));
                }
            }
              
        }
    }
 
    /// <summary>
    /// Parses one response according to type into GameController.Instance.CurrentUserChannels.
    /// Every branch but Series_Cat ends with yield break. Series_Cat falls through to the shared
    /// tail, which waits, saves the catalogue, rebuilds favourites, prunes stale recent-watch
    /// entries and reports success.
    /// </summary>
    IEnumerator Processjson_ServerAPI(string jsonString, string type)
    {
        if (type == "Live_Stream")
        {
            // Clear empties the old list object before a new one replaces it, which also empties
            // any other field still pointing at that object.
            GameController.Instance.CurrentUserChannels.available_channels_LiveStream.Clear();
            GameController.Instance.CurrentUserChannels.available_channels_LiveStream = JsonMapper.ToObject<List<AvailableChannel>>(jsonString);
            yield break;
        }
        else if (type == "Movie_Stream")
        {
            GameController.Instance.CurrentUserChannels.available_channele_Movie.Clear();
            GameController.Instance.CurrentUserChannels.available_channele_Movie = JsonMapper.ToObject<List<AvailableChannel>>(jsonString);
            yield break;
        }
        else if (type == "Series_Stream")
        {
            // Both are cleared because Default_availableSeries is set to this same list object at
            // the end of the branch.
            GameController.Instance.CurrentUserChannels.available_channels_SeriesStream.Clear();
            GameController.Instance.Default_availableSeries.Clear();
            // Read as generic JsonData so each field can be copied one at a time with its own null
            // handling.
            JsonData data = JsonMapper.ToObject(jsonString);
            for (int i = 0; i < data.Count; i++)
            {
                AvailableChannel_Stream TempSerStream = new AvailableChannel_Stream();
                // num goes through ToString and int.Parse, so a JSON number and a numeric string
                // both work; a null or non-numeric num throws and ends this pass.
                TempSerStream.num = int.Parse(data[i]["num"].ToString());

                // Each text field is copied when its JSON value is not null and set to null
                // otherwise.
                if (data[i]["name"] != null)
                {
                    TempSerStream.name = data[i]["name"].ToString();
                }
                else
                {
                    TempSerStream.name = null;
                }

                // stream_type stays null for every series entry.
                TempSerStream.stream_type = null;

                if (data[i]["series_id"] != null)
                {
                    // series_id uses JsonData's explicit int conversion, so it expects a JSON
                    // integer rather than a quoted number.
                    TempSerStream.series_id = (int)data[i]["series_id"];
                }
                else
                {
                    TempSerStream.series_id = 0;
                }

                if (data[i]["cover"] != null)
                {
                    TempSerStream.cover = data[i]["cover"].ToString();
                }
                else
                {
                    TempSerStream.cover = null;
                }

                if (data[i]["plot"] != null)
                {
                    TempSerStream.plot = data[i]["plot"].ToString();
                }
                else
                {
                    TempSerStream.plot = null;
                }

                if (data[i]["cast"] != null)
                {
                    TempSerStream.cast = data[i]["cast"].ToString();
                }
                else
                {
                    TempSerStream.cast = null;
                }

                if (data[i]["director"] != null)
                {
                    TempSerStream.director = data[i]["director"].ToString();
                }
                else
                {
                    TempSerStream.director = null;
                }

                if (data[i]["genre"] != null)
                {
                    TempSerStream.genre = data[i]["genre"].ToString();
                }
                else
                {
                    TempSerStream.genre = null;
                }

                if (data[i]["releaseDate"] != null)
                {
                    TempSerStream.releaseDate = data[i]["releaseDate"].ToString();
                }
                else
                {
                    TempSerStream.releaseDate = null;
                }

                if (data[i]["last_modified"] != null)
                {
                    TempSerStream.last_modified = data[i]["last_modified"].ToString();
                }
                else
                {
                    TempSerStream.last_modified = null;
                }

                if (data[i]["rating"] != null)
                {
                    TempSerStream.rating = data[i]["rating"].ToString();
                }
                else
                {
                    TempSerStream.rating = null;
                }

                // The Contains test scans the whole response, not this item. If any series has
                // backdrop_path, every entry gets a list, which stays empty when its own value is
                // null, not an array or empty. If none has it, every entry gets null.
                if (jsonString.Contains("backdrop_path"))
                {
                    TempSerStream.backdrop_path = new List<string>();
                    if (data[i]["backdrop_path"] != null && data[i]["backdrop_path"].IsArray && data[i]["backdrop_path"].Count>0)
                    {
                        // Null elements inside the array are skipped.
                        foreach(var BackData in data[i]["backdrop_path"])
                        {
                            if (BackData != null)
                            {
                                TempSerStream.backdrop_path.Add(BackData.ToString());
                            }
                        }
                    }
                }
                else
                {
                    TempSerStream.backdrop_path = null;
                }

                // Same whole-response test as backdrop_path: the key must appear somewhere in the
                // body before this item's value is read.
                if (jsonString.Contains("youtube_trailer"))
                {
                    if (data[i]["youtube_trailer"] != null)
                    {
                        TempSerStream.youtube_trailer = data[i]["youtube_trailer"].ToString();
                    }
                    else
                    {
                        TempSerStream.youtube_trailer = null;
                    }
                }
                else
                {
                    TempSerStream.youtube_trailer = null;
                }

                if (jsonString.Contains("episode_run_time"))
                {
                    if (data[i]["episode_run_time"] != null)
                    {
                        TempSerStream.episode_run_time = data[i]["episode_run_time"].ToString();
                    }
                    else
                    {
                        TempSerStream.episode_run_time = null;
                    }
                }
                else
                {
                    TempSerStream.episode_run_time = null;
                }

                if (jsonString.Contains("category_id"))
                {
                    if (data[i]["category_id"] != null)
                    {
                        // Stored as text, matching the string category_id the category passes give
                        // every Categories entry.
                        TempSerStream.category_id = data[i]["category_id"].ToString();
                    }
                    else
                    {
                        TempSerStream.category_id = null;
                    }
                }
                else
                {
                    TempSerStream.category_id = null;
                }


                GameController.Instance.CurrentUserChannels.available_channels_SeriesStream.Add(TempSerStream);
            }

            // The default refers to the same list object, so changes to one show in the other.
            GameController.Instance.Default_availableSeries = GameController.Instance.CurrentUserChannels.available_channels_SeriesStream;
            yield break;
        }
        else if (type == "Live_Cat")
        {

            // Chooses the parser by looking for a quoted category_id value anywhere in the text.
            // With string IDs the array maps straight onto Categories; with numeric IDs it goes
            // through TempLive and each ID is turned into text, e.g. 5 becomes "5".
            if (jsonString.Contains("category_id\":\""))
            {
                GameController.Instance.CurrentUserChannels.categories_LiveStream = JsonMapper.ToObject<List<Categories>>(jsonString);
            }
            else
            {
                // Only this branch needs Clear, because the other one assigns a fresh list.
                GameController.Instance.CurrentUserChannels.categories_LiveStream.Clear();
                List<TempLive> templive = JsonMapper.ToObject<List<TempLive>>(jsonString);
                for (int i = 0; i < templive.Count; i++)
                {
                    Categories cat = new Categories();
                    cat.category_id = templive[i].category_id.ToString();
                    cat.category_name = templive[i].category_name;
                    cat.parent_id = templive[i].parent_id;
                    GameController.Instance.CurrentUserChannels.categories_LiveStream.Add(cat);
                }
            }
            // FAVOURITES is always index 0, which the favourites step relies on, and UNCATEGORIES
            // with a null ID is always last. Example: three server categories give five entries,
            // FAV at 0 and UNCATEGORIES at 4.
            GameController.Instance.CurrentUserChannels.categories_LiveStream.Insert(0, new Categories("FAV", "FAVOURITES", 0));
            GameController.Instance.CurrentUserChannels.categories_LiveStream.Add(new Categories(null, "UNCATEGORIES", 0));
                // Every category, the two added ones included, is filled from the live stream
                // list; the yield after each one spreads the work to one category per frame.
                for (int i = 0; i < GameController.Instance.CurrentUserChannels.categories_LiveStream.Count; i++)
                {
                    if (i < GameController.Instance.CurrentUserChannels.categories_LiveStream.Count-1)
                    {
                        GameController.Instance.CurrentUserChannels.categories_LiveStream[i].Init(GameController.Instance.CurrentUserChannels.available_channels_LiveStream);
                    }
                    else
                    {
                        GameController.Instance.CurrentUserChannels.categories_LiveStream[i].Init(GameController.Instance.CurrentUserChannels.available_channels_LiveStream);
                    }
                    yield return true;
                }

            // Stored by reference, so Default_categories_LiveStream and the current list are one
            // object.
            GameController.Instance.Default_categories_LiveStream = GameController.Instance.CurrentUserChannels.categories_LiveStream;
            yield break;
        }
        else if (type == "Movie_Cat")
        {

                // Movie categories use the same ID detection, with numeric IDs read through
                // TempMovSer.
                if (jsonString.Contains("category_id\":\""))
                {
                    GameController.Instance.CurrentUserChannels.categories_Movie = JsonMapper.ToObject<List<Categories>>(jsonString);
                }
                else
                {
                    GameController.Instance.CurrentUserChannels.categories_Movie.Clear();
                    List<TempMovSer> tempmov = JsonMapper.ToObject<List<TempMovSer>>(jsonString);
                    for (int i = 0; i < tempmov.Count; i++)
                    {
                        Categories cat = new Categories();
                        cat.category_id = tempmov[i].category_id.ToString();
                        cat.category_name = tempmov[i].category_name;
                        cat.parent_id = tempmov[i].parent_id;
                        GameController.Instance.CurrentUserChannels.categories_Movie.Add(cat);
                    }
                }
                // Same layout, FAV first and UNCATEGORIES last, filled from the movie stream list.
                GameController.Instance.CurrentUserChannels.categories_Movie.Insert(0, new Categories("FAV", "FAVOURITES", 0));
                GameController.Instance.CurrentUserChannels.categories_Movie.Add(new Categories(null, "UNCATEGORIES", 0));
                for (int i = 0; i < GameController.Instance.CurrentUserChannels.categories_Movie.Count; i++)
                {
                    if (i < GameController.Instance.CurrentUserChannels.categories_Movie.Count - 1)
                    {
                        GameController.Instance.CurrentUserChannels.categories_Movie[i].Init(GameController.Instance.CurrentUserChannels.available_channele_Movie);
                    }
                    else
                    {
                        GameController.Instance.CurrentUserChannels.categories_Movie[i].Init(GameController.Instance.CurrentUserChannels.available_channele_Movie);
                    }
                    GameController.Instance.CurrentUserChannels.categories_Movie[i].Init(GameController.Instance.CurrentUserChannels.available_channele_Movie);
                    yield return true;
                }

            GameController.Instance.Default_AvailableMovCat = GameController.Instance.CurrentUserChannels.categories_Movie;
            yield break;
        }
        else if (type == "Series_Cat")
        {


                // Series categories also read numeric IDs through TempMovSer and are filled from
                // the series stream list.
                if (jsonString.Contains("category_id\":\""))
                {
                    GameController.Instance.CurrentUserChannels.categories_SeriesStream = JsonMapper.ToObject<List<Categories>>(jsonString);
                }
                else
                {
                    GameController.Instance.CurrentUserChannels.categories_SeriesStream.Clear();
                    List<TempMovSer> tempser = JsonMapper.ToObject<List<TempMovSer>>(jsonString);
                    for (int i = 0; i < tempser.Count; i++)
                    {
                        Categories cat = new Categories();
                        cat.category_id = tempser[i].category_id.ToString();
                        cat.category_name = tempser[i].category_name;
                        cat.parent_id = tempser[i].parent_id;
                        GameController.Instance.CurrentUserChannels.categories_SeriesStream.Add(cat);
                    }
                }
                // Index 0 must stay FAVOURITES because favourite series are appended to
                // categories_SeriesStream[0] below.
                GameController.Instance.CurrentUserChannels.categories_SeriesStream.Insert(0, new Categories("FAV", "FAVOURITES", 0));
                GameController.Instance.CurrentUserChannels.categories_SeriesStream.Add(new Categories(null, "UNCATEGORIES", 0));
                for (int i = 0; i < GameController.Instance.CurrentUserChannels.categories_SeriesStream.Count; i++)
                {
                    if (i < GameController.Instance.CurrentUserChannels.categories_SeriesStream.Count - 1)
                    {
                        GameController.Instance.CurrentUserChannels.categories_SeriesStream[i].Init(GameController.Instance.CurrentUserChannels.available_channels_SeriesStream);
                    }
                    else
                    {
                        GameController.Instance.CurrentUserChannels.categories_SeriesStream[i].Init(GameController.Instance.CurrentUserChannels.available_channels_SeriesStream);
                    }
                    GameController.Instance.CurrentUserChannels.categories_SeriesStream[i].Init(GameController.Instance.CurrentUserChannels.available_channels_SeriesStream);
                    yield return true;
                }
          

            // No yield break here: after its last category this pass continues into the save step.
            GameController.Instance.Default_AvailableSeriesCat = GameController.Instance.CurrentUserChannels.categories_SeriesStream;
          
        }


        // The live and movie category passes may still be running, one category per frame; this
        // five-second wait comes before anything is saved.
        yield return new WaitForSeconds(5.0f);
        // The key comes from CurrentUserData, the account selected in GameController. Its saved
        // catalogue is replaced, or added on the first save.
        Dictionary<string, USERSCHANNEL> ExistingChannelInfo = DataHandler.GetChannelInfo();
        if (ExistingChannelInfo.ContainsKey(GameController.Instance.CurrentUserData.user_info.username + GameController.Instance.CurrentUserData.server_info.url))
        {
            ExistingChannelInfo[GameController.Instance.CurrentUserData.user_info.username + GameController.Instance.CurrentUserData.server_info.url] = GameController.Instance.CurrentUserChannels;
        }
        else
        {
            ExistingChannelInfo.Add(GameController.Instance.CurrentUserData.user_info.username + GameController.Instance.CurrentUserData.server_info.url, GameController.Instance.CurrentUserChannels);
        }

        // Rebuilds FAVOURITES from saved favourites: one whose stream_id still exists is added to
        // category 0, and the saved object is used, not the catalogue entry. A vanished one is
        // removed, and i-- rechecks the index the next item has shifted into. Example: A, B, C
        // with B gone; at i=1 B is removed, then C is checked at 1.
        for (int i = 0; i < GameController.Instance.CurrentFavData.FavLive.Count; i++)
        {
            AvailableChannel tempac = GameController.Instance.CurrentUserChannels.available_channels_LiveStream.Find(x => x.stream_id == GameController.Instance.CurrentFavData.FavLive[i].stream_id);
            if (tempac != null)
            {
                GameController.Instance.CurrentUserChannels.categories_LiveStream[0].availableChannel.Add(GameController.Instance.CurrentFavData.FavLive[i]);
            }
            else
            {
                GameController.Instance.CurrentFavData.FavLive.Remove(GameController.Instance.CurrentFavData.FavLive[i]);
                i--;
            }
        }

        // Movie favourites are matched on stream_id against the movie list and added to
        // categories_Movie[0].
        for (int i = 0; i < GameController.Instance.CurrentFavData.FavMovies.Count; i++)
        {
            AvailableChannel tempac = GameController.Instance.CurrentUserChannels.available_channele_Movie.Find(x => x.stream_id == GameController.Instance.CurrentFavData.FavMovies[i].stream_id);
            if (tempac != null)
            {
                GameController.Instance.CurrentUserChannels.categories_Movie[0].availableChannel.Add(GameController.Instance.CurrentFavData.FavMovies[i]);
            }
            else
            {
                GameController.Instance.CurrentFavData.FavMovies.Remove(GameController.Instance.CurrentFavData.FavMovies[i]);
                i--;
            }
        }

        // Series favourites are matched on series_id instead of stream_id.
        for (int i = 0; i < GameController.Instance.CurrentFavData.FavSeries.Count; i++)
        {
            AvailableChannel_Stream tempac = GameController.Instance.CurrentUserChannels.available_channels_SeriesStream.Find(x => x.series_id == GameController.Instance.CurrentFavData.FavSeries[i].series_id);
            if (tempac != null)
            {
                GameController.Instance.CurrentUserChannels.categories_SeriesStream[0].availableChannel_Stream.Add(GameController.Instance.CurrentFavData.FavSeries[i]);
            }
            else
            {
                GameController.Instance.CurrentFavData.FavSeries.Remove(GameController.Instance.CurrentFavData.FavSeries[i]);
                i--;
            }
        }


        // Recently watched movies are only pruned, not added anywhere; an entry stays while its
        // MovieStreamid matches some movie's stream_id.
        for (int i = 0; i < GameController.Instance.CurrentFavData.RecentWatchMovies.Count; i++)
        {
            AvailableChannel tempac = GameController.Instance.CurrentUserChannels.available_channele_Movie.Find(x => x.stream_id == GameController.Instance.CurrentFavData.RecentWatchMovies[i].MovieStreamid);
            if (tempac == null)
            {
                GameController.Instance.CurrentFavData.RecentWatchMovies.Remove(GameController.Instance.CurrentFavData.RecentWatchMovies[i]);
                i--;
            }
        }

        // Recently watched episodes stay while their SeriesStreamid matches a series_id in the
        // fresh list; the episode itself is not checked.
        for (int i = 0; i < GameController.Instance.CurrentFavData.RecentWatchEpisode.Count; i++)
        {
            AvailableChannel_Stream tempEp = GameController.Instance.CurrentUserChannels.available_channels_SeriesStream.Find(x => x.series_id == GameController.Instance.CurrentFavData.RecentWatchEpisode[i].SeriesStreamid);
            if (tempEp == null)
            {
                GameController.Instance.CurrentFavData.RecentWatchEpisode.Remove(GameController.Instance.CurrentFavData.RecentWatchEpisode[i]);
                i--;
            }
        }
      
        // Saved after favourites are merged; the dictionary holds the same CurrentUserChannels
        // object, so the stored catalogue includes the rebuilt FAVOURITES.
        DataHandler.SaveUsers_ChannelInfo(ExistingChannelInfo);

        Dictionary<string, FAVDATA> favdata = DataHandler.GetFavInfo();
        // The indexer sets the value whether or not the key exists, so the pruned favourites
        // replace the stored set.
        favdata[GameController.Instance.CurrentUserData.user_info.username + GameController.Instance.CurrentUserData.server_info.url] = GameController.Instance.CurrentFavData;
        DataHandler.SaveFav(favdata);

        // One more second passes before the dialog closes. ChannelAutoUpdate then records now, so
        // InstallEPG skips a refresh for a day, and IsUpdationCompleted is raised last.
        yield return new WaitForSeconds(1.0f);
        UpdateDdialog.Hide();
        ToastManager.Show(GetComponent<Language>().RefreshSuccessToastPopup, 2.0f, Color.white, Color.black, 36, null);
        PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.ToString());
        GameController.Instance.IsUpdationCompleted = true;
    }

    /// <summary>
    /// Requests get_vod_info for one stream on the current user's serverurl; failure hides the
    /// progress bar and shows a toast, success passes the body to Processjson_MovieInfo.
    /// </summary>
    public IEnumerator Movie_Info(string streamId)
    {
       
        var url = CreateURL();
        var url_MovieInfo = url + "/" + loginApi + "username=" + GameController.Instance.CurrentUserData.user_info.username + "&password=" + GameController.Instance.CurrentUserData.user_info.password + "&action=get_vod_info&vod_id=" + streamId;
        using (UnityWebRequest www6 = UnityWebRequest.Get(url_MovieInfo))
        {
            yield return www6.SendWebRequest();
           
            if (www6.isNetworkError || www6.isHttpError)
            {
                GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);
                ToastManager.Show(www6.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www6.error);
            }
            else
            {
                Processjson_MovieInfo(www6.downloadHandler.text);
            }

        }
    }
     

    void Processjson_MovieInfo(string jsonString)
    {
        // currentMovieInfo is replaced before the GameController callback runs, so the callback
        // sees the new data; the progress bar is hidden afterwards.
        GameController.Instance.currentMovieInfo = JsonUtility.FromJson<Movie_INFO>(jsonString);
        GameController.Instance.Call_MovieInfoGetSuccesFully();
        GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);

    }
   
    /// <summary>
    /// Clears the episode and season lists before the request, so a previous series' episodes are
    /// gone while the new ones load.
    /// </summary>
    public void CallSeriesInfo(string seriesID)
    {
        GameController.Instance.CurrentUserChannels.available_episodes.Clear();
        GameController.Instance.CurrentUserChannels.categories_Seasons.Clear();
        StartCoroutine(GetEpisode(seriesID));
    }

    public IEnumerator GetEpisode(string seriesID)
    {
        string url = CreateURL();
        // Credentials come from CurrentUserData and the series ID is appended after
        // Series_EpisodeAPI.
        string url_Episode = url + "/" + loginApi + "username=" + GameController.Instance.CurrentUserData.user_info.username + "&password=" + GameController.Instance.CurrentUserData.user_info.password + Series_EpisodeAPI + seriesID;
      
        using (UnityWebRequest www6 = UnityWebRequest.Get(url_Episode))
        {
            yield return www6.SendWebRequest();

            if (www6.isNetworkError || www6.isHttpError)
            {
                GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);
                ToastManager.Show(www6.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www6.error);
            }
            else
            {
                Processjson_SeriesEpisode(www6.downloadHandler.text);
            }
        }

        yield return new WaitForSeconds(10);
    }

    /// <summary>
    /// Reads the episodes object entry by entry, each entry a list of episodes. Each episode is
    /// added to available_episodes, and each entry adds one season category. Without an episodes
    /// key both lists stay empty, and the season fill and screen choice below still run.
    /// </summary>
    void Processjson_SeriesEpisode(string jsonString)
    {
        GameController.Instance.CurrentUserChannels.available_episodes.Clear();
        GameController.Instance.CurrentUserChannels.categories_Seasons.Clear();
        JsonData data = JsonMapper.ToObject(jsonString);
        if (data.Keys.Contains("episodes"))
        {
            for (int i = 0; i < data["episodes"].Count; i++)
            {
                Episode[] Season = new Episode[data["episodes"].Count];
                for (int j = 0; j < data["episodes"][i].Count; j++)
                {
                    Episode TempEp = new Episode();

                    // These Contains tests scan the whole response text, so a key present anywhere
                    // lets this episode's value be read; a null value still gives null or 0.
                    if (jsonString.Contains("id"))
                    {
                        if (data["episodes"][i][j]["id"] != null)
                        {
                            TempEp.id = data["episodes"][i][j]["id"].ToString();
                        }
                        else
                        {
                            TempEp.id = null;
                        }
                    }
                    else
                    {
                        TempEp.id = null;
                    }

                    if (jsonString.Contains("episode_num"))
                    {
                        if (data["episodes"][i][j]["episode_num"] != null)
                        {
                            // episode_num and season use JsonData's int conversion and need JSON
                            // integers, whereas added is parsed from text.
                            TempEp.episode_num = (int)data["episodes"][i][j]["episode_num"];
                        }
                        else
                        {
                            TempEp.episode_num = 0;
                        }
                    }
                    else
                    {
                        TempEp.episode_num = 0;
                    }

                    if (jsonString.Contains("title"))
                    {
                        if (data["episodes"][i][j]["title"] != null)
                        {
                            TempEp.title = data["episodes"][i][j]["title"].ToString();
                        }
                        else
                        {
                            TempEp.title = null;
                        }
                    }
                    else
                    {
                        TempEp.title = null;
                    }

                    if (jsonString.Contains("container_extension"))
                    {
                        if (data["episodes"][i][j]["container_extension"] != null)
                        {
                            TempEp.container_extension = data["episodes"][i][j]["container_extension"].ToString();
                        }
                        else
                        {
                            TempEp.container_extension = null;
                        }
                    }
                    else
                    {
                        TempEp.container_extension = null;
                    }

                    if (jsonString.Contains("custom_sid"))
                    {
                        if (data["episodes"][i][j]["custom_sid"] != null)
                        {
                            TempEp.custom_sid = data["episodes"][i][j]["custom_sid"].ToString();
                        }
                        else
                        {
                            TempEp.custom_sid = null;
                        }
                    }
                    else
                    {
                        TempEp.custom_sid = null;
                    }

                    // The ?. yields null for a JSON null, so a null or empty added value becomes 0
                    // without parsing.
                    if (!string.IsNullOrEmpty(data["episodes"][i][j]["added"]?.ToString()))
                    { 
                            if (data["episodes"][i][j]["added"] != null)
                        {
                            TempEp.added = int.Parse(data["episodes"][i][j]["added"].ToString());
                        }
                        else
                        {
                            TempEp.added = 0;
                        }
                    }
                    else
                    {
                        TempEp.added = 0;
                    }
                 
                    if (jsonString.Contains("season"))
                    {
                        if (data["episodes"][i][j]["season"] != null)
                        {
                            TempEp.season = (int)data["episodes"][i][j]["season"];
                        }
                        else
                        {
                            TempEp.season = 0;
                        }
                    }
                    else
                    {
                        TempEp.season = 0;
                    }

                    if (jsonString.Contains("direct_source"))
                    {
                        if (data["episodes"][i][j]["direct_source"] != null)
                        {
                            TempEp.direct_source = data["episodes"][i][j]["direct_source"].ToString();
                        }
                        else
                        {
                            TempEp.direct_source = null;
                        }
                    }
                    else
                    {
                        TempEp.direct_source = null;
                    }
                  
                    Season[i] = TempEp;
                    GameController.Instance.CurrentUserChannels.available_episodes.Add(TempEp);
                }

                // The season number comes from the last episode read in this entry: season 2 gives
                // ID 2 and name SEASON 2.
                GameController.Instance.CurrentUserChannels.categories_Seasons.Add(new Categories(Season[i].season.ToString(), "SEASON " + Season[i].season.ToString(), 0));
            }

        }

        
                // Each season category is filled from the full episode list.
                for (int i = 0; i < GameController.Instance.CurrentUserChannels.categories_Seasons.Count; i++)
                {
                    if (i < GameController.Instance.CurrentUserChannels.categories_Seasons.Count - 1)
                    {
                        GameController.Instance.CurrentUserChannels.categories_Seasons[i].Init(GameController.Instance.CurrentUserChannels.available_episodes);
                    }
                    else
                    {
                         GameController.Instance.CurrentUserChannels.categories_Seasons[i].Init(GameController.Instance.CurrentUserChannels.available_episodes);
                    }
                    GameController.Instance.CurrentUserChannels.categories_Seasons[i].Init(GameController.Instance.CurrentUserChannels.available_episodes);
                }
            

         // Default_AvailableSessionCat refers to the same list object.
         GameController.Instance.Default_AvailableSessionCat = GameController.Instance.CurrentUserChannels.categories_Seasons;
        GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);

        // With blnShowSeriesnfo set, the episode list opens only if at least one episode was read;
        // with it clear, the series-info callback runs; set but with no episodes, only the
        // progress bar is hidden.
        if (GameController.Instance.blnShowSeriesnfo && GameController.Instance.CurrentUserChannels.available_episodes.Count > 0)
        {
            GameController.Instance.ScreenHandlerInstance.OpenCatergotyListPanel("Episode");
        }
        else if (!GameController.Instance.blnShowSeriesnfo)
        {
            GameController.Instance.Call_SeriesInfoGetSuccesFully();
        }
    }

    /// <summary>
    /// Reads the server URL of the login just processed, whereas CreateURL reads the account
    /// selected in GameController.
    /// </summary>
    string CreateClientUrl()
    {
        return logininfo.server_info.serverurl;
    }

    string CreateURL()
    {
        return GameController.Instance.CurrentUserData.server_info.serverurl;
    }

    void FindNonCategoryChannel(List<AvailableChannel> channels)
    {
        for (int i = 0; i < GameController.Instance.CurrentUserChannels.categories_LiveStream.Count; i++)
        {
            for (int j = 0; j < channels.Count; j++)
            {
                channels.RemoveAt(j);
            }
        }
        GameController.Instance.CurrentUserChannels.categories_LiveStream.Add(new Categories(null,"UNCATEGORIES",0));
        GameController.Instance.CurrentUserChannels.categories_LiveStream[GameController.Instance.CurrentUserChannels.categories_LiveStream.Count - 1].Init(channels);
    }

    /// <summary>
    /// Stops the live player and its pending Reconnect invoke, then shows the dashboard. If
    /// PlayerChannelAutoUpdate is 0, as it is when unset, a catalogue at least one whole day old
    /// triggers CheckUpdation instead of the guide. Otherwise the guide downloads at once.
    /// </summary>
    public void InstallEPG()
    {
        GameController.Instance.UMP_Live.CancelInvoke("Reconnect");
        GameController.Instance.UMP_Live.Stop();
        GameController.Instance.ScreenHandlerInstance.ShowDashBoard();
        if (PlayerPrefs.GetInt("PlayerChannelAutoUpdate") == 0)
        {
            // TimeSpan.Days counts whole days: 30 hours since the stored time gives 1 and asks for
            // a refresh, 20 hours gives 0 and loads the guide. The text is parsed with the current
            // culture, as DateTime.ToString wrote it.
            if ((DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("ChannelAutoUpdate"))).Days >= 1)
            {
                GameController.Instance.ScreenHandlerInstance.CheckUpdation(true,true);
            }
            else
            {
                StartCoroutine(Epg());
            }
        }
        else
        {
            StartCoroutine(Epg());
        }
    }
       
    public IEnumerator Epg()
    {
        EpgLoaderDialog = DialogManager.ShowProgressLinear(GetComponent<Language>().EpgLoader, GetComponent<Language>().EpgPopupHeader, MaterialIconHelper.GetIcon(MaterialIconEnum.HOURGLASS_EMPTY), false);
        // DeleteEpgBinFile runs before the request, so it runs even when the download fails.
        GameController.Instance.DeleteEpgBinFile();
     
        string url = CreateURL();
        // The guide request carries only username and password on the xmltv path.
        string url_EPG = url + "/" + EPG_Api + "username=" + GameController.Instance.CurrentUserData.user_info.username + "&password=" + GameController.Instance.CurrentUserData.user_info.password;

        using (UnityWebRequest wwwEpg = UnityWebRequest.Get(url_EPG))
        {

            yield return wwwEpg.SendWebRequest();
           

            if (wwwEpg.isNetworkError || wwwEpg.isHttpError)
            {
                EpgLoaderDialog.Hide();
                ToastManager.Show(wwwEpg.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(wwwEpg.error);
            }
            else
            {
                Process_Epg(wwwEpg.downloadHandler.text);
            }
        }
    }
    /// <summary>
    /// Rebuilds CurrentEPGData's programme list from XMLTV text, saves it under the account key and
    /// stamps ChannelAutoUpdate. Any exception goes to the catch, which shows a toast and hides the
    /// dialog without saving: an XML parse error, a programme lacking channel, start, stop or
    /// title, or a null CurrentEPGData at Add.
    /// </summary>
    void Process_Epg(string xmlString)
    {
        try
        {
            if (GameController.Instance.CurrentEPGData != null)
            {
                GameController.Instance.CurrentEPGData.epgProgramme.Clear();
            }

            // With no programme element, nothing is parsed and the emptied list is still saved.
            if (xmlString.Contains("</programme>"))
            {
                // Cuts the text at the last closing programme tag and appends the closing tags
                // itself, so anything after the final programme is dropped and the root is always
                // closed. Example: a body ending in a complete programme then a partial one
                // becomes ...</programme></tv>.
                xmlString = xmlString.Remove(xmlString.LastIndexOf("</programme>")) + "</programme></tv>";
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlString);
                
                // The path is relative to the document, so the root element must be named tv.
                XmlNodeList objNodeList = doc.SelectNodes("tv/programme");
                for (int i = 0; i < objNodeList.Count; i++)
                { 
                    programme tempProgram = new programme();
                    tempProgram.channel = objNodeList[i].SelectSingleNode("@channel").Value;
                    tempProgram.start = objNodeList[i].SelectSingleNode("@start").Value;
                    tempProgram.stop = objNodeList[i].SelectSingleNode("@stop").Value;
                    tempProgram.title = objNodeList[i].SelectSingleNode("title").InnerText;
                    // desc is optional and becomes null when absent; title and the three
                    // attributes are required.
                    tempProgram.desc = objNodeList[i].SelectSingleNode("desc")?.InnerText;
                    GameController.Instance.CurrentEPGData.epgProgramme.Add(tempProgram);
                }
            
            }
            // Dictionary.Add throws if this account already has a stored guide, which ends in the
            // catch below.
            Dictionary<string, EPGDATA> epg = DataHandler.GetEpgInfo();
            epg.Add(GameController.Instance.CurrentUserData.user_info.username + GameController.Instance.CurrentUserData.server_info.url, GameController.Instance.CurrentEPGData);
            DataHandler.SaveEPG(epg);
            Debug.Log(GameController.Instance.CurrentEPGData.epgProgramme.Count);
            // Stamping ChannelAutoUpdate here also keeps InstallEPG from asking for a catalogue
            // refresh for the next day.
            PlayerPrefs.SetString("ChannelAutoUpdate", DateTime.Now.ToString());
            EpgLoaderDialog.Hide();
            ToastManager.Show(GetComponent<Language>().EpgSuccessToast + " - "+ GameController.Instance.CurrentEPGData.epgProgramme.Count, 2.0f, Color.white, Color.black, 36, null);
        }
        catch (Exception e)
        {
            ToastManager.Show(e.Message+" Please delete cache and try again!", 2.0f, Color.white, Color.black, 36, null);
            EpgLoaderDialog.Hide();
        }
    }

    /// <summary>
    /// Shows the progress bar before the request; Catchup hides it itself only on failure.
    /// </summary>
    public void InstallCatchup(int streamid,string name)
    {
        GetComponent<UIController>().ProgressBar.SetActive(true);
        StartCoroutine(Catchup(streamid, name));
    }

    /// <summary>
    /// Requests get_simple_data_table for one stream; on success the raw body, stream ID and name
    /// go to ScreenHandler's CreateCatchupDateList coroutine.
    /// </summary>
    public IEnumerator Catchup(int streamid,string name)
    {
        string url = CreateURL();
        string url_Catchup = url + "/player_api.php?username=" + GameController.Instance.CurrentUserData.user_info.username + "&password=" + GameController.Instance.CurrentUserData.user_info.password + "&action=get_simple_data_table&stream_id="+ streamid;

        using (WWW www = new WWW(url_Catchup))
        {
            yield return www;

            if (string.IsNullOrEmpty(www.error))
                {
                StartCoroutine(GameController.Instance.ScreenHandlerInstance.CreateCatchupDateList(www.text,streamid,name));
                }
            else
            {
                ToastManager.Show(www.error, 2.0f, Color.white, Color.black, 36, null);
                Debug.Log(www.error);
                GetComponent<UIController>().ProgressBar.SetActive(false);
            }
            }
    }
    #region M3U

    /// <summary>
    /// Same pattern as Login_Method for playlists: the M3U login button stays disabled until
    /// LoginM3U finishes.
    /// </summary>
    public void Login_MethodM3U(string link,string nickName)
    {
        GameController.Instance.UIControllerInstance.LoginBTNM3U.interactable = false;
        StartCoroutine(LoginM3U(link, nickName));
    }

    /// <summary>
    /// Downloads the playlist itself from the given URL. It is rejected if the body equals access
    /// denied or contains User expired, or on a transport error. The toast shows the error first,
    /// then a fixed User expired text, then the raw body.
    /// </summary>
    IEnumerator LoginM3U(string url, string nickName)
    {
      
        using (WWW www = new WWW(url))
        {
            yield return www;

            if (www.text != "access denied" && !www.text.Contains("User expired") && string.IsNullOrEmpty(www.error))
            {
                GameController.Instance.UIControllerInstance.LoginBTNM3U.interactable = true;
                Processjson_loginM3U(www.text, nickName, url);
            }
            else
            {
                GameController.Instance.UIControllerInstance.LoginBTNM3U.interactable = true;
                GetComponent<UIController>().ProgressBar.SetActive(false);
                if (!string.IsNullOrEmpty(www.error))
                {
                    ToastManager.Show(www.error, 2.0f, Color.white, Color.black, 36, null);
                }
                else if (www.text.Contains("User expired"))
                {
                    ToastManager.Show("User expired", 2.0f, Color.white, Color.black, 36, null);
                }
                else
                {
                    ToastManager.Show(www.text, 2.0f, Color.white, Color.black, 36, null);
                }
            }
        }

    }

    /// <summary>
    /// Parses an extended M3U playlist into categories and entries, then turns logininfo into a
    /// playlist account: server fields are cleared, username and url both become the playlist URL,
    /// and isM3ULogin is set. A body without group-title is refused as invalid.
    /// </summary>
    void Processjson_loginM3U(string jsonString, string nickName, string url)
    {
        try
        {
            if (!jsonString.Contains("group-title"))
            {
                GetComponent<UIController>().ProgressBar.SetActive(false);
                ToastManager.Show("Invalid M3U Url!", 2.0f, Color.white, Color.black, 36, null);
            }
            else
            {
                // Splitting on # gives each directive its own piece, so an EXTINF piece carries
                // its attributes, the display name and the stream URL on the next line; pieces not
                // starting exactly with EXTINF:-1, such as the EXTM3U header, are skipped.
                string[] lines = jsonString.Split('#');
                string group = "";
                int catid = 0;
                GameController.Instance.AllM3UPlaylist.Clear();
                GameController.Instance.AllM3UCategory.Clear();
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("EXTINF:-1"))
                    {
                        // Splitting on quotes alternates labels and values. Example: EXTINF:-1
                        // tvg-id="x" tvg-logo="L" group-title="G",News, newline, URL, newline
                        // gives EXTINF:-1 tvg-id=, x, space tvg-logo=, L, space group-title=, G,
                        // then the name and URL. Labels match as whole pieces with their single
                        // leading space.
                        string[] templines = lines[i].Split('"');
                        int index = templines.ToList().IndexOf(" tvg-logo=");
                        string templogo = index < 0 ? "" : templines[index + 1];
                        // Computed before the group-title check; when the label is missing IndexOf
                        // gives -1, this reads piece 0, and the entry is then skipped by the check
                        // below.
                        string tempgroup = templines[templines.ToList().IndexOf(" group-title=") + 1];

                        if (templines.Contains(" group-title="))
                        {
                            // The piece after the group value splits on newlines into the
                            // comma-prefixed name, the URL and a remainder. Example: ,News,
                            // newline, URL, newline gives three pieces; fewer than three, as with
                            // no newline after the URL, skips the entry.
                            string[] NameUrl = templines[templines.ToList().IndexOf(" group-title=") + 2].Split('\n');
                            if (NameUrl.Length > 2)
                            {
                                // A new category starts whenever the group differs from the
                                // previous entry's, so categories follow runs in file order.
                                // Example: groups A, A, B, A give cat_ids 1, 1, 2, 3 and three
                                // categories, the second A separate from the first.
                                if (group != tempgroup)
                                {
                                    catid++;
                                    M3UCategories m3UCategories = new M3UCategories();
                                    m3UCategories.cat_id = catid;
                                    // An empty group name is listed as UNCATEGORY.
                                    if (string.IsNullOrEmpty(tempgroup))
                                    {
                                        m3UCategories.cat_name = "UNCATEGORY";
                                    }
                                    else
                                    {
                                        m3UCategories.cat_name = tempgroup;
                                    }
                                    GameController.Instance.AllM3UCategory.Add(m3UCategories);
                                    group = tempgroup;
                                }
                                M3UPlaylist m3Uplay = new M3UPlaylist();
                                m3Uplay.cat_id = catid;
                                m3Uplay.logo = templogo;
                                // Every comma in the name is removed, not just the leading
                                // separator, and carriage returns from CRLF files are stripped
                                // from both name and URL.
                                m3Uplay.name = NameUrl[0].Replace(",", "").Replace("\r", "");
                                m3Uplay.url = NameUrl[1].Replace("\n", "").Replace("\r", "");

                                GameController.Instance.AllM3UPlaylist.Add(m3Uplay);
                            }
                        }
                    }
                }

                // The defaults refer to the same list objects as the current lists.
                GameController.Instance.defaultM3UCategory = GameController.Instance.AllM3UCategory;
                GameController.Instance.defaultM3UPlaylist = GameController.Instance.AllM3UPlaylist;

                // The existing logininfo is reused, with every server field reset, so values from
                // an earlier panel login do not carry into the playlist account.
                logininfo.server_info.url = url;
                logininfo.server_info.port = null;
                logininfo.server_info.https_port = null;
                logininfo.server_info.server_protocol = null;
                logininfo.server_info.rtmp_port = null;
                logininfo.server_info.timezone = null;
                logininfo.server_info.timestamp_now = 0;
                logininfo.server_info.time_now = null;
                logininfo.server_info.process = false;
                logininfo.server_info.serverurl = null;

                logininfo.user_info.nickName = nickName;
                logininfo.user_info.username = url;
                logininfo.user_info.password = null;
                logininfo.user_info.message = null;
                logininfo.user_info.auth = 0;
                logininfo.user_info.status = null;
                logininfo.user_info.exp_date = null;
                logininfo.user_info.is_trial = null;
                logininfo.user_info.active_cons = null;
                logininfo.user_info.created_at = null;
                logininfo.user_info.max_connections = null;
                logininfo.user_info.isM3ULogin = true;

                Dictionary<string, USERDATA> usersdata = DataHandler.GetUsersdata();

                // Playlist accounts are keyed by URL alone; only a new one resets the language and
                // M3U sorting and shows the added toast.
                if (!usersdata.ContainsKey(url))
                {
                    usersdata.Add(url, logininfo);
                    PlayerPrefs.SetInt("PlayerLanguage", 0);
                    PlayerPrefs.SetInt("SortM3UList", 0);
                    ToastManager.Show(GetComponent<Language>().LoginUserAddedPopup, 2.0f, Color.white, Color.black, 36, null);
                }

                DataHandler.SaveUsersdata(usersdata);
                PlayerPrefs.SetInt("PlayerLoginOnce", 1);
                PlayerPrefs.SetString("Portal", url);
                // Opens the playlist panel at once and closes the account and M3U login panels,
                // since the whole playlist is already parsed.
                GetComponent<ScreenHandler>().M3UPanel.SetActive(true);
                GetComponent<ScreenHandler>().ManageUserPanel.SetActive(false);
                GetComponent<ScreenHandler>().M3ULoginPanel.SetActive(false);
                GetComponent<UIController>().ProgressBar.SetActive(false);
            }
        }
        catch (Exception e)
        {
            // Any parsing exception, such as an index past the end of the quote-split pieces,
            // hides the progress bar and shows the exception message.
            GetComponent<UIController>().ProgressBar.SetActive(false);
            ToastManager.Show(e.Message, 2.0f, Color.white, Color.black, 36, null);
        }
    }
    #endregion
}
