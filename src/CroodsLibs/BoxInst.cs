/*
 * Models a tribe-owned box, bound to a target, that holds parallel arrays of product IDs and
 * counts. Products pairs the arrays, Rewards converts them by box type, and GetRewards credits the
 * owning tribe and removes the box through BoxInfo. Setters and reward regeneration raise the
 * static OnBoxInstUpdate callback, and the two tribe-picking methods bind the box to a tribe and
 * rebuild its products from that tribe.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CroodsLibs
{
	public class BoxInst : BaseInst
	{
		public delegate void DgtOnBoxInstUpdate( BoxInst inst);
		public static DgtOnBoxInstUpdate OnBoxInstUpdate;

		public int BindTargetTypeValue;
		public BoxType MyType {get{return (BoxType)Type;} set{Type = (int)value;}}
		public BindTargetType MyBindType {get{return (BindTargetType)BindTargetTypeValue;} set{BindTargetTypeValue = (int)value;}}
		public int BindTargetID;
		public int Position;
		public int DialogID;

		public int[] ProductIDs;
		public int[] ProductNums;

		public int TaskID;

		//将创建时间存储为浮点
		public double CreateTimeOA;
		public DateTime CreateTime{get{return DateTime.FromOADate( CreateTimeOA);}}

		private bool m_achieved;
		public bool Achieved{get{ return m_achieved; } set{m_achieved = value;}}

		public List<StorageInst> Products
		{
			get
			{
				List<StorageInst> ret = new List<StorageInst>();

				if( ProductIDs != null && ProductNums != null)
				{
					// Pairs entries by index and drops IDs that have no matching count, so 3 IDs
					// with 2 counts give 2 items; a new list is built on each read.
					for( int i = 0; i < ProductIDs.Length; ++i)
					{
						if( ProductNums.Length > i)
						{
							ret.Add( new StorageInst( ProductIDs[i], ProductNums[i]));
						}
					}
				}

				return ret;
			}
		}

		public List<StorageInst> Rewards
		{
			get
			{
				// Stays null when the data bank or its product table is missing.
				List<StorageInst> ret = null;

				if( LocalDataManager.Instance.DataBank != null && LocalDataManager.Instance.DataBank.ProductDB != null)
				{
					// Trade boxes pay one item of ID 4 whose count is the sum of each product's
					// Money times its count: products (7, 2) and (8, 3) with Money 10 and 5 give
					// 35.
					if( MyType == BoxType.Trade)
					{
						ret = new List<StorageInst>();
						if( Products != null)
						{
							int sum_money = 0;
							for( int i = 0; i < Products.Count; ++i)
							{
								var prd = Products[i];
								
								var pd = LocalDataManager.Instance.DataBank.ProductDB[prd.ProductID];
								sum_money += pd.Money * prd.Count;
							}
							
							ret.Add( new StorageInst( 4, sum_money));
						}
					}
					else if( MyType == BoxType.Pirate)
					{
						// The result stays null when the bound tribe ID is not in TribeDB.
						if( LocalDataManager.Instance.DataBank.TribeDB.ContainsKey( BindTargetID))
						{
							ret = new List<StorageInst>();
							var td = LocalDataManager.Instance.DataBank.TribeDB[BindTargetID];
							ret.Add( new StorageInst( 4, td.Money));
						}
					}
					else
					{
						ret = Products;
					}
				}

				return ret;
			}
		}

		/// <summary>
		/// 执行领取产物之后的效果
		/// </summary>
		public Dictionary<int, int> GetRewards()
		{
			Dictionary<int, int> ret = new Dictionary<int, int>();

			if( MyType == BoxType.Pirate ||
				MyType == BoxType.Trade ||
				MyType == BoxType.Treature)
			{
				// Rewards is recomputed on each access here, and its product IDs must be distinct
				// because Dictionary.Add throws on a repeated key.
				if( Rewards != null)
				{
					for( int i = 0; i < Rewards.Count; ++i)
					{
						ret.Add( Rewards[i].ProductID, Rewards[i].Count);
					}
					
					MyTribeInst.AddStorage( Rewards);
				}
			}

			// Runs for every box type, including those that pay nothing.
			BoxInfo.Instance.RemoveBoxInst( ID);

			return ret;
		}

		public bool SubmitProducts( bool use_res)
		{
			bool ret = false;
		
			// With use_res false the check passes without spending storage; otherwise the result
			// is what UseStorage reports.
			if( !use_res || MyTribeInst.UseStorage( Products) )
			{
				ret = true;
			}
			
			return ret;
		}

		/// <summary>
		/// 改变绑定目标
		/// </summary>
		public bool ChangeBindTarget( BindTargetType btype, int target_id)
		{
			bool ret = false;

			// Returns false and raises no update when both the bind type and the target are
			// unchanged.
			if( MyBindType != btype || BindTargetID != target_id)
			{
				MyBindType 		= btype;
				BindTargetID 	= target_id;
			
				ret 			= true;

				if( OnBoxInstUpdate != null)
				{
					OnBoxInstUpdate( this);
				}
			}

			return ret;
		}

		public bool SetRootPosition( int position)
		{
			bool ret = false;
		
			Position = position;
			
			ret = true;

			if( OnBoxInstUpdate != null)
			{
				OnBoxInstUpdate( this);
			}
			
			return ret;
		}

		public bool SetDialogID( int dialog_id)
		{
			bool ret = true;
		
			DialogID 		= dialog_id;
			
			if( OnBoxInstUpdate != null)
			{
				OnBoxInstUpdate( this);
			}
			
			return ret;
		}

		private void GenerateRewardsByTribe( TribeInst tribe_inst)
		{
			List<int> pids 	= new List<int>();
			List<int> pncts = new List<int>();
			
			int money = 0;
			
			// A positive MaxMoney gives 58 percent, truncated, so 1000 gives 580; otherwise the
			// tribe data's Money is used as is. Woods follow the same rule at 42 percent, and an
			// amount of zero or less adds no entry.
			if( tribe_inst.MaxMoney > 0)
			{
				money = (int)( tribe_inst.MaxMoney * 0.58);
			}
			else
			{
				money = tribe_inst.MyData.Money;
			}
			
			if( money > 0)
			{
				pids.Add( 4);
				pncts.Add( money);
			}
			
			int woods = 0;
			
			if( tribe_inst.MaxWoods > 0)
			{
				woods = (int)( tribe_inst.MaxWoods * 0.42);
			}
			else
			{
				woods = tribe_inst.MyData.Woods;
			}
			
			if( woods > 0)
			{
				pids.Add( 5);
				pncts.Add( woods);
			}

			var dnapds 	= LocalDataManager.Instance.DataBank.GetDNAProducts();

			System.Random rd = new System.Random();
			
			// GetDNAProducts must return at least one item, because with an empty array Next
			// returns 0 and the index is out of range.
			int ran_index 	= rd.Next( 0, dnapds.Length);

			var dnapd = dnapds[ran_index];

			pids.Add( dnapd.ProductID);
			pncts.Add( 1);
			
			ProductIDs = pids.ToArray();
			ProductNums = pncts.ToArray();

			if( OnBoxInstUpdate != null)
			{
				OnBoxInstUpdate( this);
			}
		}

		public TribeInst RefreshPKChildTribeInst()
		{
			var memo 	= MemoInfo.Instance.GetMemoInst( TribeInstID);

			var inst 	= memo.GetPKTribeInst( true, 0);
			
			if( inst != null)
			{
				ChangeBindTarget( BindTargetType.TribeInst, inst.ID);
				GenerateRewardsByTribe( inst);
			}
			
			return inst;
		}

		public TribeInst GetRandomNPCTribeInst()
		{
			TribeInst ret = null;
			
			var tds = LocalDataManager.Instance.DataBank.GetTribesByTypeAndPreferGrade( LocalData.TribeType.NPC, MyTribeInst.GetHomeGrade());
			
			if( tds != null && tds.Length > 0)
			{
				System.Random rd = new System.Random();
				
				int ran_index 	= rd.Next( 0, tds.Length);

				var td = tds[ran_index];
				
				ret = TribeInfo.Instance.GenerateTribeInst( 0, td.ID, string.Empty, 0, 0, false);

				if( ret != null)
				{
					// The tribe's buildings are raised to the chosen data's grade before its
					// amounts feed the rewards.
					ret.UpgradeTribeAllBuildings( td.Grade);
					ChangeBindTarget( BindTargetType.TribeInst, ret.ID);
					GenerateRewardsByTribe( ret);
				}
			}
			
			return ret;
		}
	}
}
