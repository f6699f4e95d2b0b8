/*
 * Keeps a process-wide cache of brick drafts keyed by their nos string. The first draft added for
 * a key is kept; later additions are ignored and logged. ClearStore empties the cache.
 */
using System.Collections.Generic;
using LEGO.DBIX.Model;

namespace LEGO.DBIX.Storage
{
    public static class BrickStore
    {
        private static Dictionary<string, BrickDraft> _store = new Dictionary<string, BrickDraft>();

        public static void AddBrickDraft(string nos, BrickDraft draft)
        {
            if (!_store.ContainsKey(nos))
                _store[nos] = draft;
            else
                Base.LEGOLogger.LogWarning("Attempting to add an already existing nos to the brickstore");
        }

        /// <summary>
        /// A missing key sets the out parameter to null and returns false.
        /// </summary>
        public static bool GetBrickDraft(string nos, out BrickDraft outDraft)
        {
            if (_store.ContainsKey(nos))
            {
                outDraft = _store[nos];
                return true;
            }
            outDraft = null;
            return false;
        }

        public static void ClearStore()
        {
            _store.Clear();
        }
    }
}
