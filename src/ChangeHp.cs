/*
 * Shows the object and sets its sprite fill; each call restarts a one-second timer that hides it
 * again.
 */
using UnityEngine;

#pragma warning disable
using UnityEngine.UI;
public class ChangeHp : MonoBehaviour {
    public UISprite _bar;

    public void visible(float x) {
        this.gameObject.SetActive(true);
        CancelInvoke("invisible");
        Invoke("invisible", 1f);
        _bar.fillAmount = x;
    }

    void invisible() {
        this.gameObject.SetActive(false);
    }
}
