/*
 * Public fields for a list row with a name, count texts, and increase and decrease buttons; there
 * is no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemMemberBoxController : MonoBehaviour
{
	public string id;
	public Image icon;
	public Text listName;
	public Text num;
    public Text numTextObject;
	public Button increaseButton;
	public Button decreaseButton;
}
