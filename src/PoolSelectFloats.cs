/*
 * UI panel on a PoolBlock that lays out float-selection items in a row and can hide its
 * background. Create spawns list_count items, each width apart and centred on x = 0.
 */
using UnityEngine;

public class PoolSelectFloats : UIGameBehavier
{
    public PoolBlock OwnerPool;
    public UITexture UISpriteBG;
    public GameObject PrefabFloatsItem;
    private BetterList<GameObject> FloatsList;

    /// <summary>
    /// Not reset in Create, so a second Create would place new items further to the right.
    /// </summary>
    int count = 0;
    float width = 110;
    bool m_is_visible = true;

    protected override void Awake()
    {
        base.Awake();
        FloatsList = new BetterList<GameObject>();

    }

    public override void Create(GameBehaviour owner)
    {
        base.Create(owner);
       
        OwnerPool = owner as PoolBlock;

        int list_count = 1;
        // Centres the row: width 110 with 3 items starts at -110 and continues with 0 and 110; one
        // item sits at 0.
        float init_x = -width * list_count / 2 + width / 2;

        for (int i = 0; i < list_count; ++i)
        {
            GameObject new_go = Common.CreateObject(PrefabFloatsItem, this.gameObject);
            new_go.GetComponent<FloatsItem>().Create(this, i);

            float y_pos = 120;
            // Stagger only applies to multi-item rows: items whose index mod 3 is not 1 drop 35
            // below the rest.
            if (list_count > 1)
            {               
                if (count % 3 != 1)
                {
                    y_pos = 120 - 35;
                }
                   
            }

            new_go.transform.localPosition += new Vector3(init_x + width * count, y_pos, 0.0f);
            FloatsList.Add(new_go);
            count++;
        }
    }

    /// <summary>
    /// The texture is touched only when the requested state differs.
    /// </summary>
    public void SetBGVisible(bool is_visible)
    {
        if(m_is_visible != is_visible)
        {
            m_is_visible = is_visible;
            if(UISpriteBG != null)
            {
                UISpriteBG.enabled = m_is_visible;
            }
        }
    }

}
