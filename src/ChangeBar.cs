/*
 * Sets a sprite's fill amount to the value passed in, drawing a bar.
 */
using UnityEngine;


#pragma warning disable
using UnityEngine.UI;

public class ChangeBar : MonoBehaviour {
    public UISprite _bar;

    public void updateBar(float x) {
        _bar.fillAmount = x;
    }
}
