/*
 * Holds the UI references and slot index for one coin shop entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinShopItem : MonoBehaviour
{
	public int index;
	public Text amount;
	public Button payButton;
	public Button adButton;
	public Text adButtonText;
	public Text cost;
}
