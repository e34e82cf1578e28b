/*
 * Draws a rolling graph of recent frame times on the debug page. A static Enable call creates one
 * persistent object holding this component. Each Update measures the real time since the previous
 * frame, stores it in a 100-slot circular buffer, and rebuilds the line node's points and colours
 * from the whole buffer. PageDebugInit puts the graph at the screen's bottom-left corner. It
 * attaches the graph to the debug page while the object is active and detaches it otherwise.
 */
using UnityEngine;

public class FFPSGraph : MonoBehaviour
{
    /// <summary>
    /// Samples kept, and also the divisor for the x spacing: 400 / 100 gives 4 units per sample.
    /// </summary>
    private const int cFrameHistory = 100;
    /// <summary>
    /// Frame times are clamped to this for plotting, so 0.2 s maps to the full 400-unit height.
    /// </summary>
    private const float cMaxFrameTime = 0.2f;
    private const float cTargetFrameTime = 0.018f;
    /// <summary>
    /// Colour bands: above 0.034 s is red, above 0.018 s is yellow (blue when colour-blind), and
    /// anything lower is green (white when colour-blind).
    /// </summary>
    private const float cWarningFrameTime = 0.034f;
    private const float cLineWidth = 2f;
    private const float cWidth = 400f;
    private const float cHeight = 400f;

    protected static FFPSGraph msFPSGraph;
    protected float mLastTime;
	protected CircularBuffer<float> mFrameTimes = new CircularBuffer<float>(cFrameHistory, true);

    private FLineNode mGraph;

    public static FFPSGraph Instance
    {
        get { return msFPSGraph; }
    }

    public static void Enable(bool enable)
    {
        // Before app init completes this returns without creating anything, so an early call has
        // no effect and must be repeated.
        if (!FApp.InitComplete) { return; }

        // Only the first enabling call creates the object; later calls reuse msFPSGraph, and
        // DontDestroyOnLoad keeps it across scene loads.
        if (enable && msFPSGraph == null)
        {
            GameObject go = new GameObject("zzzzzzFPSGraph");
            DontDestroyOnLoad( go);
            go.layer = FPhysicsLayers.UIIndex;
            msFPSGraph = go.AddComponent<FFPSGraph>();
            msFPSGraph.Init();
        }

        if (msFPSGraph != null)
        {
            // Disabling keeps the instance and only deactivates its GameObject, which also stops
            // Update from sampling.
            msFPSGraph.gameObject.SetActive(enable);


            if (FApp.HUD != null)
            {
                // Re-runs parenting so the graph joins or leaves the debug page to match the new
                // active state.
                PageDebugInit(FApp.HUD.PageDebug);
            }
        }

    }

    public static void PageDebugInit(FPageDebug page)
    {
        if (page != null && Instance != null && Instance.Graph != null)
        {
            // Points are plotted upward and rightward from (0,0), so this origin pins the graph to
            // the bottom-left corner.
            Instance.Graph.x = -Futile.Screen.HalfWidth;
            Instance.Graph.y = -Futile.Screen.HalfHeight;

            // This reads the object's real active state rather than an argument, so the page can
            // call it directly and still get the right parenting.
            if (msFPSGraph.gameObject.activeSelf)
            {
                Instance.Graph.SetParent(page);
            }
            else
            {
                Instance.Graph.Unparent();
               
            }
        }
    }

    public FLineNode Graph
    {
        get { return mGraph; }
    }

    private void Init()
    {
        mGraph = new FLineNode( cLineWidth);
        // Seeds mLastTime so the first Update measures from Init rather than from app start.
        mLastTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        // Real time is used, so time scaling or pause does not hide the true frame cost.
        float currentDelta = Time.realtimeSinceStartup - mLastTime;
        mLastTime = Time.realtimeSinceStartup;

        float deltaTime = currentDelta;

		// The sample is stored before the null check, so history keeps filling even without a
		// graph node.
		mFrameTimes.Put(deltaTime);

        if (mGraph == null) { return; }

        float maxRaw = 0;
        mGraph.Points.Clear();
        mGraph.Colors.Clear();
        int index = 0;
        foreach (float delta in mFrameTimes)
        {
            if (delta > maxRaw)
            {
                maxRaw = delta;
            }

            // Example: a 0.05 s frame plots at y = 0.05 × 2000 = 100, while a 0.5 s frame is
            // clamped to 0.2 and plots at 400.
            float max = Mathf.Min(cMaxFrameTime, delta);

            // The x position comes from the sample's order in the buffer, so 100 samples span x =
            // 0 to 396.
            mGraph.Points.Add(
                new Vector2(
                    index * (cWidth / cFrameHistory),
                    max * (cHeight / cMaxFrameTime)));

            if (delta > cWarningFrameTime)
            {
                mGraph.Colors.Add(Color.red);
            }
            else if (delta > cTargetFrameTime)
            {

                if (FConfig.ColorBlindFPSGraph)
                {
                    mGraph.Colors.Add(Color.blue);
                }
                else
                {
                    mGraph.Colors.Add(Color.yellow);
                }
            }
            else
            {
                if (FConfig.ColorBlindFPSGraph)
                {
                    mGraph.Colors.Add(Color.white);
                }
                else
                {
                    mGraph.Colors.Add(Color.green);
                }

            }
            index++;
        }

        // Marks the line node as changed once both lists have been rebuilt.
        mGraph.Invalidate();
    }
}
