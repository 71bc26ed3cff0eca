using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
	// This class is used to load localization text
    // The language is given by the saved language id

    // Full text for each language is stored locally using a JSON formatted file
    // Each piece of text has a key and a value, the key is used to reference the value
    // eg. the key "hello" would return the value "Hello!"
    // The keys should be the same in each language, but the values will be different depending on the file being used

    // To use this class, call the GetLocalizedValue(string ) function and pass in a key as a parameter
    // The function will return a value for the current language, or null if the key is not found

    // This class should be attached to a GameController object which is ticked to be shared to all scenes
    // If you don't do this, you will have to reload the file for every scene and will lose any values you have saved from the previous scene!
    // The class will check to see if an instance already exists and will destroy itself if it does to avoid this
	
    public static LocalizationManager instance; // A reference to the attached script to GameController so we can access our load and get functions
    
    /// <summary>
    /// Created in Awake, so LoadLocalizedText and the getters need Awake to have run first.
    /// </summary>
    private Dictionary<string, string> localizedText; // This dictionary holds the key and value pair for our selected language
	
	private bool isReady; // This boolean can be checked before attempting to get values as the file may still be loading and then no text would be returned

	public string filenameEn;
	public string filenameJa;	//Chinese SimplifiedにするとCommon用のフォント上手く表現できない。
    public string filenameGr;
    public string filenameFr;
    public string filenameSp;
    public string filenameIt;
    public string filenamePr;
    public string filenameRu;
    public string filenameVi;
    public string filenameTh;
    public string filenameChKan;
    public string filenameChHan;
    public string filenameKr;
    public Font fontDin;
	public Font fontNotoCJK;
	public Font fontNotoThai;
	public Font fontNoto;
	private Font font;
	
	void Awake()
    {
        // If there is not already an instance of LocalizationManager, set it to this.
        if (instance == null)
        {
            instance = this;
        }

        // If a LocalizationManager already exists and it's not this one,
        // then destroy this. This enforces our singleton pattern so there can
        // only be one instance of LocalizationManager.
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        // Set LocalizationManager to not be destroyed when reloading scene.
        DontDestroyOnLoad(gameObject);
        localizedText = new Dictionary<string, string>();
   }
	
	/// <summary>
	/// Picks the file and font from the saved id. An empty or unknown id falls back to English with
	/// fontDin.
	/// </summary>
	public void LoadLocalizedText(string langId)
	{
      isReady = false;
      
      // Overwritten by every branch below, and the final else also covers the English id.
      string langFilename = filenameEn;
      if(langId=="localizeJa"){
        langFilename = filenameJa;
        font = fontNotoCJK;
      }
      else if(langId == "localizeGr"){
        langFilename = filenameGr;
        font = fontDin;
      }
      else if(langId == "localizeFr"){
        langFilename = filenameFr;
		font = fontDin;
      }
      else if(langId == "localizeSp"){
        langFilename = filenameSp;
        font = fontDin;
      }
      else if(langId == "localizeIt"){
        langFilename = filenameIt;
        font = fontDin;
      }
      else if(langId == "localizePr"){
        langFilename = filenamePr;
        font = fontDin;
      }
      else if(langId == "localizeRu"){
        langFilename = filenameRu;
        font = fontNoto;
      }
      else if(langId == "localizeVi"){
        langFilename = filenameVi;
        font = fontNoto;
      }
      else if(langId == "localizeTh"){
        langFilename = filenameTh;
        font = fontNotoThai;
      }
      else if(langId == "localizeChKan"){
        langFilename = filenameChKan;
        font = fontNotoCJK;
      }
      else if(langId == "localizeChHan"){
        langFilename = filenameChHan;
        font = fontNotoCJK;
      }
      else if(langId == "localizeKr"){
        langFilename = filenameKr;
        font = fontNotoCJK;
      }
      else{
        langFilename = filenameEn;
        font = fontDin;
      }       
      string filePath = "jar:file://" + Application.dataPath + "!/assets/" + langFilename;//right process at android only
      
      WWW reader = new WWW(filePath);
      // Spins on the main thread until the read finishes, blocking the frame for the whole load.
      // isReady stays false meanwhile.
      while (!reader.isDone) {}
      
      string jsonString = reader.text;
      reader.Dispose();
      // When the text is null the dictionary is left untouched, so the previous language's entries
      // remain, and isReady is still set to true.
      if(jsonString != null){
            LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(jsonString);
            // Clearing first keeps keys from a previously loaded language out of a file that lacks
            // them.
            localizedText.Clear();//for redraw when small existing language

            for (int i = 0; i < loadedData.items.Length; i++)
            {
                // Add throws on a duplicate key, which ends the load partway through with isReady
                // still false.
                localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
            }

      }
      else
      {
          Debug.LogError("cannnot find file!");
      }

      isReady = true;
	}

	/// <summary>
	/// Returns null for a missing key. A null key makes ContainsKey throw.
	/// </summary>
	public string GetLocalizedValue(string key)
	{
        string result = null;
      	if (localizedText.ContainsKey(key)){
        	result = localizedText[key];
        }
		return result;
    }
    
    /// <summary>
    /// Indefinite, Definite and DefiniteTo select article dictionaries. Subjective, Objective and
    /// enumerative select the Korean particle dictionaries.
    /// </summary>
    public enum ParticleType{
		Indefinite, 
      	Definite,
      	DefiniteTo,
		Subjective,
		Objective,
		enumerative
    }
  
    /// <summary>
    /// The language is read from the saved setting on each call, not taken from the file that was
    /// loaded, so the two can differ if the setting changes without a reload. A missing key gives a
    /// null word.
    /// </summary>
    public string GetLocalizedValueParticle(string key, ParticleType caseType ,bool isAnd = false) {
        string displayWord = null;
        if (localizedText.ContainsKey(key))
            displayWord = localizedText[key];
      
        string replacedText;
        // French, Spanish, Italian, Portuguese, German and English put the dictionary entry in
        // front of the word. Russian and Korean replace the word with the entry. Any other
        // language or case returns the plain word.
        if (SaveData.GetString("localizeLang", string.Empty) == "localizeFr") {
            if (caseType == ParticleType.Indefinite && NounDictiionary.frenchIndefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.frenchIndefiniteDictionary[displayWord] + displayWord;
            else if (caseType == ParticleType.Definite && NounDictiionary.frenchDefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.frenchDefiniteDictionary[displayWord] + displayWord;
            else if (caseType == ParticleType.DefiniteTo && NounDictiionary.frenchDefiniteToDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.frenchDefiniteToDictionary[displayWord] + displayWord;
            else
                replacedText = displayWord;
        } else if (SaveData.GetString("localizeLang", string.Empty) == "localizeSp") {
            if (caseType == ParticleType.Indefinite && NounDictiionary.spanishIndefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.spanishIndefiniteDictionary[displayWord] + displayWord;
            else if (caseType == ParticleType.Definite && NounDictiionary.spanishDefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.spanishDefiniteDictionary[displayWord] + displayWord;
            else if (caseType == ParticleType.DefiniteTo && NounDictiionary.spanishDefiniteToDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.spanishDefiniteToDictionary[displayWord] + displayWord;                
            else
                replacedText = displayWord;
        } else if (SaveData.GetString("localizeLang", string.Empty) == "localizeIt") {
            if (caseType == ParticleType.Indefinite && NounDictiionary.italianIndefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.italianIndefiniteDictionary[displayWord] + displayWord;
            else if (caseType == ParticleType.Definite && NounDictiionary.italianDefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.italianDefiniteDictionary[displayWord] + displayWord;
            else if (caseType == ParticleType.DefiniteTo && NounDictiionary.italianDefiniteToDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.italianDefiniteToDictionary[displayWord] + displayWord;                
            else
                replacedText = displayWord;
        } else if (SaveData.GetString("localizeLang", string.Empty) == "localizePr") {
            if (caseType == ParticleType.Indefinite && NounDictiionary.portugueseIndefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.portugueseIndefiniteDictionary[displayWord] + displayWord;
            else if (caseType == ParticleType.Definite && NounDictiionary.portugueseDefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.portugueseDefiniteDictionary[displayWord] + displayWord;
            else if (caseType == ParticleType.DefiniteTo && NounDictiionary.portugueseDefiniteToDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.portugueseDefiniteToDictionary[displayWord] + displayWord;                
            else
                replacedText = displayWord;
        } else if (SaveData.GetString("localizeLang", string.Empty) == "localizeRu") {
            if (caseType == ParticleType.Indefinite && NounDictiionary.russianIndefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.russianIndefiniteDictionary[displayWord];
            else if (caseType == ParticleType.Definite && NounDictiionary.russianDefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.russianDefiniteDictionary[displayWord];
            else if (caseType == ParticleType.DefiniteTo && NounDictiionary.russianDefiniteToDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.russianDefiniteToDictionary[displayWord];
            else
                replacedText = displayWord;
        }else if(SaveData.GetString("localizeLang", string.Empty) == "localizeKr"){
            // Korean uses only the Subjective, Objective and enumerative cases. The article cases
            // fall through to the plain word.
            if (caseType == ParticleType.Subjective && NounDictiionary.koreanSubParticleDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.koreanSubParticleDictionary[displayWord];
            else if (caseType == ParticleType.Objective && NounDictiionary.koreanObjParticleDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.koreanObjParticleDictionary[displayWord];              
            else if (caseType == ParticleType.enumerative && NounDictiionary.koreanEnuParticleDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.koreanEnuParticleDictionary[displayWord];
            else
                replacedText = displayWord;
        }else if (SaveData.GetString("localizeLang", string.Empty) == "localizeGr") {
            // German handles only the Indefinite case; every other case returns the plain word.
            if (caseType == ParticleType.Indefinite && NounDictiionary.germanIndefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.germanIndefiniteDictionary[displayWord] + displayWord;
            else
                replacedText = displayWord;
        }else if (SaveData.GetString("localizeLang", string.Empty) == "localizeEn") {
            // English handles only the Indefinite case; every other case returns the plain word.
            if (caseType == ParticleType.Indefinite && NounDictiionary.englishIndefiniteDictionary.ContainsKey(displayWord))
                replacedText = NounDictiionary.englishIndefiniteDictionary[displayWord] + displayWord;
            else
                replacedText = displayWord;
        }else{
            replacedText = displayWord;
        }
        return replacedText;
    }
	
	/// <summary>
	/// Null until LoadLocalizedText has run.
	/// </summary>
	public Font GetFont()
	{
      return font;
	}
    
    public int GetFontSize(int size)
	{
        // Din text is scaled by 1.3 and rounded, e.g. 20 becomes 26 and 30 becomes 39. Other fonts
        // keep the given size.
        return font == fontDin ? Mathf.RoundToInt(size * 1.3f) : size;
	}
  
    public float GetLineSpacing()
    {
        // Lines are tighter, at 0.9, for every font other than Din.
        return font == fontDin ? 1f : 0.9f;
    }
	
	/// <summary>
	/// False while a load is running. True after it, even when the file could not be read.
	/// </summary>
	public bool GetIsReady()
	{
      return isReady;
	}
}
