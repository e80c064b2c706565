/*
 * Holds the fields shared by instance records: numeric IDs, an owning tribe, integer type and
 * state, and flags for new, deleted, local and integrity status. SavedToDB clears the new flag and
 * records the save time while holding a lock on the instance.
 */
using System;

namespace CroodsLibs
{
	public class BaseInst
	{
		public int ID;

		public int ProtoID;

		public int TribeInstID;
		/// <summary>
		/// Resolved through TribeInfo on every read; nothing is cached here.
		/// </summary>
		public TribeInst MyTribeInst{get{return TribeInfo.Instance.GetTribeInst( TribeInstID);}}

		public int Type;
		public int State;

		protected double m_last_save_time_oa;
		public double LastSaveToDBTimeOA { get { return m_last_save_time_oa; } }
		protected bool m_new;
		public bool IsNew{ get {return m_new;} set{m_new = value;} }
		protected bool m_is_delete;
		public bool IsDelete{ get {return m_is_delete;} set{m_is_delete = value;} }
		protected bool m_is_local = true;
		public bool IsLocal{ get {return m_is_local;} set{m_is_local = value;} }
		protected bool m_is_integrity = true;
		public bool IsIntegrity{ get {return m_is_integrity;} set{m_is_integrity = value;} }

		protected System.Threading.ReaderWriterLockSlim m_lock_me = new System.Threading.ReaderWriterLockSlim();

		public virtual bool CheckDataIntegrity( bool include_parent)
		{
			return IsIntegrity;
		}

		public void SavedToDB()
		{
			lock(this)
			{
				if (m_new)
				{
					m_new  = false;
				}

				m_last_save_time_oa 	= CommonManager.Instance.CurDateTimeOA;
			}
		}
	}
}
