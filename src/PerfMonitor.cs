/*
 * Draws an on-screen box of managed-memory and frame-rate figures, in edit mode as well. Update
 * sums per-frame rates, a coroutine started in Awake averages them every half second into sFPS,
 * and OnGUI samples the garbage collector on each call.
 */
using UnityEngine;
using System.Collections;
using System.Text;
 
[ExecuteInEditMode]
public class PerfMonitor : MonoBehaviour 
{
    float lastCollect = 0;
    float lastCollectNum = 0;
    float delta = 0;
    float lastDeltaTime = 0;
    int allocMem = 0;
    int collectAlloc = 0;
    int peakAlloc = 0;
 
    float lastAllocSet = -9999;
 
    float accum = 0;
    int frames = 0;

	string sFPS = string.Empty;

	GUIStyle style = null;

    public bool show = true;
 
 
    void Awake()
    {
        StartCoroutine(FPS());
    }
 
    // Update is called once per frame
	void Update () 
	{
		// Each frame adds its instantaneous rate, e.g. a deltaTime of 0.02 at timeScale 1 adds 50.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
	}

	IEnumerator FPS()
	{
		while(true)
		{
			// Update the FPS 
			yield return new WaitForSeconds(0.5f);

			float fps = accum/frames;
			// Mathf.Clamp(1, 0, 10) is 1, so the format is "f1" and shows one decimal.
			sFPS = fps.ToString("f"+Mathf.Clamp(1, 0,10));

			accum = 0;
			frames = 0;
		}
	}

    public void OnGUI()
    {
		if(!show)return;

        int collCount = System.GC.CollectionCount(0);
 
        // The count changes only after a generation-0 collection. delta is then the time between
        // the last two observed collections, or the time since startup on the first one, and
        // collectAlloc is the allocation read on the previous call.
        if (lastCollectNum != collCount)
        {
            lastCollectNum = collCount;
            delta = Time.realtimeSinceStartup - lastCollect;
            lastCollect = Time.realtimeSinceStartup;
            lastDeltaTime = Time.deltaTime;
            collectAlloc = allocMem;
        }

        allocMem = (int)System.GC.GetTotalMemory(false);
        peakAlloc = allocMem > peakAlloc ? allocMem : peakAlloc;

        if (Time.realtimeSinceStartup - lastAllocSet > 0.3f)
        {
            lastAllocSet = Time.realtimeSinceStartup;
 
        }
 
		StringBuilder text = new StringBuilder();
		text.Append("Currently allocated\t\t\t");
		// Bytes are divided by one million and rounded, so 25,600,000 bytes shows as 26mb.
		text.Append((allocMem / 1000000.0F).ToString("0") + "mb\n");
		text.Append("Peak allocated\t\t\t\t");
		text.Append((peakAlloc / 1000000.0F).ToString("0") + "mb\n");
		text.Append("Last collected\t\t\t\t");
		text.Append((collectAlloc / 1000000.0F).ToString("0") + "mb\n");
		text.Append("Collection frequency\t\t");
		text.Append(delta.ToString("0.00")+ "s\n");
		text.Append("Last collect\t\t\t");
		text.Append(lastDeltaTime.ToString("0.00"));
		text.Append("s/" + (1/lastDeltaTime).ToString("0.0") + "\n");
		
		text.Append("FPS\t\t\t\t\t\t\t\t"+sFPS);
		GUI.Label(new Rect(10, 5, 200, 95), text.ToString(), "Box");
    }

    [ContextMenu("Collect")]
    public void Collect()
    {
        System.GC.Collect();
    }
}
