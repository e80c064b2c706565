/*
 * Refreshes an on-screen FPS readout and a memory summary about twice a second, timed by the delta
 * accumulated in Update.
 */
using UnityEngine;
using System.Text;

public class DebugInfo : MonoBehaviour {
    public UILabel UILabelFPS;
    public UILabel UILabelDebugInfo;
    /// <summary>
    /// Seconds since the last refresh; reset to zero after each refresh.
    /// </summary>
    float m_cur_tick_time = 0f;
    // Use this for initialization
    void Start()
    {
        m_cur_tick_time = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        m_cur_tick_time += Time.deltaTime;
        // 500f / 1000 is 0.5 seconds, so at 60 FPS the labels refresh about every 30 frames.
        if (m_cur_tick_time > 500f / 1000)
        {
            // Uses only the current frame's delta, not an average over the interval: a 0.04 s
            // frame shows 25.
            float fps = 1 / Time.deltaTime;
            if (UILabelFPS != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append((int)fps);
                // Below 20 FPS the number is wrapped in red colour markup, otherwise green; [-]
                // ends the colour.
                if (fps < 20)
                {
                    sb.Insert(0,"[FF0000]");
                    sb.Append("[-]");
                }
                else
                {
                    sb.Insert(0, "[00FF00]");
                    sb.Append("[-]");
                }
                UILabelFPS.text = sb.ToString();
            }
			if (UILabelDebugInfo != null) 
			{
                // Each byte count is divided by 1024 twice, giving whole megabytes with the
                // remainder dropped, e.g. 5,500,000 bytes shows as 5.
                uint totalAllocatedMemoryLong = UnityEngine.Profiler.GetTotalAllocatedMemory() / 1024 / 1024;
                uint totalReservesMemorylong = UnityEngine.Profiler.GetTotalReservedMemory() / 1024 / 1024;
                uint totalUnusedReservesLong = UnityEngine.Profiler.GetTotalUnusedReservedMemory() / 1024 / 1024;
                uint monoHeapLong = UnityEngine.Profiler.GetMonoHeapSize() / 1024 / 1024;
                uint monoUsedLong = UnityEngine.Profiler.GetMonoUsedSize() / 1024 / 1024 ;
                
				StringBuilder sb = new StringBuilder ();
				sb.Append ("Total = ");
				sb.Append (totalAllocatedMemoryLong);
				// \r\n puts each figure on its own label line.
				sb.Append ("\r\nReserve = ");
				sb.Append (totalReservesMemorylong);
				sb.Append ("\r\nUnUsed = ");
				sb.Append (totalUnusedReservesLong);
				sb.Append ("\r\nmonoheap = ");
				sb.Append (monoHeapLong);
				sb.Append ("\r\nMonoUsed = ");
				sb.Append (monoUsedLong);
				UILabelDebugInfo.text = sb.ToString ();
			}
            m_cur_tick_time = 0f;
        }
    }
}
