/*
 * Saved progress for one SKU: one SubmodelProgress per submodel in the SkuDraft, plus a record of
 * opened bags. ValidateData brings saved data in line with the current draft. It adds entries for
 * new submodels, runs path-level validation on submodels matched by name, and drops entries whose
 * names no longer exist. IsBagOpened combines this SKU's bag record with the completion state of
 * DbixApplication's current submodel, as read through the global progress tracker.
 */
using LEGO.DBIX.Model;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;

namespace LEGO.DBIX
{
    [Serializable]
    public class SkuProgress
    {
        public string skuId;
        public List<SubmodelProgress> submodelsProgressList;
        public List<int> openedBagsList;
        /// <summary>
        /// -1 means no bag has been opened yet.
        /// </summary>
        public int lastBagOpened = -1;

        public SkuProgress(SkuDraft skuDraft)
        {
            this.skuId = skuDraft.SkuId;
            submodelsProgressList = new List<SubmodelProgress>();

            for (int i = 0; i < skuDraft.Submodels.Count; ++i)
            {
                submodelsProgressList.Add(new SubmodelProgress(skuDraft.Submodels[i]));
            }
        }

        /// <summary>
        /// Matches by name and returns the first hit, or null when no entry has that name.
        /// </summary>
        public SubmodelProgress GetSubmodel(Submodel submodel)
        {
            for (int i = 0; i < submodelsProgressList.Count; ++i)
            {
                if (submodelsProgressList[i].submodelName.Equals(submodel.Name))
                {
                    return submodelsProgressList[i];
                }
            }

            return null;
        }

        public void ValidateData(SkuDraft skuDraft)
        {
            for (int i = 0; i < skuDraft.Submodels.Count; ++i)
            {
                if (GetSubmodel(skuDraft.Submodels[i]) == null)
                {
                    submodelsProgressList.Add(new SubmodelProgress(skuDraft.Submodels[i]));
                }
            }

            // Removals are collected first, so the list is not changed while the index loop walks
            // it.
            List<SubmodelProgress> listToRemove = new List<SubmodelProgress>();

            for (int i = 0; i < submodelsProgressList.Count; ++i)
            {
                bool found = false;
                for (int j = 0; j < skuDraft.Submodels.Count; ++j)
                {
                    // A matched submodel passes its own paths through the same add-and-prune step.
                    if (skuDraft.Submodels[j].Name.Equals(submodelsProgressList[i].submodelName))
                    {
                        submodelsProgressList[i].ValidateData(skuDraft.Submodels[j]);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    listToRemove.Add(submodelsProgressList[i]);
                }
            }

            foreach (var p in listToRemove)
            {
                submodelsProgressList.Remove(p);
            }

            listToRemove.Clear();
        }

        public bool IsBagOpened(int bagId)
        {
            // True only when the bag is in openedBagsList and either the current submodel is
            // complete (now, or at an earlier check) or this bag was the last one opened. A null
            // list always gives false.
            if (DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel).IsSubmodelCompleted() || DbixApplication.Instance.BiProgressTracker.GetSubmodelProgress(DbixApplication.Instance.Submodel).IsSubmodelCompletedBefore() || lastBagOpened == bagId)
            {
                if (openedBagsList != null && openedBagsList.Contains(bagId))
                {
                    return true;
                }
            }
            return false;
        }

        public void BagOpened(int bagId)
        {
            // The constructor does not create this list, so it is created on first use.
            if (openedBagsList == null)
            {
                openedBagsList = new List<int>();
            }
            // Adding does not check for duplicates, so reopening a bag adds it again; Contains
            // still works, and lastBagOpened moves to this bag.
            openedBagsList.Add(bagId);
            lastBagOpened = bagId;
        }
    }
}
