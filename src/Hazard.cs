/*
 * Empty base component for hazards; MovableHazard derives from it.
 */
using UnityEngine;
using Malee.Hive.Components;
using Malee.Hive.Attributes;

public class Hazard : MonoBehaviour
{

}
