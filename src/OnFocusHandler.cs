/*
 * Clears the InputField's text each time this object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnFocusHandler : MonoBehaviour {

    private void OnEnable()
    {
        GetComponent<InputField>().text = "";
    }

}
