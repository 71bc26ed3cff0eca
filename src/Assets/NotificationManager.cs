using UnityEngine;
using UnityEngine.SocialPlatforms;

public class NotificationManager : MonoBehaviour
{
	public static NotificationManager instance;
	
	void Awake()
    {
        // If there is not already an instance of NotificationManager, set it to this.
        if (instance == null)
        {
            instance = this;
        }

        // If a NotificationManager already exists and it's not this one,
        // then destroy this. This enforces our singleton pattern so there can
        // only be one instance of NotificationManager.
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Set NotificationManager to not be destroyed when reloading scene.
        DontDestroyOnLoad(gameObject);

		#if UNITY_IOS
		#else		
		UniLocalNotification.Initialize();
        CancelAllLocalNotifications();    
      #endif
    }
	
	public void SetUpLocalNotificaitons()
	{
    }
    
	//バックグラウンドに行ったとき通知を予約
	void OnApplicationPause(bool pause)
	{
			if(pause){
				if(Camera.main.GetComponent<TimeManager>() != null && !SaveData.ContainsKey("lastBonusTime")){
					Camera.main.GetComponent<TimeManager>().SaveLastBonusTime();
				}
			}else{
				CancelAllLocalNotifications();
			}
	}
	
	public void SetPushLoginBonus()
	{
		#if UNITY_IOS
		#else	
		float timeFromLastBonus = (float)Camera.main.GetComponent<TimeManager>().GetTimeFromLastBonus().TotalSeconds; 
		int supposedLoginBonus = Camera.main.GetComponent<PointManager>().GetSupposedLoginBonus();
		if(timeFromLastBonus < TimeManager.maxTimeLoginBonus * 60f * 57f && supposedLoginBonus > 0){
			string notification = LocalizationManager.instance.GetLocalizedValue("LOGINBONUS_DESCRIPTION");
			string message = string.Format(notification, supposedLoginBonus);
			int secondsFromNow = Mathf.RoundToInt(3600f * TimeManager.maxTimeLoginBonus - timeFromLastBonus);//3600f is time changing seconds to hour
			//disable iOS build for a time
			UniLocalNotification.Register(secondsFromNow, "PARADE!", message);
		} 
      #endif
		
	}
	
  public void CancelAllLocalNotifications()
  {
      UniLocalNotification.CancelAll();
  }
}
