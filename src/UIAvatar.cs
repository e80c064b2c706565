/*
 * Passes its Avatar to the base Create and keeps it as OwnerAvatar.
 */
using UnityEngine;
using static CroodsLibs.LocalData;

public class UIAvatar : UIGameBehavier
{
    [HideInInspector]
    public Avatar OwnerAvatar;

    public virtual void Create(Avatar owner)
    {
        base.Create(owner);

        OwnerAvatar = owner;
    }
}
