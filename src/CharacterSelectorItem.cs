/*
 * Holds the UI references for one selectable character entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectorItem : MonoBehaviour
{
    
	public Image thumbnail;
	public Text label;
	public GameObject selectedBorder;
	public string id;
	public Button button;
}
