/*
 * One rank-list row for a tribe. Creating it by ID stores the ID and fills name, grade, stars,
 * rank and icon from the tribe data known locally. It also hides the visit button for the player's
 * own tribe. Creating it with rank info then overwrites name, rank and stars with the ranking
 * values and records the board. A visit plays a fog animation, closes the board, and reloads the
 * tribe when the fog ends or when fetched data arrives after the fog.
 */
using UnityEngine;

public class UIRankTribeItem : MonoBehaviour {
    public UISprite UISpriteBG;
    public UILabel UILabelName;
    public UILabel UILabelGrade;
    public UILabel UILabelStar;
    public UILabel UILabelRank;
    public UISprite UISpriteIcon;
    public GameObject PrefabWarriorItem;
    public GameObject ItemRoot;
    public UIButton UIBtnVisit;

    private UIRankBoard m_rank_board;
    private int m_tribe_inst_id;

    private CroodsLibs.TribeInst MyTribeInst
    {
        get
        {
            // Resolved from the stored ID on each access, so it becomes non-null once the tribe's
            // data is known locally.
            return CroodsLibs.TribeInfo.Instance.GetTribeInst(m_tribe_inst_id);
        }
    }

    void Awake()
    {
        if(NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetTribeInstData += OnGetTribeInstData;
        }
    }

    void OnDestroy()
    {
        if(NetworkDispatcher.Instance != null)
        {
            NetworkDispatcher.Instance.OnGetTribeInstData -= OnGetTribeInstData;
        }
    }
    public void Create(UIGameBehavier owner_ui, CroodsLibs.TribeRankInfo info)
    {
        Create(owner_ui, info.TribeInstID);
        // Stored for OnClickVisit, which closes this board.
        m_rank_board = owner_ui as UIRankBoard;
        if (UILabelName != null)
        {
            UILabelName.text = info.Name;
            if(info.TribeInstID == AccountInfo.TribeInstID)
            {
                // The player's own tribe is marked in red.
                UILabelName.color = Color.red;
            }
        }
        if (UILabelRank != null)
        {
            UILabelRank.text = info.Rank.ToString();
        }

        if (UILabelStar != null)
        {
            UILabelStar.text = info.Star.ToString();
        }
    }

    public void Create(UIGameBehavier owner_ui, int tribe_inst_id)
    {
        m_tribe_inst_id = tribe_inst_id;

        // A tribe not yet known locally keeps the prefab's labels until rank info fills them.
        if(MyTribeInst != null)
        {
            UpdateInfo();
        }

        if (UIBtnVisit != null)
        {
            UIBtnVisit.gameObject.SetActive(m_tribe_inst_id != AccountInfo.TribeInstID);
        }
    }

    private void UpdateInfo()
    {
        if(UILabelName != null)
        {
            UILabelName.text = MyTribeInst.Name;
            if (MyTribeInst.ID == AccountInfo.TribeInstID)
            {
                UILabelName.color = Color.red;
            }
        }
        if(UILabelGrade != null)
        {
            UILabelGrade.text = MyTribeInst.Grade.ToString();
        }

        if(UILabelStar != null)
        {
            UILabelStar.text = MyTribeInst.Star.ToString();
        }

        if(UILabelRank != null)
        {
            UILabelRank.text = MyTribeInst.CurRankByStar.ToString();
        }

        if(UISpriteIcon != null  && MyTribeInst.MasterAvatarInst != null)
        {
            UISpriteIcon.spriteName = MyTribeInst.MasterAvatarInst.MyData.Icon;
        }
    }

    private UIFogBoard m_fog_board;
    private bool m_finish_fog = false;
    public void OnClickVisit()
    {
        // For a tribe not known locally, the tribe is requested and m_finish_fog is cleared so the
        // reply waits for the fog to finish.
        if(AccountInfo.WorkingOnNetwork && MyTribeInst == null)
        {
            m_finish_fog = false;
            NetworkDispatcher.Instance.SubmitGetTribeByID(m_tribe_inst_id);
        }
        m_fog_board = Common.Instance.ShowFogBoard(HomeManager.Instance.FogRoot, false);
        m_fog_board.AnimatedFillWindow();
        m_fog_board.OnBGFinished = OnGotoVisitTribe;

        m_rank_board.CloseUI();
    }

    private void OnGotoVisitTribe()
    {
        // Cleared so this callback fires only once per visit.
        m_fog_board.OnBGFinished = null;
        m_finish_fog = true;
        // If the data is still missing, the reload is left to OnGetTribeInstData, which checks
        // m_finish_fog.
        if (MyTribeInst != null)
        {
            HomeManager.Instance.ReloadTribe(m_tribe_inst_id, 0, true);
        }
    }

    private void OnGetTribeInstData(CroodsLibs.TribeInst tribe_inst)
    {
        // The reply must be for this row's tribe and the fog must have finished, so the reload
        // always follows the transition.
        if (tribe_inst.ID == m_tribe_inst_id && m_finish_fog)
        {
            HomeManager.Instance.ReloadTribe(m_tribe_inst_id, 0, true);
        }
    }
}
