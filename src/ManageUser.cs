/*
 * Shows one saved account as a clickable tile, and logs in or deletes from it. Init fills the
 * labels from a USERDATA record and lights LoginImage when the account's key matches the "Portal"
 * preference. M3U accounts use the username alone as the key; the others use username plus url. A
 * left click shows the progress bar, then hands M3U accounts to the API handler or runs the Login
 * coroutine. That coroutine stores the reply in the shared logininfo and, for an active account,
 * saves the key and fetches channels. A right click asks for delete confirmation and records the
 * key in currentDeleteUser.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ManageUser : MonoBehaviour,IPointerClickHandler,IPointerEnterHandler,IPointerExitHandler,IPointerDownHandler,IPointerUpHandler {

    [SerializeField] private Text nickname_text;
    [SerializeField] private Text Url_txt;
    [SerializeField] private Text userName_text;
    [SerializeField] private GameObject LoginImage;
    [SerializeField] private GameObject M3UImage;
    [SerializeField] private GameObject usertxt;
    private USERDATA userdata;

    public void Init(USERDATA userdata)
    {
        // Drops any Button listeners, so clicks act only through OnPointerClick below.
        GetComponent<Button>().onClick.RemoveAllListeners();
        this.userdata = userdata;
        nickname_text.text = userdata.user_info.nickName;
        Url_txt.text = userdata.server_info.url;
        userName_text.text = userdata.user_info.username;
        // These defaults suit a non-M3U tile; the M3U branch below reverses them.
        M3UImage.SetActive(false);
        userName_text.gameObject.SetActive(true);
        usertxt.SetActive(true);

        // The key joins username and url with no separator, so username "bob" and url "srv" give
        // "bobsrv".
        if (!userdata.user_info.isM3ULogin && (userdata.user_info.username + userdata.server_info.url) == PlayerPrefs.GetString("Portal"))
        {
            LoginImage.SetActive(true);
            // Returning here skips the final LoginImage.SetActive(false).
            return;
        }
        else if (userdata.user_info.isM3ULogin)
        {
            if(userdata.user_info.username == PlayerPrefs.GetString("Portal"))
            {
                LoginImage.SetActive(true);
            }
            else
            {
                LoginImage.SetActive(false);
            }
            M3UImage.SetActive(true);
            userName_text.gameObject.SetActive(false);
            usertxt.SetActive(false);
            return;
        }
        LoginImage.SetActive(false);

    }

    IEnumerator Login()
    {
        // EscapeDataString throws on null, so missing credentials are sent as empty values.
        string urlString = userdata.server_info.serverurl + "/" + GameController.Instance.APIhandlerInstance.loginApi + "username=" + System.Uri.EscapeDataString(userdata.user_info.username ?? "") + "&password=" + System.Uri.EscapeDataString(userdata.user_info.password ?? "");
        using (WWW www = new WWW(urlString))
        {
            // Suspends the coroutine until the request has finished.
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {

                // The shared logininfo is overwritten even when one of the checks below rejects
                // the login.
                GameController.Instance.APIhandlerInstance.logininfo = JsonUtility.FromJson<USERDATA>(www.text);
                // The checks run in order: auth 0 first, then Expired, then Disabled; any other
                // non-Active status shows the server's own message.
                if(GameController.Instance.APIhandlerInstance.logininfo.user_info.auth == 0)
                {
                    GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);
                    MaterialUI.ToastManager.Show(GetComponent<Language>().LoginInvalidUserPassPopup, 2, Color.white, Color.black, 36);
                    yield return www.error;
                }


                else if(GameController.Instance.APIhandlerInstance.logininfo.user_info.status == "Expired")
                {
                    GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);
                    MaterialUI.ToastManager.Show(GetComponent<Language>().LoginAccountStatusExpiredPopup, 2, Color.white, Color.black, 36);
                    yield return www.error;
                }

                else if(GameController.Instance.APIhandlerInstance.logininfo.user_info.status == "Disabled")
                {
                    GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);
                    MaterialUI.ToastManager.Show(GetComponent<Language>().LoginAccountStatusDisablePopup, 2, Color.white, Color.black, 36);
                    yield return www.error;
                }

                else if(GameController.Instance.APIhandlerInstance.logininfo.user_info.status != "Active")
                {
                    GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);
                    MaterialUI.ToastManager.Show(GameController.Instance.APIhandlerInstance.logininfo.user_info.message, 2, Color.white, Color.black, 36);
                    yield return www.error;
                }

                else
                {
                    // Seeds the timestamp one day in the past, and only on the first successful
                    // login.
                    if (!PlayerPrefs.HasKey("ChannelAutoUpdate"))
                    {
                        PlayerPrefs.SetString("ChannelAutoUpdate", System.DateTime.Now.AddDays(-1f).ToString());
                    }
                    // Stored in the same username-plus-url format that Init compares against.
                    PlayerPrefs.SetString("Portal", userdata.user_info.username + userdata.server_info.url);
                    GameController.Instance.GetChannels(userdata.user_info.username + userdata.server_info.url,userdata.server_info.serverurl);
                }
            }
            else
            {
                // Transport errors hide the progress bar and show the raw error text.
                GameController.Instance.UIControllerInstance.ProgressBar.SetActive(false);
                MaterialUI.ToastManager.Show(www.error, 2, Color.white, Color.black, 36);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Left click logs in and right click offers deletion; other buttons do nothing.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            GameController.Instance.UIControllerInstance.ProgressBar.SetActive(true);
            if (userdata.user_info.isM3ULogin)
            {
            GameController.Instance.APIhandlerInstance.Login_MethodM3U(userdata.user_info.username,userdata.user_info.nickName);
            }
            else
            {
            StartCoroutine(Login());
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            // Delete runs only when Yes is pressed, after the currentDeleteUser assignment below
            // has already happened.
            MaterialUI.DialogManager.ShowAlert("Are you sure you want to delete this user?", delegate {
                GameController.Instance.Delete();
            }, "Yes", "Delete", MaterialUI.MaterialIconHelper.GetIcon(MaterialUI.MaterialIconEnum.DELETE),null,"No");
            if (userdata.user_info.isM3ULogin)
            {
                // Same key format as in Init, so the value matches what "Portal" would hold for
                // this account.
                GameController.Instance.currentDeleteUser = userdata.user_info.username;
            }
            else
            {
                GameController.Instance.currentDeleteUser = userdata.user_info.username + userdata.server_info.url;
            }
        }
    }

  

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover scales up by 10%; exit, press and release all restore normal scale.
        transform.localScale = Vector3.one * 1.1f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        transform.localScale = Vector3.one * 1f;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        transform.localScale = Vector3.one * 1f;

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        transform.localScale = Vector3.one * 1f;
    }
}
