// Stand-in for Febucci's Text Animator (namespaces Febucci.UI and Febucci.UI.Core): keeps its
// settings and passes the text to the TMP text on its object; nothing is animated.
using TMPro;
using UnityEngine;

namespace Febucci.UI.Core
{
    public enum TimeScale
    {
        Scaled,
        Unscaled,
    }

    public abstract class TAnimCore : MonoBehaviour
    {
        public enum DefaultTagsMode
        {
            Fallback,
            Constant,
        }

        public string[] DefaultBehaviorsTags = new string[0];
        public string[] DefaultAppearancesTags = new string[0];
        public DefaultTagsMode defaultTagsMode = DefaultTagsMode.Fallback;
        public bool useDynamicScaling;
        public float referenceFontSize = 10f;
        public TimeScale timeScale = TimeScale.Scaled;

        public abstract void SetText(string text);
    }
}

namespace Febucci.UI
{
    public class TextAnimator_TMP : Core.TAnimCore
    {
        // The text goes on as it is, animation tags included.
        public override void SetText(string text)
        {
            var tmp = GetComponent<TMP_Text>();
            if (tmp != null)
                tmp.text = text;
        }
    }
}
