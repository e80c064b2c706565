/*
 * Panel for a production building that lists its workers as a row of slots: one item per current
 * worker, empty slots up to the building's queue count, and a button to buy another queue slot
 * when that costs diamonds. Static building and drag events are subscribed in Start and removed in
 * OnDestroy. Dragging any avatar or closing the panel also closes an open avatar selector. Refresh
 * goes through UpdateStatus, which does nothing while the panel object is inactive.
 */
using UnityEngine;
using CroodsLibs;

public class UIProduction : UIBuilding
{
    public UILabel UILabelName;
    public UILabel UILabelTitle;
    public UILabel UILabelWorker;
    public UILabel UILabelWorkTime;
    public UISprite UISpriteIcon;
    public GameObject WorkerRoot;
    public GameObject WorkerItem;
    public GameObject NullSlot;
    public GameObject BtnQueueAddNum;
    public UIButtonBase UIBtnRemoveWorker;
    public GameObject PrefabAvatarSeleSelector;
    public GameObject PrefabRenderTarget;

    GameObject m_cur_worker_obj= null;
    private UIAvatarSelector m_cur_ui_avatar_list = null;
    private Avatar m_cur_worker = null;
    private BetterList<Avatar> m_cur_worker_list = new BetterList<Avatar>();
    private BetterList<GameObject> m_worker_obj_list = new BetterList<GameObject>();

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Must mirror the subscriptions in Start; the events are static, so a handler left behind
        // would still be called after this panel is destroyed.
        Building.OnRemoveWorker -= OnRemoveWorker;
        UIAvatarDragItem.OnAvatarDragTrigger -= OnAvatarDragTrigger;
    }

    protected override void Start()
    {
        base.Start();

        Building.OnRemoveWorker += OnRemoveWorker;
        UIAvatarDragItem.OnAvatarDragTrigger += OnAvatarDragTrigger;

        // When the owner has no production data, the handlers stay subscribed but the name label
        // is left as it is.
        if (OwnerBuildingProduct == null)
            return;

        // set text
        if (UILabelName != null)
        {
            UILabelName.text = OwnerBuilding.MyData.Name;
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        UpdateStatus();
    }

    void UpdateStatus()
    {
        if(gameObject.activeSelf == false)
        {
            return;
        }
    }

    void CloseWorkerInfo()
    {
        WorkerRoot.SetActive(false);
    }

    void ShowWorkerInfo()
    {
        WorkerRoot.SetActive(true);

        for(int i = 0; i < m_worker_obj_list.size; ++i)
        {
            // DestroyImmediate removes the old items at once, so they are gone before the new row
            // is built under the same root.
            DestroyImmediate(m_worker_obj_list[i]);
        }
        m_worker_obj_list.Clear();

        float interval = 150;
        for (int i = 0; i < m_cur_worker_list.size; ++i)
        {
            GameObject obj = Common.CreateObject(WorkerItem, WorkerRoot);
            UIProductWorker item = obj.GetComponent<UIProductWorker>();
            item.Create(m_cur_worker_list[i], gameObject);

            obj.gameObject.transform.localPosition = new Vector3(interval * i, 0, 0);

            m_worker_obj_list.Add(obj);
        }

        // Example: QueueNum 3 with one worker puts the worker at x 0, empty slots at 150 and 300,
        // and the buy button at 450.
        for (int i = 0; i < OwnerBuilding.QueueNum-m_cur_worker_list.size; ++i)
        {
            GameObject obj = Common.CreateObject(NullSlot, WorkerRoot);
            obj.gameObject.transform.localPosition = new Vector3(interval * ( i + m_cur_worker_list.size) , 0, 0);

            m_worker_obj_list.Add(obj);
        }


        if (OwnerBuilding.GetNewQueueNumDiamonds()>0 && BtnQueueAddNum!=null)
        {
            GameObject obj = Common.CreateObject(BtnQueueAddNum, WorkerRoot);
            obj.gameObject.transform.localPosition = new Vector3(interval * (OwnerBuilding.QueueNum), 0, 0);
            // The button calls this method by name on this object, so the string must match
            // OnClickAddQueueNum below.
            obj.GetComponent<UIProductQueueAdd>().Create(gameObject,
                "OnClickAddQueueNum", OwnerBuilding.GetNewQueueNumDiamonds() );

            m_worker_obj_list.Add(obj);
        }
    }

    private void OnClickAddQueueNum(GameObject obj)
    {
        OwnerBuilding.BuyQueueNum();

        UpdateStatus();
    }

    public void OnClickTick(Avatar theManMustLeave)
    {
        StopWorking(theManMustLeave);
    }

    void ShowSelector()
    {
    }

    void CloseSelector()
    {
        if(m_cur_ui_avatar_list != null)
        {
            m_cur_ui_avatar_list.CloseUI();
            m_cur_ui_avatar_list = null;
        }
    }

    void OnClickSelectWorker()
    {
        ShowSelector();
    }

    void StopWorking(Avatar avatar)
    {
    }

    void OnSetWorker(Building building, Avatar worker)
    {
        if (building == OwnerBuilding)
        {
            CloseUI();
        }
    }

    void OnRemoveWorker(Building building, Avatar worker)
    {
        // Only events about this panel's own building trigger a refresh.
        if (building == OwnerBuilding)
        {
            UpdateStatus();
        }
    }

    void OnAvatarDragTrigger(Avatar avatar)
    {
        CloseUI();
    }

    public override void CloseUI()
    {
        CloseSelector();
        base.CloseUI();
    }
};
