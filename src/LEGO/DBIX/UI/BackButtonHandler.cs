using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    /// <summary>
    /// The device back button (Escape) runs only the most recently added action, so the screen or
    /// panel opened last handles it.
    /// </summary>
    public class BackButtonHandler : MonoBehaviour
    {
        private List<Action> backButtonActions = new List<Action>();

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && backButtonActions.Count > 0)
            {
                backButtonActions[backButtonActions.Count - 1]();
            }
        }

        public void AddBackButtonAction(Action action)
        {
            backButtonActions.Add(action);
        }

        /// <summary>
        /// Removes the latest registration of the action; other actions keep their order.
        /// </summary>
        public void RemoveBackButtonAction(Action action)
        {
            int index = backButtonActions.LastIndexOf(action);
            if (index >= 0)
            {
                backButtonActions.RemoveAt(index);
            }
        }
    }
}
