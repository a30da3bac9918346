/*
 * Shows colored rich text above a player. A shared template TextMeshPro object is created on first
 * access and kept across scene loads. Each component clones it under one of the player's children.
 * Callers add and remove Text entries, and Update rebuilds the combined string no more often than
 * once per delay. Removing the last entry destroys the component, and OnDestroy then destroys its
 * cloned text object.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnboundLib;
using System.Linq;

namespace JokeCards.Monobehaviours
{
    public class PlayerTextEffect : MonoBehaviour
    {
        /// <summary>
        /// Starting at -1 lets the first Update build the text immediately.
        /// </summary>
        private float clock = -1f;
        /// <summary>
        /// Seconds between rebuilds; 0.02 allows at most about 50 per second.
        /// </summary>
        private float delay = 0.02f;
        internal GameObject textObj = null;
        private List<Text> textToSet = new List<Text>();

        internal class Text
        {
            internal string text;
            internal Color color;
            internal bool padSpaces;

            internal Text(string text, Color? color = null, bool padSpaces = false)
            {
                this.text = text;
                this.color = color ?? Color.white;
                this.padSpaces = padSpaces;
            }
        }

        /// <summary>
        /// Template only; each component instantiates its own copy from it.
        /// </summary>
        private static GameObject _playerText;

        internal static GameObject playerText
        {
            get
            {
                if (_playerText != null)
                {
                    return _playerText;
                }

                _playerText = new GameObject("PlayerOverheadText", typeof(TextMeshPro));
                // Kept across scene loads, so the template is built once per session.
                GameObject.DontDestroyOnLoad(_playerText);

                TextMeshPro text = _playerText.GetComponent<TextMeshPro>();

                text.text = "";
                text.fontSize = 10;
                text.alignment = TextAlignmentOptions.Center;

                return _playerText;
            }
            // Assignments are ignored, so the template cannot be replaced.
            set { }
        }

        private void Start()
        {
            // The clone's parent is child 0 of the player's child 4, found by index.
            textObj = GameObject.Instantiate(playerText, base.gameObject.transform.GetChild(4).GetChild(0)
                .transform);
            // Adds 1.25 units of height to the clone's position under that parent.
            textObj.transform.localPosition += new Vector3(0f, 1.25f, 0f);
            textObj.GetComponent<TextMeshPro>().alpha = 1;
            textObj.GetComponent<TextMeshPro>().text = "";
        }

        private void Update()
        {
            // Example: clock 10.00 and delay 0.02; an Update at 10.01 returns, and one at 10.03
            // rebuilds and sets clock to 10.03.
            if (Time.time <= clock + delay)
            {
                return;
            }

            ResetTimer();

            string toSet = "";
            foreach (var text in textToSet)
            {
                // Gives eight hex digits including alpha, e.g. white becomes FFFFFFFF, used inside
                // a color tag.
                var hexValue = ColorUtility.ToHtmlStringRGBA(text.color);
                var textToAdd = $"<color=#{hexValue}>{text.text}</color>";
                if (text.padSpaces)
                {
                    // The spaces go outside the color tag, on both sides.
                    textToAdd = $" {textToAdd} ";
                }

                toSet += textToAdd;
            }

            textObj.GetComponent<TextMeshPro>().text = toSet;

        }

        private void OnDestroy()
        {
            GameObject.Destroy(textObj);
        }
        private void ResetTimer()
        {
            clock = Time.time;
        }

        /// <summary>
        /// Callers keep the returned object, because RemoveText matches by reference.
        /// </summary>
        internal Text AddText(string text, Color? color = null, bool padSpaces = false)
        {
            Text textToAdd = new Text(text, color, padSpaces);
            textToSet.Add(textToAdd);
            return textToAdd;
        }

        internal void RemoveText(Text textToRemove)
        {
            textToSet.Remove(textToRemove);
            // Destroying the component triggers OnDestroy, which also removes the text object.
            if (textToSet.Count() == 0)
            {
                // remove empty text and removes component
                GameObject.Destroy(this);
            }
        }

        internal void SetUpdateDelay(float delay)
        {
            this.delay = delay;
        }

        /// <summary>
        /// Number of entries currently shown.
        /// </summary>
        internal int CountTexts => textToSet.Count();
    }

}
