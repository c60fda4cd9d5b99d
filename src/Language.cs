/*
 * Holds the user-facing messages as public string fields with English defaults; because they are
 * serialized fields, values set on the component in a scene replace these defaults.
 */
using UnityEngine;

// The texts the scripts show, in English.
public class Language : MonoBehaviour
{
    public string LoginInvalidUserPassPopup = "Invalid username or password";
    public string LoginAccountStatusExpiredPopup = "Your account has expired";
    public string LoginAccountStatusDisablePopup = "Your account is disabled";
    public string LoginUserAddedPopup = "User added";
    public string RefreshLoaderPopup = "Updating channels, please wait...";
    public string RefreshLoaderPopupHeader = "Refreshing";
    public string RefreshSuccessToastPopup = "Channels updated";
    public string EpgLoader = "Installing the TV guide, please wait...";
    public string EpgPopupHeader = "EPG";
    public string EpgSuccessToast = "EPG installed";
}
