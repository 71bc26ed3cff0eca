/*
 * Shows a popup offering a choice between cloud and device save data, and shows or hides it by
 * toggling its Canvas. The button listeners exist only after Start runs, and each of the three
 * buttons also plays a light haptic impact.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using TapticPlugin;
using UnityEngine.SocialPlatforms.GameCenter;

public class ForceLoginPopup : MonoBehaviour
{

	public Button buttonUseCloudData;
	public Button buttonUseDeviceData;
	public Button buttonClose;
	public Text lastSaveDate;

	public SettingController settingController;

	
	private static UnityAction cachedAction;

	// Use this for initialization
	void Start () {
		// This listener does not hide the popup itself, unlike the device-data and close buttons.
		buttonUseCloudData.onClick.AddListener (() => {
			SaveToCloud.UseCloudData ();
			
			TapticManager.Impact(ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOn();
		});
			
		buttonUseDeviceData.onClick.AddListener (() => {
			SaveToCloud.UseDeviceData ();
			
			TapticManager.Impact(ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOn();
			HidePopup();
		});
			
		buttonClose.onClick.AddListener (() => {
			HidePopup();
			// Closing hides the popup first, then passes true to the settings controller's sign-in
			// call.
			settingController.GPSButtonSignIn(true);
			
			TapticManager.Impact(ImpactFeedback.Light);
		});
	}
	
	public void ShowPopup(string lastDate)
	{
		GetComponent<Canvas> ().enabled = true;
		lastSaveDate.text = lastDate;
	}
    
	private void HidePopup()
	{
		GetComponent<Canvas> ().enabled = false;
	}
}
