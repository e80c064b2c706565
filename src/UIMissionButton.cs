/*
 * Whenever the mission manager reports an inserted mission, this replaces any shown item with a
 * fresh copy of the prefab under this object. The copy grows horizontally from zero width over 0.2
 * seconds and is destroyed when the tween finishes. m_cur_mission_obj ensures only one item exists
 * at a time.
 */
using UnityEngine;
using CroodsLibs;

public class UIMissionButton : MonoBehaviour {

    public GameObject PrefabMissionItem;

    GameObject m_cur_mission_obj;
	
    void Start()
    {
        MissionManager.OnMissionInsert += OnMissionInsert;
    }

    void OnDestroy()
    {
        MissionManager.OnMissionInsert -= OnMissionInsert;
    }

    void OnMissionInsert(MissionBase mission)
    {
        // Removes the previous item first, so a quick second insert never leaves two items on
        // screen.
        CloseMissionItem();

        if (PrefabMissionItem != null)
        {
            m_cur_mission_obj = Common.CreateObject(PrefabMissionItem, gameObject);
			
			TweenScale tween = m_cur_mission_obj.AddComponent<TweenScale>();
			tween.from = new Vector3(0, 1, 1);
			tween.to = new Vector3(1, 1, 1);
			tween.duration = 0.2f;
			tween.PlayForward();
			EventDelegate.Add(tween.onFinished, OnTweenFinish);
        }
    }
	
	void CloseMissionItem()
	{
		if (m_cur_mission_obj != null)
            {
                Destroy(m_cur_mission_obj);
                // Clearing the field lets a later call, such as the tween callback after a
                // replacement, skip the destroy.
                m_cur_mission_obj = null;
            }
	}
	
	void OnTweenFinish()
	{
		CloseMissionItem();
	}
}
