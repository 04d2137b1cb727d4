// Stand-in for NGUI, the UI kit that can't be had here: a sprite keeps only its fill, and AddChild
// puts a copy of a prefab under a UI parent.
using UnityEngine;

public class UISprite : MonoBehaviour {
    public float fillAmount = 1;
}

public static class NGUITools {
    public static GameObject AddChild(GameObject parent, GameObject prefab) {
        var child = Object.Instantiate(prefab);
        child.transform.parent = parent.transform;
        child.transform.localPosition = Vector3.zero;
        child.layer = parent.layer;
        return child;
    }
}
