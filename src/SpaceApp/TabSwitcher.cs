using UnityEngine;

namespace SpaceApp
{
	/// <summary>
	/// Shows one tab of the app at a time, and the network-error screen over them.
	/// </summary>
	public class TabSwitcher : MonoBehaviour
	{
		public static TabSwitcher Instance;

		/// <summary>
		/// The tab shown; the one set in the scene shows first.
		/// </summary>
		public TabType currentTab;

		/// <summary>
		/// One panel per TabType, in its order.
		/// </summary>
		[SerializeField]
		private GameObject[] tabPanels;

		[SerializeField]
		private GameObject networkError;

		protected void Awake()
		{
			Instance = this;
		}

		void Start()
		{
			SwitchToTab(currentTab);
		}

		public void SwitchToTab(TabType tab)
		{
			currentTab = tab;
			for (int i = 0; i < tabPanels.Length; i++)
			{
				tabPanels[i].SetActive(i == (int)tab);
			}
		}

		public void ShowNetworkError()
		{
			networkError.SetActive(true);
		}
	}
}
