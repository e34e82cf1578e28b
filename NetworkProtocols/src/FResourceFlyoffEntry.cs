/*
 * Pairs resource and consumable IDs and an amount with start and end screen positions.
 */
using UnityEngine;

//********************
//FResourceFlyoffEntry
//********************
public class FResourceFlyoffEntry
{
	public int ResourceID;
	public int ConsumableID;
	public int Amount;
	public Vector2 StartScreenPosition;
	public Vector2 EndScreenPosition;
}
