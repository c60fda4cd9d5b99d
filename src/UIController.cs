/*
 * Wires the two login buttons once in Start: each click shows the progress bar and passes the
 * form's texts, read at click time, to APIhandler. Start must run after LoginBTN and LoginBTNM3U
 * are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    public GameObject ProgressBar;
    public Button LoginBTN;
    public Button LoginBTNM3U;

    [Header("Login form")]
    public InputField UserNameInput;
    public InputField PasswordInput;
    public InputField UrlInput;
    public InputField NickNameInput;

    [Header("M3U login form")]
    public InputField M3UUrlInput;
    public InputField M3UNickNameInput;

    void Start()
    {
        LoginBTN.onClick.AddListener(delegate {
            ProgressBar.SetActive(true);
            GameController.Instance.APIhandlerInstance.Login_Method(UserNameInput.text, PasswordInput.text, UrlInput.text, NickNameInput.text);
        });
        LoginBTNM3U.onClick.AddListener(delegate {
            ProgressBar.SetActive(true);
            GameController.Instance.APIhandlerInstance.Login_MethodM3U(M3UUrlInput.text, M3UNickNameInput.text);
        });
    }
}
