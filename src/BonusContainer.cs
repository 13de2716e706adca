/*
 * Data read on pickup: which kind of bonus it is and how much it gives.
 */
using UnityEngine;

public class BonusContainer : MonoBehaviour
{
	public enum Type { Score, Coin, Ammo, Fuel }
	public Type type;
	public int amount = 1;
}
