/*
 * Draws a fog overlay that covers the screen with a grid of fog blocks, and adds or removes fog
 * one grid spot at a time, either instantly or in a random animated order. Each grid cell keeps a
 * 4-bit mask of which of its four corner spots are clear, and a block exists only while its cell
 * is not fully clear. InitialBlocks, normally through Create, must run first to size the grid and
 * arrays. The animation methods scan the cells inside the tracked left/right/bottom/top indices,
 * then change two random spots each timer tick. When an animation finishes, or has nothing to do,
 * they raise the static fill or clear event and the instance background event.
 */
using UnityEngine;

#pragma warning disable 618

[ExecuteInEditMode]
public class UIFogBoard : MonoBehaviour
{
	public delegate void DgtOnFogFilled();
	public static DgtOnFogFilled OnFogFilled;
	public delegate void DgtOnFogCleared();
	public static DgtOnFogCleared OnFogCleared;
	public delegate void DgtOnBGFinished();
	public DgtOnBGFinished OnBGFinished;
	public GameObject TipsRoot;
	public TweenAlpha TweenAlphaTips;
	public TweenAlpha TweenAlphaBG;
	public UILabel UILabelTips;
	public GameObject PrefabFogBlock;
	public UIPanel UIPanelCover;
	public UITexture UITextureBG;

	/// <summary>
	/// Side of one fog block in UI units, and the spacing between grid positions.
	/// </summary>
	private int m_fog_size = 128;
	private UIFogBlock[,] m_fog_list;
	/// <summary>
	/// Per-cell corner mask: 0 is full fog and 15 is fully clear; a cell at 15 has no block.
	/// </summary>
	private int[,] m_fog_idx_list;
	/// <summary>
	/// 1 if a spot is cleared, 0 if fogged, so a spot's four mask bits are added or removed once
	/// only.
	/// </summary>
	private int[,] m_clear_spot_list;
	private bool m_initialized;

	private int block_x_count;
	private int block_y_count;
	private float m_screen_width;
	private float m_screen_height;
	private float m_tick_time = 0.01f;

	private int m_map_size_x;
	private int m_map_size_y;

	/// <summary>
	/// Bounds of the cells the animations and UpdateMapFogs scan; ClearFogByIndex widens them.
	/// </summary>
	private int m_index_top;
	private int m_index_bottom;
	private int m_index_left;
	private int m_index_right;

	/// <summary>
	/// Spots still waiting to change in the running animation; entries are removed as they are
	/// used.
	/// </summary>
	private BetterList<BlockPos> m_animated_pos_list = new BetterList<BlockPos>();

	private bool m_is_visible = true;

	public int FogSize { get { return m_fog_size; } }
	public int BlockCountX { get { return block_x_count; } }
	public int BlockCountY { get { return block_y_count; } }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		UIRoot root = FindObjectOfType<UIRoot>();
		// Converts physical screen pixels into UIRoot units, so the grid matches the UI's virtual
		// size.
		float adjustment = UIRoot.GetPixelSizeAdjustment(root.gameObject);
		
		m_screen_width = Screen.width * adjustment;
		m_screen_height = Screen.height * adjustment;
		if (UITextureBG != null)
		{
			UITextureBG.gameObject.SetActive(false);
		}
		if (TipsRoot != null)
		{
			TipsRoot.SetActive(false);
		}
		if (TweenAlphaTips != null)
		{
			TweenAlphaTips.enabled = false;
		}
		if (TweenAlphaBG != null)
		{
			TweenAlphaBG.enabled = false;
		}
	}

	public void InitialBlocks(int width, int height)
	{
		// Blocks from the previous grid are destroyed before the arrays are replaced.
		if( block_x_count > 0)
		{
			for( int i = 0; i < block_x_count+1; ++i)
				for( int j = 0; j < block_y_count+1; ++j)
					RemoveBlock(i, j);
		}

		m_map_size_x = width;
		m_map_size_y = height;

		// One extra column and row: a 1280-wide map gives ceil(1280/128)+1 = 11, so the arrays
		// hold 12 entries along x.
		block_x_count = Mathf.CeilToInt((float)m_map_size_x / (float)m_fog_size) + 1;
		block_y_count = Mathf.CeilToInt((float)m_map_size_y / (float)m_fog_size) + 1;

		m_fog_list = new UIFogBlock[block_x_count+1, block_y_count+1];
		m_fog_idx_list = new int[block_x_count+1, block_y_count+1];
		m_clear_spot_list = new int[block_x_count+1, block_y_count+1];

		for (int i = 0; i < block_x_count+1; ++i)
		{
			for(int j=0; j<block_y_count+1; ++j)
			{
				m_fog_idx_list[i, j] = 15;
				m_clear_spot_list[i, j] = 1;
			}
		}

		// The bounds start inverted and empty, so that clears can widen them; Create resets them
		// to the whole grid through InitialBorder.
		m_index_left = block_x_count;
		m_index_right = 0;
		m_index_top = 0;
		m_index_bottom = block_y_count;
	}

	public void Create(bool fill_window)
	{
		InitialBlocks(Mathf.CeilToInt(m_screen_width), Mathf.CeilToInt(m_screen_height));

		for (int i = 0; i < block_x_count+1; ++i)
		{
			for(int j = 0; j < block_y_count+1; ++j)
			{
				if( fill_window)
				{
					// Value 0 is full fog, and the spot is marked fogged to match.
					CreateFogBlock(i, j, 0);
					m_clear_spot_list[i, j] = 0;
				}
			}
		}

		InitialBorder();
	}

	public void ShowTips(bool show_tips)
	{
		if( TweenAlphaTips != null)
		{
			TweenAlphaTips.value = 1.0f;
		}
		if (UITextureBG != null)
		{
			UITextureBG.gameObject.SetActive(show_tips);
			if( show_tips)
			{
				UITextureBG.alpha = 1.0f;
				float adjustment = UIRoot.GetPixelSizeAdjustment(gameObject);

				UITextureBG.height = Mathf.CeilToInt(Screen.height * adjustment) + 2;
				// The width follows from the height at a fixed 1.775 ratio.
				UITextureBG.width = Mathf.CeilToInt(UITextureBG.height * 1.775f) + 2;
			}
		}
		if (show_tips)
		{
			if (TipsRoot != null)
			{
				TipsRoot.SetActive(true);
			}
			if (UILabelTips != null)
			{
				int i = NGUITools.RandomRange(0, 5);
				UILabelTips.text = Localization.Get("LoadingTips" + i);
            }
        }
		else
		{
			if (TweenAlphaTips != null)
			{
				// With tips hidden, the tips fade out through the tween rather than switching off
				// at once.
				TweenAlphaTips.PlayForward();
			}
        }
    }

	public void OnTipsTweenFinish()
	{
		if (TipsRoot != null)
		{
			TipsRoot.SetActive(false);
		}
    }

	public void InitialBorder()
	{
		m_index_left = 0;
		m_index_right = block_x_count;
		m_index_top = block_y_count;
		m_index_bottom = 0;
	}

	public void AnimatedFillWindow()
	{
		// CancelInvoke stops every pending Invoke on this component, including a running clear
		// animation or a scheduled WaitToFadeBG.
		CancelInvoke();
		m_animated_pos_list.Clear();
		// The upper bounds are exclusive here, but inclusive in UpdateMapFogs.
		for(int i=m_index_left; i<m_index_right; ++i)
		{
			for(int j=m_index_bottom; j<m_index_top; ++j)
			{
				if( m_fog_idx_list[i, j] != 0)
				{
					BlockPos new_pos = new BlockPos();
					new_pos.x = i;
					new_pos.y = j;
					m_animated_pos_list.Add(new_pos);
				}
			}
		}

		if( m_animated_pos_list.size > 0)
		{
			InvokeRepeating("OnAnimatedFillWindow", 0, m_tick_time);
		}
		else
		{
			if (OnFogFilled != null)
			{
				OnFogFilled();
			}
			if (OnBGFinished != null)
			{
				OnBGFinished();
			}
		}
	}

	void OnAnimatedFillWindow()
	{
		// Two spots change per tick, so 100 queued spots take 50 ticks at the nominal 0.01 s
		// interval.
		for(int i=0; i<2; ++i)
		{
			int rand_idx = UnityEngine.Random.Range(0, m_animated_pos_list.size);
			BlockPos new_pos = m_animated_pos_list[rand_idx];

			AddFogByIndex(new_pos.x, new_pos.y);

			m_animated_pos_list.RemoveAt(rand_idx);
			if( m_animated_pos_list.size == 0)
			{
				CancelInvoke();
				if (OnFogFilled != null)
				{
					OnFogFilled();
				}
				if (OnBGFinished != null)
				{
					OnBGFinished();
				}
				break;
			}
		}
	}

	public void AnimatedClearWindowByList(int[,] fog_list)
	{
		CancelInvoke();
		m_animated_pos_list.Clear();
		for(int i=m_index_left; i<m_index_right; ++i)
		{
			for(int j=m_index_bottom; j<m_index_top; ++j)
			{
				// A value of 1 queues the spot. The supplied array must cover the current index
				// bounds.
				if( fog_list[i, j] == 1)
				{
					BlockPos new_pos = new BlockPos();
					new_pos.x = i;
					new_pos.y = j;
					m_animated_pos_list.Add(new_pos);
				}
			}
		}

		if (m_animated_pos_list.size > 0)
		{
			// The background fade starts 0.1 s in, and clearing begins at 0.5 s.
			Invoke("WaitToFadeBG", 0.1f);
			InvokeRepeating("OnAnimatedClearWindow", 0.5f, m_tick_time);
		}
		else
		{
			if (OnFogCleared != null)
			{
				OnFogCleared();
			}
			if (OnBGFinished != null)
			{
				OnBGFinished();
			}
		}
	}

	public void AnimatedClearWindow()
	{
		CancelInvoke();
		m_animated_pos_list.Clear();
		for(int i=m_index_left; i<m_index_right; ++i)
		{
			for(int j=m_index_bottom; j<m_index_top; ++j)
			{
				// Queues every cell in range that still has some fog.
				if( m_fog_idx_list[i, j] != 15)
				{
					BlockPos new_pos = new BlockPos();
					new_pos.x = i;
					new_pos.y = j;
					m_animated_pos_list.Add(new_pos);
				}
			}
		}

		if (m_animated_pos_list.size > 0)
		{
			Invoke("WaitToFadeBG", 0.1f);
			InvokeRepeating("OnAnimatedClearWindow", 0.5f, m_tick_time);
		}
		else
		{
			if (OnFogCleared != null)
			{
				OnFogCleared();
			}
			if (OnBGFinished != null)
			{
				OnBGFinished();
			}
		}
	}

	void WaitToFadeBG()
	{
		if (TweenAlphaBG != null)
		{
			TweenAlphaBG.ResetToBeginning();
			TweenAlphaBG.PlayForward();
		}
	}

	void OnAnimatedClearWindow()
	{
		for (int i = 0; i < 2; ++i)
		{
			int rand_idx = UnityEngine.Random.Range(0, m_animated_pos_list.size);
			BlockPos new_pos = m_animated_pos_list[rand_idx];

			ClearFogByIndex(new_pos.x, new_pos.y);

			m_animated_pos_list.RemoveAt(rand_idx);

			if (m_animated_pos_list.size == 0)
			{
				CancelInvoke();
				if (OnFogCleared != null)
				{
					OnFogCleared();
				}
				if (OnBGFinished != null)
				{
					OnBGFinished();
				}
				break;
			}
			else if( m_animated_pos_list.size < 10)
			{
				ShowTips(false);
			}
		}
	}

	UIFogBlock CreateFogBlock(int idx_x, int idx_y, int value)
	{
		UIFogBlock block = null;
		if (PrefabFogBlock != null)
		{
			block = Common.CreateObject(PrefabFogBlock, gameObject).GetComponent<UIFogBlock>();
			block.Create(idx_x, idx_y, value);
			// Each block is one unit larger than the grid step, so neighbouring sprites overlap.
			block.UISpriteFog.width = m_fog_size + 1;
			block.UISpriteFog.height = m_fog_size + 1;

			// The halving is integer division, so with width 1280, index 0 sits at -640 and index
			// 10 at 640.
			float pos_x = -m_map_size_x / 2 + m_fog_size * idx_x;
			float pos_y = -m_map_size_y / 2 + m_fog_size * idx_y;
			block.transform.localPosition = new Vector3(pos_x, pos_y, 0);

			m_fog_list[idx_x, idx_y] = block;

			// A block in the extra last row or column stays hidden, and its mask keeps its current
			// value.
			if (idx_x == block_x_count || idx_y == block_y_count)
			{
				block.SetVisible(false);
			}
			else
			{
				m_fog_idx_list[idx_x, idx_y] = value;
			}
		}
		return block;
	}

	void RemoveBlock(int idx_x, int idx_y)
	{
		if( m_fog_list[idx_x, idx_y] != null)
		{
			m_fog_list[idx_x, idx_y].RemoveBlock();
		}
		m_fog_list[idx_x, idx_y] = null;
		// A removed cell returns to fully clear with its spot marked cleared.
		m_fog_idx_list[idx_x, idx_y] = 15;
		m_clear_spot_list[idx_x, idx_y] = 1;
	}

	public void SetVisible(bool visible)
	{
		if (m_is_visible != visible)
		{
			m_is_visible = visible;
			gameObject.SetActive(m_is_visible);
		}
	}

	public BlockPos GetBlockPosByPosition(Vector2 pos)
	{
		BlockPos block_pos = new BlockPos();
		// A map position becomes a spot index; with width 1280, x = 0 gives floor(640/128) = 5.
		// Only negative results are clamped.
		block_pos.x = Mathf.FloorToInt((m_map_size_x / 2 + pos.x) / m_fog_size);
		if (block_pos.x < 0)
		{
			block_pos.x = 0;
		}

		block_pos.y = Mathf.FloorToInt((m_map_size_y / 2 + pos.y) / m_fog_size);
		if (block_pos.y < 0)
		{
			block_pos.y = 0;
		}

		return block_pos;
	}

	public void ClearFogByPosition(Vector2 pos)
	{
		BlockPos block_pos = GetBlockPosByPosition(pos);

		ClearFogByIndex(block_pos.x, block_pos.y);
		// Also clears the four orthogonal neighbours that lie within [0, count).
		if (block_pos.x - 1 >= 0)
		{
			ClearFogByIndex(block_pos.x - 1, block_pos.y);
		}
		if (block_pos.y - 1 >= 0)
		{
			ClearFogByIndex(block_pos.x, block_pos.y - 1);
		}
		if (block_pos.x + 1 < block_x_count)
		{
			ClearFogByIndex(block_pos.x + 1, block_pos.y);
		}
		if (block_pos.y + 1 < block_y_count)
		{
			ClearFogByIndex(block_pos.x, block_pos.y + 1);
		}
	}

	void AddFogByIndex(int idx_x, int idx_y)
	{
		// Acts only on a cleared spot, so calling it twice on the same spot changes nothing.
		if (m_clear_spot_list[idx_x, idx_y] == 1)
		{
			try
			{
				m_clear_spot_list[idx_x, idx_y] = 0;
				// The spot is corner bit 1 of its own cell, bit 2 of the cell to its right, bit 4
				// of the cell above and bit 8 of the cell diagonally up-right.
				if (m_fog_idx_list[idx_x, idx_y] > 0)
				{
					m_fog_idx_list[idx_x, idx_y] -= 1;
				}
				if (m_fog_idx_list[idx_x + 1, idx_y] > 0)
				{
					m_fog_idx_list[idx_x + 1, idx_y] -= 2;
				}
				if (m_fog_idx_list[idx_x, idx_y + 1] > 0)
				{
					m_fog_idx_list[idx_x, idx_y + 1] -= 4;
				}
				if (m_fog_idx_list[idx_x + 1, idx_y + 1] > 0)
				{
					m_fog_idx_list[idx_x + 1, idx_y + 1] -= 8;
				}
				UpdateFogRect(idx_x, idx_y);
			}
			catch (System.Exception)
			{
				Common.DebugLog(LogLevel.Log, "AddFogByIndex Error: idx_x = " + idx_x + ", idx_y = " + idx_y);
			}
		}
	}

	void ClearFogByIndex(int idx_x, int idx_y)
	{
		if (m_clear_spot_list[idx_x, idx_y] == 0)
		{
			m_clear_spot_list[idx_x, idx_y] = 1;

			if( idx_x > m_index_right)
			{
				m_index_right = idx_x;
			}
			if( idx_x < m_index_left)
			{
				m_index_left = idx_x;
			}
			if( idx_y > m_index_top)
			{
				m_index_top = idx_y;
			}
			if( idx_y < m_index_bottom)
			{
				m_index_bottom = idx_y;
			}

			// A spot on row or column 0 makes its own cell fully clear at once, instead of adding
			// bit 1.
			if (idx_x == 0 || idx_y == 0)
			{
				m_fog_idx_list[idx_x, idx_y] = 15;
			}
			else if(m_fog_idx_list[idx_x, idx_y] < 15)
			{
				m_fog_idx_list[idx_x, idx_y] += 1;
			}

			// Adds the matching corner bit to the three neighbour cells. For example, once all
			// four spots around a cell are cleared, its mask goes 0→1→3→7→15 and the block is
			// removed.
			if (m_fog_idx_list[idx_x + 1, idx_y] < 15)
			{
				m_fog_idx_list[idx_x + 1, idx_y] += 2;
			}
			if (m_fog_idx_list[idx_x + 1, idx_y + 1] < 15)
			{
				m_fog_idx_list[idx_x + 1, idx_y + 1] += 8;
			}
			if (m_fog_idx_list[idx_x, idx_y + 1] < 15)
			{
				m_fog_idx_list[idx_x, idx_y + 1] += 4;
			}

			UpdateFogRect(idx_x, idx_y);
		}
	}

	void UpdateFogRect(int idx_x, int idx_y)
	{
		UpdateFogBlockByIndex(idx_x, idx_y, m_fog_idx_list[idx_x, idx_y]);
		UpdateFogBlockByIndex(idx_x + 1, idx_y, m_fog_idx_list[idx_x + 1, idx_y]);
		UpdateFogBlockByIndex(idx_x + 1, idx_y + 1, m_fog_idx_list[idx_x + 1, idx_y + 1]);
		UpdateFogBlockByIndex(idx_x, idx_y + 1, m_fog_idx_list[idx_x, idx_y + 1]);
	}

	void UpdateFogBlockByIndex(int idx_x, int idx_y, int value)
	{
		UIFogBlock block = m_fog_list[idx_x, idx_y];
		// A cell that reaches 15 loses its block; other values update the block's sprite, or
		// create a block if none exists.
		if (block != null && block.CurValue != value)
		{
			if( value == 15)
			{
				RemoveBlock(idx_x, idx_y);
			}
			else
			{
				block.SetValue(value);
			}
		}
		else if (block == null && value != 15)
		{
			block = CreateFogBlock(idx_x, idx_y, value);
		}
	}

	public void UpdateMapFogs(int[,] fog_clear_list, int idx_left, int idx_right, int idx_top, int idx_bottom)
	{
		Common.DebugLog(LogLevel.Log, "Start UpdateMapFogs");
		SetBorderIndex(idx_left, idx_right, idx_top, idx_bottom);

		// Spots marked 0 in the given array get fog; the loop bounds are inclusive at the right
		// and top.
		for (int i = m_index_left; i < m_index_right + 1; ++i)
		{
			for(int j = m_index_bottom; j < m_index_top + 1; ++j)
			{
				if( fog_clear_list[i, j] == 0)
				{
					AddFogByIndex(i, j);
				}
			}
		}
		Common.DebugLog(LogLevel.Log, "Finish UpdateMapFogs");
	}

	public void SetBorderIndex(int idx_left, int idx_right, int idx_top, int idx_bottom)
	{
		// Clamps the bounds into [0, BlockCountX] and [0, BlockCountY] before storing them.
		if (idx_left < 0)
		{
			idx_left = 0;
		}
		if (idx_bottom < 0)
		{
			idx_bottom = 0;
		}
		if (idx_right > BlockCountX)
		{
			idx_right = BlockCountX;
		}
		if (idx_top > BlockCountY)
		{
			idx_top = BlockCountY;
		}

		m_index_left = idx_left;
		m_index_right = idx_right;
		m_index_top = idx_top;
		m_index_bottom = idx_bottom;
	}
}
