/*
 * An empty MonoBehaviour that, once attached, adds no fields or behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class IPhoneXSafeArea : MonoBehaviour {
}
