using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyvoLio.Halloween
{
    internal static class UI
    {
        internal static GameObject Canvas(string name, int sortingOrder, bool interactive)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var canvas = go.AddComponent<UnityEngine.Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = sortingOrder;
            // Only the panel takes clicks; the menu edges must not block the game's own menu.
            if (interactive) go.AddComponent<GraphicRaycaster>();
            return go;
        }

        /// <summary>
        /// Anchor and pivot are the same point, so position is measured from that corner or edge.
        /// </summary>
        internal static RectTransform Rect(Transform parent, string name, Vector2 anchor, Vector2 position, Vector2 size)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform; rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor; rect.anchoredPosition = position; rect.sizeDelta = size; return rect;
        }

        internal static TMP_Text Label(Transform parent, string text, Vector2 anchor, Vector2 position, Vector2 size, float fontSize)
        {
            var label = Rect(parent, "Label", anchor, position, size).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text; label.fontSize = fontSize; label.alignment = TextAlignmentOptions.Center; return label;
        }

        /// <summary>
        /// Top-centred at y; the label is a child, so callers can find it with GetComponentInChildren.
        /// </summary>
        internal static Button Button(Transform parent, string text, float y, System.Action click)
        {
            var rect = Rect(parent, "Button", new Vector2(.5f, 1), new Vector2(0, y), new Vector2(360, 30));
            rect.gameObject.AddComponent<Image>().color = new Color(.16f, .09f, .22f, 1);
            var button = rect.gameObject.AddComponent<UnityEngine.UI.Button>(); button.onClick.AddListener(click.Invoke);
            Label(rect, text, new Vector2(.5f, .5f), Vector2.zero, new Vector2(360, 30), 17);
            return button;
        }

        /// <summary>
        /// Anchored and pivoted at the top left, so MenuFlair.Place can position it in screen pixels.
        /// </summary>
        internal static RawImage Picture(Transform parent, string name, string kind)
        {
            var picture = Rect(parent, name, new Vector2(0, 1), Vector2.zero, Vector2.zero).gameObject.AddComponent<RawImage>();
            picture.texture = Art.Texture(kind); return picture;
        }
    }
}
