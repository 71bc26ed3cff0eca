/*
 * Declares an empty Unity MonoBehaviour component, so attaching it to a GameObject adds no
 * behaviour.
 */
using UnityEngine;

public class LogManager : MonoBehaviour
{
	
}
