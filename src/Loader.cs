/*
 * Rotates this UI element clockwise around Z every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loader : MonoBehaviour {

    public float rotateSpeed = 200f;      
    RectTransform rectComponent;      
    Image imageComp;                  
    
    void Start() {
        rectComponent = GetComponent<RectTransform>();
        imageComp = rectComponent.GetComponent<Image>();
    }

    void Update() {
        // Negative Z turns clockwise; at 200 and 60 fps each frame turns about 3.3 degrees.
        rectComponent.Rotate(0f, 0f, -(rotateSpeed * Time.deltaTime));
    }
}
