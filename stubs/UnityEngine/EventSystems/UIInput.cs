// Stand-in for the engine's input module (UnityEngine.EventSystems): the host delivers clicks, slides and drags by object name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class UIInput
    {
        // The object the host last pointed at; EventSystem.RaycastAll reports it until the next OnGUI pass.
        internal static GameObject hit;

        static UIInput()
        {
            EngineHost.BeforeOnGUI += () => hit = null;
        }

        // Clicks an enabled, interactable Button on an active object named name; without a Button,
        // an active object with enabled pointer handlers counts too.
        public static bool Click(string name)
        {
            foreach (GameObject go in Targets(name))
            {
                Button[] buttons = go.GetComponents<Button>();
                bool usable = buttons.Length == 0 ? Handlers<IEventSystemHandler>(go).Count > 0
                    : Array.Exists(buttons, b => b.isActiveAndEnabled && b.IsInteractable());
                if (!usable)
                {
                    continue;
                }
                PointerEventData data = Pointer(go);
                Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
                Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
                Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
                return true;
            }
            return false;
        }

        // A touch on the screen also goes down on the nearest collider that an active camera with a
        // PhysicsRaycaster sees under it on a layer of the raycaster's event mask, as the engine's event
        // system finds it: that object gets the pointer down, and the pointer up when the touch lifts.
        // TouchKit's host gestures call these.
        static GameObject pressed;

        internal static void TouchDown(Vector2 screen)
        {
            pressed = null;
            IEnumerable<Camera> cameras = EngineHost.AllObjects.Select(o => o.GetComponent<Camera>())
                .Where(c => c != null && c.isActiveAndEnabled && c.GetComponent<PhysicsRaycaster>() != null && c.pixelRect.Contains(screen))
                .OrderByDescending(c => c.depth);
            foreach (Camera camera in cameras)
            {
                if (Physics.Raycast(camera.ScreenPointToRay(screen), out RaycastHit raycastHit, float.PositiveInfinity, camera.GetComponent<PhysicsRaycaster>().eventMask.value))
                {
                    pressed = raycastHit.collider.gameObject;
                    PointerEventData data = new PointerEventData(EventSystem.current) { position = screen };
                    Send<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
                    return;
                }
            }
        }

        internal static void TouchUp(Vector2 screen)
        {
            if (pressed != null)
            {
                PointerEventData data = new PointerEventData(EventSystem.current) { position = screen };
                Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
                pressed = null;
            }
        }

        // Presses an interactable Slider named name, moves it to value (onValueChanged fires) and releases it.
        public static bool Slide(string name, float value)
        {
            foreach (GameObject go in Targets(name))
            {
                Slider slider = go.GetComponent<Slider>();
                if (slider == null || !slider.isActiveAndEnabled || !slider.IsInteractable())
                {
                    continue;
                }
                PointerEventData data = Pointer(go);
                Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
                slider.value = value;
                Send<IDragHandler>(go, h => h.OnDrag(data));
                Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
                return true;
            }
            return false;
        }

        // Presses the object named name at its screen position, drags it in a few moves to (x, y) and releases it.
        public static bool Drag(string name, float x, float y)
        {
            const int Moves = 5;
            foreach (GameObject go in Targets(name))
            {
                if (Handlers<IEventSystemHandler>(go).Count == 0)
                {
                    continue;
                }
                PointerEventData data = Pointer(go);
                Vector2 start = data.position;
                Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
                Send<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
                for (int i = 1; i <= Moves; i++)
                {
                    data.position = new Vector2(start.x + (x - start.x) * i / Moves, start.y + (y - start.y) * i / Moves);
                    Send<IDragHandler>(go, h => h.OnDrag(data));
                }
                Send<IEndDragHandler>(go, h => h.OnEndDrag(data));
                Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
                return true;
            }
            return false;
        }

        // Active objects with that name that a pointer can reach: no CanvasGroup above blocks
        // raycasts and the object's own Graphic, if any, is a raycast target. A name ending in #N
        // (N from 1) picks the N-th of them, in the order they were made: one of several copies.
        static IEnumerable<GameObject> Targets(string name)
        {
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n) && n > 0)
            {
                List<GameObject> all = (List<GameObject>)Targets(name.Substring(0, hash));
                return all.Count >= n ? new List<GameObject> { all[n - 1] } : new List<GameObject>();
            }
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in EngineHost.AllObjects)
            {
                if (go.name != name || !go.activeInHierarchy)
                {
                    continue;
                }
                Graphic graphic = go.GetComponent<Graphic>();
                if ((graphic == null || graphic.raycastTarget) && !CanvasGroup.Blocks(go.transform, g => !g.blocksRaycasts))
                {
                    found.Add(go);
                }
            }
            return found;
        }

        static PointerEventData Pointer(GameObject go)
        {
            hit = go;
            Vector3 p = go.transform.position;
            Vector2 screen = new Vector2(p.x, p.y);
            return new PointerEventData(EventSystem.current) { position = screen };
        }

        static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> handlers = new List<T>();
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb is T handler && mb.isActiveAndEnabled)
                {
                    handlers.Add(handler);
                }
            }
            return handlers;
        }

        static void Send<T>(GameObject go, Action<T> deliver) where T : class
        {
            foreach (T handler in Handlers<T>(go))
            {
                deliver(handler);
            }
        }
    }
}
