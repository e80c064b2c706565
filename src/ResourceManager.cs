/*
 * Loads game assets by category in one of two ways. Either it reads through Resources under
 * Bundles/<Category>/<name>, or, on mobile with LoadFromResource off, it reads one asset bundle
 * per ResourceType from the streaming assets folder at Start. The first instance becomes the
 * persistent Instance, and later duplicates destroy their GameObject. Bundle loading runs one
 * coroutine per category, re-resolves material shaders and stores each bundle in ResBundles for
 * Load. In Resources mode, Load first checks the ResourcesDB cache that CacheResourceObject fills.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceManager : MonoBehaviour {

	public static ResourceManager			Instance;
	public bool								LoadFromResource = true;
    [HideInInspector]
    public AssetBundle                      PrefabAssetBundle;

	public delegate void DgtOnAssetLoadFinish();
	public static DgtOnAssetLoadFinish OnAssetLoadFinish;

	/// <summary>
	/// Each member name also forms the bundle file name and the Resources subfolder, so renaming a
	/// member changes the paths it loads from.
	/// </summary>
	public enum ResourceType
	{
		XmlDB	  	= 0x0, 	// Xml配置数据
		Avatar 	  	= 0x1,	// 人物
		Buff      	= 0x2,	// 特效
        Building  	= 0x3,	// 建筑
        Bullet	  	= 0x4,	// 子弹
        Skill	  	= 0x5,	// 技能
        Equip		= 0x6,	// 装备头
        Horse		= 0x7,	// 马
        Product		= 0x8,	// 生产
        Task		= 0x9,	// 任务
        Makeup      = 0x0A, // 化妆品
        Helper      = 0x0B, // 新手帮助
        Fish        = 0x0C, // 钓鱼相关
        Mission     = 0x0D, // 战场相关
		Story		= 0x0E,	// 剧情相关
		Tribe		= 0x0F,	// 部落模型
        Root        = 0x10,
	}

    [HideInInspector]
	public bool InitialFinished = false;

	/// <summary>
	/// Created in Start only on the bundle path; Load reads it only under that same condition.
	/// </summary>
	private Dictionary<ResourceType, AssetBundle> ResBundles;
	private Dictionary<ResourceType, string> ResBundleUrls;

	private Dictionary<string, UnityEngine.Object> ResourcesDB;

    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            
            // Sets this to not be destroyed when reloading scene
            DontDestroyOnLoad(gameObject);
            
            // Load the resource paths data base into memory
            ResourcesDB = new Dictionary<string, UnityEngine.Object>();
        }
        else
        {
            // Destroy this if it exists
            Common.DebugLog(LogLevel.Log, "ResourceManager.Instance Alreay Exist!");
            GameObject.Destroy(this.gameObject);
        }
    }

	// Use this for initialization
	void Start () {
		if (Common.IsMobileDevice && !LoadFromResource)
		{
			// Clearing the cache makes LoadFromCacheOrDownload fetch fresh copies even though
			// every request uses version 1.
			UnityEngine.Caching.CleanCache();

			ResBundleUrls = new Dictionary<ResourceType, string>();
			ResBundles = new Dictionary<ResourceType, AssetBundle>();

            foreach (ResourceType rtype in System.Enum.GetValues(typeof(ResourceType)))
			{
                string cur_path = UnityEngine.Application.streamingAssetsPath + "/";
				// For Avatar this builds <streamingAssetsPath>/AvatarBundle.unity3d.
				string res_url = cur_path + rtype.ToString() + "Bundle.unity3d";
				if(!ResBundleUrls.ContainsKey(rtype))
					ResBundleUrls.Add(rtype, res_url);

				StartCoroutine(LoadResources(rtype, res_url));
			}
		}
		else
		{	// RC 模式为了加载资料库方便，读取文件
			InitialFinished = true;
		}
	}

#region CODE_USE_BYTES
	/**
	 * 使用字节流传输加载
	 * 目前使用错误，必须在读取时 将mono assets下*.bytes文件 移动出来，否则读取会变为文本码流
	 * 注：用于服务器推送更新
	 * */
	IEnumerator LoadResourcesByBytes(ResourceType rtype, string url)
	{
		// Note: url must be .unity3d file
		WWW www = WWW.LoadFromCacheOrDownload(url, 1);
        yield return www;
		
		AssetBundle bundle_bytes = www.assetBundle;
		// The downloaded bundle wraps a TextAsset named after the category plus Bundle, and its
		// bytes are themselves an asset bundle.
		TextAsset txt = bundle_bytes.Load (rtype.ToString() + "Bundle", typeof(TextAsset)) as TextAsset;
		byte[] bytes = txt.bytes;
		if(bytes != null)
		{
			StartCoroutine(LoadBundleFromBinary(rtype, bytes));
		}
		else
		{
			Debug.LogError(url+" Can't Load!");
		}
		txt = null;
		bytes = null;
		bundle_bytes.Unload(true);
		bundle_bytes = null;
	}

	/**
	 * 从binary数据中加载bundle
	 * */
	IEnumerator LoadBundleFromBinary(ResourceType rtype, byte[] bytes)
	{
		AssetBundleCreateRequest acr = AssetBundle.CreateFromMemory(bytes);
		yield return acr;

		AssetBundle bundle = acr.assetBundle;
		bytes = null;

        RefreshShaders(bundle);

		if(ResBundles.ContainsKey(rtype))
		{
			ResBundles.Remove(rtype);
		}
		ResBundles.Add(rtype, bundle);
		OnCurLoadBundleFinish(rtype);

		Common.DebugLog(LogLevel.Log, "Finish Loading : " + rtype.ToString());
	}
#endregion

	IEnumerator LoadResources(ResourceType rtype, string url)
	{
		// Note: url must be .unity3d file
		WWW www = WWW.LoadFromCacheOrDownload(url, 1);
        yield return www;

		AssetBundle bundle = www.assetBundle;
		// A failed download only logs an error and leaves any earlier bundle for the category in
		// place.
		if (bundle != null)
		{
			if(ResBundles.ContainsKey(rtype))
			{
				ResBundles.Remove(rtype);
			}
            
            RefreshShaders(bundle);
			ResBundles.Add(rtype, bundle);
			OnCurLoadBundleFinish(rtype);
			
			Common.DebugLog(LogLevel.Log, "Finish Loading : " + rtype.ToString());
		}
		else
		{
			Debug.LogError(url+" assetBundle is NULL!");
		}
	}

    void RefreshShaders(AssetBundle bundle) {
        // Each material's shader is replaced by the one Shader.Find returns for the same name, so
        // materials use the shaders the running player has; a name it can't find keeps the old
        // shader and logs a warning.
        UnityEngine.Object[] objList = bundle.LoadAll(typeof(Material));
        foreach(UnityEngine.Object obj in objList) {
            Material mat = (Material)obj;
            string shaderName = mat.shader.name;
            Shader newShader = Shader.Find(shaderName);
            if (newShader != null) {
                mat.shader = newShader;
            } else {
                Debug.LogWarning("Unable to refresh shader: " + shaderName + " in material " + mat.name);
            }
        }
    }

	private void OnCurLoadBundleFinish(ResourceType rtype)
	{

	}

	public UnityEngine.Object CacheResourceObject(ResourceType rtype, string name)
	{
		UnityEngine.Object obj = Load(rtype, name);

		if (obj != null)
		{
			// Keys match the path Load builds, so in Resources mode a cached object is returned
			// without another Resources.Load; an existing entry is never replaced.
			string rpath = "Bundles/" + rtype.ToString() + "/" + name;
			if (!ResourcesDB.ContainsKey(rpath))
			{
				ResourcesDB.Add(rpath, obj);
			}
		}

		return obj;
	}

	public UnityEngine.Object Load(ResourceType rtype, string name)
	{
		UnityEngine.Object obj = null;
		if (!Common.IsMobileDevice || LoadFromResource)
		{
			string rpath = "Bundles/" + rtype.ToString() + "/" + name;
			if (ResourcesDB.ContainsKey(rpath))
			{
				obj = ResourcesDB[rpath];
			}
			else
			{
				obj = UnityEngine.Resources.Load(rpath);
			}
		}
		else
		{
			// Returns null while the category's bundle hasn't been loaded, and logs an error when
			// the bundle lacks the name.
			if(ResBundles.ContainsKey(rtype))
			{
				AssetBundle bundle_read = ResBundles[rtype];
				if (bundle_read.Contains(name))
				{
                    obj = bundle_read.Load(name);
				}
				else
				{
					Debug.LogError(name + " Not Contains in " + bundle_read.name);
				}
			}
		}

		return obj;
	}
}
