/*
 * Builds the 3D parts list for a building step. Each entry is a StepBrickEop: a wrapper GameObject
 * holding a cloned brick, plus a separate "Nx" counter text. The entries are laid out in centred
 * rows, and the list goes back to the caller. Initialize must run first, because it creates the
 * shared _bricks list and stores the EopCamera, whose angle tilts stickers and whose aspect sets
 * the row width. Create then clears the previous set and builds either one merged minibuild entry
 * or one entry per distinct brick tag. It places them in the grid with a disabled collider each,
 * and finally initializes every entry.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LEGO.Base;
using LEGO.DBIX.Model;

namespace LEGO.DBIX.UI.EOP
{
    public class EopCreator : MonoBehaviour
    {
     

        #region Properties & Serialized object
        [SerializeField] TMPro.TextMeshPro eopCountTextPrefab;
        [SerializeField] EopStickerLayer eopStickerLayerPrefab;
        [SerializeField] Material stickerEopMaterial;
       
        [SerializeField] private float brickVerticalAngle = 150f;
        [SerializeField] private float colliderMultiplier = 1.1f;
        [SerializeField] private Vector3 offset = Vector3.one;
        [SerializeField] private bool centerInRows = true;
        private EopCamera _eopCamera;
        #endregion


        #region Private variables
        private List<StepBrickEop> _bricks;
        /// <summary>
        /// Layer index for "Eop", applied to wrappers, their children and counter texts.
        /// </summary>
        private int _eopLayer;

        // En los casos donde el target ratio es menor de 1.5 necesitamos darle un poco de espacio a los stickers a la cámara
        private float _eopTargetRatio = 1.5f;
        #endregion

        #region Public interface
        public void Initialize(EopCamera eopCamera)
        {
            // CleanUp iterates this list, so Create fails if Initialize has not been called first.
            _bricks = new List<StepBrickEop>();
            _eopLayer = LayerMask.NameToLayer("Eop");

            _eopCamera = eopCamera;
            _eopTargetRatio = _eopCamera.Camera.aspect;
        }

        public void CleanUp() {
            
            for (int i = 0; i < _bricks.Count; i++) {
                // The counter text is not a child of the wrapper, so it has to be destroyed on its
                // own.
                Destroy(_bricks[i].CounterText.gameObject);
                Destroy(_bricks[i].gameObject);
            }
            _bricks.Clear();

        }

        /// <summary>
        /// Returns the _bricks field itself, not a copy, so the next Create or CleanUp clears the
        /// list the caller holds.
        /// </summary>
        public List<StepBrickEop> Create(List<StepBrick> bricksList,  bool minibuildStep, Onboarding onboarding)
        {
            CleanUp();

            // A minibuild step collapses every brick into a single "1x" entry; other steps get one
            // entry per distinct UniqueEOPTag with its count.
            if (minibuildStep) {
                _bricks = CreateMinibuildEop(bricksList, onboarding);
            } else {
                _bricks = CreateStandardEop(bricksList, onboarding);
            }
           
            // Layout runs after every entry exists, because row width depends on the average width
            // of all of them.
            PlaceBricksInGrid();
            for (int i = 0; i < _bricks.Count; i++) {
                _bricks[i].Initialize();
            }



            return _bricks;
        }
        #endregion

        #region Private methods
        private List<StepBrickEop> CreateStandardEop(List<StepBrick> bricksList, Onboarding onboarding)
        {
            // Each value pairs one representative brick with how many bricks share its tag.
            var uniqueBricks = CountUniqueBricks(bricksList).Values;
            var stickerEopMod = 1.0f;
            foreach (var eopBrick in uniqueBricks)
            {
                GameObject newBrickGO = CreateEOPBrick(eopBrick.Item1);
                int quantity = eopBrick.Item2;
                EopStickerLayer eopStickerLayer = null;
                StepBrick stepBrick = newBrickGO.GetComponent<StepBrick>();
                // las stickers van antes de la orientacion ya que la manera de calcular la orientacion de la sticker es diferente que otras piezas
                // asi evitamos que los stickers lleven un trato diferente por el calculo de la orientacion
                if (stepBrick.Brick.IsStickerBrick()) {
                    StickerDraft sticker = stepBrick.BrickDraft as StickerDraft;
                    float deltaOrientation = DbixApplication.Instance.GetStickerDiecutOrientationDelta(sticker.GetStickerSheetID(), sticker.StickerNumber);
                    // Tilts the sticker by the complement of the camera angle so its face turns
                    // towards the camera; e.g. at 31 degrees it tilts 59 degrees about the local
                    // left axis.
                    stepBrick.transform.Rotate(Vector3.left, 90 - _eopCamera.CameraAngle);
                    // The diecut delta is applied as a rotation about world Y, after the tilt, so
                    // it turns the sticker in the horizontal plane.
                    stepBrick.transform.Rotate(Vector3.up * deltaOrientation, Space.World);
                    eopStickerLayer = Instantiate(eopStickerLayerPrefab);
                } 
                else {
                    stepBrick.transform.Rotate(Vector3.up, brickVerticalAngle);
                }
                // Bounds must be fresh here because the wrapper position and the sticker height
                // check below read them.
                stepBrick.CalculateBounds();

                // The counter gets an identity rotation; EopCamera later moves it and turns it to
                // face the camera.
                TMPro.TextMeshPro newEopCounterText = Instantiate(eopCountTextPrefab, newBrickGO.transform.parent);
                newEopCounterText.text = quantity + "x";
                newEopCounterText.ForceMeshUpdate(false);
                newEopCounterText.transform.rotation = Quaternion.identity;
                newEopCounterText.gameObject.layer = _eopLayer;
                GameObject eopWrapper = new GameObject(newBrickGO.name);
                var eopBrickUI = eopWrapper.AddComponent<StepBrickEop>();
                eopBrickUI.Setup(stepBrick, _eopCamera, newEopCounterText, onboarding);
                _bricks.Add(eopBrickUI);
                if (eopStickerLayer != null) {
                    eopBrickUI.eopStickerLayer = eopStickerLayer;
                    Bounds bounds = stepBrick.BrickBounds;
                    float minHeight = 1.5f;
                    // Stickers shorter than 1.5 units are scaled up uniformly to that height; e.g.
                    // a height of 0.5 gives a factor of 3.
                    if (bounds.size.y < minHeight) {
                        stickerEopMod = minHeight / bounds.size.y;
                        stepBrick.transform.localScale = new Vector3(stickerEopMod, stickerEopMod, stickerEopMod);
                        stepBrick.CalculateBounds();
                    }
                    AssignStickerEopMaterial(newBrickGO);
                }
                // Placing the wrapper at the bounds centre before reparenting, with world position
                // kept, makes the wrapper's pivot the brick's visual centre. The grid placement
                // and the zero-centred colliders rely on that.
                eopWrapper.transform.position = stepBrick.BrickBounds.center;
                newBrickGO.transform.SetParent(eopWrapper.transform, true);
                // Counter texts are not under the wrapper, which is why their layer is set when
                // they are created.
                SetLayerRecursively(eopBrickUI.gameObject, _eopLayer);
            }
            return _bricks;
        }

        /// <summary>
        /// Expects at least one brick, because the first clone becomes the base that every other
        /// clone is merged into.
        /// </summary>
        private List<StepBrickEop> CreateMinibuildEop(List<StepBrick> bricksList, Onboarding onboarding)
        {
            GameObject mergedBrick = new GameObject("EopMinibuid");
            StepBrickEop stepBrickEop = mergedBrick.AddComponent<StepBrickEop>();
            StepBrick baseStepBrick = null;
            foreach (var stepBrick in bricksList)
            {
                // Clones keep their original transforms, so the parts stay in their assembled
                // positions relative to each other.
                GameObject newBrickGO = CreateEOPBrick(stepBrick, true);
                StepBrick newStepBrick = newBrickGO.GetComponent<StepBrick>();
                
                if (baseStepBrick == null) {
                    baseStepBrick = newStepBrick;
                } 
                else {
                    // The parts are moved under the base with their world positions kept, and the
                    // emptied clone is then destroyed.
                    foreach (var brick in newStepBrick.BrickParts.Values) {
                        brick.SetParent(baseStepBrick.transform, true);
                    }
                    Destroy(newBrickGO);
                }
            }

            TMPro.TextMeshPro newEopCounterText = Instantiate(eopCountTextPrefab);
            newEopCounterText.text = "1x";
            newEopCounterText.ForceMeshUpdate(false);
            newEopCounterText.transform.rotation = Quaternion.identity;
            newEopCounterText.gameObject.layer = _eopLayer;
            stepBrickEop.Setup(baseStepBrick, _eopCamera, newEopCounterText, onboarding);
            // Only the merged base is reset to the origin and given the standard brick angle. The
            // parts keep their offsets inside it.
            baseStepBrick.transform.position = Vector3.zero;
            baseStepBrick.transform.rotation = Quaternion.identity;
            baseStepBrick.transform.Rotate(Vector3.up, brickVerticalAngle);
            baseStepBrick.CalculateBounds();

            mergedBrick.transform.position = baseStepBrick.BrickBounds.center;
            baseStepBrick.transform.SetParent(mergedBrick.transform, true);

            SetLayerRecursively(stepBrickEop.gameObject, _eopLayer);

            _bricks.Add(stepBrickEop);
            return _bricks;
        }

        /// <summary>
        /// Sorts tallest first, then fills rows left to right. A row ends when the next brick would
        /// pass the target width. Each new row steps down in y and towards negative z.
        /// </summary>
        private void PlaceBricksInGrid()
        {
            // The comparer puts the taller brick first, and treats heights within Mathf.Epsilon as
            // equal.
            _bricks.Sort(delegate (StepBrickEop a, StepBrickEop b) {
                if (a.StepBrick.BrickBounds.size.y < b.StepBrick.BrickBounds.size.y)
                    return 1;
                if (Mathf.Abs(a.StepBrick.BrickBounds.size.y - b.StepBrick.BrickBounds.size.y) < Mathf.Epsilon)
                    return 0;
                return -1;
            });

            // Necesitamos darle un poco de espacio a los stickers
            var hasSticker = false;

            // calculamos el eje x mas largo de piezas para distribuirlas en un orden en un cuadrado perfecto
            float length = 0;
            for (int i = 0; i < _bricks.Count; i++)
            {
                Bounds brickBounds = _bricks[i].StepBrick.BrickBounds;
                length += brickBounds.size.x;
                if (_bricks[i].StepBrick.Brick.IsStickerBrick()) hasSticker = true;
            }
            // This is the average width, not the longest.
            length /= _bricks.Count;
            var totalOffset = offset;
            // With stickers present every row gets one extra unit of vertical gap. On narrow
            // screens (aspect below 1.5) each column also gets one extra unit.
            if (hasSticker && _eopTargetRatio < 1.5f) {
                totalOffset.x += 1;
                totalOffset.y += 1;
            } else if (hasSticker) {
                totalOffset.y += 1;
            }
            // The target row width is about sqrt(count) average-width columns, stretched by the
            // aspect. For example, 4 bricks of average width 2 with offset.x 1 at aspect 1.5 give
            // (2+1)*2*1.5 = 9.
            var width =  (length + totalOffset.x) * Mathf.Sqrt(_bricks.Count) * _eopTargetRatio;
            Vector3 currentPosition = Vector3.zero;
            float currentDepth = 0;
            var rows = new List<List<Transform>>();
            var rowsWidth = new List<float>();
            int rowIndex = 0;
            rows.Add(new List<Transform>());
            rowsWidth.Add(0);
            for (int i = 0; i < _bricks.Count; i++)
            {
                Bounds brickBounds = _bricks[i].StepBrick.BrickBounds;
                if (currentPosition.x + brickBounds.size.x > width)
                {
                    currentPosition.x = 0;
                    // The step down uses the height of the brick that opens the new row. The depth
                    // step uses the deepest brick of the row just finished.
                    currentPosition.y -= brickBounds.size.y + totalOffset.y;
                    currentPosition.z += currentDepth + totalOffset.z;
                    currentDepth = brickBounds.size.z;

                    rows.Add(new List<Transform>());
                    rowsWidth.Add(0);
                    rowIndex += 1;
                }
                if (brickBounds.size.z > currentDepth)
                    currentDepth = brickBounds.size.z;
                    
                // currentPosition tracks the entry's minimum corner. Adding extents turns it into
                // the centre, since the wrapper sits at the bounds centre. Depth is negated, so
                // later rows move towards negative z.
                _bricks[i].transform.position = new Vector3(currentPosition.x + brickBounds.extents.x, currentPosition.y + brickBounds.extents.y, -currentPosition.z + brickBounds.extents.z);
                rows[rowIndex].Add(_bricks[i].transform);
                // Row width includes the trailing gap after each brick; the centring step compares
                // these totals.
                rowsWidth[rowIndex] += (brickBounds.size.x + totalOffset.x);
                currentPosition.x += brickBounds.size.x + totalOffset.x;
                if (_bricks[i].StepBrick.Brick.IsStickerBrick())
                {
                    var boxCollider = _bricks[i].gameObject.AddComponent<BoxCollider>();
                    boxCollider.size = brickBounds.size * colliderMultiplier;
                    boxCollider.center = Vector3.zero;

                    _bricks[i].myCollider = boxCollider;
                }
                else
                {
                    var sphereCollider = _bricks[i].gameObject.AddComponent<SphereCollider>();
                    // The sphere radius is the largest half-extent times colliderMultiplier; e.g.
                    // extents (1, 0.5, 2) with 1.1 give 2.2.
                    sphereCollider.radius = Mathf.Max(brickBounds.extents.x, brickBounds.extents.y, brickBounds.extents.z) * colliderMultiplier;
                    sphereCollider.center = Vector3.zero;

                    _bricks[i].myCollider = sphereCollider;
                }
                // Colliders are created disabled here; nothing in this class enables them.
                _bricks[i].myCollider.enabled = false;
            }
            if (centerInRows) {
                float maxWidth = 0;
                for (int i = 0; i < rowsWidth.Count; i++) {
                    if (rowsWidth[i] > maxWidth)
                        maxWidth = rowsWidth[i];
                }
                for (int i = 0; i < rows.Count; i++) {
                    List<Transform> row = rows[i];
                    // Each row is shifted right by half its shortfall against the widest row; e.g.
                    // widths 9 and 5 shift the shorter row by 2.
                    float offsetRow = (maxWidth - rowsWidth[i]) / 2f;
                    if (offsetRow <= 0) continue;

                    for (int j = 0; j < row.Count; j++) {
                        Vector3 position = row[j].transform.position;
                        position.x += offsetRow;
                        row[j].transform.position = position;
                    }
                }
            }
           
        }

        private GameObject CreateEOPBrick(StepBrick stepBrick, bool keepTransormations = false) {
            // The clone is named after the brick's design id.
            var newBrick = new GameObject(stepBrick.Brick.Design.Id.ToString());
            var brickUI = newBrick.AddComponent<StepBrick>();
            brickUI.Setup(stepBrick.BrickDraft, stepBrick.Brick, keepTransormations);
            return newBrick;
        }

        private void AssignStickerEopMaterial(GameObject newBrickGO) {
            Renderer r = newBrickGO.GetComponentInChildren<Renderer>();
            // Only the shader is taken from stickerEopMaterial. The texture is copied from the
            // first renderer found in the clone's children.
            var instance = new Material(stickerEopMaterial.shader);
            instance.mainTexture = r.sharedMaterial.mainTexture;
            r.material = instance;
        }

        /// <summary>
        /// Depth-first walk over the whole child hierarchy.
        /// </summary>
        private void SetLayerRecursively(GameObject obj, int layer) {
            obj.layer = layer;
            for (var i = 0; i < obj.transform.childCount; i++) {
                SetLayerRecursively(obj.transform.GetChild(i).gameObject, layer);
            }
        }

        private Dictionary<string, Tuple<StepBrick, int>> CountUniqueBricks(List<StepBrick> bricks) {
            Dictionary<string, Tuple<StepBrick, int>> uniqueBricks = new Dictionary<string, Tuple<StepBrick, int>>();

            foreach (var stepBrick in bricks) {
                string eopTag = stepBrick.Brick.UniqueEOPTag();
                if (!uniqueBricks.ContainsKey(eopTag)) {
                    uniqueBricks[eopTag] = new Tuple<StepBrick, int>(stepBrick, 1);
                } else {
                    // Replacing the tuple also replaces the stored brick, so the last brick with a
                    // given tag is the one that gets cloned.
                    uniqueBricks[eopTag] = new Tuple<StepBrick, int>(stepBrick, uniqueBricks[eopTag].Item2 + 1);
                }
            }
            return uniqueBricks;
        }
        #endregion
    }
}
