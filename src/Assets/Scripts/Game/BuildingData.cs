/*
 * Gives the building prefab it is attached to a string id, set on the component.
 */
using UnityEngine;

// 建物のプレハブにつける
public class BuildingData : MonoBehaviour
{
    public string id;
}
