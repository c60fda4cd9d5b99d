// Stand-in for the MaterialUI asset's toasts and dialogs: they print themselves; the host can press a button of
// the open alert.
using System;
using UnityEngine;

namespace MaterialUI
{
    public class ImageData { }

    public enum MaterialIconEnum { HOURGLASS_EMPTY, DELETE }

    public static class MaterialIconHelper
    {
        public static ImageData GetIcon(MaterialIconEnum icon) => new ImageData();
    }

    public static class ToastManager
    {
        public static void Show(string content, float duration, Color panelColor, Color textColor, int fontSize, Transform parent = null) => Console.WriteLine("toast: " + content);
    }

    public class DialogProgress
    {
        public void Hide() => Console.WriteLine("dialog: closed");
    }

    public static class DialogManager
    {
        internal static Action[] openAlert;

        public static DialogProgress ShowProgressLinear(string bodyText, string titleText, ImageData icon, bool startStationaryAtZero)
        {
            Console.WriteLine("dialog: " + titleText + ": " + bodyText);
            return new DialogProgress();
        }

        public static void ShowAlert(string bodyText, Action onAffirmativeButtonClicked, string affirmativeButtonText, string titleText, ImageData icon, Action onDismissiveButtonClicked, string dismissiveButtonText)
        {
            Console.WriteLine("alert: " + titleText + ": " + bodyText + " [" + affirmativeButtonText + "] [" + dismissiveButtonText + "]");
            openAlert = new[] { onAffirmativeButtonClicked, onDismissiveButtonClicked };
        }

        // The user's press on the open alert's affirmative (true) or dismissive (false) button; it closes the alert.
        public static void PressAlertButton(bool affirmative)
        {
            Action[] alert = openAlert;
            openAlert = null;
            alert?[affirmative ? 0 : 1]?.Invoke();
        }
    }
}
