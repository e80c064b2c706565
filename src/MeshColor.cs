/*
 * Tints the materials of a set of mesh renderers in one of two ways: by fading toward colors
 * queued with ChangeColor, or by pulsing between two colors after StartFlash. Each frame, Update
 * advances whichever event m_cur_event names. The renderer set comes from UpdateMeshes or
 * InsertMeshes, and SetExcludePoints derives a name-filtered subset that SetColor can target
 * instead. ChangeShader remembers the original shader so that RevertShader and StopFlash can
 * restore it. Most operations return at once while Enable is false, and Enable starts false.
 */
using UnityEngine;

public class MeshColor : MonoBehaviour {
	public enum BlendMode
	{
		None,
		Gray,
		Plus,
	}

	public enum ColorEvent
	{
		None,
		Flash,
		FadeIn,
	}

	/// <summary>
	/// One queued fade: Update moves CurTime on and blends SourceColor toward TargetColor by
	/// CurTime / FadeInTime, so FadeInTime 2 at CurTime 0.5 is 25% of the way there. Excluded sends
	/// the color to the filtered subset.
	/// </summary>
	public class BlendColor
	{
		public Color TargetColor;
		public Color SourceColor;
		public float FadeInTime;
		public float Duration;	// <= 0 for unlimited
		public float CurTime;
		public bool  Removed;
		public bool  Excluded;
	}

#region MEMBER PROPERTY
	public UnityEngine.MeshRenderer[] CurMeshRenderers
	{
		get{ return m_cur_mesh_renders;}
	}

	public bool Enable
	{
		get { return m_is_enable; }
		set { m_is_enable = value; }
	}
#endregion


#region MEMBER VARIABLE
	private BlendMode			m_cur_blendmode = BlendMode.None;
	private UnityEngine.MeshRenderer[] 		m_cur_mesh_renders;
	/// <summary>
	/// Holds the renderers whose names match none of the SetExcludePoints strings; while this is
	/// null, SetColor with excludes true writes nothing.
	/// </summary>
	private UnityEngine.MeshRenderer[]		m_excluded_mesh_renders = null;
	private ColorEvent			m_cur_event = ColorEvent.None;
	private Color				m_cur_color = Color.white;
	private Color				m_tar_color;
	private Color				m_start_color;
	private float				m_flash_inteval;
	private float				m_duration;
	private float				m_cur_time = 0.0f;
	private float				m_cur_total_time = 0.0f;
	private float				m_half_inteval;
	private string[]			m_exclude_names = null;
	/// <summary>
	/// Set by the first ChangeShader call that finds a renderer and never replaced, so RevertShader
	/// restores that shader.
	/// </summary>
	private Shader 				m_org_shader = null;
	private bool				m_is_enable = false;
    
    private string				m_color_name = "_Color";

	private BetterList<BlendColor>	m_blend_color_list = new BetterList<BlendColor>();
#endregion


#region MONOBEHAVIOUR
	// Use this for initialization
	void Awake () {
		m_cur_mesh_renders = new MeshRenderer[0];
		m_cur_event = ColorEvent.None;
		m_cur_color = Color.white;
	}

    public void UpdateMeshes(MeshRenderer[] meshs)
    {
        m_cur_mesh_renders = meshs;
    }

    public void InsertMeshes(MeshRenderer[] meshs)
    {
        BetterList<MeshRenderer> new_mesh_list = new BetterList<UnityEngine.MeshRenderer>();

        // Existing renderers come first and the new ones follow; duplicates are kept, and the
        // filtered subset is not rebuilt.
        for (int i = 0; i < m_cur_mesh_renders.Length; ++i)
        {
            new_mesh_list.Add(m_cur_mesh_renders[i]);
        }

        for (int i = 0; i < meshs.Length; ++i)
        {
            new_mesh_list.Add(meshs[i]);
        }
        
        m_cur_mesh_renders = new_mesh_list.ToArray();
    }

	public void SetExcludePoints(string[] exclude_names)
	{
        if (m_cur_mesh_renders != null && m_cur_mesh_renders.Length > 0)
		{
			// 保存意见除name
			BetterList<MeshRenderer> new_mesh_list = new BetterList<UnityEngine.MeshRenderer>();
			for (int i = 0; i < m_cur_mesh_renders.Length; ++i)
			{
				MeshRenderer mesh = m_cur_mesh_renders[i];
				string mesh_name = mesh.name;
				bool str_found = false;
				for(int j=0;j<exclude_names.Length;++j)
				{
					// This is an ordinal substring test, so an entry Weapon also matches a
					// renderer named Weapon_L.
					if (mesh_name.Contains(exclude_names[j]))
					{
						str_found = true;
						break;
					}
				}

				if (!str_found)
				{
					new_mesh_list.Add(mesh);
				}
			}

			m_excluded_mesh_renders = new_mesh_list.ToArray();
			new_mesh_list.Clear();
			new_mesh_list = null;
		}
	}
#endregion

#region PUBLIC FUNC
	public void ResetColor()
	{
		ClearAll();
		
		// m_cur_color only changes in the flash branch of Update, so this checks the last flash
		// color; with the list cleared, a fade-in Update writes white and ends the event.
		if (!m_cur_color.Equals(Color.white))
		{
			SetColor(Color.white, false);
		}
	}

	public void ChangeColor(Color color, float fadein_time, float dur_time, bool excluded)
	{
		if (!Enable)
			return;
	
		// This also ends any flash, since Update runs only one branch per event.
		m_cur_event = ColorEvent.FadeIn;

		// 加入范列中
		BlendColor bc = new BlendColor();
		bc.TargetColor = color;
		bc.SourceColor = Color.white;
		bc.FadeInTime = fadein_time;
		bc.Duration = dur_time;
		bc.CurTime = 0;
		bc.Excluded = excluded;
		bc.Removed = false;

		m_blend_color_list.Add(bc);
	}

	private void SetColor( Color color, bool excludes )
	{
		if (!Enable)
			return;

		MeshRenderer[] target;
		if (excludes)
			target = m_excluded_mesh_renders;
		else
			target = m_cur_mesh_renders;

		if (target != null)
		{
			for (int i = 0; i < target.Length; ++i)
			{
				if (target[i] != null)
				{
					target[i].material.color = color;
					target[i].material.SetColor (m_color_name, color);
				}
			}
		}
	}
#endregion
#region BINDING FUNC
	/// <summary>
	/// Only turns flags on: Gray sets _IsGray to 1 and Plus sets _IsPlus to 1, None changes
	/// nothing, and no flag is set back to 0 here.
	/// </summary>
	private void SetBlendMode(BlendMode bmode)
	{
		if (!Enable)
			return;

		if (m_cur_mesh_renders != null)
		{
			m_cur_blendmode = bmode;
			foreach(MeshRenderer mr in m_cur_mesh_renders)
			{
				if (mr != null)
				{
					if (bmode == BlendMode.Gray)
					{
						mr.material.SetInt ("_IsGray", 1);
					}
					else if(bmode == BlendMode.Plus)
					{
						mr.material.SetInt("_IsPlus", 1);
					}
				}
			}
		}
	}

	public void StartFlash(BlendMode bmode, Color start_color, Color tar_color, float interval, float duration, bool plus_color = true)
	{
		if (!Enable)
			return;
		
		m_cur_blendmode = bmode;
		m_cur_event = ColorEvent.Flash;
		if (m_cur_blendmode == BlendMode.Plus)
		{
			m_color_name = "_PlusColor";
			ChangeShader(Common.Instance.MultiColorShader);
			SetBlendMode(bmode);
		}
		else
		{
			m_color_name = "_Color";
		}

		m_cur_time = 0.0f;
		m_cur_total_time = 0.0f;
		m_start_color = start_color;
		m_tar_color = tar_color;
		m_flash_inteval = interval;
		m_half_inteval = m_flash_inteval / 2.0f;
		m_duration = duration;
	}

	public void StopFlash()
	{
		if (!Enable)
			return;

		RevertShader();

		SetColor(Color.white, false);
		m_cur_event = ColorEvent.None;
	}

	// Update is called once per frame
	void Update () {
		if (!Enable)
			return;
		
		if (m_cur_event != ColorEvent.None)
		{
			float deltaTime = Time.deltaTime;
			m_cur_total_time += deltaTime;

			if (m_cur_event == ColorEvent.FadeIn)
			{
				Color mix_color = Color.white;
				bool excluded = false;
				int blend_num = 0;
				// Each live entry overwrites mix_color, so the last active entry in list order
				// sets the color, while Excluded on any active entry sends it to the filtered
				// subset.
				for (int i=0;i<m_blend_color_list.size;++i)
				{
					BlendColor bc = m_blend_color_list[i];
					if (bc.Removed)
						continue;
					bc.CurTime += deltaTime;
					float percent = 1.0f;
					if (bc.FadeInTime > 0.0f)
					{
						percent = bc.CurTime / bc.FadeInTime;
					}

					if (percent > 1.0f)
					{
						percent = 1.0f;
					}
					else if (percent < 0.0f)
					{
						percent = 0.0f;
					}
					mix_color = bc.SourceColor + ((bc.TargetColor - bc.SourceColor) * percent);
					excluded |= bc.Excluded;
					blend_num++;

					// An entry with Duration 0 or less stays until ClearAll; an expiring entry
					// still sets this frame's color, and --i keeps RemoveAt from skipping the
					// entry that shifts into slot i.
					if (bc.Duration > 0.0f && bc.CurTime >= bc.Duration)
					{
						bc.Removed = true;
						m_blend_color_list.RemoveAt(i);
						--i;
					}
				}

				if( blend_num > 0 )
				{
					SetColor(mix_color, excluded);
				}
				else
				{
					SetColor(Color.white, excluded);
					m_cur_event = ColorEvent.None;
				}
			}
			else if (m_cur_event == ColorEvent.Flash)
			{
				// A duration of 0 or less flashes until StopFlash is called; the total time
				// already includes this frame.
				if (m_duration > 0.0f && m_cur_total_time >= m_duration)
				{
					StopFlash();
					return;
				}

				m_cur_time += Time.deltaTime;
				//一个周期重新开始
				float percent = 0.0f;
				// Triangle pulse: with interval 1, time 0.25 gives 0.5, time 0.5 gives 1, time
				// 0.75 gives 0.5, and reaching 1 restarts at 0. An interval of 0 resets every
				// frame and keeps percent at 0.
				if (m_cur_time >= m_flash_inteval)
				{
					m_cur_time = 0.0f;
				}
				else if (m_cur_time >= m_half_inteval)
				{
					percent = 1.0f - (m_cur_time - m_half_inteval) / m_half_inteval;
				}
				else
				{
					percent = m_cur_time / m_half_inteval;
				}
				if (m_cur_blendmode == BlendMode.Plus)
				{
					// Plus mode scales the target up from black and ignores start_color.
					m_cur_color = m_tar_color * percent;
				}
				else
				{
					m_cur_color = (m_tar_color - m_start_color) * percent + m_start_color;
				}
				SetColor(m_cur_color, false);
			}
		}
	}
#endregion

	public void ClearAll()
	{
		m_blend_color_list.Clear();
	}

	public void ChangeShader(Shader shader)
	{
		if (!Enable)
			return;

		if (m_cur_mesh_renders != null)
		{
			for(int i=0;i<m_cur_mesh_renders.Length;++i)
			{
				MeshRenderer mr = m_cur_mesh_renders[i];
				if(mr!=null)
				{
					if (m_org_shader == null)
					{
						m_org_shader = mr.material.shader;
					}
					mr.material.shader = shader;
				}
			}
		}
	}

	public void RevertShader()
	{
		if (!Enable)
			return;

		if (m_org_shader != null)
		{
			for (int i = 0; i < m_cur_mesh_renders.Length; ++i)
			{
				UnityEngine.MeshRenderer mr = m_cur_mesh_renders[i];
				if (mr != null)
				{
					mr.material.shader = m_org_shader;
				}
			}
		}
	}

	public void SetGray(bool gray)
	{
		if (!Enable)
			return;

		int gray_int = gray ? 1 : 0;
		for (int i = 0; i < m_cur_mesh_renders.Length; ++i)
		{
			MeshRenderer mr = m_cur_mesh_renders[i];
			// Swaps in the multi-color shader only when needed, then writes 1 or 0, so unlike
			// SetBlendMode this can clear gray.
			if (Common.GetMaterial(mr.renderer).shader != Common.Instance.MultiColorShader)
			{
                Common.GetMaterial(mr.renderer).shader = Common.Instance.MultiColorShader;
			}

            Common.GetMaterial(mr.renderer).SetInt("_IsGray", gray_int);
		}
	}
}
