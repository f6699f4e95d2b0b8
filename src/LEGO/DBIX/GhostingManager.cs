using System.Collections.Generic;
using LEGO.DBILib;
using LEGO.DBIX.Model;

namespace LEGO.DBIX
{
    /// <summary>
    /// Ghost view: while it is on, the bricks still to come in the current sub-build are shown with
    /// the ghost material, so the finished (sub)model can be seen around the bricks built so far.
    /// The ghosts are taken away before every step change and put back after it.
    /// </summary>
    public class GhostingManager
    {
        private readonly BiPlayer _biPlayer;
        private readonly List<StepBrick> _ghostedBricks = new List<StepBrick>();
        private readonly Dictionary<Brick, StepBrick> _stepBricks = new Dictionary<Brick, StepBrick>();
        private bool _ghostMode;

        public GhostingManager(BiPlayer biPlayer)
        {
            _biPlayer = biPlayer;

            _biPlayer.OnBiLoaded += OnBiLoaded;
            _biPlayer.OnPreStep += RemoveGhosts;
            _biPlayer.OnPostStep += OnPostStep;
        }

        public void ToggleGhostMode(bool on)
        {
            _ghostMode = on;

            RemoveGhosts();
            if (on)
            {
                AddGhosts();
            }
        }

        /// <summary>
        /// A new path brings new bricks; the ghosts of the last path went with its objects.
        /// </summary>
        private void OnBiLoaded()
        {
            _ghostedBricks.Clear();
            _stepBricks.Clear();
            foreach (StepBrick stepBrick in _biPlayer.PathBricks)
            {
                _stepBricks[stepBrick.Brick] = stepBrick;
            }
        }

        private void OnPostStep()
        {
            if (_ghostMode)
            {
                AddGhosts();
            }
        }

        /// <summary>
        /// Ghosts the bricks of the current sub-build's steps that come after the current step.
        /// </summary>
        private void AddGhosts()
        {
            Step currentStep = _biPlayer.CurrentBiStep;
            foreach (Step step in _biPlayer.CurrentSubBuild.steps)
            {
                if (step.ChronologicalIndex <= currentStep.ChronologicalIndex)
                    continue;

                foreach (InBrick inBrick in step.InBricks)
                {
                    StepBrick stepBrick;
                    if (_stepBricks.TryGetValue(inBrick.Brick, out stepBrick))
                    {
                        stepBrick.ToggleGhost(true);
                        _ghostedBricks.Add(stepBrick);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the ghosted bricks their own materials back and hides them again.
        /// </summary>
        private void RemoveGhosts()
        {
            foreach (StepBrick stepBrick in _ghostedBricks)
            {
                stepBrick.ToggleGhost(false);
            }
            _ghostedBricks.Clear();
        }
    }
}
