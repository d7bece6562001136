// Stands in for Unity's UI components: graphics, images, text and buttons.
using UnityEngine.Events;

namespace UnityEngine.UI;

/// <summary>
/// Something drawn in the UI.
/// </summary>
public class Graphic : MonoBehaviour
{
    public Color color;
    public Material material;
    public bool raycastTarget = true;
}

public sealed class Image : Graphic
{
    public enum Type { Simple }

    public Sprite sprite;
    public Type type;
}

public sealed class Text : Graphic
{
    public Font font;
    public int fontSize;
    public TextAnchor alignment;
    public string text;
}

/// <summary>
/// The tints of a button in each state.
/// </summary>
public struct ColorBlock
{
    public Color normalColor, highlightedColor, pressedColor, disabledColor, selectedColor;
}

/// <summary>
/// A clickable graphic; the host clicks it through onClick.
/// </summary>
public sealed class Button : MonoBehaviour
{
    public UnityEvent onClick = new();
    public Graphic targetGraphic;
    public ColorBlock colors;
    public bool interactable = true;
}
