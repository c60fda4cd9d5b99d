// Example host: does the engine's part for the scripts in src/. It builds the scene in code, runs the frame loop
// and takes typed commands from standard input, acting as the user's clicks and typing (see README).
using System;
using System.Linq;
using System.Reflection;
using MaterialUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Root of everything PrintScreen writes; it is set by Start, so Execute and PrintScreen need
    /// Start to have run first.
    /// </summary>
    static GameObject scene;
    /// <summary>
    /// Kept here because the pointer command's menu target is not held in any field of the scene's
    /// scripts.
    /// </summary>
    static GameObject menuButton;

    public static void Main()
    {
        Start();
        string line;
        // ReadLine gives null at the end of input, which ends the loop just as quit does; the Trim
        // lets quit count even with spaces around it.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Execute(line);
        }
    }

    // Builds the scene inactive, then activates it as a scene load would, and runs its first frames.
    public static void Start()
    {
        Engine.Reset();
        scene = new GameObject("Scene");
        // Starting inactive keeps the components below from waking until their fields are filled.
        // UIController.Start adds listeners to LoginBTN and LoginBTNM3U, GameController.Awake
        // looks up its sibling components and GameController.Start shows a panel, so all of them
        // must find everything in place when the scene is activated at the end of this method.
        scene.SetActive(false);
        // GameController, APIhandler, UIController and ScreenHandler share one object because
        // GameController.Awake finds the other three with GetComponent on itself.
        GameObject controller = Child(scene, "GameController");
        GameController game = controller.AddComponent<GameController>();
        controller.AddComponent<APIhandler>();
        UIController ui = controller.AddComponent<UIController>();
        ScreenHandler screens = controller.AddComponent<ScreenHandler>();
        controller.AddComponent<Language>();

        // ShowPanel calls SetActive on each of the nine panels, so every one of them must be
        // assigned here or it throws.
        screens.LoginPanel = Child(scene, "LoginPanel");
        ui.UrlInput = Field(screens.LoginPanel, "Url");
        ui.UserNameInput = Field(screens.LoginPanel, "Username");
        ui.PasswordInput = Field(screens.LoginPanel, "Password");
        ui.NickNameInput = Field(screens.LoginPanel, "Nickname");
        ui.LoginBTN = Child(screens.LoginPanel, "LoginBTN").AddComponent<Button>();
        screens.M3ULoginPanel = Child(scene, "M3ULoginPanel");
        ui.M3UUrlInput = Field(screens.M3ULoginPanel, "M3UUrl");
        ui.M3UNickNameInput = Field(screens.M3ULoginPanel, "Nickname");
        ui.LoginBTNM3U = Child(screens.M3ULoginPanel, "LoginBTNM3U").AddComponent<Button>();
        screens.ManageUserPanel = Child(scene, "ManageUserPanel");
        // Saved profiles become children of this transform in order, and the open, delete and
        // pointer commands pick them by position.
        screens.UserCardList = Child(screens.ManageUserPanel, "Users").transform;
        screens.DashBoardPanel = Child(scene, "DashBoardPanel");
        menuButton = Child(screens.DashBoardPanel, "MenuButton");
        // The hover label starts hidden, and because PrintScreen skips inactive objects it appears
        // in the output only while something activates it.
        GameObject hoverPanel = Label(menuButton, "MenuHover", "Live TV, Movies, Series").gameObject;
        hoverPanel.SetActive(false);
        menuButton.AddComponent<OnMouseHandler>().MouseHoverPanel = hoverPanel;
        screens.CategoryListPanel = Child(scene, "CategoryListPanel");
        screens.CategoryList = Child(screens.CategoryListPanel, "Items").transform;
        screens.MovieInfoPanel = Child(scene, "MovieInfoPanel");
        screens.MovieName_text = Label(screens.MovieInfoPanel, "Name");
        screens.MoviePlot_text = Label(screens.MovieInfoPanel, "Plot");
        screens.SeriesInfoPanel = Child(scene, "SeriesInfoPanel");
        screens.CatchupPanel = Child(scene, "CatchupPanel");
        screens.CatchupChannelName_text = Label(screens.CatchupPanel, "Channel");
        screens.CatchupDateList = Child(screens.CatchupPanel, "Dates").transform;
        screens.M3UPanel = Child(scene, "M3UPanel");

        // Hidden at first. The login buttons and the movie and series commands switch it on.
        // GetChannels (when it uses the cache) and CreateCatchupDateList switch it off.
        ui.ProgressBar = Child(scene, "ProgressBar");
        GameObject spinner = Child(ui.ProgressBar, "Spinner");
        spinner.AddComponent<Image>();
        spinner.AddComponent<Loader>();
        ui.ProgressBar.SetActive(false);
        game.UMP_Live = Child(scene, "Player").AddComponent<UMP.UniversalMediaPlayer>();

        // Templates stays inactive, so its children are neither printed nor running;
        // ShowManageUsers and FillList instantiate them and activate each copy.
        GameObject templates = Child(scene, "Templates");
        templates.SetActive(false);
        GameObject card = Child(templates, "UserCard");
        card.AddComponent<Button>();
        ManageUser user = card.AddComponent<ManageUser>();
        card.AddComponent<Language>();
        // ManageUser keeps these fields private, so Set writes them through reflection.
        Set(user, "nickname_text", Label(card, "Nickname"));
        Set(user, "Url_txt", Label(card, "Url"));
        Set(user, "usertxt", Label(card, "UserLabel", "User:").gameObject);
        Set(user, "userName_text", Label(card, "Username"));
        Set(user, "LoginImage", Label(card, "ActiveMarker", "[active]").gameObject);
        // Hidden on the template, so each copy starts with the marker hidden too.
        GameObject m3uMarker = Label(card, "M3UMarker", "[M3U]").gameObject;
        m3uMarker.SetActive(false);
        Set(user, "M3UImage", m3uMarker);
        screens.UserCardPrefab = user;
        screens.ListItemPrefab = Label(templates, "Item");

        scene.SetActive(true);
        Engine.RunUntilIdle();
        PrintScreen();
    }

    // One typed command: acts as the user would, runs frames until the work is done and prints the screen.
    public static void Execute(string line)
    {
        // RemoveEmptyEntries makes repeated spaces act as one and turns a blank line into zero
        // arguments, which returns at once.
        string[] args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        GameController game = GameController.Instance;
        ScreenHandler screens = game.ScreenHandlerInstance;
        UIController ui = game.UIControllerInstance;
        // A missing argument (IndexOutOfRange), a non-number or a null reference is printed as an
        // error here. In that case no frames run and no screen is printed.
        try
        {
            switch (args[0])
            {
                case "login":
                    // Each login first shows its own form, as the user would have it on screen,
                    // and then fills it and clicks.
                    screens.ShowPanel(screens.LoginPanel);
                    ui.UrlInput.text = args[1];
                    ui.UserNameInput.text = args[2];
                    ui.PasswordInput.text = args[3];
                    // The nickname is optional: ElementAtOrDefault gives null past the end, so
                    // login URL USER PASS leaves it empty.
                    ui.NickNameInput.text = args.ElementAtOrDefault(4) ?? "";
                    Click(ui.LoginBTN);
                    break;
                case "m3u":
                    screens.ShowPanel(screens.M3ULoginPanel);
                    ui.M3UUrlInput.text = args[1];
                    ui.M3UNickNameInput.text = args.ElementAtOrDefault(2) ?? "";
                    Click(ui.LoginBTNM3U);
                    break;
                case "users":
                    screens.ShowManageUsers();
                    break;
                case "open":
                    // open N is a left click and delete N a right click on the N-th card, counted
                    // from 1.
                    Card(args[1]).OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
                    break;
                case "delete":
                    Card(args[1]).OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right });
                    DialogManager.PressAlertButton(true);
                    break;
                case "refresh":
                    // Re-downloads channels only, without the EPG, for CurrentUserData, so a
                    // profile must have been opened first.
                    screens.CheckUpdation(true, false);
                    break;
                case "movie":
                    // Movie_Info is started directly as a coroutine on APIhandler, so the command
                    // turns the progress bar on itself.
                    ui.ProgressBar.SetActive(true);
                    game.APIhandlerInstance.StartCoroutine(game.APIhandlerInstance.Movie_Info(args[1]));
                    break;
                case "series":
                case "seriesinfo":
                    ui.ProgressBar.SetActive(true);
                    // Both commands request the same series; the flag is true only for series and
                    // false for seriesinfo.
                    game.blnShowSeriesnfo = args[0] == "series";
                    game.APIhandlerInstance.CallSeriesInfo(args[1]);
                    break;
                case "epg":
                    game.APIhandlerInstance.InstallEPG();
                    break;
                case "catchup":
                    // Everything after the stream id is joined back as the name. For example,
                    // catchup 12 News Channel gives 12 and "News Channel", with any run of spaces
                    // turned into one.
                    game.APIhandlerInstance.InstallCatchup(int.Parse(args[1]), string.Join(" ", args.Skip(2)));
                    break;
                case "pointer":
                    // The target is the dashboard's menu button for menu, otherwise card N.
                    Pointer(args[1], args[2] == "menu" ? menuButton : Card(args[2]).gameObject);
                    break;
                case "show":
                    ShowLists(game);
                    // show only reads state, so it returns without running frames or printing the
                    // screen.
                    return;
                default:
                    Console.WriteLine("commands: login URL USER PASS [NICK], m3u URL [NICK], users, open N, delete N, refresh, movie ID, series ID, seriesinfo ID, epg, catchup STREAMID NAME, pointer enter|exit|down|up menu|N, show, quit");
                    return;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
            return;
        }
        // Frames run until the engine is idle so that coroutines and requests started above finish
        // before the screen is printed.
        Engine.RunUntilIdle();
        PrintScreen();
    }

    static void Click(Button button)
    {
        // A button that is not interactable ignores the command, as it would a click.
        if (button.interactable) button.onClick.Invoke();
    }

    static ManageUser Card(string number)
    {
        // N counts from 1, so open 1 is child 0; a number outside the list makes GetChild throw,
        // which Execute prints as an error.
        return GameController.Instance.ScreenHandlerInstance.UserCardList.GetChild(int.Parse(number) - 1).GetComponent<ManageUser>();
    }

    static void Pointer(string kind, GameObject target)
    {
        // Events carry an empty PointerEventData. An unknown kind does nothing. A target lacking a
        // handler for the kind throws, which Execute prints.
        var data = new PointerEventData();
        switch (kind)
        {
            case "enter": target.GetComponent<IPointerEnterHandler>().OnPointerEnter(data); break;
            case "exit": target.GetComponent<IPointerExitHandler>().OnPointerExit(data); break;
            case "down": target.GetComponent<IPointerDownHandler>().OnPointerDown(data); break;
            case "up": target.GetComponent<IPointerUpHandler>().OnPointerUp(data); break;
        }
    }

    // The active objects with their texts, and scale or rotation where not default.
    public static void PrintScreen()
    {
        Print(scene.transform, 0);
    }

    static void Print(Transform t, int depth)
    {
        // Checking activeSelf is enough, because the recursion stops at the first inactive object
        // and nothing beneath it, such as the templates, is printed.
        if (!t.gameObject.activeSelf) return;
        // Indentation is two spaces per level: a card under Users under ManageUserPanel is at
        // depth 3 and indented six spaces.
        string line = new string(' ', depth * 2) + t.gameObject.name;
        Text text = t.GetComponent<Text>();
        InputField field = t.GetComponent<InputField>();
        if (text != null) line += ": " + text.text;
        if (field != null) line += ": [" + field.text + "]";
        // Only scale x and rotation z are checked, so a change in the other axes alone is not
        // printed.
        if (t.localScale.x != 1) line += " scale " + t.localScale;
        if (t.localEulerAngles.z != 0) line += " rotation " + t.localEulerAngles;
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1);
    }

    static void ShowLists(GameController game)
    {
        // Each count comes from the category's own list, which Categories.Init fills; a category
        // never passed through Init shows 0.
        USERSCHANNEL channels = game.CurrentUserChannels;
        Console.WriteLine("live: " + string.Join(", ", channels.categories_LiveStream.Select(c => c.category_name + " (" + c.availableChannel.Count + ")")));
        Console.WriteLine("movies: " + string.Join(", ", channels.categories_Movie.Select(c => c.category_name + " (" + c.availableChannel.Count + ")")));
        Console.WriteLine("series: " + string.Join(", ", channels.categories_SeriesStream.Select(c => c.category_name + " (" + c.availableChannel_Stream.Count + ")")));
        // M3U entries have no list inside their category, so they are counted by matching cat_id.
        Console.WriteLine("m3u: " + string.Join(", ", game.AllM3UCategory.Select(c => c.cat_name + " (" + game.AllM3UPlaylist.Count(p => p.cat_id == c.cat_id) + ")")));
        // CurrentEPGData starts empty with GameController, so this prints 0 programmes until
        // something fills it.
        Console.WriteLine("epg: " + game.CurrentEPGData.epgProgramme.Count + " programmes");
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    static Text Label(GameObject parent, string name, string text = "")
    {
        Text label = Child(parent, name).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static InputField Field(GameObject parent, string name)
    {
        GameObject field = Child(parent, name);
        InputField input = field.AddComponent<InputField>();
        field.AddComponent<OnFocusHandler>();
        return input;
    }

    // The scene's values for ManageUser's private serialized fields.
    static void Set(ManageUser card, string field, object value)
    {
        // GetField gives null for a name that ManageUser does not declare as a private instance
        // field, and SetValue throws for a value of the wrong type, so either mistake stops Start.
        typeof(ManageUser).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(card, value);
    }
}
