/*
 * Empty base component that UiNodeList reads from each spawned node.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class UiNodeBase : SerializedMonoBehaviour {}
