using UnityEngine;
using UnityEngine.UI;

public class FollowPlayer : MonoBehaviour {

    public Transform target;

    private Vector3 targetScreenPos;
    public Vector3 offset;
    private RectTransform rect;


    // Use this for initialization
    void Start() {
        rect = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update() {
        targetScreenPos = Camera.main.WorldToScreenPoint(target.position);

        // Offset is in viewport units, so (0.1, 0, 0) shifts the element by a tenth of the screen
        // width at any resolution.
        rect.position = targetScreenPos + Camera.main.ViewportToScreenPoint(offset);
    }
}
