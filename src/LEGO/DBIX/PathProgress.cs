/*
 * Saved progress on one build path, keyed by path name. The furthest step reached is compared with
 * the path's step count to give completion and a 0–1 fraction. The completion-animation flag is
 * marked NonSerialized, so it is not part of the saved data.
 */
using LEGO.DBIX.Model;
using System;
using UnityEngine;
using static LEGO.DBIX.Model.Submodel;

namespace LEGO.DBIX
{
    [Serializable]
    public class PathProgress
    {
        public string pathName;
        public int savedStep;
        [NonSerialized]
        public bool playedCompletedAnimation;
        public int totalSteps = 1;

        public bool Completed { get { return savedStep == totalSteps; } }
        /// <summary>
        /// Float division, so 3 of 4 steps gives 0.75; a totalSteps of 0 gives infinity or NaN
        /// rather than an exception.
        /// </summary>
        public float Progress { get { return (float)savedStep / totalSteps; } }

        public int SavedStep { get { return savedStep; } }
        public int TotalSteps { get { return totalSteps; } set { totalSteps = value; } }

        public PathProgress()
        {
            playedCompletedAnimation = true;
        }

        public PathProgress(Path path)
        {
            pathName = path.PathName;
            playedCompletedAnimation = true;
        }

        /// <summary>
        /// Progress only moves forward: with 5 saved, step 3 returns false and changes nothing,
        /// while step 6 stores 6 and returns true.
        /// </summary>
        public bool SetReachedStep(int step)
        {
            if (step > savedStep)
            {
                savedStep = step;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clearing the flag lets the completion animation play again once the path is finished
        /// anew.
        /// </summary>
        public void ResetProgress()
        {
            playedCompletedAnimation = false;
            savedStep = 0;
        }
    }
}
