/*
 * Switches which of nine panels is visible and fills the panels' lists from copies of two
 * templates. ShowManageUsers builds one card per saved profile, OpenCatergotyListPanel one item
 * per season, and CreateCatchupDateList one item per archived date parsed from a catch-up JSON
 * reply. CheckUpdation runs a coroutine that refreshes the current profile's channels and then, if
 * asked, starts the EPG download.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class ScreenHandler : MonoBehaviour
{
    public GameObject M3UPanel;
    public GameObject ManageUserPanel;
    public GameObject M3ULoginPanel;
    public GameObject LoginPanel;
    public GameObject DashBoardPanel;
    public GameObject CategoryListPanel;
    public GameObject MovieInfoPanel;
    public GameObject SeriesInfoPanel;
    public GameObject CatchupPanel;

    public Text MovieName_text;
    public Text MoviePlot_text;
    public Text CatchupChannelName_text;

    [Header("Lists")]
    public ManageUser UserCardPrefab;
    public Transform UserCardList;
    public Text ListItemPrefab;
    public Transform CategoryList;
    public Transform CatchupDateList;

    // Shows one panel and hides the others.
    public void ShowPanel(GameObject panel)
    {
        // All nine must be assigned; a panel outside the list, or null, hides every one of them.
        foreach (GameObject p in new[] { M3UPanel, ManageUserPanel, M3ULoginPanel, LoginPanel, DashBoardPanel, CategoryListPanel, MovieInfoPanel, SeriesInfoPanel, CatchupPanel })
        {
            p.SetActive(p == panel);
        }
    }

    public void ShowManageUsers()
    {
        ClearList(UserCardList);
        foreach (USERDATA user in DataHandler.GetUsersdata().Values)
        {
            // Cards follow the enumeration order of the users dictionary.
            ManageUser card = Instantiate(UserCardPrefab, UserCardList);
            card.gameObject.SetActive(true);
            card.Init(user);
        }
        ShowPanel(ManageUserPanel);
    }

    public void ShowDashBoard()
    {
        ShowPanel(DashBoardPanel);
    }

    public void OpenCatergotyListPanel(string type)
    {
        List<string> items = new List<string>();
        foreach (Categories season in GameController.Instance.CurrentUserChannels.categories_Seasons)
        {
            // Each item reads as name (count), such as Season 1 (8).
            items.Add(season.category_name + " (" + season.episodes.Count + ")");
        }
        FillList(CategoryList, items);
        ShowPanel(CategoryListPanel);
    }

    public void CheckUpdation(bool channels, bool epg)
    {
        StartCoroutine(Updation(channels, epg));
    }

    IEnumerator Updation(bool channels, bool epg)
    {
        if (channels)
        {
            USERDATA user = GameController.Instance.CurrentUserData;
            GameController.Instance.APIhandlerInstance.GetUserChannels(user.user_info.username, user.user_info.password, user.server_info.serverurl);
            // Polls once per frame, so the EPG step starts only after the channel update has
            // finished.
            while (!GameController.Instance.IsUpdationCompleted)
            {
                yield return null;
            }
        }
        if (epg)
        {
            // Started on APIhandler, so the EPG coroutine belongs to that component rather than to
            // this one.
            GameController.Instance.APIhandlerInstance.StartCoroutine(GameController.Instance.APIhandlerInstance.Epg());
        }
    }

    // One item for each date on which the channel has archived programmes.
    public IEnumerator CreateCatchupDateList(string json, int streamid, string name)
    {
        JsonData listings = JsonMapper.ToObject(json)["epg_listings"];
        List<string> dates = new List<string>();
        for (int i = 0; i < listings.Count; i++)
        {
            // When start is written as YYYY-MM-DD HH:MM:SS, its first ten characters are the date
            // part; a shorter value makes Substring throw.
            string date = listings[i]["start"].ToString().Substring(0, 10);
            // has_archive is compared as text, so a numeric 1 and a string "1" both match; dates
            // keep their first-seen order without repeats.
            if (listings[i]["has_archive"].ToString() == "1" && !dates.Contains(date))
            {
                dates.Add(date);
            }
        }
        CatchupChannelName_text.text = name;
        FillList(CatchupDateList, dates);
        ShowPanel(CatchupPanel);
        GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);
        yield break;
    }

    void ClearList(Transform list)
    {
        for (int i = list.childCount - 1; i >= 0; i--)
        {
            // In Unity, Destroy takes effect at the end of the frame, so until then the old
            // children remain in the list ahead of any new ones.
            Destroy(list.GetChild(i).gameObject);
        }
    }

    void FillList(Transform list, List<string> texts)
    {
        ClearList(list);
        foreach (string text in texts)
        {
            Text item = Instantiate(ListItemPrefab, list);
            item.text = text;
            item.gameObject.SetActive(true);
        }
    }
}
