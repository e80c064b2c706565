using System;

namespace CroodsLibs
{
    /// <summary>
    /// Owner of the game tables. Initialize makes the empty table set, LoadData fills it from the
    /// LocalXXXData tables.
    /// </summary>
    public class LocalDataManager
    {
        public static LocalDataManager Instance = new LocalDataManager();

        public LocalData DataBank;

        bool m_is_initialized = false;
        public bool IsInitialized
        {
            get { return m_is_initialized; }
        }

        public void Initialize()
        {
            DataBank = new LocalData();
            m_is_initialized = false;
        }

        public void LoadData(int platform)
        {
            DataBank.Load(false, platform);
            m_is_initialized = true;
        }
    }
}
