// Stand-in for Unity's UnityEngine.UI: a Text holds its string and colour on a RectTransform.
namespace UnityEngine.UI;

public class Text : Component
{
    public string text;
    public Color color = new Color(1, 1, 1, 1);
    public RectTransform rectTransform => (RectTransform)transform;
}
