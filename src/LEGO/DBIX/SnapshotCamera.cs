/*
 * Renders the attached camera once into a temporary ARGB32 render texture with a 16-bit depth
 * buffer and copies the pixels into a new Texture2D. TakeSnapshot activates the object and sets
 * the camera's target, Snapshot renders and reads back, and TakeSnapshot then clears and releases
 * the target.
 */
using UnityEngine;

namespace LEGO.DBIX
{
    public class SnapshotCamera : MonoBehaviour
    {
        private Camera _camera;
        private void Awake()
        {
            _camera = GetComponent<Camera>();
        }
        public Texture2D TakeSnapshot(int resWidth, int resHeight)
        {
            this.gameObject.SetActive(true);

            RenderTexture snapshotTex = RenderTexture.GetTemporary(resWidth, resHeight, 16, RenderTextureFormat.ARGB32);
            snapshotTex.Create();
            GetComponent<Camera>().targetTexture = snapshotTex;

            Texture2D snapshot = Snapshot(resWidth, resHeight, snapshotTex);
            snapshotTex.DiscardContents();


            GetComponent<Camera>().targetTexture = null;

            RenderTexture.ReleaseTemporary(snapshotTex);

            return snapshot;
        }
        
        private Texture2D Snapshot(int w, int h, RenderTexture snapshotTex)
        {
            _camera.enabled = true;
            _camera.Render();

            Texture2D snapshot = new Texture2D(w, h, TextureFormat.ARGB32, false);

            // ReadPixels copies from the active render texture, so the snapshot target is made
            // active just for the read.
            RenderTexture.active = snapshotTex;
            snapshot.ReadPixels(new Rect(0, 0, w, h), 0, 0, false);
            snapshot.Apply();
            RenderTexture.active = null;

            // A disabled camera renders only on explicit Render calls, not every frame.
            GetComponent<Camera>().enabled = false;

            return snapshot;
        }
    }
}
