/*
 * Shakes the battle view by moving the world roots, not the camera. Awake collects the world
 * background, block and avatar roots. Start copies this object's TweenPosition settings onto each
 * root, offset by the root's own position, and plays them. When the first root's tween finishes,
 * this object destroys itself, and OnDestroy clears the battle shake flag and disables every tween
 * it started.
 */
using UnityEngine;

/// <summary>
/// Add this component to the camera if you want it to shake.
/// </summary>

[AddComponentMenu("Game/Effects/Camera Shake")]
public class CameraShake : MonoBehaviour
{
    [HideInInspector]
    public Camera MainCamera;

    TweenPosition m_tw_position;

    BetterList<TweenPosition> m_cam_tw_list;
    BetterList<GameObject> m_root_list;

    void Awake()
    {
        m_root_list = new BetterList<GameObject>();
        // Roots that are missing are skipped, so the list may hold 0 to 3 objects.
        GameObject world_bg = WorldManager.Instance.WorldBGRoot;
        if (world_bg)
        {
            m_root_list.Add(world_bg);
        }
        GameObject ground = WorldManager.Instance.BlockRoot;
        if (ground)
        {
            m_root_list.Add(ground);
        }
        GameObject avatar = WorldManager.Instance.AvatarRoot;
        if (avatar)
        {
            m_root_list.Add(avatar);
        }

        m_tw_position = GetComponent<TweenPosition>();
        m_cam_tw_list = new BetterList<TweenPosition>();
    }

	void Start ()
    {
        if (MainCamera == null)
        {
            MainCamera = WorldManager.Instance.MainCamera;
        }
        // Without a TweenPosition on this object nothing is shaken and the shake flag stays unset.
        if (m_tw_position != null)
        {
            BattleManager.Instance.CameraShake = true;
            m_tw_position.enabled = false;
            for (int i = 0; i < m_root_list.size; i++)
            {
                GameObject root  = m_root_list[i];
                TweenPosition tp = root.GetComponent<TweenPosition>();
                if (tp == null)
                {
                    tp = root.AddComponent<TweenPosition>();
                    tp.animationCurve = m_tw_position.animationCurve;
                    // The offsets are relative: a root at (10,5,0) with a tween from (0,0,0) to
                    // (0,2,0) moves from (10,5,0) to (10,7,0).
                    tp.from = m_tw_position.from + root.transform.localPosition;
                    tp.to = m_tw_position.to + root.transform.localPosition;
                    tp.duration = m_tw_position.duration;
                }
                else
                {
                    // A root that already has a tween is rewound and replayed with its earlier
                    // from, to and duration, not reconfigured.
                    tp.ResetToBeginning();
                }
                tp.PlayForward();
                m_cam_tw_list.Add(tp);
            }
            //只添加一个监听
            if (m_cam_tw_list.size > 0)
            {
                // All tweens share one duration when newly added, so the first one's finish stands
                // for all; with no roots, no listener is added and nothing here destroys the
                // object.
                EventDelegate.Add(m_cam_tw_list[0].onFinished, OnTwFinished);
            }
        }
	}

    void OnTwFinished()
    {
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Disabling the tweens stops any still running, and the flag is cleared even if Start
        // never set it.
        BattleManager.Instance.CameraShake = false;
        for (int i = 0; i < m_cam_tw_list.size; i++)
        {
            m_cam_tw_list[i].enabled = false;
        }
    }
}
