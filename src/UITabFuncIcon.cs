/*
 * A single tab button. Create copies the menu entry, subscribes to the owning panel's
 * OnFuncSelected, sets the label and mirrors the sprite for right-side tabs. When the panel
 * announces a selection, each icon restyles itself: the matching one becomes larger, uses the "On"
 * sprite and plays the click sound, and the others take the unselected style.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class UITabFuncIcon: UIBuildingItem
{
	// 挂接参数
	public AudioClip AudioOnClick;
	public UINums UINumsIcon;
	public UILabel UILabelText;
	public UISprite UISpriteBG;
	public bool OnRight;
	public Color EnableColor = new Color(1, 1, 1, 1);
	public Color DisableColor = new Color(0.5f, 0.5f, 0.5f, 1);

	// public变量
	public bool Selected;
	public UITabPanelBase.FuncMenu MyFunc;

	// 临时变量
	protected UITabPanelBase m_owner_ui_tabs;
	private string m_sprite_name;

	protected override void Awake ()
	{
		base.Awake();

		if(UISpriteBG == null)
		{
			UISpriteBG = GetComponent<UISprite>();
        }

		if(UIBtnMsgClick == null)
		{
			UIBtnMsgClick = GetComponent<UIButton>();
        }
        
		if(UISpriteBG != null)
		{
			// The base sprite name is kept so the selected state can append "On" to it.
			m_sprite_name = UISpriteBG.spriteName;
		}
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy();
		if(m_owner_ui_tabs != null){
			m_owner_ui_tabs.OnFuncSelected -= OnFuncSelected;
		}
	}

	// 初始化完成后才可以调用的函数
	public virtual void Create(Building owner, UIBuilding owner_ui, UITabPanelBase.FuncMenu func)
	{
		base.Create(owner, owner_ui, func.ID);
		MyFunc = func;
		OnRight = MyFunc.OnRight;
		// owner_ui must be a UITabPanelBase; otherwise the next line fails on null. The
		// subscription is removed in OnDestroy.
		m_owner_ui_tabs = owner_ui as UITabPanelBase;
		m_owner_ui_tabs.OnFuncSelected += OnFuncSelected;
		UILabelText.text = func.Name;
		Flip();
	}
	
	public bool Flip()
	{
		if(OnRight && UISpriteBG != null)
		{
            // A negative x scale mirrors the background and label horizontally.
            UISpriteBG.transform.localScale = new Vector3(-1, 1, 1);
            UILabelText.transform.localScale = new Vector3(-1, 1, 1);
        }
		return OnRight;
	}

	protected void OnFuncSelected(UITabPanelBase.FuncMenu func)
	{
		if(func.ID == MyFunc.ID)
		{
			UpdateStatus(true);
			Common.PlaySound(AudioOnClick);
		}
		else
		{
			UpdateStatus(false);
		}
	}

	// 更新状态S
	public virtual void UpdateStatus(bool selected)
	{
		Selected = selected;
		if (selected) {

            //调整字体
            UILabelText.fontSize=40;
			UILabelText.MakePixelPerfect();
			UILabelText.color=EnableColor;
            //调整Lable位置
            UILabelText.transform.localPosition =new Vector3(-35f,-70f,0);

            // 更新背景图
            UILabelText.color = new Color(0.7f, 0f, 0f);
            UIBtnMsgClick.normalSprite = m_sprite_name + "On";
            UISpriteBG.width = 85;
            UISpriteBG.height = 140;
            // The selected tab's higher depth draws it above the others.
            UISpriteBG.depth = 3;
		}
		else
        {
			//调整字体
			UILabelText.fontSize=32;
			UILabelText.MakePixelPerfect();
			UILabelText.color=DisableColor;
            //调整Lable位置
            UILabelText.transform.localPosition = new Vector3(-32f, -65f, 0);

            // 更新背景图
            UILabelText.color = new Color(0.435f, 0.157f, 0f);
            UIBtnMsgClick.normalSprite = m_sprite_name;
            UISpriteBG.width = 70;
            UISpriteBG.height = 125;
            UISpriteBG.depth = -1;
        }
		//调整包围框
		BoxCollider bc = UISpriteBG.GetComponent<BoxCollider>();
		// Widening happens only below 100. A width of 80 becomes 130 and stays there, but 40
		// becomes 90 and then 140 on the next call.
		if(bc.size.x < 100f)
		{
			bc.size += new Vector3(50f, 0, 0);
		}
	}
}
