/*
 * Reveals a Text component's content one character at a time and keeps the parent ScrollRect
 * scrolled to the bottom as lines appear. Enabling captures the current text, clears the field and
 * starts the typing coroutine. A click that does not land on a UI Button skips straight to the
 * full text. Disabling stops any typing and restores the full text, so the next enable types it
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SpaceApp.FancyUIStuff
{
    public class TypewriterBehaviour : MonoBehaviour
    {
        private Text textField;
        private ScrollRect scrollRect;

        private string text;
        [SerializeField] private float charDelay = 0.2f;
        private int charSize;

        private bool typing;

        void Awake()
        {
            textField = GetComponent<Text>();
            // The parent must hold a ScrollRect, because ScrollToBottom uses it.
            scrollRect = transform.parent.GetComponent<ScrollRect>();
        }

        void OnEnable()
        {
            typing = false;

            charSize = 22;

            // Whatever the field holds at enable time becomes the text to type.
            text = textField.text;
            textField.text = "";
            textField.fontSize = charSize;
            StartCoroutine(DisplayText());
        }

        void OnDisable()
        {
            StopAllCoroutines();
            textField.text = text;
        }

        IEnumerator DisplayText()
        {
            typing = true;
            foreach (char t in text)
            {
                // With charDelay 0.2, a 50-character text takes at least ten seconds to finish.
                textField.text += t;

                if (!Input.GetMouseButtonDown(0))
                {
                    yield return ScrollToBottom();
                }

                yield return new WaitForSeconds(charDelay);
            }

            typing = false;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0) && typing)
            {
                // Just check that we didn't click on a button (which would also skip)
                if (!CheckUIButtonInPosition(Input.mousePosition))
                {
                    typing = false;
                    StopAllCoroutines();
                    textField.text = text;
                    StartCoroutine(ScrollToBottom());
                }
            }
        }

        /// <summary>
        /// Raycasts every UI element under the position and returns true if any hit object has a
        /// Button, so a button click is not also treated as a skip.
        /// </summary>
        private bool CheckUIButtonInPosition(Vector2 position)
        {
            PointerEventData eventDataCurrentPosition =
                new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = position;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

            if (results.Count > 0)
            {
                foreach (RaycastResult r in results)
                {
                    if (r.gameObject.GetComponent<Button>() != null)
                        return true;
                }
            }

            return false;
        }

        IEnumerator ScrollToBottom()
        {
            // Waiting for the end of the frame lets the layout grow to fit the new text before the
            // view moves; a normalized position of 0 is the bottom of the scroll range.
            yield return new WaitForEndOfFrame();
            scrollRect.verticalNormalizedPosition = 0f;
            Canvas.ForceUpdateCanvases();
        }
    }
}
