/*
 * Singleton that creates avatars from instance data and pools them by instance ID. Dead avatars
 * flagged AddToManager go into the pool, and CreateAvatar reuses one when asked to, otherwise it
 * instantiates the prefab under AvatarRoot. Non-UI avatars then get the next sequence ID, a
 * default Y and start positions, and OnAvatarCreate fires. In battle, warrior Y values come from a
 * seed built from the task, hero and sequence ID. ClearAll destroys only the pooled avatars.
 */
using UnityEngine;
using System.Collections.Generic;
using CroodsLibs;
using static CroodsLibs.LocalData;

public class AvatarManager : MonoBehaviour 
{
    public delegate void DgtOnAvatarCreate(Avatar avatar);
    public static DgtOnAvatarCreate OnAvatarCreate;

    public static AvatarManager Instance;

    private Dictionary<int, BetterList<Avatar>> m_object_pool;
    private int m_equence_id;

    void Awake()
    {
        // Every instance subscribes, including a duplicate that destroys itself right after;
        // OnDestroy removes the handler.
        Avatar.OnAvatarDeath += OnAvatarDeath;

        if (Instance == null)
        {
            Instance = this;
            m_object_pool = new Dictionary<int, BetterList<Avatar>>();
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    private void OnDestroy()
    {
        Avatar.OnAvatarDeath -= OnAvatarDeath;
    }

    private void OnAvatarDeath(Avatar avatar)
    {
        if (avatar.AddToManager)
        {
            AddToPool(avatar);
        }
    }

    /// <summary>
    /// Keyed by the avatar's MyInst.ID, with the list created on first use; nothing stops the same
    /// avatar being added twice.
    /// </summary>
    public void AddToPool(Avatar avatar)
    {
        if (!m_object_pool.ContainsKey(avatar.MyInst.ID))
        {
            m_object_pool.Add(avatar.MyInst.ID, new BetterList<Avatar>());
        }

        m_object_pool[avatar.MyInst.ID].Add(avatar);
    }

    /// <summary>
    /// Pops the most recently pooled avatar for the ID, or returns null if none is pooled.
    /// </summary>
    public Avatar GetFromPool(int inst_id)
    {
        Avatar avatar = null;

        if (m_object_pool.ContainsKey(inst_id) && m_object_pool[inst_id].size > 0)
        {
            avatar = m_object_pool[inst_id].Pop();
        }

        return avatar;
    }

    public void SetSequenceID(int id)
    {
        m_equence_id = id;
    }

    /// <summary>
    /// Returns null when the instance, its proto data or the prefab name is missing, or when the
    /// prefab fails to load.
    /// </summary>
    public Avatar CreateAvatar(bool manager, int inst_id, Common.GameState mode, int team, bool has_ai, Vector3 start_pos, bool for_ui = false)
    {
        Avatar avatar = null;

        AvatarInst inst = AvatarInfo.Instance.GetAvatarInst(inst_id);
        if (inst == null)
        {
            return null;
        }

        if (!LocalDataManager.Instance.DataBank.AvatarDB.ContainsKey(inst.ProtoID))
        {
            Common.DebugLog(LogLevel.Test, "AvatarDB NOT Contains : " + inst.ProtoID.ToString() + ", TotalCount = " + LocalDataManager.Instance.DataBank.AvatarDB.Count.ToString());
            return null;
        }

        AvatarData data = LocalDataManager.Instance.DataBank.AvatarDB[inst.ProtoID];

        if (!string.IsNullOrEmpty(data.PrefabName))
        {
            if (manager)
            {
                avatar = GetFromPool(inst_id);
            }

            // A pooled avatar is only reset with the new team and AI flag, and keeps its earlier
            // AddToManager value.
            if (avatar != null)
            {
                avatar.ResetState(team, has_ai);
            }
            else
            {
                GameObject avatar_object = (GameObject)ResourceManager.Instance.Load(ResourceManager.ResourceType.Avatar, data.PrefabName);

                if (avatar_object != null)
                {
                    GameObject obj = Common.CreateObject(avatar_object, WorldManager.Instance.AvatarRoot);
                    avatar = obj.GetComponent<Avatar>();

                    if (avatar != null)
                    {
                        avatar.Create(inst_id, mode, team, has_ai, for_ui);
                        avatar.AddToManager = manager;
                    }
                }
                else
                {
                    Common.DebugLog(LogLevel.Error, "Error: Not Found Avatar Prefab! " + data.PrefabName);
                }
            }

            if (avatar != null && !for_ui)
            {
                // Pre-increment, so after SetSequenceID(10) the next avatar gets 11; UI avatars
                // use up no IDs.
                m_equence_id++;
                avatar.SetSequenceID(m_equence_id);

                avatar.DefaultY = WorldManager.Instance.MaxAvatarY / 2;

                if (avatar.MyAvatarType == AvatarType.Warrior)
                {
                    if (BattleManager.Instance != null)
                    {
                        //随机数固定，防止不停变化，导致服务器判断结果不一致
                        UnityEngine.Random.seed = BattleManager.Instance.TaskID * 100000 + BattleManager.Instance.HeroInst.ID * 100 + m_equence_id;
                    }

                    // E.g. TaskID 3, hero ID 7 and sequence 12 give seed 300712, so the same
                    // creation order gives the same Y values.
                    avatar.DefaultY = UnityEngine.Random.value * WorldManager.Instance.MaxAvatarY;

                    if (BattleManager.Instance != null)
                    {
                        // Outside battle the warrior's random DefaultY is kept, but start_pos.y is
                        // left as passed.
                        start_pos.y = avatar.DefaultY;
                    }
                }

                avatar.SetStartPosition(start_pos);
                avatar.SetPosition(start_pos);

                if (OnAvatarCreate != null)
                {
                    OnAvatarCreate(avatar);
                }
            }
        }

        return avatar;
    }

    /// <summary>
    /// Only pooled avatars are destroyed; avatars currently in use are untouched.
    /// </summary>
    public void ClearAll()
    {
        foreach (KeyValuePair<int, BetterList<Avatar>> kv in m_object_pool)
        {
            for (int i = 0; i < kv.Value.size; i++)
            {
                Destroy(kv.Value[i].gameObject);
            }
            kv.Value.Clear();
        }
        m_object_pool.Clear();
    }
}
