/*
 * Holds a face image, a localized name text and a new-face marker.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotoController : MonoBehaviour
{
	public Image faceImage;
	public Text nameLocalized;
	public GameObject flagNewFace;
}
