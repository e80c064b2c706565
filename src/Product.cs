/*
 * Holds inspector references to a product's effect, work tool and carry prefabs.
 */
using UnityEngine;

public class Product : MonoBehaviour
{
    public EffectBase EffectProduced;
    public GameObject PrefabWorkTool;
    public GameObject PrefabCarryItem;
}
