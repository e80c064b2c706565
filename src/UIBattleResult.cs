/*
 * Shows the end-of-battle result panel. Create is expected to run before Start: it records the
 * win, star count and rewards, spawns the win or lose mesh under ModelRoot, and collects the star
 * anchors, a button anchor and the mesh's Animation. It also clears reward objects and the effect
 * left over from an earlier call. Start plays Pull and begins WaitToShowReward, which lays out
 * reward icons after RewardDelay and then calls WaitToShowButton. Update waits for Pull to stop,
 * switches to Idle and, on a win, adds the effect and the stars.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class UIBattleResult : MonoBehaviour
{
    /// <summary>
    /// Phase of the result animation: None until Start runs, Start while Pull plays, and Idle once
    /// Update sees Pull stop.
    /// </summary>
    public enum AnimStep
    {
        None,
        Start,
        Idle
    }

    public delegate void DgtOnAnimationFinish();
    /// <summary>
    /// Raised from WaitToShowButton just before the continue button is shown.
    /// </summary>
    public DgtOnAnimationFinish OnAnimationFinish;

    AnimStep m_cur_animstep;

    public UILabel UILabelRewards;
    public UIButton UIBtnReplay;
    public UIButton UIBtnContinue;
    public GameObject ModelRoot;
    public GameObject PrefabMeshWin;
    public GameObject PrefabMeshLose;
    public List<GameObject> StarList; // Used to record doodads in Mesh that carry Star
    public EffectBase PrefabEffectWin;
    public GameObject PrefabPriceItem;
    public GameObject RewardRoot;
    public UILabel UILabelTips;

    /// <summary>
    /// Seconds Start waits before the reward icons appear.
    /// </summary>
    public float RewardDelay = 1f;

    GameObject m_cur_mesh_obj;
    Animation m_cur_animation;
    GameObject m_button_root;
    /// <summary>
    /// Renderers whose object name contains Xing, kept in GetComponentsInChildren order; star i is
    /// parented to entry i.
    /// </summary>
    BetterList<GameObject> m_star_root_list;
    BetterList<GameObject> m_anim_star_obj_list;
    int m_finish_index;//记录动画播放至第几个星星

    //搜集最终情况
    bool m_final_win;
    int m_final_stars;
    /// <summary>
    /// The list passed to Create, not a copy, so removing an entry in WaitToShowReward changes the
    /// caller's list too.
    /// </summary>
    List<StorageInst> m_reward_list;

    EffectBase m_cur_effect_obj;
    /// <summary>
    /// Local x of the first reward icon, chosen so the row is centred on zero.
    /// </summary>
    float m_start_pos_x;
    /// <summary>
    /// Reward icons made by WaitToShowReward; the next Create call destroys them.
    /// </summary>
    BetterList<GameObject> m_cur_reward_obj_list;

    private void Awake()
    {
        m_star_root_list = new BetterList<GameObject>();
        m_anim_star_obj_list = new BetterList<GameObject>();
        m_cur_reward_obj_list = new BetterList<GameObject>();

        // Stars start hidden and are shown only later, on a win in Update or through OnAnimFinish.
        for (int i = 0; i < StarList.Count; i++)
        {
            StarList[i].SetActive(false);
        }
        m_cur_animstep = AnimStep.None;

        if (RewardRoot != null)
        {
            RewardRoot.SetActive(false);
        }
        if (UIBtnContinue != null)
        {
            UIBtnContinue.gameObject.SetActive(false);
        }
        if (UILabelTips != null)
        {
            UILabelTips.text = string.Empty;
        }
    }

    /// <summary>
    /// 创建战斗结果面板
    /// </summary>
    /// <param name="win"></param>
    /// <param name="total_stars"></param>
    /// <param name="reward_list"></param>
    public void Create(bool win, int total_stars, List<StorageInst> reward_list)
    {
        m_final_win = win;
        m_final_stars = total_stars;
        m_reward_list = reward_list;

        m_finish_index = 0;

        // On a loss the continue button is shown at once, without waiting for the reward sequence.
        if (!m_final_win && UIBtnContinue != null)
        {
            UIBtnContinue.gameObject.SetActive(true);
        }

        //根据胜负生成不一样的模型
        if (ModelRoot != null)
        {
            if (win && PrefabMeshWin != null)
            {
                m_cur_mesh_obj = Common.CreateMeshObject(PrefabMeshWin, ModelRoot);
            }
            else if (!win && PrefabMeshLose != null)
            {
                m_cur_mesh_obj = Common.CreateMeshObject(PrefabMeshLose, ModelRoot);
            }

            if (m_cur_mesh_obj != null)
            {
                m_cur_mesh_obj.transform.localRotation = Quaternion.identity;

                MeshRenderer[] mesh_list = m_cur_mesh_obj.GetComponentsInChildren<MeshRenderer>();
                // Anchors are found by name substring; a renderer whose name contains both Xing
                // and MuBan counts only as a star anchor.
                foreach (var mesh in mesh_list)
                {
                    // 4E版本直接设置material
                    mesh.material.renderQueue = 3100;
                    
                    // 查找星星的root节点，用来播放动画
                    if (mesh.gameObject.name.Contains("Xing"))
                    {
                        m_star_root_list.Add(mesh.gameObject);
                    }
                    else if (mesh.gameObject.name.Contains("MuBan"))
                    {
                        m_button_root = mesh.gameObject;
                    }
                }

                //搜集动画
                m_cur_animation = m_cur_mesh_obj.GetComponentInChildren<Animation>();
            }
        }

        // 清理上一次战斗的奖励品
        for (int i = 0; i < m_cur_reward_obj_list.size; i++)
        {
            // This only matters when Create runs again on the same panel; on the first call the
            // list is empty.
            GameObject.Destroy(m_cur_reward_obj_list[i]);
        }
        m_cur_reward_obj_list.Clear();

        //销毁上一次生成的特效
        if (m_cur_effect_obj != null)
        {
            m_cur_effect_obj.RemoveEffect();
            m_cur_effect_obj = null;
        }
    }

    // Use this for initialization
    void Start()
    {
        // The None check keeps the start sequence from running more than once.
        if (m_cur_animstep == AnimStep.None)
        {
            m_cur_animstep = AnimStep.Start;
            //播放开始动画
            PlayAnimation("Pull");

            StartCoroutine(WaitToShowReward());
        }
    }

    IEnumerator WaitToShowReward()
    {
        yield return new WaitForSeconds(RewardDelay);

        // Without both the prefab and RewardRoot this coroutine does nothing, so OnAnimationFinish
        // is not raised from here.
        if (PrefabPriceItem != null && RewardRoot != null)
        {
            if (m_button_root != null)
            {
                // 设置单次战斗的胜利统计，挂在上面
                UILabelRewards.transform.parent = m_button_root.transform;
                // Parenting the rewards label to the button anchor makes it follow the animated
                // model.
                UILabelRewards.transform.localPosition = Vector3.zero;
            }

            // 创建奖励图标
            if (RewardRoot != null)
            {
                RewardRoot.SetActive(true);
            }

            // Each icon grows over 0.3 s and starts 0.3 s after the one before it.
            float item_delay = 0.3f;

            if (m_reward_list != null && m_reward_list.Count > 0)
            {
                // 得到经验后，弹出经验面板
                for (int i = 0; i < m_reward_list.Count; i++)
                {
                    StorageInst stor = m_reward_list[i];
                    // Only the first entry with ProductID 18 is taken out: its count fills the
                    // GetExp tip and it gets no icon. The break stops the scan straight after
                    // RemoveAt, so no index is skipped.
                    if (stor.ProductID == 18)
                    {
                        if (UILabelTips != null)
                        {
                            UILabelTips.text = string.Format(Localization.Get("GetExp"), stor.Count);
                        }
                        m_reward_list.RemoveAt(i);
                        break;
                    }
                }

                //创建奖励品
                float width = 170;
                // With 3 rewards and width 170, start x is -3*170/2 + 85 = -170, so the icons sit
                // at -170, 0 and 170.
                m_start_pos_x = -m_reward_list.Count * width / 2 + width / 2;

                for (int i = 0; i < m_reward_list.Count; i++)
                {
                    StorageInst stor = m_reward_list[i];

                    GameObject obj = Common.CreateObject(PrefabPriceItem, RewardRoot);
                    obj.GetComponent<UIPriceItem>().Create(LocalData.ProductType.Product, stor.ProductID, stor.Count, -1, false);
                    // The count of icons made so far equals i here, because Create cleared the
                    // list; the offset is added to the prefab's own local position.
                    obj.transform.localPosition += new Vector3(m_start_pos_x + m_cur_reward_obj_list.size * width, 0, 0);
                    obj.transform.localScale = Vector3.zero;

                    TweenScale ts = obj.AddComponent<TweenScale>();
                    ts.from = new Vector3(0, 0, 1);
                    ts.to = new Vector3(1, 1, 1);
                    // The icon at index 2 starts after 0.6 s and finishes at 0.9 s.
                    ts.delay = item_delay * m_cur_reward_obj_list.size;
                    ts.duration = item_delay;
                    ts.PlayForward();

                    m_cur_reward_obj_list.Add(obj);
                }

                // On a win the button waits until the last icon has finished growing; for example,
                // 3 icons means 3*0.3 = 0.9 s. A loss, or a list left empty after the removal
                // above, waits only 0.1 s.
                if (m_final_win && m_reward_list.Count > 0)
                {
                    StartCoroutine(WaitToShowButton(m_cur_reward_obj_list.size * item_delay));
                }
                else
                {
                    // 失败了不等
                    StartCoroutine(WaitToShowButton(0.1f));
                }
            }
            else
            {
                // This branch runs only when no reward list was given at all.
                if (UILabelTips != null)
                {
                    UILabelTips.text = Localization.Get("NotGetAnyReward");
                }

                StartCoroutine(WaitToShowButton(0.1f));
            }
        }
    }

    private void Update()
    {
        // Polled each frame: Pull counts as finished once the Animation stops playing. Without an
        // Animation the panel stays in Start and never reaches Idle.
        if (m_cur_animstep == AnimStep.Start && m_cur_animation != null && !m_cur_animation.isPlaying)
        {
            m_cur_animstep = AnimStep.Idle;
            PlayAnimation("Idle");

            if (m_final_win)
            {
                //播放特效
                if (PrefabEffectWin != null && m_cur_effect_obj == null)
                {
                    m_cur_effect_obj = EffectManager.Instance.CreateEffect(true, PrefabEffectWin.gameObject, this.gameObject);
                }

                //播放星星
                if (m_star_root_list != null && m_star_root_list.size > 0)
                {
                    // One star per earned star, starting from the first, with star i placed on
                    // anchor i.
                    for (int i = 0; i < m_final_stars; i++)
                    {
                        StarList[i].transform.parent = m_star_root_list[i].transform;
                        StarList[i].transform.localPosition = Vector3.zero;
                        StarList[i].SetActive(true);
                    }
                }
            }
        }
    }

    IEnumerator WaitToShowButton(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (OnAnimationFinish != null)
        {
            OnAnimationFinish();
        }

        if (UIBtnContinue != null)
        {
            UIBtnContinue.gameObject.SetActive(true);
        }
    }

    private void PlayAnimation(string anim_name)
    {
        // A missing Animation or clip is ignored, so meshes without Pull or Idle still work.
        if (m_cur_animation != null && m_cur_animation.GetClip(anim_name) != null)
        {
            m_cur_animation.Play(anim_name);
        }
    }

    //animation调用
    void OnAnimFinish()
    {
        // Each call from the animation event reveals the next StarList entry and hides the
        // matching animated star if one exists; once every entry has been revealed, further calls
        // do nothing.
        if (StarList.Count > m_finish_index)
        {
            if (m_finish_index < m_anim_star_obj_list.size)
            {
                m_anim_star_obj_list[m_finish_index].SetActive(false);
            }
            StarList[m_finish_index].SetActive(true);
            ++m_finish_index;
        }
    }

    // 继续按钮回调
    public void OnClickContinue()
    {
        // Destroy takes effect at the end of the frame, so the BattleManager call below still
        // runs.
        GameObject.Destroy(this.gameObject);

        // 回城，计算奖励
        BattleManager.Instance.OnCloseBattleResult();
    }
}
