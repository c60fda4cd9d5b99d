/*
 * Defines the records the app reads from the panel's JSON and writes to its own files with
 * LitJson, which matches public fields to JSON keys by name. USERDATA is a saved profile's login
 * reply; USERSCHANNEL and FAVDATA hold its cached channels and favourites, and EPGDATA its guide.
 * Categories groups channels, series or episodes by filtering a full list on category_id.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class USERDATA
{
    public USERINFO user_info;
    public SERVERINFO server_info;
}

[Serializable]
public class USERINFO
{
    public string username;
    public string password;
    public string message;
    public int auth;
    public string status;
    public string exp_date;
    public string is_trial;
    public string active_cons;
    public string created_at;
    public string max_connections;
    public string nickName;
    public bool isM3ULogin;
}

[Serializable]
public class SERVERINFO
{
    public string url;
    public string port;
    public string https_port;
    public string server_protocol;
    public string rtmp_port;
    public string timezone;
    public int timestamp_now;
    public string time_now;
    public bool process;
    /// <summary>
    /// serverurl is not among the keys the panel server's login reply builds;
    /// ScreenHandler.Updation passes it to GetUserChannels as the profile's address.
    /// </summary>
    public string serverurl;
}

[Serializable]
public class USERSCHANNEL
{
    /// <summary>
    /// Every list starts empty rather than null, so a new or freshly reset USERSCHANNEL can be
    /// enumerated and counted before any download fills it.
    /// </summary>
    public List<AvailableChannel> available_channels_LiveStream = new List<AvailableChannel>();
    public List<AvailableChannel> available_channele_Movie = new List<AvailableChannel>();
    public List<AvailableChannel_Stream> available_channels_SeriesStream = new List<AvailableChannel_Stream>();
    public List<Categories> categories_LiveStream = new List<Categories>();
    public List<Categories> categories_Movie = new List<Categories>();
    public List<Categories> categories_SeriesStream = new List<Categories>();
    public List<Categories> categories_Seasons = new List<Categories>();
    public List<Episode> available_episodes = new List<Episode>();
}

[Serializable]
public class AvailableChannel
{
    public string name;
    public int stream_id;
    public string category_id;
}

[Serializable]
public class AvailableChannel_Stream
{
    public int num;
    public string name;
    public string stream_type;
    public int series_id;
    public string cover;
    public string plot;
    public string cast;
    public string director;
    public string genre;
    public string releaseDate;
    public string last_modified;
    public string rating;
    public List<string> backdrop_path;
    public string youtube_trailer;
    public string episode_run_time;
    public string category_id;
}

[Serializable]
public class Categories
{
    public string category_id;
    public string category_name;
    public int parent_id;
    public List<AvailableChannel> availableChannel = new List<AvailableChannel>();
    public List<AvailableChannel_Stream> availableChannel_Stream = new List<AvailableChannel_Stream>();
    public List<Episode> episodes = new List<Episode>();

    /// <summary>
    /// Declaring the three-argument constructor removes the implicit parameterless one, so it is
    /// written out for code that creates an empty instance, such as deserializing.
    /// </summary>
    public Categories()
    {
    }

    public Categories(string category_id, string category_name, int parent_id)
    {
        this.category_id = category_id;
        this.category_name = category_name;
        this.parent_id = parent_id;
    }

    /// <summary>
    /// Each Init replaces its list with a new one holding only the matches, using exact string
    /// equality. Ids 5 and 05 therefore differ, and no match gives an empty list.
    /// </summary>
    public void Init(List<AvailableChannel> channels)
    {
        availableChannel = channels.FindAll(x => x.category_id == category_id);
    }

    public void Init(List<AvailableChannel_Stream> channels)
    {
        availableChannel_Stream = channels.FindAll(x => x.category_id == category_id);
    }

    /// <summary>
    /// Season categories use the season number as their id: an episode with season 2 becomes "2"
    /// and goes to the category whose category_id is "2".
    /// </summary>
    public void Init(List<Episode> seasonEpisodes)
    {
        episodes = seasonEpisodes.FindAll(x => x.season.ToString() == category_id);
    }
}

[Serializable]
public class TempLive
{
    /// <summary>
    /// category_id is an int here, whereas Categories keeps it as a string.
    /// </summary>
    public int category_id;
    public string category_name;
    public int parent_id;
}

[Serializable]
public class TempMovSer : TempLive
{
}

[Serializable]
public class Episode
{
    public string id;
    public int episode_num;
    public string title;
    public string container_extension;
    public string custom_sid;
    public int added;
    public int season;
    public string direct_source;
}

[Serializable]
public class FAVDATA
{
    public List<AvailableChannel> FavLive = new List<AvailableChannel>();
    public List<AvailableChannel> FavMovies = new List<AvailableChannel>();
    public List<AvailableChannel_Stream> FavSeries = new List<AvailableChannel_Stream>();
    public List<RecentMovie> RecentWatchMovies = new List<RecentMovie>();
    public List<RecentEpisode> RecentWatchEpisode = new List<RecentEpisode>();
}

[Serializable]
public class RecentMovie
{
    public int MovieStreamid;
}

[Serializable]
public class RecentEpisode
{
    public int SeriesStreamid;
}

[Serializable]
public class EPGDATA
{
    public List<programme> epgProgramme = new List<programme>();
}

[Serializable]
public class programme
{
    public string channel;
    public string start;
    public string stop;
    public string title;
    public string desc;
}

[Serializable]
public class Movie_INFO
{
    /// <summary>
    /// Call_MovieInfoGetSuccesFully reads info.name and info.plot, so info must be set before it
    /// runs.
    /// </summary>
    public MovieInfo info;
}

[Serializable]
public class MovieInfo
{
    public string name;
    public string plot;
}

[Serializable]
public class M3UCategories
{
    public int cat_id;
    public string cat_name;
}

[Serializable]
public class M3UPlaylist
{
    /// <summary>
    /// Links an entry to the M3UCategories with the same cat_id; ShowLists counts entries per
    /// category this way.
    /// </summary>
    public int cat_id;
    public string logo;
    public string name;
    public string url;
}
