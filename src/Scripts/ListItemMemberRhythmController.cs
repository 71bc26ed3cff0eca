/*
 * Public fields for a list row with an icon, a button image and text, a score object, record and
 * mute buttons, and a background.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemMemberRhythmController : MonoBehaviour
{
	public string id;
	public Image icon;
	public Image buttonImage;
	public Text buttonText;
    /// <summary>
    /// A GameObject rather than a Text, so it can be referenced as a whole object.
    /// </summary>
    public GameObject score;
	public Button recordButton;
	public Button muteButtonOn;
	public Button muteButtonOff;
	public Image background;
}
