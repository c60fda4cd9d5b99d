// Stand-in for an IPTV panel server: answers player_api.php, xmltv.php and get.php from a JSON data file
// (panel.json), on 127.0.0.1 only. Usage: PanelServer PORT [DATAFILE] [--gzip]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;

public static class PanelServer
{
    static readonly Dictionary<string, string> Lists = new Dictionary<string, string>
    {
        ["get_live_categories"] = "live_categories", ["get_vod_categories"] = "vod_categories", ["get_series_categories"] = "series_categories",
        ["get_live_streams"] = "live_streams", ["get_vod_streams"] = "vod_streams", ["get_series"] = "series",
    };

    // The lists carry names as raw UTF-8, not as \u escapes, as many panels send them.
    static readonly JsonSerializerOptions RawText = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Main(string[] args)
    {
        string dataFile = args.Skip(1).FirstOrDefault(a => a != "--gzip") ?? Path.Combine(AppContext.BaseDirectory, "panel.json");
        Start(int.Parse(args[0]), dataFile, args.Contains("--gzip"));
        Console.WriteLine("panel listening on http://127.0.0.1:" + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port, string dataFile, bool gzip)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context, dataFile, gzip));
                }
                catch (HttpListenerException)
                {
                    return;
                }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Answer(HttpListenerContext context, string dataFile, bool gzip)
    {
        var query = context.Request.QueryString;
        JsonNode data = JsonNode.Parse(File.ReadAllText(dataFile));
        JsonNode user = data["users"].AsArray().FirstOrDefault(u => (string)u["username"] == query["username"] && (string)u["password"] == query["password"]);
        int status = 200;
        string body;
        bool list = false;
        switch (context.Request.Url.AbsolutePath)
        {
            case "/player_api.php":
                string action = query["action"];
                if (action == null)
                {
                    body = Login(user, context.Request.Url);
                }
                else if (user == null)
                {
                    (status, body) = (401, "");
                }
                else if (Lists.ContainsKey(action))
                {
                    JsonArray items = data[Lists[action]].AsArray();
                    body = new JsonArray(items.Select(i => Without(i, "info", "episodes")).ToArray()).ToJsonString(RawText);
                    list = true;
                }
                else
                {
                    (status, body) = Action(data, action, query);
                }
                break;
            case "/xmltv.php":
                (status, body) = user == null ? (401, "") : (200, Xmltv(data));
                break;
            case "/get.php":
                body = user == null ? "access denied" : (string)user["status"] == "Expired" ? "User expired" : Playlist(data, context.Request.Url, query);
                break;
            default:
                (status, body) = (404, "");
                break;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        if (list && gzip)
        {
            var packed = new MemoryStream();
            using (var zip = new GZipStream(packed, CompressionMode.Compress)) zip.Write(bytes, 0, bytes.Length);
            bytes = packed.ToArray();
            context.Response.AddHeader("Content-Encoding", "gzip");
        }
        context.Response.StatusCode = status;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    /// <summary>
    /// Unlike a real panel, whose server_info reports its own configuration, this stub always gives
    /// timezone UTC and empty https_port and rtmp_port, and echoes host, port and scheme from the
    /// request.
    /// </summary>
    static string Login(JsonNode user, Uri url)
    {
        if (user == null) return "{\"user_info\":{\"auth\":0}}";
        JsonNode info = user.DeepClone();
        info["auth"] = 1;
        var server = new JsonObject
        {
            ["url"] = url.Host, ["port"] = url.Port.ToString(), ["https_port"] = "", ["server_protocol"] = url.Scheme, ["rtmp_port"] = "",
            ["timezone"] = "UTC", ["timestamp_now"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["time_now"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
        };
        return new JsonObject { ["user_info"] = info, ["server_info"] = server }.ToJsonString();
    }

    static (int, string) Action(JsonNode data, string action, System.Collections.Specialized.NameValueCollection query)
    {
        switch (action)
        {
            case "get_vod_info":
                JsonNode movie = Find(data["vod_streams"], "stream_id", query["vod_id"]);
                if (movie == null) return (404, "");
                return (200, new JsonObject { ["info"] = movie["info"].DeepClone(), ["movie_data"] = Without(movie, "info") }.ToJsonString());
            case "get_series_info":
                JsonNode series = Find(data["series"], "series_id", query["series_id"]);
                if (series == null) return (404, "");
                var seasons = new JsonObject();
                foreach (JsonNode episode in series["episodes"].AsArray())
                {
                    string season = episode["season"].ToString();
                    if (seasons[season] == null) seasons[season] = new JsonArray();
                    seasons[season].AsArray().Add(episode.DeepClone());
                }
                return (200, new JsonObject { ["seasons"] = new JsonArray(), ["info"] = Without(series, "episodes"), ["episodes"] = seasons }.ToJsonString());
            case "get_simple_data_table":
                JsonNode channel = Find(data["live_streams"], "stream_id", query["stream_id"]);
                var listings = new JsonArray();
                foreach (JsonNode p in Programmes(data, channel))
                {
                    bool archived = (int)channel["tv_archive"] == 1 && DateTime.Parse((string)p["stop"]) < DateTime.Now;
                    listings.Add(new JsonObject
                    {
                        ["id"] = listings.Count.ToString(), ["title"] = Base64(p["title"]), ["description"] = Base64(p["desc"]),
                        ["start"] = (string)p["start"], ["end"] = (string)p["stop"], ["channel_id"] = (string)p["channel"], ["has_archive"] = archived ? 1 : 0,
                    });
                }
                return (200, new JsonObject { ["epg_listings"] = listings }.ToJsonString());
            default:
                return (404, "");
        }
    }

    static string Xmltv(JsonNode data)
    {
        var tv = new XElement("tv");
        foreach (JsonNode p in data["programmes"].AsArray())
        {
            var programme = new XElement("programme", new XAttribute("start", XmltvTime(p["start"])), new XAttribute("stop", XmltvTime(p["stop"])),
                new XAttribute("channel", (string)p["channel"]), new XElement("title", (string)p["title"]));
            if (p["desc"] != null) programme.Add(new XElement("desc", (string)p["desc"]));
            tv.Add(programme);
        }
        return "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n" + tv;
    }

    static string Playlist(JsonNode data, Uri url, System.Collections.Specialized.NameValueCollection query)
    {
        var m3u = new StringBuilder("#EXTM3U\n");
        foreach (JsonNode channel in data["live_streams"].AsArray())
        {
            JsonNode category = Find(data["live_categories"], "category_id", (string)channel["category_id"]);
            m3u.Append("#EXTINF:-1 tvg-id=\"" + channel["epg_channel_id"] + "\" tvg-name=\"" + channel["name"] + "\" tvg-logo=\"" + channel["stream_icon"]
                + "\" group-title=\"" + category?["category_name"] + "\"," + channel["name"] + "\n");
            m3u.Append("http://" + url.Authority + "/" + query["username"] + "/" + query["password"] + "/" + channel["stream_id"] + ".ts\n");
        }
        return m3u.ToString();
    }

    static IEnumerable<JsonNode> Programmes(JsonNode data, JsonNode channel) =>
        channel == null ? Enumerable.Empty<JsonNode>() : data["programmes"].AsArray().Where(p => (string)p["channel"] == (string)channel["epg_channel_id"]);

    static JsonNode Find(JsonNode items, string key, string id) => items.AsArray().FirstOrDefault(i => i[key]?.ToString() == id);

    static JsonNode Without(JsonNode item, params string[] keys)
    {
        JsonObject copy = item.DeepClone().AsObject();
        foreach (string key in keys) copy.Remove(key);
        return copy;
    }

    static string Base64(JsonNode text) => Convert.ToBase64String(Encoding.UTF8.GetBytes((string)text ?? ""));

    static string XmltvTime(JsonNode time) => DateTime.Parse((string)time).ToString("yyyyMMddHHmmss") + " +0000";
}
