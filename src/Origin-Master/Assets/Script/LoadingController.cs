/*
 * Drives the startup loading screen: Start passes this component to SaveToCloud.Sync and keeps it
 * alive across scene loads, and the sequence goes on when LoadedFromPlayGames is called. That
 * method picks and stores a UI language on first run, then loads that language's text. A coroutine
 * waits for the localization to be ready, then loads build scene 1 in the background while the
 * heart image fills. Once the load is done it pulses the heart, activates the scene, fades the
 * canvas out and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class LoadingController : MonoBehaviour
{
    public Image heart;
    public GameObject notDestroy;
    /// <summary>
    /// Handle for the background scene load; it is kept so activation can be held back until the
    /// bar animation ends.
    /// </summary>
    AsyncOperation async;

    void Start()
    {
        SaveToCloud.Sync(this);
        // Without this the loading canvas would be destroyed when scene 1 activates, before its
        // fade-out could run.
        DontDestroyOnLoad(gameObject);
    }

    public void LoadedFromPlayGames()
    {
        Debug.Log("LoadedFromPlayGames");
        // A language is chosen only when none is saved, so a stored choice is never overwritten by
        // the device language.
        if(!SaveData.ContainsKey("localizeLang")){
            if (Application.systemLanguage == SystemLanguage.Japanese){
                SaveData.SetString("localizeLang", "localizeJa"); 
            } else if (Application.systemLanguage == SystemLanguage.German){
                SaveData.SetString("localizeLang", "localizeGr"); 
            } else if (Application.systemLanguage == SystemLanguage.French){
                SaveData.SetString("localizeLang", "localizeFr"); 
            } else if (Application.systemLanguage == SystemLanguage.Spanish){
                SaveData.SetString("localizeLang", "localizeSp"); 
            } else if (Application.systemLanguage == SystemLanguage.Italian){
                SaveData.SetString("localizeLang", "localizeIt"); 
            } else if (Application.systemLanguage == SystemLanguage.Portuguese){
                SaveData.SetString("localizeLang", "localizePr"); 
            } else if (Application.systemLanguage == SystemLanguage.Russian){
                SaveData.SetString("localizeLang", "localizeRu"); 
            } else if (Application.systemLanguage == SystemLanguage.Vietnamese){
                SaveData.SetString("localizeLang", "localizeVi"); 
            } else if (Application.systemLanguage == SystemLanguage.Thai){
                SaveData.SetString("localizeLang", "localizeTh"); 
            } else if (Application.systemLanguage == SystemLanguage.ChineseSimplified){
                SaveData.SetString("localizeLang", "localizeChKan"); 
            } else if (Application.systemLanguage == SystemLanguage.ChineseTraditional){
                SaveData.SetString("localizeLang", "localizeChHan"); 
            } else if (Application.systemLanguage == SystemLanguage.Korean){
                SaveData.SetString("localizeLang", "localizeKr"); 
            } else{
                SaveData.SetString("localizeLang", "localizeEn"); 
            }
        }
        // Falls back to an empty string if no language key is saved.
        LocalizationManager.instance.LoadLocalizedText(SaveData.GetString("localizeLang", string.Empty));
        StartCoroutine(AfterLocalization());
    }

    IEnumerator AfterLocalization()
    {
        // Polls once per frame, so scene loading never starts before localized text exists.
        while(!LocalizationManager.instance.GetIsReady()){
            yield return null;
        }
        StartCoroutine(LoadSceneWithBar(1));
    }

    IEnumerator LoadSceneWithBar(int scene)
    {
        Debug.Log("LoadSceneWithBar");
        async = SceneManager.LoadSceneAsync(scene);
        // With activation held back, Unity stops reporting progress at 0.9 until activation is
        // allowed.
        async.allowSceneActivation = false;

        // Progress goes straight into fillAmount, so the bar reaches about 0.9 here and then jumps
        // to full.
        while (async.progress < 0.9f)
        {
            heart.fillAmount = async.progress;
            yield return null;
        }
        heart.fillAmount = 1f;
        yield return new WaitForSeconds(0.5f);
        // Punch of half the base scale over 0.3 s with 6 vibrations, played before the new scene
        // appears.
        heart.gameObject.transform.DOPunchScale(Vector3.one * 0.5f, 0.3f, 6, 1);
        yield return new WaitForSeconds(1);
        async.allowSceneActivation = true;
        // Fades the CanvasGroup alpha to 0 over 0.5 s; the object is destroyed 1 s after the fade
        // ends.
        DOTween.To(() => GetComponent<CanvasGroup>().alpha, a => GetComponent<CanvasGroup>().alpha = a, 0, 0.5f)
        .OnComplete(() => {
            Destroy(gameObject, 1f);
            Debug.Log("Destroy GameObject");
        });
    }
}
