using UnityEngine;
using System;
using LEGO.DBIX.UI;
using System.Collections;
using System.Collections.Generic;

namespace LEGO.DBIX.UI.EOP
{
    /// <summary>
    /// Orthographic, angled camera that frames the parts of one step. It shrinks its small viewport
    /// when the content would need less than minCameraSize.
    /// </summary>
    public class EopCamera : MonoBehaviour
    {

        #region Properties

        public Camera Camera { get; private set; }
        public float CameraAngle { get { return cameraAngle; } }
        /// <summary>
        /// Flipped to a top-down fraction: a rect y of 0.7 gives 0.3.
        /// </summary>
        public float SmallEopRectY { get { return 1 - _smallEopRect.y; } }
        public float EopViewportScaleFactor { get { return _smallEopScaleFactor; } }
       
        #endregion

        #region Inspector variables
        [SerializeField] private Rect fullscreenEOPRect;
        [Header("This size will be used during small EOP")]
        [SerializeField] private float smallEOPRectMarginOffset = 50f;
        [SerializeField] [Range(0.01f, 1f)] private float relativeFontsSize = 0.2f;
        [SerializeField] [Range(0f, 1f)] private float margin = 0.15f;
        [SerializeField] private float editorSafeAreaSimulation = 0.8f;
        [SerializeField] [Range(0f, 90f)] private float cameraAngle = 31f;
        [SerializeField] [Range(0.5f, 10f)] private float minCameraSize = 2.5f;
        [SerializeField] private CanvasGroupSO fullscreenCanvasGroup;
       


        #endregion

        #region Private variables
        private Rect _defaultSmallEopRect;
        private Rect _smallEopRect;
        private float _smallEopScaleFactor;
        private Bounds _areaBounds;
        private List<StepBrickEop> stepBrickUIs;
        #endregion

        #region Monobehavior

        private void Awake() {
            Camera = GetComponent<Camera>();
            // Sorts transparent objects along world Z, so overlapping labels and parts draw in
            // depth order.
            Camera.transparencySortMode = TransparencySortMode.CustomAxis;
            Camera.transparencySortAxis = new Vector3(0,0,1);
            InputManager.Instance.AddInputZone(new InputManager.InputZone(InputManager.Zone.EOP, Camera));
            Rect safeArea = Screen.safeArea;
            // La cámara se posiciona en el centro de la explicación activa, dejando espacio para el Sidepanel y la Toolbar.
            _defaultSmallEopRect = Camera.rect;
            Canvas fullscreenCanvas = fullscreenCanvasGroup.canvasGroup.GetComponent<Canvas>();

            // Places the small viewport inside the safe area plus the margin, as viewport
            // fractions. Example: a 1000 px canvas, 900 px safe width and a 50 px offset give x =
            // (1000 - 900 + 50) / 1000 * 0.5 = 0.075. Y is measured from the top and then reduced
            // by the rect height.
            _defaultSmallEopRect.position = new Vector2( ( fullscreenCanvas.pixelRect.width - safeArea.width + smallEOPRectMarginOffset ) / fullscreenCanvas.pixelRect.width * 0.5f,
                                                         1 - (fullscreenCanvas.pixelRect.height - safeArea.height + smallEOPRectMarginOffset - safeArea.y ) / fullscreenCanvas.pixelRect.height * 0.5f - _defaultSmallEopRect.height);

            Camera.rect = _defaultSmallEopRect;
        }

        /// <summary>
        /// Runs twice. The first framing sets orthographicSize, which the label font size depends
        /// on. The sized labels are then added to the bounds and the camera is framed again.
        /// </summary>
        public void PositionCamera(List<StepBrickEop> eopBrickList) {
            stepBrickUIs = eopBrickList;
            // Recalculamos todos los "bounds" de cada brickEopUI
            bool inicialized = false;
            // The first brick seeds the bounds. Encapsulating into a default Bounds would also
            // include the origin.
            for (int i = 0; i < eopBrickList.Count; i++) {
                eopBrickList[i].StepBrick.CalculateBounds();
                if (inicialized)
                    _areaBounds.Encapsulate(eopBrickList[i].StepBrick.BrickBounds);
                else {
                    _areaBounds = eopBrickList[i].StepBrick.BrickBounds;
                    inicialized = true;
                }
                
                // Posiciona los Text al lado de cada pieza, todos alineados, cara al eje vertical y siempre desde el LEFT-DOWN-FORWARD. Tambien los pone todos mirando hacia la camara.
                TMPro.TextMeshPro counter = eopBrickList[i].CounterText;
                Bounds brickBounds = eopBrickList[i].StepBrick.BrickBounds;
                var pos = brickBounds.center;
                // Moves the anchor to the min corner of the brick bounds, so every label starts at
                // the same relative corner.
                pos.x -= brickBounds.size.x / 2;
                pos.y -= brickBounds.size.y / 2;
                pos.z -= brickBounds.size.z / 2;
                counter.transform.position = pos;
                // Tilts the label by the camera pitch so it faces the camera.
                counter.transform.eulerAngles = new Vector3(cameraAngle, 0, 0);
            }
            SetupCamera(_areaBounds);
            // Una vez tenemos la cámara posicionada podemos calcular el tamaño de las etiquetas
            float fontsSize = relativeFontsSize * Camera.orthographicSize * _smallEopScaleFactor;
            for (int i = 0; i < eopBrickList.Count; i++) {
                eopBrickList[i].CounterText.fontSize = fontsSize;
                eopBrickList[i].CounterText.ForceMeshUpdate();
                if (eopBrickList[i].eopStickerLayer != null)
                    eopBrickList[i].eopStickerLayer.Setup(eopBrickList[i], cameraAngle, fontsSize);
            }

            // Aplicamos un bucle para calcular los "bounds" de cada elemento de UI, ampliando el antiguo con los nuevos valores
            for (int i = 0; i < eopBrickList.Count; i++) {
                // The point encapsulated is the label's bottom centre, not its full box.
                Vector3 positionEop = eopBrickList[i].CounterText.transform.position + eopBrickList[i].CounterText.bounds.center;
                Vector3 position = new Vector3(positionEop.x, positionEop.y - eopBrickList[i].CounterText.bounds.extents.y, positionEop.z);
                _areaBounds.Encapsulate(position);
                if (eopBrickList[i].eopStickerLayer != null)
                    _areaBounds.Encapsulate(eopBrickList[i].eopStickerLayer.StickerLabelExtraPadding);
            }
            SetupCamera(_areaBounds);
        }

        // Configura la cámara
        // -Le asigne el ángulo de vista
        // -Le asigna su posición de manera que todos los objetos UI estén en su "field view"
        private void SetupCamera(Bounds bounds) {
            // primero debemos de ajustar el "size" de la vista para poder calcular el problema en 2D con el bounding box aparente
            Camera.orthographicSize = 1;
            // calculamos la distancia maxima entre dos puntos de las esquinas del "boundbox" es la hipotenusa de del rectangulo creado entre dos diagonales
            float hypotenuse = bounds.size.magnitude;

            // Distance is based on the bounds diagonal, so any orientation stays in front of the
            // camera. The height gives the cameraAngle pitch. Example: a diagonal of 10 at 31
            // degrees gives a height of about 6.
            float height = hypotenuse * Mathf.Tan(cameraAngle * Mathf.Deg2Rad);

            transform.position = new Vector3(bounds.center.x, bounds.center.y + height, bounds.center.z - hypotenuse);
            transform.LookAt(bounds.center);

            // ahora se procede a formatearlo para que se ajuste correctamente en funcion de la aspect ratio
            Rect boundsInViewport = CameraTricks.BoundsToViewPortBounds(bounds, Camera); // el rectangulo dentro de la vista aparente de la camara
            Vector2 topLeftPoint = new Vector2(boundsInViewport.center.x - boundsInViewport.size.x / 2, boundsInViewport.center.y + boundsInViewport.size.y / 2);
            Vector2 topRigthPoint = new Vector2(boundsInViewport.center.x + boundsInViewport.size.x / 2, boundsInViewport.center.y + boundsInViewport.size.y / 2);
            Vector2 botLeftPoint = new Vector2(boundsInViewport.center.x - boundsInViewport.size.x / 2, boundsInViewport.center.y - boundsInViewport.size.y / 2);
            Vector3 worldTopLeftPoint = Camera.ViewportToWorldPoint(topLeftPoint);
            Vector3 worldTopRigthPoint = Camera.ViewportToWorldPoint(topRigthPoint);
            Vector3 worldBotLeftPoint = Camera.ViewportToWorldPoint(botLeftPoint);
            float widhtDistance = Vector3.Distance(worldTopLeftPoint, worldTopRigthPoint);
            float heightDistance = Vector3.Distance(worldTopLeftPoint, worldBotLeftPoint);
            float minOrthographicSizeToFit = Camera.orthographicSize;
            // Whichever dimension limits the fit decides the size. The width is converted to
            // height units by dividing by the aspect, and orthographicSize is half the view
            // height.
            if (widhtDistance / Camera.aspect > heightDistance) {
                minOrthographicSizeToFit = widhtDistance / Camera.aspect / 2;
            } else {
                minOrthographicSizeToFit = heightDistance / 2;
            }

            #region Small EOP size correction

            _smallEopRect = _defaultSmallEopRect;
            _smallEopScaleFactor = 1;
            float size = minOrthographicSizeToFit * (1 + margin);
            // When the content is smaller than minCameraSize, the view size is held at the minimum
            // and the viewport shrinks instead. Example: size 1.25 with a minimum of 2.5 gives
            // factor 2 and a rect at half width and height. The y shift keeps the top edge fixed,
            // and the margin grows with the factor.
            if (size < minCameraSize) {
                _smallEopScaleFactor = minCameraSize / size;
                _smallEopRect.width = _smallEopRect.width / _smallEopScaleFactor;
                _smallEopRect.height = _smallEopRect.height / _smallEopScaleFactor;
                _smallEopRect.y = _smallEopRect.y + _defaultSmallEopRect.height - _smallEopRect.height;
                size *= (1 + margin * _smallEopScaleFactor);
            }
            #endregion

            Camera.orthographicSize = size;
            Camera.rect = _smallEopRect;
        }

        /// <summary>
        /// Lerps between the small and fullscreen rects over duration seconds, then calls
        /// endAction. The loop ends only when progress is clamped to exactly 1.
        /// </summary>
        public IEnumerator AnimateViewport(bool fullscreen, float duration, Action endAction) {
            var startRect = fullscreen ? _smallEopRect : fullscreenEOPRect;
            var targetRect = fullscreen ? fullscreenEOPRect : _smallEopRect;
            
            var progress = 0f;

            while (progress != 1) {
                yield return null;
                progress += Time.deltaTime / duration;
                progress = Mathf.Clamp01(progress);
                Camera.rect = new Rect(startRect.x + (targetRect.x - startRect.x) * progress, 
                                       startRect.y + (targetRect.y - startRect.y) * progress,
                                       startRect.width + (targetRect.width - startRect.width) * progress,
                                       startRect.height + (targetRect.height - startRect.height) * progress );
            }
            if (endAction != null) {
                endAction();
            }
        }

        public void Reset() {
            Camera.rect = _defaultSmallEopRect;
        }

        #endregion

        #region Debug
        private void OnDrawGizmos() {
            // Bounds stay at the default value until PositionCamera has run.
            if (_areaBounds == new Bounds()) return;
            // Guardamos el para resetear el color despues
            Color defaultGizmoColor = Gizmos.color;
            // Dibujamos el area total y burbuja donde veremos tanto el EOP como los botones de subir y bajar
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(_areaBounds.center, _areaBounds.size);
            // Dibujamos los rectagulos individuales de cada comentarios por si los queremos contemplar de modo individual
            Gizmos.color = defaultGizmoColor;
            if (stepBrickUIs != null) {
                foreach (StepBrickEop item in stepBrickUIs) {
                    Gizmos.color = Color.blue;
                    Vector3 positionEop = item.CounterText.transform.position + item.CounterText.bounds.center;
                    Gizmos.DrawWireCube(positionEop, item.CounterText.bounds.size);
                }
                Gizmos.color = defaultGizmoColor;
            }
        }
        #endregion
    }
}
