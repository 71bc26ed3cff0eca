/*
 * Fills two texts with the localized name of the saved stage and the hours and minutes left until
 * TimeManager's next stage change.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageInfoController : MonoBehaviour
{
	public Text stageTitle;
	public Text timeUntil;

	public void SetText()
	{
		int stageIndex = SaveData.GetInt("stageIndex", 0);
		string key = Camera.main.GetComponent<ResourceManager>().GetNameStage()[stageIndex];
		stageTitle.text = LocalizationManager.instance.GetLocalizedValue(key);

		System.TimeSpan timeUntilChange = Camera.main.GetComponent<TimeManager>().GetTimeToNexchange();
		// One minute is added so the truncated minutes count up. For example, 0:59:30 left becomes
		// 1:00:30 and shows 1 hour 0 minutes. Hours excludes whole days.
		timeUntilChange += System.TimeSpan.FromMinutes(1);

		string text = LocalizationManager.instance.GetLocalizedValue("STAGE_UNTIL_TIME");
		timeUntil.text = string.Format(text, timeUntilChange.Hours, timeUntilChange.Minutes);
	}
}
