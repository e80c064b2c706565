/*
 * Holds the name, count and icon widgets for a friendship reward entry.
 */
using UnityEngine;

public class UIFriendshipRewardItem : MonoBehaviour {

    public UILabel UILabelName;

    public UILabel UILabelCount;

    public UISprite UISpriteIcon;

}
