/*
 * Shows one skill's details from SkillDB and, when an avatar is given, decides whether that avatar
 * can study or forget the skill. Study needs the skill to be a root skill or its parent to be both
 * studied and in use; forgetting is offered only for an in-use skill that has a parent. Successful
 * changes are sent to the server when the account works online, and the panel then closes.
 */
using UnityEngine;
using static CroodsLibs.LocalData;
using CroodsLibs;

public class UISkillInfo :UIBuilding
{
    public UISprite UISpriteIcon;
    public UILabel UILabelTitle;
    public UILabel UILabelInfo;

    public UILabel UILabelActionChance;
    public UILabel UILabelMP;
    public UILabel UILabelCool;
    public UILabel UILabelTips;
    public UILabel UILabelSoul;
    
    public UIButton UIBtnClick;
    public UILabel UILabelBtnClick;


    public GameObject SoulRoot;

    [HideInInspector]
    public AvatarInst CurAvatarInst;
    [HideInInspector]
    public int SkillID;

    private SkillData m_skill_data;

    public void Create(AvatarInst avatar, int skill_id)
    {
        CurAvatarInst = avatar;
        SkillID = skill_id;

        // The handlers rely on SkillID and, for forgetting, on m_skill_data as set here.
        m_skill_data = LocalDataManager.Instance.DataBank.SkillDB[SkillID];

        if(UISpriteIcon!=null)
        {
            UISpriteIcon.spriteName = m_skill_data.Icon;
        }

        if (UILabelTitle != null)
        {
            UILabelTitle.text=m_skill_data.Name;
        }
        if (UILabelInfo != null)
        {
            UILabelInfo.text = m_skill_data.Info;
        }
        if (UILabelCool != null)
        {
            UILabelCool.text = Common.GetSecondsString( m_skill_data.CooldownTime);
        }
        if (UILabelMP != null)
        {
            UILabelMP.text = m_skill_data.Cost.ToString();
        }
        if (UILabelActionChance != null)
        {
            float tmpActionChance = m_skill_data.ActionChance;
            // Intel is added only when an avatar is given.
            if (CurAvatarInst != null)
                tmpActionChance += CurAvatarInst.GetAttribValueByType(AttribType.Intel) * CommonManager.Instance.IntelToSkillChance;
            // Example: a chance of 0.5 with Intel 2 and IntelToSkillChance 0.125 gives 0.75, shown
            // as 75%; the value is floored, never rounded up.
            UILabelActionChance.text = Mathf.FloorToInt( tmpActionChance*100).ToString()+"%";
        }
       if (UILabelSoul != null)
        {
            // The soul label is built from the skill's soul cost and the tribe's current soul.
            UILabelSoul.text = Common.GetNeedNumString(m_skill_data.Soul, AccountInfo.MyTribe.Soul);
        }

        if (CurAvatarInst != null)
        {
            // already studied
            if (CurAvatarInst.CheckSkillStudied(SkillID) == true)
            {
                // A studied skill hides the soul cost and the button; a studied skill that is not
                // in use gets no tip text.
                if (SoulRoot != null)
                {
                    SoulRoot.SetActive(false);
                }

                if (UIBtnClick != null)
                {
                    UIBtnClick.gameObject.SetActive(false);
                }

                // in use now?
                if (CurAvatarInst.CheckSkillInUse(SkillID) == true)
                {
                    if (UILabelTips != null)
                    {
                        UILabelTips.text = Localization.Get("InUse");
                    }

                    // add forget button if skill is not base skill
                    if (m_skill_data.ParentID > 0)
                    {
                        if (UIBtnClick != null)
                        {
                            UIBtnClick.gameObject.SetActive(true);
                            EventDelegate.Add(UIBtnClick.onClick, OnClickForget);
                            UILabelBtnClick.text = Localization.Get("Forget");
                        }
                    }
                }
            }
            else if (m_skill_data.ParentID == 0 || CurAvatarInst.CheckSkillStudied(m_skill_data.ParentID) == true)
            {

                // Reached for an unstudied skill that is a root or whose parent is studied; the
                // soul cost is shown, and the study action is added only if the parent is also in
                // use.
                if (SoulRoot != null)
                {
                    SoulRoot.SetActive(true);
                }

                // in use now?
                if (m_skill_data.ParentID == 0 || CurAvatarInst.CheckSkillInUse(m_skill_data.ParentID) == true)
                {
                    // player skill and all other skill which can studied should add "study" function
                    if (UIBtnClick != null)
                    {
                        EventDelegate.Add(UIBtnClick.onClick, OnClickStudy);
                        UILabelBtnClick.text = Localization.Get("Study");
                    }
                }
                else
                {
                    if (SoulRoot != null)
                    {
                        SoulRoot.SetActive(false);
                    }

                    if (UIBtnClick != null)
                    {
                        UIBtnClick.gameObject.SetActive(false);
                    }

                    if(UILabelTips!=null)
                    {
                        UILabelTips.text = Localization.Get("ParentSkillNotInUse");
                    }
                }
            }
            else
            {
                // An unstudied skill whose parent is not studied yet: the tip, button and soul
                // cost are all hidden.
                if (UILabelTips != null)
                {
                    UILabelTips.text = string.Empty;
                }

                if (UIBtnClick != null)
                {
                    UIBtnClick.gameObject.SetActive(false);
                }
                if (SoulRoot != null)
                {
                    SoulRoot.SetActive(false);
                }
            }
        }
    }

    void OnClickStudy()
    {
        if (CurAvatarInst != null)
        {
            // If StudySkill returns false, nothing is sent and the panel stays open.
            if (CurAvatarInst.StudySkill(SkillID, true) == true)
            {
                if (AccountInfo.WorkingOnNetwork == true)
                {
                    NetworkDispatcher.Instance.SubmitAvatarStudySkill(CurAvatarInst.ID, SkillID, true);
                }
                CloseUI();
            }
        }
    }

    void OnClickForget()
    {
        if (CurAvatarInst != null)
        {
            // Root skills are refused here as well; for other skills the panel closes whether or
            // not ForgetSkill succeeded, but only a success is sent to the server.
            if (m_skill_data.ParentID > 0)
            {
                if (CurAvatarInst.ForgetSkill(SkillID) == true)
                {
                    if (AccountInfo.WorkingOnNetwork == true)
                    {
                        NetworkDispatcher.Instance.SubmitAvatarForgetSkill(CurAvatarInst.ID, SkillID);
                    }
                }
                CloseUI();
            }
        }
    }

    void OnClickReset()
    {
        if (CurAvatarInst != null)
        {
            var child_data = LocalDataManager.Instance.DataBank.SkillDB[SkillID];
            // Walks up the parent chain, forgetting each skill that has a parent and stopping at
            // the root. Example: for C, whose parent is B, whose parent is root A, C and B are
            // forgotten and A is kept.
            while (child_data.ParentID > 0)
            {
                if (CurAvatarInst.ForgetSkill(child_data.ID) == true)
                {
                    if (AccountInfo.WorkingOnNetwork == true)
                    {
                        NetworkDispatcher.Instance.SubmitAvatarForgetSkill(CurAvatarInst.ID, child_data.ID);
                    }
                }
                child_data = LocalDataManager.Instance.DataBank.SkillDB[child_data.ParentID];
            }

          
            // The panel closes even when nothing was forgotten.
            CloseUI();
        }
    }
};
