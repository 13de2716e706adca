/*
 * Damage kind and amount carried by a hitting object; enemies apply only Physical.
 */
using UnityEngine;

public class DamageBringer : MonoBehaviour {
    public enum Type {
        None,
        Physical,
    }

    public Type damage;
    public int amount;
}
