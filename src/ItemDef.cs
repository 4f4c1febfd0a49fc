/*
 * Pairs an item name with its sprite, so the inspector can edit both together.
 */
using UnityEngine;
using System;

[Serializable]
public class ItemDef
{
	public string itemName;
	public Sprite sprite;
}
