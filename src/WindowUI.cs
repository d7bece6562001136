/*
 * Adds a Complete Replication Queue button to the Replicator window through Harmony patches on the
 * window's lifecycle methods. Ensure builds the button once per window instance, borrowing the
 * minus button's sprite and placing the new button relative to the btn-box transform. A failed
 * build is remembered, so it is not retried every frame until the window reopens. On each update
 * the button is enabled only when no run is active and the window's forge has tasks, and its label
 * changes while a run is busy. Freeing or destroying the owning window cancels any run, and
 * destroying it also removes the button.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DSPCompleteReplicatorQueue;

[HarmonyPatch]
internal static class WindowUI
{
    /// <summary>
    /// Reads the window's non-public mechaForge field through a field reference resolved once.
    /// </summary>
    private static readonly AccessTools.FieldRef<UIReplicatorWindow, MechaForge> ForgeRef = AccessTools.FieldRefAccess<UIReplicatorWindow, MechaForge>("mechaForge");
    /// <summary>
    /// All patches share one button, tied to this single owner window.
    /// </summary>
    private static UIReplicatorWindow owner;
    private static Button button;
    private static Text label;
    private static bool createFailed;

    private static MechaForge GetForge(UIReplicatorWindow window) =>
        window != null ? ForgeRef(window) : null;

    internal static void Remove()
    {
        // Listeners are removed and the object hidden first, because Object.Destroy only takes
        // effect at the end of the frame.
        if (button != null)
        { button.onClick.RemoveAllListeners(); button.gameObject.SetActive(false); Object.Destroy(button.gameObject); }
        // Clearing createFailed lets a later window attempt a build of its own.
        button = null; label = null; owner = null; createFailed = false;
    }

    private static void Ensure(UIReplicatorWindow window)
    {
        // The button is reused for the same window, and a build that failed for this window is not
        // retried.
        if (button != null && owner == window) return;
        if (createFailed && owner == window) return;
        // Switching to a different window discards the old button first.
        Remove();
        owner = window;
        GameObject go = null;
        try
        {
            var panel = window.transform.Find("panel-bg");
            // Missing window parts end the build quietly instead of throwing.
            if (panel == null || window.minusButton == null) { createFailed = true; return; }
            var native = window.minusButton.GetComponent<Image>();
            go = new GameObject("DSPCompleteReplicatorQueueButton", typeof(RectTransform), typeof(Image), typeof(Button));
            // The object stays inactive while it is configured and is shown only after it is
            // complete.
            go.SetActive(false);
            go.transform.SetParent(panel, false);
            var rt = go.GetComponent<RectTransform>();
            var box = panel.Find("btn-box") as RectTransform;
            // Without btn-box the anchor falls back to the panel's top-right corner; the
            // right-middle pivot then puts the button 28 units left and 65 units below that
            // anchor.
            rt.anchorMin = box != null ? box.anchorMin : Vector2.one;
            rt.anchorMax = box != null ? box.anchorMax : Vector2.one;
            rt.pivot = new Vector2(1, 0.5f);
            rt.sizeDelta = new Vector2(235, 30);
            rt.anchoredPosition = new Vector2(-28, -65);
            var image = go.GetComponent<Image>();
            if (native != null) { image.sprite = native.sprite; image.type = native.type; image.material = native.material; }
            image.color = Color.white;
            button = go.GetComponent<Button>();
            button.targetGraphic = image;
            var colors = button.colors;
            colors.normalColor = new Color(0.05f, .09f, .09f, .25f);
            colors.highlightedColor = new Color(0.16f, .18f, .18f, .7f);
            colors.pressedColor = new Color(0.18f, .27f, .27f, .7f);
            colors.disabledColor = new Color(0.05f, .09f, .09f, .05f);
            colors.selectedColor = colors.normalColor;
            button.colors = colors;

            var textObject = new GameObject("text", typeof(RectTransform), typeof(Text));
            textObject.transform.SetParent(go.transform, false);
            var text = textObject.GetComponent<RectTransform>();
            text.anchorMin = Vector2.zero; text.anchorMax = Vector2.one;
            text.offsetMin = Vector2.zero; text.offsetMax = Vector2.zero;
            label = textObject.GetComponent<Text>();
            // The font is borrowed from the window's multiValueText so the label matches the
            // native text.
            label.font = window.multiValueText.font;
            label.fontSize = 16;
            label.alignment = TextAnchor.MiddleCenter;
            label.color = new Color(0.95f, .95f, .95f);
            // The label ignores raycasts so clicks reach the button's image.
            label.raycastTarget = false;
            label.text = "Complete Replication Queue";
            // The lambda reads owner at click time, so it always uses the current window's forge.
            button.onClick.AddListener(() => InstantCraft.CompleteAllTasks(GetForge(owner)));
            go.SetActive(true);
        }
        catch (System.Exception ex)
        {
            // A partly built object is destroyed, and createFailed stops further attempts for this
            // window.
            if (go != null) Object.Destroy(go);
            button = null; label = null; createFailed = true;
            if (Main.Instance != null) Main.Instance.Log(ex);
        }
    }

    [HarmonyPatch(typeof(UIReplicatorWindow), "_OnCreate"), HarmonyPostfix] static void Created(UIReplicatorWindow __instance) => Ensure(__instance);
    /// <summary>
    /// Reopening the window clears the failure flag, so the build is tried again once per open.
    /// </summary>
    [HarmonyPatch(typeof(UIReplicatorWindow), "_OnOpen"), HarmonyPostfix] static void Opened(UIReplicatorWindow __instance) { createFailed = false; Ensure(__instance); }
    /// <summary>
    /// Running last among postfixes means the interactable state and label set here are the final
    /// ones for that update.
    /// </summary>
    [HarmonyPatch(typeof(UIReplicatorWindow), "_OnUpdate"), HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    static void Updated(UIReplicatorWindow __instance)
    {
        Ensure(__instance);
        if (button == null) return;
        var busy = Main.Instance != null && Main.Instance.Busy;
        var f = GetForge(__instance);
        // For example, an idle run with a three-task queue enables the button, while an active run
        // or an empty queue disables it.
        button.interactable = !busy && f != null && f.tasks != null && f.tasks.Count > 0;
        var text = busy ? "Completing Queue..." : "Complete Replication Queue";
        // The text is assigned only when it changes.
        if (label.text != text) label.text = text;
    }
    /// <summary>
    /// This runs as a prefix so the run is cancelled before the window is freed; the button itself
    /// is kept for reuse.
    /// </summary>
    [HarmonyPatch(typeof(UIReplicatorWindow), "_OnFree"), HarmonyPrefix] static void Freed(UIReplicatorWindow __instance) { if (owner == __instance && Main.Instance != null) Main.Instance.Cancel(); }
    /// <summary>
    /// Calls for any window other than the owner are ignored.
    /// </summary>
    [HarmonyPatch(typeof(UIReplicatorWindow), "_OnDestroy"), HarmonyPrefix] static void Destroyed(UIReplicatorWindow __instance) { if (owner != __instance) return; if (Main.Instance != null) Main.Instance.Cancel(); Remove(); }
}
