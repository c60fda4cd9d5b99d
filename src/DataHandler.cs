/*
 * Persists the app's per-profile data as four JSON files, each holding one whole dictionary from
 * profile key to one record type. Every Get reads and parses its file anew and every Save rewrites
 * it whole. A caller changes one profile by loading the dictionary, editing it and saving it back,
 * as GameController.Delete does for three of them.
 */
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

// Stores each kind of data as a dictionary keyed by profile, in a LitJson .bin file in persistentDataPath.
public static class DataHandler
{
    const string UsersFile = "Users.bin";
    const string ChannelsFile = "Channels.bin";
    const string FavFile = "Fav.bin";
    const string EpgFile = "Epg.bin";

    public static Dictionary<string, USERDATA> GetUsersdata() { return Load<USERDATA>(UsersFile); }
    public static void SaveUsersdata(Dictionary<string, USERDATA> data) { Save(UsersFile, data); }
    public static Dictionary<string, USERSCHANNEL> GetChannelInfo() { return Load<USERSCHANNEL>(ChannelsFile); }
    public static void SaveUsers_ChannelInfo(Dictionary<string, USERSCHANNEL> data) { Save(ChannelsFile, data); }
    public static Dictionary<string, FAVDATA> GetFavInfo() { return Load<FAVDATA>(FavFile); }
    public static void SaveFav(Dictionary<string, FAVDATA> data) { Save(FavFile, data); }
    public static Dictionary<string, EPGDATA> GetEpgInfo() { return Load<EPGDATA>(EpgFile); }
    public static void SaveEPG(Dictionary<string, EPGDATA> data) { Save(EpgFile, data); }

    public static void DeleteEpgBinFile()
    {
        File.Delete(PathOf(EpgFile));
    }

    static string PathOf(string file)
    {
        return Path.Combine(Application.persistentDataPath, file);
    }

    static Dictionary<string, T> Load<T>(string file)
    {
        if (!File.Exists(PathOf(file)))
        {
            // A missing file means no profiles yet, so a first run gets an empty dictionary; a
            // file that is present but malformed makes JsonMapper throw.
            return new Dictionary<string, T>();
        }
        return JsonMapper.ToObject<Dictionary<string, T>>(File.ReadAllText(PathOf(file)));
    }

    static void Save<T>(string file, Dictionary<string, T> data)
    {
        File.WriteAllText(PathOf(file), JsonMapper.ToJson(data));
    }
}
