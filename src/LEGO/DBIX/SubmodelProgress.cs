/*
 * Saved progress for one submodel, holding one PathProgress per path, matched by path name.
 * ValidateData brings the list in line with the submodel's current paths, the same way SkuProgress
 * handles submodels. Completion means every path is completed. Once a completion check succeeds,
 * completedBefore stays true for this object, and SkuProgress.IsBagOpened reads it through
 * IsSubmodelCompletedBefore.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LEGO.DBIX.Model;
using static LEGO.DBIX.Model.Submodel;

namespace LEGO.DBIX
{
    [Serializable]
    public class SubmodelProgress
    {
        public string submodelName;
        public bool playedCompletedAnimation;
        public List<PathProgress> pathsProgressList;
        /// <summary>
        /// Set only by a successful IsSubmodelCompleted and never cleared, including by
        /// ResetProgress.
        /// </summary>
        private bool completedBefore = false;

        public SubmodelProgress(Submodel submodel)
        {
            submodelName = submodel.Name;
            playedCompletedAnimation = false;
            pathsProgressList = new List<PathProgress>();

            for (int i = 0; i < submodel.Paths.Count; ++i)
            {
                pathsProgressList.Add(new PathProgress(submodel.Paths[i]));
            }
        }

        public PathProgress GetPath(Path path)
        {
            for (int i = 0; i < pathsProgressList.Count; ++i)
            {
                if (pathsProgressList[i].pathName.Equals(path.PathName))
                {
                    return pathsProgressList[i];
                }
            }
            return null;
        }



        /// <summary>
        /// Only adds and removes whole paths; it leaves the savedStep and totalSteps of existing
        /// paths unchanged.
        /// </summary>
        public void ValidateData(Submodel submodel)
        {
            for (int i = 0; i < submodel.Paths.Count; ++i)
            {
                if (GetPath(submodel.Paths[i]) == null)
                {
                    pathsProgressList.Add(new PathProgress(submodel.Paths[i]));
                }
            }

            // As in SkuProgress, removals are gathered first so the index loop is not disturbed.
            List<PathProgress> listToRemove = new List<PathProgress>();

            for (int i = 0; i < pathsProgressList.Count; ++i)
            {
                bool found = false;
                for (int j = 0; j < submodel.Paths.Count; ++j)
                {
                    if (submodel.Paths[j].PathName.Equals(pathsProgressList[i].pathName))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    listToRemove.Add(pathsProgressList[i]);
                }
            }

            foreach (var p in listToRemove)
            {
                pathsProgressList.Remove(p);
            }

            listToRemove.Clear();
        }

        /// <summary>
        /// A submodel with no paths counts as completed. Any true result also sets completedBefore,
        /// so this check changes state.
        /// </summary>
        public bool IsSubmodelCompleted()
        {
            for (int i = 0; i < pathsProgressList.Count; ++i)
            {
                if (!pathsProgressList[i].Completed)
                {
                    return false;
                }
            }
            completedBefore = true;
            return true;
        }

        public bool IsSubmodelCompletedBefore()
        {
            return completedBefore;
        }

        /// <summary>
        /// Resets only the animation flag; path steps and completedBefore are unchanged.
        /// </summary>
        public void ResetProgress()
        {
            playedCompletedAnimation = false;
        }
    }
}
