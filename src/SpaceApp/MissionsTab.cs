using System;
using System.Collections;
using Newtonsoft.Json;
using SpaceApp.Models;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SpaceApp
{
	/// <summary>
	/// The missions tab: reads the missions list and each active mission's detail from the app's
	/// streaming assets (Missions/Missions.json and Missions/Mission&lt;index&gt;.json, their images
	/// named as files beside them), hands them to MissionDataHolder, and shows each mission that is
	/// done loading as ready, with its title typed out.
	/// </summary>
	public class MissionsTab : MonoBehaviour
	{
		/// <summary>
		/// An inactive card: a ScrollRect holding the typewriter Text for the mission's title.
		/// </summary>
		[SerializeField]
		private GameObject readyMissionPrefab;

		private string _folder;

		protected void Awake()
		{
			Messenger<int>.AddListener("msgDoneLoadingMission", ShowReady);
		}

		void OnDestroy()
		{
			Messenger<int>.RemoveListener("msgDoneLoadingMission", ShowReady);
		}

		void Start()
		{
			_folder = Application.streamingAssetsPath + "/Missions/";
			StartCoroutine(LoadMissions());
		}

		private IEnumerator LoadMissions()
		{
			Missions missions = null;
			yield return Read("Missions.json", text => missions = JsonConvert.DeserializeObject<Missions>(text));
			MissionDataHolder.InitializeMissions(missions);
			foreach (BasicMission item in missions.missions)
			{
				if (item.active)
				{
					yield return Read("Mission" + item.index + ".json", text =>
						MissionDataHolder.SetMission(item.index, WithFolder(JsonConvert.DeserializeObject<MissionDetail>(text))));
				}
			}
		}

		private IEnumerator Read(string file, Action<string> onRead)
		{
			using (var request = UnityWebRequest.Get(_folder + file))
			{
				yield return request.SendWebRequest();
				onRead(request.downloadHandler.text);
			}
		}

		/// <summary>
		/// The detail names its images as files in the missions folder; they are requested from there.
		/// </summary>
		private MissionDetail WithFolder(MissionDetail detail)
		{
			detail.intro.image = _folder + detail.intro.image;
			detail.intro.badge = _folder + detail.intro.badge;
			foreach (MissionScreen screen in detail.screens)
			{
				if (screen.image != null)
					screen.image.url = _folder + screen.image.url;
			}
			return detail;
		}

		private void ShowReady(int index)
		{
			GameObject card = Instantiate(readyMissionPrefab, transform);
			card.name = "Mission" + index;
			card.GetComponentInChildren<Text>(true).text = MissionDataHolder.GetMission(index).title;
			card.SetActive(true);
		}
	}
}
